namespace VALLELOR.Foundation.Geometry {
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
                    ResourceManager temp = new ResourceManager("VALLELOR.Foundation.Geometry.CoreLocalization", typeof(CoreLocalization).Assembly);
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
        
        internal static string AlignedAndConstrainedAxesCannotBeSame {
            get {
                return ResourceManager.GetString("AlignedAndConstrainedAxesCannotBeSame", resourceCulture);
            }
        }
        
        internal static string AxesAccelerationInfoNotFound {
            get {
                return ResourceManager.GetString("AxesAccelerationInfoNotFound", resourceCulture);
            }
        }
        
        internal static string AxesRootNoTransformation {
            get {
                return ResourceManager.GetString("AxesRootNoTransformation", resourceCulture);
            }
        }
        
        internal static string AxesTransformationChainInvalid {
            get {
                return ResourceManager.GetString("AxesTransformationChainInvalid", resourceCulture);
            }
        }
        
        internal static string AxesTransformationNotAvailableAtDate {
            get {
                return ResourceManager.GetString("AxesTransformationNotAvailableAtDate", resourceCulture);
            }
        }
        
        internal static string AxesVelocityInfoNotFound {
            get {
                return ResourceManager.GetString("AxesVelocityInfoNotFound", resourceCulture);
            }
        }
        
        internal static string CannotOperateOnNullScalars {
            get {
                return ResourceManager.GetString("CannotOperateOnNullScalars", resourceCulture);
            }
        }
        
        internal static string CannotOperateOnNullVectors {
            get {
                return ResourceManager.GetString("CannotOperateOnNullVectors", resourceCulture);
            }
        }
        
        internal static string DefinitionHashCodeCannotBeChanged {
            get {
                return ResourceManager.GetString("DefinitionHashCodeCannotBeChanged", resourceCulture);
            }
        }
        
        internal static string DerivativeOrderCannotBeNegative {
            get {
                return ResourceManager.GetString("DerivativeOrderCannotBeNegative", resourceCulture);
            }
        }
        
        internal static string DifferentiatorIncrementInvalid {
            get {
                return ResourceManager.GetString("DifferentiatorIncrementInvalid", resourceCulture);
            }
        }
        
        internal static string DisplacementVectorParticipantHasInvalidValue {
            get {
                return ResourceManager.GetString("DisplacementVectorParticipantHasInvalidValue", resourceCulture);
            }
        }
        
        internal static string LinearDegreeOutOfRange {
            get {
                return ResourceManager.GetString("LinearDegreeOutOfRange", resourceCulture);
            }
        }
        
        internal static string NotDefinedAtFixedAtJulianDate {
            get {
                return ResourceManager.GetString("NotDefinedAtFixedAtJulianDate", resourceCulture);
            }
        }
        
        internal static string PointDerivativeInfoNotFound {
            get {
                return ResourceManager.GetString("PointDerivativeInfoNotFound", resourceCulture);
            }
        }
        
        internal static string PointNotAvailableAtDate {
            get {
                return ResourceManager.GetString("PointNotAvailableAtDate", resourceCulture);
            }
        }
        
        internal static string PointRootNoTransformation {
            get {
                return ResourceManager.GetString("PointRootNoTransformation", resourceCulture);
            }
        }
        
        internal static string PropertyChildrenDoNotImplementIPartialDifferentiable {
            get {
                return ResourceManager.GetString("PropertyChildrenDoNotImplementIPartialDifferentiable", resourceCulture);
            }
        }
        
        internal static string PropertyDoesNotImplementIPartialDifferentiable {
            get {
                return ResourceManager.GetString("PropertyDoesNotImplementIPartialDifferentiable", resourceCulture);
            }
        }
        
        internal static string PropertyMustBePositiveOrZero {
            get {
                return ResourceManager.GetString("PropertyMustBePositiveOrZero", resourceCulture);
            }
        }
        
        internal static string ReferenceFrameMotionNotAvailableAtDate {
            get {
                return ResourceManager.GetString("ReferenceFrameMotionNotAvailableAtDate", resourceCulture);
            }
        }
        
        internal static string ReferenceFrameTransformationChainInvalid {
            get {
                return ResourceManager.GetString("ReferenceFrameTransformationChainInvalid", resourceCulture);
            }
        }
        
        internal static string ScalarCannotOperateOnItself {
            get {
                return ResourceManager.GetString("ScalarCannotOperateOnItself", resourceCulture);
            }
        }
        
        internal static string ScalarDerivativeInfoNotFound {
            get {
                return ResourceManager.GetString("ScalarDerivativeInfoNotFound", resourceCulture);
            }
        }
        
        internal static string SignalDirectionHasInvalidValue {
            get {
                return ResourceManager.GetString("SignalDirectionHasInvalidValue", resourceCulture);
            }
        }
        
        internal static string TransformationNotFound {
            get {
                return ResourceManager.GetString("TransformationNotFound", resourceCulture);
            }
        }
        
        internal static string UnknownObserver {
            get {
                return ResourceManager.GetString("UnknownObserver", resourceCulture);
            }
        }
        
        internal static string VectorAcclerationInfoNotFound {
            get {
                return ResourceManager.GetString("VectorAcclerationInfoNotFound", resourceCulture);
            }
        }
        
        internal static string VectorCannotOperateOnItself {
            get {
                return ResourceManager.GetString("VectorCannotOperateOnItself", resourceCulture);
            }
        }
        
        internal static string VectorDerivativeInfoNotFound {
            get {
                return ResourceManager.GetString("VectorDerivativeInfoNotFound", resourceCulture);
            }
        }
        
        internal static string VectorVelocityInfoNotFound {
            get {
                return ResourceManager.GetString("VectorVelocityInfoNotFound", resourceCulture);
            }
        }
    }
}
