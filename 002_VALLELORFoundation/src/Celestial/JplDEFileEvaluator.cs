using VALLELOR.Foundation.Geometry;
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.NumericalMethods;
using VALLELOR.Foundation.Propagators;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial
{
   /// <summary>
   /// Abstract base class for evaluating the quantities contained in Jet Propulsion Laboratories planetary ephemerides (DE) files.
   /// </summary>
   public abstract class JplDEFileEvaluator : MotionEvaluator<double[]>
   {
      #region Constructor
      /// <summary>
      /// Constructs an instance of JplDEFileEvaluator.
      /// </summary>
      protected
      JplDEFileEvaluator()
      {
      }

      /// <summary>
      /// Constructs an instance of JplDEFileEvaluator as a copy of the specified instance.
      /// </summary>
      /// <param name="existingInstance">An existing instance from which to copy.</param>
      /// <param name="context">The context to use when copying.</param>
      protected
      JplDEFileEvaluator(JplDEFileEvaluator existingInstance, CopyContext context) : 
         base(existingInstance, context)
      {
      }
      #endregion
   }
}
