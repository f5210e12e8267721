using Selroto.FenleRio.Image;
using System;

namespace Selroto.FenleRio
{
    /// <summary>
    /// The current state of the local vizEngine
    /// </summary>
    public enum LocalVizPreviewState
    {
        /// <summary>
        /// Engine has not been started or has stopped.
        /// </summary>
        Stopped,
        /// <summary>
        /// Engine started but not logged in yet.
        /// </summary>
        WaitForLogIn,
        Running,
        Restarting
    }

    /// <summary>
    /// Response message from vizEngine when logging in
    /// </summary>
    public enum LoginResponse
    {
        Success,
        Failed,
        /// <summary>
        /// Login done without credentials being given.
        /// </summary>
        AutoLogin
    }

    /// <summary>
    /// Type of local vizEngine plugin
    /// </summary>
    public enum PluginType
    {
        Geom,
        Function,
        Shader,
        Scene,
        Image
    }
}
