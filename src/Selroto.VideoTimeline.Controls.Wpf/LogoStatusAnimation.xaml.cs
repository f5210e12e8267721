namespace Selroto.VideoTimeline.Controls.Wpf
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Animation;

    /// <summary>
    /// Interaction logic for LogoStatusAnimation.xaml
    /// </summary>
    public partial class LogoStatusAnimation : UserControl
    {
        /// <summary>
        ///  Registration of the dependency property
        /// </summary>
        public static readonly DependencyProperty ShowStatusAnimationProperty = DependencyProperty.Register(
            "ShowStatusAnimation",
            typeof(Boolean),
            typeof(LogoStatusAnimation),
            new UIPropertyMetadata(false, ShowStatusAnimationChanged));

        /// <summary>
        /// Initializes an istance of LogoStatusAnimation
        /// </summary>
        public LogoStatusAnimation()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// The ShowStatusAnimation property indicates if the StatusAnimation should be visible.
        /// Changes the visibility with a custom fading animation.
        /// </summary>
        public bool ShowStatusAnimation
        {
            get { return (bool)this.GetValue(ShowStatusAnimationProperty); }
            set { this.SetValue(ShowStatusAnimationProperty, value); }
        }

        /// <summary>
        /// Called when the ShowStatusAnimations property has a value change
        /// If the value is true, start the fading animation so the StatusAnimation is visible.
        /// The animations restarts the storyboard in order to have the correct opacity.
        /// </summary>
        /// <param name="d">DependencyObject with the changed property.</param>
        /// <param name="e">DependencyProperty with the changed event.</param>
        private static void ShowStatusAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The callback is static, so the cast yields null for any other type and the change is
            // then ignored.
            LogoStatusAnimation current = d as LogoStatusAnimation;
            if (current != null)
            {
                // This runs only when the value actually changes, so setting the same value twice
                // starts no new fade. The default false raises no call; the logo starts hidden
                // because LayoutRoot has opacity 0.
                if ((bool)e.NewValue)
                {
                    // FindResource throws if the key is absent, so these keys must match the XAML
                    // resources.
                    Storyboard fadeout = (Storyboard)current.FindResource("FadeOutStoryboard");
                    fadeout.SkipToFill(current);
                    fadeout.Stop(current);

                    Storyboard statusFadein = (Storyboard)current.FindResource("FadeInStoryboard");
                    // Passing the control lets the storyboard find LayoutRoot by name. Neither
                    // fade sets From, so each starts at the current opacity.
                    statusFadein.Begin(current);
                }
                else
                {
                    Storyboard statusFadein = (Storyboard)current.FindResource("FadeInStoryboard");
                    statusFadein.SkipToFill(current);
                    statusFadein.Stop(current);

                    Storyboard fadeout = (Storyboard)current.FindResource("FadeOutStoryboard");
                    fadeout.Begin(current);
                }
            }
        }
    }
}
