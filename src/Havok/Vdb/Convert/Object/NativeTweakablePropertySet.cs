/*
 * Gives a tweakable object a string-keyed read-only dictionary of writable properties. The
 * constructor copies each incoming value into a WritableProperty whose change event goes to the
 * owner's OnPropertyChanged. After that the set is a managed snapshot: every read goes to
 * m_properties, so later changes in the source values are not seen here.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Havok.Vdb.Convert.Object
{
	unsafe class NativeTweakablePropertySet : IReadOnlyDictionary<String, IProperty>
	{
		internal NativeTweakableObject				m_owner;
		internal IDictionary<String, IProperty>		m_properties;

		/// <summary>
		/// One writable property per value; setting one makes the owner tweak it.
		/// </summary>
		internal NativeTweakablePropertySet(NativeTweakableObject owner, IReadOnlyDictionary<String, IProperty> values)
		{
			// Each property's Value is copied at this moment.
			m_owner = owner;
			m_properties = new Dictionary<String, IProperty>();
			foreach (var pair in values)
			{
				var property = new WritableProperty(pair.Key, pair.Value.Value);
				// This subscription is what carries a change on any property back to the owner.
				property.PropertyChanged += owner.OnPropertyChanged;
				// Add would throw on a repeated key.
				m_properties.Add(pair.Key, property);
			}
		}

		// IEnumerable<KeyValuePair<String, IProperty>>
		#region Implementation of IEnumerable
		public virtual IEnumerator<KeyValuePair<string, IProperty>> GetEnumerator() { return m_properties.GetEnumerator(); }
		#endregion
		// IEnumerable
		#region Implementation of IEnumerable
		public virtual IEnumerator GetEnumeratorNonGeneric() { return m_properties.GetEnumerator(); }
		#endregion

		#region Implementation of IEnumerable
		IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumeratorNonGeneric(); }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual IEnumerable<String> Keys { get { return m_properties.Keys; } }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual IEnumerable<IProperty> Values { get { return m_properties.Values; } }
		#endregion

		// IReadOnlyCollection<KeyValuePair<String,IProperty>>
		#region Implementation of IReadOnlyCollection<KeyValuePair<String,IProperty>>
		public virtual Int32 Count { get { return m_properties.Count; } }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual IProperty this[string key] { get { return m_properties[key]; } }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual bool ContainsKey(string key) { return m_properties.ContainsKey(key); }
		#endregion

		// IReadOnlyDictionary<String,IProperty>
		#region Implementation of IReadOnlyDictionary<String,IProperty>
		public virtual bool TryGetValue(string key, out IProperty value) { return m_properties.TryGetValue(key, out value); }
		#endregion
	}
}
