/*
 * Wraps one native OpenCL image handle with its width and height, moving pixels between it and
 * host memory or System.Drawing bitmaps through the native library. Every create and copy call
 * fetches the context or command queue from OpenCLContext.Instance, which is per thread, so
 * SetContext must have run on the calling thread first. Dispose releases the handle once and
 * clears it.
 */
using System;
using System.Runtime.InteropServices;
using System.Linq;
using System.Security;

namespace Sony.RaldaVo.TextGen.CoreGraphics
{
    public class OpenCLImage : IDisposable
    {
        [DllImport("CoreGraphics.Native.dll")]
        [SuppressUnmanagedCodeSecurity()]
        static extern uint CopyOpenCLImageToMemory(
            IntPtr clContext,
            IntPtr clImage,
            [In] IntPtr ptrSrc,
            int cbSrc,
            int width,
            int height
        );

        [DllImport("CoreGraphics.Native.dll")]
        [SuppressUnmanagedCodeSecurity()]
        static extern IntPtr CreateCLImage(
            IntPtr clContext,
            int width,
            int height
        );

        [DllImport("CoreGraphics.Native.dll")]
        [SuppressUnmanagedCodeSecurity()]
        static extern uint CopyMemoryToOpenCLImage(
            IntPtr clImage,
            IntPtr clCommandQueue,
            [In] IntPtr ptrSrc,
            int cbSrc,
            int width,
            int height
        );

        /// <summary>
        /// Copy from bottom-up to topdown style upload
        /// </summary>
        [DllImport("CoreGraphics.Native.dll")]
        [SuppressUnmanagedCodeSecurity()]
        static extern uint FlipCopyMemoryToOpenCLImage(
            IntPtr clImage,
            IntPtr clCommandQueue,
            IntPtr clContext,
            [In] IntPtr ptrSrc,
            int cbSrc,
            int width,
            int height
        );

        [DllImport("CoreGraphics.Native.dll")]
        [SuppressUnmanagedCodeSecurity()]
        static extern void ReleaseOpenCLImage(
                IntPtr clImage
        );

        // Used to get a handle on the underlying OpenCL image object.
        public IntPtr clImage
        {
            get { return m_clImage; }
        }

        /// <summary>
        /// Zero means no image or already released; Dispose checks it before releasing.
        /// </summary>
        private IntPtr m_clImage = IntPtr.Zero;
        private int m_width;
        private int m_height;


        /// <summary>
        /// Wraps an existing handle as given; Dispose on this object releases that handle, so it
        /// should not also be released elsewhere.
        /// </summary>
        public OpenCLImage(IntPtr clImage, int width, int height)
        {
            m_clImage = clImage;
            m_width = width;
            m_height = height;
        }

        /// <summary>
        /// Allocates a width x height image in the current thread's context; its contents are not
        /// set here.
        /// </summary>
        public static OpenCLImage CreateNew(int width, int height)
        {
            IntPtr clImage = CreateCLImage(
                OpenCLContext.Instance.Context,
                width,
                height
            );

            return new OpenCLImage(clImage, width, height);
        }

        /// <summary>
        /// Creates the image, then uploads into it through the current thread's command queue;
        /// cbScanSrc is the source row pitch in bytes and is passed through unchanged.
        /// </summary>
        public static OpenCLImage FromMemory(IntPtr scanSrc, int cbScanSrc, int width, int height)
        {
            IntPtr clImage = CreateCLImage(
                OpenCLContext.Instance.Context,
                width,
                height
            );

            CopyMemoryToOpenCLImage(
                clImage,
                OpenCLContext.Instance.CommandQueue,
                scanSrc,
                cbScanSrc,
                width,
                height
            );

            return new OpenCLImage(clImage, width, height);
        }

        /// <summary>
        /// Uploads into the existing image; the width and height passed in are used for the copy,
        /// not the stored ones.
        /// </summary>
        public void CopyFromMemory(IntPtr scanSrc, int cbScanSrc, int width, int height)
        {
            CopyMemoryToOpenCLImage(
                m_clImage,
                OpenCLContext.Instance.CommandQueue,
                scanSrc,
                cbScanSrc,
                width,
                height
            );
        }

        public void FlipCopyFromMemory(IntPtr scanSrc, int cbScanSrc, int width, int height)
        {
            FlipCopyMemoryToOpenCLImage(
                m_clImage,
                OpenCLContext.Instance.CommandQueue,
                OpenCLContext.Instance.Context,
                scanSrc,
                cbScanSrc,
                width,
                height
            );
        }
        /// <summary>
        /// Locks the whole bitmap read-only in its own pixel format, forwards its Scan0, Stride and
        /// size, and unlocks it once the upload call returns.
        /// </summary>
        public void CopyFromMemory(System.Drawing.Bitmap src)
        {
            System.Drawing.Imaging.BitmapData bmp = src.LockBits(
                new System.Drawing.Rectangle(0, 0, src.Width, src.Height),
                System.Drawing.Imaging.ImageLockMode.ReadOnly,
                src.PixelFormat
            );

            CopyFromMemory(
                bmp.Scan0,
                bmp.Stride,
                bmp.Width,
                bmp.Height
            );

            src.UnlockBits(bmp);
        }

        /// <summary>
        /// Passes the context as the first argument, as the Bitmap overload does.
        /// </summary>
        public void CopyToMemory(IntPtr scan0, int stride)
        {
            // The stored width and height set how much is read back, so the buffer at scan0 must
            // hold m_height rows of stride bytes.
            CopyOpenCLImageToMemory(
                OpenCLContext.Instance.Context,
                m_clImage,
                scan0,
                stride,
                m_width,
                m_height
            );
        }

        /// <summary>
        /// Allocates a 32 bpp premultiplied ARGB bitmap of the stored size, locks it read-write for
        /// the download and returns it unlocked; the caller owns and disposes it.
        /// </summary>
        public System.Drawing.Bitmap CopyToMemory()
        {
            System.Drawing.Bitmap img = new System.Drawing.Bitmap(m_width, m_height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb);
            System.Drawing.Imaging.ImageLockMode rw = System.Drawing.Imaging.ImageLockMode.ReadWrite;
            System.Drawing.Imaging.BitmapData bmp = img.LockBits(new System.Drawing.Rectangle(0, 0, m_width, m_height), rw, img.PixelFormat);

            CopyOpenCLImageToMemory(
                OpenCLContext.Instance.Context,
                m_clImage,
                bmp.Scan0,
                bmp.Stride,
                m_width,
                m_height
            );

            img.UnlockBits(bmp);
            return img;
        }

        /// <summary>
        /// A second call does nothing, because the handle is zeroed after release.
        /// </summary>
        public void Dispose()
        {
            if (m_clImage != IntPtr.Zero)
            {
                ReleaseOpenCLImage(m_clImage);
                m_clImage = IntPtr.Zero;
            }
        }
    }
}
