using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Stk
{
    /// <summary>
    /// Provides options for controling how an STK attitude file is loaded.
    /// </summary>
    public class StkAttitudeFileOptions
    {
        private bool m_ignoreUnsupportedProperties;
        private bool m_ignorePropertiesWithUnsupportedValues;
        /// <summary>
        /// Null means the caller gives no epoch, so only an epoch in the file can be used.
        /// </summary>
        private JulianDate? m_scenarioEpoch;
        /// <summary>
        /// Has any effect only together with ScenarioEpoch. When false, an epoch in the file takes
        /// precedence.
        /// </summary>
        private bool m_overrideScenarioEpoch;

        /// <summary>
        /// Gets or sets a value indicating whether to ignore unsupported properties in the attitude file or whether
        /// loading a file with unsupported properties will cause an exception.
        /// </summary>
        /// <value>
        /// A value indicating whether to ignore unsupported properties in the attitude file or whether loading a file
        /// with unsupported properties will cause an exception. The default value is false, which means an exception
        /// will be generated.
        /// </value>
        public bool IgnoreUnsupportedProperties
        {
            get { return m_ignoreUnsupportedProperties; }
            set { m_ignoreUnsupportedProperties = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore properties in the attitude file that have an unsupported value, 
        /// assuming the property is supported, or whether loading a file with such properties will cause an exception.
        /// An example of an unsupported value is a reference frame that is not supported by Foundation.
        /// </summary>        
        /// <value>
        /// A value indicating whether to ignore properties in the attitude file that have an unsupported value or whether 
        /// loading a file with such properties will cause an exception. The default value is false, which means an 
        /// exception will be generated.
        /// </value>
        public bool IgnorePropertiesWithUnsupportedValues
        {
            get { return m_ignorePropertiesWithUnsupportedValues; }
            set { m_ignorePropertiesWithUnsupportedValues = value; }
        }

        /// <summary>
        /// Gets or sets the epoch to use for the scenario that contains the attitude data.  This epoch is only used
        /// if the attitude file contains no scenario epoch directive, or if it contains a directive to override 
        /// an epoch given in code.
        ///  </summary>
        /// <value>
        /// The epoch to use for the scenario that contains the attitude data.  This epoch is only used
        /// if the attitude file contains no scenario epoch directive, or if it contains a directive to override 
        /// an epoch given in code.  The default value is null.
        /// </value>
        public JulianDate? ScenarioEpoch
        {
            get { return m_scenarioEpoch; }
            set { m_scenarioEpoch = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to ignore the scenario epoch specified in the attitude file, if any, and
        /// always use the scenario epoch given in the <see cref="ScenarioEpoch"/> property.
        /// </summary>
        /// <value>
        /// Gets or sets a value indicating whether to ignore the scenario epoch specified in the attitude file, if any, and
        /// always use the scenario epoch given in the <see cref="ScenarioEpoch"/> property.  The default value is false, which 
        /// means epochs specified in the attitude file will take precedence over the epoch given in the <see cref="ScenarioEpoch"/> property.
        /// </value>
        public bool OverrideScenarioEpoch
        {
            get { return m_overrideScenarioEpoch; }
            set { m_overrideScenarioEpoch = value; }
        }
    }
}
