/*
 * Read-only record of a connection's type, file path, machine name and port; code inside the
 * assembly fills the internal fields, and callers read them through getters.
 */
namespace Havok.Vdb
{
    public sealed class ConnectionInfo
    {
        internal ConnectionType _ConnectionType;
        internal string _FilePath;
        internal string _MachineName;
        internal ushort _MachinePort;

        public ConnectionType ConnectionType { get { return _ConnectionType; } }
        public string FilePath { get { return _FilePath; } }
        public string MachineName { get { return _MachineName; } }
        public ushort MachinePort { get { return _MachinePort; } }

        public ConnectionInfo()
        {
        }
    }
}
