/*
 * Checks the SQL condition text built for category and property filters, with no server calls.
 */
using System.Collections.Generic;
using Selnotec.ERP.DAL.Product;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class ProductQueryUtilTests : StandInTest
    {
        public ProductQueryUtilTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// This is the common start of the child category subquery, CR LF included.
        /// </summary>
        private const string Children = "CategoryCode in (select ChildCategoryCode from New_Category_Relation \r\nwhere categorycode";

        [Fact]
        public void TheCategoryAndPropertyConditionQualifiesEveryColumnWithTheTableAndLeavesOutAbsentCriteria()
        {
            var props = new Dictionary<int, int> { { 3, 31 }, { 4, 40 } };

            // With the where prefix and alias b, the outer CategoryCode and ClothesCode columns
            // get b. and each property pair becomes a subquery. INTERSECT keeps only the SKUs that
            // match every pair.
            Assert.Equal(" where 1=1  and ( b." + Children + "= 12) or b.CategoryCode=12) and b.ClothesCode in (  (SELECT ClothesCode FROM New_Clothes_Info where PropertyID=3 and PropertyValueID=31)"
                + " INTERSECT  (SELECT ClothesCode FROM New_Clothes_Info where PropertyID=4 and PropertyValueID=40))",
                ProductQueryUtil.GetSqlByCategoryAndProperties(12, props, true, "b"));
            // A null map adds no ClothesCode clause, and a blank alias adds no prefix.
            Assert.Equal(" and ( " + Children + "= 12) or CategoryCode=12)", ProductQueryUtil.GetSqlByCategoryAndProperties(12, null, false, " "));
            // Category 0 with an empty map and no prefix gives an empty string.
            Assert.Equal("", ProductQueryUtil.GetSqlByCategoryAndProperties(0, new Dictionary<int, int>(), false, "b"));
        }

        [Fact]
        public void TheCategoryListConditionQuotesTheIdsAndIsOnlyThePrefixWithoutIds()
        {
            // Each id is quoted and listed in an in clause, once for the child subquery and once
            // for the category itself.
            Assert.Equal(" where 1=1  and ( b." + Children + " in ('12','13')) or b.CategoryCode in ('12','13'))",
                ProductQueryUtil.GetSqlByCategoryIds(new[] { "12", "13" }, true, "b"));
            // Null ids leave just the where prefix.
            Assert.Equal(" where 1=1 ", ProductQueryUtil.GetSqlByCategoryIds(null, true, "b"));
            // An empty list with no prefix gives nothing.
            Assert.Equal("", ProductQueryUtil.GetSqlByCategoryIds(new List<string>(), false, ""));
        }
    }
}
