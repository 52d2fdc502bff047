using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Implements the equations from IERS Technical Note 21.
    /// </summary>
    /// <remarks>
    /// Extending this class should only be done with the utmost care. The <see cref="DefinitionalObject.EnumerateDependencies"/> method
    /// must include all of the definitional properties that might change the result of any of the
    /// computations below so that cached values are appropriately invalidated.
    /// </remarks>
    public static class IersTechnicalNote21
    {
        #region Private Properties/Methods
        /// <summary>
        /// GMST polynomial coefficients in seconds of time, ordered from the constant term to the
        /// t^3 term. ComputeGmstOfMidnight and the rate-ratio derivative both index them by this
        /// order.
        /// </summary>
        private static readonly double[] s_gmst = {
            Duration.HoursMinutesSecondsToSeconds(6, 41, 50.54841),
            Duration.HoursMinutesSecondsToSeconds(0,0,8640184.812866),
            Duration.HoursMinutesSecondsToSeconds(0,0,0.093104),
            Duration.HoursMinutesSecondsToSeconds(0,0,-6.2e-06) 
        };

        /// <summary>
        /// Complementary terms of the equation of the equinoxes, in arcseconds converted to
        /// radians. They multiply sin(Omega) and sin(2 Omega) in
        /// EquationOfTheEquinoxesEvaluator.Evaluate.
        /// </summary>
        private static readonly double s_coefficientOfSineOmega = Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.00264);
        private static readonly double s_coefficientOfSineTwiceOmega = Trig.DegreesMinutesSecondsToRadians(0, 0, 0, 0.000063);

        // Create a single static instance of Iers1996Nutation. We don't want to recompute this value every time
        // someone needs it, but this function doesn't allow extending.
        private static readonly Iers1996Nutation s_iers1996Nutation = new Iers1996Nutation();

        // Create a static instance of UpdatedEquation. We don't want to recompute this value every time
        // someone needs it, but this function doesn't allow extending.
        private static readonly EquationOfEquinoxes s_equationOfEquinoxes = new UpdatedEquation();

        /// <summary>
        /// Nutation models for this version.
        /// </summary>
        public static NutationModel Updated1980NutationModel
        {
            get { return s_iers1996Nutation; }
        }

        /// <summary>
        /// Gets the equation of equinoxes for the Earth as defined by this model.
        /// </summary>
        public static EquationOfEquinoxes UpdatedEquationOfEquinoxes
        {
            get { return s_equationOfEquinoxes; }
        }

        /// <summary>
        /// Computes the number of Julian centuries from J2000 to the UT1 midnight of the day of the given date.
        /// </summary>
        /// <param name="epoch">The UT1 date.</param>
        /// <returns>The number of Julian centuries.</returns>
        private static double ComputeT(JulianDate epoch)
        {
            // JulianDate days begin at noon, so 2451545 is the J2000 noon day. The ±0.5 below
            // moves the epoch to the UT1 midnight belonging to the same civil day.
            int daysFromJ2000 = epoch.Day - 2451545;
            // From 43200 s (midnight) onward, the day's midnight lies 0.5 day after the day start;
            // before that it is the previous midnight. For example, Day 2451545 at 50000 s gives t
            // = 0.5/36525.
            if (epoch.SecondsOfDay >= 43200.0)
            {
                return (daysFromJ2000 + 0.5) / TimeConstants.DaysPerJulianCentury;
            }
            return (daysFromJ2000 - 0.5) / TimeConstants.DaysPerJulianCentury;
        }

        /// <summary>
        /// Evaluates the GMST polynomial at midnight, in seconds.
        /// </summary>
        /// <param name="t">Julian centuries from J2000.</param>
        /// <returns>The GMST of midnight in seconds.</returns>
        private static double ComputeGmstOfMidnight(double t)
        {
            // Horner evaluation of c0 + c1 t + c2 t^2 + c3 t^3, which keeps the coefficient order
            // fixed by s_gmst.
            return s_gmst[0] + t * (s_gmst[1] + t * (s_gmst[2] + t * s_gmst[3]));
        }

        /// <summary>
        /// Computes the ratio of the rate of sidereal time to the rate of universal time.
        /// </summary>
        /// <param name="t">Julian centuries from J2000.</param>
        /// <returns>The ratio of sidereal time to universal time.</returns>
        private static double ComputeRatioOfSiderealTimeToUniversalTime(double t)
        {
            // This is the derivative of the GMST polynomial with respect to t, converted from
            // seconds per century to seconds per UT second and added to 1. The result is about
            // 1.0027379.
            return 1.0 + (s_gmst[1] + t * (2.0 * s_gmst[2] + t * 3.0 * s_gmst[3]))
                         / TimeConstants.DaysPerJulianCentury / TimeConstants.SecondsPerDay;
        }
        #endregion

        #region Public Functions

        /// <summary>
        /// Computes and returns the Greenwich mean sidereal time at midnight (00:00:00 UT1) on the current 
        /// UT1 day number of a date given in units of seconds. (IERS Technical Note 32, Equation 9-4) 
        /// </summary>
        /// <param name="date">The date that describes both the day in UT1 and the time of day in UT1 to use in computing GMST.</param>
        /// <returns>The Greenwich mean sidereal time at midnight (00:00:00 UT1) on the current UT1 day number of the 
        /// specified date in the units stated above.</returns>
        public static double GetGreenwichMeanSiderealTimeOfMidnight(JulianDate date)
        {
            JulianDate ut1date = date.ToTimeStandard(TimeStandard.UniversalTime1);

            double t = ComputeT(ut1date);
            // Only whole days are removed. Because % keeps the sign, a negative polynomial value
            // (far before J2000) yields a negative result.
            return ComputeGmstOfMidnight(t) % TimeConstants.SecondsPerDay;
        }

        /// <summary>
        /// Computes and returns the Greenwich mean sidereal time (GMST) at the specified UT1 date (IERS Technical Note 21, Equation 2.9) 
        /// </summary>
        /// <param name="date">The date for which to compute GMST</param>
        /// <returns>Returns the Greenwich mean sidereal time of the specified date in seconds</returns>
        public static double GetGreenwichMeanSiderealTime(JulianDate date)
        {
            JulianDate ut1date = date.ToTimeStandard(TimeStandard.UniversalTime1);

            double t = ComputeT(ut1date);

            double gmstOfMidnight = ComputeGmstOfMidnight(t);
            double rateRatio = ComputeRatioOfSiderealTimeToUniversalTime(t);

            // SecondsOfDay counts from noon, so adding half a day gives seconds since midnight.
            // For example, 0 s (noon) becomes 43200 s.
            double fractionalDay = (ut1date.SecondsOfDay + (TimeConstants.SecondsPerDay / 2.0)) % TimeConstants.SecondsPerDay;

            // The elapsed UT since midnight is scaled by the sidereal rate ratio before being
            // added to midnight GMST, and the sum is wrapped to one day of seconds.
            return (gmstOfMidnight + rateRatio * fractionalDay) % TimeConstants.SecondsPerDay;
        }


        /// <summary>
        /// Computes and returns the Greenwich Hour Angle
        /// at the specified date
        /// </summary>
        /// <param name="date">The date for which to compute the Greenwich Hour Angle</param>
        /// <returns>Returns the Greenwich Hour Angle at the specified date in radians</returns>
        public static double GetGreenwichHourAngle(JulianDate date)
        {
            JulianDate ut1date = date.ToTimeStandard(TimeStandard.UniversalTime1);

            double t = ComputeT(ut1date);

            double gmstOfMidnight = ComputeGmstOfMidnight(t);            
            // Midnight GMST is converted from seconds of time to radians and reduced to one turn
            // before the rotation since midnight is added.
            double rotationRad = gmstOfMidnight * Constants.TwoPi / TimeConstants.SecondsPerDay % Constants.TwoPi;            

            //based (for now) on 2nd IERS convention 1996 version of Earth rotation since 1 Jan 1980
            double rotationRate = 7.2921158553E-5;
            // This acceleration makes the rotation rate grow linearly with days since J2000,
            // counted from midnight through the -0.5 on the next line.
            double acceleration = 1.1772758384668E-19;
            double julianDayNumber = ut1date.Day - .5 - 2451545;

            rotationRate += (acceleration * julianDayNumber);
            // Seconds since UT1 midnight, matching the midnight epoch used for rotationRad. The
            // return value is not wrapped, so it can exceed 2π.
            double fractionalTime = (ut1date.SecondsOfDay + TimeConstants.SecondsPerDay / 2) % TimeConstants.SecondsPerDay;

            return rotationRad + rotationRate * fractionalTime;
        }

        /// <summary>
        /// Creates the evaluator function to get the equation of the equinoxes for the Earth. This equation is dependent on both the 
        /// nutation and precession models created in VALLELOR.Foundation.Celestial.
        /// </summary>
        /// <returns>An evaluator function to get the equation of the equinoxes for the Earth. This function takes a single 
        /// argument, a JulianDate instance.</returns>
        [Obsolete("Use UpdatedEquationOfEquinoxes property")]
        public static MotionEvaluator<double> GetEquationOfTheEquinoxesEvaluator()
        {
            MotionEvaluator<double> result;
            // The scoped group only lives during creation. The returned evaluator outlives it and
            // is disposed when it is no longer referenced.
            using (ScopedEvaluatorGroup createEvaluatorGroup = new ScopedEvaluatorGroup()) {
                result = GetEquationOfTheEquinoxesEvaluator(createEvaluatorGroup);
            }
            return result;
        }

        /// <summary>
        /// Creates the evaluator function to get the equation of the equinoxes for the Earth. This equation is dependent on both the 
        /// nutation and precession models created in VALLELOR.Foundation.Celestial.
        /// </summary>
        /// <param name="group">The evaluator group that will manage this evaluator and any dependencies it creates.</param>
        /// <returns>An evaluator function to get the equation of the equinoxes for the Earth. This function takes a single 
        /// argument, a JulianDate instance.</returns>
        [Obsolete("Use UpdatedEquationOfEquinoxes property")]
        public static MotionEvaluator<double> GetEquationOfTheEquinoxesEvaluator(EvaluatorGroup group)
        {
            if (group == null) {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateEquationOfTheEquinoxesEvaluator);
        }

        private static MotionEvaluator<double> CreateEquationOfTheEquinoxesEvaluator(EvaluatorGroup group) 
        {
            // The models are read from the current CentralBodiesFacet context when the evaluator
            // is built, so changing the context afterwards does not affect an existing evaluator.
            MotionEvaluator<Nutation> nutationEvaluator = CentralBodiesFacet.GetFromContext().Earth.NutationModel.GetEvaluator(group);
            MotionEvaluator<Precession> precessionEvaluator = CentralBodiesFacet.GetFromContext().Earth.PrecessionModel.GetEvaluator(group);
            return new EquationOfTheEquinoxesEvaluator(nutationEvaluator, precessionEvaluator);
        }

        /// <summary>
        /// Creates the evaluator function to get the Greenwich True Sidereal Time.
        /// </summary>
        /// <returns>
        /// An evaluator function to get the Greenwich True Sidereal Time. This function takes a single 
        /// argument, a JulianDate instance.
        /// </returns>
        public static MotionEvaluator<double> GetGreenwichTrueSiderealTimeEvaluator()
        {
            MotionEvaluator<double> result;
            using (ScopedEvaluatorGroup createEvaluatorGroup = new ScopedEvaluatorGroup()) {
                result = GetGreenwichTrueSiderealTimeEvaluator(createEvaluatorGroup);
            }
            return result;
        }

        /// <summary>
        /// Creates the evaluator function to get the Greenwich True Sidereal Time.
        /// </summary>
        /// <param name="group">The evaluator group that will manage this evaluator and any dependencies it creates.</param>
        /// <returns>
        /// An evaluator function to get the Greenwich True Sidereal Time. This function takes a single 
        /// argument, a JulianDate instance.
        /// </returns>
        public static MotionEvaluator<double> GetGreenwichTrueSiderealTimeEvaluator(EvaluatorGroup group)
        {
            if (group == null) {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator(CreateGreenwichTrueSiderealTimeEvaluator);
        }

        private static MotionEvaluator<double> CreateGreenwichTrueSiderealTimeEvaluator(EvaluatorGroup group)
        {
            // This uses the Earth's configured equation of equinoxes rather than
            // UpdatedEquationOfEquinoxes, so the GTST evaluator follows whatever model the context
            // holds.
            MotionEvaluator<double> equationOfTheEquinoxesEvaluator = CentralBodiesFacet.GetFromContext().Earth.EquationOfEquinoxes.GetEquationOfTheEquinoxesEvaluator(group);
            return new GreenwichTrueSiderealTimeEvaluator(equationOfTheEquinoxesEvaluator);
        }
        #endregion

        #region Private Equation of Equinoxes Evaluator
        private sealed class UpdatedEquation : EquationOfEquinoxes
        {
            public UpdatedEquation() : base() {}

            private UpdatedEquation(UpdatedEquation existingInstance,
                                    VALLELOR.Foundation.Infrastructure.CopyContext context)
                : base(existingInstance, context) {}

            public override object Clone(CopyContext context)
            {
                return new UpdatedEquation(this, context);
            }

            /// <summary>
            /// There are no definitional properties, so nothing is reported. Any property added
            /// later must be enumerated here for cache invalidation.
            /// </summary>
            protected override void EnumerateDependenciesOfEquationOfEquinoxesDerivedObject(DependencyEnumerator enumerator)
            {
            }

            /// <summary>
            /// A fixed hash is valid because all instances have the same definition. It must differ
            /// from other models' hashes so that they are not taken as the same definition.
            /// </summary>
            protected override int ComputeCurrentDefinitionHashCodeForEquationOfEquinoxesDerivedObject()
            {
                //don't make this the same as GmstModel
                return 488634230;
            }

            protected override bool CheckForSameDefinition(VALLELOR.Foundation.Celestial.EquationOfEquinoxes other)
            {
                // Any two UpdatedEquation instances are equivalent, which is consistent with the
                // constant hash code above.
                return other is UpdatedEquation;
            }

            public override MotionEvaluator<double> GetEquationOfTheEquinoxesEvaluator(EvaluatorGroup group)
            {
                return group.CreateEvaluator(CreateEvaluator);
            }

            #region Private Functions
            private MotionEvaluator<double> CreateEvaluator(EvaluatorGroup group) 
            {
                MotionEvaluator<Nutation> nutationEvaluator = CentralBodiesFacet.GetFromContext().Earth.NutationModel.GetEvaluator(group);
                MotionEvaluator<Precession> precessionEvaluator = CentralBodiesFacet.GetFromContext().Earth.PrecessionModel.GetEvaluator(group);
                return new EquationOfTheEquinoxesEvaluator(nutationEvaluator, precessionEvaluator);
            }
            #endregion
        }

        /// <summary>
        /// Encapsulates the computation of the equation of the equinoxes.
        /// </summary>
        /// <remarks>
        /// This object is a shared reference and it will be automatically disposed by the system at the end of its useful lifetime.
        /// If you need to ensure that it is disposed before that time, please create all your <see cref="IEvaluator"/> derived objects
        /// within a using block using <see cref="EvaluatorGroup"/>.
        /// </remarks>
        private sealed class EquationOfTheEquinoxesEvaluator : MotionEvaluator<double>
        {
            private MotionEvaluator<Nutation> m_nutationEvaluator;
            private MotionEvaluator<Precession> m_precessionEvaluator;

            #region IFunction Properties
            /// <summary>
            /// Gets a value indicating whether <see cref="MotionEvaluator{T}.Evaluate(JulianDate)"/> is safe to call 
            /// from multiple threads simultaneously.
            /// </summary>
            public override bool IsThreadSafe
            {
                get
                {
                    // The evaluator is only thread-safe when both inner evaluators are, since
                    // Evaluate calls both of them.
                    return m_nutationEvaluator.IsThreadSafe && m_precessionEvaluator.IsThreadSafe;
                }
            }
            #endregion

            #region IEvaluator Properties
            /// <summary>
            /// Gets a value indicating if this evaluator is a constant or time varying evaluator.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance is a time varying evaluator and can return different values for two identical
            /// requests for different dates; otherwise, <c>false</c> if this instance is a constant evaluator and will always
            /// return the same values for identical requests..
            /// </value>
            public override bool IsTimeVarying
            {
                get
                {
                    return m_nutationEvaluator.IsTimeVarying || m_precessionEvaluator.IsTimeVarying;
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="EquationOfTheEquinoxesEvaluator"/> class with the given parameters
            /// </summary>
            /// <param name="nutationEvaluator">The evaluator to calculate the Earth nutation.</param>
            /// <param name="precessionEvaluator">The evaluator to calculate the Earth precession.</param>
            public EquationOfTheEquinoxesEvaluator(MotionEvaluator<Nutation> nutationEvaluator, MotionEvaluator<Precession> precessionEvaluator)
            {
                m_nutationEvaluator = nutationEvaluator;
                m_precessionEvaluator = precessionEvaluator;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="EquationOfTheEquinoxesEvaluator"/> class with the same parameters as the existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">The context of the copy operation.</param>
            public EquationOfTheEquinoxesEvaluator(EquationOfTheEquinoxesEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
	        {
                // The references are copied first and then remapped to their clones within the
                // copied group by UpdateEvaluatorReferences.
                this.m_nutationEvaluator = existingInstance.m_nutationEvaluator;
                this.m_precessionEvaluator = existingInstance.m_precessionEvaluator;
                this.UpdateEvaluatorReferences(context);
	        }
            #endregion

            /// <summary>
            /// Updates the evaluator references contained in this evaluator, to point at the
            /// corresponding clones in a cloned evaluator group.
            /// </summary>
            /// <param name="context">The context of the copy operation.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                this.m_nutationEvaluator = context.UpdateReference(this.m_nutationEvaluator);
                this.m_precessionEvaluator = context.UpdateReference(this.m_precessionEvaluator);
            }

            /// <summary>
            /// Creates an exact copy of this instance.
            /// </summary>
            /// <param name="context">The context of the copy operation.</param>
            /// <returns>
            /// An instance that is equal to the current instance in every way.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new EquationOfTheEquinoxesEvaluator(this, context);
            }

            #region Public Functions

            /// <summary>
            /// Determines whether the given date is within the availability of this instance.
            /// </summary>
            /// <param name="date">The date to test.</param>
            /// <returns>
            /// <c>true</c> if the given date falls within the availability of this instance; otherwise <c>false</c>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <summary>
            /// Calculates a time interval collection that represents the available times for this provider within
            /// the considered interval.
            /// </summary>
            /// <param name="consideredIntervals">The times that should be considered.</param>
            /// <returns>
            /// A collection of <see cref="TimeInterval" /> instances that specify the intersection of
            /// the availability of this provider and the considered intervals.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Evaluates the value of the object that is represented by the provider at the specified epoch.
            /// </summary>
            /// <param name="date">The epoch for which to evaluate the provider.</param>
            /// <returns>The value at the specified epoch.</returns>
            public override double Evaluate(JulianDate date)
            {
                Nutation nutation = m_nutationEvaluator.Evaluate(date);
                Precession precession = m_precessionEvaluator.Evaluate(date);

                // The result is in radians: Δψ·cos(mean obliquity) plus the two Omega
                // complementary terms.
                return (nutation.Longitude * Math.Cos(precession.MeanObliquity)) +
                       (s_coefficientOfSineOmega * Math.Sin(nutation.Omega)) +
                       (s_coefficientOfSineTwiceOmega * Math.Sin(2 * nutation.Omega));
            }

            /// <summary>
            /// Computes the motion over the specified dates.
            /// </summary>
            /// <param name="x">The date or dates to evaluate.</param>
            /// <param name="order">The desired order of the motion to output.</param>
            /// <returns>
            /// An instance of type <see cref="Motion{T}" />.
            /// </returns>
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                return new Motion<double>(Evaluate(x));
            }

            #endregion

            #region Disposable
            ///<summary>
            ///Releases unmanaged resources and performs other cleanup operations before the
            ///<see cref="DisposableObject" /> is reclaimed by garbage collection. 
            ///</summary>
            ///<param name="disposing">A Boolean indicating whether the method has been called directly 
            ///or indirectly by a user's code. If <paramref name="disposing" /> is true, the method was 
            ///called directly and both managed and unmanaged resources can be disposed. If <paramref name="disposing" /> 
            ///is false, only the unmanaged resources should be disposed.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing) {
                    // This instance owns its inner evaluators, so disposing it also disposes them.
                    m_nutationEvaluator.Dispose();
                    m_precessionEvaluator.Dispose();
                }
            }
            #endregion
        }

        /// <summary>
        /// Encapsulates the computation of the Greenwich true sidereal time at a specified date.
        /// </summary>
        /// <remarks>
        /// This object is a shared reference and it will be automatically disposed by the system at the end of its useful lifetime.
        /// If you need to ensure that it is disposed before that time, please create all your <see cref="IEvaluator"/> derived objects
        /// within a using block using <see cref="EvaluatorGroup"/>.
        /// </remarks>
        private sealed class GreenwichTrueSiderealTimeEvaluator : MotionEvaluator<double>
        {
            private MotionEvaluator<double> m_evaluator;

            #region IFunction Properties
            /// <summary>
            /// Gets a value indicating whether <see cref="MotionEvaluator{T}.Evaluate(JulianDate)"/> is safe to call 
            /// from multiple threads simultaneously.
            /// </summary>
            public override bool IsThreadSafe
            {
                get
                {
                    return m_evaluator.IsThreadSafe;
                }
            }
            #endregion

            #region IEvaluator Properties
            /// <summary>
            /// Gets a value indicating if this evaluator is a constant or time varying evaluator.
            /// </summary>
            /// <value>
            /// <c>true</c> if this instance is a time varying evaluator and can return different values for two identical
            /// requests for different dates; otherwise, <c>false</c> if this instance is a constant evaluator and will always
            /// return the same values for identical requests..
            /// </value>
            public override bool IsTimeVarying
            {
                get
                {
                    // GMST always changes with date, so the evaluator is time varying whatever the
                    // inner evaluator reports.
                    return true;
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the <see cref="GreenwichTrueSiderealTimeEvaluator"/> class with the given parameters
            /// </summary>
            /// <param name="evaluator">The equation of the equinoxes evaluator.</param>
            public GreenwichTrueSiderealTimeEvaluator(MotionEvaluator<double> evaluator)
            {
                this.m_evaluator = evaluator;
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="GreenwichTrueSiderealTimeEvaluator"/> class with the same parameters as the existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">The context of the copy operation.</param>
            public GreenwichTrueSiderealTimeEvaluator(GreenwichTrueSiderealTimeEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                this.m_evaluator = existingInstance.m_evaluator;
                this.UpdateEvaluatorReferences(context);
            }
            #endregion

            /// <summary>
            /// Updates the evaluator references contained in this evaluator, to point at the
            /// corresponding clones in a cloned evaluator group.
            /// </summary>
            /// <param name="context">The context of the copy operation.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                this.m_evaluator = context.UpdateReference(this.m_evaluator);
            }

            /// <summary>
            /// Creates an exact copy of this instance.
            /// </summary>
            /// <param name="context">The context of the copy operation.</param>
            /// <returns>
            /// An instance that is equal to the current instance in every way.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new GreenwichTrueSiderealTimeEvaluator(this, context);
            }

            #region Public Functions

            /// <summary>
            /// Determines whether the given date is within the availability of this instance.
            /// </summary>
            /// <param name="date">The date to test.</param>
            /// <returns>
            /// <c>true</c> if the given date falls within the availability of this instance; otherwise <c>false</c>.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <summary>
            /// Calculates a time interval collection that represents the available times for this provider within
            /// the considered interval.
            /// </summary>
            /// <param name="consideredIntervals">The times that should be considered.</param>
            /// <returns>
            /// A collection of <see cref="TimeInterval" /> instances that specify the intersection of
            /// the availability of this provider and the considered intervals.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <summary>
            /// Evaluates the value of the object that is represented by the provider at the specified epoch.
            /// </summary>
            /// <param name="date">The epoch for which to evaluate the provider.</param>
            /// <returns>The value at the specified epoch.</returns>
            public override double Evaluate(JulianDate date)
            {
                double gmst = IersTechnicalNote21.GetGreenwichMeanSiderealTime(date);
                double eqnEqx = m_evaluator.Evaluate(date);
                // The equation of the equinoxes in radians is converted to seconds of time (86400
                // s per 2π) so that it can be added to GMST, which is in seconds. The sum is not
                // wrapped.
                return gmst + eqnEqx * TimeConstants.SecondsPerDay / Constants.TwoPi;            
            }

            /// <summary>
            /// Computes the motion over the specified dates.
            /// </summary>
            /// <param name="x">The date or dates to evaluate.</param>
            /// <param name="order">The desired order of the motion to output.</param>
            /// <returns>
            /// An instance of type <see cref="Motion{T}" />.
            /// </returns>
            public override Motion<double> Evaluate(JulianDate x, int order)
            {
                return new Motion<double>(Evaluate(x));
            }

            #endregion

            #region Disposable
            ///<summary>
            ///Releases unmanaged resources and performs other cleanup operations before the
            ///<see cref="DisposableObject" /> is reclaimed by garbage collection. 
            ///</summary>
            ///<param name="disposing">A Boolean indicating whether the method has been called directly 
            ///or indirectly by a user's code. If <paramref name="disposing" /> is true, the method was 
            ///called directly and both managed and unmanaged resources can be disposed. If <paramref name="disposing" /> 
            ///is false, only the unmanaged resources should be disposed.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing) {
                    m_evaluator.Dispose();
                }
            }
            #endregion
        }
        #endregion
    }
}
