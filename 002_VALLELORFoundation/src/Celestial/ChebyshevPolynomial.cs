namespace VALLELOR.Foundation.Celestial
{
    /// <summary>
    /// A polynomial of the first kind
    /// </summary>
    internal class ChebyshevPolynomial
    {
        #region Fields

        // The x value at which to evaluate the polynomial.
        private double m_x;

        // The array of Chebyshev coefficients.
        private double[] m_coefficients;

        // The index of the first coefficient within the coefficient array.
        private int m_firstCoefficient;

        // The number of coefficients.
        private int m_numCoefficients;

        // Calculated Chebyshev terms. 
        private double[] m_valueTerms;
        private double[] m_firstDerivativeTerms;
        private double[] m_secondDerivativeTerms;
        private double[] m_thirdDerivativeTerms;

        #endregion // Fields

        #region Properties

        /// <summary>
        /// Gets or sets the x value at which to evaluate the 
        /// <see cref="ChebyshevPolynomial"/>.
        /// </summary>
        public double X
        {
            get { return m_x; }
            set
            {
                m_x = value;
                // All cached terms are dropped so the next read rebuilds them at the new X.
                m_valueTerms = null;
                m_firstDerivativeTerms = null;
                m_secondDerivativeTerms = null;
                m_thirdDerivativeTerms = null;
            }
        }

        /// <summary>
        /// Gets or sets the index of the first coefficient within the
        /// coefficient array that may be used when evaluating the 
        /// <see cref="ChebyshevPolynomial"/>.
        /// </summary>
        public int FirstCoefficient
        {
            get { return m_firstCoefficient; }
            set { m_firstCoefficient = value; }
        }

        /// <summary>
        /// Gets or sets the number of coefficients that may be used when 
        /// evaluating the <see cref="ChebyshevPolynomial"/>.
        /// </summary>
        /// <remarks>A negative value indicates that all coefficients may be used.</remarks>
        public int NumberOfCoefficients
        {
            get
            {
                if (m_numCoefficients == -1)
                {
                    // With -1, every coefficient from FirstCoefficient to the end of the array is
                    // used; for example, an array of 10 with a first coefficient of 3 gives 7.
                    // Only -1 is tested here, so other negative values are returned unchanged.
                    return m_coefficients.Length - FirstCoefficient;
                }
                else
                {
                    return m_numCoefficients;
                }
            }
            set
            {
                m_numCoefficients = value;
                m_valueTerms = null;
                m_firstDerivativeTerms = null;
                m_secondDerivativeTerms = null;
                m_thirdDerivativeTerms = null;
            }
        }

        /// <summary>
        /// Gets the value of this <see cref="ChebyshevPolynomial"/> at the x 
        /// value.
        /// </summary>
        /// <exception cref="System.NullReferenceException">Thrown if any properties are not set for 
        /// this <see cref="ChebyshevPolynomial"/>.</exception>
        public double Value
        {
            get
            {
                CheckValueTerms();

                double sum = 0.0;
                // Each term i is weighted by the coefficient at FirstCoefficient + i, so the array
                // must reach at least FirstCoefficient + NumberOfCoefficients.
                for (int i = NumberOfCoefficients - 1; i >= 0; i--)
                {
                    sum += m_valueTerms[i] * m_coefficients[m_firstCoefficient + i];
                }

                return sum;
            }
        }

        /// <summary>
        /// Gets the value of the first derivative of this 
        /// <see cref="ChebyshevPolynomial"/> at the x value.
        /// </summary>
        /// <exception cref="System.NullReferenceException">Thrown if any properties are not set for 
        /// this <see cref="ChebyshevPolynomial"/>.</exception>
        public double FirstDerivative
        {
            get
            {
                CheckFirstDerivativeTerms();

                double sum = 0.0;
                for (int i = NumberOfCoefficients - 1; i >= 0; i--)
                {
                    sum += m_firstDerivativeTerms[i] * m_coefficients[m_firstCoefficient + i];
                }

                return sum;
            }
        }

        /// <summary>
        /// Gets the value of the second derivative of this 
        /// <see cref="ChebyshevPolynomial"/> at the x value.
        /// </summary>
        /// <exception cref="System.NullReferenceException">Thrown if any properties are not set for 
        /// this <see cref="ChebyshevPolynomial"/>.</exception>
        public double SecondDerivative
        {
            get
            {
                CheckSecondDerivativeTerms();

                double sum = 0.0;
                for (int i = NumberOfCoefficients - 1; i >= 0; i--)
                {
                    sum += m_secondDerivativeTerms[i] * m_coefficients[m_firstCoefficient + i];
                }

                return sum;
            }
        }

        /// <summary>
        /// Gets the value of the third derivative of this <see cref="ChebyshevPolynomial"/> 
        /// at the x value.
        /// </summary>
        /// <exception cref="System.NullReferenceException">Thrown if any properties are not set for 
        /// this <see cref="ChebyshevPolynomial"/>.</exception>
        public double ThirdDerivative
        {
            get
            {
                CheckThirdDerivativeTerms();

                double sum = 0.0;
                for (int i = NumberOfCoefficients - 1; i >= 0; i--)
                {
                    sum += m_thirdDerivativeTerms[i] * m_coefficients[m_firstCoefficient + i];
                }

                return sum;
            }
        }

        #endregion // Properties

        #region Constructors

        // <summary>Default constructor</summary>
        public ChebyshevPolynomial()
            : this(0.0, new double[1], 0, -1)
        { }

        /// <summary>Initializes a new instance of this class</summary>
        public ChebyshevPolynomial(double x, double[] coefficients, int firstCoefficient, int numberOfCoefficients)
        {
            m_x = x;
            m_coefficients = coefficients;
            m_firstCoefficient = firstCoefficient;
            m_numCoefficients = numberOfCoefficients;
        }

        #endregion // Constructors

        #region Methods

        public double[] GetCoefficients()
        {
            return m_coefficients;
        }

        public void SetCoefficients(double[] coefficients)
        {
            m_coefficients = coefficients;
            m_valueTerms = null;
            m_firstDerivativeTerms = null;
            m_secondDerivativeTerms = null;
            m_thirdDerivativeTerms = null;
        }

        #region Private methods

        // CheckValueTerms
        private void CheckValueTerms()
        {
            if (m_valueTerms == null)
            {
                double X2 = X + X;

                m_valueTerms = new double[System.Math.Max(NumberOfCoefficients, 2)];

                m_valueTerms[0] = 1.0;
                // The array holds at least 2 terms, so this index is in range.
                m_valueTerms[1] = X;

                for (int n = 2; n < NumberOfCoefficients; ++n)
                {
                    // This is the recurrence T(n) = 2x·T(n-1) − T(n-2); for example, at x = 0.5,
                    // T2 = 1·0.5 − 1 = −0.5.
                    m_valueTerms[n] = X2 * m_valueTerms[n - 1] - m_valueTerms[n - 2];
                }
            }
        }

        // CheckFirstDerivativeTerms
        private void CheckFirstDerivativeTerms()
        {
            if (m_firstDerivativeTerms == null)
            {
                // The derivative recurrence reads the value terms, so those must be built first.
                CheckValueTerms();

                double X2 = X + X;

                m_firstDerivativeTerms = new double[System.Math.Max(NumberOfCoefficients, 3)];

                m_firstDerivativeTerms[0] = 0.0;
                m_firstDerivativeTerms[1] = 1.0;
                // T2' = 4x, and writing it here needs at least 3 terms.
                m_firstDerivativeTerms[2] = X2 + X2;

                for (int n = 3; n < NumberOfCoefficients; ++n)
                {
                    // This is obtained by differentiating the value recurrence: T'(n) = 2x·T'(n-1)
                    // + 2·T(n-1) − T'(n-2).
                    m_firstDerivativeTerms[n] =
                        X2 * m_firstDerivativeTerms[n - 1] +
                        2.0 * m_valueTerms[n - 1] -
                        m_firstDerivativeTerms[n - 2];
                }
            }
        }

        // CheckSecondDerivativeTerms
        private void CheckSecondDerivativeTerms()
        {
            if (m_secondDerivativeTerms == null)
            {
                CheckFirstDerivativeTerms();

                double X2 = X + X;

                m_secondDerivativeTerms = new double[System.Math.Max(NumberOfCoefficients, 3)];

                m_secondDerivativeTerms[0] = 0.0;
                m_secondDerivativeTerms[1] = 0.0;
                m_secondDerivativeTerms[2] = 4.0;

                for (int n = 3; n < NumberOfCoefficients; ++n)
                {
                    // Each extra differentiation raises the multiplier on the lower order by 2
                    // (here it is 4, and 6 for the third derivative).
                    m_secondDerivativeTerms[n] =
                        X2 * m_secondDerivativeTerms[n - 1] +
                        4.0 * m_firstDerivativeTerms[n - 1] -
                        m_secondDerivativeTerms[n - 2];
                }
            }
        }

        // CheckThirdDerivativeTerms
        private void CheckThirdDerivativeTerms()
        {
            if (m_thirdDerivativeTerms == null)
            {
                CheckSecondDerivativeTerms();

                double X2 = X + X;

                m_thirdDerivativeTerms = new double[System.Math.Max(NumberOfCoefficients, 3)];

                m_thirdDerivativeTerms[0] = 0.0;
                m_thirdDerivativeTerms[1] = 0.0;
                m_thirdDerivativeTerms[2] = 0.0;

                for (int n = 3; n < NumberOfCoefficients; ++n)
                {
                    // The third derivative terms of T0, T1 and T2 are zero, so the recurrence
                    // starts at n = 3.
                    m_thirdDerivativeTerms[n] =
                        X2 * m_thirdDerivativeTerms[n - 1] +
                        6.0 * m_secondDerivativeTerms[n - 1] -
                        m_thirdDerivativeTerms[n - 2];
                }
            }
        }

        #endregion // Private methods

        #endregion // Methods
    }
}
