using System;
using System.Collections.Generic;

namespace Havok.Vdb
{
	/// <summary>
	/// Ids may be null, because _Ids is set only from inside the assembly.
	/// </summary>
	public sealed class ObjectsDisposedEvent : ObjectsChangedEvent
	{
		public IList<UInt64>	Ids	{ get { return this._Ids; } }

		internal IList<UInt64> _Ids;
	}

	public class ObjectsChangedEventSource
	{
		public event ObjectsChangedEventHandler Event;
		public void raise_Event(ObjectHandler sender, ObjectsChangedEventArgs arg)
		{
			// Reads the event field twice, so a handler removed by another thread in between can
			// cause a NullReferenceException.
			if (Event != null)
			{
				Event(sender, arg);
			}
		}

		/// <summary>
		/// Allows callers to skip building event args when no one listens.
		/// </summary>
		public bool		HasListeners
		{
			get
			{
				return Event != null;
			}
		}
	}

	public class CanTweakObjectsChangedEventSource
	{
		public event CanTweakObjectsChangedEventHandler Event;
		public void raise_Event(ObjectHandler sender, bool arg)
		{
			if (Event != null)
			{
				Event(sender, arg);
			}
		}

		public bool		HasListeners
		{
			get
			{
				return Event != null;
			}
		}
	}
}
