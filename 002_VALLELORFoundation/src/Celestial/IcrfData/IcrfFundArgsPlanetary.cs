/*
 * Holds nine integer values that the constructor copies in unchanged, one per field in argument
 * order. The fields are public and writable, so callers can change them after construction.
 */
namespace VALLELOR.Foundation.Celestial.IcrfData
{
    internal class IcrfFundArgsPlanetary
    {
        public int L_Me;
        public int L_Ve;
        public int L_E;
        public int L_Ma;
        public int L_J;
        public int L_Sa;
        public int L_U;
        public int L_Ne;
        public int p_A;

        /// <summary>
        /// The parameters map one-to-one, in order, onto the fields below.
        /// </summary>
        public IcrfFundArgsPlanetary(int lMe,
           int lVe,
           int lE,
           int lMa,
           int lJ,
           int lSa,
           int lU,
           int lNe,
           int pA)
        {
            L_Me = lMe;
            L_Ve = lVe;
            L_E = lE;
            L_Ma = lMa;
            L_J = lJ;
            L_Sa = lSa;
            L_U = lU;
            L_Ne = lNe;
            p_A = pA;
        }
    }
}
