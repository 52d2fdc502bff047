using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// Interface for computants of the Libration matrix, as a function of Julian date.  This class
    /// is used to get a Libration matrix without knowledge of a specific algorithm.
    /// </summary>
    public abstract class LibrationModel : DefinitionalObject
    {
        /// <summary>
        /// Gets the evaluator for computing the Libration matrix, as a function of Julian date.
        /// </summary>
        /// <returns>The <see cref="MotionEvaluator&lt;EulerSequence&gt;" /> used for computing the Libration matrix.</returns>
        public abstract MotionEvaluator<EulerSequence> GetEvaluator(EvaluatorGroup group);

        /// <summary>
        /// Initializes a new instance of the <see cref="LibrationModel"/> class.
        /// </summary>
        protected LibrationModel()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LibrationModel"/> class,
        /// copied from an existing instance of the <see cref="LibrationModel"/>
        /// class.
        /// </summary>
        /// <param name="existingInstance">The existing instance from which to create a new instance.</param>
        /// <param name="context">The context during this copy operation, which tells
        /// us how to properly deal with references during the process.</param>
        protected LibrationModel(LibrationModel existingInstance, CopyContext context)
            : base(existingInstance, context)
        {
        }

        /// <summary>
        /// Gets the evaluator for computing the Libration matrix, as a function of Julian date.
        /// </summary>
        /// <returns>The <see cref="MotionEvaluator&lt;EulerSequence&gt;" /> used for computing the Libration matrix.</returns>
        public MotionEvaluator<EulerSequence> GetEvaluator()
        {
            // The group is disposed when this method returns, so the evaluator it made must not
            // depend on the group staying alive.
            using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            {
                return GetEvaluator(group);
            }
        }

        #region DefinitionalObject overloads
        /// <summary>
        /// Determines if the specified instance is defined exactly the same as this instance, using
        /// only the properties defined in this instance or in classes derived from this instance.
        /// </summary>
        /// <param name="other">The instance to compare with this one.</param>
        /// <returns>true if <paramref name="other"/> is defined the same
        ///     as this instance, using all the properties defined in this instance class
        ///     and any base classes.</returns>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
        {
            LibrationModel otherModel = other as LibrationModel;
            return (otherModel != null) && CheckForSameDefinition(otherModel);
        }

        /// <summary>
        /// Determines if the specified instance is defined exactly the same as this instance, using
        /// only the properties defined in this instance or in classes derived from this instance.
        /// </summary>
        /// <param name="other">The instance to compare with this one.</param>
        /// <returns>true if <paramref name="other"/> is defined the same
        ///     as this instance, using all the properties defined in this instance class
        ///     and any base classes.</returns>
        protected virtual bool CheckForSameDefinition(LibrationModel other)
        {
            // By default no two different instances have the same definition; a derived class must
            // override this to say when they do.
            return false;
        }

        /// <summary>
        /// Enumerates any aggregate objects.  Aggregate objects are objects that
        /// <b>do not</b> derive from <see cref="DefinitionalObject"/>, but are nevertheless
        /// relevant to the definition of this instance.  This method is guaranteed to be
        /// called no more than once over the lifetime of this instance.  It will not be
        /// called after the instance has been frozen.  This implementation forwards to
        /// <see cref="EnumerateDependenciesOfLibrationModelDerivedObject"/>.
        /// </summary>
        /// <param name="enumerator">The enumerator that collects dependent objects.</param>
        /// <seealso cref="DefinitionalObject.EnumerateDependencies">DefinitionalObject.EnumeratedDependencies(DependencyEnumerator enumerator)</seealso>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
        {
            // No base-class dependencies are added; everything comes from the derived class.
            EnumerateDependenciesOfLibrationModelDerivedObject(enumerator);
        }

        /// <summary>
        /// The hash comes only from the derived class, so a derived class that adds no distinctive
        /// seed can collide with others.
        /// </summary>
        protected sealed override int ComputeCurrentDefinitionHashCode()
        {
            return ComputeCurrentDefinitionHashCodeForLibrationModelDerivedObject();
        }

        /// <summary>
        /// Enumerates any aggregate objects from this instance's class or derived classes.  This method
        /// is guaranteed to be called no more than once (per unique property value) over the lifetime
        /// of this instance.  It will not be called after the instance has been frozen.
        /// <para />
        /// This method is also responsible for calling the base class's
        /// <see cref="DefinitionalObject.EnumerateDependencies"/> functionality.  It should do this by
        /// forwarding on the <paramref name="enumerator"/> to that base class.
        /// </summary>
        /// <param name="enumerator">The enumerator that collects dependent objects.</param>
        /// <seealso cref="DefinitionalObject.EnumerateDependencies">
        /// DefinitionalObject.EnumerateDependencies(DependencyEnumerator enumerator)</seealso>
        protected abstract void EnumerateDependenciesOfLibrationModelDerivedObject(DependencyEnumerator enumerator);

        /// <summary>
        /// Computes the definition hash code for this instance's definition, using only the properties
        /// defined in this instance or in classes derived from this instance.  This method will be
        /// called by <see cref="DefinitionalObject.ComputeCurrentDefinitionHashCode()"/>, which will
        /// add in the definitions from properties of this class and its base classes.  This method
        /// will be called only during the freezing process, so it need not worry about thread-safety.
        /// </summary>
        /// <returns>the definition hash code for this instance's definition, using only the properties
        /// defined in this instance or in classes derived from this instance.</returns>
        protected abstract int ComputeCurrentDefinitionHashCodeForLibrationModelDerivedObject();
        #endregion
    }
}
