/*
 * Passes the plugin and the name "Fly" to the shared camera controller base.
 */
using Havok.Vdb;

internal class FlyCameraController : CameraControllerBase
{
	internal unsafe FlyCameraController(hkgVdbPlugin* plugin) : base(plugin, "Fly")
	{
	}
}
