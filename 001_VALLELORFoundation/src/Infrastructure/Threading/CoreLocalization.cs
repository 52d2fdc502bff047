namespace VALLELOR.Foundation.Infrastructure.Threading {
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
                    ResourceManager temp = new ResourceManager("VALLELOR.Foundation.Infrastructure.Threading.CoreLocalization", typeof(CoreLocalization).Assembly);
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
        
        internal static string CannotCaptureCalculationContextWhileRunning {
            get {
                return ResourceManager.GetString("CannotCaptureCalculationContextWhileRunning", resourceCulture);
            }
        }
        
        internal static string ConsoleQueueSynchronizationContextNotInstalled {
            get {
                return ResourceManager.GetString("ConsoleQueueSynchronizationContextNotInstalled", resourceCulture);
            }
        }
        
        internal static string MaximumQueueLengthMustBePositive {
            get {
                return ResourceManager.GetString("MaximumQueueLengthMustBePositive", resourceCulture);
            }
        }
        
        internal static string MessageQueueAlreadyStarted {
            get {
                return ResourceManager.GetString("MessageQueueAlreadyStarted", resourceCulture);
            }
        }
        
        internal static string MessageQueueNotRunning {
            get {
                return ResourceManager.GetString("MessageQueueNotRunning", resourceCulture);
            }
        }
        
        internal static string NumberOfThreadsMustBeGreaterThanZero {
            get {
                return ResourceManager.GetString("NumberOfThreadsMustBeGreaterThanZero", resourceCulture);
            }
        }
        
        internal static string SchedulerAlreadyStarted {
            get {
                return ResourceManager.GetString("SchedulerAlreadyStarted", resourceCulture);
            }
        }
        
        internal static string SchedulerIsNotRunning {
            get {
                return ResourceManager.GetString("SchedulerIsNotRunning", resourceCulture);
            }
        }
        
        internal static string TaskNotInScheduler {
            get {
                return ResourceManager.GetString("TaskNotInScheduler", resourceCulture);
            }
        }
        
        internal static string ValueMustBePositive {
            get {
                return ResourceManager.GetString("ValueMustBePositive", resourceCulture);
            }
        }
    }
}
