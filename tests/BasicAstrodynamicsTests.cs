using Basic_Astrodynamics;
using Xunit;

namespace VALLELOR.Tests
{
    public class BasicAstrodynamicsTests
    {
        [Fact]
        public void CrossProductOfAxesGivesTheThirdAxis()
        {
            Vector z = new Vector(1, 0, 0) ^ new Vector(0, 1, 0);
            Assert.Equal(new double[] { 0, 0, 1 }, z.DoubleArray);
        }
    }
}
