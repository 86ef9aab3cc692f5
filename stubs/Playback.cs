// Stand-in for the engine's native SDK, not the engine itself: the client's playback handler and
// its frame table. The playback handler keeps the playback state, hands each change and save
// request that hkVdbFeed queues to its subscribers, and records the full frame updates it runs.
using System;
using System.Collections.Generic;

internal struct hkVdbPlaybackHandler { }
internal struct hkVdbFrameTable { }
internal struct hkVdbFrame { internal uint m_flags; }

internal struct hkVdbPlaybackInfo { internal int m_state; internal int m_direction; internal uint m_flags; internal long m_frame; }

internal unsafe struct hkVdbPlaybackCmd
{
    internal enum Kind { InfoUpdated, Save }
    internal Kind m_kind;
    internal hkVdbPlaybackInfo m_previous, m_target;
    internal bool m_frameEnded;
    internal hkVdbConnection* m_connection;
    internal int m_saveAction;
    internal long m_startFrame, m_endFrame;
}

internal unsafe delegate void hkVdbPlaybackSlot(void* subscriber, hkVdbPlaybackCmd* cmd);

internal sealed class hkVdbPlaybackHandlerStandIn : hkStandIn
{
    internal readonly hkStandInSignal<hkVdbPlaybackSlot> m_cmd = new hkStandInSignal<hkVdbPlaybackSlot>();
    internal hkVdbPlaybackInfo m_info;
    internal readonly List<long> m_fullUpdates = new List<long>();
}

internal sealed class hkVdbFrameTableStandIn : hkStandIn
{
    internal readonly Dictionary<long, IntPtr> m_frames = new Dictionary<long, IntPtr>();
}

internal sealed unsafe partial class hkVdbClientStandIn
{
    internal readonly IntPtr m_playbackHandler = (IntPtr)Module1.NewStandIn<hkVdbPlaybackHandler>(new hkVdbPlaybackHandlerStandIn());
    internal readonly IntPtr m_frameTable = (IntPtr)Module1.NewStandIn<hkVdbFrameTable>(new hkVdbFrameTableStandIn());
}

internal unsafe partial class Module1
{
    /// <summary>
    /// The client's playback handler, with a reference to it and one to the client for the caller.
    /// </summary>
    internal static hkVdbPlaybackHandler* CreatePlaybackHandler(hkVdbClient* client)
    {
        AddReference(client);
        return AddReference((hkVdbPlaybackHandler*)ClientStandIn(client).m_playbackHandler);
    }

    internal static hkVdbPlaybackHandler* hkVdbClient_getPlaybackHandler(hkVdbClient* client) => AddReference((hkVdbPlaybackHandler*)ClientStandIn(client).m_playbackHandler);
    internal static hkVdbPlaybackHandlerStandIn PlaybackStandIn(hkVdbPlaybackHandler* h) => StandIn<hkVdbPlaybackHandlerStandIn>(h);
    internal static hkStandInSignal<hkVdbPlaybackSlot> hkVdbPlaybackHandler_cmd(hkVdbPlaybackHandler* h) => PlaybackStandIn(h).m_cmd;
    internal static long hkVdbPlaybackHandler_getCurrentFrame(hkVdbPlaybackHandler* h) => PlaybackStandIn(h).m_info.m_frame;
    internal static void hkVdbPlaybackHandler_setCurrentFrame(hkVdbPlaybackHandler* h, long frame) => PlaybackStandIn(h).m_info.m_frame = frame;
    internal static void hkVdbPlaybackHandler_fullFrameUpdate(hkVdbPlaybackHandler* h, long frame) => PlaybackStandIn(h).m_fullUpdates.Add(frame);

    internal static hkVdbFrameTable* GetFrameTable(hkVdbClient* client) => (hkVdbFrameTable*)ClientStandIn(client).m_frameTable;

    /// <summary>Null when the table holds no such frame.</summary>
    internal static hkVdbFrame* GetFrameAt(hkVdbFrameTable* table, long frame)
    {
        IntPtr p;
        return StandIn<hkVdbFrameTableStandIn>(table).m_frames.TryGetValue(frame, out p) ? (hkVdbFrame*)p : null;
    }

    internal static uint GetFrameFlags(hkVdbFrame* frame) => frame->m_flags;
}

internal static unsafe partial class hkVdbFeed
{
    /// <summary>A frame received, with its flags (nonzero when it arrived incomplete).</summary>
    internal static void Frame(hkVdbClient* client, long frame, uint flags)
    {
        var table = Module1.StandIn<hkVdbFrameTableStandIn>((void*)Module1.ClientStandIn(client).m_frameTable);
        Queue(client, () =>
        {
            var f = (hkVdbFrame*)Module1.AllocateNative((ulong)sizeof(hkVdbFrame));
            f->m_flags = flags;
            table.m_frames[frame] = (IntPtr)f;
        });
    }

    /// <summary>The playback moves to the target; subscribers see the state before and after.</summary>
    internal static void PlaybackChanged(hkVdbClient* client, int state, int direction, uint flags, long frame, bool frameEnded)
    {
        var h = (hkVdbPlaybackHandler*)Module1.ClientStandIn(client).m_playbackHandler;
        Queue(client, () =>
        {
            var p = Module1.PlaybackStandIn(h);
            var cmd = new hkVdbPlaybackCmd { m_kind = hkVdbPlaybackCmd.Kind.InfoUpdated, m_previous = p.m_info, m_frameEnded = frameEnded,
                m_target = new hkVdbPlaybackInfo { m_state = state, m_direction = direction, m_flags = flags, m_frame = frame } };
            p.m_info = cmd.m_target;
            var c = &cmd;
            p.m_cmd.Fire((s, slot) => slot((void*)s, c));
        });
    }

    /// <summary>A request to save a frame range of the client's application connection.</summary>
    internal static void PlaybackSave(hkVdbClient* client, int action, long startFrame, long endFrame)
    {
        var h = (hkVdbPlaybackHandler*)Module1.ClientStandIn(client).m_playbackHandler;
        Queue(client, () =>
        {
            var cmd = new hkVdbPlaybackCmd { m_kind = hkVdbPlaybackCmd.Kind.Save, m_saveAction = action, m_startFrame = startFrame, m_endFrame = endFrame,
                m_connection = Module1.GetFirstConnection(client, hkVdbConnectionUse.Enum.APPLICATION) };
            var c = &cmd;
            Module1.hkVdbPlaybackHandler_cmd(h).Fire((s, slot) => slot((void*)s, c));
        });
    }
}
