using Havok.Vdb;

/// <summary>
/// Passes the plugin and the name "Unreal Engine" to the shared camera controller base.
/// </summary>
internal class UnrealCameraController : CameraControllerBase
{
	internal unsafe UnrealCameraController(hkgVdbPlugin* plugin) : base(plugin, "Unreal Engine")
	{
	}
}
