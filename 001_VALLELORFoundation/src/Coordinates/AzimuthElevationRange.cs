namespace VALLELOR.Foundation.Coordinates
{
    using System;
    using System.Globalization;
    using System.Text;
    using VALLELOR.Foundation;

    /// <summary>
    /// Represents a 3-dimensional (3D) azimuth-elevation-range spherical coordinate.  The azimuth is
    /// measured from the x-axis toward the y-axis (x=0, y=90 degrees) and the elevation is measured from values
    /// from -90 to +90 degrees.   Typically used in topocentric systems.
    /// </summary>
    [CSToJavaImmutableValueType]
    public struct AzimuthElevationRange : IEquatable<AzimuthElevationRange>
    {
        #region Fields
        /// <summary>
        /// This value bounds both Length and the array-constructor check, so the indexer and that
        /// check must agree with it.
        /// </summary>
        private static readonly int s_length = 3;

        private readonly Double m_azimuth;
        private readonly Double m_elevation;
        private readonly Double m_range;

        private static AzimuthElevationRange s_zero = new AzimuthElevationRange(0, 0, 0);
        #endregion

        #region Properties
        /// <summary>
        /// Gets an AzimuthElevationRange which is 0, 0, 0.
        /// </summary>
        public static AzimuthElevationRange Zero
        {
            get { return s_zero; }
        }

        /// <summary>
        /// Gets the azimuth in radians.
        /// </summary>
        /// <value>The azimuth.</value>
        public Double Azimuth
        {
            get { return m_azimuth; }
        }

        /// <summary>
        /// Gets the elevation in radians.
        /// </summary>
        /// <value>The elevation.</value>
        public Double Elevation
        {
            get { return m_elevation; }
        }

        /// <summary>
        /// Gets the range in whatever units were used for the coordinates.
        /// </summary>
        /// <value>The range.</value>
        public Double Range
        {
            get { return m_range; }
        }

        /// <summary>
        /// Gets the number of items in the collection.
        /// </summary>
        public int Length
        {
            get { return s_length; }
        }

        /// <summary>
        ///     Gets the element at the specified index.
        /// </summary>
        /// <param name="index">Zero-based index of the element to get.</param>
        /// <exception cref="ArgumentOutOfRangeException">
        /// <para><paramref name="index" /> is out of range.</para>
        /// <para>-or-</para>
        /// <para><paramref name="index" /> is equal to or greater than <see cref="Length" />.</para>
        /// </exception>
        public double this[int index]
        {
            get
            {
                // The index order, 0 = azimuth, 1 = elevation and 2 = range, matches the order the
                // array constructor reads.
                switch (index)
                {
                    case 0:
                        return Azimuth;
                    case 1:
                        return Elevation;
                    case 2:
                        return Range;
                    default:
                        throw new ArgumentOutOfRangeException("index");
                }
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Creates an azimuth-elevation-range from a set of Cartesian coordinates.
        /// </summary>
        /// <param name="coordinates">The Cartesian coordinates.</param>
        /// <returns>The azimuth-elevation-range (as a result of the conversion).</returns>
        public static AzimuthElevationRange FromCartesian(Cartesian coordinates)
        {
            return new AzimuthElevationRange(coordinates);
        }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the AzimuthElevationRange structure.
        /// </summary>
        /// <param name="elements">An array of doubles where the coordinates are stored.</param>
        /// <param name="startIndex">The zero-based offset at which to begin reading from <paramref name="elements"/></param>
        /// <exception cref="ArgumentNullException"><paramref name="elements" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="elements" /> does not contain enough elements.</exception>
        public AzimuthElevationRange(Double[] elements, Int32 startIndex)
        {
            if (elements == null)
            {
                throw new ArgumentNullException("elements");
            }

            // At least s_length values must remain from startIndex. For example, length 5 with
            // startIndex 2 is accepted, while startIndex 3 leaves 2 values and throws. An empty
            // array always throws.
            if (startIndex >= elements.Length || (elements.Length - startIndex) < s_length)
            {
                throw new ArgumentOutOfRangeException("elements",
                    String.Format(CultureInfo.CurrentCulture, CoreLocalization.MustBeConstructedFromSpecificNumberOfElements,
                        typeof(AzimuthElevationRange), 3));
            }

            m_azimuth = elements[startIndex];
            m_elevation = elements[startIndex + 1];
            m_range = elements[startIndex + 2];
        }

        /// <summary>
        /// Initializes a new instance of the AzimuthElevationRange structure.
        /// </summary>
        /// <param name="elements">An array of doubles where the coordinates are stored.</param>
        /// <exception cref="ArgumentNullException"><paramref name="elements" /> is <c>null</c>.</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="elements" /> does not contain enough elements.</exception>
        public AzimuthElevationRange(Double[] elements)
            : this(elements, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the AzimuthElevationRange structure.
        /// </summary>
        /// <param name="azimuth">The azimuth angle.</param>
        /// <param name="elevation">The elevation angle.</param>
        /// <param name="range">The range.</param>
        public AzimuthElevationRange(Double azimuth, Double elevation, Double range)
        {
            m_azimuth = azimuth;
            m_elevation = elevation;
            m_range = range;
        }

        /// <summary>
        /// Initializes a new instance of the AzimuthElevationRange structure by converting a vector of
        /// Cartesian coordinates to spherical coordinates.
        /// </summary>
        /// <param name="coordinates">The cartesian coordinates to be converted to spherical coordinates.</param>
        public AzimuthElevationRange(Cartesian coordinates)
        {
            // Normalize returns the unit direction and writes the magnitude into m_range. Azimuth
            // and elevation are then taken from the unit vector, so asin sees a value in [-1, 1].
            var unit = coordinates.Normalize(out m_range);

            m_azimuth = Math.Atan2(unit.Y, unit.X);
            // Positive elevation points toward -z, the opposite of the usual +z sense. For
            // example, (1, 1, 0) gives azimuth π/4, elevation 0 and range √2, and (0, 0, -1) gives
            // elevation +π/2.
            m_elevation = Math.Asin(-unit.Z);
        }
        #endregion

        #region Conversion
        /// <summary>
        /// Translates a cartesian position into a Motion in spherical coordinates, including all derivatives to the specified order.
        /// </summary>
        /// <param name="topographic">The position.</param>
        /// <param name="order">The maximum motion order to translate.</param>
        /// <returns>A Motion of azimuth-elevation-range coordinates.</returns>
        public static Motion<AzimuthElevationRange> ConvertMotion(Motion<Cartesian> topographic, int order)
        {
            // Each branch returns as many derivatives as the smaller of order and
            // topographic.Order allows. An order of 0 or less returns the position only.
            Cartesian tCartesian = topographic.Value;
            Motion<UnitCartesian, Cartesian> converted = UnitCartesian.ConvertMotion(topographic, order);
            UnitCartesian dir = converted.Value;

            double dirx = dir.X;
            double diry = dir.Y;
            double dirz = dir.Z;
            // norm2 is x² + y² of the unit direction, which equals 1 - z². Below 1e-20 the
            // direction is within about 1e-10 of the z axis.
            double norm2 = dirx * dirx + diry * diry;

            //Handle cases where x and y are <= 1e-10.
            if (norm2 < 1e-20)
            {
                //Only the z component can be really caught
                double elevation = dirz >= 0 ? -Constants.HalfPi : +Constants.HalfPi;

                //A little information may be gained from the derivative.
                double azimuth = (topographic.Order <= 0)
                    ? 0
                    : Math.Atan2(topographic.FirstDerivative.Y, topographic.FirstDerivative.X);

                // The range is the magnitude of the position itself, since the unit direction
                // carries no length.
                double norm = tCartesian.Magnitude;

                // This follows the asin(-z) convention, so a direction along +z gets elevation
                // -π/2. Azimuth is 0 when no derivative is available.
                AzimuthElevationRange spherical = new AzimuthElevationRange(azimuth, elevation, norm);

                if ((order <= 0) || (topographic.Order <= 0))
                {
                    return new Motion<AzimuthElevationRange>(spherical);
                }

                //Compute the radial velocity along the direction
                Cartesian dxdt = topographic.FirstDerivative;
                // Since R' = r'·u + r·u' and u·u' = 0, the velocity's component along the
                // direction is the range rate.
                double rdot = dxdt.Dot(dir);

                //Compute the flat and vertical velocity
                double vFlat = Math.Sqrt(dxdt.MagnitudeSquared - rdot * rdot) / norm;
                double vVert = 0;

                AzimuthElevationRange sphericalRates = new AzimuthElevationRange(vFlat, vVert, rdot);

                if ((order <= 1) || (topographic.Order <= 1))
                {
                    return new Motion<AzimuthElevationRange>(spherical, sphericalRates);
                }

                Cartesian dxdt2 = topographic.SecondDerivative;
                Cartesian ddir = converted.SecondDerivative;
                Cartesian qv = dxdt2 - norm*ddir; //acceleration along orthonormal plane

                // r'' = (R'' - r·u'')·u, by the same expansion of R = r·u used in the general
                // case.
                double racc = qv.Dot(dir);
                double aFlat = Math.Sqrt(dxdt2.MagnitudeSquared - racc * racc) / norm;
                double aVert = 0;

                AzimuthElevationRange sphericalAccels = new AzimuthElevationRange(aVert, aFlat, racc);

                return new Motion<AzimuthElevationRange>(spherical, sphericalRates, sphericalAccels);
            }
            else
            {
                //In this case, elevation is not at the north or south pole, and azimuth is well defined.
                double azimuth = Math.Atan2(dir.Y, dir.X);
                // This uses the same sign convention as the Cartesian constructor: -asin(z) puts
                // positive elevation toward -z.
                double elevation = -Math.Asin(dir.Z);
                double norm = tCartesian.Magnitude;
                var spherical = new AzimuthElevationRange(azimuth, elevation, norm);

                // Below this check, normXy is nonzero, so the divisions by normXy and norm2 are
                // defined.
                if ((order <= 0) || (topographic.Order <= 0))
                {
                    return new Motion<AzimuthElevationRange>(spherical);
                }

                //In this case, we can continue the motion formulation.
                double normXy = Math.Sqrt(norm2);
                // ddir is the first derivative of the unit direction, not of the position.
                Cartesian ddir = converted.FirstDerivative;

                Cartesian dxdt = topographic.FirstDerivative;
                // Since R' = r'·u + r·u' and u·u' = 0, projecting the velocity on the unit
                // direction gives the range rate directly.
                double rdot = dxdt.Dot(dir);
                // This is the elevation rate. Elevation = -asin(z), so its derivative is
                // -z'/sqrt(1 - z²). Because dir is a unit vector, sqrt(1 - z²) equals normXy.
                double elevationRate = -ddir.Z / normXy;
                // This is the azimuth rate, the derivative of atan2(y, x): (x·y' - y·x')/(x² +
                // y²). For example, dir = (1, 0, 0) and ddir = (0, 0.5, 0) give (1·0.5 - 0)/1 =
                // 0.5 rad per unit time.
                double azimuthRate = (dir.X * ddir.Y - dir.Y * ddir.X) / norm2;

                // The slot order matches the position: azimuth rate, elevation rate, range rate.
                var sphericalRate = new AzimuthElevationRange(azimuthRate, elevationRate, rdot);

                if ((order <= 1) || (topographic.Order <= 1))
                {
                    return new Motion<AzimuthElevationRange>(spherical, sphericalRate);
                }

                Cartesian dxdt2 = topographic.SecondDerivative;
                Cartesian ddir2 = converted.SecondDerivative;
                Cartesian qv = dxdt2 - norm*ddir2; //acceleration along orthonormal plane

                //cartesian->spherical acceleration
                double racc = qv.Dot(dir);
                // This differentiates -z'/normXy once more. Since d(normXy)/dt = -z·z'/normXy, the
                // result is -(z'' + z·z'²/normXy²)/normXy, and z'²/normXy² is elevationRate
                // squared.
                double elevationAcceleration = -(ddir2.Z + dir.Z*elevationRate*elevationRate)/normXy;
                // This differentiates the azimuth rate. The numerator's derivative is x·y'' -
                // y·x'', and d(x² + y²)/dt = -2·z·z' adds the 2·z·z'·azimuthRate term before
                // the division by norm2.
                double azimuthAcceleration = (dir.X * ddir2.Y - dir.Y * ddir2.X + 2 * dir.Z*ddir.Z*azimuthRate) / norm2;

                var sphericalAccels = new AzimuthElevationRange(azimuthAcceleration, elevationAcceleration, racc);
                return new Motion<AzimuthElevationRange>(spherical, sphericalRate, sphericalAccels);
            }
        }
        #endregion

        #region Equality
        /// <summary>
        /// Determines whether the specified <see cref="Object" /> is equal to this <see cref="AzimuthElevationRange" />.
        /// </summary>
        /// <param name="obj">The <see cref="Object" /> to compare with this <see cref="AzimuthElevationRange" />.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="obj" /> is a <see cref="AzimuthElevationRange" /> and this instance is the
        /// same instance or is equal to (as determined by <see cref="Equals(AzimuthElevationRange)" />) <paramref name="obj" />.
        /// Otherwise, <c>false</c>.
        /// </returns>
        public override Boolean Equals(Object obj)
        {
            return (obj is AzimuthElevationRange) && Equals((AzimuthElevationRange)obj);
        }

        /// <summary>
        /// Indicates whether each element of this instance is within the given tolerance of the corresponding
        /// element of another instance.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <param name="epsilon">The amount by which each element may differ for the elements to be considered equal.</param>
        /// <returns><c>true</c> if the instances are equal within the tolerance; otherwise, <c>false</c>.</returns>
        public Boolean EqualsEpsilon(AzimuthElevationRange other, Double epsilon)
        {
            // The comparison is strict, so an epsilon of 0 never reports equality, even for
            // identical values.
            return Math.Abs(m_azimuth - other.m_azimuth) < epsilon &&
                   Math.Abs(m_elevation - other.m_elevation) < epsilon &&
                   Math.Abs(m_range - other.m_range) < epsilon;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override Int32 GetHashCode()
        {
            // Plain xor ignores position, so swapping equal-valued components leaves the hash
            // unchanged. Equals still compares each component in its own slot.
            return m_azimuth.GetHashCode() ^ m_elevation.GetHashCode() ^ m_range.GetHashCode();
        }

        /// <summary>
        /// Returns the string representation of this instance.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override String ToString()
        {
            // 80 is only the initial capacity; the builder grows if the three numbers need more
            // room.
            StringBuilder messageBuilder = new StringBuilder(10 * 8); //approximate our required length

            messageBuilder.Append(m_azimuth.ToString(CultureInfo.CurrentCulture));
            messageBuilder.Append(", ");
            messageBuilder.Append(m_elevation.ToString(CultureInfo.CurrentCulture));
            messageBuilder.Append(", ");
            messageBuilder.Append(m_range.ToString(CultureInfo.CurrentCulture));
            
            return messageBuilder.ToString();
        }

        /// <summary>
        /// Compares two instances of <see cref="AzimuthElevationRange" /> and returns a value indicating whether they are exactly equal.
        /// </summary>
        /// <param name="left">The first instance to compare.</param>
        /// <param name="right">The second instance to compare.</param>
        /// <returns><c>true</c> if the instances are equal; otherwise, <c>false</c>.</returns>
        public static Boolean operator ==(AzimuthElevationRange left, AzimuthElevationRange right)
        {
            return left.Equals(right);
        }

        /// <summary>
        /// Compares two instances of <see cref="AzimuthElevationRange" /> and returns a value indicating whether they are not exactly equal.
        /// </summary>
        /// <param name="left">The first instance to compare.</param>
        /// <param name="right">The second instance to compare.</param>
        /// <returns><c>true</c> if the instances are not equal; otherwise, <c>false</c>.</returns>
        public static Boolean operator !=(AzimuthElevationRange left, AzimuthElevationRange right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Indicates whether this instance is exactly equal to another instance of the same type.
        /// </summary>
        /// <param name="other">An object to compare with this instance.</param>
        /// <returns><c>true</c> if the instances are equal; otherwise, <c>false</c>.</returns>
        public Boolean Equals(AzimuthElevationRange other)
        {
            // Each component is compared exactly. NaN in any component makes the value unequal
            // even to itself.
            return(m_azimuth == other.m_azimuth) && 
                  (m_elevation == other.m_elevation) && 
                  (m_range == other.m_range);
        }
        #endregion
    }
}
