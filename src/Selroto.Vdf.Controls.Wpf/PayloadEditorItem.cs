/*
 * Gathers the validation errors that bindings inside this control raise through the bubbling
 * Validation.Error event and exposes them as IsValid and a text summary. Each Added or Removed
 * error updates the ValidationErrors collection, and every change to that collection recomputes
 * both dependency properties. Visibility follows the data context's Visible property.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Selroto.Vdf.Controls.Wpf
{
    public class PayloadEditorItem : HeaderedContentControl
    {
        static PayloadEditorItem()
        {
            ValidationErrorSummaryProperty = DependencyProperty.Register(
                "ValidationErrorSummary",
                typeof (string),
                typeof (PayloadEditorItem), new UIPropertyMetadata(string.Empty));
            IsValidProperty = DependencyProperty.Register("IsValid",
                typeof (bool),
                typeof (PayloadEditorItem), 
                new UIPropertyMetadata(true));

            // Makes WPF look up this control's default theme style by the PayloadEditorItem type
            // instead of inheriting the HeaderedContentControl style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof (PayloadEditorItem),
                                                     new FrameworkPropertyMetadata(typeof (PayloadEditorItem)));
        }
        public PayloadEditorItem()
        {
            // The path is resolved against the DataContext, so a false Visible collapses the whole
            // item, header included.
            SetBinding(VisibilityProperty, new Binding("Visible") { Converter = new BooleanToVisibilityConverter() });
            Validation.AddErrorHandler(this, OnValidationError);
            validationErrors.CollectionChanged += ValidationErrorsCollectionChanged;
        }

        public static readonly DependencyProperty ValidationErrorSummaryProperty;
        public static readonly DependencyProperty IsValidProperty;

        public bool IsValid
        {
            get { return (bool)GetValue(IsValidProperty); }
            set
            {
                SetValue(IsValidProperty, value);

            }
        }
        public string ValidationErrorSummary
        {
            get { return (string)GetValue(ValidationErrorSummaryProperty); }
            set
            {
                SetValue(ValidationErrorSummaryProperty, value);
                
            }
        }

        private readonly ObservableCollection<ValidationError> validationErrors
            = new ObservableCollection<ValidationError>();
        public ObservableCollection<ValidationError> ValidationErrors
        {
            get { return validationErrors; }
        }

        private void OnValidationError(object o, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                ValidationErrors.Add(e.Error);
            else
                ValidationErrors.Remove(e.Error);
            // Marking the bubbling event handled stops an enclosing PayloadEditorItem from also
            // recording the same error, so each error is counted only by its nearest item.
            e.Handled = true;
        }

        private void ValidationErrorsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            IsValid = ValidationErrors.IsEmpty();
            // With two errors the summary is their ErrorContent values joined by a newline; with
            // none it becomes an empty string.
            ValidationErrorSummary = string.Join(Environment.NewLine, ValidationErrors.Select(error => error.ErrorContent));
        }
    }
}
