/*
 * Recycles read-only native property-set wrappers through one shared, locked stack, the same way
 * as the object recycler. The isVarRecordVar flag given to Create goes unchanged either to
 * Resurrect on a popped wrapper or to the constructor of a fresh one, so both paths get the same
 * flag. A wrapper whose resurrection fails or throws is dropped and replaced by a new one.
 */
using System;
using System.Threading;
namespace Havok.Vdb
{

	static class NativePropertySetRecycler
	{
		internal unsafe static void Return(Convert.Object.NativeReadOnlyObjectPropertySet obj, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool reregisterForFinalization)
		{
			if (s_resurrectionPool.m_destroyed)
			{
				obj.Destroy();
				return;
			}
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
				// Putting the wrapper back on the finalization queue lets its finalizer run again
				// on a later collection; callers that pass false leave it off the queue.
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

		static NativePropertySetPool s_resurrectionPool = new NativePropertySetPool();

		internal unsafe static Convert.Object.NativeReadOnlyObjectPropertySet Create(hkReflect.RecordVar* recordVar, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool isVarRecordVar)
		{
			Convert.Object.NativeReadOnlyObjectPropertySet nativeReadOnlyObjectPropertySet = null;
			Monitor.Enter(s_resurrectionPool);
			if (s_resurrectionPool.Count > 0)
			{
				nativeReadOnlyObjectPropertySet = s_resurrectionPool.Pop();
			}
			Monitor.Exit(s_resurrectionPool);
			if (nativeReadOnlyObjectPropertySet != null)
			{
				nativeReadOnlyObjectPropertySet.IsDormant = false;
				try
				{
					if (nativeReadOnlyObjectPropertySet.Resurrect(recordVar, isVarRecordVar))
					{
						return nativeReadOnlyObjectPropertySet;
					}
				}
				catch (Exception)
				{
				}
			}
			return new Convert.Object.NativeReadOnlyObjectPropertySet(recordVar, isVarRecordVar);
		}
	}
}
