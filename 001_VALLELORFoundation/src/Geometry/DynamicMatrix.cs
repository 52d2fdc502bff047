using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    ///    Base class for column major order matrices.
    /// </summary>
    public abstract class DynamicMatrix : DefinitionalObject
    {
        /// <summary>
        /// Checks for equivalent definition to <paramref name="other"/>
        /// </summary>
        /// <param name="other">The other instance to check against.</param>
        /// <returns><see langword="true"/> if the specified <paramref name="other"/> is of the same type and has the same mutable definition
        /// as this instance, <see langword="false"/> otherwise.</returns>
        protected abstract bool CheckForSameDefinition(DynamicMatrix other);

        /// <summary>
        /// Enumerates the dependencies of this <see cref="DynamicMatrix"/>.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="enumerator"/> is <see langword="null"/>.</exception>
        protected abstract void EnumerateDependenciesOfDynamicMatrixDerivedObject(DependencyEnumerator enumerator);

        /// <summary>
        ///     Gets the transformation evaluator used by this axes.
        /// </summary>
        /// <param name="group">The evaluator group.</param>
        /// <returns>The evaluator.</returns>
        public abstract DynamicMatrixEvaluator GetEvaluator(EvaluatorGroup group);

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicMatrix"/> class.
        /// </summary>
        protected DynamicMatrix()
        {
        }

        /// <summary>
        ///     Initializes a new instance from an existing instance.
        /// </summary>
        /// <param name="existingInstance">The existing instance to copy.</param>
        /// <param name="context">
        ///     The context to use when copying.  This keeps track of copied references,
        ///     such that object references can be properly restored after copying entire graphs of objects.
        /// </param>
        protected DynamicMatrix(DynamicMatrix existingInstance, CopyContext context) : base(existingInstance, context)
        {
        }


        /// <summary>
        /// Checks for equivalent definition to <paramref name="other"/>
        /// </summary>
        /// <param name="other">The other instance to check against.</param>
        /// <returns><see langword="true"/> if the specified <paramref name="other"/> is of the same type and has the same mutable definition
        /// as this instance, <see langword="false"/> otherwise.</returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // This narrows the base comparison to DynamicMatrix. A null other, or one of another
            // type, gives false without reaching the derived CheckForSameDefinition.
            var castedOther = other as DynamicMatrix;
            return castedOther != null && CheckForSameDefinition(castedOther);
        }

        /// <summary>
        /// Enumerates the dependencies of this <see cref="DynamicMatrix"/>.
        /// </summary>
        /// <param name="enumerator">The dependency enumerator.</param>
        /// <exception cref="System.ArgumentNullException"><paramref name="enumerator"/> is <see langword="null"/>.</exception>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // This is sealed, so derived classes report dependencies only through the abstract
            // hook, and that hook is called here as the sole source.
            EnumerateDependenciesOfDynamicMatrixDerivedObject(enumerator);
        }

        /// <summary>
        ///     Gets the transformation evaluator used by this axes.
        /// </summary>
        /// <returns>The evaluator.</returns>
        public DynamicMatrixEvaluator GetEvaluator()
        {
            DynamicMatrixEvaluator evaluator;
            // The group exists only for the creation call. The evaluator is returned after the
            // using block has disposed the group.
            using (var group = new ScopedEvaluatorGroup())
            {
                evaluator = GetEvaluator(group);
            }

            return evaluator;
        }
    }
}
