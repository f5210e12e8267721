using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Selroto.Media.Controls.Wpf.Imaging
{
    /// <summary>
    /// This control is the main crop control. 
    /// </summary>
    [TemplatePart(Name = "PART_CropRectangle", Type = typeof(UIElement))]
    [TemplatePart(Name = "PART_SelectionRectangle", Type = typeof(SelectionRectangle))]
    [TemplatePart(Name = "PART_OverlayCanvas", Type = typeof(Canvas))]
    public class SelectionOverlay : Control
    {
        # region callback functions and actions

        /// <summary>
        /// the callback for deciding what to do if the selection rectangle change.
        /// </summary>
        public static readonly DependencyProperty SelectionRectProperty =
            DependencyProperty.Register(
            "SelectionRect",
            typeof(Rect),
            typeof(SelectionOverlay),
            new UIPropertyMetadata(Rect.Empty, SelectionRectChanged));

        /// <summary>
        /// the inner bounds of the selection. All changes made with this control is inside of the inner bounds.
        /// </summary>
        public static readonly DependencyProperty InnerBoundsProperty =
            DependencyProperty.Register(
            "InnerBounds", typeof(Rect), typeof(SelectionOverlay), new UIPropertyMetadata(Rect.Empty));

        /// <summary>
        /// the outer bounds of the selection. All changes made with this control is outside of the outer bounds.
        /// </summary>
        public static readonly DependencyProperty OuterBoundsProperty =
            DependencyProperty.Register(
           "OuterBounds", typeof(Rect), typeof(SelectionOverlay), new UIPropertyMetadata(Rect.Empty));

        /// <summary>
        /// callback if the information have changed something
        /// </summary>
        public static readonly DependencyProperty AspectInfoProperty =
            DependencyProperty.Register(
            "AspectInfo",
            typeof(CropInfo),
            typeof(SelectionOverlay),
            new UIPropertyMetadata(new CropInfo(), AspectInfoChanged));

        /// <summary>
        /// the border thickness of the crop rect
        /// </summary>
        public static readonly DependencyProperty CropRectangleBorderThicknessProperty =
            DependencyProperty.Register(
            "CropRectangleBorderThickness",
            typeof(double),
            typeof(SelectionOverlay),
            new UIPropertyMetadata(1.0));

        static SelectionOverlay()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(SelectionOverlay), new FrameworkPropertyMetadata(typeof(SelectionOverlay)));
        }

        public SelectionOverlay()
        {
            ThumbHandler = new ThumbHandler();
            // AspectInfoChanged keeps this in sync from now on. The default CropInfo in the
            // metadata is one instance shared by every overlay that has not set its own.
            ThumbHandler.CropInfo = AspectInfo;

            MouseDown += OnPreviewMouseDown;
            MouseMove += OnPreviewMouseMove;
            MouseUp += OnPreviewMouseUp;
        }

        /// <summary>
        /// see description on <see cref="AspectInfoProperty"/>
        /// </summary>
        public CropInfo AspectInfo
        {
            get { return (CropInfo)GetValue(AspectInfoProperty); }
            set { SetValue(AspectInfoProperty, value); }
        }

        /// <summary>
        /// see description on <see cref="OuterBoundsProperty"/>
        /// </summary>
        public Rect OuterBounds
        {
            get { return (Rect)GetValue(OuterBoundsProperty); }
            set { SetValue(OuterBoundsProperty, value); }
        }

        /// <summary>
        /// see description on <see cref="InnerBoundsProperty"/>
        /// </summary>
        public Rect InnerBounds
        {
            get { return (Rect)GetValue(InnerBoundsProperty); }
            set { SetValue(InnerBoundsProperty, value); }
        }

        /// <summary>
        /// see description on <see cref="SelectionRectProperty"/>
        /// </summary>
        public Rect SelectionRect
        {
            get { return (Rect)GetValue(SelectionRectProperty); }
            set { SetValue(SelectionRectProperty, value); }
        }

        /// <summary>
        /// see description on <see cref="CropRectangleBorderThicknessProperty"/>
        /// </summary>
        public double CropRectangleBorderThickness
        {
            get { return (double)GetValue(CropRectangleBorderThicknessProperty); }
            set { SetValue(CropRectangleBorderThicknessProperty, value); }
        }
        #endregion

        #region MEMBERS AND PROPERTIES

        protected Canvas OverlayCanvas { get; private set; }
        protected SelectionRectangle SelectionRectangle { get; private set; }
        protected CropRectangle CropRectangle { get; private set; }
        protected readonly ThumbHandler ThumbHandler;
        
        private Point mouseDownPoint;

        #endregion

        #region METHODS

        /// <summary>
        /// Look at description to <see cref="Control.OnApplyTemplate"/>
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            OverlayCanvas = GetTemplateChild("PART_OverlayCanvas") as Canvas;
            SelectionRectangle = GetTemplateChild("PART_SelectionRectangle") as SelectionRectangle;
            CropRectangle = GetTemplateChild("PART_CropRectangle") as CropRectangle;
            
            // Each thumb maps to the ThumbHandler method for that handle, and all of them go
            // through HandleDrag.
            CropRectangle.CenterThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleCenter, e);
            CropRectangle.TopLeftThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleNorthWest, e);
            CropRectangle.TopCenterThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleCenterNorth, e);
            CropRectangle.TopRightThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleNorthEast, e);
            CropRectangle.CenterRightThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleCenterEast, e);
            CropRectangle.BottomRightThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleSouthEast, e);
            CropRectangle.CenterBottomThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleCenterSouth, e);
            CropRectangle.BottomLeftThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleSouthWest, e);
            CropRectangle.CenterLeftThumbDragged += (s, e) => HandleDrag(ThumbHandler.HandleCenterWest, e);
            
            SizeChanged += OnSizeChanged;
            // Both sizes are tracked because the bounds come from the canvas's actual size, which
            // can change without the control's size changing.
            OverlayCanvas.SizeChanged += OnSizeChanged;

            CalculateCropRectangle();
        }

        /// <summary>
        /// resets the selection rectangle and inner and outer bounds
        /// </summary>
        public virtual void ClearCropRectangle()
        {
            SelectionRect = Rect.Empty;
            OuterBounds = Rect.Empty;
            InnerBounds = Rect.Empty;
        }
        
        /// <summary>
        /// called internally if the size of the control have changed.
        /// </summary>
        /// <param name="sender">the sender of the event</param>
        /// <param name="e">the event</param>
        protected virtual void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            CalculateCropRectangle();
        }

        /// <summary>
        /// set the selection rect to <code>cropRectInUnits</code>
        /// </summary>
        /// <param name="cropRectInUnits">the crop rectangle.</param>
        protected virtual void SetSelectionRect(Rect cropRectInUnits)
        {
            // An empty rect is ignored, so SelectionRect keeps its last value; only
            // ClearCropRectangle resets it.
            if (cropRectInUnits != Rect.Empty)
            {
                SelectionRect = cropRectInUnits;
            }
        }

        /// <summary>
        /// calculate the where the crop rectangle should be placed and its sizes.
        /// </summary>
        protected void CalculateCropRectangle()
        {
            // This is also reached from the SelectionRect change callback before the template is
            // applied, while CropRectangle is still null. In that case the rectangle is only
            // hidden and the bounds are reset.
            if (SelectionRect != Rect.Empty && CropRectangle != null && ThumbHandler != null)
            {
                CropRectangle.Visibility = Visibility.Visible;
                // Bounds must be refreshed before any handler runs, because the handlers clamp
                // against the canvas size at that moment. This runs again on every size change.
                ThumbHandler.Bounds = CalculateOuterBounds();
                // With Ratio 1, the minimum side enforced by ThumbHandler is one canvas unit.
                ThumbHandler.Ratio = 1;
                SetCropRectangleOnScreen(SelectionRect);
            }
            else
            {
                if (CropRectangle != null)
                {
                    CropRectangle.Visibility = Visibility.Hidden;
                }
                OuterBounds = Rect.Empty;
                InnerBounds = Rect.Empty;
            }
        }

        /// <summary>
        /// sets the crop rectangle on the screen and calculation and sets <see cref="OuterBounds"/> and <see cref="InnerBounds"/>
        /// </summary>
        /// <param name="rect">the rect</param>
        protected virtual void SetCropRectangleOnScreen(Rect rect)
        {
            var boundsRectInOverlayCanvasUnits = AddSpacing(rect, CropRectangleBorderThickness);
            Canvas.SetLeft(CropRectangle, boundsRectInOverlayCanvasUnits.X);
            Canvas.SetTop(CropRectangle, boundsRectInOverlayCanvasUnits.Y);
            CropRectangle.Width = boundsRectInOverlayCanvasUnits.Width;
            CropRectangle.Height = boundsRectInOverlayCanvasUnits.Height;
            OuterBounds = CalculateOuterBounds();
            // InnerBounds includes the border padding from AddSpacing, so it is larger than
            // SelectionRect by the thickness on each side.
            InnerBounds = boundsRectInOverlayCanvasUnits;
        }
        
        /// <summary>
        /// calculates the outer bounds
        /// </summary>
        protected virtual Rect CalculateOuterBounds()
        {
            return new Rect(0, 0, OverlayCanvas.ActualWidth, OverlayCanvas.ActualHeight);
        }
        
        #endregion

        #region EVENTHANDLERS

        /// <summary>
        /// called if the aspect info have been changed.
        /// </summary>
        /// <param name="d">the dependency object</param>
        /// <param name="e">the event</param>
        private static void AspectInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selectionOverlay = d as SelectionOverlay;
            if (selectionOverlay != null)
            {
                CropInfo cropInfo = e.NewValue as CropInfo;
                if (cropInfo != null)
                {
                    selectionOverlay.ThumbHandler.CropInfo = cropInfo;
                    // A new aspect info drops the current selection and both bounds.
                    selectionOverlay.ClearCropRectangle();
                }
            }
        }

        /// <summary>
        /// called if the selection have changed
        /// </summary>
        /// <param name="d">the dependency object</param>
        /// <param name="e">the event</param>
        private static void SelectionRectChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var selection = d as SelectionOverlay;
            if (selection != null)
            {
                selection.CalculateCropRectangle();
            }
        }

        /// <summary>
        /// addes spacings to <code>rect</code>
        /// </summary>
        private static Rect AddSpacing(Rect rect, double cropRectangleBorderThickness)
        {
            // Net effect is X and Y minus the thickness, and width and height plus twice the
            // thickness, so the border is drawn outside the selection. Example: selection (10, 10,
            // 100, 50) with thickness 2 gives (8, 8, 104, 54).
            var spacing = 1 - cropRectangleBorderThickness;
            return new Rect(
                rect.X - 1 + spacing,
                rect.Y - 1 + spacing,
                rect.Width + 2 - (spacing * 2),
                rect.Height + 2 - (spacing * 2));
        }

        #region Mouse

        /// <summary>
        /// is called if the mouse down have pressed
        /// </summary>
        private void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press with exactly Control held is skipped; Control together with Shift still
            // starts a new selection. Only the left button starts one.
            if (Keyboard.Modifiers != ModifierKeys.Control)
            {
                if (e.ChangedButton == MouseButton.Left)
                {
                    mouseDownPoint = e.GetPosition(OverlayCanvas);
                    // Hit testing is turned off so the thumbs do not react while a new selection
                    // is drawn over them; mouse up turns it back on. Capture keeps move and up
                    // events arriving after the pointer leaves the canvas.
                    CropRectangle.IsHitTestVisible = false;
                    OverlayCanvas.CaptureMouse();
                }
            }
        }

        /// <summary>
        /// is called if the mouse up have pressed
        /// </summary>
        private void OnPreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            // This runs on any button release, including when no selection was started.
            OverlayCanvas.ReleaseMouseCapture();
            CropRectangle.IsHitTestVisible = true;
            // The rubber band becomes visible only after the pointer has moved inside the canvas,
            // so a plain click leaves the current selection unchanged.
            if (SelectionRectangle.Visibility == Visibility.Visible)
            {
                Rect selectionRectangleRect = new Rect(Canvas.GetLeft(SelectionRectangle), Canvas.GetTop(SelectionRectangle), SelectionRectangle.Width, SelectionRectangle.Height);
                SetSelectionRect(selectionRectangleRect);

                if (OverlayCanvas.Children.Contains(SelectionRectangle))
                {
                    // The rubber band is removed after every selection and added again by
                    // AddSelectionRectangle on the next drag.
                    OverlayCanvas.Children.Remove(SelectionRectangle);
                }
                SelectionRectangle.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// is called if the mose have moved
        /// </summary>
        private void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            Point mousePoint = e.GetPosition(OverlayCanvas);

            if (OverlayCanvas.IsMouseCaptured)
            {
                // Outside the canvas the rubber band is updated but never made visible. The lower
                // limits are exclusive and the upper ones inclusive.
                if (mousePoint.X > 0 && mousePoint.X <= OverlayCanvas.ActualWidth && mousePoint.Y > 0 && mousePoint.Y <= OverlayCanvas.ActualHeight)
                {
                    AddSelectionRectangle();
                }
                // The press point stays the anchor for the whole drag.
                Rect newSelection = SelectionRectangle.UpdateSelection(mouseDownPoint, mousePoint, OverlayCanvas, AspectInfo.HasAspectRatio, AspectInfo.AspectRatio);
                UpdateSelectionRectangle(newSelection);
            }
        }

        /// <summary>
        /// Adds the <see cref="SelectionRectangle"/> control to the canvas.
        /// </summary>
        private void AddSelectionRectangle()
        {
            // This is set on each move so the rubber band uses the same thickness as the crop
            // border.
            SelectionRectangle.StrokeThickness = CropRectangleBorderThickness;
            if (!OverlayCanvas.Children.Contains(SelectionRectangle))
            {
                OverlayCanvas.Children.Add(SelectionRectangle);
            }
            SelectionRectangle.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// update 
        /// </summary>
        private void UpdateSelectionRectangle(Rect rect)
        {
            Canvas.SetLeft(SelectionRectangle, rect.X);
            Canvas.SetTop(SelectionRectangle, rect.Y);
            SelectionRectangle.Width = rect.Width;
            SelectionRectangle.Height = rect.Height;
        }
        #endregion

        #region Drag

        /// <summary>
        /// handles all the thumb drags.
        /// </summary>
        /// <param name="handler">the thumb handler method to apply</param>
        /// <param name="e">the event</param>
        private void HandleDrag(HandleDragAction handler, DragDeltaEventArgs e)
        {
            // The on-screen crop rectangle holds the state between drag deltas. It is read here,
            // adjusted by the handler, and written back through SelectionRect, whose change
            // callback repositions it.
            var rect = GetCropRectangleFromScreen();
            handler(ref rect, e.HorizontalChange, e.VerticalChange);
            SetSelectionRect(rect);
        }

        /// <summary>
        /// gets the crop rectangle from screen
        /// </summary>
        private Rect GetCropRectangleFromScreen()
        {
            Rect rect = new Rect(
                Canvas.GetLeft(CropRectangle),
                Canvas.GetTop(CropRectangle),
                CropRectangle.ActualWidth,
                CropRectangle.ActualHeight);

            return RemoveSpacing(rect);
        }

        /// <summary>
        /// removves spacings from <code>rect</code>
        /// </summary>
        private Rect RemoveSpacing(Rect rect)
        {
            // This is the exact inverse of AddSpacing. The two must change together, or each drag
            // delta would grow or shrink the selection by twice the thickness. Example: (8, 8,
            // 104, 54) with thickness 2 gives back (10, 10, 100, 50).
            var spacing = 1 - CropRectangleBorderThickness;
            return new Rect(
                rect.X + 1 - spacing,
                rect.Y + 1 - spacing,
                rect.Width - 2 + (spacing * 2),
                rect.Height - 2 + (spacing * 2));
        }

        #endregion

        #endregion

        #region Nested Types

        private delegate void HandleDragAction(ref Rect rect, double horizontalChange, double verticalChange);

        #endregion
    }
}
