/*
 * Shows each monitor's display ID in large text over that monitor. Callers first register adapters
 * by name with SetAdapterInfo. ShowDisplayIDWindows then opens one borderless, top-most window for
 * each screen whose trimmed device name was registered, owned by the given parent window.
 * HideDisplayIDWindows closes them all and forgets the parent.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class DisplayIdentifier : IDisplayIdentifier
    {
        public void SetAdapterInfo(String displayName, uint displayID, bool supported)
        {
            // Registering the same name again replaces the earlier entry.
            myAdapterMap[displayName] = new AdapterInfo(displayID, supported);
        }

        public void ShowDisplayIDWindows(IntPtr hwndParent)
        {
            myParentWindow = new ParentWindow(hwndParent);
            
            foreach (Screen screen in Screen.AllScreens)
            {
                // The name is cut at its first NUL before lookup, so it must match the registered
                // name without any NUL padding.
                String name = TrimStringChars(screen.DeviceName);
                AdapterInfo info;
                if (myAdapterMap.TryGetValue(name, out info))
                {
                    AdapterWindow window = new AdapterWindow(screen, info);
                    myWindows.Add(window);
                }
            }
            // Windows are created for all matching screens first and only then shown, each owned
            // by the host window passed in.
            foreach (Form window in myWindows)
            {
                window.Show(myParentWindow);
            }
        }

        public void HideDisplayIDWindows()
        {
            foreach (Form window in myWindows)
            {
                window.Close();
            }
            myWindows.Clear();
            myParentWindow = null;
        }

        /// <summary>
        /// Returns the characters before the first '\0'; for example "ab\0c" gives "ab", and a
        /// string with no NUL comes back whole.
        /// </summary>
        private string TrimStringChars(string src)
        {
            char[] arr = src.ToCharArray();
            int len = 0;
            foreach (char c in arr)
            {
                if (c == '\0')
                {
                    break;
                }
                ++len;
            }
            return new string(arr, 0, len);
        }

        private class AdapterInfo
        {
            public uint DisplayID;
            public bool Supported;

            public AdapterInfo(uint id, bool supported)
            {
                DisplayID = id;
                Supported = supported;
            }
        }

        private class ParentWindow : IWin32Window
        {
            public ParentWindow(IntPtr hwndParent)
            {
                myHwnd = hwndParent;
            }

            public IntPtr Handle
            {
                get
                {
                    return myHwnd;
                }
            }

            private readonly IntPtr myHwnd;
        }

        private class AdapterWindow : Form
        {
            public AdapterWindow(Screen screen, AdapterInfo info)
                : base()
            {
                FormBorderStyle = FormBorderStyle.None;
                AllowTransparency = true;
                Opacity = 0.75;
                BackColor = Color.Black;
                // The back colour equals the transparency key, so the background is see-through
                // and only the digits show, at 75% opacity.
                TransparencyKey = Color.Black;
                // Green marks a supported adapter, red an unsupported one.
                if (info.Supported)
                {
                    ForeColor = Color.Green;
                }
                else
                {
                    ForeColor = Color.Red;
                }
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = screen.Bounds;
                TopMost = true;
                ShowInTaskbar = false;
                // Integer arithmetic runs before the float conversion: a screen 1080 pixels high
                // gives 1080 * 75 / 100 = 810, used as the font size in points.
                float size = screen.Bounds.Height * 75 / 100;
                Font = new Font(FontFamily.GenericSansSerif, size, FontStyle.Regular);
                Text = info.DisplayID.ToString();
            }

            protected override void OnPaint(PaintEventArgs args)
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                // Draws the display ID held in Text, centred in the window, in the fore colour.
                args.Graphics.DrawString(Text, Font, new SolidBrush(ForeColor), ClientRectangle, format);
            }
        }

        private Dictionary<String, AdapterInfo> myAdapterMap = new Dictionary<string, AdapterInfo>();
        private List<Form> myWindows = new List<Form>();
        private ParentWindow myParentWindow;
    }
}
