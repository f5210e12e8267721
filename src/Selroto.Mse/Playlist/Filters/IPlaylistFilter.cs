namespace Selroto.Mse.Playlist.Filters
{
    /// <summary>
    /// Adds a Priority to the generic filter contract. The stepwise filtering described on IFilter
    /// groups filters into priority queues.
    /// </summary>
    public interface IPlaylistFilter : IFilter<PlaylistEntry>
    {
        /// <summary>
        /// Settable, so a filter's order can be changed after it is created.
        /// </summary>
        int Priority { get; set; }
    }

    /// <summary>
    /// Explicit numbers tie each name to its value, so reordering the members does not change what
    /// an integer means.
    /// </summary>
    public enum ConditionType
    {
        /// <summary>
        /// Values 0 to 2 are fixed. A new member would take 3.
        /// </summary>
        And = 0,
        Or = 1,
        Not = 2
    }

  /// <summary>
    /// Very important to note! Only add comparison types to the end of this enum!
    /// Reason: this type is stored in the XML as integer. If we want to be backwards 
    /// compatible with changes made to the XML and code we must only do this.
    /// </summary>
    public enum ComparisonType
    {
        /// <summary>
        /// Returns true if the value starts with the given string value i.e. value = "This is a string".StartsWith("This")
        /// </summary>
        StartsWith = 0,

        /// <summary>
        /// Returns true if the value ends with the given string value i.e. value = "This is a string".EndsWith("String")
        /// </summary>
        EndsWith = 1,
        
        /// <summary>
        /// Returns true if the value contains the given string value i.e. value = "This is a string".Contains("is a")
        /// </summary>
        Contains = 2,

        /// <summary>
        /// Returns true if the value equals the given string value i.e. value = "This is a string".Equals("This is a string")
        /// </summary>
        Equals = 3,

        /// <summary>
        /// Returns true if the value is greater than the given integer value i.e. value(currently) = '3'.CompareTo(2) => 3 > 2 will return true (value 1 compare 0)
        /// Note: we need to parse the comparison value to see if it is actually a valid integer. If not, we want to do a check to see if the other value is a valid integer. If this is also false, then we leave the answer as it was (by returning false).
        /// </summary>
        GreaterThan = 4,

        /// <summary>
        /// Returns true if the value is greater than or equal to the given integer value i.e. value(currently) = '3'.CompareTo(2) => 3 > 2 will return true (value 1 compare 0)
        /// Note: we need to parse the comparison value to see if it is actually a valid integer. If not, we want to do a check to see if the other value is a valid integer. If this is also false, then we leave the answer as it was (by returning false).
        /// </summary>
        GreaterThanOrEqual = 5,

        /// <summary>
        /// Returns true if the value is less than the given integer value i.e. value(currently) = '3'.CompareTo(2) => -1 < 0 will return true (value -1 compare 0)
        /// Note: we need to parse the comparison value to see if it is actually a valid integer. If not, we want to do a check to see if the other value is a valid integer. If this is also false, then we leave the answer as it was (by returning false).
        /// </summary>
        LessThan = 6,

        /// <summary>
        /// Returns true if the value is less than or equal to the given integer value i.e. value(currently) = '3'.CompareTo(2) => -1 < 0 will return true (value -1 compare 0)
        /// Note: we need to parse the comparison value to see if it is actually a valid integer. If not, we want to do a check to see if the other value is a valid integer. If this is also false, then we leave the answer as it was (by returning false).
        /// </summary>
        LessThanOrEqual = 7,

        /// <summary>
        /// Returns true if the value is one of the checked alternatives; the alternatives are kept
        /// in a condition of their own, so this expression itself matches every value.
        /// </summary>
        In = 8
    }

}
