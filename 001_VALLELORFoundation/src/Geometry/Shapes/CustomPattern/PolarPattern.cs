using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes.CustomPattern
{
    /// <summary>
    /// The order in which the points of a contour go round it.
    /// </summary>
    internal enum ContourWindingType
    {
        /// <summary>Clockwise, with the points given in reverse order.</summary>
        ClockwiseReverse,
    }

    /// <summary>
    /// A point of a sensor pattern in polar form, with the sines and cosines of its clock
    /// (theta) and cone (radius) angles kept to save recomputing them.
    /// </summary>
    internal struct PolarTrig
    {
        /// <summary>The polar coordinates: the clock angle and the cone angle as radial.</summary>
        public Polar Polar;

        /// <summary>The sine of the clock angle.</summary>
        public double SinTheta;

        /// <summary>The cosine of the clock angle.</summary>
        public double CosTheta;

        /// <summary>The sine of the cone angle.</summary>
        public double SinRadius;

        /// <summary>The cosine of the cone angle.</summary>
        public double CosRadius;
    }

    /// <summary>
    /// The points of a sensor pattern and the way they wind round it.
    /// </summary>
    internal class PolarPattern
    {
        /// <summary>Gets or sets the pattern points, in order.</summary>
        public PolarTrig[] PatternPoints { get; set; }

        /// <summary>Gets or sets the way the points wind round the pattern.</summary>
        public ContourWindingType Winding { get; set; }
    }
}
