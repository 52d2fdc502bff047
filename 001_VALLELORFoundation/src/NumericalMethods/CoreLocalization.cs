namespace VALLELOR.Foundation.NumericalMethods {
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
                    ResourceManager temp = new ResourceManager("VALLELOR.Foundation.NumericalMethods.CoreLocalization", typeof(CoreLocalization).Assembly);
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
        
        internal static string InterpolatorRequiresHigherOrderDerivative {
            get {
                return ResourceManager.GetString("InterpolatorRequiresHigherOrderDerivative", resourceCulture);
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
        
        internal static string OrderMustBePositive {
            get {
                return ResourceManager.GetString("OrderMustBePositive", resourceCulture);
            }
        }
        
        internal static string RealPolynomialNoRootsPossible {
            get {
                return ResourceManager.GetString("RealPolynomialNoRootsPossible", resourceCulture);
            }
        }
        
        internal static string SamplingStepTooSmall {
            get {
                return ResourceManager.GetString("SamplingStepTooSmall", resourceCulture);
            }
        }
        
        internal static string StopMustBeAfterStart {
            get {
                return ResourceManager.GetString("StopMustBeAfterStart", resourceCulture);
            }
        }
    }
}
