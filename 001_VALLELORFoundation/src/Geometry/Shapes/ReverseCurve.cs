using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Defines a curve with a direction opposite to another curve.
    /// </summary>
    internal class ReverseCurve :
        Curve
    {
        private Curve m_curve;

        /// <inheritdoc />
        public override bool IsConnected
        {
            get { return m_curve.IsConnected; }
        }

        /// <inheritdoc />
        public override double ArcLength
        {
            get { return m_curve.ArcLength; }
        }

        /// <inheritdoc />
        public override Cartesian InitialPoint
        {
            get { return m_curve.FinalPoint; }
        }

        /// <inheritdoc />
        public override Cartesian FinalPoint
        {
            get { return m_curve.InitialPoint; }
        }

        /// <summary>
        /// Initializes an instance of the <see cref="ReverseCurve"/> class.
        /// </summary>
        /// <param name="curve">Curve to reverse.</param>
        public ReverseCurve(Curve curve)
        {
            m_curve = curve;
        }

        /// <inheritdoc />
        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            // The fraction becomes an arc length first, so the reversal is applied only once,
            // inside InterpolateUsingArcLength.
            return InterpolateUsingArcLength(ArcLength * fraction);
        }

        /// <inheritdoc />
        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            // Exactly 0 and exactly ArcLength return the wrapped curve's endpoints directly, which
            // avoids round-off in the subtraction below. Only exact matches take these paths.
            if (arcLength == 0.0)
            {
                return InitialPoint;
            }
            if (arcLength == ArcLength)
            {
                return FinalPoint;
            }
            // A distance from the start of the reverse curve is a distance from the end of the
            // original. With ArcLength 10, an input of 2.5 maps to 7.5.
            return m_curve.InterpolateUsingArcLength(ArcLength - arcLength);
        }
    }
}
