using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using System;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Class representing the mathematics of performing the variation of parameters method
    /// for takin an initial position and velocity and deviations from those at many points and
    /// computing the resulting interpolation. The result is less prone to Runge phenomenon
    /// than a raw polynomial interpolation.
    /// </summary>
    public class LagrangeOrbitVariationOfParameters : InterpolationAlgorithm
    {
        /// <summary>
        /// The startIndex whose deviations are currently cached. A value of -1 means no cached
        /// deviations.
        /// </summary>
        private int m_cacheIndex;
        private double[] m_positionCache;
        private double[] m_velocityCache;
        private double m_gravitationalParameter;
        private double m_squareRootOfGravitationalParameter;

        /// <summary>
        /// A single static instance is shared by every instance of this class.
        /// </summary>
        private static LagrangePolynomialApproximation s_lagrange = new LagrangePolynomialApproximation();

        /// <summary>
        /// Gets or sets the gravitational parameter for the system.
        /// </summary>
        /// <value>
        /// The gravitational parameter for the system.
        /// </value>
        public double GravitationalParameter
        {
            get { return m_gravitationalParameter; }
            set
            {
                m_gravitationalParameter = value;
                // The square root is stored so propagation does not recompute it. A non-positive
                // value is rejected when Interpolate runs.
                m_squareRootOfGravitationalParameter = Math.Sqrt(value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is thread-safe (manages its internal state
        /// as appropriate to tolerate two threads or more accessing this instance).
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is thread safe; otherwise, <c>false</c>.
        /// </value>
        public override bool IsThreadSafe
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the order required for both the input (<i>xTable</i>) and output (result) parameters to the
        /// <see cref="Interpolate(double, double[], double[], int, int, int, int, int)" /> function.  For example, if the
        /// order required is one, then the <i>xTable</i> parameter and the result must contain pairs of values, representing
        /// the function value and the first derivative, respectively.  Not all approximation algorithms can support arbitrary
        /// orders in both the input and output.
        /// </summary>
        /// <value>
        /// The order required for both the <i>xTable</i> and result parameters.
        /// </value>
        public override int OrderRequired
        {
            // Input samples must carry both position and velocity.
            get { return 1; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LagrangeOrbitVariationOfParameters" /> class.
        /// </summary>
        public LagrangeOrbitVariationOfParameters()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LagrangeOrbitVariationOfParameters"/> class.
        /// </summary>
        /// <param name="gravitationalParameter">The gravitational parameter.</param>
        public LagrangeOrbitVariationOfParameters(double gravitationalParameter)
        {
            GravitationalParameter = gravitationalParameter;
        }

        /// <summary>
        /// Copy constructor for derived classes. Classes inheriting from LagrangeOrbitVariationOfParameters
        /// should implement Clone and call this copy-constructor.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy from.</param>
        /// <param name="context">The copy context.</param>
        protected LagrangeOrbitVariationOfParameters(LagrangeOrbitVariationOfParameters existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_gravitationalParameter = existingInstance.m_gravitationalParameter;
            m_squareRootOfGravitationalParameter = existingInstance.m_squareRootOfGravitationalParameter;
        }

        /// <summary>
        /// Copies this instance, using the <see cref="CopyContext" /> to identify
        /// inner objects that need to be copied to match any copies they have within the larger
        /// graph that they belong to.
        /// </summary>
        /// <param name="context">A context to keep track of what objects have already been copied.</param>
        /// <returns>
        /// A copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new LagrangeOrbitVariationOfParameters(this, context);
        }

        /// <summary>
        /// Gets the required number of source data points provided to
        /// the <i>xTable</i> and <i>yTable</i> parameters of the <see cref="Interpolate(double, double[], double[], int, int, int, int, int)" />
        /// given the desired degree or order of the polynomial.
        /// </summary>
        /// <param name="degree">The degree or order of the approximating polynomial.</param>
        /// <param name="inputOrder">The order of the interpolation as required by this approximation algorithm.</param>
        /// <returns>The number of source data points required.</returns>
        public override int GetRequiredDataPoints(int degree,
            int inputOrder)
        {
            // A polynomial of degree n needs n + 1 samples, so degree 7 requires 8.
            return degree + 1;
        }

        /// <summary>
        /// Performs interpolation by approximating the independent variables given at the
        /// <paramref name="x" /> parameter as a polynomial function of the dependent
        /// variable starting at index <paramref name="startIndex" /> and with a length of
        /// <paramref name="length" /> in the <paramref name="xTable" /> parameter producing
        /// <paramref name="outputOrder" /> + 1 values per xTable entry. The  values are calculated by using variation of parameters
        /// for a two-body orbit with initial conditions in position and velocity, with a gravitational parameter previously
        /// assigned to this interpolation.
        /// </summary>
        /// <param name="x">The value of the independent variable to interpolate at.</param>
        /// <param name="xTable">A table containing the distinct values of the independent
        /// variable. Each value must be distinct with no repeated values allowed, although the values, do not
        /// need to be in any particular order.</param>
        /// <param name="yTable">A table containing the syncronized pairs of values
        /// of dependent variables corresponding to the independent variables,
        /// with <paramref name="inputOrder" /> + 1 values per sample.</param>
        /// <param name="yStride">The number of items in the <paramref name="yTable" /> parameter to advance when moving from one coordinate to the next.</param>
        /// <param name="inputOrder">The order of interpolation requested. A value of zero means only the value
        /// of dependent variable. A value of one means both the value of the dependent variable as well as the
        /// value of the derivative. Values below one are not supported and cause an exception.</param>
        /// <param name="outputOrder">The order of interpolation that should be returned. A value of zero means only interpolate
        /// the value of dependent variable. A value of one means both interpolate the dependent variable and the derivative.
        /// Currently only value of zero and one are supported.</param>
        /// <param name="startIndex">The zero-based index into the <paramref name="xTable" /> and yTable parameters
        /// of the first item of the subarray used to define the polynomial.</param>
        /// <param name="length">The length of the subarray to use from the
        /// <paramref name="xTable" /> and yTable parameters to define the polynomial.</param>
        /// <returns>The result of interpolating the specified variables, or <c>null</c> if interpolation
        /// could not be performed with the specified parameters.</returns>
        public override double[] Interpolate(double x,
            double[] xTable,
            double[] yTable,
            int yStride,
            int inputOrder,
            int outputOrder,
            int startIndex,
            int length)
        {
            if (GravitationalParameter <= 0.0)
            {
                throw new PropertyInvalidException("GravitationalParameter", PropertyInvalidException.PropertyMustBePositive);
            }
            if (inputOrder < 1)
            {
                throw new ArgumentOutOfRangeException("inputOrder", CoreLocalization.VopInterpolationRequiresPositionAndVelocity);
            }
            // Each sample is laid out as three position components followed by three velocity
            // components.
            if (yStride != 3)
            {
                throw new ArgumentOutOfRangeException("yStride", CoreLocalization.VopInterpolationRequiresYStrideOfThree);
            }

            //We need to cache the position/velocity deviations since we can calculate them independent of the interpolation request.
            //Since we are odd-order interpolation (i.e. we have an even number of table elements) we can
            //use the single center element as our reference incase.

            //Otherwise just convert all of the raw input data to deviation data from the center point.
            if ((m_positionCache == null) || (m_positionCache.Length != length))
            {
                m_positionCache = new double[length * 3];
                m_velocityCache = new double[length * 3];
                m_cacheIndex = -1;
            }

            // With inputOrder 1 each sample takes 6 doubles, so sample i starts at index 6*i in
            // yTable.
            int inputIncrement = yStride * (inputOrder + 1);
            // Example: with startIndex 0 and length 8, midreference is 7, mid is 3 and end is 7.
            // For an even length, integer division picks the lower of the two central samples.
            int midreference = length - 1;
            int mid = startIndex + (midreference / 2);
            int end = startIndex + midreference;

            int index = mid * inputIncrement;
            // Only the first six values of the center sample are read: position followed by
            // velocity.
            Cartesian center = new Cartesian(yTable[index], yTable[index + 1], yTable[index + 2]);
            Cartesian centerVelocity = new Cartesian(yTable[index + 3], yTable[index + 4], yTable[index + 5]);

            // Deviations do not depend on x, so they are reused while startIndex matches the
            // previous call. Reuse assumes the same tables are passed again with that startIndex.
            if (startIndex != m_cacheIndex)
            {
                // i walks the sample window while j advances three slots per sample in the caches.
                for (int i = startIndex, j = 0; i <= end; ++i, j += 3)
                {
                    if (i != mid)
                    {
                        int secondaryIndex = i * inputIncrement;
                        Cartesian secondaryPosition = new Cartesian(yTable[secondaryIndex],
                            yTable[secondaryIndex + 1],
                            yTable[secondaryIndex + 2]);
                        Cartesian secondaryVelocity = new Cartesian(yTable[secondaryIndex + 3],
                            yTable[secondaryIndex + 4],
                            yTable[secondaryIndex + 5]);

                        // Each sample is propagated by two-body motion to the center sample's
                        // time. The deviations are then measured at one common epoch, with most of
                        // the Keplerian motion removed.
                        AgAs1PtUnivVarTwoBodyProp(secondaryPosition,
                            secondaryVelocity,
                            xTable[mid] - xTable[i],
                            m_positionCache,
                            m_velocityCache,
                            j);

                        // The difference from the center state is what gets interpolated, rather
                        // than the raw position and velocity.
                        m_positionCache[j] -= center.X;
                        m_positionCache[j + 1] -= center.Y;
                        m_positionCache[j + 2] -= center.Z;

                        m_velocityCache[j] -= centerVelocity.X;
                        m_velocityCache[j + 1] -= centerVelocity.Y;
                        m_velocityCache[j + 2] -= centerVelocity.Z;
                    }
                    else
                    {
                        m_positionCache[j] = 0.0;
                        m_positionCache[j + 1] = 0.0;
                        m_velocityCache[j + 2] = 0.0;
                    }
                }

                m_cacheIndex = startIndex;
            }
            // The interpolated deviation at x corrects the center state at the center's epoch.
            double[] posDeviation = s_lagrange.Interpolate(x, xTable, m_positionCache, 3, 0, 0);
            double[] velDeviation = s_lagrange.Interpolate(x, xTable, m_velocityCache, 3, 0, 0);

            Cartesian newPosition = center + new Cartesian(posDeviation[0], posDeviation[1], posDeviation[2]);
            Cartesian newVelocity = centerVelocity + new Cartesian(velDeviation[0], velDeviation[1], velDeviation[2]);
            // The corrected center state is carried from xTable[mid] to x. posDeviation and
            // velDeviation are overwritten with the final position and velocity, so they no longer
            // hold deviations.
            AgAs1PtUnivVarTwoBodyProp(newPosition, newVelocity, x - xTable[mid], posDeviation, velDeviation, 0);

            // Returns six values, position then velocity, for any outputOrder.
            return new double[] { posDeviation[0], posDeviation[1], posDeviation[2], velDeviation[0], velDeviation[1], velDeviation[2] };
        }

        /// <summary>
        /// Universal-variable two-body propagation over dt. It writes three components, from index
        /// to index+2, into both output arrays.
        /// </summary>
        private void AgAs1PtUnivVarTwoBodyProp(Cartesian initialPosition,
            Cartesian initialVelocity,
            double dt,
            double[] positionArray,
            double[] velocityArray,
            int index)
        {
            double r_mag = initialPosition.Magnitude;
            // Vis-viva gives v^2/mu - 2/r = -1/a. For a circular orbit, where v^2 = mu/r, this is
            // -1/r, so a = r. The value is negative for elliptic orbits.
            double invsma = initialVelocity.MagnitudeSquared / m_gravitationalParameter - 2.0 / r_mag;
            // c = 1 - r/a, which is zero on a circular orbit.
            double c = 1.0 + r_mag * invsma;
            // Time scaled by sqrt(mu), the variable that the Kepler equation below is solved in.
            double oourootmu = m_squareRootOfGravitationalParameter * dt;
            if (invsma < 0.0)
            {
                double a = -1.0 / invsma;
                double soma = Math.Sqrt(a);
                double soma3 = Constants.TwoPi * soma * soma * soma;
                // On an elliptic orbit, 2*pi*a^1.5 is one period in these scaled units. Whole
                // periods are removed so the solver starts near its answer. When the magnitude is
                // at least one period, x - T*floor(x/T) lands in [0, T). For example, 2.5T becomes
                // 0.5T and -0.5T stays as it is.
                oourootmu -= (Math.Abs(oourootmu) >= soma3) ? (soma3 * Math.Floor(oourootmu / soma3)) : (0.0);
            }
            // D = (r . v) / sqrt(mu), which is zero at periapsis and apoapsis.
            double D = initialPosition.Dot(initialVelocity) / m_squareRootOfGravitationalParameter;

            double Uhat;
            double Chat;
            double Xhat = AgAsUnivVarKeplerEq(oourootmu, invsma, r_mag, D, c, out Uhat, out Chat);
            double S = Xhat + invsma * Uhat;
            // r is the radius at the end of the interval. It is needed for the velocity
            // coefficients.
            double r = r_mag + D * S + c * Chat;
            double U = 1.0 - Chat / r_mag;
            double G = (oourootmu - Uhat) / m_squareRootOfGravitationalParameter;
            double r_dot = -(m_squareRootOfGravitationalParameter * S) / (r * r_mag);
            double U_dot = 1.0 - Chat / r;

            // New position = U*r0 + G*v0 and new velocity = r_dot*r0 + U_dot*v0. These are the
            // two-body f and g coefficients and their rates.
            positionArray[index] = U * initialPosition.X + G * initialVelocity.X;
            positionArray[index + 1] = U * initialPosition.Y + G * initialVelocity.Y;
            positionArray[index + 2] = U * initialPosition.Z + G * initialVelocity.Z;

            velocityArray[index] = r_dot * initialPosition.X + U_dot * initialVelocity.X;
            velocityArray[index + 1] = r_dot * initialPosition.Y + U_dot * initialVelocity.Y;
            velocityArray[index + 2] = r_dot * initialPosition.Z + U_dot * initialVelocity.Z;
        }

        /// <summary>
        /// Newton iteration on r0*X + D*Chat + c*Uhat = Mhat, starting from X = Mhat/r0. It stops
        /// when the update falls below 1e-13 or after 20 iterations. No error is raised, and the
        /// last iterate is used.
        /// </summary>
        private double AgAsUnivVarKeplerEq(double Mhat,
            double negativeInverseSemimajorAxis,
            double radius,
            double D,
            double c,
            out double Uhat,
            out double Chat)
        {
            double Xhat = Mhat / radius;
            int iter = 0;
            double diff;
            do
            {
                ComputeUhatChat(Xhat, negativeInverseSemimajorAxis, out Uhat, out Chat);
                double S = Xhat + negativeInverseSemimajorAxis * Uhat;
                double func = radius * Xhat + D * Chat + c * Uhat - Mhat;
                // The derivative of func with respect to Xhat equals the orbit radius at that
                // point.
                double deriv = radius + D * S + c * Chat;
                diff = func / deriv;
                Xhat = Xhat - diff;
                ++iter;
            }
            while ((Math.Abs(diff) >= 1.0e-13) && (iter < 20));

            // Recomputed because the loop's last values belong to Xhat before its final update.
            ComputeUhatChat(Xhat, negativeInverseSemimajorAxis, out Uhat, out Chat);
            return Xhat;
        }

        /// <summary>
        /// Power series in DX2 = invsma*X^2: Chat = X^2(1/2 + DX2/24 + DX2^2/720 + ...) and Uhat =
        /// X^3(1/6 + DX2/120 + DX2^2/5040 + ...).
        /// </summary>
        private void ComputeUhatChat(double Xhat,
            double negativeInverseSemimajorAxis,
            out double Uhat,
            out double Chat)
        {
            double Xhat2 = Xhat * Xhat;
            Uhat = 1.0 / 6.0;
            Chat = 0.5;
            double DX2 = negativeInverseSemimajorAxis * Xhat2;
            double valFactR = 1.0;
            double val = DX2 / 24.0;
            Chat += val;
            Uhat += val / 5.0;

            const double TOL = 1.0E-14;
            // Terms are added until one falls to 1e-14 or below. Large |DX2| needs many terms, and
            // needing more than 200 throws.
            while (Math.Abs(val) > TOL)
            {
                val *= DX2 / ((2.0 * valFactR + 3.0) * (2.0 * valFactR + 4.0));
                ++valFactR;
                Chat += val;
                Uhat += val / (2.0 * valFactR + 3.0);
                if (valFactR > 200)
                {
                    throw new InvalidOperationException(CoreLocalization.OrbitVOPFailedToConverge);
                }
            }
            Uhat *= Xhat2 * Xhat;
            Chat *= Xhat2;
        }
    }
}
