namespace Selroto.Mse.MseClient.Common
{
    using System;

    /// <summary>Extension methods to deal with MSE paths.</summary>
    public static class PathMethods
    {
        /// <summary>Checks if the first path is a subpath of the second path.stem.</summary>
        /// <example>  '/superchannel/logic' is a subpath of '/superchannel' so this will give true.</example>
        /// <param name="path">The argument-path.</param>
        /// <param name="possibleParentPath">The parent path.</param>
        /// <returns>True if the first path is a subpath of the second path.</returns>
        public static bool IsVdomSubPathOf(this string path, string possibleParentPath)
        {
            int pathLength = path.Length;
            int subPathLength = possibleParentPath.Length;
            // Trailing slashes are ignored on both paths.
            while (subPathLength > 0 && possibleParentPath[subPathLength - 1] == '/')
            {
                subPathLength--;
            }

            while (pathLength > 0 && path[pathLength - 1] == '/')
            {
                pathLength--;
            }

            if (pathLength <= subPathLength)
            {
                return false;
            }

            // An empty or all-slash parent counts as the root, so every longer path is below it.
            if (subPathLength == 0)
            {
                return true;
            }

            // Starts at index 1 and assumes both paths begin with '/'.
            int i = 1;
            for (; i < subPathLength; i++)
            {
                if (path[i] != possibleParentPath[i])
                {
                    return false;
                }
            }

            // The next character must be a separator, so a mere shared prefix does not match.
            if (path[i] != '/')
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Given two paths pointing at a carousel, check if they both point to the same carousel.
        /// </summary>
        /// <param name="firstPath">Any path.</param>
        /// <param name="secondPath">Any path.</param>
        /// <returns>True if the first node and second node argument points to nodes in the same carousel.</returns>
        public static bool IsInSameCarousel(string firstPath, string secondPath)
        {
            if (string.IsNullOrEmpty(firstPath) || string.IsNullOrEmpty(secondPath))
            {
                return false;
            }

            // Create node paths the way "/storage/ticker/{graphicGroup}/carousels/{carouselname}".
            var firstPathArray = firstPath.Split('/');
            var secondPathArray = secondPath.Split('/');

            // Needs at least six parts: "", storage, ticker, group, carousels, name.
            if (firstPathArray.Length < 6 || secondPathArray.Length < 6)
            {
                // Path is too short, it can't point to a valid carousel path.
                return false;
            }

            if (firstPathArray[0] != string.Empty || secondPathArray[0] != string.Empty)
            {
                // There can be nothing before the first "/"
                return false;
            }

            if (firstPathArray[1] != "storage" || secondPathArray[1] != "storage")
            {
                // "/storage" must be present.
                return false;
            }

            if (firstPathArray[2] != "ticker" || secondPathArray[2] != "ticker")
            {
                // "/ticker" must be present.
                return false;
            }

            if (firstPathArray[3] != secondPathArray[3])
            {
                // Graphic group is not equal
                return false;
            }

            if (firstPathArray[4] != "carousels" || secondPathArray[4] != "carousels")
            {
                // "/carousels" must be present.
                return false;
            }

            if (string.IsNullOrEmpty(firstPathArray[5]) || string.IsNullOrEmpty(secondPathArray[5]))
            {
                // Carousel name is not present.
                return false;
            }

            if (firstPathArray[5] != secondPathArray[5])
            {
                // Carousel names are not equal.
                return false;
            }

            // Both point into the same carousel.
            return true;
        }
    }
}
