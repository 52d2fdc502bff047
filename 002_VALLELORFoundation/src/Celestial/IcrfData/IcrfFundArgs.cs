/*
 * Splits fourteen integer arguments into two parts: the first five go to a lunisolar set and the
 * remaining nine to a planetary set. The parameterless constructor leaves both fields at their
 * defaults.
 */
using VALLELOR.Foundation.Infrastructure;
using VALLELOR.Foundation.Time;

namespace VALLELOR.Foundation.Celestial.IcrfData
{
    internal class IcrfFundArgs
    {
        public IcrfFundArgs(){}
        public IcrfFundArgs(int l, int lp, int F, int D, int Om, 
            int Me, int Ve, int E, int Ma, int J, int Sa, int U, int Ne, int A)
        {
            luniSolar = new IcrfFundArgsLuniSolar(l, lp, F, D, Om);
            planetary = new IcrfFundArgsPlanetary(Me, Ve, E, Ma, J, Sa, U, Ne, A);
        }

        public IcrfFundArgsLuniSolar luniSolar;
        public IcrfFundArgsPlanetary planetary;
    }
}
