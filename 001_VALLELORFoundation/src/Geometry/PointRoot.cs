namespace VALLELOR.Foundation.Geometry
{
    using System;
    using System.Collections.Generic;
    using VALLELOR.Foundation.Infrastructure;
    using VALLELOR.Foundation.NumericalMethods.Advanced;
    using VALLELOR.Foundation.Coordinates;
    using VALLELOR.Foundation.Time;

    /// <summary>
    /// Represents the root point, which can be used be a rooted point as a terminating rooting point.
    /// </summary>
    internal class PointRoot : Point, IPartialDifferentiable
    {
        #region Properties
        /// <summary>
        /// Gets the number of dimensions of this partial differentiable point.
        /// </summary>
        /// <value>Three as the <see cref="PointRoot"/> is located in three dimensions.</value>
        public int Dimension
        {
            // Always 3, to match the three Cartesian components of a point position.
            get { return 3; }
        }
        #endregion

        #region Hash Code and Equals methods

        /// <summary>
        /// Creates a deep copy of this instance.
        /// </summary>
        /// <param name="context">The <see cref="CopyContext"/> instance controlling the cloning operation.</param>
        /// <returns>
        /// A deep copy of this instance (unless otherwise documented by a specific type).
        /// </returns>
        /// <remarks>
        /// <see cref="PointRoot"/> is a singleton, and therefore deep copy returns the same (singleton) instance.
        /// </remarks>
        public override object Clone(CopyContext context)
        {
            // The point holds no state, so a clone is the same instance. Any copy context
            // therefore shares this object.
            return this;
        }

        /// <summary>
        /// Enumerates the objects that are referenced to by this instance.
        /// </summary>
        /// <param name="enumerator">The <see cref="DependencyEnumerator"/> used to enumerate referenced objects.</param>
        protected override void EnumerateDependenciesOfPointDerivedObject(DependencyEnumerator enumerator)
        {
            // no dependencies
        }

        /// <summary>
        /// Computes the hash code of the current state of the object's definition.
        /// This hash code may be the same for objects that are not exactly the same instance but are still
        /// definitionally the same (for example, two arrows that have the same points at their
        /// head and tail, only clone copies of eachother, etc.)
        /// </summary>
        /// <returns>The hash code of the object's definition.</returns>
        /// <remarks>
        /// It is important that each derived class choose a different starting seed when computing its
        /// definitional hash code. The simplest way is to start with an integer literal that is different across
        /// all derived implementations.
        /// </remarks>
        protected override int ComputeCurrentDefinitionHashCodeForPointDerivedObject()
        {
            // A constant hash, because no state exists. Every PointRoot hashes the same, which
            // matches the equality test below.
            return 2123836700;
        }

        /// <summary>
        /// Test whether another instance is definitionally equivalent to this one. For simplicity sake, we assume
        /// that the generic 'object' parameter is non-null type and false for object of different type.
        /// </summary>
        /// <param name="other">Other instance to test.</param>
        /// <returns>A value of true if the other instance is definitionally equivalent to this one.</returns>
        protected override bool CheckForSameDefinition(Point other)
        {
            // Any PointRoot has the same definition as any other, whichever instance it is.
            return other is PointRoot;
        }

        #endregion

        #region IEvaluator

        /// <summary>
        /// Gets an evaluator that can compute the translational position of this instance
        /// over a range of <see cref="JulianDate"/>s.
        /// </summary>
        /// <param name="group">The grouping to contain the created evaluator.</param>
        /// <returns>An evaluator for the <see cref="PointRoot"/> instance.</returns>
        /// <exception cref="ArgumentNullException"><paramref name="group"/> is <c>null</c>.</exception>
        public override PointEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");

            return group.CreateEvaluator(CreateEvaluator);
        }

        /// <summary>
        /// Creates a <see cref="PointEvaluator"/> for the <see cref="PointRoot"/> instance.
        /// </summary>
        /// <param name="group">The grouping to contain the created evaluator.</param>
        /// <returns>An evaluator for the <see cref="PointRoot"/> instance.</returns>
        private PointEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            return new Evaluator();
        }

        /// <summary>
        /// The root has no reference frame and is never available, so evaluating a position from it
        /// always throws.
        /// </summary>
        private class Evaluator : PointEvaluator
        {
            public override TimeIntervalCollection<ReferenceFrame> DefinedInIntervals
            {
                get
                {
                    // No interval has a frame in which the root's position is defined.
                    return TimeIntervalCollection<ReferenceFrame>.Empty;
                }
            }

            public override bool IsThreadSafe
            {
                get
                {
                    // Stateless, so the evaluator is thread safe and constant over time, and a
                    // clone can return this instance.
                    return true;
                }
            }

            public override bool IsTimeVarying
            {
                get
                {
                    return false;
                }
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
            }

            public override object Clone(CopyContext context)
            {
                return this;
            }

            public override Motion<Cartesian> Evaluate(JulianDate date, int order)
            {
                // Always throws. Callers must stop at the root, or check IsAvailable, which is
                // always false, before evaluating.
                throw new InvalidOperationException(CoreLocalization.PointRootNoTransformation);
            }

            public override bool IsAvailable(JulianDate date)
            {
                return false;
            }

            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                // Empty whatever intervals are considered, matching IsAvailable.
                return TimeIntervalCollection.Empty;
            }

            protected override void Dispose(bool disposing)
            {
            }
        }
        #endregion

        #region IPartialDifferentiable Members

        /// <summary>
        /// Gets an evaluator that can compute the partials with respect to a set of independent variables,
        /// along with the current variable values themselves.
        /// </summary>
        /// <param name="independentVariables">The independent variables to use when computing partial derivatives.</param>
        /// <param name="group">The grouping to contain the created evaluator and any dependent evaluators.</param>
        /// <exception cref="ArgumentNullException">
        /// Call is invalid because either the supplied group or independentVariables is null.
        /// </exception>
        /// <returns>
        /// A new evaluator that can be used to compute the partials of the values with 
        /// respect to a given independent variable.
        /// </returns>
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(IList<IPartialDifferentiable> independentVariables, EvaluatorGroup group)
        {
            if (group == null)
                throw new ArgumentNullException("group");
            if (independentVariables == null)
                throw new ArgumentNullException("independentVariables");

            // The independent variables are passed through to the factory callback unchanged.
            return group.CreateEvaluator(CreatePartialEvaluator, independentVariables);
        }

        /// <summary>
        /// Constructs a partial differentiable evaluator for this point.
        /// </summary>
        /// <param name="group">The evaluator group to register the new evaluator with.</param>
        /// <param name="independentVariables">The independent variables relative to differentiate.</param>
        /// <returns>A new evaluator.</returns>
        private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            // The root depends on no variable, so its partial derivatives come from a fixed
            // partials object created for this point.
            return PartialDerivativesFixed.CreatePartialDerivativesWithRespectToNothing(this).GetPartialDerivativesEvaluator(independentVariables, group);
        }
        #endregion
    }
}
