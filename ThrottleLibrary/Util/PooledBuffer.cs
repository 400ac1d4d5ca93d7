/*
 * Base for pooled buffers whose Dispose removes the instance from BackBufferPool.pool and marks it
 * disposed; overrides must call base.Dispose to keep this.
 */
using System;
using System.Collections.Generic;

namespace ThrottleLibrary.Util
{
    public abstract class PooledBuffer : IDisposable
    {
        public long TimeToLoad;
        public int UsedTimes;
        public bool curentlyUsed;

        bool _disposed = false;
        public bool Disposed { get { return _disposed; }}
        public virtual void Dispose()
        {
            BackBufferPool.pool.Remove(this);
            _disposed = true;
        }
    }
}
