using VALLELOR.Foundation.Infrastructure;

namespace VALLELOR.Foundation.Propagators.Advanced
{
   /// <summary>
   /// Represents the base type for all corrections used by a <see cref="Propagator"/> to improve its accuracy.
   /// </summary>
   public abstract class PropagationStateCorrector : DefinitionalObject
   {
      #region Implementation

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
         // Any other kind of definition, or null, fails the cast and is never equal, so derived
         // types only ever compare against another corrector.
         PropagationStateCorrector otherCorrector = other as PropagationStateCorrector;
         // The short-circuit keeps the typed overload from ever seeing null; derived
         // implementations can dereference their argument without checking.
         return otherCorrector != null && CheckForSameDefinition(otherCorrector);
      }

      #endregion

      /// <summary>
      /// Checks to see if this instance is an identical definition to the provided other instance.
      /// </summary>
      /// <param name="other"> The other definition to compare with.</param>
      /// <returns>True if the definitions are the same, false</returns>
      /// <remarks>This function should not compare the object's data as is done in == implementations. It
      /// is used for comparing the definition of an object, which can only come from properties and their values,
      /// as well as any constructors. The return value should be true if and only if the string returned
      /// from ToString() are identical for both, and CommonName produce the same string.</remarks>
      protected abstract bool CheckForSameDefinition(PropagationStateCorrector other);

      /// <summary>
      /// Enumerates over all dependencies of the object.
      /// </summary>
      /// <param name="enumerator">The dependency enumerator.</param>
      /// <remarks>This method should enumerate every <see cref="DefinitionalObject"/> on which this object
      /// depends, that is, any other definition that this definition requires.</remarks>
      public sealed override void EnumerateDependencies(DependencyEnumerator enumerator)
      {
         // Sealed here so every corrector reports its dependencies through the abstract hook; a
         // derived type cannot skip it by overriding this method.
         EnumerateDependenciesOfPropagationStateCorrectorDerivedObject(enumerator);
      }

      /// <summary>
      /// Enumerates over all dependencies of the derived object.
      /// </summary>
      /// <param name="enumerator">The dependency enumerator.</param>
      protected abstract void EnumerateDependenciesOfPropagationStateCorrectorDerivedObject(DependencyEnumerator enumerator);

      #endregion

      #region Protected Functionality

      /// <summary>
      /// Initializes a new instance of the <see cref="PropagationStateCorrector"/> class.
      /// </summary>
      protected
      PropagationStateCorrector()
      {
      }

      /// <summary>
      /// Initializes a new instance of the <see cref="PropagationStateCorrector"/> class.
      /// </summary>
      /// <param name="existingInstance">The instance to copy.</param>
      /// <param name="context">The context to use when copying.</param>
      protected
      PropagationStateCorrector(PropagationStateCorrector existingInstance, CopyContext context)
         : base(existingInstance, context)
      {
      }

      #endregion

      #region Public Functionality

      /// <summary>
      /// Gets the <see cref="PropagationStateCorrectionEvaluator"/> that describes the real-time behavior of
      /// the PropagationStateCorrector in the specified evaluator group.
      /// </summary>
      /// <param name="group">The group in which to construct the evaluator.</param>
      /// <returns>Evaluator for evaluating this corrector in real-time.</returns>
      public abstract PropagationStateCorrectionEvaluator GetCorrectionEvaluator(EvaluatorGroup group);

      /// <summary>
      /// Gets the <see cref="PropagationStateCorrectionEvaluator"/> that describes the real-time behavior of
      /// the PropagationStateCorrector.
      /// </summary>
      /// <returns>Evaluator for evaluating this corrector in real-time.</returns>
      public abstract PropagationStateCorrectionEvaluator GetCorrectionEvaluator();

      #endregion
   }
}
