/*
 * Checks how DisplayHandler and CameraModule follow server display state. Display options and
 * camera add and remove commands are fed into a client, delivered by a step, then read from events
 * and handler properties. CameraModule.Initialize builds camera controllers on a native plugin,
 * and the tests check which controllers the plugin has enabled, read through PluginStandIn. They
 * also check that camera properties follow server cameras and the up axis through
 * UpdateProperties. Disposal is checked through reference counts.
 */
using System;
using System.Collections.Generic;
using Havok.Vdb;
using Xunit;

public unsafe class DisplayTests
{
    /// <summary>
    /// Makes a plugin over a fresh client, for tests that never feed that client.
    /// </summary>
    static hkgVdbPlugin* Plugin() => Module1.hkgVdbPlugin_new(null, Module1.hkVdbClient_new(null, null));
    static hkVector4f V(float x, float y, float z) => new hkVector4f { m_x = x, m_y = y, m_z = z };

    [Fact]
    public void OptionsFedReachDisplayOptionsSetAndDisplayOptions()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var handler = new DisplayHandler(client);
        DisplayOptionsSetEventArgs seen = null;
        handler.DisplayOptionsSet.Event += (h, a) => seen = a;
        // DisplayOptions stays null until a display-options command has been delivered.
        Assert.Null(handler.DisplayOptions);

        hkVdbFeed.DisplayOptionsSet(client, 0f, 0f, 1f);
        Module1.hkVdbClient_step(client, 0);

        Assert.Equal(1f, seen.DisplayOptions.Up.Z);
        Assert.Equal(1f, handler.DisplayOptions.Up.Z);
        // The fed options set Z as up, while the defaults keep Y as up; feeding options does not
        // overwrite the defaults.
        Assert.Equal(1f, handler.DisplayOptionDefaults.Up.Y);
        Assert.Equal(0f, handler.DisplayOptionDefaults.Up.Z);
    }

    [Fact]
    public void CamerasAddedAndRemovedCarryTheirSettings()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var handler = new DisplayHandler(client);
        var seen = new List<string>();
        handler.CameraAdded.Event += (h, a) => seen.Add("added " + a.Name + " " + a.Culling + " " + a.Projection + " " + a.Handedness);
        handler.CameraRemoved.Event += (h, a) => seen.Add("removed " + a.Name + " " + a.Projection);

        hkVdbFeed.CameraAdded(client, "Top", hkDisplayCamera.BackfaceCulling.Enum.BACKFACE_CULLING_CCW,
            hkDisplayCamera.Projection.Enum.ORTHOGRAPHIC, hkDisplayCamera.Handedness.Enum.LEFT_HANDED, V(0, 9, 0), V(0, 0, 0), V(0, 0, 1));
        hkVdbFeed.CameraRemoved(client, "Top");
        Module1.hkVdbClient_step(client, 0);

        // The removal arguments still carry the projection given when the camera was added.
        Assert.Equal(new[] { "added Top BACKFACE_CULLING_CCW ORTHOGRAPHIC LEFT_HANDED", "removed Top ORTHOGRAPHIC" }, seen);
    }

    [Fact]
    public void ADisposedHandlerHearsNothingAndDisposesOnce()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var handler = new DisplayHandler(client);
        int raised = 0;
        handler.DisplayOptionsSet.Event += (h, a) => raised++;
        handler.Dispose();
        handler.Dispose();

        hkVdbFeed.DisplayOptionsSet(client, 0f, 1f, 0f);
        Module1.hkVdbClient_step(client, 0);

        Assert.Equal(0, raised);
        // The native display handler's count is 1 after two Dispose calls, so the second call
        // released nothing more.
        Assert.Equal(1, Module1.DisplayHandlerStandIn(Module1.ClientDisplayHandler(client)).m_refCount);
    }

    [Fact]
    public void InitializeMakesTheFourControllersWithOnlyFlyEnabledAndDisposeGivesThePluginBack()
    {
        var plugin = Plugin();
        var module = new CameraModule();
        module.Initialize(plugin);

        // Initialize makes four controllers, and index 0 is the render controller. Only "Fly" is
        // enabled in the plugin's controller map.
        Assert.Equal(4, module.CameraControllers.Count);
        Assert.Same(module.CameraControllers[0], module.RenderCameraController);
        Assert.Equal(new Dictionary<string, bool> { { "Fly", true }, { "Max", false }, { "Maya", false }, { "Unreal Engine", false } },
            Module1.PluginStandIn(plugin).m_cameraControllers);
        module.Dispose();
        // Disposing the module brings the plugin's reference count back to 1.
        Assert.Equal(1, Module1.PluginStandIn(plugin).m_refCount);
    }

    [Fact]
    public void ChoosingMaxOnTheLocalCameraEnablesMaxAndDisablesFly()
    {
        var plugin = Plugin();
        var module = new CameraModule();
        module.Initialize(plugin);

        var max = module.CameraControllers[1];
        // Setting the render controller to "Max" at index 1 moves the enabled flag in the plugin
        // from "Fly" to "Max".
        module.RenderCameraController = max;

        Assert.Same(max, module.RenderCameraController);
        Assert.False(Module1.PluginStandIn(plugin).m_cameraControllers["Fly"]);
        Assert.True(Module1.PluginStandIn(plugin).m_cameraControllers["Max"]);
    }

    [Fact]
    public void ServerCamerasAndTheUpAxisReachTheCameraModule()
    {
        var client = Module1.hkVdbClient_new(null, null);
        var module = new CameraModule();
        module.Initialize(Module1.hkgVdbPlugin_new(null, client));
        hkVdbFeed.DisplayOptionsSet(client, 0f, 0f, 1f);
        hkVdbFeed.CameraAdded(client, "Top", hkDisplayCamera.BackfaceCulling.Enum.BACKFACE_CULLING_CW,
            hkDisplayCamera.Projection.Enum.ORTHOGRAPHIC, hkDisplayCamera.Handedness.Enum.RIGHT_HANDED, V(0, 9, 0), V(0, 0, 0), V(0, 0, 1));
        Module1.hkVdbClient_step(client, 0);

        // With the up axis and the "Top" camera delivered, UpdateProperties(true) returns false.
        // The render properties take Z as up, and "Top" keeps its From position at y 9.
        Assert.False(module.UpdateProperties(true));
        var render = module.RenderCameraProperties;
        Assert.Equal(1f, render.Up.Z);
        Assert.Equal(9f, module.GetCameraProperties("Top").From.Y);

        hkVdbFeed.DisplayOptionsSet(client, 1f, 0f, 0f);
        hkVdbFeed.CameraRemoved(client, "Top");
        Module1.hkVdbClient_step(client, 0);
        // With false, the same render properties object keeps Z as up even though X was fed. The
        // removed "Top" camera is still gone.
        module.UpdateProperties(false);
        Assert.Same(render, module.RenderCameraProperties);
        Assert.Equal(1f, render.Up.Z);
        Assert.Null(module.GetCameraProperties("Top"));

        // Passing true applies the X up axis fed earlier to the same render properties object.
        module.UpdateProperties(true);
        Assert.Equal(1f, render.Up.X);
    }

    [Fact]
    public void ControllerBeforeInitializeAndASecondInitializeThrow()
    {
        var module = new CameraModule();
        // Setting the render controller before Initialize throws, and so does a second Initialize.
        Assert.Throws<InvalidOperationException>(() => module.RenderCameraController = null);
        module.Initialize(Plugin());
        Assert.Throws<InvalidOperationException>(() => module.Initialize(Plugin()));
    }
}
