/*
 * Declares the shared enums and the event delegate signatures used by the handler and client
 * types. Except ConnectionHandler, each delegate takes its sender as the first parameter and an
 * arguments object as the second, so subscribers get the concrete sender type without casting.
 */
using System.IO;

namespace Havok.Vdb
{
    /// <summary>
    /// No explicit values are given, so C# numbers these Added=0, Updated=1, Removed=2; reordering
    /// them changes those numbers.
    /// </summary>
    public enum GeometryEvent
    {
        Added,
        Updated,
        Removed,
    };

    public delegate void GeometryCmdReceivedHandler(DisplayHandler sender, GeometryCmdReceivedArgs args);
    public delegate void MemStatsReceivedEventHandler(StatsHandler sender, MemStatsReceivedEventArgs args);
    public delegate void FrameStatsReceivedEventHandler(StatsHandler sender, FrameStatsReceivedEventArgs args);
    public delegate void PerfStatsReceivedEventHandler(StatsHandler sender, PerfStatsReceivedEventArgs args);

    /// <summary>
    /// None is 0, so it is also the value of any field of this type that was never assigned.
    /// </summary>
    public enum ConnectionType
    {
        None,
        File,
        Network,
    };

    /// <summary>
    /// NotStarted is 0 and is the default value.
    /// </summary>
    public enum FrameState
    {
        NotStarted,
        Started,
        Completed,
    };

    /// <summary>
    /// Unlike the other delegates, this one passes only the sender and no arguments object.
    /// </summary>
    public delegate void ConnectionHandler(Client sender);
    public delegate void SetupHandlerEventHandler(SetupHandler sender, SetupHandlerEventArgs args);
    public delegate void TextCmdReceivedHandler(TextHandler sender, TextCmdReceivedArgs args);
    public delegate void CustomCmdReceivedHandler(CustomHandler sender, CustomCmdReceivedArgs args);
    public delegate void StepCompletedHandler(Client sender, StepCompletedEventArgs args);
    public delegate void FileCmdReceivedHandler(FileHandler sender, FileCmdReceivedArgs args);
    public delegate void PlaybackCmdReceivedHandler(PlaybackHandler sender, PlaybackCmdReceivedArgs args);

}
