// Stand-in for the engine's renderer (hkg*) and the render part of its visual-debugger plugin,
// not the renderer itself: windows keep their size, widgets their options and the manager the
// widgets it shows; the plugin keeps the render objects the client's commands add, their
// highlighted, selected and emphasized sets, clear colour, lighting resets and timer displays.
// Nothing is drawn: a frame is counted. No Direct3D device exists, so a window has no surface.
using System;
using System.Collections.Generic;
using System.Linq;

internal struct hkgWindow { }
internal struct hkgWindowContext { }
internal struct hkgWindowDX11Base { }
internal struct hkgDisplayWorld { }
internal struct hkVdbCmdSignals { }
internal struct hkVdbRenderObjectsAdaptor { }
internal struct hkgVdbWidgetManager { }
internal struct hkgVdbWidget { }
internal struct hkgVdbStatLineGraphWidget { }
internal struct hkgVdbLocalStatLineGraphWidget { }
internal struct hkgVdbLocalLiveStatLineGraphWidget { }
internal struct hkgVdbMemStatLineGraphWidget { }
internal struct hkgVdbGroupMemLineGraphWidget { }
internal struct hkgVdbPropLineGraphWidget { }
internal struct hkgVdbStatBarGraphWidget { }
internal struct hkBool { internal byte m_bool; }
internal enum HKG_WINDOW_MSG_STATUS { HKG_WINDOW_MSG_HANDLED }
namespace hkg.flags
{
    internal enum HKG_WINDOW_CREATE_FLAG { }
    internal enum HKG_WINDOW_BUFFERS { }
}

[Flags]
internal enum hkgVdbObjectSet { HIGHLIGHTED = 1, SELECTED = 2, EMPHASIZED = 4 }

internal unsafe delegate void hkgWindowResizeCallback(hkgWindow* w, uint width, uint height, void* userContext);
internal unsafe delegate void hkVdbGeometryCmdSlot(void* subscriber, ulong id, bool added);
internal unsafe delegate void hkgVdbSelectionChangedSlot(void* subscriber, hkgVdbPlugin* plugin, ulong[] addedToSelected, ulong[] removedFromSelected, ulong[] addedToHighlighted, ulong[] removedFromHighlighted);

internal sealed class hkgWindowStandIn : hkStandIn
{
    internal uint m_width, m_height;
    internal int m_framesDrawn;
    internal IntPtr m_backBuffer;
    internal IntPtr m_context;
    internal hkgWindowResizeCallback m_onResize;
    internal IntPtr m_resizeContext;
}

internal sealed class hkVdbCmdSignalsStandIn : hkStandIn
{
    internal readonly hkStandInSignal<hkVdbGeometryCmdSlot> m_geometry = new hkStandInSignal<hkVdbGeometryCmdSlot>();
}

internal sealed class hkVdbRenderObjectsAdaptorStandIn : hkStandIn
{
    internal readonly HashSet<int> m_enabledCategories = new HashSet<int>();
}

internal class hkgVdbWidgetStandIn : hkStandIn
{
    internal bool m_enabled;
    internal readonly Dictionary<string, object> m_options = new Dictionary<string, object>();
}

internal sealed class hkgVdbPropLineGraphWidgetStandIn : hkgVdbWidgetStandIn
{
    internal readonly List<(ulong id, string path, string title, uint color)> m_watches = new List<(ulong, string, string, uint)>();
}

internal sealed class hkgVdbWidgetManagerStandIn : hkStandIn
{
    internal readonly Dictionary<int, IntPtr> m_byHandle = new Dictionary<int, IntPtr>();
    internal readonly List<IntPtr> m_installed = new List<IntPtr>();
}

internal sealed partial class hkVdbClientStandIn
{
    internal IntPtr m_cmdSignals;
    internal IntPtr m_renderObjectsAdaptor;
}

internal sealed partial class hkgVdbPluginStandIn
{
    internal IntPtr m_window, m_widgetManager, m_cmdSignals, m_displayWorld;
    internal readonly HashSet<ulong> m_renderObjects = new HashSet<ulong>();
    internal readonly Dictionary<hkgVdbObjectSet, HashSet<ulong>> m_sets = new Dictionary<hkgVdbObjectSet, HashSet<ulong>>
    {
        { hkgVdbObjectSet.HIGHLIGHTED, new HashSet<ulong>() }, { hkgVdbObjectSet.SELECTED, new HashSet<ulong>() }, { hkgVdbObjectSet.EMPHASIZED, new HashSet<ulong>() },
    };
    internal readonly hkStandInSignal<hkgVdbSelectionChangedSlot> m_selectionChanged = new hkStandInSignal<hkgVdbSelectionChangedSlot>();
    internal uint m_clearColor;
    internal int m_lightingResets;
    internal readonly Dictionary<(int type, string path), (int enabled, uint color)> m_timerNodes = new Dictionary<(int, string), (int, uint)>();
}

internal unsafe partial class Module1
{
    // Windows
    internal static hkgWindowStandIn WindowStandIn(void* w) => StandIn<hkgWindowStandIn>(w);
    internal static hkgWindow* hkgWindow_construct(hkgWindow* w) => InitStandIn(w, new hkgWindowStandIn { m_context = (IntPtr)NewStandIn<hkgWindowContext>(new hkStandIn()) });
    internal static void hkgWindow_setResizeCallback(hkgWindow* w, hkgWindowResizeCallback callback, void* userContext)
    {
        WindowStandIn(w).m_onResize = callback;
        WindowStandIn(w).m_resizeContext = (IntPtr)userContext;
    }

    /// <summary>Keeps the new size and tells the resize callback.</summary>
    internal static void hkgWindow_setSize(hkgWindow* w, uint width, uint height)
    {
        var s = WindowStandIn(w);
        s.m_width = width;
        s.m_height = height;
        s.m_onResize?.Invoke(w, width, height, (void*)s.m_resizeContext);
    }

    internal static void* hkgWindow_getBackBuffer(hkgWindow* w) => (void*)WindowStandIn(w).m_backBuffer;
    internal static hkgWindowContext* GetWindowContext(hkgWindow* w) => (hkgWindowContext*)WindowStandIn(w).m_context;
    internal static void ReleaseWindowContext(hkgWindowContext* context) => ReleaseReference((hkReferencedObject*)context);
    internal static void ReleaseWindow(hkgWindow* w) => ReleaseReference((hkReferencedObject*)w);
    internal static void DestroyWindowBase(hkgWindow* w) { }
    internal static void ShutdownWindowBase(hkgWindow* w) { }

    // Command signals and the client's render-object adaptor
    internal static hkVdbCmdSignalsStandIn CmdSignalsStandIn(void* signals) => StandIn<hkVdbCmdSignalsStandIn>(signals);
    internal static hkVdbCmdSignals* NewCmdSignals() => NewStandIn<hkVdbCmdSignals>(new hkVdbCmdSignalsStandIn(), 432UL);
    internal static void DestroyCmdSignals(hkVdbCmdSignals* e) { }

    internal static hkVdbCmdSignals* hkVdbClient_getCmdSignals(hkVdbClient* client)
    {
        var c = ClientStandIn(client);
        if (c.m_cmdSignals == IntPtr.Zero)
            c.m_cmdSignals = (IntPtr)NewCmdSignals();
        return (hkVdbCmdSignals*)c.m_cmdSignals;
    }

    /// <summary>From now on the target hands on every command the source receives.</summary>
    internal static void hkVdbCmdSignals_subscribeTo(hkVdbCmdSignals* source, hkVdbCmdSignals* target)
    {
        CmdSignalsStandIn(source).m_geometry.Subscribe(target, (t, id, added) => CmdSignalsStandIn(t).m_geometry.Fire((s, slot) => slot((void*)s, id, added)));
    }

    internal static void hkVdbCmdSignals_unSubscribeFrom(hkVdbCmdSignals* source, hkVdbCmdSignals* target) => CmdSignalsStandIn(source).m_geometry.Unsubscribe(target);

    internal static hkVdbRenderObjectsAdaptor* hkVdbClient_getRenderObjectsAdaptor(hkVdbClient* client)
    {
        var c = ClientStandIn(client);
        if (c.m_renderObjectsAdaptor == IntPtr.Zero)
            c.m_renderObjectsAdaptor = (IntPtr)NewStandIn<hkVdbRenderObjectsAdaptor>(new hkVdbRenderObjectsAdaptorStandIn());
        return (hkVdbRenderObjectsAdaptor*)c.m_renderObjectsAdaptor;
    }

    internal static bool hkVdbClient_isCategoryEnabled(hkVdbRenderObjectsAdaptor* adaptor, int categoryId) => StandIn<hkVdbRenderObjectsAdaptorStandIn>(adaptor).m_enabledCategories.Contains(categoryId);

    // Widgets
    internal static hkgVdbWidgetStandIn WidgetStandIn(void* w) => StandIn<hkgVdbWidgetStandIn>(w);
    internal static hkgVdbWidgetManager* hkgVdbWidgetManager_new() => NewStandIn<hkgVdbWidgetManager>(new hkgVdbWidgetManagerStandIn());

    /// <summary>The manager's own widget under the handle, made on the first request.</summary>
    internal static hkgVdbWidget* hkgVdbWidgetManager_getWidget(hkgVdbWidgetManager* manager, int handle)
    {
        var m = StandIn<hkgVdbWidgetManagerStandIn>(manager);
        if (!m.m_byHandle.ContainsKey(handle))
            m.m_byHandle[handle] = (IntPtr)NewStandIn<hkgVdbWidget>(new hkgVdbWidgetStandIn());
        return AddReference((hkgVdbWidget*)m.m_byHandle[handle]);
    }

    internal static void hkgVdbWidgetManager_setInstalled(hkgVdbWidgetManager* manager, hkgVdbWidget* widget, bool installed)
    {
        var shown = StandIn<hkgVdbWidgetManagerStandIn>(manager).m_installed;
        shown.Remove((IntPtr)widget);
        if (installed)
            shown.Add((IntPtr)widget);
    }

    internal static void hkgVdbWidget_setEnabled(hkgVdbWidget* w, bool enabled) => WidgetStandIn(w).m_enabled = enabled;
    internal static void hkgVdbWidget_setOption(hkgVdbWidget* w, string name, object value) => WidgetStandIn(w).m_options[name] = value;

    internal static hkgVdbStatLineGraphWidget* ConstructStatLineGraphWidget(hkgVdbStatLineGraphWidget* w) => InitStandIn(w, new hkgVdbWidgetStandIn());
    internal static hkgVdbLocalStatLineGraphWidget* ConstructLocalStatLineGraphWidget(hkgVdbLocalStatLineGraphWidget* w) => InitStandIn(w, new hkgVdbWidgetStandIn());
    internal static hkgVdbLocalLiveStatLineGraphWidget* ConstructLocalLiveStatLineGraphWidget(hkgVdbLocalLiveStatLineGraphWidget* w) => InitStandIn(w, new hkgVdbWidgetStandIn());
    internal static hkgVdbMemStatLineGraphWidget* ConstructMemStatLineGraphWidget(hkgVdbMemStatLineGraphWidget* w) => InitStandIn(w, new hkgVdbWidgetStandIn());
    internal static hkgVdbGroupMemLineGraphWidget* ConstructGroupMemLineGraphWidget(hkgVdbGroupMemLineGraphWidget* w) => InitStandIn(w, new hkgVdbWidgetStandIn());
    internal static hkgVdbPropLineGraphWidget* ConstructPropLineGraphWidget(hkgVdbPropLineGraphWidget* w) => InitStandIn(w, new hkgVdbPropLineGraphWidgetStandIn());

    /// <summary>The bar graph's "Process Timers Omitted" option as last set; unset, false.</summary>
    internal static hkBool hkgVdbStatBarGraphWidget_getProcessTimersOmitted(hkgVdbStatBarGraphWidget* w)
    {
        object value;
        return new hkBool { m_bool = (byte)(WidgetStandIn(w).m_options.TryGetValue("Process Timers Omitted", out value) && (bool)value ? 1 : 0) };
    }

    internal static bool ToBool(hkBool b) => b.m_bool != 0;

    /// <summary>Plots the object's property; refuses one already plotted.</summary>
    internal static bool hkgVdbPropLineGraphWidget_addWatch(hkgVdbPropLineGraphWidget* w, ulong id, string path, string title, uint color)
    {
        var watches = StandIn<hkgVdbPropLineGraphWidgetStandIn>(w).m_watches;
        if (watches.Exists(x => x.id == id && x.path == path))
            return false;
        watches.Add((id, path, title, color));
        return true;
    }

    internal static void hkgVdbPropLineGraphWidget_removeWatch(hkgVdbPropLineGraphWidget* w, ulong id, string path) => StandIn<hkgVdbPropLineGraphWidgetStandIn>(w).m_watches.RemoveAll(x => x.id == id && x.path == path);
    internal static void hkgVdbPropLineGraphWidget_clearWatches(hkgVdbPropLineGraphWidget* w) => StandIn<hkgVdbPropLineGraphWidgetStandIn>(w).m_watches.Clear();

    // Plugin
    /// <summary>A plugin drawing into the window; its command signals add and remove its render objects. Its cameras are in Camera.cs.</summary>
    internal static hkgVdbPlugin* hkgVdbPlugin_new(hkgWindow* window, hkVdbClient* client)
    {
        var p = new hkgVdbPluginStandIn
        {
            m_window = (IntPtr)window,
            m_widgetManager = (IntPtr)hkgVdbWidgetManager_new(),
            m_cmdSignals = (IntPtr)NewCmdSignals(),
            m_displayWorld = (IntPtr)NewStandIn<hkgDisplayWorld>(new hkStandIn()),
        };
        var plugin = NewStandIn<hkgVdbPlugin>(p);
        CmdSignalsStandIn((void*)p.m_cmdSignals).m_geometry.Subscribe(plugin, (s, id, added) => hkgVdbPlugin_onGeometry((hkgVdbPlugin*)s, id, added));
        InitPluginCameras(plugin, client);
        return plugin;
    }

    internal static void hkgVdbPlugin_onGeometry(hkgVdbPlugin* plugin, ulong id, bool added)
    {
        if (added)
            PluginStandIn(plugin).m_renderObjects.Add(id);
        else if (PluginStandIn(plugin).m_renderObjects.Remove(id))
            hkgVdbPlugin_removeFromSets(plugin, hkgVdbObjectSet.HIGHLIGHTED | hkgVdbObjectSet.SELECTED | hkgVdbObjectSet.EMPHASIZED, new[] { id });
    }

    internal static hkVdbCmdSignals* hkgVdbPlugin_getCmdSignals(hkgVdbPlugin* plugin) => (hkVdbCmdSignals*)PluginStandIn(plugin).m_cmdSignals;
    internal static hkgVdbWidgetManager* hkgVdbPlugin_getWidgetManager(hkgVdbPlugin* plugin) => (hkgVdbWidgetManager*)PluginStandIn(plugin).m_widgetManager;
    internal static hkgDisplayWorld* hkgVdbPlugin_getDisplayWorld(hkgVdbPlugin* plugin) => (hkgDisplayWorld*)PluginStandIn(plugin).m_displayWorld;
    internal static hkStandInSignal<hkgVdbSelectionChangedSlot> hkgVdbPlugin_selectionChanged(hkgVdbPlugin* plugin) => PluginStandIn(plugin).m_selectionChanged;
    internal static int hkgVdbPlugin_getNumRenderObjects(hkgVdbPlugin* plugin) => PluginStandIn(plugin).m_renderObjects.Count;
    internal static ulong[] hkgVdbPlugin_getObjects(hkgVdbPlugin* plugin, hkgVdbObjectSet set) => new List<ulong>(PluginStandIn(plugin).m_sets[set]).ToArray();
    internal static void hkgVdbPlugin_drawFrame(hkgVdbPlugin* plugin) => WindowStandIn((void*)PluginStandIn(plugin).m_window).m_framesDrawn++;
    internal static void hkgVdbPlugin_setClearColor(hkgVdbPlugin* plugin, uint color) => PluginStandIn(plugin).m_clearColor = color;
    internal static void hkgVdbPlugin_resetLighting(hkgVdbPlugin* plugin) => PluginStandIn(plugin).m_lightingResets++;
    internal static void hkgVdbPlugin_setTimerNode(hkgVdbPlugin* plugin, int statsType, string path, int enabled, uint color) => PluginStandIn(plugin).m_timerNodes[(statsType, path)] = (enabled, color);

    /// <summary>
    /// Adds the render objects with these ids to the set (ids with no render object are skipped)
    /// and returns the set's size.
    /// </summary>
    internal static int hkgVdbPlugin_addToSet(hkgVdbPlugin* plugin, hkgVdbObjectSet set, IEnumerable<ulong> ids)
    {
        var p = PluginStandIn(plugin);
        var added = new List<ulong>(ids).FindAll(id => p.m_renderObjects.Contains(id) && p.m_sets[set].Add(id)).ToArray();
        var none = new ulong[0];
        SignalSelection(plugin, set == hkgVdbObjectSet.SELECTED ? added : none, none, set == hkgVdbObjectSet.HIGHLIGHTED ? added : none, none);
        return p.m_sets[set].Count;
    }

    /// <summary>Takes the ids (all when null) out of each set named; true when a set changed.</summary>
    internal static bool hkgVdbPlugin_removeFromSets(hkgVdbPlugin* plugin, hkgVdbObjectSet sets, IEnumerable<ulong> ids)
    {
        var removed = new Dictionary<hkgVdbObjectSet, ulong[]>();
        foreach (var set in PluginStandIn(plugin).m_sets)
            removed[set.Key] = ((sets & set.Key) == 0 ? new List<ulong>() : new List<ulong>(ids ?? set.Value).FindAll(set.Value.Remove)).ToArray();
        var none = new ulong[0];
        SignalSelection(plugin, none, removed[hkgVdbObjectSet.SELECTED], none, removed[hkgVdbObjectSet.HIGHLIGHTED]);
        return removed.Values.Any(r => r.Length > 0);
    }

    private static void SignalSelection(hkgVdbPlugin* plugin, ulong[] addedToSelected, ulong[] removedFromSelected, ulong[] addedToHighlighted, ulong[] removedFromHighlighted)
    {
        if (addedToSelected.Length + removedFromSelected.Length + addedToHighlighted.Length + removedFromHighlighted.Length > 0)
            PluginStandIn(plugin).m_selectionChanged.Fire((s, slot) => slot((void*)s, plugin, addedToSelected, removedFromSelected, addedToHighlighted, removedFromHighlighted));
    }
}

internal static unsafe partial class hkVdbFeed
{
    /// <summary>A display geometry added to or removed from the world.</summary>
    internal static void Geometry(hkVdbClient* client, ulong id, bool added)
    {
        var signals = Module1.hkVdbClient_getCmdSignals(client);
        Queue(client, () => Module1.CmdSignalsStandIn(signals).m_geometry.Fire((s, slot) => slot((void*)s, id, added)));
    }

    /// <summary>A display category switched on or off.</summary>
    internal static void Category(hkVdbClient* client, int categoryId, bool enabled)
    {
        var categories = Module1.StandIn<hkVdbRenderObjectsAdaptorStandIn>(Module1.hkVdbClient_getRenderObjectsAdaptor(client)).m_enabledCategories;
        Queue(client, () => { if (enabled) categories.Add(categoryId); else categories.Remove(categoryId); });
    }
}
