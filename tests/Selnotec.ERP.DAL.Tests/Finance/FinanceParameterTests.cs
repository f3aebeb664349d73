/*
 * Checks FinanceParameter's derived day strings, and that mClearValues resets the product and
 * house codes to empty strings and the dates to a placeholder month.
 */
using System;
using Selnotec.ERP.DAL.Finance;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Finance
{
    public class FinanceParameterTests : StandInTest
    {
        public FinanceParameterTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ClearingResetsTheCodesAndThePlaceholderMonthTheDayStringsDeriveFrom()
        {
            FinanceParameter fp = new FinanceParameter { ProductCode = "P001", HouseCode = "BJ01", BeginDate = new DateTime(2014, 3, 1), EndDate = new DateTime(2014, 3, 31) };
            // The strings shift by a day. Begin 2014-03-01 gives SBeginDate 20140228. End
            // 2014-03-31 gives SEndDate 20140330 and SNextBeginDate 20140401.
            Assert.Equal(new[] { "20140228", "20140330", "20140401" }, new[] { fp.SBeginDate, fp.SEndDate, fp.SNextBeginDate });

            fp.mClearValues();

            Assert.Equal(new[] { "", "" }, new[] { fp.ProductCode, fp.HouseCode });
            // After clearing, the same shifts yield 18991231, 19000130 and 19000201, which matches
            // a begin of 1900-01-01 and an end of 1900-01-31.
            Assert.Equal(new[] { "18991231", "19000130", "19000201" }, new[] { fp.SBeginDate, fp.SEndDate, fp.SNextBeginDate });
        }
    }
}
