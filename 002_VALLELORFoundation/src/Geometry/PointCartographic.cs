using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Celestial;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Time;
using System;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// This defines a point that is held constant in a <see cref="CentralBody"/> frame, based
    /// on a <see cref="Cartographic"/> coordinate.
    /// </summary>
    public class PointCartographic : Point
    {
        #region Properties

        /// <summary>
        /// Gets or sets the central body that the object defines.
        /// </summary>
        public CentralBody CentralBody
        {
            get { return m_centralBody; }
            set { ThrowIfFrozen(); m_centralBody = value; }
        }

        /// <summary>
        /// Gets or sets the location, in radians.
        /// </summary>
        public Cartographic Location
        {
            get { return m_location; }
            set { ThrowIfFrozen(); m_location = value; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public PointCartographic()
        {
        }

        /// <summary>
        /// This constructor creates a new instance defining a point at the defined <paramref name="location"/> on the <paramref name="centralBody" />.
        /// </summary>
        /// <param name="centralBody">The central body that the point is defined on.</param>
        /// <param name="location">The location, in radians.</param>
        public PointCartographic(CentralBody centralBody, Cartographic location)
        {
            m_centralBody = centralBody;
            m_location = location;
        }

        #endregion

        #region Copying

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="context">The context controlling the copy procedure.</param>
        /// <param name="existingInstance">The existing instance to be copied.</param>
        protected PointCartographic(PointCartographic existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The central body is remapped through the copy context, while the location is a value
            // that is copied directly.
            m_centralBody = context.UpdateReference(existingInstance.m_centralBody);

            m_location = existingInstance.m_location;
        }

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new PointCartographic(this, context);
        }

        #endregion

        #region Equality/Hashing

        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_centralBody);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // The seed keeps the hash of this type apart from other point types built from the
            // same parts.
            return HashCode.Combine(-918243424,
                DefinitionalObject.GetDefinitionHashCode(m_centralBody),
                m_location.GetHashCode());
        }

        protected override bool CheckForSameDefinition(Point other)
        {
            PointCartographic pointCartographic = other as PointCartographic;
            return (pointCartographic != null) &&
                DefinitionalObject.AreSameDefinition(m_centralBody, pointCartographic.m_centralBody) &&
                m_location == pointCartographic.m_location;
        }

        #endregion

        #region GetEvaluator

        /// <summary>
        /// Returns a <see cref="PointEvaluator"/> that evaluates the position of this PointCartographic.
        /// </summary>
        /// <param name="group">which will contain the evaluator created by the object.</param>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            return group.CreateEvaluator<PointEvaluator>(CreateEvaluator);
        }


        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            if (m_centralBody == null)
            {
                throw new PropertyInvalidException("CentralBody", PropertyInvalidException.PropertyCannotBeNull);
            }

            ReferenceFrame fixedFrame = m_centralBody.FixedFrame;
            // The surface position is computed once, when the evaluator is created. Later changes
            // to Location or CentralBody do not reach evaluators that already exist.
            Cartesian cartesian = m_centralBody.Shape.CartographicToCartesian(m_location);

            // The value is padded with five zero derivatives, so requests for orders up to five
            // find a zero rate, because the point is fixed in the body frame.
            Motion<Cartesian> motion = new Motion<Cartesian>(new Cartesian[]
            {
                cartesian,
                Cartesian.Zero, Cartesian.Zero, Cartesian.Zero, Cartesian.Zero, Cartesian.Zero
            });

            return new Evaluator(fixedFrame, motion);
        }


        //
        // Note that this class can be greatly simplified because the position does not vary.
        // The class still uses PointEvaluator so that it works with the rest of the framework.
        //
        private class Evaluator : PointEvaluator
        {
            private ReferenceFrame m_fixedFrame;
            private Motion<Cartesian> m_cartesian;

            public override bool IsTimeVarying
            {
                get { return false; }
            }

            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                get
                {
                    return CreateConstantDefinedIn(m_fixedFrame);
                }
            }

            public override bool IsThreadSafe
            {
                get { return true; }
            }

            public Evaluator(ReferenceFrame fixedFrame, Motion<Cartesian> cartesian)
            {
                m_fixedFrame = fixedFrame;
                m_cartesian = cartesian;
            }

            protected Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_fixedFrame = context.UpdateReference(existingInstance.m_fixedFrame);

                m_cartesian = existingInstance.m_cartesian;
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // no references
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc />
            public override Cartesian Evaluate(JulianDate date)
            {
                return m_cartesian.Value;
            }

            /// <inheritdoc />
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // The stored motion comes back whatever order is asked for, so callers may receive
                // more derivatives than they requested.
                return m_cartesian;
            }


            protected override void Dispose(bool disposing)
            {
                // nothing to do
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return TimeIntervalCollection.Infinite;
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <inheritdoc />
            public override IEvaluator GetCachingWrapper()
            {
                // There is no caching wrapper, because every evaluation returns the same stored
                // value.
                return this;
            }
        }

        #endregion

        #region Fields

        private CentralBody m_centralBody;
        private Cartographic m_location;

        #endregion
    }
}
