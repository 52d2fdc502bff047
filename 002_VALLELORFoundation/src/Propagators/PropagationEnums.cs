using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Propagators;

namespace VALLELOR.Foundation.Propagators
{
    /// <summary>
    /// Indicates whether or not the propagator should keep propagating the trajectory or terminate the propagation loop.
    /// </summary>
    public enum PropagationEventIndication
    {
        /// <summary>
        /// Keep propagating the trajectory (assuming no other propagation event indicates otherwise).
        /// </summary>
        ContinuePropagation,

        /// <summary>
        /// Stop the propagation loop after the current step is complete.
        /// </summary>
        StopPropagationAfterStep
    }

    /// <summary>
    /// The stage of a propagation event that a trigger can occur.
    /// </summary>
    public enum PropagationEventTrigger
    {
        /// <summary>
        /// Identifies that the IEvaluate.ComputeEvaluation and IEvaluate.EvaluateTo methods of a propagation event were triggered because
        /// the propagator attempted a new trajectory step to a specific date.
        /// </summary>
        NewStep,

        /// <summary>
        /// Identifies that the IEvaluate.ComputeEvaluation and IEvaluate.EvaluateTo methods of a propagation were triggered because
        /// the propagator was asked to step to a specific date after having already stepped before or after that date.
        /// </summary>
        Restep
    }

    /// <summary>
    /// Defines the stage that a propagator is in as it completes a trajectory step.
    /// </summary>
    public enum PropagationStage
    {
        /// <summary>
        /// The propagator is in the pre-propagation step, which allows modification of the initial state prior to propagation.
        /// </summary>
        UpdatePriorToStep,

        /// <summary>
        /// The propagator is in the primary portion of the trajectory propagation operation.
        /// </summary>
        PropagationStep,

        /// <summary>
        /// The propagator is in the post-propagation step, which allows modification of the state after propagation.
        /// </summary>
        CorrectionAfterStep,

        /// <summary>
        /// The propagator is outside of a propagation operation, and is not currently executing a trajectory step.
        /// </summary>
        OutsideOfPropagation
    }

    /// <summary>
    /// Particular transition types applied through a <see cref="StateTransitionMatrixCollection"/>
    /// </summary>
    public enum TransitionType
    {
        /// <summary>
        /// Identifies that the matrix represents an epoch transition
        /// </summary>
        EpochTransition,

        /// <summary>
        /// Identifies that the matrix represents a piecewise transition
        /// </summary>
        PiecewiseTransition
    }
}
