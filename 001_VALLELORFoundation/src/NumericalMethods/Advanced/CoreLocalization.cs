namespace VALLELOR.Foundation.NumericalMethods.Advanced {
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Reflection;
    using System.Resources;
    using System.Globalization;
    using System.Runtime.CompilerServices;
    

    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class CoreLocalization {
        
        private static ResourceManager resourceMan;
        
        private static CultureInfo resourceCulture;
        
        internal CoreLocalization() {
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    ResourceManager temp = new ResourceManager("VALLELOR.Foundation.NumericalMethods.Advanced.CoreLocalization", typeof(CoreLocalization).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        internal static string BracketTowardInvalid {
            get {
                return ResourceManager.GetString("BracketTowardInvalid", resourceCulture);
            }
        }
        
        internal static string BrentFindExtremumBothConverged {
            get {
                return ResourceManager.GetString("BrentFindExtremumBothConverged", resourceCulture);
            }
        }
        
        internal static string BrentFindExtremumNonBracketing {
            get {
                return ResourceManager.GetString("BrentFindExtremumNonBracketing", resourceCulture);
            }
        }
        
        internal static string BrentFindExtremumNonExtremum {
            get {
                return ResourceManager.GetString("BrentFindExtremumNonExtremum", resourceCulture);
            }
        }
        
        internal static string BrentFindRootFunctionNaN {
            get {
                return ResourceManager.GetString("BrentFindRootFunctionNaN", resourceCulture);
            }
        }
        
        internal static string BrentFindRootNonBracketing {
            get {
                return ResourceManager.GetString("BrentFindRootNonBracketing", resourceCulture);
            }
        }
        
        internal static string BrentSolutionTypeInvalid {
            get {
                return ResourceManager.GetString("BrentSolutionTypeInvalid", resourceCulture);
            }
        }
        
        internal static string ColumnDimensionDoesNotMatchIVSummation {
            get {
                return ResourceManager.GetString("ColumnDimensionDoesNotMatchIVSummation", resourceCulture);
            }
        }
        
        internal static string ConvergenceCriteriaInvalid {
            get {
                return ResourceManager.GetString("ConvergenceCriteriaInvalid", resourceCulture);
            }
        }
        
        internal static string CrossingsInconsistent {
            get {
                return ResourceManager.GetString("CrossingsInconsistent", resourceCulture);
            }
        }
        
        internal static string DependentVariableArithmeticIsNull {
            get {
                return ResourceManager.GetString("DependentVariableArithmeticIsNull", resourceCulture);
            }
        }
        
        internal static string DuplicateIndependentVariablesForPDE {
            get {
                return ResourceManager.GetString("DuplicateIndependentVariablesForPDE", resourceCulture);
            }
        }
        
        internal static string DuplicatePartialsCannotBeAddedToPartialDerivativesSum {
            get {
                return ResourceManager.GetString("DuplicatePartialsCannotBeAddedToPartialDerivativesSum", resourceCulture);
            }
        }
        
        internal static string DuplicateWRTVariablesForPDE {
            get {
                return ResourceManager.GetString("DuplicateWRTVariablesForPDE", resourceCulture);
            }
        }
        
        internal static string FunctionNotThreadSafeOrCopyable {
            get {
                return ResourceManager.GetString("FunctionNotThreadSafeOrCopyable", resourceCulture);
            }
        }
        
        internal static string GivenPartialsMatrixDoesNotMatchDependencyDimensions {
            get {
                return ResourceManager.GetString("GivenPartialsMatrixDoesNotMatchDependencyDimensions", resourceCulture);
            }
        }
        
        internal static string GivenPartialsMatrixDoesNotMatchSubjectDimension {
            get {
                return ResourceManager.GetString("GivenPartialsMatrixDoesNotMatchSubjectDimension", resourceCulture);
            }
        }
        
        internal static string IndependentVariableArithmeticIsNull {
            get {
                return ResourceManager.GetString("IndependentVariableArithmeticIsNull", resourceCulture);
            }
        }
        
        internal static string IndependentVariableCannotBeNull {
            get {
                return ResourceManager.GetString("IndependentVariableCannotBeNull", resourceCulture);
            }
        }
        
        internal static string InterpolatorRequiresFirstDerivative {
            get {
                return ResourceManager.GetString("InterpolatorRequiresFirstDerivative", resourceCulture);
            }
        }
        
        internal static string InvalidForPointEqualsThreshold {
            get {
                return ResourceManager.GetString("InvalidForPointEqualsThreshold", resourceCulture);
            }
        }
        
        internal static string InvalidForThresholdCrossed {
            get {
                return ResourceManager.GetString("InvalidForThresholdCrossed", resourceCulture);
            }
        }
        
        internal static string InvalidIndependentVariableOrderForPartialDerivativesSum {
            get {
                return ResourceManager.GetString("InvalidIndependentVariableOrderForPartialDerivativesSum", resourceCulture);
            }
        }
        
        internal static string LinearApproximationX0MustNotEqualX1 {
            get {
                return ResourceManager.GetString("LinearApproximationX0MustNotEqualX1", resourceCulture);
            }
        }
        
        internal static string LinearInterpolatorIsDegreeOne {
            get {
                return ResourceManager.GetString("LinearInterpolatorIsDegreeOne", resourceCulture);
            }
        }
        
        internal static string LinearInterpolatorRequiresTwoElements {
            get {
                return ResourceManager.GetString("LinearInterpolatorRequiresTwoElements", resourceCulture);
            }
        }
        
        internal static string LinearInterpolatorStartIndexOutOfBounds {
            get {
                return ResourceManager.GetString("LinearInterpolatorStartIndexOutOfBounds", resourceCulture);
            }
        }
        
        internal static string LinearInterpolatoryStrideOutOfRange {
            get {
                return ResourceManager.GetString("LinearInterpolatoryStrideOutOfRange", resourceCulture);
            }
        }
        
        internal static string ListContainsNullReference {
            get {
                return ResourceManager.GetString("ListContainsNullReference", resourceCulture);
            }
        }
        
        internal static string MustBeGreaterThanOrEqualToMinimum {
            get {
                return ResourceManager.GetString("MustBeGreaterThanOrEqualToMinimum", resourceCulture);
            }
        }
        
        internal static string MustBeLessThanOrEqualToMaximum {
            get {
                return ResourceManager.GetString("MustBeLessThanOrEqualToMaximum", resourceCulture);
            }
        }
        
        internal static string MustExplorerAtLeastOneFunction {
            get {
                return ResourceManager.GetString("MustExplorerAtLeastOneFunction", resourceCulture);
            }
        }
        
        internal static string OrbitVOPFailedToConverge {
            get {
                return ResourceManager.GetString("OrbitVOPFailedToConverge", resourceCulture);
            }
        }
        
        internal static string OrderMustBePositive {
            get {
                return ResourceManager.GetString("OrderMustBePositive", resourceCulture);
            }
        }
        
        internal static string PartialDerivativesFixedDependentOnNonIndependentVariable {
            get {
                return ResourceManager.GetString("PartialDerivativesFixedDependentOnNonIndependentVariable", resourceCulture);
            }
        }
        
        internal static string PartialDerivativesSumCannotHaveDuplicateTerms {
            get {
                return ResourceManager.GetString("PartialDerivativesSumCannotHaveDuplicateTerms", resourceCulture);
            }
        }
        
        internal static string PartialDerivativesSumCannotSumItself {
            get {
                return ResourceManager.GetString("PartialDerivativesSumCannotSumItself", resourceCulture);
            }
        }
        
        internal static string PartialToBeSummedHasExtraIndependentVariables {
            get {
                return ResourceManager.GetString("PartialToBeSummedHasExtraIndependentVariables", resourceCulture);
            }
        }
        
        internal static string PDEDVAndIVHandledInSubclass {
            get {
                return ResourceManager.GetString("PDEDVAndIVHandledInSubclass", resourceCulture);
            }
        }
        
        internal static string SamplingStepTooSmall {
            get {
                return ResourceManager.GetString("SamplingStepTooSmall", resourceCulture);
            }
        }
        
        internal static string SamplingStrategyNotThreadSafeOrCopyable {
            get {
                return ResourceManager.GetString("SamplingStrategyNotThreadSafeOrCopyable", resourceCulture);
            }
        }
        
        internal static string SummedPartialsMustMatchSubjectID {
            get {
                return ResourceManager.GetString("SummedPartialsMustMatchSubjectID", resourceCulture);
            }
        }
        
        internal static string VopInterpolationRequiresPositionAndVelocity {
            get {
                return ResourceManager.GetString("VopInterpolationRequiresPositionAndVelocity", resourceCulture);
            }
        }
        
        internal static string VopInterpolationRequiresYStrideOfThree {
            get {
                return ResourceManager.GetString("VopInterpolationRequiresYStrideOfThree", resourceCulture);
            }
        }
        
        internal static string WithRespectToOrderDoesNotMatchIVs {
            get {
                return ResourceManager.GetString("WithRespectToOrderDoesNotMatchIVs", resourceCulture);
            }
        }
        
        internal static string WithRespectToWasNotAnIndependentVariable {
            get {
                return ResourceManager.GetString("WithRespectToWasNotAnIndependentVariable", resourceCulture);
            }
        }
    }
}
