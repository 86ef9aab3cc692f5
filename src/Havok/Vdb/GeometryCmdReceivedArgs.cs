/*
 * Event arguments that pair a 64-bit id with the GeometryEvent received for it, both kept in
 * public writable fields set by the constructor.
 */
using System;
using System.Runtime.Remoting;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Runtime.CompilerServices;
using System.Windows.Threading;
using Havok;
using Havok.Vdb;

namespace Havok.Vdb
{
    public class GeometryCmdReceivedArgs : EventArgs
    {
        public UInt64 Id;
        public GeometryEvent Event;

        public GeometryCmdReceivedArgs(UInt64 id, GeometryEvent evt)
        {
            this.Id = id;
            this.Event = evt;
        }
    }
}
