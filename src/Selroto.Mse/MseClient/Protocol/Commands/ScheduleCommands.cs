/*
 * Holds the schedule command words as string constants, so callers pass one fixed spelling instead
 * of literals.
 */
namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Schedule commands supported by MSE
    /// </summary>
    public class ScheduleCommands
    {
        public const string Take = "take";
        public const string Out = "out";
        public const string Cut = "cut";
        public const string Read = "read";
        public const string ClearRead = "clear_read";
        public const string Prepare = "prepare";
        public const string Cue = "cue";
        /// <summary>
        /// The member name differs from its wire word: CueB2B goes out as cue_append.
        /// </summary>
        public const string CueB2B = "cue_append";
        public const string Pause = "pause";
        public const string Continue = "continue";
        public const string Update = "update";
        public const string Stop = "stop";
    }
}
