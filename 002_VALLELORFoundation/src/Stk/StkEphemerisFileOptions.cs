using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Defines the behavior when converting a file to a StkEphemerisFile.
    /// </summary>
    public class StkEphemerisFileOptions
    {
        private CovarianceReadOptions m_covarianceOptions;
        /// <summary>
        /// When false, unsupported properties raise exceptions instead of being discarded, so
        /// loading is strict by default.
        /// </summary>
        private bool m_ignoreUnsupportedProperties;
        private bool m_ignorePropertiesWithUnsupportedValues;
        /// <summary>
        /// Nullable so that "no override supplied" is distinct from any real epoch. It applies only
        /// to formats that use relative time.
        /// </summary>
        private JulianDate? m_scenarioEpoch;
        /// <summary>
        /// Kept separate from ScenarioEpoch, and setting one does not change the other. Both must
        /// be set for the supplied epoch to take precedence over one in the file.
        /// </summary>
        private bool m_overrideScenarioEpoch;

        /// <summary>
        /// Default constructor which sets CovarianceOptions to CovarianceReadOptions.ReadAllFileCovariance.
        /// </summary>
        public StkEphemerisFileOptions()
        {
            // The only default set explicitly. Every flag below starts false and the epoch starts
            // null.
            m_covarianceOptions = CovarianceReadOptions.ReadAllFileCovariance;
        }

        /// <summary>
        /// Gets or sets how to read covariance if present.
        /// </summary>
        public CovarianceReadOptions CovarianceOptions
        {
            get { return m_covarianceOptions; }
            set { m_covarianceOptions = value; }
        }

        /// <summary>
        /// Gets or sets whether unsupported STK properties should cause exceptions or be silently discarded.
        /// </summary>
        public bool IgnoreUnsupportedProperties
        {
            get { return m_ignoreUnsupportedProperties; }
            set { m_ignoreUnsupportedProperties = value; }
        }

        /// <summary>
        /// Gets or sets whether unsupported STK property values should cause exceptions or be silently discarded.
        /// </summary>
        public bool IgnorePropertiesWithUnsupportedValues
        {
            get { return m_ignorePropertiesWithUnsupportedValues; }
            set { m_ignorePropertiesWithUnsupportedValues = value; }
        }

        /// <summary>
        /// Gets or sets an override for the Stk file epoch.  This parameter is used only for Stk file formats that support relative time,
        /// and is used to synchronize it to a scenario epoch.
        /// </summary>
        public JulianDate? ScenarioEpoch
        {
            get { return m_scenarioEpoch; }
            set { m_scenarioEpoch = value; }
        }

        /// <summary>
        /// Gets or sets whether to use the provided ScenarioEpoch over a potential epoch in the file.
        /// </summary>
        public bool OverrideScenarioEpoch
        {
            get { return m_overrideScenarioEpoch; }
            set { m_overrideScenarioEpoch = value; }
        }
    }
}
