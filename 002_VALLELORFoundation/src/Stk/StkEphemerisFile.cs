using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Represents an STK ephemeris file.
    /// </summary>
    public class StkEphemerisFile
    {
        #region Constants

        // names of blocks that may be found in the file
        private const string EphemerisSectionName = "Ephemeris";
        private const string SegmentBoundaryTimesSectionName = "SegmentBoundaryTimes";

        // names of properties that may be found in the file
        private const string DistanceUnitProperty = "DistanceUnit";
        private const string CentralBodyProperty = "CentralBody";
        private const string CoordinateSystemProperty = "CoordinateSystem";
        private const string CoordinateSystemEpochProperty = "CoordinateSystemEpoch";
        private const string InterpolationMethodProperty = "InterpolationMethod";
        private const string InterpolationOrderProperty = "InterpolationOrder";
        private const string InterpolationSamplesM1Property = "InterpolationSamplesM1";
        private const string NumberOfEphemerisPointsProperty = "NumberOfEphemerisPoints";
        private const string NumberOfCovariancePointsProperty = "NumberOfCovariancePoints";
        private const string CovarianceFormatProperty = "CovarianceFormat";
        private const string ScenarioEpochProperty = "ScenarioEpoch";
        private const string BlockingFactorProperty = "BlockingFactor";
        private const string TimeFormatProperty = "TimeFormat";

        // names of specific data block handlers that may be found in ephemeris section
        private const string EphemerisTimePosName = "EphemerisTimePos";
        private const string EphemerisTimePosVelName = "EphemerisTimePosVel";
        private const string EphemerisTimePosVelAccName = "EphemerisTimePosVelAcc";
        private const string EphemerisLLATimePosName = "EphemerisLLATimePos";
        private const string EphemerisLLATimePosVelName = "EphemerisLLATimePosVel";
        private const string EphemerisLLRTimePosName = "EphemerisLLRTimePos";
        private const string EphemerisLLRTimePosVelName = "EphemerisLLRTimePosVel";
        private const string CovarianceTimePosName = "CovarianceTimePos";
        private const string CovarianceTimePosVelName = "CovarianceTimePosVel";

        // interpolator types
        private const string HermiteName = "Hermite";
        private const string HermitianName = "Hermitian";
        private const string LagrangeName = "Lagrange";
        private const string LagrangeVopName = "LagrangeVOP";

        // coordinate system types
        private const string InertialName = "Inertial";

        // covariance formats
        private const string UpperTriangularName = "UpperTriangular";
        private const string LowerTriangularName = "LowerTriangular";

        #endregion

        #region Public Enums

        /// <summary>
        /// Enumeration in the STK EphemerisFile class.
        /// </summary>
        public enum DistanceUnit
        {
            /// <summary>
            /// Distance given in meters.
            /// </summary>
            Meters,

            /// <summary>
            /// Distance given in kilometers.
            /// </summary>
            Kilometers,

            /// <summary>
            /// Distance given in feet.
            /// </summary>
            Feet,

            /// <summary>
            /// Distance given in kilofeet.
            /// </summary>
            Kilofeet,

            /// <summary>
            /// Distance given in nautical miles.
            /// </summary>
            NauticalMiles,

            /// <summary>
            /// Distance given in statute miles.
            /// </summary>
            StatuteMiles
        }

        #endregion

        #region Public Classes

        /// <summary>
        /// Base Class for ephemeris objects in the STK EphemerisFile class.
        /// </summary>
        public abstract class Ephemeris
        {
            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public abstract string Name { get; }

            /// <summary>
            /// Gets the times of ephemeris points.
            /// </summary>
            public abstract IList<JulianDate> Times { get; }

            /// <summary>
            /// Gets the distance unit used to represent positions of this type of ephemeris.
            /// </summary>
            public abstract DistanceUnit DistanceUnit { get; internal set; }

            /// <summary>
            /// Gets or sets the interpolator used to create a <see cref="Point"/>.
            /// </summary>
            public abstract TranslationalMotionInterpolator Interpolator { get; set; }

            /// <summary>
            /// Creates a <see cref="Point"/> from this ephemeris.
            /// </summary>
            /// <returns>A new <see cref="Point"/>.</returns>
            public abstract Point CreatePoint();
        }

        /// <summary>
        /// TimePos ephemeris format.
        /// </summary>
        public class EphemerisTimePos : Ephemeris
        {
            private DateMotionCollection<Cartesian> m_ephemerisData =
                new DateMotionCollection<Cartesian>();
            private ReferenceFrame m_coordinateSystem;
            private TranslationalMotionInterpolator m_interpolator;
            private DistanceUnit m_distanceUnit;

            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public override string Name
            {
                get
                {
                    return EphemerisTimePosName;
                }
            }

            /// <summary>
            /// Gets the times of ephemeris points.
            /// </summary>
            public override IList<JulianDate> Times
            {
                get
                {
                    return m_ephemerisData.Dates;
                }
            }

            /// <summary>
            /// Gets the distance unit used to represent positions of this type of ephemeris.
            /// </summary>
            public override DistanceUnit DistanceUnit
            {
                get
                {
                    return m_distanceUnit;
                }
                internal set
                {
                    m_distanceUnit = value;
                }
            }

            /// <summary>
            /// Gets or sets the data for the ephemeris.
            /// </summary>
            public DateMotionCollection<Cartesian> EphemerisData
            {
                get
                {
                    return m_ephemerisData;
                }
                set
                {
                    m_ephemerisData = value;
                }
            }

            /// <summary>
            /// Gets or sets the coordinate system, also known is the <see cref="ReferenceFrame"/> for the ephemeris.
            /// </summary>
            public ReferenceFrame CoordinateSystem
            {
                get
                {
                    return m_coordinateSystem;
                }
                set
                {
                    m_coordinateSystem = value;
                }
            }

            /// <summary>
            /// Gets or sets the interpolator used to create a <see cref="Point"/>.
            /// </summary>
            public override TranslationalMotionInterpolator Interpolator
            {
                get
                {
                    // if we have an interpolator without data, but we do have read ephemeris data...fill the interpolator
                    if (m_interpolator != null && m_interpolator.Data == null && EphemerisData != null)
                    {
                        // Convert all data to SI units and coordinate system of this 
                        // point's axes.
                        double factor = UnitConverter.GetConversionFactorToMeters(DistanceUnit);
                        // The order comes from the runtime type, and derived types must be tested
                        // first: a TimePosVelAcc is also a TimePosVel, so testing in the other
                        // order would give 1 instead of 2.
                        int order = (this is EphemerisTimePosVelAcc) ? 2 : ((this is EphemerisTimePosVel) ? 1 : 0);
                        m_interpolator.Data = new DateMotionCollection<Cartesian>();
                        for (int i = 0; i < EphemerisData.Count; i++)
                        {
                            if (order == 0)
                            {
                                Cartesian posPoint = EphemerisData.Motions[i].Value;
                                Motion<Cartesian> point = new Motion<Cartesian>(
                                    posPoint * factor);
                                m_interpolator.Data.Add(EphemerisData.Dates[i], point);
                            }
                            else if (order == 1)
                            {
                                Cartesian posPoint = EphemerisData.Motions[i].Value;
                                Cartesian velPoint = EphemerisData.Motions[i].FirstDerivative;
                                Motion<Cartesian> point = new Motion<Cartesian>(
                                    posPoint * factor,
                                    velPoint * factor);
                                m_interpolator.Data.Add(EphemerisData.Dates[i], point);
                            }
                            else
                            {
                                Cartesian posPoint = EphemerisData.Motions[i].Value;
                                Cartesian velPoint = EphemerisData.Motions[i].FirstDerivative;
                                Cartesian accPoint = EphemerisData.Motions[i].SecondDerivative;
                                Motion<Cartesian> point = new Motion<Cartesian>(
                                    posPoint * factor,
                                    velPoint * factor,
                                    accPoint * factor);
                                m_interpolator.Data.Add(EphemerisData.Dates[i], point);
                            }
                        }
                    }
                    return m_interpolator;
                }
                set
                {
                    m_interpolator = value;
                }
            }

            /// <summary>
            /// Creates a <see cref="Point"/> from this ephemeris with values interpolated
            /// at points specified by this ephemeris' <see cref="Ephemeris.Times"/>.
            /// </summary>
            /// <returns>A new <see cref="Point"/>.</returns>
            public override Point CreatePoint()
            {
                // With no coordinate system set, the Earth fixed frame of the current context is
                // assumed.
                ReferenceFrame coordinateSystem = CoordinateSystem ?? CentralBodiesFacet.GetFromContext().Earth.FixedFrame;

                // create the interpolator if it isn't available
                TranslationalMotionInterpolator interpolator = Interpolator;
                if (interpolator == null)
                {
                    if (EphemerisData == null)
                    {
                        throw new PropertyInvalidException("EphemerisData", PropertyInvalidException.PropertyCannotBeNull);
                    }

                    // The fallback interpolator is Lagrange of degree 5. It uses EphemerisData as
                    // given, without the unit conversion the Interpolator getter applies.
                    interpolator = new TranslationalMotionInterpolator(
                        new LagrangePolynomialApproximation(), 5, EphemerisData);
                }
                else if (interpolator.Data == null)
                {
                    if (EphemerisData == null)
                    {
                        throw new PropertyInvalidException("EphemerisData", PropertyInvalidException.PropertyCannotBeNull);
                    }

                    // This branch is reached only when EphemerisData was null at the Interpolator
                    // get above, yet it checks EphemerisData again before using it.
                    interpolator.Data = EphemerisData;
                }

                // return new interpolated PointInterpolator
                return new PointInterpolator(coordinateSystem, interpolator);
            }
        }

        /// <summary>
        /// TimePosVel ephemeris format.
        /// </summary>
        public class EphemerisTimePosVel : EphemerisTimePos
        {
            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public override string Name
            {
                get
                {
                    return EphemerisTimePosVelName;
                }
            }
        }

        /// <summary>
        /// TimePosVelAcc ephemeris format.
        /// </summary>
        public class EphemerisTimePosVelAcc : EphemerisTimePosVel
        {
            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public override string Name
            {
                get
                {
                    return EphemerisTimePosVelAccName;
                }
            }
        }

        /// <summary>
        /// LLATimePos ephemeris format.
        /// </summary>
        public class EphemerisLLATimePos : Ephemeris
        {
            private DateMotionCollection<Cartographic> m_ephemerisData = new DateMotionCollection<Cartographic>();
            private CentralBody m_centralBody;
            private TranslationalMotionInterpolator m_interpolator;
            private DistanceUnit m_distanceUnit;

            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public override string Name
            {
                get
                {
                    return EphemerisLLATimePosName;
                }
            }

            /// <summary>
            /// Gets the times of ephemeris points.
            /// </summary>
            public override IList<JulianDate> Times
            {
                get
                {
                    return m_ephemerisData.Dates;
                }
            }

            /// <summary>
            /// Gets the distance unit used to represent positions of this type of ephemeris.
            /// </summary>
            public override DistanceUnit DistanceUnit
            {
                get
                {
                    return m_distanceUnit;
                }
                internal set
                {
                    m_distanceUnit = value;
                }
            }

            /// <summary>
            /// Gets or sets the data for the ephemeris.
            /// </summary>
            public DateMotionCollection<Cartographic> EphemerisData
            {
                get
                {
                    return m_ephemerisData;
                }
                set
                {
                    m_ephemerisData = value;
                }
            }

            /// <summary>
            /// Gets or sets the centralbody of the ephemeris.
            /// </summary>
            public CentralBody CentralBody
            {
                get
                {
                    return m_centralBody;
                }
                set
                {
                    m_centralBody = value;
                }
            }

            /// <summary>
            /// Gets or sets the interpolator used to create a <see cref="Point"/>.
            /// </summary>
            public override TranslationalMotionInterpolator Interpolator
            {
                get
                {
                    // if we have an interpolator without data, but we do have read ephemeris data...fill the interpolator
                    if (m_interpolator != null && m_interpolator.Data == null && EphemerisData != null)
                    {
                        // Convert all data to SI units and coordinate system of this 
                        // point's axes.
                        double factor = UnitConverter.GetConversionFactorToMeters(DistanceUnit);
                        // LLA forms have at most a first derivative, so the order here is 0 or 1.
                        int order = (this is EphemerisLLATimePosVel) ? 1 : 0;
                        m_interpolator.Data = new DateMotionCollection<Cartesian>();
                        for (int i = 0; i < EphemerisData.Count; i++)
                        {
                            if (order == 0)
                            {
                                Cartographic posPoint = EphemerisData.Motions[i].Value;
                                Motion<Cartographic> point = new Motion<Cartographic>(
                                    new Cartographic(
                                    Trig.DegreesToRadians(posPoint.Longitude),
                                    Trig.DegreesToRadians(posPoint.Latitude),
                                    posPoint.Height * factor));
                                // Points become Cartesian values in the central body's fixed
                                // frame. CentralBody must therefore be set before the first get
                                // that fills the data.
                                m_interpolator.Data.Add(EphemerisData.Dates[i], CentralBody.Shape.CartographicToCartesian(point, order));
                            }
                            else
                            {
                                Cartographic posPoint = EphemerisData.Motions[i].Value;
                                Cartographic velPoint = EphemerisData.Motions[i].FirstDerivative;
                                Motion<Cartographic> point = new Motion<Cartographic>(
                                    new Cartographic(
                                    Trig.DegreesToRadians(posPoint.Longitude),
                                    Trig.DegreesToRadians(posPoint.Latitude),
                                    posPoint.Height * factor),
                                    new Cartographic(
                                    Trig.DegreesToRadians(velPoint.Longitude),
                                    Trig.DegreesToRadians(velPoint.Latitude),
                                    velPoint.Height * factor));
                                m_interpolator.Data.Add(EphemerisData.Dates[i], CentralBody.Shape.CartographicToCartesian(point, order));
                            }
                        }
                    }
                    return m_interpolator;
                }
                set
                {
                    m_interpolator = value;
                }
            }

            /// <summary>
            /// Creates a <see cref="Point"/>.
            /// </summary>
            /// <returns>A new <see cref="Point"/>.</returns>
            public override Point CreatePoint()
            {
                if (CentralBody == null)
                {
                    throw new PropertyInvalidException(CentralBodyProperty, PropertyInvalidException.PropertyCannotBeNull);
                }

                if (Interpolator == null)
                {
                    throw new PropertyInvalidException("Interpolator", PropertyInvalidException.PropertyCannotBeNull);
                }

                // The interpolated data is fixed-frame Cartesian, so the point is defined in the
                // central body's fixed frame.
                return new PointInterpolator(CentralBody.FixedFrame, Interpolator);
            }
        }

        /// <summary>
        /// LLATimePosVel ephemeris format.
        /// </summary>
        public class EphemerisLLATimePosVel : EphemerisLLATimePos
        {
            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public override string Name
            {
                get
                {
                    return EphemerisLLATimePosVelName;
                }
            }
        }

        /// <summary>
        /// LLRTimePos ephemeris format.
        /// </summary>
        public class EphemerisLLRTimePos : Ephemeris
        {
            private DateMotionCollection<LongitudeLatitudeRadius> m_ephemerisData =
                new DateMotionCollection<LongitudeLatitudeRadius>();
            private CentralBody m_centralBody;
            private TranslationalMotionInterpolator m_interpolator;
            private DistanceUnit m_distanceUnit;

            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public override string Name
            {
                get
                {
                    return EphemerisLLRTimePosName;
                }
            }

            /// <summary>
            /// Gets the times of ephemeris points..
            /// </summary>
            public override IList<JulianDate> Times
            {
                get
                {
                    return m_ephemerisData.Dates;
                }
            }

            /// <summary>
            /// Gets the distance unit used to represent positions of this type of ephemeris.
            /// </summary>
            public override DistanceUnit DistanceUnit
            {
                get
                {
                    return m_distanceUnit;
                }
                internal set
                {
                    m_distanceUnit = value;
                }
            }

            /// <summary>
            /// Gets or sets the data for the ephemeris.
            /// </summary>
            public DateMotionCollection<LongitudeLatitudeRadius> EphemerisData
            {
                get
                {
                    return m_ephemerisData;
                }
                set
                {
                    m_ephemerisData = value;
                }
            }

            /// <summary>
            /// Gets or sets the centralbody of the ephemeris.
            /// </summary>
            public CentralBody CentralBody
            {
                get
                {
                    return m_centralBody;
                }
                set
                {
                    m_centralBody = value;
                }
            }

            /// <summary>
            /// Gets or sets the interpolator used to create a <see cref="Point"/>.
            /// </summary>
            public override TranslationalMotionInterpolator Interpolator
            {
                get
                {
                    // if we have an interpolator without data, but we do have read ephemeris data...fill the interpolator
                    if (m_interpolator != null && m_interpolator.Data == null && EphemerisData != null)
                    {
                        // Convert all data to SI units and coordinate system of this 
                        // point's axes.
                        double factor = UnitConverter.GetConversionFactorToMeters(DistanceUnit);
                        // LLR forms have at most a first derivative. The radius is scaled by the
                        // distance factor, and both angles are converted from degrees to radians.
                        int order = (this is EphemerisLLRTimePosVel) ? 1 : 0;
                        m_interpolator.Data = new DateMotionCollection<Cartesian>();
                        for (int i = 0; i < EphemerisData.Count; i++)
                        {
                            if (order == 0)
                            {
                                LongitudeLatitudeRadius posPoint = EphemerisData.Motions[i].Value;
                                Motion<LongitudeLatitudeRadius> point = new Motion<LongitudeLatitudeRadius>(
                                    new LongitudeLatitudeRadius(
                                    Trig.DegreesToRadians(posPoint.Longitude),
                                    Trig.DegreesToRadians(posPoint.Latitude),
                                    posPoint.Radius * factor));
                                // The radius is measured from the body center, so no body shape is
                                // needed and the conversion is purely spherical.
                                m_interpolator.Data.Add(EphemerisData.Dates[i], Cartesian.ConvertMotion(point, order));
                            }
                            else
                            {
                                LongitudeLatitudeRadius posPoint = EphemerisData.Motions[i].Value;
                                LongitudeLatitudeRadius velPoint = EphemerisData.Motions[i].FirstDerivative;
                                Motion<LongitudeLatitudeRadius> point = new Motion<LongitudeLatitudeRadius>(
                                    new LongitudeLatitudeRadius(
                                    Trig.DegreesToRadians(posPoint.Longitude),
                                    Trig.DegreesToRadians(posPoint.Latitude),
                                    posPoint.Radius * factor),
                                    new LongitudeLatitudeRadius(
                                    Trig.DegreesToRadians(velPoint.Longitude),
                                    Trig.DegreesToRadians(velPoint.Latitude),
                                    velPoint.Radius * factor));
                                m_interpolator.Data.Add(EphemerisData.Dates[i], Cartesian.ConvertMotion(point, order));
                            }
                        }
                    }
                    return m_interpolator;
                }
                set
                {
                    m_interpolator = value;
                }
            }

            /// <summary>
            /// Creates a <see cref="Point"/>.
            /// </summary>
            /// <returns>A new <see cref="Point"/>.</returns>
            public override Point CreatePoint()
            {
                if (CentralBody == null)
                {
                    throw new PropertyInvalidException(CentralBodyProperty, PropertyInvalidException.PropertyCannotBeNull);
                }

                if (Interpolator == null)
                {
                    throw new PropertyInvalidException("Interpolator", PropertyInvalidException.PropertyCannotBeNull);
                }

                return new PointInterpolator(CentralBody.FixedFrame, Interpolator);
            }
        }

        /// <summary>
        /// LLRTimePosVel ephemeris format.
        /// </summary>
        public class EphemerisLLRTimePosVel : EphemerisLLRTimePos
        {
            /// <summary>
            /// Gets the name of the ephemeris.
            /// </summary>
            public override string Name
            {
                get
                {
                    return EphemerisLLRTimePosVelName;
                }
            }
        }

        /// <summary>
        /// Base class for covariance objects in the STK EphemerisFile class.
        /// </summary>
        public abstract class Covariance
        {
            /// <summary>
            /// Gets the name of the covariance.
            /// </summary>
            public abstract string Name { get; }

            /// <summary>
            /// Gets the times of covariance points.
            /// </summary>
            public abstract IList<JulianDate> Times { get; }

            /// <summary>
            /// Gets the distance unit used to represent positions of this type of covariance.
            /// </summary>
            public abstract DistanceUnit DistanceUnit { get; internal set; }

            /// <summary>
            /// Gets or sets the interpolator used to create a <see cref="PointWithCovariance"/>.
            /// </summary>
            public abstract Covariance3By3SizeAndOrientationInterpolator Interpolator { get; set; }

            /// <summary>
            /// These are the axes named by the file's coordinate system. When set, they are copied
            /// onto the interpolator when it is built.
            /// </summary>
            internal Axes CoordinateAxes { get; set; }
        }

        /// <summary>
        /// Time and position covariance format.
        /// </summary>
        public class CovarianceTimePos : Covariance
        {
            private DateMotionCollection<Matrix3By3Symmetric> m_covarianceData =
                new DateMotionCollection<Matrix3By3Symmetric>();
            private Covariance3By3SizeAndOrientationInterpolator m_interpolator;
            private DistanceUnit m_distanceUnit;

            /// <summary>
            /// Gets the name of the covariance.
            /// </summary>
            public override string Name
            {
                get
                {
                    return CovarianceTimePosName;
                }
            }

            /// <summary>
            /// Gets the times of covariance points.
            /// </summary>
            public override IList<JulianDate> Times
            {
                get
                {
                    return m_covarianceData.Dates;
                }
            }

            /// <summary>
            /// Gets the distance unit used to represent positions of this type of covariance.
            /// </summary>
            public override DistanceUnit DistanceUnit
            {
                get
                {
                    return m_distanceUnit;
                }
                internal set
                {
                    m_distanceUnit = value;
                }
            }

            /// <summary>
            /// Gets or sets the covariance data.
            /// </summary>
            public DateMotionCollection<Matrix3By3Symmetric> CovarianceData
            {
                get
                {
                    return m_covarianceData;
                }
                set
                {
                    m_covarianceData = value;
                }
            }

            /// <summary>
            /// Gets or sets the interpolator used to create a <see cref="PointWithCovariance"/>.
            /// </summary>
            public override Covariance3By3SizeAndOrientationInterpolator Interpolator
            {
                get
                {
                    // if we don't yet have an interpolator, but we do have read ephemeris data...create the interpolator
                    if (m_interpolator == null)
                    {
                        // The interpolator is built on first get from the data present at that
                        // moment. Covariance points added later do not reach it unless the
                        // property is set to null first.
                        InitializeInterpolator();
                    }

                    return m_interpolator;
                }
                set
                {
                    m_interpolator = value;
                }
            }

            private void InitializeInterpolator()
            {
                double factor = UnitConverter.GetConversionFactorToMeters(DistanceUnit);
                m_interpolator = new Covariance3By3SizeAndOrientationInterpolator(
                    new DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>());
                if (CoordinateAxes != null)
                {
                    m_interpolator.DefinedInAxes = CoordinateAxes;
                }

                // Convert all data to SI units and coordinate system of this 
                // point's axes.
                for (int i = 0; i < m_covarianceData.Count; i++)
                {
                    // Variances scale by the square of the distance factor. For example, with
                    // kilometers, 4 km^2 becomes 4e6 m^2.
                    Matrix3By3Symmetric covariance = factor * m_covarianceData.Values[i] * factor;
                    m_interpolator.CovarianceData.Add(
                        m_covarianceData.Dates[i],
                        new Covariance3By3SizeAndOrientation(covariance));
                }
            }
        }

        /// <summary>
        /// Time, position and velocity covariance format.
        /// </summary>
        public class CovarianceTimePosVel : Covariance
        {
            private DateMotionCollection<Matrix6By6Symmetric> m_covarianceData =
                new DateMotionCollection<Matrix6By6Symmetric>();
            private Covariance3By3SizeAndOrientationInterpolator m_interpolator;
            private DistanceUnit m_distanceUnit;

            /// <summary>
            /// Gets the name of the covariance.
            /// </summary>
            public override string Name
            {
                get
                {
                    return CovarianceTimePosVelName;
                }
            }

            /// <summary>
            /// Gets the times of covariance points.
            /// </summary>
            public override IList<JulianDate> Times
            {
                get
                {
                    return m_covarianceData.Dates;
                }
            }

            /// <summary>
            /// Gets the distance unit used to represent positions of this type of covariance.
            /// </summary>
            public override DistanceUnit DistanceUnit
            {
                get
                {
                    return m_distanceUnit;
                }
                internal set
                {
                    m_distanceUnit = value;
                }
            }

            /// <summary>
            /// Gets or sets the covariance data.
            /// </summary>
            public DateMotionCollection<Matrix6By6Symmetric> CovarianceData
            {
                get
                {
                    return m_covarianceData;
                }
                set
                {
                    m_covarianceData = value;
                }
            }

            /// <summary>
            /// Gets or sets the interpolator used to create a <see cref="PointWithCovariance"/>.
            /// </summary>
            /// <remarks>
            /// THe interpolator's data points will be set to have the position component of this covariance
            /// with a time corresponding to this ephemeris.
            /// </remarks>
            public override Covariance3By3SizeAndOrientationInterpolator Interpolator
            {
                get
                {
                    // if we don't yet have an interpolator, but we do have read ephemeris data...create the interpolator
                    if (m_interpolator == null)
                    {
                        InitializeInterpolator();
                    }

                    return m_interpolator;
                }
                set
                {
                    m_interpolator = value;
                }
            }

            private void InitializeInterpolator()
            {
                double factor = UnitConverter.GetConversionFactorToMeters(DistanceUnit);
                m_interpolator = new Covariance3By3SizeAndOrientationInterpolator(
                    new DateMotionCollection<Covariance3By3SizeAndOrientation, Covariance3By3Derivative>());
                if (CoordinateAxes != null)
                {
                    m_interpolator.DefinedInAxes = CoordinateAxes;
                }

                // Convert all data to SI units and coordinate system of this 
                // point's axes.
                for (int i = 0; i < m_covarianceData.Count; i++)
                {
                    // The whole 6x6 matrix is scaled by the square of the distance factor. The
                    // interpolator then takes its position part, as the remarks describe.
                    Matrix6By6Symmetric covariance = factor * m_covarianceData.Values[i] * factor;
                    m_interpolator.CovarianceData.Add(
                        m_covarianceData.Dates[i],
                        new Covariance3By3SizeAndOrientation(covariance));
                }
            }
        }

        #endregion

        #region Private Fields

        private readonly Dictionary<string, string> m_properties =
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, string> m_unsupportedProperties =
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        private readonly Dictionary<string, string> m_propertiesWithUnsupportedValues =
            new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
        private IList<JulianDate> m_segmentBoundaryTimes = new List<JulianDate>();

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets or sets the version of the file.
        /// </summary>
        public StkEphemerisFileVersion Version { get; set; } = StkEphemerisFileVersion.V90;
        
        /// <summary>
        /// Gets or sets the <see cref="Ephemeris"/> data present in the file.
        /// </summary>
        public Ephemeris Data { get; set; }
        
        /// <summary>
        /// Gets or sets the <see cref="Covariance"/> data present in the file.
        /// </summary>
        public Covariance CovarianceData { get; set; }

        /// <summary>
        /// Gets a list of properties that were explicitly supported by the reader or writer.
        /// </summary>
        /// <remarks>
        /// Note that properties from unsupported sections are not included. Properties may be in this
        /// collection, where their value is null. These properties are those known to the reader/writer, but;
        /// the properties were not present in the ephemeris file. They are in the collection to indicate 
        /// that the default values were used for those properties.
        /// </remarks>
        public Dictionary<string, string> Properties
        {
            get
            {
                return m_properties;
            }
        }

        /// <summary>
        /// Gets a list of property names that were present, but not explicitly supported by the reader or writer.
        /// </summary>
        public Dictionary<string, string> UnsupportedProperties
        {
            get
            {
                return m_unsupportedProperties;
            }
        }

        /// <summary>
        /// Gets a list of properties which were present in the ephemeris file with unrecognized values.
        /// </summary>
        /// <remarks>
        /// On writing, neither these properties nor their values are written to the file as
        /// they are not supported by the reader/writer
        /// </remarks>
        public Dictionary<string, string> PropertiesWithUnsupportedValues
        {
            get
            {
                return m_propertiesWithUnsupportedValues;
            }
        }

        /// <summary>
        /// Gets or sets the segment boundary times for the ephemeris data.
        /// </summary>
        public IList<JulianDate> SegmentBoundaryTimes
        {
            get
            {
                return m_segmentBoundaryTimes;
            }
            set
            {
                m_segmentBoundaryTimes = value;
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Creates a new <see cref="Point"/> from this file's <see cref="Data"/>.
        /// </summary>
        /// <returns>A new <see cref="PointInterpolator"/> or other <see cref="Point"/>.</returns>
        public Point CreatePoint()
        {
            if (Data == null)
            {
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);
            }

            return Data.CreatePoint();
        }

        /// <summary>
        /// Creates a new <see cref="Covariance3By3SizeAndOrientationInterpolator"/> from this file's <see cref="CovarianceData"/>.
        /// </summary>
        /// <returns>A new <see cref="Covariance3By3SizeAndOrientationInterpolator"/>.</returns>
        public Covariance3By3SizeAndOrientationInterpolator CreateCovarianceIntepolator()
        {
            if (CovarianceData == null)
            {
                throw new PropertyInvalidException("CovarianceData", PropertyInvalidException.PropertyCannotBeNull);
            }

            // This returns the covariance's own interpolator, not a copy, and builds it on first
            // use.
            return CovarianceData.Interpolator;
        }

        /// <summary>
        /// Configures the data for the file to represent the <see cref="PointInterpolator"/>'s data.
        /// </summary>
        /// <param name="pointInterpolator">The point interpolator from which the file will be configured.</param>
        public void ConfigureFromPointInterpolator(PointInterpolator pointInterpolator)
        {
            if (pointInterpolator == null)
            {
                throw new ArgumentNullException("pointInterpolator");
            }
            if (pointInterpolator.Interpolator == null)
            {
                throw new PropertyInvalidException("pointInterpolator:Interpolator", PropertyInvalidException.PropertyCannotBeNull);
            }
            var pointData = pointInterpolator.Interpolator.Data;
            if (pointData == null)
            {
                throw new PropertyInvalidException("pointInterpolator:Interpolator.Data", PropertyInvalidException.PropertyCannotBeNull);
            }

            // create the ephemeris correct format
            int order = pointData.Order;
            
            EphemerisTimePos ephemeris;
            if (order == 0)
            {
                ephemeris = new EphemerisTimePos();
            }
            else if (order == 1)
            {
                ephemeris = new EphemerisTimePosVel();
            }
            else // order must be 2 (or higher)
            {
                ephemeris = new EphemerisTimePosVelAcc();
            }

            // set ephemeris properties correctly
            ephemeris.EphemerisData = pointData;
            ephemeris.CoordinateSystem = pointInterpolator.ReferenceFrame;
            // The caller's interpolator object is shared, not copied, so changes to it show up
            // here too.
            ephemeris.Interpolator = pointInterpolator.Interpolator;

            // apply ephemeris to this STK file
            Data = ephemeris;
        }

        /// <summary>
        /// Configures the data for the file to represent the <see cref="Point"/>'s data.
        /// </summary>
        /// <param name="point">The point from which the file will be configured.</param>
        /// <param name="start">The time at which the configured file data begins.</param>
        /// <param name="stop">The time at which the configured file data ends.</param>
        /// <param name="step">The time between points sampled for the file.</param>
        /// <param name="order">The order of the point data (i.e. position = 0, position,velocity = 1, position,velocity,acceleration = 2).</param>
        public void ConfigureFromPoint(Point point, JulianDate start, JulianDate stop, Duration step, int order)
        {
            // Orders above 2 are clamped, because the format holds at most position, velocity and
            // acceleration.
            order = Math.Min(order, 2);
            
            EphemerisTimePos ephemeris;
            if (order == 0)
            {
                ephemeris = new EphemerisTimePos();
            }
            else if (order == 1)
            {
                ephemeris = new EphemerisTimePosVel();
            }
            else // order must be 2
            {
                ephemeris = new EphemerisTimePosVelAcc();
            }

            PointEvaluator evaluator = point.GetEvaluator();

            // try to find a single ReferenceFrame that represents the point, if we can't create a PointInReferenceFrame
            TimeIntervalCollection<ReferenceFrame> frames = evaluator.DefinedInIntervals.Intersect(
                new TimeInterval(start, stop));
            // When the point spans more than one frame over the interval, it is re-expressed in
            // the first interval's frame, so every sampled value is in the single CoordinateSystem
            // written to the file.
            if (frames.Count != 1)
            {
                point = new PointInReferenceFrame(point, frames[0].Data);
                evaluator = point.GetEvaluator();
            }

            ephemeris.CoordinateSystem = frames[0].Data;
            ephemeris.EphemerisData = evaluator.Evaluate(start, stop, step, order, null);

            Data = ephemeris;
        }

        /// <summary>
        /// Configures the interpolation for the <see cref="Data"/> within this ephemeris file.
        /// </summary>
        /// <param name="interpolationAlgorithm">The interpolation algorithm to use. Valid values are
        /// <see cref="LagrangePolynomialApproximation"/>, <see cref="HermitePolynomialApproximation"/>,
        /// <see cref="LinearApproximation"/>, and <see cref="LagrangeOrbitVariationOfParameters"/>.</param>
        /// <param name="interpolationDegree">The degree to be used for interpolation.</param>
        public void ConfigureInterpolation(
            InterpolationAlgorithm interpolationAlgorithm,
            int interpolationDegree)
        {
            if (Data == null)
            {
                throw new PropertyInvalidException("Data", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (!(interpolationAlgorithm is LagrangePolynomialApproximation) &&
                !(interpolationAlgorithm is HermitePolynomialApproximation) &&
                !(interpolationAlgorithm is LinearApproximation) &&
                !(interpolationAlgorithm is LagrangeOrbitVariationOfParameters))
            {
                throw new ArgumentException(ModelsLocalization.InterpolatorNotSupported);
            }

            // create new interpolator if necessary
            if (Data.Interpolator == null)
            {
                Data.Interpolator = new TranslationalMotionInterpolator();
                EphemerisTimePos ephemeris = Data as EphemerisTimePos;
                if (ephemeris != null)
                {
                    Data.Interpolator.Data = ephemeris.EphemerisData;
                }
            }

            // set interpolation algorithms and degree
            Data.Interpolator.InterpolationAlgorithm = interpolationAlgorithm;
            Data.Interpolator.Degree = interpolationDegree;
        }

        /// <summary>
        /// Writes to the given text writer in STK ephemeris file format.
        /// </summary>
        /// <param name="writer">The object which will receive the data.</param>
        public void WriteTo(TextWriter writer)
        {
            StkFileWriter stkFileWriter = new StkFileWriter(writer);
            // The version is written before the Ephemeris block.
            stkFileWriter.WriteFileVersion(StkFileHelper.StkEphemerisFileVersions, Version);

            IStkEphemerisFileDataWriter dataWriter;
            // The writer is chosen by Data.Name, not by type. Each writer then checks the type and
            // throws if Data is not of the matching class.
            if (Data.Name.Equals(EphemerisTimePosName, StringComparison.InvariantCultureIgnoreCase) ||
                Data.Name.Equals(EphemerisTimePosVelName, StringComparison.InvariantCultureIgnoreCase) ||
                Data.Name.Equals(EphemerisTimePosVelAccName, StringComparison.InvariantCultureIgnoreCase))
            {
                dataWriter = new DataWriterCartesian(this);
            }
            else if (Data.Name.Equals(EphemerisLLATimePosName, StringComparison.InvariantCultureIgnoreCase) ||
                Data.Name.Equals(EphemerisLLATimePosVelName, StringComparison.InvariantCultureIgnoreCase))
            {
                dataWriter = new DataWriterCartographic(this);
            }
            else if (Data.Name.Equals(EphemerisLLRTimePosName, StringComparison.InvariantCultureIgnoreCase) ||
                Data.Name.Equals(EphemerisLLRTimePosVelName, StringComparison.InvariantCultureIgnoreCase))
            {
                dataWriter = new DataWriterLongitudeLatitudeRadius(this);
            }
            else
            {
                throw new UnsupportedCaseException(
                    String.Format(CultureInfo.InvariantCulture, ModelsLocalization.EphemerisUnknownFormat, Data.Name));
            }

            // The properties are copied so that values computed by the writer override values kept
            // from reading, without changing the Properties collection itself.
            Dictionary<string, string> allProperties = new Dictionary<string, string>(Properties, StringComparer.InvariantCultureIgnoreCase);
            dataWriter.FillProperties(allProperties);
            stkFileWriter.WriteBeginBlock(EphemerisSectionName);

            foreach (KeyValuePair<string, string> keyValue in allProperties)
            {
                // Null-valued entries stand for keywords whose defaults were used, and they are
                // not written.
                if (keyValue.Value != null)
                {
                    stkFileWriter.WriteTagDataPair(keyValue.Key, keyValue.Value);
                }
            }

            // write out the segment boundary times
            if (SegmentBoundaryTimes != null && SegmentBoundaryTimes.Count > 0)
            {
                stkFileWriter.WriteLine();
                stkFileWriter.WriteBeginBlock(SegmentBoundaryTimesSectionName);
                stkFileWriter.WriteLine();
                for (int i = 0; i < SegmentBoundaryTimes.Count; i++)
                {
                    // Boundaries are written as seconds from the writer's scenario epoch, which is
                    // also the base for every data time. This keeps them consistent with the data
                    // when the file is read back.
                    string timeString = (SegmentBoundaryTimes[i] - dataWriter.ScenarioEpoch).TotalSeconds.ToString(CultureInfo.InvariantCulture);
                    stkFileWriter.WriteTagDataPair(String.Empty, timeString);
                }
                stkFileWriter.WriteLine();
                stkFileWriter.WriteEndBlock(SegmentBoundaryTimesSectionName);
            }

            stkFileWriter.WriteLine();
            // The data block keyword follows all properties. The readers are built at this
            // keyword, so every property they need must already be written above it.
            stkFileWriter.WriteLine(Data.Name);
            stkFileWriter.WriteLine();
            dataWriter.Write(stkFileWriter);
            stkFileWriter.WriteEndBlock(EphemerisSectionName);
        }

        #endregion

        #region Public Static Methods

        /// <summary>
        /// Read from an STK ephemeris (.e) file.
        /// </summary>
        /// <param name="fileName">The name of the file to read from.</param>
        /// <returns>Returns an STK ephemeris file.</returns>
        public static StkEphemerisFile ReadFrom(string fileName)
        {
            return ReadFrom(fileName, null);
        }

        /// <summary>
        /// Read from an STK ephemeris file.
        /// </summary>
        /// <param name="fileName">The name of the file to read from.</param>
        /// <param name="readOptions">The options that control how the file is read.</param>
        /// <returns>Returns an STK ephemeris file.</returns>
        public static StkEphemerisFile ReadFrom(string fileName, StkEphemerisFileOptions readOptions)
        {
            using (StreamReader reader = new StreamReader(fileName))
            {
                return ReadFrom(reader, readOptions);
            }
        }

        /// <summary>
        /// Read from an STK ephemeris file.
        /// </summary>
        /// <param name="reader">The object containing the data to read.</param>
        /// <returns>Returns an STK ephemeris file.</returns>
        public static StkEphemerisFile ReadFrom(TextReader reader)
        {
            return ReadFrom(reader, null);
        }

        /// <summary>
        /// Read from an STK ephemeris file.
        /// </summary>
        /// <param name="reader">The object containing the data to read.</param>
        /// <param name="readOptions">The options that control how the file is read.</param>
        /// <returns>Returns an STK ephemeris file.</returns>
        public static StkEphemerisFile ReadFrom(TextReader reader, StkEphemerisFileOptions readOptions)
        {
            if (readOptions == null)
            {
                readOptions = new StkEphemerisFileOptions();
            }

            // create new ephemeris file and apply version property if its there
            StkEphemerisFile ephemerisFile = new StkEphemerisFile();
            RawPropertyData propertyData = new RawPropertyData();
            StkFileReader stkFileReader = new StkFileReader(reader);

            // add ephemeris block reader to process block
            StkFileReader ephemerisReader = stkFileReader.AddBlockReader(EphemerisSectionName);
            StkFileReader segmentBoundaryTimesReader = ephemerisReader.AddBlockReader(SegmentBoundaryTimesSectionName);
            // This handler runs for any keyword the ephemeris block does not know. The raw value
            // is recorded in Properties and also passed through the unsupported-property policy,
            // which may throw.
            ephemerisReader.LineNotRecognized += (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                ephemerisFile.UnsupportedProperty(readOptions, tdp, ModelsLocalization.UnsupportedProperty);
                // A keyword with no value is taken to be an unknown data block header. Its numeric
                // lines are skipped so they are not read as keywords. The first line that is not
                // data is unread so parsing resumes there.
                if (String.IsNullOrEmpty(tdp.Data))
                {
                    // if it's an Ephemeris data block that isn't supported, we need to read in all the data so we can move forward
                    string data = new DataReaderIgnore().Read(reader);
                    ephemerisReader.Unread(data);
                }
            };

            stkFileReader.AddPropertyHandler(StkFileHelper.VersionPrefix, (line, tdp) =>
            {
                // An unrecognized version tag becomes Unknown instead of failing the read.
                ephemerisFile.Version = StkFileReader.GetFileVersion(StkFileHelper.StkEphemerisFileVersions, tdp.Tag, StkEphemerisFileVersion.Unknown);
            });

            ephemerisReader.AddPropertyHandler(NumberOfEphemerisPointsProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                // Every known keyword records its raw text in Properties before parsing, so the
                // text is kept even when the value turns out to be unsupported and the parsed
                // field is left null.
                propertyData.NumberOfEphemerisPoints = ReadInteger(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(NumberOfCovariancePointsProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.NumberOfCovariancePoints = ReadInteger(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(ScenarioEpochProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.ScenarioEpoch = ReadDate(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(CoordinateSystemEpochProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.CoordinateSystemEpoch = ReadDate(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(CoordinateSystemProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.CoordinateSystem = tdp.Data;
            });

            ephemerisReader.AddPropertyHandler(DistanceUnitProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.DistanceUnit = ReadDistanceUnit(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(CentralBodyProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.CentralBody = ReadCentralBody(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(InterpolationMethodProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.InterpolationMethod = ReadInterpolationMethod(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(InterpolationOrderProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.InterpolationOrder = ReadInteger(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(InterpolationSamplesM1Property, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.InterpolationSamplesM1 = ReadInteger(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(BlockingFactorProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.BlockingFactor = ReadInteger(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(TimeFormatProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.TimeFormat = ReadTimeFormat(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(CovarianceFormatProperty, (line, tdp) =>
            {
                ephemerisFile.Properties[tdp.Tag] = tdp.Data;
                propertyData.CovarianceFormat = ReadCovarianceFormat(ephemerisFile, readOptions, tdp);
            });

            ephemerisReader.AddPropertyHandler(EphemerisTimePosName, (line, tdp) =>
            {
                // The data reader reads straight from the underlying TextReader, not through the
                // block reader. It returns the line that ended the block, which is pushed back so
                // the block reader sees the next keyword or END.
                string leftover = new DataReaderCartesian(ephemerisFile, readOptions, propertyData, 0).Read(reader);
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(EphemerisTimePosVelName, (line, tdp) =>
            {
                string leftover = new DataReaderCartesian(ephemerisFile, readOptions, propertyData, 1).Read(reader);
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(EphemerisTimePosVelAccName, (line, tdp) =>
            {
                string leftover = new DataReaderCartesian(ephemerisFile, readOptions, propertyData, 2).Read(reader);
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(EphemerisLLATimePosName, (line, tdp) =>
            {
                string leftover = new DataReaderCartographic(ephemerisFile, readOptions, propertyData, 0).Read(reader);
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(EphemerisLLATimePosVelName, (line, tdp) =>
            {
                string leftover = new DataReaderCartographic(ephemerisFile, readOptions, propertyData, 1).Read(reader);
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(EphemerisLLRTimePosName, (line, tdp) =>
            {
                string leftover = new DataReaderLongitudeLatitudeRadius(ephemerisFile, readOptions, propertyData, 0).Read(reader);
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(EphemerisLLRTimePosVelName, (line, tdp) =>
            {
                string leftover = new DataReaderLongitudeLatitudeRadius(ephemerisFile, readOptions, propertyData, 1).Read(reader);
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(CovarianceTimePosName, (line, tdp) =>
            {
                string leftover;
                // DoNotReadCovariance skips the covariance values entirely, and CovarianceData stays null.
                if (readOptions.CovarianceOptions == CovarianceReadOptions.DoNotReadCovariance)
                {
                    leftover = new DataReaderIgnore().Read(reader);
                }
                else
                {
                    leftover = new DataReaderCovarianceTimePos(ephemerisFile, readOptions, propertyData).Read(reader);
                }
                ephemerisReader.Unread(leftover);
            });

            ephemerisReader.AddPropertyHandler(CovarianceTimePosVelName, (line, tdp) =>
            {
                string leftover;
                if (readOptions.CovarianceOptions == CovarianceReadOptions.DoNotReadCovariance)
                {
                    leftover = new DataReaderIgnore().Read(reader);
                }
                else if (readOptions.CovarianceOptions == CovarianceReadOptions.ReadOnlyPositionCovariance)
                {
                    leftover = new DataReaderCovarianceTimePosVel(ephemerisFile, readOptions, propertyData, true).Read(reader);
                }
                else
                {
                    leftover = new DataReaderCovarianceTimePosVel(ephemerisFile, readOptions, propertyData, false).Read(reader);
                }
                ephemerisReader.Unread(leftover);
            });

            // read epochSeconds values from SegmentBoundaryTimes which, in this case, do not have tags
            segmentBoundaryTimesReader.LineNotRecognized += (line, tdp) =>
            {
                // SegmentBoundaryTimes lines have no tag. Each non-empty line is a count of
                // seconds from the scenario epoch.
                if (line.Length > 0)
                {
                    double seconds;
                    if (!double.TryParse(line, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out seconds))
                    {
                        throw new InvalidDataException(ModelsLocalization.StkEphemerisInvalidFormat);
                    }

                    // The boundary block must come after ScenarioEpoch in the file. Boundaries
                    // cannot be placed without it, and unlike the data readers this handler does
                    // not fall back to the option epoch.
                    if (!propertyData.ScenarioEpoch.HasValue)
                    {
                        throw new InvalidDataException(ModelsLocalization.ScenarioEpochNotFoundBeforeEpochSeconds);
                    }

                    JulianDate time = propertyData.ScenarioEpoch.Value.AddSeconds(seconds);
                    // Duplicates are dropped, so a boundary that appears both here and as a
                    // repeated data time is stored once.
                    if (!ephemerisFile.SegmentBoundaryTimes.Contains(time))
                    {
                        ephemerisFile.SegmentBoundaryTimes.Add(time);
                    }
                }
            };

            stkFileReader.Read();

            // the segment boundary times were read in without tags, so we don't know
            // for sure that they are in order.  Sort them.
            List<JulianDate> timesList = (List<JulianDate>)ephemerisFile.SegmentBoundaryTimes;
            // Sorting is needed because boundaries arrive from two sources, this block and
            // repeated data times, in whatever order the file lists them.
            timesList.Sort();

            return ephemerisFile;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Handle an unsupported property found while reading.  Find out whether we want
        /// to re-throw the exception or simply add it to the unsupported properties.
        /// </summary>
        /// <param name="readOptions">options specifying how to perform the read</param>
        /// <param name="tdp">the tag/data pair containing the unsupported property</param>
        /// <param name="message">the message to use for the exception that may be thrown</param>
        private void UnsupportedProperty(StkEphemerisFileOptions readOptions, StkTagDataPair tdp, string message)
        {
            // The unknown keyword is recorded only when such keywords are tolerated. Otherwise the
            // read stops here.
            if (!readOptions.IgnoreUnsupportedProperties)
            {
                throw new InvalidDataException(String.Format(message, tdp.Tag));
            }
            UnsupportedProperties[tdp.Tag] = tdp.Data;
        }

        /// <summary>
        /// When we find a supported property with an unsupported value, either throw an
        /// exception or simply add it to an unsupported list
        /// </summary>
        /// <param name="readOptions">options specifying how to perform the read</param>
        /// <param name="tdp">the tag/data pair containing the unsupported property or its value</param>
        /// <param name="message">the message to use for the exception that may be thrown</param>
        private void UnsupportedPropertyValue(StkEphemerisFileOptions readOptions, StkTagDataPair tdp, string message)
        {
            UnsupportedPropertyValue(readOptions, tdp.Tag, tdp.Data, message);
        }

        /// <summary>
        /// When we find a supported property with an unsupported value, either throw an
        /// exception or simply add it to an unsupported list
        /// </summary>
        /// <param name="readOptions">options specifying how to perform the read</param>
        /// <param name="propertyName">the name of the property</param>
        /// <param name="propertyValue">the value of the property</param>
        /// <param name="message">the message to use for the exception that may be thrown</param>
        private void UnsupportedPropertyValue(StkEphemerisFileOptions readOptions, string propertyName, string propertyValue, string message)
        {
            // When tolerated, the raw text is kept so the caller can see what was dropped, and the
            // parsed field stays null.
            if (!readOptions.IgnorePropertiesWithUnsupportedValues)
            {
                throw new InvalidDataException(String.Format(message, propertyName, propertyValue));
            }
            PropertiesWithUnsupportedValues[propertyName] = propertyValue;
        }

        /// <summary>
        /// If parsing fails, null is returned only when the options allow unsupported values.
        /// Otherwise UnsupportedPropertyValue throws first.
        /// </summary>
        private static int? ReadInteger(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            int value;
            if (!Int32.TryParse(tdp.Data, out value))
            {
                ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnableToParseInteger);
                return null;
            }
            return value;
        }

        private static JulianDate? ReadDate(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            GregorianDate date;
            if (!GregorianDate.TryParse(tdp.Data, out date))
            {
                ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnableToParseDate);
                return null;
            }

            // Parsed dates are moved to TAI, so all times built from the epoch share one time
            // standard.
            return new JulianDate(date).ToTimeStandard(TimeStandard.InternationalAtomicTime);
        }

        private static DistanceUnit? ReadDistanceUnit(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            DistanceUnit? value = UnitConverter.GetUnitFromName(tdp.Data);
            if (!value.HasValue)
            {
                ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedStkUnit);
            }
            return value;
        }

        private static CentralBody ReadCentralBody(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            CentralBody value = StkFileHelper.StkNameToCentralBody(tdp.Data);
            if (value == null)
            {
                ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedCentralBody);
            }
            return value;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "All callers check for null")]
        private static InterpolationAlgorithm ReadInterpolationMethod(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            string data = tdp.Data.Trim();
            InterpolationAlgorithm value = null;
            // Both Hermite and Hermitian map to the same algorithm. LagrangeVOP is matched by
            // prefix because its gravitational parameter follows on the same line.
            if (data.Equals(LagrangeName, StringComparison.InvariantCultureIgnoreCase))
            {
                value = new LagrangePolynomialApproximation();
            }
            else if (data.Equals(HermiteName, StringComparison.InvariantCultureIgnoreCase))
            {
                value = new HermitePolynomialApproximation();
            }
            else if (data.Equals(HermitianName, StringComparison.InvariantCultureIgnoreCase))
            {
                value = new HermitePolynomialApproximation();
            }
            else if (data.StartsWith(LagrangeVopName, StringComparison.InvariantCultureIgnoreCase))
            {
                value = ReadVopInterpolationMethod(ephemerisFile, readOptions, tdp);
            }
            else
            {
                ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedInterpolationMethod);
            }
            return value;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "All callers check for null")]
        private static InterpolationAlgorithm ReadVopInterpolationMethod(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            // Everything after the name is parsed as the parameter, with surrounding whitespace
            // allowed by NumberStyles.Float. If parsing fails and the options allow it, TryParse
            // has left the value at 0, and an algorithm is still built with that value.
            string parameterPart = tdp.Data.Substring(LagrangeVopName.Length);
            double muKilometers;
            if (!double.TryParse(
                parameterPart,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out muKilometers))
            {
                ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedInterpolationMethod);
            }
            return new LagrangeOrbitVariationOfParameters(muKilometers);
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "All callers check for null")]
        private static StkTimeFormat? ReadTimeFormat(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            string data = tdp.Data.Trim();
            // EpSec is the only accepted time format. Any other value goes to the
            // unsupported-value policy.
            if (data.Equals("EpSec", StringComparison.InvariantCultureIgnoreCase))
            {
                return StkTimeFormat.EpSec;
            }

            ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedTimeFormat);
            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0",
            Justification = "All callers check for null")]
        private static StkCovarianceFormat? ReadCovarianceFormat(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, StkTagDataPair tdp)
        {
            string data = tdp.Data.Trim();
            // Both the full names and the two-letter short forms are accepted, in any letter case.
            if (data.Equals(UpperTriangularName, StringComparison.InvariantCultureIgnoreCase))
            {
                return StkCovarianceFormat.UpperTriangular;
            }
            else if (data.Equals("UT", StringComparison.InvariantCultureIgnoreCase))
            {
                return StkCovarianceFormat.UpperTriangular;
            }
            else if (data.Equals(LowerTriangularName, StringComparison.InvariantCultureIgnoreCase))
            {
                return StkCovarianceFormat.LowerTriangular;
            }
            else if (data.Equals("LT", StringComparison.InvariantCultureIgnoreCase))
            {
                return StkCovarianceFormat.LowerTriangular;
            }

            ephemerisFile.UnsupportedPropertyValue(readOptions, tdp, ModelsLocalization.UnsupportedCovarianceFormat);
            return null;
        }

        private static void SetFixedEpoch(ReferenceFrame frame, JulianDate epoch)
        {
            // Only axes fixed at a date take the CoordinateSystemEpoch. For any other axes the
            // epoch is silently ignored.
            if (frame != null)
            {
                AxesFixedAtJulianDate axesFixedAtJulianDate = frame.Axes as AxesFixedAtJulianDate;
                if (axesFixedAtJulianDate != null)
                {
                    axesFixedAtJulianDate.FixedAt = epoch;
                }
            }
        }

        #endregion

        #region DataReader Nested Class

        private abstract class DataReader
        {
            private readonly StkEphemerisFile m_ephemerisFile;
            private readonly StkEphemerisFileOptions m_readOptions;

            private readonly RawPropertyData m_propertyData;

            private readonly DistanceUnit m_distanceUnit;

            protected abstract Boolean Read(String line);

            protected DataReader()
            {
            }

            protected DataReader(StkEphemerisFile ephemerisFile, StkEphemerisFileOptions readOptions, RawPropertyData propertyData)
            {
                m_ephemerisFile = ephemerisFile;
                m_readOptions = readOptions;
                m_propertyData = propertyData;

                // With OverrideScenarioEpoch set, the option's epoch replaces any epoch read from
                // the file, even one that was parsed successfully. A null option value is then an
                // error.
                if (readOptions.OverrideScenarioEpoch)
                {
                    propertyData.ScenarioEpoch = readOptions.ScenarioEpoch;

                    // We don't know a default scenario epoch. So complain if we
                    // don't know one at this point.
                    if (!propertyData.ScenarioEpoch.HasValue)
                    {
                        throw new InvalidDataException(ModelsLocalization.ScenarioEpochNotSpecified);
                    }
                }
                else if (!propertyData.ScenarioEpoch.HasValue)
                {
                    propertyData.ScenarioEpoch = readOptions.ScenarioEpoch;

                    // We don't know a default scenario epoch. So complain if we
                    // don't know one at this point.
                    if (!propertyData.ScenarioEpoch.HasValue)
                    {
                        throw new InvalidDataException(ModelsLocalization.ScenarioEpochNotInFile);
                    }
                }

                // The enum default is not relied on. A missing or unparsable DistanceUnit
                // explicitly means meters.
                m_distanceUnit = propertyData.DistanceUnit ?? DistanceUnit.Meters;
            }

            public StkEphemerisFile EphemerisFile
            {
                get
                {
                    return m_ephemerisFile;
                }
            }

            public StkEphemerisFileOptions ReadOptions
            {
                get
                {
                    return m_readOptions;
                }
            }

            public RawPropertyData PropertyData
            {
                get
                {
                    return m_propertyData;
                }
            }

            public DistanceUnit DistanceUnit
            {
                get
                {
                    return m_distanceUnit;
                }
            }

            /// <summary>
            /// Read the text reader as an ephemeris data block.
            /// </summary>
            /// <param name="reader">The object to read from.</param>
            /// <returns>The unused portion of the stream.</returns>
            public String Read(TextReader reader)
            {
                // Lines are trimmed before parsing, so leading tabs on continuation lines do not
                // matter.
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (!Read(line))
                    {
                        // If the reader quits trying to read, hand back the unreadable portion of the stream to
                        // enable the reader to continue with it.
                        return line;
                    }
                }
                // Null means the whole rest of the stream was consumed as data, so there is
                // nothing to unread.
                return null;
            }

            [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Double.Parse",
                Justification = "The strings are established doubles and are never localized")]
            protected double ReadDouble(String s)
            {
                double value;
                if (!double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    throw new InvalidDataException(String.Format(ModelsLocalization.UnableToParseDouble, s));
                }
                return value;
            }

            protected static readonly char[] s_dataSeparators = { ' ', '\t' };
        }

        private abstract class DataReaderEphemeris : DataReader
        {
            private readonly int m_numberOfValuesPerDataPoint;
            private readonly double[] m_readBuffer;
            private int m_pointsRead;
            private JulianDate m_lastDate;

            protected DataReaderEphemeris(
                StkEphemerisFile ephemerisFile,
                StkEphemerisFileOptions readOptions,
                RawPropertyData propertyData,
                int numberOfValuesPerDataPoint)
                : base(ephemerisFile, readOptions, propertyData)
            {
                m_numberOfValuesPerDataPoint = numberOfValuesPerDataPoint;

                // Get information about reference frame
                if (propertyData.CentralBody == null)
                {
                    // Earth is the central body when the file names none. The frame lookup below
                    // depends on this choice.
                    propertyData.CentralBody = CentralBodiesFacet.GetFromContext().Earth;
                }

                if (propertyData.CoordinateSystem == null)
                {
                    // The default name uses the case shown here, not the case of a value read from
                    // the file.
                    propertyData.CoordinateSystem = "Fixed"; // It is "fixed" not "Fixed" in Stk for this default value
                }

                CoordinateSystem = StkFileHelper.StkNameToReferenceFrame(
                    propertyData.CentralBody, propertyData.CoordinateSystem);
                // Could not find the reference frame. Emit a warning and set the frame to
                // the fixed frame of the Central Body.
                if (CoordinateSystem == null)
                {
                    ephemerisFile.UnsupportedPropertyValue(
                        readOptions, CoordinateSystemProperty, propertyData.CoordinateSystem, ModelsLocalization.UnsupportedCoordinateSystem);
                    CoordinateSystem = propertyData.CentralBody.FixedFrame;
                }

                // The frame epoch is applied after the frame is resolved, because it changes the
                // frame's axes, which are shared.
                if (propertyData.CoordinateSystemEpoch.HasValue)
                {
                    SetFixedEpoch(CoordinateSystem, propertyData.CoordinateSystemEpoch.Value);
                }

                // Get information about interpolator
                if (propertyData.InterpolationMethod == null)
                {
                    propertyData.InterpolationMethod = new LagrangePolynomialApproximation();
                }

                // NOTE: Stk always provides InterpolationSamplesM1. In addition, it uses
                // InterpolationOrder as the interpolation degree. However, this isn't always
                // exactly the order they intend as can be seen by their default ordering.
                // When Hermite is the default method and order is 5, they may also write your
                // the interpolationSamps as 7. While this could be taken literally, what they really
                // mean is that the degree of interpolation is 5 - symmetric about a central
                // data element (i.e. 2n+1).
                int interpolationDegree = propertyData.InterpolationSamplesM1 ?? propertyData.InterpolationOrder ?? 5;
                InterpolationDegree = interpolationDegree;
                if (propertyData.InterpolationMethod is HermitePolynomialApproximation)
                {
                    InterpolationDegree = 2 * interpolationDegree + 1;
                }

                m_readBuffer = new double[m_numberOfValuesPerDataPoint];
            }

            public ReferenceFrame CoordinateSystem { get; private set; }

            public int InterpolationDegree { get; private set; }

            protected override Boolean Read(String line)
            {
                string[] values = line.Split(s_dataSeparators, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 0)
                {
                    return true;
                }

                // If the first value isn't a double, we are in the special end case, check the number of data durrently read
                // against the specified end case.
                double timePos;
                // A first token that is not a number ends this data block, typically at the next
                // keyword or an END line. Before returning, the count of points read is checked
                // against NumberOfEphemerisPoints, when the file gave that value.
                if (!double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out timePos))
                {
                    if (PropertyData.NumberOfEphemerisPoints != null && m_pointsRead != PropertyData.NumberOfEphemerisPoints.Value)
                    {
                        EphemerisFile.UnsupportedPropertyValue(
                            ReadOptions,
                            NumberOfEphemerisPointsProperty,
                            PropertyData.NumberOfEphemerisPoints.ToString(),
                            string.Format(
                                CultureInfo.CurrentCulture,
                                ModelsLocalization.IncorrectNumberOfEphemerisPoints,
                                "{0}", // This is a format string placeholder, not an argument to format
                                "{1}", // This is a format string placeholder, not an argument to format
                                m_pointsRead));
                    }
                    // Returning false hands the current line back to the caller, which unreads it
                    // so the block reader can process it as a keyword.
                    return false;
                }

                // Each line must hold the time plus 3 values per order. For example, order 2
                // (position, velocity, acceleration) needs 1 + 9 = 10 tokens.
                if (values.Length != m_numberOfValuesPerDataPoint + 1)
                {
                    string error = String.Format(
                        ModelsLocalization.WrongNumberOfElementsInDataBlock,
                        EphemerisFile.Data.Name, values.Length,
                        m_numberOfValuesPerDataPoint + 1);
                    throw new InvalidDataException(error);
                }

                // This is valid data, proceed to parsing and storing
                JulianDate date = PropertyData.ScenarioEpoch.Value.AddSeconds(timePos);
                for (int i = 1; i < values.Length; i++)
                {
                    // The buffer is reused for every line. AddNewDataPoint must therefore copy the
                    // values out and not keep the array.
                    m_readBuffer[i - 1] = ReadDouble(values[i]);
                }

                IList<JulianDate> segmentBoundaryTimeList;

                // A time that repeats the previous point's time marks a segment boundary. Both
                // points are kept, and the time is added once to SegmentBoundaryTimes. Because
                // that list is shared with the interpolator built in the reader's constructor, the
                // interpolator sees these boundaries too.
                if (date == m_lastDate)
                {
                    segmentBoundaryTimeList = EphemerisFile.SegmentBoundaryTimes;
                    if (!segmentBoundaryTimeList.Contains(date))
                    {
                        segmentBoundaryTimeList.Add(date);
                    }
                }

                AddNewDataPoint(date, m_readBuffer);
                m_lastDate = date;
                m_pointsRead++;

                return true;
            }

            protected abstract void AddNewDataPoint(JulianDate date, double[] values);
        }

        private class DataReaderCartesian : DataReaderEphemeris
        {
            private readonly EphemerisTimePos m_pos;

            public DataReaderCartesian(
                StkEphemerisFile ephemerisFile,
                StkEphemerisFileOptions readOptions,
                RawPropertyData propertyData,
                int order)
                : base(ephemerisFile, readOptions, propertyData, (order + 1) * 3)
            {
                if (order == 0)
                {
                    ephemerisFile.Data = m_pos = new EphemerisTimePos();
                }
                else if (order == 1)
                {
                    ephemerisFile.Data = m_pos = new EphemerisTimePosVel();
                }
                else if (order > 1)
                {
                    ephemerisFile.Data = m_pos = new EphemerisTimePosVelAcc();
                }
                ephemerisFile.Data.DistanceUnit = DistanceUnit;
                m_pos.Interpolator = new TranslationalMotionInterpolator()
                                    {
                                        InterpolationAlgorithm = propertyData.InterpolationMethod,
                                        Degree = InterpolationDegree,
                                        SegmentBoundaryTimes = ephemerisFile.SegmentBoundaryTimes
                                    };
                m_pos.CoordinateSystem = CoordinateSystem;
            }

            protected override void AddNewDataPoint(JulianDate date, double[] values)
            {
                if (values.Length == 3)
                {
                    m_pos.EphemerisData.Add(date, new Cartesian(values, 0));
                }
                else if (values.Length == 6)
                {
                    m_pos.EphemerisData.Add(date, new Cartesian(values, 0), new Cartesian(values, 3));
                }
                else
                {
                    m_pos.EphemerisData.Add(date, new Cartesian(values, 0), new Cartesian(values, 3), new Cartesian(values, 6));
                }
            }
        }

        private class DataReaderCartographic : DataReaderEphemeris
        {
            private readonly EphemerisLLATimePos m_pos;

            public DataReaderCartographic(
                StkEphemerisFile ephemerisFile,
                StkEphemerisFileOptions readOptions,
                RawPropertyData propertyData,
                int order)
                : base(ephemerisFile, readOptions, propertyData, (order + 1) * 3)
            {
                if (order == 0)
                {
                    ephemerisFile.Data = m_pos = new EphemerisLLATimePos();
                }
                else if (order > 0)
                {
                    ephemerisFile.Data = m_pos = new EphemerisLLATimePosVel();
                }
                ephemerisFile.Data.DistanceUnit = DistanceUnit;
                m_pos.Interpolator = new TranslationalMotionInterpolator()
                                    {
                                        InterpolationAlgorithm = propertyData.InterpolationMethod,
                                        Degree = InterpolationDegree,
                                        SegmentBoundaryTimes = ephemerisFile.SegmentBoundaryTimes
                                    };
                m_pos.CentralBody = propertyData.CentralBody;
            }

            protected override void AddNewDataPoint(JulianDate date, double[] values)
            {
                // The file gives latitude before longitude, while Cartographic takes longitude
                // first, so indices 0 and 1 are swapped here. Values stay in degrees and in the
                // file's distance unit until the Interpolator getter converts them.
                Cartographic position = new Cartographic(values[1], values[0], values[2]);

                if (values.Length == 3)
                {
                    m_pos.EphemerisData.Add(date, position);
                }
                else
                {
                    Cartographic velocity = new Cartographic(values[4], values[3], values[5]);
                    if (values.Length == 6)
                    {
                        m_pos.EphemerisData.Add(date, position, velocity);
                    }
                    else
                    {
                        // Acceleration columns are stored when present, but the LLA Interpolator
                        // getter converts only position and velocity.
                        Cartographic acceleration = new Cartographic(values[7], values[6], values[8]);
                        m_pos.EphemerisData.Add(date, position, velocity, acceleration);
                    }
                }
            }
        }

        private class DataReaderLongitudeLatitudeRadius : DataReaderEphemeris
        {
            private readonly EphemerisLLRTimePos m_pos;

            public DataReaderLongitudeLatitudeRadius(
                StkEphemerisFile ephemerisFile,
                StkEphemerisFileOptions readOptions,
                RawPropertyData propertyData,
                int order)
                : base(ephemerisFile, readOptions, propertyData, (order + 1) * 3)
            {
                if (order == 0)
                {
                    ephemerisFile.Data = m_pos = new EphemerisLLRTimePos();
                }
                else if (order > 0)
                {
                    ephemerisFile.Data = m_pos = new EphemerisLLRTimePosVel();
                }
                ephemerisFile.Data.DistanceUnit = DistanceUnit;
                m_pos.Interpolator = new TranslationalMotionInterpolator()
                                    {
                                        InterpolationAlgorithm = propertyData.InterpolationMethod,
                                        Degree = InterpolationDegree,
                                        SegmentBoundaryTimes = ephemerisFile.SegmentBoundaryTimes
                                    };
                m_pos.CentralBody = propertyData.CentralBody;
            }

            protected override void AddNewDataPoint(JulianDate date, double[] values)
            {
                // As with LLA, the file order is latitude then longitude, and the constructor
                // takes longitude first.
                LongitudeLatitudeRadius position = new LongitudeLatitudeRadius(values[1], values[0], values[2]);

                if (values.Length == 3)
                {
                    m_pos.EphemerisData.Add(date, position);
                }
                else
                {
                    LongitudeLatitudeRadius velocity = new LongitudeLatitudeRadius(values[4], values[3], values[5]);
                    m_pos.EphemerisData.Add(date, position, velocity);
                }
            }
        }

        private class DataReaderCovarianceTimePos : DataReader
        {
            private readonly StkEphemerisFile m_ephemerisFile;
            private readonly StkEphemerisFileOptions m_readOptions;
            private readonly RawPropertyData m_propertyData;
            private readonly CovarianceTimePos m_cov;

            // This wrapper avoids the need to check the covariance format on every read by assigning
            // the desired approach once.
            private readonly FromUpperOrLower m_buildMatrix;
            private delegate Matrix3By3Symmetric FromUpperOrLower(
               double m1, double m2, double m3, double m4, double m5, double m6);

            private int m_pointsRead;

            public DataReaderCovarianceTimePos(
                StkEphemerisFile ephemerisFile,
                StkEphemerisFileOptions readOptions,
                RawPropertyData propertyData)
                : base(ephemerisFile, readOptions, propertyData)
            {
                m_ephemerisFile = ephemerisFile;
                m_readOptions = readOptions;
                m_propertyData = propertyData;

                // CovarianceTimePos defaults to upper-triangular, while CovarianceTimePosVel
                // defaults to lower-triangular. The format is chosen once here, not checked on
                // every line.
                if (!propertyData.CovarianceFormat.HasValue)
                {
                    propertyData.CovarianceFormat = StkCovarianceFormat.UpperTriangular;
                }

                if (propertyData.CovarianceFormat.Value == StkCovarianceFormat.UpperTriangular)
                {
                    m_buildMatrix = FromUpper;
                    
                }
                else
                {
                    m_buildMatrix = FromLower;
                }

                ephemerisFile.CovarianceData = m_cov = new CovarianceTimePos();
                m_cov.DistanceUnit = propertyData.DistanceUnit ?? DistanceUnit.Meters;
                // The frame name is resolved again here, with the fallback to the central body's
                // fixed frame used by the ephemeris readers, which reported an unknown name.
                m_cov.CoordinateAxes = (StkFileHelper.StkNameToReferenceFrame(propertyData.CentralBody, propertyData.CoordinateSystem) ?? propertyData.CentralBody.FixedFrame).Axes;
            }

            protected override Boolean Read(String line)
            {
                string[] values = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 0)
                {
                    return true;
                }

                // If the first value isn't a double, we are in the special end case, check the number of data durrently read
                // against the specified end case.
                double timePos;
                if (!double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out timePos))
                {
                    // NumberOfCovariancePoints is checked first. NumberOfEphemerisPoints is
                    // compared only when the file gives no covariance count.
                    if (m_propertyData.NumberOfCovariancePoints != null)
                    {
                        if (m_pointsRead != m_propertyData.NumberOfCovariancePoints.Value)
                        {
                            m_ephemerisFile.UnsupportedPropertyValue(
                                m_readOptions,
                                NumberOfCovariancePointsProperty,
                                m_propertyData.NumberOfCovariancePoints.ToString(),
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    ModelsLocalization.IncorrectNumberOfCovariancePoints,
                                    "{0}", // This is a format string placeholder, not an argument to format
                                    "{1}", // This is a format string placeholder, not an argument to format
                                    m_pointsRead));
                        }
                    }
                    else if (m_propertyData.NumberOfEphemerisPoints != null && m_pointsRead != m_propertyData.NumberOfEphemerisPoints.Value)
                    {
                        m_ephemerisFile.UnsupportedPropertyValue(
                            m_readOptions,
                            NumberOfEphemerisPointsProperty,
                            m_propertyData.NumberOfEphemerisPoints.ToString(),
                            string.Format(
                                CultureInfo.CurrentCulture,
                                ModelsLocalization.IncorrectNumberOfCovariancePoints,
                                "{0}", // This is a format string placeholder, not an argument to format
                                "{1}", // This is a format string placeholder, not an argument to format
                                m_pointsRead));
                    }
                    return false;
                }

                // A 3x3 record must fit on one line: the time plus six triangle values.
                if (values.Length != 7)
                {
                    string error = String.Format(
                        ModelsLocalization.WrongNumberOfElementsInDataBlock,
                        m_ephemerisFile.CovarianceData.Name,
                        values.Length,
                        7);
                    throw new InvalidDataException(error);
                }

                // Valid data so far - parse and store the value.
                Matrix3By3Symmetric covariance = m_buildMatrix(
                    ReadDouble(values[1]), ReadDouble(values[2]), ReadDouble(values[3]),
                    ReadDouble(values[4]), ReadDouble(values[5]), ReadDouble(values[6]));

                JulianDate date = PropertyData.ScenarioEpoch.Value.AddSeconds(timePos);
                m_cov.CovarianceData.Add(date, covariance);
                m_pointsRead++;

                return true;

            }

            private static Matrix3By3Symmetric FromUpper(
                double m11, double m12, double m13, double m22, double m23, double m33)
            {
                return Matrix3By3Symmetric.FromUpperTriangular(m11, m12, m13, m22, m23, m33);
            }

            private static Matrix3By3Symmetric FromLower(
                double m11, double m21, double m22, double m31, double m32, double m33)
            {
                return Matrix3By3Symmetric.FromLowerTriangular(m11, m21, m22, m31, m32, m33);
            }
        }

        private class DataReaderCovarianceTimePosVel : DataReader
        {
            /// <summary>
            /// One record is the time plus the 21 values of the lower or upper triangle of a 6x6
            /// symmetric matrix. That triangle holds 6+5+4+3+2+1 = 21 values, so a record is 1 + 21
            /// = 22 numbers. A record may be spread over several lines.
            /// </summary>
            private const int covarianceTimePosVelArraySize = 22;

            private readonly StkEphemerisFile m_ephemerisFile;
            private readonly StkEphemerisFileOptions m_readOptions;
            private readonly RawPropertyData m_propertyData;
            private readonly List<double> m_doubles;
            private readonly CovarianceTimePosVel m_covPosVel;
            private readonly CovarianceTimePos m_covPos;
            private readonly bool m_buildOnlyTimePos;

            // These wrappers avoid the need to check the covariance format on every read by assigning
            // the desired approach once.
            private readonly PosVelFromUpperOrLower m_buildMatrixPosVel;
            private readonly PosFromUpperOrLower m_buildMatrixPos;
            private delegate Matrix3By3Symmetric PosFromUpperOrLower(
               List<double> doubles);
            private delegate Matrix6By6Symmetric PosVelFromUpperOrLower(
               List<double> doubles);

            private int m_pointsRead;

            public DataReaderCovarianceTimePosVel(
                StkEphemerisFile ephemerisFile,
                StkEphemerisFileOptions readOptions,
                RawPropertyData propertyData,
                bool buildOnlyTimePos)
                : base(ephemerisFile, readOptions, propertyData)
            {
                m_ephemerisFile = ephemerisFile;
                m_readOptions = readOptions;
                m_propertyData = propertyData;

                if (!propertyData.CovarianceFormat.HasValue)
                {
                    // A missing CovarianceFormat means lower-triangular for 6x6 records.
                    propertyData.CovarianceFormat = StkCovarianceFormat.LowerTriangular;
                }

                if (propertyData.CovarianceFormat.Value == StkCovarianceFormat.UpperTriangular)
                {
                    m_buildMatrixPosVel = PosVelFromUpper;
                    m_buildMatrixPos = PosFromUpper;
                }
                else
                {
                    m_buildMatrixPosVel = PosVelFromLower;
                    m_buildMatrixPos = PosFromLower;
                }

                m_buildOnlyTimePos = buildOnlyTimePos;
                if (m_buildOnlyTimePos)
                {
                    ephemerisFile.CovarianceData = m_covPos = new CovarianceTimePos();
                    m_covPos.CoordinateAxes = (StkFileHelper.StkNameToReferenceFrame(propertyData.CentralBody, propertyData.CoordinateSystem) ?? propertyData.CentralBody.FixedFrame).Axes;
                }
                else
                {
                    ephemerisFile.CovarianceData = m_covPosVel = new CovarianceTimePosVel();
                    m_covPosVel.CoordinateAxes = (StkFileHelper.StkNameToReferenceFrame(propertyData.CentralBody, propertyData.CoordinateSystem) ?? propertyData.CentralBody.FixedFrame).Axes;
                }

                ephemerisFile.CovarianceData.DistanceUnit = propertyData.DistanceUnit ?? DistanceUnit.Meters;

                m_doubles = new List<double>(covarianceTimePosVelArraySize);
            }

            protected override Boolean Read(String line)
            {
                string[] values = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (values.Length == 0)
                {
                    return true;
                }

                // If the first value isn't a double, we are in the special end case, check the number of data durrently read
                // against the specified end case.
                double timePos;
                if (!double.TryParse(values[0], NumberStyles.Float, CultureInfo.InvariantCulture, out timePos))
                {
                    if (m_propertyData.NumberOfCovariancePoints != null)
                    {
                        if (m_pointsRead != m_propertyData.NumberOfCovariancePoints.Value)
                        {
                            m_ephemerisFile.UnsupportedPropertyValue(
                                m_readOptions,
                                NumberOfCovariancePointsProperty,
                                m_propertyData.NumberOfCovariancePoints.ToString(),
                                string.Format(
                                    CultureInfo.CurrentCulture,
                                    ModelsLocalization.IncorrectNumberOfCovariancePoints,
                                    "{0}", // This is a format string placeholder, not an argument to format
                                    "{1}", // This is a format string placeholder, not an argument to format
                                    m_pointsRead));
                        }
                    }
                    else if (m_propertyData.NumberOfEphemerisPoints != null && m_pointsRead != m_propertyData.NumberOfEphemerisPoints.Value)
                    {
                        m_ephemerisFile.UnsupportedPropertyValue(
                            m_readOptions,
                            NumberOfEphemerisPointsProperty,
                            m_propertyData.NumberOfEphemerisPoints.ToString(),
                            string.Format(
                                CultureInfo.CurrentCulture,
                                ModelsLocalization.IncorrectNumberOfCovariancePoints,
                                "{0}", // This is a format string placeholder, not an argument to format
                                "{1}", // This is a format string placeholder, not an argument to format
                                m_pointsRead));
                    }
                    return false;
                }

                // Values are collected across lines until a full record of 22 is reached. A line
                // that would push the total past 22 means the record boundaries are lost, so
                // reading stops with an exception rather than shifting values into the next
                // record.
                if (m_doubles.Count + values.Length > covarianceTimePosVelArraySize)
                {
                    string error = String.Format(
                        ModelsLocalization.WrongNumberOfElementsInDataBlock,
                        m_ephemerisFile.CovarianceData.Name,
                        m_doubles.Count + values.Length,
                        covarianceTimePosVelArraySize);
                    throw new InvalidDataException(error);
                }

                // Valid data so far.
                for (int i = 0; i < values.Length; i++)
                {
                    m_doubles.Add(ReadDouble(values[i]));
                }

                // After storing the double read, check if we've got a full covariance ready to add to the data set.
                if (m_doubles.Count == covarianceTimePosVelArraySize)
                {
                    // Index 0 of the collected record is the time. It is taken from the first line
                    // of the record, and any later lines only add matrix values.
                    double timePosDouble = m_doubles[0];
                    JulianDate date = PropertyData.ScenarioEpoch.Value.AddSeconds(timePosDouble);
                    if (m_buildOnlyTimePos)
                    {
                        Matrix3By3Symmetric covariance = m_buildMatrixPos(m_doubles);
                        m_covPos.CovarianceData.Add(date, covariance);
                    }
                    else
                    {
                        Matrix6By6Symmetric covariance = m_buildMatrixPosVel(m_doubles);
                        m_covPosVel.CovarianceData.Add(date, covariance);
                    }
                    m_pointsRead++;
                    // The buffer is cleared only after a complete record has been stored, so the
                    // next record always starts with its time at index 0.
                    m_doubles.Clear();
                }

                return true;
            }

            private static Matrix6By6Symmetric PosVelFromUpper(List<double> doubles)
            {
                Matrix6By6Symmetric cov = Matrix6By6Symmetric.FromUpperTriangular(
                    doubles[1], doubles[2], doubles[3], doubles[4], doubles[5], doubles[6], doubles[7], doubles[8], doubles[9], doubles[10], doubles[11],
                    doubles[12], doubles[13], doubles[14], doubles[15], doubles[16], doubles[17], doubles[18], doubles[19], doubles[20], doubles[21]);

                return cov;
            }

            private static Matrix6By6Symmetric PosVelFromLower(List<double> doubles)
            {
                Matrix6By6Symmetric cov = Matrix6By6Symmetric.FromLowerTriangular(
                    doubles[1], doubles[2], doubles[3], doubles[4], doubles[5], doubles[6], doubles[7], doubles[8], doubles[9], doubles[10], doubles[11],
                    doubles[12], doubles[13], doubles[14], doubles[15], doubles[16], doubles[17], doubles[18], doubles[19], doubles[20], doubles[21]);

                return cov;
            }

            /// <summary>
            /// In upper-triangular row order, row 1 takes indices 1-6, row 2 takes 7-11 and row 3
            /// takes 12-15. The 3x3 position block is therefore m11, m12 and m13 at 1-3, m22 and
            /// m23 at 7-8, and m33 at 12.
            /// </summary>
            private static Matrix3By3Symmetric PosFromUpper(List<double> doubles)
            {
                Matrix3By3Symmetric cov = Matrix3By3Symmetric.FromUpperTriangular(
                    doubles[1], doubles[2], doubles[3], doubles[7], doubles[8], doubles[12]);

                return cov;
            }

            /// <summary>
            /// In lower-triangular row order, the first three rows take indices 1, 2-3 and 4-6.
            /// That is exactly the 3x3 position block: m11; m21, m22; m31, m32, m33.
            /// </summary>
            private static Matrix3By3Symmetric PosFromLower(List<double> doubles)
            {
                Matrix3By3Symmetric cov = Matrix3By3Symmetric.FromLowerTriangular(
                    doubles[1], doubles[2], doubles[3], doubles[4], doubles[5], doubles[6]);

                return cov;
            }
        }

        private class DataReaderIgnore : DataReader
        {
            [SuppressMessage("Microsoft.Globalization", "CA1304:SpecifyCultureInfo", MessageId = "System.Double.Parse",
                Justification = "The strings are established doubles and are never localized")]
            protected override Boolean Read(String line)
            {
                // Blank lines are skipped, not treated as the end of the block.
                if (string.IsNullOrEmpty(line))
                {
                    return true;
                }

                // Only the first token decides whether a line is data. Any line starting with a
                // number is skipped, and the first line that does not start with a number ends the
                // block and is handed back.
                int index = line.IndexOfAny(s_dataSeparators);
                string timePosString = index < 0 ? line : line.Substring(0, index);
                double test;
                return double.TryParse(timePosString, NumberStyles.Float, CultureInfo.InvariantCulture, out test);
            }
        }

        #endregion

        #region DataWriter Nested Classes

        private abstract class DataWriter : IStkEphemerisFileDataWriter
        {
            protected const string DateFormat = "d MMM yyyy H:mm:ss.FFFFFFFFFFFFFFF";

            private readonly JulianDate m_scenarioEpoch;
            private readonly Ephemeris m_ephemeris;
            protected readonly DataWriterCovariance m_covarianceWriter;

            public JulianDate ScenarioEpoch
            {
                get
                {
                    return m_scenarioEpoch;
                }
            }

            protected DataWriter(StkEphemerisFile ephemerisFile)
            {
                m_ephemeris = ephemerisFile.Data;

                // The first data time becomes the scenario epoch, so the first point is written at
                // 0 s. With no data, the current UTC time is used instead.
                if (m_ephemeris.Times.Count > 0)
                {
                    m_scenarioEpoch = m_ephemeris.Times[0];
                }
                else
                {
                    m_scenarioEpoch = new JulianDate(DateTime.UtcNow);
                }

                m_covarianceWriter = new DataWriterCovariance(ephemerisFile.CovarianceData, m_scenarioEpoch);
            }

            public virtual void FillProperties(IDictionary<string, string> properties)
            {
                properties[ScenarioEpochProperty] = ScenarioEpoch.ToGregorianDate().ToString(DateFormat, CultureInfo.InvariantCulture);
                // The point count written is Times.Count, so it always matches the number of lines
                // written.
                properties[NumberOfEphemerisPointsProperty] = m_ephemeris.Times.Count.ToString(CultureInfo.InvariantCulture);

                if (m_ephemeris.Interpolator != null)
                {
                    // The various algorithms will use different data point counts. For example, Hermite uses
                    // twice the data points as Lagrange. Work with the interpolator to find out the value to 
                    // provide to Stk.
                    int degree = m_ephemeris.Interpolator.Degree;
                    // The interpolator's Data must be non-null here. Data is filled on the
                    // Interpolator get for data that was read, but an interpolator set without
                    // data will fail at this line.
                    int order = m_ephemeris.Interpolator.Data.Order;
                    int dataPointCount = m_ephemeris.Interpolator.InterpolationAlgorithm.GetRequiredDataPoints(degree, order);
                    properties[InterpolationSamplesM1Property] = (dataPointCount - 1).ToString(CultureInfo.InvariantCulture);
                    // Order and SamplesM1 are written with the same value, and that value is one
                    // less than the algorithm's required point count.
                    properties[InterpolationOrderProperty] = properties[InterpolationSamplesM1Property]; // Provide exactly what Stk puts out.

                    if (m_ephemeris.Interpolator.InterpolationAlgorithm is LagrangePolynomialApproximation)
                    {
                        properties[InterpolationMethodProperty] = LagrangeName;
                    }
                    else if (m_ephemeris.Interpolator.InterpolationAlgorithm is HermitePolynomialApproximation)
                    {
                        properties[InterpolationMethodProperty] = HermiteName;
                    }
                    else if (m_ephemeris.Interpolator.InterpolationAlgorithm is LinearApproximation)
                    {
                        // Linear interpolation has no keyword of its own and is written as
                        // Lagrange. Its degree is carried by the sample count.
                        properties[InterpolationMethodProperty] = LagrangeName;
                    }
                    else if (m_ephemeris.Interpolator.InterpolationAlgorithm is LagrangeOrbitVariationOfParameters)
                    {
                        properties[InterpolationMethodProperty] = LagrangeVopName + " " +
                            ((LagrangeOrbitVariationOfParameters)m_ephemeris.Interpolator.InterpolationAlgorithm).GravitationalParameter.ToString(CultureInfo.InvariantCulture);
                    }
                }

                m_covarianceWriter.FillProperties(properties);
            }

            public abstract void Write(StkFileWriter writer);
        }

        private class DataWriterCartesian : DataWriter
        {
            private readonly EphemerisTimePos m_pos;
            private readonly int m_order;
            private ReferenceFrame m_targetReferenceFrame;

            public DataWriterCartesian(StkEphemerisFile ephemerisFile) : base(ephemerisFile)
            {
                m_pos = ephemerisFile.Data as EphemerisTimePos;
                if (m_pos == null)
                {
                    throw new InvalidOperationException(ModelsLocalization.DataWriterUnknownFormat);
                }

                if (ephemerisFile.Data is EphemerisTimePosVelAcc)
                {
                    m_order = 2;
                }
                else if (ephemerisFile.Data is EphemerisTimePosVel)
                {
                    m_order = 1;
                }
                else
                {
                    m_order = 0;
                }
            }

            public override void FillProperties(IDictionary<string, string> properties)
            {
                base.FillProperties(properties);

                // Find and specify the central body (used for CentralBody)
                if (m_pos.CoordinateSystem != null)
                {
                    CentralBody centralBody = CentralBodiesFacet.GetFromContext().GetCentralBodyOfPoint(ScenarioEpoch, m_pos.CoordinateSystem.Origin);
                    if (centralBody == null)
                    {
                        centralBody = CentralBodiesFacet.GetFromContext().Earth;
                    }

                    // Find and specify the stk Axes (used for CoordinateSystem)
                    Point origin = centralBody.CenterOfMassPoint;
                    Axes targetAxes = m_pos.CoordinateSystem.Axes;
                    string systemName = StkFileHelper.AxesToStkName(centralBody, targetAxes);
                    // The axes are walked through the axes they are defined in at the epoch until
                    // one has a known STK name. The chain stops at the root axes or when no
                    // interval contains the epoch.
                    while (systemName == null && (targetAxes != Axes.Root && targetAxes != null))
                    {
                        TimeInterval<Axes> interval = targetAxes.GetEvaluator().DefinedInIntervals.FindIntervalContainingDate(ScenarioEpoch);
                        if (interval == null)
                        {
                            break;
                        }
                        targetAxes = interval.Data;
                        systemName = StkFileHelper.AxesToStkName(centralBody, targetAxes);
                    }

                    // Handle the case where we didn't find a system name for the target axes. In this case,
                    // we return the inertial frame for the ephemeris data.
                    if (systemName == null)
                    {
                        // When no named axes are found, the data is transformed into the central
                        // body's inertial frame and labelled Inertial.
                        m_targetReferenceFrame = centralBody.InertialFrame;
                        systemName = InertialName;
                    }
                    else
                    {
                        // The origin is always the central body's center of mass, even if the
                        // source frame's origin differs. The transformation in Write accounts for
                        // that offset.
                        m_targetReferenceFrame = new ReferenceFrame(origin, targetAxes);

                        // Find and specify the coordinate axes epoch (used for CoordinateSystemEpoch), if there is one.
                        JulianDate fixedEpoch;
                        if (StkFileHelper.TryGetFixedEpoch(targetAxes, out fixedEpoch))
                        {
                            properties[CoordinateSystemEpochProperty] = fixedEpoch.ToGregorianDate().ToString(DateFormat, CultureInfo.InvariantCulture);
                        }
                    }

                    // Fill in the property values
                    properties[CentralBodyProperty] = centralBody.Name;
                    properties[CoordinateSystemProperty] = systemName;
                }
            }

            public override void Write(StkFileWriter writer)
            {
                ReferenceFrameEvaluator evaluator = null;
                // An evaluator exists only if FillProperties found a target frame. Write therefore
                // depends on FillProperties having run first, as WriteTo guarantees.
                if (m_targetReferenceFrame != null && m_pos.CoordinateSystem != null)
                {
                    evaluator = GeometryTransformer.GetReferenceFrameTransformation(
                            m_pos.CoordinateSystem,
                            m_targetReferenceFrame);
                }

                for (int i = 0; i < m_pos.EphemerisData.Count; i++)
                {
                    // Set the value of the epoch.
                    writer.Write((m_pos.EphemerisData.Dates[i] - ScenarioEpoch).TotalSeconds.ToString(CultureInfo.InvariantCulture));

                    Motion<Cartesian> originalMotion = m_pos.EphemerisData.Motions[i];
                    Motion<Cartesian> targetMotion = originalMotion;
                    if (evaluator != null)
                    {
                        // The transformation is evaluated to the order written, so velocities and
                        // accelerations are transformed too, not just positions.
                        KinematicTransformation transformation = evaluator.Evaluate(
                            m_pos.EphemerisData.Dates[i],
                            m_order);
                        targetMotion = transformation.Transform(originalMotion, m_order);
                    }

                    // Write out points
                    Cartesian point = targetMotion.Value;
                    writer.Write(" " + point.X.ToString(CultureInfo.InvariantCulture) + " " +
                        point.Y.ToString(CultureInfo.InvariantCulture) + " " +
                        point.Z.ToString(CultureInfo.InvariantCulture));

                    // Write out velocities
                    if (m_order > 0)
                    {
                        Cartesian velocity = targetMotion.FirstDerivative;
                        writer.Write(" " + velocity.X.ToString(CultureInfo.InvariantCulture) + " " +
                            velocity.Y.ToString(CultureInfo.InvariantCulture) + " " +
                            velocity.Z.ToString(CultureInfo.InvariantCulture));
                                
                        // Write out the accelerations.
                        if (m_order > 1)
                        {
                            Cartesian acceleration = targetMotion.SecondDerivative;
                            writer.Write(" " + acceleration.X.ToString(CultureInfo.InvariantCulture) + " " +
                                acceleration.Y.ToString(CultureInfo.InvariantCulture) + " " +
                                acceleration.Z.ToString(CultureInfo.InvariantCulture));
                        }
                    }

                    // Close this ephmemeris data block
                    writer.WriteLine();
                }

                // Write out the covariance data, if there is any.
                m_covarianceWriter.Write(writer, evaluator);
            }
        }

        private class DataWriterCartographic : DataWriter
        {
            private readonly EphemerisLLATimePos m_pos;
            private readonly int m_order;

            public DataWriterCartographic(StkEphemerisFile ephemerisFile) : base(ephemerisFile)
            {
                m_pos = ephemerisFile.Data as EphemerisLLATimePos;
                if (m_pos == null)
                {
                    throw new InvalidOperationException(ModelsLocalization.DataWriterUnknownFormat);
                }

                m_order = ephemerisFile.Data is EphemerisLLATimePosVel ? 1 : 0;
            }

            public override void FillProperties(IDictionary<string, string> properties)
            {
                base.FillProperties(properties);

                // Find and specify the central body (used for CentralBody)
                if (m_pos.CentralBody != null)
                {
                    properties[CentralBodyProperty] = m_pos.CentralBody.Name;
                }
            }

            public override void Write(StkFileWriter writer)
            {
                for (int i = 0; i < m_pos.EphemerisData.Count; i++)
                {
                    // Set the value of the epoch.
                    writer.Write((m_pos.EphemerisData.Dates[i] - ScenarioEpoch).TotalSeconds.ToString(CultureInfo.InvariantCulture));

                    // Write out points
                    writer.Write(" " + m_pos.EphemerisData.Values[i].Latitude.ToString(CultureInfo.InvariantCulture) + " " +
                        m_pos.EphemerisData.Values[i].Longitude.ToString(CultureInfo.InvariantCulture) + " " +
                        m_pos.EphemerisData.Values[i].Height.ToString(CultureInfo.InvariantCulture));

                    // Write out velocities
                    if (m_order > 0)
                    {
                        writer.Write(" " + m_pos.EphemerisData.FirstDerivatives[i].Latitude.ToString(CultureInfo.InvariantCulture) + " " +
                            m_pos.EphemerisData.FirstDerivatives[i].Longitude.ToString(CultureInfo.InvariantCulture) + " " +
                            m_pos.EphemerisData.FirstDerivatives[i].Height.ToString(CultureInfo.InvariantCulture));
                    }

                    // Close this ephmemeris data block
                    writer.WriteLine();
                }

                // Write out the covariance data, if there is any.
                m_covarianceWriter.Write(writer, null);
            }
        }

        private class DataWriterLongitudeLatitudeRadius : DataWriter
        {
            private readonly EphemerisLLRTimePos m_pos;
            private readonly int m_order;

            public DataWriterLongitudeLatitudeRadius(StkEphemerisFile ephemerisFile)
                : base(ephemerisFile)
            {
                m_pos = ephemerisFile.Data as EphemerisLLRTimePos;
                if (m_pos == null)
                {
                    throw new InvalidOperationException(ModelsLocalization.DataWriterUnknownFormat);
                }

                m_order = ephemerisFile.Data is EphemerisLLRTimePosVel ? 1 : 0;
            }

            public override void FillProperties(IDictionary<string, string> properties)
            {
                base.FillProperties(properties);

                // Find and specify the central body (used for CentralBody)
                if (m_pos.CentralBody != null)
                {
                    properties[CentralBodyProperty] = m_pos.CentralBody.Name;
                }
            }

            public override void Write(StkFileWriter writer)
            {
                for (int i = 0; i < m_pos.EphemerisData.Count; i++)
                {
                    // Set the value of the epoch.
                    writer.Write((m_pos.EphemerisData.Dates[i] - ScenarioEpoch).TotalSeconds.ToString(CultureInfo.InvariantCulture));

                    // Write out points
                    writer.Write(" " +
                                    m_pos.EphemerisData.Values[i].Latitude.ToString(CultureInfo.InvariantCulture) + " " +
                                    m_pos.EphemerisData.Values[i].Longitude.ToString(CultureInfo.InvariantCulture) + " " +
                                    m_pos.EphemerisData.Values[i].Radius.ToString(CultureInfo.InvariantCulture));

                    // Write out velocities
                    if (m_order > 0)
                    {
                        writer.Write(" " +
                                        m_pos.EphemerisData.FirstDerivatives[i].Latitude.ToString(CultureInfo.InvariantCulture) + " " +
                                        m_pos.EphemerisData.FirstDerivatives[i].Longitude.ToString(CultureInfo.InvariantCulture) + " " +
                                        m_pos.EphemerisData.FirstDerivatives[i].Radius.ToString(CultureInfo.InvariantCulture));
                    }

                    // Close this ephmemeris data block
                    writer.WriteLine();
                }

                // Write out the covariance data, if there is any.
                m_covarianceWriter.Write(writer, null);
            }
        }

        private class DataWriterCovariance
        {
            private readonly Covariance m_covariance;
            private readonly JulianDate m_scenarioEpoch;

            public DataWriterCovariance(Covariance covariance, JulianDate scenarioEpoch)
            {
                m_covariance = covariance;
                m_scenarioEpoch = scenarioEpoch;
            }

            public void FillProperties(IDictionary<string, string> properties)
            {
                if (m_covariance != null)
                {
                    properties[NumberOfCovariancePointsProperty] = m_covariance.Times.Count.ToString(CultureInfo.InvariantCulture);
                    // Covariance is always written in lower-triangular row order, whatever format
                    // was read, and the keyword says so. The reader then builds the matrices the
                    // same way.
                    properties[CovarianceFormatProperty] = LowerTriangularName;
                }
            }

            public void Write(StkFileWriter writer, ReferenceFrameEvaluator evaluator)
            {
                if (m_covariance == null)
                {
                    return;
                }
                writer.WriteLine();
                writer.WriteLine(m_covariance.Name);
                writer.WriteLine();

                // CovarianceTimePos format
                CovarianceTimePos covTimePos = m_covariance as CovarianceTimePos;
                CovarianceTimePosVel covTimePosVel = m_covariance as CovarianceTimePosVel;
                // Both casts are tried on the same object because the two covariance types are
                // unrelated classes, not a subtype chain.
                if (covTimePos != null)
                {
                    int order = 0;
                    for (int i = 0; i < m_covariance.Times.Count; i++)
                    {
                        Matrix3By3 cov = new Matrix3By3(covTimePos.CovarianceData.Values[i]);
                        if (evaluator != null)
                        {
                            KinematicTransformation transformation = evaluator.Evaluate(m_covariance.Times[i], order);
                            Matrix3By3 rotation = new Matrix3By3(transformation.Rotation);
                            cov = rotation * cov * rotation.Transpose();
                        }
                        // This row order (M11, M21, M22, M31, M32, M33) is the lower triangle read
                        // row by row, matching the CovarianceFormat keyword.
                        writer.WriteLine((m_covariance.Times[i] - m_scenarioEpoch).TotalSeconds.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M11.ToString(CultureInfo.InvariantCulture) + " " + cov.M21.ToString(CultureInfo.InvariantCulture) + " " + cov.M22.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M31.ToString(CultureInfo.InvariantCulture) + " " + cov.M32.ToString(CultureInfo.InvariantCulture) + " " + cov.M33.ToString(CultureInfo.InvariantCulture));
                    }
                }
                // CovarianceTimePosVel format
                else if (covTimePosVel != null)
                {
                    // Order 1 is needed so the transformation includes the rotational velocity,
                    // which couples position into velocity below.
                    int order = 1;  // We need the position-based part of the matrix so get it at first derivative
                    for (int i = 0; i < m_covariance.Times.Count; i++)
                    {
                        Matrix6By6 cov = new Matrix6By6(covTimePosVel.CovarianceData.Values[i]);
                        if (evaluator != null)
                        {
                            KinematicTransformation transformation = evaluator.Evaluate(m_covariance.Times[i], order);

                            // The rotation must be properly transposed and oriented. This ensures that when
                            // multiplied, we don't transpose and reorient, but directly reorient (a faster operation).
                            Matrix3By3 rotationTransposed = new Matrix3By3(transformation.Rotation);

                            // This is rows 4 through 6 of T = concat(rotat, rotat_vel, rotat, rotat_vel)
                            Cartesian a = transformation.RotationalVelocity;
                            Motion<Cartesian> temp = transformation.Transform(
                                new Motion<Cartesian>(a));
                            Cartesian tempMotionVal = temp.Value;
                            // The skew-symmetric form turns a cross product with the transformed
                            // angular velocity into a matrix product.
                            Matrix3By3 skew = new Matrix3By3(
                                0.0, tempMotionVal.Z, -tempMotionVal.Y,
                                -tempMotionVal.Z, 0.0, tempMotionVal.X,
                                tempMotionVal.Y, -tempMotionVal.X, 0.0);
                            // The lower-left block accounts for a rotating frame adding omega x r
                            // to velocity. Without it, the velocity variances would miss the part
                            // that comes from position uncertainty.
                            Matrix3By3 lhs = skew * rotationTransposed;

                            // Full transform T = concat(rotat, rotat_vel, rotat, rotat_vel)
                            Matrix6By6 fullTransform = new Matrix6By6(
                                rotationTransposed.M11, rotationTransposed.M12, rotationTransposed.M13, 0.0, 0.0, 0.0,
                                rotationTransposed.M21, rotationTransposed.M22, rotationTransposed.M23, 0.0, 0.0, 0.0,
                                rotationTransposed.M31, rotationTransposed.M32, rotationTransposed.M33, 0.0, 0.0, 0.0,
                                lhs.M11, lhs.M12, lhs.M13, rotationTransposed.M11, rotationTransposed.M12, rotationTransposed.M13,
                                lhs.M21, lhs.M22, lhs.M23, rotationTransposed.M21, rotationTransposed.M22, rotationTransposed.M23,
                                lhs.M31, lhs.M32, lhs.M33, rotationTransposed.M31, rotationTransposed.M32, rotationTransposed.M33);

                            // T * cov * T^
                            cov = fullTransform * cov * fullTransform.Transpose();
                        }
                        // The 21 triangle values are spread as 7 per line across three lines, and
                        // the time goes only on the first line. The reader accumulates values
                        // across lines to rebuild the record.
                        writer.WriteLine((m_covariance.Times[i] - m_scenarioEpoch).TotalSeconds.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M11.ToString(CultureInfo.InvariantCulture) + " " + cov.M21.ToString(CultureInfo.InvariantCulture) + " " + cov.M22.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M31.ToString(CultureInfo.InvariantCulture) + " " + cov.M32.ToString(CultureInfo.InvariantCulture) + " " + cov.M33.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M41.ToString(CultureInfo.InvariantCulture));
                        writer.WriteLine("\t " + cov.M42.ToString(CultureInfo.InvariantCulture) + " " + cov.M43.ToString(CultureInfo.InvariantCulture) + " " + cov.M44.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M51.ToString(CultureInfo.InvariantCulture) + " " + cov.M52.ToString(CultureInfo.InvariantCulture) + " " + cov.M53.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M54.ToString(CultureInfo.InvariantCulture));
                        writer.WriteLine("\t " + cov.M55.ToString(CultureInfo.InvariantCulture) + " " + cov.M61.ToString(CultureInfo.InvariantCulture) + " " + cov.M62.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M63.ToString(CultureInfo.InvariantCulture) + " " + cov.M64.ToString(CultureInfo.InvariantCulture) + " " + cov.M65.ToString(CultureInfo.InvariantCulture) + " "
                            + cov.M66.ToString(CultureInfo.InvariantCulture));
                    }
                }
                else
                {
                    throw new UnsupportedCaseException(String.Format(CultureInfo.InvariantCulture, ModelsLocalization.CovarianceUnknownFormat, m_covariance.Name));
                }
            }
        }

        #endregion

        #region Private Nested Classes

        // This class enables you to pass around a single parameter (with all the important properties)
        // to simplify call stacks, yet avoids creating dependencies between the read and return parameters.
        private class RawPropertyData
        {
            public int? NumberOfEphemerisPoints;
            public int? NumberOfCovariancePoints;
            public JulianDate? ScenarioEpoch;
            public JulianDate? CoordinateSystemEpoch;
            public string CoordinateSystem;
            public DistanceUnit? DistanceUnit;
            public CentralBody CentralBody;
            public InterpolationAlgorithm InterpolationMethod;
            public int? InterpolationOrder;
            public int? InterpolationSamplesM1;
            public int? BlockingFactor;
            public StkTimeFormat? TimeFormat;
            public StkCovarianceFormat? CovarianceFormat;
        }

        private enum StkTimeFormat
        {
            EpSec
        }

        private enum StkCovarianceFormat
        {
            UpperTriangular,
            LowerTriangular
        }

        #endregion
    }
}
