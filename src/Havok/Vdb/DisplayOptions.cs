namespace Havok.Vdb
{
    /// <summary>
    /// The display options a server sets for its world, copied from the native options.
    /// </summary>
    public sealed class DisplayOptions
    {
        /// <summary>
        /// The world's up axis.
        /// </summary>
        public Vector Up
        {
            get { return _Up; }
        }

        internal Vector _Up;
    }

    /// <summary>
    /// Carries the options the server has just set.
    /// </summary>
    public sealed class DisplayOptionsSetEventArgs
    {
        public DisplayOptions DisplayOptions
        {
            get { return _DisplayOptions; }
        }

        internal DisplayOptions _DisplayOptions;
    }

    public delegate void DisplayOptionsSetEventHandler(DisplayHandler sender, DisplayOptionsSetEventArgs args);

    public delegate void CameraEventHandler(DisplayHandler sender, CameraEventArgs args);
}
