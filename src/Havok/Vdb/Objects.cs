using System.Collections.Generic;
using System.ComponentModel;

namespace Havok.Vdb
{
	#region Properties
	/// <summary>
	/// A named value of a reflected object.
	/// </summary>
	public interface IProperty
	{
		string Name { get; }
		object Value { get; }
	}

	internal interface IReadOnlyProperty : IProperty
	{
	}

	/// <summary>
	/// A property whose value can be set. Setting a different value raises PropertyChanged.
	/// </summary>
	public interface IWritableProperty : IProperty, INotifyPropertyChanged
	{
		new object Value { get; set; }
		IReadOnlyDictionary<string, IProperty> Attributes { get; }
	}

	internal class ReadOnlyProperty : IReadOnlyProperty
	{
		protected string _Name;
		protected object _Value;

		public ReadOnlyProperty(string name, object value)
		{
			_Name = name;
			_Value = value;
		}

		public virtual string Name { get { return _Name; } }
		public virtual object Value { get { return _Value; } }
	}
	#endregion

	#region Objects
	/// <summary>
	/// A reflected native object: its address and its properties read by name, once converted to
	/// managed values (Properties) and once as stored (RawProperties).
	/// </summary>
	public interface Object
	{
		long Ptr { get; }
		IReadOnlyDictionary<string, IProperty> Properties { get; }
		IReadOnlyDictionary<string, IProperty> RawProperties { get; }
	}

	/// <summary>
	/// An object of the debugger, known by its id.
	/// </summary>
	public interface VdbObject
	{
		ulong Id { get; }
	}

	public interface VdbReadOnlyObject : VdbObject
	{
	}

	internal interface VdbLiveObject : VdbObject
	{
	}

	/// <summary>
	/// A live object whose Properties can be set; each set is sent to the object.
	/// </summary>
	internal interface TweakableObject : Object, VdbObject
	{
		long Type { get; }
		string TypeName { get; }
		bool IsAlive { get; }
	}

	[System.Flags]
	internal enum ObjectFlags
	{
		None = 0
	}
	#endregion

	#region Pooling
	/// <summary>
	/// A pooled wrapper over a native object: dormant while it waits in its pool, destroyed when
	/// the pool is.
	/// </summary>
	internal interface INativeResurrectable
	{
		bool IsDormant { get; set; }
		void Destroy();
	}

	/// <summary>
	/// A pooled managed object: Resurrect readies it to be handed out again.
	/// </summary>
	internal interface IResurrectable
	{
		bool Resurrect();
		void Destroy();
		bool IsDormant { get; set; }
	}

	/// <summary>
	/// Static state (the pools) that is destroyed at a known time, CleanupStatics, instead of
	/// whenever the finalizer thread gets to it.
	/// </summary>
	internal interface DeterministicStaticCleanup
	{
		void Destroy();

		private static readonly List<DeterministicStaticCleanup> s_statics = new List<DeterministicStaticCleanup>();

		/// <summary>
		/// Registers the object for the next CleanupStatics.
		/// </summary>
		static void StaticInit(DeterministicStaticCleanup obj)
		{
			lock (s_statics)
				s_statics.Add(obj);
		}

		/// <summary>
		/// Destroys every registered object, in registration order, and forgets them.
		/// </summary>
		static void CleanupStatics()
		{
			DeterministicStaticCleanup[] statics;
			lock (s_statics)
			{
				statics = s_statics.ToArray();
				s_statics.Clear();
			}
			foreach (var obj in statics)
				obj.Destroy();
		}
	}

	/// <summary>
	/// Base of the object wrappers that NativeObjectRecycler pools.
	/// </summary>
	internal abstract class NativeObjectBase
	{
	}

	/// <summary>
	/// Base of the property-set wrappers that NativePropertySetRecycler pools.
	/// </summary>
	internal abstract class NativeDataBase
	{
	}
	#endregion
}
