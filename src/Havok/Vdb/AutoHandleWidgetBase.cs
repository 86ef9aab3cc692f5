/*
 * A property line-graph widget base whose three-argument constructor passes handle -1 and whose
 * InitCustomWidget calls OnPropertyChanged with null sender and arguments.
 */
using Havok.Vdb.Model;

namespace Havok.Vdb
{
	internal partial class AutoHandleWidgetBase : PropLineGraphWidgetBase
	{
		internal unsafe AutoHandleWidgetBase(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: this(surface, manager, name, -1)
		{
		}

		internal unsafe AutoHandleWidgetBase(RenderSurface surface, hkgVdbWidgetManager* manager, string name, int handle)
			: base(surface, manager, name, handle)
		{
		}

		protected override void InitCustomWidget()
		{
			OnPropertyChanged(null, null);
		}
	}
}
