/*
 * Exposes a held list of items as a plain enumerable; the generic and non-generic enumerators both
 * come straight from m_items, so enumeration follows that list's own rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Havok.Vdb.Convert.Object
{
	unsafe class NativeTweakableArray : IEnumerable<object>
	{
		IList<object> m_items;

		// IEnumerable<Object>
		#region Implementation of IEnumerable<Object>
		public virtual IEnumerator<object> GetEnumerator() { return m_items.GetEnumerator(); }
		#endregion

		// IEnumerable
		#region Implementation of IEnumerable
		public virtual IEnumerator GetEnumeratorNonGeneric() { return m_items.GetEnumerator(); }
		#endregion

		#region Implementation of IEnumerable
		IEnumerator IEnumerable.GetEnumerator() { return this.GetEnumeratorNonGeneric(); }
		#endregion
	}
}
