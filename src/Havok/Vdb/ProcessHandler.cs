/*
 * Connects the native process handler to managed events for process and category registration,
 * updates and selection. The constructor gets the handler from the client and creates a native
 * signaler that is given this object. It also subscribes to the object handler's tweak-ability
 * changes, and the signaler is told of each such change while it exists. Disposal or finalization
 * unsubscribes and deletes the signaler. Events are raised through the five readonly sources.
 */
namespace Havok.Vdb
{
	public sealed unsafe partial class ProcessHandler : System.IDisposable
	{
		public readonly ProcessRegisteredEventSource ProcessRegistered;

		public readonly ProcessUpdatedEventSource ProcessUpdated;

		public readonly ProcessSelectionChangedEventSource ProcessSelectionChanged;

		public readonly CategoryRegisteredEventSource CategoryRegistered;

		public readonly CategoryUnregisteredEventSource CategoryUnregistered;

		/// <summary>
		/// Kept so that the release can unsubscribe from the same object the constructor subscribed
		/// to.
		/// </summary>
		private ObjectHandler m_cliObjectHandler;

		private NativeProcessOptionsTweaker* m_tweaker;

		private ProcessHandlerSignaler* m_signaler;

		private hkVdbProcessHandler* m_processHandler;

		internal void OnProcessRegistered(ProcessRegisteredEventArgs args)
		{
			ProcessRegistered.raise_Event(this, args);
		}

		internal void OnProcessUpdated(ProcessUpdatedEventArgs args)
		{
			ProcessUpdated.raise_Event(this, args);
		}

		internal void OnProcessSelectionChanged(ProcessSelectionChangedEventArgs args)
		{
			ProcessSelectionChanged.raise_Event(this, args);
		}

		internal void OnCategoryRegistered(CategoryRegisteredEventArgs args)
		{
			CategoryRegistered.raise_Event(this, args);
		}

		internal void OnCategoryUnregistered(CategoryUnregisteredEventArgs args)
		{
			CategoryUnregistered.raise_Event(this, args);
		}

		internal void OnCanTweakObjectsChanged(ObjectHandler sender, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool canTweakObjects)
		{
			// Neither sender nor the new value is passed on; the native side is only signaled, and
			// once the signaler is deleted nothing happens.
			ProcessHandlerSignaler* signaler = m_signaler;
			if (signaler != null)
			{
				Module1.SignalCanTweakChanged(signaler);
			}
		}

		/// <summary>
		/// Follows the object handler's tweak ability from the start.
		/// </summary>
		internal ProcessHandler(hkVdbClient* client, ObjectHandler objectHandler)
		{
			ProcessRegistered = new ProcessRegisteredEventSource();
			ProcessUpdated = new ProcessUpdatedEventSource();
			ProcessSelectionChanged = new ProcessSelectionChangedEventSource();
			CategoryRegistered = new CategoryRegisteredEventSource();
			CategoryUnregistered = new CategoryUnregisteredEventSource();
			m_cliObjectHandler = objectHandler;
			m_processHandler = Module1.hkVdbClient_getProcessHandler(client);
			Module1.ApplyMemoryState(Module1.CaptureMemoryState());
			m_signaler = Module1.CreateProcessSignaler((ProcessHandlerSignaler*)Module1.AllocateNative(Module1.ProcessHandlerSignalerSize), this, client);
			// The signaler holds its own reference to the native handler.
			Module1.ReleaseReference((hkReferencedObject*)m_processHandler);
			m_cliObjectHandler.CanTweakObjectsChanged.Event += OnCanTweakObjectsChanged;
		}

		/// <summary>
		/// Stops following the object handler and deletes the signaler, once.
		/// </summary>
		private void ReleaseNativeResources()
		{
			if (m_signaler != null)
			{
				// Unsubscribing inside the null test ties it to the signaler's lifetime, so it
				// happens once, together with the delete.
				m_cliObjectHandler.CanTweakObjectsChanged.Event -= OnCanTweakObjectsChanged;
				Module1.DeleteProcessSignaler(m_signaler);
				m_signaler = null;
			}
		}

		~ProcessHandler()
		{
			Dispose(false);
		}

		/// <summary>
		/// The disposing flag is ignored; the Dispose call and the finalizer both perform the same
		/// single release.
		/// </summary>
		protected void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
		{
			ReleaseNativeResources();
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}
	}
}
