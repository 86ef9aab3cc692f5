/*
 * Feeds frame samples and timer trees into a native client through hkVdbFeed, steps the client,
 * and checks what StatsHandler reports. Each test builds its own client and handler, and only
 * after hkVdbClient_step do the fed samples show up in FrameStats or raise FrameStatsUpdated. The
 * tests cover sample averaging, the sample window, the ProcessTimersOmitted flag, and that Dispose
 * detaches the handler from the native signalers.
 */
using System.Collections.Generic;
using Havok.Vdb;
using Xunit;

public unsafe class StatsTests
{
    [Fact]
    public void FedFrameSamplesReachFrameStatsUpdatedAndTheSnapshotWithTheProcessMap()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var stats = new StatsHandler(native);
        FrameStatsUpdatedEventArgs seen = null;
        stats.FrameStatsUpdated.Event += (s, a) => seen = a;

        // Two frames are fed: frame 16 and 20, step 10 and 12, exec 8 and 6, process step 4 and 2,
        // so the means are 18, 11, 7 and 3, and the last process step is 2.
        hkVdbFeed.FrameSample(native, 16, 10, 8, 4, (1, 10u, 2u, 30u), (2, 5u, 1u, 7u));
        hkVdbFeed.FrameSample(native, 20, 12, 6, 2, (1, 20u, 4u, 31u));
        Module1.hkVdbClient_step(native, 0);

        // The event argument and the FrameStats property are checked with the same asserts, so
        // both must carry identical values.
        foreach (var a in new[] { seen, stats.FrameStats })
        {
            Assert.Equal(2ul, a.FrameCount);
            Assert.Equal(18, a.FrameMeanMs);
            Assert.Equal(11, a.StepMeanMs);
            Assert.Equal(7, a.StepExecMeanMs);
            Assert.Equal(3, a.ProcessStepMeanMs);
            Assert.Equal(2, a.LastProcessStepMs);
            Assert.Equal(new[] { 1, 2 }, new List<int>(a.ProcessStats.Keys).ToArray());
            // Process 1 takes the mean of its two samples (10 and 20 give 15, 2 and 4 give 3) and
            // the last sample's values 20, 4 and 31.
            Assert.Equal(new ProcessStats(15, 3, 20, 4, 31), a.ProcessStats[1]);
            // Process 2 only appears in the first frame, so its means come from that one sample (5
            // and 1) and not from both frames.
            Assert.Equal(new ProcessStats(5, 1, 5, 1, 7), a.ProcessStats[2]);
        }
    }

    [Fact]
    public void TheSampleWindowBoundsTheMeans()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var stats = new StatsHandler(native);
        for (var i = 1; i <= 4; i++)
            hkVdbFeed.FrameSample(native, i * 10, 0, 0, i, (7, (uint)i, 0u, 0u));
        Module1.hkVdbClient_step(native, 0);

        Assert.Equal(25, stats.FrameStats.FrameMeanMs);
        // Changing the window size updates FrameStats without another step, so the means cover
        // only the last two frames: (30+40)/2 = 35 and (3+4)/2 = 3.5.
        stats.FrameSampleWindowSize = 2;

        var a = stats.FrameStats;
        // FrameCount still counts all four frames because the window limits only the means.
        Assert.Equal(4ul, a.FrameCount);
        Assert.Equal(35, a.FrameMeanMs);
        Assert.Equal(3.5, a.ProcessStepMeanMs);
        Assert.Equal(3.5, a.ProcessStats[7].UpdatedGeometriesMean);
        Assert.Equal(4u, a.ProcessStats[7].UpdatedGeometries);
    }

    [Fact]
    public void ProcessTimersOmittedFollowsEachTimerUpdateEvenWithNoListener()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var stats = new StatsHandler(native);
        var root = new hkVdbFeedTimer("Frame", new[] { (1f, 1u, 0L) });

        // No handler is attached to any event, yet the flag still follows the omitted argument of
        // each timer update.
        hkVdbFeed.TimerTree(native, (int)TimerStatsType.Timer, root, 1, true, new Dictionary<int, hkVdbFeedTimer>());
        Module1.hkVdbClient_step(native, 0);
        Assert.True(stats.ProcessTimersOmitted);

        hkVdbFeed.TimerTree(native, (int)TimerStatsType.LocalLiveTimer, root, 1, false, new Dictionary<int, hkVdbFeedTimer>());
        Module1.hkVdbClient_step(native, 0);
        Assert.False(stats.ProcessTimersOmitted);
    }

    [Fact]
    public void DisposeUnsubscribesEverySignalerOnceAndNoEventFollows()
    {
        var native = Module1.hkVdbClient_new(null, null);
        var stats = new StatsHandler(native);
        var h = Module1.StatsStandIn(Module1.hkVdbClient_getStatsHandler(native));
        var fired = 0;
        stats.FrameStatsUpdated.Event += (s, a) => fired++;
        // Each of the five native signalers has exactly one subscription after the handler is
        // constructed.
        Assert.Equal(new[] { 1, 1, 1, 1, 1 }, new[] { h.m_frameStatsUpdated.Count, h.m_timerStats[0].Count, h.m_timerStats[1].Count, h.m_timerStats[2].Count, h.m_groupMemoryStats.Count });

        stats.Dispose();
        // A second Dispose must not throw or unsubscribe again.
        stats.Dispose();
        hkVdbFeed.FrameSample(native, 16, 10, 8, 4);
        Module1.hkVdbClient_step(native, 0);

        Assert.Equal(0, fired);
        // Every subscription count is back to zero, and the frame fed after Dispose raised no
        // event.
        Assert.Equal(new[] { 0, 0, 0, 0, 0 }, new[] { h.m_frameStatsUpdated.Count, h.m_timerStats[0].Count, h.m_timerStats[1].Count, h.m_timerStats[2].Count, h.m_groupMemoryStats.Count });
    }
}
