using System;

namespace Havok.Vdb
{
	public unsafe sealed partial class Client : IDisposable
	{
		#region Statics

		/// <summary>
		/// Same value as CONNECT_DEFAULT_SERVER_PORT, but fixed here, so assigning that public
		/// static field does not change what this returns.
		/// </summary>
		public static ushort DefaulPort { get { return 25001; } }

		/// <summary>
		/// These are mutable public statics, so any caller can change the defaults for every later
		/// user in the process.
		/// </summary>
		public static ushort CONNECT_DEFAULT_SERVER_PORT   = 25001;
		public static ushort ADVERTISE_DEFAULT_SERVER_PORT = 15001;
		#endregion

		#region Properties
		public RenderSurface RenderSurface { get { return this._RenderSurface; } }
		public ProgressReporter ProgressReporter { get { return this._ProgressReporter; } }

		#region Handlers
		public CustomHandler CustomHandler { get { return this._CustomHandler; } }
		public CustomPatchReportHandler CustomPatchReportHandler { get { return this._CustomPatchReportHandler; } }
		public FileHandler FileHandler { get { return this._FileHandler; } }
		public ObjectHandler ObjectHandler { get { return this._ObjectHandler; } }
		public PlaybackHandler PlaybackHandler { get { return this._PlaybackHandler; } }
		public ProcessHandler ProcessHandler { get { return this._ProcessHandler; } }
		public SetupHandler SetupHandler { get { return this._SetupHandler; } }
		public StatsHandler StatsHandler { get { return this._StatsHandler; } }
		public TextHandler TextHandler { get { return this._TextHandler; } }
		public DisplayHandler DisplayHandler { get { return this._DisplayHandler; } }
		#endregion
		#endregion

		#region State
		/// <summary>
		/// The value is read from the native client on each get, so two reads in a row may differ
		/// while frames are processed.
		/// </summary>
		public FrameState FrameState { get { return (FrameState)Module1.GetFrameStatus(m_client); } }
		public ConnectionType ConnectedSource
		{
			get {
				// Walks the source connections in order and reports the first one that is a file
				// stream or a network client. No-op connections are skipped by following their
				// next link.
				hkVdbConnection* source = Module1.GetFirstConnection(m_client, hkVdbConnectionUse.Enum.SOURCE);
				while (source != null)
				{
					if (Module1.IsFileStream(source) != null)
						return ConnectionType.File;
					if (Module1.IsNetworkClient(source) != null)
						return ConnectionType.Network;

					hkVdbNoOpConnection* pNoOp = Module1.IsNoOp(source);

					// Shouldn't hit this since the client should be in connected state
					if (pNoOp == null)
						throw new InvalidOperationException("Unknown connection source");

					source = Module1.GetNextConnection(pNoOp);
				}
				// Reached when there is no source, or when the chain held only no-op connections.
				return ConnectionType.None;
			}
		}
		#endregion

		#region Events
		public readonly ConnectionEventSource Connecting;
		public readonly ConnectionEventSource Connected;
		public readonly ConnectionEventSource Disconnecting;
		public readonly ConnectionEventSource Disconnected;

		internal void OnConnecting(ConnectionInfo args)
		{
			Connecting.raise_Event(this, args);
		}
		internal void OnConnected(ConnectionInfo args)
		{
			Connected.raise_Event(this, args);
		}
		internal void OnDisconnecting(ConnectionInfo args)
		{
			Disconnecting.raise_Event(this, args);
		}
		internal void OnDisconnected(ConnectionInfo args)
		{
			Disconnected.raise_Event(this, args);
		}
		#endregion

		#region Methods
		/// <summary>
		/// A timeout of -1 is passed through to the overload, which is not shown here.
		/// </summary>
		public FrameState Process() { return Process(-1); }

		public void EnableServerDiscovery(ushort port) { EnableServerDiscovery(port, 1000); }

		public void InitBackgroundThread()
		{
			// Sets up native thread memory from the current memory state. It is meant to be called
			// on the background thread itself before that thread uses the client.
			Module1.InitThreadMemory(Module1.CaptureMemoryState());
		}
		public void QuitBackgroundThread() {
		}

		public float  CmdInputBufferDurationMs
		{
			get { return Module1.GetCommandInputBufferDuration(m_client); }
		}
		#endregion

		#region Private
		private void DisposeManaged()
		{
			// Unsubscribes before disposing the surface so no handler event reaches a disposed
			// surface. This dereferences _RenderSurface before the null check below.
			_DisplayHandler.DisplayOptionsSet.Event -= _RenderSurface.OnDisplayOptionsSet;
			_StatsHandler.TimerNodeChanged -= _RenderSurface.OnTimerNodeChanged;
			if (_RenderSurface != null)
				_RenderSurface.Dispose();
			DisposeUnmanaged();
		}
		#endregion

		#region Internal
		internal hkVdbClient* getVdbClient() { return this.m_client; }
		#endregion

		#region State
		CustomHandler _CustomHandler = null;
		CustomPatchReportHandler _CustomPatchReportHandler = null;
		FileHandler _FileHandler = null;
		ObjectHandler _ObjectHandler = null;
		PlaybackHandler _PlaybackHandler = null;
		ProcessHandler _ProcessHandler = null;
		SetupHandler _SetupHandler = null;
		StatsHandler _StatsHandler = null;
		TextHandler _TextHandler = null;
		DisplayHandler _DisplayHandler = null;
		RenderSurface _RenderSurface = null;
		ProgressReporter _ProgressReporter = null;
		
		ClientSignaler* m_signaler;
		hkAsyncThreadPool* m_threadPool;
		hkTaskQueue* m_taskQueue ;
		hkVdbClient* m_client;
		#endregion

		#region Overrides
		/// <summary>
		/// Lets the native teardown be caught here if it raises a corrupted-state exception.
		/// </summary>
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected void Dispose(bool disposing)
		{
			// Only the explicit Dispose path detaches the managed handlers. The finalizer goes
			// straight to native release.
			if (disposing)
			{
				DisposeManaged();
			}
			else
				DisposeUnmanaged();
		}

		~Client()
		{
			Dispose(false);
		}

		/// <summary>
		/// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			// Native state has been released already, so the finalizer must not run again.
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
