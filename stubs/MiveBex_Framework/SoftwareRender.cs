// Stand-in for the maker's MiveBex_Framework: not a renderer, only a 32-bit pixel buffer in native
// memory that DistributionViewer clears, sets dots in and shows on its window.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;

namespace MiveBex_Framework.Graphics
{
    public unsafe struct SoftwareRender
    {
        public int width;
        public int height;
        public int* pixels;

        public void SetSize(int newWidth, int newHeight)
        {
            Free();
            width = newWidth;
            height = newHeight;
            pixels = (int*)Marshal.AllocHGlobal(width * height * 4);
        }

        public void Clear(int color)
        {
            for (int i = 0; i < width * height; i++)
                pixels[i] = color;
        }

        /// <summary>
        /// Sets one pixel to an RGB color such as 0xFF0000, stored opaque; points outside the
        /// buffer are skipped.
        /// </summary>
        public void SetPixel(int x, int y, int color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height)
                pixels[y * width + x] = color | unchecked((int)0xFF000000);
        }

        public void Present(IntPtr window)
        {
            if (width <= 0 || height <= 0)
                return;
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(window))
            using (Bitmap bitmap = new Bitmap(width, height, width * 4, PixelFormat.Format32bppRgb, (IntPtr)pixels))
                graphics.DrawImageUnscaled(bitmap, 0, 0);
        }

        public void Free()
        {
            if (pixels != null)
                Marshal.FreeHGlobal((IntPtr)pixels);
            pixels = null;
        }
    }
}
