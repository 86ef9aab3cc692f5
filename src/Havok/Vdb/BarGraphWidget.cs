using System.ComponentModel;
using Havok.Vdb.Model;

namespace Havok.Vdb
{
	internal class BarGraphWidget : RenderWidgetImpl
	{
		public unsafe BarGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name, 13)
		{
			bool flag = false;
			try
			{
				bool flag2;
				hkgVdbStatBarGraphWidget* ptr = (hkgVdbStatBarGraphWidget*)m_widget;
				// Without a native widget the option starts as true. Otherwise it is read from the
				// native widget.
				flag2 = ((ptr == null) ? true : Module1.ToBool(Module1.hkgVdbStatBarGraphWidget_getProcessTimersOmitted(ptr)));
				PropertyChangedEventHandler onChange = OnPropertyChanged;
				_Options.AddProperty("Process Timers Omitted", flag2, onChange);
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					base.Dispose(true);
				}
			}
		}
	}
}
