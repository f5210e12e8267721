using System.Collections.Generic;

namespace Selroto.VideoTimeline.Controls.Wpf.MediaPlayer
{
    /// <summary>
    /// Represents an instance of linear interpolation.
    /// </summary>
    internal class LinearInterpolation
    {
        readonly SortedList<double, double> dataPoints;

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public LinearInterpolation()
        {
            dataPoints = new SortedList<double, double>();
        }

        /// <summary>
        /// Adds the given data point to this instance.
        /// </summary>
        /// <param name="x">The X position of the data point.</param>
        /// <param name="y">The Y position of the data point.</param>
        public void AddDataPoint(double x, double y)
        {
            // SortedList keeps the keys ordered and throws on a duplicate x, so every key is
            // unique.
            dataPoints.Add(x, y);
        }

        /// <summary>
        /// Clears all currently stored data points from this instance.
        /// </summary>
        public void Clear()
        {
            dataPoints.Clear();
        }

        /// <summary>
        /// Gets the value at the given position.
        /// </summary>
        /// <param name="x">The position to find value for; normally a value
        /// comprised between the minimum and maximum X position of any
        /// data points added so far.</param>
        /// <returns>The Y value at the given position; or zero if no data
        /// points has been added yet.</returns>
        public double GetValueAt(double x)
        {
            if (dataPoints.Count == 0)
            {
                return 0.0;
            }
            // An x at or beyond the last key is clamped to the last value.
            if (x >= dataPoints.Keys[dataPoints.Count - 1])
            {
                return dataPoints.Values[dataPoints.Count - 1];
            }
            var indexOfNextPoint = 0;
            // This linear scan stops at the first key greater than x.
            for (; indexOfNextPoint < dataPoints.Count; indexOfNextPoint++)
            {
                if (dataPoints.Keys[indexOfNextPoint] > x)
                {
                    break;
                }
            }
            // An x before the first key is clamped to the first value.
            if (indexOfNextPoint == 0)
            {
                return dataPoints.Values[0];
            }
            var previousX = dataPoints.Keys[indexOfNextPoint - 1];
            var nextX = dataPoints.Keys[indexOfNextPoint];
            var previousY = dataPoints.Values[indexOfNextPoint - 1];
            var nextY = dataPoints.Values[indexOfNextPoint];
            // Keys are unique, so nextX minus previousX is never zero. For example, with points
            // (0,10) and (4,30) and x=1, the result is 10 + 20 × 0.25 = 15.
            return previousY + (nextY - previousY) * ((x - previousX) / (nextX - previousX));
        }
    }
}
