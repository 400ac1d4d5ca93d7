using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace ThrottleLibrary.Util.Images
{
    public class PngGroup
    {
      
         private struct PNGGROUPINFO
        {// Info about a group of images(pngs inside the picture)
            // that is to be drawn

            // Desired position
            public int X;
            public int Y;

            // Size of the desired image
            public int Width;
            public int Height;

            public IntPtr bitmap;
            public IntPtr Old;
            public IntPtr hDC; 	// must be received from the Start function
            public IntPtr dst;
        };
        [DllImportAttribute("graphics.dll", EntryPoint = "PaintPngGroupStretched")]
        private extern static bool PaintPngGroupStretched(IntPtr hdc,
        int X, // destination x
        int Y, // destination y
        int cxWinSize, // destination width
        int cyWinSize, // destination height
        PNGGROUPINFO group, ref PngPool.PngPoolElement.PNGINFO info);
        [DllImportAttribute("graphics.dll", EntryPoint = "EndRenderingGroup")]
        private extern static bool EndRenderingGroup(IntPtr hdc, PNGGROUPINFO info);
        [DllImportAttribute("graphics.dll", EntryPoint = "StartRenderingGroup")]
        private extern static bool StartRenderingGroup(IntPtr hdc,
        int X, int Y, // x and y position on the device
        int Width, int Height, ref PNGGROUPINFO group);
        /* Start rendering a group of images... must pass a device context
         that will be blitted to the desired device context on the 
        EndRenderingGroup function.
         */
        private PNGGROUPINFO group;
        private IntPtr hdc;
        public PngGroup(IntPtr hdc, int X, int Y, int Width, int Height)
        {
            this.hdc = hdc;
            // The native side fills group, including the hDC that later draws must use.
            PngGroup.StartRenderingGroup(hdc, X, Y, Width, Height, ref group);
        }
        public IntPtr GetHDC()
        {

            return group.hDC;
        }

        public void Draw(ThrottleImage png,int X, int Y, int Width, int Height) 
        {
                
            if (png is Png)
            {
                lock (((Png)png).png)
                {
                    ((Png)png).png.Use();
                    PngGroup.PaintPngGroupStretched(hdc, X, Y, Width, Height, group, ref ((Png)png).png.innerpng);
                                
                }
            }
            else
            {

                // Non-PNG images draw straight onto the group's surface, so coordinates are made
                // relative to the group origin.
                png.Draw(group.hDC, X - group.X, Y - group.Y, Width, Height);
                    

            }
          
        }

        /// <summary>
        /// Copies the group surface onto hdc; call once after all Draw calls.
        /// </summary>
        public void Commit(IntPtr hdc)
        {
            PngGroup.EndRenderingGroup(hdc, group);
        }
    }
}
