/*
 * Holds VDF fields as named text values in an observable list and reports every value change as
 * one FieldValueChanged call with name and value. The binding attributes map a field to its name
 * and to the text under a value sub-path, and map the payload's children to Fields. Fields are
 * subscribed to as they are added and unsubscribed as they are removed.
 */
using Selroto.Mse.MseClient.XmlBindings;
using Selroto.Collections;
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace Selroto.Mse.Vdf
{
/// <summary>
/// Represents a VDF field with a name and a value
/// </summary>
public class MseField : NotifyPropertyChangedBase
{
    private string name;
    private string textValue;

    [BindName]
    public string Name
    {
        get { return name; }
        set { Set(ref name, value); }
    }

    [BindText(SubPath="value")]
    public string TextValue
    {
        get { return textValue; }
        set { Set(ref textValue, value); }
    }

}

/// <summary>
/// Represents a VDF payload containing any number of fields
/// </summary>
public class MsePayload : NotifyPropertyChangedBase
{
    public MsePayload()
    {
        Fields = new ObservableCollection<MseField>();
        Fields.CollectionChanged += Fields_CollectionChanged;
    }

    /// <summary>
    /// Event that's fired every time a field value changes
    /// </summary>
    public event FieldValueChangedEventHandler FieldValueChanged;

    [BindChildren]
    public ObservableCollection<MseField> Fields { get; set; }

    /// <summary>
    /// Reads give an empty string for a missing name, so a missing field and an empty one read
    /// alike. Writes to an absent name add a field, reported through the Add branch; writes to an
    /// existing one update it, reported through that field's PropertyChanged.
    /// </summary>
    public string this[string name]
    {
        get
        {
            MseField field = FindField(name);
            if (field != null)
            {
                return field.TextValue;
            }
            return String.Empty;
        }
        set
        {
            MseField field = FindField(name);

            if (field == null)
            {
                Fields.Add(new MseField{Name = name, TextValue = value});
            }
            else
            {
                field.TextValue = value;
            }
        }
    }

    public MseField FindField(string name)
    {
        // Only the first field with the name is found; string == compares ordinally and
        // case-sensitively.
        return Fields.FirstOrDefault(f => f.Name == name);
    }

    #region Private routines
    private void Fields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        switch (e.Action)
        {
            // Added fields are subscribed and then fall through to Replace so their initial values
            // are reported too.
            case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                foreach (object newItem in e.NewItems)
                {
                    ((MseField)newItem).PropertyChanged += Field_PropertyChanged;
                }
                goto case System.Collections.Specialized.NotifyCollectionChangedAction.Replace;
            case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                foreach (MseField field in e.NewItems)
                {
                    FireFieldValueChanged(field.Name, field.TextValue);
                }
                break;

            // Removal is reported as the field's name with an empty value.
            case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                foreach (MseField field in e.OldItems)
                {
                    field.PropertyChanged -= Field_PropertyChanged;
                    FireFieldValueChanged(field.Name, String.Empty);
                }
                break;

            // Other actions, including Reset, raise no notification.
            default:
                break;
        }
    }

    /// <summary>
    /// Any property change of a field, a rename included, reports its current name and value.
    /// </summary>
    void Field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        MseField field = (MseField)sender;
        FireFieldValueChanged(field.Name, field.TextValue);
    }

    private void FireFieldValueChanged(string name, string newValue)
    {
        if (FieldValueChanged != null)
        {
            FieldValueChanged(name, newValue);
        }
    }
    #endregion
}
}
