// Stand-in for the engine renderer's visual-debugger plugin (hkgVdbPlugin), not the renderer
// itself. The camera and render-surface parts of its state are in Camera.cs and Render.cs.

public struct hkgVdbPlugin { }

internal sealed partial class hkgVdbPluginStandIn : hkStandIn
{
}

internal unsafe partial class Module1
{
    internal static hkgVdbPluginStandIn PluginStandIn(hkgVdbPlugin* plugin) => StandIn<hkgVdbPluginStandIn>(plugin);
}
