using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Havok.Vdb
{
    public sealed unsafe partial class RenderSurface
    {
        private hkgWindowWpf* m_window;
        private Panel m_panel;
        private bool m_dragThresholdCrossed;

        #region Initialization
        /// <summary>
        /// Attaches the surface to the panel it draws in: creates the window and the renderer
        /// plugin, initializes the camera module and registers the widgets. Call it before
        /// StartRenderLoop and before connecting the client.
        /// </summary>
        public void Initialize(Panel panel)
        {
            if (m_plugin != null)
            {
                throw new InvalidOperationException("Already initialized");
            }
            m_window = Module1.hkgWindowWpf_new(panel);
            m_panel = panel;
            panel.MouseDown += OnPanelMouseDown;
            panel.MouseMove += OnPanelMouseMove;
            m_plugin = Module1.hkgVdbPlugin_new((hkgWindow*)m_window, m_client);
            m_pluginSignals = Module1.hkgVdbPlugin_getCmdSignals(m_plugin);
            m_signaler = Module1.RenderSurfaceSignaler_new((RenderSurfaceSignaler*)Module1.AllocateNative(Module1.RenderSurfaceSignalerSize), this, m_plugin);
            m_cameraModule.Initialize(m_plugin);
            InitializeHkgDisplayWorld((hkgWindow*)m_window, Module1.hkgVdbPlugin_getDisplayWorld(m_plugin));

            hkgVdbWidgetManager* manager = Module1.hkgVdbPlugin_getWidgetManager(m_plugin);
            m_widgets.Add(new StatLineGraphWidget(this, manager, "Timers"));
            m_widgets.Add(new LocalStatLineGraphWidget(this, manager, "Local Timers"));
            m_widgets.Add(new LocalLiveStatLineGraphWidget(this, manager, "Local Live Timers"));
            m_widgets.Add(new MemStatLineGraphWidget(this, manager, "Memory"));
            m_widgets.Add(new GroupMemLineGraphWidget(this, manager, "Group Memory"));
            m_widgets.Add(new BarGraphWidget(this, manager, "Timer Bars"));
            m_widgets.Add(new PropLineGraphWidgetCollection(this, manager, "Property Graph"));
        }

        /// <summary>
        /// Releases what Initialize made; a second call does nothing.
        /// </summary>
        void CleanupHkgRenderSurface()
        {
            if (m_plugin == null)
            {
                return;
            }
            StopRenderLoop();
            foreach (RenderWidget widget in m_widgets)
            {
                ((RenderWidgetImpl)widget).Dispose();
            }
            m_widgets.Clear();
            m_cameraModule.Dispose();
            Module1.RenderSurfaceSignaler_delete(m_signaler);
            m_signaler = null;
            m_pluginSignals = null;
            Module1.ReleaseReference((hkReferencedObject*)m_plugin);
            m_plugin = null;
            Module1.hkgWindowWpf_delete(m_window);
            m_window = null;
            m_panel.MouseDown -= OnPanelMouseDown;
            m_panel.MouseMove -= OnPanelMouseMove;
            m_panel = null;
        }
        #endregion

        #region Input
        void OnPanelMouseDown(object sender, MouseButtonEventArgs e)
        {
            m_capturedMousePosition = e.GetPosition(m_panel);
            m_dragThresholdCrossed = false;
        }

        /// <summary>
        /// A move with a button held that goes farther from the press than the system's drag
        /// distance crosses the camera input drag threshold, once per press.
        /// </summary>
        void OnPanelMouseMove(object sender, MouseEventArgs e)
        {
            bool held = e.LeftButton == MouseButtonState.Pressed || e.RightButton == MouseButtonState.Pressed || e.MiddleButton == MouseButtonState.Pressed;
            Point position = e.GetPosition(m_panel);
            if (held && !m_dragThresholdCrossed
                && (Math.Abs(position.X - m_capturedMousePosition.X) > SystemParameters.MinimumHorizontalDragDistance
                    || Math.Abs(position.Y - m_capturedMousePosition.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                m_dragThresholdCrossed = true;
                OnInputDragThresholdCrossed();
            }
        }
        #endregion

        #region Render loop
        void ResumeRenderLoop()
        {
            CompositionTarget.Rendering += OnRendering;
        }

        void SuspendRenderLoop()
        {
            CompositionTarget.Rendering -= OnRendering;
        }

        /// <summary>
        /// Draws one frame per WPF frame: Rendering can be raised more than once for the same
        /// frame, which the rendering time tells apart.
        /// </summary>
        void OnRendering(object sender, EventArgs e)
        {
            long ticks = ((RenderingEventArgs)e).RenderingTime.Ticks;
            if (ticks == m_drawFrameTicks)
            {
                return;
            }
            m_drawFrameTicks = ticks;
            m_displayOptionsSet = m_cameraModule.UpdateProperties(m_displayOptionsSet);
            Module1.hkgVdbPlugin_drawFrame(m_plugin);
            Module1.UpdateWpfBackBuffer(m_window, ticks);

            bool hasRenderObjects = HasRenderObjects;
            if (hasRenderObjects != m_hadRenderObjects)
            {
                m_hadRenderObjects = hasRenderObjects;
                OnHasRenderObjectsChanged(hasRenderObjects);
            }
        }
        #endregion

        #region Plugin state
        /// <summary>
        /// Gets the number of objects the surface draws; 0 before initializing.
        /// </summary>
        public int RenderObjectCount
        {
            get { return m_plugin == null ? 0 : Module1.hkgVdbPlugin_getNumRenderObjects(m_plugin); }
        }

        void ResetLighting()
        {
            Module1.hkgVdbPlugin_resetLighting(m_plugin);
        }

        /// <summary>
        /// Passes a timer's display settings on to the graphs that plot it. Before initializing no
        /// graph exists, and the settings stay with the timer alone.
        /// </summary>
        internal void OnTimerNodeChanged(StatsHandler sender, TimerStatsType type, ITimerNode node)
        {
            if (m_plugin == null)
            {
                return;
            }
            Module1.hkgVdbPlugin_setTimerNode(m_plugin, (int)type, node.Path + node.Name, (int)node.Enabled, Module1.WriteColorToHk(node.Color));
        }
        #endregion

        #region Highlight and select display objects
        // The plugin reports every change of the highlighted and selected sets through the
        // signaler, which raises SelectionChanged. Emphasis is not part of the selection.

        /// <summary>
        /// Clears the highlight of the specified render objects, or of all when null.
        /// </summary>
        /// <returns>True if the highlighted objects changed.</returns>
        public bool ClearHighlightedObjects(IList<RenderObject> renderObjects)
        {
            return RemoveFromSets(hkgVdbObjectSet.HIGHLIGHTED, renderObjects);
        }

        /// <summary>
        /// Clears the selection of the specified render objects, or of all when null.
        /// </summary>
        /// <returns>True if the selected objects changed.</returns>
        public bool ClearSelectedObjects(IList<RenderObject> renderObjects)
        {
            return RemoveFromSets(hkgVdbObjectSet.SELECTED, renderObjects);
        }

        /// <summary>
        /// Clears the emphasis of the specified render objects, or of all when null.
        /// </summary>
        /// <returns>True if the emphasized objects changed.</returns>
        public bool ClearEmphasizedObjects(IList<RenderObject> renderObjects)
        {
            return RemoveFromSets(hkgVdbObjectSet.EMPHASIZED, renderObjects);
        }

        /// <summary>
        /// Clears the highlight and selection of the specified render objects, or of all when
        /// null, with one SelectionChanged.
        /// </summary>
        /// <returns>True if any highlighted or selected objects changed.</returns>
        public bool ClearHighlightedAndSelectedObjects(IList<RenderObject> renderObjects)
        {
            return RemoveFromSets(hkgVdbObjectSet.HIGHLIGHTED | hkgVdbObjectSet.SELECTED, renderObjects);
        }

        /// <summary>
        /// Highlights the specified render objects as well; ones the surface does not draw are
        /// skipped.
        /// </summary>
        /// <returns>The number of highlighted render objects after the call.</returns>
        public int HighlightObjects(IList<RenderObject> renderObjects)
        {
            return AddToSet(hkgVdbObjectSet.HIGHLIGHTED, renderObjects.Select(o => o.Id));
        }

        public int HighlightObjects(IList<VdbReadOnlyObject> displayables)
        {
            return AddToSet(hkgVdbObjectSet.HIGHLIGHTED, displayables.Select(o => o.Id));
        }

        /// <summary>
        /// Selects the specified render objects as well; ones the surface does not draw are skipped.
        /// </summary>
        /// <returns>The number of selected render objects after the call.</returns>
        public int SelectObjects(IList<RenderObject> renderObjects)
        {
            return AddToSet(hkgVdbObjectSet.SELECTED, renderObjects.Select(o => o.Id));
        }

        public int SelectObjects(IList<VdbReadOnlyObject> displayables)
        {
            return AddToSet(hkgVdbObjectSet.SELECTED, displayables.Select(o => o.Id));
        }

        /// <summary>
        /// Emphasizes the specified render objects as well; ones the surface does not draw are
        /// skipped.
        /// </summary>
        /// <returns>The number of emphasized render objects after the call.</returns>
        public int EmphasizeObjects(IList<RenderObject> renderObjects)
        {
            return AddToSet(hkgVdbObjectSet.EMPHASIZED, renderObjects.Select(o => o.Id));
        }

        public int EmphasizeObjects(IList<VdbReadOnlyObject> displayables)
        {
            return AddToSet(hkgVdbObjectSet.EMPHASIZED, displayables.Select(o => o.Id));
        }

        int AddToSet(hkgVdbObjectSet set, IEnumerable<ulong> ids)
        {
            RequirePlugin();
            return Module1.hkgVdbPlugin_addToSet(m_plugin, set, ids);
        }

        bool RemoveFromSets(hkgVdbObjectSet sets, IList<RenderObject> renderObjects)
        {
            RequirePlugin();
            return Module1.hkgVdbPlugin_removeFromSets(m_plugin, sets, renderObjects == null ? null : renderObjects.Select(o => o.Id));
        }

        void RequirePlugin()
        {
            if (m_plugin == null)
            {
                throw new InvalidOperationException("Cannot change highlighted or selected objects before initializing");
            }
        }
        #endregion
    }
}
