/*
 * Wraps a native reflected record as a read-only property set. The constructor and Resurrect swap
 * in a record and hold a reference on it. Name lookups convert the key to UTF-8 and build a
 * property from the matching field, and the enumerator walks the fields with a native iterator it
 * creates on first use.
 */
using System;
using System.Collections.Generic;
using Havok.Vdb;

namespace Havok.Vdb.Convert.Object
{
	unsafe partial class NativeReadOnlyObjectPropertySet
	{
		#region Ctor
		/// <summary>
		/// Views the record and holds one reference on it, which Destroy releases.
		/// </summary>
		public NativeReadOnlyObjectPropertySet(hkReflect.RecordVar* hkobject, bool raw)
		{
			Resurrect(hkobject, raw);
		}
		#endregion

		#region Implementation of INativeLifetime
		/// <summary>
		/// Always reports success; a pooled set can be pointed at another record this way.
		/// </summary>
		public override bool Resurrect(hkReflect.RecordVar* hkobject, bool raw)
		{
			// The reference on the previous record goes before the new one is taken.
			Destroy();
			m_hkobject = (hkVdbReflect.Var*)hkobject;
			// m_raw is passed to every later ReadPropertyValue, so it decides for the whole set
			// whether values come as stored or converted.
			m_raw = raw;
			Module1.AddReference(m_hkobject);
			return true;
		}
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual Boolean ContainsKey(String key) { return FindPropertyByName(m_hkobject, key, m_raw) != null; }
		#endregion

		#region Helpers
		/// <summary>
		/// Null when the record has no property of that name.
		/// </summary>
		internal static IProperty FindPropertyByName(hkVdbReflect.Var* hkobject, string name, bool raw)
		{
			hkUtf8.Utf8FromWide key;
			hkReflect.Var field;
			IProperty property = null;
			Module1.InitUtf8FromWide(&key, name);
			// The field is destroyed only on a hit, while the key is disposed on both paths; the
			// property's name is the UTF-8 key converted back to wide characters. ContainsKey
			// builds this whole property only to test it for null.
			if (Module1.FindField(hkobject, Module1.Utf8Chars(&key), &field))
			{
				property = CreatePropertyFromNative(Module1.Utf8Chars(&key), &field, raw);
				Module1.DestroyReflectVar(&field);
			}
			Module1.DisposeUtf8FromWide(&key);
			return property;
		}

		static IProperty CreatePropertyFromNative(sbyte* name, hkReflect.Var* var, bool raw)
		{
			hkUtf8.WideFromUtf8 wideName;
			Module1.InitWideFromUtf8(&wideName, name);
			var property = CreateProperty(Module1.WideChars(&wideName), Module1.ReadPropertyValue(var, raw));
			Module1.DisposeUtf8Storage((Utf8Storage*)&wideName);
			return property;
		}
		#endregion

		#region NativePropertyEnumerator
		private partial class NativePropertyEnumerator
		{
			#region Implementation of IEnumerator
			public virtual bool MoveNext()
			{
				// The iterator is made on the first call, so GetCurrentKeyValuePair needs a
				// MoveNext before it.
				if (m_iterator == null)
				{
					m_iterator = (hkVdbReflect.Var._Iterator*)Module1.AllocateNative(56);
					Module1.InitReflectVarIterator(m_iterator, m_hkobject);
				}
				return Module1.AdvanceReflectVarIterator(m_iterator);
			}
			#endregion

			KeyValuePair<string, IProperty> GetCurrentKeyValuePair()
			{
				return CreateKeyValuePairFromNative(Module1.IteratorName(m_iterator), Module1.IteratorValue(m_iterator), m_raw);
			}
		}
		#endregion
	}
}
