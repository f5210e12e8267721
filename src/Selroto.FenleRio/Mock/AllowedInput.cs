using System;

namespace Selroto.FenleRio.Mock
{
    /// <summary>
    /// Used by the mock server only, not vice versa
    /// </summary>
    [Flags]
    public enum AllowedInput
    {
        /// <summary>
        /// Flags may be combined, e.g. Command | Response = 3.
        /// </summary>
        None = 0,
        Command = 1,
        Response = 2,
    }
}
