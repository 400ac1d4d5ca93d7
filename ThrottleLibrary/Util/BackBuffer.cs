/*
 * Wraps an off-screen bitmap with a graphics wrapper that is created on first use, and keeps a
 * static pool of PooledBuffer objects. When a new buffer joins the pool and more buffers are idle
 * than GlobalSettings.MemoryPolicy allows, idle buffers are disposed first, lowest TimeToLoad
 * first. Re-adding a buffer already in the pool only raises its UsedTimes. FreeAll disposes every
 * buffer that is not currently in use.
 */
using System;
using System.Drawing;
using System.Collections.Generic;

namespace ThrottleLibrary.Util
{
    public class BackBuffer:PooledBuffer
    {
        Bitmap bitmap;
        ITLGraphics g;
        public Bitmap bm { get { return this.bitmap; } }
        /// <summary>
        /// Created from the bitmap on first read and cached; it returns null when there is no
        /// bitmap, including after Dispose.
        /// </summary>
        public ITLGraphics G
        {
            get
            {
                if (g == null && bitmap!=null)
                {
                    g = new TLGraphics(Graphics.FromImage(bitmap));
                }
                return g;
            }
        }

        public BackBuffer(Bitmap bitmap)
        {
            this.bitmap = bitmap;
        }

        

        /// <summary>
        /// Disposes the bitmap and then the graphics, nulling each field under a lock on that
        /// object, so later reads of bm and G return null; then runs the base disposal.
        /// </summary>
        public override void Dispose()
        {
            if (bitmap != null)
            {
                lock (bitmap)
                {
                    bitmap.Dispose();
                    bitmap = null;
                }
            }
            if (g != null)
            {
                lock (g)
                {
                    g.Dispose();
                    g = null;
                }
            }
            base.Dispose();
        }
    }

   

    public class BackBufferPool
    {
        /// <summary>
        /// Shared by every caller; curentlyUsed on each entry decides whether it counts as idle.
        /// </summary>
        internal static List<PooledBuffer> pool = new List<PooledBuffer>();

        /// <summary>
        /// Recomputed by a full scan of the pool on every read.
        /// </summary>
        static int IdleCount
        {
            get
            {
                int c = 0;
                foreach (PooledBuffer bf in pool)
                {
                    if (!bf.curentlyUsed)
                    {
                        c++;
                    }
                }
                return c;
            }
        }


        
        /// <summary>
        /// Idle buffers are copied into a separate list first, so the pool is not being enumerated
        /// while Dispose runs.
        /// </summary>
        public static void FreeAll()
        {
            List<IDisposable> l = new List<IDisposable>();

            foreach (PooledBuffer bf in pool)
            {
                if (!bf.curentlyUsed)
                {
                    l.Add(bf);
                }
            }
            foreach (IDisposable bf in l)
            {
                bf.Dispose();
            }
        }
        


        

        /// <summary>
        /// A MemoryPolicy of 10 turns eviction off.
        /// </summary>
        public static void Add(PooledBuffer bf)
        {
            if (pool.Contains(bf))
            {
                bf.UsedTimes += 1;
                return;
            }
            else if (IdleCount > GlobalSettings.MemoryPolicy && GlobalSettings.MemoryPolicy != 10)
            {
                bool all_dispossed = false;
                while (IdleCount > GlobalSettings.MemoryPolicy && !all_dispossed)
                {
                    // Each pass picks the idle buffer with the smallest TimeToLoad (the first idle
                    // one seeds the search, and ties keep the earlier one) and shifts values as it
                    // scans: buffers in use gain 2, idle ones lose 2. For example, idle X at 5 and
                    // idle Y at 3 makes Y the one disposed. The loop stops when the idle count is
                    // within policy or no idle buffer is found.
                    PooledBuffer found = null;
                    long time = 0;
                    foreach (PooledBuffer bf2 in pool)
                    {
                        if (found == null || bf2.TimeToLoad < time)
                        {
                            if (!bf2.curentlyUsed)
                            {
                                found = bf2;
                                time = bf2.TimeToLoad;
                            }
                        }
                        if (bf2.curentlyUsed)
                            bf2.TimeToLoad += 2;
                        if (!bf2.curentlyUsed)
                            bf2.TimeToLoad -= 2;
                    }
                    if (found != null)
                    {
                        found.Dispose();
                    }
                    else
                    {
                        all_dispossed = true;
                    }
                }
            }
            // The new buffer joins the pool only after any eviction, so it is never chosen for
            // eviction on its own Add.
            pool.Add(bf);
        }
    }
}
