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

	/// <summary>
	/// One kind of change to the debugger's objects.
	/// </summary>
	public abstract class ObjectsChangedEvent
	{
	}

	/// <summary>
	/// The changes reported together, in the order they happened.
	/// </summary>
	public sealed class ObjectsChangedEventArgs
	{
		public IList<ObjectsChangedEvent>	Events	{ get { return this._Events; } }

		internal List<ObjectsChangedEvent> _Events = new List<ObjectsChangedEvent>();
	}

	public delegate void ObjectsChangedEventHandler(ObjectHandler sender, ObjectsChangedEventArgs args);

	public delegate void CanTweakObjectsChangedEventHandler(ObjectHandler sender, bool canTweakObjects);

	/// <summary>
	/// The ids of the objects disposed since the last report.
	/// </summary>
	internal sealed class DisposedObjectRegistry
	{
		internal List<UInt64> m_ids = new List<UInt64>();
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
