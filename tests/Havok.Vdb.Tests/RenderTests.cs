/*
 * Checks render widgets and their collections against a native widget manager, whose installed
 * list and widget options are read through Module1. A collection adds widgets through
 * AddWidgetInternal, owns and installs them, and removes only the widgets it owns. A widget
 * creates its native widget on first install and keeps it across uninstall. Widget options are
 * written to and read from the manager's widget. UpdateBackend on a collection pushes each child's
 * installed and enabled fields to its native widget.
 */
using System;
using System.Linq;
using Havok.Vdb;
using Xunit;

// RenderSurface holds a WPF Color, so widgets are built on a stand-in widget manager with no surface.
// PropLineGraphWidget keeps lists of VdbObjectWatch, which holds a WPF Color too, so Mono cannot
// make one: the collection rules are tried on a collection of timer line graphs.
public unsafe class RenderTests
{
    class LineGraphs : RenderWidgetCollectionImpl
    {
        internal LineGraphs(hkgVdbWidgetManager* manager) : base(null, manager, "Graphs") { }
        /// <summary>
        /// Each name becomes a StatLineGraphWidget over a null surface, sharing the collection's
        /// manager.
        /// </summary>
        protected override RenderWidgetImpl AddWidgetInternal(params object[] @params) => new StatLineGraphWidget(m_surface, m_manager, (string)@params[0]);
    }

    static hkgVdbWidgetManagerStandIn Shown(hkgVdbWidgetManager* manager) => Module1.StandIn<hkgVdbWidgetManagerStandIn>(manager);

    [Fact]
    public void ACollectionOwnsAndInstallsWhatItAddsAndRemovesOnlyItsOwn()
    {
        var manager = Module1.hkgVdbWidgetManager_new();
        var graphs = new LineGraphs(manager);
        var other = new LineGraphs(manager);
        var first = graphs.AddWidget("Physics");
        var second = graphs.AddWidget("Render");
        var foreign = other.AddWidget("Other");

        Assert.Equal(new[] { "Physics", "Render" }, graphs.Widgets.Select(w => w.Name));
        Assert.Same(graphs, ((RenderWidgetImpl)first).m_owner);
        Assert.True(first.Installed && second.Installed);
        // The manager holds three installed widgets: two from graphs and one from other.
        Assert.Equal(3, Shown(manager).m_installed.Count);

        // Removing a widget owned by another collection returns false and leaves it installed and
        // owned by other.
        Assert.False(graphs.RemoveWidget(foreign));
        Assert.True(foreign.Installed);
        Assert.Same(other, ((RenderWidgetImpl)foreign).m_owner);

        // Removing its own widget uninstalls it and clears m_owner. A second removal of that
        // widget returns false.
        Assert.True(graphs.RemoveWidget(first));
        Assert.False(first.Installed);
        Assert.Null(((RenderWidgetImpl)first).m_owner);
        Assert.Equal(new[] { second }, graphs.Widgets);
        Assert.False(graphs.RemoveWidget(first));
        Assert.Equal(2, Shown(manager).m_installed.Count);
    }

    [Fact]
    public void InstallingCreatesTheNativeWidgetOnceAndUninstallingKeepsIt()
    {
        var manager = Module1.hkgVdbWidgetManager_new();
        var timers = new StatLineGraphWidget(null, manager, "Timers");
        // No native widget exists until the first install. That install creates one and adds it to
        // the manager.
        Assert.True(timers.m_widget == null);

        timers.Installed = true;
        var native = (IntPtr)timers.m_widget;
        Assert.NotEqual(IntPtr.Zero, native);
        Assert.Equal(new[] { native }, Shown(manager).m_installed);

        // Uninstalling removes it from the manager but keeps the pointer, and reinstalling adds
        // back that same widget.
        timers.Installed = false;
        Assert.Equal(native, (IntPtr)timers.m_widget);
        Assert.Empty(Shown(manager).m_installed);

        timers.Installed = true;
        Assert.Equal(native, (IntPtr)timers.m_widget);
        Assert.Equal(new[] { native }, Shown(manager).m_installed);
    }

    [Fact]
    public void TheBarGraphOptionReachesTheManagersWidgetAndIsReadBackFromIt()
    {
        var manager = Module1.hkgVdbWidgetManager_new();
        var bars = new BarGraphWidget(null, manager, "Bars");
        // The bar graph has exactly one option, false at first.
        var omitted = bars.Options.Single();
        Assert.Equal(false, omitted.Value);

        omitted.Value = true;

        Assert.Equal(true, Module1.WidgetStandIn(bars.m_widget).m_options[omitted.Name]);
        // A new bar graph on the same manager reads the option back as true.
        Assert.Equal(true, new BarGraphWidget(null, manager, "Again").Options.Single().Value);
    }

    [Fact]
    public void TheCollectionsUpdateBackendReachesEveryGraph()
    {
        var manager = Module1.hkgVdbWidgetManager_new();
        var graphs = new LineGraphs(manager);
        var children = new[] { (RenderWidgetImpl)graphs.AddWidget("Physics"), (RenderWidgetImpl)graphs.AddWidget("Render") };
        foreach (var child in children)
        {
            // The underscored fields change state without going through the properties.
            // UpdateBackend is what pushes that state to the native widgets.
            child._Installed = false;
            child._Enabled = false;
        }

        graphs.UpdateBackend();

        Assert.Empty(Shown(manager).m_installed);
        Assert.All(children, child => Assert.False(Module1.WidgetStandIn(child.m_widget).m_enabled));
    }
}
