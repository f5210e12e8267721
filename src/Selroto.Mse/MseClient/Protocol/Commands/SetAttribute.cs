namespace Selroto.Mse.MseClient.Protocol.Commands
{
    /// <summary>
    /// Encapsulates the MSE set attribute command
    /// </summary>
    public class SetAttribute : PathCommand
    {
        /// <summary>
        /// Creates the Peptalk command
        /// </summary>
        /// <param name="path">Path of item to set attribute in</param>
        /// <param name="key">Key in attribute</param>
        /// <param name="value">New value</param>
        public SetAttribute(string path, string key, string value)
            : base(path)
        {
            this.AttributeName = key;
            this.Value = value;
        }

        public string AttributeName { get; private set; }
        public string Value { get; private set; }

        /// <summary>
        /// Converts the Peptalk command to a PlainTalkMessage
        /// </summary>
        /// <returns>Returns a plain talk message, ready to send to MSE</returns>
        public override PlainTalkMessage ToPepTalk()
        {
            // The path comes after the word "attribute", not directly after the command word.
            return new PlainTalkMessage(CommandId, "set", "attribute", Path, AttributeName, Value);
        }
    }
}
