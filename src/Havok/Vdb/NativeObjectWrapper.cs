/*
 * Base for native object wrappers that go back to a recycler instead of being freed. Dispose hands
 * the object to NativeObjectRecycler, passing false when called explicitly and true when reached
 * from the finalizer. Create takes objects from that same recycler. Subclasses supply Resurrect
 * and Destroy, and IsDormant is a plain flag stored here.
 */
using System;
using Havok.Vdb.Convert.Object;

namespace Havok.Vdb
{
	internal abstract unsafe class NativeObjectWrapper : NativeObjectBase, IDisposable
	{
		#region State
		private bool m_isDormant;
		#endregion

		#region Implementation of INativeLifetime
		public abstract bool Resurrect(hkReflect.RecordVar* hkobject);
		public abstract void Destroy();

		public virtual bool IsDormant
		{
			get { return m_isDormant; }
			set { m_isDormant = value; }
		}
		#endregion

		#region Private
		private void DisposeManaged()
		{
			// The cast requires this to be a NativeReadOnlyObject; any other subclass throws
			// InvalidCastException here.
			NativeObjectRecycler.Return((NativeReadOnlyObject)this, false);
		}
		private void DisposeUnmanaged()
		{
			NativeObjectRecycler.Return((NativeReadOnlyObject)this, true);
		}
		#endregion

		#region Implementation of IDisposable
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				DisposeManaged();
			}
			else
				DisposeUnmanaged();
		}

		~NativeObjectWrapper()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Stops the finalizer from returning the same object to the recycler a second time.
			System.GC.SuppressFinalize(this);
		}
		#endregion

		#region Factory
		public static NativeReadOnlyObject Create(hkReflect.RecordVar* hkobject)
		{
			return NativeObjectRecycler.Create(hkobject);
		}
		#endregion
	}
}
