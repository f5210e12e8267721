using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace Selroto.Controls.Wpf
{
  /// <summary>
  /// Provides a zoom control with a numeric text box and a zoom-in, a zoom-out
  /// and a reset button.
  /// </summary>
  /// <remarks>
  /// <para>
  /// Zooming can be done by incrementing and decrementing using the zoom in and
  /// zoom out buttons or command shortcuts.
  /// The parameter of the command executed is the new zoom in percent.
  /// </para>
  /// <para>
  /// Moving the mouse horizontally in the text box while holding the left mouse
  /// button pressed zooms in and zooms out according to the movement.
  /// Releasing the left mouse button switches back to editing the text field.
  /// </para>
  /// <para>
  /// Any command bound to the zoom control will report its CanExecute method as
  /// returning always <see langword="false"/>.
  /// The commands handed out by this class are meant to be bound to commands
  /// on other elements.
  /// </para>
  /// </remarks>
  [TemplatePart(Name = TemplatePartContent, Type = typeof(NumericTextBox))]
  [TemplatePart(Name = TemplatePartZoomInButton, Type = typeof(ButtonBase))]
  [TemplatePart(Name = TemplatePartZoomOutButton, Type = typeof(ButtonBase))]
  [TemplatePart(Name = TemplatePartResetButton, Type = typeof(ButtonBase))]
  public class ZoomControl : System.Windows.Controls.Control
  {
    #region EVENTS

    ///////////////////////////////////////////////////////////////////////////
    #region Event Zoom Percent Changed

    /// <summary>
    /// Represents the <see cref="ZoomPercentChangedEventHandler"/> that is invoked when
    /// the property <see cref="ZoomControl.ZoomPercent"/> changes.
    /// </summary>
    public static readonly RoutedEvent ZoomPercentChangedEvent =
      EventManager.RegisterRoutedEvent(
        PropertyNameZoomPercent,
        RoutingStrategy.Bubble,
        typeof(ZoomPercentChangedEventHandler),
        typeof(ZoomControl));

    /// <summary>
    /// Adds / removes event listener (methods) for event ZoomPercentChanged.
    /// </summary>
    public event ZoomPercentChangedEventHandler ZoomPercentChanged
    {
      add { AddHandler(ZoomPercentChangedEvent, value); }
      remove { RemoveHandler(ZoomPercentChangedEvent, value); }
    }

    /// <summary>
    /// Event arguments for the event <see cref="ZoomControl.ZoomPercentChangedEvent"/>
    /// of the template control <see cref="ZoomControl"/>.
    /// </summary>
    public class ZoomPercentChangedEventArgs : RoutedEventArgs
    {
      private readonly double oldZoomPercent;
      private readonly double newZoomPercent;

      /// <summary>
      /// Constructs a new argument for event handler <see cref="ZoomControl.ZoomPercentChangedEvent"/>.
      /// </summary>
      /// <param name="oldZoomPercent">The old zoom value.</param>
      /// <param name="newZoomPercent">The new zoom value.</param>
      public ZoomPercentChangedEventArgs(double oldZoomPercent, double newZoomPercent)
        : base()
      {
        this.oldZoomPercent = oldZoomPercent;
        this.newZoomPercent = newZoomPercent;
      }

      /// <summary>
      /// Constructs a new argument for event handler <see cref="ZoomControl.ZoomPercentChangedEvent"/>
      /// and the specified event.
      /// </summary>
      /// <param name="oldZoomPercent">The old zoom value.</param>
      /// <param name="newZoomPercent">The new zoom value.</param>
      /// <param name="routedEvent">The non-null routed event to be raised.</param>
      public ZoomPercentChangedEventArgs(double oldZoomPercent, double newZoomPercent, RoutedEvent routedEvent)
        : base(routedEvent)
      {
        this.oldZoomPercent = oldZoomPercent;
        this.newZoomPercent = newZoomPercent;
      }

      /// <summary>
      /// Constructs a new argument for event handler <see cref="ZoomControl.ZoomPercentChangedEvent"/>
      /// with the specified event source.
      /// </summary>
      /// <param name="oldZoomPercent">The old zoom value.</param>
      /// <param name="newZoomPercent">The new zoom value.</param>
      /// <param name="routedEvent">The new routed event to report.</param>
      /// <param name="source">The new source of the event.</param>
      public ZoomPercentChangedEventArgs(double oldZoomPercent, double newZoomPercent, RoutedEvent routedEvent, object source)
        : base(routedEvent, source)
      {
        this.oldZoomPercent = oldZoomPercent;
        this.newZoomPercent = newZoomPercent;
      }

      /// <summary>
      /// Gets the old zoom value.
      /// </summary>
      public double OldZoomPercent { get { return oldZoomPercent; } }

      /// <summary>
      /// Gets the new zoom value.
      /// </summary>
      public double NewZoomPercent { get { return newZoomPercent; } }
    }

    /// <summary>
    /// Represents the method that will handle the <see cref="ZoomControl.ZoomPercentChangedEvent"/>
    /// of a <see cref="ZoomControl"/>.
    /// </summary>
    /// <param name="sender">The object where the event handler is attached.</param>
    /// <param name="e">The event data.</param>
    public delegate void ZoomPercentChangedEventHandler(object sender, ZoomPercentChangedEventArgs e);

    #endregion
    #endregion


    #region DEPENDENCY PROPERTIES

    /// <summary>
    /// Identifies the <see cref="IssueZommCommandsProperty"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty IssueZommCommandsProperty =
        DependencyProperty.Register(PropertyNameIssueZommCommands,
        typeof(bool), typeof(ZoomControl),
        new PropertyMetadata(true));

    /// <summary>
    /// Gets or sets a boolean value indicating whether the zoom control is
    /// issuing zoom commands via the event handler for commands.
    /// </summary>
    /// <remarks>
    /// Defaults to <see langword="true"/>.
    /// </remarks>
    public bool IssueZommCommands
    {
      get { return (bool)GetValue(IssueZommCommandsProperty); }
      set { SetValue(IssueZommCommandsProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="ZoomPercentProperty"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty ZoomPercentProperty =
        DependencyProperty.Register(PropertyNameZoomPercent,
        typeof(double), typeof(ZoomControl),
        new PropertyMetadata(100.0d, FirstChanceOnZoomPercentChanged));

    /// <summary>
    /// Gets or sets the zoom percent.
    /// </summary>
    /// <remarks>
    /// Defaults to <c>100</c>.
    /// </remarks>
    public double ZoomPercent
    {
      get { return (double)GetValue(ZoomPercentProperty); }
      set { SetValue(ZoomPercentProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="MinZoomPercentProperty"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MinZoomPercentProperty =
        DependencyProperty.Register(PropertyNameMinZoomPercent,
        typeof(double), typeof(ZoomControl),
        new PropertyMetadata(0.0d));

    /// <summary>
    /// Gets or sets the minimum zoom percent.
    /// </summary>
    /// <remarks>
    /// Defaults to <c>0</c>.
    /// </remarks>
    public double MinZoomPercent
    {
      get { return (double)GetValue(MinZoomPercentProperty); }
      set { SetValue(MinZoomPercentProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="MaxZoomPercentProperty"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MaxZoomPercentProperty =
        DependencyProperty.Register(PropertyNameMaxZoomPercent,
        typeof(double), typeof(ZoomControl),
        new PropertyMetadata(double.MaxValue));

    /// <summary>
    /// Gets or sets the maximum zoom percent.
    /// </summary>
    /// <remarks>
    /// Defaults to <see cref="Double.MaxValue"/>.
    /// </remarks>
    public double MaxZoomPercent
    {
      get { return (double)GetValue(MaxZoomPercentProperty); }
      set { SetValue(MaxZoomPercentProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="StepProperty"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty StepProperty =
        DependencyProperty.Register(PropertyNameStep,
        typeof(double), typeof(ZoomControl),
        new PropertyMetadata(5.0d));

    /// <summary>
    /// Gets or sets the step to use.
    /// </summary>
    /// <remarks>
    /// Defaults to <c>5</c>.
    /// </remarks>
    public double Step
    {
      get { return (double)GetValue(StepProperty); }
      set { SetValue(StepProperty, value); }
    }

    /// <summary>
    /// Identifies the <see cref="MouseZoomCursorProperty"/> dependency property.
    /// </summary>
    public static readonly DependencyProperty MouseZoomCursorProperty =
        DependencyProperty.Register(PropertyNameMouseZoomCursor,
        typeof(Cursor), typeof(ZoomControl),
        new UIPropertyMetadata(Cursors.SizeWE));

    /// <summary>
    /// Gets or sets the cursor while horizontal zooming is in progress.
    /// </summary>
    /// <remarks>
    /// Defaults to <see cref="Cursors.SizeWE"/>.
    /// </remarks>
    public Cursor MouseZoomCursor
    {
      get { return (Cursor)GetValue(MouseZoomCursorProperty); }
      set { SetValue(MouseZoomCursorProperty, value); }
    }

    #endregion


    #region METHODS

    /// <summary>
    /// Overrides the default style key.
    /// </summary>
    static ZoomControl()
    {
      // Override the metadata of the DefaultStyleKey property.
      FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ZoomControl),
          new FrameworkPropertyMetadata(typeof(ZoomControl)));
    }

    ///<summary>
    ///Creates a new instance of a <see cref="ZoomControl"/>.
    ///</summary>
    public ZoomControl()
    {
      // SourceUpdated bubbles up when the text box's two-way binding writes ZoomPercent. Typed
      // values therefore issue an absolute Zoom command. Buttons and dragging set the property in
      // code and issue their own commands.
      SourceUpdated += ZoomControl_SourceUpdated;
    }


    /// <summary>
    /// Overridden, sets up the template control.
    /// </summary>
    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      // clean existing bindings and events:

      if (null != textBox)
      {
        textBox.PreviewMouseMove -= TextBox_PreviewMouseMove;
        textBox.PreviewMouseLeftButtonUp -= TextBox_PreviewMouseLeftButtonUp;
        textBox.PreviewMouseLeftButtonDown -= TextBox_PreviewMouseLeftButtonDown;

        BindingOperations.ClearBinding(textBox, NumericTextBox.MinValueProperty);
        BindingOperations.ClearBinding(textBox, NumericTextBox.MaxValueProperty);
        BindingOperations.ClearBinding(textBox, NumericTextBox.ValueProperty);
      }

      if (null != zoomInButton)
      {
        zoomInButton.Click -= ZoomInButton_Click;
      }

      if (null != zoomOutButton)
      {
        zoomOutButton.Click -= ZoomOutButton_Click;
      }

      if (null != resetButton)
      {
        resetButton.Click -= ResetButton_Click;
      }

      // setup new template:

      textBox = Template.FindName(TemplatePartContent, this) as NumericTextBox;
      // A part that is missing or of the wrong type comes back null, and its feature is simply
      // skipped below.
      zoomInButton = Template.FindName(TemplatePartZoomInButton, this) as ButtonBase;
      zoomOutButton = Template.FindName(TemplatePartZoomOutButton, this) as ButtonBase;
      resetButton = Template.FindName(TemplatePartResetButton, this) as ButtonBase;

      // setup new events:

      if (null != resetButton)
      {
        resetButton.Click += ResetButton_Click;
      }

      if (null != zoomOutButton)
      {
        zoomOutButton.Click += ZoomOutButton_Click;
      }

      if (null != zoomInButton)
      {
        zoomInButton.Click += ZoomInButton_Click;
      }

      if (null != textBox)
      {
        // Uses the shared percentage presenter, which shows no decimal places.
        textBox.SetPresentation(Presenter);

        // NotifyOnSourceUpdated is what raises SourceUpdated for ZoomControl_SourceUpdated.
        textBox.SetBinding(NumericTextBox.ValueProperty,
          new Binding(PropertyNameZoomPercent)
          {
            Source = this,
            Mode = BindingMode.TwoWay,
            NotifyOnSourceUpdated = true
          });

        // The limits are bound two-way, so a limit changed on the text box also flows back to this
        // control.
        textBox.SetBinding(NumericTextBox.MinValueProperty,
          new Binding(PropertyNameMinZoomPercent)
          {
            Source = this,
            Mode = BindingMode.TwoWay
          });

        textBox.SetBinding(NumericTextBox.MaxValueProperty,
          new Binding(PropertyNameMaxZoomPercent)
          {
            Source = this,
            Mode = BindingMode.TwoWay
          });

        textBox.PreviewMouseLeftButtonDown += TextBox_PreviewMouseLeftButtonDown;
        textBox.PreviewMouseLeftButtonUp += TextBox_PreviewMouseLeftButtonUp;
        textBox.PreviewMouseMove += TextBox_PreviewMouseMove;
      }
    }

    /// <summary>
    /// Raises the <see cref="ZoomControl.ZoomPercentChanged"/> event.
    /// </summary>
    /// <param name="e">Event param.</param>
    protected virtual void OnZoomPercentChanged(ZoomPercentChangedEventArgs e)
    {
      RaiseEvent(e);
    }

    /// <summary>
    /// Properties changed handler for zoom percent.
    /// </summary>
    /// <param name="d">Dependency.</param>
    /// <param name="e">Different defintions.</param>
    private static void FirstChanceOnZoomPercentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
      // Raised for every change, including reset and binding writes. The control is passed as
      // source, and the virtual method lets subclasses intercept.
      var zc = d as ZoomControl;
      if (null != zc)
      {
        zc.OnZoomPercentChanged(
          new ZoomPercentChangedEventArgs(
            (double)e.OldValue, (double)e.NewValue,
            ZoomPercentChangedEvent, zc));
      }
    }

    private void ZoomControl_SourceUpdated(object sender, DataTransferEventArgs e)
    {
      if (IssueZommCommands)
      {
        // The command parameter is the new absolute percent, not a delta.
        NavigationCommands.Zoom.Execute(ZoomPercent, this);
      }
    }

    private void ZoomInButton_Click(object sender, RoutedEventArgs e)
    {
      Zoom(Step);
    }

    private void ZoomOutButton_Click(object sender, RoutedEventArgs e)
    {
      Zoom(-Step);
    }

    private void ResetButton_Click(object sender, RoutedEventArgs e)
    {
      // Reset reads the registered default (100), so changing the metadata moves the reset target.
      // Setting the property in code raises no SourceUpdated, so the command is issued here.
      ZoomPercent = (double)ZoomPercentProperty.GetMetadata(this).DefaultValue;
      if (IssueZommCommands)
      {
        NavigationCommands.Zoom.Execute(ZoomPercent, this);
      }
    }

    private void TextBox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // Every press starts a drag. Capturing the mouse lets moves outside the box still zoom and
      // makes sure the release reaches the box.
      var pos = e.GetPosition(textBox);
      mouseMoveStartX = pos.X;
      mouseZoomInProgress = true;

      if (!textBox.IsMouseCaptured)
      {
        textBox.CaptureMouse();
      }

      // Remembers whether this click gave the box focus, so the release can select the whole text.
      currentMouseClickBroughtFocus = !textBox.IsKeyboardFocused;
      if (currentMouseClickBroughtFocus)
      {
        textBox.Focus();
      }

      // The press is handled below, so the text box never places the caret itself. Left of the
      // first character's right edge, the caret goes to index 0; otherwise it goes after the
      // character under the pointer.
      if (textBox.Text.Length > 0)
      {
        var charRect = textBox.GetRectFromCharacterIndex(0);
        if (pos.X < charRect.Right + textBox.BorderThickness.Left + textBox.Padding.Left)
        {
          textBox.CaretIndex = 0;
        }
        else
        {
          textBox.CaretIndex = textBox.GetCharacterIndexFromPoint(pos, true) + 1;
        }
      }

      e.Handled = true;
    }

    private void TextBox_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (cursorOverridden || currentMouseClickBroughtFocus)
      {
        textBox.SelectAll();
      }

      mouseZoomInProgress = false;

      // Restores the cursor that was in effect before the drag changed it.
      Mouse.OverrideCursor = previousCursorOverride;
      cursorOverridden = false;

      if (textBox.IsMouseCaptured)
      {
        textBox.ReleaseMouseCapture();
      }
    }

    private void TextBox_PreviewMouseMove(object sender, MouseEventArgs e)
    {
      if (!mouseZoomInProgress)
      {
        // do nothing
        return;
      }

      var pos = e.GetPosition(textBox);
      var currentX = pos.X;
      // The start point moves on every step, so each move zooms only by the new distance. One
      // device-independent pixel equals one percent: moving 12 right adds 12 percent.
      var dx = currentX - mouseMoveStartX;
      if (dx == 0)
      {
        return;
      }

      mouseMoveStartX = currentX;
      Zoom(dx);

      // The previous override is saved only once per drag, so the release restores the cursor from
      // before the drag rather than MouseZoomCursor.
      if (!cursorOverridden)
      {
        previousCursorOverride = Mouse.OverrideCursor;
        Mouse.OverrideCursor = MouseZoomCursor;
        cursorOverridden = true;
      }
    }

    /// <summary>
    /// Clamps the step to the limits. For example, at 98 with Max 100, a step of +5 becomes +2, and
    /// IncreaseZoom receives 2. DecreaseZoom always receives a positive amount. A zero delta issues
    /// no command.
    /// </summary>
    private void Zoom(double delta)
    {
      if (delta == 0)
      {
        return;
      }

      if (delta > 0)
      {
        var realDelta = Math.Min(delta, MaxZoomPercent - ZoomPercent);
        ZoomPercent += realDelta;
        if (IssueZommCommands)
        {
          NavigationCommands.IncreaseZoom.Execute(realDelta, this);
        }
      }
      else
      {
        var realDelta = Math.Max(delta, MinZoomPercent - ZoomPercent);
        ZoomPercent += realDelta;
        if (IssueZommCommands)
        {
          NavigationCommands.DecreaseZoom.Execute(-realDelta, this);
        }
      }
    }
    #endregion

    #region FIELDS

    private NumericTextBox textBox;
    private ButtonBase zoomInButton;
    private ButtonBase zoomOutButton;
    private ButtonBase resetButton;
    private bool mouseZoomInProgress;
    private bool cursorOverridden;
    private bool currentMouseClickBroughtFocus;
    private double mouseMoveStartX;
    private Cursor previousCursorOverride;
    private const string PropertyNameIssueZommCommands = "IssueZommCommands";
    private const string PropertyNameZoomPercent = "ZoomPercent";
    private const string PropertyNameMinZoomPercent = "MinZoomPercent";
    private const string PropertyNameMaxZoomPercent = "MaxZoomPercent";
    private const string PropertyNameStep = "Step";
    private const string PropertyNameMouseZoomCursor = "MouseZoomCursor";
    /// <summary>
    /// These names must match the element names in the control template.
    /// </summary>
    private const string TemplatePartContent = "PART_Content";
    private const string TemplatePartZoomInButton = "PART_ZoomInButton";
    private const string TemplatePartZoomOutButton = "PART_ZoomOutButton";
    private const string TemplatePartResetButton = "PART_ResetButton";
    /// <summary>
    /// A single presenter instance is shared by all zoom controls.
    /// </summary>
    private static readonly PercentageValuePresenter Presenter = new PercentageValuePresenter()
    {
      FormattingPrecision = 0,
    };
    #endregion
  }
}
