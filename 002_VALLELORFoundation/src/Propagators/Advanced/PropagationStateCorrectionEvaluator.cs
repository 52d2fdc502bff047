using System;
using System.Collections.Generic;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Propagators.Advanced
{
    /// <summary>
    /// Makes small corrections to a propagator's state after each step has been taken.  
    /// Use cases include corrections for real world data for attitude, alternate methods of accelerations,
    /// and small perturbations on dynamics that would be difficult to model in a numerical integrator (such as
    /// torques on a spinning body due to spacecraft bus jitter).
    /// </summary>
    public abstract class PropagationStateCorrectionEvaluator : IEvaluator
    {
        #region IEvaluator Members

        /// <summary>
        /// Gets the state element identifications that this evaluator can correct.
        /// </summary>
        /// <remarks>
        /// If <see cref="CorrectAfterStep(PropagationStepInformation, Nullable&lt;PropagationStateArray&gt;)"/> is called with a state 
        /// that has different state elements than this evaluator was constructed to handle, then they are ignored and not corrected.
        /// Similarly, if a state element identification is provided here that does not exist in the state that <see cref="CorrectAfterStep(PropagationStepInformation, Nullable&lt;PropagationStateArray&gt;)"/>
        /// is called with, then unexpected behavior may result.  If this class supports corrections that are optional (such as an
        /// acceleration correction), then the state element identifications should provide a way to distinguish them.
        /// </remarks>
        public abstract IList<string> Identifications
        {
            get;
        }

        /// <summary>
        /// Gets whether this instance of the evaluator is thread safe; whether (or not) it
        /// may be evaluated by an <see cref="EvaluatorGroup"/> created by a
        /// call to <see cref="FreezableInstanceExtensions.GetEvaluatorGroup{TEvaluator}(TEvaluator, bool)">GetEvaluatorGroup</see>.
        /// </summary>
        public abstract bool IsThreadSafe
        {
            get;
        }

        /// <summary>
        /// Clones this instance.
        /// </summary>
        /// <param name="context">Context for resolving references of objects are cloning.</param>
        /// <returns>A new object that a deep clone of all the instance's data.</returns>
        /// <returns>
        /// A deep clone of the instance.  When implementing <see cref="ICloneWithContext.Clone"/> on classes that are derived from
        /// <see cref="PropagationStateCorrectionEvaluator"/>, the actual type of the object being cloned should be created.  For example:
        /// <code>
        /// public override object Clone( CopyContext context )
        /// {
        ///    return new MyPropagationStateCorrectionEvaluator(this, context);
        /// }
        /// </code>
        /// where <c>MyPropagationStateCorrectionEvaluator</c> derives from <see cref="PropagationStateCorrectionEvaluator"/>.
        /// </returns>
        public abstract object Clone(CopyContext context);

        /// <summary>
        /// Releases unmanaged- and, optionally, managed resources.
        /// </summary>
        /// <param name="disposing"><see langword="true"/> to release both managed and unmanaged resources; 
        /// <see langword="false"/> to release only unmanaged resources.</param>
        protected abstract void Dispose( bool disposing );

        #endregion

        #region Methods

        /// <summary>
        /// Corrects the propagation's current state at the end of a completed step.
        /// </summary>
        /// <param name="info">The state of the propagation at the end of a completed step.</param>
        /// <param name="accelerationCorrection">An optional elements representing the <see cref="PropagatorElementType.Acceleration"/> 
        /// state element.  This element is passed here since it is determined after all of the corrections in the propagator 
        /// have been applied (such as gravity, atmospheric drag, thrust, and perturbations).</param>
        /// <returns>A corrected state element that should be propagated at the beginning of the next step. Any element that was
        /// not corrected with the call should be returned unmodified in the result.</returns>
        public abstract PropagationStateArray CorrectAfterStep(PropagationStepInformation info,
            Nullable<PropagationStateArray> accelerationCorrection);

        /// <summary>
        /// Corrects the propagation's current state at the end of a completed step.
        /// </summary>
        /// <param name="info">The state of the propagation at the end of a completed step.</param>
        /// <returns>A corrected state element that should be propagated at the beginning of the next step. Any element that was
        /// not corrected with the call should be returned unmodified in the result.</returns>
        /// <remarks>
        /// This method is a wrapper around the generally used <see cref="CorrectAfterStep(PropagationStepInformation, Nullable&lt;PropagationStateArray&gt;)"/>.
        /// </remarks>
        public virtual PropagationStateArray CorrectAfterStep(PropagationStepInformation info)
        {
            // A null acceleration correction means no acceleration element is handed on for this
            // step.
            return CorrectAfterStep( info, null );
        }

        /// <summary>
        /// Determines whether this evaluator is available on the specified date.
        /// </summary>
        /// <param name="date">The date at which to determine availability.</param>
        /// <returns><see langword="true"/> if the evaluator is available for evaluation on <paramref name="date"/>; 
        /// otherwise, <see langword="false"/>.</returns>
        /// <remarks>
        /// The underlying mathematics of an evaluator may be ambiguous at certain times.
        /// For example, interpolation and extrapolation may both claim to be able to handle
        /// the same time range, but diverge as the date moves farther from the source data.
        /// Other evaluators will only be valid over the exact time period of the source data
        /// and will not extrapolate at all, making it impossible to predict what might happen
        /// if such an evaluator is asked for a position after that date.  <see cref="IEvaluator"/>
        /// instances that are inherently limited in time provide this method to answer the question.
        /// This method does not necessarily limit the allowable dates to the interval reported
        /// by <see cref="IAvailability.AvailabilityIntervals">AvailabilityIntervals</see>.
        /// Determination of availability may include criteria above and beyond the <see cref="TimeInterval"/>
        /// available at <see cref="IAvailability.AvailabilityIntervals">AvailabilityIntervals</see>.
        /// </remarks>
        public abstract bool IsAvailable(JulianDate date);

        /// <summary>
        /// Determines the time intervals where this evaluator is available.
        /// </summary>
        /// <param name="consideredIntervals">The time interval(s) to consider when calculating availability.</param>
        /// <returns>The time intervals when the evaluator is available during time intervals that intersect <paramref name="consideredIntervals"/>.</returns>
        /// <remarks>
        /// <para>
        /// See the remarks for the <see cref="IsAvailable"/> method for more details on the meaning of availability.
        /// The intervals reported by this method are the intervals for which <see cref="IsAvailable"/>
        /// would return <see langword="true"/>.
        /// </para>
        /// <para>
        /// An evaluator which always has availability, <see cref="TimeInterval.Infinite"/>, may
        /// return that interval from GetEvaluatorAvailability(<see cref="TimeIntervalCollection.Infinite"/>)
        /// or more simply return <see cref="TimeIntervalCollection.Infinite"/> from <see cref="AvailabilityIntervals"/>,
        /// or from GetEvaluatorAvailability( such intervals ) with any intervals as input.  If an evaluator
        /// has no interval of availability, that is, it is always not available, it should return
        /// <see cref="TimeIntervalCollection.Empty"/> from any call to GetEvaluatorAvailability with any
        /// input, including <see cref="TimeIntervalCollection.Infinite"/>.
        /// </para>
        /// </remarks>
        public abstract TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals);

        /// <summary>
        /// Updates the references of evaluators.
        /// </summary>
        /// <param name="context">The context to use when updating references.</param>
        public abstract void UpdateEvaluatorReferences(CopyContext context);

        /// <summary>
        /// Gets an <see cref="IEvaluator"/> that caches the results of this evaluator.
        /// </summary>
        /// <returns>An <see cref="IEvaluator"/> that caches the results of this evaluator.</returns>
        public abstract IEvaluator GetCachingWrapper();

        #endregion

        #region Properties

        /// <summary>
        /// Gets periodic time intervals where this evaluator is available for evaluation.
        /// </summary>
        /// <remarks>
        /// The underlying mathematics of an evaluator may be ambiguous at certain times.
        /// For example, interpolation and extrapolation may both claim to be able to handle
        /// the same time range, but diverge as the date moves farther from the source data.
        /// Other evaluators will only be valid over the exact time period of the source data
        /// and will not extrapolate at all, making it impossible to predict what might happen
        /// if such an evaluator is asked for a position after that date.
        /// </remarks>
        public TimeIntervalCollection AvailabilityIntervals
        {
            // Asking for infinite intervals yields every interval this evaluator is available in.
            get { return GetAvailabilityIntervals(TimeIntervalCollection.Infinite); }
        }

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateCorrectionEvaluator"/> class.
        /// </summary>
        protected PropagationStateCorrectionEvaluator()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PropagationStateCorrectionEvaluator"/> class based
        /// on an existing instance; provided for copy constructors of derived classes.
        /// </summary>
        /// <param name="existingInstance">The existing instance to use when populating members of
        /// a new clone of the instance.</param>
        /// <param name="context">The context to use when updating references and tracking objects already cloned
        /// for this operation.</param>
        /// <remarks>
        /// If a copy constructor on a derived class has other members to populate, it must pass
        /// the <paramref name="existingInstance"/> and <paramref name="context"/> parameters
        /// to a copy constructor of its base class to ensure proper functioning of reference
        /// updates.
        /// </remarks>
        protected PropagationStateCorrectionEvaluator( PropagationStateCorrectionEvaluator existingInstance, CopyContext context )
        {
            // Registered first so references back to the original within the same copy resolve to
            // this clone.
            context.AddObjectMapping( existingInstance, this );
        }

        #region IDisposable Members

        /// <summary>
        /// Frees any resources associated with this object.
        /// </summary>
        public void Dispose()
        {
            // Suppressing finalization after disposing keeps a finalizer from releasing resources
            // a second time.
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        #endregion
    }
}
