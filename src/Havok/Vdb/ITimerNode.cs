using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Havok.Vdb
{
	/// <summary>
	/// One timer of a stats tree. Path holds the names from the root down to the timer, each
	/// followed by '/', e.g. "Frame/Physics/"; a path given to FindOrCreateChild is relative to the
	/// node, in the same form.
	/// </summary>
	public interface ITimerNode
	{
		[Flags]
		public enum EnabledFlags
		{
			Default = 0
		}

		/// <summary>
		/// One thread's totals for the timer.
		/// </summary>
		public struct NodeThreadData
		{
			public float Value;
			public uint Count;
			public long Allocated;
		}

		string Path { get; }

		string Name { get; }

		float ValueSum { get; }

		uint CountSum { get; }

		long AllocatedSum { get; }

		EnabledFlags Enabled { get; set; }

		Color Color { get; set; }

		IList<ITimerNode> Children { get; }

		IList<NodeThreadData> ThreadData { get; }

		/// <summary>
		/// The child on the path, or an orphan proxy on the joined path when there is none.
		/// </summary>
		ITimerNode FindOrCreateChild(string pathToNode);
	}
}
