/*
 * Carries one timer statistics update: a thread count, a root timer node, root nodes keyed by int,
 * a flag for omitted process timers and a total server time. The fields are internal, so only code
 * in this assembly fills them, and the public properties only read them back.
 */
using System.Collections.Generic;

namespace Havok.Vdb
{
    public sealed class TimerStatsUpdatedEventArgs
    {
        internal int                                _NumThreads;
        internal ITimerNode                         _RootTimerNode;
        internal IReadOnlyDictionary<int, ITimerNode>          _ProcessRootTimerNodes;
        internal bool                               _ProcessTimersOmitted;
        internal float                              _TotalServerTime;
        ///////////////////////////////////////////////
        // accessors /////////////////////////////////

        public int NumThreads 
        {
            get { return _NumThreads; }
        }

        public ITimerNode RootTimerNode
        {
            get { return _RootTimerNode; }
        }

        public IReadOnlyDictionary<int, ITimerNode> ProcessRootTimerNodes
        {
            get { return _ProcessRootTimerNodes; }
        }

        public bool ProcessTimersOmitted
        {
            get { return _ProcessTimersOmitted;  }
        }

        public float TotalServerTime
        {
            get { return _TotalServerTime; }
        }
    }
}
