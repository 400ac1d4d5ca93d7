/*
 * Turns a contact reference of the form id or id:width:height into a drawable image. GetPicture
 * opens the contact through the Pocket Outlook API and returns the configured no-photo image when
 * the contact has no picture. Otherwise it wraps the picture either whole or cropped and scaled by
 * GetClippedImage, which copies pixels through native GDI calls.
 */
using System;
using Microsoft.WindowsMobile.PocketOutlook;
using System.ComponentModel;
using System.Drawing;
using System.Diagnostics;

namespace ThrottleLibrary.Util.Images
{
    public class ContactPictureWrapper
    {

        private static PropertyDescriptor itemIdPD;
        private static OutlookSession ol;

        public static ThrottleImage GetPicture(string path)
        {

            string[] subcommands = path.Split(':');

            if (subcommands.Length >= 1)
            {

                // A non-numeric id makes int.Parse throw, and ContactForId throws when no contact
                // opens, so only a missing picture leads to the fallback image.
                Contact c = ContactForId((int.Parse(subcommands[0])));

                Image image = c.Picture;

                if (image == null)
                {

                    return Config.Current.nofoto;
                }

                // A two-part string such as "12:60" gives the whole picture; "12:60:80" gives a
                // 60x80 crop.
                if (subcommands.Length == 3)
                {
                    return new PictureWrapper(GetClippedImage(image, int.Parse(subcommands[1]), int.Parse(subcommands[2]), 2, 3));
                }
                else
                {
                    return new PictureWrapper(image);
                }
            }

            return null;
        }


        /// <summary>
        /// Looked up once through TypeDescriptor and cached in the static field.
        /// </summary>
        private static PropertyDescriptor ItemIdPD
        {
            get
            {

                if (itemIdPD == null)
                {
                    PropertyDescriptorCollection pdc = TypeDescriptor.GetProperties(typeof(Contact));

                    itemIdPD = pdc.Find("ItemId", false);

                }

                return itemIdPD;

            }
        }
        /// <summary>
        /// Created on first access and kept for later calls.
        /// </summary>
        private static OutlookSession OS
        {
            get
            {

                if (ol == null)
                {

                    ol = new OutlookSession();



                }

                return ol;

            }


        }

        public static Contact ContactForId(Int32 id)
        {
            ItemId itemId = new ItemId(id);

            try
            {

                return new Contact(itemId);

            }
            catch (Exception)
            {

                // Any failure is replaced by one message carrying the id, and the original
                // exception is not attached.
                throw new System.Exception("Unable to find Contact for id : " + id);
            }


        }



        /// <summary>
        /// Takes the largest source rectangle with the target's aspect ratio, offsets it by the
        /// leftover size divided by XFactor or YFactor, and stretches it into a new Width x Height
        /// bitmap. With the factors 2 and 3 used above, a 100x200 picture into 50x50 has ratio 1,
        /// so the source is 100x100 at y=(200-100)/3=33, one third down rather than centred; a
        /// 200x100 picture gives x=(200-100)/2=50.
        /// </summary>
        private static Image GetClippedImage(Image img, int Width, int Height, int XFactor, int YFactor)
        {


            Image copiedBitmap = new Bitmap(Width, Height);
            Rectangle destRect = new Rectangle(0, 0, Width, Height);
            Rectangle srcRect;

            float ratio = (float)Width / (float)Height;


            //Recorta un rectango centrado con la proporcion deseada
            if (ratio >= ((float)img.Width / ((float)img.Height)))
            {

                srcRect = new Rectangle(0, (img.Height - (int)(((float)img.Width / ratio))) / YFactor, img.Width, (int)((float)img.Width / ratio));



            }
            else
            {
                srcRect = new Rectangle((img.Width - (int)((float)img.Height * ratio)) / XFactor, 0, (int)((float)img.Height * ratio), img.Height);


            }

            // A failed copy is only logged, and the new bitmap is still returned with whatever it
            // holds.
            try
            {
                Graphics graphicsSource = Graphics.FromImage(img);
                Graphics graphicsDest = Graphics.FromImage(copiedBitmap);

                IntPtr hdcSrc = graphicsSource.GetHdc();
                IntPtr hdcDest = graphicsDest.GetHdc();
                PlatformAPIs.SetStretchBltMode(hdcDest, PlatformAPIs.StretchMode.STRETCH_ANDSCANS);

                PlatformAPIs.StretchBlt(hdcDest, 0, 0, Width, Height, hdcSrc, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, 0xCC0020);

                graphicsDest.ReleaseHdc(hdcDest);
                graphicsDest.Dispose();

                graphicsSource.ReleaseHdc(hdcSrc);
                graphicsSource.Dispose();

            }
            catch (Exception e)
            {
                Debug.WriteLine(e + "", "Exception");
            }




            // The input image is disposed, so callers must not use it afterwards; GetPicture
            // passes the contact's picture straight in.
            img.Dispose();
            return copiedBitmap;


        }


    }


}
