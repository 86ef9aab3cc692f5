using Havok.Vdb;

/// <summary>
/// Passes the plugin and the name "Maya" to the shared camera controller base.
/// </summary>
internal class MayaCameraController : CameraControllerBase
{
	internal unsafe MayaCameraController(hkgVdbPlugin* plugin) : base(plugin, "Maya")
	{
	}
}
