/*
 * Delivers text log lines from the native text handler to managed listeners as TextCmdReceived
 * events that carry id, process, category, level, source and text. The constructor creates the
 * native handler and a signaler in 256 bytes of native memory. It also hooks the WPF application's
 * Exit event so the signaler is freed at shutdown. Exit, Dispose and the finalizer all go through
 * one guarded release, so whichever comes first frees the signaler and the others do nothing.
 */
using System;

namespace Havok.Vdb
{
	/// <summary>
	/// The severity of a text log line.
	/// </summary>
	public enum LogLevel
	{
		/// <summary>
		/// Ordered from most to least severe: Error is 0 and Debug is 3, so a lower number is more
		/// severe.
		/// </summary>
		Error,
		Warning,
		Info,
		Debug
	}

	/// <summary>
	/// Where a text log line was written: in the connected server or in this client.
	/// </summary>
	public enum LogSource
	{
		Server,
		Client
	}

	/// <summary>
	/// Only this assembly can fill the internal fields; handlers read them through the getters.
	/// </summary>
	public sealed unsafe class TextCmdReceivedArgs
	{



		internal ulong _Id;

		internal int _ProcessId;

		internal int _CategoryId;

		internal bool _IsServerEnabled;

		internal LogLevel _Level;

		internal string _Text;

		internal LogSource _Source;

		public ulong Id
		{
			get
			{
				return _Id;
			}
		}

		public int ProcessId
		{
			get
			{
				return _ProcessId;
			}
		}

		public int CategoryId
		{
			get
			{
				return _CategoryId;
			}
		}

		public bool IsServerEnabled
		{
			[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
			get
			{
				return _IsServerEnabled;
			}
		}

		public LogLevel Level
		{
			get
			{
				return _Level;
			}
		}

		public string Text
		{
			get
			{
				return _Text;
			}
		}

		public LogSource Source
		{
			get
			{
				return _Source;
			}
		}
	}

	public unsafe delegate void TextCmdReceivedEventHandler(TextHandler a1, TextCmdReceivedArgs a0);

	public class TextCmdReceivedEventSource
	{
		private TextCmdReceivedEventHandler m_delegate;

		public event TextCmdReceivedEventHandler Event
		{
			add
			{

				m_delegate = (TextCmdReceivedEventHandler)Delegate.Combine(m_delegate, value);
			}
			remove
			{

				m_delegate = (TextCmdReceivedEventHandler)Delegate.Remove(m_delegate, value);
			}
		}

		[System.Runtime.CompilerServices.SpecialName]
		public void raise_Event(TextHandler a1, TextCmdReceivedArgs a0)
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

	public sealed unsafe partial class TextHandler : System.IDisposable
	{
		public readonly TextCmdReceivedEventSource TextCmdReceived;

		private hkVdbTextHandler* m_textHandler;

		private TextHandlerSignaler* m_signaler;

		internal void OnTextCmdReceived(TextCmdReceivedArgs args)
		{
			TextCmdReceived.raise_Event(this, args);
		}

		internal TextHandler(hkVdbClient* client)
		{
			TextCmdReceived = new TextCmdReceivedEventSource();
			m_textHandler = Module1.CreateTextHandler(client);
			Module1.ApplyMemoryState(Module1.CaptureMemoryState());
			// If the signaler constructor throws, constructed stays false and the 256 bytes are
			// freed before the exception leaves.
			TextHandlerSignaler* memory = (TextHandlerSignaler*)Module1.AllocateNative(256ul);
			TextHandlerSignaler* signaler;
			bool constructed = false;
			try
			{
				// A failed allocation yields a null signaler, which the release then skips.
				signaler = (memory != null) ? Module1.CreateTextSignaler(memory, this, client) : null;
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					Module1.FreeNative((void*)memory, 256ul);
				}
			}
			m_signaler = signaler;
			Module1.ReleaseReference((hkReferencedObject*)m_textHandler);
			// Subscribing makes the application hold a reference to this handler, so the handler
			// stays reachable until the application exits.
			System.Windows.Application.Current.Exit += new System.Windows.ExitEventHandler(OnApplicationExit);
		}

		/// <summary>
		/// Unsubscribes and frees the signaler, once.
		/// </summary>
		private void ReleaseNativeResources()
		{
			if (m_signaler != null)
			{
				Module1.TextHandlerSignaler_delete(m_signaler);
				m_signaler = null;
			}
		}

		/// <summary>
		/// Frees the signaler at shutdown even if Dispose is never called.
		/// </summary>
		private void OnApplicationExit(object sender, System.Windows.ExitEventArgs e)
		{
			ReleaseNativeResources();
		}

		~TextHandler()
		{
			Dispose(false);
		}

		/// <summary>
		/// disposing is not used; the Dispose call and the finalizer perform the same release.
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
