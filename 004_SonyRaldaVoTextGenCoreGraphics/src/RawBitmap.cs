/*
 * Describes a block of pixel memory by its start pointer, row stride, size and pixel format,
 * either wrapping memory owned elsewhere or committing its own through VirtualAlloc. Only memory
 * from the allocating constructor is released: Dispose and the finalizer both route to
 * Dispose(bool), which frees the allocation once and marks the object disposed.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Sony.RaldaVo.TextGen.CorePrimitives;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    /// <summary>
    /// This class is used as an alloc-free replacement for System.Drawing.Bitmap when
    /// only using System.Drawing.Bitmap as a way to expose
    /// (1) locked pixel data
    /// (2) pixel format of a bitmap buffer
    /// (3) width and height of the bitmap
    /// 
    /// This is done by copying all the meta-data from an actual System.Drawing.Bitmap
    /// BitmapData.
    /// </summary>
    public class RawBitmap : IDisposable
    {
        #region Constructors
        /// <summary>
        /// Wraps an existing buffer; allocation stays zero, so disposing never frees scan0 and the
        /// caller keeps ownership of that memory.
        /// </summary>
        public RawBitmap(
            IntPtr scan0,
            int stride,
            int width,
            int height,
            PixelFormat pxlFormat
        )
        {
            this.scan0 = scan0;
            this.stride = stride;
            this.width = width;
            this.height = height;
            this.pxlFmt = pxlFormat;
        }
		
        /// <summary>
        /// Commits stride × height bytes of read-write memory whose pages VirtualAlloc hands back
        /// zero-filled; if VirtualAlloc fails it returns zero, leaving Scan0 zero and nothing to
        /// free.
        /// </summary>
        public RawBitmap(
            int width,
            int height,
            PixelFormat pxlFormat
        )
        {		
            int newStrideBytes = calculateStride(width, pxlFormat);
            int cbValue = newStrideBytes * height;

            allocation = VirtualAlloc(
                /* I */ new IntPtr( 0 ),
                /* I */ new UIntPtr( ( uint ) cbValue ), 
                /* I */ MEM_COMMIT | MEM_RESERVE, 
                /* I */ PAGE_READWRITE 
            );

            cbAlloc = cbValue;

            this.stride = newStrideBytes;
            this.scan0 = new IntPtr(allocation.ToInt64());

            this.width = width;
            this.height = height;
            this.pxlFmt = pxlFormat;
        }
		
        #endregion

        #region Public Properties
        public IntPtr Scan0 { get { return scan0; } }
        public Int32 Stride { get { return stride; } }
        public Int32 Width { get { return width; } }
        public Int32 Height { get { return height; } }
        public PixelFormat PixelFormat { get { return pxlFmt; } }
        #endregion
        #region Private Methods
        /// <summary>
        /// Bytes per pixel times width, padded up to a multiple of 4: 3 bytes per pixel at width 5
        /// gives 15, stored as a 16-byte stride.
        /// </summary>
        private int calculateStride(Int32 width, PixelFormat pxlFormat)
        {
            int bppFactor = ImageLock.BytesPerPixelFromPixelFormat(pxlFormat);
            // rows are aligned to 4 bytes
            return Macro.alignPow2(bppFactor * width, 4);		
        }
        #endregion
        #region Cleanup methods
		
        /// <summary>
        /// Finalization is suppressed after freeing, since nothing is left for the finalizer to
        /// release.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }
		
        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // MEM_RELEASE takes a size of zero with the base address VirtualAlloc returned and
                // releases the whole region at once. The disposed flag keeps a second Dispose or
                // the finalizer from freeing it twice.
                if(allocation.ToInt64() != 0)
                {
                    VirtualFree(
                        /* I */ allocation,
                        /* I */ new UIntPtr(0), 
                        /* I */ MEM_RELEASE 
                    );
                }

                disposed = true;
            }
        }

        /// <summary>
        /// Frees the allocation for owners that never call Dispose.
        /// </summary>
        ~RawBitmap()
        {
            Dispose(false);
        }
        #endregion

        #region Private Members
        private IntPtr allocation = new IntPtr();
        private Int32 cbAlloc;

        private IntPtr scan0;
        private Int32  stride;

        private Int32 width;
        private Int32 height;
        private PixelFormat pxlFmt;

        private bool disposed;
        #endregion

        #region Win32 APIs
        // Win32 Memory management API constants 
        private const uint MEM_COMMIT   = 0x1000; 
        private const uint MEM_RESERVE  = 0x2000; 

        private const uint PAGE_NOACCESS = 0x02; 
        private const uint PAGE_READONLY = 0x02; 
        private const uint PAGE_READWRITE = 0x04; 

        private const uint MEM_DECOMMIT = 0x4000; 
        private const uint MEM_RELEASE  = 0x8000; 

        [DllImport("kernel32.dll", SetLastError=true)] 
        private static extern IntPtr VirtualAlloc(
            /* I */ IntPtr      lpAddress, 
            /* I */ UIntPtr     dwSize,
            /* I */ uint        flAllocationType,
            /* I */ uint        flProtect); 

        [DllImport("kernel32.dll", SetLastError=true)] 
        private static extern bool VirtualFree(
            /* I */ IntPtr      lpAddress, 
            /* I */ UIntPtr     dwSize,
            /* I */ uint        dwFreeType);
        #endregion
    }
}
