using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using ModelsLocalization = VALLELOR.Foundation.Terrain.ModelsLocalization;

namespace VALLELOR.Foundation.Terrain
{
    /// <summary>
    /// A single azimuth and the associated elevations and ranges.
    /// </summary>
    public class ElevationRise
    {
        private double m_distance;
        private double m_elevation;

        /// <summary>
        /// Gets or sets the distance in meters.
        /// </summary>
        /// <value>The distance in meters.</value>
        public double Distance
        {
            get { return m_distance; }
            set { m_distance = value; }
        }

        /// <summary>
        /// Gets or sets the elevation in radians.
        /// </summary>
        /// <value>The elevation in radians.</value>
        public double Elevation
        {
            get { return m_elevation; }
            set { m_elevation = value; }
        }

        /// <summary>
        /// Initializes a instance of <see cref="ElevationRise" />.
        /// </summary>
        public ElevationRise()
            : this(0, 0)
        {
        }

        /// <summary>
        /// Initializes an instance of <see cref="ElevationRise"/>.
        /// </summary>
        /// <param name="distance">The distance.</param>
        /// <param name="elevation">The elevation.</param>
        public ElevationRise(double distance, double elevation)
        {
            m_distance = distance;
            m_elevation = elevation;
        }
    }

    /// <summary>
    /// An azimuth and elevation mask for use during visibility calculations.  This mask is relative to a Cartographic
    /// position on a central body.  That position is typically the origin of a <see cref="Axes.EastNorthUp"/> frame. 
    /// (Where East is defined by the first axis, North is the second, and Up is the third.)
    /// </summary>
    public class AzimuthElevationMask : Collection<ElevationMask>, IAzimuthElevationMask
    {
        #region Fields

        Cartographic m_position;
        CentralBody m_centralBody;

        #endregion

        #region Initialization

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthElevationMask"/> class.
        /// </summary>
        public AzimuthElevationMask()
            : this(Cartographic.Zero)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthElevationMask"/> class.
        /// </summary>
        /// <param name="position">The position of the mask on the central body.</param>
        public AzimuthElevationMask(Cartographic position)
            : this(CentralBodiesFacet.GetFromContext().Earth, position)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AzimuthElevationMask"/> class.
        /// </summary>
        public AzimuthElevationMask(CentralBody centralBody, Cartographic position)
        {
            m_centralBody = centralBody;
            m_position = position;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Posistion of the mask relative to the body's surface.
        /// </summary>
        public Cartographic Position
        {
            get { return m_position; }
            set { m_position = value; }
        }

        /// <summary>
        /// Central body the mask is on.
        /// </summary>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set
            {
                if (value == null)
                {
                    throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
                }
                m_centralBody = value;
            }
        }

        #endregion

        #region Public Functions

        /// <summary>
        /// Gets the maximum obscured elevation in radians by linearly interpolating between two masks.
        /// </summary>
        /// <param name="azimuth">The azimuth.</param>
        /// <param name="distance">The range away from the mask.</param>
        /// <returns>The maximum elevation in radians at the specified azimuth and range away from the mask.</returns>
        public double GetMaximumObscuredElevation(double azimuth, double distance)
        {
            // Lookup needs masks sorted by azimuth that cover exactly 0 to 2 pi, so every azimuth
            // in that range has a bracketing pair. Exact comparison means the endpoints have to be
            // stored as exactly 0 and TwoPi.
            if (Count == 0 || this[0].Azimuth != 0 || this[Count - 1].Azimuth != Constants.TwoPi)
            {
                throw new InvalidOperationException(ModelsLocalization.AzimuthElevationMaskImproperlyDefined);
            }

            // Find the index of the element with the provided azimuth
            int index = CollectionAlgorithms.BinarySearch(this, null, new AzimuthComparer(azimuth));

            ElevationMask mask0, mask1;
            if (index >= 0)
            {
                // The result matches an existing azimuth
                mask0 = this[index];
                // On an exact hit both bounds are the same object, and the interpolation step
                // detects this by reference and skips the division.
                mask1 = this[index];
            }
            else
            {
                // The azimuth is between two masks.
                // Use the negative index to retrieve the masks we need.
                index = ~index;
                // The complement of a negative result gives the first larger azimuth. Because the
                // first mask is at 0, for an azimuth inside the range this index is at least 1.
                mask0 = this[index - 1];
                mask1 = this[index];
            }

            return GetMaximumObscuredElevation(mask0, mask1, azimuth, distance);
        }

        /// <summary>
        /// Gets the maximum obscured elevation in radians by linearly interpolating between two masks.
        /// </summary>
        /// <param name="firstElevationMask">The first mask.</param>
        /// <param name="secondElevationMask">The second mask.</param>
        /// <param name="azimuth">The azimuth.</param>
        /// <param name="distance">The range from the mask.</param>
        /// <returns>The maximum elevation in radians.</returns>
        public static double GetMaximumObscuredElevation(ElevationMask firstElevationMask, ElevationMask secondElevationMask, double azimuth, double distance)
        {
            double result;
            // Past the farthest tabulated range of either mask, or if either has no rises, the
            // mask's own elevation is used and range is ignored.
            if (firstElevationMask.Count == 0 ||
                secondElevationMask.Count == 0 ||
                distance > firstElevationMask[firstElevationMask.Count - 1].Distance ||
                distance > secondElevationMask[secondElevationMask.Count - 1].Distance)
            {
                // Linearly interpolate over only azimuth
                if (ReferenceEquals(firstElevationMask, secondElevationMask))
                {
                    result = firstElevationMask.Elevation;
                }
                else
                {
                    double delatElevation = secondElevationMask.Elevation - firstElevationMask.Elevation;
                    double deltaAzimuth = secondElevationMask.Azimuth - firstElevationMask.Azimuth;
                    // This is the two-point line written out. With masks at azimuths 0 and 1
                    // having elevations 0.1 and 0.3, azimuth 0.5 gives 0.2.
                    result = (delatElevation * azimuth + secondElevationMask.Azimuth * firstElevationMask.Elevation - firstElevationMask.Azimuth * secondElevationMask.Elevation) / deltaAzimuth;
                }
            }
            else
            {
                // Bilinearly interpolate over azimuth and range.
                IComparer<ElevationRise> rangeComparer = new RangeComparer(distance);

                if (ReferenceEquals(firstElevationMask, secondElevationMask))
                {
                    // Both bounds are the same mask, so there is nothing to interpolate across
                    // azimuth.
                    result = GetMaskValue(firstElevationMask, rangeComparer);
                }
                else
                {
                    double firstMaskElevation = GetMaskValue(firstElevationMask, rangeComparer);
                    double secondMaskElevation = GetMaskValue(secondElevationMask, rangeComparer);
                    
                    double deltaElevation = secondMaskElevation - firstMaskElevation;
                    double deltaAzimuth = secondElevationMask.Azimuth - firstElevationMask.Azimuth;
                    
                    // This is the same azimuth interpolation, applied to the elevations looked up
                    // at the given range in each mask.
                    result = (deltaElevation * azimuth + secondElevationMask.Azimuth * firstMaskElevation - firstElevationMask.Azimuth * secondMaskElevation) / deltaAzimuth;
                }
            }

            return result;
        }

        private static double GetMaskValue(ElevationMask mask, IComparer<ElevationRise> rangeComparer)
        {
            int index = CollectionAlgorithms.BinarySearch(mask, null, rangeComparer);
            // Afterwards index points at the first rise farther than the distance; a rise at
            // exactly the distance already applies there.
            index = index < 0 ? ~index : index + 1;

            double elevation;
            if (index == 0)
            {
                // Before the nearest rise there is no recorded terrain. A negative first elevation
                // allows visibility down to straight below, otherwise down to the horizon.
                elevation = mask[0].Elevation < 0 ? -Constants.HalfPi : 0;
            }
            else
            {
                // Each rise covers ranges from its own distance out to the next, so the previous
                // entry applies.
                elevation = mask[index - 1].Elevation;
            }
            return elevation;
        }

        #endregion

        #region Private Classes used for Sorting

        /// <summary>
        /// Compares a <see cref="ElevationMask"/> to an azimuth.
        /// </summary>
        private class AzimuthComparer : IComparer<ElevationMask>
        {
            private double m_azimuth;

            /// <summary>
            /// Initializes an instance of <see cref="AzimuthComparer"/>.
            /// </summary>
            /// <param name="azimuth">The azimuth</param>
            public AzimuthComparer(double azimuth)
            {
                m_azimuth = azimuth;
            }

            /// <summary>
            /// Compares two elements.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <returns>The comparison.</returns>
            public int Compare(ElevationMask x, ElevationMask y)
            {
                if (x == null)
                {
                    // The search passes null for the key, so x is null when the key stands on the
                    // left and the sign must be reversed.
                    return m_azimuth.CompareTo(y.Azimuth);
                }
                return x.Azimuth.CompareTo(m_azimuth);
            }
        }

        /// <summary>
        /// Compares a <see cref="ElevationRise"/> to a range.
        /// </summary>
        private class RangeComparer : IComparer<ElevationRise>
        {
            private double m_range;

            /// <summary>
            /// Initializes an instance of <see cref="RangeComparer"/>.
            /// </summary>
            /// <param name="range">The range</param>
            public RangeComparer(double range)
            {
                m_range = range;
            }

            /// <summary>
            /// Compares two elements.
            /// </summary>
            /// <param name="x">The x.</param>
            /// <param name="y">The y.</param>
            /// <returns>The comparison.</returns>
            public int Compare(ElevationRise x, ElevationRise y)
            {
                if (x == null)
                {
                    // Null stands in for the range being searched, which keeps the sign consistent
                    // with the azimuth comparer.
                    return m_range.CompareTo(y.Distance);
                }
                return x.Distance.CompareTo(m_range);
            }
        }

        #endregion
    }
}
