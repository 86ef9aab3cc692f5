/*
 * Keeps the state for showing a rendered Direct3D surface in a WPF D3DImage: D3D9 and D3D10 device
 * pointers, two pairs of surface queues with their producers and consumers, a window handle and
 * the pixel size. Callers supply callbacks for setup, cleanup and drawing. Size changes and
 * explicit requests queue a DXGI render through QueueHelper. Disposal and finalization both lead
 * to CleanupD3D.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.ExceptionServices;

namespace Microsoft.Windows.Media
{
	public partial class SurfaceQueueInteropHelper : IDisposable
	{
		/// <summary>
		/// Mode passed to QueueHelper; size changes and RequestRenderD2D both use RenderDXGI.
		/// </summary>
		private enum QueueRenderMode
		{
			None,
			RenderDXGI
		}

		private Action<bool> m_d3dInitialize;

		private Action<bool> m_d3dCleanup;

		private Action<IntPtr, bool> m_renderD2D;

		private D3DImage m_d3dImage;

		private uint m_pixelWidth;

		private uint m_pixelHeight;

		private unsafe HWND__* m_hwnd;

		private unsafe IDirect3D9Ex* m_pD3D9;

		private unsafe IDirect3DDevice9Ex* m_pD3D9Device;

		private unsafe ID3D10Device1* m_D3D10Device;

		private unsafe ISurfaceQueue* m_ABQueue;

		private unsafe ISurfaceQueue* m_BAQueue;

		private unsafe ISurfaceConsumer* m_ABConsumer;

		private unsafe ISurfaceProducer* m_BAProducer;

		private unsafe ISurfaceConsumer* m_BAConsumer;

		private unsafe ISurfaceProducer* m_ABProducer;

		/// <summary>
		/// Set once InitD3D9 and InitD3D10 both succeed; after that, InitD3D returns 0 without
		/// doing anything.
		/// </summary>
		private bool m_isD3DInitialized;

		/// <summary>
		/// Decides whether Initialize still calls InitSurfaces, and is the value Initialize
		/// returns.
		/// </summary>
		private bool m_areSurfacesInitialized;

		private bool m_shouldSkipRender;

		private void RenderToDXGI(IntPtr pdxgiSurface, [MarshalAs(UnmanagedType.U1)] bool isNewSurface)
		{
			// With no RenderD2D callback set, drawing does nothing.
			if (null != m_renderD2D)
			{
				m_renderD2D(pdxgiSurface, isNewSurface);
			}
		}

		private void CleanupD3D()
		{
		}

		/// <summary>
		/// Runs InitD3D9 and then InitD3D10 and stops at the first negative HRESULT. On success it
		/// marks the devices ready and calls D3DInitialize with true. On failure it throws
		/// InvalidOperationException with the HRESULT in the message.
		/// </summary>
		private int InitD3D()
		{
			int num = 0;
			if (!m_isD3DInitialized)
			{
				num = InitD3D9();
				if (num >= 0)
				{
					num = InitD3D10();
					if (num >= 0)
					{
						m_isD3DInitialized = true;
						if (null != m_d3dInitialize)
						{
							m_d3dInitialize(obj: true);
						}
						return num;
					}
				}
				throw new InvalidOperationException("InitD3D failed.  HRESULT returned: " + num);
			}
			return num;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool Initialize()
		{
			int num = 0;
			if (!m_isD3DInitialized)
			{
				num = InitD3D();
			}
			if (num >= 0 && !m_areSurfacesInitialized)
			{
				num = InitSurfaces();
			}
			if (num < 0)
			{
				throw new InvalidOperationException("Initializing D3D failed.  HRESULT returned: " + num);
			}
			return m_areSurfacesInitialized;
		}

		public Action<bool> D3DInitialize
		{
			set
			{
				m_d3dInitialize = value;
			}
		}

		public Action<bool> D3DCleanup
		{
			set
			{
				m_d3dCleanup = value;
			}
		}

		public Action<IntPtr, bool> RenderD2D
		{
			set
			{
				m_renderD2D = value;
			}
		}

		public unsafe D3DImage D3DImage
		{
			get
			{
				return m_d3dImage;
			}
			set
			{
				// Setting the same instance does nothing; replacing the image first detaches the
				// old image's back buffer by passing a zero surface pointer.
				D3DImage d3DImage = m_d3dImage;
				if (!object.ReferenceEquals(value, d3DImage))
				{
					if (null != d3DImage)
					{
						IntPtr zero = IntPtr.Zero;
						m_d3dImage.SetBackBuffer(D3DResourceType.IDirect3DSurface9, zero);
					}
					m_d3dImage = value;
				}
			}
		}

		public uint PixelWidth => m_pixelWidth;

		public uint PixelHeight => m_pixelHeight;

		public void SetPixelSize(uint pixelWidth, uint pixelHeight)
		{
			// Surfaces are cleaned up and a render is queued only when a dimension changes;
			// setting 800x600 again while already at 800x600 does nothing.
			if (m_pixelWidth != pixelWidth || m_pixelHeight != pixelHeight)
			{
				m_pixelWidth = pixelWidth;
				m_pixelHeight = pixelHeight;
				CleanupSurfaces();
				QueueHelper(QueueRenderMode.RenderDXGI);
			}
		}

		public unsafe IntPtr HWND
		{
			get
			{
				return (IntPtr)(void*)m_hwnd;
			}
			set
			{
				m_hwnd = (HWND__*)(void*)value;
			}
		}

		public void RequestRenderD2D()
		{
			QueueHelper(QueueRenderMode.RenderDXGI);
		}

		~SurfaceQueueInteropHelper()
		{
			Dispose(false);
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				OnDispose();
			}
			else
			{
				OnFinalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Suppressing finalization after explicit disposal keeps the cleanup from running a
			// second time from the finalizer.
			GC.SuppressFinalize(this);
		}

		private void OnFinalize()
		{
			CleanupD3D();
		}

		private void OnDispose()
		{
			CleanupD3D();
		}
	}
}
