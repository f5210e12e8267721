using System.Windows;

namespace Selroto.UI.Styles.Behaviors
{
    /// <summary>
    /// Base of the attached behaviors: one instance of <typeparamref name="TSelf"/> per owner
    /// element, kept in a private attached property. The instance attaches when its owner is loaded
    /// (the visual tree around the owner exists only then) and detaches when the owner unloads, so
    /// an owner that is loaded again is attached again.
    /// </summary>
    /// <typeparam name="TSelf">The behavior type deriving from this base.</typeparam>
    public abstract class BehaviorBase<TSelf> where TSelf : BehaviorBase<TSelf>, new()
    {
        static readonly DependencyProperty InstanceProperty = DependencyProperty.RegisterAttached(
            "Instance",
            typeof(TSelf),
            typeof(BehaviorBase<TSelf>),
            new PropertyMetadata(null));

        bool isAttached;

        /// <summary>
        /// The element the behavior is attached to.
        /// </summary>
        public FrameworkElement Owner { get; private set; }

        /// <summary>
        /// Property-changed handler for bool switches: true attaches, anything else detaches.
        /// </summary>
        protected static void AttachDetachBoolHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is bool && (bool)e.NewValue)
                GetOrAttach(d as FrameworkElement);
            else
                Detach(d as FrameworkElement);
        }

        /// <summary>
        /// Property-changed handler for values: a non-null value attaches, null detaches.
        /// </summary>
        protected static void AttachDetachHandler(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue != null)
                GetOrAttach(d as FrameworkElement);
            else
                Detach(d as FrameworkElement);
        }

        /// <summary>
        /// The behavior instance of the element, or null when none is attached.
        /// </summary>
        public static TSelf GetInstance(DependencyObject d)
        {
            return d == null ? null : (TSelf)d.GetValue(InstanceProperty);
        }

        /// <summary>
        /// Returns the instance of the owner, creating it first when there is none. Null for a
        /// null owner (the property was set on something that is not a FrameworkElement).
        /// </summary>
        protected static TSelf GetOrAttach(FrameworkElement owner)
        {
            if (owner == null)
                return null;

            var instance = GetInstance(owner);
            if (instance == null)
            {
                instance = new TSelf { Owner = owner };
                owner.SetValue(InstanceProperty, instance);
                owner.Loaded += instance.Owner_Loaded;
                owner.Unloaded += instance.Owner_Unloaded;
                if (owner.IsLoaded)
                    instance.Activate();
            }
            return instance;
        }

        /// <summary>
        /// Detaches and drops the instance of the owner, if any.
        /// </summary>
        protected static void Detach(FrameworkElement owner)
        {
            var instance = GetInstance(owner);
            if (instance == null)
                return;

            owner.Loaded -= instance.Owner_Loaded;
            owner.Unloaded -= instance.Owner_Unloaded;
            instance.Deactivate();
            owner.ClearValue(InstanceProperty);
        }

        /// <summary>
        /// Called when the behavior attaches to its loaded owner: hook events here.
        /// </summary>
        protected virtual void OnAttach()
        {
        }

        /// <summary>
        /// Called when the behavior detaches: unhook what <see cref="OnAttach"/> hooked.
        /// </summary>
        protected virtual void OnDetach()
        {
        }

        /// <summary>
        /// Called right after <see cref="OnAttach"/>, once the owner is loaded.
        /// </summary>
        protected virtual void OnActivate()
        {
        }

        void Activate()
        {
            if (isAttached)
                return;
            isAttached = true;
            OnAttach();
            OnActivate();
        }

        void Deactivate()
        {
            if (!isAttached)
                return;
            isAttached = false;
            OnDetach();
        }

        void Owner_Loaded(object sender, RoutedEventArgs e)
        {
            Activate();
        }

        void Owner_Unloaded(object sender, RoutedEventArgs e)
        {
            Deactivate();
        }
    }
}
