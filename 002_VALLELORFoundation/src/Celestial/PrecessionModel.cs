using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Celestial
{
   /// <summary>
   /// Represents the base type describing how to compute precession angles.
   /// </summary>
   public abstract class PrecessionModel : DefinitionalObject
   {
      /// <summary>
      /// Initializes a new instance of the <see cref="PrecessionModel"/> class.
      /// </summary>
      protected
      PrecessionModel()
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="PrecessionModel"/> class.
      /// </summary>
      /// <param name="existingInstance">The instance to copy.</param>
      /// <param name="context">The context to use when copying.</param>
      protected
      PrecessionModel(PrecessionModel existingInstance, CopyContext context)
         : base(existingInstance, context)
      {
      }

      /// <summary>
      /// Returns a <see cref="MotionEvaluator{T}"/> that can be used to evaluate precession position in real-time.
      /// </summary>
      /// <returns><see cref="MotionEvaluator{T}"/> that can be used to evaluate precession position in real-time.</returns>
      public MotionEvaluator<Precession>
      GetEvaluator()
      {
         // The temporary group only lives for this call, so evaluators built here share nothing
         // with evaluators from other calls.
         using (ScopedEvaluatorGroup group = new ScopedEvaluatorGroup())
            return GetEvaluator(group);
      }

      /// <summary>
      /// Returns a <see cref="MotionEvaluator{T}"/> that can be used to evaluate precession position in real-time
      /// using a group to store shared evaluators.
      /// </summary>
      /// <param name="group"> An optional group to store shared evaluators in.  This allows two or more evaluators that apply the same
      /// function to allows share data.</param>
      /// <returns><see cref="MotionEvaluator{T}"/> that can be used to evaluate precession position in real-time.</returns>
      public abstract MotionEvaluator<Precession> GetEvaluator(EvaluatorGroup group);

      #region DefinitionalObject Requirements

      /// <summary>
      /// Checks to see if this instance is an identical definition to the provided other instance.
      /// </summary>
      /// <param name="other"> The other definition to compare with.</param>
      /// <returns>True if the definitions are the same, false</returns>
      /// <remarks>This function should not compare the object's data as is done in == implementations. It
      /// is used for comparing the definition of an object, which can only come from properties and their values,
      /// as well as any constructors. The return value should be true if and only if the string returned
      /// from ToString() are identical for both, and CommonName produce the same string.</remarks>
      protected sealed override bool CheckForSameDefinition(DefinitionalObject other)
      {
         // A non-precession definition or null is rejected before the typed overload is reached,
         // so it never receives null.
         PrecessionModel otherModel = other as PrecessionModel;
         return otherModel != null && CheckForSameDefinition(otherModel);
      }

      /// <summary>
      /// Checks to see if this instance is an identical definition to the provided other instance.
      /// </summary>
      /// <param name="other"> The other definition to compare with.</param>
      /// <returns>True if the definitions are the same, false</returns>
      /// <remarks>This function should not compare the object's data as is done in == implementations. It
      /// is used for comparing the definition of an object, which can only come from properties and their values,
      /// as well as any constructors. The return value should be true if and only if the string returned
      /// from ToString() are identical for both, and CommonName produce the same string.</remarks>
      protected virtual bool CheckForSameDefinition(PrecessionModel other)
      {
         // The default is false, so two instances of a derived model that does not override this
         // are never treated as the same definition, not even a copy of itself.
         return false;
      }

      /// <summary>
      /// Enumerates over all dependencies of the object.
      /// </summary>
      /// <param name="enumerator">The dependency enumerator.</param>
      /// <remarks>This method should enumerate every <see cref="DefinitionalObject"/> on which this object
      /// depends, that is, any other definition that this definition requires.</remarks>
      public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
      {
         // Sealed so every derived model routes dependency enumeration through its abstract hook.
         EnumerateDependenciesOfPrecessionModelDerivedObject(enumerator);
      }

      /// <summary>
      /// Computes a hash code based upon the object's data, or its state if it cannot change.
      /// </summary>
      /// <returns>Current hash code of this definition.</returns>
      protected sealed override int
      ComputeCurrentDefinitionHashCode()
      {
         // Sealed so the hash always comes from the derived model's abstract hook.
         return ComputeCurrentDefinitionHashCodeForPrecessionModelDerivedObject();
      }

      /// <summary>
      /// Enumerates over all dependencies of the derived object.
      /// </summary>
      /// <param name="enumerator">The dependency enumerator.</param>
      protected abstract void EnumerateDependenciesOfPrecessionModelDerivedObject(DependencyEnumerator enumerator);

      /// <summary>
      /// Computes a hash code based upon the object's data, or its state if it cannot change.
      /// </summary>
      /// <returns>Current hash code of this definition.</returns>
      protected abstract int
      ComputeCurrentDefinitionHashCodeForPrecessionModelDerivedObject();
      #endregion
   }
}
