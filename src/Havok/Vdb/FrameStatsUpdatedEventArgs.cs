/*
 * Carries one snapshot of frame statistics: a frame count, several mean and last timings as
 * doubles, and ProcessStats values keyed by int. The fields are internal, so code in this
 * assembly, such as StatsHandler.FrameStats, fills them. The public properties only read them
 * back.
 */
using System;
using System.Collections.Generic;

namespace Havok.Vdb
{
    public sealed class FrameStatsUpdatedEventArgs
    {
        internal UInt64                             _Count;
        internal double                             _ProcessStepMeanMs;
        internal double                             _LastProcessStepMs;
        internal double                             _FrameMeanMs;
        internal double                             _StepMeanMs;
        internal double                             _StepExecMeanMs;
        internal IReadOnlyDictionary<int, ProcessStats>        _ProcessStats;

        ////////////////////////////////////////////
        // Accessors
        ////////////////////////////////////////////
        public UInt64 FrameCount
        {
            get { return _Count; }
        }

        public double ProcessStepMeanMs
        {
            get { return _ProcessStepMeanMs; }
        }

        public double LastProcessStepMs
        {
            get { return _LastProcessStepMs; }
        }

        public double FrameMeanMs
        {
            get { return _FrameMeanMs; }
        }

        public double StepMeanMs
        {
            get { return _StepMeanMs; }
        }

        public double StepExecMeanMs
        {
            get { return _StepExecMeanMs;  }
        }

        /// <summary>
        /// Stays null until assembly code assigns _ProcessStats. Its values are ProcessStats
        /// structs, so a caller reading an entry gets a copy.
        /// </summary>
        public IReadOnlyDictionary<int, ProcessStats> ProcessStats
        {
            get { return _ProcessStats; }
        }
    }
}
