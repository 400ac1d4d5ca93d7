using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using Microsoft.WindowsMobile.PocketOutlook;
using ThrottleLibrary.Componentes;

namespace ThrottleLibrary.Util
{
    /// <summary>
    /// Loads a contact's photo in the background. A contact with a photo gets it, drawn at the
    /// component's size, as its bm and is repainted; one without stays shown as text.
    /// </summary>
    public class ContactLoading
    {
        public static void loadContact(Contacto contacto, Contact c)
        {
            ThreadPool.QueueUserWorkItem(delegate(object o)
            {
                try
                {
                    Image picture = c.Picture;
                    if (picture == null) return;
                    Bitmap bmp = new Bitmap(contacto.Width, contacto.Height);
                    using (Graphics g = Graphics.FromImage(bmp))
                    {
                        g.DrawImage(picture, new Rectangle(0, 0, contacto.Width, contacto.Height), new Rectangle(0, 0, picture.Width, picture.Height), GraphicsUnit.Pixel);
                    }
                    picture.Dispose();
                    contacto.bm = bmp;
                    contacto.text = false;
                    contacto.Parent.PaintComponent(contacto);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("" + e, "Exception loading contact photo");
                }
            });
        }
    }
}
