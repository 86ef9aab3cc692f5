/*
 * Wraps a native hkVdbClient. The constructor builds a thread pool, a task queue, the native
 * client and a signaler, then one managed handler per command area, and every handler shares the
 * same native client pointer. Callers connect to a network address or a capture file, or find
 * servers through discovery. They then call Process repeatedly, which hands received data to the
 * handlers and returns the frame state. Dispose, or the finalizer as a fallback, tears everything
 * down in roughly reverse order and leaves m_client null, which stops a second release.
 */
using System;

namespace Havok.Vdb
{
	public unsafe sealed partial class Client : IDisposable
	{
		#region Statics

		/// <summary>
		/// Returns the same value as CONNECT_DEFAULT_SERVER_PORT, but through a fixed getter; it
		/// does not follow later assignments to the public fields below.
		/// </summary>
		public static ushort DefaulPort { get { return 25001; } }

		/// <summary>
		/// These are public writable fields, so assigning one changes the value seen by every later
		/// reader in the process.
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
		/// Read from the native client on every access; nothing is cached on the managed side.
		/// </summary>
		public FrameState FrameState { get { return (FrameState)Module1.GetFrameStatus(m_client); } }
		public ConnectionType ConnectedSource
		{
			get {
				// Walks the chain of source connections. A file stream or a network client ends
				// the walk with its type, a no-op link is stepped over via GetNextConnection, and
				// an empty chain yields None.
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
				// Reached only when the chain is empty or ends after a run of no-op links.
				return ConnectionType.None;
			}
		}
		#endregion

		#region Events
		public readonly ConnectionEventSource Connecting;
		public readonly ConnectionEventSource Connected;
		public readonly ConnectionEventSource Disconnecting;
		public readonly ConnectionEventSource Disconnected;

		/// <summary>
		/// Each of these helpers forwards to the matching event source and passes this client as
		/// the sender.
		/// </summary>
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

		#region Construction
		/// <summary>
		/// Creates the native client, its signaler, every handler and the render surface.
		/// </summary>
		public Client()
		{
			// The event sources are created first, before the signaler below is given a reference
			// to this client.
			Connecting = new ConnectionEventSource();
			Connected = new ConnectionEventSource();
			Disconnecting = new ConnectionEventSource();
			Disconnected = new ConnectionEventSource();

			// The memory state is captured and applied before any native allocation below;
			// InitBackgroundThread uses the same capture on its thread.
			Module1.ApplyMemoryState(Module1.CaptureMemoryState());
			m_threadPool = Module1.hkAsyncThreadPool_new();
			m_taskQueue = Module1.hkTaskQueue_new();
			// The pool and queue must exist before this call because the client is built from
			// them; DisposeUnmanaged releases them after the client.
			m_client = Module1.hkVdbClient_new(m_threadPool, m_taskQueue);
			// The signaler is constructed in native memory sized by ClientSignalerSize and holds
			// both this managed client and the native one; ClientSignaler_delete frees it on
			// disposal.
			m_signaler = Module1.ClientSignaler_new((ClientSignaler*)Module1.AllocateNative(Module1.ClientSignalerSize), this, m_client);

			// ObjectHandler is created first because ProcessHandler and SetupHandler take it as a
			// constructor argument.
			_ObjectHandler = new ObjectHandler(m_client);
			_CustomHandler = new CustomHandler(m_client);
			_CustomPatchReportHandler = new CustomPatchReportHandler(m_client);
			_FileHandler = new FileHandler(m_client);
			_PlaybackHandler = new PlaybackHandler(m_client);
			_ProcessHandler = new ProcessHandler(m_client, _ObjectHandler);
			_SetupHandler = new SetupHandler(m_client, _ObjectHandler);
			_StatsHandler = new StatsHandler(m_client);
			_TextHandler = new TextHandler(m_client);
			_DisplayHandler = new DisplayHandler(m_client);
			_RenderSurface = new RenderSurface(m_client);
			_ProgressReporter = new ProgressReporter(m_client);

			// The render surface listens for display option and timer node changes; DisposeManaged
			// removes these two subscriptions before it disposes the surface.
			_DisplayHandler.DisplayOptionsSet.Event += _RenderSurface.OnDisplayOptionsSet;
			_StatsHandler.TimerNodeChanged += _RenderSurface.OnTimerNodeChanged;
		}
		#endregion

		#region Methods
		/// <summary>
		/// A timeout of -1 is passed through to the overload below.
		/// </summary>
		public FrameState Process() { return Process(-1); }

		/// <summary>
		/// Hands every command received since the last call to the handlers, in order.
		/// </summary>
		public FrameState Process(int timeout) { return (FrameState)Module1.hkVdbClient_step(m_client, timeout); }

		/// <summary>
		/// Unlike ConnectToFile, no native result is checked here.
		/// </summary>
		public void ConnectToNetwork(string machineName, ushort port)
		{
			Module1.hkVdbClient_connectToNetwork(m_client, machineName, port);
		}

		public void ConnectToFile(string filePath)
		{
			// A false result from the native open becomes a FileNotFoundException that carries the
			// path.
			if (!Module1.hkVdbClient_connectToFile(m_client, filePath))
				throw new System.IO.FileNotFoundException("Cannot open the capture file.", filePath);
		}

		public void Disconnect()
		{
			Module1.hkVdbClient_disconnect(m_client);
		}

		/// <summary>
		/// Shorthand for the overload below with intervalMs set to 1000.
		/// </summary>
		public void EnableServerDiscovery(ushort port) { EnableServerDiscovery(port, 1000); }

		/// <summary>
		/// Listens for servers advertising on the port; DiscoveredServers lists those heard since.
		/// </summary>
		public void EnableServerDiscovery(ushort port, int intervalMs)
		{
			Module1.hkVdbClient_enableServerDiscovery(m_client, port, intervalMs);
		}

		public System.Collections.Generic.IReadOnlyList<ServerInfo> DiscoveredServers
		{
			get
			{
				var servers = new System.Collections.Generic.List<ServerInfo>();
				// The native count is read again on each pass, and every get builds a new list, so
				// the caller holds a snapshot that later discoveries do not change.
				for (int i = 0; i < Module1.hkVdbClient_getNumDiscoveredServers(m_client); i++)
					servers.Add(Module1.CreateServerInfo(Module1.hkVdbClient_getDiscoveredServer(m_client, i)));
				return servers.AsReadOnly();
			}
		}

		/// <summary>
		/// Captures the memory state and initializes the calling thread's memory from it, the same
		/// capture the constructor applies.
		/// </summary>
		public void InitBackgroundThread()
		{
			Module1.InitThreadMemory(Module1.CaptureMemoryState());
		}
		public void QuitBackgroundThread() {
		}

		/// <summary>
		/// Read from the native client on each access.
		/// </summary>
		public float  CmdInputBufferDurationMs
		{
			get { return Module1.GetCommandInputBufferDuration(m_client); }
		}
		#endregion

		#region Private
		/// <summary>
		/// Explicit-dispose path: it unhooks the render surface from the two handler events and
		/// disposes it, then falls through to DisposeUnmanaged for the native teardown.
		/// </summary>
		private void DisposeManaged()
		{
			_DisplayHandler.DisplayOptionsSet.Event -= _RenderSurface.OnDisplayOptionsSet;
			_StatsHandler.TimerNodeChanged -= _RenderSurface.OnTimerNodeChanged;
			if (_RenderSurface != null)
				_RenderSurface.Dispose();
			DisposeUnmanaged();
		}

		/// <summary>
		/// Releases the handlers, the signaler and the native client, once.
		/// </summary>
		private void DisposeUnmanaged()
		{
			// m_client is cleared at the end, so a second call returns here, for example Dispose
			// followed by the finalizer.
			if (m_client == null)
				return;
			// Handlers are disposed first, roughly in reverse order of creation, ending with
			// ObjectHandler, which ProcessHandler and SetupHandler were given.
			_ProgressReporter?.Dispose();
			_DisplayHandler?.Dispose();
			_TextHandler?.Dispose();
			_StatsHandler?.Dispose();
			_SetupHandler?.Dispose();
			_ProcessHandler?.Dispose();
			_PlaybackHandler?.Dispose();
			_FileHandler?.Dispose();
			_CustomPatchReportHandler?.Dispose();
			_CustomHandler?.Dispose();
			_ObjectHandler?.Dispose();
			Module1.ClientSignaler_delete(m_signaler);
			m_signaler = null;
			// The client's reference is dropped first, then those of the task queue and thread
			// pool it was built on, the reverse of construction.
			Module1.ReleaseReference((hkReferencedObject*)m_client);
			Module1.ReleaseReference((hkReferencedObject*)m_taskQueue);
			Module1.ReleaseReference((hkReferencedObject*)m_threadPool);
			m_client = null;
		}
		#endregion

		#region Internal
		/// <summary>
		/// Returns null once the client has been disposed.
		/// </summary>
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
		
		/// <summary>
		/// These native pointers belong to this client; m_client also serves as the
		/// not-yet-disposed flag.
		/// </summary>
		ClientSignaler* m_signaler;
		hkAsyncThreadPool* m_threadPool;
		hkTaskQueue* m_taskQueue ;
		hkVdbClient* m_client;
		#endregion

		#region Overrides
		[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
		protected void Dispose(bool disposing)
		{
			// true, from Dispose, also releases the render surface and the event hooks; false,
			// from the finalizer, touches only the native side.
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
			// After explicit disposal the finalizer would have nothing left to release, since
			// m_client is already null.
			System.GC.SuppressFinalize(this);
		}
		#endregion
	}
}
