using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using ThrottleLibrary.Componentes;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Loads the pictures of Imagen components on one background thread, in the order asked, so
    /// a folder of photos does not hold up the screen. Each picture is drawn at the component's
    /// size inside the skin's buttonbackmargin, set as its bm and repainted.
    /// </summary>
    public class ImageLoading
    {
        private static List<Imagen> queue = new List<Imagen>();
        private static Thread worker = null;

        /// <summary>
        /// Size read from the file's header by the imaging library; Size.Empty when it can't be read
        /// that way.
        /// </summary>
        public static Size getImageSize(string path)
        {
            return ThrottleLibrary.util.Imaging.getImageSize(path);
        }

        public static void addLoad(Imagen im)
        {
            lock (queue)
            {
                queue.Add(im);
                if (worker == null)
                {
                    worker = new Thread(new ThreadStart(Run));
                    worker.IsBackground = true;
                    worker.Priority = ThreadPriority.BelowNormal;
                    worker.Start();
                }
            }
        }

        /// <summary>
        /// Drops the loads still waiting for these components (a group being disposed).
        /// </summary>
        public static void RemoveAllLoading(List<AbsComponente> componentes)
        {
            if (componentes == null) return;
            lock (queue)
            {
                foreach (AbsComponente c in componentes)
                {
                    if (c is Imagen) queue.Remove((Imagen)c);
                }
            }
        }

        private static void Run()
        {
            while (true)
            {
                Imagen im;
                lock (queue)
                {
                    if (queue.Count == 0)
                    {
                        worker = null;
                        return;
                    }
                    im = queue[0];
                    queue.RemoveAt(0);
                }
                Load(im);
            }
        }

        private static void Load(Imagen im)
        {
            try
            {
                int m = im.Parent.Skin.buttonbackmargin;
                Bitmap bmp = new Bitmap(im.Width, im.Height);
                using (Bitmap src = new Bitmap(System.IO.Path.GetFullPath(im.path)))
                using (Graphics g = Graphics.FromImage(bmp))
                {
                    g.DrawImage(src, new Rectangle(m, m, im.Width - 2 * m, im.Height - 2 * m), new Rectangle(0, 0, src.Width, src.Height), GraphicsUnit.Pixel);
                }
                lock (im)
                {
                    if (im.disposed)
                    {
                        bmp.Dispose();
                        return;
                    }
                    im.bm = bmp;
                }
                im.Parent.PaintComponent(im);
            }
            catch (Exception e)
            {
                Debug.WriteLine("" + e, "Exception loading " + im.path);
            }
        }
    }
}
