namespace VALLELOR.Foundation.Celestial.IcrfData
{
    /// <summary>
    /// Fundamental Lunisolar Arguments (Simon and Chapronetal, 1994)
    /// </summary>
    internal class IcrfFundArgsLuniSolar
    {
        private int m_l;
        private int m_lp;
        private int m_F;
        private int m_D;
        private int m_Om;

        /// <summary>
        /// mean anomalie of the moon
        /// </summary>
        public int l
        {
            get { return m_l; }
        }

        /// <summary>
        /// mean anomalie of the sun
        /// </summary>

        public int lp
        {
            get { return m_lp; }
        }

        /// <summary>
        /// mean longitude of the moon
        /// minus the mean longitude ofthe moon's node
        /// </summary>
        public int F
        {
            get { return m_F; }
        }

        /// <summary>
        /// mean elongation of the moon from the sun
        /// </summary>

        public int D
        {
            get { return m_D; }
        }

        /// <summary>
        /// Mean longitude of the moon's node
        /// </summary>
        public int Om
        {
            get { return m_Om; }
        }

        /// <summary>
        /// Initializes a new instance of <see cref="IcrfFundArgsLuniSolar"/>.
        /// </summary>
        /// Set members of a m by 5 array consisting of the integer multiples of
        /// the Fundamental Lunisolar Arguments (Simon and Chapronetal, 1994) from 
        /// the following source: Mathews, Herring, and Buffett, JGR, 2002.
        /// l	l'	F	D	Om
        /// <param name="l"></param>
        /// <param name="lp"></param>
        /// <param name="F"></param>
        /// <param name="D"></param>
        /// <param name="Om"></param>
        public IcrfFundArgsLuniSolar(int l, int lp, int F, int D, int Om)
        {
            m_l = l;
            m_lp = lp;
            m_F = F;
            m_D = D;
            m_Om = Om;
        }
    }
}
