using VALLELOR.Foundation.Celestial.IcrfData;

namespace VALLELOR.Foundation.Celestial.IcrfData
{
    /// <summary>
    /// Holds the longitude (psi) and obliquity (epsilon) coefficients of a single table row.
    /// </summary>
    internal class IcrfPsiEps
    {
        private IcrfPhase m_psi;
        private IcrfPhase m_eps;

        /// <summary>
        /// Gets the d Psi values.
        /// </summary>
        public IcrfPhase psi
        {
            get
            {
                return m_psi;
            }
        }

        /// <summary>
        /// Gets the  d epsilon values.
        /// </summary>
        public IcrfPhase eps
        {
            get
            {
                return m_eps;
            }
        }

        /// <summary>
        /// Initializes a new instance of the IcrfPsiEps class
        /// </summary>
        /// <param name="psiIn">In-Phase coefficient for use with sin component of Psi</param>
        /// <param name="psiInDot">Derivative of In-Phase coefficient for use with sin component of Psi</param>
        /// <param name="epsIn">In-Phase coefficient for use with sin component of Epsilon</param>
        /// <param name="epsInDot">Derivative of In-Phase coefficient for use with sin component of Epsilon</param>
        /// <param name="psiOut">Out-of-Phase coefficient for use with cos component of Psi</param>
        /// <param name="psiOutDot">Derivative of Out-of-Phase coefficient for use with cos component of Psi</param>
        /// <param name="epsOut">Out-of-Phase coefficient for use with cos component of Epsilon</param>
        /// <param name="epsOutDot">Derivative of Out-of-Phase coefficient for use with cos component of Epsilon</param>
        public IcrfPsiEps(double period, double psiIn, double psiInDot, double epsIn, double epsInDot, double psiOut
                            , double psiOutDot, double epsOut, double epsOutDot)
        {
            // Table values are in milliarcseconds, so the factor is radians per arcsecond scaled
            // by 0.001; 1 mas becomes about 4.848e-9 rad. The period argument is accepted but not
            // stored.
            double toRad = Constants.RadiansPerArcSecond * 0.001;

            // Each coefficient and its rate use the same factor, so later evaluation can use them
            // directly as radians and radians per unit time.
            m_eps = new IcrfPhase()
            {
                inPhase = epsIn * toRad,
                inPhaseDot = epsInDot * toRad,
                outPhase = epsOut * toRad,
                outPhaseDot = epsOutDot * toRad
            };

            // Psi is built with the same layout as eps. The in-phase terms pair with sine and the
            // out-of-phase terms with cosine, as the parameter docs state.
            m_psi = new IcrfPhase()
            {
                inPhase = psiIn * toRad,
                inPhaseDot = psiInDot * toRad,
                outPhase = psiOut * toRad,
                outPhaseDot = psiOutDot * toRad
            };
        }
    }
}
