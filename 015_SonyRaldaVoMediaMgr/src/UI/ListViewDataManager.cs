/*
 * Supplies row data and per-extension icons for a list view over a set of find results. Setting
 * FoundItems stores the results and creates a large and a small shell icon for each file extension
 * not seen before, recording the icon's index by extension. Row lookups then read the results by
 * index. Both image lists start with the play button at index 0, and new icons are appended to
 * both in step, so one index names the same extension in each list.
 */
namespace Sony.RaldaVo.MediaMgr.UI
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.IO;
    using Sony.RaldaVo.Tools;

    public class ListViewDataManager
    {
        private FindResults m_Items;
        private ShellHelper m_shellHelper = new ShellHelper();
        /// <summary>
        /// Maps an extension, as Path.GetExtension returns it, to its index in both image lists;
        /// entries are only ever added.
        /// </summary>
        private IDictionary m_extensionImages = new Hashtable();
        private ArrayList m_SmallImages = new ArrayList();
        private ArrayList m_LargeImages = new ArrayList();

        public ListViewDataManager()
        {
            this.m_Items = null;
            this.m_SmallImages = new ArrayList();
            this.m_LargeImages = new ArrayList();
            Image playButton = UISharedResources.GetInstance().PlayButton;
            this.m_SmallImages.Add( playButton );
            // The large list gets the play button redrawn at 34 by 34 pixels.
            Image image = new Bitmap( 34, 34 );
            using( Graphics graphics = Graphics.FromImage( image ) )
            {
                graphics.DrawImage( playButton, 0, 0, 34, 34 );
            }
            this.m_LargeImages.Add( image );
        }

        public void PersistNow()
        {
        }

        public ArrayList LargeImageList
        {
            get
            {
                return this.m_LargeImages;
            }
        }

        public ArrayList SmallImageList
        {
            get
            {
                return this.m_SmallImages;
            }
        }

        public FindResults FoundItems
        {
            get
            {
                return this.m_Items;
            }
            set
            {
                this.m_Items = value;
                this.ManufactureImages();
            }
        }

        public int RowCount
        {
            get
            {
                if( this.m_Items == null )
                {
                    return 0;
                }
                return this.m_Items.Objects.Count;
            }
        }

        /// <summary>
        /// Expects ManufactureImages to have registered this extension already; the index comes
        /// straight from the table.
        /// </summary>
        public int ImageIndexForItem( IItem myItem )
        {
            string extension = Path.GetExtension( myItem.DisplayName );
            return (int) this.m_extensionImages[ extension ];
        }

        public Item GetRowItem( int rowIndex )
        {
            Item item = null;
            // Returns null when no results are set or rowIndex is past the end.
            if( ( this.m_Items != null ) && ( rowIndex < this.m_Items.Objects.Count ) )
            {
                item = (Item) this.m_Items.Objects[ rowIndex ];
            }
            return item;
        }

        /// <summary>
        /// index receives -1 when the item is not among the results; FoundItems must be set first.
        /// </summary>
        public bool GetItemRow( IItem myItem, ref int index )
        {
            index = this.m_Items.Objects.IndexOf( myItem );
            return ( index != -1 );
        }

        /// <summary>
        /// Indexes outside the current row range are ignored.
        /// </summary>
        public void DeleteRow(int rowIndex)
        {
            if( ( rowIndex >= 0 ) && ( rowIndex < this.m_Items.Objects.Count ) )
            {
                this.m_Items.Objects.RemoveAt( rowIndex );
            }
        }

        /// <summary>
        /// Example: results named a.wav, b.wav and c.avi give .wav index 1 and .avi index 2; b.wav
        /// finds .wav already in the table and adds nothing.
        /// </summary>
        private void ManufactureImages()
        {
            foreach( IItem item in this.m_Items.Objects )
            {
                string extension = Path.GetExtension( item.DisplayName );
                if( !this.m_extensionImages.Contains( extension ) )
                {
                    Bitmap image = this.m_shellHelper.GetShellLargeBitmapForExtension( extension );
                    int imageIndex = this.m_LargeImages.Add( image );
                    image = this.m_shellHelper.GetShellBitmapForExtension( extension );
                    this.m_SmallImages.Add( image );
                    this.m_extensionImages[ extension ] = imageIndex;
                }
            }
        }
    }
}
