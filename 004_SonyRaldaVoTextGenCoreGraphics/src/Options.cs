/*
 * Defines named library items and a generic collection that stores them. CollectionItem provides
 * the description and file path each item carries, and BlockCollectionItem wraps a Block and
 * deep-copies it through XML. Collection<T> keeps built-in Items apart from CustomItems.
 * CustomItems are loaded from, saved to and deleted from one folder per collection under the
 * titler persistence path. Saves work on a clone and file errors are swallowed, so the in-memory
 * list can change even when the disk write fails.
 */
using System;
using System.Collections.Generic;
using Sony.RaldaVo.TextGen.CorePrimitives;
using System.Xml.Serialization;
using System.IO;
using System.Windows;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    [XmlInclude(typeof(BlockCollectionItem))]
    [XmlInclude(typeof(GradientCollectionItem))]
    [XmlInclude(typeof(FilterLibrary.EffectsCollectionItem))]
    [XmlInclude (typeof (NodeLibrary.MetaTextEffect))]
    public class CollectionItem : ICollectionItem, ICloneable
    {
        private string description = string.Empty;
        private string filesource = string.Empty;

        [XmlAttribute("description")]
        public string Description
        {
            get { return description; }
            set { description = value; }
        }
        [XmlAttribute ("version")]
        public virtual string Version
        {
            // Always reports 1.0. The setter lets XmlSerializer write the attribute, and any value
            // read back is discarded.
            get { return "1.0"; }
            set { /* do nothing, version is read-only */ }
        }

        [XmlIgnore]
        public virtual object InnerItem
        {
            // Subclasses must override InnerItem and Clone, because the base versions throw.
            get { throw new Exception("The method or operation is not implemented."); }
        }
        [XmlIgnore]
        public virtual bool ExposeAsText
        {
            get { return false; }
        }
        #region ICollectionItem Members
        public virtual string FileSource
        {
            get { return filesource; }
            set { filesource = value; }
        }
        public virtual object Clone()
        {
            throw new Exception("The method or operation is not implemented.");
        }
        public override string ToString()
        {
            return description;
        }
        #endregion
    }

    public class BlockCollectionItem : CollectionItem, IPostDeserialize
    {
        private Block block;

        // Constructors
        public BlockCollectionItem()
        { }
        public BlockCollectionItem(Block block, string description)
        {
            this.block = block;
            this.Description = description;
        }

        public override object InnerItem
        {
            get { return block; }
        }
        [XmlElement("block", IsNullable = true)]
        public Block Block
        {
            get { return block; }
            set { block = value; }
        }

        /// <summary>
        /// Deep copy: the Block is copied through XML serialization, so edits to either one do
        /// not show in the other.
        /// </summary>
        public override object Clone()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BlockCollectionItem));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.Serialize(stream, new BlockCollectionItem(block, Description));
                stream.Position = 0;
                BlockCollectionItem b = (BlockCollectionItem)serializer.Deserialize(stream);
                // Restores the Block tree's parent links, which the XML does not carry.
                b.PostDeserialize();
                return b;
            }
        }

        #region IPostDeserialize Members

        public void PostDeserialize()
        {
            if (block != null)
                block.PostDeserialize();
        }

        #endregion
    }

    public class Collection<T> : ICollection where T : ICollectionItem
    {
        private List<T> items = new List<T>();
        private List<T> customItems = new List<T>();
        private string description = string.Empty;

        public delegate void ChangeHandler (ICollectionItem item);
        public delegate void RenameHandler (ICollectionItem item, object sourceObject);
        public event ChangeHandler Changed;
        public event RenameHandler RenameRequested;

        public string Description
        {
            get { return description; }
            set { description = value; }
        }

        [Display("", 1)]
        public List<T> Items
        {
            get { return items; }
        }
        [Display("_Custom", 2)]
        public List<T> CustomItems
        {
            get { return customItems; }
        }

        public virtual void DrawItem(GraphicsState gs, NodeLibrary.CanvasNode canvas, ICollectionItem item, double progress)
        {
        }
        public virtual double GetSuggestedPreviewDuration(ICollectionItem item)
        {
            return 5;
        }

        /// <summary>
        /// Orders items by Description with culture-sensitive string.Compare; used to keep
        /// CustomItems sorted.
        /// </summary>
        protected static int ICollectionItemCompare (T item0, T item1)
        {
            return string.Compare (item0.Description, item1.Description);
        }

        /// <summary>
        /// Deserializes each file in the folder as the given type. Any file that fails to load is
        /// skipped without notice, and the rest are sorted by description. A missing folder leaves
        /// CustomItems unchanged.
        /// </summary>
        protected virtual void LoadCustomItems(Type type)
        {
            string path = PersistenceFolder;
            if (Directory.Exists (path))
            {
                string[] filenames = Directory.GetFiles(path);
                foreach (string name in filenames)
                {
                    try
                    {
                        ICollectionItem c = (ICollectionItem)SerializerCache.Deserialize(
                                null,
                                name,
                                type);
                        c.FileSource = name;
                        customItems.Add((T)c);
                    }
                    catch (Exception)
                    {
                    }
                }
                customItems.Sort(ICollectionItemCompare);
            }
        }
        public virtual string PersistenceFolder
        {
            get
            {
                return Path.Combine(TitlerEnvironment.PersistencePath, description);
            }
        }
        /// <summary>
        /// Tries name0, name1 and so on until no such file exists, replacing invalid path and
        /// file-name characters with '_'. For example, "Wave" with Wave0.xml already present yields
        /// Wave1.xml.
        /// </summary>
        private string AvailableName(string basepath, string name, string extension)
        {
            int suffix = 0;
            string filepath;
            do
            {
                string filename = name + suffix.ToString(System.Globalization.CultureInfo.InvariantCulture) + "." + extension;
                foreach (char c in Path.GetInvalidPathChars())
                    filename = filename.Replace(c, '_');
                foreach (char c in Path.GetInvalidFileNameChars())
                    filename = filename.Replace(c, '_');
                filepath = Path.Combine(basepath, filename);
                ++suffix;
            } while (File.Exists(filepath));
            return filepath;
        }
        protected static string CommonExtension = "xml";

        /// <summary>
        /// Saves a clone, not the item itself, named "Untitled" when name is empty. If any disk
        /// step throws, the clone is still added to CustomItems. Changed receives the original
        /// item, while RenameRequested receives the clone.
        /// </summary>
        public virtual void Save(ICollectionItem item, string name, bool promptForRename, object sourceObject)
        {
            ICollectionItem clone = (ICollectionItem) item.Clone();
            clone.Description = string.IsNullOrEmpty (name) ? "Untitled" : name;

            try
            {
                string path = PersistenceFolder;
                if (!Directory.Exists (path))
                {
                    Directory.CreateDirectory(path);
                }
                string file = AvailableName(path, clone.Description, Collection<T>.CommonExtension);
                SerializerCache.Serialize(clone, file, false);
                clone.FileSource = file;
            }
            catch (Exception)
            {
            }

            customItems.Add((T) clone);
            customItems.Sort(ICollectionItemCompare);
            if (Changed != null)
            {
                Changed (item);
            }
            if (promptForRename && RenameRequested != null)
            {
                RenameRequested (clone, sourceObject);
            }
        }
        /// <summary>
        /// Removes the backing file when there is one, ignoring errors, then drops the item from
        /// CustomItems; built-in Items are left untouched.
        /// </summary>
        public virtual void Delete(ICollectionItem item)
        {
            if (! string.IsNullOrEmpty (item.FileSource))
                try
                {
                    File.Delete (item.FileSource);
                }
                catch (Exception)
                {
                }
            customItems.Remove ((T) item);
        }
        /// <summary>
        /// Runs Delete and then Save, so the renamed entry is a new clone in a new file and the
        /// passed item is no longer in the list; no rename prompt is raised.
        /// </summary>
        public virtual void Rename(ICollectionItem item, string name)
        {
            this.Delete(item);
            this.Save(item, name, false, this);
        }
    }
}
