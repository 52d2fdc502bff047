using System;
using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    ///     Describes a vector defined in the frozen axes of the specified point using the <see cref="VectorToObserve" />
    ///     as observed from the <see cref="Point" /> in that frozen axes.
    /// </summary>
    public class VectorInPointsAxes : Vector
    {
        private Vector m_vector;
        private Point m_point;

        /// <summary>
        ///     Gets or sets the vector to observe.
        /// </summary>
        /// <value>The vector to observe.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen" /> is <see langword="true" />.
        /// </exception>
        public Vector VectorToObserve
        {
            get { return m_vector; }
            set
            {
                ThrowIfFrozen();
                m_vector = value;
            }
        }

        /// <summary>
        ///     Gets or sets the observation <see cref="Point" />, i.e. the point from which to observe
        ///     the <see cref="VectorToObserve" />.
        /// </summary>
        /// <value>The observation point.</value>
        /// <exception cref="DefinitionalObjectFrozenException">
        ///     <see cref="DefinitionalObject.IsFrozen" /> is <see langword="true" />.
        /// </exception>
        public Point Point
        {
            get { return m_point; }
            set
            {
                ThrowIfFrozen();
                m_point = value;
            }
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VectorInPointsAxes"/> class.
        /// </summary>
        public VectorInPointsAxes()
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VectorInPointsAxes" /> class.
        /// </summary>
        /// <param name="vector">The vector to observe.</param>
        /// <param name="point">The point with respect to which the vector is observed.</param>
        /// <exception cref="ArgumentException">
        ///     <paramref name="point"/> is an instance of the <see cref="PointRoot"/> type.
        /// </exception>
        public VectorInPointsAxes(Vector vector, Point point)
        {
            // A PointRoot is rejected because the localized message says it cannot be transformed.
            // Only this constructor checks it; the Point setter and the default constructor accept
            // any point.
            if (point is PointRoot) {
                throw new ArgumentException(CoreLocalization.PointRootNoTransformation, "point");
            }
            
            m_vector = vector;
            m_point = point;
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="VectorInPointsAxes"/> class as a copy of an existing
        ///     instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        ///     An object that keeps track of references to avoid infinite recursion as the
        ///     object hierarchy is copied.
        /// </param>
        protected VectorInPointsAxes(VectorInPointsAxes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
            // Each reference is mapped through the context, so a vector or point shared by several
            // objects in the copied graph stays shared among the copies.
            m_vector = context.UpdateReference(existingInstance.m_vector);
            m_point = context.UpdateReference(existingInstance.m_point);
        }

        /// <summary>
        ///     Creates a copy of the current instance.
        /// </summary>
        /// <param name="context">
        ///     An object that keeps track of references to avoid infinite recursion as the
        ///     object hierarchy is copied.
        /// </param>
        /// <returns>A copy of the current instance.</returns>
        public override object Clone(CopyContext context)
        {
            return new VectorInPointsAxes(this, context);
        }

        /// <summary>
        ///     Enumerates the dependencies of this <see cref="VectorInPointsAxes" />.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator.</param>
        /// <exception cref="ArgumentNullException">
        ///     <paramref name="enumerator" /> is <see langword="null" />.
        /// </exception>
        protected override void EnumerateDependenciesOfVectorDerivedObject(DependencyEnumerator enumerator)
        {
            // These are the same two fields that the hash and CheckForSameDefinition use. If a
            // field is added to the definition, it needs adding in all three places.
            enumerator.Enumerate(m_vector);
            enumerator.Enumerate(m_point);
        }

        /// <summary>
        ///     Computes the hash code of the current definition of this <see cref="VectorInPointsAxes" />
        /// </summary>
        /// <returns>The computed hash code.</returns>
        protected override int ComputeCurrentDefinitionHashCodeForVectorDerivedObject()
        {
            // The literal seeds the combination so this type's hash does not depend only on its
            // members. It must stay the same so that equal definitions keep hashing equally.
            return HashCode.Combine(
                722985595,
                DefinitionalObject.GetDefinitionHashCode(m_vector),
                DefinitionalObject.GetDefinitionHashCode(m_point)
            );
        }

        /// <summary>
        ///     Checks for equivalent definition to <paramref name="other" />.
        /// </summary>
        /// <param name="other">The other instance to check against.</param>
        /// <returns><see langword="true" /> if the specified <paramref name="other" /> is of the same type and has the same mutable definition
        /// as this instance, <see langword="false" /> otherwise.</returns>
        protected override bool CheckForSameDefinition(Vector other)
        {
            var castedOther = other as VectorInPointsAxes;
            // A null other, or one that is not a VectorInPointsAxes, gives false before any member
            // is compared.
            return castedOther != null
                   && DefinitionalObject.AreSameDefinition(m_point, castedOther.m_point)
                   && DefinitionalObject.AreSameDefinition(m_vector, castedOther.m_vector);
        }

        /// <summary>
        ///     Gets the vector evaluators used by this <see cref="VectorInPointsAxes" />.
        /// </summary>
        /// <param name="group">The evaluator group to use.</param>
        /// <returns>The evaluator.</returns>
        /// <exception cref="PropertyInvalidException">
        ///     <see cref="VectorToObserve" /> is <see langword="null"/> -or-
        ///     <see cref="Point" /> is <see langword="null"/>.
        /// </exception>
        public override VectorEvaluator GetEvaluator(EvaluatorGroup group)
        {
            if (group == null) {
                throw new ArgumentNullException("group");
            }

            // The group calls CreateEvaluator to build the evaluator. The null-property checks
            // listed for this method are therefore thrown from there.
            return group.CreateEvaluator(CreateEvaluator);
        }

        private VectorEvaluator CreateEvaluator(EvaluatorGroup group)
        {
            // Point is checked first, so when both properties are null the exception names Point.
            if (m_point == null) {
                throw new PropertyInvalidException("Point", PropertyInvalidException.PropertyCannotBeNull);
            }

            if (m_vector == null) {
                throw new PropertyInvalidException("VectorToObserve", PropertyInvalidException.PropertyCannotBeNull);
            }

            Point point = m_point;
            Vector vector = GeometryTransformer.Advanced.Unwrap(m_vector);
            // The point evaluator is only read for its frame intervals and is not kept by the
            // returned evaluator, so the group is told to stop tracking it as a dependency.
            PointEvaluator pointEvaluator = point.GetEvaluator(group);
            group.ForgetDependency(pointEvaluator);

            TimeIntervalCollection<ReferenceFrame> ownerDefinedIn = pointEvaluator.DefinedInIntervals;
            // With exactly one frame interval, a plain VectorInAxes evaluator is returned and no
            // per-date interval lookup is needed. Zero or several intervals go to Evaluator.
            if (ownerDefinedIn.Count == 1) {
                ReferenceFrame frame = ownerDefinedIn[0].Data;
                Axes axes = frame.Axes;
                // The observed vector is expressed in the axes of the frame that the point is
                // defined in.
                Vector vectorInMpf = new VectorInAxes(vector, axes);
                return vectorInMpf.GetEvaluator(group);
            }

            return new Evaluator(group, vector, ownerDefinedIn);
        }


        /// <summary>
        ///     Evaluates the vector and determines the axes where the vector is defined.
        /// </summary>
        private sealed class Evaluator : VectorEvaluator
        {
            /// <summary>
            /// Both collections are filled together with the same intervals in the same order.
            /// Entry i of m_definedIn holds the axes used by entry i of m_evaluators.
            /// </summary>
            private TimeIntervalCollection<VectorEvaluator> m_evaluators;
            private TimeIntervalCollection<Axes> m_definedIn;

            /// <summary>
            ///     Gets the intervals during which the vector changes its axes of definition.
            /// </summary>
            /// <value>The intervals during which the vector changes its axes of definition.</value>
            public override TimeIntervalCollection<Axes> DefinedInIntervals
            {
                get { return m_definedIn; }
            }

            /// <summary>
            ///     Gets a value indicating whether methods of this evaluator are thread safe.
            /// </summary>
            /// <value>
            ///     <see langword="true" /> if methods of this evaluator are thread safe; otherwise, <see langword="false" />.
            /// </value>
            public override bool IsThreadSafe
            {
                get { return EvaluatorHelper.EvaluatorCollectionIsThreadSafe(m_evaluators); }
            }

            /// <summary>
            ///     Gets a value indicating whether this instance is time-varying.
            /// </summary>
            /// <value>
            ///     <see langword="true" /> if this instance is time-varying; otherwise, <see langword="false" />.
            /// </value>
            public override bool IsTimeVarying
            {
                get { return EvaluatorHelper.TimeIntervalCollectionIsTimeVarying(m_evaluators); }
            }

            /// <summary>
            ///     Initializes a new instance of the <see cref="Evaluator" /> class.
            /// </summary>
            /// <param name="group">The evaluator group to which this instance belongs.</param>
            /// <param name="vector">The vector to be evaluated.</param>
            /// <param name="ownerDefinedIn">
            ///     The intervals on which the owner of <see cref="VectorEvaluator" />
            ///     is defined.
            /// </param>
            /// <exception cref="ArgumentNullException">
            ///     <p><paramref name="group" /> is <see langword="null" /> -or-</p>
            ///     <p><paramref name="vector" /> is <see langword="null" /> -or-</p>
            ///     <p><paramref name="ownerDefinedIn" /> is <see langword="null" />.</p>
            /// </exception>
            public Evaluator(EvaluatorGroup group, Vector vector, 
                TimeIntervalCollection<ReferenceFrame> ownerDefinedIn)
            {
                m_definedIn = new TimeIntervalCollection<Axes>();
                m_evaluators = new TimeIntervalCollection<VectorEvaluator>();

                // Each interval of the point's frame becomes one sub-evaluator that expresses the
                // vector in that frame's axes over that interval.
                foreach (TimeInterval<ReferenceFrame> frameForInterval in ownerDefinedIn) {
                    ReferenceFrame frame = frameForInterval.Data;
                    Axes axes = frame.Axes;

                    Vector vectorInMpf = new VectorInAxes(vector, axes);
                    // The two Adds must stay paired so that the axes and the evaluator for an
                    // interval cover identical time spans.
                    m_definedIn.Add(frameForInterval.ChangeData(axes));
                    m_evaluators.Add(frameForInterval.ChangeData(vectorInMpf.GetEvaluator(group)));
                }
            }

            /// <summary>
            ///     Initializes a new instance from an existing instance.
            /// </summary>
            /// <param name="existingInstance">The existing instance to copy.</param>
            /// <param name="context">
            ///     An object that keeps track of references to avoid infinite recursion as the
            ///     object hierarchy is copied.
            /// </param>
            private Evaluator(Evaluator existingInstance, CopyContext context)
                : base(existingInstance, context)
            {
                // The axes references are remapped into a new collection so the clone does not
                // share or change the source's collection.
                m_definedIn = new TimeIntervalCollection<Axes>();
                foreach (TimeInterval<Axes> axesForInterval in existingInstance.m_definedIn) {
                    m_definedIn.Add(axesForInterval.ChangeData(context.UpdateReference(axesForInterval.Data)));
                }

                // At first this still points at the source's collection. UpdateEvaluatorReferences
                // then replaces it with a new one, and the source is left untouched.
                m_evaluators = existingInstance.m_evaluators;
                UpdateEvaluatorReferences(context);
            }

            /// <summary>
            ///     Updates the evaluator references to evaluators that have been cloned.
            /// </summary>
            /// <param name="context">
            ///     An object that keeps track of references to avoid infinite
            ///     recursion as the object hierarchy is copied.
            /// </param>
            /// <exception cref="ArgumentNullException">
            ///     <paramref name="context" /> is <see langword="null" />.
            /// </exception>
            public override void UpdateEvaluatorReferences(CopyContext context)
            {
                // A new collection is built instead of changing entries in place, because right
                // after cloning m_evaluators is still the original instance's collection.
                var evaluators = new TimeIntervalCollection<VectorEvaluator>();
                foreach (TimeInterval<VectorEvaluator> evaluator in m_evaluators) {
                    evaluators.Add(evaluator.ChangeData(context.UpdateReference(evaluator.Data)));
                }

                m_evaluators = evaluators;
            }

            /// <summary>
            ///     Computes the vector at specified date.
            /// </summary>
            /// <param name="date">The date.</param>
            /// <returns>The vector value.</returns>
            /// <exception cref="DataUnavailableException">
            ///     The vector information is not available at date <paramref name="date" />.
            /// </exception>
            public override Cartesian Evaluate(JulianDate date)
            {
                // Each date is served only by the sub-evaluator whose interval contains it, so the
                // axes of the result follow that interval.
                TimeInterval<VectorEvaluator> evalInterval = m_evaluators.FindIntervalContainingDate(date);
                if (evalInterval == null) {
                    throw new DataUnavailableException("The vector information is not available at the specified date.");
                }
                VectorEvaluator evaluator = evalInterval.Data;

                return evaluator.Evaluate(date);
            }

            /// <summary>
            ///     Evaluates the vector and its derivatives to the specified order at the specified date.
            /// </summary>
            /// <param name="x">The date.</param>
            /// <param name="order">The derivative order.</param>
            /// <returns>The vector value and its derivatives.</returns>
            /// <exception cref="DataUnavailableException">
            ///     The vector information is not available at date <paramref name="x" />.
            /// </exception>
            /// <exception cref="ArgumentOutOfRangeException">
            ///     <paramref name="order" /> is less than zero -or-
            ///     <paramref name="order" /> is greater than the
            ///     <see cref="EvaluatorBase.MaximumSupportedDerivativeOrder" />.
            /// </exception>
            public override Motion<Cartesian> Evaluate(JulianDate x, int order)
            {
                TimeInterval<VectorEvaluator> evalInterval = m_evaluators.FindIntervalContainingDate(x);
                if (evalInterval == null) {
                    throw new DataUnavailableException("The vector information is not available at the specified date.");
                }
                VectorEvaluator evaluator = evalInterval.Data;

                return evaluator.Evaluate(x, order);
            }

            /// <summary>
            ///     Clones this instance.
            /// </summary>
            /// <param name="context">
            ///     The context to use while copying. This allows for copies to reference other copies,
            ///     as opposed to the original instance.
            /// </param>
            /// <returns>The copy.</returns>
            public override object Clone(CopyContext context)
            {
                return new Evaluator(this, context);
            }

            /// <summary>
            ///     Releases unmanaged and - optionally - managed resources.
            /// </summary>
            /// <param name="disposing">
            ///     <see langword="true" /> to release both managed and unmanaged resources;
            ///     <see langword="false" /> to release only unmanaged resources.
            /// </param>
            protected override void Dispose(bool disposing)
            {
                // Sub-evaluators are disposed only on an explicit Dispose. The finalizer path
                // leaves managed children alone.
                if (disposing) {
                    foreach (TimeInterval<VectorEvaluator> evalInterval in m_evaluators) {
                        VectorEvaluator evaluator = evalInterval.Data;
                        evaluator.Dispose();
                    }
                }
            }

            /// <summary>
            ///     Gets the availability intervals.
            /// </summary>
            /// <param name="consideredIntervals">The intervals to use for getting the availability.</param>
            /// <returns>The availability intervals.</returns>
            public override TimeIntervalCollection GetAvailabilityIntervals(TimeIntervalCollection consideredIntervals)
            {
                var result = new TimeIntervalCollection();

                foreach (TimeInterval<VectorEvaluator> evalInterval in m_evaluators) {
                    VectorEvaluator eval = evalInterval.Data;
                    // Each child's availability is clipped to its own interval. For example, a
                    // child over [0, 10] that reports availability on [5, 20] adds only [5, 10].
                    TimeIntervalCollection aInterval
                        = eval.GetAvailabilityIntervals(consideredIntervals).Intersect(evalInterval.RemoveData());
                    result.Add(aInterval);
                }
                return result;
            }

            /// <summary>
            ///     Returns whether or not the vector information is available at the specified date.
            /// </summary>
            /// <param name="date">The date to evaluate.</param>
            /// <returns>
            ///     <see langword="true" /> if vector information is available at the specified date; otherwise,
            ///     <see langword="false" />.
            /// </returns>
            public override bool IsAvailable(JulianDate date)
            {
                TimeInterval<VectorEvaluator> evalInterval = m_evaluators.FindIntervalContainingDate(date);

                // A date outside every interval reports false here and does not throw.
                if (evalInterval == null) {
                    return false;
                }

                VectorEvaluator evaluator = evalInterval.Data;
                return evaluator.IsAvailable(date);
            }
        }
    }
}
