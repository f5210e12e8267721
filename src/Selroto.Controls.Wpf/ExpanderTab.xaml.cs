/*
 * A panel holding a header, content and a drag thumb that resizes the grid along the axis chosen
 * by ExpandDirection. Setting ExpandDirection rebuilds the grid definitions, rotates the header,
 * places the thumb and sizes it from ThumbLength. Thumb drags then grow or shrink the grid's Width
 * or Height, with the sign of the drag depending on the direction.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Selroto.Controls.Wpf
{
    public partial class ExpanderTab
    {
        public ExpanderTab()
        {
            InitializeComponent();
            // ThumbLength is copied to the thumb only inside UpdateForChangedDirection, so
            // changing it later has no effect until ExpandDirection is set again.
            ThumbLength = 5;
        }

        public string HeaderText
        {
            get { return header.Text; }
            set { header.Text = value; }
        }

        public double ThumbLength { get; set; }

        public ExpandDirection ExpandDirection
        {
            get { return expander.ExpandDirection; }
            set 
            { 
                expander.ExpandDirection = value;
                // The layout is rebuilt on every set, even when the value is unchanged.
                UpdateForChangedDirection();
            }
        }

        public object PanelContent
        {
            get { return panel.Content; }
            set { panel.Content = value; }
        }

        /// <summary>
        /// The star-sized cell holds the panel and the auto-sized cell holds the thumb, with the
        /// thumb on the side facing the expand direction. Example: for Down, the panel is in row 0
        /// and the thumb in row 1 below it.
        /// </summary>
        protected virtual void UpdateForChangedDirection()
        {
            var star = new GridLength(1, GridUnitType.Star);
            var rowStarDef = new RowDefinition {Height = star};
            var rowAutoDef = new RowDefinition { Height = GridLength.Auto };

            var colStarDef = new ColumnDefinition { Width = star };
            var colAutoDef = new ColumnDefinition { Width = GridLength.Auto };

            switch (ExpandDirection)
            {
                case ExpandDirection.Down:
                    header.LayoutTransform = new RotateTransform { Angle = 0 };
                    grid.RowDefinitions.Clear();
                    grid.RowDefinitions.Add(rowStarDef);
                    grid.RowDefinitions.Add(rowAutoDef);
                    grid.ColumnDefinitions.Clear();
                    thumb.SetValue(Grid.RowProperty, 1);
                    thumb.Height = ThumbLength;
                    thumb.Cursor = Cursors.SizeNS;
                    panel.SetValue(Grid.RowProperty, 0);
                    break;
                case ExpandDirection.Up:
                    header.LayoutTransform = new RotateTransform { Angle = 0 };
                    grid.RowDefinitions.Clear();
                    grid.RowDefinitions.Add(rowAutoDef);
                    grid.RowDefinitions.Add(rowStarDef);
                    grid.ColumnDefinitions.Clear();
                    thumb.SetValue(Grid.RowProperty, 0);
                    thumb.Height = ThumbLength;
                    thumb.Cursor = Cursors.SizeNS;
                    panel.SetValue(Grid.RowProperty, 1);
                    break;
                case ExpandDirection.Left:
                    // Side directions rotate the header a quarter turn: 90 degrees for Left, -90
                    // for Right.
                    header.LayoutTransform = new RotateTransform { Angle = 90 };
                    grid.RowDefinitions.Clear();
                    grid.ColumnDefinitions.Clear();
                    grid.ColumnDefinitions.Add(colAutoDef);
                    grid.ColumnDefinitions.Add(colStarDef);
                    thumb.SetValue(Grid.ColumnProperty, 0);
                    thumb.Width = ThumbLength;
                    thumb.Cursor = Cursors.SizeWE;
                    panel.SetValue(Grid.ColumnProperty, 1);
                    break;
                case ExpandDirection.Right:
                    header.LayoutTransform = new RotateTransform { Angle = -90 };
                    grid.RowDefinitions.Clear();
                    grid.ColumnDefinitions.Clear();
                    grid.ColumnDefinitions.Add(colStarDef);
                    grid.ColumnDefinitions.Add(colAutoDef);
                    thumb.SetValue(Grid.ColumnProperty, 1);
                    thumb.Width = ThumbLength;
                    thumb.Cursor = Cursors.SizeWE;
                    panel.SetValue(Grid.ColumnProperty, 0);
                    break;
            }
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs args)
        {
            // -1 marks an axis this direction does not resize, so that axis is skipped by the
            // positive checks below.
            double destWidth = -1;
            double destHeight = -1;
            switch (ExpandDirection)
            {
                case ExpandDirection.Down:
                    // Example: ActualHeight 200 with a drag of +15 gives 215; for Up the same
                    // downward drag subtracts instead and gives 185.
                    destHeight = grid.ActualHeight + args.VerticalChange;
                    break;
                case ExpandDirection.Up:
                    destHeight = grid.ActualHeight - args.VerticalChange;
                    break;
                case ExpandDirection.Left:
                    destWidth = grid.ActualWidth - args.HorizontalChange;
                    break;
                case ExpandDirection.Right:
                    destWidth = grid.ActualWidth + args.HorizontalChange;
                    break;
            }

            // Only positive results are applied, so a drag that would reach zero or below is
            // ignored for that event.
            if (destWidth > 0)
            {
                grid.Width = destWidth;
            }

            if (destHeight > 0)
            {
                grid.Height = destHeight;
            }
        }
    }
}
