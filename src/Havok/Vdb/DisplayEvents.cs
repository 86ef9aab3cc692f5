/*
 * Defines the argument type for camera notifications and two publisher classes that DisplayHandler
 * uses to raise display-option and camera events. Each publisher keeps a single multicast
 * delegate, which its custom add and remove accessors build up and tear down. Its raise_Event
 * passes the sender and arguments to every attached handler, or does nothing when none are
 * attached. CameraEventArgs exposes read-only properties over internal fields, so only code in
 * this assembly can fill them in.
 */
using System;

namespace Havok.Vdb
{
    public sealed class CameraEventArgs
    {
        /// <summary>
        /// Starts with clockwise backface culling, perspective projection and right-handed axes.
        /// Name stays null until assembly code sets _Name.
        /// </summary>
        public CameraEventArgs()
        {
            _Culling    = hkDisplayCamera.BackfaceCulling.Enum.BACKFACE_CULLING_CW;
            _Projection = hkDisplayCamera.Projection.Enum.PERSPECTIVE;
            _Handedness = hkDisplayCamera.Handedness.Enum.RIGHT_HANDED;
        }

        public string Name
        {
            get { return _Name; }
        }

        public hkDisplayCamera.BackfaceCulling.Enum Culling
        {
            get { return _Culling;  }
        }

        public hkDisplayCamera.Projection.Enum Projection
        {
            get { return _Projection; }
        }

        public hkDisplayCamera.Handedness.Enum Handedness 
        {
            get { return _Handedness; }
        }

        internal string _Name;
        internal hkDisplayCamera.BackfaceCulling.Enum _Culling;
        internal hkDisplayCamera.Projection.Enum _Projection;
        internal hkDisplayCamera.Handedness.Enum _Handedness;
    }

    public class DisplayOptionsSetEventSource
    {
        public event DisplayOptionsSetEventHandler Event
        {
            // Combine with a null m_delegate yields just the new handler. Removing the last
            // handler sets m_delegate back to null, which is what HasListeners tests.
            add { m_delegate = (DisplayOptionsSetEventHandler)DisplayOptionsSetEventHandler.Combine(m_delegate, value); }
            remove { m_delegate = (DisplayOptionsSetEventHandler)DisplayOptionsSetEventHandler.Remove(m_delegate, value); }
        }

        private DisplayOptionsSetEventHandler m_delegate;

        public void raise_Event(DisplayHandler a1, DisplayOptionsSetEventArgs a0)
        {
            if (m_delegate != null)
                m_delegate.Invoke(a1, a0);
        }

        public bool HasListeners
        {
            get { return m_delegate != null; }
        }
    }

    public class CameraEventSource
    {
        public event CameraEventHandler Event
        {
            add { m_delegate = (CameraEventHandler)CameraEventHandler.Combine(m_delegate, value); }
            remove { m_delegate = (CameraEventHandler)CameraEventHandler.Remove(m_delegate, value); }
        }

        private CameraEventHandler m_delegate;

        public void raise_Event(DisplayHandler a1, CameraEventArgs a0)
        {
            if (m_delegate != null)
                m_delegate.Invoke(a1, a0);
        }

        public bool HasListeners
        {
            get { return m_delegate != null; }
        }
    }
}
