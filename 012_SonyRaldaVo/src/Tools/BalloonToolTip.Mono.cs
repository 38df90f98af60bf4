namespace Sony.RaldaVo.Tools
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Where there is no native tooltip window class (Mono), the balloon is a WinForms ToolTip
    /// in balloon style, shown at the same screen point over the tool's control.
    /// </summary>
    public partial class BalloonToolTip
    {
        private ToolTip m_managedToolTip;
        private Point m_managedTipPosition;
        private string m_managedTipMessage;

        private static bool HasNativeToolTips
        {
            get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        }

        private Control ManagedToolControl
        {
            get
            {
                Control c = (m_hwndTool != IntPtr.Zero) ? Control.FromHandle(m_hwndTool) : null;
                return (c != null) ? c : Control.FromHandle(m_hwndParent);
            }
        }

        private void SetManagedToolTip(Point tipPositionInScreenCoords, string title, string message, BalloonToolTipIcon icon)
        {
            if (m_managedToolTip == null)
            {
                m_managedToolTip = new ToolTip();
                m_managedToolTip.IsBalloon = true;
            }
            m_managedToolTip.ToolTipTitle = (title != null) ? title : string.Empty;
            switch (icon)
            {
                case BalloonToolTipIcon.Info: m_managedToolTip.ToolTipIcon = ToolTipIcon.Info; break;
                case BalloonToolTipIcon.Warning: m_managedToolTip.ToolTipIcon = ToolTipIcon.Warning; break;
                case BalloonToolTipIcon.Error: m_managedToolTip.ToolTipIcon = ToolTipIcon.Error; break;
                default: m_managedToolTip.ToolTipIcon = ToolTipIcon.None; break;
            }
            m_managedTipPosition = tipPositionInScreenCoords;
            m_managedTipMessage = message;
        }

        private void ShowManagedToolTip(bool show)
        {
            Control tool = ManagedToolControl;
            if (m_managedToolTip == null || tool == null || tool.IsDisposed)
            {
                return;
            }
            if (show)
            {
                // Mono's ToolTip.Show hooks the tool's form and fails on a control on no form.
                if (tool.FindForm() != null)
                    m_managedToolTip.Show(m_managedTipMessage, tool, tool.PointToClient(m_managedTipPosition));
            }
            else
            {
                m_managedToolTip.Hide(tool);
            }
        }

        private void DisposeManagedToolTip()
        {
            if (m_managedToolTip != null)
            {
                m_managedToolTip.Dispose();
                m_managedToolTip = null;
            }
        }
    }
}
