namespace VALLELOR.Foundation.Coordinates
{
    /// <summary>
    /// Names an axis of a set of axes, for the rotations about it.
    /// </summary>
    public enum AxisIndicator
    {
        /// <summary>The first axis (x).</summary>
        First = 1,

        /// <summary>The second axis (y).</summary>
        Second = 2,

        /// <summary>The third axis (z).</summary>
        Third = 3,

        /// <summary>The x-axis; the same as <see cref="First"/>.</summary>
        X = First,

        /// <summary>The y-axis; the same as <see cref="Second"/>.</summary>
        Y = Second,

        /// <summary>The z-axis; the same as <see cref="Third"/>.</summary>
        Z = Third,
    }

    /// <summary>
    /// Names the sequence of axes of an Euler sequence: the digits are the axes of the first,
    /// second and third rotations.
    /// </summary>
    public enum EulerSequenceIndicator
    {
        /// <summary>Rotations about the first, second and first axes.</summary>
        Euler121 = 121,
        /// <summary>Rotations about the first, second and third axes.</summary>
        Euler123 = 123,
        /// <summary>Rotations about the first, third and first axes.</summary>
        Euler131 = 131,
        /// <summary>Rotations about the first, third and second axes.</summary>
        Euler132 = 132,
        /// <summary>Rotations about the second, first and second axes.</summary>
        Euler212 = 212,
        /// <summary>Rotations about the second, first and third axes.</summary>
        Euler213 = 213,
        /// <summary>Rotations about the second, third and first axes.</summary>
        Euler231 = 231,
        /// <summary>Rotations about the second, third and second axes.</summary>
        Euler232 = 232,
        /// <summary>Rotations about the third, first and second axes.</summary>
        Euler312 = 312,
        /// <summary>Rotations about the third, first and third axes.</summary>
        Euler313 = 313,
        /// <summary>Rotations about the third, second and first axes.</summary>
        Euler321 = 321,
        /// <summary>Rotations about the third, second and third axes.</summary>
        Euler323 = 323,
        /// <summary>The z-x-z sequence; the same as <see cref="Euler313"/>.</summary>
        ZXZ = Euler313,
    }

    /// <summary>
    /// Names the sequence of a yaw-pitch-roll rotation: R (roll) is the first axis, P (pitch)
    /// the second and Y (yaw) the third, in the order of the letters.
    /// </summary>
    public enum YawPitchRollIndicator
    {
        /// <summary>Pitch, roll, pitch.</summary>
        PRP,
        /// <summary>Pitch, roll, yaw.</summary>
        PRY,
        /// <summary>Pitch, yaw, pitch.</summary>
        PYP,
        /// <summary>Pitch, yaw, roll.</summary>
        PYR,
        /// <summary>Roll, pitch, roll.</summary>
        RPR,
        /// <summary>Roll, pitch, yaw.</summary>
        RPY,
        /// <summary>Roll, yaw, pitch.</summary>
        RYP,
        /// <summary>Roll, yaw, roll.</summary>
        RYR,
        /// <summary>Yaw, pitch, roll.</summary>
        YPR,
        /// <summary>Yaw, pitch, yaw.</summary>
        YPY,
        /// <summary>Yaw, roll, pitch.</summary>
        YRP,
        /// <summary>Yaw, roll, yaw.</summary>
        YRY,
    }

    /// <summary>
    /// Tells which pole, if any, a polar grid zone belongs to.
    /// </summary>
    public enum PoleIndicator
    {
        /// <summary>Neither pole.</summary>
        Neither,
        /// <summary>The north pole.</summary>
        North,
        /// <summary>The south pole.</summary>
        South,
    }

    /// <summary>
    /// The kinds of conic orbit.
    /// </summary>
    public enum OrbitType
    {
        /// <summary>Eccentricity zero.</summary>
        Circular,
        /// <summary>Eccentricity between zero and one.</summary>
        Elliptical,
        /// <summary>Eccentricity one.</summary>
        Parabolic,
        /// <summary>Eccentricity greater than one.</summary>
        Hyperbolic,
    }
}
