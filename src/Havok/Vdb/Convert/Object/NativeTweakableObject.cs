using System;
using System.Collections.Generic;
using System.ComponentModel;
using Havok.Vdb;

namespace Havok.Vdb.Convert.Object
{
	/// <summary>
	/// A live object whose Properties can be set. Setting one sends the new value through the
	/// native tweaker, which writes it into the object's record. RawProperties reads the record.
	/// </summary>
	unsafe class NativeTweakableObject : TweakableObject
	{
		private ulong							m_id;
		private hkVdbTweaker*					m_tweaker;
		private NativeTweakablePropertySet		m_properties;
		private NativeReadOnlyObjectPropertySet	m_rawProperties;

		#region Ctor
		/// <summary>
		/// The writable properties start with the values the record holds now.
		/// </summary>
		public NativeTweakableObject(ulong id, hkVdbTweaker* nativeTweaker)
		{
			m_id = id;
			m_tweaker = nativeTweaker;
			m_rawProperties = NativePropertySetWrapper.Create(Module1.hkVdbTweaker_getObject(nativeTweaker), true);
			using (var values = NativePropertySetWrapper.Create(Module1.hkVdbTweaker_getObject(nativeTweaker), false))
				m_properties = new NativeTweakablePropertySet(this, values);
		}
		#endregion

		#region TweakableObject
		public virtual long Ptr { get { return Module1.GetObjectPtr((hkReflect.Var*)Module1.hkVdbTweaker_getObject(m_tweaker)); } }
		public virtual long Type { get { return (long)Module1.GetVarType((hkReflect.Var*)Module1.hkVdbTweaker_getObject(m_tweaker)); } }
		public virtual string TypeName { get { return Module1.ReadUtf8String(Module1.GetVarType((hkReflect.Var*)Module1.hkVdbTweaker_getObject(m_tweaker))); } }
		public virtual IReadOnlyDictionary<string, IProperty> Properties { get { return m_properties; } }
		public virtual IReadOnlyDictionary<string, IProperty> RawProperties { get { return m_rawProperties; } }
		public virtual ulong Id { get { return m_id; } }
		public virtual bool IsAlive { get { return Module1.hkVdbTweaker_isAlive(m_tweaker); } }
		public override string ToString() { return TypeName; }
		#endregion

		#region Tweaking
		internal void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			Tweak(e.PropertyName, ((IProperty)sender).Value);
		}

		/// <summary>
		/// The value is written into a copy of the one at the path, so what it does not set (a
		/// vector's W) stays, and the tweaker then writes the copy into the record.
		/// </summary>
		void Tweak(string path, object value)
		{
			hkStringBuf hkpath = default(hkStringBuf);
			hkReflect.Var hkvalue = default(hkReflect.Var);
			sbyte* nativePath = Module1.MarshalPropertyPath(null, path, &hkpath);
			try
			{
				if (Module1.hkVdbTweaker_getValue(m_tweaker, nativePath, &hkvalue))
				{
					Module1.WritePropertyValue(&hkvalue, value);
					Module1.hkVdbTweaker_setValue(m_tweaker, nativePath, &hkvalue);
				}
			}
			finally
			{
				Module1.DestroyReflectVar(&hkvalue);
				Module1.hkStringBuf_dispose(&hkpath);
			}
		}
		#endregion
	}
}
