/*
 * Draws images with OpenGL ES as grids of textures. A static reference-counted cache holds each
 * uploaded tile grid, keyed by file path, by a Png's inner image or by the image object itself, so
 * images with the same source share textures. getCacheEntry uploads and counts a use, and
 * releaseCacheEntry drops a use and deletes the textures at zero. An OpenGLImage is built from a
 * path, a wrapped ThrottleImage or one texture, uploads lazily through Recover when first drawn,
 * and gives its cache use back in Dispose. Draw places, rotates, fades and scales the tile grid as
 * textured triangle strips.
 */
namespace ThrottleLibrary.Util.Images {
    using System;
    using OpenGLES;
    using System.Collections.Generic;

    public partial class OpenGLImage : ThrottleImgRotable {
        
        #region Cache tools

        /// <summary>
        /// Tiling thresholds for LoadTexture: past TRIGGER an elongated image is split into
        /// 64-pixel tiles, and past TRIGGERMAX any image is.
        /// </summary>
        const int TRIGGER = 128;
        const int TRIGGERMAX = 512;

        /// <summary>
        /// Decimal values of the standard OpenGL ES enums passed to the gl wrapper.
        /// </summary>
        const uint GL_VERTEX_ARRAY = 32884;
        const uint GL_TEXTURE_COORD_ARRAY = 32888;
        const uint GL_BLEND = 3042;
        const uint GL_TEXTURE_2D = 3553;
        const uint GL_FLOAT = 5126;
        const uint GL_TRIANGLE_STRIP = 5;

        /// <summary>
        /// One shared upload. used counts the holders, and surface is the tile grid as rows of
        /// columns. width and height are the source image size, and avoidScale tells Draw to keep
        /// the natural size.
        /// </summary>
        class CacheEntry {
            public int used;
            public Texture[][] surface;
            public uint width;
            public uint height;
            public bool avoidScale;
            public OpenGLImage direct;

            public CacheEntry()
            {
                used = 0;
                width = 0;
                height = 0;
                surface = null;
                avoidScale = false;
            }
        }

        static Dictionary<object, CacheEntry> Cache = new Dictionary<object, CacheEntry>(); // direct image caching
        
        /// <summary>
        /// Looks up a path, first reading the image size into a new entry if the path is absent.
        /// With use false only the size is recorded and used is not counted, which the path
        /// constructor relies on. With use true, missing textures are uploaded and used goes up by
        /// one. Paths starting with ":" or not ending in "png" go through ImageFactory instead of
        /// the PNG loader.
        /// </summary>
        static CacheEntry getCacheEntry(string path, bool use)
        {
            lock (Cache) {
                if (path != null && !Cache.ContainsKey(path))  {
                    CacheEntry ce = new CacheEntry();
                    if (!path.StartsWith(":") && path.EndsWith("png")) {
                        if (System.IO.File.Exists(path)) {
                            PngPool.PngPoolElement.PNGINFO img;
                            Png.LoadPngArray(path, out img);
                            ce.width = (uint)img.Width;
                            ce.height = (uint)img.Height;
                            Cache[path] = ce;
                            if (use) {
                                ce.surface = LoadTexture(img);
                            }
                            Png.DestroyPngArray(img);
                        } else {
                            // A missing file gets a placeholder entry that is never stored in
                            // Cache, so the lookup below finds nothing and the caller gets null.
                            ce.width = 0;
                            ce.height = 0;
                            ce.surface = new Texture[][] {
                                new Texture[0]
                            };
                        }
                    } else {
                        ThrottleImage ti = null;
                        try { ti = ImageFactory.GetInstanceUnwrapped(path); } catch (Exception) {
                            System.Diagnostics.Debug.WriteLine("Could not load OpenGL Texture for image: " + path);
                        }
                        if (ti != null) {
                            if (!(ti is OpenGLImage)) { // Copy image, don't reuse OpenGLImage
                                ce.width = ti.Width;
                                ce.height = ti.Height;
                                Cache[path] = ce;
                                if (use) {
                                    ce.surface = LoadTexture(ti);
                                }
                                if (ti is Png) {
                                    ce.avoidScale = !(ti as Png).innerpng.scale;
                                }
                                ti.Dispose();
                            } else // Use this directly, no real benefit
                            {
                                // An OpenGLImage result gets no entry of its own. Its path, when
                                // set, becomes the key looked up below, so an entry is returned
                                // only if that path is already cached.
                                OpenGLImage ogli = ti as OpenGLImage;
                                if (ogli.path != null) {
                                    path = ogli.path;
                                }
                            }
                        } else {
                            ce.width = 0;
                            ce.height = 0;
                            ce.surface = new Texture[][] {
                                new Texture[0]
                            };
                        }
                    }
                }

                CacheEntry ret = null;
                if (path != null && Cache.ContainsKey(path)) {
                    ret = Cache[path];
                    if (ret != null) {
                        if (use) {
                            if (ret.surface == null) {
                                // An entry made earlier with use false has sizes but no textures,
                                // so the source is loaded again here. A failed factory load leaves
                                // an empty grid rather than null, so later calls do not retry.
                                if (!path.StartsWith(":") && path.EndsWith("png")) {
                                    PngPool.PngPoolElement.PNGINFO img;
                                    Png.LoadPngArray(path, out img);
                                    ret.surface = LoadTexture(img);
                                    Png.DestroyPngArray(img);
                                } else {
                                    ThrottleImage ti = null;
                                    try {
                                        ti = ImageFactory.GetInstanceUnwrapped(path);
                                        ret.surface = LoadTexture(ti);
                                    } catch (System.Exception) {
                                        ret.surface = new Texture[][] {
                                        new Texture[0]
                                    };
                                        System.Diagnostics.Debug.WriteLine("Could not load OpenGL Texture for image: " + path);
                                    }
                                    if (ti != null) {
                                        ti.Dispose();
                                    }
                                }
                            }
                            ret.used++;
                        }
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Keys a wrapped image by its Png inner image when it has one, so separate Png wrappers
        /// around the same inner image share one upload. A failed upload, where LoadTexture returns
        /// null, creates no entry and returns null; otherwise each call counts one more use.
        /// </summary>
        static CacheEntry getCacheEntry(ThrottleImage image)
        {
            lock (Cache) {
                Object key = image;
                if (image is Png) {
                    Png pn = image as Png;
                    key = pn.innerpng;
                }

                if (key != null && !Cache.ContainsKey(key)) {
                    Texture[][] tt = LoadTexture(image);
                    if (tt != null) {
                        CacheEntry ce = new CacheEntry();
                        ce.width = image.Width;
                        ce.height = image.Height;
                        ce.surface = tt;
                        Cache[key] = ce;
                    }
                }

                CacheEntry ret = null;
                if (Cache.ContainsKey(key)) {
                    ret = Cache[key];
                    if (ret != null) {
                        ret.used++;
                    }
                }

                return ret;
            }
        }

        /// <summary>
        /// Gives back one use of an entry and accepts the same key forms as the two lookups. At
        /// zero or below, gl.Finish waits for pending GL commands before the tile textures are
        /// deleted, and the entry is removed. Dispose uses the returned flag, which tells whether
        /// an entry was found, to know the shared surface was released.
        /// </summary>
        static bool releaseCacheEntry(object o)
        {
            lock (Cache) {
                if (o is Png) {
                    Png pn = o as Png;
                    o = pn.innerpng;
                }
                if (o != null && Cache.ContainsKey(o)) {
                    CacheEntry ce = Cache[o];
                    ce.used--;
                    if (ce.used <= 0) {
                        if (ce.surface != null) {
                            gl.Finish();
                            foreach (Texture[] tarr in ce.surface) {
                                foreach (Texture t in tarr) {
                                    t.Dispose();
                                }
                            }
                            ce.surface = null;
                        }
                        Cache.Remove(o);
                    }
                    return true;
                }
                return false;
            }
        }

        #endregion

        /// <summary>
        /// surface is either the shared cache grid or, for the texture constructor, a private 1×1
        /// grid. width and height hold the source size that Draw scales from.
        /// </summary>
        Texture[][] surface;
        ThrottleImage embeded;
        bool flip;
        string path;
        bool avoidScale;
        uint width;
        uint height;

        public OpenGLImage(Texture texture)
        {
            surface = new Texture[][] { new Texture[] { texture } };
            width = (uint)texture.Width;
            height = (uint)texture.Height;
        }

        /// <summary>
        /// An empty path leaves path null, so the image can never recover a surface and Clone
        /// returns null. Only the size is fetched here; the textures wait for Recover.
        /// </summary>
        public OpenGLImage(string path)
        {
            if (path.Length > 0) {

                CacheEntry ce = getCacheEntry(path, false);
                if (ce != null) {
                    width = ce.width;
                    height = ce.height;
                    avoidScale = ce.avoidScale;
                }
                this.path = path;
            }
        }

        public OpenGLImage(ThrottleImage ti)
        {
            if (ti is Png) {
                try {
                    throw new Exception();
                } catch (Exception exce) {
                    System.Diagnostics.Debug.WriteLine("" + ti);
                    System.Diagnostics.Debug.WriteLine("" + exce);
                }
            }
            embeded = ti;
        }

        /// <summary>
        /// Scratch buffers reused by every tile in Draw: four (x, y) vertices and four texture
        /// coordinate pairs for one triangle strip.
        /// </summary>
        private float[] texCoords = new float[8];
        private float[] vertices = new float[8];
        private byte alpha = 255;

        /// <summary>
        /// Splits a decoded PNG into a grid of square tiles. By default one tile with side
        /// max(valid width, valid height) holds the whole image. Tiles shrink to 64 when that side
        /// exceeds 128 and the aspect (width/height×100) is outside 75..133, or when the side
        /// exceeds 512. The grid then covers the image rounded up to 64: a 300×100 image gives
        /// width ceil(300/64)×64 = 320 and height 128, so 2 rows of 5 tiles. Any failed tile makes
        /// the whole result null.
        /// </summary>
        public static Texture[][] LoadTexture(PngPool.PngPoolElement.PNGINFO info)
        {
            List<Texture[]> textures = new List<Texture[]>();

            float aspect = 100.0f * info.Width / info.Height;
            int width = info.Width;
            int height = info.Height;

            width = Texture.GetValidTextureDimensionFromSize(width);
            height = Texture.GetValidTextureDimensionFromSize(height);

            int side = Math.Max(width, height);
            width = side;
            height = side;

            // && binds tighter than ||, so a size past TRIGGERMAX is enough on its own to tile.
            if ((aspect > 133 || aspect < 75) && side > TRIGGER || side > TRIGGERMAX) {
                side = 64;

                width = ((int)Math.Ceiling(((float)info.Width) / side)) * side;
                height = ((int)Math.Ceiling(((float)info.Height) / side)) * side;
            }

            for (int h = 0; h < height; h += side) {
                // Get a row
                List<Texture> row = new List<Texture>();

                for (int w = 0; w < width; w += side) {
                    Texture t = LoadTextureSection(info, w, h, side, side);
                    if (t == null) {
                        return null;
                    }
                    row.Add(t);
                }

                textures.Add(row.ToArray());
            }

            return textures.ToArray();
        }

        /// <summary>
        /// Same tiling as the PNG overload, reading pixels from a ThrottleImage through
        /// LoadTextureSection.
        /// </summary>
        public static Texture[][] LoadTexture(ThrottleImage image)
        {
            List<Texture[]> textures = new List<Texture[]>();

            float aspect = 100.0f * image.Width / image.Height;
            int width = (int)image.Width;
            int height = (int)image.Height;

            width = Texture.GetValidTextureDimensionFromSize(width);
            height = Texture.GetValidTextureDimensionFromSize(height);

            int side = Math.Max(width, height);
            width = side;
            height = side;

            if ((aspect > 133 || aspect < 75) && side > TRIGGER || side > TRIGGERMAX) {
                side = 64;

                width = ((int)Math.Ceiling(((float)image.Width) / side)) * side;
                height = ((int)Math.Ceiling(((float)image.Height) / side)) * side;
            }

            for (int h = 0; h < height; h += side) {
                // Get a row
                List<Texture> row = new List<Texture>();

                for (int w = 0; w < width; w += side) {
                    Texture t = LoadTextureSection(image, w, h, side, side);
                    if (t == null) {
                        return null;
                    }
                    row.Add(t);
                }

                textures.Add(row.ToArray());
            }

            return textures.ToArray();
        }

        /// <summary>
        /// Returns the texture use in the same key form it was taken: through the wrapped image for
        /// embedded images, and through the path otherwise. surface is set to null after each
        /// release so the last block, which deletes textures directly, deletes only a grid that no
        /// cache entry released, such as the one from the Texture constructor.
        /// </summary>
        public override void Dispose()
        {
            if (embeded != null) {
                if (surface != null) {
                    uint width = embeded.Width; // This foce me to import image.
                    if (releaseCacheEntry(embeded)) {
                        surface = null; // Tell that there are no surface
                    }
                }
                embeded.Dispose();
            }

            if (path != null && surface != null) {
                releaseCacheEntry(path);
                surface = null; // Tell that there are no surface
            }

            if (surface != null) {
                foreach (Texture[] tarr in surface) {
                    foreach (Texture t in tarr) {
                        t.Dispose();
                    }
                }
                surface = null;
            }
        }

        public override ThrottleImage Clone()
        {
            if (embeded != null) {
                return new OpenGLImage(embeded);
            } else if (path != null) {
                return new OpenGLImage(path);
            }
            return null;
        }

        /// <summary>
        /// Loads the surface lazily and does nothing once one is held. A path image takes the
        /// shared cache grid and counts a use, keeping the size read by its constructor. An
        /// embedded image takes its grid the same way and copies its size from the wrapped image.
        /// </summary>
        public override void Recover()
        {
            if (surface == null) {
                if (path != null) {
                    CacheEntry ce = getCacheEntry(path, true);
                    if (ce != null) {
                        surface = ce.surface;
                        return;
                    }
                } else if (embeded != null) {
                    uint width = embeded.Width; // This force me to import image.

                    // The embedded image can be disposed after upload only if it can reload itself
                    // later. No entry (a tile failed to load) leaves no surface.
                    CacheEntry ce = getCacheEntry(embeded);
                    surface = ce != null ? ce.surface : null;
                    if (surface != null) {
                        this.width = embeded.Width;
                        this.height = embeded.Height;
                        if (embeded is Png) {
                            avoidScale = !(embeded as Png).innerpng.scale;
                        }

                        if (embeded.CanBeRecovered) {
                            embeded.Dispose();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Draws only on OGLGraphics and ignores other graphics. The origin is moved to the
        /// rotation center and rotated by Angle. Each tile is then drawn as a triangle strip at
        /// offsets from that center, so the grid spans the target rectangle.
        /// </summary>
        public override unsafe void Draw(ITLGraphics g, int X, int Y, int Width, int Height)
        {
            if (g is OGLGraphics) {
                OGLGraphics OGLg = g as OGLGraphics;

                Recover();

                if (surface == null || surface.Length==0 || surface[0].Length==0) {
                    return; // No surface in practice (not real but...)
                }

                // Keeps the natural size and centers it in the target rectangle: a 100-pixel image
                // in a 200-pixel box moves X by 50 and draws 100 wide.
                if (avoidScale) {
                    X += (int)((Width - this.Width) / 2);
                    Y += (int)((Height - this.Height) / 2);
                    Width = (int)this.Width;
                    Height = (int)this.Height;
                }

                // Scale from source pixels to target pixels; a tile's target size follows from its
                // texture size, e.g. 64-pixel tiles drawn at twice the source size become 128
                // pixels.
                float scalewidth = Width / (float)this.Width;
                float scaleheight = Height / (float)this.Height;

                int side_Width = (int)(scalewidth * surface[0][0].Width);
                int side_Height = (int)(scaleheight * surface[0][0].Height);

                // Unrotated images turn around the middle of the target rectangle. Rotated ones
                // turn around Center, which is given in source pixels and scaled to the target.
                int centerwidth = Angle == 0 ? Width / 2 : (int)(Center.X * scalewidth);
                int centerheight = Angle == 0 ? Height / 2 : (int)(Center.Y * scaleheight);

                gl.PushMatrix();

                gl.Translatef(X + centerwidth, Y + centerheight, 0);
                gl.Rotatef((float)Angle, 0, 0, 1);
                

                gl.EnableClientState(GL_VERTEX_ARRAY);
                gl.EnableClientState(GL_TEXTURE_COORD_ARRAY);
                
                gl.Enable(GL_BLEND);
                gl.Enable(GL_TEXTURE_2D);

                if (flip) {
                    gl.Scalef(1, -1, 1);
                }

                
                // Multiplies the graphics transparency by this image's alpha. The color is reset
                // to the plain transparency after drawing so that later draws are unaffected.
                if (Alpha != 255) {
                    gl.Color4f(1, 1, 1, OGLg.FTransparency * this.alpha / 255.0f);
                }

                fixed (float* coor = texCoords, pos = vertices) {
                    for (int h = 0; h < surface.Length; ++h) {
                        int currenty = -centerheight + h * side_Height;
                        // Only the last row and column can be partly filled, so there the texture
                        // coordinate stops at the image edge and the quad takes the remaining
                        // target size. For a 300-pixel width in 64-pixel tiles, the fifth column
                        // samples 300/64 − 4 = 0.6875 of its texture; if the width sits in one
                        // 512-wide texture, it samples 300/512 ≈ 0.59.
                        float texBottom = h + 1 == surface.Length ? (float)(this.Height) / surface[h][0].Height - h : 1;
                        int height = h + 1 == surface.Length ? Height - h * side_Height : side_Height;
                        for (int w = 0; w < surface[h].Length; ++w) {
                            int currentx = -centerwidth + w * side_Width;
                            {
                                gl.BindTexture(GL_TEXTURE_2D, surface[h][w].Name);

                                float texRight = w + 1 == surface[h].Length ? (float)(this.Width) / surface[h][w].Width - w : 1;
                                int width = w + 1 == surface[h].Length ? Width - w * side_Width : side_Width;

                                // Texture coordinates are written as (t, s) pairs paired with the
                                // vertex order below, so texBottom spans the vertical direction
                                // and texRight the horizontal.
                                texCoords[0] = 0;
                                texCoords[1] = 0;
                                texCoords[2] = 0;
                                texCoords[3] = texBottom;
                                texCoords[4] = texRight;
                                texCoords[5] = 0;
                                texCoords[6] = texRight;
                                texCoords[7] = texBottom;

                                {
                                    vertices[0] = currentx;
                                    vertices[1] = currenty;

                                    vertices[2] = currentx;
                                    vertices[3] = currenty + height;

                                    vertices[4] = currentx + width;
                                    vertices[5] = currenty;

                                    vertices[6] = currentx + width;
                                    vertices[7] = currenty + height;
                                }
                                {
                                    gl.VertexPointer(2, GL_FLOAT, 0, (IntPtr)pos);
                                    gl.TexCoordPointer(2, GL_FLOAT, 0, (IntPtr)coor);

                                    gl.DrawArrays(GL_TRIANGLE_STRIP, 0, 4);
                                }
                            }
                        }
                    }
                }

                if (Alpha != 255) {
                    gl.Color4f(1, 1, 1, OGLg.FTransparency);
                }

                if (flip) {
                    gl.Scalef(1, 1, 1);
                }

                gl.DisableClientState(GL_TEXTURE_COORD_ARRAY);
                gl.DisableClientState(GL_VERTEX_ARRAY);
                gl.Disable(GL_TEXTURE_2D);
                gl.Disable(GL_BLEND);
                
                gl.PopMatrix();
            }
        }

        /// <summary>
        /// Once a surface is held, the stored size is returned. Before that, a wrapped image
        /// reports its own size, and a path image returns the size read from the cache at
        /// construction, which stays 0 if no entry was found.
        /// </summary>
        public override uint Width
        {
            get
            {
                if (surface != null) {
                    return width;
                }
                if (embeded != null) {
                    return embeded.Width;
                }
                return width;
            }
        }

        /// <summary>
        /// Follows the same order as Width.
        /// </summary>
        public override uint Height
        {
            get
            {
                if (surface != null) {
                    return height;
                }
                if (embeded != null) {
                    return embeded.Height;
                }
                return height;
            }
        }

        /// <summary>
        /// Path images can always reload through the cache, and wrapped images defer to the wrapped
        /// image. An image built from a single texture cannot be recovered.
        /// </summary>
        public override bool CanBeRecovered
        {
            get
            {
                if (embeded == null) {
                    return path != null;
                }
                return embeded.CanBeRecovered;
            }
        }

        /// <summary>
        /// Returns a fresh image from the same source with this center and the given angle. The
        /// original is not changed, and the copy takes its own cache use through Recover.
        /// </summary>
        public override ThrottleImage Rotate(double angle)
        {
            OpenGLImage newImage = (OpenGLImage)this.Clone();
            newImage.Center = this.Center;
            newImage.Angle = angle;
            return newImage;
        }

        double angle;

        public double Angle{get{return angle;}set {angle = value;}}
        public byte Alpha { get { return alpha;}set{alpha=value;}}
    }
}
