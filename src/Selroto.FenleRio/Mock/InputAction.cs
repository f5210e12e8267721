namespace Selroto.FenleRio.Mock
{
    /// <summary>
    /// If using InputAction objects, this class needs to be inherited and used
    /// </summary>
    public class InputAction
    {
        /// <summary>
        /// The default returns an empty string, so a Response match sends only the command id.
        /// </summary>
        public virtual string HandleInput(VizMock mock, AllowedInput inputType, string matchingRule, string input)
        {
            return string.Empty;
        }
    }
}
