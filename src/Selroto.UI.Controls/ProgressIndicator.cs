using System;
using System.Windows;
using System.Windows.Controls;

namespace Selroto.UI.Controls
{
    /// <summary>
    ///   Displays text to the user in the native style to indicate how far along a process is towards completion.
    /// </summary>
    public class ProgressIndicator : ProgressBar
    {
        /// <summary>
        /// The key is private, so only this class can set IsComplete, and AffectsRender makes a
        /// change repaint the control.
        /// </summary>
        private static readonly DependencyPropertyKey IsCompleteKey = DependencyProperty.RegisterReadOnly(
            "IsComplete", typeof(bool), typeof(ProgressIndicator),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        ///   Identifies the read-only <see cref="IsComplete"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCompleteProperty = IsCompleteKey.DependencyProperty;

        /// <summary>
        ///   Gets a value indicating whether this <see cref="ProgressIndicator"/> is complete.
        /// </summary>
        /// <value> <c>true</c> if the progress indicator has reached 100%;
        /// otherwise, <c>false</c>. </value>
        public bool IsComplete { get { return (bool) GetValue(IsCompleteProperty); } }

        /// <summary>
        /// Without this override, the control would use the plain ProgressBar template instead of
        /// its own default style.
        /// </summary>
        static ProgressIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ProgressIndicator),
                                                     new FrameworkPropertyMetadata(
                                                         typeof(ProgressIndicator)));
        }

        /// <summary>
        /// Expert users: In the event you are deriving from this class and overriding this method,
        /// remember to call base.OnValueChanged(oldValue, newValue) first so the internal property 
        /// state is in it's correct state.
        /// </summary>
        /// <param name="newValue">new value</param>
        /// <param name="oldValue">old value</param>
        protected override void OnValueChanged(double oldValue, double newValue)
        {
            // Base runs first so Value already holds the new value when completion is checked
            // below.
            base.OnValueChanged(oldValue, newValue);
            OnPropertyChanged();
        }

        /// <summary>
        ///   Called when the value property changes
        /// </summary>
        private void OnPropertyChanged()
        {
            // Compares with a 0.001 tolerance rather than equality, so a value a rounding error
            // short of Maximum still counts as complete. For example, with Maximum 100, 99.9995 is
            // complete and 99.99 is not.
            bool hasReachedEnd = Math.Abs(Value - Maximum) < 0.001;
            SetValue(IsCompleteKey, hasReachedEnd);
        }
    }
}
