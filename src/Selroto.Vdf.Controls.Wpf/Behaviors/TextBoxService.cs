using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Selroto.Vdf.Controls.Wpf.Behaviors
{
    /// <summary>
    /// Attached properties that choose when a text box writes its text back to the source.
    /// DefaultUpdateSourceTrigger is inherited down the tree, so a style or container can set it
    /// for every text box below; UpdateSourceTrigger on a text box rebinds its Text with that
    /// trigger.
    /// </summary>
    public class TextBoxService
    {
        public static readonly DependencyProperty DefaultUpdateSourceTriggerProperty =
            DependencyProperty.RegisterAttached("DefaultUpdateSourceTrigger", typeof(UpdateSourceTrigger), typeof(TextBoxService),
                new FrameworkPropertyMetadata(UpdateSourceTrigger.PropertyChanged, FrameworkPropertyMetadataOptions.Inherits));

        public static readonly DependencyProperty UpdateSourceTriggerProperty =
            DependencyProperty.RegisterAttached("UpdateSourceTrigger", typeof(UpdateSourceTrigger), typeof(TextBoxService),
                new PropertyMetadata(UpdateSourceTrigger.Default, OnUpdateSourceTriggerChanged));

        /// <summary>
        /// Only a Text binding of type <see cref="Binding"/> is rebound; one that already has the
        /// trigger is left as it is.
        /// </summary>
        private static void OnUpdateSourceTriggerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var textBox = d as TextBox;
            if (textBox == null)
                return;

            var binding = BindingOperations.GetBinding(textBox, TextBox.TextProperty);
            var trigger = (UpdateSourceTrigger)e.NewValue;
            if (binding == null || binding.UpdateSourceTrigger == trigger)
                return;

            var newBinding = new Binding
            {
                Path = binding.Path,
                Mode = binding.Mode,
                Converter = binding.Converter,
                ConverterParameter = binding.ConverterParameter,
                ConverterCulture = binding.ConverterCulture,
                ValidatesOnDataErrors = binding.ValidatesOnDataErrors,
                ValidatesOnExceptions = binding.ValidatesOnExceptions,
                NotifyOnValidationError = binding.NotifyOnValidationError,
                UpdateSourceTrigger = trigger
            };
            if (binding.Source != null)
                newBinding.Source = binding.Source;
            else if (binding.RelativeSource != null)
                newBinding.RelativeSource = binding.RelativeSource;
            else if (binding.ElementName != null)
                newBinding.ElementName = binding.ElementName;
            textBox.SetBinding(TextBox.TextProperty, newBinding);
        }
    }
}
