/*
 * A bar-graph render widget with one option, "Process Timers Omitted", read from the native widget
 * and reported to OnPropertyChanged.
 */
using System.ComponentModel;
using Havok.Vdb.Model;

namespace Havok.Vdb
{
	internal class BarGraphWidget : RenderWidgetImpl
	{
		public unsafe BarGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name, 13)
		{
			bool constructed = false;
			try
			{
				hkgVdbStatBarGraphWidget* widget = (hkgVdbStatBarGraphWidget*)m_widget;
				// With no native widget, the option starts as true.
				bool processTimersOmitted = (widget == null) ? true : Module1.ToBool(Module1.hkgVdbStatBarGraphWidget_getProcessTimersOmitted(widget));
				_Options.AddProperty("Process Timers Omitted", processTimersOmitted, OnPropertyChanged);
				constructed = true;
			}
			finally
			{
				// If adding the option throws, the base is disposed before the exception leaves
				// the constructor.
				if (!constructed)
				{
					base.Dispose(true);
				}
			}
		}
	}
}
