/*
 * Wraps the native playback handler for managed code and defines the argument types and event
 * plumbing for playback and process notifications. Each event source holds one multicast delegate
 * that its add and remove accessors replace, and raise_Event invokes it; raising does nothing when
 * no handler is attached. PlaybackHandler creates a native signaler that is given this handler,
 * and its internal On methods forward playback updates and save requests to its two sources. Frame
 * changes go through CurrentFrame, where a suspend flag decides whether the costly full frame
 * update runs.
 */
using System;

namespace Havok.Vdb
{
	/// <summary>
	/// Every member is a const double, so the values are copied into each caller at build time and
	/// callers in other assemblies must be rebuilt to see a change.
	/// </summary>
	public sealed class PlaybackFrameRates
	{



		public const double ServerFrameRate = 0;

		public const double TwentyFps = 20d;

		public const double ThirtyFps = 30d;

		public const double SixtyFps = 60d;

		public const double FortyHertz = 40d;

		/// <summary>
		/// SixtyHertz and SixtyFps both hold 60, and ThirtyMpf and ThirtyFps both hold 30, so a
		/// rate value can't be mapped back to a single name.
		/// </summary>
		public const double SixtyHertz = 60d;

		public const double OneTwentyHertz = 120d;

		public const double FiftyMpf = 50d;

		public const double ThirtyMpf = 30d;

		public const double FifteenMpf = 1499.8650121489068;
	}

	public enum PlaybackState
	{
		Paused,
		Playing
	}

	public enum PlaybackDirection
	{
		Forward,
		Backward
	}

	/// <summary>
	/// The values combine bitwise: Recording and Scrubbing together are 3, and 0 means neither is
	/// set.
	/// </summary>
	[Flags]
	public enum PlaybackFlags
	{
		Recording = 1,
		Scrubbing = 2
	}

	public enum PlaybackSaveAction
	{
		Save,
		Discard
	}

	/// <summary>
	/// Pairs each playback setting before and after one change. The underscore fields are internal
	/// and have no setters, so only this assembly can fill them, and handlers only read them.
	/// </summary>
	public sealed unsafe class PlaybackInfoUpdatedArgs
	{



		internal PlaybackState _PreviousState;

		internal PlaybackState _TargetState;

		internal PlaybackDirection _PreviousDirection;

		internal PlaybackDirection _TargetDirection;

		internal PlaybackFlags _PreviousFlags;

		internal PlaybackFlags _TargetFlags;

		internal long _PreviousFrame;

		internal long _TargetFrame;

		/// <summary>
		/// This field has no public getter, so handlers outside this assembly can't see it.
		/// </summary>
		internal bool _FrameEnded;

		public PlaybackState PreviousState
		{
			get
			{
				return _PreviousState;
			}
		}

		public PlaybackState TargetState
		{
			get
			{
				return _TargetState;
			}
		}

		public PlaybackDirection PreviousDirection
		{
			get
			{
				return _PreviousDirection;
			}
		}

		public PlaybackDirection TargetDirection
		{
			get
			{
				return _TargetDirection;
			}
		}

		public PlaybackFlags PreviousFlags
		{
			get
			{
				return _PreviousFlags;
			}
		}

		public PlaybackFlags TargetFlags
		{
			get
			{
				return _TargetFlags;
			}
		}

		public long PreviousFrame
		{
			get
			{
				return _PreviousFrame;
			}
		}

		public long TargetFrame
		{
			get
			{
				return _TargetFrame;
			}
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool FlagWasSet(PlaybackFlags flag)
		{



			// True only on a 0 to 1 transition: with previous Recording (1) and target
			// Recording|Scrubbing (3), Scrubbing gives 1&2 = 0 and 3&2 = 2, so the result is true.
			return (_PreviousFlags & flag) == 0 && (_TargetFlags & flag) != 0;
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool FlagWasCleared(PlaybackFlags flag)
		{



			// This is the mirror of FlagWasSet: with previous 3 and target 1, Scrubbing gives 3&2
			// = 2 and 1&2 = 0, so it counts as cleared.
			return (_PreviousFlags & flag) != 0 && (_TargetFlags & flag) == 0;
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool FlagChanged(PlaybackFlags flag)
		{
			// True for a change in either direction: with previous 1 and target 3, Recording
			// compares 1 with 1 (false) and Scrubbing compares 0 with 2 (true).
			return (_PreviousFlags & flag) != (_TargetFlags & flag);
		}
	}

	/// <summary>
	/// Carries a save or discard choice for one connection together with the frames given by
	/// StartFrame and EndFrame; like the update args, only this assembly can fill it.
	/// </summary>
	public sealed unsafe class PlaybackSaveArgs
	{



		internal ConnectionInfo _Connection;

		internal PlaybackSaveAction _Action;

		internal long _StartFrame;

		internal long _EndFrame;

		public ConnectionInfo Connection
		{
			get
			{
				return _Connection;
			}
		}

		public PlaybackSaveAction Action
		{
			get
			{
				return _Action;
			}
		}

		public long StartFrame
		{
			get
			{
				return _StartFrame;
			}
		}

		public long EndFrame
		{
			get
			{
				return _EndFrame;
			}
		}
	}

	/// <summary>
	/// a1 is the playback handler raising the event and a0 its arguments.
	/// </summary>
	public unsafe delegate void PlaybackInfoUpdatedEventHandler(PlaybackHandler a1, PlaybackInfoUpdatedArgs a0);

	public unsafe delegate void PlaybackSaveEventHandler(PlaybackHandler a1, PlaybackSaveArgs a0);

	/// <summary>
	/// Holds the handler list as one multicast delegate. Each add or remove replaces it with a
	/// newly combined delegate, and removing the last handler leaves it null.
	/// </summary>
	public class PlaybackInfoUpdatedEventSource
	{
		private PlaybackInfoUpdatedEventHandler m_delegate;

		public event PlaybackInfoUpdatedEventHandler Event
		{
			add
			{

				m_delegate = (PlaybackInfoUpdatedEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (PlaybackInfoUpdatedEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(PlaybackHandler a1, PlaybackInfoUpdatedArgs a0)
		{
			// Null means no handler is attached, so raising is then a no-op rather than a call
			// through null.
			if (m_delegate != null)
			{
				m_delegate(a1, a0);
			}
		}

		/// <summary>
		/// Callers can test this before building arguments that no one would receive.
		/// </summary>
		public bool HasListeners
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_delegate != null;
			}
		}
	}

	/// <summary>
	/// This follows the same single-delegate pattern as the update source, for save requests.
	/// </summary>
	public class PlaybackSaveEventSource
	{
		private PlaybackSaveEventHandler m_delegate;

		public event PlaybackSaveEventHandler Event
		{
			add
			{

				m_delegate = (PlaybackSaveEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (PlaybackSaveEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(PlaybackHandler a1, PlaybackSaveArgs a0)
		{
			if (m_delegate != null)
			{
				// Handlers run synchronously on the raising thread in the order they were added;
				// an exception in one skips the rest and reaches the caller.
				m_delegate(a1, a0);
			}
		}

		public bool HasListeners
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_delegate != null;
			}
		}
	}

	public sealed unsafe partial class PlaybackHandler : System.IDisposable
	{
		/// <summary>
		/// This is a readonly field, not an event: subscribers attach through its Event member, and
		/// OnPlaybackInfoUpdated raises it with this handler as sender.
		/// </summary>
		public readonly PlaybackInfoUpdatedEventSource PlaybackInfoUpdated;

		public readonly PlaybackSaveEventSource PlaybackSave;

		/// <summary>
		/// Used by IsPartial to reach the frame table. The constructor releases one reference to it
		/// after the signaler is created.
		/// </summary>
		private hkVdbClient* m_client;

		/// <summary>
		/// Every read and write of CurrentFrame goes through this native handler.
		/// </summary>
		private hkVdbPlaybackHandler* m_playbackHandler;

		private PlaybackHandlerSignaler* m_signaler;

		/// <summary>
		/// The constructor clears this flag, SuspendExpensiveFrameUpdates sets it, and
		/// ResumeNormalFrameUpdates clears it again.
		/// </summary>
		private bool m_expensiveFrameUpdateSuspended;

		internal void OnPlaybackInfoUpdated(PlaybackInfoUpdatedArgs args)
		{
			PlaybackInfoUpdated.raise_Event(this, args);
		}

		internal void OnPlaybackSave(PlaybackSaveArgs args)
		{
			PlaybackSave.raise_Event(this, args);
		}

		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		public bool IsPartial(long frame)
		{
			// Looks the frame up by number in the client's frame table.
			hkVdbFrame* frame2 = Module1.GetFrameAt(Module1.GetFrameTable(m_client), frame);
			if (frame2 != null)
			{
				// Any nonzero flag value marks the frame partial: flags 0 give false, and any
				// other value, such as 2, gives true.
				byte expr = (Module1.GetFrameFlags(frame2) == 0u) ? ((byte)0u) : (byte)1u;
				byte result = (byte)(expr);
				return result != 0;
			}
			// A frame number that is not in the table also counts as partial.
			return true;
		}

		/// <summary>
		/// Pair this with ResumeNormalFrameUpdates; frames set in between are moved to without a
		/// full update until resume reapplies the current one.
		/// </summary>
		public void SuspendExpensiveFrameUpdates()
		{
			m_expensiveFrameUpdateSuspended = true;
		}

		/// <summary>
		/// Setting asks the native playback for the frame, then runs the full update for it unless
		/// expensive frame updates are suspended.
		/// </summary>
		public long CurrentFrame
		{
			get
			{
				return Module1.hkVdbPlaybackHandler_getCurrentFrame(m_playbackHandler);
			}
			set
			{
				Module1.hkVdbPlaybackHandler_setCurrentFrame(m_playbackHandler, value);
				if (!m_expensiveFrameUpdateSuspended)
				{
					Module1.hkVdbPlaybackHandler_fullFrameUpdate(m_playbackHandler, value);
				}
			}
		}

		public void ResumeNormalFrameUpdates()
		{
			m_expensiveFrameUpdateSuspended = false;
			// Assigning the property to itself reruns the setter now that the flag is clear, so
			// one full update runs for the frame reached while suspended; frames passed through in
			// between get none.
			CurrentFrame = CurrentFrame;
		}

		/// <summary>
		/// Creates the native playback handler and its signaler, then releases one reference each
		/// on the client and on the native handler.
		/// </summary>
		internal PlaybackHandler(hkVdbClient* client)
		{
			PlaybackInfoUpdated = new PlaybackInfoUpdatedEventSource();
			PlaybackSave = new PlaybackSaveEventSource();
			m_client = client;
			m_playbackHandler = Module1.CreatePlaybackHandler(client);
			m_expensiveFrameUpdateSuspended = false;
			Module1.ApplyMemoryState(Module1.CaptureMemoryState());
			// The signaler lives in 88 bytes of native memory; the free on the failure path passes
			// the same size back.
			PlaybackHandlerSignaler* memory = (PlaybackHandlerSignaler*)Module1.AllocateNative(88ul);
			PlaybackHandlerSignaler* signaler;
			bool constructed = false;
			try
			{
				// A null allocation leaves the signaler null instead of constructing into it.
				signaler = (memory != null) ? Module1.CreatePlaybackSignaler(memory, this, m_client) : null;
				constructed = true;
			}
			finally
			{
				// constructed stays false only if CreatePlaybackSignaler throws; the memory is
				// then freed and the exception still leaves the constructor.
				if (!constructed)
				{
					Module1.FreeNative((void*)memory, 88ul);
				}
			}
			m_signaler = signaler;
			Module1.ReleaseReference((hkReferencedObject*)m_client);
			Module1.ReleaseReference((hkReferencedObject*)m_playbackHandler);
		}

		/// <summary>
		/// Deletes the signaler once; a second call finds it gone and does nothing.
		/// </summary>
		private void ReleaseNativeResources()
		{
			if (m_signaler != null)
			{
				Module1.DeletePlaybackSignaler(m_signaler);
				m_signaler = null;
			}
		}

		/// <summary>
		/// Runs only when Dispose was not called, since Dispose suppresses finalization; both paths
		/// end in ReleaseNativeResources.
		/// </summary>
		~PlaybackHandler()
		{
			Dispose(false);
		}

		/// <summary>
		/// The disposing flag is not consulted: the Dispose call and the finalizer do the same
		/// native release.
		/// </summary>
		protected void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			ReleaseNativeResources();
		}

		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization after the release keeps the finalizer from running it a
			// second time.
			System.GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// Base type for process and category notifications: each derived args type adds its own fields
	/// and inherits ProcessId.
	/// </summary>
	public class ProcessEventArgs
	{



		internal int _ProcessId;

		public virtual int ProcessId
		{
			get
			{
				return _ProcessId;
			}
		}
	}

	public sealed class ProcessRegisteredEventArgs : ProcessEventArgs
	{



		internal string _Name;

		internal Object _Options;

		public string Name
		{
			get
			{
				return _Name;
			}
		}

		public Object Options
		{
			get
			{
				return _Options;
			}
		}
	}

	public sealed class ProcessUpdatedEventArgs : ProcessEventArgs
	{



		internal Object _Options;

		public Object Options
		{
			get
			{
				return _Options;
			}
		}
	}

	public sealed class ProcessSelectionChangedEventArgs : ProcessEventArgs
	{



		internal bool _Selected;

		public bool Selected
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return _Selected;
			}
		}
	}

	/// <summary>
	/// Because category events derive from the process args, each carries a ProcessId alongside its
	/// CategoryId.
	/// </summary>
	public sealed class CategoryRegisteredEventArgs : ProcessEventArgs
	{



		internal string _Name;

		internal int _CategoryId;

		public string Name
		{
			get
			{
				return _Name;
			}
		}

		public int CategoryId
		{
			get
			{
				return _CategoryId;
			}
		}
	}

	public sealed class CategoryUnregisteredEventArgs : ProcessEventArgs
	{



		internal int _CategoryId;

		public int CategoryId
		{
			get
			{
				return _CategoryId;
			}
		}
	}

	/// <summary>
	/// Holds the native handler, tweaker and object handler it was given. The constructor leaves
	/// ProcessId at 0 and Name null until this assembly assigns the internal fields.
	/// </summary>
	public sealed unsafe class Process
	{



		internal int _ProcessId;

		internal string _Name;

		internal hkVdbProcessHandler* m_processHandler;

		internal NativeProcessOptionsTweaker* m_tweaker;

		internal ObjectHandler m_cliObjectHandler;

		public int ProcessId
		{
			get
			{
				return _ProcessId;
			}
		}

		public string Name
		{
			get
			{
				return _Name;
			}
		}

		internal Process(hkVdbProcessHandler* processHandler, NativeProcessOptionsTweaker* tweaker, ObjectHandler cliObjectHandler)
		{
			m_processHandler = processHandler;
			m_tweaker = tweaker;
			m_cliObjectHandler = cliObjectHandler;
		}
	}

	/// <summary>
	/// a1 is the ProcessHandler raising the event and a0 its arguments.
	/// </summary>
	public unsafe delegate void ProcessRegisteredEventHandler(ProcessHandler a1, ProcessRegisteredEventArgs a0);

	public unsafe delegate void ProcessUpdatedEventHandler(ProcessHandler a1, ProcessUpdatedEventArgs a0);

	public unsafe delegate void ProcessSelectionChangedEventHandler(ProcessHandler a1, ProcessSelectionChangedEventArgs a0);

	public unsafe delegate void CategoryRegisteredEventHandler(ProcessHandler a1, CategoryRegisteredEventArgs a0);

	public unsafe delegate void CategoryUnregisteredEventHandler(ProcessHandler a1, CategoryUnregisteredEventArgs a0);

	/// <summary>
	/// The five process and category sources from here on repeat the playback source pattern, each
	/// with its own delegate type.
	/// </summary>
	public class ProcessRegisteredEventSource
	{
		private ProcessRegisteredEventHandler m_delegate;

		public event ProcessRegisteredEventHandler Event
		{
			add
			{

				m_delegate = (ProcessRegisteredEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (ProcessRegisteredEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(ProcessHandler a1, ProcessRegisteredEventArgs a0)
		{
			if (m_delegate != null)
			{
				m_delegate(a1, a0);
			}
		}

		public bool HasListeners
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_delegate != null;
			}
		}
	}

	public class ProcessUpdatedEventSource
	{
		private ProcessUpdatedEventHandler m_delegate;

		public event ProcessUpdatedEventHandler Event
		{
			add
			{

				m_delegate = (ProcessUpdatedEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (ProcessUpdatedEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(ProcessHandler a1, ProcessUpdatedEventArgs a0)
		{
			if (m_delegate != null)
			{
				m_delegate(a1, a0);
			}
		}

		public bool HasListeners
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_delegate != null;
			}
		}
	}

	public class ProcessSelectionChangedEventSource
	{
		private ProcessSelectionChangedEventHandler m_delegate;

		public event ProcessSelectionChangedEventHandler Event
		{
			add
			{

				m_delegate = (ProcessSelectionChangedEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (ProcessSelectionChangedEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(ProcessHandler a1, ProcessSelectionChangedEventArgs a0)
		{
			if (m_delegate != null)
			{
				m_delegate(a1, a0);
			}
		}

		public bool HasListeners
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_delegate != null;
			}
		}
	}

	public class CategoryRegisteredEventSource
	{
		private CategoryRegisteredEventHandler m_delegate;

		public event CategoryRegisteredEventHandler Event
		{
			add
			{

				m_delegate = (CategoryRegisteredEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (CategoryRegisteredEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(ProcessHandler a1, CategoryRegisteredEventArgs a0)
		{
			if (m_delegate != null)
			{
				m_delegate(a1, a0);
			}
		}

		public bool HasListeners
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_delegate != null;
			}
		}
	}

	public class CategoryUnregisteredEventSource
	{
		private CategoryUnregisteredEventHandler m_delegate;

		public event CategoryUnregisteredEventHandler Event
		{
			add
			{

				m_delegate = (CategoryUnregisteredEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (CategoryUnregisteredEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(ProcessHandler a1, CategoryUnregisteredEventArgs a0)
		{
			// Invoking the multicast delegate calls each handler in the order it was added; if one
			// throws, the later ones are skipped.
			if (m_delegate != null)
			{
				m_delegate(a1, a0);
			}
		}

		public bool HasListeners
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return m_delegate != null;
			}
		}
	}
}
