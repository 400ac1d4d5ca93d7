/*
 * Keeps one reference-counted image element per path so that Pngs built from the same file share
 * one set of native pixels. Use finds or adds the element for a path and raises its count; Release
 * lowers it and, at zero or below, frees the native image and removes the entry. An element is
 * created unloaded and loads on its first Use call: paths ending in .png are decoded by the native
 * library, and any other path is read as a file whose large shell icon is drawn into a new image.
 * Loading takes the static sync lock before the element's own lock.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using ThrottleLibrary.Util.Images;
using System.Diagnostics;
using System.Drawing;

namespace ThrottleLibrary.Util.Images
{
    public class PngPool
    {
        public class PngPoolElement
        {
            /// <summary>
            /// Shared lock for every load, so only one element decodes a file or builds an icon at
            /// a time.
            /// </summary>
            public static string sync="";
            
            /// <summary>
            /// Packed sequential layout so the fields match the structure the native library fills
            /// and reads; field order and types must stay as they are.
            /// </summary>
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            public struct PNGINFO
            {
                internal bool compressed;
                internal int Height;
                internal int Width;
                internal int piChannels;
                internal png_color BackColor;
                internal IntPtr ppbImage;
                internal IntPtr bitmap;
                internal IntPtr dest;
                public IntPtr hDC;
                internal bool transparent;
                internal IntPtr Old;
                internal PlatformAPIs.BITMAPINFO info;
            } 
            [StructLayout(LayoutKind.Sequential, Pack = 1)]
            internal struct png_color
            {
                byte red, green, blue;
            }
 
            [DllImport("graphics_throttlelauncher.dll",
                EntryPoint="CompressPng", SetLastError=true)]
            static extern bool CompressPng(ref PNGINFO png);
 
            [DllImport("graphics_throttlelauncher.dll",
                EntryPoint="LoadPng", SetLastError=true)]
            static extern bool LoadPng(string filename, ref PNGINFO png);

            [DllImport("graphics_throttlelauncher.dll",
             EntryPoint = "DisposePng", SetLastError = true)]
            static extern bool DisposePng(ref PNGINFO png);

            [DllImport("graphics_throttlelauncher.dll",
                EntryPoint = "PngCreate", SetLastError = true)]
            static extern bool PngCreate(int Width, int Height, ref PNGINFO info);

            [DllImport("graphics_throttlelauncher.dll",
                EntryPoint = "NormalizePng", SetLastError = true)]
            static extern bool NormalizePng(ref PNGINFO png);

            [DllImport("graphics_throttlelauncher.dll",
                EntryPoint = "Diff", SetLastError = true)]
            static extern bool Diff(ref PNGINFO png,ref PNGINFO png2);

            /// <summary>
            /// Counts holders handed out by PngPool.Use; Release frees the element once it falls to
            /// zero.
            /// </summary>
            public int usecount = 0;
            /// <summary>
            /// True stretches the image to the target box when drawn; icon-based elements set it
            /// false.
            /// </summary>
            public bool scale = true;
            public PNGINFO innerpng = new PNGINFO();
            public string path = "";
            /// <summary>
            /// True while no native pixels are held, which makes the next Use load from path.
            /// </summary>
            private bool disposed;

            public PngPoolElement(string path)
            {
                disposed = true;
                this.path = path;
            }

            public PngPoolElement(int Width, int Height)
            {
                // disposed is still false here, so this Use loads nothing; PngCreate below fills
                // the element instead.
                Use();
                path = "";
                PngCreate(Width, Height, ref innerpng);
            }

            internal PngPoolElement(PNGINFO info)
            {
                Use();
                this.path = "";
                innerpng = info;
            }

            /// <summary>
            /// Reloads pixels from path when they have been freed; with an empty path Load returns
            /// at once and the element stays unloaded.
            /// </summary>
            public void Use()
            {
                lock(this)
                {
                    if (disposed)
                    {
                        Load(path);
                    }
                }
            }
            /// <summary>
            /// Draws the file's large shell icon once onto a new image and once onto a mask cleared
            /// to white, then passes both to the native Diff before the mask is freed.
            /// </summary>
            public void GetLargeIcon(string fileName)
            {
                ShellIcon.SHFILEINFO shfi = new ShellIcon.SHFILEINFO();
                ShellIcon.Win32.SHGetFileInfo(fileName, 0, ref shfi,
                    (uint)Marshal.SizeOf(shfi), ShellIcon.Win32.SHGFI_ICON
 | ShellIcon.Win32.SHGFI_LARGEICON);

                Icon icon = System.Drawing.Icon.FromHandle(shfi.hIcon);
                PngCreate(icon.Width,icon.Height, ref innerpng);
                PNGINFO mask = new PNGINFO();
                PngCreate(icon.Width, icon.Height, ref mask);


                Graphics picon = Graphics.FromHdc(innerpng.hDC);
                Graphics pmask = Graphics.FromHdc(mask.hDC);
                picon.DrawIcon(icon, 0, 0);
                pmask.Clear(Color.White);
                pmask.DrawIcon(icon, 0, 0);

                ShellIcon.DestroyIcon(shfi.hIcon);
                icon.Dispose();
                picon.Dispose();
                pmask.Dispose();
                Diff(ref innerpng, ref mask);
                DisposePng(ref mask);
                // Marks the image as unscaled: drawing centres it at its own size instead of
                // stretching it.
                this.scale = false;
            }

            private void Load(string path)
            {
                lock(sync)
                {
                    // A null or empty path leaves disposed set, so every later Use calls Load
                    // again and returns here.
                    if (path == null || path.Length <= 0)
                    {
                        return;
                    }
                    lock(this) { 
                    // The suffix test is case-sensitive: "photo.PNG" takes the shell icon branch,
                    // not the png decoder.
                    if (!path.EndsWith(".png"))
                    {
                        disposed = false;
                        GetLargeIcon(path);
                    }
                    else
                    {

                        // On a failed decode the element stays unloaded and the exception reaches
                        // whoever called Use.
                        if (!LoadPng(path, ref this.innerpng))
                        {
                            disposed = true;
                            throw new Exception("Error loading png file: " + path);
                        }
                    disposed = false;
                    }}

                }
            }

            public void Dispose()
            {
                lock(this)
                {
                    // Icon-based elements (scale false) are freed too; the next Use loads the icon
                    // again.
                    if (!disposed)
                    {
                        disposed = true; 
                        DisposePng(ref this.innerpng);
                        innerpng.ppbImage = IntPtr.Zero;
                    }
                }
            }
            

        }

        /// <summary>
        /// Keyed by the path string exactly as passed to Use.
        /// </summary>
        private static Dictionary<string, PngPoolElement> pool = new Dictionary<string,PngPoolElement>();
        /// <summary>
        /// Lookup and insert run under the pool lock, so two callers with one path get the same
        /// element; the count is raised after the lock is released.
        /// </summary>
        public static PngPoolElement Use(string path)
        {
            PngPoolElement ret = null;
            lock(pool)
            {
                if (pool.ContainsKey(path))
                {
                    ret = pool[path];
                }
                else
                {
                    ret = new PngPoolElement(path);
                    pool[path]= ret;
                }
            }
            ret.usecount++;
            return ret;
        }

        public static bool Contains(string path)
        {
            return pool.ContainsKey(path);
        }
        /// <summary>
        /// Null is ignored; at a count of zero or less the element is freed and then removed, if
        /// its path is a key in the pool.
        /// </summary>
        public static void Release(PngPoolElement element)
        {
            if (element == null)
                return;
            lock(pool)
            {
                try
                {
                    element.usecount--;
                    if (element.usecount <= 0)
                    {
                        element.Dispose();
                        if (pool.ContainsKey(element.path))
                            pool.Remove(element.path);
                    }
                }
                catch (Exception e)
                {
                    // Errors while freeing are written to debug output and not rethrown, so
                    // Release does not throw from inside this block.
                    System.Diagnostics.Debug.WriteLine("Error Freeing PngElement " + e);
                }
            }
        }
    }
}
