using System;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;
using VALLELOR.Foundation;

namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// The equation of equinoxes.
    /// </summary>
    public abstract class EquationOfEquinoxes : DefinitionalObject
    {
        #region Definitional Object Handlers
        /// <summary>
        /// Enumerates the dependencies of this object.
        /// </summary>
        /// <param name="enumerator">The enumerator to notify about encountered dependencies.</param>
        public sealed override void EnumerateDependencies(DependencyEnumerator enumerator) {
            // This is sealed so that every derived class reports dependencies through the abstract
            // hook, which keeps cache invalidation in one path.
            EnumerateDependenciesOfEquationOfEquinoxesDerivedObject(enumerator);
        }
        /// <summary>
        /// Abstraction for the DefinitionalObject EnumerateDependencies method.
        /// </summary>
        /// <param name="enumerator">The enumerator to report encountered dependencies to.</param>
        protected abstract void EnumerateDependenciesOfEquationOfEquinoxesDerivedObject(DependencyEnumerator enumerator);

        ///<summary>
        ///Computes the hash code.
        ///</summary>
        ///<returns>
        ///A 32-bit signed integer that is the hash code.
        ///</returns>
        protected sealed override int ComputeCurrentDefinitionHashCode() {
            // Derived classes supply the hash code. It must agree with CheckForSameDefinition, or
            // cached evaluators will not be invalidated correctly.
            return ComputeCurrentDefinitionHashCodeForEquationOfEquinoxesDerivedObject();
        }

        /// <summary>
        /// Gets the hashcode for the current state of this instance for EquationOfEquinoxes. The definition for this value must invalidate evaluators when
        /// a change is made to this object.
        /// </summary>
        /// <returns>A 32-bit signed integer that is the hash code.</returns>
        /// <remarks><para>
        /// Computes the hashcode for the current state of this instance. The definition for this value must invalidate evaluators when
        /// a change is made to this object.
        /// </para>
        /// <para>It must be the case that A.CurrentDefinitionHashCode == B.CurrentDefinitionHashCode when A.CheckForSameDefinition(B)==true</para>
        /// </remarks>
        protected abstract int ComputeCurrentDefinitionHashCodeForEquationOfEquinoxesDerivedObject();

        ///<summary>
        ///Checks if this object definition is the same as the other object definition.
        ///</summary>
        ///<param name="other">The other object it is being compared to.</param>
        ///<returns>true if the definition is the same; otherwise, false.</returns>
        ///<remarks>It must be the case that A.CurrentDefinitionHashCode == B.CurrentDefinitionHashCode when A.CheckForSameDefinition(B)==true</remarks>
        protected sealed override bool CheckForSameDefinition(DefinitionalObject other) {
            EquationOfEquinoxes otherNode = other as EquationOfEquinoxes;
            // A non-EquationOfEquinoxes, including null, is never the same definition. Only
            // matching types reach the typed overload.
            return otherNode != null && CheckForSameDefinition(otherNode);
        }

        /// <summary>
        /// Determines if the current definition of this object matches the current definition of another EquationOfEquinoxes.
        /// </summary>
        /// <param name="other">The other object it is being compared to.</param>
        /// <returns>
        /// True if the definitions are identical. False otherwise.
        /// </returns>
        /// <remarks>It must be the case that A.CurrentDefinitionHashCode == B.CurrentDefinitionHashCode when A.CheckForSameDefinition(B)==true</remarks>
        protected abstract bool CheckForSameDefinition(EquationOfEquinoxes other);
        #endregion

        #region Constructors
        ///<summary>
        /// Constructs a new instance.
        ///</summary>
        protected EquationOfEquinoxes() {}
        ///<summary>
        /// Shallow copy constructor.
        ///</summary>
        ///<param name="existingInstance">The existing instance to copy.</param>
        ///<param name="context">The context being used for this copy operation.</param>
        protected EquationOfEquinoxes(EquationOfEquinoxes existingInstance, CopyContext context)
            : base(existingInstance, context) {}
        #endregion

        #region EquationOfEquinoxes Methods
        /// <summary>
        /// Gets the EquationOfEquinoxes evaluator.
        /// </summary>
        /// <param name="group">The evaluator group that calling object is gathering evaluators into.</param>
        /// <returns>An EquationOfEquinoxes evaluator that represents this object.</returns>
        public abstract MotionEvaluator<double> GetEquationOfTheEquinoxesEvaluator(EvaluatorGroup group);

        ///<summary>
        /// Gets the EquationOfEquinoxes evaluator.
        ///</summary>
        ///<remarks>
        /// Creates an EquationOfEquinoxes evaluator which this instance represents. The evaluator is disposed when it is no longer
        /// referenced internally or externally.
        ///</remarks>
        ///<returns>The EquationOfEquinoxes evaluator.</returns>
        public MotionEvaluator<double> GetEquationOfTheEquinoxesEvaluator()
        {
            MotionEvaluator<double> result;
            // The temporary group is disposed right after creation. The returned evaluator remains
            // usable and is released when it is unreferenced.
            using (ScopedEvaluatorGroup createEvaluatorGroup = new ScopedEvaluatorGroup()) {
                result = GetEquationOfTheEquinoxesEvaluator(createEvaluatorGroup);
            }
            return result;
        }
        #endregion
    }
}
