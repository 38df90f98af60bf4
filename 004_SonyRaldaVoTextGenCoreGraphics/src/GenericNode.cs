/*
 * Base for self-typed trees: each node holds a parent link, an ordered child list, an optional
 * data context and a binding string. Only children and binding are serialized and the parent link
 * is ignored, so after deserialization PostDeserialize must run FixupParentage to rebuild parent
 * links from the top down. DataContext and Root are found by walking up those links.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class GenericNode<T> : Sony.RaldaVo.TextGen.CorePrimitives.IPostDeserialize where T: GenericNode<T>
    {
        // Data members
        private T parent;
        private List<T> children = new List<T>();
        private object context;
        private string binding;

        // Properties
        [XmlElement("children")]
        public List<T> Children
        {
            get { return children; }
        }
        [XmlIgnore]
        public T Parent
        {
            get { return parent; }
            set { parent = value; }
        }
        /// <summary>
        /// A negative insert index appends; the child's parent is set to this node.
        /// </summary>
        public void AddChild(T child, int insert)
        {
            if (insert < 0)
                insert = children.Count;
            child.parent = (T)this;
            children.Insert(insert, child);
        }
        [XmlIgnore]
        public bool IsLeaf { get { return (children.Count == 0); } }
        [XmlIgnore]
        public bool IsRoot { get { return (parent == null); } }
        [XmlIgnore]
        public T Root
        {
            get
            {
                if (parent == null)
                    return (T) this;
                else
                    return parent.Root;
            }
        }
        [XmlIgnore]
        public object DataContext
        {
            // Falls back to the nearest ancestor that has a context set, or null if none has one.
            get 
            {
                if (context != null)
                    return context;
                if (Parent != null)
                {
                    T p = Parent;
                    return p.DataContext;
                }
                return null;
            }
            set { context = value; }
        }
        [XmlAttribute("binding")]
        public string Binding
        {
            get { return binding; }
            set { binding = value;  }
        }

        // Methods
        public void FixupParentage(T parent)
        {
            this.parent = parent;
            foreach (T child in children)
            {
                child.FixupParentage ((T) this);
            }
        }
        #region IPostDeserialize Members

        public void PostDeserialize()
        {
            FixupParentage(null);
        }

        #endregion

    }
}
