using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators
{
#pragma warning disable 1591
    /// <summary>
    /// A <see cref="Propagator"/> that propagates using the two body equations.
    /// </summary>
    public sealed class TwoBodyPropagator : CartesianOnePointPropagator
    {
        #region Fields

        /// <summary>
        /// This caps every Kepler solver loop, and the evaluators throw InvalidOperationException
        /// once it is exceeded.
        /// </summary>
        private static readonly int s_maximumIterations = 1000;

        private ReferenceFrame m_referenceFrame;
        private Motion<Cartesian> m_elements;
        private JulianDate m_orbitEpoch;
        private double m_gravitationalParameter;

        #endregion

        #region Properties

        /// <summary>
        /// Represents the original (or initial) epoch of the orbit.
        /// </summary>
        public JulianDate OrbitEpoch
        {
            get
            {
                return m_orbitEpoch;
            }

            set
            {
                ThrowIfFrozen();
                m_orbitEpoch = value;
            }
        }

        /// <summary>
        /// The <see cref="Geometry.ReferenceFrame"/> of the object.
        /// </summary>
        /// <remarks>
        /// The reference frame is used only to change the current orientation of the output elements
        ///     (as compared to what is in the input elements).</remarks>
        public ReferenceFrame ReferenceFrame
        {
            get
            {
                return m_referenceFrame;
            }

            set
            {
                ThrowIfFrozen();
                m_referenceFrame = value;
            }
        }

        /// <summary>
        /// Gets or sets the current position and velocity (and higher order derivatives if provided) of the object expressed in the
        ///     <see cref="ReferenceFrame">reference frame</see>.  The returned value includes the
        ///     <see cref="Cartesian.PositionOnly">position vector</see>.
        /// </summary>
        public Motion<Cartesian> InitialConditions
        {
            get
            {
                return m_elements;
            }

            set
            {
                ThrowIfFrozen();
                m_elements = value;
            }
        }

        /// <summary>
        /// Gets the gravitational parameter (GM) of the primary body.
        /// </summary>
        public double GravitationalParameter
        {
            get { return m_gravitationalParameter; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoBodyPropagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch of the two body.</param>
        /// <param name="referenceFrame">The reference frame that the position and velocity are defined in.</param>
        /// <param name="initialConditions">The position and velocity of the two body at the orbit epoch.</param>
        /// <param name="gravitationalParameter">The universal gravitational constant times the mass of primary body
        ///     (e.g. GM).</param>
        /// <exception cref="ArgumentException">The <paramref name="initialConditions"/> must include the velocity.</exception>
        /// <remarks>
        /// The <paramref name="gravitationalParameter">gravitational parameter</paramref> is the
        ///     [universal gravitational constant](xref:VALLELOR.Foundation.Astrodynamics.Constants.UniversalGravitationalConstant)
        ///     times the [mass](xref:VALLELOR.Foundation.Coordinates.Mass) of the primary body: &mu; = GM.   When orbiting the Earth
        ///     it is often referred to as <b>&mu;</b> or <c>GM</c>, when orbiting other celestial bodies it is often referred to
        ///     as <c>GM</c> with the subscript of the body name.
        ///
        /// The <paramref name="orbitEpoch"/> is used along with the <paramref name="initialConditions"/> to determine the
        ///     orbital motion of the object as time progresses.
        ///
        /// The <paramref name="referenceFrame">reference frame</paramref> is used only to change the orientation of the results
        ///     from the propagator. The propagation is done using an inertial reference frame
        ///     ([Reference Frame](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.Inertial)).  If the
        ///     <paramref name="initialConditions"/> are already in an inertial frame(
        ///     [ICRF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameTreeRoot.Icrf),
        ///     [MODTrue of Date](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.ModTrueOfDate), etc.), then this is typically set to
        ///     the inertial frame of the <paramref name="initialConditions"/>.   If the <paramref name="initialConditions"/> are
        ///     given in a rotating reference frame
        ///     ([PEF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.PseudoEarthFixed),
        ///     [Bodyfixed](xref:VALLELOR.Foundation.Geometry.ReferenceFrame.BodyFixed), etc.), then this can still be set this value
        ///     to an inertial reference frame (typically  the inertial reference frame of the
        ///     <paramref name="orbitEpoch"/>).
        /// </remarks>
        public TwoBodyPropagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, Motion<Cartesian> initialConditions, double gravitationalParameter)
        {
            // Order 0 means position only. Every orbit type needs velocity to find h, p and Dzero,
            // so position-only input is rejected here.
            if (initialConditions.Order < 1)
                throw new ArgumentException(ModelsLocalization.ElementsAtEpochMustIncludeVelocity, nameof(initialConditions));

            m_orbitEpoch = orbitEpoch;
            m_referenceFrame = referenceFrame;
            m_elements = initialConditions;
            m_gravitationalParameter = gravitationalParameter;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoBodyPropagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch of the two body.</param>
        /// <param name="referenceFrame">The reference frame that the angular rates are defined in.</param>
        /// <param name="elements">The keplerian elements of the two body at the orbit epoch.</param>
        /// <remarks>
        /// The <paramref name="orbitEpoch"/> is used along with the <paramref name="elements"/> to determine the
        ///     orbital motion of the object as time progresses.
        ///
        /// The <paramref name="referenceFrame">reference frame</paramref> is used only to change the orientation of the results
        ///     from the propagator. The propagation is done using an inertial reference frame
        ///     ([Reference Frame](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.Inertial)).  If the
        ///     <paramref name="elements"/> are already in an inertial frame(
        ///     [ICRF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameTreeRoot.Icrf),
        ///     [MODTrue of Date](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.ModTrueOfDate), etc.), then this is typically set to
        ///     the inertial frame of the <paramref name="elements"/>.   If the <paramref name="elements"/> are
        ///     given in a rotating reference frame
        ///     ([PEF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.PseudoEarthFixed),
        ///     [Bodyfixed](xref:VALLELOR.Foundation.Geometry.ReferenceFrame.BodyFixed), etc.), then this can still be set this value
        ///     to an inertial reference frame (typically  the inertial reference frame of the
        ///     <paramref name="orbitEpoch"/>).
        /// </remarks>
        public TwoBodyPropagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, KeplerianElements elements)
            : this(orbitEpoch, referenceFrame, elements.ToCartesian(), elements.GravitationalParameter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoBodyPropagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch of the two body.</param>
        /// <param name="referenceFrame">The reference frame that the angular rates are defined in.</param>
        /// <param name="elements">The keplerian elements of the two body at the orbit epoch.</param>
        /// <remarks>
        /// The <paramref name="orbitEpoch"/> is used along with the <paramref name="elements"/> to determine the
        ///     orbital motion of the object as time progresses.
        ///
        /// The <paramref name="referenceFrame">reference frame</paramref> is used only to change the orientation of the results
        ///     from the propagator. The propagation is done using an inertial reference frame
        ///     ([Reference Frame](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.Inertial)).  If the
        ///     <paramref name="elements"/> are already in an inertial frame(
        ///     [ICRF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameTreeRoot.Icrf),
        ///     [MODTrue of Date](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.ModTrueOfDate), etc.), then this is typically set to
        ///     the inertial frame of the <paramref name="elements"/>.   If the <paramref name="elements"/> are
        ///     given in a rotating reference frame
        ///     ([PEF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.PseudoEarthFixed),
        ///     [Bodyfixed](xref:VALLELOR.Foundation.Geometry.ReferenceFrame.BodyFixed), etc.), then this can still be set this value
        ///     to an inertial reference frame (typically  the inertial reference frame of the
        ///     <paramref name="orbitEpoch"/>).
        /// </remarks>
        public TwoBodyPropagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, ModifiedKeplerianElements elements)
            : this(orbitEpoch, referenceFrame, elements.ToCartesian(), elements.GravitationalParameter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoBodyPropagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch of the two body.</param>
        /// <param name="referenceFrame">The reference frame that the angular rates are defined in.</param>
        /// <param name="elements">The equinoctial elements of the two body at the orbit epoch.</param>
        /// <remarks>
        /// The <paramref name="orbitEpoch"/> is used along with the <paramref name="elements"/> to determine the
        ///     orbital motion of the object as time progresses.
        ///
        /// The <paramref name="referenceFrame">reference frame</paramref> is used only to change the orientation of the results
        ///     from the propagator. The propagation is done using an inertial reference frame
        ///     ([Reference Frame](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.Inertial)).  If the
        ///     <paramref name="elements"/> are already in an inertial frame(
        ///     [ICRF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameTreeRoot.Icrf),
        ///     [MODTrue of Date](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.ModTrueOfDate), etc.), then this is typically set to
        ///     the inertial frame of the <paramref name="elements"/>.   If the <paramref name="elements"/> are
        ///     given in a rotating reference frame
        ///     ([PEF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.PseudoEarthFixed),
        ///     [Bodyfixed](xref:VALLELOR.Foundation.Geometry.ReferenceFrame.BodyFixed), etc.), then this can still be set this value
        ///     to an inertial reference frame (typically  the inertial reference frame of the
        ///     <paramref name="orbitEpoch"/>).
        /// </remarks>
        public TwoBodyPropagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, EquinoctialElements elements)
            : this(orbitEpoch, referenceFrame, elements.ToCartesian(), elements.GravitationalParameter)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TwoBodyPropagator"/> class.
        /// </summary>
        /// <param name="orbitEpoch">The orbit epoch of the two body.</param>
        /// <param name="referenceFrame">The reference frame that the angular rates are defined in.</param>
        /// <param name="elements">The Delaunay normalized elements of the two body at the orbit epoch.</param>
        /// <remarks>
        /// The <paramref name="orbitEpoch"/> is used along with the <paramref name="elements"/> to determine the
        ///     orbital motion of the object as time progresses.
        ///
        /// The <paramref name="referenceFrame">reference frame</paramref> is used only to change the orientation of the results
        ///     from the propagator. The propagation is done using an inertial reference frame
        ///     ([Reference Frame](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.Inertial)).  If the
        ///     <paramref name="elements"/> are already in an inertial frame(
        ///     [ICRF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameTreeRoot.Icrf),
        ///     [MODTrue of Date](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.ModTrueOfDate), etc.), then this is typically set to
        ///     the inertial frame of the <paramref name="elements"/>.   If the <paramref name="elements"/> are
        ///     given in a rotating reference frame
        ///     ([PEF](xref:VALLELOR.Foundation.Geometry.ReferenceFrameSingletons.PseudoEarthFixed),
        ///     [Bodyfixed](xref:VALLELOR.Foundation.Geometry.ReferenceFrame.BodyFixed), etc.), then this can still be set this value
        ///     to an inertial reference frame (typically  the inertial reference frame of the
        ///     <paramref name="orbitEpoch"/>).
        /// </remarks>
        public TwoBodyPropagator(JulianDate orbitEpoch, ReferenceFrame referenceFrame, DelaunayElements elements)
            : this(orbitEpoch, referenceFrame, elements.ToCartesian(), elements.GravitationalParameter)
        {
        }

        private TwoBodyPropagator(TwoBodyPropagator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            m_elements = existingInstance.m_elements;
            m_gravitationalParameter = existingInstance.m_gravitationalParameter;
            m_orbitEpoch = existingInstance.m_orbitEpoch;
            // The frame goes through the copy context, so a deep copy can remap it. The other
            // fields are values or are shared as they stand.
            m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
        }
        #endregion

        #region Cloning
        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new TwoBodyPropagator(this, context);
        }
        #endregion

        #region DefinitionalObject

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfCartesianOnePointPropagatorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_referenceFrame);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCode()
        {
            return HashCode.Combine( 1638134709,
                                    m_elements.GetHashCode(),
                                    m_orbitEpoch.GetHashCode(),
                                    DefinitionalObject.GetDefinitionHashCode(m_referenceFrame),
                                    m_gravitationalParameter.GetHashCode());
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(CartesianOnePointPropagator other)
        {
            // Two instances have the same definition only when mu, the epoch, the initial motion
            // and the frame all match. The hash code must use these same fields to stay consistent
            // with this check.
            TwoBodyPropagator otherCasted = other as TwoBodyPropagator;
            return (otherCasted != null) &&
                   (m_gravitationalParameter == otherCasted.m_gravitationalParameter) &&
                   DefinitionalObject.AreSameDefinition(m_elements, otherCasted.m_elements) &&
                   m_orbitEpoch.IsIdentical(otherCasted.m_orbitEpoch) &&
                   DefinitionalObject.AreSameDefinition(m_referenceFrame, otherCasted.m_referenceFrame);
        }
        #endregion

        #region Get Evaluator

        /// <inheritdoc />
        public override MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            // The group caches evaluators, so CreateEvaluator may run once and be shared. The
            // evaluator copies the property values at creation, so later changes to this
            // propagator do not reach it.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private MotionEvaluator<Cartesian> CreateEvaluator(EvaluatorGroup group)
        {
            OnePointEvaluator evaluator = new OnePointEvaluator(InitialConditions,
                                                     OrbitEpoch, GravitationalParameter, ReferenceFrame);

            return evaluator;
        }
        #endregion

        /// <inheritdoc />
        protected override ReferenceFrame GetMotionReferenceFrame()
        {
            return ReferenceFrame;
        }

        // Right now, this is an initialization only parameter in one-point support.  To avoid that, one would need to
        // cache evaluated points and re-evaluate the initialization parameters to see if they've changed (via identity).  If
        // the initialization parameters have changed, clear the cache.
        private class OnePointEvaluator : MotionEvaluator<Cartesian>
        {
            #region Fields
            private Motion<Cartesian> m_elements;
            private JulianDate m_orbitEpoch;
            private double m_gravitationalParameter;
            private ReferenceFrame m_frame;

            private double m_meanMotion;
            private double m_eccentricity;
            private double m_C;
            private double m_S;
            private double m_semimajor;
            private double m_rzero;
            private double m_Dzero;
            private double m_sqrtmu;
            private double m_Mzero;
            private double m_sqrta;
            private Cartesian m_Uzerovec;

            private OrbitType m_orbitType;
            #endregion

            #region Properties

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get { return true; }
            }

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return true; }
            }

            #endregion

            #region Constructor
            public OnePointEvaluator(Motion<Cartesian> initialConditions, JulianDate epoch, double gravity, ReferenceFrame frame)
            {
                m_elements = initialConditions;
                m_orbitEpoch = epoch;
                m_gravitationalParameter = gravity;
                m_frame = frame;

                CalculateValuesFromElements();
            }
            #endregion

            #region Copying

            protected OnePointEvaluator(OnePointEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_elements = existingInstance.m_elements;
                m_orbitEpoch = existingInstance.m_orbitEpoch;
                m_frame = context.UpdateReference(existingInstance.m_frame);
                m_gravitationalParameter = existingInstance.m_gravitationalParameter;

                m_C = existingInstance.m_C;
                m_Dzero = existingInstance.m_Dzero;
                m_eccentricity = existingInstance.m_eccentricity;
                m_meanMotion = existingInstance.m_meanMotion;
                m_Mzero = existingInstance.m_Mzero;
                m_rzero = existingInstance.m_rzero;
                m_S = existingInstance.m_S;
                m_semimajor = existingInstance.m_semimajor;
                m_sqrta = existingInstance.m_sqrta;
                m_sqrtmu = existingInstance.m_sqrtmu;
                m_Uzerovec = existingInstance.m_Uzerovec;
                m_orbitType = existingInstance.m_orbitType;
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                //  There is no additional work to do here since the position only evaluator doesn't hold on to anything
                //  besides simple values 
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new OnePointEvaluator(this, context);
            }
            #endregion

            #region Evaluate

            public override Cartesian Evaluate(JulianDate date)
            {
                return EvaluateOnePoint(date);
            }

            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                return EvaluateOnePoint(x, order);
            }
            #endregion

            #region Dispose
            protected override void Dispose(bool disposing)
            {
                //  There is no need to dispose anything here since the position only evaluator doesn't hold on to anything
                //  besides simple values 
            }
            #endregion

            #region Availability
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Analytic propagation is defined at every date, both before and after the epoch.
                return TimeIntervalCollection.Infinite;
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }
            #endregion

            #region Private

            private Cartesian EvaluateOnePoint(JulianDate date)
            {
                // m_orbitType is fixed once in CalculateValuesFromElements. The default case can
                // be reached only if a new enum member is added without a matching evaluator.
                switch (m_orbitType)
                {
                    case OrbitType.RectilinearParabolic:
                        return EvaluateRectilinearParabolic(date);
                    case OrbitType.RectilinearElliptical:
                        return EvaluateRectilinearElliptical(date);
                    case OrbitType.RectilinearHyperbolic:
                        return EvaluateRectilinearHyperbolic(date);
                    case OrbitType.Parabolic:
                        return EvaluateParabolic(date);
                    case OrbitType.Elliptical:
                        return EvaluateElliptical(date);
                    case OrbitType.Hyperbolic:
                        return EvaluateHyperbolic(date);
                    default:
                        throw new UnsupportedCaseException();
                }
            }

            private Motion<Cartesian> EvaluateOnePoint(JulianDate date, int order)
            {
                switch (m_orbitType)
                {
                    case OrbitType.RectilinearParabolic:
                        return EvaluateRectilinearParabolic(date, order);
                    case OrbitType.RectilinearElliptical:
                        return EvaluateRectilinearElliptical(date, order);
                    case OrbitType.RectilinearHyperbolic:
                        return EvaluateRectilinearHyperbolic(date, order);
                    case OrbitType.Parabolic:
                        return EvaluateParabolic(date, order);
                    case OrbitType.Elliptical:
                        return EvaluateElliptical(date, order);
                    case OrbitType.Hyperbolic:
                        return EvaluateHyperbolic(date, order);
                    default:
                        throw new UnsupportedCaseException();
                }
            }

            private Cartesian EvaluateElliptical(JulianDate date)
            {
                double deltaSeconds = m_orbitEpoch.SecondsDifference(date);
                double meanAnomaly = deltaSeconds * m_meanMotion;
                // Reducing M to within 2π loses nothing, because position depends only on the
                // angle modulo 2π, and the reduction keeps Newton's method near its root. C# %
                // keeps the sign, so M stays negative for dates before the epoch.
                meanAnomaly %= Constants.TwoPi;
                // The iteration solves for half the change in eccentric anomaly, x = dE/2. In that
                // form Kepler's equation reads x + S sin²x - C sin x cos x = M/2. The first Newton
                // step starts from x = M/2.
                double intermediate = 0.5 * meanAnomaly;
                double cosv = Math.Cos(intermediate);
                double sinv = Math.Sin(intermediate);
                double E = intermediate - (intermediate + m_S * sinv * sinv - m_C * sinv * cosv - 0.5 * meanAnomaly) /
                    (1.0 + 2.0 * m_S * sinv * cosv - m_C * (1.0 - 2.0 * sinv * sinv));
                // Kepler's equation bounds |dE - M| by roughly 2e. A first Newton step that lands
                // outside this band is clamped to its edge, which prevents divergence at high
                // eccentricity.
                if (Math.Abs(2.0 * E - meanAnomaly) > 2.0 * m_eccentricity)
                {
                    if (2.0 * E > meanAnomaly)
                    {
                        E = 0.5 * meanAnomaly + m_eccentricity;
                    }
                    else
                    {
                        E = 0.5 * meanAnomaly - m_eccentricity;
                    }
                }
                int iterations = 0;
                // Convergence is checked on successive iterates to 1e-8 rad of the half angle. The
                // loop throws once the count passes s_maximumIterations, instead of looping
                // forever.
                while (Math.Abs(E - intermediate) > Constants.Epsilon08)
                {
                    if (iterations > s_maximumIterations)
                    {
                        throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                    }
                    intermediate = E;
                    cosv = Math.Cos(intermediate);
                    sinv = Math.Sin(intermediate);
                    E = intermediate - (intermediate + m_S * sinv * sinv - m_C * sinv * cosv - 0.5 * meanAnomaly) /
                        (1.0 + 2.0 * m_S * sinv * cosv - m_C * (1.0 - 2.0 * sinv * sinv));
                    ++iterations;
                }

                double eccanomalyval = 2.0 * E;
                // rx and ry are the universal-variable quantities a(1 - cos dE) and sqrt(a) sin
                // dE. They feed the Lagrange f and g coefficients, so position = f r0 + g v0 with
                // no rotation to a perifocal frame.
                double rx = m_semimajor * (1.0 - Math.Cos(eccanomalyval));
                double ry = Math.Sqrt(m_semimajor) * Math.Sin(eccanomalyval);

                double fval = 1.0 - rx / m_rzero;
                // g is (ry r0 + rx Dzero)/sqrt(mu). This is the elapsed time, less the part of
                // Kepler's equation carried by f. It has units of seconds.
                double gval = (ry * m_rzero + rx * m_Dzero) / m_sqrtmu;

                Cartesian p = m_elements.Value * fval;
                Cartesian q = m_elements.FirstDerivative * gval;
                return p + q;
            }

            private Motion<Cartesian> EvaluateElliptical(JulianDate date, int order)
            {
                double deltaSeconds = m_orbitEpoch.SecondsDifference(date);
                double meanAnomaly = deltaSeconds * m_meanMotion;
                meanAnomaly %= Constants.TwoPi;
                double intermediate = 0.5 * meanAnomaly;
                double cosv = Math.Cos(intermediate);
                double sinv = Math.Sin(intermediate);
                double E = intermediate - (intermediate + m_S * sinv * sinv - m_C * sinv * cosv - 0.5 * meanAnomaly) /
                    (1.0 + 2.0 * m_S * sinv * cosv - m_C * (1.0 - 2.0 * sinv * sinv));
                if (Math.Abs(2.0 * E - meanAnomaly) > 2.0 * m_eccentricity)
                {
                    if (2.0 * E > meanAnomaly)
                    {
                        E = 0.5 * meanAnomaly + m_eccentricity;
                    }
                    else
                    {
                        E = 0.5 * meanAnomaly - m_eccentricity;
                    }
                }
                int iterations = 0;
                while (Math.Abs(E - intermediate) > Constants.Epsilon08)
                {
                    if (iterations > s_maximumIterations)
                    {
                        throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                    }
                    intermediate = E;
                    cosv = Math.Cos(intermediate);
                    sinv = Math.Sin(intermediate);
                    E = intermediate - (intermediate + m_S * sinv * sinv - m_C * sinv * cosv - 0.5 * meanAnomaly) /
                        (1.0 + 2.0 * m_S * sinv * cosv - m_C * (1.0 - 2.0 * sinv * sinv));
                    ++iterations;
                }

                double eccanomalyval = 2.0 * E;
                double rx = m_semimajor * (1.0 - Math.Cos(eccanomalyval));
                double ry = Math.Sqrt(m_semimajor) * Math.Sin(eccanomalyval);

                double fval = 1.0 - rx / m_rzero;
                double gval = (ry * m_rzero + rx * m_Dzero) / m_sqrtmu;

                Cartesian p = m_elements.Value * fval;
                Cartesian q = m_elements.FirstDerivative * gval;

                Cartesian position = p + q;

                if (order < 1)
                {
                    return new Motion<Cartesian>(position);
                }
                else
                {
                    // The radius at the target time is r = r0 + C rx + Dzero ry. This is the
                    // denominator of fdot and gdot, and the cube of r sets the acceleration. If r0
                    // or r is zero, the velocity becomes infinite.
                    double r = m_rzero + m_C * rx + m_Dzero * ry;
                    double fdval = -m_sqrtmu * ry / r / m_rzero;
                    double gdval = 1.0 - rx / r;

                    Cartesian pd = m_elements.Value * fdval;
                    Cartesian qd = m_elements.FirstDerivative * gdval;
                    Cartesian velocity = pd + qd;

                    if (order >= 2)
                    {
                        // Two-body acceleration is -mu r / |r|^3. Its only other input is
                        // position, so it is exact regardless of the propagation error.
                        double gdd = -m_gravitationalParameter / r / r / r;
                        Cartesian acceleration = position * gdd;

                        return new Motion<Cartesian>(position, velocity, acceleration);
                    }
                    else
                    {
                        return new Motion<Cartesian>(position, velocity);
                    }
                }
            }

            private Cartesian EvaluateHyperbolic(JulianDate date)
            {
                double deltaSeconds = m_orbitEpoch.SecondsDifference(date);
                double meanAnomaly = deltaSeconds * m_meanMotion;
                // The hyperbolic start divides M by C - 1, which is e cosh H0 - 1. This is the
                // slope of the hyperbolic Kepler equation at epoch, so it gives a first guess of
                // half the anomaly change.
                double intermediate = 0.5 * meanAnomaly / (m_C - 1.0);
                double cosv = Math.Cosh(intermediate);
                double sinv = Math.Sinh(intermediate);
                double E = intermediate - (m_S * sinv * sinv + m_C * sinv * cosv - intermediate - 0.5 * meanAnomaly) /
                    (2.0 * m_S * sinv * cosv + m_C * (1.0 + 2.0 * sinv * sinv) - 1.0);
                int iterations = 0;
                while (Math.Abs(E - intermediate) > Constants.Epsilon08)
                {
                    if (iterations > s_maximumIterations)
                    {
                        throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                    }
                    intermediate = E;
                    cosv = Math.Cosh(intermediate);
                    sinv = Math.Sinh(intermediate);
                    E = intermediate - (m_S * sinv * sinv + m_C * sinv * cosv - intermediate - 0.5 * meanAnomaly) /
                        (2.0 * m_S * sinv * cosv + m_C * (1.0 + 2.0 * sinv * sinv) - 1.0);
                    ++iterations;
                }

                double eccanomalyval = 2.0 * E;
                // The semimajor axis is negative for hyperbolic orbits, so -a and sqrt(-a) are
                // positive. rx and ry then play the same roles they have in the elliptical
                // formulas.
                double rx = -m_semimajor * (Math.Cosh(eccanomalyval) - 1.0);
                double ry = Math.Sqrt(-m_semimajor) * Math.Sinh(eccanomalyval);

                double fval = 1.0 - rx / m_rzero;
                double gval = (ry * m_rzero + rx * m_Dzero) / m_sqrtmu;

                Cartesian p = m_elements.Value * fval;
                Cartesian q = m_elements.FirstDerivative * gval;
                return p + q;
            }

            private Motion<Cartesian> EvaluateHyperbolic(JulianDate date, int order)
            {
                double deltaSeconds = m_orbitEpoch.SecondsDifference(date);
                double meanAnomaly = deltaSeconds * m_meanMotion;
                double intermediate = 0.5 * meanAnomaly / (m_C - 1.0);
                double cosv = Math.Cosh(intermediate);
                double sinv = Math.Sinh(intermediate);
                double E = intermediate - (m_S * sinv * sinv + m_C * sinv * cosv - intermediate - 0.5 * meanAnomaly) /
                    (2.0 * m_S * sinv * cosv + m_C * (1.0 + 2.0 * sinv * sinv) - 1.0);
                int iterations = 0;
                while (Math.Abs(E - intermediate) > Constants.Epsilon08)
                {
                    if (iterations > s_maximumIterations)
                    {
                        throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                    }
                    intermediate = E;
                    cosv = Math.Cosh(intermediate);
                    sinv = Math.Sinh(intermediate);
                    E = intermediate - (m_S * sinv * sinv + m_C * sinv * cosv - intermediate - 0.5 * meanAnomaly) /
                        (2.0 * m_S * sinv * cosv + m_C * (1.0 + 2.0 * sinv * sinv) - 1.0);
                    ++iterations;
                }

                double eccanomalyval = 2.0 * E;
                double rx = -m_semimajor * (Math.Cosh(eccanomalyval) - 1.0);
                double ry = Math.Sqrt(-m_semimajor) * Math.Sinh(eccanomalyval);

                double fval = 1.0 - rx / m_rzero;
                double gval = (ry * m_rzero + rx * m_Dzero) / m_sqrtmu;

                Cartesian p = m_elements.Value * fval;
                Cartesian q = m_elements.FirstDerivative * gval;

                Cartesian position = p + q;

                if (order < 1)
                {
                    return new Motion<Cartesian>(position);
                }
                else
                {
                    double r = m_rzero + m_C * rx + m_Dzero * ry;
                    double fdval = -m_sqrtmu * ry / r / m_rzero;
                    double gdval = 1.0 - rx / r;

                    Cartesian pd = m_elements.Value * fdval;
                    Cartesian qd = m_elements.FirstDerivative * gdval;
                    Cartesian velocity = pd + qd;

                    if (order >= 2)
                    {
                        double gdd = -m_gravitationalParameter / r / r / r;
                        Cartesian acceleration = position * gdd;

                        return new Motion<Cartesian>(position, velocity, acceleration);
                    }
                    else
                    {
                        return new Motion<Cartesian>(position, velocity);
                    }
                }
            }

            private Cartesian EvaluateParabolic(JulianDate date)
            {
                double deltaSeconds = m_orbitEpoch.SecondsDifference(date);
                double meanAnomaly = deltaSeconds * m_meanMotion;
                // The parabolic solver uses the universal-variable cubic B³/6 + Dzero B²/2 + r0 B
                // = sqrt(mu) dt. Because m_meanMotion is sqrt(mu), the mean anomaly is simply that
                // time product.
                double B = -meanAnomaly / m_rzero;

                double adot = B - (B * B * B / 6.0 + B * B * m_Dzero / 2.0 + m_rzero * B - meanAnomaly) / (B * B / 2.0 + B * m_Dzero + m_rzero);
                int iterations = 0;
                while (Math.Abs(adot - B) > Constants.Epsilon08)
                {
                    if (iterations > s_maximumIterations)
                    {
                        throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                    }
                    B = adot;
                    adot = B - (B * B * B / 6.0 + B * B * m_Dzero / 2.0 + m_rzero * B - meanAnomaly) /
                             (B * B / 2.0 + B * m_Dzero + m_rzero);
                    ++iterations;
                }

                // For a parabola, rx = B²/2 and ry = B. These feed the same f and g expressions
                // the conic cases use.
                double rx = 0.5 * adot * adot;
                double ry = adot;

                double fval = 1.0 - rx / m_rzero;
                double gval = (ry * m_rzero + rx * m_Dzero) / m_sqrtmu;

                Cartesian p = m_elements.Value * fval;
                Cartesian q = m_elements.FirstDerivative * gval;
                return p + q;
            }

            private Motion<Cartesian> EvaluateParabolic(JulianDate date, int order)
            {
                double deltaSeconds = m_orbitEpoch.SecondsDifference(date);
                double meanAnomaly = deltaSeconds * m_meanMotion;
                double B = -meanAnomaly / m_rzero;

                double adot = B - (B * B * B / 6.0 + B * B * m_Dzero / 2.0 + m_rzero * B - meanAnomaly) / (B * B / 2.0 + B * m_Dzero + m_rzero);
                int iterations = 0;
                while (Math.Abs(adot - B) > Constants.Epsilon08)
                {
                    if (iterations > s_maximumIterations)
                    {
                        throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                    }
                    B = adot;
                    adot = B - (B * B * B / 6.0 + B * B * m_Dzero / 2.0 + m_rzero * B - meanAnomaly) /
                             (B * B / 2.0 + B * m_Dzero + m_rzero);
                    ++iterations;
                }

                double rx = 0.5 * adot * adot;
                double ry = adot;

                double fval = 1.0 - rx / m_rzero;
                double gval = (ry * m_rzero + rx * m_Dzero) / m_sqrtmu;

                Cartesian p = m_elements.Value * fval;
                Cartesian q = m_elements.FirstDerivative * gval;

                Cartesian position = p + q;

                if (order < 1)
                {
                    return new Motion<Cartesian>(position);
                }
                else
                {
                    // In the parabolic case the C coefficient is effectively 1, so r = r0 + rx +
                    // Dzero ry.
                    double r = m_rzero + rx + m_Dzero * ry;
                    double fdval = -m_sqrtmu * ry / r / m_rzero;
                    double gdval = 1.0 - rx / r;

                    Cartesian pd = m_elements.Value * fdval;
                    Cartesian qd = m_elements.FirstDerivative * gdval;
                    Cartesian velocity = pd + qd;

                    if (order >= 2)
                    {
                        double gdd = -m_gravitationalParameter / r / r / r;
                        Cartesian acceleration = position * gdd;

                        return new Motion<Cartesian>(position, velocity, acceleration);
                    }
                    else
                    {
                        return new Motion<Cartesian>(position, velocity);
                    }
                }
            }

            private Cartesian EvaluateRectilinearElliptical(JulianDate date)
            {
                double meanAnomaly = m_Mzero + m_orbitEpoch.SecondsDifference(date) * m_meanMotion;
                double eccanom = meanAnomaly;
                double newanom;

                // Where 1 - cos E is close to zero, the Newton derivative vanishes. The guess is
                // accepted unchanged rather than divided by zero, and the same check inside the
                // loop stops the iteration early.
                if (Math.Abs(1.0 - Math.Cos(eccanom)) < Constants.Epsilon08)
                {
                    newanom = eccanom;
                }
                else
                {
                    newanom = eccanom - (eccanom - Math.Sin(eccanom) - meanAnomaly) / (1.0 - Math.Cos(eccanom));
                    int iterations = 0;
                    while (Math.Abs(newanom - eccanom) > Constants.Epsilon08)
                    {
                        if (iterations > s_maximumIterations)
                        {
                            throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                        }
                        eccanom = newanom;
                        newanom = eccanom - (eccanom - Math.Sin(eccanom) - meanAnomaly) / (1.0 - Math.Cos(eccanom));
                        if (Math.Abs(1.0 - Math.Cos(newanom)) < Constants.Epsilon08)
                        {
                            break;
                        }
                        ++iterations;
                    }
                }

                double eccanomalyval = newanom;
                double rx = m_semimajor * (1.0 - Math.Cos(eccanomalyval));

                // Straight-line motion places the body at distance a(1 - cos E) from the central
                // body, along the fixed unit direction.
                return m_Uzerovec * rx;
            }

            private Motion<Cartesian> EvaluateRectilinearElliptical(JulianDate date, int order)
            {
                double meanAnomaly = m_Mzero + m_orbitEpoch.SecondsDifference(date) * m_meanMotion;
                double eccanom = meanAnomaly;
                double newanom;

                if (Math.Abs(1.0 - Math.Cos(eccanom)) < Constants.Epsilon08)
                {
                    newanom = eccanom;
                }
                else
                {
                    newanom = eccanom - (eccanom - Math.Sin(eccanom) - meanAnomaly) / (1.0 - Math.Cos(eccanom));
                    int iterations = 0;
                    while (Math.Abs(newanom - eccanom) > Constants.Epsilon08)
                    {
                        if (iterations > s_maximumIterations)
                        {
                            throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                        }
                        eccanom = newanom;
                        newanom = eccanom - (eccanom - Math.Sin(eccanom) - meanAnomaly) / (1.0 - Math.Cos(eccanom));
                        if (Math.Abs(1.0 - Math.Cos(newanom)) < Constants.Epsilon08)
                        {
                            break;
                        }
                        ++iterations;
                    }
                }

                double eccanomalyval = newanom;
                double rx = m_semimajor * (1.0 - Math.Cos(eccanomalyval));

                Cartesian position = m_Uzerovec * rx;

                if (order < 1)
                {
                    return new Motion<Cartesian>(position);
                }
                else
                {
                    // Radial speed is sqrt(mu a) sin E / r. Since the motion is one-dimensional,
                    // this scalar times the unit direction is the full velocity.
                    double ry = m_sqrtmu * m_sqrta * Math.Sin(eccanomalyval) / rx;
                    Cartesian velocity = m_Uzerovec * ry;

                    if (order >= 2)
                    {
                        double rxd = -m_gravitationalParameter / rx / rx;
                        Cartesian acceleration = m_Uzerovec * rxd;

                        return new Motion<Cartesian>(position, velocity, acceleration);
                    }
                    else
                    {
                        return new Motion<Cartesian>(position, velocity);
                    }
                }
            }

            private Cartesian EvaluateRectilinearHyperbolic(JulianDate date)
            {
                double meanAnomaly = m_Mzero + m_orbitEpoch.SecondsDifference(date) * m_meanMotion;
                double eccanom = meanAnomaly;
                double newanom;

                // For a near-zero mean anomaly the hyperbolic Newton step would divide by cosh(0)
                // - 1 = 0. The root there is zero, so the mean anomaly is used directly.
                if (Math.Abs(meanAnomaly) < Constants.Epsilon08)
                {
                    newanom = meanAnomaly;
                }
                else
                {
                    newanom = eccanom - (Math.Sinh(eccanom) - eccanom - meanAnomaly) / (Math.Cosh(eccanom) - 1.0);
                    int iterations = 0;
                    while (Math.Abs(newanom - eccanom) > Constants.Epsilon08)
                    {
                        if (iterations > s_maximumIterations)
                        {
                            throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                        }
                        eccanom = newanom;
                        newanom = eccanom - (Math.Sinh(eccanom) - eccanom - meanAnomaly) / (Math.Cosh(eccanom) - 1.0);
                        ++iterations;
                    }
                }

                double hypanomalyval = newanom;
                double rx = -m_semimajor * (Math.Cosh(hypanomalyval) - 1.0);

                return m_Uzerovec * rx;
            }

            private Motion<Cartesian> EvaluateRectilinearHyperbolic(JulianDate date, int order)
            {
                double meanAnomaly = m_Mzero + m_orbitEpoch.SecondsDifference(date) * m_meanMotion;
                double eccanom = meanAnomaly;
                double newanom;

                if (Math.Abs(meanAnomaly) < Constants.Epsilon08)
                {
                    newanom = meanAnomaly;
                }
                else
                {
                    newanom = eccanom - (Math.Sinh(eccanom) - eccanom - meanAnomaly) / (Math.Cosh(eccanom) - 1.0);
                    int iterations = 0;
                    while (Math.Abs(newanom - eccanom) > Constants.Epsilon08)
                    {
                        if (iterations > s_maximumIterations)
                        {
                            throw new InvalidOperationException(ModelsLocalization.TwoBodyTooManyIterations);
                        }
                        eccanom = newanom;
                        newanom = eccanom - (Math.Sinh(eccanom) - eccanom - meanAnomaly) / (Math.Cosh(eccanom) - 1.0);
                        ++iterations;
                    }
                }

                double hypanomalyval = newanom;
                double rx = -m_semimajor * (Math.Cosh(hypanomalyval) - 1.0);

                Cartesian position = m_Uzerovec * rx;

                if (order < 1)
                {
                    return new Motion<Cartesian>(position);
                }
                else
                {
                    double ry = m_sqrtmu * m_sqrta * Math.Sinh(hypanomalyval) / rx;
                    Cartesian velocity = m_Uzerovec * ry;

                    if (order >= 2)
                    {
                        // Here the acceleration scalar multiplies position, not the unit
                        // direction, so the cube of distance gives the -mu/r² magnitude.
                        double rxd = -m_gravitationalParameter / rx / rx / rx;
                        Cartesian acceleration = position * rxd;

                        return new Motion<Cartesian>(position, velocity, acceleration);
                    }
                    else
                    {
                        return new Motion<Cartesian>(position, velocity);
                    }
                }
            }

            private Cartesian EvaluateRectilinearParabolic(JulianDate date)
            {
                double meanAnomaly = m_Mzero + m_orbitEpoch.SecondsDifference(date) * m_meanMotion;
                double adot;

                // The rectilinear parabolic equation B³/6 = M has a closed-form cube root.
                // Math.Pow returns NaN for a negative base, so the sign is handled separately.
                if (meanAnomaly < 0.0)
                {
                    adot = -Math.Pow(-6.0 * meanAnomaly, 1.0 / 3.0);
                }
                else
                {
                    adot = Math.Pow(6.0 * meanAnomaly, 1.0 / 3.0);
                }

                double rx = 0.5 * adot * adot;

                // Position is rx/r0 times the epoch position vector. This is the same unit
                // direction scaled to distance rx, without storing m_Uzerovec.
                return m_elements.Value * (rx / m_rzero);
            }

            private Motion<Cartesian> EvaluateRectilinearParabolic(JulianDate date, int order)
            {
                double meanAnomaly = m_Mzero + m_orbitEpoch.SecondsDifference(date) * m_meanMotion;
                double adot;

                if (meanAnomaly < 0.0)
                {
                    adot = -Math.Pow(-6.0 * meanAnomaly, 1.0 / 3.0);
                }
                else
                {
                    adot = Math.Pow(6.0 * meanAnomaly, 1.0 / 3.0);
                }

                double rx = 0.5 * adot * adot;

                Cartesian position = m_elements.Value * (rx / m_rzero);

                if (order < 1)
                {
                    return new Motion<Cartesian>(position);
                }
                else
                {
                    // Radial speed is sqrt(mu) B / r, which is the time derivative of B²/2 when r
                    // = B²/2. The value is infinite at the moment the body passes through the
                    // central body.
                    double ry = m_sqrtmu * adot / rx;
                    Cartesian velocity = m_elements.Value * (ry / m_rzero);

                    if (order >= 2)
                    {
                        double rxd = -m_gravitationalParameter / rx / rx / rx;
                        Cartesian acceleration = position * rxd;

                        return new Motion<Cartesian>(position, velocity, acceleration);
                    }
                    else
                    {
                        return new Motion<Cartesian>(position, velocity);
                    } 
                }
            }

            // Based on "Fundamentals of Astrodynamics and Applications", 3rd Edition, section 2.7.5 ("Kepler's Equation").
            private void CalculateValuesFromElements()
            {
                // Classifies the orbit from position r0 and velocity v0 at epoch and caches every
                // constant the evaluators need, so each evaluation only solves Kepler's equation.
                // All quantities are scaled by sqrt(mu), so mu must be positive or m_sqrtmu
                // becomes NaN or zero and every later division fails.
                double vvec, p, hsquared, r, intermediate, sinE0, vcross, logterm, scale;
                Cartesian h, scaledVelocity;

                m_sqrtmu = Math.Sqrt(m_gravitationalParameter);
                m_rzero = m_elements.Value.Magnitude;
                m_Dzero = m_elements.Value.Dot(m_elements.FirstDerivative) / m_sqrtmu;
                vvec = m_elements.FirstDerivative.MagnitudeSquared;
                // p here is the reciprocal of the semimajor axis: 2/r0 - v0^2/mu. It is positive
                // for bound orbits, zero for parabolic and negative for hyperbolic. For example,
                // r0 = 7000 km with v0^2 = mu/r0 (a circular speed) gives p = 1/7000 per km.
                p = 2.0 / m_rzero - vvec / m_gravitationalParameter;
                // h is the angular momentum divided by sqrt(mu), so hsquared is the semi-latus
                // rectum in length units. It is near zero only when velocity is parallel to
                // position, which is the rectilinear case.
                h = m_elements.Value.Cross(m_elements.FirstDerivative) / m_sqrtmu;
                hsquared = h.MagnitudeSquared;

                // 1 - (h^2/mu)/a gives e^2. Rounding can push it slightly negative for a circular
                // orbit, so the value is clamped to zero instead of taking the square root of a
                // negative number.
                r = 1.0 - hsquared * p;
                if (r > 0.0)
                {
                    m_eccentricity = Math.Sqrt(r);
                }
                else
                {
                    m_eccentricity = 0.0;
                }

                // Rectilinear paths need their own formulas, because the f and g functions below
                // divide by quantities that vanish when h = 0. The 0.1 tolerance on hsquared is an
                // absolute value in length units, so its meaning depends on the distance unit the
                // initial conditions use.
                if ((Math.Abs(m_eccentricity - 1.0) < Constants.Epsilon08) && (Math.Abs(hsquared) < 0.1))
                {
                    if (Math.Abs(p) < Constants.Epsilon08)
                    {
                        m_orbitType = OrbitType.RectilinearParabolic;

                        // For straight-line parabolic motion, m_Dzero is reused as the parabolic
                        // anomaly at epoch, sqrt(2 r0), negative when r0·v0 is negative. Its cube
                        // over 6 is the matching mean anomaly, which is Barker's equation with no
                        // angular momentum term. For example, r0 = 2 moving outward gives Dzero = 2
                        // and Mzero = 8/6.
                        m_Dzero = (m_Dzero < 0.0) ? -Math.Sqrt(2.0 * m_rzero) : Math.Sqrt(2.0 * m_rzero);
                        m_Mzero = m_Dzero * m_Dzero * m_Dzero / 6.0;
                        m_meanMotion = m_sqrtmu;
                    }
                    else if (p > Constants.Epsilon08)
                    {
                        m_orbitType = OrbitType.RectilinearElliptical;
                        m_semimajor = 1.0 / p;
                        m_sqrta = Math.Sqrt(m_semimajor);
                        // With h = 0 the eccentricity is 1, so 1 - r0/a is e cos E0 = cos E0, and
                        // Dzero/sqrt(a) is sin E0. Atan2 recovers E0 in the correct quadrant, and
                        // Mzero = E0 - sin E0 is Kepler's equation at epoch.
                        intermediate = 1.0 - m_rzero * p;
                        sinE0 = m_Dzero * Math.Sqrt(p);
                        vcross = Math.Atan2(sinE0, intermediate);
                        m_Mzero = vcross - sinE0;
                        m_meanMotion = Math.Sqrt(m_gravitationalParameter / (m_semimajor * m_semimajor * m_semimajor));
                        // m_Uzerovec is the fixed unit direction of motion. Position, velocity and
                        // acceleration are all scalar multiples of it.
                        m_Uzerovec = m_elements.Value * (1.0 / m_rzero);
                    }
                    else
                    {
                        m_orbitType = OrbitType.RectilinearHyperbolic;
                        m_semimajor = 1.0 / p;
                        m_sqrta = Math.Sqrt(-m_semimajor);
                        // For the hyperbolic straight line, vcross is sinh H0. The log term is
                        // asinh(vcross), which recovers H0, so Mzero = sinh H0 - H0. The value is
                        // stored with the sign flipped, to match the equation the evaluator
                        // solves.
                        vcross = m_Dzero / m_sqrta;
                        logterm = Math.Log(vcross + Math.Sqrt(vcross * vcross + 1.0));
                        m_Mzero = vcross - logterm;
                        m_meanMotion = Math.Sqrt(-m_gravitationalParameter / (m_semimajor * m_semimajor * m_semimajor));
                        m_Uzerovec = m_elements.Value * (1.0 / m_rzero);
                    }
                }
                else if (Math.Abs(m_eccentricity - 1.0) < Constants.Epsilon08 && Math.Abs(p) < Constants.Epsilon08)
                {
                    m_orbitType = OrbitType.Parabolic;

                    // In the non-rectilinear parabolic case, Dzero is recomputed as
                    // r0·v0/sqrt(mu), the value the universal-variable cubic expects. The parabolic
                    // evaluators rely on this definition, so changing it alters their results.
                    scale = 1.0 / m_sqrtmu;
                    scaledVelocity = m_elements.FirstDerivative * scale;
                    m_Dzero = m_elements.Value.Dot(scaledVelocity);
                    m_meanMotion = m_sqrtmu;
                }
                else
                {
                    if (p > 0.0)
                    {
                        m_orbitType = OrbitType.Elliptical;

                        m_semimajor = 1.0 / p;
                        // C and S are e cos E0 and e sin E0 (the hyperbolic forms in the else
                        // branch). Both evaluators work with the universal difference anomaly,
                        // measured from epoch, using these two numbers. So the anomaly at epoch
                        // never has to be computed explicitly.
                        m_C = 1.0 - p * m_rzero;
                        m_S = Math.Sqrt(p) * m_Dzero;
                        m_meanMotion = Math.Sqrt(m_gravitationalParameter / (m_semimajor * m_semimajor * m_semimajor));
                        // Eccentricity is recomputed as hypot(C, S), because the elliptical solver
                        // uses it to bound its first guess.
                        m_eccentricity = Math.Sqrt(m_C * m_C + m_S * m_S);
                    }
                    else
                    {
                        m_orbitType = OrbitType.Hyperbolic;

                        m_semimajor = 1.0 / p;
                        m_C = 1.0 - p * m_rzero;
                        m_S = Math.Sqrt(-p) * m_Dzero;
                        // The semimajor axis is negative here, so negating its cube keeps the
                        // mean-motion square root real.
                        m_meanMotion = Math.Sqrt(m_gravitationalParameter / (-m_semimajor * m_semimajor * m_semimajor));
                    }
                }
            }
            #endregion

            #region Nested Enumerations
            private enum OrbitType
            {
                RectilinearParabolic,
                RectilinearElliptical,
                RectilinearHyperbolic,
                Parabolic,
                Elliptical,
                Hyperbolic
            }
            #endregion
        }
    }
#pragma warning restore 1591
}
