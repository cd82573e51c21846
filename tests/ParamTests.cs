/*
 * Checks that HR_PY_SVC_PARAM.TestFunction, when given 5, returns 5.
 */
using SoldeVex.ZentaRa.Extended.HR.PYSVC.BusinessComponent;
using Xunit;

namespace SoldeVex.ZentaRa.Extended.HR.PYSVC.Tests
{
    public class ParamTests
    {
        [Fact]
        public void TestFunctionAddsTheParameter()
        {
            Assert.Equal(5, new HR_PY_SVC_PARAM("100", "tester").TestFunction(5));
        }
    }
}
