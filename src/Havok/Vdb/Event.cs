/*
 * Defines the event-argument types raised for completed steps, playback commands, connection
 * setup, and performance, memory and frame statistics. Each type keeps its data in internal fields
 * that code inside the assembly fills in before raising the event. Handlers see that data only
 * through get-only properties, so they can read it but not change it. PlaybackCmdReceivedArgs
 * pairs every previous value with a target value and adds helpers that compare the two flag sets.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Threading;
using Havok;
using Havok.Vdb;

namespace Havok.Vdb
{
    /// <summary>
    /// Reports one completed step as a frame number plus a float start time and duration. This type
    /// does not fix their units.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(true)]
    [CLSCompliant(false)]
    unsafe public sealed class StepCompletedEventArgs : EventArgs
    {
        #region Properties
        internal uint _FrameNumber;
        public uint FrameNumber
        {
            get { return _FrameNumber; }
        }
        internal float _StartTime;
        public float StartTime
        {
            get { return _StartTime; }
        }
        internal float _Duration;
        public float Duration
        {
            get { return _Duration; }
        }
        #endregion
    }

    /// <summary>
    /// Describes a playback change as before-and-after pairs of state, direction, flags and frame,
    /// so a handler can compare them instead of tracking earlier values itself.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public sealed class PlaybackCmdReceivedArgs : EventArgs
    {
        #region PlaybackState

        internal PlaybackState _PreviousState;
        public PlaybackState PreviousState
        {
            get { return _PreviousState; }
        }
        internal PlaybackState _TargetState;
        public PlaybackState TargetState
        {
            get { return _TargetState; }
        }

        internal PlaybackDirection _PreviousDirection;
        public PlaybackDirection PreviousDirection
        {
            get { return _PreviousDirection; }
        }
        internal PlaybackDirection _TargetDirection;
        public PlaybackDirection TargetDirection
        {
            get { return _TargetDirection; }
        }

        internal PlaybackFlags _PreviousFlags;
        public PlaybackFlags PreviousFlags
        {
            get { return _PreviousFlags; }
        }
        internal PlaybackFlags _TargetFlags;
        public PlaybackFlags TargetFlags
        {
            get { return _TargetFlags; }
        }

        internal long _PreviousFrame;
        public long PreviousFrame
        {
            get { return _PreviousFrame; }
        }
        internal long _TargetFrame;
        public long TargetFrame
        {
            get { return _TargetFrame; }
        }

        /// <summary>
        /// U1 marshals the result as one byte for COM callers. The result is true only when no bit
        /// of the flag is on before and some bit is on after. For example, previous 0b01, target
        /// 0b11 and flag 0b10 give masks 0 and 2, so the result is true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FlagWasSet(PlaybackFlags flag)
        {
            return (_PreviousFlags & flag) == 0 && (_TargetFlags & flag) != 0;
        }

        /// <summary>
        /// Mirrors FlagWasSet and needs some bit on before and none after. For example, previous
        /// 0b11, target 0b01 and flag 0b10 give masks 2 and 0, so the result is true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FlagWasCleared(PlaybackFlags flag)
        {
            return (_PreviousFlags & flag) != 0 && (_TargetFlags & flag) == 0;
        }

        /// <summary>
        /// Compares the masked bits directly, so it is true for a set, for a clear, and for a
        /// multi-bit flag whose bits merely move. For example, 0b01 to 0b10 under flag 0b11 gives
        /// masks 1 and 2, so the result is true.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool FlagChanged(PlaybackFlags flag)
        {
            return (_PreviousFlags & flag) != (_TargetFlags & flag);
        }

        /// <summary>
        /// Will be true if the newest update has advanced one frame forwards.
        /// Only updated when a frame has successfully been output & when in PLAY mode.
        /// 
        /// If you freeze the VDB time or start scrubbing, this will be set back to false until you start
        /// advancing forwards again.
        /// 
        /// Doesn't mean the frame was accurately rendered, for instance depending on timing, the time between frames can be quite short,
        /// but still a VdbBridge advance time command will be received at some point afterwards.
        /// </summary>
        internal bool _FrameEnded;
        #endregion
    }

    /// <summary>
    /// Holds the setup info reported for the client and for the server, together with the
    /// capabilities.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public sealed class SetupHandlerEventArgs : EventArgs
    {
        #region SetupHandlerEventArgs

        internal SetupInfo _ClientInfo;
        public SetupInfo ClientInfo
        {
            get { return _ClientInfo; }
        }
        internal SetupInfo _ServerInfo;
        public SetupInfo ServerInfo
        {
            get { return _ServerInfo; }
        }

        /// <summary>
        /// Starts as Unknown, so a handler can tell when assembly code never filled the
        /// capabilities in.
        /// </summary>
        internal Capabilities _Capabilities = Capabilities.Unknown;
        public Capabilities Capabilities
        {
            get { return _Capabilities; }
        }
        #endregion
    }

    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public sealed class PerfStatsReceivedEventArgs : EventArgs
    {
        #region PerfStatsReceivedEventArgs

        /// <summary>
        /// Stays null unless assembly code assigns a timer node before raising the event.
        /// </summary>
        internal ITimerNode _RootTimerNode;
        public ITimerNode RootTimerNode
        {
            get { return _RootTimerNode; }
        }
        #endregion
    }

    /// <summary>
    /// Has no members, so a handler learns only that the event fired.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public sealed class MemStatsReceivedEventArgs : EventArgs
    {
    }

    /// <summary>
    /// Holds a running sample count, the window size, one set of summary statistics, a
    /// Step-prefixed set of the same statistics, and the elapsed seconds of the last step.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1034:NestedTypesShouldNotBeVisible")]
    [SuppressUnmanagedCodeSecurity]
    [ComVisible(true)]
    [CLSCompliant(false)]
    public sealed class FrameStatsReceivedEventArgs : EventArgs
    {
        #region FrameStatsReceivedEventArgs

        internal ulong _Count;
        /// <summary>
        /// The total number of samples we've received
        /// </summary>
        public ulong FrameCount
        {
            get { return _Count; }
        }

        internal ushort _SampleWindowSize;
        /// <summary>
        /// The number of samples taken into consideration for these stats:
        /// Really only Median uses the sample window.
        /// </summary>
        public ushort SampleWindowSize
        {
            get { return _SampleWindowSize; }
        }

        internal double _Mean;
        public double Mean
        {
            get { return _Mean; }
        }

        internal double _Median;
        public double Median
        {
            get { return _Median; }
        }

        internal double _StandardDeviation;
        public double StandardDeviation
        {
            get { return _StandardDeviation; }
        }

        internal double _Max;
        public double Max
        {
            get { return _Max; }
        }

        internal double _Min;
        public double Min
        {
            get { return _Min; }
        }

        internal double _StepMean;
        public double StepMean
        {
            get { return _StepMean; }
        }

        internal double _StepMedian;
        public double StepMedian
        {
            get { return _StepMedian; }
        }

        internal double _StepStandardDeviation;
        public double StepStandardDeviation
        {
            get { return _StepStandardDeviation; }
        }

        internal double _StepMax;
        public double StepMax
        {
            get { return _StepMax; }
        }

        internal double _StepMin;
        public double StepMin
        {
            get { return _StepMin; }
        }

        /// <summary>
        /// Unlike the windowed statistics above, this value describes only the most recent step.
        /// </summary>
        internal double _LastStepElapsedSeconds;
        public double LastStepElapsedSeconds
        {
            get { return _LastStepElapsedSeconds; }
        }
        #endregion

    }

}
