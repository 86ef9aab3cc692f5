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
				Module1.ReleaseReference((hkReferencedObject*)rootTree);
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
				Module1.ReleaseReference((hkReferencedObject*)tree);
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
	}
}
