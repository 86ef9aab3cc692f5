/*
 * Follows the same pattern as NativeObjectWrapper, but for property sets. Dispose returns the set
 * to NativePropertySetRecycler, with false for explicit disposal and true from the finalizer.
 * Create obtains a set from that recycler with the raw flag, and a subclass's Resurrect receives
 * the record together with that flag.
 */
using System;
using Havok.Vdb.Convert.Object;

namespace Havok.Vdb
{
	internal abstract unsafe class NativePropertySetWrapper : NativeDataBase, IDisposable
	{
		#region State
		private bool m_isDormant;
		#endregion

		#region Implementation of INativeLifetime
		public abstract bool Resurrect(hkReflect.RecordVar* hkobject, bool raw);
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
			// The cast requires this to be a NativeReadOnlyObjectPropertySet; any other subclass
			// throws InvalidCastException.
			NativePropertySetRecycler.Return((NativeReadOnlyObjectPropertySet)this, false);
		}
		private void DisposeUnmanaged()
		{
			NativePropertySetRecycler.Return((NativeReadOnlyObjectPropertySet)this, true);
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

		~NativePropertySetWrapper()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			// Stops the finalizer from returning the set again after explicit disposal.
			System.GC.SuppressFinalize(this);
		}
		#endregion

		#region Factory
		/// <summary>
		/// NativeReadOnlyObject calls the recycler directly with the same arguments, once with raw
		/// false and once with raw true.
		/// </summary>
		public static NativeReadOnlyObjectPropertySet Create(hkReflect.RecordVar* hkobject, bool raw)
		{
			return NativePropertySetRecycler.Create(hkobject, raw);
		}
		#endregion
	}
}
