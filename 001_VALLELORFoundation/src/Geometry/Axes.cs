using System.Diagnostics.CodeAnalysis;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation.Coordinates;

namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// Describes the orientation of an <see cref="Axes"/> over time relative to another.
    /// </summary>
    /// <seealso cref="AxesEvaluator"/>
    /// <seealso cref="Axes.GetEvaluator()"/>
    /// <seealso cref="Axes.GetEvaluator(EvaluatorGroup)"/>
    public abstract class Axes : DefinitionalObject
    {
        #region Fields
        /// <summary>
        /// One shared root axes, created when the type is first initialized.
        /// </summary>
        private static Axes s_root = new AxesRoot();
        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new Axes instance.
        /// </summary>
        protected Axes()
        {
        }
        
        /// <summary>
        /// Creates an Axes instance that is a copy of an existing instance.
        /// </summary>
        /// <param name="existingInstance">The Axes instance to be copied.</param>
        /// <param name="context">Contains information about data structures that have already been cloned</param>
        protected Axes(Axes existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }
        #endregion

        #region Properties
        
        /// <summary>
        /// Gets a singleton used as a generic root for <see cref="Axes"/>.
        /// </summary>
        /// <seealso cref="ReferenceFrameRoot" />
        public static Axes Root
        {
            get
            {
                return s_root;
            }
        }

        #endregion
        
        #region Public Methods
        
        /// <summary>
        /// Computes the <see cref="AxesEvaluator"/> for this instance.  The evaluator allows the calculation of the
        /// orientation of this instance's axes relative to another axes over a period of time. 
        /// </summary>
        /// <remarks>
        /// Usage of this overload should be limited to one-time access to an evaluator.  For
        /// repeated access to an evaluator, users should use either the <see cref="GetEvaluator"/>  
        /// method or create und use a <see cref="ScopedEvaluatorGroup"/>. 
        /// </remarks>
        public AxesEvaluator GetEvaluator()
        {
            // The evaluator is created inside the group and then the group is disposed, so this
            // overload is meant for one-time use.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(group);
            }
        }

        #endregion

        #region DefinitionalObject Methods
        
        [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods", MessageId = "1#",
            Justification = "Arg is checked for null indirectly.")]
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            // Null or a non-Axes object never matches. Otherwise the Axes-specific overload
            // decides.
            Axes conv = other as Axes;
            return conv != null && CheckForSameDefinition(conv);
        }

        /// <inheritdoc />
        public sealed override void EnumerateDependencies(
            DependencyEnumerator enumerator)
        {
            // Sealed so that dependency reporting always goes through the Axes-specific abstract
            // method.
            EnumerateDependenciesOfAxesDerivedObject(enumerator);
        }
        
        /// <inheritdoc />
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            // Sealed so that hashing always goes through the Axes-specific abstract method.
            return ComputeCurrentDefinitionHashCodeForAxesDerivedObject();
        }
        #endregion

        #region Abstract methods
        
        /// <summary>
        /// Gets a new evaluator for the given axes.  Before using this method, refer to <see
        /// cref="Axes.GetEvaluator()"/> for a description of the benefits of using
        /// this method.
        /// </summary>
        /// <returns>An evaluator that can compute values for this specific instance.</returns>
        /// <param name="group">The group that the evaluator is associated with.  This can be null
        /// and if so the evaluator is not particularly thread friendly.  For more information
        /// about using the the <paramref name="group"/> parameter, please refer to <see
        /// cref="Axes.GetEvaluator()"/>.</param>
        public abstract AxesEvaluator GetEvaluator(EvaluatorGroup group);

        protected abstract bool CheckForSameDefinition(Axes other);
        protected abstract void EnumerateDependenciesOfAxesDerivedObject(
            DependencyEnumerator enumerator);
        protected abstract int ComputeCurrentDefinitionHashCodeForAxesDerivedObject();
        #endregion
    }
}
