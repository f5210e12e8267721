/*
 * Draws vector icons, optionally combined with a status badge, on WPF Path and ContentControl
 * elements through two attached properties, Icon and Status. Setting either property runs a change
 * callback that rebuilds the element's geometry from both current values and then refreshes a
 * status adorner on the resulting Path. Icon shapes come from a static table of path-markup
 * strings, parsed on first use into frozen geometries kept in a parallel cache indexed by enum
 * value minus one. When an icon and an Error or Warning status are both set, a band around the
 * badge corner is cut out of the icon, and the adorner paints the badge into that gap; a status
 * with no icon draws a dedicated status geometry instead. Badge fills come from application
 * resources that are looked up lazily and cached.
 */
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Selroto.UI.Styles
{
    /// <summary>
    /// Holds the attached properties and their helpers. The attached values live on the target
    /// objects, while the parsed geometry cache and the resolved brushes are process-wide static
    /// state shared by every element that uses them.
    /// </summary>
    public static class Icons
    {
        /// <summary>
        /// Attached property holding the icon to show. Its default is Icon.None, so the change
        /// callback runs only once a caller sets a different value. The callback then rebuilds the
        /// target using this value together with the current Status.
        /// </summary>
        public static readonly DependencyProperty IconProperty = DependencyProperty.RegisterAttached(
            "Icon",
            typeof(Icon),
            typeof(Icons),
            new PropertyMetadata(Icon.None, IconChangedCallback));

        /// <summary>
        /// Attached property for the status badge. Its callback rebuilds the target the same way a
        /// change of Icon does, reading the current Icon from the object, so the two properties can
        /// be set in either order with the same final result.
        /// </summary>
        public static readonly DependencyProperty StatusProperty = DependencyProperty.RegisterAttached(
            "Status",
            typeof (StatusIcon),
            typeof (Icons),
            new PropertyMetadata(StatusIcon.None, StatusChangedCallback));

        /// <summary>
        /// Category groups the property in the designer's property grid. The browsable-for-type
        /// attributes offer it only on Path and ContentControl, which are the only two target types
        /// UpdateIcon renders into.
        /// </summary>
        [Category("Selroto.UI")]
        [AttachedPropertyBrowsableForType(typeof(Path))]
        [AttachedPropertyBrowsableForType(typeof(ContentControl))]
        public static StatusIcon GetStatus(DependencyObject obj)
        {
            // Unboxes the stored value. The property was registered with StatusIcon.None as its
            // default, so an object without a set value yields None rather than null.
            return (StatusIcon)obj.GetValue(StatusProperty);
        }

        /// <summary>
        /// Setting a value different from the current one triggers StatusChangedCallback, which
        /// rebuilds the target's Content or Data. Setting the same value again raises no callback.
        /// </summary>
        public static void SetStatus(DependencyObject obj, StatusIcon value)
        {
            obj.SetValue(StatusProperty, value);
        }

        /// <summary>
        /// Carries the same designer metadata as the Status accessor, so both properties appear
        /// together on Path and ContentControl.
        /// </summary>
        [Category("Selroto.UI")]
        [AttachedPropertyBrowsableForType(typeof(Path))]
        [AttachedPropertyBrowsableForType(typeof(ContentControl))]
        public static Icon GetIcon(DependencyObject obj)
        {
            // Returns Icon.None for objects where the property was never set, because that is the
            // registered default.
            return (Icon)obj.GetValue(IconProperty);
        }

        /// <summary>
        /// A real change triggers IconChangedCallback. Setting both Icon and Status rebuilds the
        /// target twice, once for each property.
        /// </summary>
        public static void SetIcon(DependencyObject obj, Icon value)
        {
            obj.SetValue(IconProperty, value);
        }

        /// <summary>
        /// Change callback for Icon. It rebuilds the element from the new icon and the current
        /// status, then updates the adorner on whatever Path UpdateIcon returns.
        /// </summary>
        private static void IconChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The new value is unboxed here for UpdateAdorner, while UpdateIcon receives the boxed
            // value and runs its own None and UnsetValue checks.
            var icon = (Icon) e.NewValue;
            // The order matters. UpdateIcon must run first because it refreshes or creates the
            // Path that the adorner attaches to. For a ContentControl target, that Path is a new
            // instance inside a new AdornerDecorator, so the adorner lookup runs against the fresh
            // element.
            UpdateAdorner(UpdateIcon(d, e.NewValue), icon, GetStatus(d));
        }

        /// <summary>
        /// Rebuilds the visual for d from newValue and d's current Status. It returns the Path now
        /// showing the result: d itself when d is a Path, a newly created Path when d is a
        /// ContentControl, or null when nothing is to be shown or d is neither type.
        /// </summary>
        private static Path UpdateIcon(DependencyObject d, object newValue)
        {
            // Status is read from d rather than passed in, so both change callbacks can share this
            // method. Inside StatusChangedCallback the property already holds its new value when
            // this read happens.
            var status = GetStatus(d);
            // The target is emptied only when there is neither an icon nor a status; a status
            // alone still produces a status-only geometry. For example, Icon None with Status
            // Warning gives false here, so the warning geometry is shown.
            var doHideControl = (newValue == null || newValue == DependencyProperty.UnsetValue || ((Icon) newValue) == Icon.None) && status == StatusIcon.None;

            // Typed copy of the new icon, used for the geometry lookup and for deciding whether to
            // bind Fill to Foreground below.
            var iconPath = (Icon) newValue; 
            // Stays null for targets that are neither Path nor ContentControl, so UpdateAdorner
            // then has nothing to adorn.
            Path iconElement = null;
            // Path and ContentControl sit on separate branches of the WPF class tree, so at most
            // one of these two branches runs for a given target.
            if (d is Path)
            {
                // A Path target is reused as it is. Only its Data changes, so its own Fill,
                // Stretch and size settings stay in force, and no status brush is applied to it.
                iconElement = (Path) d;
                // Setting Data to null hides the shape but keeps the element. Otherwise the shared
                // frozen geometry from the cache, or a new combined geometry built from it, is
                // assigned.
                iconElement.Data = doHideControl ? null : GetGeometryIcon(iconPath, status);
            }
            else if (d is ContentControl)
            {
                var control = (ContentControl) d;
                // A ContentControl gets a brand-new Path on each change. GetPathIcon returns null
                // for an empty request, and returns a status-only Path with its status brush
                // already set as Fill.
                iconElement = doHideControl ? null : GetPathIcon(iconPath, status);
                // Only real icons follow the control's Foreground. Status-only shapes keep the
                // fill GetPathIcon chose, so the binding is skipped for Icon.None. For example,
                // Status Error with no icon keeps the error brush even when Foreground changes.
                if (iconElement != null && iconPath != Icon.None)
                {
                    // The binding's Source is the control itself, so the icon's Fill tracks
                    // control.Foreground, including later changes, without depending on any
                    // DataContext.
                    var binding = new Binding("Foreground") { Source = control };
                    iconElement.SetBinding(Shape.FillProperty, binding);
                }
                // In this branch, Content is replaced on every change, even when iconElement is
                // null. The AdornerDecorator provides an adorner layer directly above the Path, so
                // UpdateAdorner finds one wherever the control sits in the tree.
                control.Content = new AdornerDecorator { Child = iconElement };
            }
            // The Path is returned so the caller attaches or removes the status adorner on the
            // exact element being drawn.
            return iconElement;
        }

        /// <summary>
        /// Builds a standalone Path for a ContentControl. It fetches the geometry, wraps it with
        /// uniform stretch, and fills status-only requests with the matching status brush.
        /// </summary>
        private static Path GetPathIcon(Icon icon, StatusIcon status)
        {
            // This is the same lookup used for Path targets, so a ContentControl and a Path given
            // the same Icon and Status show the same shape.
            var geometry = GetGeometryIcon(icon, status);
            if (geometry == null)
            {
                // Invalid icon, i.e. Icon.None.
                return null;
            }

            // Stretch.Uniform scales the geometry to the space the Path gets while keeping its
            // proportions.
            var path = new Path {Data = geometry, Stretch = Stretch.Uniform};
            // Only status-only Paths get a fixed Fill here. A Path for a real icon gets its Fill
            // from the Foreground binding that UpdateIcon sets up.
            if (icon == Icon.None)
            {
                // Icon None together with Status None cannot reach this switch, because
                // GetGeometryIcon returns null for that pair and the method has already returned.
                switch (status)
                {
                    // The brushes come from StatusBrushes and can be null when no Application
                    // exists or the resource is missing; a Path with a null Fill paints no
                    // interior.
                    case StatusIcon.Error:
                        path.Fill = StatusBrushes.ErrorBrush;
                        break;
                    case StatusIcon.Warning:
                        path.Fill = StatusBrushes.WarningBrush;
                        break;
                    case StatusIcon.Info:
                        path.Fill = StatusBrushes.InfoBrush;
                        break;
                    case StatusIcon.OK:
                        path.Fill = StatusBrushes.OKBrush;
                        break;
                }
            }
            return path;
        }

        /// <summary>
        /// Chooses the geometry for an icon and status pair. It returns a status-only shape when
        /// the icon is None, the plain icon when there is no status, and the icon with a band cut
        /// around the badge corner when both are set.
        /// </summary>
        private static Geometry GetGeometryIcon(Icon icon, StatusIcon status)
        {
            // Icon.None selects one of the status entries of the same geometry table, so
            // status-only shapes go through the same cache as ordinary icons.
            if (icon == Icon.None)
            {
                // Status icon only
                switch (status)
                {
                    // The four status cases reuse reserved Icon values. Any StatusIcon not listed
                    // here, None included, falls out of the switch to the null return at the end.
                    case StatusIcon.Error:
                        return VerifyIconGeometry(Icon.StatusAndNotifications_Error);
                    case StatusIcon.Warning:
                        return VerifyIconGeometry(Icon.StatusAndNotifications_Warning);
                    case StatusIcon.Info:
                        return VerifyIconGeometry(Icon.StatusAndNotifications_Info);
                    case StatusIcon.OK:
                        return VerifyIconGeometry(Icon.StatusAndNotifications_OK);
                }
            }
            else
            {
                // Either icon only or icon + status icon
                var iconGeometry = VerifyIconGeometry(icon);
                // When a status is present, the status border is subtracted from the icon so the
                // badge drawn later by the adorner has clear space. For statuses other than Error
                // and Warning the border is empty, and the icon stays unchanged.
                if (status != StatusIcon.None)
                {
                    // It is assumed that the icon is square
                    var statusBorder = GetStatusBorderGeometries(status, iconGeometry);
                    // Each call builds a new CombinedGeometry around the shared cached geometry.
                    // This result is neither frozen nor cached, so every rebuild allocates a new
                    // one.
                    return new CombinedGeometry(GeometryCombineMode.Exclude, iconGeometry, statusBorder);
                }
                // For a plain icon, the shared frozen instance from the cache is returned
                // directly, so several elements can display the same geometry object.
                return iconGeometry;
            }
            // This is reached only for Icon.None combined with a status the switch does not list.
            // Callers treat null as "show nothing".
            return null;
        }

        /// <summary>
        /// Lazily parses and caches the geometry for an Icon value. Enum values map to table slots
        /// offset by one: value 1 reads slot 0 and value 2 reads slot 1. Values below 1 or past the
        /// end of the table yield null instead of throwing.
        /// </summary>
        private static Geometry VerifyIconGeometry(Icon icon)
        {
            var index = (int)icon - 1;
            // The bounds check rejects integer values at or below zero as well as any value for
            // which the table has no entry.
            if (index < 0 || index >= geometrycache.Length)
            {
                return null;
            }
            // Parsing happens only on the first request for each slot; later requests return the
            // cached object.
            if (geometrycache[index] == null)
            {
                // Parse interprets the path markup. The cast relies on Parse producing a
                // StreamGeometry for this kind of markup.
                geometrycache[index] = (StreamGeometry) Geometry.Parse(geometryData[index]);
                // Freezing makes the geometry immutable. This lets the single cached instance be
                // shared by every Path and CombinedGeometry that uses it, and frozen Freezables
                // can also be read from other threads.
                geometrycache[index].Freeze();
            }
            return geometrycache[index];
        }

        /// <summary>
        /// Change callback for Status. It mirrors IconChangedCallback with the roles swapped: it
        /// reads the current Icon from d and takes the new status from the event.
        /// </summary>
        private static void StatusChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var icon = GetIcon(d);
            var status = (StatusIcon) e.NewValue;
            // The current icon from GetIcon is passed, so UpdateIcon's None check sees the icon
            // actually set on d. The new status is already stored on d and is read again inside
            // UpdateIcon.
            UpdateAdorner(UpdateIcon(d, icon), icon, status);
        }

        /// <summary>
        /// Removes every StatusAdorner on the element, then adds a new one only when both an icon
        /// and a status are set. As a result, each element carries at most one StatusAdorner.
        /// Status-only shapes need no adorner, because their geometry already is the status symbol.
        /// </summary>
        private static void UpdateAdorner(Path element, Icon icon, StatusIcon status)
        {
            // Null means nothing is displayed or the target type is unsupported, so there is
            // nothing to adorn.
            if (element != null)
            {
                // The layer is found by walking up the visual tree. For a ContentControl, the new
                // AdornerDecorator provides it. For a Path target, it depends on the Path's
                // ancestors; when none is found, no badge is added.
                var layer = AdornerLayer.GetAdornerLayer(element);
                if (layer != null)
                {
                    // GetAdorners returns null when the element has no adorners at all, hence the
                    // check.
                    var adorners = layer.GetAdorners(element);
                    if (adorners != null)
                    {
                        // Always clear old adorners.
                        foreach (var adorner in adorners.OfType<StatusAdorner>())
                        {
                            // Only StatusAdorner instances are removed, so adorners added by other
                            // code to the same element remain.
                            layer.Remove(adorner);
                        }
                    }
                    // This uses the same condition as the Exclude branch in GetGeometryIcon. For
                    // example, Icon set with Status Info adds an adorner, but its Info geometries
                    // are empty, so it paints nothing.
                    if (icon != Icon.None && status != StatusIcon.None)
                    {
                        // The adorner captures the status at construction. A later status change
                        // removes it and creates a new one rather than updating it.
                        layer.Add(new StatusAdorner(element, status));
                    }
                }
            }
        }
        
#region Status stuff

        /// <summary>
        /// Builds the band to cut from an icon so the badge has clear space, in the icon geometry's
        /// own coordinates. w is one sixteenth of the icon height, so a 16-unit icon gets a band 1
        /// unit wide. Statuses other than Error and Warning get an empty geometry.
        /// </summary>
        private static Geometry GetStatusBorderGeometries(StatusIcon status, Geometry iconGeometry)
        {
            // These are the bounds of the unscaled geometry, not of any element. The cut therefore
            // lives in the icon's own coordinate space, and the adorner repeats the same
            // proportions in element units.
            var bounds = iconGeometry.Bounds;
            // r is the right edge. All badge positions are measured back from it and from the
            // bottom edge, so the badge sits in the bottom-right corner.
            var r = bounds.Right;
            // Both directions are derived from the height, which matches the adorner only for a
            // square icon, as the earlier comment notes.
            var w = bounds.Height / 16.0;
            // Error uses a rounded square badge and Warning a triangle; each gets a band shaped to
            // match.
            if (status == StatusIcon.Error)
            {
                // Worked example for bounds 0..16: w = 1, cy = 16 - 8 - 1 = 7 and cx = 16 - 8 - 1
                // = 7. The inner square then spans (7,7) to (16,16), and the outer one spans (6,6)
                // to (16,16).
                var cy = bounds.Bottom - bounds.Height / 2.0 - w;
                var cx = r - bounds.Height / 2.0 - w;
                // Both rectangles share the bottom-right corner of the bounds. Excluding the inner
                // from the outer therefore leaves a strip of width w only along the top and left
                // of the badge square, with corners rounded by w.
                var outer = new RectangleGeometry(new Rect(new Point(cx - w, cy - w), bounds.BottomRight), w, w);
                var inner = new RectangleGeometry(new Rect(new Point(cx, cy), bounds.BottomRight), w, w);
                // Transform.Identity keeps the result in the icon's coordinates; the caller then
                // excludes this strip from the icon itself.
                return Geometry.Combine(outer, inner, GeometryCombineMode.Exclude, Transform.Identity);
            }
            // For Warning, the inner triangle is the badge area. The outer triangle extends it by
            // w to the left and right and by 2w upward at the apex, leaving a triangular band.
            if (status == StatusIcon.Warning)
            {
                // Geometry expansion.
                var cy = bounds.Bottom - bounds.Height / 2.0 - 3.0 * w;
                // Worked example for bounds 0..16: w = 1, cy = 16 - 8 - 3 = 5 and cx = 5. Then r2
                // = (16 + 5) / 2 = 10.5, which puts the apex x over the middle of the base.
                var cx = r - bounds.Height / 2.0 - 3.0 * w;
                var r2 = (r + cx) / 2.0;
                // For the example above, the outer triangle is M 17 16 H 4 L 10.5 3 Z. Invariant
                // formatting keeps '.' as the decimal separator, because the path parser would
                // read a comma as a coordinate separator.
                var eGeom = string.Format(NumberFormatInfo.InvariantInfo, warningGeomFormat, bounds.Right+w, bounds.Bottom, cx-w, r2, cy-2.0*w);
                // The inner triangle is M 16 16 H 5 L 10.5 5 Z, which matches the triangle the
                // adorner fills for a 16 by 16 element.
                var iGeom = string.Format(NumberFormatInfo.InvariantInfo, warningGeomFormat, bounds.Right,   bounds.Bottom, cx, r2, cy);
                // Both strings are parsed again on every call. The excluded difference is the
                // triangular band that GetGeometryIcon then cuts from the icon.
                return Geometry.Combine(Geometry.Parse(eGeom), Geometry.Parse(iGeom), GeometryCombineMode.Exclude, Transform.Identity);
            }
            // Info, OK and any other status produce no cut, so the icon is shown whole.
            return Geometry.Empty;
        }

        /// <summary>
        /// Lazily resolved brushes from application resources, with one fill brush and one line
        /// brush per status. A brush is kept once a lookup succeeds; a failed lookup is retried on
        /// the next access.
        /// </summary>
        private static class StatusBrushes
        {
            /// <summary>
            /// Backing fields passed by ref to GetBrush, which writes the found brush into them.
            /// Null means the brush has not been found yet.
            /// </summary>
            private static Brush errorBrush;
            private static Brush errorLineBrush;
            private static Brush warningBrush;
            private static Brush warningLineBrush;
            private static Brush infoBrush;
            private static Brush infoLineBrush;
            private static Brush okBrush;
            private static Brush okLineBrush;

            /// <summary>
            /// Each property delegates to GetBrush with its own field and resource key. Several
            /// line brushes share one key but keep separate cache fields, so each one resolves
            /// independently.
            /// </summary>
            internal static Brush ErrorBrush
            {
                get { return GetBrush(ref errorBrush, "SelrotoRed_Brush"); }
            }

            internal static Brush ErrorLineBrush
            {
                get { return GetBrush(ref errorLineBrush, "SelrotoGrey010_Brush"); }
            }

            internal static Brush WarningBrush
            {
                get { return GetBrush(ref warningBrush, "SelrotoOrange_Brush"); }
            }

            internal static Brush WarningLineBrush
            {
                get { return GetBrush(ref warningLineBrush, "SelrotoGrey090_Brush"); }
            }

            internal static Brush InfoBrush
            {
                get { return GetBrush(ref infoBrush, "SelrotoBlue_Gradient01_Brush"); }
            }

            internal static Brush InfoLineBrush
            {
                get { return GetBrush(ref infoLineBrush, "SelrotoGrey090_Brush"); }
            }

            internal static Brush OKBrush
            {
                get { return GetBrush(ref okBrush, "SelrotoGreen_Gradient01_Brush"); }
            }

            internal static Brush OKLineBrush
            {
                get { return GetBrush(ref okLineBrush, "SelrotoGrey090_Brush"); }
            }

            /// <summary>
            /// Returns the cached brush when there is one. Otherwise it looks the key up through
            /// Application.TryFindResource, stores the result in the referenced field and returns
            /// it.
            /// </summary>
            private static Brush GetBrush(ref Brush brush, string key)
            {
                // Once a brush is cached, later changes to the application resources under that
                // key are not picked up.
                if (brush != null)
                {
                    return brush;
                }
                // The lookup goes through the application object, so it sees application-level and
                // system resources but not resources defined only on individual elements.
                var application = Application.Current;
                // When there is no Application object, nothing is cached, so a later call made
                // while an Application exists can still succeed.
                if (application == null)
                {
                    // Designer scenario.
                    return null;
                }
                // TryFindResource returns null instead of throwing for a missing key, and the
                // as-cast turns a non-Brush resource into null. In both cases the field stays null
                // and the lookup repeats next time.
                brush = application.TryFindResource(key) as Brush;
                return brush;
            }
        }

        /// <summary>
        /// Draws the status badge over an adorned Path: a filled badge shape in the status brush
        /// plus a mark in a second brush. Both are sized from the adorner's own ActualWidth and
        /// ActualHeight.
        /// </summary>
        private class StatusAdorner : Adorner
        {
            /// <summary>
            /// Captured once; to show a different status, UpdateAdorner replaces the adorner.
            /// </summary>
            private readonly StatusIcon status;
            /// <summary>
            /// The brushes are resolved at construction, so a resource that becomes available later
            /// is used only by adorners created after that point.
            /// </summary>
            private readonly Brush renderBrush;
            private readonly Brush lineBrush;

            /// <summary>
            /// The base constructor ties the adorner to adornedElement, and the adorner layer sizes
            /// and positions it over that element.
            /// </summary>
            public StatusAdorner(UIElement adornedElement, StatusIcon status) : base(adornedElement)
            {
                this.status = status;
                // Selects the brush pair for the status. For an unlisted status, lineBrush keeps
                // its default null.
                switch (status)
                {
                    // Error uses its own line-brush key, while Warning, Info and OK share one.
                    case StatusIcon.Error:
                        renderBrush = StatusBrushes.ErrorBrush;
                        lineBrush = StatusBrushes.ErrorLineBrush;
                        break;
                    case StatusIcon.Warning:
                        renderBrush = StatusBrushes.WarningBrush;
                        lineBrush = StatusBrushes.WarningLineBrush;
                        break;
                    case StatusIcon.Info:
                        renderBrush = StatusBrushes.InfoBrush;
                        lineBrush = StatusBrushes.InfoLineBrush;
                        break;
                    case StatusIcon.OK:
                        renderBrush = StatusBrushes.OKBrush;
                        lineBrush = StatusBrushes.OKLineBrush;
                        break;
                    default:
                        // Not sure this will set the brush to null, keeping safe with this.
                        renderBrush = System.Windows.Media.Brushes.Transparent;
                        break;
                }
            }

            /// <summary>
            /// The fill is drawn first and the mark second, so the mark is painted over the badge.
            /// The null pen means only fills are drawn, with no outlines.
            /// </summary>
            protected override void OnRender(DrawingContext drawingContext)
            {
                // The geometry is recomputed on each render from the current size, so the badge
                // follows resizes of the adorned element.
                Geometry geometry = GetStatusGeometry(status, ActualWidth, ActualHeight);
                // A null brush, for example when the resource lookup found nothing, makes this
                // DrawGeometry call paint nothing.
                drawingContext.DrawGeometry(renderBrush, null, geometry);

                // The mark is positioned from the same w as the badge, so it stays inside the
                // badge at any size.
                geometry = GetLineGeometry(status, ActualWidth, ActualHeight);
                drawingContext.DrawGeometry(lineBrush, null, geometry);
            }

            /// <summary>
            /// Builds the badge shape in adorner coordinates. w = height / 16 matches the band
            /// width in GetStatusBorderGeometries, so when the icon is square and fills the
            /// element, the badge lands in the gap cut from the icon.
            /// </summary>
            private static Geometry GetStatusGeometry(StatusIcon status, double width, double height)
            {
                var w = height / 16.0;
                if (status == StatusIcon.Error)
                {
                    // Worked example for a 16 by 16 element: w = 1, r2 = 9 and dy = 7. This gives
                    // a 9 by 9 square at (7,7) with corner radius 1, the same square as the inner
                    // rectangle cut from the icon.
                    var r2 = height / 2.0 + w;
                    var dy = height - r2;
                    // The square is anchored bottom-right, so its right and bottom edges coincide
                    // with the element's edges.
                    return new RectangleGeometry(new Rect(width - r2, dy, r2, r2), w, w);
                }
                if (status == StatusIcon.Warning)
                {
                    // This is the same triangle as the inner one in GetStatusBorderGeometries,
                    // with the element's width and height as right and bottom. For 16 by 16: cy =
                    // 5, cx = 5 and r2 = 10.5, giving a base from (5,16) to (16,16) and an apex at
                    // (10.5,5).
                    var cy = height / 2.0 - 3.0*w;
                    var cx = width - height / 2.0 - 3.0 * w;
                    var r2 = (width + cx) / 2;
                    // Formatted with the invariant culture for the path parser, as in
                    // GetStatusBorderGeometries.
                    return Geometry.Parse(string.Format(NumberFormatInfo.InvariantInfo, warningGeomFormat, width, height, cx, r2, cy));
                }
                // Info, OK and other statuses draw no badge shape here.
                return Geometry.Empty;
            }

            /// <summary>
            /// Builds the mark drawn over the badge: a horizontal bar for Error and a vertical bar
            /// for Warning, each one w thick.
            /// </summary>
            private static Geometry GetLineGeometry(StatusIcon status, double width, double height)
            {
                var w = height / 16.0;
                if (status == StatusIcon.Error)
                {
                    // Worked example for a 16 by 16 element: r = 9, dy = 7, dx = 16 - 9 + 1 = 8, y
                    // = (16 + 7) / 2 - 0.5 = 11 and sw = 16 - 8 - 1 = 7. The bar therefore spans x
                    // 8 to 15 and y 11 to 12.
                    var r = height / 2.0 + w;
                    var dy = height - r;
                    var dx = width - r + w;
                    // y centres the bar vertically within the badge square, which runs from dy to
                    // the bottom: the midpoint is 11.5 in the example, minus half the bar's
                    // thickness.
                    var y = (height + dy) / 2.0 - 0.5*w;
                    // sw leaves a margin of w on each side inside the badge square, which runs
                    // from x 7 to 16 in the example.
                    var sw = width - dx - w;
                    // Radii of 0.5w horizontally and w vertically round the ends of the bar.
                    return new RectangleGeometry(new Rect(dx, y, sw, w), 0.5*w, w);
                }
                if (status == StatusIcon.Warning)
                {
                    // Uses the same triangle as GetStatusGeometry. For 16 by 16, the apex x is
                    // 10.5, and r2 here is shifted left by w/2 to 10 so the 1-wide bar is centred
                    // under the apex.
                    var cy = height / 2.0 - 3.0 * w;
                    var cx = width - height / 2.0 - 3.0 * w;
                    var r2 = ((width + cx) / 2) - 0.5 * w;
                    // The bar starts 3.5w below the apex, at 8.5 in the example, and runs 6w down
                    // to 14.5, which is above the triangle's base at 16.
                    var dy = cy + 3.5*w;
                    var sw = w;
                    var sh = 6.0*w;
                    return new RectangleGeometry(new Rect(r2, dy, sw, sh), w, 0.5*w);
                }
                // Info, OK and other statuses get no mark.
                return Geometry.Empty;
            }
        }

#endregion

#region Geometry
        /// <summary>
        /// Path markup template for the warning triangle: move to ({0},{1}), draw horizontally to x
        /// {2}, draw a line to the apex ({3},{4}) and close. So {0},{1} is the bottom-right corner
        /// and {2} is the left end of the base at the same y.
        /// </summary>
        private const string warningGeomFormat = "M {0} {1} H {2} L {3} {4} Z";

        /// <summary>
        /// Path markup strings in the WPF geometry mini-language, one per Icon value. An Icon whose
        /// integer value is n uses entry n - 1, which is the position the numbered comments mark.
        /// Inserting or removing an entry shifts every following icon, so the order must stay in
        /// step with the Icon enum.
        /// </summary>
        private static readonly string[] geometryData = 
        {
            // 1
            "M8,1C4.1,1,1,2.2,1,3.6v1.8C1,6.8,4.1,8,8,8s7-1.2,7-2.6V3.6C15,2.2,11.9,1,8,1z    M8,12.8c-3.7,0-6.7-1.1-7-2.4c0,0.1,0,0.1,0,0.2v1.8C1,13.8,4.1,15,8,15s7-1.2,7-2.6v-1.8c0-0.1,0-0.1,0-0.2   C14.7,11.8,11.7,12.8,8,12.8z M8,9.3c-3.7,0-6.7-1.1-7-2.4C1,7,1,7.1,1,7.1v1.8c0,1.4,3.1,2.6,7,2.6s7-1.2,7-2.6V7.1   c0-0.1,0-0.1,0-0.2C14.7,8.3,11.7,9.3,8,9.3z",
            // 2
            "M0,6.3V4.5C0,3.4,1.8,2.4,4.4,2C3.6,4,4,6.3,5.5,7.9c0.4,0.4,0.9,0.7,1.3,1   C3.1,8.9,0,7.7,0,6.3z M7,12.5c2.5,0,4.7-0.5,5.9-1.2l-1.4-1.6C10.4,10,8.8,10.2,7,10.2c-3.7,0-6.7-1.1-7-2.4C0,7.9,0,8,0,8v1.8   C0,11.3,3.1,12.5,7,12.5z M7,13.8c-3.7,0-6.7-1.1-7-2.4c0,0.1,0,0.1,0,0.2v1.8C0,14.8,3.1,16,7,16c3.9,0,7-1.2,7-2.7v-1.8   c0-0.1,0-0.1,0-0.2C13.7,12.7,10.7,13.8,7,13.8z M16,9.7L14.7,11l-3.3-3.7c-1.6,1.1-3.8,1-5.2-0.4c-1.6-1.6-1.6-4.2,0-5.7   c1.6-1.6,4.1-1.6,5.7,0c1.4,1.4,1.6,3.6,0.4,5.2L16,9.7z M11.1,2C10,0.8,8.1,0.8,7,2C5.8,3.1,5.8,5,7,6.1c1.1,1.1,3,1.1,4.2,0   C12.3,5,12.3,3.1,11.1,2z",
            // 3
            "M 16,0 L 0,0 6,6.8 6,12 10,16 10,6.8 Z",
            // 4
            "M 14,2 L 2,2 7,8 7,12 9,14 9,8 Z",
            // 5
            "M11,3v4h4V3H11z M12,4h2v2h-2V4z M11,8v4h4V8H11z M12,9h2v2h-2V9z M6,3v4h4V3H6z    M7,4h2v2H7V4z M6,8v4h4V8H6z M7,9h2v2H7V9z M1,3v4h4V3H1z M2,4h2v2H2V4z M1,8v4h4V8H1z M2,9h2v2H2V9z",
            // 6
            "M0,3v4h4V3H0z M1,4h2v2H1V4z M0,8v4h4V8H0z M1,9h2v2H1V9z M5,3v1h11V3H5z M5,5v1   h11V5H5z M5,7v1h11V7H5z M5,9v1h11V9H5z M5,11v1h11v-1H5z",
            // 7
            "M16,10v2H4V6H0V4h4V0h2v10h4V6H8V4h4v6H16z M10,16h2v-2h-2V16z",
            // 8 
            "M4.56,8.07c-0.93,0.93-0.93,2.44,0,3.37c0.93,0.93,2.44,0.93,3.37,0l5.05-5.05L15,8.41l-5.05,5.05  c-2.05,2.05-5.36,2.05-7.41,0s-2.05-5.36,0-7.41L7.59,1l2.02,2.02L4.56,8.07z M8.94,3.02L7.59,1.67L5.57,3.7l1.35,1.35L8.94,3.02z   M14.33,8.41l-1.35-1.35l-2.02,2.02l1.35,1.35L14.33,8.41z",
            // 9
            "M3.12,15c-0.63,0-1.25-0.27-1.84-0.81L1.2,14.11c-0.6-0.55-2.37-2.82,0.01-5.14  C2.4,7.81,4.05,6.29,5.8,4.69c0.94-0.86,1.92-1.75,2.89-2.66c1.76-1.63,3.04-1.25,5.03,0.5c2.35,2.08,2.78,4.12,1.77,5.2  c-1.35,1.44-6.46,6.18-6.68,6.38c-0.29,0.27-0.75,0.27-1.04,0c-0.29-0.27-0.29-0.69,0-0.96c0.05-0.05,5.29-4.9,6.6-6.31  c0.3-0.32,0.35-1.55-1.67-3.33C11.55,2.5,11.2,1.63,9.73,3C8.75,3.9,7.77,4.8,6.83,5.66c-1.74,1.59-3.38,3.1-4.56,4.25  c-1.39,1.35-0.67,2.66-0.04,3.23l0.09,0.08c0.54,0.5,0.98,0.63,1.77-0.1c0.22-0.2,0.67-0.61,1.25-1.13  c1.59-1.43,4.54-4.09,5.13-4.78c0.19-0.22,0.46-0.75,0.2-0.96c-0.36-0.29-1.03,0.3-1.22,0.49c-2.07,2.01-4.77,4.42-4.8,4.45  c-0.29,0.26-0.75,0.25-1.04-0.02c-0.28-0.27-0.27-0.7,0.02-0.96c0.03-0.02,2.71-2.41,4.75-4.4c1.33-1.29,2.55-1.14,3.25-0.58  c0.85,0.69,0.65,2.05-0.02,2.83c-0.6,0.7-2.93,2.81-5.25,4.9c-0.57,0.51-1.02,0.91-1.23,1.12C4.47,14.7,3.79,15,3.12,15L3.12,15z",
            // 10
            "M12,0v16l-5-4.7C6.8,11.1,6.5,11,6.3,11H3c-0.6,0-1-0.4-1-1V6c0-0.6,0.4-1,1-1   h3.3C6.5,5,6.8,4.9,7,4.7L12,0z",
            // 11
            "M9.4,0 M10,14H3V5h1v7c0,0.5,0.5,1,1,1h5V14z M13,11H6V2h4v3h3V11z M5,0   C4.5,0,4,0.5,4,1v2H2C1.5,3,1,3.5,1,4v11c0,0.5,0.5,1,1,1h9c0.5,0,1-0.5,1-1v-2h2c0.5,0,1-0.5,1-1V4.6L10.4,0H5z",
            // 12
            "M1,11h1v1H1V11z M1,6h1V5H1V6z M1,8h1V7H1V8z M1,16h1v-1H1V16z M1,14h1v-1H1V14z M1,10h1V9H1V10z M7,16h1v-1H7V16z M9,16h1   v-1H9V16z M15,4.6V12c0,0.5-0.5,1-1,1h-4v1H9v-1H5c-0.5,0-1-0.5-1-1V4H3V3h1V1c0-0.5,0.5-1,1-1h5.4L15,4.6z M13,5h-3V2H6v9h7V5z    M5,16h1v-1H5V16z M3,16h1v-1H3V16z M1,4h1V3H1V4z",
            // 13
            "M11,10l0.7,2h-1.4L11,10z M11,0.5V4h3.5L11,0.5z M10,5V0H2C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V5H10z    M3,3h4v4H3V3z M2,11l3-3l3,3l-3,3L2,11z M12.4,14L12,13H10l-0.4,1H8l2-6H12l2,6H12.4z",
            // 14
            "M2,5.99V12c0,1.66,1.34,3,3,3h8c1.66,0,3-1.34,3-3V4c0-1.66-1.34-3-3-3H7l2,2h5v10  H4V7.99L2,5.99z M10,6L7,9h3V6z M0,2l6,6l3-3L3-1L0,2z",
            // 15
            "M2,7 M13,7h-3v5H6V7H3l4.6-6.8c0.2-0.3,0.6-0.3,0.8,0L13,7z M16,15.5V14H0v1.5   C0,15.8,0.2,16,0.5,16h15C15.8,16,16,15.8,16,15.5z",
            // 16
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.5L10.5,0H2z    M13,14H3V2h7v3h3V14z",
            // 17
            "M16,12v2h-2v2h-2v-2h-2v-2h2v-2h2v2H16z M9,14H2V2h7l3,3v3h2V4.3L9.4,0H1   C0.5,0,0,0.2,0,0.8v14C0,15.3,0.5,16,1,16h8V14z",
            // 18
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.59L10.41,0H2  z M13,14H3V2h7l3,3V14zM10,4v8l-2-2H5.5C5.22,10,5,9.77,5,9.5v-3C5,6.22,5.22,6,5.5,6H8L10,4z",
            // 19
            "M8,16H1c-0.5,0-1-0.5-1-1V1c0-0.5,0.5-1,1-1h8.5L14,4.5v3l-2,2V5L9,2H2v12h4L8,16   z M16,10.5L10.5,16L7,12.5L8.4,11l2.1,2.1l4-4L16,10.5z",
            // 20
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.59L10.41,0H2  z M13,14H3V2h7l3,3V14z M7,5v1.75L5.5,8.5L7,10.25V12L4,8.5L7,5z M9,12v-1.75l1.5-1.75L9,6.75V5l3,3.5L9,12z",
            // 21
            "M9,13H7v-1h2V13z M15,4.5V15c0,0.55-0.45,1-1,1h-3H5H2c-0.55,0-1-0.45-1-1V1  c0-0.55,0.45-1,1-1h8.5L15,4.5z M10,11H6v4h4V11z M8,3V2H7v1H8v1H7v1h1v1H7v1h1v1H7v1h1v1h1V9H8V8h1V7H8V6h1V5H8V4h1V3H8z M5,14v-4  h1V2H3v12H5z M13,5l-3-3v8h1v4h2V5z",
            // 22
            "M10,8l-3,3h3V8z M0,4l6,6l3-3L3,1L0,4z M2,8l2,2v4h10V5l-3-3H6L4,0h7.4L16,4.6V15   c0,0.5-0.5,1-1,1H3c-0.5,0-1-0.5-1-1V8z",
            // 23
            "M1,15h1v-1H1V15z M1,13h1v-1H1V13z M1,11h1v-1H1V11z M1,9h1V8H1V9z M1,7h1V6H1V7z   M13,13h1v-1h-1V13z M13,11h1v-1h-1V11z M13,9h1V8h-1V9z M13,7h1V6h-1V7z M1,5h1V4H1V5z M1,3h1V2H1V3z M1,1h1V0H1V1z M3,1h1V0H3V1z M5,1h1V0H5V1z M7,1h1V0H7V1z M9,1h1V0H9V1z M11,3h1V2h-1V3z M3,15h1v-1H3V15z M5,15h1v-1H5V15z M7,15h1v-1H7V15z M9,15h1v-1H9V15z   M11,15h1v-1h-1V15z M13,4v1h1V4H13z M13,15h1v-1h-1V15z",
            // 24
            "M1,16c-0.5,0-1-0.5-1-1V1c0-0.5,0.5-1,1-1h8.4L14,4.6V7L9,2H2v12h5v2H1z M11.5,7   L7,12h2v4h5v-4h2L11.5,7z",
            // 25
            "M14,4.6V5h-2L9,2H2v12h5l2,2H1c-0.5,0-1-0.5-1-1V1c0-0.5,0.5-1,1-1h8.4L14,4.6z    M11.5,16l4.5-5h-2V7H9v4H7L11.5,16z",
            // 26
            "M9,14v2H1c-0.55,0-1-0.45-1-1V1c0-0.55,0.45-1,1-1h8.41L14,4.59V5h-2L9,2H2v12H9z   M16,9c0,0.88-0.39,1.67-1,2.22V16l-2-2l-2,2v-4.78c-0.61-0.55-1-1.34-1-2.22c0-1.65,1.35-3,3-3C14.65,6,16,7.35,16,9z M15,9  c0-1.1-0.9-2-2-2c-1.11,0-2,0.9-2,2c0,1.1,0.89,2,2,2C14.1,11,15,10.1,15,9z M9,5H3v1h6V5z M9,7H3v1h6V7z M3,10h6V9H3V10z",
            // 27
            "M14,5V4.5L9.5,0H1C0.5,0,0,0.5,0,1v14c0,0.5,0.5,1,1,1h5v-2H2V2h7l3,3H14z M15,11   V9c0-1.7-1.3-3-3-3S9,7.3,9,9v2H8v5h8v-5H15z M10.5,9c0-0.8,0.7-1.5,1.5-1.5s1.5,0.7,1.5,1.5v2h-3V9z",
            // 28
            "M2,14V2h7l3,3v1l2,2V4.5L9.5,0H0v16h10l-2-2H2z M16,12l-5-4v3H7v2h4v3L16,12z",
            // 29
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.59L10.41,0H2  z M13,14H3V2h7l3,3V14z M8,3.92C9,3.92,11,5,11,9c0-1-1-3.08-3-3.08v5.58c0,0.55-0.4,1.03-1,1.29C6.71,12.92,6.37,13,6,13  c-1.11,0-2-0.67-2-1.5S4.89,10,6,10c0.37,0,0.71,0.08,1,0.21V3.18L8,3V3.92z",
            // 30
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.59L10.41,0H2  z M13,14H3V2h7l3,3V14z M4,11.68l1.19-1.5l1.4,2l2.84-4l2.57,3.5V13H4V11.68z M4,8c0-0.55,0.45-1,1-1c0.55,0,1,0.45,1,1S5.55,9,5,9  C4.45,9,4,8.55,4,8z",
            // 31
            "M14,14v0.8c0,0.5-0.5,1.2-1,1.2H1c-0.5,0-1-0.7-1-1.2v-14C0,0.2,0.5,0,1,0h8.4   L14,4.3V8h-2V5L9,2H2v12H14z M16,10h-6v2h6V10z",
            // 32
            "M15,4.6V15c0,0.5-0.5,1-1,1H3.5l2-2H13V5l-3-3H3v7.5l-2,2V1c0-0.5,0.5-1,1-1h8.4   L15,4.6z M12,8c0,2.2-1.8,4-4,4c-0.8,0-1.6-0.3-2.3-0.7L1.5,16L0,14.5l4.7-4.2C4.3,9.6,4,8.8,4,8c0-2.2,1.8-4,4-4S12,5.8,12,8z    M11,8c0-1.7-1.3-3-3-3S5,6.3,5,8c0,1.7,1.3,3,3,3S11,9.7,11,8z",
            // 33
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.59L10.41,0H2  z M13,14H3V2h7l3,3V14z M4,13h8V6H4V13z M8,9h3v1H8V9z M8,11h3v1H8V11z M5,9h2v1H5V9z M8,7h3v1H8V7z M5,7h2v1H5V7z M5,11h2v1H5V11z",
            // 34
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.59L10.41,0H2  z M13,14H3V2h7l3,3V14z M4,11h2v2H4V11z M7,6h2v7H7V6z M12,13h-2V9h2V13z",
            // 35
            "M10.5,0H2C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.5L10.5,0z M13,14H3V2h1v9l2.5-3  L9,11V2h1l3,3V14z",
            // 36
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.5L10.5,0H2z   M13,14H3V2h7l3,3V14z M5,7h6v1H5V7z M9,6H5V5h4V6z M5,9h6v1H5V9z M5,11h6v1H5V11z",
            // 37
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.6L10.4,0H2z    M13,14H3V2h7l3,3V14z M10,4v8l-2-2H5.5C5.2,10,5,9.8,5,9.5v-3C5,6.2,5.2,6,5.5,6H8L10,4z",
            // 38
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.6L10.4,0H2z    M13,14H3V2h7l3,3V14z M7,5v1.8L5.5,8.5L7,10.2V12L4,8.5L7,5z M9,12v-1.8l1.5-1.8L9,6.8V5l3,3.5L9,12z",
            // 39
            "M9,13H7v-1h2V13z M15,4.5V15c0,0.5-0.5,1-1,1h-3H5H2c-0.5,0-1-0.5-1-1V1   c0-0.5,0.5-1,1-1h8.5L15,4.5z M10,11H6v4h4V11z M8,3V2H7v1H8v1H7v1h1v1H7v1h1v1H7v1h1v1h1V9H8V8h1V7H8V6h1V5H8V4h1V3H8z M5,14v-4h1   V2H3v12H5z M13,5l-3-3v8h1v4h2V5z",
            // 40
            "M1,15h1v-1H1V15z M1,13h1v-1H1V13z M1,11h1v-1H1V11z M1,9h1V8H1V9z M1,7h1V6H1V7z    M13,13h1v-1h-1V13z M13,11h1v-1h-1V11z M13,9h1V8h-1V9z M13,7h1V6h-1V7z M1,5h1V4H1V5z M1,3h1V2H1V3z M1,1h1V0H1V1z M3,1h1V0H3V1z    M5,1h1V0H5V1z M7,1h1V0H7V1z M9,1h1V0H9V1z M11,3h1V2h-1V3z M3,15h1v-1H3V15z M5,15h1v-1H5V15z M7,15h1v-1H7V15z M9,15h1v-1H9V15z    M11,15h1v-1h-1V15z M13,4v1h1V4H13z M13,15h1v-1h-1V15z",
            // 41
            "M9,14v2H1c-0.5,0-1-0.5-1-1V1c0-0.5,0.5-1,1-1h8.4L14,4.6V5h-2L9,2H2v12H9z M16,9   c0,0.9-0.4,1.7-1,2.2V16l-2-2l-2,2v-4.8c-0.6-0.5-1-1.3-1-2.2c0-1.7,1.3-3,3-3C14.7,6,16,7.3,16,9z M15,9c0-1.1-0.9-2-2-2   c-1.1,0-2,0.9-2,2c0,1.1,0.9,2,2,2C14.1,11,15,10.1,15,9z M9,5H3v1h6V5z M9,7H3v1h6V7z M3,10h6V9H3V10z",
            // 42
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.6L10.4,0H2z    M13,14H3V2h7l3,3V14z M9,3H8v7c-0.5-0.2-1-0.2-1.5,0c-1,0.4-1.7,1.3-1.4,2.1c0.3,0.8,1.4,1.1,2.4,0.7c0.9-0.3,1.5-1.1,1.5-1.8   l0-5.7c1.4,0.2,1.5,2.1,1.4,2.6c-0.1,0.2,0.1,0.3,0.3,0C12.1,5.5,9,4.4,9,3z",
            // 43
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.5L10.5,0H2z M3,8   l7-2.5L3,3V8z M13,14H3v-1h10V14z M13,12H3v-1h10V12z M13,9v1H3l2.2-1H13z M13,7v1H7.4l2.2-1H13z",
            // 44
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.6L10.4,0H2z    M13,14H3V2h7l3,3V14z M4,13h8V6H4V13z M8,9h3v1H8V9z M8,11h3v1H8V11z M5,9h2v1H5V9z M8,7h3v1H8V7z M5,7h2v1H5V7z M5,11h2v1H5V11z",
            // 45
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.6L10.4,0H2z    M13,14H3V2h7l3,3V14z M4,11h2v2H4V11z M7,6h2v7H7V6z M12,13h-2V9h2V13z",
            // 46
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.6L10.4,0H2z    M13,14H3V2h7l3,3V14z M6,10.4l1.4,1.7l2-3.1l2.6,4H4L6,10.4z M7,7.5C7,8.3,6.3,9,5.5,9S4,8.3,4,7.5S4.7,6,5.5,6S7,6.7,7,7.5z",
            // 47
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.6L10.4,0H2z    M13,14H3V2h7l3,3V14z M5,5l6,3.5L5,12V5z",
            // 48
            "M10.5,0H2C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.5L10.5,0z M13,14H3V2h1v9l2.5-3L9,11V2   h1l3,3V14z",
            // 49
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.5L10.5,0H2z    M13,14H3V2h7l3,3V14z M5,7h6v1H5V7z M9,6H5V5h4V6z M5,9h6v1H5V9z M5,11h6v1H5V11z",
            // 50
            "M2,0C1.5,0,1,0.5,1,1v14c0,0.5,0.5,1,1,1h12c0.5,0,1-0.5,1-1V4.5L10.5,0H2z    M14,11.3c0,1-0.8,1.9-1.9,1.9c-0.9,0-1.7-0.6-1.8-1.5H5.7c-0.2,0.9-0.9,1.5-1.8,1.5c-1,0-1.9-0.8-1.9-1.9c0-1,0.8-1.9,1.9-1.9   c0.3,0,0.6,0.1,0.8,0.2L6.8,6C6.4,5.6,6.1,5.1,6.1,4.5c0-1,0.8-1.9,1.9-1.9s1.9,0.8,1.9,1.9c0,0.6-0.3,1.1-0.7,1.4l2.1,3.6   c0.2-0.1,0.5-0.2,0.8-0.2C13.2,9.4,14,10.3,14,11.3z M7.5,6.3l-2.2,3.7c0.2,0.2,0.4,0.5,0.4,0.8h4.6c0.1-0.3,0.2-0.6,0.4-0.8   L8.5,6.3C8.4,6.4,8.2,6.4,8,6.4S7.6,6.4,7.5,6.3z",
            // 51
            "M2,0C1.45,0,1,0.45,1,1v14c0,0.55,0.45,1,1,1h12c0.55,0,1-0.45,1-1V4.59L10.41,0H2  z M13,14H3V2h7l3,3V14z M5,5l6,3.5L5,12V5z",
            // 52
            "M16,3H7.2C7.1,3,6.9,2.9,6.9,2.9L5.1,1.1C5.1,1.1,4.9,1,4.8,1H1C0.4,1,0,1.5,0,2   v11.5C0,13.8,0.2,14,0.5,14h15c0.3,0,0.5-0.2,0.5-0.5V3z",
            // 53
            "M16,13.5c0,0.3-0.2,0.5-0.5,0.5h-15C0.2,14,0,13.8,0,13.5V2c0-0.5,0.4-1,1-1h3.8   c0.1,0,0.3,0.1,0.4,0.1l1.7,1.7C6.9,2.9,7.1,3,7.2,3H16V13.5z M11,8H9V6H7v2H5v2h2v2h2v-2h2V8z",
            // 54
            "M7.5,12l-0.7-0.7L4,8.5L5.4,7l2.1,2.1l4-4L13,6.5L7.5,12z M16,3H7.2   C7.1,3,6.9,2.9,6.9,2.9L5.1,1.1C5.1,1.1,4.9,1,4.8,1H1C0.4,1,0,1.5,0,2v11.5C0,13.8,0.2,14,0.5,14h15c0.3,0,0.5-0.2,0.5-0.5V3z",
            // 55
            "M8.5,11.5l-3-3L10,4l3,3L8.5,11.5z M5,12V9l3,3H5z M16,3H7.2   C7.1,3,6.9,2.9,6.9,2.9L5.1,1.1C5.1,1.1,4.9,1,4.8,1H1C0.4,1,0,1.5,0,2v11.5C0,13.8,0.2,14,0.5,14h15c0.3,0,0.5-0.2,0.5-0.5V3z",
            // 56
            "M0,5l2,9h12l2-9H0z M15,3H7L5,1H1v3h14V3z M12.5,10H10v3H7v-3H4.5l4-4L12.5,10z",
            // 57
            "M0,5l2,9h12l2-9H0z M15,3H7L5,1H1v3h14V3z M4.5,9H7V6h3v3h2.5l-4,4L4.5,9z",
            // 58
            "M16,13.5c0,0.3-0.2,0.5-0.5,0.5h-15C0.2,14,0,13.8,0,13.5V2c0-0.5,0.4-1,1-1h3.8   c0.1,0,0.3,0.1,0.4,0.1l1.7,1.7C6.9,2.9,7.1,3,7.2,3H16V13.5z M11,9v4H5V9h1V7c0-1.1,0.9-2,2-2s2,0.9,2,2v2H11z M9,9H7 M9,9V7   c0-0.6-0.4-1-1-1S7,6.4,7,7v2",
            // 59
            "M1,14h2v2H1V14z M13,16h2v-2h-2V16z M15,2H7L5,0H1C0.5,0,0,0.5,0,1v10c0,0.5,0.5,1,1,1h6v2H4v2h8v-2H9v-2h6   c0.5,0,1-0.5,1-1V3C16,2.5,15.5,2,15,2z",
            // 60
            "M16,13.5c0,0.3-0.2,0.5-0.5,0.5h-15C0.2,14,0,13.8,0,13.5V2c0-0.5,0.4-1,1-1h3.8   c0.1,0,0.3,0.1,0.4,0.1l1.7,1.7C6.9,2.9,7.1,3,7.2,3H16V13.5z M11,8H5v2h6V8z",
            // 61
            "M14,5H8.2C8.1,5,7.9,4.9,7.9,4.9L6.1,3.1C6.1,3.1,5.9,3,5.8,3H3C2.5,3,2,3.5,2,4   v8.5C2,12.8,2.2,13,2.5,13h11c0.3,0,0.5-0.2,0.5-0.5V5z",
            // 62
            "M8,6L7,5H4v5c0,0.6,0.4,1,1,1h6c0.6,0,1-0.4,1-1V7c0-0.6-0.4-1-1-1H8z",
            // 63
            "M16,13.5c0,0.3-0.2,0.5-0.5,0.5h-15C0.2,14,0,13.8,0,13.5V2c0-0.5,0.4-1,1-1h3.8   c0.1,0,0.3,0.1,0.4,0.1l1.7,1.7C6.9,2.9,7.1,3,7.2,3H16V13.5z M9.3,9l2-2L10,5.7l-2,2l-2-2L4.7,7l2,2l-2,2L6,12.3l2-2l2,2l1.3-1.3   L9.3,9z",
            // 64
            "M8,0L1,4v8l7,4l7-4V4L8,0z M14,11.5L8,15l-6-3.5v-7l2,1.2v4.7l4,2.3l4-2.3V5.7   l2-1.2V11.5z M11,9.8V6.2L8,4.5L5,6.2v3.5L8,8L11,9.8z",
            // 65
            "M16,15.5V14H0v1.5C0,15.8,0.2,16,0.5,16h15C15.8,16,16,15.8,16,15.5z M13,5h-3V0   H6v5H3l4.6,6.8c0.2,0.3,0.6,0.3,0.8,0L13,5z",
            // 66
            "M11.6,1H4.4L2.6,3.7l1.7,1C5.1,3.5,6.5,2.8,8,2.8c1.5,0,2.9,0.7,3.7,1.8l1.7-1   L11.6,1z M14.5,5.3l-2,1.1c0.1,0.4,0.1,0.7,0.1,1.1c0,2.2-1.6,4.1-3.7,4.6V14h2.6L16,7.5L14.5,5.3z M3.3,7.5c0-0.4,0-0.7,0.1-1.1   L1.5,5.3L0,7.5L4.4,14H7v-1.9C4.9,11.6,3.3,9.8,3.3,7.5z M11,7.6c0,1.7-1.3,3-3,3s-3-1.3-3-3s1.3-3,3-3S11,5.9,11,7.6z",
            // 67
            "M8.3,12.5c0.2,1,1.4,1.7,2.7,1.5c1.3-0.2,2-1.5,2-2.5V2.1l-8-1v8.4   C4.5,9.2,3.9,9.1,3.3,9.2c-1.3,0.2-2.2,1.2-2,2.3c0.2,1,1.4,1.7,2.7,1.5c1.3-0.2,2-1.5,2-2.5V4.2L12,5v5.5   c-0.5-0.2-1.1-0.3-1.7-0.2C9,10.4,8.1,11.5,8.3,12.5z",
            // 68
            "M0.5,14h13.1c0.2,0,0.4-0.2,0.5-0.4L16,5H3.8c-0.5,0-0.9,0.3-1,0.8L1.5,12   c0,0.3-0.5,0.3-0.5,0l0.9-7.1C2,4.4,2.4,4,2.9,4H15c0-0.5-0.5-1-1-1H7.4C7.1,3,6.9,2.9,6.7,2.7L5.3,1.3C5.1,1.1,4.8,1,4.5,1H1   C0.4,1,0,1.4,0,2v11.5C0,13.8,0.2,14,0.5,14z",
            // 69
            "M13,0H3L0,4v12h16V4L13,0z M1,4l2-3h10l2,3H1z M3,10h3V6h4v4h3l-5,5L3,10z",
            // 70
            "M13,0H3L0,4v12h16V4L13,0z M1.5,4l2-3h9l2,3H1.5z M13,10h-3v4H6v-4H3l5-5L13,10z",
            // 71
            "M16,15V1c0-0.6-0.4-1-1-1H1C0.4,0,0,0.4,0,1v14c0,0.6,0.4,1,1,1h14C15.6,16,16,15.6,16,15z M4.5,9.5l2.5,3L10.5,8l4.5,6H1   L4.5,9.5z",
            // 72
            "M1,0C0.5,0,0,0.5,0,1v14c0,0.5,0.5,1,1,1h14c0.5,0,1-0.5,1-1V3l-3-3v5H6V0H1z    M2,7h12v8H2V7z M10,0v4h2V0H10z",
            // 73
            "M1,0C0.5,0,0,0.5,0,1v10c0,0.5,0.5,1,1,1h10c0.5,0,1-0.5,1-1V3L9,0v4H3V0H1z M2,6   h8v5H2V6z M6,0v3h2V0H6z M4,13v2c0,0.5,0.5,1,1,1h10c0.5,0,1-0.5,1-1V7l-3-3v4v2h1v5H6v-2H4z",
            // 74
            "M0,0c-0.5,0-1,0.5-1,1v10c0,0.5,0.5,1,1,1h1v-1V7V6V5h10V3L8,0v4H2V0H0z M5,0v3h2   V0H5z M8,8H4v4h4V8z M7,9v2H5V9H7z M9,8v1h4V8H9z M9,10v1h4v-1H9z M9,12v1h4v-1H9z M2,6v10h13V6H2z M3,7h11v8H3V7z",
            // 75
            "M2,1C0.9,1,0,1.9,0,3v10c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2V3c0-1.1-0.9-2-2-2H2   z M2,3h12v10H2V3z M5.1,10.9c0,0.6-0.5,1.1-1.1,1.1C3.5,12,3,11.5,3,10.9c0-0.6,0.5-1.1,1.1-1.1C4.7,9.9,5.1,10.3,5.1,10.9z    M8.3,11.9H6.8c0-1-0.4-1.9-1.1-2.7C5,8.6,4.1,8.2,3.1,8.2V6.7C5.9,6.8,8.2,9.1,8.3,11.9z M11,11.9H9.6c0-3.6-2.9-6.5-6.5-6.5V4   C7.4,4,11,7.6,11,11.9z",
            // 76
            "M9.2,14H8l2-6H12l2,6h-1.2l-0.4-1H9.6L9.2,14z M9.8,12.2h2.3L11,8.7L9.8,12.2z    M5,8.5L7.5,11L5,13.5L2.5,11L5,8.5z M3,3h4v4H3V3z M9,5c0-1.1,0.9-2,2-2c1.1,0,2,0.9,2,2s-0.9,2-2,2C9.9,7,9,6.1,9,5z M0,0.5v15   C0,15.8,0.2,16,0.5,16h15c0.3,0,0.5-0.2,0.5-0.5v-15C16,0.2,15.8,0,15.5,0h-15C0.2,0,0,0.2,0,0.5z M1,1v14h14V1H1z",
            // 77
            "M3,2C2.45,2,2,2.45,2,3h11c0-0.55-0.45-1-1-1h-2c0-1.1-0.9-2-2-2H7  C5.9,0,5,0.9,5,2H3z M6,1.5C6,1.23,6.22,1,6.5,1h2C8.77,1,9,1.23,9,1.5l0,0C9,1.77,9,2,9,2H6C6,2,6,1.77,6,1.5L6,1.5z M3,4v9  c0,1.1,0.9,2,2,2h5c1.1,0,2-0.9,2-2V4H3z M5,5.5v8C5,13.77,4.78,14,4.5,14S4,13.77,4,13.5v-8C4,5.23,4.22,5,4.5,5S5,5.23,5,5.5z   M7,5.5v8C7,13.77,6.78,14,6.5,14S6,13.77,6,13.5v-8C6,5.23,6.22,5,6.5,5S7,5.23,7,5.5z M9,5.5v8C9,13.77,8.78,14,8.5,14  S8,13.77,8,13.5v-8C8,5.23,8.22,5,8.5,5S9,5.23,9,5.5z M11,5.5v8c0,0.27-0.22,0.5-0.5,0.5S10,13.77,10,13.5v-8  C10,5.23,10.22,5,10.5,5S11,5.23,11,5.5z",
            // 78
            "M5,4C4.45,4,4,4.45,4,5h9c0-0.55-0.45-1-1-1h-1c0-1.1-0.9-2-2-2H8  C6.9,2,6,2.9,6,4H5z M7,3.5C7,3.22,7.22,3,7.5,3h2C9.77,3,10,3.22,10,3.5l0,0C10,3.78,10,4,10,4H7C7,4,7,3.78,7,3.5L7,3.5z M5,6v6  c0,1.1,0.9,2,2,2h3c1.1,0,2-0.9,2-2V6H5z M7,7.5v5C7,12.77,6.78,13,6.5,13S6,12.77,6,12.5v-5C6,7.23,6.22,7,6.5,7S7,7.23,7,7.5z   M9,7.5v5C9,12.77,8.78,13,8.5,13S8,12.77,8,12.5v-5C8,7.23,8.22,7,8.5,7S9,7.23,9,7.5z M11,7.5v5c0,0.27-0.22,0.5-0.5,0.5  S10,12.77,10,12.5v-5C10,7.23,10.22,7,10.5,7S11,7.23,11,7.5z",
            // 79
            "M0,0v16h16V0H5H0z M1,1h2v2H1V1z M1,4h2v2H1V4z M1,7h2v2H1V7z M1,10h2v2H1V10z    M15,1v2h-2V1H15z M13,4h2v2h-2V4z M13,7h2v2h-2V7z M13,10h2v2h-2V10z M4,12h8v1H4V12z M3,15H1v-2h2V15z M15,15h-2v-2h2V15z M12,4   H4V3h8V4z",
            // 80
            "M1,1v13h14V1H6H1z M2,2h2v2H2V2z M2,5h2v2H2V5z M2,8h2v2H2V8z M2,11h2v2H2V11z    M14,2v2h-2V2H14z M12,5h2v2h-2V5z M12,8h2v2h-2V8z M12,11h2v2h-2V11z M5,7h6v1H5V7z",
            // 81
            "M 14,7 L 9,7 9,2 7,2 7,7 2,7 2,9 7,9 7,14 9,14 9,9 14,9 Z",
            // 82
            "M 13,4 L 3,4 8,13 Z",
            // 83
            "M 12,13 L 12,3 3,8 Z",
            // 84
            "M 4,3 L 4,13 13,8 Z",
            // 85
            "M 3,12 L 13,12 8,3 Z",
            // 86
            "M16,1v14c0,0.6-0.4,1-1,1H7v-2h7V2H2v5.7C1.2,7.9,0.4,8.5,0,9.2V1   c0-0.6,0.4-1,1-1h14C15.6,0,16,0.4,16,1z M11,10L6,5l2-2H3v5l2.1-2.1l5,5L8,13h5V8L11,10z M6,12v4H0v-4h1v-1c0-1.1,0.9-2,2-2   s2,0.9,2,2v1H6z M2,12h2v-1c0-0.7-0.3-1.2-1-1.2S2,10.3,2,11V12z",
            // 87
            "M15,16H1c-0.6,0-1-0.4-1-1V1c0-0.6,0.4-1,1-1h14c0.6,0,1,0.4,1,1v14   C16,15.6,15.6,16,15,16z M14,2H2v12h12V2z M11,10L6,5l2-2H3v5l2.1-2.1l5,5L8,13h5V8L11,10z",
            // 88
            "M9.8,6l1,1l-6.5,6.5c0,0,0,0-0.1,0l-2.8,0l0-2.8c0,0,0,0,0-0.1l8-8c0.3-0.3,0.7-0.3,1,0l3.7,3.7c0.3,0.3,0.3,0.7,0,1   L6.6,15h1.2c0.5,0,1-0.2,1.4-0.6l6.1-6.1c1-1,1-2,0-3l-3.7-3.7c-0.8-0.8-2.2-0.8-3,0l-8,8C0.2,9.9,0,10.3,0,10.7L0,14   c0,0.3,0.1,0.5,0.3,0.7C0.5,14.9,0.7,15,1,15h3.3c0.4,0,0.8-0.2,1.1-0.5l7.2-7.2c0.2-0.2,0.2-0.5,0-0.7l-2.3-2.3   c-0.2-0.2-0.5-0.2-0.7,0l-6.1,6.1c-0.2,0.2-0.2,0.5,0,0.7l0.3,0.3c0.2,0.2,0.5,0.2,0.7,0L9.8,6z",
            // 89
            "M16,3v12c0,0.6-0.4,1-1,1H1c-0.6,0-1-0.4-1-1V3c0-0.6,0.4-1,1-1h2v3h2V2h6v3h2V2   h2C15.6,2,16,2.4,16,3z M5,0H3v2h2V0z M13,2h-2V0h2V2z M3,13H1v2h2V13z M6,13H4v2h2V13z M12,13h-2v2h2V13z M15,13h-2v2h2V13z M9,13   H7v2h2V13z M3,10H1v2h2V10z M6,10H4v2h2V10z M12,10h-2v2h2V10z M15,10h-2v2h2V10z M9,10H7v2h2V10z M3,7H1v2h2V7z M6,7H4v2h2V7z    M12,7h-2v2h2V7z M15,7h-2v2h2V7z M9,7H7v2h2V7z",
            // 90
            "M8.4,3.4l4.3,4.3c0.2,0.2,0.2,0.5,0,0.7l-4.3,4.3c-0.2,0.2-0.5,0.2-0.7,0L3.4,8.4   c-0.2-0.2-0.2-0.5,0-0.7l4.3-4.3C7.8,3.2,8.2,3.2,8.4,3.4z",
            // 91
            "M0.2,8c0,4.3,3.5,7.8,7.8,7.8s7.8-3.5,7.8-7.8S12.3,0.2,8,0.2S0.2,3.7,0.2,8z    M2,8c0-2.1,1-3.9,2.6-5L7,8l-2,4l4-3c0.6-0.5,0.7-1.2,0-2L4.9,2.9C5.8,2.3,6.9,2,8,2c3.3,0,6,2.7,6,6s-2.7,6-6,6   C4.7,14,2,11.3,2,8z",
            // 92
            "M 16,14.1 L 9.9,8 16,1.9 14.1,0 8,6.1 1.9,0 0,1.9 6.1,8 0,14.1 1.9,16 8,9.9 14.1,16 Z",
            // 93
            "M14,3.2L12.8,2L8,6.8L3.2,2L2,3.2L6.8,8L2,12.8L3.2,14L8,9.2l4.8,4.8l1.2-1.2L9.2,8L14,3.2z",
            // 94
            "M 10.7,12 L 8,9.3 5.3,12 4,10.7 6.7,8 4,5.3 5.3,4 8,6.7 10.7,4 12,5.3 9.3,8 12,10.7 Z",
            // 95
            "M8,2C4.7,2,2,4.7,2,8s2.7,6,6,6s6-2.7,6-6S11.3,2,8,2z M10.7,12L8,9.3L5.3,12L4,10.7L6.7,8L4,5.3L5.3,4L8,6.7L10.7,4   L12,5.3L9.3,8l2.7,2.7L10.7,12z",
            // 96
            "M14,1h-3l-1-1H6L5,1H2v2h12V1z M11.5,16h-7C3.7,16,3,15.3,3,14.5V4h10v10.5C13,15.3,12.3,16,11.5,16z",
            // 97
            "M13,3h-3L9,2H7L6,3H3v1h10V3z M10.5,14h-5C4.7,14,4,13.3,4,12.5V5h8v7.5C12,13.3,11.3,14,10.5,14z",
            // 98
            "M12,10h2v5c0,0.6-0.4,1-1,1H1c-0.6,0-1-0.4-1-1V3c0-0.6,0.4-1,1-1h5v2H2v10h10   V10z M16,1.4L14.6,0l-3.3,3.3L8,0v8h8l-3.3-3.3L16,1.4z",
            // 99
            "M12,8l2,2v5c0,0.6-0.4,1-1,1H1c-0.6,0-1-0.4-1-1V3c0-0.6,0.4-1,1-1h5l2,2H2v10h10   V8z M16,0H8l3.3,3.3L8,6.6L9.4,8l3.3-3.3L16,8V0z",
            // 100
            "M7.3,6c-0.6,2-1.1,4-1.7,5.9c-0.3,1.1-0.7,2.1-1.2,2.7C3.9,15.3,2.9,16,1.7,16C0.8,16,0,15.6,0,14.7c0-0.5,0.6-1,1-1   c0.3,0,0.4,0.1,0.5,0.3c0.4,0.7,0.8,1.2,1,1.2s0.3-0.2,0.6-1.3L5.3,6H3.7C3.6,5.6,3.8,5.2,4,5.1h1.6c0.3-0.9,0.6-1.9,1.1-2.8   C7.4,1,8.6,0,10.2,0C11.5,0,12,0.6,12,1.3c0,0.8-0.7,1.2-1.1,1.2c-0.3,0-0.4-0.2-0.5-0.5c-0.3-1-0.6-1.3-0.9-1.3   C9.4,0.7,9,1.1,8.7,1.9C8.2,2.9,7.9,4,7.6,5.1h1.9c0.1,0.2,0,0.7-0.3,0.8H7.3z M12.6,8l0.4,1.3c0.3,1,0.5,1.2,0.6,1.2   c0.2,0,0.6-0.5,0.9-1c0.1-0.1,0.4-0.1,0.5,0.1c-0.3,1.1-1.2,2.4-2.2,2.4c-0.7,0-1.1-0.6-1.3-1.2l-0.4-1.1l-0.9,1.1   c-0.7,0.9-1.3,1.2-1.9,1.2c-0.4,0-0.8-0.3-0.8-0.8c0-0.6,0.6-1.4,1-1.4c0.2,0,0.2,0.2,0.4,0.5c0.1,0.2,0.2,0.3,0.3,0.3   c0.1,0,0.4-0.3,1.2-1.1l0.5-0.6l-0.5-1.5c-0.1-0.3-0.2-0.6-0.3-0.6c-0.2,0-0.4,0.1-0.9,0.8C9,7.4,8.8,7.3,8.8,7.2   C9,6.5,9.8,4.9,11.1,4.9c0.4,0,0.8,0.4,1,1.1l0.4,1.2L13,6.5c0.9-1,1.5-1.6,2.2-1.6c0.5,0,0.8,0.4,0.8,0.9c0,0.7-0.4,1.4-0.8,1.4   c-0.2,0-0.3-0.2-0.4-0.4c-0.1-0.2-0.2-0.4-0.4-0.4c-0.2,0-0.7,0.4-1.2,1L12.6,8z",
            // 101
            "M12,12V9H6V7h6V4l4,4L12,12z M8,14H2V2h6v3h2V1c0-0.6-0.4-1-1-1H1C0.4,0,0,0.4,0,1v14c0,0.6,0.4,1,1,1h8c0.6,0,1-0.4,1-1v-4H8V14z",
            // 102
            "M12.6,8c-1,0-1.3-0.4-1.3-0.4l-2-1.9L8.3,8.5l3.6,7.5c0,0-0.6,0-1.3,0   c-0.8,0-1.2-0.8-1.2-0.8L6.6,9.3l-0.8,3.9C5.6,14,5,14,5,14H0l0.6-1C0.9,12.4,2,12.2,2,12.2L4,12l1-4.2l1.2-3.1l-1.3,0   c0,0-0.6,0.8-1,1.3C3.5,6.7,3,7,2,7H1c0,0,2.4-2.9,2.6-3.3C3.8,3.3,4.5,3,5,3s2.3,0.1,3.4,0.1s1.7,0.8,1.7,0.8l2.4,2.5h0.8   c0,0,1,0,1.4,1C15,8,15,8,15,8S13.3,8,12.6,8z M7.9,1.5C7.9,2.3,8.6,3,9.4,3s1.5-0.7,1.5-1.5S10.2,0,9.4,0S7.9,0.7,7.9,1.5z",
            // 103
            "M7,10.2c0.4,1.2,0,2.4-1.6,2.8c-0.2,0.1-0.5,0.1-0.7,0.1c-0.4,0-0.7-0.1-1-0.2   c-0.9-0.4-1.1-1.4-1.3-2.3l4.2-1C6.7,9.8,6.9,10,7,10.2z M6.1,8.1c0-0.3-0.1-0.6-0.1-0.7c0-1.7,0.4-3.4-0.2-5C5.4,1.4,4.4,0,2.9,0   C2.8,0,2.6,0,2.4,0.1C0,0.8-0.1,3.7,0.1,5.4c0.1,0.9,1,2.6,1.6,3.8L6.1,8.1z M11.1,11.6l4.3-1.2c0-1.3,0-3.1-0.4-3.9   c-0.6-1.4-1.9-3.6-3.9-3.6c-0.2,0-0.5,0-0.7,0.1c-1.7,0.6-2,2.6-1.7,3.8c0.3,1.7,1.5,3,2.3,4.5C11,11.3,11.1,11.4,11.1,11.6z    M11.5,13c0,0.4,0,1,0.1,1.2c0.2,1,0.9,1.8,2,1.8c0.2,0,0.5,0,0.8-0.1c0.6-0.2,1.1-0.5,1.4-1c0.5-0.8,0.1-2.2-0.1-3.1L11.5,13z",
            // 104
            "M2.3,6.3c0.3,0.3,0.3,0.7,0,1s-0.7,0.3-1,0c-1.7-1.7-1.7-4.4,0-6s4.4-1.7,6,0c0.3,0.3,0.3,0.7,0,1s-0.7,0.3-1,0   c-1.1-1.1-2.9-1.1-4,0S1.1,5.2,2.3,6.3z M2.3,13.7c-1.1-1.1-1.1-2.9,0-4c0.3-0.3,0.3-0.7,0-1c-0.3-0.3-0.7-0.3-1,0   c-1.7,1.7-1.7,4.4,0,6s4.4,1.7,6,0c0.3-0.3,0.3-0.7,0-1c-0.3-0.3-0.7-0.3-1,0C5.2,14.9,3.4,14.9,2.3,13.7z M13.7,13.7   c-1.1,1.1-2.9,1.1-4,0c-0.3-0.3-0.7-0.3-1,0c-0.3,0.3-0.3,0.7,0,1c1.7,1.7,4.4,1.7,6,0s1.7-4.4,0-6c-0.3-0.3-0.7-0.3-1,0   c-0.3,0.3-0.3,0.7,0,1C14.9,10.8,14.9,12.6,13.7,13.7z M13.7,2.3c1.1,1.1,1.1,2.9,0,4c-0.3,0.3-0.3,0.7,0,1c0.3,0.3,0.7,0.3,1,0   c1.7-1.7,1.7-4.4,0-6s-4.4-1.7-6,0c-0.3,0.3-0.3,0.7,0,1c0.3,0.3,0.7,0.3,1,0C10.8,1.1,12.6,1.1,13.7,2.3z M4.8,3   C3.8,3,3,3.8,3,4.8s0.8,1.8,1.8,1.8s1.8-0.8,1.8-1.8S5.7,3,4.8,3z M4.8,9.5c-1,0-1.8,0.8-1.8,1.8S3.8,13,4.8,13s1.8-0.8,1.8-1.8   S5.7,9.5,4.8,9.5z M11.2,3c-1,0-1.8,0.8-1.8,1.8s0.8,1.8,1.8,1.8S13,5.7,13,4.8S12.2,3,11.2,3z M11.2,9.5c-1,0-1.8,0.8-1.8,1.8   s0.8,1.8,1.8,1.8s1.8-0.8,1.8-1.8S12.2,9.5,11.2,9.5z",
            // 105
            "M0,4l7.8,4C7.9,8,8.1,8,8.2,8L16,4l-7.8-4C8.1,0,7.9,0,7.8,0.1L0,4z M0,12l7.8,4   c0.1,0.1,0.3,0.1,0.5,0l7.8-4l-2.3-0.8l-5.5,3c-0.1,0.1-0.3,0.1-0.5,0l-5.5-3L0,12z M0,7.9l7.8,4.2c0.1,0.1,0.3,0.1,0.5,0L16,7.9   l-2.3-0.8L8.3,9.9C8.1,10,8,10,7.8,9.9L2.3,7.1L0,7.9z",
            // 106
            "M6.3,12.5c0.7,0.3,1.6,0.5,2.4,0.5l-1.9,1.9c-1.5,1.5-4.1,1.5-5.6,0   c-1.5-1.5-1.5-4.1,0-5.6l3.5-3.5c1.5-1.5,4.1-1.5,5.6,0c0.2,0.2,0.4,0.5,0.6,0.8L9.4,8C9.3,7.7,9.1,7.4,8.9,7.1   c-0.8-0.8-2-0.8-2.8,0l-3.5,3.5c-0.8,0.8-0.8,2,0,2.8c0.8,0.8,2,0.8,2.8,0L6.3,12.5z M9.2,1.2L7.3,3.1c0.8,0,1.6,0.1,2.4,0.5l1-1   c0.8-0.8,2-0.8,2.8,0c0.8,0.8,0.8,2,0,2.8L9.9,8.9c-0.8,0.8-2,0.8-2.8,0C6.9,8.6,6.7,8.3,6.6,8L5.1,9.5c0.2,0.3,0.4,0.6,0.6,0.8   c1.5,1.5,4.1,1.5,5.6,0l3.5-3.5c1.5-1.5,1.5-4.1,0-5.6C13.3-0.4,10.8-0.4,9.2,1.2z",
            // 107
            "M1.6,0.8l0.8-0.8l3.6,4.4L1.6,0.8z M5.8,0L5,0.2l1.5,4L5.8,0z M1.5,4.3l0.2-0.8   l4,1.5L1.5,4.3z M10.1,11.6l4.4,3.6l-0.8,0.8L10.1,11.6z M10.3,11l4,1.5l0.2-0.8L10.3,11z M9.5,11.8l1.5,4L10.2,16L9.5,11.8z    M4.7,5.7L1.2,9.2c-1.5,1.5-1.5,4.1,0,5.6c1.5,1.5,4.1,1.5,5.6,0l1.9-1.9c-0.8,0-1.6-0.1-2.4-0.5l-1,1c-0.8,0.8-2,0.8-2.8,0   c-0.8-0.8-0.8-2,0-2.8l3.5-3.5 M11.3,10.3l3.5-3.5c1.5-1.5,1.5-4.1,0-5.6c-1.5-1.5-4.1-1.5-5.6,0L7.3,3.1c0.8,0,1.6,0.1,2.4,0.5l1-1   c0.8-0.8,2-0.8,2.8,0c0.8,0.8,0.8,2,0,2.8L9.9,8.9",
            // 108
            "M4,8h3h1V7h2v1h1V0H0v10h4V8z M8,1h2v2H8V1z M8,4h2v2H8V4z M4,4h3v1H4V4z M3,9H1   V7h2V9z M3,6H1V4h2V6z M1,3V1h2v2H1z M5,11V9.5C5,9.2,5.2,9,5.5,9H12V6l4,4l-4,4v-3H5z M11,12v2H3v2l-3-3l3-3v2H11z",
            // 109
            "M 2,6 L 2,10 7,10 7,13 14,8 7,3 7,6 Z",
            // 110
            "M8,11.5l4-4v2l-4,4l-4-4v-2L8,11.5z M4,2.5v2l4,4l4-4v-2l-4,4L4,2.5z",
            // 111
            "M4.5,8l4,4h-2l-4-4l4-4h2L4.5,8z M13.5,4h-2l-4,4l4,4h2l-4-4L13.5,4z",
            // 112
            "M11.5,8l-4-4h2l4,4l-4,4h-2L11.5,8z M2.5,12h2l4-4l-4-4h-2l4,4L2.5,12z",
            // 113
            "M8,4.5l-4,4v-2l4-4l4,4v2L8,4.5z M12,13.5v-2l-4-4l-4,4v2l4-4L12,13.5z",
            // 114
            "M12,6V4c0-2.2-1.8-4-4-4S4,1.8,4,4v2H2v10h12V6H12z M6,4c0-1.1,0.9-2,2-2   s2,0.9,2,2v2H6V4z",
            // 115
            "M12,0C9.8,0,8,1.8,8,4v2H0v10h12V6h-2V4c0-1.1,0.9-2,2-2s2,0.9,2,2v3h2V4   C16,1.8,14.2,0,12,0z",
            // 116
            "M8,11v-1H5.4c-0.1,0-0.3-0.1-0.4-0.2C5,9.7,5,9.6,5,9.5C5,9.5,5.7,8,6,8h1l0-3L6.4,4c-0.1-0.2-0.1-0.5,0-0.7C6.6,3.1,6.7,3,7,3h3c0.3,0,0.4,0.1,0.6,0.3c0.2,0.2,0.2,0.5,0,0.7L10,5v3h1c0.3,0,1,1.5,1,1.5c0.1,0.1,0.1,0.2,0,0.3   c-0.1,0.1-0.2,0.2-0.4,0.2H9v1H8z M12,12H5v1h7V12z",
            // 117
            "M5,6h1V3.4c0-0.1,0.1-0.3,0.2-0.4C6.3,3,6.4,3,6.5,3C6.5,3,8,3.7,8,4v1l3,0l1-0.6c0.2-0.1,0.5-0.1,0.7,0   C12.9,4.6,13,4.7,13,5v3c0,0.3-0.1,0.4-0.3,0.6c-0.2,0.2-0.5,0.2-0.7,0L11,8H8v1c0,0.3-1.5,1-1.5,1C6.4,10,6.3,10,6.2,9.9   C6.1,9.9,6,9.7,6,9.6V7H5L1,6.5L5,6z M12,12H5v1h7V12z",
            // 118
            "M16,8c0,4.4-3.6,8-8,8s-8-3.6-8-8c0-3.4,2.1-6.2,5-7.4v2.2c-1.8,1-3,3-3,5.2c0,3.3,2.7,6,6,6s6-2.7,6-6   c0-2.2-1.2-4.2-3-5.2V0.6C13.9,1.8,16,4.6,16,8z M8,8L8,8C7.4,8,7,7.6,7,7V1c0-0.5,0.4-1,1-1h0c0.5,0,1,0.4,1,1v6C9,7.6,8.6,8,8,8z   ",
            // 119
            "M8,16c-0.8,0-1.5-0.7-1.5-1.5S7.2,13,8,13s1.5,0.7,1.5,1.5S8.8,16,8,16z    M13.7,11.5c-0.6-0.6-1.5-0.6-2.1,0s-0.6,1.5,0,2.1c0.6,0.6,1.5,0.6,2.1,0C14.2,13.1,14.2,12.1,13.7,11.5z M4.5,2.3   c-0.6-0.6-1.5-0.6-2.1,0s-0.6,1.5,0,2.1s1.5,0.6,2.1,0S5.1,2.9,4.5,2.3z M14.5,6.5C13.7,6.5,13,7.2,13,8s0.7,1.5,1.5,1.5   S16,8.8,16,8S15.3,6.5,14.5,6.5z M1.5,6.5C0.7,6.5,0,7.2,0,8c0,0.8,0.7,1.5,1.5,1.5S3,8.8,3,8S2.3,6.5,1.5,6.5z M11.5,2.3   c-0.6,0.6-0.6,1.5,0,2.1s1.5,0.6,2.1,0c0.6-0.6,0.6-1.5,0-2.1C13.1,1.8,12.1,1.8,11.5,2.3z M2.3,11.5c-0.6,0.6-0.6,1.5,0,2.1   c0.6,0.6,1.5,0.6,2.1,0c0.6-0.6,0.6-1.5,0-2.1S2.9,10.9,2.3,11.5z M7,6c0,0.6,0.4,1,1,1s1-0.4,1-1V1c0-0.6-0.4-1-1-1S7,0.4,7,1V6z",
            // 120
            "M8,0C3.6,0,0,3.6,0,8s3.6,8,8,8s8-3.6,8-8S12.4,0,8,0z M8,2c3.3,0,6,2.7,6,6   c0,0.7-0.1,1.4-0.3,2H2.3C2.1,9.4,2,8.7,2,8C2,4.7,4.7,2,8,2z M8,14c-2.2,0-4.2-1.2-5.2-3h10.4C12.2,12.8,10.2,14,8,14z",
            // 121
            "M 14,10 L 14,6 9,6 9,3 2,8 9,13 9,10 Z",
            // 122
            "M5,14.5L6.5,13L8,14.5L6.5,16L5,14.5z M0,6.5c0,1.7,0.7,3.4,1.9,4.6l1.5,1.5   l1.4-1.4L3.3,9.7C2.5,8.9,2,7.7,2,6.5c0-1.3,0.5-2.4,1.3-3.3c1.7-1.7,4.7-1.7,6.4,0L12.5,6H10v2h6V2h-2v2.7l-2.8-2.8   c-2.5-2.5-6.8-2.5-9.3,0C0.7,3.1,0,4.7,0,6.5z",
            // 123
            "M8,14c-2.8,0-5-2.2-5-5s2.2-5,5-5h1v2l6-3L9,0v2H8C4.1,2,1,5.1,1,9c0,3.9,3.1,7,7,7s7-3.1,7-7h-2C13,11.8,10.8,14,8,14z",
            // 124
            "M 2 7 l 12 0 l 0 2 l -12 0 z",
            // 125
            "M8,14c2.8,0,5-2.2,5-5s-2.2-5-5-5H7v2L1,3l6-3v2h1c3.9,0,7,3.1,7,7c0,3.9-3.1,7-7,7s-7-3-7-7h2C3,12,5.2,14,8,14z",
            // 126
            "M1.7,10c2.1,2.1,5.3,2.3,7.6,0.6l4.8,5.3l1.9-1.9l-5.3-4.8   C12.3,7,12.1,3.8,10,1.7c-2.3-2.3-6-2.3-8.3,0C-0.6,4-0.6,7.7,1.7,10z M2.8,8.9c-1.7-1.7-1.7-4.4,0-6.1s4.4-1.7,6.1,0   s1.7,4.4,0,6.1C7.2,10.6,4.5,10.6,2.8,8.9z",
            // 127
            "M 2,7.8 L 6.9,12.6 14,4.6 12.3,3 6.9,9.3 3.6,6.2 Z",
            // 128
            "M12.5,9c-0.1,0-0.3,0.9-0.5,1.3l1.8,1.8l-1.6,1.7L10.3,12   C9.9,12.2,10,12.4,9,12.5V15H7v-2.5c-1-0.1-0.9-0.3-1.3-0.5l-1.8,1.8l-1.7-1.6L4,10.3C3.8,9.9,3.6,9,3.5,9H1V7h2.5   C3.6,7,3.8,6.1,4,5.7L2.2,3.9l1.6-1.7L5.7,4C6.1,3.8,6,3.6,7,3.5V1h2v2.5c1,0.1,0.9,0.3,1.3,0.5l1.8-1.8l1.7,1.6L12,5.7   C12.2,6.1,12.4,7,12.5,7H15v2H12.5z M8,5.7c-1.3,0-2.3,1-2.3,2.3s1,2.3,2.3,2.3s2.3-1,2.3-2.3S9.3,5.7,8,5.7z",
            // 129
            "M10.8,9c0,0-0.1,0.2-0.1,0.3l1.5,1.5l-1.4,1.4l-1.7-1.5c-0.1,0-0.4,0.1-0.4,0.1   V13h-2v-2.2c0,0-0.1-0.1-0.2-0.1l-1.5,1.5l-1.4-1.4l1.6-1.5C5.2,9.2,5.2,9,5.2,9H2.8V7h2.4c0,0,0.1-0.2,0.1-0.3L3.8,5.2l1.4-1.4   l1.4,1.5c0.1,0,0.2-0.1,0.2-0.1V3h2v2.2c0,0,0.3,0.1,0.4,0.1l1.6-1.5l1.4,1.4l-1.5,1.5c0,0.1,0.1,0.3,0.1,0.3h1.9v2H10.8z M8,6   C6.9,6,6,6.9,6,8s0.9,2,2,2s2-0.9,2-2S9.1,6,8,6z",
            // 130
            "M0.5,5.5c-0.6-0.6-0.6-1.7,0-2.3l2.7-2.7c0.6-0.6,1.7-0.6,2.3,0L16,11h-5l0,5   l-2-2v-3.5C9,10.2,8.8,10,8.5,10H6V7.5C6,7.2,5.8,7,5.5,7H2L0.5,5.5z M8,11H5V8H3v3H0v2h3v3h2v-3h3V11z",
            // 131
            "M16,11h-5v5l-2-2v-3.5C9,10.2,8.8,10,8.5,10H5L0.5,5.5c-0.6-0.6-0.6-1.7,0-2.3   l2.7-2.7c0.6-0.6,1.7-0.6,2.3,0L16,11z M0,11l0,2h8v-2H0z",
            // 132
            "M9.5,16L8,14.5L9.5,13l1.5,1.5L9.5,16z M14.1,1.9c-2.5-2.5-6.8-2.5-9.3,0L2,4.7V2   H0v6h6V6H3.5l2.7-2.7c1.7-1.7,4.7-1.7,6.4,0c0.9,0.9,1.3,2,1.3,3.3c0,1.2-0.5,2.3-1.3,3.2l-1.5,1.5l1.4,1.4l1.5-1.5   C15.3,9.9,16,8.3,16,6.5C16,4.7,15.3,3.1,14.1,1.9z",
            // 133
            "M14.5,11.5C14.5,11.5,14.5,11.5,14.5,11.5c-1-0.9-2.1-1.5-3.3-2c-0.1,0-0.2,0-0.2,0.1c-0.2,1.5-1.5,2.6-3,2.6   c-1.5,0-2.7-1.1-3-2.6c0-0.1-0.1-0.2-0.2-0.1c-1.2,0.4-2.3,1.1-3.3,1.9c0,0-0.1,0.1-0.1,0.1c0,0,0,0,0,0C1.2,11.9,1,12.3,1,12.7   c0,0.5,0.3,1,0.7,1.3c0.1,0,0.1,0.1,0.2,0.1c0,0,0,0,0,0c0.5,0.3,0.9,0.9,1.2,1.4c0,0,0,0,0,0c0.2,0.3,0.6,0.5,1,0.5h7.8   c0.4,0,0.8-0.2,1-0.5c0.3-0.5,0.7-1.1,1.2-1.4c0.1,0,0.1,0,0.1-0.1c0.4-0.3,0.7-0.8,0.7-1.3C15,12.2,14.8,11.8,14.5,11.5z M6.5,8.5   C5.7,7.8,5.2,6.6,5.2,5.2c0-0.7,0.1-1.3,0.3-1.9c0.8,1.3,2.2,2.3,3.9,2.3c0.5,0,0.9-0.1,1.4-0.2c0,1.3-0.6,2.5-1.4,3.1   c1.8-0.6,3.1-2.2,3.1-4.1C12.5,2,10.5,0,8,0S3.5,2,3.5,4.4C3.5,6.3,4.8,7.9,6.5,8.5z",
            // 134
            "M9.3,3.5c0.6,0.8,1.6,1.4,2.7,1.4c0.3,0,0.7-0.1,1-0.1c0,0.9-0.4,1.7-1,2.2c1.3-0.4,2.2-1.5,2.2-2.9c0-1.7-1.5-3-3.2-3   c-1.1,0-2,0.5-2.6,1.2c-0.1,0.1,0,0.2,0,0.3C8.8,2.8,9.1,3.1,9.3,3.5z M10.6,11.7l-2.8-1l-2.1,2.9l-2.1-2.9l-2.8,1   c-0.6,0.2-0.9,0.9-0.8,1.4l0.3,1.4c0,0.3,0.3,0.5,0.6,0.5h9.7c0.3,0,0.5-0.2,0.6-0.5l0.3-1.4C11.6,12.5,11.2,11.9,10.6,11.7z    M15.6,9C15.6,9,15.6,8.9,15.6,9c-0.7-0.6-1.5-1.1-2.4-1.4c-0.1,0-0.1,0-0.2,0.1c-0.2,1-1.1,1.8-2.1,1.8c-0.6,0-1.1-0.2-1.5-0.6   c-0.1-0.1-0.2-0.1-0.2,0C9.1,9.1,9.1,9.3,9,9.5c0,0.1,0,0.2,0.1,0.3l2,0.7c0.7,0.3,1.2,0.8,1.5,1.5h1.2c0.3,0,0.6-0.1,0.7-0.4   c0.2-0.3,0.5-0.8,0.9-1c0,0,0.1,0,0.1-0.1c0.3-0.2,0.5-0.5,0.5-0.9C16,9.4,15.9,9.2,15.6,9z M3.2,7.7c0-0.8,0.2-1.6,0.6-2.2   c0.1-0.2,0.3-0.2,0.5,0c0.3,0.3,0.9,0.6,1.4,0.6s1.1-0.4,1.4-0.6c0.2-0.2,0.3-0.2,0.5,0C8,6.1,8.2,6.9,8.2,7.7   c0,0.2-0.1,0.4-0.1,0.6c0.4-0.8,0.6-1.6,0.6-2.4c0-2-1.3-3-3-3c-1.7,0-3,1-3,3c0,0.8,0.3,1.7,0.6,2.4C3.3,8.1,3.2,7.9,3.2,7.7z",
            // 135
            "M15,13.5l-0.3,1.9c-0.1,0.3-0.4,0.6-0.7,0.6H2.1c-0.3,0-0.6-0.3-0.7-0.6L1,13.5c-0.1-0.8,0.3-1.6,1-1.9l3.4-1.4L8,14.1   l2.5-3.9l3.4,1.4C14.7,11.9,15.1,12.7,15,13.5z M8,0C6,0,4.3,1.3,4.3,3.9c0,1.1,0.3,2.2,0.8,3.2C5.1,6.9,5,6.7,5,6.4   c0-1.1,0.3-2.1,0.7-2.9C5.9,3.2,6,3.2,6.2,3.5c0.3,0.4,1,0.8,1.7,0.8c0.7,0,1.4-0.5,1.7-0.8c0.2-0.3,0.4-0.3,0.6,0.1   C10.7,4.3,11,5.3,11,6.4c0,0.3-0.1,0.5-0.1,0.8c0.4-1,0.8-2.2,0.8-3.2C11.6,1.3,10,0,8,0z",
            // 136
            "M18,4l2,4h-3l-2-4h-2l2,4h-3l-2-4H8l2,4H7L5,4H3C2.4,4,2,4.4,2,5v14c0,0.6,0.4,1,1,1h18c0.6,0,1-0.4,1-1V4H18z M8,18v-8   l10,4L8,18z",
            // 137
            "M2.1,11.5c-0.8-0.8-1.5-1.7-2.1-2.8C0,8.6,0,8.4,0.1,8.3C1.7,5.1,4.6,3,8,3   c0.8,0,1.6,0.1,2.3,0.4L2.1,11.5z M15.9,8.3c-0.6-1.1-1.3-2-2.1-2.8l-8.2,8.2C6.4,13.9,7.2,14,8,14c3.4,0,6.3-2.1,7.9-5.3   C16,8.6,16,8.4,15.9,8.3z M14.5,2.9L2.4,15l-0.9-0.9L13.6,2L14.5,2.9z",
            // 138
            "M9.7,8.5c0,1-0.8,1.7-1.7,1.7c-1,0-1.7-0.8-1.7-1.7c0-1,0.8-1.7,1.7-1.7   C9,6.8,9.7,7.5,9.7,8.5z M8,14c3.4,0,6.3-2.1,7.9-5.3c0.1-0.1,0.1-0.3,0-0.5C14.3,5.1,11.4,3,8,3C4.6,3,1.7,5.1,0.1,8.3   C0,8.4,0,8.6,0.1,8.7C1.7,11.9,4.6,14,8,14z M11.4,8.5c0,1.9-1.5,3.4-3.4,3.4c-1.9,0-3.4-1.5-3.4-3.4c0-1.9,1.5-3.4,3.4-3.4   C9.9,5.1,11.4,6.6,11.4,8.5z",
            // 139
            "M19,18c1.1,0,2-0.9,2-2V5c0-0.6-0.5-1-1-1H4C3.5,4,3,4.4,3,5v11c0,1.1,0.9,2,2,2H2c-0.6,0-1,0.4-1,1v1h22v-1   c0-0.6-0.4-1-1-1H19z M5,6h14v10H5V6z",
            // 140
            "M12,13H4v-0.7c0-0.4,0.3-0.7,0.6-0.7h0.5c1-1.5,1-4.7,1.2-6.7h3.4c0.2,1.9,0.2,5.2,1.2,6.7h0.5c0.3,0,0.6,0.3,0.6,0.7V13z    M12.5,14h-9C2.7,14,2,14.7,2,15.5V16h12v-0.5C14,14.7,13.3,14,12.5,14z M10,0v2H9V0H7v2H6V0H4v2.5C4,3.3,4.7,4,5.5,4h5   C11.3,4,12,3.3,12,2.5V0H10z",
            // 141
            "M1.7,10c2.1,2.1,5.3,2.3,7.6,0.6l4.8,5.3l1.9-1.9l-5.3-4.8   C12.3,7,12.1,3.8,10,1.7c-2.3-2.3-6-2.3-8.3,0C-0.6,4-0.6,7.7,1.7,10z M2.8,8.9c-1.7-1.7-1.7-4.4,0-6.1s4.4-1.7,6.1,0   s1.7,4.4,0,6.1C7.2,10.6,4.5,10.6,2.8,8.9z M9,7H7v2H5V7H3V5h2V3h2v2h2V7z",
            // 142
            "M1.7,10c2.1,2.1,5.3,2.3,7.6,0.6l4.8,5.3l1.9-1.9l-5.3-4.8   C12.3,7,12.1,3.8,10,1.7c-2.3-2.3-6-2.3-8.3,0C-0.6,4-0.6,7.7,1.7,10z M2.8,8.9c-1.7-1.7-1.7-4.4,0-6.1s4.4-1.7,6.1,0   s1.7,4.4,0,6.1C7.2,10.6,4.5,10.6,2.8,8.9z M9,7H3V5h6V7z",
            // 143
            "M8,0C3.6,0,0,3.6,0,8s3.6,8,8,8s8-3.6,8-8S12.4,0,8,0z M8,15c-3.9,0-7-3.1-7-7l6-3v2l2-1V2.5L1.1,6.6C1.8,3.4,4.6,1,8,1   c3.9,0,7,3.1,7,7l-6,3V9l-2,1v3.5l7.9-4.1C14.2,12.6,11.4,15,8,15z",
            // 144
            "M8.6,12H4V7.4l1.9,1.9l3.4-3.4L7.4,4H12v4.6l-1.9-1.9l-3.4,3.4L8.6,12z M16,1v14   c0,0.6-0.4,1-1,1H1c-0.6,0-1-0.4-1-1V1c0-0.6,0.4-1,1-1h14C15.6,0,16,0.4,16,1z M14,2H2v12h12V2z",
            // 145
            "M7,2v12l-3.7-3.7C3.1,10.1,2.9,10,2.6,10H0.5C0.2,10,0,9.8,0,9.5v-3   C0,6.2,0.2,6,0.5,6h2.1c0.3,0,0.5-0.1,0.7-0.3L7,2z M13,0l-0.7,0.7C14,2.7,15,5.2,15,8s-1,5.3-2.7,7.3L13,16c1.9-2.1,3-4.9,3-8   C16,4.9,14.8,2.1,13,0z M8.6,4L7.9,4.7C8.6,5.6,9,6.8,9,8s-0.4,2.4-1.1,3.3L8.6,12C9.5,10.9,10,9.5,10,8S9.5,5.1,8.6,4z M10.8,2   l-0.7,0.7C11.3,4.1,12,6,12,8s-0.7,3.9-1.9,5.3l0.7,0.7c1.4-1.6,2.2-3.7,2.2-6S12.2,3.6,10.8,2z",
            // 146
            "M7,2v12l-3.7-3.7C3.1,10.1,2.9,10,2.6,10H0.5C0.2,10,0,9.8,0,9.5v-3   C0,6.2,0.2,6,0.5,6h2.1c0.3,0,0.5-0.1,0.7-0.3L7,2z M8.6,4L7.9,4.7C8.6,5.6,9,6.8,9,8s-0.4,2.4-1.1,3.3L8.6,12   C9.5,10.9,10,9.5,10,8S9.5,5.1,8.6,4z",
            // 147
            "M7,2v12l-3.7-3.7C3.1,10.1,2.9,10,2.6,10H0.5C0.2,10,0,9.8,0,9.5v-3   C0,6.2,0.2,6,0.5,6h2.1c0.3,0,0.5-0.1,0.7-0.3L7,2z M8.6,4L7.9,4.7C8.6,5.6,9,6.8,9,8s-0.4,2.4-1.1,3.3L8.6,12   C9.5,10.9,10,9.5,10,8S9.5,5.1,8.6,4z M10.8,2l-0.7,0.7C11.3,4.1,12,6,12,8s-0.7,3.9-1.9,5.3l0.7,0.7c1.4-1.6,2.2-3.7,2.2-6   S12.2,3.6,10.8,2z",
            // 148
            "M7,2v12l-3.7-3.7C3.1,10.1,2.9,10,2.6,10H0.5C0.2,10,0,9.8,0,9.5v-3   C0,6.2,0.2,6,0.5,6h2.1c0.3,0,0.5-0.1,0.7-0.3L7,2z M8.8,5L8,5.8L10.2,8L8,10.2L8.8,11L11,8.8l2.2,2.2l0.8-0.8L11.8,8L14,5.8   L13.2,5L11,7.2L8.8,5z",
            // 149
            "M14,4h-2.5l-0.4-2C11,1.4,10.5,1,9.9,1H6.1C5.5,1,5,1.4,4.9,2L4.5,4H2   C0.9,4,0,4.9,0,6v7c0,1.1,0.9,2,2,2h12c1.1,0,2-0.9,2-2V6C16,4.9,15.1,4,14,4z M8,14c-2.5,0-4.5-2-4.5-4.5C3.5,7,5.5,5,8,5   s4.5,2,4.5,4.5C12.5,12,10.5,14,8,14z M15,6.8C15,6.9,14.9,7,14.8,7h-2.5C12.1,7,12,6.9,12,6.8V5.2C12,5.1,12.1,5,12.2,5h2.5   C14.9,5,15,5.1,15,5.2V6.8z M11,9.5c0,1.7-1.3,3-3,3s-3-1.3-3-3s1.3-3,3-3S11,7.8,11,9.5z",
            // 150
            "M11,13c0,0.6-0.4,1-1,1H1c-0.6,0-1-0.4-1-1V6c0-0.6,0.4-1,1-1h9c0.6,0,1,0.4,1,1   V13z M12,8.5v2l2.6,2.2c0.2,0.2,0.6,0.3,0.9,0.3H16V6h-0.5c-0.3,0-0.7,0.1-0.9,0.3L12,8.5z M7,3c0.6,0,1,0.4,1,1h2c0-1.7-1.3-3-3-3H2   C1.4,1,1,1.4,1,2s0.4,1,1,1H7z",
            // 151
            "M14.9,5.2C14.2,4.4,13.2,4,12.3,4c-1,0-1.9,0.4-2.6,1.2L8,6.9L6.4,5.2   C5.6,4.4,4.7,4,3.7,4C2.8,4,1.8,4.4,1.1,5.2C0.4,5.9,0,7,0,8c0,1,0.4,2.1,1.1,2.8C1.8,11.6,2.8,12,3.7,12c1,0,1.9-0.4,2.6-1.2   L8,9.1l1.6,1.8c0.7,0.8,1.7,1.2,2.6,1.2c1,0,1.9-0.4,2.6-1.2C15.6,10.1,16,9,16,8C16,7,15.6,5.9,14.9,5.2z M5.4,9.8   c-0.5,0.5-1,0.7-1.6,0.7c-0.6,0-1.2-0.2-1.6-0.7C1.6,9.3,1.4,8.6,1.4,8s0.2-1.3,0.7-1.8c0.5-0.5,1-0.7,1.6-0.7   c0.6,0,1.2,0.2,1.6,0.7L7,8L5.4,9.8z M13.9,9.8c-0.5,0.5-1,0.7-1.6,0.7c-0.6,0-1.2-0.2-1.6-0.7L9,8l1.6-1.8c0.5-0.5,1-0.7,1.6-0.7   c0.6,0,1.2,0.2,1.6,0.7c0.4,0.5,0.7,1.1,0.7,1.8S14.4,9.3,13.9,9.8z",
            // 152
            "M9,8H6V5H4v3H1v2h3v3h2v-3h3V8z M13,5.1V16h-1V5.1L9,0h7L13,5.1z",
            // 153
            "M13,5.1V16h-1V5.1L9,0h7L13,5.1z M0,7v3h6v2l4-3.5L6,5v2H0z",
            // 154
            "M4,5.1V16H3V5.1L0,0h7L4,5.1z M10,7V5L6,8.5l4,3.5v-2h6V7H10z",
            // 155
            "M3,10h10L8,3L3,10z M3,13h10v-2H3V13z",
            // 156
            "M0,14l8-6L0,2V14z M8,2v6v6l8-6L8,2z",
            // 157
            "M3,16H2V0h1V16z M4,8l10,6V2L4,8z",
            // 158
            "M13,0h1v16h-1V0z M2,2v12l10-6L2,2z",
            // 159
            "M9,14h4V2H9V14z M3,14h4V2H3V14z",
            // 160
            "M 0,1 L 0,15 16,8 Z",
            // 161
            "M16,2L8,8l8,6V2z M8,14V2L0,7.9L8,14z",
            // 162
            "M17,14l-7-6l7-6V14z M10,2L3,8l7,6V2z M3,0H1v16h2V0z",
            // 163
            "M-1,2l7,6l-7,6V2z M6,14l7-6L6,2V14z M13,16h2V0h-2V16z",
            // 164
            "M 2 2 l 12 0 l 0 12 l -12 0 z",
            // 165
            "M14,7c0,3-2.2,5.4-5,5.9V16H7v-3.1C4.2,12.4,2,10,2,7h1.5c0,2.5,2,4.5,4.5,4.5s4.5-2,4.5-4.5H14z M8,10c1.7,0,3-1.3,3-3V3   c0-1.7-1.3-3-3-3S5,1.3,5,3v4C5,8.7,6.3,10,8,10z",
            // 166
            "M15,15H1V1h14V15z M15,0H1C0.4,0,0,0.4,0,1v14c0,0.6,0.4,1,1,1h14   c0.6,0,1-0.4,1-1V1C16,0.4,15.6,0,15,0z M14,14H2V2h12V14z M11.7,13.4l-1.3-4.3L14,6.4L9.5,6.3L8,2L6.5,6.3L2,6.4l3.6,2.7l-1.3,4.3   L8,10.8L11.7,13.4z",
            // 167
            "M12,4l10,4l-10,4V4z M12,1V0H7C6.4,0,6,0.4,6,1v5h1c0.6,0,1-0.4,1-1V2h3   C11.6,2,12,1.6,12,1z M24,11v3h-3c-0.6,0-1,0.4-1,1v1h5c0.6,0,1-0.4,1-1v-5h-1C24.4,10,24,10.4,24,11z M12,15c0-0.6-0.4-1-1-1H8v-3   c0-0.6-0.4-1-1-1H6v5c0,0.6,0.4,1,1,1h5V15z M26,6V1c0-0.6-0.4-1-1-1h-5v1c0,0.6,0.4,1,1,1h3v3c0,0.6,0.4,1,1,1H26z",
            // 168
            "M10,8H7V5H5v3H2v2h3v3h2v-3h3V8z M16,5h-2v11h-1V5h-2V0h5V5z",
            // 169
            "M0,5l5,3.5L0,12V5z M10,8.5L5,12V8.5V5L10,8.5z M16,0h-5v5h2v11h1V5h2V0z",
            // 170
            "M10,8.5L0,13V4L10,8.5z M16,0h-5v5h2v11h1V5h2V0z",
            // 171
            "M15,0H1C0.5,0,0,0.5,0,1v11c0,0.5,0.5,1,1,1h2.6L3,16l3.7-3H15c0.5,0,1-0.5,1-1V1C16,0.5,15.5,0,15,0z M2,5h3v2H2V5z    M10,11H2V9h8V11z M14,11h-3V9h3V11z M14,7H6V5h8V7z",
            // 172
            "M14,16H9c-0.6,0-1-0.4-1-1V1c0-0.6,0.4-1,1-1h5v0c0,1.1-0.9,2-2,2h-2v12h2   C13.1,14,14,14.9,14,16L14,16z M1,0L1,0c0,1.1,0.9,2,2,2h2v12H3c-1.1,0-2,0.9-2,2v0h5c0.6,0,1-0.4,1-1V1c0-0.6-0.4-1-1-1H1z",
            // 173
            "M3,2h2v6l2-2V0H2v1C2,1.6,2.5,2,3,2zM 13,0 L 9,0 9,4 ZM13,14h-2V7.9l-2,2v6h5v-1C14,14.4,13.6,14,13,14zM 5,14 L 5,14 5,14 3,16 7,16 7,12 ZM -2.6 7.3 l 21.3 0 l 0 1.3 l -21.3 0 z",
            // 174
            "M9,7.9l2.1,2.1H9V7.9z M16,5.1l-3.9,4L9.9,6.9L13.9,3L16,5.1z M11,1V0L6,0v16h5   v-1c0-0.6-0.4-1-1-1H8V2h2C10.6,2,11,1.6,11,1z M1,2h2v12H1c-0.6,0-1,0.4-1,1l0,1h5V0H0v1C0,1.6,0.4,2,1,2z",
            // 175
            "M11,6V4L6,7.5l5,3.5V9h5V6H11z M0,1V0h5v16H0l0-1c0-0.6,0.4-1,1-1h2V2H1   C0.4,2,0,1.6,0,1z",
            // 176
            "M10,7.5L5,4v2H0v3h5v2L10,7.5z M13,2v12h2c0.6,0,1,0.4,1,1v1h-5V0l5,0v1   c0,0.6-0.4,1-1,1H13z",
            // 177
            "M5,1V0h5v16H5v-1c0-0.6,0.4-1,1-1h2V2H6C5.4,2,5,1.6,5,1z",
            // 178
            "M11,1V0L6,0v16h5v-1c0-0.6-0.4-1-1-1H8V2h2C10.6,2,11,1.6,11,1z",
            // 179
            "M4,7.6V3c0-0.5,0.4-1,1-1h5c0.6,0,1,0.5,1,1v4.6c0,0.2-0.1,0.5-0.2,0.7L7.5,12   L4.2,8.3C4.1,8.1,4,7.9,4,7.6z M7,14l-2-2H1v2H7z M14,14v-2h-4l-2,2H14z",
            // 180
            "M8,4l9,4l-9,4V4z M5,3v10H2v1h4V2H2v1H5z M22,3V2h-4v12h4v-1h-3V3H22z",
            // 181
            "M12.2,8.9l2,2.1H19l5.6-5.6c0.4-0.4,0.4-1,0-1.3l-3.7-3.8C20.6,0.1,20.4,0,20.2,0   c-0.2,0-0.5,0.1-0.7,0.3l-7.4,7.3C11.8,8,11.8,8.5,12.2,8.9z M16.6,4.6l3.7,3.7l-1.8,1.8h-3.9l-1.8-1.8L16.6,4.6z M10,12h13v1H10   V12z M26,6.5V15c0,0.6-0.4,1-1,1h-7c1.1,0,2,0.9,2,2h-8c0-1.1,0.9-2,2-2H7c-0.6,0-1-0.4-1-1V1c0-0.6,0.4-1,1-1h10l-2,2H8v12h16V8.5   L26,6.5z",
            // 182
            "M15,13h-1V3h1V13z M16,4v8l7-4L16,4z M26,1v14c0,0.5-0.5,1-1,1h-7   c1.1,0,2,0.9,2,2h-8c0-1.1,0.9-2,2-2H7c-0.5,0-1-0.5-1-1V1c0-0.5,0.5-1,1-1h18C25.5,0,26,0.5,26,1z M24,2H8v12h16V2z M9,6v4l4-2   L9,6z",
            // 183
            "M12,10C4,10,0,4.3,0,2c1,4.1,12,5.2,12,4V3.7L18,8l-6,4.4V10z M31,0H9   C8.5,0,8,0.5,8,1v3.7c0,0.1,1,0.1,2,0.1V2h20v12H10v-2.4c-1-0.1-2-0.2-2-0.3V15c0,0.5,0.5,1,1,1h9c-1.1,0-2,0.9-2,2h8   c0-1.1-0.9-2-2-2h9c0.5,0,1-0.5,1-1V1C32,0.5,31.5,0,31,0z M20,4v8h3V4H20z M25,4v8h3V4H25z",
            // 184
            "M12,10C4,10,0,4.3,0,2c1,4.1,12,5.2,12,4V3.7L18,8l-6,4.4V10z M23.3,8   c0-0.7-2.3-1.7-2.3-3.4c0-0.7,0-1,0-1.1C21,3.2,21.2,3,21.5,3h6.1C27.8,3,28,3.2,28,3.5c0,0.1,0,0.5,0,1.1c0,1.7-2.3,2.7-2.3,3.4   S28,9.9,28,11.6c0,0.5,0,0.8,0,1c0,0.3-0.2,0.5-0.5,0.5h-6.1c-0.3,0-0.5-0.2-0.5-0.5c0-0.2,0-0.4,0-1C21,9.9,23.3,8.7,23.3,8z    M24.1,8c0,0.8-2.3,2.1-2.3,3.6v0.7h0.8l1.4-1.4c0.1-0.1,0.2-0.2,0.3-0.2v-0.4h0.5v0.4c0.1,0,0.2,0.1,0.3,0.2l1.4,1.4h0.8v-0.7   c0-1.4-2.3-2.8-2.3-3.6c0-0.8,2.3-2.1,2.3-3.4V3.8h-5.4v0.8C21.8,5.9,24.1,7.2,24.1,8z M31,0H9C8.5,0,8,0.5,8,1v3.7   c0,0.1,1,0.1,2,0.1V2h20v12H10v-2.4c-1-0.1-2-0.2-2-0.3V15c0,0.5,0.5,1,1,1h9c-1.1,0-2,0.9-2,2h8c0-1.1-0.9-2-2-2h9   c0.5,0,1-0.5,1-1V1C32,0.5,31.5,0,31,0z",
            // 185
            "M16,16V8h-3l4.5-5L22,8h-3v8H16z M4,7.2l6.5,3.2L13.4,9h-3l3-3.4   L10.5,4L4,7.2z M4,12.8l6.5,3.2l4.5-2.2v-1.9l-4.5,2.2l-4.6-2.3L4,12.8z M4,10l6.5,3.2L15,11V9.1l-4.5,2.2L5.9,9.1L4,10z M27,0H9   C8.4,0,8,0.4,8,1v2h2V2h16v12h-6v2h7c0.5,0,1-0.4,1-1V1C28,0.4,27.5,0,27,0z",
            // 186
            "M20,12h-3V4h3V12z M15,4h-3v8h3V4z M26,1v14c0,0.5-0.5,1-1,1h-7c1.1,0,2,0.9,2,2   h-8c0-1.1,0.9-2,2-2H7c-0.5,0-1-0.5-1-1V1c0-0.5,0.5-1,1-1h18C25.5,0,26,0.5,26,1z M24,2H8v12h16V2z",
            // 187
            "M29,0H11c-0.5,0-1,0.5-1,1v3.7c0,0.1,1,0.1,2,0.1V2h16v12H12v-2.4   c-1-0.1-2-0.2-2-0.3V15c0,0.5,0.5,1,1,1h7c-1.1,0-2,0.9-2,2h8c0-1.1-0.9-2-2-2h7c0.5,0,1-0.5,1-1V1C30,0.5,29.5,0,29,0z M14,10   C6,10,2,4.3,2,2c1,4.1,12,5.2,12,4V3.7L20,8l-6,4.4V10z",
            // 188
            "M20,10.7c0.7-0.1,1.4-0.2,2-0.2V15c0,0.5-0.5,1-1,1h-7c1.1,0,2,0.9,2,2H8   c0-1.1,0.9-2,2-2H3c-0.6,0-1-0.4-1-1V1c0-0.5,0.5-1,1-1h18c0.5,0,1,0.5,1,1v2.1c-0.7,0.1-1.4,0.2-2,0.4V2H4v12h16V10.7z M30,7   l-6-4.4V5c-8,0-12,5.7-12,8c1-4.1,12-5.2,12-4v2.3L30,7z",
            // 189
            "M 2,8.8 L 6.9,13.6 14,5.6 12.3,4 6.9,10.3 3.6,7.2 Z",
            // 190
            "M15,15H1V1h14V15z M12,7H4C3.4,7,3,7.4,3,8v0c0,0.6,0.4,1,1,1h8c0.6,0,1-0.4,1-1v0  C13,7.4,12.6,7,12,7z",
            // 191
            "M12,3.2c0-2.4,0-2.6,0-2.6C12,0.3,11.7,0,11.4,0H3.6C3.3,0,3,0.3,3,0.6  c0,0,0,0.2,0,2.6C3,5.6,6,7,6,8s-3,2.6-3,5c0,2.4,0,2.4,0,2.4C3,15.7,3.3,16,3.6,16h7.8c0.3,0,0.6-0.3,0.6-0.6c0,0,0,0,0-2.4  S9,9,9,8S12,5.6,12,3.2z M4,1h7v1C9,4,6,4,4,2V1z M11,13v2H4v-2c0-2,3-3.9,3-5c0-0.3-0.2-0.6-0.5-1h2C8.2,7.4,8,7.7,8,8  C8,9.1,11,11,11,13z",
            // 192
            "M12,3.2c0-2.4,0-2.6,0-2.6C12,0.3,11.7,0,11.4,0H3.6C3.3,0,3,0.3,3,0.6  c0,0,0,0.2,0,2.6C3,5.6,6,7,6,8s-3,2.6-3,5c0,2.4,0,2.4,0,2.4C3,15.7,3.3,16,3.6,16h7.8c0.3,0,0.6-0.3,0.6-0.6c0,0,0,0,0-2.4  S9,9,9,8S12,5.6,12,3.2z M4,1h7v2.2c0,0.4-0.2,0.9-0.4,1.3H4.4C4.2,4.1,4,3.6,4,3.2V1z M11,13v1h-1l-1.8-2.1  c-0.1-0.1-0.3-0.2-0.4-0.3V11H7.2v0.6c-0.2,0.1-0.3,0.2-0.4,0.3L5,14H4v-1c0-2,3-3.9,3-5c0-0.3-0.2-0.6-0.5-1h2C8.2,7.4,8,7.7,8,8  C8,9.1,11,11,11,13z",
            // 193
            "M13,3.2c0-2.4,0-2.6,0-2.6C13,0.3,12.7,0,12.4,0H4.6C4.3,0,4,0.3,4,0.6  c0,0,0,0.2,0,2.6C4,5.6,7,7,7,8s-3,2.6-3,5c0,2.4,0,2.4,0,2.4C4,15.7,4.3,16,4.6,16h7.8c0.3,0,0.6-0.3,0.6-0.6c0,0,0,0,0-2.4  s-3-4-3-5S13,5.6,13,3.2z M12,13v1h-1l-1.8-2.1c-0.1-0.1-0.3-0.2-0.4-0.3V11H8.2v0.6c-0.2,0.1-0.3,0.2-0.4,0.3L6,14H5v-1  c0-2,3-3.9,3-5S5,5,5,3.2V1h7v2.2C12,5,9,6.9,9,8C9,9.1,12,11,12,13z",
            // 194
            "M0,8c0,4.4,3.6,8,8,8s8-3.6,8-8s-3.6-8-8-8S0,3.6,0,8z M1,8c0-3.9,3.1-7,7-7  c3.9,0,7,3.1,7,7s-3.1,7-7,7C4.1,15,1,11.9,1,8z M7.8,11.4c-0.1,0.1,0,0.2,0.1,0.2c0.2,0,1.1-0.6,1.5-1c0.2,0,0.4,0.2,0.3,0.4  C9,11.9,7.6,13,6.3,13c-0.4,0-0.8-0.5-0.8-0.7c0-0.2,0.1-0.4,0.2-0.7l1.7-4.1c0-0.1,0-0.2,0-0.2C7.1,7.3,6.2,8,5.9,8.3  C5.7,8.2,5.6,8,5.6,7.9C6.5,6.8,8.1,6,8.9,6c0.4,0,0.8,0.4,0.8,0.7c0,0.2-0.1,0.5-0.2,0.7L7.8,11.4z M9.6,2.8c0.6,0,0.9,0.3,0.9,1  C10.5,4.4,10,5,9.3,5c-0.6,0-1-0.4-1-0.9C8.3,3.4,8.8,2.8,9.6,2.8z",
            // 195
            "M4,4c0,2.2,1.8,4,4,4s4-1.8,4-4s-1.8-4-4-4S4,1.8,4,4z M4,15v1H2H1v-1v-4h1v4H4z   M6,16H5v-5h1V16z M13,12v1h1.5v1H13v1h2v1h-3v-5h3v1H13z M8.6,16L7,11h1l1,3.5l1-3.5h1l-1.6,5H8.6z",
            // 196
            "M16,8c0,4.4-3.6,8-8,8s-8-3.6-8-8s3.6-8,8-8S16,3.6,16,8z M13.1,12  c0.9-1.1,1.4-2.5,1.4-4c0-3.6-2.9-6.5-6.5-6.5C6.5,1.5,5.1,2,4,2.9L13.1,12z M2.9,4C2,5.1,1.5,6.5,1.5,8c0,3.6,2.9,6.5,6.5,6.5  c1.5,0,2.9-0.5,4-1.4L2.9,4z",
            // 197
            "M14,8c0,3.3-2.7,6-6,6s-6-2.7-6-6s2.7-6,6-6S14,4.7,14,8z M11.7,10.6  C12.2,9.9,12.5,9,12.5,8c0-2.5-2-4.5-4.5-4.5c-1,0-1.9,0.3-2.6,0.8L11.7,10.6z M4.3,5.4C3.8,6.1,3.5,7,3.5,8c0,2.5,2,4.5,4.5,4.5  c1,0,1.9-0.3,2.6-0.8L4.3,5.4z",
            // 198
            "M10.5,0c-0.2,0-0.3,0-0.5,0v1c0.2,0,0.3,0,0.5,0C13,1,15,3,15,5.5  c0,0.2,0,0.3,0,0.5h1c0-0.2,0-0.3,0-0.5C16,2.5,13.5,0,10.5,0z M10,2v1c1.6,0,3,1.4,3,3h1C14,3.8,12.2,2,10,2z M5.5,1  C5.7,1,5.8,1,6,1V0C5.8,0,5.7,0,5.5,0C2.5,0,0,2.5,0,5.5C0,5.7,0,5.8,0,6h1c0-0.2,0-0.3,0-0.5C1,3,3,1,5.5,1z M2,6h1  c0-1.6,1.4-3,3-3V2C3.8,2,2,3.8,2,6z M12,9c0-1.8,0-4.3-3-4.9C9,4.1,9,4,9,4c0-0.5-0.5-1-1-1C7.5,3,7,3.5,7,4c0,0,0,0.1,0,0.1  C4,4.7,4,7.2,4,9c0,2-2,3-2,3v1h12v-1C14,12,12,11,12,9z M6,14c0,1.1,0.9,2,2,2c1.1,0,2-0.9,2-2H6z",
            // 199
            "M4.3,5H1.5C1.2,5,1,4.8,1,4.5C1,4.2,0.8,4,0.5,4H0v3h0.5C0.8,7,1,6.8,1,6.5  C1,6.2,1.2,6,1.5,6h1.8C3.6,5.6,3.9,5.3,4.3,5z M8,12c1.2,0,2.2-1,2.2-2.2c0-0.3-0.1-0.5-0.1-0.8h1.5c0.2,0.5,0.4,1,0.4,1.5  c0,1.9-1.6,3.5-3.5,3.5h-1C5,14,3,12,3,9.5S5,5,7.5,5H12c1.7,0,3-1.3,3-3c0-0.6,0.4-1,1-1v11c-0.6,0-1-0.4-1-1c0-1.7-1.3-3-3-3H7  c-1.1,0-2,0.9-2,2c0,1.1,0.9,2,2,2H8z",
            // 200
            "M8,0C3.6,0,0,3.6,0,8s3.6,8,8,8s8-3.6,8-8S12.4,0,8,0 M13.4,5.3l-6.7,7l-4-3.7  L4.5,7l2.2,2l4.9-5.4L13.4,5.3z",
            // 201
            "M3.1,8.4C3.1,8,3.1,7.6,3.1,7.1L1,14.3l2-1.4c2.3,2.4,6.1,2.8,9,0.9  c1.2-0.8,2-1.9,2.5-3.2l-2-0.6c-0.3,0.8-0.9,1.5-1.7,2.1c-2.2,1.5-5.2,1-6.8-1.2C3.5,10,3.2,9.2,3.1,8.4z M12.8,7.6  c0.1,0.4,0.1,0.8,0,1.3L15,1.7l-2,1.4c-2.3-2.4-6.1-2.8-9-0.9C2.8,3.1,2,4.2,1.5,5.4l2,0.6c0.3-0.8,0.9-1.5,1.7-2  c2.2-1.5,5.2-1,6.8,1.2C12.5,6,12.8,6.8,12.8,7.6z",
            // 202
            "M7.1,11.2v2H9v-2H7.1z M6.1,3.4C5.4,3.9,5,4.9,4.9,5.9H7C7,5.9,7,4.5,8,4.5  c1,0,1,0.8,1,1.1c0,1-0.4,1.1-0.7,1.3C8.2,7.1,7,8,7,9.1c0,0.5,0,1,0,1h2c0,0,0-0.3,0-0.6c0-0.8,0.8-1.3,1.1-1.6c0.4-0.3,1-0.9,1-2  c0-1-0.3-1.8-0.9-2.3C9.6,3.1,8.8,2.9,7.9,2.9C7.2,2.9,6.6,3,6.1,3.4z M0,8c0,4.4,3.6,8,8,8s8-3.6,8-8s-3.6-8-8-8S0,3.6,0,8z M1,8  c0-3.9,3.1-7,7-7c3.9,0,7,3.1,7,7s-3.1,7-7,7C4.1,15,1,11.9,1,8z",
            // 203
            "M11,12h1v3h-1V12z M12,11v1h2v-1H12z M15,13v-1h-1v1H15z M15,14h-1v1h1V14z M14,16  v-1h-2v1H14z M6,12L6,12v4h1h0h2v-1H7v-1h2v-1H7v-1h2v-1H6V12z M2,12h2v-1H2H1v5h1v-2h1v1h1v-1v-1H2V12z M5,16v-1H4v1H5z M4,13h1v-1  H4V13z M4,4c0,2.2,1.8,4,4,4s4-1.8,4-4s-1.8-4-4-4S4,1.8,4,4z",
            // 204
            "M15.8,14.1L8.9,0.7c-0.5-1-1.3-1-1.8,0L0.2,14.1c-0.5,1,0,1.9,1.1,1.9h13.3  C15.8,16,16.3,15.1,15.8,14.1z M8,14.5L8,14.5c-0.6,0-1-0.4-1-1v-8c0-0.6,0.4-1,1-1h0c0.6,0,1,0.4,1,1v8C9,14.1,8.6,14.5,8,14.5z",
            // 205
            "M16,8c0,4.4-3.6,8-8,8s-8-3.6-8-8s3.6-8,8-8S16,3.6,16,8z M8,1.5  C4.4,1.5,1.5,4.4,1.5,8s2.9,6.5,6.5,6.5s6.5-2.9,6.5-6.5S11.6,1.5,8,1.5z",
            // 206
            "M14,8c0,3.3-2.7,6-6,6s-6-2.7-6-6s2.7-6,6-6S14,4.7,14,8z M8,3.5  c-2.5,0-4.5,2-4.5,4.5s2,4.5,4.5,4.5s4.5-2,4.5-4.5S10.5,3.5,8,3.5z",
            // 207
            "M22.1,10.2L19,13.8V15h-1.1L17,16h6V9.2L22.1,10.2z M22,15h-2v-2h2V15z M4,14.7   V15H2v-2h1.5L7,9.1l4.4,4.2l7.2-8.5L23,9.1V0H1v16h4.4L4,14.7z M20,1h2v2h-2V1z M17,1h2v2h-2V1z M14,1h2v2h-2V1z M11,1h2v2h-2V1z    M8,1h2v2H8V1z M5,1h2v2H5V1z M2,1h2v2H2V1z M7.1,11.3l4.4,4.3L18.8,7L21,9.2L11.6,20L5,13.5L7.1,11.3z M24,24H0v-2h24V24z",
            // 208
            "M1,0v16h5.5l-0.8-1H5v-1v-1v-1h4V6h6v6h4v1v1v1h-0.8l-0.8,1H23V0H1z M4,15H2v-2h2   V15z M4,3H2V1h2V3z M7,3H5V1h2V3z M10,3H8V1h2V3z M13,3h-2V1h2V3z M16,3h-2V1h2V3z M19,3h-2V1h2V3z M22,15h-2v-2h2V15z M22,3h-2V1   h2V3z M18,13h-4V7h-4v6H6l5.3,7.7c0.3,0.4,0.9,0.4,1.2,0L18,13z M24,24H0v-2h24V24z"
        };

        /// <summary>
        /// Parallel cache with one slot per markup string, filled lazily by VerifyIconGeometry. It
        /// takes its size from geometryData.Length, which works because static field initializers
        /// run in textual order and geometryData is declared above. Declaring this field first
        /// would read a null array in the type initializer.
        /// </summary>
        private static readonly StreamGeometry[] geometrycache = new StreamGeometry[geometryData.Length];
#endregion
    }
}
