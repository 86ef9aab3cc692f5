using Havok.Vdb;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using SelectionChangedEventArgs = Havok.Vdb.SelectionChangedEventArgs;

/// <summary>
/// The engine window that draws into a WPF Panel. It begins with the engine window (hkgWindow),
/// then holds a weak handle to the Panel, a handle to the D3DImage that shows the back buffer and
/// a handle to the panel's SizeChanged handler.
/// </summary>
internal struct hkgWindowWpf
{
    internal long m_window;
    internal long m_panel;
    internal long m_image;
    internal long m_sizeChanged;
}

/// <summary>
/// Native counterpart of RenderSurface. The first 8 bytes hold a GCHandle to a WeakReference to the
/// surface, the next 8 the plugin whose selection changes it reports.
/// </summary>
internal struct RenderSurfaceSignaler
{
}

internal unsafe partial class Module1
{
    internal const ulong RenderSurfaceSignalerSize = 16ul;

    /// <summary>
    /// Creates the window at the panel's size and shows its back buffer as the panel's background.
    /// </summary>
    internal static hkgWindowWpf* hkgWindowWpf_new(Panel panel)
    {
        var e = (hkgWindowWpf*)AllocateNative((ulong)sizeof(hkgWindowWpf));
        hkgWindow_construct((hkgWindow*)e);
        e->m_panel = (long)GCHandle.ToIntPtr(GCHandle.Alloc(new WeakReference(panel)));
        var image = new D3DImage();
        SetD3DImageTarget(AllocateD3DImageHandle((D3DImageRoot*)&e->m_image), image);
        panel.Background = new ImageBrush(image);
        SizeChangedEventHandler onSizeChanged = (sender, args) => OnWpfSizeChanged(e, sender, args);
        SetObjectTarget(AllocateObjectHandle((ObjectRoot*)&e->m_sizeChanged), onSizeChanged);
        panel.SizeChanged += onSizeChanged;
        hkgWindow_setResizeCallback((hkgWindow*)e, OnNativeWindowResize, e);
        OnWpfResized(e);
        return e;
    }

    internal static void hkgWindowWpf_delete(hkgWindowWpf* e)
    {
        ShutdownWpfWindow(e);
        DisposeWpfWindow(e);
        FreeNative(e, (ulong)sizeof(hkgWindowWpf));
    }

    /// <summary>
    /// Sizes the engine window to the panel; the window's resize callback then updates the back
    /// buffer. Does nothing once the panel is gone.
    /// </summary>
    internal static void OnWpfResized(hkgWindowWpf* e)
    {
        if (!HasPanel((PanelWeakRoot*)&e->m_panel))
            return;
        var panel = GetPanel((PanelWeakRoot*)&e->m_panel);
        hkgWindow_setSize((hkgWindow*)e, (uint)panel.ActualWidth, (uint)panel.ActualHeight);
    }

    /// <summary>
    /// frameTicks 0 comes from a resize: the window's new back buffer is handed to the D3DImage.
    /// Otherwise a frame has been drawn into it at frameTicks, and the image is marked dirty.
    /// </summary>
    internal static void UpdateWpfBackBuffer(hkgWindowWpf* e, long frameTicks)
    {
        var image = GetD3DImageTarget((D3DImageRoot*)&e->m_image);
        if (!image.IsFrontBufferAvailable)
            return;
        image.Lock();
        if (frameTicks == 0L)
            image.SetBackBuffer(D3DResourceType.IDirect3DSurface9, (IntPtr)hkgWindow_getBackBuffer((hkgWindow*)e));
        // Without a back buffer there is nothing to mark.
        if (image.PixelWidth > 0)
            image.AddDirtyRect(new Int32Rect(0, 0, image.PixelWidth, image.PixelHeight));
        image.Unlock();
    }

    /// <summary>
    /// Detaches from the panel, if it is still alive, and frees the handles.
    /// </summary>
    internal static void ReleaseWpfResources(hkgWindowWpf* e)
    {
        if (HasPanel((PanelWeakRoot*)&e->m_panel))
        {
            var panel = GetPanel((PanelWeakRoot*)&e->m_panel);
            panel.SizeChanged -= (SizeChangedEventHandler)GetObjectTarget((ObjectRoot*)&e->m_sizeChanged);
            panel.ClearValue(Panel.BackgroundProperty);
        }
        FreeObjectHandle((ObjectRoot*)&e->m_sizeChanged);
        FreeD3DImageHandle((D3DImageRoot*)&e->m_image);
        DisposePanelBinding((PanelWeakRoot*)&e->m_panel);
    }

    internal static RenderSurfaceSignaler* RenderSurfaceSignaler_new(RenderSurfaceSignaler* e, RenderSurface owner, hkgVdbPlugin* plugin)
    {
        InitCmdSignaler(e, owner, plugin);
        hkgVdbPlugin_selectionChanged(plugin).Subscribe(e, (s, p, addedToSelected, removedFromSelected, addedToHighlighted, removedFromHighlighted)
            => RaiseSelectionChanged((RenderSurfaceSignaler*)s, p, addedToSelected, removedFromSelected, addedToHighlighted, removedFromHighlighted));
        return e;
    }

    internal static void RenderSurfaceSignaler_delete(RenderSurfaceSignaler* e)
    {
        hkgVdbPlugin_selectionChanged(*((hkgVdbPlugin**)e + 1)).Unsubscribe(e);
        FreeGcHandle((WeakRoot*)e);
        FreeNative(e, RenderSurfaceSignalerSize);
    }

    /// <summary>
    /// Reports the change with the plugin's selected and highlighted sets as they are after it.
    /// </summary>
    internal static void RaiseSelectionChanged(RenderSurfaceSignaler* e, hkgVdbPlugin* plugin, ulong[] addedToSelected, ulong[] removedFromSelected, ulong[] addedToHighlighted, ulong[] removedFromHighlighted)
    {
        var args = new SelectionChangedEventArgs();
        args._AddedToSelected = ToRenderObjects(addedToSelected);
        args._RemovedFromSelected = ToRenderObjects(removedFromSelected);
        args._AddedToHighlighted = ToRenderObjects(addedToHighlighted);
        args._RemovedFromHighlighted = ToRenderObjects(removedFromHighlighted);
        args._Selected = ToRenderObjects(hkgVdbPlugin_getObjects(plugin, hkgVdbObjectSet.SELECTED));
        args._Highlighted = ToRenderObjects(hkgVdbPlugin_getObjects(plugin, hkgVdbObjectSet.HIGHLIGHTED));
        var h = GetHandleTarget((WeakRoot*)e).Target as RenderSurface;
        h.OnSelectionChanged(args);
    }

    private static IDictionary<ulong, RenderObject> ToRenderObjects(ulong[] ids)
    {
        var objects = new Dictionary<ulong, RenderObject>();
        foreach (var id in ids)
            objects[id] = new RenderObject(id);
        return objects;
    }
}
