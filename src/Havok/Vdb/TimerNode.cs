using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Windows.Media;

namespace Havok.Vdb
{
	// Base class for timers (including timer proxies)
	internal unsafe partial class TimerNode : ITimerNode, IDisposable
	{
		protected TimerNodeStateStorage m_stateStorage = null;
		protected TimerNodeState m_state = null;

		/// NOTA BENE: these pointers are UNSAFE - you have to be absolutely sure the native data isn't going to change behind your back!!!
		protected hkVdbStatsDeprecatedTree* m_tree = null;
		protected hkMonitorStreamAnalyzer.Node* m_node = null;

		public TimerNode(TimerNodeStateStorage stateStorage, hkVdbStatsDeprecatedTree* rootTree, hkMonitorStreamAnalyzer.Node* node)
		{
			m_stateStorage = stateStorage;
			m_tree = rootTree;
			m_node = node;
			m_state = stateStorage.GetOrCreateTimerState(this);

			if (rootTree != null)
			{
				Module1.AddReference(rootTree);
			}
		}

		public TimerNode(TimerNodeStateStorage stateStorage, hkVdbStatsDeprecatedTree* tree)
		{
			m_stateStorage = stateStorage;
			m_tree = tree;
			m_node = tree->getRoot();
			m_state = stateStorage.GetOrCreateTimerState(this);

			if (tree != null)
			{
				Module1.AddReference(tree);
			}
		}

		/// <summary>
		/// This constructor leaves m_state null, so a derived class must set it before Enabled or
		/// Color is used.
		/// </summary>
		protected TimerNode(TimerNodeStateStorage stateStorage)
		{
			m_stateStorage = stateStorage;

			m_tree = null;
			m_node = null;
		}

		#region IDisposable

		~TimerNode()
		{
			Dispose(false);
		}

		[HandleProcessCorruptedStateExceptions()]
		protected virtual void Dispose(bool disposing)
		{
			// Call for both disposing and finalizing
			{
				Module1.ApplyMemoryState(Module1.CaptureMemoryState());

				if (m_tree != null)
				{
					// Remove ref from tree
					m_tree->removeReference();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			// Suppressing the finalizer keeps it from running Dispose(false) and removing a second
			// reference from the tree.
			GC.SuppressFinalize(this);
		}

		#endregion

		public virtual string Path => ConstructPath(m_node);

		/// <summary>
		/// A node with no native data reports zero for every total.
		/// </summary>
		public virtual float ValueSum => m_node != null ? m_node->getSum() : 0.0f;

		public virtual uint CountSum => m_node != null ? m_node->getCountSum() : 0;

		public virtual long AllocatedSum => m_node != null ? m_node->getAllocatedSum() : 0;

		public virtual ITimerNode.EnabledFlags Enabled
		{
			get { return m_state.Enabled; }
			set
			{
				// Listeners are notified only when the value actually changes.
				if (m_state.Enabled != value)
				{
					m_state.Enabled = value;

					m_stateStorage.NotifyTimerNodeChanged(this);
				}
			}
		}

		public virtual Color Color
		{
			get { return m_state.Color; }
			set
			{
				if (m_state.Color != value)
				{
					m_state.Color = value;

					m_stateStorage.NotifyTimerNodeChanged(this);
				}
			}
		}

		public virtual ITimerNode FindOrCreateChild(string pathToNode)
		{
			ITimerNode child = FindChild(pathToNode);

			if (child == null)
			{
				// Make a path from our path & the new path and create an orphaned proxy
				child = new TimerNodeProxy(m_stateStorage, Path + pathToNode);
			}

			return child;
		}

		protected IList<ITimerNode> _Children;

		protected IList<ITimerNode.NodeThreadData> _ThreadData;

		protected const char PathSeparator = '/';

		public virtual string Name => m_node != null ? new string(m_node->m_name) : null;

		/// <summary>
		/// Built on first read, one node per native child, each holding a reference to the tree.
		/// </summary>
		public virtual IList<ITimerNode> Children
		{
			get
			{
				if (_Children == null)
				{
					var children = new List<ITimerNode>();
					for (int i = 0; m_node != null && i < m_node->m_numChildren; i++)
					{
						children.Add(new TimerNode(m_stateStorage, m_tree, m_node->m_children[i]));
					}
					_Children = children.AsReadOnly();
				}
				return _Children;
			}
		}

		public virtual IList<ITimerNode.NodeThreadData> ThreadData
		{
			get
			{
				if (_ThreadData == null)
				{
					var threadData = new List<ITimerNode.NodeThreadData>();
					for (int i = 0; m_node != null && i < m_node->m_numThreads; i++)
					{
						hkMonitorStreamAnalyzer.ThreadValue* thread = m_node->m_threads + i;
						threadData.Add(new ITimerNode.NodeThreadData { Value = thread->m_value, Count = thread->m_count, Allocated = thread->m_allocated });
					}
					_ThreadData = threadData.AsReadOnly();
				}
				return _ThreadData;
			}
		}

		/// <summary>
		/// Walks the names of a relative path down the children; null when one is missing.
		/// </summary>
		public virtual ITimerNode FindChild(string pathToNode)
		{
			ITimerNode node = this;
			foreach (string name in pathToNode.Split(new[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries))
			{
				node = node.Children.FirstOrDefault(child => child.Name == name);
				if (node == null)
				{
					return null;
				}
			}
			return node;
		}

		/// <summary>
		/// The names from the root down to the node, each followed by the separator.
		/// </summary>
		protected static string ConstructPath(hkMonitorStreamAnalyzer.Node* node)
		{
			string path = "";
			for (; node != null; node = node->m_parent)
			{
				path = new string(node->m_name) + PathSeparator + path;
			}
			return path;
		}
	}

	/// <summary>
	/// A timer with no native data: it holds a path and the state stored for that path, so its
	/// Enabled and Color can be set before the timer arrives. Its totals are zero, it has no
	/// children.
	/// </summary>
	internal class TimerNodeProxy : TimerNode
	{
		private readonly string m_path;

		public TimerNodeProxy(TimerNodeStateStorage stateStorage, string path) : base(stateStorage)
		{
			m_path = path;
			m_state = stateStorage.GetOrCreateTimerState(this);
		}

		public override string Path => m_path;

		public override string Name => m_path.Split(new[] { PathSeparator }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
	}
}
