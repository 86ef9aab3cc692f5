/*
 * Exposes the native setup handler to managed code. Client and server setup, the server's
 * capabilities, server settings and header info (a movie frame count and enabled process ids)
 * arrive as events. SetupHandler gets the native handler from the client and creates a native
 * signaler that is given this object, and its On methods raise the three event sources. SetupInfo
 * and HeaderInfo return internal fields rather than asking the native side.
 */
using System;
using System.Collections.Generic;

namespace Havok.Vdb
{
	/// <summary>
	/// Pairs the client's and the server's setup. Capabilities starts as Unknown until this
	/// assembly assigns it.
	/// </summary>
	public sealed unsafe class SetupInfoUpdatedEventArgs
	{



		internal SetupInfo _ClientInfo;

		internal SetupInfo _ServerInfo;

		internal Capabilities _Capabilities = Havok.Vdb.Capabilities.Unknown;

		public SetupInfo ClientInfo
		{
			get
			{
				return _ClientInfo;
			}
		}

		public SetupInfo ServerInfo
		{
			get
			{
				return _ServerInfo;
			}
		}

		public Capabilities Capabilities
		{
			get
			{
				return _Capabilities;
			}
		}
	}

	/// <summary>
	/// The setup that one end of a connection reports.
	/// </summary>
	public sealed class SetupInfo
	{
		/// <summary>
		/// A new SetupInfo reports 0, 0 and a null platform string until this assembly assigns the
		/// internal fields.
		/// </summary>
		internal int _Protocol;

		internal int _SdkVersion;

		internal string _PlatformString;

		public int Protocol
		{
			get
			{
				return _Protocol;
			}
		}

		public int SdkVersion
		{
			get
			{
				return _SdkVersion;
			}
		}

		public string PlatformString
		{
			get
			{
				return _PlatformString;
			}
		}
	}

	/// <summary>
	/// The server's capability bits as reported. Unknown, all bits set, marks capabilities not
	/// reported yet, apart from zero, which reports none.
	/// </summary>
	public enum Capabilities
	{
		/// <summary>
		/// Unknown is -1, so tested as bits it matches everything: (-1 &amp; 4) is 4. Compare with
		/// Unknown first, before testing single bits.
		/// </summary>
		Unknown = -1
	}

	public sealed unsafe class ServerSettingsUpdatedEventArgs
	{



		internal Object _Settings;

		public Object Settings
		{
			get
			{
				return _Settings;
			}
		}
	}

	public sealed unsafe class HeaderInfoUpdatedEventArgs
	{



		internal int _MovieMaxFrameCount;

		/// <summary>
		/// The getter returns this same list instance, so if the list is writable, a change made by
		/// one handler is what later readers see.
		/// </summary>
		internal IList<int> _MovieEnabledProcessIds;

		public int MovieMaxFrameCount
		{
			get
			{
				return _MovieMaxFrameCount;
			}
		}

		public IList<int> MovieEnabledProcessIds
		{
			get
			{
				return _MovieEnabledProcessIds;
			}
		}
	}

	public unsafe delegate void SetupInfoUpdatedEventHandler(SetupHandler a1, SetupInfoUpdatedEventArgs a0);

	public unsafe delegate void ServerSettingsUpdatedEventHandler(SetupHandler a1, ServerSettingsUpdatedEventArgs a0);

	public unsafe delegate void HeaderInfoUpdatedEventHandler(SetupHandler a1, HeaderInfoUpdatedEventArgs a0);

	/// <summary>
	/// This follows the same single-delegate pattern as the other sources: null until a handler is
	/// added, and null again after the last one is removed.
	/// </summary>
	public class SetupInfoUpdatedEventSource
	{
		private SetupInfoUpdatedEventHandler m_delegate;

		public event SetupInfoUpdatedEventHandler Event
		{
			add
			{

				m_delegate = (SetupInfoUpdatedEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (SetupInfoUpdatedEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(SetupHandler a1, SetupInfoUpdatedEventArgs a0)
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

	public class ServerSettingsUpdatedEventSource
	{
		private ServerSettingsUpdatedEventHandler m_delegate;

		public event ServerSettingsUpdatedEventHandler Event
		{
			add
			{

				m_delegate = (ServerSettingsUpdatedEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (ServerSettingsUpdatedEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(SetupHandler a1, ServerSettingsUpdatedEventArgs a0)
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

	public class HeaderInfoUpdatedEventSource
	{
		private HeaderInfoUpdatedEventHandler m_delegate;

		public event HeaderInfoUpdatedEventHandler Event
		{
			add
			{

				m_delegate = (HeaderInfoUpdatedEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (HeaderInfoUpdatedEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(SetupHandler a1, HeaderInfoUpdatedEventArgs a0)
		{
			if (m_delegate != null)
			{
				// Handlers run synchronously in the order they were added, and an exception in one
				// skips the rest.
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

	public sealed unsafe partial class SetupHandler : System.IDisposable
	{
		public readonly SetupInfoUpdatedEventSource SetupInfoUpdated;

		public readonly ServerSettingsUpdatedEventSource ServerSettingsUpdated;

		public readonly HeaderInfoUpdatedEventSource HeaderInfoUpdated;

		/// <summary>
		/// Read by the SetupInfo property; nothing here assigns it, so it stays null until this
		/// assembly does.
		/// </summary>
		internal SetupInfoUpdatedEventArgs m_setupInfo;

		/// <summary>
		/// Read by HeaderInfo; like m_setupInfo, it is null until assigned elsewhere in this
		/// assembly.
		/// </summary>
		internal HeaderInfoUpdatedEventArgs m_headerInfo;

		private ObjectHandler m_cliObjectHandler;

		private NativeServerSettingsTweaker* m_tweaker;

		private SetupHandlerSignaler* m_signaler;

		private hkVdbSetupHandler* m_setupHandler;

		internal void OnSetupInfoUpdated(SetupInfoUpdatedEventArgs args)
		{
			SetupInfoUpdated.raise_Event(this, args);
		}

		internal void OnServerSettingsUpdated(ServerSettingsUpdatedEventArgs args)
		{
			ServerSettingsUpdated.raise_Event(this, args);
		}

		internal void OnHeaderInfoUpdated(HeaderInfoUpdatedEventArgs args)
		{
			HeaderInfoUpdated.raise_Event(this, args);
		}

		public SetupInfoUpdatedEventArgs SetupInfo
		{
			get
			{
				return m_setupInfo;
			}
		}

		public HeaderInfoUpdatedEventArgs HeaderInfo
		{
			get
			{
				return m_headerInfo;
			}
		}

		/// <summary>
		/// Unlike the playback handler, this takes the client's existing setup handler instead of
		/// creating one, then releases one reference to it once the signaler exists.
		/// </summary>
		internal SetupHandler(hkVdbClient* client, ObjectHandler objectHandler)
		{
			SetupInfoUpdated = new SetupInfoUpdatedEventSource();
			ServerSettingsUpdated = new ServerSettingsUpdatedEventSource();
			HeaderInfoUpdated = new HeaderInfoUpdatedEventSource();
			m_cliObjectHandler = objectHandler;
			m_setupHandler = Module1.hkVdbClient_getSetupHandler(client);
			Module1.ApplyMemoryState(Module1.CaptureMemoryState());
			// The allocation size comes from SetupHandlerSignalerSize, and the signaler is built
			// directly into that memory with this handler.
			m_signaler = Module1.CreateSetupSignaler((SetupHandlerSignaler*)Module1.AllocateNative(Module1.SetupHandlerSignalerSize), this, client);
			// The signaler holds its own reference to the native handler.
			Module1.ReleaseReference((hkReferencedObject*)m_setupHandler);
		}

		/// <summary>
		/// Deletes the signaler once; a second call finds it gone and does nothing.
		/// </summary>
		private void ReleaseNativeResources()
		{
			if (m_signaler != null)
			{
				Module1.DeleteSetupSignaler(m_signaler);
				m_signaler = null;
			}
		}

		/// <summary>
		/// Runs only if Dispose was not called, and then releases the signaler.
		/// </summary>
		~SetupHandler()
		{
			Dispose(false);
		}

		/// <summary>
		/// disposing is ignored; both paths free only native state.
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
