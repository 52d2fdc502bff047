/*
 * Represents a scalar whose value is the sum of a list of Scalar objects, and builds both a value
 * evaluator and a partial-derivatives evaluator for it. The list lives in a
 * DefinitionalObjectCollection that may start empty, is frozen along with the sum, and feeds the
 * definition hash, comparison, dependencies and clone state. GetEvaluator and
 * GetPartialDerivativesEvaluator first reject an empty list, a null entry or the sum itself as an
 * entry, then hand a factory callback to the EvaluatorGroup. The value path flattens nested
 * ScalarSum entries into one list of child evaluators added by SumEvaluator; the partial path
 * passes the direct entries to a PartialDerivativesSum instead.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods.Advanced;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// An aggregation of scalars through addition.  Can be used to add a second scalar to an original scalar.
    /// </summary>
    public class ScalarSum : Scalar, IPartialDifferentiable
    {
        #region Properties

        /// <summary>
        /// Gets a collection of scalars that will be added to their sum.
        /// </summary>
        public DefinitionalObjectCollection<Scalar> ScalarsToAdd
        {
            // The collection itself is returned, so callers add and remove entries through it; its
            // contents are validated only when an evaluator is requested.
            get { return m_scalars; }
        }

        /// <inheritdoc />
        public int Dimension
        {
            // A sum of scalars is one-dimensional, so Dimension is fixed at 1 for
            // IPartialDifferentiable.
            get { return 1; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarSum"/> class.
        /// </summary>
        public ScalarSum()
        {
            // An empty sum is allowed here; GetEvaluator rejects it later with
            // PropertyInvalidException.
            m_scalars = new DefinitionalObjectCollection<Scalar>();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarSum"/> class using an array of scalar values.
        /// </summary>
        /// <param name="scalars">An array of scalars.  All scalars in the array are added.</param>
        /// <exception cref="System.ArgumentNullException" />
        public ScalarSum(params Scalar[] scalars)
            : this((IList<Scalar>)scalars)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ScalarSum"/> class using an array of scalar values.
        /// </summary>
        /// <param name="scalars">An array of scalars.  All scalars in the array are added together.</param>
        /// <exception cref="System.ArgumentNullException" />
        public ScalarSum(IList<Scalar> scalars)
        {
            // Every entry is checked before any is added, so a null at any index adds nothing, and
            // the exception message carries that index. An empty list is accepted.
            if (scalars == null)
            {
                throw new ArgumentNullException("scalars");
            }
            for (int i = 0; i < scalars.Count; i++)
            {
                if (scalars[i] == null)
                {
                    throw new ArgumentNullException(
                        "scalars",
                        string.Format(CultureInfo.CurrentCulture, CoreLocalization.CannotOperateOnNullScalars,
                        i));
                }
            }
            m_scalars = new DefinitionalObjectCollection<Scalar>();
            m_scalars.AddRange(scalars);
        }

        /// <summary>
        /// Clone constructor
        /// </summary>
        protected ScalarSum(ScalarSum existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // The collection is mapped through the copy context instead of being shared directly,
            // so the context determines which collection instance the clone holds.
            m_scalars = context.UpdateReference(existingInstance.m_scalars);
        }

        #endregion

        #region ICloneable

        /// <inheritdoc />
        public override object Clone(CopyContext context)
        {
            return new ScalarSum(this, context);
        }

        /// <inheritdoc />
        protected override void EnumerateDependenciesOfScalarDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_scalars);
        }

        #endregion

        #region Methods

        /// <inheritdoc />
        protected override int ComputeCurrentDefinitionHashCodeForScalarDerivedObject()
        {
            // The seed distinguishes a sum from other scalars over the same collection; the
            // collection's definition hash covers its entries.
            return HashCode.Combine(1472927829, DefinitionalObject.GetDefinitionHashCode(m_scalars));
        }

        /// <inheritdoc />
        protected override void FreezeAggregatedObjects()
        {
            // Freezing the sum also freezes the collection it aggregates, so the entries are fixed
            // together with the sum.
            m_scalars.Freeze();
        }

        /// <inheritdoc />

        protected override bool CheckForSameDefinition(Scalar other)
        {
            ScalarSum downcastOther = other as ScalarSum;
            // Two sums are the same definition only when AreSameDefinition accepts their two
            // collections.
            return downcastOther != null && DefinitionalObject.AreSameDefinition(m_scalars, downcastOther.m_scalars);
        }

        #endregion

        #region IScalar

        /// <inheritdoc />
        public override ScalarEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // The checks run on the collection's current contents each time an evaluator is
            // requested.
            if (m_scalars.Count == 0)
            {
                throw new PropertyInvalidException(
                    "ScalarsToAdd",
                    PropertyInvalidException.PropertyCannotHaveZeroElements);
            }
            // Only direct entries are checked for null or for being this sum; entries of nested
            // sums are not checked here.
            for (int i = 0; i < m_scalars.Count; ++i)
            {
                if (m_scalars[i] == this)
                {
                    throw new PropertyInvalidException(
                        "ScalarsToAdd",
                        CoreLocalization.ScalarCannotOperateOnItself);
                }
                if (m_scalars[i] == null)
                {
                    throw new PropertyInvalidException(
                        "ScalarsToAdd",
                        string.Format(
                            CultureInfo.CurrentCulture,
                            CoreLocalization.CannotOperateOnNullScalars,
                            i));
                }
            }
            // Construction is deferred to the group, which calls CreateEvaluator with itself.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private ScalarEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Nested sums are flattened so that one SumEvaluator adds every leaf term. For
            // example, Sum(a, Sum(b, c)) yields evaluators for a, b and c in that order, with no
            // evaluator for the inner sum.
            List<ScalarEvaluator> scalarEvaluators = new List<ScalarEvaluator>();
            RecursivelyFindScalarsToAdd(group, scalarEvaluators);
            return new SumEvaluator(scalarEvaluators);
        }

        private void RecursivelyFindScalarsToAdd(EvaluatorGroup group, List<ScalarEvaluator> scalarEvaluators)
        {
            for (int i = 0; i < m_scalars.Count; ++i)
            {
                // A nested ScalarSum is descended into rather than asked for its own evaluator, so
                // its GetEvaluator checks do not run. An empty nested sum contributes no
                // evaluators.
                ScalarSum otherScalarSum = m_scalars[i] as ScalarSum;
                if (otherScalarSum != null)
                {
                    otherScalarSum.RecursivelyFindScalarsToAdd(group, scalarEvaluators);
                }
                else
                {
                    // Every entry that is not a ScalarSum is evaluated through its own
                    // GetEvaluator with the same group.
                    scalarEvaluators.Add(m_scalars[i].GetEvaluator(group));
                }
            }
        }

        #endregion
        #region IPartialDifferentiable

        /// <inheritdoc />
        public PartialDerivativesEvaluator GetPartialDerivativesEvaluator(
            IList<IPartialDifferentiable> independentVariables,
            EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            if (independentVariables == null)
            {
                throw new ArgumentNullException("independentVariables");
            }
            if (m_scalars.Count == 0)
            {
                throw new PropertyInvalidException(
                    "ScalarsToAdd",
                    PropertyInvalidException.PropertyCannotHaveZeroElements);
            }
            // The same checks as in GetEvaluator guard the partial-derivative path.
            for (int i = 0; i < m_scalars.Count; ++i)
            {
                if (m_scalars[i] == this)
                {
                    throw new PropertyInvalidException(
                        "ScalarsToAdd",
                        CoreLocalization.ScalarCannotOperateOnItself);
                }
                if (m_scalars[i] == null)
                {
                    throw new PropertyInvalidException(
                        "ScalarsToAdd",
                        string.Format(
                            CultureInfo.CurrentCulture,
                            CoreLocalization.CannotOperateOnNullScalars,
                            i));
                }
            }
            return group.CreateEvaluator(CreatePartialEvaluator, independentVariables);
        }

        private PartialDerivativesEvaluator CreatePartialEvaluator(EvaluatorGroup group, IList<IPartialDifferentiable> independentVariables)
        {
            // Unlike CreateEvaluator, this does not flatten nested sums: each direct entry is
            // added as it is to a PartialDerivativesSum whose Subject is this sum, and the
            // returned evaluator comes from that object.
            PartialDerivativesSum temp = new PartialDerivativesSum();
            temp.Subject = this;
            for (int i = 0; i < m_scalars.Count; i++)
            {
                IPartialDifferentiable differentiable = m_scalars[i] as IPartialDifferentiable;
                // Every entry must implement IPartialDifferentiable; the first one that does not
                // aborts construction with PropertyInvalidException.
                if (differentiable == null)
                {
                    throw new PropertyInvalidException("ScalarsToAdd", CoreLocalization.PropertyDoesNotImplementIPartialDifferentiable);
                }
                temp.PartialsToSum.Add(differentiable);
            }
            return temp.GetPartialDerivativesEvaluator(independentVariables, group);
        }

        #endregion

        #region Fields

        /// <summary>
        /// Created empty or filled by the public constructors; the clone constructor takes it from
        /// the copy context.
        /// </summary>
        private DefinitionalObjectCollection<Scalar> m_scalars;

        #endregion

        /// <summary>
        /// Adds the values and derivatives of a flat list of child evaluators. Availability, time
        /// variation, thread safety, reference updates and disposal are delegated to
        /// EvaluatorHelper over that list.
        /// </summary>
        private class SumEvaluator : ScalarEvaluator
        {
            #region Overrides of Evaluator

            /// <inheritdoc />
            public override bool IsTimeVarying
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_scalars); }
            }

            /// <inheritdoc />
            public override bool IsThreadSafe
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_scalars); }
            }

            #endregion

            #region Constructors
            /// <summary>
            /// This constructor will be used by ScalarSum when constructing the evaluator.
            /// </summary>
            public SumEvaluator(List<ScalarEvaluator> scalars)
            {
                m_scalars = scalars;
            }

            /// <summary>
            /// Clone constructor
            /// </summary>
            protected SumEvaluator(SumEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The list is copied before references are updated, so the clone and the original
                // do not share one list object.
                m_scalars = new List<ScalarEvaluator>(existingInstance.m_scalars);
                UpdateEvaluatorReferences(context);
            }

            #endregion

            /// <inheritdoc />
            public override double Evaluate(JulianDate date)
            {
                // The running sum is seeded from the first evaluator, so at least one child is
                // needed; with a single child its own value is returned.
                double sum = m_scalars[0].Evaluate(date);
                for (int i = 1; i < m_scalars.Count; i++)
                {
                    double evaluation = m_scalars[i].Evaluate(date);
                    sum += evaluation;
                }
                return sum;
            }

            /// <inheritdoc />
            public override Motion<double> Evaluate(JulianDate date, int order)
            {
                // The accumulator starts at the requested length, order + 1, filled with zeros.
                double[] motion = new double[order + 1];
                for (int i = 0; i < m_scalars.Count; i++)
                {
                    Motion<double> scalarMotion = m_scalars[i].Evaluate(date, order);
                    // When a child returns fewer derivatives, the order drops to that child's
                    // order and Array.Resize truncates the array, keeping its leading entries.
                    // Later children are asked only for the reduced order. For a request of 2 with
                    // children returning orders 2, 1 and 2, the first adds three entries, the
                    // second truncates to two and adds its two, and the third adds only its first
                    // two, giving order 1.
                    if (scalarMotion.Order < order)
                    {
                        // Some scalars may not support the requested order.  Cut down to available order, if necessary.
                        order = scalarMotion.Order;
                        Array.Resize(ref motion, order + 1);
                    }
                    for (int j = 0; j <= order; j++)
                    {
                        motion[j] += scalarMotion[j];
                    }
                }
                return new Motion<double>(motion);
            }

            /// <inheritdoc />
            public override bool IsAvailable(JulianDate date)
            {
                return EvaluatorHelper.IsAvailable(date, m_scalars);
            }

            /// <inheritdoc />
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_scalars);
            }

            /// <inheritdoc />
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // Remaps every child evaluator through the copy context; the clone constructor
                // calls this after copying the list.
                EvaluatorHelper.UpdateCollectionReferences(m_scalars, context);
            }

            /// <inheritdoc />
            public override object Clone(CopyContext context)
            {
                return new SumEvaluator(this, context);
            }


            /// <inheritdoc />
            protected override void Dispose(bool disposing)
            {
                // Disposal of the children is delegated with the same disposing flag.
                EvaluatorHelper.Dispose(m_scalars, disposing);
            }
            #region State

            /// <summary>
            /// Leaf evaluators built by RecursivelyFindScalarsToAdd, in the order the entries were
            /// visited.
            /// </summary>
            private List<ScalarEvaluator> m_scalars;

            #endregion
        }

    }
}
