// Stand-in for the commercial WinForms grid/tools library used by part 015; own code.
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Syncfusion.Windows.Forms.Tools
{
    /// <summary>The four colours of a border, one per side.</summary>
    [Serializable]
    public struct BorderColors
    {
        public static readonly BorderColors Default = new BorderColors(SystemColors.ControlDark, SystemColors.ControlDark, SystemColors.ControlLightLight, SystemColors.ControlLightLight);

        private Color left, top, right, bottom;

        public BorderColors(Color left, Color top, Color right, Color bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public Color Left { get { return left; } set { left = value; } }
        public Color Top { get { return top; } set { top = value; } }
        public Color Right { get { return right; } set { right = value; } }
        public Color Bottom { get { return bottom; } set { bottom = value; } }
    }

    /// <summary>
    /// A bar of stacked item headers; the selected item's client control fills the space below its header.
    /// </summary>
    public class GroupBar : Control
    {
        private readonly ArrayList items = new ArrayList();
        private int selectedItem = -1;
        private bool stackedMode;
        private int headerHeight = 22;

        public GroupBar()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public event GroupBarItemEventHandler GroupBarItemSelected;

        [DefaultValue(false)]
        public bool StackedMode
        {
            get { return stackedMode; }
            set { stackedMode = value; PerformLayout(); Invalidate(); }
        }

        public int HeaderHeight
        {
            get { return headerHeight; }
            set { headerHeight = value; PerformLayout(); Invalidate(); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public GroupBarItem[] GroupBarItems
        {
            get { return (GroupBarItem[])items.ToArray(typeof(GroupBarItem)); }
        }

        public void AddGroupBarItem(GroupBarItem item)
        {
            items.Add(item);
            item.SetGroupBarControlReference(this);
            if (item.Client != null && !Controls.Contains(item.Client))
                Controls.Add(item.Client);
            item.PropertyChanged += new PropertyChangedEventHandler(Item_PropertyChanged);
            if (selectedItem < 0)
                SelectedItem = 0;
            PerformLayout();
            Invalidate();
        }

        public void RemoveGroupBarItem(GroupBarItem item)
        {
            int index = items.IndexOf(item);
            if (index < 0)
                return;
            item.PropertyChanged -= new PropertyChangedEventHandler(Item_PropertyChanged);
            items.RemoveAt(index);
            if (item.Client != null)
                Controls.Remove(item.Client);
            if (selectedItem >= items.Count)
                selectedItem = items.Count - 1;
            PerformLayout();
            Invalidate();
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value < -1 || value >= items.Count)
                    throw new ArgumentOutOfRangeException("value");
                if (selectedItem == value)
                    return;
                selectedItem = value;
                PerformLayout();
                Invalidate();
                if (value >= 0 && GroupBarItemSelected != null)
                    GroupBarItemSelected(this, new GroupBarItemEventArgs((GroupBarItem)items[value]));
            }
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PerformLayout();
            Invalidate();
        }

        private Rectangle HeaderBounds(int index)
        {
            // Headers up to the selected item stack at the top, the rest at the bottom.
            int before = 0, fromHere = 0;
            for (int i = 0; i < items.Count; i++)
            {
                if (!((GroupBarItem)items[i]).Visible)
                    continue;
                if (i < index)
                    before++;
                else
                    fromHere++;
            }
            if (index <= selectedItem || selectedItem < 0)
                return new Rectangle(0, before * headerHeight, Width, headerHeight);
            return new Rectangle(0, Height - fromHere * headerHeight, Width, headerHeight);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            for (int i = 0; i < items.Count; i++)
            {
                GroupBarItem item = (GroupBarItem)items[i];
                if (item.Client == null)
                    continue;
                if (i == selectedItem && item.Visible)
                {
                    Rectangle top = HeaderBounds(i);
                    int below = 0;
                    for (int j = i + 1; j < items.Count; j++)
                        if (((GroupBarItem)items[j]).Visible)
                            below++;
                    item.Client.Bounds = new Rectangle(1, top.Bottom + 1, Math.Max(0, Width - 2), Math.Max(0, Height - top.Bottom - below * headerHeight - 2));
                    item.Client.Visible = true;
                }
                else
                {
                    item.Client.Visible = false;
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.Clear(BackColor);
            for (int i = 0; i < items.Count; i++)
            {
                GroupBarItem item = (GroupBarItem)items[i];
                if (!item.Visible)
                    continue;
                Rectangle r = HeaderBounds(i);
                e.Graphics.FillRectangle(item.BackgroundBrush, r);
                ControlPaint.DrawBorder3D(e.Graphics, r, Border3DStyle.RaisedInner);
                int x = r.X + 4;
                if (item.Icon != null)
                {
                    e.Graphics.DrawIcon(item.Icon, new Rectangle(x, r.Y + (r.Height - 16) / 2, 16, 16));
                    x += 20;
                }
                TextRenderer.DrawText(e.Graphics, item.Text, item.Font ?? Font, new Rectangle(x, r.Y, r.Right - x, r.Height),
                    item.Enabled ? item.ForeColor : SystemColors.GrayText, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                if (i == selectedItem && item.Client != null)
                {
                    Rectangle c = item.Client.Bounds;
                    c.Inflate(1, 1);
                    BorderColors b = item.ClientBorderColors;
                    ControlPaint.DrawBorder(e.Graphics, c, b.Left, 1, ButtonBorderStyle.Solid, b.Top, 1, ButtonBorderStyle.Solid,
                        b.Right, 1, ButtonBorderStyle.Solid, b.Bottom, 1, ButtonBorderStyle.Solid);
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            for (int i = 0; i < items.Count; i++)
            {
                GroupBarItem item = (GroupBarItem)items[i];
                if (item.Visible && item.Enabled && HeaderBounds(i).Contains(e.Location))
                {
                    SelectedItem = i;
                    return;
                }
            }
        }
    }

    public delegate void GroupBarItemEventHandler(object sender, GroupBarItemEventArgs args);
}
