namespace Selroto.Web.Wcf
{
    /// <summary>
    /// Configuration names from system.serviceModel/extensions/behaviorExtensions
    /// </summary>
    static class HeaderConfigurationNames
    {
        /// <summary>
        /// Element name of the header collection.
        /// </summary>
        public const string HeaderCollection = "httpHeaders";
        /// <summary>
        /// Element name for a single header
        /// </summary>
        public const string HeaderEntry = "header";
    }
}
