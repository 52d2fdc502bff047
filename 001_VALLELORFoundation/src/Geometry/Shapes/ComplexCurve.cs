using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// An ordered grouping of other curves linked end to end to form one curve.  No provision is made to ensure that
    /// the terminal end of an internal curve (curve[i]) does make C0 continuity with the next curve (curve[i+1]).
    /// </summary>
    internal class ComplexCurve : Curve
    {
        /// <summary>
        /// The sum of the children's arc lengths, which is also the key of the last entry in
        /// m_curves.
        /// </summary>
        private readonly double m_arcLength;

        public override bool IsConnected
        {
            get { return m_isConnected; }
        }

        public override double ArcLength
        {
            get { return m_arcLength; }
        }

        public override Cartesian InitialPoint
        {
            get { return m_initialCurve.InitialPoint; }
        }

        public override Cartesian FinalPoint
        {
            get { return m_finalCurve.FinalPoint; }
        }

        public IEnumerable<Curve> Curves
        {
            get
            {
                // Yields the children in construction order, with nested complex curves already
                // flattened.
                foreach (KeyValuePair<double, Curve> kvp in m_curves)
                {
                    yield return kvp.Value;
                }
            }
        }

        public ComplexCurve(params Curve[] curves) : this((IEnumerable<Curve>)curves)
        {
        }

        private List<KeyValuePair<double, Curve>> m_curves = new List<KeyValuePair<double, Curve>>();
        private bool m_isConnected;
        private Curve m_initialCurve;
        private Curve m_finalCurve;

        /// <summary>
        /// Constructs a new instance of the <see cref="ComplexCurve"/> class.
        /// </summary>
        /// <param name="curves">The curves that make up this curve.  Complex curves 
        /// cannot contain <c>null</c> entries.</param>
        public ComplexCurve(IEnumerable<Curve> curves)
        {
            foreach (Curve curve in curves)
            {
                // Nested complex curves are flattened. Their own lists were flattened when they
                // were built, so m_curves never holds a ComplexCurve.
                ComplexCurve compositeChild = curve as ComplexCurve;
                if (compositeChild != null)
                {
                    foreach (KeyValuePair<double, Curve> kvp in compositeChild.m_curves)
                    {
                        Curve child = kvp.Value;
                        m_arcLength += child.ArcLength;
                        // Each key is the cumulative arc length at the end of that child. Example:
                        // children of length 1.0, 2.0 and 0.5 get keys 1.0, 3.0 and 3.5.
                        m_curves.Add(new KeyValuePair<double, Curve>(this.m_arcLength, child));
                    }
                }
                else
                {
                    m_arcLength += curve.ArcLength;
                    m_curves.Add(new KeyValuePair<double, Curve>(m_arcLength, curve));
                }
            }

            // The emptiness check comes after flattening, so an input made only of empty sequences
            // is also rejected. A nested ComplexCurve can never be empty, because its own
            // constructor would have thrown.
            if (m_curves.Count == 0)
            {
                throw new ArgumentException(CoreLocalization.OneCurveRequired);
            }

            m_initialCurve = m_curves[0].Value;
            m_finalCurve = m_curves[m_curves.Count - 1].Value;
            // Connection is judged by the direction of the end points from the origin, not by the
            // distance between them. Points on the same ray at different distances count as
            // connected.
            UnitCartesian initialCurveStart = m_initialCurve.InitialPoint.Normalize();
            double angleBetweenIntialAndFinalPoints = m_finalCurve.FinalPoint.Normalize().AngleBetween(initialCurveStart);
            // The tolerance is 1e-7 rad.
            m_isConnected = Math.Abs(angleBetweenIntialAndFinalPoints) < Trig.AngleEpsilon;
        }

        /// <summary>
        /// Interpolates the curve using the fraction of its total arc length.
        /// </summary>
        /// <param name="fraction">The range of this value is from 0.0 to 1.0, where 0 is
        /// the <see cref="Curve.InitialPoint"/> and 1.0 is the <see cref="Curve.FinalPoint"/>.
        /// A value of 0.5 corresponds with the midpoint of the curve in terms of its length.</param>
        /// <returns>The point on the curve.</returns>
        public override Cartesian InterpolateUsingFraction(double fraction)
        {
            return InterpolateUsingArcLength(fraction * ArcLength);
        }

        /// <summary>
        /// Interpolates the curve using the instantaneous arc length along the curve.
        /// </summary>
        /// <param name="arcLength">The arc length along the curve.</param>
        /// <returns>The point on the curve in the fixed frame.</returns>
        /// <exception cref="ArgumentException"><paramref name="arcLength"/> is outside the curve.</exception>
        public override Cartesian InterpolateUsingArcLength(double arcLength)
        {
            if (arcLength == 0.0)
            {
                return InitialPoint;
            }
            // Only the exact total maps to FinalPoint. Each child otherwise covers [start, key),
            // so with keys 1.0, 3.0 and 3.5, an arc length of 3.0 goes to the third child at local
            // length 0.0.
            if (arcLength == ArcLength)
            {
                return FinalPoint;
            }
            double arcLengthThreshold = 0.0;
            foreach (KeyValuePair<double, Curve> kvp in m_curves)
            {
                double arcLengthUpperThreshold = kvp.Key;

                if ((arcLength >= arcLengthThreshold) && (arcLength < arcLengthUpperThreshold))
                {
                    return kvp.Value.InterpolateUsingArcLength(arcLength - arcLengthThreshold);
                }
                arcLengthThreshold = arcLengthUpperThreshold;
            }
            // Reached for negative values and for values beyond the total arc length.
            throw new ArgumentException(CoreLocalization.InvalidArcLength);
        }

        /// <summary>
        /// Create a list of points that approximation the curve regularly with the given granularity
        /// along the arc length.
        /// </summary>
        /// <param name="granularity">The maximum distance along the curve arc length between two points.</param>
        /// <returns>A list of points that could be used to draw this curve.  The 
        /// <see cref="PointOnCurve.Fraction"/> property of points will be evenly distributed along the arc length.</returns>
        public override List<PointOnCurve> GetPoints(double granularity)
        {
            List<PointOnCurve> points = new List<PointOnCurve>();

            double arcLength = ArcLength;
            double priorArcLength = 0.0;

            foreach (KeyValuePair<double, Curve> kvp in m_curves)
            {
                double arcLengthUpperThreshold = kvp.Key;
                Curve curve = kvp.Value;
                // Each child contributes its own initial point, and stepping restarts from that
                // child's start.
                points.Add(new PointOnCurve(priorArcLength / arcLength, priorArcLength, curve.InitialPoint));
                // Sampling stops one milliarcsecond short of each child's end, so no point is
                // emitted almost on top of the next child's initial point.
                for (double i = priorArcLength + granularity;
                    i < arcLengthUpperThreshold - Curve.oneMilliArcsecondInRadians;
                    i += granularity)
                {
                    points.Add(new PointOnCurve(i / arcLength, i, curve.InterpolateUsingArcLength(i - priorArcLength)));
                }
                priorArcLength = arcLengthUpperThreshold;
            }

            // The fraction is 1 whenever the total arc length is non-zero.
            points.Add(new PointOnCurve(ArcLength / arcLength, ArcLength, FinalPoint));

            return points;
        }
    }
}
