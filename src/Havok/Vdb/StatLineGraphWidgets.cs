/*
 * Gives five line-graph widget classes constructors that pass the surface, widget manager and name
 * straight to the base constructor with a handle of -1, so none of them looks up a widget already
 * held by the manager.
 */
namespace Havok.Vdb
{
	/// <summary>
	/// Each line graph starts with no native widget (handle -1) and creates it when first installed.
	/// </summary>
	internal partial class StatLineGraphWidget
	{
		/// <summary>
		/// The name is passed through unchanged; the four constructors below follow the same form.
		/// </summary>
		internal unsafe StatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name, -1)
		{
		}
	}

	internal partial class LocalStatLineGraphWidget
	{
		internal unsafe LocalStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name, -1)
		{
		}
	}

	internal partial class LocalLiveStatLineGraphWidget
	{
		internal unsafe LocalLiveStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name, -1)
		{
		}
	}

	internal partial class MemStatLineGraphWidget
	{
		internal unsafe MemStatLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name, -1)
		{
		}
	}

	internal partial class GroupMemLineGraphWidget
	{
		internal unsafe GroupMemLineGraphWidget(RenderSurface surface, hkgVdbWidgetManager* manager, string name)
			: base(surface, manager, name, -1)
		{
		}
	}
}
