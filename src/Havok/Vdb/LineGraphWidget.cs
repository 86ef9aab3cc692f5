/*
 * A line-graph render widget. After the base constructor runs with the line-graph category, this
 * constructor casts m_widget to the line-graph type, sets the widget's initial Y bounds, and
 * registers MinY and MaxY options with matching defaults. Later edits to either option reach
 * OnPropertyChanged, which pushes both bounds back to the native widget.
 */
using System.Runtime.Remoting;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Windows.Threading;
using Havok;
using Havok.Vdb;
using Havok.Vdb.Widgets;
using HkVdbWpf;
using System.ComponentModel;

namespace Havok.Vdb
{
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressUnmanagedCodeSecurity]
    class LineGraphWidget : RenderWidgetImpl
    {
        #region Ctor
        internal unsafe LineGraphWidget(
            RenderSurface surface,
            hkgVdbWidgetManager* manager)
            : base(surface, manager, "Line Graph", (int)hkStatGraphDef_Category.HKG_STAT_GRAPH_CAT_LINE_GRAPH)
        {
            // success stays false only if something below throws. In that case the finally block
            // disposes the partly built widget before the exception leaves the constructor.
            var success = false;
            try
            {
                var lineGraphWidget = (hkgVdbStatLineGraphWidget*)m_widget;

                // With no native widget there is nothing to configure, so the constructor returns
                // early with success set. This skips disposal and registers no MinY or MaxY
                // options.
                if (lineGraphWidget == null)
                {
                    success = true;
                    return;
                }

                // These starting values equal the option defaults registered below, so the options
                // and the native widget agree before any change.
                hkgVdbStatLineGraphWidget_setAutoMinMaxY(
                    lineGraphWidget,
                    1,
                    -1);

                var propertyChangedEvent = new PropertyChangedEventHandler(OnPropertyChanged);
                // "auto min" "min" -> MinY
                _Options.AddProperty(
                    "MinY", 
                    (double)1.0,
                    propertyChangedEvent);
                // "auto max" "max" -> MaxY
                _Options.AddProperty(
                    "MaxY",
                    (double)-1.0,
                    propertyChangedEvent);

                success = true;
            }
            finally
            {
                if (!success)
                {
                    Dispose(true);
                }
            }
        }
        #endregion

        #region Widget

        /// <summary>
        /// The native setter takes both bounds at once, so each branch reads the other option's
        /// current value and sends the pair. The options are stored as double and narrowed to float
        /// for the call. Property names other than MinY and MaxY are ignored, as is any change made
        /// when there is no native widget.
        /// </summary>
        internal unsafe void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (m_widget != null)
            {
                var value = _Options.GetPropertyValue(e.PropertyName);
                if (e.PropertyName == "MinY")
                {
                    var min = (double)value;
                    var max = (double)_Options.GetPropertyValue("MaxY");
                    hkgVdbStatLineGraphWidget_setAutoMinMaxY(
                        (hkgVdbStatLineGraphWidget*)m_widget,
                        (float)min,
                        (float)max);
                }
                else if (e.PropertyName == "MaxY")
                {
                    var max = (double)value;
                    var min = (double)_Options.GetPropertyValue("MinY");
                    hkgVdbStatLineGraphWidget_setAutoMinMaxY(
                        (hkgVdbStatLineGraphWidget*)m_widget,
                        (float)min,
                        (float)max);
                }
            }
        }

        #endregion
    }

}
