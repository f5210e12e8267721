/*
 * A ComboBox that adds a Click routed event and a command, so it works as a button with a list of
 * choices. Pressing Return, pressing Space while the list is closed, or selecting an item while
 * the list is open raises Click and then runs Command with CommandParameter when it can execute.
 * The template's PART_Button raises Click only. Inside a ToolBar, and without a locally set style,
 * the control takes the toolbar split-button style.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Selroto.UI.Styles;

namespace Selroto.UI.Controls {
    [TemplatePart(Name = "PART_Button", Type = typeof(Button))]
    public class SplitButton : ComboBox, ICommandSource {
        public static readonly RoutedEvent ClickEvent;

        public event RoutedEventHandler Click {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        public static readonly DependencyProperty CommandProperty;

        [Bindable(true), Category("Action"), Localizability(LocalizationCategory.NeverLocalize)]
        public ICommand Command {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public static readonly DependencyProperty CommandParameterProperty;

        [Bindable(true), Category("Action"), Localizability(LocalizationCategory.NeverLocalize)]
        public object CommandParameter {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        public static readonly DependencyProperty CommandTargetProperty;

        [Bindable(true), Category("Action")]
        public IInputElement CommandTarget {
            get { return (IInputElement)GetValue(CommandTargetProperty); }
            set { SetValue(CommandTargetProperty, value); }
        }

        /// <summary>
        /// Registers the bubbling Click event and the three command properties, and sets the
        /// default style key to SplitButton so that the control's own theme style is used rather
        /// than the ComboBox style.
        /// </summary>
        static SplitButton() {
            ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(SplitButton));
            CommandProperty = DependencyProperty.Register("Command", typeof(ICommand), typeof(SplitButton), new FrameworkPropertyMetadata(null));
            CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(SplitButton), new FrameworkPropertyMetadata(null));
            CommandTargetProperty = DependencyProperty.Register("CommandTarget", typeof(IInputElement), typeof(SplitButton), new FrameworkPropertyMetadata(null));
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SplitButton), new FrameworkPropertyMetadata(typeof(SplitButton)));
        }

        private Button partButton;

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            // The template must supply a Button named PART_Button; its Click is hooked here and
            // relayed as this control's Click.
            partButton = (Button)GetTemplateChild("PART_Button");
            partButton.Click += PartButtonOnClick;
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);

            // Only the logical parent is checked, and a Style set locally on the element is kept.
            if (LogicalTreeHelper.GetParent(this) is ToolBar && ReadLocalValue(StyleProperty) == DependencyProperty.UnsetValue) {
                // SplitButtons placed in Toolbars automatically adopt the appropriate style
                SetResourceReference(StyleProperty, ControlStyles.SplitButtonToolbarKey);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e) {
            base.OnKeyDown(e);

            // Select Item with Keyboard:
            if (e.Key == Key.Return) {
                RaiseClickAndCommand();
            }

            if (e.Key == Key.Space && !IsDropDownOpen) {
                RaiseClickAndCommand();
            }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e) {
            base.OnSelectionChanged(e);

            // Selections made before initialization, or while the list is closed, for example from
            // bindings or code, raise nothing.
            if (IsInitialized && IsDropDownOpen) {
                RaiseClickAndCommand();
            }
        }

        private void RaiseClickAndCommand() {
            RaiseClickEvent();
            // Click is raised before the command runs; the command is skipped when it is absent or
            // CanExecute returns false.
            if (Command != null && Command.CanExecute(CommandParameter)) {
                Command.Execute(CommandParameter);
            }
        }

        /// <summary>
        /// Only Click is raised here; Command is not executed from the button part.
        /// </summary>
        private void PartButtonOnClick(object sender, RoutedEventArgs routedEventArgs) {
            RaiseClickEvent();
        }

        private void RaiseClickEvent() {
            var newEventArgs = new RoutedEventArgs(ClickEvent);
            RaiseEvent(newEventArgs);
        }
    }
}
