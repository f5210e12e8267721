/*
 * Wraps the XML-serialized error model, which nests further errors, behind typed properties and a
 * list of child wrappers. Parsing constructors deserialize the model and then wrap each nested
 * model in a child ErrorReport. Every change to that child list rebuilds the model's errors array
 * from the children's models, so Model stays ready for ToXml. The simple properties read and write
 * the model directly, so they need Model to be set first.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Selroto.XmlWrappers.XmlModels.ErrorReport;

namespace Selroto.XmlWrappers
{
    [Obsolete("This class is obsolete, please use class ErrorDocument instead")]
    public class ErrorReport
    {
        public ErrorReport(string xmlSource) : this()
        {
            if (String.IsNullOrEmpty(xmlSource))
                return;
            
            // Normalization is on, and with XmlResolver null no external resources are loaded
            // while reading.
            var reader = new XmlTextReader(new StringReader(xmlSource))
            {
                WhitespaceHandling = WhitespaceHandling.Significant,
                Normalization = true,
                XmlResolver = null
            };
            var serializer = new XmlSerializer(typeof(error));
            Model = serializer.Deserialize(reader) as error;
            GetErrorsFromModel(Model.errors);
        }

        #region "    Fields    "

        private ObservableCollection<ErrorReport> errorsCollection = new ObservableCollection<ErrorReport>();

        #endregion // Fields

        #region "    Constructor    "

        public ErrorReport(XmlReader xmlReader)
            : this()
        {
            if (xmlReader == null)
                throw new ArgumentNullException("xmlReader");
            var serializer = new XmlSerializer(typeof(error));
            Model = serializer.Deserialize(xmlReader) as error;
            GetErrorsFromModel(Model.errors);
        }

        public ErrorReport(string errorType, string errorCode, string description)
            : this()
        {
            // A fresh, empty model is created before the setters below, since each of them writes
            // straight into Model.
            Model = new error();

            Type = errorType;
            Code = errorCode;
            Description = description;
        }

        private ErrorReport()
        {
            // The handler is hooked up before any constructor fills the list, so every Add or
            // Clear in GetErrorsFromModel is mirrored into Model.errors.
            errorsCollection.CollectionChanged += ErrorsCollectionChanged;
        }

        private ErrorReport(error model)
            : this()
        {
            Model = model;
            GetErrorsFromModel(Model.errors);
        }

        #endregion // Constructor

        #region "    Properties    "

        public String Type
        {
            get { return Model.type; }
            set { Model.type = value; }
        }

        public String Code
        {
            get { return Model.code; }
            set { Model.code = value; }
        }

        public String Description
        {
            get { return Model.description; }
            set { Model.description = value; }
        }

        public String ExtendedDescription
        {
            get { return Model.longdescription; }
            set { Model.longdescription = value; }
        }

        public ErrorLocation Location
        {
            // A new ErrorLocation is built on each read, so changes made to the returned object
            // only reach the model when it is assigned back through the setter.
            get
            {
                if (Model == null || Model.location == null)
                    return null;

                return new ErrorLocation(Model.location);
            }
            set
            {
                if (Model == null)
                    Model = new error();

                if (Model.location == null)
                    Model.location = new errorLocation();

                Model.location.file = value.Location;
                Model.location.line = value.Line.ToString();
                Model.location.column = value.Column.ToString();
            }
        }

        public String StackTrace
        {
            get { return Model.stacktrace; }
            set { Model.stacktrace = value; }
        }

        public IList<ErrorReport> Errors
        {
            get { return errorsCollection; }
        }

        /// <summary>
        /// The wrapped model
        /// </summary>
        public error Model { get; private set; }
        
        #endregion // Properties

        #region "    Method(s)    "

        /// <summary>
        /// Returns true only when the text is non-empty and parses into an ErrorReport without any
        /// exception; every failure is reported as false.
        /// </summary>
        public static bool IsErrorReport(string xml)
        {
            try
            {
                if (String.IsNullOrEmpty(xml))
                    return false;
                
                new ErrorReport(xml);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public string ToXml()
        {
            var model = Model != null ? Model : new error();

            var mStream = new MemoryStream();
            var encoding = new UTF8Encoding(false); // NB: We must force the encoding to be non-BOM, else the StreamReader inside the XmlSerializer will generate XML that can not be deserialized.
            var writer = new StreamWriter(mStream, encoding);
            var serializer = new XmlSerializer(typeof(error));
            serializer.Serialize(writer, model);

            // GetBuffer returns the whole backing array, which can be longer than the written
            // data, so only Length bytes are decoded.
            return encoding.GetString(mStream.GetBuffer(), 0, (int)mStream.Length);
        }


        private void GetErrorsFromModel(IEnumerable<error> errors)
        {
            // Clear fires the change handler and sets Model.errors to an empty array, but the loop
            // below still walks the array passed in, whose reference was taken earlier. Example:
            // with two nested models, Model.errors goes to [] then [a] then [a, b] as each wrapper
            // is added.
            Errors.Clear();
            if (errors == null)
                return;
            
            foreach (error sub in errors)
                Errors.Add(new ErrorReport(sub));
        }

        private void SetErrorsToModel(error model)
        {
            // Each child's own Model reference is copied, so later edits to a child's properties
            // show up in this model without another rebuild.
            var errorsArray = new error[Errors.Count];
            for (int i = 0; i < Errors.Count; i++)
            {
                errorsArray[i] = Errors[i].Model;
            }
            model.errors = errorsArray;
        }
        
        #endregion // Method(s)

        #region "    Event Handlers    "

        private void ErrorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SetErrorsToModel(Model);
        }

        #endregion // Event Handlers
    }
}
