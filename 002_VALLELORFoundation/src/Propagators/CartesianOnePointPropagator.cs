using System;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// A propagator that produces the Cartesian motion of a single point, expressed in the reference frame
    /// given by the derived propagator.
    /// </summary>
    public abstract class CartesianOnePointPropagator : DefinitionalObject
    {
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CartesianOnePointPropagator"/> class.
        /// </summary>
        protected CartesianOnePointPropagator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CartesianOnePointPropagator"/> class as a clone of the specified instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">Manages the copying process.</param>
        protected CartesianOnePointPropagator(CartesianOnePointPropagator existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        #endregion

        #region CheckForSameDefinition Method

        /// <summary>
        /// Determines whether the specified <paramref name="other"/> definitional object describes the same definition as
        /// this instance.
        /// </summary>
        /// <param name="other">The other definitional object to compare with this instance.</param>
        /// <returns>
        /// If <see langword="true" />, this instance and <paramref name="other" /> are definitionally equal.
        /// </returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // A sealed override that narrows the comparison to propagators. Any other kind of
            // definitional object is never equal, so derived classes only compare against their
            // own kind.
            CartesianOnePointPropagator otherAsOnePointPropagator = other as CartesianOnePointPropagator;
            // The null check comes first so the typed overload is never handed a null, and the
            // derived comparison can cast without guarding.
            return otherAsOnePointPropagator != null && CheckForSameDefinition(otherAsOnePointPropagator);
        }

        /// <summary>
        /// Determines whether the specified <paramref name="other"/> propagator describes the same
        /// propagator definition as this instance.
        /// </summary>
        /// <param name="other">The other propagator to compare with this instance.</param>
        /// <returns>
        /// If <see langword="true" />, this instance and <paramref name="other" /> are definitionally equal.
        /// </returns>
        protected abstract bool CheckForSameDefinition(CartesianOnePointPropagator other);

        #endregion

        #region ComputeDependentDefinitionalObjects Method

        /// <summary>
        /// Enumerates the <see cref="DefinitionalObject" />s on which this one depends.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator" />.</param>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // Sealed so that each derived propagator adds only the dependencies it owns, through
            // the hook below, and cannot skip the base step.
            EnumerateDependenciesOfCartesianOnePointPropagatorDerivedObject(enumerator);
        }

        /// <summary>
        /// Adds to the list of dependent objects the dependencies that this instance owns.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> to which dependencies should be added.</param>
        protected abstract void EnumerateDependenciesOfCartesianOnePointPropagatorDerivedObject(DependencyEnumerator enumerator);

        #endregion

        #region CreatePoint Method

        /// <summary>
        /// Creates a point that has the ability to be added to the model and observed.
        /// </summary>
        /// <returns>A point that can be observed.</returns>
        public virtual PropagatorPoint CreatePoint()
        {
            // Each call makes a new point that holds this propagator, so two points from one
            // propagator compare equal by definition.
            return new SimpleCartesianPropagatorPoint(this);
        }

        #endregion

        #region GetEvaluator Method

        /// <summary>
        /// Creates or reuses an evaluator for the point's location and velocity.
        /// </summary>
        /// <returns>An evaluator that can be queried for this point's location and velocity at a given time.</returns>
        public MotionEvaluator<Cartesian> GetEvaluator()
        {
            // The group is disposed when this block exits, and evaluators it owns may be disposed
            // with it. Callers that keep the evaluator should pass their own group to the overload
            // instead.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup()) 
            {
                return GetEvaluator(group);
            }
        }

        /// <summary>
        /// Creates or reuses an evaluator for the point's location and velocity.
        /// </summary>
        /// <param name="group">The <see cref="EvaluatorGroup" /> with which the returned <see cref="Evaluator" /> will be associated.
        /// When the evaluator is disposed through the group, the point will stop returning the old, disposed evaluator.  If no group is passed in, the evaluator will be created independently and must be disposed using the <see cref="Evaluator.Dispose()" /> method.</param>
        /// <returns>An evaluator that can be queried for this point's location and velocity at a given time.</returns>
        public abstract MotionEvaluator<Cartesian> GetEvaluator(EvaluatorGroup group);

        #endregion

        #region Propagate Methods

        /// <summary>
        /// Gets the reference frame in which the point has motion.
        /// </summary>
        /// <returns>The reference frame in which the evaluator is outputting values.</returns>
        protected abstract ReferenceFrame GetMotionReferenceFrame();

        /// <summary>
        /// Calculates and returns a <see cref="DateMotionCollection{Cartesian}"/> representing the position or kinematic motion
        /// of the propagator at the set step from the start date until the stop date has been passed.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="stopDate">The stop date.</param>
        /// <param name="timeStep">The time step.</param>
        /// <param name="order">The number of times to differentiate.</param>
        /// <param name="outputReferenceFrame">The reference frame the output is to be measured in.</param>
        /// <returns>
        /// A <see cref="DateMotionCollection{Cartesian}"/> containing the propagator versus time.
        /// </returns>
        /// <remarks>
        /// <para>
        /// <paramref name="order"/> can have a value from 0 to 2 in this current implementation.  <paramref name="order"/> 
        /// values that are greater than 2 are treated as 2.  When <paramref name="order"/> is 0, the results only contains the
        /// position of the point.  When it is 1, results contains the position and the velocity (first derivative of
        /// the position) of the point.  When it is 2, results contains the position, velocity, and acceleration (the
        /// second derivative of position) of the point.
        /// </para>
        /// <para>The values in <paramref name="timeStep"/> and duration in the output can vary depending upon the speed of the point.
        /// When the point moves more quickly during an epoch, the time tep is reduced, and the accommodating duration is
        /// increased within that motion. The maximum value of the difference between two interpolated positions will be less than this tolerance because the time step for the propagation is finer than the time step for the output. In this way, the generated data can be used for interpolating for the positions at times between when output is recorded. <paramref name="timeStep"/> specifies the maximum output time not the fixed output step</para>
        /// </remarks>
        /// <exception cref="ArgumentException">
        /// <para>Thrown when <paramref name="order"/> is less than 0</para>
        /// <para>Thrown when <paramref name="timeStep"/> is less than or equal to <see cref="Duration.Zero"/></para>
        /// </exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="outputReferenceFrame"/> is <see langword="null"/>.</exception>
        public DateMotionCollection<Cartesian> Propagate(JulianDate startDate, JulianDate stopDate, Duration timeStep, int order, ReferenceFrame outputReferenceFrame)
        {
            // Passing a null tracker means no progress is reported and there is no way to cancel.
            return Propagate(startDate, stopDate, timeStep, order, outputReferenceFrame, null);
        }

        /// <summary>
        /// Calculates and returns a <see cref="DateMotionCollection{Cartesian}"/> representing the position or kinematic motion
        /// of the propagator at the set step from the start date until the stop date has been passed.
        /// </summary>
        /// <param name="startDate">The start date.</param>
        /// <param name="stopDate">The stop date.</param>
        /// <param name="timeStep">The time step.</param>
        /// <param name="order">The number of times to differentiate.</param>
        /// <param name="outputReferenceFrame">The reference frame the output is to be measured in.</param>
        /// <param name="tracker">The <see cref="ITrackCalculationProgress"/> to monitor and report the calculation's progress</param>
        /// <returns>
        /// A <see cref="DateMotionCollection{Cartesian}"/> containing the propagator versus time.
        /// </returns>
        /// <remarks>
        /// <para>
        /// <paramref name="order"/> can have a value from 0 to 2 in this current implementation.  <paramref name="order"/> 
        /// values that are greater than 2 are treated as 2.  When <paramref name="order"/> is 0, the results only contains the
        /// position of the point.  When it is 1, results contains the position and the velocity (first derivative of
        /// the position) of the point.  When it is 2, results contains the position, velocity, and acceleration (the
        /// second derivative of position) of the point.
        /// </para>
        /// <para>The values in <paramref name="timeStep"/> and duration in the output can vary depending upon the speed of the point.
        /// When the point moves more quickly during an epoch, the time tep is reduced, and the accommodating duration is
        /// increased within that motion. The maximum value of the difference between two interpolated positions will be less than this tolerance because the time step for the propagation is finer than the time step for the output. In this way, the generated data can be used for interpolating for the positions at times between when output is recorded. <paramref name="timeStep"/> specifies the maximum output time not the fixed output step</para>
        /// </remarks>
        /// <exception cref="ArgumentException">
        /// <para>Thrown when <paramref name="order"/> is less than 0.</para>
        /// <para>Thrown when <paramref name="timeStep"/> is less than or equal to <see cref="Duration.Zero"/></para>
        /// </exception>
        /// <exception cref="System.ArgumentNullException"><paramref name="outputReferenceFrame"/> is <see langword="null"/>.</exception>
        /// <exception cref="OperationCanceledException"><paramref name="tracker"/> requested cancellation during the execution of this method.</exception>
        public DateMotionCollection<Cartesian> Propagate(JulianDate startDate, JulianDate stopDate, Duration timeStep, int order, ReferenceFrame outputReferenceFrame, ITrackCalculationProgress tracker)
        {
            // The point is observed in the requested output frame, and the result is transformed
            // out of the frame that GetMotionReferenceFrame reports. A null output frame is
            // covered by the ArgumentNullException documented above.
            PointEvaluator pointEvaluator =
                GeometryTransformer.ObservePoint(CreatePoint(), outputReferenceFrame);
            // The checks on order and time step and the stepping from start to stop all happen
            // inside PointEvaluator.Evaluate.
            return pointEvaluator.Evaluate(startDate, stopDate, timeStep, order, tracker);
        }

        #endregion

        #region SimpleCartesianPropagatorPoint Class

        /// <summary>
        /// Represents a Point and has the ability to set model motion adn then observe it.
        /// </summary>
        private class SimpleCartesianPropagatorPoint : PropagatorPoint
        {
            #region Private Members

            /// <summary>
            /// Kept alongside the base class's untyped copy so the typed propagator members can be
            /// called without a cast.
            /// </summary>
            private CartesianOnePointPropagator m_propagator;

            #endregion

            #region Constructors

            public SimpleCartesianPropagatorPoint(CartesianOnePointPropagator propagator)
                : base(propagator)
            {
                m_propagator = propagator;
            }

            protected SimpleCartesianPropagatorPoint(SimpleCartesianPropagatorPoint existingInstance,
                                                     CopyContext context)
                : base(existingInstance, context)
            {
                // The context maps the propagator onto its copy when the propagator is part of the
                // same copy, so the cloned point follows the cloned propagator.
                m_propagator = context.UpdateReference(existingInstance.m_propagator);
            }

            #endregion

            #region Instance Copy Methods

            public override object Clone(CopyContext context)
            {
                return new SimpleCartesianPropagatorPoint(this, context);
            }

            #endregion

            protected override void EnumerateDependenciesOfPropagatorPointDerivedObject(DependencyEnumerator enumerator)
            {
                // The propagator must be listed as a dependency so that changes to it reach
                // anything that observes this point.
                enumerator.Enumerate(m_propagator);
            }

                    protected override int ComputeCurrentDefinitionHashCodeForPropagatorPointDerivedObject()
                    {
                        // The constant is a fixed seed for this point type. The hash uses only the
                        // propagator's definition hash, which matches CheckForSameDefinition,
                        // where only the propagator is compared.
                        return HashCode.Combine(818034084, GetDefinitionHashCode(m_propagator));
                    }

            #region GetEvaluator Methods

            public override PointEvaluator GetEvaluator(EvaluatorGroup group)
            {
                // Unlike the parameterless propagator overload, this path needs a group because
                // the evaluator's lifetime is tied to it.
                if (group == null)
                {
                    throw new ArgumentNullException("group");
                }
                // The group calls the factory and may reuse an evaluator it already made, so
                // CreateEvaluator must not depend on per-call state.
                return group.CreateEvaluator(CreateEvaluator);
            }

            /// <summary>
            /// Makes a point evaluator for the simple propagator,
            /// Uses the point evaluator's reference and cartesian evaluator. 
            /// This method is an EvaluatorGroup Callback.
            /// </summary>
            /// <param name="group">The group.</param>
            /// <returns>The point evaluator.</returns>
            private PointEvaluator CreateEvaluator(EvaluatorGroup group)
            {
                // Passing the same group lets the inner Cartesian evaluator be shared and disposed
                // together with this point evaluator.
                MotionEvaluator<Cartesian> cartesianEvaluator = m_propagator.GetEvaluator(group);
                // The frame is read at the moment the evaluator is built, so a later change to the
                // propagator's frame does not reach an evaluator that already exists.
                ReferenceFrame referenceFrame = m_propagator.GetMotionReferenceFrame();
                return new Evaluator(cartesianEvaluator, referenceFrame);
            }

            #endregion

            protected override bool CheckForSameDefinition(Point other) 
            {
                SimpleCartesianPropagatorPoint otherAsSCPP = other as SimpleCartesianPropagatorPoint;
                // This is a reference comparison, not a definitional one. Points built from two
                // distinct propagators with equal definitions are not the same definition.
                return (otherAsSCPP != null) && (otherAsSCPP.m_propagator == m_propagator);
            }

            #region Evaluator Class

            private sealed class Evaluator : PointEvaluator
            {
                #region Private Members

                private MotionEvaluator<Cartesian> m_evaluator;
                private ReferenceFrame m_referenceFrame;

                #endregion

                #region Constructors

                public Evaluator(MotionEvaluator<Cartesian> evaluator, ReferenceFrame referenceFrame)
                {
                    m_evaluator = evaluator;
                    m_referenceFrame = referenceFrame;
                }

                private Evaluator(Evaluator existingInstance, CopyContext context)
                    : base(existingInstance, context)
                {
                    // This is copied as is and then remapped by UpdateEvaluatorReferences below,
                    // which shares the same mapping with later updates.
                    m_evaluator = existingInstance.m_evaluator;
                    m_referenceFrame = context.UpdateReference(existingInstance.m_referenceFrame);
                    // This runs in the copy constructor so that a clone never keeps pointing at
                    // the original's inner evaluator when the context supplies a replacement.
                    UpdateEvaluatorReferences(context);
                }

                #endregion

                #region Reference Update and CLone

                public override void UpdateEvaluatorReferences(CopyContext context)
                {
                    m_evaluator = context.UpdateReference(m_evaluator);
                }

                public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
                {
                    get
                    {
                        // The point is always defined in one frame across all time. It is never
                        // split into intervals.
                        return CreateConstantDefinedIn(m_referenceFrame);
                    }
                }

                public override Cartesian Evaluate(JulianDate date)
                {
                    return m_evaluator.Evaluate(date);
                }

                public override Motion<Cartesian> Evaluate(JulianDate x, int order)
                {
                    return m_evaluator.Evaluate(x, order);
                }

                public override object Clone(CopyContext context)
                {
                    return new Evaluator(this, context);
                }

                protected override void Dispose(bool disposing)
                {
                    if (disposing)
                    {
                        // Disposing this wrapper disposes the inner evaluator too, so the inner
                        // one must not be used after this evaluator is disposed.
                        m_evaluator.Dispose();
                    }
                }

                #endregion

                #region Evaluator Implementation

                public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
                {
                    return m_evaluator.GetAvailabilityIntervals(consideredIntervals);
                }

                public override bool IsAvailable(JulianDate date)
                {
                    return m_evaluator.IsAvailable(date);
                }

                public override bool IsThreadSafe
                {
                    get
                    {
                        // Thread safety and time variation come entirely from the wrapped
                        // evaluator, because this class only forwards calls and holds no mutable
                        // state of its own.
                        return m_evaluator.IsThreadSafe;
                    }
                }

                public override bool IsTimeVarying
                {
                    get
                    {
                        return m_evaluator.IsTimeVarying;
                    }
                }
                #endregion
            }
            #endregion
        }
        #endregion
    }
}
