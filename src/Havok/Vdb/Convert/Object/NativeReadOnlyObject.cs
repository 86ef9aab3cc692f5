/*
 * Exposes a native reflected record as a read-only object with two property views, a normal one
 * and a raw one, both taken from NativePropertySetRecycler. Resurrect fills both views, so
 * construction and any later Resurrect call go through the same path.
 */
using System;
using System.Collections.Generic;

namespace Havok.Vdb.Convert.Object
{
	unsafe partial class NativeReadOnlyObject : NativeObjectWrapper, Havok.Vdb.Object
	{
		private NativeReadOnlyObjectPropertySet m_nativePropSet;
		private NativeReadOnlyObjectPropertySet m_nativeRawPropSet;

		public NativeReadOnlyObject(hkReflect.RecordVar* hkobject)
		{
			Resurrect(hkobject);
		}

		// IReadOnlyObject
		#region Implementation of IReadOnlyObject
		public virtual long Ptr { get { return Module1.GetObjectPtr((hkReflect.Var*)m_nativePropSet.m_hkobject); } }
		#endregion

		// IReadOnlyObject
		#region Implementation of IReadOnlyObject
		public virtual IReadOnlyDictionary<string, IProperty> Properties { get { return m_nativePropSet; } }
		#endregion

		// IReadOnlyObject
		#region Implementation of IReadOnlyObject
		public virtual IReadOnlyDictionary<string, IProperty> RawProperties { get { return m_nativeRawPropSet; } }
		#endregion

		// INativeLifetime
		#region NativeLifetimeManager
		public override unsafe bool Resurrect(hkReflect.RecordVar* hkobject)
		{
			// Both views wrap the same native record and differ only in the raw flag; Ptr reads
			// the address through the first one.
			m_nativePropSet = NativePropertySetRecycler.Create(hkobject, false);
			m_nativeRawPropSet = NativePropertySetRecycler.Create(hkobject, true);
			return true;
		}
		#endregion

		// INativeLifetime
		#region NativeLifetimeManager
		public override void Destroy()
		{
		}
		#endregion
	}
}
