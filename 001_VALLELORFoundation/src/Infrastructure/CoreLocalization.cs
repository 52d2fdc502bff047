namespace VALLELOR.Foundation.Infrastructure {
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
                    ResourceManager temp = new ResourceManager("VALLELOR.Foundation.Infrastructure.CoreLocalization", typeof(CoreLocalization).Assembly);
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
        
        internal static string CreateFromArrayNoArrayConstructor {
            get {
                return ResourceManager.GetString("CreateFromArrayNoArrayConstructor", resourceCulture);
            }
        }
        
        internal static string CreateFromArrayReferenceTypeNoDefaultConstructor {
            get {
                return ResourceManager.GetString("CreateFromArrayReferenceTypeNoDefaultConstructor", resourceCulture);
            }
        }
        
        internal static string DefinitionHashCodeCannotBeChanged {
            get {
                return ResourceManager.GetString("DefinitionHashCodeCannotBeChanged", resourceCulture);
            }
        }
        
        internal static string ExtensionCannotBeAddedToMultipleObjects {
            get {
                return ResourceManager.GetString("ExtensionCannotBeAddedToMultipleObjects", resourceCulture);
            }
        }
        
        internal static string FacetIDNotAllocated {
            get {
                return ResourceManager.GetString("FacetIDNotAllocated", resourceCulture);
            }
        }
        
        internal static string InvalidParameterization {
            get {
                return ResourceManager.GetString("InvalidParameterization", resourceCulture);
            }
        }
        
        internal static string NoConversionDefined {
            get {
                return ResourceManager.GetString("NoConversionDefined", resourceCulture);
            }
        }
        
        internal static string ObjectToCopyIsNotCloneable {
            get {
                return ResourceManager.GetString("ObjectToCopyIsNotCloneable", resourceCulture);
            }
        }
        
        internal static string ParameterIsNotAnEvaluator {
            get {
                return ResourceManager.GetString("ParameterIsNotAnEvaluator", resourceCulture);
            }
        }
        
        internal static string RegisterConversionBetweenSameType {
            get {
                return ResourceManager.GetString("RegisterConversionBetweenSameType", resourceCulture);
            }
        }
    }
}
