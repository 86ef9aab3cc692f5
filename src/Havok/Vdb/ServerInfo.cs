/*
 * Describes a discovered server: its name, description, endpoint, protocol range, SDK version and
 * platform details, all set through internal fields and read through getters. ToString builds a
 * display label, and IsAddressEqual compares endpoints only.
 */
using System;
using System.Net;


namespace Havok.Vdb
{
    public sealed class ServerInfo
    {
        internal string _Name;
        internal string _Description;
        internal IPAddress _IpAddress;
        internal ushort _Port;
        internal int _Protocol;
        internal int _MinimumProtocol;
        internal int _SdkVersion;
        internal string _PlatformString;
        internal string _CompilerString;
        internal byte _SizeOfPointer;
        internal bool _IsLittleEndian;

        public string Name { get { return _Name; } }
        public string Description { get { return _Description; } }
        public IPAddress IpAddress { get { return _IpAddress; } }
        public ushort Port { get { return _Port; } }

        public sealed override string ToString()
        {
            string host;
            // A null or wildcard (IPAddress.Any) address shows as localhost, so a server named
            // "Sim" on Any with port 25001 prints "Sim (localhost:25001)".
            if (_IpAddress == null || IPAddress.Any.Equals(_IpAddress))
            {
                host = "localhost";
            }
            else
            {
                host = _IpAddress.ToString();
            }
            return _Name + " (" + host + ":" + _Port + ")";
        }

        public bool IsAddressEqual(ServerInfo otherServer)
        {
            // Static Equals treats two null addresses as equal, and names and protocol fields are
            // ignored; otherServer must not be null because its fields are read directly.
            return Equals(_IpAddress, otherServer._IpAddress) && _Port == otherServer._Port;
        }

        public int Protocol { get { return _Protocol; } }
        public int MinimumProtocol { get { return _MinimumProtocol; } }
        public int SdkVersion { get { return _SdkVersion; } }
        public string PlatformString { get { return _PlatformString; } }
        public string CompilerString { get { return _CompilerString; } }
        public byte SizeOfPointer { get { return _SizeOfPointer; } }
        public bool IsLittleEndian { get { return _IsLittleEndian; } }

        public ServerInfo()
        {
            // The string fields start non-null so the getters and ToString don't yield null unless
            // a field is later set that way.
            string empty = "";
            _Name = empty;
            _Description = empty;
            _PlatformString = empty;
            _CompilerString = empty;
        }
    }
}
