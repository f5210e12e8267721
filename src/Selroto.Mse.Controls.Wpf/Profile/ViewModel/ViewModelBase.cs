/*
 * A generic base for view models that wraps a model implementing INotifyPropertyChanged and
 * re-raises each of the model's property change notifications as its own PropertyChanged event, so
 * views bound to the view model refresh. It also carries an IsInEditMode flag as a WPF dependency
 * property, which InvokeEditMode sets later through the dispatcher.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Selroto.Collections;

namespace Selroto.Mse.Controls.Wpf.Profile.ViewModel
{
    /// <summary>
    /// Base class for all ViewModels.
    /// </summary>
    public class ViewModelBase<T> : DependencyObject, INotifyPropertyChanged, IViewModel<T> where T : INotifyPropertyChanged
    {
        /// <summary>
        /// Registered once per closed generic type and defaults to false, so a view model starts
        /// out of edit mode.
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register(
                "IsInEditMode",
                typeof(bool),
                typeof(ViewModelBase<T>),
                new UIPropertyMetadata(false));

        private T model;

        public event PropertyChangedEventHandler PropertyChanged;

        public bool IsInEditMode
        {
            get
            {
                return (bool)this.GetValue(IsInEditModeProperty);
            }
            set
            {
                this.SetValue(IsInEditModeProperty, value);
            }
        }

        /// <summary>
        /// Access to the model.
        /// </summary>
        public T Model
        {
            get
            {
                return this.model;
            }
            protected set
            {
                this.model = value;
                // Subscribes to the new model so its changes flow through ModelPropertyChanged; a
                // null value throws here.
                this.model.PropertyChanged += this.ModelPropertyChanged;
            }
        }

        internal void InvokeEditMode()
        {
            // Queued at Render priority on the current thread's dispatcher instead of set at once,
            // so pending work of higher priority, such as data binding, runs first.
            Dispatcher.CurrentDispatcher.BeginInvoke(
                DispatcherPriority.Render,
                new System.Action(() => { this.IsInEditMode = true; }));
        }

        /// <summary>
        /// Call this to propagate the changed event such that the view will be updated.
        /// </summary>
        /// <param name="propertyName">the property that has changed.</param>
        protected void FirePropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private void ModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Forwards the model's property name unchanged, so a view bound to that name on this
            // view model updates.
            this.FirePropertyChanged(e.PropertyName);
        }
    }
}
