/*
 * Checks OrderDelivery's warehouse lookups. Each calls one stored procedure with a house code,
 * area id or warehouse id plus a products string, and returns the procedure's result as a DataSet.
 * GetFixedAreaByAll also sends a previous form code and passes the procedure's @isNoStock bit
 * output back through an out parameter.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Logistics;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Logistics
{
    public class OrderDeliveryTests : StandInTest
    {
        public OrderDeliveryTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Shared answer for the five plain lookups: one row for house 0201, so every result can be
        /// checked the same way.
        /// </summary>
        private static Answer Houses(Call call)
        {
            return Answer.Rows(Data.Table("HouseCode,ProductCode", Data.Row("0201", "P01")));
        }

        [Fact]
        public void EachDeliveryLookupSendsItsAreaOrHouseAndProductsAndHandsBackTheWarehouses()
        {
            Server.Procedure("ProOrderDeliveryCheckWarehouseAndOOS", "@LocalHouseCode nvarchar(10), @Products nvarchar(4000)", Houses);
            Server.Procedure("ProOrderWarehouse_OnlyOne", "@AreaId nvarchar(20), @Products nvarchar(4000)", Houses);
            Server.Procedure("ProOrderDeliveryCheckWarehouseAndOOSAddSKU", "@LocalHouseCode nvarchar(10), @Products nvarchar(4000), @OrderProductId nvarchar(20), @OrderAmount int", Houses);
            Server.Procedure("ProOrderDeliveryGetForOrderBySKUIds", "@WarehouseId nvarchar(10), @Products nvarchar(4000)", Houses);
            Server.Procedure("ProSplitOrder", "@AreaId nvarchar(20), @Products nvarchar(4000)", Houses);
            // Unlike the others, this procedure returns its own house, 0301, and sets @isNoStock,
            // so its result cannot be confused with the shared one.
            Server.Procedure("ProOrderWarehouse_FixedArea", "@OldFormCode nvarchar(20), @AreaId nvarchar(20), @Products nvarchar(4000), @isNoStock bit output",
                call => new Answer { Tables = { Data.Table("HouseCode", Data.Row("0301")) }, Outputs = { ["@isNoStock"] = true } });

            OrderDelivery dal = new OrderDelivery();
            // The array initializer runs these calls in this order, followed by GetFixedAreaByAll,
            // which fixes the request indexes used below.
            DataSet[] results =
            {
                dal.GetDeliveryWarehouse("0101", "P01:1"),
                dal.GetDeliveryWarehouseByAll("110105", "P01:1"),
                dal.GetDeliveryWarehouseByAddSku("0101", "P01:1", "P02", 3),
                dal.GetForOrderBySKUIds("0101", "P01,P02"),
                dal.GetDeliveryWarehouseBySplit("110105", "P01:1"),
            };
            bool isNoStock;
            DataSet fixedArea = dal.GetFixedAreaByAll("2026120100001", "110105", "P01:1", out isNoStock);

            Request[] requests = Server.Requests.ToArray();
            Assert.All(results, ds => Assert.Equal("0201", ds.Tables[0].Rows[0]["HouseCode"]));
            Assert.Equal("0301", fixedArea.Tables[0].Rows[0]["HouseCode"]);
            Assert.True(isNoStock);
            Assert.Equal(new object[] { "0101", "P01:1" }, new[] { requests[0]["@LocalHouseCode"], requests[0]["@Products"] });
            Assert.Equal(new object[] { "110105", "P01:1" }, new[] { requests[1]["@AreaId"], requests[1]["@Products"] });
            // GetDeliveryWarehouseByAddSku also sends the added product and its amount, as
            // @OrderProductId and @OrderAmount.
            Assert.Equal(new object[] { "0101", "P01:1", "P02", 3 }, new[] { "@LocalHouseCode", "@Products", "@OrderProductId", "@OrderAmount" }.Select(n => requests[2][n]));
            // GetForOrderBySKUIds sends its first argument as @WarehouseId, not as
            // @LocalHouseCode.
            Assert.Equal(new object[] { "0101", "P01,P02" }, new[] { requests[3]["@WarehouseId"], requests[3]["@Products"] });
            Assert.Equal(new object[] { "110105", "P01:1" }, new[] { requests[4]["@AreaId"], requests[4]["@Products"] });
            // The previous form code goes first, ahead of the area and products.
            Assert.Equal(new object[] { "2026120100001", "110105", "P01:1" }, new[] { "@OldFormCode", "@AreaId", "@Products" }.Select(n => requests[5][n]));
        }
    }
}
