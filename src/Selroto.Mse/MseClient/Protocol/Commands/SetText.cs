namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Commands wrapping the MSE set text command
    /// </summary>
    public class SetText : PathCommand
    {
        /// <summary>
        /// Constructs a MSE set text command wrapper
        /// </summary>
        /// <param name="path">Path of item to set text in</param>
        /// <param name="value">New text</param>
        public SetText(string path, string value)
            : base(path)
        {
            this.Value = value;
        }

        public string Value { get; private set; }

        /// <summary>
        /// Converts the Peptalk command to a PlainTalkMessage
        /// </summary>
        /// <returns>Returns a plain talk message, ready to send to MSE</returns>
        public override PlainTalkMessage ToPepTalk()
        {
            // The path comes after the word "text", not directly after the command word.
            return new PlainTalkMessage(CommandId, "set", "text", Path, Value);
        }
    }
}
