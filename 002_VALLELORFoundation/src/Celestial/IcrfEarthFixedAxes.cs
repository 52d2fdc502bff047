using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// A class to perform celestial path transformations from an Earth fixed (TIRF or ITRF) frame to an
    /// inertial or celestial system (ICRF), or from the inertial to Earth fixed.
    /// </summary>
        internal class IcrfEarthFixedAxes : Axes
        {
        #region Constructor

        /// <summary>
        /// Constructs an IcrfEarthFixed transformation from a pseudo-fixed frame to ICRF.
        /// </summary>
        /// <param name="pseudoFixedAxes">
        /// The readonly Earth pseudo-fixed frame to use as reference. This must be a pseudo-fixed
        /// frame such as ITRF or TIRF, and not J2000 or some other inertial frame.
        /// </param>
        /// <param name="earth">The defining parameter.</param>
        /// <param name="computeICRF">If true, computes ICRF, otherwise computes the Earth fixed complement
        /// of ICRF data.</param>
        public IcrfEarthFixedAxes(Axes pseudoFixedAxes, EarthCentralBody earth, bool computeICRF)
        {
            m_pseudoFixedAxes = pseudoFixedAxes;
            m_earth = earth;
            m_computeICRF = computeICRF;
        }

        /// <summary>
        /// The direction flag is a value and is copied directly. The referenced objects go through
        /// the copy context, so shared instances stay shared in the clone.
        /// </summary>
        private IcrfEarthFixedAxes(IcrfEarthFixedAxes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_pseudoFixedAxes = context.UpdateReference(existingInstance.m_pseudoFixedAxes);
            m_earth = context.UpdateReference(existingInstance.m_earth);
            m_computeICRF = existingInstance.m_computeICRF;
        }

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        /// <param name="context">
        /// The context to use while cloning the object.
        /// </param>
        /// <returns>
        /// A new object that is a copy of this instance.
        /// </returns>
        public override object Clone(CopyContext context)
        {
            return new IcrfEarthFixedAxes(this, context);
        }

        #endregion

        #region DefinitionalObject class methods

        /// <include file='../Infrastructure/Definitional.doc.xml' path='doc/method[@name="EnumerateDependencies" and (count(*) = 0 or count(param) = 0)]/node()' />
        /// <param name="enumerator"></param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_earth);
            enumerator.Enumerate(m_pseudoFixedAxes);
        }

        /// <summary>Computes the hash code for the current definition.</summary>
        /// <returns>The computed definition hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The hash includes the whole Earth definition, while the equality check compares only
            // its orientation parameters.
            return HashCode.Combine(
                602666849,
                m_computeICRF.GetHashCode(),
                GetDefinitionHashCode(m_earth),
                GetDefinitionHashCode(m_pseudoFixedAxes));
        }

        /// <summary>When implemented in a derived class, provides a mechanism to determine whether the
        /// definition of the <paramref name="other"/> instance is the same as this instance.</summary>
        /// <remarks>The <paramref name="other"/> parameter can be safely cast to the type of the current derived class
        /// because it will have already been determined to be of the proper type. This method should not check the type
        /// as if it is not, it is an unexpected programmer error.</remarks>
        /// <param name="other">Another instance that is the same type as this object.</param>
        /// <returns><see langword="true"/> if both instances are the same and <see langword="false"/> if they are not.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            IcrfEarthFixedAxes otherDefinitionalObject = other as IcrfEarthFixedAxes;

            // Earth is compared only by its orientation parameters, since those are all the
            // evaluator consumes. Two different Earth objects with the same parameters count as
            // the same definition.
            return otherDefinitionalObject != null &&
                   (DefinitionalObject.AreSameDefinition(otherDefinitionalObject.m_earth.OrientationParameters, m_earth.OrientationParameters) &&
                    DefinitionalObject.AreSameDefinition(otherDefinitionalObject.m_pseudoFixedAxes, m_pseudoFixedAxes) &&
                    otherDefinitionalObject.m_computeICRF == m_computeICRF);
        }

        /// <summary>When implemented in a derived class, freezes the aggregated objects.
        /// Called by <see cref="DefinitionalObject.Freeze"/>; callers inside <c>VALLELOR.Foundation</c> may call <see cref="DefinitionalObject.Freeze"/>
        /// with <paramref name="alsoFreezeAggregatedObjects"/> <see langword="false"/> to bypass this method.</summary>
        protected override void FreezeAggregatedObjects()
        {
            m_earth.Freeze();

            // The self-reference check keeps freezing from recursing when this instance was given
            // itself as the pseudo-fixed axes.
            if (!object.ReferenceEquals(this, m_pseudoFixedAxes))
            {
                m_pseudoFixedAxes.Freeze();
            }
        }

        #endregion

        #region Axes class methods

        /// <summary>Gets the relative relationship between this and a referenced axes.</summary>
        /// <param name="group">Optional evaluator group to use when an <see cref="Evaluator"/> needs to be constructed.</param>
        /// <returns>The evaluator.</returns>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // Evaluator creation is keyed on the pseudo-fixed axes, the orientation parameters and
            // the direction flag. The group can therefore share one evaluator among definitions
            // with equal inputs.
            return group.CreateEvaluator<AxesEvaluator, Axes, EarthOrientationParameters, bool>(CreateEvaluator, m_pseudoFixedAxes, m_earth.OrientationParameters, m_computeICRF);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group, Axes pseudoFixedAxes, EarthOrientationParameters eop, bool computeICRF)
        {
            return new Evaluator(eop, pseudoFixedAxes, computeICRF);
        }

        #endregion

        #region Fields

        private EarthCentralBody m_earth;
        private Axes m_pseudoFixedAxes;
        private bool m_computeICRF;

        #endregion

        #region Evaluator

#pragma warning disable 618
        /// <summary>
        /// Rotates between the pseudo-fixed frame and ICRF using polar motion plus the drift term.
        /// It holds no mutable state after construction, which is why it reports itself as thread
        /// safe.
        /// </summary>
        private class Evaluator : AxesEvaluator
        {
            #region Properties

            /// <summary>
            /// Gets the intervals of time in which <see cref="Axes.GetEvaluator(Foundation.Infrastructure.EvaluatorGroup)"/> can be called and the returned evaluator
            /// will compute the relationship between <see cref="Axes"/>. The returned
            /// collection of intervals is guaranteed not to change.
            /// </summary>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_definedInIntervals; }
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator is safe to call from any thread.
            /// Evaluators that use an <see cref="EvaluatorGroup"/> may not be thread safe.
            /// </summary>
            public override bool IsThreadSafe
            {
                get { return true; }
            }

            /// <summary>
            /// Indicates whether this evaluator uses the date parameter to calculate the relationship between
            /// <see cref="Axes"/>. If <see langword="false"/> the
            /// relationship is constant and <paramref name="date"/> parameter of
            /// <see cref="AxesEvaluator.Evaluate(Foundation.Time.JulianDate)"/> will be ignored.
            /// </summary>
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            #endregion

            #region Constructor

            public Evaluator(EarthOrientationParameters eop, Axes pseudoFixed, bool computeICRF)
            {
                m_eop = eop;
                // The defined-in interval is fixed to the pseudo-fixed axes for all time.
                m_definedInIntervals = CreateConstantDefinedIn(pseudoFixed);
                m_computeICRF = computeICRF;
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedInIntervals = context.UpdateReference(existingInstance.m_definedInIntervals);
                m_eop = context.UpdateReference(existingInstance.m_eop);
                m_computeICRF = existingInstance.m_computeICRF;
            }
            #endregion

            /// <summary>
            /// Returns true if this evaluator can compute the <paramref name="date"/> parameter provided;
            /// false, otherwise.
            /// </summary>
            public override bool IsAvailable(JulianDate date)
            {
                // Every date is reported as available. A missing orientation source is only
                // detected when Evaluate runs.
                return true;
            }

            /// <summary>
            /// Returns the intervals during which this evaluator may return valid (i.e. not null) values.
            /// The returned collection will only include intervals on or within
            /// the <paramref name="consideredIntervals"/>.
            /// The availability intervals are not guaranteed to be more specific
            /// than true continuity. Evaluators that are <see cref="AxesEvaluator.IsTimeVarying"/> = <see langword="true"/> may
            /// or may not be able to evaluate for all or portions of the considered intervals.
            /// </summary>
            /// <param name="consideredIntervals">Intervals to consider or check against evaluator.</param>
            /// <returns>The TimeIntervalCollection of intervals the <paramref name="consideredIntervals"/> which this evaluator can perform an evaluation.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Availability is never narrowed, so the considered intervals are returned
                // unchanged.
                return consideredIntervals;
            }

            /// <summary>
            /// Called when this object and its map of previously copied, referenced objects
            /// has been cloned.  This method can be used to fix references in the cloned 
            /// object that weren't available at the time that the context was copied.  
            /// </summary>
            /// <param name="context">Copy context map containing references.</param>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            /// <summary>
            /// Creates a new object that is a copy of the current instance.
            /// </summary>
            /// <param name="context">The context to use while cloning the object.</param>
            /// <returns>
            /// A new object that is a copy of this instance.
            /// </returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Releases resources associated with this evaluator.
            /// </summary>
            /// <filterpriority>2</filterpriority>
            protected override void Dispose(bool disposing)
            {
            }

            #region Evaluation

            /// <summary>
            /// Evaluates the orientation of these axes at the specified date.
            /// </summary>
            /// <param name="date">Date at which to evaluate the axes.</param>
            /// <returns>The rotation between the Earth fixed and the ICRF axes.</returns>
            /// <exception cref="InvalidOperationException">No EOP data is available to this
            /// object.
            /// </exception>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // Without orientation parameters neither direction can be computed, so evaluation
                // fails rather than returning an identity.
                if (m_eop == null)
                    throw new InvalidOperationException(ModelsLocalization.EarthFixedTransformationEopNotInContext);

                // Pole offsets from the orientation data come in arcseconds and are converted to
                // radians before the trigonometry.
                Rectangular poleWander = m_eop.ComputePoleWander(date).Multiply(Constants.RadiansPerArcSecond);
                Matrix3By3 rotM = ComputePoleWanderMtx(date, poleWander);
                // The same matrix serves both directions. The conjugate gives the inverse rotation
                // toward ICRF.
                if (m_computeICRF)
                    return new UnitQuaternion(rotM).Conjugate();

                return new UnitQuaternion(rotM);
            }

            /// <summary>
            /// Evaluates the relative <see cref="Axes"/>.
            /// </summary>
            /// <param name="date">Date at which to evaluate the axes.</param>
            /// <param name="order">Number of time derivatives of velocity to return. A value of 0 will result in
            /// Motion including only the rotation. A value of 1 will also include
            /// the angular velocity, and so on.</param>
            /// <returns>Motion that specifies this orientation and order of its time derivatives with respect to the target.</returns>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, int order)
            {
                UnitQuaternion rotation = Evaluate(date);

                // An order of zero or less returns the rotation with an empty derivative array.
                if (order <= 0)
                    return new Motion<UnitQuaternion, Cartesian>(rotation, new Cartesian[0]);

                // The array holds one entry per requested derivative order, so order 1 gives a
                // single angular-velocity entry.
                Cartesian[] motion = new Cartesian[order];
                // Polar motion is taken as still: the entries stay at the default zero Cartesian.
                // The Earth's rate belongs to the pseudo-fixed axes these are defined in.
                return new Motion<UnitQuaternion, Cartesian>(rotation, motion);
            }

            private Matrix3By3 ComputePoleWanderMtx(JulianDate date, Rectangular poleWander)
            {
                double cosX = Math.Cos(poleWander.X);
                double cosY = Math.Cos(poleWander.Y);
                double sinX = Math.Sin(poleWander.X);
                double sinY = Math.Sin(poleWander.Y);

                double julianCenturies, precessionCorrection, cosa, sina;

                // The century count is measured in Terrestrial Time on both sides, so the date and
                // the J2000 epoch share one time scale before subtracting.
                JulianDate tt = date.ToTimeStandard(TimeStandard.TerrestrialTime);
                JulianDate epoch = TimeConstants.J2000;
                // Elapsed days from J2000, which the next line turns into Julian centuries of
                // 36525 days.
                julianCenturies = tt.Subtract(epoch.ToTimeStandard(TimeStandard.TerrestrialTime)).TotalDays;
                julianCenturies /= TimeConstants.DaysPerJulianCentury;
                
                // The drift correction applies only toward ICRF and grows linearly with time from
                // J2000: -4.7e-5 arcseconds per Julian century, converted to radians. One century
                // after J2000 it is about -2.28e-10 radians; the fixed-frame direction uses zero.
                precessionCorrection = m_computeICRF ? -4.7e-5 * julianCenturies * Constants.RadiansPerDegree / Constants.SecondsPerDegree : 0.0;

                cosa = Math.Cos(precessionCorrection);
                sina = Math.Sin(precessionCorrection);
                // The first two rows combine polar motion with a rotation about the Z axis by the
                // drift angle. With a zero angle (cosa = 1, sina = 0), the matrix reduces to the
                // pure polar-motion rotation built from the X and Y pole offsets.
                Matrix3By3 rotM = new Matrix3By3(
                    cosX * cosa, -cosY * sina + sinY * sinX * cosa, -sinY * sina - cosY * sinX * cosa,
                    cosX * sina, cosY * cosa + sinY * sinX * sina, sinY * cosa - cosY * sinX * sina,
                    sinX, -sinY * cosX, cosY * cosX);
                return rotM;
            }

            #endregion

            #region Fields

            private TimeIntervalCollection<Axes> m_definedInIntervals;
            private EarthOrientationParameters m_eop;
            private bool m_computeICRF;

            #endregion
        }
#pragma warning restore 618
        #endregion
    }
}
