/*
 * Reads image sizes and builds thumbnails, first through the COM imaging factory
 * IImageWrapper.Factory. If that path throws, the file is loaded into a GDI+ Bitmap and scaled
 * instead. GetThumbnail calls GetThumbnailUnwrapped and wraps its result in an OpenGLImage when
 * GlobalSettings.UseDirectDraw is set. GetThumbnailUnwrapped returns a PictureWrapper around the
 * drawn Bitmap, or null when nothing was drawn.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using ThrottleLibrary.Util;
using ThrottleLibrary.Util.Images;

namespace ThrottleLibrary.util
{
    public class Imaging
    {
        /// <summary>
        /// Returns Size.Empty on any failure, including a missing file or codec, so callers must
        /// test for an empty size rather than catch an exception.
        /// </summary>
        public static Size getImageSize(string path)
        {
            try
            {
                IImage objImage = null;
                IImageWrapper.Factory.CreateImageFromFile(path, out objImage);
                ImageInfo imgInfo;
                objImage.GetImageInfo(out imgInfo);
                // The COM image is released as soon as its info is read, because only Width and
                // Height are needed afterwards.
                Marshal.ReleaseComObject(objImage);
                return new Size((int)imgInfo.Width,(int) imgInfo.Height);
            }
            catch (Exception)
            {
                //Not found image codecs
                return Size.Empty;
            }
        }

        /// <summary>
        /// Return a thumbnail. Tries first with nice and cool image tools, falls back
        /// to next alternative. 
        /// </summary>
        public static ThrottleImage GetThumbnail(string path, int Width, int Height)
        {
            ThrottleImage thumbnail = GetThumbnailUnwrapped(path, Width, Height);
            // The setting is read on each call, so changing it affects only thumbnails requested
            // later.
            if (GlobalSettings.UseDirectDraw)
            {
                thumbnail = new OpenGLImage(thumbnail);
            }
            return thumbnail;
        }

        /// <summary>
        /// Returns a thumbnail, but in it's image tyet. No wrapping.
        /// </summary>
        public static ThrottleImage GetThumbnailUnwrapped(string path, int Width, int Height)
        {
            Bitmap bmp = null;
            //Tries with prefered image methods
            IImage objImage = null, objThumbnail = null;
            try
            {
                IImageWrapper.Factory.CreateImageFromFile(path, out objImage);
                if (objImage != null)
                {
                    ImageInfo imgInfo;
                    objImage.GetImageInfo(out imgInfo);
                    // A zero Width or Height means keep the aspect ratio. For example, Height 60
                    // on a 400x300 image gives Width 60*400/300 = 80. If both are zero, nothing is
                    // drawn and null is returned.
                    if (Width == 0)
                    {
                        //Keep proportions.
                        Width = (int)(Height * imgInfo.Width / imgInfo.Height);
                    }
                    else if (Height == 0)
                    {
                        //Keep propotions
                        Height = (int)(Width * imgInfo.Height / imgInfo.Width);
                    }
                    if (Width != 0 && Height != 0)
                    {
                        // The codec scales to the requested size itself. The result is then drawn
                        // onto a new Bitmap through its device context, and the HDC is released
                        // before the Graphics is disposed.
                        objImage.GetThumbnail((uint)Width, (uint)Height,
                               out objThumbnail);
                        bmp = new Bitmap(Width, Height);
                        Rectangle rect = new Rectangle(0, 0, Width, Height);
                        Graphics g = Graphics.FromImage(bmp);
                        IntPtr hdc = g.GetHdc();
                        objThumbnail.Draw(hdc, ref rect, IntPtr.Zero);
                        g.ReleaseHdc(hdc);
                        g.Dispose();
                        Marshal.ReleaseComObject(objThumbnail);

                    }
                    Marshal.ReleaseComObject(objImage);
                }
            }
            catch (Exception)
            {
                //Falls back to direct loading method
                Bitmap source = new Bitmap(System.IO.Path.GetFullPath(path));
                // This runs when the COM path throws at any point, and Width and Height may
                // already hold values computed there. An exception while loading the file here
                // goes to the caller.
                if (source != null)
                {
                    if (Width == 0)
                    {
                        // This uses integer arithmetic, so the ratio truncates. For example,
                        // Height 50 on a 300x200 source gives 50*300/200 = 75.
                        Width = Height * source.Width / source.Height;
                    }
                    else if (Height == 0)
                    {
                        Height = Width * source.Height / source.Width;
                    }
                    if (Width != 0 && Height != 0)
                    {
                        bmp = new Bitmap(Width, Height);
                        Rectangle rect = new Rectangle(0, 0, Width, Height);
                        Rectangle srcRect = new Rectangle(0, 0, source.Width, source.Height);
                        Graphics g = Graphics.FromImage(bmp);
                        // The whole source rectangle is scaled into the target in one DrawImage
                        // call.
                        g.DrawImage(source, rect, srcRect, GraphicsUnit.Pixel);
                        g.Dispose();
                    }
                    source.Dispose();
                }
            }
            objImage = null;
            objThumbnail = null;
            // Only the Bitmap survives the method. It is returned inside a PictureWrapper, or null
            // when no size could be drawn.
            return bmp != null ? new PictureWrapper(bmp) : null;
        }
    }
}
