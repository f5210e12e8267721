using System.Windows;
using System.Windows.Controls;

namespace Selroto.Media.Controls.Wpf.Imaging
{
    /// <summary>
    /// controls the cropretangle sizes
    /// </summary>
    public class ThumbHandler
    {
        #region Properties

        /// <summary>
        /// stores cropinfomation
        /// </summary>
        public CropInfo CropInfo { get; set; }

        /// <summary>
        /// the bounds of what should be cut of.
        /// </summary>
        public Rect Bounds { get; set; }

        /// <summary>
        /// This is the unit for the minimum size: every min check keeps a side at least Ratio, with
        /// 0 treated as 1. Example: Ratio 2 gives a minimum side of 2.
        /// </summary>
        public double Ratio { get; set; }
        #endregion

        #region Methods

        /// <summary>
        /// resize the selection if the center have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleCenter(ref Rect rect, double horizontalChange, double verticalChange)
        {
            // The rect moves without resizing. Left and top are clamped to 0, right and bottom to
            // Bounds.Width and Bounds.Height; no check in this class reads Bounds.X or Bounds.Y.
            // The right and bottom clamps run last, so they win when the rect is larger than
            // Bounds.
            rect.X += horizontalChange;
            rect.Y += verticalChange;

            if (rect.X < 0)
            {
                rect.X = 0;
            }
            if (rect.Y < 0)
            {
                rect.Y = 0;
            }

            if (rect.X + rect.Width > Bounds.Width)
            {
                rect.X = Bounds.Width - rect.Width;
            }

            if (rect.Y + rect.Height > Bounds.Height)
            {
                rect.Y = Bounds.Height - rect.Height;
            }
        }


        /// <summary>
        /// resize the selection if the north west corner have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleNorthWest(ref Rect rect, double horizontalChange, double verticalChange)
        {
            double x;
            double y;
            double width;
            double height;

            // With an aspect ratio the vertical change is ignored: the height follows the width
            // and the bottom right corner stays put. Example: rect (50, 40, 200, 100), ratio 2 and
            // horizontal change -20 give width 220, height 110, x 30, y 30.
            if (CropInfo.HasAspectRatio)
            {
                width = rect.Width + horizontalChange * -1;
                height = width / CropInfo.AspectRatio;
                x = rect.X + (rect.Width - width);
                y = rect.Y + (rect.Height - height);

                // The top is checked before the left, and each trim re-derives the other side from
                // the ratio.
                CheckMinYWithAspectRatio(rect, ref x, ref y, ref width, ref height);
                CheckMinXWithAspectRatio(rect, ref x, ref y, ref width, ref height);
            }
            else
            {
                // Without an aspect ratio each axis moves on its own, and an edge that passes 0 is
                // cut back to 0 by shortening that side.
                x = rect.X + horizontalChange;
                y = rect.Y + verticalChange;

                width = rect.Width + horizontalChange * -1;
                height = rect.Height + verticalChange * -1;

                CheckMinY(ref y, ref height);
                CheckMinX(ref x, ref width);
            }

            // The min checks run last, after the bound checks. When they grow a side, they move
            // the top left back so the bottom right edge keeps its place.
            CheckMinWidth(ref x, ref width);
            CheckMinHeight(ref y, ref height);

            rect.X = x;
            rect.Y = y;
            rect.Width = width;
            rect.Height = height;
        }

        /// <summary>
        /// resize the selection if the north east corner have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleNorthEast(ref Rect rect, double horizontalChange, double verticalChange)
        {
            double y;
            // The bottom left corner stays fixed, so only Y, width and height change. With an
            // aspect ratio the height follows the width and Y moves to keep the bottom edge in
            // place.
            double width = rect.Width + horizontalChange;
            double height;

            if (CropInfo.HasAspectRatio)
            {
                height = width / CropInfo.AspectRatio;
                y = rect.Y + (rect.Height - height);

                CheckMinYWithAspectRatio(ref y, ref width, ref height);
                CheckMaxWidthWithAspectRatio(rect, ref y, ref width, ref height);
            }
            else
            {
                y = rect.Y + verticalChange;
                height = rect.Height + verticalChange * -1;

                CheckMinY(ref y, ref height);
                CheckMaxWidth(rect, ref width);
            }

            // The left edge is fixed here, so no position is adjusted when the width is raised to
            // the minimum.
            CheckMinWidth(ref width);
            CheckMinHeight(ref y, ref height);

            rect.Y = y;
            rect.Width = width;
            rect.Height = height;
        }

        /// <summary>
        /// resize the selection if the south east corner have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleSouthEast(ref Rect rect, double horizontalChange, double verticalChange)
        {
            // The top left corner stays fixed, so only the size changes. With an aspect ratio the
            // vertical change is ignored.
            double width = rect.Width + horizontalChange;
            double height;

            if (CropInfo.HasAspectRatio)
            {
                height = width / CropInfo.AspectRatio;

                CheckMaxWidthWithAspectRatio(rect, ref width, ref height);
                CheckMaxHeightWithAspectRatio(rect, ref width, ref height);
            }
            else
            {
                height = rect.Height + verticalChange;

                CheckMaxWidth(rect, ref width);
                CheckMaxHeight(rect, ref height);
            }

            CheckMinWidth(ref width);
            CheckMinHeight(ref height);

            rect.Width = width;
            rect.Height = height;
        }


        /// <summary>
        /// resize the selection if the south west corner have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleSouthWest(ref Rect rect, double horizontalChange, double verticalChange)
        {
            // The top right corner stays fixed, so X moves by the same amount the width changes.
            // With an aspect ratio the vertical change is ignored.
            double x = rect.X + horizontalChange;
            double height;
            double width = rect.Width + horizontalChange * -1;

            if (CropInfo.HasAspectRatio)
            {
                height = width / CropInfo.AspectRatio;

                CheckMinXWithAspectRatio(ref x, ref width, ref height);
                CheckMaxHeightWithAspectRatio(rect, ref x, ref width, ref height);
            }
            else
            {
                height = rect.Height + verticalChange;

                CheckMaxHeight(rect, ref height);
                CheckMinX(ref x, ref width);
                CheckMaxWidth(new Rect(x, rect.Y, rect.Width, rect.Height), ref width);
            }

            CheckMinWidth(ref x, ref width);
            CheckMinHeight(ref height);

            rect.X = x;
            rect.Width = width;
            rect.Height = height;
        }


        /// <summary>
        /// resize the selection if the center north have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleCenterNorth(ref Rect rect, double horizontalChange, double verticalChange)
        {
            var y = rect.Y + verticalChange;
            var height = rect.Height + (verticalChange * -1);

            if (CropInfo.HasAspectRatio)
            {
                // With an aspect ratio the width follows the height and grows to the right, since
                // X is not changed.
                var width = height * CropInfo.AspectRatio;

                CheckMinYWithAspectRatio(ref y,ref width, ref height);
                CheckMaxWidthWithAspectRatio(rect, ref y, ref width, ref height);
                CheckMinWidth(ref width);

                rect.Width = width;
            }

            CheckMinHeight(ref y, ref height);
            CheckMinY(ref y, ref height);

            rect.Y = y;
            rect.Height = height;
        }

        /// <summary>
        /// resize the selection if the center south have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleCenterSouth(ref Rect rect, double horizontalChange, double verticalChange)
        {
            var height = rect.Height + verticalChange;

            if (CropInfo.HasAspectRatio)
            {
                // This works like the north handle, but the top edge stays where it is.
                var width = height * CropInfo.AspectRatio;

                CheckMaxWidthWithAspectRatio(rect, ref width, ref height);
                CheckMaxHeightWithAspectRatio(rect, ref width, ref height);
                CheckMinWidth(ref width);

                rect.Width = width;
            }
            else
            {
                CheckMaxHeight(rect, ref height);
            }

            CheckMinHeight(ref height);

            rect.Height = height;
        }

        /// <summary>
        /// resize the selection if the center west have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleCenterWest(ref Rect rect, double horizontalChange, double verticalChange)
        {
            double x = rect.X + horizontalChange;
            double width = rect.Width + horizontalChange * -1;

            if (CropInfo.HasAspectRatio)
            {
                // With an aspect ratio the height follows the width and grows downward, since Y is
                // not changed.
                double height = width / CropInfo.AspectRatio;

                CheckMinXWithAspectRatio(ref x, ref width, ref height);
                CheckMaxHeightWithAspectRatio(rect, ref x, ref width, ref height);
                CheckMinHeight(ref height);

                rect.Height = height;
            }
            else
            {
                CheckMinX(ref x, ref width);
            }

            CheckMinWidth(ref x, ref width);

            rect.X = x;
            rect.Width = width;
        }

        /// <summary>
        /// resize the selection if the center east have been dragged
        /// </summary>
        /// <param name="rect">selection rectangle</param>
        /// <param name="horizontalChange">how much it have changed in horizontal</param>
        /// <param name="verticalChange">how much it have changed in vertical</param>
        public void HandleCenterEast(ref Rect rect, double horizontalChange, double verticalChange)
        {
            var width = rect.Width + horizontalChange;

            if (CropInfo.HasAspectRatio)
            {
                // With an aspect ratio the height follows the width and grows downward from the
                // fixed top edge.
                var height = width / CropInfo.AspectRatio;

                CheckMaxWidthWithAspectRatio(rect, ref width, ref height);
                CheckMaxHeightWithAspectRatio(rect, ref width, ref height);
                CheckMinHeight(ref height);

                rect.Height = height;
            }
            else
            {
                CheckMaxWidth(rect, ref width);
            }

            CheckMinWidth(ref width);

            rect.Width = width;
        }
        #endregion

        #region Helper methods

        /// <summary>
        /// checks if max height is not exeded, and changes border, width and height with aspect ratio in mind..
        /// </summary>
        private void CheckMaxHeightWithAspectRatio(Rect rect, ref double x, ref double width, ref double height)
        {
            // When the bottom would pass Bounds.Height, the height is cut to fit, the width is
            // re-derived, and X moves so the right edge stays at rect.X + rect.Width. Example:
            // rect (100, 50, 80, 40), Bounds.Height 100, ratio 2 and height 60 give height 50,
            // width 100, x 80.
            if (rect.Y + height > Bounds.Height)
            {
                height = Bounds.Height - rect.Y;
                width = height * CropInfo.AspectRatio;
                x = rect.X + (rect.Width - width);
            }
        }

        /// <summary>
        /// checks if max height is not exeded, and changes border, width and height with aspect ratio in mind..
        /// </summary>
        private void CheckMaxHeightWithAspectRatio(Rect rect, ref double width, ref double height)
        {
            // This is the same trim, but X is left alone because the callers keep the left edge
            // fixed.
            if (rect.Y + height > Bounds.Height)
            {
                height = Bounds.Height - rect.Y;
                width = height * CropInfo.AspectRatio;
            }
        }

        private void CheckMaxWidthWithAspectRatio(Rect rect, ref double width, ref double height)
        {
            if (rect.X + width > Bounds.Width)
            {
                // The height follows the trimmed width, and Y is left unchanged.
                width = Bounds.Width - rect.X;
                height = width / CropInfo.AspectRatio;
            }
        }

        /// <summary>
        /// checks if max width is not exeded, and changes border, width and height with aspect ratio in mind..
        /// </summary>
        private void CheckMaxWidthWithAspectRatio(Rect rect, ref double y, ref double width, ref double height)
        {
            if (rect.X + width > Bounds.Width)
            {
                width = Bounds.Width - rect.X;

                height = width / CropInfo.AspectRatio;

                double heightDifference = rect.Height - height;

                if (heightDifference <= 0)
                {
                    y = rect.Y + heightDifference;
                }
                else
                {
                    y = rect.Y;
                }
            }
        }

        /// <summary>
        /// checks if min x is not exeded, and changes border, width and height with aspect ratio in mind..
        /// </summary>
        private void CheckMinXWithAspectRatio(Rect rect, ref double x, ref double y, ref double width, ref double height)
        {
            if (x < 0)
            {
                width = width + x;
                x = 0;

                height = width / CropInfo.AspectRatio;

                var heightDifference = rect.Height - height;

                if (heightDifference <= 0)
                {
                    y = rect.Y + heightDifference;
                }
                else
                {
                    y = rect.Y;
                }
            }
        }

        /// <summary>
        /// checks if min x is not exeded, and changes border, width and height with aspect ratio in mind..
        /// </summary>
        private void CheckMinXWithAspectRatio(ref double x, ref double width, ref double height)
        {
            // A negative X is cut to 0 by shortening the width by the overshoot, then the height
            // is re-derived. Example: x -10, width 210 and ratio 2 give x 0, width 200, height
            // 100.
            if (x < 0)
            {
                width = width + x;
                x = 0;

                height = width / CropInfo.AspectRatio;
            }
        }

        /// <summary>
        /// checks if min y is not exeded, and changes border, width and height with aspect ratio in mind..
        /// </summary>
        private void CheckMinYWithAspectRatio(Rect rect, ref double x, ref double y, ref double width, ref double height)
        {
            // A negative Y is cut to 0 by shortening the height, the width is re-derived, and X
            // moves so the right edge stays at rect.X + rect.Width.
            if (y < 0)
            {
                height = height + y;
                y = 0;

                width = height * CropInfo.AspectRatio;
                x = rect.X + (rect.Width - width);
            }
        }

        /// <summary>
        /// checks if min y is not exeded, and changes border, width and height with aspect ratio in mind..
        /// </summary>
        private void CheckMinYWithAspectRatio(ref double y, ref double width, ref double height)
        {
            if (y < 0)
            {
                height = height + y;
                y = 0;

                width = height * CropInfo.AspectRatio;
            }
        }

        /// <summary>
        /// checks if max width is not exeded and changes the width if it is.
        /// </summary>
        /// <param name="rect">the selection rect</param>
        /// <param name="width">the width</param>
        private void CheckMaxWidth(Rect rect, ref double width)
        {
            // The right edge is limited by Bounds.Width, measured from the given rect's X (the
            // west handles pass the moved X).
            if (rect.X + width > Bounds.Width)
            {
                width = Bounds.Width - rect.X;
            }
        }

        /// <summary>
        /// checks if min width is not exeded and changes the width if it is.
        /// </summary>
        private void CheckMinWidth(ref double width)
        {
            // Ratio 0 is treated as 1 so the division stays defined.
            var ratio = Ratio == 0 ? 1 : Ratio;

            if (width / ratio < 1)
            {
                width = 1 * ratio;
            }
        }

        /// <summary>
        /// checks if min width is not exeded and makes widht and x match together.
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="width">width</param>
        private void CheckMinWidth(ref double x, ref double width)
        {
            CheckMinSide(ref x, ref width);
        }

        /// <summary>
        /// checks if min xy is not exeded and makes xy and side match together.
        /// </summary>
        private void CheckMinSide(ref double xy, ref double side)
        {
            double ratio = Ratio == 0 ? 1 : Ratio;
            double side2 = side / ratio;

            if (side2 < 1)
            {
                // xy moves back by the shortfall, so xy + side stays the same. Example: x 80,
                // width 0.4 and Ratio 1 give x 79.4, width 1.
                xy = xy - (1 - side2) * ratio;
                side = 1 * ratio;
            }
        }

        /// <summary>
        /// checks if max height is not exeded and changes the height if it is.
        /// </summary>
        /// <param name="rect">the selection rect</param>
        /// <param name="height">the height</param>
        private void CheckMaxHeight(Rect rect, ref double height)
        {
            if (rect.Y + height > Bounds.Height)
            {
                height = Bounds.Height - rect.Y;
            }
        }

        /// <summary>
        /// checks if min height is not exeded and makes height and y match together.
        /// </summary>
        private void CheckMinHeight(ref double y, ref double height)
        {
            CheckMinSide(ref y, ref height);
        }

        /// <summary>
        /// checks if min height is not exeded and changes the height if it is.
        /// </summary>
        /// <param name="height">the height</param>
        private void CheckMinHeight(ref double height)
        {
            var ratio = Ratio == 0 ? 1 : Ratio;

            if (height / ratio < 1)
            {
                height = 1 * ratio;
            }
        }

        /// <summary>
        /// checks if min y is not exeded and makes y and height match together.
        /// </summary>
        /// <param name="y">y</param>
        /// <param name="height">height</param>
        private void CheckMinY(ref double y, ref double height)
        {
            CheckMinXY(ref y, ref height);
        }

        /// <summary>
        /// checks if min x is not exeded and makes x and width match together.
        /// </summary>
        /// <param name="x">x</param>
        /// <param name="width">width</param>
        private void CheckMinX(ref double x, ref double width)
        {
            CheckMinXY(ref x, ref width);
        }

        /// <summary>
        /// checks if min xy is not exeded and makes xy and width/height match together.
        /// </summary>
        private void CheckMinXY(ref double x, ref double width)
        {
            // The far edge keeps its place: x -15 with width 100 becomes x 0, width 85.
            if (x < 0)
            {
                width = width + x;
                x = 0;
            }
        }
        #endregion
    }
}
