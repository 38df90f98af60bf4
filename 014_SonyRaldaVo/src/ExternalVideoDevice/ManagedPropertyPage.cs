/*
 * Base class that hosts a Windows Forms user control as an OLE property page. The host drives it
 * through IPropertyPage: SetPageSite supplies the site, and SetObjects passes in the object to
 * edit, which is handed to the virtual SetObject. Activate creates the control as a child of the
 * host's window, and Deactivate destroys it. Derived classes override SetObject, the page-info
 * properties and Apply, and call OnPageDirty when a value changes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using Sony.RaldaVo;
using Sony.RaldaVo.ExternalVideoDevice;

namespace Sony.RaldaVo.ExternalVideoDevice
{
    public class ManagedPropertyPage : UserControl, IPropertyPage
    {
        public ManagedPropertyPage()
        {
            this.Size = DefaultPageSize;
        }

        #region Internal properties

        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams	cp = base.CreateParams;

                // While a host window is set, the native window is created as its child; otherwise
                // the default parent is used.
                if (IntPtr.Zero != myParentHwnd)
                {
                    cp.Parent = myParentHwnd;
                }

                return cp;
            }
        }

        #endregion

        #region IPropertyPage methods

        public virtual void SetPageSite(IPropertyPageSite pSite)
        {
            // The old site's COM wrapper is released only when the site is cleared with null, not
            // when one site replaces another.
            if ((null != this.PageSite) && (null == pSite) && Marshal.IsComObject(this.PageSite))
            {
                Marshal.ReleaseComObject(this.PageSite);
            }
            this.PageSite = pSite;
        }

        public virtual void Activate(IntPtr hwndParent, ref RECT rect, bool modal)
        {
            // The parent must be stored before CreateControl, because creating the handle reads
            // CreateParams, which uses it.
            this.myParentHwnd = hwndParent;
            Move(ref rect);
            this.CreateControl();
            this.Show();
        }

        public virtual void Deactivate()
        {
            if (this.IsHandleCreated)
            {
                // Destroying the handle can raise exceptions in some hosting contexts,
                // so any failure here is ignored.
                try
                {
                    this.DestroyHandle();
                }
                catch (Exception)
                {
                }

                // Clearing the parent lets the next Activate create the window under a new host
                // window.
                this.myParentHwnd = IntPtr.Zero;
            }
        }

        public virtual void GetPageInfo(IntPtr pPageInfo)
        {
            PROPPAGEINFO info = new PROPPAGEINFO();
            // The host's structure is read in, and its title, size, doc string, help file and
            // context are overwritten from the virtual properties. It is then written back without
            // freeing the old contents.
            Marshal.PtrToStructure(pPageInfo, info);
            info.pszTitle = PageTitle;
            info.size     = PageSize;
            info.pszDocString = DocString;
            info.pszHelpFile = HelpFile;
            info.dwHelpContext = HelpContext;
            Marshal.StructureToPtr(info, pPageInfo, false);
        }

        public virtual void SetObjects(uint cObjects, IntPtr[] objects)
        {
            if (0 == cObjects)
            {
                SetObject(null);
                return;
            }

            // Only a count of exactly one reaches SetObject with an object; a count above one
            // leaves SetObject uncalled.
            if (1 == cObjects)
            {
                object o = Marshal.GetObjectForIUnknown(objects[0]);
                SetObject(o);
            }
        }

        public virtual void Show(uint nCmdShow)
        {
        }

        public virtual void Move(ref RECT rect)
        {
            this.Bounds = rect.Rectangle;
        }

        public virtual int IsPageDirty()
        {
            // Follows the COM convention: S_OK means dirty, S_FALSE means clean.
            if (this.IsDirty)
            {
                return NativeConstants.S_OK;
            }
            else
            {
                return NativeConstants.S_FALSE;
            }
        }

        public virtual void Apply()
        {
            // Only clears the dirty flag; a derived override that saves values must clear it too,
            // or IsPageDirty keeps reporting S_OK.
            this.IsDirty = false;
        }

        public virtual void Help(string helpDir)
        {
        }

        public virtual void TranslateAccelerator(IntPtr msg)
        {
        }

        #endregion

        #region Other public methods

        public virtual void SetObject(object obj)
        {
            // derived class overrides to set the object
        }

        #endregion

        #region Virtual methods for derived class

        protected virtual string PageTitle
        {
            get
            {
                return "Managed Property Page";
            }
        }

        protected virtual SIZE PageSize
        {
            get
            {
                return new SIZE(this.Size);
            }
        }

        protected virtual string DocString
        {
            get
            {
                return null;
            }
        }

        protected virtual string HelpFile
        {
            get
            {
                return null;
            }
        }

        protected virtual uint HelpContext
        {
            get
            {
                return 0;
            }
        }

        #endregion

        #region Internal methods

        protected virtual void OnPageDirty()
        {
            // While myIgnorePageDirty is locked, changes do not mark the page dirty.
            if (this.myIgnorePageDirty.Locked)
            {
                return;
            }

            // The site is notified only on the first change after a clean state, not on every
            // change.
            if (this.IsDirty)
            {
                return;
            }

            this.IsDirty = true;
            if (null != this.PageSite)
            {
                this.PageSite.OnStatusChange(PROPPAGESTATUS.DIRTY);
            }
        }

        #endregion

        #region Member variables


        protected static System.Drawing.Size	DefaultPageSize	= new System.Drawing.Size(380, 180);

        protected IPropertyPageSite PageSite;
        protected bool  IsDirty;
        private   IntPtr myParentHwnd = IntPtr.Zero;


        // For preventing handlers to modify the state of controls when the state is actually being set by code
        protected HandlerLock myIgnorePageDirty = new HandlerLock();

        #endregion
    }
}
