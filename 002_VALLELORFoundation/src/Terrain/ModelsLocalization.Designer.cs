namespace VALLELOR.Foundation.Terrain
{
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class ModelsLocalization
    {
        private static global::System.Resources.ResourceManager resourceMan;
        private static global::System.Globalization.CultureInfo resourceCulture;
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ModelsLocalization()
        {
        }
        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if((object) resourceMan == null)
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("VALLELOR.Foundation.Terrain.ModelsLocalization", typeof(ModelsLocalization).Assembly);
                    resourceMan = temp;
                }

                return resourceMan;
            }
        }
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The specified {0} azimuth/elevation mask parameters define an invalid mask..
        /// </summary>
        internal static string AzimuthElevationMaskImproperlyDefined
        {
            get
            {
                return ResourceManager.GetString("AzimuthElevationMaskImproperlyDefined", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Cannot unload gridded elevation data from a locked region.  You must release the lock first..
        /// </summary>
        internal static string CannotUnloadLockedRegion
        {
            get
            {
                return ResourceManager.GetString("CannotUnloadLockedRegion", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to ElevationRise is not available for this configuration since it excludes terrain data.
        ///The available payloads are: {0}.
        /// </summary>
        internal static string ElevationRiseNotAvailable
        {
            get
            {
                return ResourceManager.GetString("ElevationRiseNotAvailable", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to Elevation providers passed to GetHeightRelativeToShape must have the sameR30BaseUrl and Cache..
        /// </summary>
        internal static string GetHeightRelativeToShapeProvidersMustHaveSameProperties
        {
            get
            {
                return ResourceManager.GetString("GetHeightRelativeToShapeProvidersMustHaveSameProperties", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The Region was from the wrong TerrainCacheGroup..
        /// </summary>
        internal static string RegionWrongCacheGroup
        {
            get
            {
                return ResourceManager.GetString("RegionWrongCacheGroup", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The TerrainCacheGroup thread has already been started..
        /// </summary>
        internal static string TerrainCacheGroupThreadAlreadyRunning
        {
            get
            {
                return ResourceManager.GetString("TerrainCacheGroupThreadAlreadyRunning", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to The TerrainCacheGroup thread has been stopped..
        /// </summary>
        internal static string TerrainCacheGroupThreadStopped
        {
            get
            {
                return ResourceManager.GetString("TerrainCacheGroupThreadStopped", resourceCulture);
            }
        }
        /// <summary>
        /// Looks up a localized string similar to An unhandled exception was thrown from a thread in TerrainCacheGroup while performing a task on a region.
        ///
        ///{0}.
        /// </summary>
        internal static string UnhandledExceptionInTerrainCacheGroupThread
        {
            get
            {
                return ResourceManager.GetString("UnhandledExceptionInTerrainCacheGroupThread", resourceCulture);
            }
        }
    }
}
