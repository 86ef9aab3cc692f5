/*
 * Wraps native Havok visual-debugger objects for managed code. Each *WidgetBase class builds its
 * native line-graph widget the first time Installed is set to true, then hands it to m_widget and
 * calls the InitCustomWidget hook, which the partial subclasses override. The static *Pool classes
 * recycle managed wrappers and weak-reference lists through lock-guarded stacks: Create pops and
 * resurrects an instance or builds a new one, and Dispose hands the instance back through Return.
 * Once a stack is destroyed, anything returned to it is destroyed at once. TimerNodeStateStorage
 * keeps one enable-and-colour state per timer path and gives new entries a rotating default hue.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Havok.Vdb
{
	/// <summary>
	/// Managed side of a native stat line-graph widget; the native widget is created lazily by the
	/// Installed setter, not by the constructor.
	/// </summary>
	internal  class StatLineGraphWidgetBase : RenderWidgetImpl
	{
		public override unsafe bool Installed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _Installed;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// The native widget is built only when m_widget is still null and the new value is
				// true; setting false only records the flag, and the existing widget stays in
				// m_widget for a later true.
				if (m_widget == null && value)
				{
					// This byte count must stay equal to the one passed to FreeNative below, since
					// both describe the same raw block.
					hkgVdbStatLineGraphWidget * memory = (hkgVdbStatLineGraphWidget *)Module1.AllocateNative(616uL);
					// If the native constructor throws, this flag stays false, so the finally
					// block frees the raw block before the exception propagates; on success the
					// block belongs to the widget stored in m_widget.
					bool constructed = false;
					hkgVdbStatLineGraphWidget * widget;
					try
					{
						if (memory != null)
						{
							widget = Module1.ConstructStatLineGraphWidget(memory);
							constructed = true;
						}
						else
						{
							// A null allocation leaves m_widget null, so a later set to true tries
							// to allocate again.
							widget = null;
							constructed = true;
						}
					}
					finally
					{
						if (!constructed)
						{
							Module1.FreeNative(memory, 616uL);
						}
					}
					m_widget= (hkgVdbWidget *)widget;
					// The hook runs only after m_widget is assigned, so overrides can rely on the
					// native widget pointer being set.
					InitCustomWidget();
					
				}
				// The flag is stored and UpdateBackend is called on every set, including false and
				// repeated values.
				_Installed= value;
				UpdateBackend();
				
			}
			
		}
		
		internal unsafe StatLineGraphWidgetBase(RenderSurface surface, hkgVdbWidgetManager * manager, string name, int handle) : base( surface, manager, name, handle)
		{
			
		}
		
		/// <summary>
		/// No-op hook called once per native widget creation; subclasses override it for
		/// post-construction setup.
		/// </summary>
		protected virtual  void InitCustomWidget()
		{
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	internal partial class StatLineGraphWidget : StatLineGraphWidgetBase
	{
		/// <summary>
		/// Runs the change handler once with null arguments, right after the native widget has been
		/// created.
		/// </summary>
		protected override  void InitCustomWidget()
		{
			OnPropertyChanged(null, null);
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same lazy native-construction pattern as StatLineGraphWidgetBase, for the local stat
	/// line-graph widget.
	/// </summary>
	internal  class LocalStatLineGraphWidgetBase : RenderWidgetImpl
	{
		public override unsafe bool Installed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _Installed;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				if (m_widget == null && value)
				{
					hkgVdbLocalStatLineGraphWidget * memory = (hkgVdbLocalStatLineGraphWidget *)Module1.AllocateNative(616uL);
					bool constructed = false;
					hkgVdbLocalStatLineGraphWidget * widget;
					try
					{
						if (memory != null)
						{
							widget = Module1.ConstructLocalStatLineGraphWidget(memory);
							constructed = true;
						}
						else
						{
							widget = null;
							constructed = true;
						}
					}
					finally
					{
						if (!constructed)
						{
							Module1.FreeNative(memory, 616uL);
						}
					}
					m_widget= (hkgVdbWidget *)widget;
					InitCustomWidget();
					
				}
				_Installed= value;
				UpdateBackend();
				
			}
			
		}
		
		internal unsafe LocalStatLineGraphWidgetBase(RenderSurface surface, hkgVdbWidgetManager * manager, string name, int handle) : base( surface, manager, name, handle)
		{
			
		}
		
		protected virtual  void InitCustomWidget()
		{
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	internal partial class LocalStatLineGraphWidget : LocalStatLineGraphWidgetBase
	{
		protected override  void InitCustomWidget()
		{
			OnPropertyChanged(null, null);
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same lazy native-construction pattern as StatLineGraphWidgetBase, for the local live stat
	/// line-graph widget.
	/// </summary>
	internal  class LocalLiveStatLineGraphWidgetBase : RenderWidgetImpl
	{
		public override unsafe bool Installed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _Installed;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				if (m_widget == null && value)
				{
					hkgVdbLocalLiveStatLineGraphWidget * memory = (hkgVdbLocalLiveStatLineGraphWidget *)Module1.AllocateNative(616uL);
					bool constructed = false;
					hkgVdbLocalLiveStatLineGraphWidget * widget;
					try
					{
						if (memory != null)
						{
							widget = Module1.ConstructLocalLiveStatLineGraphWidget(memory);
							constructed = true;
						}
						else
						{
							widget = null;
							constructed = true;
						}
					}
					finally
					{
						if (!constructed)
						{
							Module1.FreeNative(memory, 616uL);
						}
					}
					m_widget= (hkgVdbWidget *)widget;
					InitCustomWidget();
					
				}
				_Installed= value;
				UpdateBackend();
				
			}
			
		}
		
		internal unsafe LocalLiveStatLineGraphWidgetBase(RenderSurface surface, hkgVdbWidgetManager * manager, string name, int handle) : base( surface, manager, name, handle)
		{
			
		}
		
		protected virtual  void InitCustomWidget()
		{
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	internal partial class LocalLiveStatLineGraphWidget : LocalLiveStatLineGraphWidgetBase
	{
		protected override  void InitCustomWidget()
		{
			OnPropertyChanged(null, null);
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same lazy native-construction pattern as StatLineGraphWidgetBase, for the memory stat
	/// line-graph widget.
	/// </summary>
	internal  class MemStatLineGraphWidgetBase : RenderWidgetImpl
	{
		public override unsafe bool Installed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _Installed;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				if (m_widget == null && value)
				{
					hkgVdbMemStatLineGraphWidget * memory = (hkgVdbMemStatLineGraphWidget *)Module1.AllocateNative(616uL);
					bool constructed = false;
					hkgVdbMemStatLineGraphWidget * widget;
					try
					{
						if (memory != null)
						{
							widget = Module1.ConstructMemStatLineGraphWidget(memory);
							constructed = true;
						}
						else
						{
							widget = null;
							constructed = true;
						}
					}
					finally
					{
						if (!constructed)
						{
							Module1.FreeNative(memory, 616uL);
						}
					}
					m_widget= (hkgVdbWidget *)widget;
					InitCustomWidget();
					
				}
				_Installed= value;
				UpdateBackend();
				
			}
			
		}
		
		internal unsafe MemStatLineGraphWidgetBase(RenderSurface surface, hkgVdbWidgetManager * manager, string name, int handle) : base( surface, manager, name, handle)
		{
			
		}
		
		protected virtual  void InitCustomWidget()
		{
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	internal partial class MemStatLineGraphWidget : MemStatLineGraphWidgetBase
	{
		protected override  void InitCustomWidget()
		{
			OnPropertyChanged(null, null);
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same lazy native-construction pattern as StatLineGraphWidgetBase, except that the block size
	/// differs from the other widget bases.
	/// </summary>
	internal  class GroupMemLineGraphWidgetBase : RenderWidgetImpl
	{
		public override unsafe bool Installed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return _Installed;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				if (m_widget == null && value)
				{
					// This size differs from the other widget bases and must match the FreeNative
					// call below.
					hkgVdbGroupMemLineGraphWidget * memory = (hkgVdbGroupMemLineGraphWidget *)Module1.AllocateNative(392uL);
					bool constructed = false;
					hkgVdbGroupMemLineGraphWidget * widget;
					try
					{
						if (memory != null)
						{
							widget = Module1.ConstructGroupMemLineGraphWidget(memory);
							constructed = true;
						}
						else
						{
							widget = null;
							constructed = true;
						}
					}
					finally
					{
						if (!constructed)
						{
							Module1.FreeNative(memory, 392uL);
						}
					}
					m_widget= (hkgVdbWidget *)widget;
					InitCustomWidget();
					
				}
				_Installed= value;
				UpdateBackend();
				
			}
			
		}
		
		internal unsafe GroupMemLineGraphWidgetBase(RenderSurface surface, hkgVdbWidgetManager * manager, string name, int handle) : base( surface, manager, name, handle)
		{
			
		}
		
		protected virtual  void InitCustomWidget()
		{
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	internal partial class GroupMemLineGraphWidget : GroupMemLineGraphWidgetBase
	{
		protected override  void InitCustomWidget()
		{
			OnPropertyChanged(null, null);
			
		}
		
	}
	
}

namespace hkReflect
{
	/// <summary>
	/// The struct occupies 24 bytes but declares only one 8-byte field, so copying and destruction
	/// go through Module1 rather than through the declared field.
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	[NativeCppClass]
	internal  struct CompoundVar
	{
		private long m_data;
		
		[SpecialName]
		public static unsafe void CopyFromPointer(CompoundVar* target, CompoundVar* source)
		{
			Module1.CopyReflectVar(target, source);
		}
		
		[SpecialName]
		public static unsafe void DestroyAt(CompoundVar* target)
		{
			Module1.DestroyReflectVar(target);
		}
	}
}

namespace Havok.Vdb
{
	internal partial class NativeVdbLiveObject : VdbLiveObject
	{
		/// <summary>
		/// Every member forwards to m_tweakable, so any access throws NullReferenceException if
		/// that field is unset.
		/// </summary>
		public override  string ToString()
		{
			return m_tweakable.ToString();
			
		}
		
		public virtual  long Ptr
		{
			get
			{
				return m_tweakable.Ptr;
				
			}
			
		}
		
		public virtual  long Type
		{
			get
			{
				return m_tweakable.Type;
				
			}
			
		}
		
		public virtual  string TypeName
		{
			get
			{
				return m_tweakable.TypeName;
				
			}
			
		}
		
		public virtual  IReadOnlyDictionary<string, IProperty> Properties
		{
			get
			{
				return m_tweakable.Properties;
				
			}
			
		}
		
		public virtual  IReadOnlyDictionary<string, IProperty> RawProperties
		{
			get
			{
				return m_tweakable.RawProperties;
				
			}
			
		}
		
		public virtual  ulong Id
		{
			get
			{
				return m_tweakable.Id;
				
			}
			
		}
		
		public virtual  bool IsAlive
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_tweakable.IsAlive;
				
			}
			
		}
		
		private TweakableObject m_tweakable;
	}
	
}

namespace Havok.Vdb
{
	internal static class NativeDisposableReadOnlyObjectPool
	{
		/// <summary>
		/// Returns a recycled wrapper that was resurrected onto hkobject, or a new wrapper when the
		/// pool is empty or resurrection fails.
		/// </summary>
		internal static unsafe Convert.Object.NativeReadOnlyObject Create(hkReflect.RecordVar *hkobject)
		{
			Convert.Object.NativeReadOnlyObject obj = null;
			// The lock is held only around the pop; resurrection runs outside it, so a slow or
			// throwing Resurrect does not block other pool users.
			Monitor.Enter(s_resurrectionPool);
			if (s_resurrectionPool.Count > 0)
			{
				obj= s_resurrectionPool.Pop();
				
			}
			Monitor.Exit(s_resurrectionPool);
			if (obj!= null)
			{
				// Dormancy is cleared before resurrection so that a later Return accepts this
				// instance again.
				obj.IsDormant= false;
				try
				{
					// On false or on an exception, the popped instance is dropped rather than
					// pushed back, and control falls through to fresh construction.
					if (obj.Resurrect(hkobject))
					{
						return obj;
					}
				}
				catch (Exception)
				{
				}
				
			}
			return new Convert.Object.NativeReadOnlyObject(hkobject);
			
		}
		
		internal static void Return(Convert.Object.NativeReadOnlyObject obj, [MarshalAs(UnmanagedType.U1)] bool reregisterForFinalization)
		{
			// After the pool stack has been destroyed, returned objects are destroyed immediately
			// instead of being pooled.
			if (s_resurrectionPool.m_destroyed)
			{
				obj.Destroy();
				
			}
			else if (!obj.IsDormant)
			{
				// Marking dormant first means a second Return of the same object, for example from
				// Dispose and then the finalizer, skips the push, so no instance sits in the stack
				// twice.
				obj.IsDormant= true;
				try
				{
					Monitor.Enter(s_resurrectionPool);
					s_resurrectionPool.Push(obj);
					Monitor.Exit(s_resurrectionPool);
					// Set by the finalizer path, so an object revived into the pool can be
					// finalized again once it is reused and then dropped.
					if (reregisterForFinalization)
					{
						GC.ReRegisterForFinalize(obj);
					}
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}
		
		private static  NativeDisposableReadOnlyObjectStack s_resurrectionPool = new NativeDisposableReadOnlyObjectStack();
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Pool storage whose Destroy drains and destroys every pooled object, and whose Push destroys
	/// objects instead of storing them once m_destroyed is set.
	/// </summary>
	internal  class NativeDisposableReadOnlyObjectStack : Stack<Convert.Object.NativeReadOnlyObject>, DeterministicStaticCleanup
	{
		public  bool m_destroyed;
		
		public  NativeDisposableReadOnlyObjectStack()
		{
			DeterministicStaticCleanup.StaticInit(this);
			
		}
		
		/// <summary>
		/// This hides Stack.Push; the pool calls it through this type, so the destroyed check
		/// applies, but a call through a Stack&lt;T&gt; reference would bypass it.
		/// </summary>
		public virtual  void Push(Convert.Object.NativeReadOnlyObject obj)
		{
			if (!m_destroyed)
			{
				base.Push(obj);
				
			}
			else
			{
				obj.Destroy();
				
			}
		}
		
		/// <summary>
		/// Drains and flags under the same lock the pool uses, so no Create or Return pop or push
		/// interleaves with the teardown.
		/// </summary>
		public  void Destroy()
		{
			Monitor.Enter(this);
			if (Count > 0)
			{
				do
				{
					base.Pop().Destroy();
				} while (Count > 0);
				
			}
			m_destroyed= true;
			Monitor.Exit(this);
		}
		
	}
	
}

namespace Havok.Vdb
{
	internal partial class NativeVdbReadOnlyObject : Convert.Object.NativeReadOnlyObject, VdbReadOnlyObject, INativeResurrectable
	{
		private ulong m_id;
		
		private ObjectFlags m_flags;
		
		public virtual  ulong Id
		{
			get
			{
				return m_id;
				
			}
			
		}
		
		public virtual  ObjectFlags Flags
		{
			get
			{
				return m_flags;
				
			}
			
		}
		
		/// <summary>
		/// Goes through the pool, so the caller may receive a recycled instance rather than a new
		/// one.
		/// </summary>
		public static unsafe NativeVdbReadOnlyObject Create(ulong id, hkReflect.RecordVar *hkobject, ObjectFlags flags)
		{
			return NativeVdbReadOnlyObjectPool.Create(id, hkobject, flags);
			
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual unsafe bool Resurrect(ulong id, hkReflect.RecordVar *hkobject, ObjectFlags flags)
		{
			// The id and flags are replaced only after the base resurrection succeeds; on failure
			// the pool discards this instance anyway.
			if (base.Resurrect(hkobject))
			{
				m_id= id;
				m_flags= flags;
				return true;
				
			}
			return false;
			
		}
		
		[HandleProcessCorruptedStateExceptions]
		protected override  void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Explicit dispose returns the object to the pool without re-registering it, because
			// it has not been finalized.
			if (disposing)
			{
				try
				{
					NativeVdbReadOnlyObjectPool.Return(this, false);
				}
				finally
				{
					base.Dispose(true);
				}
				
			}
			else
			{
				// Finalizer path: Return re-registers for finalization, and the finally block
				// still runs the base cleanup if Return throws.
				try
				{
					NativeVdbReadOnlyObjectPool.Return(this, true);
				}
				finally
				{
					base.Dispose(false);
				}
			}
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same recycling scheme as NativeDisposableReadOnlyObjectPool, except that resurrection also
	/// sets the id and flags.
	/// </summary>
	internal static class NativeVdbReadOnlyObjectPool
	{
		internal static unsafe NativeVdbReadOnlyObject Create(ulong id, hkReflect.RecordVar *hkobject, ObjectFlags flags)
		{
			NativeVdbReadOnlyObject obj = null;
			Monitor.Enter(s_resurrectionPool);
			if (s_resurrectionPool.Count > 0)
			{
				obj= s_resurrectionPool.Pop();
				
			}
			Monitor.Exit(s_resurrectionPool);
			if (obj!= null)
			{
				obj.IsDormant= false;
				try
				{
					if (obj.Resurrect(id, hkobject, flags))
					{
						return obj;
					}
				}
				catch (Exception)
				{
				}
				
			}
			return new NativeVdbReadOnlyObject(id, hkobject, flags);
			
		}
		
		internal static void Return(NativeVdbReadOnlyObject obj, [MarshalAs(UnmanagedType.U1)] bool reregisterForFinalization)
		{
			if (s_resurrectionPool.m_destroyed)
			{
				obj.Destroy();
				
			}
			else if (!obj.IsDormant)
			{
				obj.IsDormant= true;
				try
				{
					Monitor.Enter(s_resurrectionPool);
					s_resurrectionPool.Push(obj);
					Monitor.Exit(s_resurrectionPool);
					if (reregisterForFinalization)
					{
						GC.ReRegisterForFinalize(obj);
					}
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}
		
		private static  NativeVdbReadOnlyObjectStack s_resurrectionPool = new NativeVdbReadOnlyObjectStack();
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same teardown behaviour as NativeDisposableReadOnlyObjectStack, for NativeVdbReadOnlyObject.
	/// </summary>
	internal  class NativeVdbReadOnlyObjectStack : Stack<NativeVdbReadOnlyObject>, DeterministicStaticCleanup
	{
		public  bool m_destroyed;
		
		public  NativeVdbReadOnlyObjectStack()
		{
			DeterministicStaticCleanup.StaticInit(this);
			
		}
		
		public virtual  void Push(NativeVdbReadOnlyObject obj)
		{
			if (!m_destroyed)
			{
				base.Push(obj);
				
			}
			else
			{
				obj.Destroy();
				
			}
		}
		
		public  void Destroy()
		{
			Monitor.Enter(this);
			if (Count > 0)
			{
				do
				{
					base.Pop().Destroy();
				} while (Count > 0);
				
			}
			m_destroyed= true;
			Monitor.Exit(this);
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Plain WeakReference whose Destroy does nothing; Create constructs directly and does not use
	/// a pool.
	/// </summary>
	internal  class ResurrectableWeakRef : WeakReference
	{
		public static  ResurrectableWeakRef Create(object obj)
		{
			return new ResurrectableWeakRef(obj);
			
		}
		
		public  ResurrectableWeakRef(object obj) : base(obj)
		{
			
		}
		
		public virtual  void Destroy()
		{
			
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Pooled list of weak references; Create draws from ResurrectableWeakRefListPool, and Dispose
	/// hands the list back there.
	/// </summary>
	internal  class ResurrectableWeakRefList : List<ResurrectableWeakRef>, IResurrectable, IDisposable
	{
		public static  ResurrectableWeakRefList Create()
		{
			return ResurrectableWeakRefListPool.Create();
			
		}
		
		public  ResurrectableWeakRefList()
		{
			
		}
		
		[return: MarshalAs(UnmanagedType.U1)]
		public virtual  bool Resurrect()
		{
			// Clearing on resurrection ensures a recycled list never carries entries from its
			// previous use; this path always reports success.
			Clear();
			return true;
			
		}
		
		public virtual  void Destroy()
		{
			
		}
		
		public virtual  bool IsDormant
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return m_dormant;
				
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				m_dormant= value;
				
			}
			
		}
		
		private bool m_dormant;
		
		/// <summary>
		/// Both paths hand the list back to the pool; only the finalizer path (disposing false)
		/// asks for re-registration.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual  void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				ResurrectableWeakRefListPool.Return(this, false);
				
			}
			else 
			{
				ResurrectableWeakRefListPool.Return(this, true);
			}
		}
		
		public  void Dispose()
		{
			// The list is pooled first and then excluded from finalization, so it is not returned
			// a second time by a finalizer.
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same pop-resurrect-or-construct and dormant-guarded return scheme as the other pools, for
	/// weak-reference lists.
	/// </summary>
	internal static class ResurrectableWeakRefListPool
	{
		internal static  ResurrectableWeakRefList Create()
		{
			ResurrectableWeakRefList obj = null;
			Monitor.Enter(s_resurrectionPool);
			if (s_resurrectionPool.Count > 0)
			{
				obj= s_resurrectionPool.Pop();
				
			}
			Monitor.Exit(s_resurrectionPool);
			if (obj!= null)
			{
				obj.IsDormant= false;
				try
				{
					if (obj.Resurrect())
					{
						return obj;
					}
				}
				catch (Exception)
				{
				}
				
			}
			return new ResurrectableWeakRefList();
			
		}
		
		internal static void Return(ResurrectableWeakRefList obj, [MarshalAs(UnmanagedType.U1)] bool reregisterForFinalization)
		{
			if (s_resurrectionPool.m_destroyed)
			{
				obj.Destroy();
				
			}
			else if (!obj.IsDormant)
			{
				obj.IsDormant= true;
				try
				{
					Monitor.Enter(s_resurrectionPool);
					s_resurrectionPool.Push(obj);
					Monitor.Exit(s_resurrectionPool);
					if (reregisterForFinalization)
					{
						GC.ReRegisterForFinalize(obj);
					}
				}
				catch (ObjectDisposedException)
				{
				}
			}
		}
		
		private static  ResurrectableWeakRefListStack s_resurrectionPool = new ResurrectableWeakRefListStack();
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Same teardown behaviour as the other pool stacks, for ResurrectableWeakRefList.
	/// </summary>
	internal  class ResurrectableWeakRefListStack : Stack<ResurrectableWeakRefList>, DeterministicStaticCleanup
	{
		public  bool m_destroyed;
		
		public  ResurrectableWeakRefListStack()
		{
			DeterministicStaticCleanup.StaticInit(this);
			
		}
		
		public virtual  void Push(ResurrectableWeakRefList obj)
		{
			if (!m_destroyed)
			{
				base.Push(obj);
				
			}
			else
			{
				obj.Destroy();
				
			}
		}
		
		public  void Destroy()
		{
			Monitor.Enter(this);
			if (Count > 0)
			{
				do
				{
					base.Pop().Destroy();
				} while (Count > 0);
				
			}
			m_destroyed= true;
			Monitor.Exit(this);
		}
		
	}
	
}

namespace Havok.Vdb
{
	/// <summary>
	/// Mutable per-timer holder for the enable flags and display colour, shared by every lookup of
	/// the same key.
	/// </summary>
	internal  class TimerNodeState
	{
		public ITimerNode.EnabledFlags Enabled
		{
			get
			{
				return m_enabled;
				
			}
			set
			{
				m_enabled= value;
				
			}
			
		}
		
		public Color Color
		{
			get
			{
				return m_color;
				
			}
			set
			{
				m_color= value;
				
			}
			
		}
		
		private ITimerNode.EnabledFlags m_enabled;
		
		private Color m_color;
	}
}

namespace Havok.Vdb
{
	internal  class TimerNodeStateStorage
	{
		public  TimerNodeStateStorage(StatsHandler handler, TimerStatsType type)
		{
			m_handler= handler;
			m_type= type;
			m_timerPathToStateMap= new System.Collections.Concurrent.ConcurrentDictionary<string, TimerNodeState>();
			
		}
		
		public  TimerNodeState GetOrCreateTimerState(ITimerNode node)
		{
			// The key joins path and name with no separator, so path "A/" with name "B" gives
			// "A/B", and any split producing the same string shares one state.
			string name = node.Path + node.Name;
			// Under contention, ConcurrentDictionary.GetOrAdd may run the factory more than once
			// while storing only one result, so the shared hue can advance extra steps.
			return m_timerPathToStateMap.GetOrAdd(name, new Func<string, TimerNodeState>(CreateDefaultTimerStateInternal));
			
		}
		
		public  void ClearAllState()
		{
			// The map is cleared before the handler is notified, so the handler already sees an
			// empty store.
			m_timerPathToStateMap.Clear();
			m_handler.OnTimerNodesCleared(m_type);
			
		}
		
		public  void NotifyTimerNodeChanged(ITimerNode node)
		{
			m_handler.OnTimerNodeChanged(m_type, node);
			
		}
		
		/// <summary>
		/// Builds the default state for a new key, taking the current shared hue and then advancing
		/// it for the next key.
		/// </summary>
		private static  TimerNodeState CreateDefaultTimerStateInternal(string path)
		{
			TimerNodeState newState = new TimerNodeState();
			newState.Enabled= ITimerNode.EnabledFlags.Default;
			// The hue counter holds 0..255 and is scaled by 1/256 into [0, 1); for example, 128
			// becomes 0.5.
			uint color = Module1.PackColorFromHsv(Module1.DefaultTimerHue * 0.00390625f, 0.6f, 1f, 1f);
			// Stepping by 77 modulo 256 gives 0, 77, 154, 231, 52 and so on; because 77 and 256
			// share no factor, all 256 hues appear before any repeats.
			Module1.DefaultTimerHue= ((Module1.DefaultTimerHue + 77) % 256);
			Color c = Module1.ReadColorFromHkLast(color);
			newState.Color= c;
			return newState;
			
		}
		
		private StatsHandler m_handler;
		
		private TimerStatsType m_type;
		
		private System.Collections.Concurrent.ConcurrentDictionary<string, TimerNodeState> m_timerPathToStateMap;
		
	}
	
}
