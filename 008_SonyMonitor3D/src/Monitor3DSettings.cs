using System;
using System.Text;
using Sony.RaldaVo;

namespace Sony.Monitor3D
{
    /// <summary>
    /// Custom settings extension, for Monitor3D.
    /// </summary>
    public class Monitor3DSettings : Settings
    {
        /// <summary>
        /// Every setting is stored under this same flag value, so the getters and setters must pass
        /// the same value that Init used.
        /// </summary>
        uint flags = 1;

        public Monitor3DSettings()
        {
            // Every key read or written by the properties below must be initialised here with its
            // default, or Clone and the accessors would refer to keys that do not exist.
            InitString("DisplayID", flags, String.Empty);
            InitBool("ScaleToFit", flags, true);
            InitBool("EnableDeinterlace", flags, false);
            InitBool("AdjustLevels", flags, false);
            InitBool("EnableVSync", flags, false);
            InitBool("EnableHostGLSharing", flags, true);
            // Zero means no added latency; GetLatencyStats then reports zero.
            InitUInt32("LatencyBias", flags, 0);
        }

        /// <summary>
        /// Query for the ID of the secondary display device.
        /// </summary>
        public string DisplayID
        {
            get { return base.GetString("DisplayID", flags); }
            set { base.SetString("DisplayID", flags, value); }
        }

        /// <summary>
        /// Query for the vertical fill setting.
        /// </summary>
        public bool ScaleToFit
        {
            get { return base.GetBool("ScaleToFit", flags); }
            set { base.SetBool("ScaleToFit", flags, value); }
        }

        public bool EnableDeinterlace
        {
            get { return base.GetBool("EnableDeinterlace", flags); }
            set { base.SetBool("EnableDeinterlace", flags, value); }
        }

        /// <summary>
        /// Query for the adjust levels setting.
        /// </summary>
        public bool AdjustLevels
        {
            get { return base.GetBool("AdjustLevels", flags); }
            set { base.SetBool("AdjustLevels", flags, value); }
        }

        /// <summary>
        /// Query for the VSync setting.
        /// </summary>
        public bool EnableVSync
        {
            get { return base.GetBool("EnableVSync", flags); }
            set { base.SetBool("EnableVSync", flags, value); }
        }

        /// <summary>
        /// Query for the HostGLSharing setting.
        /// </summary>
        public bool EnableHostGLSharing
        {
            get { return base.GetBool("EnableHostGLSharing", flags); }
            set { base.SetBool("EnableHostGLSharing", flags, value); }
        }

        public uint LatencyBias
        {
            get { return base.GetUInt32("LatencyBias", flags); }
            set { base.SetUInt32("LatencyBias", flags, value); }
        }

        /// <summary>
        /// Return a copy of this settings object.
        /// </summary>
        public Monitor3DSettings Clone()
        {
            // Copies field by field, so any setting added later must also be copied here or clones
            // will carry its default.
            Monitor3DSettings clone = new Monitor3DSettings();
            clone.DisplayID = this.DisplayID;
            clone.ScaleToFit = this.ScaleToFit;
            clone.EnableDeinterlace = this.EnableDeinterlace;
            clone.AdjustLevels = this.AdjustLevels;
            clone.EnableVSync = this.EnableVSync;
            clone.EnableHostGLSharing = this.EnableHostGLSharing;
            clone.LatencyBias = this.LatencyBias;
            return clone;
        }
    }
}
