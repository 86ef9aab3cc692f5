/*
 * Presents the properties of a native reflected value as a read-only string-keyed dictionary, with
 * m_raw choosing the normal or the raw listing. Nothing is cached. Enumeration, Keys and Values
 * each start a fresh NativePropertyEnumerator over m_hkobject, Count asks the native side, and
 * lookups go through FindPropertyByName. Destroy gives back the native reference this set holds
 * and leaves m_hkobject null.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Havok.Vdb;

namespace Havok.Vdb.Convert.Object
{
	unsafe partial class NativeReadOnlyObjectPropertySet :
		NativePropertySetWrapper,
		IReadOnlyDictionary<string, IProperty>
	{
		/// <summary>
		/// Holds one native reference, released by Destroy; every member below reads through it.
		/// </summary>
		internal hkVdbReflect.Var*	m_hkobject;
		internal bool				m_raw;

		// IEnumerable<KeyValuePair<String, IProperty>>
		#region Implementation of IEnumerable
		public virtual IEnumerator<KeyValuePair<String, IProperty>> GetEnumerator()
		{
			return Module1.ConvertPropertyPairs(new NativePropertyEnumerator(m_hkobject, m_raw));
		}
		#endregion

		// IEnumerable
		#region Implementation of IEnumerable
		public virtual IEnumerator GetEnumeratorNonGeneric() { return Module1.ConvertPropertyPairs(new NativePropertyEnumerator(m_hkobject, m_raw)); }
		#endregion

		#region Implementation of IEnumerable
		IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumeratorNonGeneric(); }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual IEnumerable<String> Keys { get { return Module1.ToPropertyDictionary(new NativePropertyEnumerator(m_hkobject, m_raw)).Keys; } }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual IEnumerable<IProperty> Values { get { return Module1.ToPropertyDictionary(new NativePropertyEnumerator(m_hkobject, m_raw)).Values; } }
		#endregion

		// IReadOnlyCollection<KeyValuePair<String,IProperty>>
		#region Implementation of IReadOnlyCollection<KeyValuePair<String,IProperty>>
		public virtual Int32 Count { get { return Module1.GetPropertyCount(m_hkobject); } }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual IProperty this[String key] { get { return FindPropertyByName(m_hkobject, key, m_raw); } }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual Boolean TryGetValue(String key, out IProperty value)
		{
			// A null lookup result counts as a missing key.
			var p = FindPropertyByName(m_hkobject, key, m_raw);
			value = p;
			return p != null;
		}
		#endregion
		#region Implementation of INativeLifetime
		public override void Destroy()
		{
			// Drops the one reference and clears the pointer, so calling Destroy again does not
			// reduce the count a second time.
			if (m_hkobject != null)
				Module1.ReduceReference(m_hkobject, 1);
			m_hkobject = null;
		}
		#endregion

		// Helpers
		#region Helpers
		static unsafe IReadOnlyProperty CreateProperty(char* name, object obj)
		{
			return new ReadOnlyProperty(new string(name), obj);
		}
		static unsafe KeyValuePair<string, IProperty> CreateKeyValuePair(char* name, object obj)
		{
			// The same string serves as the key and as the property's name.
			var friendlyName = new string(name);
			return new KeyValuePair<string, IProperty>(friendlyName, new ReadOnlyProperty(friendlyName, obj));
		}
		static unsafe KeyValuePair<string, IProperty> CreateKeyValuePairFromNative(sbyte* name, hkReflect.Var* var, bool raw)
		{
			// The key is taken from the created property's Name, not from the native name
			// directly.
			var property = CreatePropertyFromNative(name, var, raw);
			return new KeyValuePair<string, IProperty>(property.Name, property);
		}
		#endregion

		// NativePropertyEnumerator
		#region NativePropertyEnumerator
		private partial class NativePropertyEnumerator : IEnumerator<KeyValuePair<String, IProperty>>
		{
			/// <summary>
			/// The enumerator copies the pointer and the flag but adds no native reference, so the
			/// owning set must keep m_hkobject alive while it is in use.
			/// </summary>
			private hkVdbReflect.Var*						m_hkobject;
			private bool									m_raw;
			private hkVdbReflect.Var._Iterator*				m_iterator;

			public unsafe NativePropertyEnumerator(hkVdbReflect.Var* hkobject, bool raw)
			{
				m_hkobject = hkobject;
				m_raw = raw;
				m_iterator = null;
				// At construction, Reset only clears m_iterator, which is already null at that
				// point.
				this.Reset();
			}

			#region Implementation of IEnumerator
			public virtual KeyValuePair<string, IProperty> Current { get { return GetCurrentKeyValuePair(); } }
			#endregion

			#region Implementation of IEnumerator
			object System.Collections.IEnumerator.Current { get { return this.GetCurrentKeyValuePair(); } }
			#endregion

			#region Implementation of IEnumerator
			/// <summary>
			/// Frees the native iterator if one exists, then clears the field so the next use
			/// starts from null.
			/// </summary>
			public virtual unsafe void Reset() {
				if (m_iterator != null)
				{
					Module1.DisposeReflectVarIterator(m_iterator);
					Module1.delete(m_iterator, 56);
				}
				m_iterator = null;
			}
			#endregion
			[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
			protected virtual void Dispose(bool disposing)
			{
				if (disposing)
				{
					DisposeManaged();
				}
				else
					DisposeManaged();
			}
			~NativePropertyEnumerator()
			{
				Dispose(false);
			}
			public void Dispose()
			{
				Dispose(true);
				System.GC.SuppressFinalize(this);
			}
			#region Implementation of IDisposable
			void DisposeManaged() { DisposeUnmanaged(); }
			#endregion
			#region Implementation of IDisposable
			void DisposeUnmanaged()
			{
				if (m_iterator != null)
				{
					Module1.DisposeReflectVarIterator(m_iterator);
					Module1.delete(m_iterator, 56);
				}
				// Cleared like Reset does, so a second Dispose or a Reset after it frees nothing.
				m_iterator = null;
			}
			#endregion
		}
		#endregion
	}
}
