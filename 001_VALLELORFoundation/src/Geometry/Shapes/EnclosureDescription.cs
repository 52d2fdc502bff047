using VALLELOR.Foundation.Coordinates;
using VALLELOR.Foundation.NumericalMethods;

namespace VALLELOR.Foundation.Geometry.Shapes
{
    /// <summary>
    /// Configures how <see cref="EnclosurePair"/> tests for intersection.
    /// </summary>
    public class EnclosureDescription
    {
        /// <summary>
        /// Both fields are set only in the constructor, so a description cannot change after it is
        /// built. No null check is made on the function.
        /// </summary>
        private RealValuedScalarFunction<Cartesian> m_function;
        private EnclosureFunctionType m_functionType;

        /// <summary>
        /// Gets the function to test.
        /// </summary>
        /// <value>The function to test.</value>
        public RealValuedScalarFunction<Cartesian> Function
        {
            get { return m_function; }
        }

        /// <summary>
        /// Gets the type of the function represented.
        /// </summary>
        /// <value>The type of the function represented.</value>
        public EnclosureFunctionType FunctionType
        {
            get { return m_functionType; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="EnclosureDescription"/> class.
        /// </summary>
        /// <param name="function">
        /// The function to test.  The test will return 1.0 if the function returns a value greater than zero
        /// at the point being tested. Otherwise, the test will return 0.
        /// </param>
        /// <param name="functionType">The type of the function represented.</param>
        public EnclosureDescription(RealValuedScalarFunction<Cartesian> function, EnclosureFunctionType functionType)
        {
            m_function = function;
            m_functionType = functionType;
        }
    }
}
