/*
 * Marker attributes: CustomVar tags a type or member, and CustomVarPath attaches a path string and
 * an integer offset to a member.
 */
using System;
using Havok.Vdb;


namespace Havok.Vdb
{
    [AttributeUsage(AttributeTargets.All)]
    public class CustomVar : Attribute
    {
        public CustomVar()
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class CustomVarPath : Attribute
    {
        private string _Path;
        private int _Offset;

        public CustomVarPath(string path, int offset)
        {
            _Path = path;
            _Offset = offset;
        }

        public CustomVarPath(int offset)
        {
            // The offset-only form uses an empty path, and the path-only form uses offset 0.
            _Path = "";
            _Offset = offset;
        }

        public CustomVarPath(string path)
        {
            _Path = path;
            _Offset = 0;
        }

        public string Path { get { return _Path; } }
        public int Offset { get { return _Offset; } }
    }
}
