namespace Havok.Vdb
{
	/// <summary>
	/// Reports changes to the debugger's objects, and whether they can be tweaked, which holds
	/// while the client has an application connection.
	/// </summary>
	public sealed unsafe partial class ObjectHandler : System.IDisposable
	{
		public readonly ObjectsChangedEventSource ObjectsChanged;

		public readonly CanTweakObjectsChangedEventSource CanTweakObjectsChanged;

		private ObjectHandlerSignaler* m_signaler;

		internal void OnObjectsChanged(ObjectsChangedEventArgs args)
		{
			ObjectsChanged.raise_Event(this, args);
		}

		internal void OnCanTweakObjectsChanged(bool canTweakObjects)
		{
			CanTweakObjectsChanged.raise_Event(this, canTweakObjects);
		}

		internal ObjectHandler(hkVdbClient* client)
		{
			ObjectsChanged = new ObjectsChangedEventSource();
			CanTweakObjectsChanged = new CanTweakObjectsChangedEventSource();
			Module1.ApplyMemoryState(Module1.CaptureMemoryState());
			m_signaler = Module1.CreateObjectHandlerSignaler((ObjectHandlerSignaler*)Module1.AllocateNative(Module1.ObjectHandlerSignalerSize), this, client);
		}

		/// <summary>
		/// Deletes the signaler once; a second call finds it gone and does nothing.
		/// </summary>
		private void ReleaseNativeResources()
		{
			if (m_signaler != null)
			{
				Module1.DeleteObjectHandlerSignaler(m_signaler);
				m_signaler = null;
			}
		}

		~ObjectHandler()
		{
			Dispose(false);
		}

		private void Dispose(bool disposing)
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
