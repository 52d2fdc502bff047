using VALLELOR.Foundation;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Provides motion evaluation of how a <see cref="PointFixedOffset"/> represents a static offset from other <see cref="Point"/>. 
    /// </summary>
    /// <seealso cref="PointEvaluator"/>
    /// <seealso cref="Geometry.Point.GetEvaluator(EvaluatorGroup)"/>
    public class PointFixedOffset : Point
    {
        #region Fields
        /// <summary>
        /// The frame and offset together define the point, and hashing and comparison use both.
        /// Only the frame is reported as a dependency.
        /// </summary>
        private ReferenceFrame m_frame;
        private Cartesian m_motion;
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a <see cref="PointFixedOffset"/> object located at a static position within the defining <see cref="ReferenceFrame"/>.
        /// </summary>
        public PointFixedOffset()
        {
        }

        /// <summary>
        /// Creates a <see cref="PointFixedOffset"/> defined relative to a reference _frame with a specified offset.
        /// </summary>
        /// <param name="frame">The frame to offset the point from.</param>
        /// <param name="offset">The offset from the _frame.</param>
        public PointFixedOffset(ReferenceFrame frame, Cartesian offset)
        {
            // No null check here. A missing frame is only reported when an evaluator is requested.
            m_frame = frame;
            m_motion = offset;
        }

        /// <summary>
        /// Creates a <see cref="PointFixedOffset"/> instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The <see cref="PointFixedOffset"/> instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected PointFixedOffset(PointFixedOffset existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The frame is remapped through the context. The offset is assigned as it stands.
            m_frame = context.UpdateReference(existingInstance.m_frame);
            m_motion = existingInstance.m_motion;
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// The reference frame in which the offset is defined.
        /// </summary>
        public ReferenceFrame Frame
        {
            get
            {
                return m_frame;
            }
            set
            {
                // Throws once the definition has been frozen.
                ThrowIfFrozen();
                m_frame = value;
            }
        }

        /// <summary>
        /// The relative offset from the base point.
        /// </summary>
        public Cartesian Offset
        {
            get
            {
                return m_motion;
            }
            set
            {
                ThrowIfFrozen();
                m_motion = value;
            }
        }

        #endregion

        #region ICloneWithContext Methods

        /// <summary>
        /// Creates a duplicate copy of this instance.
        /// </summary>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        /// <returns>An independent replica of this instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new PointFixedOffset(this, context);
        }
        #endregion

        #region DefinitionalObject Methods

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            // The offset is held directly and not enumerated, so the frame is the only dependency.
            enumerator.Enumerate(m_frame);
        }

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // The fixed first term sets this type apart. The offset is hashed by value and the
            // frame by its definition.
            return HashCode.Combine(
                1997283001,
                GetDefinitionHashCode(m_frame),
                m_motion.GetHashCode());
        }

        /// <inheritdoc />
        protected override bool CheckForSameDefinition(Point other)
        {
            PointFixedOffset conv = other as PointFixedOffset;
            // Null or another type never matches. The offsets must be equal under == and the
            // frames must have the same definition.
            return conv != null &&
                m_motion == conv.m_motion &&
                AreSameDefinition(m_frame, conv.m_frame);
        }
        #endregion

        #region Shared Methods
        
        /// <summary>
        /// Gets a new evaluator for the given point.  Before using this method, refer to <see
        /// cref="Point.GetEvaluator()"/> for a description of the benefits of using
        /// this method.
        /// </summary>
        /// <returns>An evaluator that can compute values for this specific point.</returns>
        /// <param name="group">The group that the evaluator is associated with.  This can be null
        /// and if so the evaluator is not particularly thread friendly.  For more information
        /// about using the the <paramref name="group"/> parameter, please refer to <see
        /// cref="Point.GetEvaluator()"/>.</param>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            // A null group is rejected here with ArgumentNullException.
            if (group == null) 
            {
                throw new System.ArgumentNullException("group");
            }
            // The frame check runs when the group creates the evaluator, not when the property is
            // set.
            return group.CreateEvaluator(CreateEvaluator);
        }
        #endregion

        #region Private Classes
        
        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Reported as an invalid Frame property, not as a bad argument.
            if (m_frame == null)
            {
                throw new PropertyInvalidException("Frame", PropertyInvalidException.PropertyCannotBeNull);
            }
            // The evaluator keeps its own frame and offset as they are at this moment. Changes
            // made to the definition afterwards do not reach an evaluator that already exists.
            return new Evaluator(m_frame, m_motion);
        }

        /// <summary>
        /// This is the implementation of the evaluator for this instance.  It evaluates to a
        /// set data that is defined relative to a specific specific.
        /// </summary>
        private class Evaluator : PointEvaluator
        {
            #region Fields
            private ReferenceFrame m_frame;
            private Cartesian m_motion;
            #endregion

            #region Constructor
            public Evaluator(ReferenceFrame frame, Cartesian motion)
            {
                m_frame = frame;
                m_motion = motion;
            }

            protected Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // Remaps the frame for this copy and keeps the same offset.
                m_frame = context.UpdateReference(existingInstance.m_frame);
                m_motion = existingInstance.m_motion;
            }
            #endregion

            #region Public Methods
            
            /// <inheritdoc/>
            public override bool IsTimeVarying
            {
                // The offset never changes, so this is always false.
                get { return false; }
            }
            /// <inheritdoc/>
            public override TimeIntervalCollection<ReferenceFrame>DefinedInIntervals
            {
                // One frame covering all time.
                get { return CreateConstantDefinedIn(m_frame); }
            }
            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                // Its state is only read after construction, so concurrent evaluation is allowed.
                get { return true; }
            }

            /// <inheritdoc/>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {

            }

            /// <inheritdoc/>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <inheritdoc/>
            public override Cartesian Evaluate(JulianDate date)
            {
                // The date is ignored. The same offset is returned at every time.
                return m_motion;
            }

            /// <inheritdoc/>
            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // Has order + 1 slots. Only the value slot is set, and higher slots keep the
                // default element value. For example, order 2 gives three slots, and only slot 0
                // holds the offset.
                Cartesian[] data = new Cartesian[order + 1];
                data[0] = m_motion;
                return new Motion<Cartesian>(data);
            }

            /// <inheritdoc/>
            protected override void Dispose (bool disposing)
            {
            }

            /// <inheritdoc/>
            public override TimeIntervalCollection GetAvailabilityIntervals(
                TimeIntervalCollection consideredIntervals)
            {
                // Available at all times, whatever intervals are considered.
                return TimeIntervalCollection.Infinite;
            }

            /// <inheritdoc/>
            public override bool IsAvailable(JulianDate date)
            {
                return true;
            }

            /// <inheritdoc/>
            public override IEvaluator GetCachingWrapper()
            {
                // A constant value has nothing to cache, so the evaluator acts as its own wrapper.
                return this;
            }
            #endregion
        }
        #endregion
    }
}
