/*
 * Implements a WPF color picker control around a private working color, which it mirrors into byte
 * R, G, B and A dependency properties, an RRGGBBAA hexadecimal string and four channel gradient
 * brushes. Dragging on a vertical spectrum sets hue, and dragging a marker over a detail area sets
 * saturation and value. During a drag only the working color, PreviewColor, the channels and the
 * string change; releasing the mouse commits to SelectedColor, which raises the bubbling
 * SelectedColorChanged event. The shouldFindPoint flag stops the picker's own string writes from
 * being reparsed or committed, and internalColorSet keeps PreviousColor at the color held before
 * the picker changed the selection.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Input;
using System.Globalization;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.ComponentModel;


namespace Selroto.UI.Controls
{
    /// <summary>
    /// The part names declared here are the ones OnApplyTemplate and SetFillBrush look up by name;
    /// each lookup casts with as, so a part of another type is treated like an absent one.
    /// </summary>
    [DefaultProperty("SelectedColor")]
    [DefaultEvent("SelectedColorChanged")]
    [TemplatePart(Name = "PART_ColorSlider", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ColorDetail", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_ColorMarker", Type = typeof(Path))]
    [TemplatePart(Name = "PART_Spectrum", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_SpectrumRed", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_SpectrumGreen", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_SpectrumBlue", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_SpectrumAlpha", Type = typeof(Shape))]
    [TemplatePart(Name = "PART_Thumb", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_PreviousColor", Type = typeof(FrameworkElement))]
    [TemplatePart(Name = "PART_CopyHexColor", Type = typeof(Button))]
    public class ColorPicker : Control
    {
        /// <summary>
        /// Working color edited by the drag handlers and the channel callbacks; during a drag it
        /// differs from SelectedColor and is copied there only by UpdateColor. It starts as white,
        /// matching the 255 defaults of the channel properties.
        /// </summary>
        private Color color = Colors.White;
        /// <summary>
        /// Last marker position as fractions of the detail area, 0 to 1 on each axis, kept so
        /// Detail_SizeChanged can place the marker when no earlier size is known; null until a
        /// position is computed.
        /// </summary>
        private Point? colorPosition;
        /// <summary>
        /// Two-stop horizontal brushes that paint each channel's range; they are created in
        /// CreateSpectrum and recolored by UpdateFields.
        /// </summary>
        private LinearGradientBrush rBrush, gBrush, bBrush, aBrush;
        private Path colorMarker;
        private LinearGradientBrush pickerBrush;
        private FrameworkElement colorDetail, colorSlider;
        private FrameworkElement previousColor;
        private FrameworkElement thumb;
        private Button copyHexColor;
        /// <summary>
        /// True only while UpdateColor assigns SelectedColor, so the setter leaves PreviousColor at
        /// the color held before the picker changed the selection.
        /// </summary>
        private bool internalColorSet;
        /// <summary>
        /// Set at the end of OnApplyTemplate and cleared in OnTemplateChanged. While it is false,
        /// SetColor only stores the working color and hex parsing skips marker placement, since
        /// both of those steps read the sizes of template parts.
        /// </summary>
        private bool templateApplied;

        static ColorPicker()
        {
            // Override the metadata to the FrameworkElement type.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(ColorPicker),
                new FrameworkPropertyMetadata(typeof(ColorPicker)));
        }

        /// <summary>
        /// Seeds the channel, HasColor and preview properties from the white working color, so they
        /// agree before any template is applied.
        /// </summary>
        public ColorPicker()
        {
            // A is 255 here, so HasColor becomes true; its callback then asks for A to be 255,
            // which equals the current value and so changes nothing.
            SetValue(HasColorProperty, color.A > 0);
            SetValue(AProperty, color.A);
            SetValue(RProperty, color.R);
            SetValue(GProperty, color.G);
            SetValue(BProperty, color.B);
            SetValue(PreviewColorProperty, color);
        }

        /// <summary>
        /// RGB-A
        /// </summary>
        public event RoutedPropertyChangedEventHandler<Color> SelectedColorChanged
        {
            // Handlers go through the routed event system, so handlers on ancestor elements also
            // receive the bubbling event raised in OnSelectedColorChanged.
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        /// <summary>
        /// Each channel callback copies the new byte into the working color and then calls
        /// UpdateFields, which refreshes the string, the brushes and, outside the picker's own
        /// writes, the selection.
        /// </summary>
        public static readonly DependencyProperty RProperty = DependencyProperty.Register("R", typeof(byte), typeof(ColorPicker),
            new PropertyMetadata((byte)255, new PropertyChangedCallback(RChanged)));

        public static readonly DependencyProperty GProperty = DependencyProperty.Register("G", typeof(byte), typeof(ColorPicker),
            new PropertyMetadata((byte)255, new PropertyChangedCallback(GChanged)));

        public static readonly DependencyProperty BProperty = DependencyProperty.Register("B", typeof(byte), typeof(ColorPicker),
            new PropertyMetadata((byte)255, new PropertyChangedCallback(BChanged)));

        public static readonly DependencyProperty AProperty = DependencyProperty.Register("A", typeof(byte), typeof(ColorPicker),
            new PropertyMetadata((byte)255, new PropertyChangedCallback(AChanged)));

        /// <summary>
        /// Changing the mode re-runs SelectedColor coercion. The SupportNoColor value also ties
        /// HasColor to whether alpha is 255, in SetColor and UpdateColor.
        /// </summary>
        public static readonly DependencyProperty AlphaModeProperty = DependencyProperty.Register("AlphaMode", typeof(AlphaSupportMode), typeof(ColorPicker),
            new FrameworkPropertyMetadata(AlphaSupportMode.SupportAlphaChannel, new PropertyChangedCallback(AlphaModeChanged)));

        /// <summary>
        /// Setting this drives A to 255 or 0 through OnHasColorChanged.
        /// </summary>
        public static readonly DependencyProperty HasColorProperty = DependencyProperty.Register("HasColor",
            typeof(bool), typeof(ColorPicker), new FrameworkPropertyMetadata(false, new PropertyChangedCallback(HasColorChanged)));

        /// <summary>
        /// Holds eight hexadecimal digits in RRGGBBAA order with no prefix, as GetColorString
        /// writes them; OnHexadecimalStringChanged ignores a value of any other length, such as one
        /// with a leading #.
        /// </summary>
        public static readonly DependencyProperty HexadecimalStringProperty = DependencyProperty.Register("HexadecimalString",
            typeof(string), typeof(ColorPicker),
            new FrameworkPropertyMetadata("#FFFFFFFF", FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(HexadecimalStringChanged)));

        /// <summary>
        /// Color shown while the user drags; the drag handlers write it with SetValue directly,
        /// bypassing the CLR setter.
        /// </summary>
        public static readonly DependencyProperty PreviewColorProperty = DependencyProperty.Register("PreviewColor",
            typeof(Color), typeof(ColorPicker), new PropertyMetadata(default(Color)));

        /// <summary>
        /// Color held before the picker's own changes; a click on the PART_PreviousColor element
        /// restores it as the selection.
        /// </summary>
        public static readonly DependencyProperty PreviousColorProperty = DependencyProperty.Register("PreviousColor",
            typeof(Color), typeof(ColorPicker), new PropertyMetadata(Colors.Transparent));

        /// <summary>
        /// Raised from the SelectedColor property callback with the old and new values, after
        /// coercion by AdjustColor for the current AlphaMode; it bubbles to ancestors.
        /// </summary>
        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent("SelectedColorChanged",
                RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color>), typeof(ColorPicker));

        /// <summary>
        /// RGB Color
        /// </summary>
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register("SelectedColor", typeof(Color),
            typeof(ColorPicker), new FrameworkPropertyMetadata(default(Color), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                new PropertyChangedCallback(SelectedColor_Changed), new CoerceValueCallback(SelectedColorCoerceCallback)));

        /// <summary>
        /// Fully saturated, full-value color of the hue at the spectrum thumb, written by
        /// UpdateSpectrumPosition and UpdateMarkersPosition.
        /// </summary>
        public static readonly DependencyProperty SelectedSpectrumColorProperty = DependencyProperty.Register("SelectedSpectrumColor",
          typeof(Color), typeof(ColorPicker), new PropertyMetadata(Colors.Transparent));

        #region Dependency Property/Event CLR Wrappers

        /// <summary>
        /// The channel wrappers are hidden from the property browser; setting one runs that
        /// channel's change callback.
        /// </summary>
        [Browsable(false)]
        public byte R
        {
            get { return (byte)GetValue(RProperty); }
            set { SetValue(RProperty, value); }
        }

        [Browsable(false)]
        public byte G
        {
            get { return (byte)GetValue(GProperty); }
            set { SetValue(GProperty, value); }
        }

        [Browsable(false)]
        public byte B
        {
            get { return (byte)GetValue(BProperty); }
            set { SetValue(BProperty, value); }
        }

        [Browsable(false)]
        public byte A
        {
            get { return (byte)GetValue(AProperty); }
            set { SetValue(AProperty, value); }
        }

        [Browsable(false)]
        public Color SelectedSpectrumColor
        {
            get { return (Color)GetValue(SelectedSpectrumColorProperty); }
            set { SetValue(SelectedSpectrumColorProperty, value); }
        }


        [Browsable(false)]
        public bool HasColor
        {
            get { return (bool)GetValue(HasColorProperty); }
            set { SetValue(HasColorProperty, value); }
        }

        [Browsable(false)]
        public string HexadecimalString
        {
            get { return (string)GetValue(HexadecimalStringProperty); }
            set { SetValue(HexadecimalStringProperty, value); }
        }


        [Bindable(true)]
        [Category("Miscellaneous")]
        public Color PreviewColor
        {
            get { return (Color)GetValue(PreviewColorProperty); }
            // Assigning through this setter routes the value into SetColor, which updates the
            // working color and, once the template is applied, the channel properties and markers.
            // Bindings call SetValue directly and skip this logic.
            set
            {
                SetValue(PreviewColorProperty, color);
                SetColor(value);
            }
        }

        [Bindable(true)]
        [Category("Miscellaneous")]
        public Color PreviousColor
        {
            get { return (Color)GetValue(PreviousColorProperty); }
            set { SetValue(PreviousColorProperty, value); }
        }

        [Bindable(true)]
        [Category("Common")]
        public Color SelectedColor
        {
            get { return (Color)GetValue(SelectedColorProperty); }
            // The extra steps in this setter run only for code that assigns the CLR property;
            // bindings and SetValue change the dependency property alone.
            set
            {
                SetValue(SelectedColorProperty, value);
                PreviewColor = value;

                // Selections the picker makes itself arrive here with internalColorSet true and
                // leave PreviousColor alone, so it still holds the color from before the drag or
                // edit.
                if (!internalColorSet)
                {
                    PreviousColor = value;
                }
            }
        }

        [Category("Common")]
        public AlphaSupportMode AlphaMode
        {
            get { return (AlphaSupportMode)GetValue(AlphaModeProperty); }
            set { SetValue(AlphaModeProperty, value); }
        }

        #endregion

        /// <summary>
        /// Looks up each named part, attaches the mouse and size handlers and the shared
        /// transforms, then builds the brushes and syncs the fields to the current selection.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            colorDetail = Template.FindName("PART_ColorDetail", this) as FrameworkElement;
            if (colorDetail != null)
            {
                colorDetail.MouseLeftButtonDown += Detail_MouseLeftButtonDown;
                colorDetail.MouseLeftButtonUp += Detail_MouseLeftButtonUp;
                colorDetail.MouseMove += Detail_MouseMove;
                colorDetail.SizeChanged += Detail_SizeChanged;
            }

            colorMarker = Template.FindName("PART_ColorMarker", this) as Path;
            if (colorMarker != null)
            {
                // The marker moves only through this shared TranslateTransform, which the drag,
                // resize and color paths all write.
                colorMarker.RenderTransform = markerTransform;
                colorMarker.RenderTransformOrigin = new Point(0.5, 0.5);
            }

            previousColor = Template.FindName("PART_PreviousColor", this) as FrameworkElement;
            if (previousColor != null)
            {
                previousColor.MouseLeftButtonDown += PreviousColor_MouseLeftButtonDown;
            }

            copyHexColor = Template.FindName("PART_CopyHexColor", this) as Button;
            if (copyHexColor != null)
            {
                copyHexColor.Click += CopyHexColor_Click;
            }

            colorSlider = Template.FindName("PART_ColorSlider", this) as FrameworkElement;
            if (colorSlider != null)
            {
                colorSlider.MouseLeftButtonDown += Spectrum_MouseLeftButtonDown;
                colorSlider.MouseLeftButtonUp += Spectrum_MouseLeftButtonUp;
                colorSlider.MouseMove += Spectrum_MouseMove;
                colorSlider.SizeChanged += Spectrum_SizeChanged;
            }

            thumb = Template.FindName("PART_Thumb", this) as FrameworkElement;
            if (thumb != null)
            {
                thumb.RenderTransform = thumbTransform;
                thumb.RenderTransformOrigin = new Point(0, 0);
            }

            // The brushes must exist before UpdateFields below, because it recolors rBrush,
            // gBrush, bBrush and aBrush.
            CreateSpectrum();

            // templateApplied is still false here, so the PreviewColor setter only copies the
            // selection into the working color. UpdateFields then commits it and writes the
            // string, and HasColor is left as it is. Marker and thumb are positioned by
            // Spectrum_SizeChanged once the slider is laid out.
            color = PreviewColor = SelectedColor;
            UpdateFields(false);
            PreviousColor = color;
            templateApplied = true;
        }

        #region Methods

        /// <summary>
        /// Passes true so UpdateFields does not force HasColor back on. For example, setting
        /// HasColor to false drives A to 0; without this flag, that alpha change would set HasColor
        /// to true again.
        /// </summary>
        protected virtual void OnAChanged(byte newValue)
        {
            color.A = newValue;
            UpdateFields(true);
        }

        protected virtual void OnAlphaModeChanged(AlphaSupportMode oldValue, AlphaSupportMode newValue)
        {
        }

        protected virtual void OnBChanged(byte newValue)
        {
            color.B = newValue;
            UpdateFields(false);
        }

        protected virtual void OnGChanged(byte newValue)
        {
            color.G = newValue;
            UpdateFields(false);
        }

        /// <summary>
        /// In every mode, turning HasColor on makes the color opaque and turning it off makes it
        /// fully transparent; A's callback then carries the change onward.
        /// </summary>
        protected virtual void OnHasColorChanged(bool oldValue, bool newValue)
        {
            A = newValue ? (byte)255 : (byte)0;
        }

        /// <summary>
        /// Parses the string as RRGGBBAA, so "FF008040" gives R 255, G 0, B 128 and A 64. Only
        /// strings of exactly eight characters are processed; any other length leaves everything
        /// unchanged.
        /// </summary>
        protected virtual void OnHexadecimalStringChanged(string oldValue, string newValue)
        {
            try
            {
                if (newValue.Length != 8) return;

                // shouldFindPoint is false when the picker wrote the string itself from the
                // working color, so parsing is skipped and the channels are set from the color
                // already held.
                if (shouldFindPoint)
                {
                    uint value = uint.Parse(newValue, System.Globalization.NumberStyles.HexNumber);

                    color.A = (byte)(value & 0xFF);
                    color.R = (byte)((value & 0xFF000000) >> 24);
                    color.G = (byte)((value & 0x00FF0000) >> 16);
                    color.B = (byte)((value & 0x0000FF00) >> 8);
                }

                // Setting the channels runs callbacks only for the bytes that changed. Each of
                // those calls UpdateFields, which commits SelectedColor when shouldFindPoint is
                // true.
                SetValue(AProperty, color.A);
                SetValue(RProperty, color.R);
                SetValue(GProperty, color.G);
                SetValue(BProperty, color.B);

                // Marker placement is skipped during the picker's own writes, because the drag
                // handlers have already moved marker and thumb, and before a template exists,
                // because it reads part sizes.
                if (shouldFindPoint && templateApplied)
                {
                    UpdateMarkersPosition(color);
                }
            }
            catch
            {
                // Any exception above puts the previous string back. That includes a string
                // uint.Parse rejects and a null value reaching the Length check.
                SetValue(HexadecimalStringProperty, oldValue);
            }
        }

        protected virtual void OnRChanged(byte newValue)
        {
            color.R = newValue;
            UpdateFields(false);
        }

        /// <summary>
        /// Called from the property callback, so it fires for SetValue and bindings too, but only
        /// when the coerced value actually changes.
        /// </summary>
        protected virtual void OnSelectedColorChanged(Color oldColor, Color newColor)
        {
            var args = new RoutedPropertyChangedEventArgs<Color>(oldColor, newColor);
            args.RoutedEvent = SelectedColorChangedEvent;
            RaiseEvent(args);
        }

        /// <summary>
        /// Detaches the handlers from the old template's parts and drops the references, so the old
        /// elements stop driving the picker. templateApplied stays false until the next
        /// OnApplyTemplate finishes.
        /// </summary>
        protected override void OnTemplateChanged(ControlTemplate oldTemplate, ControlTemplate newTemplate)
        {
            templateApplied = false;
            if (oldTemplate != null)
            {
                if (colorSlider != null)
                {
                    colorSlider.MouseLeftButtonDown -= Spectrum_MouseLeftButtonDown;
                    colorSlider.MouseLeftButtonUp -= Spectrum_MouseLeftButtonUp;
                    colorSlider.MouseMove -= Spectrum_MouseMove;
                    colorSlider.SizeChanged -= Spectrum_SizeChanged;
                    colorSlider = null;
                }

                if (copyHexColor != null)
                {
                    copyHexColor.Click -= CopyHexColor_Click;
                    copyHexColor = null;
                }

                if (colorDetail != null)
                {
                    colorDetail.MouseLeftButtonDown -= Detail_MouseLeftButtonDown;
                    colorDetail.MouseLeftButtonUp -= Detail_MouseLeftButtonUp;
                    colorDetail.MouseMove -= Detail_MouseMove;
                    colorDetail.SizeChanged -= Detail_SizeChanged;
                    colorDetail = null;
                }

                if (previousColor != null)
                {
                    previousColor.MouseLeftButtonDown -= PreviousColor_MouseLeftButtonDown;
                    previousColor = null;
                }

                colorMarker = null;
                thumb = null;
                pickerBrush = null;
            }
            base.OnTemplateChanged(oldTemplate, newTemplate);
        }

        private static void AChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnAChanged((byte)e.NewValue);
        }

        private static void AlphaModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var colorPicker = (ColorPicker)d;
            colorPicker.OnAlphaModeChanged((AlphaSupportMode)e.OldValue, (AlphaSupportMode)e.NewValue);
            // After the overridable hook runs, re-coerces the current selection so AdjustColor
            // applies the new mode to it.
            colorPicker.CoerceValue(SelectedColorProperty);
        }

        private static void BChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnBChanged((byte)e.NewValue);
        }

        private static void GChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnGChanged((byte)e.NewValue);
        }

        private static void HasColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnHasColorChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        private static void HexadecimalStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnHexadecimalStringChanged((string)e.OldValue, (string)e.NewValue);
        }

        private static void RChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnRChanged((byte)e.NewValue);
        }

        private static void SelectedColor_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorPicker)d).OnSelectedColorChanged((Color)e.OldValue, (Color)e.NewValue);
        }

        private void CopyHexColor_Click(object sender, RoutedEventArgs e)
        {
            // Copies the RRGGBBAA string without a prefix.
            Clipboard.SetText(HexadecimalString);
        }

        /// <summary>
        /// Builds a vertical hue gradient from top to bottom, matching UpdateSpectrumPosition,
        /// which maps the same top-to-bottom fraction to a hue from 0 to 360.
        /// </summary>
        private void CreateSpectrum()
        {
            pickerBrush = new LinearGradientBrush();
            pickerBrush.StartPoint = new Point(0.5, 0);
            pickerBrush.EndPoint = new Point(0.5, 1);
            pickerBrush.ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation;
            List<Color> colorsList = ColorUtilities.GenerateHsvSpectrum();
            // Stops are spaced evenly at i divided by the count, so with 7 colors they sit at 0,
            // 0.143 and so on up to 0.857. The next step moves the last stop to 1.0 so the
            // gradient reaches the bottom edge. Last() needs at least one color.
            double stopIncrement = (1D / colorsList.Count);
            for (int i = 0; i < colorsList.Count; i++)
            {
                pickerBrush.GradientStops.Add(new GradientStop(colorsList[i], i * stopIncrement));
            }
            pickerBrush.GradientStops.Last().Offset = 1.0;

            // The channel brushes run left to right. UpdateColorBrushes adds their two stops on
            // first use.
            Point startPoint = new Point(0, 0.5);
            Point endPoint = new Point(1, 0.5);
            rBrush = new LinearGradientBrush() { StartPoint = startPoint, EndPoint = endPoint, ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation };
            gBrush = new LinearGradientBrush() { StartPoint = startPoint, EndPoint = endPoint, ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation };
            bBrush = new LinearGradientBrush() { StartPoint = startPoint, EndPoint = endPoint, ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation };
            aBrush = new LinearGradientBrush() { StartPoint = startPoint, EndPoint = endPoint, ColorInterpolationMode = ColorInterpolationMode.SRgbLinearInterpolation };

            SetFillBrush("PART_Spectrum", pickerBrush);
            SetFillBrush("PART_SpectrumRed", rBrush);
            SetFillBrush("PART_SpectrumGreen", gBrush);
            SetFillBrush("PART_SpectrumBlue", bBrush);
            SetFillBrush("PART_SpectrumAlpha", aBrush);
        }

        /// <summary>
        /// Hands the raw value and the current AlphaMode to AdjustColor; AlphaModeChanged runs this
        /// again through CoerceValue.
        /// </summary>
        private static object SelectedColorCoerceCallback(DependencyObject d, object baseValue)
        {
            ColorPicker colorPicker = (ColorPicker)d;
            Color color = (Color)baseValue;
            return ColorUtilities.AdjustColor(color, colorPicker.AlphaMode);
        }

        /// <summary>
        /// Shared by every template: OnApplyTemplate attaches this same transform to each new
        /// marker, so its offsets carry over.
        /// </summary>
        private readonly TranslateTransform markerTransform = new TranslateTransform();

        private readonly TranslateTransform thumbTransform = new TranslateTransform();

        /// <summary>
        /// Mouse capture keeps MouseMove and MouseLeftButtonUp arriving here even when the pointer
        /// leaves the area. A press while capture is already held is ignored.
        /// </summary>
        private void Detail_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (colorDetail.IsMouseCaptured) return;

            e.Handled = true;
            colorDetail.CaptureMouse();
            Point p = e.GetPosition(colorDetail);
            UpdateMarkerPosition(p);
        }

        private void Detail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!colorDetail.IsMouseCaptured) return;

            colorDetail.ReleaseMouseCapture();
            // Releasing commits the working color built during the drag as SelectedColor and
            // leaves PreviousColor untouched.
            UpdateColor(color);

            e.Handled = true;
        }

        private void Detail_MouseMove(object sender, MouseEventArgs e)
        {
            if (!colorDetail.IsMouseCaptured) return;

            e.Handled = true;
            Point p = e.GetPosition(colorDetail);
            UpdateMarkerPosition(p);
            Mouse.Synchronize();
        }

        /// <summary>
        /// After a real resize, scales the marker offsets by the size ratio: a width change from
        /// 200 to 300 gives a factor of 1.5, so X 80 becomes 120. On first layout, when the
        /// previous size is zero or empty, places the marker from the stored fractions instead. If
        /// neither case applies, the marker stays where it is.
        /// </summary>
        private void Detail_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            if (args.PreviousSize != Size.Empty && args.PreviousSize.Width != 0 &&
                args.PreviousSize.Height != 0)
            {
                var xDiff = args.NewSize.Width / args.PreviousSize.Width;
                var yDiff = args.NewSize.Height / args.PreviousSize.Height;
                markerTransform.X *= xDiff;
                markerTransform.Y *= yDiff;
            }
            else if (colorPosition.HasValue)
            {
                markerTransform.X = colorPosition.Value.X * args.NewSize.Width;
                markerTransform.Y = colorPosition.Value.Y * args.NewSize.Height;
            }
        }

        /// <summary>
        /// False while the picker writes the string and channels from its own working color. In
        /// that state, OnHexadecimalStringChanged skips parsing and marker moves, and UpdateFields
        /// skips committing SelectedColor, so a drag changes only the preview.
        /// </summary>
        private bool shouldFindPoint = true;

        /// <summary>
        /// Maps a normalized marker point to HSV: hue comes from the spectrum fraction, saturation
        /// from X, and value from 1 minus Y, so the top is brightest. Alpha is kept. For
        /// spectrumPoint 0.5 and point (0.25, 0.4), that gives H 180, S 0.25 and V 0.6.
        /// </summary>
        private void DetermineColor(Point p)
        {
            color = ColorUtilities.ConvertHsvToRgb(360 * spectrumPoint, p.X, 1 - p.Y, color.A / 255D);
            // Picking a point turns HasColor on in SupportNoColor mode; if it was off, its
            // callback also sets A to 255.
            if (AlphaMode == AlphaSupportMode.SupportNoColor)
            {
                HasColor = true;
            }
            // The string written next goes back through OnHexadecimalStringChanged, which, with
            // the flag false, copies the working color into the channels without reparsing it.
            shouldFindPoint = false;
            SetValue(PreviewColorProperty, color);
            SetValue(HexadecimalStringProperty, GetColorString());
            shouldFindPoint = true;
        }

        /// <summary>
        /// Packs the channels as RRGGBBAA into 32 bits and prints eight upper-case hex digits with
        /// leading zeros. R 255, G 0, B 128 and A 64 give "FF008040", which
        /// OnHexadecimalStringChanged parses back into the same bytes.
        /// </summary>
        private string GetColorString()
        {
            uint value = 0;
            value |= ((uint)color.R) << 24;
            value |= ((uint)color.G) << 16;
            value |= ((uint)color.B) << 8;
            value |= color.A;
            return value.ToString("X8");
        }

        private void PreviousColor_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Assigns through the CLR setter with internalColorSet false, so PreviousColor is set
            // to the same value and the preview follows it.
            SelectedColor = PreviousColor;
        }

        /// <summary>
        /// The parameter shadows the field, hence this.color. Once the template is applied, this
        /// pushes each byte to its channel property, derives HasColor from full opacity in
        /// SupportNoColor mode, and moves marker and thumb.
        /// </summary>
        private void SetColor(Color color)
        {
            this.color = color;
            if (templateApplied)
            {
                SetValue(AProperty, this.color.A);
                SetValue(RProperty, this.color.R);
                SetValue(GProperty, this.color.G);
                SetValue(BProperty, this.color.B);
                if (AlphaMode == AlphaSupportMode.SupportNoColor)
                {
                    SetValue(HasColorProperty, this.color.A == 255);
                }

                UpdateMarkersPosition(color);
            }
        }

        private void SetFillBrush(string partName, Brush brush)
        {
            // Parts that are missing or are not a Shape are skipped.
            var element = Template.FindName(partName, this) as Shape;
            if (element != null)
            {
                element.Fill = brush;
            }
        }

        /// <summary>
        /// Hue position as a fraction from 0 to 1, measured from the top of the spectrum slider. A
        /// value of -1 means no hue has been placed yet, which makes UpdateMarkersPosition set the
        /// thumb from the color's hue.
        /// </summary>
        private double spectrumPoint = -1;

        /// <summary>
        /// The press only captures the mouse; the hue changes on the MouseMove events that follow.
        /// </summary>
        private void Spectrum_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            colorSlider.CaptureMouse();
            if (AlphaMode == AlphaSupportMode.SupportNoColor)
            {
                HasColor = true;
            }
        }

        private void Spectrum_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!colorSlider.IsMouseCaptured) return;

            e.Handled = true;
            colorSlider.ReleaseMouseCapture();
            // Releasing commits the hue-adjusted working color as the selection.
            UpdateColor(color);
        }

        private void Spectrum_MouseMove(object sender, MouseEventArgs e)
        {
            if (!colorSlider.IsMouseCaptured) return;

            e.Handled = true;
            Point p = e.GetPosition(colorSlider);
            UpdateSpectrumPosition(p);
            Mouse.Synchronize();
        }

        private void Spectrum_SizeChanged(object sender, SizeChangedEventArgs args)
        {
            // Repositions marker and thumb from the working color whenever the slider is resized,
            // including its first layout.
            UpdateMarkersPosition(color);
        }

        /// <summary>
        /// Commits a color as the selection. internalColorSet keeps PreviousColor unchanged, and in
        /// SupportNoColor mode HasColor follows whether alpha is exactly 255.
        /// </summary>
        private void UpdateColor(Color color)
        {
            internalColorSet = true;
            SelectedColor = color;
            if (AlphaMode == AlphaSupportMode.SupportNoColor)
            {
                HasColor = color.A == 255;
            }
            internalColorSet = false;
        }

        /// <summary>
        /// Adds the two stops on the first call and afterwards only recolors them in place. Only
        /// this method adds stops to the channel brushes, so after the first call each has exactly
        /// two.
        /// </summary>
        private void UpdateColorBrushes(LinearGradientBrush brush, Color start, Color end)
        {
            if (brush.GradientStops.Count == 0)
            {
                brush.GradientStops.Add(new GradientStop(start, 0));
                brush.GradientStops.Add(new GradientStop(end, 1));
            }
            else
            {
                brush.GradientStops[0].Color = start;
                brush.GradientStops[1].Color = end;
            }
        }

        private void UpdateFields(bool alpha)
        {
            // During the picker's own writes, the commit and the string update are skipped,
            // leaving SelectedColor unchanged until mouse release; the brushes below are still
            // recolored.
            if (shouldFindPoint)
            {
                UpdateColor(color);
                SetValue(HexadecimalStringProperty, GetColorString());

                // After the template is applied, editing R, G or B in SupportNoColor mode turns
                // HasColor on; alpha edits pass true and skip this step.
                if (templateApplied && !alpha && AlphaMode == AlphaSupportMode.SupportNoColor)
                {
                    HasColor = true;
                }
            }

            Color c = color;
            // Each channel brush spans its channel from 0 to 255 while holding the others, so for
            // color (255, 0, 128) the red brush runs from (0, 0, 128) to (255, 0, 128). FromRgb
            // makes these stops opaque, while the alpha brush runs from transparent to opaque in
            // the current RGB.
            UpdateColorBrushes(rBrush, Color.FromRgb(0, c.G, c.B), Color.FromRgb(255, c.G, c.B));
            UpdateColorBrushes(gBrush, Color.FromRgb(c.R, 0, c.B), Color.FromRgb(c.R, 255, c.B));
            UpdateColorBrushes(bBrush, Color.FromRgb(c.R, c.G, 0), Color.FromRgb(c.R, c.G, 255));
            UpdateColorBrushes(aBrush, Color.FromArgb(0, c.R, c.G, c.B), Color.FromArgb(255, c.R, c.G, c.B));
        }

        private void UpdateMarkerPosition(Point p)
        {
            // Clamps the pointer to the detail area and divides by its size. In a 200 by 100 area,
            // the point (250, -10) becomes (200, 0) and then the fractions (1, 0), which means
            // full saturation and full value.
            markerTransform.X = Math.Max(0, p.X);
            markerTransform.X = Math.Min(colorDetail.ActualWidth, markerTransform.X);
            markerTransform.Y = Math.Max(0, p.Y);
            markerTransform.Y = Math.Min(colorDetail.ActualHeight, markerTransform.Y);

            Point position = new Point(markerTransform.X / colorDetail.ActualWidth, markerTransform.Y / colorDetail.ActualHeight);
            colorPosition = position;
            DetermineColor(position);
        }

        /// <summary>
        /// Does the inverse of DetermineColor: marker X comes from saturation and Y from 1 minus
        /// value, scaled to the detail size. The fractions are also stored for later resizes.
        /// </summary>
        private void UpdateMarkersPosition(Color color)
        {
            colorPosition = null;
            HsvColor c = ColorUtilities.ConvertRgbToHsv(color.R, color.G, color.B);
            var position = new Point(c.S, 1 - c.V);
            colorPosition = position;
            position.X = position.X * colorDetail.ActualWidth;
            position.Y = position.Y * colorDetail.ActualHeight;
            markerTransform.X = position.X;
            markerTransform.Y = position.Y;
            Color newColor = ColorUtilities.ConvertHsvToRgb(spectrumPoint * 360, c.S, c.V, color.A / 255D);
            // The thumb moves only when the current hue fails to reproduce the color, or when no
            // hue has been set yet. For a gray, whose saturation is 0, any hue gives the same RGB
            // in standard HSV, so the thumb keeps the hue the user chose.
            if (newColor != color || spectrumPoint < 0)
            {
                spectrumPoint = c.H / 360D;
                thumbTransform.Y = spectrumPoint * colorSlider.ActualHeight;
                Color spectrumColor = ColorUtilities.ConvertHsvToRgb(360 * spectrumPoint, 1, 1, 1);
                SetValue(SelectedSpectrumColorProperty, spectrumColor);
            }
        }

        /// <summary>
        /// Turns the pointer Y into a hue fraction clamped to 0 through 1, so on a slider 300 high,
        /// Y 75 gives 0.25, which is hue 90. The working color takes the new hue and keeps its
        /// saturation and value. The preview and string update with shouldFindPoint false, so
        /// nothing is committed before release.
        /// </summary>
        private void UpdateSpectrumPosition(Point p)
        {
            double point = p.Y / colorSlider.ActualHeight;
            point = Math.Max(0, Math.Min(point, 1));
            spectrumPoint = point;
            thumbTransform.Y = spectrumPoint * colorSlider.ActualHeight;
            Color color = ColorUtilities.ConvertHsvToRgb(360 * spectrumPoint, 1, 1, 1);
            SetValue(SelectedSpectrumColorProperty, color);
            shouldFindPoint = false;
            // Saturation and value are read back from the current RGB rather than from the marker
            // position.
            HsvColor old = ColorUtilities.ConvertRgbToHsv(this.color.R, this.color.G, this.color.B);
            this.color = ColorUtilities.ConvertHsvToRgb(360 * spectrumPoint, old.S, old.V, this.color.A / 255D);
            SetValue(PreviewColorProperty, this.color);
            SetValue(HexadecimalStringProperty, GetColorString());
            shouldFindPoint = true;
        }

        #endregion
    }
}
