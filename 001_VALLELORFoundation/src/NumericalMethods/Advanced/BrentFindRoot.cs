using System;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// Represents Richard Brent's method for solving for the root of a function.
    /// </summary>
    /// <remarks>
    /// Brent, R., Algorithms for Minimization Without Derivatives,
    /// Prentice-Hall, Englewood Cliffs, NJ, 1973, ISBN 0-13-022335-2.
    /// </remarks>
    public class BrentFindRoot
    {
        private double m_variableTolerance;
        private double m_functionTolerance;
        private ConvergenceCriteria m_criteria;
        private BrentSolutionType m_solutionType;
        private BracketToward m_bracketToward;
        private RealValuedScalarFunction m_function;

        private int m_iterations;

        /// <summary>
        /// Contrapoint: its function value is kept opposite in sign to the best estimate's, or one
        /// of them is zero, so a root lies between the two.
        /// </summary>
        private double m_bracket;
        private double m_bracketFunctionValue;
        /// <summary>
        /// After every iteration |f| at the best estimate is no larger than at the bracket.
        /// </summary>
        private double m_bestEstimate;
        private double m_bestEstimateFunctionValue;
        /// <summary>
        /// Previous best estimate; a third point for the interpolation steps.
        /// </summary>
        private double m_previousBestEstimate;
        private double m_previousBestEstimateFunctionValue;

        /// <summary>
        /// 2^-53 is half the spacing of doubles at 1.0. It scales the minimum step to the size of
        /// the iterates.
        /// </summary>
        private static readonly double RelativeMachineEpsilon = System.Math.Pow(2.0, -53.0);

        /// <summary>
        /// Gets the value of x where the root was found.
        /// </summary>
        public double Root
        {
            get
            {
                // When the answer must lie on one side of zero and the best estimate lies on the
                // other, the bracket is returned because its value has the opposite sign. Example:
                // OnOrAboveZero with f(best) = -1e-9 and f(bracket) = 2e-6 returns the bracket.
                if (((m_solutionType == BrentSolutionType.OnOrAboveZero) && (m_bestEstimateFunctionValue < 0.0)) ||
                    ((m_solutionType == BrentSolutionType.OnOrBelowZero) && (m_bestEstimateFunctionValue > 0.0)))
                {
                    return m_bracket;
                }

                return m_bestEstimate;
            }
        }

        /// <summary>
        /// Gets the function value at the root.
        /// </summary>
        public double Value
        {
            get
            {
                // Same test as Root, so Value is always the function value at Root.
                if (((m_solutionType == BrentSolutionType.OnOrAboveZero) && (m_bestEstimateFunctionValue < 0.0)) ||
                    ((m_solutionType == BrentSolutionType.OnOrBelowZero) && (m_bestEstimateFunctionValue > 0.0)))
                {
                    return m_bracketFunctionValue;
                }

                return m_bestEstimateFunctionValue;
            }
        }

        /// <summary>
        /// Gets the tolerance with which the independent variable value must match the analytical value.
        /// </summary>
        public double VariableTolerance
        {
            get { return m_variableTolerance; }
        }

        /// <summary>
        /// Gets the tolerance with which the function value must match the analytical value.
        /// </summary>
        public double FunctionTolerance
        {
            get { return m_functionTolerance; }
        }

        /// <summary>
        /// Gets the convergence criteria.
        /// </summary>
        public ConvergenceCriteria ConvergenceCriteria
        {
            get { return m_criteria; }
        }

        /// <summary>
        /// Gets how to bias the bracketing when starting Brent's method.
        /// </summary>
        public BracketToward BracketToward
        {
            get { return m_bracketToward; }
        }
        
        /// <summary>
        /// Gets the number of iterations it took to find the root.
        /// </summary>
        public int Iterations
        {
            get { return m_iterations; }
        }

        /// <summary>
        /// Gets a value indicating whether the root has converged.
        /// </summary>
        public bool HasConverged
        {
            get
            {
                // Either passes when one test passes; Both needs both.
                switch (m_criteria)
                {
                    case ConvergenceCriteria.Either:
                        return (IsVariableValueWithinTolerance() || IsFunctionValueWithinTolerance());

                    case ConvergenceCriteria.Variable:
                        return IsVariableValueWithinTolerance();

                    case ConvergenceCriteria.Function:
                        return IsFunctionValueWithinTolerance();

                    case ConvergenceCriteria.Both:
                        return (IsVariableValueWithinTolerance() && IsFunctionValueWithinTolerance());

                    default:
                        throw new UnsupportedCaseException();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating the function being solved.
        /// </summary>
        public RealValuedScalarFunction Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="function">Function to solve.</param>
        /// <param name="variableTolerance">
        /// Convergence against a value for independent variable:
        /// </para><para>
        /// must be nonzero when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Variable" /> or
        /// <see cref="ConvergenceCriteria.Both" />.
        /// </see>
        /// </para><para>
        /// is ignored when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Function" />.
        /// </param>
        /// <param name="functionTolerance">
        /// Convergence against a value for the function:
        /// </para><para>
        /// must be nonzero when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Function" /> or
        /// <see cref="ConvergenceCriteria.Both" />.
        /// </see>
        /// </para><para>
        /// is ignored when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Variable" />.
        /// </see>
        /// </param>
        /// <param name="solutionType">
        /// </para><para>
        /// <see cref="BrentSolutionType.OnOrBelowZero" /> find a value on or below zero.
        /// </see>
        /// </para><para>
        /// <see cref="BrentSolutionType.OnOrAboveZero" /> find a value on or above zero.
        /// </see>
        /// </para><para>
        /// <see cref="BrentSolutionType.AboveOrBelowZero" /> find a value above or below zero.
        /// </see>
        /// </para>
        /// </param>
        /// <param name="criteria">How convergence should be determined.</param>
        /// <exception cref="PropertyInvalidException">
        /// <paramref name="variableTolerance" /> must be positive when
        /// <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Variable" />
        /// or <see cref="ConvergenceCriteria.Both" />— OR —
        /// <paramref name="functionTolerance" /> must be positive when
        /// <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Function" />
        /// or <see cref="ConvergenceCriteria.Both" />.
        /// </exception>
        public BrentFindRoot(RealValuedScalarFunction function, double variableTolerance, double functionTolerance, BrentSolutionType solutionType, ConvergenceCriteria criteria)
            : this(function, variableTolerance, functionTolerance, solutionType, criteria, BracketTowardFromSolutionType(solutionType))
        {
        }

        /// <summary>
        /// An unrecognised value falls through to Earliest.
        /// </summary>
        private static BracketToward BracketTowardFromSolutionType(BrentSolutionType solutionType)
        {
            switch (solutionType)
            {
                case BrentSolutionType.OnOrBelowZero: return BracketToward.Positive;
                case BrentSolutionType.AboveOrBelowZero: return BracketToward.Earliest;
                case BrentSolutionType.OnOrAboveZero: return BracketToward.Negative;
            }

            return BracketToward.Earliest;
        }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="function">Function to solve.</param>
        /// <param name="variableTolerance">
        /// Convergence against a value for independent variable:
        /// </para><para>
        /// must be nonzero when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Variable" /> or
        /// <see cref="ConvergenceCriteria.Both" />.
        /// </see>
        /// </para><para>
        /// is ignored when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Function" />.
        /// </param>
        /// <param name="functionTolerance">
        /// Convergence against a value for the function:
        /// </para><para>
        /// must be nonzero when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Function" /> or
        /// <see cref="ConvergenceCriteria.Both" />.
        /// </see>
        /// </para><para>
        /// is ignored when <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Variable" />.
        /// </see>
        /// </param>
        /// <param name="solutionType">
        /// </para><para>
        /// <see cref="BrentSolutionType.OnOrBelowZero" /> find a value on or below zero.
        /// </see>
        /// </para><para>
        /// <see cref="BrentSolutionType.OnOrAboveZero" /> find a value on or above zero.
        /// </see>
        /// </para><para>
        /// <see cref="BrentSolutionType.AboveOrBelowZero" /> find a value above or below zero.
        /// </see>
        /// </para>
        /// </param>
        /// <param name="criteria">How convergence should be determined.</param>
        /// <param name="bracketToward">When bracketing the solution, how to test for a solution occurring between a pair of
        /// values of opposite sign.</param>
        /// <exception cref="PropertyInvalidException">
        /// <paramref name="variableTolerance" /> must be positive when
        /// <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Variable" />
        /// or <see cref="ConvergenceCriteria.Both" />— OR —
        /// <paramref name="functionTolerance" /> must be positive when
        /// <paramref name="criteria" /> is <see cref="ConvergenceCriteria.Function" />
        /// or <see cref="ConvergenceCriteria.Both" />.
        /// </exception>
        public BrentFindRoot(RealValuedScalarFunction function, double variableTolerance, double functionTolerance, BrentSolutionType solutionType,
                             ConvergenceCriteria criteria, BracketToward bracketToward)
        {
            // Check arguments
            if (function == null)
            {
                throw new ArgumentNullException("function");
            }

            // Either also needs a positive variable tolerance; only Function ignores it.
            if ((criteria != ConvergenceCriteria.Function) && (variableTolerance <= 0.0))
            {
                throw new ArgumentOutOfRangeException("variableTolerance", PropertyInvalidException.PropertyMustBePositive);
            }

            // Zero is allowed here; then only an exact zero passes the function test.
            if ((criteria != ConvergenceCriteria.Variable) && (functionTolerance < 0.0))
            {
                throw new ArgumentOutOfRangeException("functionTolerance", PropertyInvalidException.PropertyCannotBeNegative);
            }

            if (((solutionType != BrentSolutionType.AboveOrBelowZero) && 
                (solutionType != BrentSolutionType.OnOrAboveZero)) &&
                ((solutionType != BrentSolutionType.OnOrBelowZero) &&
                (solutionType != BrentSolutionType.AboveOrBelowZero)))
            {
                throw new UnsupportedCaseException(CoreLocalization.BrentSolutionTypeInvalid);
            }

            if (((criteria != ConvergenceCriteria.Both) && (criteria != ConvergenceCriteria.Either) &&
                (criteria != ConvergenceCriteria.Variable) && (criteria != ConvergenceCriteria.Function)))
            {
                throw new UnsupportedCaseException(CoreLocalization.ConvergenceCriteriaInvalid);
            }

            if ((bracketToward != BracketToward.Earliest) && (bracketToward != BracketToward.Latest) &&
                (bracketToward != BracketToward.Negative) && (bracketToward != BracketToward.Positive))
            {
                throw new UnsupportedCaseException(CoreLocalization.BracketTowardInvalid);
            }

            // Assign member variables
            m_function = function;
            m_variableTolerance = variableTolerance;
            m_functionTolerance = functionTolerance;
            m_solutionType = solutionType;
            m_criteria = criteria;
            m_bracketToward = bracketToward;
        }

        /// <summary>
        /// </para><para>
        /// Checks if the the initial bracketing points match the required conditions. Evaluates the initial bracketing points
        /// if this has not been done yet.
        /// </para><para>/// 
        /// </para>
        /// </summary>
        /// <param name="a">First bracketing point at which to bracket the root.</param>
        /// <param name="c">Second bracketing point at which to bracket the root.</param>
        /// <returns>
        /// <c>true</c> if initial bracketing points match the required conditions; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckInitialBracketingPoints(double a, double c)
        {
            // Both endpoints are evaluated on every call; the four-argument overload reuses known
            // values.
            return CheckInitialBracketingPoints(a, m_function(a), c, m_function(c));
        }

        /// <summary>
        /// </para><para>
        /// Checks if the the initial bracketing points match the required conditions. Uses the supplied function evaluation if
        /// available.
        /// </para><para>/// 
        /// </para>
        /// </summary>
        /// <param name="a">First bracketing point at which to bracket the root.</param>
        /// <param name="fa">Function value at first bracketing point.</param>
        /// <param name="c">Second bracketing point at which to bracket the root.</param>
        /// <param name="fc">Function value at second bracketing point.</param>
        /// <returns>
        /// <c>true</c> if initial bracketing points match the required conditions; otherwise, <c>false</c>.
        /// </returns>
        public bool CheckInitialBracketingPoints(double a, double fa, double c, double fc)
        {
            // Validation returns its exception instead of throwing it, so a check costs no throw.
            return (ValidateInitialBracketingPoints(a, fa, c, fc) == null);
        }

        private Exception ValidateInitialBracketingPoints(double a, double fa, double c, double fc)
        {
            double temp;

            // Ensure the point passed in are in order
            if (a > c)
            {
                // The values are swapped with their points so each stays paired, giving a < c.
                temp = a;
                a = c;
                c = temp;
                temp = fa;
                fa = fc;
                fc = temp;
            }

            // Check if the input points are the same and as such, do not bracket a solution
            if (a == c)
            {
                // Two equal points cannot bracket a root even when the function is zero there.
                return new ArithmeticException(CoreLocalization.BrentFindRootNonBracketing);
            }

            // C# reads NaN == NaN to be false, therefore we convert any infinity to a large finite number
            fa = double.IsInfinity(fa) ? (double.IsPositiveInfinity(fa) ? double.MaxValue : double.MinValue) : fa;
            // Like fa, an infinite value becomes ±double.MaxValue (double.MinValue is the most
            // negative finite double), so the sign tests below still see its sign.
            fc = double.IsInfinity(fc) ? (double.IsPositiveInfinity(fc) ? double.MaxValue : double.MinValue) : fc;

            // Check if NaN values were passed in and if they were then the initial points do not bracket the minimum. If one
            // value is NaN and the other is infinity (positive or negative) or 0.0, then mathematicallly you would have to
            // conclude that the root is bracketed. This would make sense unless the NaN translated to infinity in our
            // converstion above. therefore, we should treat this case as an unbracketing case which translated to an exception.
            if (double.IsNaN(fa) || double.IsNaN(fc))
            {
                // This comes before the sign tests because Math.Sign throws ArithmeticException
                // for NaN.
                return new ArithmeticException(CoreLocalization.BrentFindRootFunctionNaN);
            }

            bool bracketed;

            // Check if the input points bracket the root
            if ((m_criteria == ConvergenceCriteria.Either) || (m_criteria == ConvergenceCriteria.Function))
            {
                // Any sign change counts, and so does a single zero end, since Sign(0) = 0 differs
                // from ±1. Both ends zero give equal signs and fail.
                bracketed = (Math.Sign(fa) != Math.Sign(fc));
            }
            else
            {
                switch (m_bracketToward)
                {
                    case BracketToward.Earliest:
                        {
                            // A zero at the earlier point a is refused; a zero at c is accepted.
                            // Example: fa = 0, fc = 3 fails; fa = -1, fc = 0 passes.
                            bracketed = ((fa != 0.0) && (Math.Sign(fa) != Math.Sign(fc)));
                        }

                        break;

                    case BracketToward.Latest:
                        {
                            // Mirror of Earliest: a zero at the later point c is refused.
                            bracketed = ((fc != 0.0) && (Math.Sign(fa) != Math.Sign(fc)));
                        }

                        break;

                    case BracketToward.Positive:
                        {
                            // A zero end is accepted only when the other end is positive. Example:
                            // fa = 0, fc = 2 passes; fa = 0, fc = -2 fails.
                            bracketed = (((fa > 0.0) || (fc != 0.0)) && ((fc > 0.0) || (fa != 0.0)) && (Math.Sign(fa) != Math.Sign(fc)));
                        }

                        break;

                    case BracketToward.Negative:
                        {
                            // A zero end is accepted only when the other end is negative.
                            bracketed = (((fa < 0.0) || (fc != 0.0)) && ((fc < 0.0) || (fa != 0.0)) && (Math.Sign(fa) != Math.Sign(fc)));
                        }

                        break;

                    default:
                        throw new UnsupportedCaseException();
                }
            }

            // Throw an exception when the bracketing points do not actually bracket the root
            if (!bracketed)
            {
                return new ArithmeticException(CoreLocalization.BrentFindRootNonBracketing);
            }

            // Null means the points are valid.
            return null;
        }

        /// <summary>
        /// Sets the brackets to the root and re-evaluates the actual function positions.
        /// </summary>
        /// <remarks>
        /// The two bracketing points must give the required bracketing condition as described in Brent
        /// "Algorithms for Minimization Without Derivatives", page 6.
        /// </remarks>
        /// <param name="a">First bracketing point at which to bracket the root.</param>
        /// <param name="c">Second bracketing point at which to bracket the root.</param>
        /// <exception cref="System.ArithmeticException">
        /// The two bracketing points do not give the required bracketing condition as described in Brent
        /// "Algorithms for Minimization Without Derivatives", page 6.
        /// </exception>
        public void SetInitialBracketingPoints(double a, double c)
        {
            // Both endpoints are evaluated anew.
            SetInitialBracketingPoints(a, m_function(a), c, m_function(c));
        }

        /// <summary>
        /// Sets the brackets to the root and uses supplied function evaluations for these points.
        /// </summary>
        /// <remarks>
        /// The two bracketing points must give the required bracketing condition as described in Brent
        /// "Algorithms for Minimization Without Derivatives", page 6.
        /// </remarks>
        /// <param name="a">First bracketing point at which to bracket the root.</param>
        /// <param name="fa">Function value at first bracketing point.</param>
        /// <param name="c">Second bracketing point at which to bracket the root.</param>
        /// <param name="fc">Function value at second bracketing point.</param>
        /// <exception cref="System.ArithmeticException">
        /// The two bracketing points do not give the required bracketing condition as described in Brent
        /// "Algorithms for Minimization Without Derivatives", page 6.
        /// </exception>
        public void SetInitialBracketingPoints(double a, double fa, double c, double fc)
        {
            InitializePoints(a, fa, c, fc);
        }

        private void InitializePoints(double a, double fa, double c, double fc)
        {
            // Validation reorders only its own copies. a and c keep the caller's order here, which
            // the assignment below does not depend on.
            Exception exception = ValidateInitialBracketingPoints(a, fa, c, fc);
            if (exception != null)
            {
                throw exception;
            }

            // C# reads NaN == NaN to be false, therefore we convert any infinity to a large finite number
            fa = double.IsInfinity(fa) ? (double.IsPositiveInfinity(fa) ? double.MaxValue : double.MinValue) : fa;
            // The clamping is repeated because validation worked on copies of fa and fc.
            fc = double.IsInfinity(fc) ? (double.IsPositiveInfinity(fc) ? double.MaxValue : double.MinValue) : fc;

            // Refer to Brent "Algorithms for Minimization Without Derivatives", page 76 for reference as to why we set these
            // values as we do.
            if (Math.Abs(fa) <= Math.Abs(fc))
            {
                // The point with the smaller |f| becomes the best estimate, ties going to a. The
                // other point is both the bracket and the previous estimate, so the first
                // interpolation step is a secant.
                m_bestEstimate = a;
                m_bestEstimateFunctionValue = fa;
                m_bracket = c;
                m_bracketFunctionValue = fc;
                m_previousBestEstimate = c;
                m_previousBestEstimateFunctionValue = fc;
            }
            else
            {
                m_bestEstimate = c;
                m_bestEstimateFunctionValue = fc;
                m_bracket = a;
                m_bracketFunctionValue = fa;
                m_previousBestEstimate = a;
                m_previousBestEstimateFunctionValue = fa;
            }

            // Initialize our iteration counter.
            m_iterations = 0;
        }

        private bool IsVariableValueWithinTolerance()
        {
            // The bracket width bounds the distance to a root, since a root lies between the two
            // points.
            return Math.Abs(m_bestEstimate - m_bracket) <= m_variableTolerance;
        }

        /// <summary>
        /// Determines if the function value is within tolerance, regardless of the <see cref="ConvergenceCriteria" /> that was
        /// specified.
        /// </summary>
        /// <returns>Returns <c>true</c> if function value is within the specified function tolerance; otherwise, <c>false</c>.</returns>
        public bool IsFunctionValueWithinTolerance()
        {
            // Uses Value, so for one-sided solution types it tests the point that Root returns.
            return Math.Abs(Value) <= m_functionTolerance;
        }

        /// <summary>
        /// </para><para>
        /// Finds the root based upon the inputs given.
        /// </para><para>
        /// </para>
        /// </summary>
        /// <remarks>
        /// </para><para>
        /// In the case where all the arguments are equal to one another, <see cref="HasConverged" /> returns true.
        /// </para><para>
        /// In the case where the bracketing points are NOT supplied, or are equal to one another, and the
        /// <see cref="Root" /> value is possibly incorrect.
        /// </para><para>
        /// After a call to this function, the bracketing points, the bestEstimate, the value of the function at these points, and
        /// all other properties of this class will be re-evaluated.
        /// </para>
        /// </remarks>
        /// <param name="maximumIterations">Maximum iterations before the algorithm halts convergence.</param>
        /// <returns>
        /// <c>true</c> if the root converged; <c>false</c> if convergence failed before the maximumIterations was reached.
        /// </returns>
        /// <exception cref="System.ArithmeticException">
        /// The algorithm did not converge for some unknown reason.
        /// Due to floating point round off errors or exceptional ill conditioned functions, it may be impossible for this
        /// function to find the root within the given tolerances.
        /// </exception>
        public bool FindRoot(int maximumIterations)
        {
            // 'd' in Brent
            double arcLength = m_bestEstimate - m_bracket;

            // 'e' in Brent
            double prevArcLength = arcLength;

            // 'tol1' in Brent
            double absVariableTolerance;

            // 'tol2'n Brent
            double twiceAbsVariableTolerance;

            // Set the tolerance to find the root to when both root and function criteria are set
            if ((m_criteria == ConvergenceCriteria.Both) ||
                (m_criteria == ConvergenceCriteria.Function))
            {
                // For Both and Function the minimum step comes from roundoff alone, and the
                // variable tolerance decides only when to stop. Example: iterates near 1000 give
                // about 1.1e-13.
                absVariableTolerance = RelativeMachineEpsilon * Math.Max(Math.Abs(m_bestEstimate), Math.Abs(m_bracket));
                twiceAbsVariableTolerance = 2.0 * absVariableTolerance;
            }
            else
            {
                // Otherwise the minimum step is half the variable tolerance.
                twiceAbsVariableTolerance = m_variableTolerance;
                absVariableTolerance = 0.5 * twiceAbsVariableTolerance;
            }

            // Counts this call's iterations only. The loop tests HasConverged first, so an already
            // converged state evaluates nothing.
            int maxIters = 0;
            while ((maxIters < maximumIterations) && (!HasConverged))
            {
                // Difference between the two bracketing points.
                double xm_code = m_bracket - m_bestEstimate;

                double temp;

                // Use inverse quadractic fit if we can (since it is faster than bisection) and also subsequent points will not
                // have to fall outside of our current bracketing points.
                if ((Math.Abs(prevArcLength) < twiceAbsVariableTolerance) ||
                    (Math.Abs(m_previousBestEstimateFunctionValue) <= Math.Abs(m_bestEstimateFunctionValue)) ||
                    double.IsInfinity(m_previousBestEstimateFunctionValue))
                {
                    // Bisect when the step before last was tiny, when |f| did not fall, or when
                    // the previous value is infinite, since the ratios below would then be zero or
                    // NaN.
                    arcLength = prevArcLength = 0.5 * xm_code;
                }
                else
                {
                    double ratio = m_bestEstimateFunctionValue / m_previousBestEstimateFunctionValue;
                    double lhs;
                    double ib;

                    // Only two distinct points are known, so this is a secant step.
                    if (m_previousBestEstimate == m_bracket)
                    {
                        // Point esimated does not fall outside of our bracketing range, use linear interpolation.  
                        lhs = xm_code * ratio;
                        ib = 1 - ratio;
                    }
                    else
                    {
                        // Point estimated falls outside of our bracketing range, use inverse quadratic interpolation.

                        temp = m_previousBestEstimateFunctionValue / m_bracketFunctionValue;
                        double qPrime = m_bestEstimateFunctionValue / m_bracketFunctionValue;

                        // Inverse quadratic interpolation through the best, previous and bracket
                        // points; the step is lhs / ib.
                        lhs = ratio *
                              (xm_code * temp * (temp - qPrime) -
                               (m_bestEstimate - m_previousBestEstimate) * (qPrime - 1.0));

                        ib = (temp - 1.0) * (qPrime - 1.0) * (ratio - 1.0);
                    }

                    // Reposition so that solving for arcLength will be 0 + and rearrange the equation so that the left hand side
                    // is the true orthogonal distance. The equation also becomes p/q = Cm where p and q are the two sides of and
                    // C is the ratio of the two function values. Proove: p/q = C m. Solve both sides for m, yielding
                    // m_code = p/(Cq) = Cq/(Cq) = 1.  Whenever we see Cm, we derive the orthogonal distance.
                    if (lhs > 0.0)
                    {
                        // Puts the sign into ib so that lhs is never negative.
                        ib = -ib;
                    }
                    else
                    {
                        lhs = -lhs;
                    }

                    // The step is accepted only if it lands well inside the interval (within three
                    // quarters of the way to the bracket) and is under half the step before last.
                    // Otherwise bisection keeps the interval shrinking at least as fast as
                    // bisection over two steps. A zero step is also refused.
                    if ((lhs == 0.0) || (2.0 * lhs >= 1.5 * xm_code * ib - Math.Abs(twiceAbsVariableTolerance * ib)) ||
                        (lhs >= Math.Abs(0.5 * prevArcLength * ib)))
                    {
                        // Interpolation did not go as expected. The last move cuased the bestEstimate to change more than half
                        // the
                        // length. or the bestEstimate is changing too slowly, or our interpolation has significantly grown the
                        // value. reset to bisection.
                        arcLength = xm_code * 0.5;
                        prevArcLength = arcLength;
                    }
                    else
                    {
                        // Use inverse quadratic interpolation. Should allow the solution to rapidly converge.
                        prevArcLength = arcLength;
                        // prevArcLength keeps the step before this one for the next halving test.
                        arcLength = lhs / ib;
                    }
                }

                // Keep track of our prior best estimate, now that we are done computing the inverse quadractic interpolation (if
                // used).
                m_previousBestEstimate = m_bestEstimate;
                m_previousBestEstimateFunctionValue = m_bestEstimateFunctionValue;

                // The new best estimate will not be the same as our last best estimate, add to our current best estimate the
                // orthogonal distances computed to our new point.
                if ((Math.Abs(arcLength) > absVariableTolerance) || (twiceAbsVariableTolerance >= Math.Abs(xm_code)))
                {
                    // A step no larger than the minimum, taken while the interval is still wide,
                    // is replaced by exactly the minimum toward the bracket. Example: minimum
                    // 1e-6, proposed 1e-9 with the bracket above gives a move of 1e-6.
                    m_bestEstimate += arcLength;
                }
                else
                {
                    if (xm_code > 0.0)
                    {
                        m_bestEstimate += absVariableTolerance;
                    }
                    else
                    {
                        m_bestEstimate -= absVariableTolerance;
                    }
                }

                // Get our function value at our best estimate.
                m_bestEstimateFunctionValue = m_function(m_bestEstimate);

                // Check for exact solution. Handle return options appropriately.
                if (m_bestEstimateFunctionValue == 0.0)
                {
                    // Under Either or Function an exact zero passes the function test at once.
                    // With the variable test the interval must still narrow, so on the chosen side
                    // the bracket may move to the previous estimate.
                    if ((m_criteria == ConvergenceCriteria.Both) || (m_criteria == ConvergenceCriteria.Variable))
                    {
                        // Determine if we should move the bracketing point from the point that was just assigned as the best
                        // estimate. If the function was at a peak or a valley then we are not interested in this point (as far
                        // as it being returned actually) but we still need to bracket it so it is possible to root search off of
                        // this point. Assigning a bracketing point to this point (which will cause the FindRoot methods to
                        // continue looking once we think we've found it) is perfect for this. Since setting the bracketing point
                        // will cause the function to call FindRoot again, the bestEstimate and its function values and the
                        // bracketing point and its function values will be as they were before this method was called.
                        if (((m_bracketToward == BracketToward.Earliest) && (m_previousBestEstimate < m_bracket)) ||
                            ((m_bracketToward == BracketToward.Latest) && (m_previousBestEstimate > m_bracket)) ||
                            ((m_bracketToward == BracketToward.Negative) && (m_previousBestEstimateFunctionValue < 0.0)) ||
                            ((m_bracketToward == BracketToward.Positive) && (m_previousBestEstimateFunctionValue > 0.0)))
                        {
                            //// If the criteria is met to set our bracketing pointback to our best estimate then do that now.
                            m_bracket = m_previousBestEstimate;
                            m_bracketFunctionValue = m_previousBestEstimateFunctionValue;
                            // Both step lengths are reset to the new interval width.
                            arcLength = m_bestEstimate - m_bracket;
                            prevArcLength = arcLength;
                        }
                    }
                }

                // Test our bracketing functions: (f(bestEstimate) > 0 and f(m_bracketIndex) > 0) or (f(bestEstimate) < 0 and
                // f(bracketIndex) < 0).
                if (((m_bestEstimateFunctionValue > 0.0) && (m_bracketFunctionValue > 0.0)) ||
                    ((m_bestEstimateFunctionValue < 0.0) && (m_bracketFunctionValue < 0.0)))
                {
                    // This is the case that our functions match sign (as seen in the if statement above).
                    // Change the current bracket to the prior best estimate. This is because we know the prior best estimate is
                    // one of the points bracketing.
                    m_bracket = m_previousBestEstimate;
                    // The best estimate now shares the bracket's sign, so the previous estimate
                    // must hold the opposite sign and becomes the bracket. Both step lengths are
                    // reset to the new interval width.
                    m_bracketFunctionValue = m_previousBestEstimateFunctionValue;
                    arcLength = m_bestEstimate - m_bracket;
                    prevArcLength = arcLength;
                }

                // Determine if the function has reached our best estimate so far. As stated before, the new function definiton
                // is f(bestEstimate) and f(bracketIndex). We want the smaller rather than the greater of these. If they are
                // mis-ordered, then switch them so that they will always be in order.
                if (Math.Abs(m_bracketFunctionValue) < Math.Abs(m_bestEstimateFunctionValue))
                {
                    // Rotate our points to re-assign the bestEstimate and the bracket(Index). We want the smaller to be the
                    // bestEstimate and the greater to be the bracket function value.
                    m_previousBestEstimate = m_bestEstimate;
                    // After this swap the previous estimate equals the bracket, so the next
                    // interpolation step is a secant.
                    m_previousBestEstimateFunctionValue = m_bestEstimateFunctionValue;
                    m_bestEstimate = m_bracket;
                    m_bestEstimateFunctionValue = m_bracketFunctionValue;
                    m_bracket = m_previousBestEstimate;
                    m_bracketFunctionValue = m_previousBestEstimateFunctionValue;
                }

                maxIters++;
            }

            // Update our iterations.
            m_iterations += maxIters;

            // If we ever converge, then return true.
            return HasConverged;
        }
    }
}
