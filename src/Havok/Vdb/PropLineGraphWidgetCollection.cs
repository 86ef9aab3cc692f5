/*
 * Widget collection whose new members are property line-graph widgets named after the collection.
 */
using Havok.Vdb.Model;

namespace Havok.Vdb
{
	internal class PropLineGraphWidgetCollection : RenderWidgetCollectionImpl
	{
		internal unsafe PropLineGraphWidgetCollection(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name)
		{
		}

		protected override unsafe RenderWidgetImpl AddWidgetInternal(params object[] @params)
		{
			// The name ends with the count before adding, so a collection named "Graph" creates
			// "Graph0", then "Graph1".
			return new PropLineGraphWidget(m_surface, m_manager, _Name + Widgets.Count);
		}
	}
}
