/*
 * Two pools of the same shape keep native read-only objects and property sets for reuse. Each is
 * handed to DeterministicStaticCleanup on construction. Once its Destroy runs, the pool is empty
 * and destroys anything pushed to it instead of storing it.
 */
using System.Collections.Generic;
using Havok.Vdb.Model;

namespace Havok.Vdb
{
    internal class NativeObjectPool : Stack<Convert.Object.NativeReadOnlyObject>, DeterministicStaticCleanup
    {
        /// <summary>
        /// Set by Destroy; from then on Push destroys the object instead of storing it.
        /// </summary>
        public bool m_destroyed = false;

        public NativeObjectPool()
        {
            DeterministicStaticCleanup.StaticInit(this);
        }

        /// <summary>
        /// Before teardown the object is kept for reuse; after it, the object is destroyed at once.
        /// </summary>
        public virtual new void Push(Convert.Object.NativeReadOnlyObject obj)
        {
            if (!m_destroyed) base.Push(obj);
            else obj.Destroy();
        }

        public void Destroy()
        {
            // Under the pool's monitor, pops and destroys each stored object until the pool is
            // empty, then marks the pool destroyed.
            System.Threading.Monitor.Enter(this);

            if (Count > 0)
            {
                do Pop().Destroy(); while (Count > 0);
            }

            m_destroyed = true;

            System.Threading.Monitor.Exit(this);
        }
    }

    /// <summary>
    /// Same rules as NativeObjectPool, applied to property sets.
    /// </summary>
    internal class NativePropertySetPool : Stack<Convert.Object.NativeReadOnlyObjectPropertySet>, DeterministicStaticCleanup
    {
        public bool m_destroyed = false;

        public NativePropertySetPool()
        {
            DeterministicStaticCleanup.StaticInit(this);
        }

        public virtual new void Push(Convert.Object.NativeReadOnlyObjectPropertySet obj)
        {
            if (!m_destroyed) base.Push(obj);
            else obj.Destroy();
        }

        public void Destroy()
        {
            System.Threading.Monitor.Enter(this);

            if (Count > 0)
            {
                do Pop().Destroy(); while (Count > 0);
            }

            m_destroyed = true;

            System.Threading.Monitor.Exit(this);
        }
    }
}
