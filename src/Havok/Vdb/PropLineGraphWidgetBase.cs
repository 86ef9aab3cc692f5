/*
 * Builds the native property line-graph widget only when the widget is first installed, then lets
 * subclasses set it up through InitCustomWidget.
 */
using System.Runtime.InteropServices;
using Havok.Vdb.Model;

namespace Havok.Vdb
{
	internal class PropLineGraphWidgetBase : RenderWidgetImpl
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
				// The native widget is built once, on the first install; uninstalling later keeps
				// it.
				if (m_widget == null && value)
				{
					// 440 bytes are allocated and the widget is constructed in place; if the
					// constructor throws, the finally block frees that memory.
					hkgVdbPropLineGraphWidget* memory = (hkgVdbPropLineGraphWidget*)Module1.AllocateNative(440uL);
					bool constructed = false;
					hkgVdbPropLineGraphWidget* widget;
					try
					{
						if (memory != null)
						{
							widget = Module1.ConstructPropLineGraphWidget(memory);
							constructed = true;
						}
						else
						{
							// A null allocation leaves m_widget null, and InitCustomWidget still
							// runs.
							widget = null;
							constructed = true;
						}
					}
					finally
					{
						if (!constructed)
						{
							Module1.FreeNative(memory, 440uL);
						}
					}
					m_widget = (hkgVdbWidget*)widget;
					InitCustomWidget();
				}
				// The flag is stored and the backend is updated on every set, for installing and
				// uninstalling alike.
				_Installed = value;
				UpdateBackend();
			}
		}

		internal unsafe PropLineGraphWidgetBase(RenderSurface surface, hkgVdbWidgetManager* manager, string name, int handle)
			: base(surface, manager, name, handle)
		{
		}

		protected virtual void InitCustomWidget()
		{
		}

		protected unsafe hkgVdbPropLineGraphWidget* customWidget()
		{
			return (hkgVdbPropLineGraphWidget*)m_widget;
		}
	}
}
