using System;
using System.Collections.Generic;

namespace Havok.Vdb
{
    public delegate void HasRenderObjectsChangedEventHandler(RenderSurface sender, bool hasRenderObjects);
    public delegate void SelectionChangedEventHandler(RenderSurface sender, SelectionChangedEventArgs args);
    public delegate void CameraInputDragThresholdCrossedEventHandler(RenderSurface sender);

    /// <summary>
    /// Event source signaled when the surface gains or loses render objects.
    /// </summary>
    public class HasRenderObjectsChangedEventSource
    {

    /// <summary>
    /// Holds every subscriber as one multicast delegate. Add and remove rebuild it with
    /// Delegate.Combine and Delegate.Remove, and it goes back to null once the last handler is
    /// removed.
    /// </summary>
    private HasRenderObjectsChangedEventHandler m_delegate;
    public event HasRenderObjectsChangedEventHandler Event { add { m_delegate = (HasRenderObjectsChangedEventHandler)Delegate.Combine(m_delegate,value); } remove { m_delegate = (HasRenderObjectsChangedEventHandler)Delegate.Remove(m_delegate,value); } }

    /// <summary>
    /// Does nothing when nobody is subscribed, so callers can raise without checking HasListeners
    /// first. Subscribers run in the order they were added.
    /// </summary>
    public void raise_Event(RenderSurface a1, bool a0) {
        if( m_delegate != null) {
            m_delegate(a1,a0);
        }
    }

    /// <summary>
    /// Lets a caller skip building event arguments when no one would receive them.
    /// </summary>
    public bool HasListeners { get { return m_delegate != null; } }
    }



    /// <summary>
    /// Event source signaled when the selection has changed.
    /// </summary>
    public class SelectionChangedEventSource
    {

    private SelectionChangedEventHandler m_delegate;
    public event SelectionChangedEventHandler Event { add { m_delegate = (SelectionChangedEventHandler)Delegate.Combine(m_delegate,value); } remove { m_delegate = (SelectionChangedEventHandler)Delegate.Remove(m_delegate,value); } }

    /// <summary>
    /// Passes the args object unchanged to every subscriber, so a handler that changes it affects
    /// the handlers that run after it.
    /// </summary>
    public void raise_Event(RenderSurface a1, SelectionChangedEventArgs a0) {
        if( m_delegate != null) {
            m_delegate(a1,a0);
        }
    }

    public bool HasListeners { get { return m_delegate != null; } }
    }



    /// <summary>
    /// Event source signaled when the camera input drag threshold is crossed.
    /// </summary>
    public class CameraInputDragThresholdCrossedEventSource
    {

    private CameraInputDragThresholdCrossedEventHandler m_delegate;
    public event CameraInputDragThresholdCrossedEventHandler Event { add { m_delegate = (CameraInputDragThresholdCrossedEventHandler)Delegate.Combine(m_delegate,value); } remove { m_delegate = (CameraInputDragThresholdCrossedEventHandler)Delegate.Remove(m_delegate,value); } }

    /// <summary>
    /// This event carries only the surface and no arguments.
    /// </summary>
    public void raise_Event(RenderSurface a0) {
        if( m_delegate != null) {
            m_delegate(a0);
        }
    }

    public bool HasListeners { get { return m_delegate != null; } }
    }
    /// <summary>
    /// Provides an interface to render widgets for visualization.
    /// </summary>
    public sealed unsafe partial class RenderSurface : IDisposable
    {
        /// <summary>
        /// Signaled when the surface gains or loses render objects.
        /// </summary>
        public readonly HasRenderObjectsChangedEventSource HasRenderObjectsChanged;
        /// <summary>
        /// Signaled when the selection has changed.
        /// </summary>
        public readonly SelectionChangedEventSource SelectionChanged;
        /// <summary>
        /// Signaled when the camera input drag threshold is crossed.
        /// </summary>
        public readonly CameraInputDragThresholdCrossedEventSource CameraInputDragThresholdCrossed;


        private RenderSurfaceSignaler* m_signaler;




        private CameraModule m_cameraModule;

        /// <summary>
        /// Guards StartRenderLoop and StopRenderLoop so the plugin signals are subscribed and
        /// unsubscribed at most once per start/stop pair.
        /// </summary>
        private bool m_rendering;
        private bool m_hadRenderObjects;
        private bool m_displayOptionsSet;
        private long m_drawFrameTicks;
        private System.Windows.Point m_capturedMousePosition;
        private System.Windows.Media.Color m_clearColor;

        private IList<RenderWidget> m_widgets;

        hkgVdbPlugin* m_plugin;
        hkVdbCmdSignals* m_pluginSignals;
        hkVdbClient* m_client;

        internal void OnHasRenderObjectsChanged( bool hasRenderObjects)
        {
            HasRenderObjectsChanged.raise_Event(this, hasRenderObjects);
        }

        internal void OnSelectionChanged( SelectionChangedEventArgs args)
        {
            SelectionChanged.raise_Event(this, args);
        }

        internal void OnCameraInputDragThresholdCrossedEventHandler()
        {
            CameraInputDragThresholdCrossed.raise_Event(this);
        }

        #region Display settings
        /// <summary>
        /// Gets or sets the backbuffer clear color.
        /// </summary>
        public System.Windows.Media.Color ClearColor
        {
            get { return m_clearColor; }
            set
            {
                // Before initializing, the color is only kept; initializing passes it on.
                m_clearColor = value;
                if (m_plugin != null)
                {
                    Module1.hkgVdbPlugin_setClearColor(m_plugin, Module1.WriteColorToHk(value));
                }
            }
        }

        #endregion
        #region Highlight and select display objects
        /// <summary>
        /// Clears all highlighted objects.
        /// </summary>
        /// <returns>True if the highlighted objects changed.</returns>
        public bool ClearHighlightedObjects()
        {
            return ClearHighlightedObjects(null);
        }

        /// <summary>
        /// Sets the specified render objects to be highlighted.
        /// </summary>
        /// <param name="renderObjects">
        /// The render objects.
        /// </param>
        /// <returns>The number of highlighted render objects after the call.</returns>
        public int SetHighlightedObjects(IList<RenderObject> renderObjects)
        {
            // Clearing first makes this a replace rather than an add. The return value counts only
            // objects from the new list that ended up highlighted.
            ClearHighlightedObjects();

            return HighlightObjects(renderObjects);
        }

        /// <summary>
        /// Sets the specified displayables to be highlighted.
        /// </summary>
        /// <param name="displayables">
        /// The displayables.
        /// </param>
        /// <returns>The number of highlighted render objects after the call.</returns>
        public int SetHighlightedObjects(IList<VdbReadOnlyObject> displayables)
        {
            ClearHighlightedObjects();

            return HighlightObjects(displayables);
        }

        /// <summary>
        /// Clears all selected objects.
        /// </summary>
        /// <returns>True if the selected objects changed.</returns>
        public bool ClearSelectedObjects()
        {
            return ClearSelectedObjects(null);
        }

        /// <summary>
        /// Sets the specified render objects to be selected.
        /// </summary>
        /// <param name="renderObjects">
        /// The render objects.
        /// </param>
        /// <returns>The number of selected render objects after the call.</returns>
        public int SetSelectedObjects(IList<RenderObject> renderObjects)
        {
            // Clears before selecting so that objects selected earlier do not stay selected.
            ClearSelectedObjects();

            return SelectObjects(renderObjects);
        }

        /// <summary>
        /// Sets the specified displayables to be selected.
        /// </summary>
        /// <param name="displayables">
        /// The displayables.
        /// </param>
        /// <returns>The number of selected render objects after the call.</returns>
        public int SetSelectedObjects(IList<VdbReadOnlyObject> displayables)
        {
            ClearSelectedObjects();

            return SelectObjects(displayables);
        }

        /// <summary>
        /// Clears all emphasized objects.
        /// </summary>
        /// <returns>True if the selected objects changed.</returns>
        public bool ClearEmphasizedObjects()
        {
            return ClearEmphasizedObjects(null);
        }

        /// <summary>
        /// Sets the specified render objects to be emphasized.
        /// </summary>
        /// <param name="renderObjects">
        /// The render objects.
        /// </param>
        /// <returns>The number of emphasized render objects after the call.</returns>
        public int SetEmphasizedObjects(IList<RenderObject> renderObjects)
        {
            // Same replace-not-merge rule as highlighting and selection.
            ClearEmphasizedObjects();

            return EmphasizeObjects(renderObjects);
        }

        /// <summary>
        /// Sets the specified displayables to be emphasized.
        /// </summary>
        /// <param name="displayables">
        /// The displayables.
        /// </param>
        /// <returns>The number of emphasized render objects after the call.</returns>
        public int SetEmphasizedObjects(IList<VdbReadOnlyObject> displayables)
        {
            ClearEmphasizedObjects();

            return EmphasizeObjects(displayables);
        }

        /// <summary>
        /// Clears all highlighted and selected objects.
        /// </summary>
        /// <returns>True if any highlighted or selected objects changed.</returns>
        public bool ClearHighlightedAndSelectedObjects()
        {
            return ClearHighlightedAndSelectedObjects(null);
        }

        /// <summary>
        /// Returns true if the specified render mask category is enabled.
        /// </summary>
        /// <param name="categoryId">
        /// The category identifier.
        /// </param>
        /// <returns>
        ///  True if the specified render mask category is enabled.
        /// </returns>
        public bool IsCategoryEnabled(int categoryId)
        {
            // The category is checked against the client's render-objects adaptor, so the answer
            // follows the client and not anything held by this surface.
            return Module1.hkVdbClient_isCategoryEnabled(Module1.hkVdbClient_getRenderObjectsAdaptor(m_client),categoryId);
        }
        #endregion

        /// <summary>
        /// Gets the collection of render widgets currently registered with this surface.
        /// </summary>
        public IReadOnlyList<RenderWidget> Widgets
        {
            // Relies on m_widgets being a List, which the constructor always sets. Callers get a
            // read-only view, so they cannot add or remove widgets through it.
            get { return (m_widgets as List<RenderWidget>).AsReadOnly(); }
        }

        /// <summary>
        /// Gets the camera module for this surface.
        /// </summary>
        public CameraModule VdbCameraModule
        {
            get { return m_cameraModule; }
        }

        /// <summary>
        /// Returns true if the surface has render objects associated with it.
        /// </summary>
        public bool HasRenderObjects
        {
            get
            {
                // Derived on every read from RenderObjectCount, not from the cached
                // m_hadRenderObjects flag.
                return RenderObjectCount > 0;
            }
        }

        /// <summary>
        /// Starts the render loop of the surface.
        /// </summary>
        public void StartRenderLoop()
        {
            if (!m_rendering)
            {
                // m_plugin is null until initialization has run, so the loop cannot start before
                // then.
                if (m_plugin == null)
                {
                    throw new InvalidOperationException("Cannot start render loop without initializing");
                }
            
                // A connection whose transport is still null is allowed. Once a transport exists,
                // the client is treated as connected and starting is refused.
                hkVdbConnection* pConnection = Module1.hkVdbClient_getConnection(m_client, hkVdbConnectionUse.Enum.CALLING_THREAD);
                if (pConnection != null && Module1.hkVdbConnection_getTransport(pConnection) != null)
                {
                    throw new InvalidOperationException("Cannot start render loop after connecting the client");
                }

                // The flag is set before subscribing and resuming, so a second call returns early
                // instead of subscribing the plugin signals twice.
                m_rendering = true;
                Module1.hkVdbCmdSignals_subscribeTo(Module1.hkVdbClient_getCmdSignals(m_client),m_pluginSignals);
                
                
                ResumeRenderLoop();
            }
        }

        /// <summary>
        /// Stops the render loop of the surface.
        /// </summary>
        public void StopRenderLoop()
        {
            if (m_rendering)
            {
                // The flag is cleared first so that a repeated StopRenderLoop call does nothing.
                m_rendering = false;
                Module1.hkVdbCmdSignals_unSubscribeFrom(Module1.hkVdbClient_getCmdSignals(m_client),m_pluginSignals);
                SuspendRenderLoop();
            }
        }

        
        internal RenderSurface(hkVdbClient* client)
        {
            HasRenderObjectsChanged = new HasRenderObjectsChangedEventSource();
            SelectionChanged = new SelectionChangedEventSource();
            CameraInputDragThresholdCrossed = new CameraInputDragThresholdCrossedEventSource();
            m_cameraModule = new CameraModule();

            m_rendering = false;
            m_hadRenderObjects = false;
            m_drawFrameTicks = 0;
            
            // Default backbuffer clear color, RGB (31, 41, 53), with full opacity from FromRgb.
            var clearColor = System.Windows.Media.Color.FromRgb(31, 41, 53);       
            m_clearColor = clearColor;

            m_widgets = new List<RenderWidget>();

            // Stays null until initialization, which is what the InvalidOperationException guards
            // test for.
            m_plugin = null;
            m_client = client;
            Module1.ApplyMemoryState(Module1.CaptureMemoryState());
        }

        void DisposeHelper()
        {
            Module1.RestoreMemoryState(Module1.CaptureMemoryState());
            // The render surface must be torn down before the static cleanup that __DisposeHelper
            // runs.
            CleanupHkgRenderSurface(); // for our own sanity, call t his first before calling cleanup statics
            __DisposeHelper();
        }

        void __DisposeHelper()
        {
            Module1.RestoreMemoryState(Module1.CaptureMemoryState());
            CleanupHkgRenderSurface(); // for our own sanity, call t his first before calling cleanup statics
            // Static cleanup runs only after this surface's own native objects have been released.
            DeterministicStaticCleanup.CleanupStatics();
            Module1.ReleaseMemoryState(Module1.CaptureMemoryState());
        }

        internal hkgVdbPlugin* GetHkgPlugin()
        {
            return m_plugin;
        }

        internal void OnDisplayOptionsSet(DisplayHandler sender, DisplayOptionsSetEventArgs args)
        {
            if (m_plugin == null)
            {
                throw new InvalidOperationException("Cannot change display properties before initializing");
            }
            
            // Recorded even when lighting is left alone, so later code can tell that the display
            // options have been applied.
            m_displayOptionsSet = true;

            // When the light is locked to the camera, lighting follows the camera, so it is not
            // reset here.
            if (!m_cameraModule.LockLightToCamera)
            {
                this.ResetLighting();
            }
        }

        internal void OnInputDragThresholdCrossed()
        {
            if (m_plugin == null)
            {
                throw new InvalidOperationException("Cannot handle input drag threshold crossing before initializing.");
            }
            
            CameraInputDragThresholdCrossed.raise_Event(this);
        }

        void InitializeHkgDisplayWorld(hkgWindow* window, hkgDisplayWorld* world)
        {
            // Pushes the stored color back through the property each time a display world is
            // initialized.
            ClearColor = m_clearColor;
            ResetLighting();
        }
        
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected void Dispose(bool disposing)
        {
            // On an explicit Dispose the managed path runs. From a finalizer, only the native
            // cleanup runs.
            if ( disposing )
            {
                DisposeHelper();
                return;
            }
            
            __DisposeHelper();
        }

        #region IDisposable implementation
        
        public void Dispose()
        {
            Dispose(true);
            // Native state is already released at this point, so finalization is no longer needed.
            System.GC.SuppressFinalize(this);
        }
        
        #endregion

    }
}
