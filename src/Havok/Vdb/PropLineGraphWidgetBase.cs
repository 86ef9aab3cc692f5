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
				// The native widget is created lazily on the first install and kept afterwards, so
				// uninstalling does not drop it.
				if (m_widget == null && value)
				{
					hkgVdbPropLineGraphWidget* ptr = (hkgVdbPropLineGraphWidget*)Module1.AllocateNative(440uL);
					bool flag = false;
					hkgVdbPropLineGraphWidget* result;
					try
					{
						if (ptr != null)
						{
							result = Module1.ConstructPropLineGraphWidget(ptr);
							flag = true;
						}
						else
						{
							result = null;
							flag = true;
						}
					}
					finally
					{
						// Reached only when the call above threw.
						if (!flag)
						{
							Module1.FreeNative(ptr, 440uL);
						}
					}
					m_widget = (hkgVdbWidget*)result;
					// Subclasses get their setup hook only once the native widget exists.
					InitCustomWidget();
				}
				_Installed = value;
				// Runs on every set, whether installing or uninstalling, so the backend always
				// sees the new state.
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
