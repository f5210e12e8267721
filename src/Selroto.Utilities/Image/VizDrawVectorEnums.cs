using System;

namespace Selroto.Utilities.Image
{
    /// <summary>
    /// Enum defining the ways alpha should be treated
    /// </summary>
    public enum AlphaMode
    {
        /// <summary>
        /// No alpha treatment
        /// </summary>
        Off,
        /// <summary>
        /// White part alpha, black part no alpha
        /// </summary>
        BlackAndWhite,
        /// <summary>
        /// Image is used as background for all not set alpha parts
        /// </summary>
        BackgroundImage
    };

    /// <summary>
    /// Enum defining normal and inverted alpha
    /// </summary>
    public enum Orientation
    {
        /// <summary>
        /// Normal
        /// </summary>
        TopLeft,
        /// <summary>
        /// Inverted alpha
        /// </summary>
        BottomLeft
    };

    /// <summary>
    /// Enum defining which field is referenced
    /// </summary>
    public enum FieldSpecification
    {
        /// <summary>
        /// The entire frame
        /// </summary>
        FullFrame,
        /// <summary>
        /// The odd field
        /// </summary>
        OddField,
        /// <summary>
        /// The even field
        /// </summary>
        EvenField,
        /// <summary>
        /// The odd field, as the snapshot request names it
        /// </summary>
        FromOdd = OddField,
        /// <summary>
        /// The even field, as the snapshot request names it
        /// </summary>
        FromEven = EvenField
    };

    /// <summary>
    /// Enum defining directions of animation jumps
    /// </summary>
    public enum JumpType
    {
        /// <summary>
        /// A few frames forward or backward
        /// </summary>
        FJump,
        /// <summary>
        /// jumps to a specific saved control point (animation frame)
        /// </summary>
        Named,
        /// <summary>
        /// Jumps to an animation frame derived from frame time
        /// </summary>
        Absolute,
        /// <summary>
        /// A few frames forward or backward, as the snapshot request names it
        /// </summary>
        FPosition = FJump,
        /// <summary>
        /// A saved control point, as the snapshot request names it
        /// </summary>
        NamedPosition = Named,
        /// <summary>
        /// An animation frame derived from frame time, as the snapshot request names it
        /// </summary>
        AbsolutePosition = Absolute
    };

    /// <summary>
    /// Enum defining the different views of a snapshot
    /// </summary>
    public enum SnapshotView { 
        /// <summary>
        /// Snapshot of entire output 
        /// </summary>
        All, 
        /// <summary>
        /// Snapshot of the flll signal
        /// </summary>
        Fill, 
        /// <summary>
        /// Snapshot of the key signal
        /// </summary>
        Key,
        /// <summary>
        /// Snapshot of entire output, as the snapshot request names it
        /// </summary>
        AllPixels = All
    };
}
