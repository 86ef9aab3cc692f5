/*
 * Recycles read-only native object wrappers through one shared, locked stack. Return parks a live
 * wrapper there as dormant, or destroys it once the pool is destroyed. Create pops a spare and
 * resurrects it on the new record. It builds a fresh wrapper when no spare is left, or when
 * resurrection returns false or throws.
 */
using System;
using System.Threading;
namespace Havok.Vdb
{

	static class NativeObjectRecycler
	{
		internal unsafe static void Return(Convert.Object.NativeReadOnlyObject obj, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool reregisterForFinalization)
		{
			if (s_resurrectionPool.m_destroyed)
			{
				obj.Destroy();
				return;
			}
			// A dormant wrapper is already in the pool; pushing it again would let two later
			// Create calls pop the same object.
			if (obj.IsDormant)
			{
				return;
			}
			obj.IsDormant = true;
			try
			{
				Monitor.Enter(s_resurrectionPool);
				try { s_resurrectionPool.Push(obj); }
				finally { Monitor.Exit(s_resurrectionPool); }
				if (reregisterForFinalization)
				{
					GC.ReRegisterForFinalize(obj);
				}
				return;
			}
			catch (ObjectDisposedException)
			{
				return;
			}
		}

		static NativeObjectPool s_resurrectionPool = new NativeObjectPool();

		internal unsafe static Convert.Object.NativeReadOnlyObject Create(hkReflect.RecordVar* recordVar)
		{
			Convert.Object.NativeReadOnlyObject nativeReadOnlyObject = null;
			Monitor.Enter(s_resurrectionPool);
			if (s_resurrectionPool.Count > 0)
			{
				nativeReadOnlyObject = s_resurrectionPool.Pop();
			}
			Monitor.Exit(s_resurrectionPool);
			if (nativeReadOnlyObject != null)
			{
				nativeReadOnlyObject.IsDormant = false;
				try
				{
					if (nativeReadOnlyObject.Resurrect(recordVar))
					{
						return nativeReadOnlyObject;
					}
				}
				catch (Exception)
				{
				}
			}
			return new Convert.Object.NativeReadOnlyObject(recordVar);
		}
	}
}
