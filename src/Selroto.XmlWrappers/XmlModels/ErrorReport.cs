using System.Xml.Serialization;

namespace Selroto.XmlWrappers.XmlModels.ErrorReport
{
    /// <summary>
    /// XML model of an error report, with nested errors. Wrapped by
    /// <see cref="Selroto.XmlWrappers.ErrorReport"/>.
    /// </summary>
    [XmlRoot("error")]
    public class error
    {
        public string type;

        public string code;

        public string description;

        public string longdescription;

        public errorLocation location;

        public string stacktrace;

        [XmlArrayItem("error", IsNullable = false)]
        public error[] errors;
    }

    /// <summary>
    /// Where an error occurred; line and column are text.
    /// </summary>
    public class errorLocation
    {
        public string file;

        public string line;

        public string column;
    }
}
