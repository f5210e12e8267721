/*
 * Represents one named field read from a Viz-namespaced XML element and written back as a payload
 * element. The constructor and ApplyPayload both route the value through the Value setter, which
 * raises PropertyChanged and then FieldValueChanged only when the value differs. Subclasses can
 * override GetFieldValue to change what Value returns, and AddPayload or ApplyPayload to change
 * the XML shape.
 */
using System;
using System.ComponentModel;
using System.Xml.Linq;
using Selroto.Vdf.Serializing;

namespace Selroto.Data.Vdf
{
    public class BaseField : INotifyPropertyChanged
    {
        public event EventHandler<FieldValueChangedEventArgs> FieldValueChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; set; }
        public string Description { get; set; }
        public string Type { get; set; }
        private object value;
        public object Value
        {
            get { return GetFieldValue(); }
            set
            {
                // Compares against the getter, so an overridden GetFieldValue decides what counts
                // as the current value; both operands are object, so this is a reference
                // comparison.
                if (value != this.Value)
                {
                    this.value = value;
                    NotifyPropertyChanged("Value");
                    NotifyFieldValueChanged();
                }
            }
        }

        public BaseField(XElement element)
        {
            // A missing name, type or description attribute becomes an empty string rather than
            // null.
            Name = element.Attribute("name") != null ? element.Attribute("name").Value : string.Empty;
            Type = element.Attribute("type") != null ? element.Attribute("type").Value : string.Empty;
            Description = element.Attribute("description") != null ? element.Attribute("description").Value : string.Empty;

            if (element.Element(VdfConstants.VizNs + "value") != null)
            {
                // Goes through the setter, so events fire, though no handlers can be attached yet
                // during construction.
                Value = element.Element(VdfConstants.VizNs + "value").Value;
            }
        }

        public virtual void AddPayload(XElement parent)
        {
            parent.Add(new XElement(VdfConstants.VizNs + "field"
                    , new XAttribute("name", Name)
                    , new XElement(VdfConstants.VizNs + "value", Value)));
        }

        public virtual void ApplyPayload(XElement payloadFieldElement)
        {
            // Without a value child the current value is kept, not cleared.
            if (payloadFieldElement.Element(VdfConstants.VizNs + "value") != null)
            {
                Value = payloadFieldElement.Element(VdfConstants.VizNs + "value").Value;
            }
        }

        protected void NotifyFieldValueChanged()
        {
            if (FieldValueChanged != null)
            {
                FieldValueChanged(this, new FieldValueChangedEventArgs());
            }
        }

        protected virtual object GetFieldValue()
        {
            return value;
        }

        protected void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
