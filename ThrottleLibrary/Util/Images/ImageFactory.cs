/*
 * Maps a path string to a ThrottleImage, choosing the implementation from a global rendering
 * setting and the form of the path. When GlobalSettings.UseDirectDraw is set, GetInstance sends
 * every path to OpenGLImage, first swapping executable or shortcut paths for their icon from the
 * application database; otherwise it calls GetInstanceUnwrapped. That method reads a leading colon
 * as a virtual source, either a contact picture or a thumbnail. Anything else is a file whose
 * loader is chosen by extension, and empty, missing or unrecognised virtual paths give null.
 */
using System;
using System.IO;
using ThrottleLibrary.Componentes.AppDB;
using ThrottleLibrary.util;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Diagnostics;


namespace ThrottleLibrary.Util.Images
{
    public class ImageFactory
    {

        public static ThrottleImage GetInstance(string path)
        {
            if (path == null || path.Length == 0) 
            {
                return null;
            }

            if (GlobalSettings.UseDirectDraw)
            {
                // The suffix test has no dot, so any path ending in those letters qualifies; a
                // path absent from the database keeps its own value.
                if (path.EndsWith("exe") || path.EndsWith("lnk"))
                {
                    string iconPath = (AppDB.GetInstance().apps.ContainsKey(path) ? AppDB.GetInstance().apps[path].GetIcon() : null);

                    if (iconPath != null)
                    {
                        path = iconPath;
                    }
                }
                return new OpenGLImage(path);
            }
            else
            {
                return GetInstanceUnwrapped(path);
            }
        }

        public static ThrottleImage GetInstanceUnwrapped(string path)
        {
            ThrottleImage image = null;

            if (path.Length == 0)
            {
                return null;
            }

            // Any other colon-prefixed path leaves image null.
            if (path[0] == ':')
            {
                if (path.StartsWith(":Contact:"))
                {
                    // Only the text after the prefix is passed on, e.g. ":Contact:12:60:80" passes
                    // "12:60:80".
                    image = ContactPictureWrapper.GetPicture(path.Substring(":Contact:".Length));
                }
                else if (path.StartsWith(":Thumb:"))
                {
                    // Splitting ":Thumb:\a.jpg:?:96" gives "", "Thumb", "\a.jpg", "?", "96"; a
                    // leading '?' means 0 for that side, so this asks for width 0 and height 96.
                    string[] subcommands = path.Split(':');
                    int wThumb = (subcommands[3][0] == '?' ? 0 : int.Parse(subcommands[3]));
                    int hThumb = (subcommands[4][0] == '?' ? 0 : int.Parse(subcommands[4]));

                    image = util.Imaging.GetThumbnailUnwrapped(subcommands[2], wThumb, hThumb);
                }
                
                
            }
            else
            {
                // A path is accepted if the PNG pool already holds it, even when no such file
                // exists.
                if (!PngPool.Contains(path) && !File.Exists(path))
                {
                    System.Diagnostics.Debug.WriteLine("File " + path + " not found ");
                    return null;
                }
                if (path.EndsWith(".png"))
                {
                    image = new Png(path);
                }
                else if (path.EndsWith(".jpg") || path.EndsWith(".jpeg") || path.EndsWith(".gif") || path.EndsWith("bmp"))
                {
                    image = new PictureWrapper(path);
                }
                else
                {
                    // Executables and shortcuts found in the application database are replaced by
                    // their icon path; all other names, including unknown extensions, are loaded
                    // as Png.
                    if (path.EndsWith("exe") || path.EndsWith("lnk"))
                    {
                        string iconPath = (AppDB.GetInstance().apps.ContainsKey(path) ? AppDB.GetInstance().apps[path].GetIcon() : null);

                        if (iconPath != null)
                        {
                            path = iconPath;
                        }
                    }
                    Png tmp = new Png(path);
                    uint width = tmp.Width;
                    image = tmp;
                }


            }

            return image;

        }
    }
}
