namespace VALLELOR.Foundation.Geometry.Shapes {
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
                    ResourceManager temp = new ResourceManager("VALLELOR.Foundation.Geometry.Shapes.CoreLocalization", typeof(CoreLocalization).Assembly);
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

        internal static string ClockAnglesBetweenNeg2PiAnd2Pi {
            get {
                return ResourceManager.GetString("ClockAnglesBetweenNeg2PiAnd2Pi", resourceCulture);
            }
        }

        internal static string CurveInterpolationRequiresMapping {
            get {
                return ResourceManager.GetString("CurveInterpolationRequiresMapping", resourceCulture);
            }
        }

        internal static string CurveNotConnected {
            get {
                return ResourceManager.GetString("CurveNotConnected", resourceCulture);
            }
        }

        internal static string CustomSensorPatternProjectionNotSupported {
            get {
                return ResourceManager.GetString("CustomSensorPatternProjectionNotSupported", resourceCulture);
            }
        }

        internal static string DirectionCollectionCannotBeNullOrSmall {
            get {
                return ResourceManager.GetString("DirectionCollectionCannotBeNullOrSmall", resourceCulture);
            }
        }

        internal static string DuplicatePatternPoints {
            get {
                return ResourceManager.GetString("DuplicatePatternPoints", resourceCulture);
            }
        }

        internal static string GeodesicIsNotUnique {
            get {
                return ResourceManager.GetString("GeodesicIsNotUnique", resourceCulture);
            }
        }

        internal static string GranularityMustBePositive {
            get {
                return ResourceManager.GetString("GranularityMustBePositive", resourceCulture);
            }
        }

        internal static string HalfAngleBetweenZeroAndPi {
            get {
                return ResourceManager.GetString("HalfAngleBetweenZeroAndPi", resourceCulture);
            }
        }

        internal static string HalfAngleBetweenZeroAndPiOver2 {
            get {
                return ResourceManager.GetString("HalfAngleBetweenZeroAndPiOver2", resourceCulture);
            }
        }

        internal static string HalfAngleNonNegativeAndLessThanPiOver2 {
            get {
                return ResourceManager.GetString("HalfAngleNonNegativeAndLessThanPiOver2", resourceCulture);
            }
        }

        internal static string HalfAnglesBetweenZeroAndPi {
            get {
                return ResourceManager.GetString("HalfAnglesBetweenZeroAndPi", resourceCulture);
            }
        }

        internal static string HolesCannotContainHoles {
            get {
                return ResourceManager.GetString("HolesCannotContainHoles", resourceCulture);
            }
        }

        internal static string IncorrectMapCoordinateType {
            get {
                return ResourceManager.GetString("IncorrectMapCoordinateType", resourceCulture);
            }
        }

        internal static string IncorrectMapping {
            get {
                return ResourceManager.GetString("IncorrectMapping", resourceCulture);
            }
        }

        internal static string InnerHalfAngleMustBeLessThanOuter {
            get {
                return ResourceManager.GetString("InnerHalfAngleMustBeLessThanOuter", resourceCulture);
            }
        }

        internal static string IntersectionDoesNotExist {
            get {
                return ResourceManager.GetString("IntersectionDoesNotExist", resourceCulture);
            }
        }

        internal static string IntersectionIsNotFromInside {
            get {
                return ResourceManager.GetString("IntersectionIsNotFromInside", resourceCulture);
            }
        }

        internal static string IntersectionIsNotFromOutside {
            get {
                return ResourceManager.GetString("IntersectionIsNotFromOutside", resourceCulture);
            }
        }

        internal static string InvalidArcLength {
            get {
                return ResourceManager.GetString("InvalidArcLength", resourceCulture);
            }
        }

        internal static string LinesIntersectOrOverlap {
            get {
                return ResourceManager.GetString("LinesIntersectOrOverlap", resourceCulture);
            }
        }

        internal static string MappingNotSupported {
            get {
                return ResourceManager.GetString("MappingNotSupported", resourceCulture);
            }
        }

        internal static string MinimumClockAngleLessThanMaximum {
            get {
                return ResourceManager.GetString("MinimumClockAngleLessThanMaximum", resourceCulture);
            }
        }

        internal static string OneCurveRequired {
            get {
                return ResourceManager.GetString("OneCurveRequired", resourceCulture);
            }
        }

        internal static string PositionsNearCenterNotSupported {
            get {
                return ResourceManager.GetString("PositionsNearCenterNotSupported", resourceCulture);
            }
        }

        internal static string RadiusMustBeGreaterThanZero {
            get {
                return ResourceManager.GetString("RadiusMustBeGreaterThanZero", resourceCulture);
            }
        }

        internal static string ScaleneEllipsoidNotModelled {
            get {
                return ResourceManager.GetString("ScaleneEllipsoidNotModelled", resourceCulture);
            }
        }

        internal static string SensorBoundaryHasInsufficientCrossings {
            get {
                return ResourceManager.GetString("SensorBoundaryHasInsufficientCrossings", resourceCulture);
            }
        }

        internal static string SpheroidIsReadOnly {
            get {
                return ResourceManager.GetString("SpheroidIsReadOnly", resourceCulture);
            }
        }

        internal static string TooFewNodesForCurve {
            get {
                return ResourceManager.GetString("TooFewNodesForCurve", resourceCulture);
            }
        }

        internal static string TooFewPatternPoints {
            get {
                return ResourceManager.GetString("TooFewPatternPoints", resourceCulture);
            }
        }

        internal static string TooManyIterations {
            get {
                return ResourceManager.GetString("TooManyIterations", resourceCulture);
            }
        }
    }
}
