using System;
using System.Collections.Generic;
using System.Globalization;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Represents a vector addition operation.
    ///<para>
    /// This is both a mathematical operation represented by the <see cref="VectorSum"/>
    /// class itself and a symbolic operation represented by <see cref="SymbolicVectorVisitor{T}.Sum"/>
    /// method of the <see cref="SymbolicVectorVisitor{T}"/>, for which concrete implementations are:
    /// <see cref="SymbolicVectorToEvaluatorVisitor"/>,
    /// <see cref="ConstantVectorFactory"/>,
    /// <see cref="VectorToStateOrientationGenerator"/> and
    /// <see cref="VectorToStateVelocityGenerator"/>.
    /// </para>
    /// </summary>
    public class VectorSum : Vector
    {
        readonly DefinitionalObjectCollection<Vector> m_vectors;
        Axes m_observedAxes;

        /// <summary>
        /// Gets the list of <see cref="Vector"/> objects which are being added together.
        /// </summary>
        /// <value>
        /// The list of <see cref="Vector"/> objects which are being added together.
        /// </value>
        public DefinitionalObjectCollection<Vector> VectorsToAdd
        {
            get { return m_vectors; }
        }

        /// <summary>
        /// Gets or sets the <see cref="Axes"/> from which all the <see cref="Vector"/>s are observed before being added together.
        /// If this property is <see langword="null"/>, then when the <see cref="GetEvaluator"/> method is executed,
        /// all the <see cref="Vector"/>s are observed from the <see cref="Axes"/> in which the first
        /// <see cref="Vector"/> in the <see cref="VectorsToAdd"/> collection is defined.
        /// </summary>
        /// <value>
        /// The <see cref="Axes"/> from which all the <see cref="Vector"/>s are observed before being added together.
        /// The default value is <see langword="null"/>.
        /// </value>
        /// <exception cref="InvalidOperationException">
        /// This instance is <see cref="DefinitionalObject{T}.Freeze">Frozen</see> and its
        /// properties may not be changed.
        /// </exception>
        public Axes ObservedAxes
        {
            get { return m_observedAxes; }
            set
            {
                ThrowIfFrozen();
                m_observedAxes = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorSum"/> class.
        /// </summary>
        /// <param name="vectors">
        /// The <see cref="Vector"/>s to be added together.
        /// If the <see cref="VectorsToAdd"/> collection is empty when
        /// <see cref="GetEvaluator"/> is called, an exception will be thrown.
        /// </param>
        public VectorSum(params Vector[] vectors)
            : this((IList<Vector>)vectors)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorSum"/> class.
        /// </summary>
        /// <param name="vectors">
        /// The <see cref="Vector"/>s to be added together.
        /// If the <see cref="VectorsToAdd"/> collection is empty when
        /// <see cref="GetEvaluator"/> is called, an exception will be thrown.
        /// </param>
        public VectorSum(IList<Vector> vectors)
        {
            // The check walks every element so that the exception names the index of the first
            // null entry.
            if (vectors == null)
            {
                throw new ArgumentNullException("vectors");
            }
            for (int i = 0; i < vectors.Count; i++)
            {
                if (vectors[i] == null)
                {
                    throw new ArgumentNullException("vectors",
                        string.Format(CultureInfo.CurrentCulture, CoreLocalization.CannotOperateOnNullVectors, i));
                }
            }

            // The caller's list is copied into a new collection, so later changes to that list are
            // not seen by this sum.
            m_vectors = new DefinitionalObjectCollection<Vector>();
            m_vectors.AddRange(vectors);
        }


        #region Copy Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="VectorSum"/> class,
        /// as an exact copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        /// Contains information about the object being copied and tracks reference updates
        /// so discontiguous objects which reference each other may be copied correctly.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// The <paramref name="context"/> argument is <see langword="null"/>.
        /// </exception>
        #endregion
        protected VectorSum(VectorSum existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Both references go through the copy context, so a copy made with other objects
            // refers to their copies rather than to the originals.
            m_observedAxes = context.UpdateReference(existingInstance.m_observedAxes);
            m_vectors = context.UpdateReference(existingInstance.m_vectors);
        }

        /// <inheritDoc />
        public override object Clone(CopyContext context)
        {
            return new VectorSum(this, context);
        }

        /// <inheritDoc />
        #region Other members

        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            enumerator.Enumerate(m_observedAxes);
            enumerator.Enumerate(m_vectors);
        }

        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            return HashCode.Combine(
                1755626759,
                DefinitionalObject.GetDefinitionHashCode(m_observedAxes),
                DefinitionalObject.GetDefinitionHashCode(m_vectors));
        }

        protected override void FreezeAggregatedObjects()
        {
            // Only the collection is frozen here. ObservedAxes is guarded by ThrowIfFrozen in its
            // setter.
            m_vectors.Freeze();
        }

        protected override bool CheckForSameDefinition(Vector other)
        {
            var vSum = other as VectorSum;
            return vSum != null &&
                DefinitionalObject.AreSameDefinition(m_observedAxes, vSum.m_observedAxes) &&
                DefinitionalObject.AreSameDefinition(m_vectors, vSum.m_vectors);
        }

        #endregion

        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            // An empty sum is rejected because CreateEvaluator and SumEvaluator.Evaluate both read
            // element zero.
            if (m_vectors.Count == 0)
            {
                throw new PropertyInvalidException("VectorsToAdd", PropertyInvalidException.PropertyCannotHaveZeroElements);
            }
            // VectorsToAdd exposes the collection, so entries may have changed since construction
            // and are checked again here.
            for (int i = 0; i < m_vectors.Count; i++)
            {
                // A sum that contains itself would make RecursivelyFindVectorsToAdd call itself
                // without end.
                if (ReferenceEquals(m_vectors[i], this))
                {
                    throw new PropertyInvalidException("VectorsToAdd", CoreLocalization.VectorCannotOperateOnItself);
                }
                if (m_vectors[i] == null)
                {
                    throw new PropertyInvalidException("VectorsToAdd",
                        string.Format(CultureInfo.CurrentCulture, CoreLocalization.CannotOperateOnNullVectors, i));
                }
            }

            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            Axes observedAxes = m_observedAxes;
            // With no ObservedAxes, the axes of the first interval of the first vector's evaluator
            // are used. If the first vector is defined in axes A, every vector is observed in A.
            if (observedAxes == null)
            {
                VectorEvaluator firstEval = m_vectors[0].GetEvaluator(group);
                observedAxes = firstEval.DefinedInIntervals[0].Data;
            }

            var vectors = new List<VectorEvaluator>();
            // Nested sums are flattened, so the evaluator adds plain vectors only.
            RecursivelyFindVectorsToAdd(group, observedAxes, vectors);

            return new SumEvaluator(observedAxes, vectors);
        }

        /// <summary>
        /// A nested VectorSum is expanded with the outer axes, so its own ObservedAxes is not used.
        /// For example, sum(a, sum(b, c)) yields evaluators for a, b and c, each observed in the
        /// same axes.
        /// </summary>
        void RecursivelyFindVectorsToAdd(EvaluatorGroup group, Axes axes, List<VectorEvaluator> vectorEvaluators)
        {
            for (int i = 0; i < m_vectors.Count; i++)
            {
                var vectorSum = m_vectors[i] as VectorSum;
                if (vectorSum != null)
                {
                    vectorSum.RecursivelyFindVectorsToAdd(group, axes, vectorEvaluators);
                }
                else
                {
                    vectorEvaluators.Add(GeometryTransformer.ObserveVector(m_vectors[i], axes, group));
                }
            }
        }

        /// <summary>
        /// Adds the evaluators of vectors that are already observed in one set of axes, so the
        /// components can be added directly.
        /// </summary>
        private class SumEvaluator : VectorEvaluator
        {
            readonly List<VectorEvaluator> m_vectors;
            readonly Time.TimeIntervalCollection<Axes> m_definedIn;

            public override Time.TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_definedIn; }
            }

            public override bool IsTimeVarying
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsTimeVarying(m_vectors); }
            }

            public override bool IsThreadSafe
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_vectors); }
            }

            public SumEvaluator(Axes definedIn, List<VectorEvaluator> vectors)
            {
                // The result is reported as defined in the single observed axes at all times.
                m_definedIn = CreateConstantDefinedIn(definedIn);
                m_vectors = vectors;
            }

            #region Copy constructor

            protected SumEvaluator(SumEvaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                m_definedIn = context.UpdateReference(existingInstance.m_definedIn);
                // A new list is made because UpdateEvaluatorReferences replaces its entries, and
                // the original evaluator's list must not change.
                m_vectors = new List<VectorEvaluator>(existingInstance.m_vectors);

                UpdateEvaluatorReferences(context);
            }

            #endregion

            #region Implementation of EvaluatorBase

            public override Cartesian Evaluate(Time.JulianDate date)
            {
                // The sum starts from element zero. GetEvaluator guarantees there is at least one
                // element.
                Cartesian result = m_vectors[0].Evaluate(date);
                for (int i = 1; i < m_vectors.Count; i++)
                {
                    Cartesian newVector = m_vectors[i].Evaluate(date);
                    result += newVector;
                }
                return result;
            }

            public override Motion<Cartesian> Evaluate(Time.JulianDate date, int order)
            {
                Cartesian[] result = new Cartesian[order + 1];

                for (int i = 0; i < m_vectors.Count; i++)
                {
                    Motion<Cartesian> newVector = m_vectors[i].Evaluate(date, order);

                    // The result is cut to the lowest order any vector supplies. If order 2 is
                    // requested and one vector gives order 1, the result holds the value and first
                    // derivative only.
                    if (newVector.Order < order)
                    {
                        order = newVector.Order;
                        // Array.Resize keeps the sums already made in the lower entries and drops
                        // the higher ones.
                        Array.Resize(ref result, order + 1);
                    }

                    for (int j = 0; j <= order; j++)
                    {
                        result[j] += newVector[j];
                    }
                }

                return new Motion<Cartesian>(result);
            }

            public override bool IsAvailable(Time.JulianDate date)
            {
                // Availability and availability intervals are decided from all the summed
                // evaluators together.
                return EvaluatorHelper.IsAvailable(date, m_vectors);
            }

            public override Time.TimeIntervalCollection GetAvailabilityIntervals(Time.TimeIntervalCollection consideredIntervals)
            {
                return EvaluatorHelper.AvailabilityIntervals(consideredIntervals, m_vectors);
            }

            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                EvaluatorHelper.UpdateCollectionReferences(m_vectors, context);
            }

            public override object Clone(CopyContext context)
            {
                return new SumEvaluator(this, context);
            }

            protected override void Dispose(bool disposing)
            {
                EvaluatorHelper.Dispose(m_vectors, disposing);
            }

            #endregion
        }
    }
}
