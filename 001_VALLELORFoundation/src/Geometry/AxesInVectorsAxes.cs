using System;

using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// An <see cref="Axes" /> instance with axes that are the axes of another instance,
    /// and are defined only where the specified vector is defined.
    /// </summary>
    public class AxesInVectorsAxes : Axes
    {
        /// <summary>
        /// Both members must be set before an evaluator is built. The setters only refuse changes
        /// once frozen.
        /// </summary>
        private Axes m_axesToObserve;
        private Vector m_vector;

        #region Properties

        /// <summary>
        /// Gets or sets the observed instance.  Its axes are the axes of this instance.
        /// </summary>
        /// <value>The observed instance.</value>
        public Axes AxesToObserve
        {
            get { return m_axesToObserve; }
            set
            {
                ThrowIfFrozen();
                m_axesToObserve = value;
            }
        }

        /// <summary>
        /// Gets or sets the vector.  The axes of <see cref="AxesToObserve"/> are resolved in the
        /// axes of this vector at each time point.
        /// </summary>
        /// <value>The vector to observe.</value>
        public Vector Vector
        {
            get { return this.m_vector; }
            set
            {
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        #endregion

        #region Construction

        /// <summary>
        /// Constructs a new instance of the Axes in axes instance.
        /// </summary>
        public AxesInVectorsAxes()
        {
        }

        /// <summary>
        /// Constructs a new instance of the Axes in axes instance.
        /// </summary>
        public AxesInVectorsAxes(Axes axesToObserve, Vector vector)
        {
            m_axesToObserve = axesToObserve;
            m_vector = vector;
        }

        /// <summary>
        /// Protected copy constructor used for cloning.
        /// </summary>
        /// <param name="existingInstance">The existing instance.</param>
        /// <param name="context">The context of the cloning operation.</param>
        protected AxesInVectorsAxes(AxesInVectorsAxes existingInstance, Infrastructure.CopyContext context)
            : base(existingInstance, context)
        {
            // Clone the references.  They must be given a new context.
            m_axesToObserve = context.UpdateReference(existingInstance.m_axesToObserve);
            m_vector = context.UpdateReference(existingInstance.m_vector);
        }

        #endregion

        #region ICloneable/IAdvanced Methods

        /// <summary>
        /// Creates and returns a cloned copy of this <see cref="AxesInVectorsAxes "/> instance.
        /// </summary>
        /// <param name="context">The context of the cloning operation.</param>
        /// <returns>An object that is a copy of the this instance.</returns>
        public override object Clone(Infrastructure.CopyContext context)
        {
            return new AxesInVectorsAxes(this, context);
        }

        #endregion

        #region Overridden DefinitionalObject<Axes> Methods

        /// <summary>
        /// Enumerates the vector references of the axesInVectorsAxes.
        /// </summary>
        /// <param name="enumerator">The calblack to call with each reference.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(Infrastructure.DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_axesToObserve);
            enumerator.Enumerate(m_vector);
        }

        /// <summary>
        /// Computes a hash code using the property values of the instance.
        /// </summary>
        /// <returns>A hash code of this instance.</returns>
        /// <remarks><para>
        /// <see cref="ComputeCurrentDefinitionHashCodeForAxesDerivedObject"/> is called
        /// internally from <see cref="DefinitionalObject.GetDefinitionHashCode"/>.  The hash code is computed based
        /// on the current property values of this instance, which may change.  Accordingly, the hash
        /// code computed here should not be memoized.
        /// </para></remarks>
        protected override int ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // start with a non-zero seed
            int seed = 1541567631;

            // The seed keeps this type's hash apart from others. The order of the two members
            // matters, matching CheckForSameDefinition.
            return HashCode.Combine(seed,
                                    DefinitionalObject.GetDefinitionHashCode(m_axesToObserve),
                                    DefinitionalObject.GetDefinitionHashCode(m_vector));
        }

        #endregion

        #region Overridden DefinitionalObject<Axes> Methods

        /// <summary>
        /// Gets an Evaluator for the Axes in AxesInVectorsAxes instance.
        /// </summary>
        /// <param name="group">The group to which the evaluator should be added.</param>
        /// <returns>
        /// The newly created evaluator.
        /// </returns>
        /// <exception cref="PropertyInvalidException">Thrown if the evaluator cannot be created due to
        ///    incorrect property values.</exception>
        /// <exception cref="InvalidOperationException">Thrown if enough axes are not found to create an evaluator.</exception>
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator<AxesEvaluator>(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Properties are checked when the evaluator is built, not when they are set.
            if (m_vector == null)
                throw new PropertyInvalidException("Vector", PropertyInvalidException.PropertyCannotBeNull);

            if (AxesToObserve == null)
                throw new PropertyInvalidException("AxesToObserve", PropertyInvalidException.PropertyCannotBeNull);

            Vector vector = m_vector;
            Axes axesToObserve = GeometryTransformer.Advanced.Unwrap(AxesToObserve);

            // This evaluator is built only to read the axes the vector is defined in.
            VectorEvaluator vectorEvaluator = vector.GetEvaluator(group);

            // The vector evaluator was only needed to find the axes the vector is defined in, so
            // it is removed from the dependency list to avoid rebuilding this evaluator when it changes.
            group.ForgetDependency(vectorEvaluator);

            // The axes the vector is defined in may change over time. Each interval holds the axes
            // for its span.
            TimeIntervalCollection<Axes> definedIntervals = vectorEvaluator.DefinedInIntervals;
            // With exactly one interval there is nothing to choose by date, so a plain AxesInAxes
            // evaluator is returned instead of the interval-switching one.
            if (definedIntervals.Count == 1)
            {
                Axes axesVectorIsDefinedIn = definedIntervals[0].Data;
                Axes axesInAxes = new AxesInAxes(axesToObserve, axesVectorIsDefinedIn);
                return axesInAxes.GetEvaluator(group);
            }

            // Covers zero or several intervals. With zero intervals the evaluator reports no
            // availability at all.
            return new Evaluator(group, axesToObserve, definedIntervals);
        }

        /// <summary>
        /// Compares the definitions of the axes in vectors axes.
        /// </summary>
        /// <param name="other">The other object against which to compare.</param>
        /// <returns>True if the two objects have the same definition.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesInVectorsAxes otherAxes = other as AxesInVectorsAxes;

            // Compares by definition, observed axes with observed axes and vector with vector, in
            // the same order as the hash.
            return otherAxes != null &&
                   DefinitionalObject.AreSameDefinition(m_axesToObserve, otherAxes.m_axesToObserve) &&
                   DefinitionalObject.AreSameDefinition(m_vector, otherAxes.m_vector);
        }

        #endregion

        #region Evaluator class

        /// <summary>
        /// An axes in vectors axes evaluator that evaluates the axes of one instance in the
        /// axes of another vector at all times that both are defined.
        /// </summary>
        private sealed class Evaluator : AxesEvaluator
        {
            /// <summary>
            /// Same spans as m_definedIn. Each interval holds the AxesInAxes evaluator for the axes
            /// defined in that span.
            /// </summary>
            private TimeIntervalCollection<AxesEvaluator> m_evaluators;

            private TimeIntervalCollection<Axes> m_definedIn;

            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_definedIn; }
            }

            public override bool IsThreadSafe
            {
                // Thread safety and time variation both come from the per-interval evaluators.
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators); }
            }

            public override bool IsTimeVarying
            {
                get { return EvaluatorHelper.TimeIntervalCollectionIsTimeVarying(m_evaluators); }
            }

            /// <summary>
            /// Initializes a new instance of the <see cref="Evaluator"/> class.
            /// </summary>
            /// <param name="group">The group from which to get evaluators.</param>
            /// <param name="axesToObserve">The axes to observe in the axes of the vector.</param>
            /// <param name="ownerDefinedIn">The intervals for which the vector has axes.</param>
            public Evaluator(
                EvaluatorGroup group,
                Axes axesToObserve,
                TimeIntervalCollection<Axes> ownerDefinedIn)
            {
                this.m_definedIn = new TimeIntervalCollection<Axes>();
                this.m_evaluators = new TimeIntervalCollection<AxesEvaluator>();

                foreach (TimeInterval<Axes> interval in ownerDefinedIn)
                {
                    Axes relativeAxes = interval.Data;
                    Axes axesInAxes = new AxesInAxes(axesToObserve, relativeAxes);

                    // Each interval is recorded twice, once with its axes and once with its
                    // evaluator, so the two collections share the same spans.
                    this.m_definedIn.Add(interval);
                    this.m_evaluators.Add(interval.ChangeData(axesInAxes.GetEvaluator(group)));
                }
            }

            /// <summary>
            /// Copy constructor for the axes in vectors axes evaluator.
            /// </summary>
            /// <param name="existingInstance">The existing evaluator.</param>
            /// <param name="context">The context of the cloning operation.</param>
            private Evaluator(Evaluator existingInstance, Infrastructure.CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = new TimeIntervalCollection<Axes>();
                foreach (TimeInterval<Axes> interval in existingInstance.m_definedIn)
                {
                    // Defined-in axes are swapped for the context's copies, so the clone refers to
                    // the cloned definitions.
                    m_definedIn.Add(interval.ChangeData(context.UpdateReference(interval.Data)));
                }

                // by default do a shallow copy of the axesEvaluators - cloning them is handled by UpdateReferences
                m_evaluators = existingInstance.m_evaluators;
                // m_evaluators is shared with the original only until this call, which replaces it
                // with a new collection.
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            /// Updates the child evaluator references of this instance from its cloning context.
            /// </summary>
            /// <param name="context">The context of the cloning operation.</param>
            /// <remarks>
            /// <para>
            /// This method is called once immediately after cloning an Evaluator instance.  It should be
            /// overridden by derived Evaluators with any child Evaluator references they
            /// contain, passing each reference variable to context.UpdateReference().  Evaluators created
            /// with custom copy constructors should take a context as a parameter and call this
            /// method.
            /// </para>
            /// <para>
            /// UpdateEvaluatorReferences is called after all clone operations are complete, but before
            /// the context exits.  Therefore if a cloned object needs to make changes after it is
            /// resolved back with the original instance, it can do so in UpdateEvaluatorReferences.  For
            /// instance, a cloned Transition can reset its DisableIfDateRelationshipIsUnchangedFrom
            /// property to the transition being cloned if that transition exists in the context.
            /// </para>
            /// </remarks>
            public override void UpdateEvaluatorReferences(Infrastructure.CopyContext context)
            {
                // A new collection is built instead of editing in place, because at this point the
                // clone still shares m_evaluators with the original.
                TimeIntervalCollection<AxesEvaluator> updatedEvaluators = new TimeIntervalCollection<AxesEvaluator>();
                foreach (TimeInterval<AxesEvaluator> interval in m_evaluators)
                {
                    updatedEvaluators.Add(interval.ChangeData(context.UpdateReference(interval.Data)));
                }

                m_evaluators = updatedEvaluators;
            }

            /// <summary>
            /// Gets the value for the observed quaternion.
            /// </summary>
            /// <param name="date">The time at which to evaluate the quaternion.</param>
            /// <returns>The orientation quaternion.</returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // A date outside every interval has no evaluator here. Only IsAvailable handles
                // that case, so availability is checked before evaluating.
                TimeInterval<AxesEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                AxesEvaluator eval = interval.Data;
                return eval.Evaluate(date);
            }

            /// <summary>
            /// Gets the quaternion and derivatives for the observed quaternion.
            /// </summary>
            /// <param name="x">The time at which to evaluate the motion.</param>
            /// <param name="order">The desired number of derivatives.</param>
            /// <returns>
            /// The quaternion evaluated at the specified time along with the requested number
            /// of derivatives.
            /// </returns>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                TimeInterval<AxesEvaluator> interval = m_evaluators.FindIntervalContainingDate(x);
                AxesEvaluator eval = interval.Data;
                // The motion comes from the single interval that contains the date. Nothing is
                // blended across interval boundaries.
                return eval.Evaluate(x, order);
            }

            /// <summary>
            /// Creates and returns a cloned copy of this instance.
            /// </summary>
            /// <param name="context">The context of the cloning operation.</param>
            /// <returns>An object that is a copy of this instance.</returns>
            public override object Clone(Infrastructure.CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            /// Releases unmanaged resources and, if disposing is true, managed resources.
            /// </summary>
            /// <param name="disposing">True if managed objects should be disposed; otherwise, false.</param>
            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    foreach (TimeInterval<AxesEvaluator> interval in m_evaluators)
                    {
                        AxesEvaluator evaluator = interval.Data;
                        // Every per-interval evaluator is owned by this evaluator and disposed
                        // with it.
                        evaluator.Dispose();
                    }
                }
            }

            /// <summary>
            /// Gets a list of <see cref="TimeInterval" />s for which this evaluator is available.
            /// </summary>
            /// <param name="consideredIntervals">
            /// The <see cref="TimeIntervalCollection" /> representing the time intervals over which
            /// the availability intervals are computed.
            /// </param>
            /// <returns>
            /// A Collection of intervals where this evaluator is available.
            /// </returns>
            /// <remarks>
            /// <para>
            /// This method computes a list of time intervals <i>I</i> such that for all
            /// values of <i>t</i>:</para>
            /// <code>
            /// IsAvailable(t) == I.Contains(t)
            /// </code>
            /// <para>
            /// It is used during a calculation to compute intervals over which an object should be
            /// treated as defined.
            /// </para>
            /// </remarks>
            /// <seealso cref="IsAvailable"/>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection intervals = new TimeIntervalCollection();

                foreach (TimeInterval<AxesEvaluator> evaluatorInterval in m_evaluators)
                {
                    AxesEvaluator currentEvaluator = evaluatorInterval.Data;
                    TimeIntervalCollection newIntervals = currentEvaluator.GetAvailabilityIntervals(consideredIntervals);
                    // Each child's availability is clipped to its own span, so a child that is
                    // available outside its interval cannot widen the result.
                    TimeIntervalCollection newIntersection = newIntervals.Intersect(evaluatorInterval.RemoveData());

                    intervals.Add(newIntersection);
                }

                return intervals;
            }

            /// <summary>
            /// Gets a value indicating whether this evaluator has all of the data needed to evaluate
            /// the quaternion at the specified date.
            /// </summary>
            /// <returns>True if this evaluator has all of the data needed to evaluate
            /// the identity at the specified date; otherwise, false.</returns>
            /// <remarks>
            /// For availability intervals, this is equivalent to
            /// <code>
            /// identity.GetAvailabilityIntervals().ContainsDate(date)
            /// </code>
            /// but IsAvailable may be implemented more efficiently than GetAvailabilityIntervals.
            /// </remarks>
            public override bool IsAvailable(JulianDate date)
            {
                TimeInterval<AxesEvaluator> interval = m_evaluators.FindIntervalContainingDate(date);
                // No interval covers the date, so no axes are known for the vector at that time.
                if (interval == null)
                {
                    return false;
                }
                AxesEvaluator evaluator = interval.Data;
                return evaluator.IsAvailable(date);
            }
        }
        #endregion
    }
}
