namespace VALLELOR.Foundation.Geometry
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings.
    /// </summary>
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    internal class ModelsLocalization
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;

        internal ModelsLocalization()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((object)resourceMan == null)
                    resourceMan = new global::System.Resources.ResourceManager("VALLELOR.Foundation.Geometry.ModelsLocalization", typeof(ModelsLocalization).Assembly);
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        internal static global::System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        /// <summary>
        /// Looks up a localized string similar to The local vertical, local horizontal axes require a point whose evaluator provides velocity..
        /// </summary>
        internal static string AxesLvlhRequiresPointWithVelocity
        {
            get { return ResourceManager.GetString("AxesLvlhRequiresPointWithVelocity", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to The vehicle velocity, local horizontal axes require a point whose evaluator provides velocity..
        /// </summary>
        internal static string AxesVvlhRequiresPointWithVelocity
        {
            get { return ResourceManager.GetString("AxesVvlhRequiresPointWithVelocity", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to The dimensions of the matrix do not match the length of the state input index array..
        /// </summary>
        internal static string MatrixDimensionsDoNotMatchLengthOfStateInputIndexArray
        {
            get { return ResourceManager.GetString("MatrixDimensionsDoNotMatchLengthOfStateInputIndexArray", resourceCulture); }
        }

        /// <summary>
        /// Looks up a localized string similar to The JplDECentralBody has an invalid value..
        /// </summary>
        internal static string JplDECentralBodyHasInvalidValue
        {
            get { return ResourceManager.GetString("JplDECentralBodyHasInvalidValue", resourceCulture); }
        }
    }
}
