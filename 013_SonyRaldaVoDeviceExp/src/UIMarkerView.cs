using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Sony.RaldaVo.DeviceExp
{
    /// <summary>
    /// The clip view of the device explorer (part 019's UIMarkerView, for DeviceClips): the clips
    /// of the active device with their thumbnails, names and record times, new clips apart from
    /// imported ones; thumbnails come from the controller's ThumbnailManager as they are made.
    /// </summary>
    public class UIMarkerView : UserControl, IThumbRefresh
    {
        public event EventHandler SelectionChanged;

        private static readonly Size ThumbSize = new Size(96, 54);

        private Controller m_controller;
        private ListView m_list;
        private ImageList m_images;
        private List<DeviceClip> m_clips = new List<DeviceClip>();

        public UIMarkerView()
        {
            m_images = new ImageList();
            m_images.ColorDepth = ColorDepth.Depth32Bit;
            m_images.ImageSize = ThumbSize;

            m_list = new ListView();
            m_list.Dock = DockStyle.Fill;
            m_list.BorderStyle = BorderStyle.None;
            m_list.View = View.LargeIcon;
            m_list.LargeImageList = m_images;
            m_list.HideSelection = false;
            m_list.MultiSelect = true;
            m_list.SelectedIndexChanged += new EventHandler(m_list_SelectedIndexChanged);
            Controls.Add(m_list);
        }

        public void SetController(Controller c)
        {
            m_controller = c;
        }

        /// <summary>The clips listed; setting it lists them again and asks for their thumbnails.</summary>
        public List<DeviceClip> Clips
        {
            get { return m_clips; }
            set
            {
                m_clips = (value != null) ? value : new List<DeviceClip>();
                m_list.BeginUpdate();
                m_list.Items.Clear();
                m_images.Images.Clear();
                foreach (DeviceClip clip in m_clips)
                {
                    ListViewItem item = new ListViewItem(ItemText(clip));
                    item.Tag = clip;
                    item.ForeColor = ItemColor(clip);
                    m_list.Items.Add(item);
                    SetThumbnail(item, clip);
                }
                m_list.EndUpdate();
                if (m_controller != null && m_controller.ThumbnailManager != null && m_clips.Count > 0)
                    m_controller.ThumbnailManager.GetThumbnailsAsync(m_clips, this);
                OnSelectionChanged();
            }
        }

        public List<DeviceClip> SelectedClips
        {
            get
            {
                List<DeviceClip> selected = new List<DeviceClip>();
                foreach (ListViewItem item in m_list.SelectedItems)
                    selected.Add((DeviceClip)item.Tag);
                return selected;
            }
        }

        /// <summary>Selects exactly the given clips (as a click in the view would).</summary>
        public void SelectClips(List<DeviceClip> clips)
        {
            foreach (ListViewItem item in m_list.Items)
                item.Selected = clips.Contains((DeviceClip)item.Tag);
        }

        public void EnsureIndexIsVisible(int index)
        {
            if (index >= 0 && index < m_list.Items.Count)
                m_list.EnsureVisible(index);
        }

        /// <summary>Throws the clip's thumbnails away (memory and file cache) and makes them again.</summary>
        public void RefreshClipWithThumbnailPurge(DeviceClip clip)
        {
            if (m_controller == null || m_controller.ThumbnailManager == null)
                return;
            m_controller.ThumbnailManager.DestructThumbnails(clip);
            m_controller.ThumbnailManager.GetThumbnailsAsync(new List<DeviceClip>(new DeviceClip[] { clip }), this);
        }

        /// <summary>The image the view shows for the clip; null while it has none.</summary>
        public Image GetClipImage(DeviceClip clip)
        {
            foreach (ListViewItem item in m_list.Items)
            {
                if (item.Tag == clip && item.ImageIndex >= 0)
                    return m_images.Images[item.ImageIndex];
            }
            return null;
        }

        #region IThumbRefresh

        public void RefreshMarker(DeviceClip clip)
        {
            foreach (ListViewItem item in m_list.Items)
            {
                if (item.Tag == clip)
                {
                    SetThumbnail(item, clip);
                    break;
                }
            }
        }

        #endregion

        protected override void OnInvalidated(InvalidateEventArgs e)
        {
            // The clip status may have changed (an import): texts and colours follow it.
            foreach (ListViewItem item in m_list.Items)
            {
                DeviceClip clip = (DeviceClip)item.Tag;
                string text = ItemText(clip);
                if (item.Text != text)
                    item.Text = text;
                Color color = ItemColor(clip);
                if (item.ForeColor != color)
                    item.ForeColor = color;
            }
            base.OnInvalidated(e);
        }

        private void SetThumbnail(ListViewItem item, DeviceClip clip)
        {
            if (m_controller == null || m_controller.ThumbnailManager == null)
                return;
            ThumbnailCollection tc = m_controller.ThumbnailManager.GetThumbnailsFast(clip);
            if (tc == null || tc.Count == 0)
                return;
            foreach (Thumbnail thumb in tc)
            {
                if (thumb.Image == null)
                    continue;
                m_images.Images.Add(thumb.Image);
                item.ImageIndex = m_images.Images.Count - 1;
                break;
            }
        }

        private static string ItemText(DeviceClip clip)
        {
            return clip.Name + "\n" + clip.RecordTime.ToString("g");
        }

        private static Color ItemColor(DeviceClip clip)
        {
            return ((clip.Status & DeviceClip.StatusFlags.Imported) != 0) ? SystemColors.GrayText : SystemColors.WindowText;
        }

        private void m_list_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectionChanged();
        }

        private void OnSelectionChanged()
        {
            if (SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
    }
}
