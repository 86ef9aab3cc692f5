using Havok.Vdb;

/// <summary>
/// Passes the plugin and the name "Max" to the shared camera controller base.
/// </summary>
internal class MaxCameraController : CameraControllerBase
{
	internal unsafe MaxCameraController(hkgVdbPlugin* plugin) : base(plugin, "Max")
	{
	}
}
