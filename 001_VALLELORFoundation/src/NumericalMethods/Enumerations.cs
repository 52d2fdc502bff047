using System;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Which tests decide that an iterative solver has converged.
    /// </summary>
    public enum ConvergenceCriteria
    {
        /// <summary>Converged when either the variable or the function test passes.</summary>
        Either = 0,
        /// <summary>Converged when the variable lies within its tolerance.</summary>
        Variable = 1,
        /// <summary>Converged when the function value lies within its tolerance.</summary>
        Function = 2,
        /// <summary>Converged only when both tests pass.</summary>
        Both = 3,
    }

    /// <summary>
    /// Which side of a root a bracketing solver keeps its bracket on.
    /// </summary>
    public enum BracketToward
    {
        /// <summary>Toward the earlier (smaller) variable value.</summary>
        Earliest = 0,
        /// <summary>Toward the later (larger) variable value.</summary>
        Latest = 1,
        /// <summary>Toward the point with a negative function value.</summary>
        Negative = 2,
        /// <summary>Toward the point with a positive function value.</summary>
        Positive = 3,
    }

    /// <summary>
    /// Which side of zero a root found by Brent's method may lie on.
    /// The values match <see cref="ThresholdCrossingSolutionType"/>.
    /// </summary>
    public enum BrentSolutionType
    {
        /// <summary>A function value on or above zero.</summary>
        OnOrAboveZero = 0,
        /// <summary>A function value on or below zero.</summary>
        OnOrBelowZero = 1,
        /// <summary>A function value on either side of zero.</summary>
        AboveOrBelowZero = 2,
    }

    /// <summary>
    /// Which side of a threshold a precisely found crossing may lie on.
    /// The values match <see cref="BrentSolutionType"/>.
    /// </summary>
    public enum ThresholdCrossingSolutionType
    {
        /// <summary>The first value on or above the threshold.</summary>
        OnOrAboveThreshold = 0,
        /// <summary>The first value on or below the threshold.</summary>
        OnOrBelowThreshold = 1,
        /// <summary>Any value near the threshold, on either side.</summary>
        AboveOrBelowThreshold = 2,
    }

    /// <summary>
    /// How a value exactly on a threshold is counted.
    /// </summary>
    public enum BehaviorWhenOnThreshold
    {
        /// <summary>A value on the threshold counts as above it.</summary>
        TreatAsAbove = 0,
        /// <summary>A value on the threshold counts as below it.</summary>
        TreatAsBelow = 1,
    }

    /// <summary>
    /// The kind of extremum bracketed by three points.
    /// </summary>
    public enum ExtremumKind
    {
        /// <summary>The points do not bracket an extremum.</summary>
        Invalid = 0,
        /// <summary>A minimum.</summary>
        Minimum = 1,
        /// <summary>A maximum.</summary>
        Maximum = 2,
    }

    /// <summary>
    /// The type of a local extremum of a sampled function.
    /// </summary>
    public enum ExtremumType
    {
        /// <summary>A local minimum.</summary>
        Minimum = 0,
        /// <summary>A local maximum.</summary>
        Maximum = 1,
    }

    /// <summary>
    /// The slope of a function between two samples.
    /// </summary>
    public enum FunctionSegmentSlope
    {
        /// <summary>The function increases.</summary>
        Increasing = 0,
        /// <summary>The function decreases.</summary>
        Decreasing = 1,
    }

    /// <summary>
    /// The direction in which an integrator steps its independent variable.
    /// </summary>
    public enum IntegrationSense
    {
        /// <summary>The independent variable increases.</summary>
        Increasing = 0,
        /// <summary>The independent variable decreases.</summary>
        Decreasing = 1,
        /// <summary>Same as <see cref="Increasing"/>.</summary>
        Forward = Increasing,
        /// <summary>Same as <see cref="Decreasing"/>.</summary>
        Backward = Decreasing,
    }

    /// <summary>
    /// Whether an adaptive integrator varies its step size or keeps it fixed.
    /// </summary>
    public enum KindOfStepSize
    {
        /// <summary>The step size adapts to the error estimate.</summary>
        Relative = 0,
        /// <summary>The step size is kept as given.</summary>
        Fixed = 1,
    }

    /// <summary>
    /// What happened to the step size of the last integration step. Values combine.
    /// </summary>
    [Flags]
    public enum StepSizeInformation
    {
        /// <summary>Nothing to report.</summary>
        None = 0,
        /// <summary>The step was rejected and retaken with a smaller size.</summary>
        Rejected = 1,
        /// <summary>The step size was raised to the minimum step size.</summary>
        LimitedByMinimum = 2,
        /// <summary>The step size was lowered to the maximum step size.</summary>
        LimitedByMaximum = 4,
        /// <summary>The step was taken at the minimum size although its error was too large.</summary>
        ToleranceNotMet = 8,
    }

    /// <summary>
    /// How the derivatives of a system of equations are to be evaluated.
    /// </summary>
    public enum DerivativeMode
    {
        /// <summary>The whole derivative.</summary>
        FullEvaluation = 0,
        /// <summary>Same as <see cref="FullEvaluation"/>, for propagation state elements.</summary>
        Normal = FullEvaluation,
        /// <summary>Only the principal (fast) part of the derivative.</summary>
        PrincipalEvaluation = 1,
        /// <summary>Only the perturbing (slow) part of the derivative.</summary>
        PerturbationEvaluation = 2,
        /// <summary>Only the Newtonian part of the derivative.</summary>
        Newtonian = 3,
        /// <summary>Only the state is updated; no derivative is added.</summary>
        StateOnly = 4,
        /// <summary>Only the auxiliary values are updated.</summary>
        UpdateOnly = 5,
        /// <summary>The derivative is not needed and may be returned as null.</summary>
        AlwaysReturnNull = 6,
    }

    /// <summary>
    /// The interpolation algorithm an interpolator uses.
    /// </summary>
    public enum InterpolationAlgorithmType
    {
        /// <summary>Lagrange polynomial interpolation.</summary>
        Lagrange = 0,
        /// <summary>Hermite polynomial interpolation, which also fits derivatives.</summary>
        Hermite = 1,
        /// <summary>Linear interpolation.</summary>
        Linear = 2,
    }

    /// <summary>A real-valued function of one real variable.</summary>
    public delegate double RealValuedScalarFunction(double x);

    /// <summary>A real-valued function of one variable of type <typeparamref name="T"/>.</summary>
    public delegate double RealValuedScalarFunction<T>(T x);

    /// <summary>A function of a double explored by a <see cref="DoubleFunctionExplorer"/>.</summary>
    public delegate double DoubleSimpleFunction(double x);

    /// <summary>Gives the next sample of a <see cref="DoubleFunctionExplorer"/> after <paramref name="lastSample"/>.</summary>
    public delegate double DoubleSampleSuggestionCallback(double start, double stop, double lastSample);

    /// <summary>The right-hand side y' = f(x, y) of a system of ordinary differential equations.</summary>
    public delegate double[] OrdinaryDifferentialEquationFunction(double x, double[] y);
}
