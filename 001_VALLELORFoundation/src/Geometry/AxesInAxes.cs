using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Diagnostics;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
	/// <summary>
    /// Represents an observable set of orientation axes defined in one set of axes
	/// and observed from the perspective of another set of axes.
	/// </summary>
	public class AxesInAxes : Axes
	{
		#region Fields

		/// <summary>
		/// Both fields stay null until set; this is allowed until an evaluator is requested, which
		/// throws then.
		/// </summary>
		private Axes m_axesToObserve;
		private Axes m_inAxes;

		#endregion

		#region Properties

        /// <summary>
        /// Gets or sets the <see cref="Axes"/> to observe with respect to other axes, such that this instance is defined
        /// in one set of axes and is being observed in another set of axes.
        /// </summary>
        /// <value>AxesToObserve gives the definition for <see cref="Axes"/> where this
        /// instance gets its definition. </value>
        public Axes AxesToObserve
		{
			get { return m_axesToObserve; }
			set
			{
                // Checked before assigning, so a frozen instance keeps its definition and
                // definition hash.
                ThrowIfFrozen();
				m_axesToObserve = value;
			}
		}

        /// <summary>
        /// Gets or sets values for the axes containing the perspective of
        /// where the instance is to be observed.
        /// </summary>
        /// <value>InAxes gives the definition for <see cref="Axes"/> from where this
		/// instance is being observed.</value>
		public Axes InAxes
		{
			get { return m_inAxes; }
			set
			{
                ThrowIfFrozen();
				m_inAxes = value;
			}
		}

		#endregion

		#region Construction and Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="AxesInAxes"/> class as a blank.  Note that the instance will
        /// not be valid for evaluation until the properties are set to valid values of <see cref="Axes"/>.
        /// </summary>
        public AxesInAxes()
		{
		}

	    /// <summary>
	    /// Initializes a new instance of the <see cref="AxesInAxes"/> class.
	    /// </summary>
	    /// <param name="axesToObserve">Gets the <see cref="Axes"/> to observe from the perspective of another set of axes.</param>
        /// <param name="inAxes">Gets the axes containing the perspective of
        /// where <paramref name="axesToObserve"/> is to be observed.</param>
	    public AxesInAxes(Axes axesToObserve, Axes inAxes)
        {
	        m_axesToObserve = axesToObserve;
	        m_inAxes = inAxes;
	    }

        ///<summary>
        /// Initializes a new instance of the <see cref="AxesInAxes"/> class.
        ///</summary>
        ///<param name="existingInstance">The existing instance to copy from.</param>
        ///<param name="context">The <see cref="CopyContext"/> which details how the copy is being performed.</param>
        protected AxesInAxes(AxesInAxes existingInstance, CopyContext context)
			: base(existingInstance, context)
		{
            // Remapped through the context so a copy made inside a larger copy refers to the
            // copied axes rather than the originals.
            m_axesToObserve = context.UpdateReference(existingInstance.m_axesToObserve);
            m_inAxes = context.UpdateReference(existingInstance.m_inAxes);
        }

		#endregion

		#region ICloneable Members

		/// <summary>
		/// Returns a clone of the instance.
		/// </summary>
		/// <returns>
		/// The cloned instance.
		/// </returns>
		public override object Clone(CopyContext context)
		{
			return new AxesInAxes(this, context);
		}

		#endregion

        /// <summary>
        /// Enumerates the dependencies of a derived class.  These are the internal members which might also in themselves be dependent upon other objects.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> that should be used to enumerate the dependencies.</param>
        protected override void EnumerateDependenciesOfAxesDerivedObject(DependencyEnumerator enumerator)
        {
            // Both axes are enumerated because the evaluator depends on each of them.
            enumerator.Enumerate(m_axesToObserve);
            enumerator.Enumerate(m_inAxes);
        }

        /// <summary>
        /// Computes the definition hashcode for a <see cref="Axes"/> derived type.
        /// </summary>
        /// <returns>The core hash code for this definition.</returns>
        protected override Int32 ComputeCurrentDefinitionHashCodeForAxesDerivedObject()
        {
            // The type constant keeps an AxesInAxes from hashing like another Axes type with the
            // same members. Changing it changes every AxesInAxes definition hash.
            return HashCode.Combine(
                // All derived instances should share the same name
                (Int32)0x6CA741DA,    // AxesInAxes
                
                // Now hash in the members of this type
                DefinitionalObject.GetDefinitionHashCode(m_axesToObserve),
                DefinitionalObject.GetDefinitionHashCode(m_inAxes));
        }

        /// <summary>
        /// Gets an evaluator for the motion of the axes.
        /// </summary>
        /// <param name="group">
        /// An caching group for identical evaluators.
        /// </param>
        /// <returns>
        /// The new evaluator.
        /// </returns>
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1", Justification = "Checked with ThrowIfNull.")]
        public override AxesEvaluator GetEvaluator(EvaluatorGroup group)
        {
            group.ThrowIfNull(nameof(group));

            // The group receives the factory method rather than a built evaluator, so it can
            // supply one evaluator for identical definitions.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private AxesEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // This one has to be defined before it will work
            if (AxesToObserve == null)
            {
                // The null checks run here, at evaluator creation, because the blank constructor
                // and the setters allow null.
                throw new PropertyInvalidException("AxesToObserve", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (InAxes == null)
            {
                throw new PropertyInvalidException("InAxes", PropertyInvalidException.PropertyCannotBeNull);
            }

            // Unwrap so the check is more powerful and we see
            // when the two results would actually be equal.
            Axes inAxes = GeometryTransformer.Advanced.Unwrap(InAxes);
            // Both sides are unwrapped before comparing, so wrapped and unwrapped forms of the
            // same axes count as the same definition.
            Axes axesToObserve = GeometryTransformer.Advanced.Unwrap(AxesToObserve);

            // Identity transformation if axes are defined the same.
            if (axesToObserve.IsSameDefinition(inAxes))
            {
                // Same definition on both sides: the result is a fixed identity rotation, and no
                // transformation chain is built.
                return new AxesFixedOffset(inAxes, UnitQuaternion.Identity).GetEvaluator(group);
            }

            // One chain per time interval. A single chain gets a simple evaluator. Several chains,
            // or none, get the interval-switching evaluator, which has nothing to evaluate and
            // reports no availability when the collection is empty.
            TimeIntervalCollection<AxesTransformationChain> chains =
                AxesTransformerHelper.ComputeTransformationChains(group, inAxes, axesToObserve);

            if (chains.Count == 1)
            {
                AxesTransformationChain chain = chains[0].Data;
                // SimplifyIfNotTimeVarying may return a different evaluator when the chain is
                // constant.
                return new SimpleEvaluator(group, inAxes, chain).SimplifyIfNotTimeVarying(group);
            }

            return new Evaluator(group, inAxes, chains);
        }

        /// <summary>
        /// Determines the uniqueness of the derived instance from another instance.
        /// </summary>
        /// <param name="other">The other base instance with which to compare.</param>
        /// <returns>True if the instances are the same.  False otherwise.</returns>
        protected override bool CheckForSameDefinition(Axes other)
        {
            AxesInAxes axesInAxes = other as AxesInAxes;

            // Any other type, or null, is never the same definition.
            return (axesInAxes != null &&
                    DefinitionalObject.AreSameDefinition(m_axesToObserve, axesInAxes.m_axesToObserve) &&
                    DefinitionalObject.AreSameDefinition(m_inAxes, axesInAxes.m_inAxes));
        }

        /// <summary>
        /// Picks, for each date, the evaluator built for the chain whose interval holds that date.
        /// Every chain is expressed in the same defined-in axes.
        /// </summary>
        private sealed class Evaluator : AxesEvaluator
        {
            private Axes m_definedIn;
            private TimeIntervalCollection<AxesEvaluator> m_evaluators;

            /// <inheritdoc />
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                // The defined-in axes are the same across all intervals, so one constant value is
                // reported.
                get { return CreateConstantDefinedIn(m_definedIn); }
            }

            public override bool IsThreadSafe
            {
                get { return m_evaluators.EvaluatorCollectionIsThreadSafe(); }
            }

            public override bool IsTimeVarying
            {
                get { return m_evaluators.TimeIntervalCollectionIsTimeVarying(); }
            }
            
            public Evaluator(EvaluatorGroup group, Axes definedIn, TimeIntervalCollection<AxesTransformationChain> chains)
            {
                m_definedIn = definedIn;

                m_evaluators = new TimeIntervalCollection<AxesEvaluator>();
                foreach (TimeInterval<AxesTransformationChain> item in chains)
                {
                    AxesTransformationChain chain = item.Data;

                    // Each interval's chain is built and simplified the same way as the
                    // single-chain case.
                    var evaluator = new SimpleEvaluator(group, m_definedIn, chain).SimplifyIfNotTimeVarying(group);
                    m_evaluators.Add(item.ChangeData(evaluator));
                }
            }

            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                // The copy starts by sharing the original's collection; UpdateEvaluatorReferences
                // then replaces it with a new one, so the original's collection is never changed.
                m_evaluators = existingInstance.m_evaluators;

                UpdateEvaluatorReferences(context);
            }
               
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // A new collection is built instead of editing in place, because the current one
                // may still be shared with the instance copied from.
                TimeIntervalCollection<AxesEvaluator> newEvaluators =
                    new TimeIntervalCollection<AxesEvaluator>();

                foreach (TimeInterval<AxesEvaluator> item in m_evaluators)
                {
                    newEvaluators.Add(item.ChangeData(context.UpdateReference(item.Data)));
                }

                m_evaluators = newEvaluators;
            }

            public override UnitQuaternion Evaluate(JulianDate date)
            {
                TimeInterval<AxesEvaluator> item = m_evaluators.FindIntervalContainingDate(date);
                if (item == null)
                {
                    // A date outside every interval throws here, while IsAvailable returns false
                    // for the same date.
                    throw new DataUnavailableException(CoreLocalization.AxesTransformationNotAvailableAtDate);
                }

                AxesEvaluator evaluator = item.Data;
                return evaluator.Evaluate(date);
            }

            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate x, int order)
            {
                TimeInterval<AxesEvaluator> item = m_evaluators.FindIntervalContainingDate(x);
                if (item == null)
                {
                    throw new DataUnavailableException(CoreLocalization.AxesTransformationNotAvailableAtDate);
                }

                AxesEvaluator evaluator = item.Data;
                return evaluator.Evaluate(x, order);
            }

            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    foreach (TimeInterval<AxesEvaluator> item in m_evaluators)
                    {
                        AxesEvaluator evaluator = item.Data;
                        evaluator.Dispose();
                    }
                }
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                TimeIntervalCollection result = new TimeIntervalCollection();

                foreach (TimeInterval<AxesEvaluator> item in m_evaluators)
                {
                    AxesEvaluator evaluator = item.Data;

                    TimeIntervalCollection intervals = evaluator.GetAvailabilityIntervals(consideredIntervals);
                    // Each evaluator's availability is clipped to its own interval, so dates
                    // served by another chain are not claimed twice. The result is the union over
                    // all intervals.
                    TimeIntervalCollection itemCollection = intervals.Intersect(item.RemoveData());

                    result.Add(itemCollection);
                }

                return result;
            }

            public override bool IsAvailable(JulianDate date)
            {
                TimeInterval<AxesEvaluator> item = m_evaluators.FindIntervalContainingDate(date);
                if (item == null)
                {
                    return false;
                }

                AxesEvaluator evaluator = item.Data;
                return evaluator.IsAvailable(date);
            }
        }

        /// <summary>
        /// The orientation is the product of the forward rotations, multiplied by the inverse of
        /// the product of the backward rotations.
        /// </summary>
        private sealed class SimpleEvaluator : AxesEvaluator
        {
            private readonly Axes m_definedIn;
            private List<AxesEvaluator> m_forward;
            private List<AxesEvaluator> m_backward;

            /// <summary>
            /// Gets a value indicating whether the <see cref="Axes"/> with respect to its own <see cref="DefinedIn"/>
            /// axes is time-varying.
            /// </summary>
            /// <remarks>Constant axes always evaluate to the same orientation; time-varying axes may evaluate to
            /// different orientations at different time when evaluating
            /// the orientation using the <see cref="TimeVaryingAxes.Evaluate(JulianDate)"/> method
            /// which takes a time as a parameter.</remarks>
            public override bool IsTimeVarying
            {
                get { return m_forward.EvaluatorCollectionIsTimeVarying() || m_backward.EvaluatorCollectionIsTimeVarying(); }
            }

            /// <inheritdoc />
            public override TimeIntervalCollection<Axes> DefinedInIntervals => CreateConstantDefinedIn(m_definedIn);

	        public override bool IsThreadSafe
            {
                get { return m_forward.EvaluatorCollectionIsThreadSafe() && m_backward.EvaluatorCollectionIsThreadSafe(); }
            }

            public SimpleEvaluator(EvaluatorGroup group, Axes definedIn, AxesTransformationChain chain)
            {
                m_definedIn = definedIn;
                m_forward = new List<AxesEvaluator>();
                foreach (Axes axes in chain.Forward)
                {
                    m_forward.Add(axes.GetEvaluator(group));
                }

                m_backward = new List<AxesEvaluator>();
                foreach (Axes axes in chain.Backward)
                {
                    m_backward.Add(axes.GetEvaluator(group));
                }
            }

            private SimpleEvaluator(SimpleEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                // The lists are copied so that remapping references in the copy leaves the
                // original's lists untouched.
                m_forward = new List<AxesEvaluator>(existingInstance.m_forward);
                m_backward = new List<AxesEvaluator>(existingInstance.m_backward);

                UpdateEvaluatorReferences(context);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                m_forward.UpdateCollectionReferences(context);
                m_backward.UpdateCollectionReferences(context);
            }

            /// <summary>
            /// Returns the axes's orientation at the specified time.
            /// </summary>
            /// <param name="date">The time at which to find the orientation.</param>
            /// <returns>The <see cref="Axes"/> orientation.</returns>
            public override UnitQuaternion Evaluate(JulianDate date)
            {
                // At least one of the two lists must be non-empty. With both empty, the read of
                // m_backward[0] below throws.
                if (m_forward.Count > 0)
                {
                    UnitQuaternion result = m_forward[0].Evaluate(date);
                    for (Int32 i = 1; i < m_forward.Count; ++i)
                    {
                        // Quaternion products do not commute, so the rotations must be multiplied
                        // in chain order.
                        result = result * m_forward[i].Evaluate(date);
                    }

                    if (m_backward.Count > 0)
                    {
                        UnitQuaternion rhs = m_backward[0].Evaluate(date);
                        for (Int32 i = 1; i < m_backward.Count; ++i)
                        {
                            rhs = rhs * m_backward[i].Evaluate(date);
                        }

                        // For a unit quaternion the conjugate is its inverse, which reverses the
                        // backward chain.
                        rhs = rhs.Conjugate();
                        result = result * rhs;
                    }

                    return result;
                }

                UnitQuaternion rotation = m_backward[0].Evaluate(date);
                for (Int32 i = 1; i < m_backward.Count; ++i)
                {
                    rotation = rotation * m_backward[i].Evaluate(date);
                }

                return rotation.Conjugate();
            }

            /// <summary>
            /// Gets the rotational motion of these axes evaluated to the requested order of derivative with respect to its
            /// own defined in axes.
            /// </summary>
            /// <param name="date">The time in Julian date format.</param>
            /// <param name="order">The order of derivatives desired.</param>
            /// <returns>
            /// The rotational motion evaluated to the requested <paramref name="order"/> of derivative.
            /// </returns>
            public override Motion<UnitQuaternion, Cartesian> Evaluate(JulianDate date, Int32 order)
            {
                if (m_forward.Count > 0)
                {
                    Motion<UnitQuaternion, Cartesian> result = m_forward[0].Evaluate(date, order);
                    for (Int32 i = 1; i < m_forward.Count; ++i)
                    {
                        result = RotationalTransformation.Compose(result, m_forward[i].Evaluate(date, order), order);
                    }

                    if (m_backward.Count > 0)
                    {
                        Motion<UnitQuaternion, Cartesian> rhs = m_backward[0].Evaluate(date, order);
                        for (Int32 i = 1; i < m_backward.Count; ++i)
                        {
                            rhs = RotationalTransformation.Compose(rhs, m_backward[i].Evaluate(date, order), order);
                        }

                        // Invert reverses the backward chain's derivatives up to the requested
                        // order as well as its rotation.
                        rhs = RotationalTransformation.Invert(rhs, order);
                        result = RotationalTransformation.Compose(result, rhs, order);
                    }

                    return result;
                }

                Motion<UnitQuaternion, Cartesian> motion = m_backward[0].Evaluate(date, order);
                for (Int32 i = 1; i < m_backward.Count; ++i)
                {
                    motion = RotationalTransformation.Compose(motion, m_backward[i].Evaluate(date, order), order);
                }

                return RotationalTransformation.Invert(motion, order);
            }

            /// <summary>
            /// Gets the intervals over which the evaluator can provide a valid result for the instance it produces.
            /// </summary>
            /// <returns>
            /// The intervals from the provided time that are available.  This set of intervals will
            /// be entirely contained by the <paramref name="consideredIntervals" /> parameter.
            /// </returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // A date is available only where both the forward and backward chains are
                // available.
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_forward).Intersect(EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_backward));
            }

            /// <summary>
            /// Gets whether the evaluator is able to produce a valid result at the provided
            /// date.
            /// </summary>
            /// <returns>
            /// True if the produced result is available for the dates, False otherwise.
            /// </returns>
            public override Boolean IsAvailable(JulianDate date)
            {
                return EvaluatorHelper.IsAvailable(date, m_forward) && EvaluatorHelper.IsAvailable(date, m_backward);
            }

            public override object Clone(CopyContext context)
            {
                return new SimpleEvaluator(this, context);
            }

            protected override void Dispose(Boolean disposing)
            {
                if (disposing)
                {
                    foreach (AxesEvaluator axes in m_forward)
                    {
                        axes.Dispose();
                    }

                    foreach (AxesEvaluator axes in m_backward)
                    {
                        axes.Dispose();
                    }
                }
            }
        }
    }
}
