using System;

namespace VALLELOR.Foundation.NumericalMethods
{
    /// <summary>
    /// Provides methods for interacting with solving special equations of a single variable using Newtonian techniques.
    /// </summary>
    internal class NewtonianSolver
    {
        internal delegate double NewtonianFunction(double independentVariable,
                                                   object parameters);

        internal enum NewtonianSolverResultType
        {
            FoundSolution,
            SolutionDidNotConverge,
            SolverFailedDueToHorizontalSlope
        }

        /// <summary>
        /// Solves the root of the intial function.
        /// </summary>
        /// <param name="guess"> The initial guess for the root. </param>
        /// <param name="minValue">The smallest value the independent variable may take.</param>
        /// <param name="function">The function to be rooted.</param>
        /// <param name="derivative">The derivative of the function to be rooted.</param>
        /// <param name="parameters"> Parameters to pass into the functions delegate. </param>
        /// <param name="maxValue">The largest value the independent variable may take.</param>
        /// <param name="tolerance"> The tolerance to which we wish to find the root. </param>
        /// <param name="maxIteration">The maximum number of iterations to roll through before exiting.</param>
        /// <param name="resultType"> Whether when exiting the algorithm, a solution was found or whether it simply failed to 
        /// converge to a tolerance within the maximum number of iterations, or whether the root finding algorithm divides
        /// by zero due to a horizontal slope in the derivative.</param> 
        /// <returns>A 2 element double array.  Element 0 is the found root and element 1 is the function value
        /// at that root, which should be nearly zero if a solution was found.</returns>
        internal static double[] SolveForRoot(double guess, double minValue, double maxValue, 
                                              NewtonianFunction function, NewtonianFunction derivative, object parameters,
                                              double tolerance, int maxIteration, 
                                              out NewtonianSolverResultType resultType)
        {
            // Slopes smaller than this stop the solve, since dividing by them would throw the step
            // far out or divide by zero.
            double derivativeEpsilon = 1.0e-10;
            int count = 0;
            // The guess is clamped to [minValue, maxValue] before the first evaluation and after
            // every step.
            guess = Math.Min(guess, maxValue);
            guess = Math.Max(guess, minValue);
            double functionValue = function(guess, parameters);

            // If the clamped first guess already meets the tolerance, no step is taken and
            // FoundSolution is returned.
            while (Math.Abs(functionValue) > tolerance)
            {
                double slope = derivative(guess, parameters);
                if (Math.Abs(slope) < derivativeEpsilon)
                {
                    resultType = NewtonianSolverResultType.SolverFailedDueToHorizontalSlope;
                    return new[] { guess, functionValue };
                }
                // Newton step. Example for f(x) = x² - 2 from x = 1: the slope is 2, so the next
                // guess is 1 - (-1)/2 = 1.5.
                guess = guess - functionValue/slope;
                guess = Math.Min(guess, maxValue);
                guess = Math.Max(guess, minValue);
                functionValue = function(guess, parameters);
                count += 1;
                // The count is checked after the step, so at least one step is taken even when
                // maxIteration is 0 or less.
                if (count >= maxIteration)
                {
                    resultType = NewtonianSolverResultType.SolutionDidNotConverge;
                    return new[] { guess, functionValue };
                }
            }

            resultType = NewtonianSolverResultType.FoundSolution;
            return new[] { guess, functionValue };
        }
    }
}
