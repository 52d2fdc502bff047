namespace VALLELOR.Foundation.NumericalMethods.Advanced
{
    /// <summary>
    /// A polynomial with real coefficients.
    /// </summary>
    public class RealPolynomial
    {
        private readonly double[] m_coefficients;

        /// <summary>
        /// Initializes a polynomial from its coefficients, highest power first:
        /// { a, b, c } is a x^2 + b x + c.
        /// </summary>
        public RealPolynomial(double[] coefficients)
        {
            m_coefficients = new double[coefficients.Length];
            for (int i = 0; i < coefficients.Length; ++i)
                m_coefficients[i] = coefficients[coefficients.Length - 1 - i];
        }

        /// <summary>Gets the coefficient of x raised to <paramref name="power"/>.</summary>
        public double this[int power]
        {
            get { return m_coefficients[power]; }
        }
    }
}
