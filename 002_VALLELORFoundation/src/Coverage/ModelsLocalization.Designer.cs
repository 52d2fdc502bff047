namespace VALLELOR.Foundation.Coverage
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
                    resourceMan = new global::System.Resources.ResourceManager("VALLELOR.Foundation.Coverage.ModelsLocalization", typeof(ModelsLocalization).Assembly);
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
        /// Looks up a localized string similar to The asset is not one of the assets in this coverage result..
        /// </summary>
        internal static string InvalidAssetInCoverageQueryResult
        {
            get { return ResourceManager.GetString("InvalidAssetInCoverageQueryResult", resourceCulture); }
        }
    }
}
