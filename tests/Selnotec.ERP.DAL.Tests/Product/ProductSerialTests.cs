/*
 * Tests ProductSerial through its service interface: adding a serial with its properties,
 * modifying it and its category, reading it and its common info, and copying it with its products
 * and SKUs. Each request's TransactionId and Outcome show whether the writes ran in one
 * transaction that committed or rolled back as a whole. Serial builds a serial with id 88 and one
 * property per given value.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.DAL.Product;
using Selnotec.Services;
using Selnotec.Services.Products;
using Selnotec.Services.Products.DTO;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product
{
    public class ProductSerialTests : StandInTest
    {
        public ProductSerialTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Matches each property row insert, in add and in modify alike.
        /// </summary>
        private const string InsertProperty = "INSERT INTO Product_Serial_Info(ProductSerialCode,PropertyID,PropertyValueID,InputValue)";

        /// <summary>
        /// Property i gets PropertyId 3+i and PropertyValueId 31+i, so two values give the pairs
        /// 3/31 and 4/32, and no values give an empty list.
        /// </summary>
        private static ProductSerialDTO Serial(params string[] values)
        {
            ProductSerialDTO serial = new ProductSerialDTO { SerialId = 88, SerialName = "春装", CategoryId = "12", Recorder = "li", DevelopId = "D01", BrandId = 3 };
            for (int i = 0; i < values.Length; i++)
            {
                serial.Properties.Add(new SerialPropertyDTO { PropertyId = (3 + i).ToString(), PropertyValueId = (31 + i).ToString(), PropertyValue = values[i] });
            }
            return serial;
        }

        [Fact]
        public void ANewSerialIsInsertedWithItsPropertiesInOneUnitAndAnExistingNameIsRefused()
        {
            // The name check counts rows with that name. Only the existing name used below answers
            // 1, and every other name answers 0.
            Server.Query("select count(*) from New_ProductSerial where ProductSerialName=@ProductSerialName", call => Answer.Scalar("旧款".Equals(call["@ProductSerialName"]) ? 1 : 0));
            // The insert hands back the new code 88 through its @ProductSerialCode output.
            Server.Procedure("ProcNew_ProductSerialInsert", "@ProductSerialCode int output, @ProductSerialName nvarchar(50), @CategoryCode int, @Recorder nvarchar(10), @DevelopId varchar(100), @BrandId int",
                call => new Answer { Outputs = { ["@ProductSerialCode"] = 88 } });
            Server.Query(InsertProperty, call => Answer.Affected(1));

            IProductSerialManagementService service = new ProductSerial();
            ProductSerialDTO serial = Serial("红", "纯棉");
            // Id 0 marks the serial as new, and Add fills it from the output.
            serial.SerialId = 0;
            Assert.True(service.Add(serial));
            ProductSerialDTO existing = Serial();
            existing.SerialName = "旧款";
            // An existing name makes Add return false after the check alone: the check is the
            // fifth request and nothing follows it.
            Assert.False(service.Add(existing));

            Assert.Equal(88, serial.SerialId);
            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(5, requests.Length);
            Assert.Equal(new object[] { "春装", "12" }, requests[0].Parameters.Select(p => p.Value));
            // Skip(1) passes over the output code, and the category string goes as the int 12.
            Assert.Equal(new object[] { "春装", 12, "li", "D01", 3 }, requests[1].Parameters.Skip(1).Select(p => p.Value));
            // Each property row carries the new code 88 and the ids as ints, then the value as
            // input text.
            Assert.Equal(new object[] { 88, 3, 31, "红" }, requests[2].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 88, 4, 32, "纯棉" }, requests[3].Parameters.Select(p => p.Value));
            // The insert and both property rows share one nonzero transaction that committed.
            Assert.True(requests.Skip(1).Take(3).All(r => r.TransactionId == requests[1].TransactionId && r.TransactionId != 0 && r.Outcome == TransactionOutcome.Committed));
            Assert.Equal("旧款", requests[4]["@ProductSerialName"]);
        }

        [Fact]
        public void ModifyingRewritesTheSerialAndItsPropertiesTogetherAndAFailedPropertyRollsAllBack()
        {
            Server.Query("UPDATE New_ProductSerial SET", call => Answer.Affected(1));
            // Old property rows are deleted by serial code 88, which is written into the text.
            Server.Query("delete from Product_Serial_Info where ProductSerialCode=88;", call => Answer.Affected(2));
            // The second value of the failing Modify raises foreign key error 547 on its property
            // insert.
            Server.Query(InsertProperty, call => "坏".Equals(call["@InputValue"]) ? Answer.Fail(547, "FOREIGN KEY") : Answer.Affected(1));
            Server.Procedure("ProcProductSerialUpdateCategory", "@serialId int, @categoryCode int", call => Answer.Affected(5));
            Server.Procedure("ProcProductSerialUpdateCategoryExceptProperty", "@serialId int, @categoryCode int", call => Answer.Affected(5));

            IProductSerialManagementService service = new ProductSerial();
            service.Modify(Serial("红"));
            Assert.Throws<SqlException>(() => service.Modify(Serial("红", "坏")));
            service.ModifyCategory(Serial());
            service.ModifyCategoryExceptProperty(Serial());

            Request[] requests = Server.Requests.ToArray();
            // The first Modify sends three requests, the second four, ModifyCategory three and
            // ModifyCategoryExceptProperty one.
            Assert.Equal(11, requests.Length);
            // The update sends the id, the name, the category as an int, the develop id and the
            // brand id, but not the recorder.
            Assert.Equal(new object[] { 88, "春装", 12, "D01", 3 }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { 88, 3, 31, "红" }, requests[2].Parameters.Select(p => p.Value));
            // The first Modify commits its update, delete and one property insert together.
            Assert.True(requests.Take(3).All(r => r.TransactionId == requests[0].TransactionId && r.Outcome == TransactionOutcome.Committed));
            // In the second Modify, the update, the delete, the good insert and the failed insert
            // share one transaction that rolled back, so the good row is undone too.
            Assert.True(requests.Skip(3).Take(4).All(r => r.TransactionId == requests[3].TransactionId && r.Outcome == TransactionOutcome.RolledBack));
            Assert.Equal(new[] { "ProcProductSerialUpdateCategory", "ProcProductSerialUpdateCategoryExceptProperty" }, new[] { requests[9].Text, requests[10].Text });
            Assert.Equal(new object[] { 88, 12 }, requests[9].Parameters.Select(p => p.Value));
            // ModifyCategory's three requests, ending with its procedure, share one committed
            // transaction. ModifyCategoryExceptProperty sends only its procedure, with the same
            // two ints.
            Assert.True(requests.Skip(7).Take(3).All(r => r.TransactionId == requests[7].TransactionId && r.Outcome == TransactionOutcome.Committed));
            Assert.Equal(new object[] { 88, 12 }, requests[10].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void ASerialIsReadWithItsPropertiesListedByCategoryAndItsCommonInfoRead()
        {
            const string Columns = "ProductSerialCode,ProductSerialName,CategoryCode,IsShow,Recorder,RecordTime,DevelopId,BrandId,Brand";
            DateTime recorded = new DateTime(2026, 12, 1);
            // Only code 88 returns a serial row plus its property rows, and any other code gets an
            // empty serial table.
            Server.Query("select psi.*,np.PropertyName from Product_Serial_Info psi", call => "88".Equals(call["@ProductSerialCode"])
                ? Answer.Rows(Data.Table(Columns, Data.Row(88, "春装", 12, true, "li", recorded, "D01", 3, "自有")),
                    Data.Table("ProductSerialCode,PropertyID,PropertyValueID,InputValue,PropertyName", Data.Row(88, 3, 31, "红", "颜色")))
                : Answer.Rows(Data.Table(Columns)));
            // The second listed serial has a null brand id and brand, to show how nulls map.
            Server.Query("WHERE CategoryCode=@CategoryCode", call => Answer.Rows(Data.Table(Columns, Data.Row(88, "春装", 12, true, "li", recorded, "D01", 3, "自有"), Data.Row(89, "夏装", 12, false, "li", recorded, "D02", null, null))));
            Server.Query("select top 1 Unit,VPrice,Price from Product where ProductSerialCode=@ProductSerialCode",
                call => "88".Equals(call["@ProductSerialCode"]) ? Answer.Rows(Data.Table("Unit,VPrice,Price", Data.Row("件", 199m, 99m))) : Answer.Rows(Data.Table("Unit")));

            IProductSerialManagementService service = new ProductSerial();
            ProductSerialDTO serial, missing;
            IList<ProductSerialDTO> visible;
            using (Data.UnitOfWork())
            {
                serial = service.GetById("88");
                visible = service.GetByCategoryId("12", true);
                service.GetByCategoryId("12", false);
                // An unknown id returns null, not an empty DTO.
                missing = service.GetById("99");
            }
            SerialCommonInfoDTO info = service.GetCommonInfo("88");

            // CategoryCode 12 becomes the string 12, and IsShow maps to Visible.
            Assert.Equal(new object[] { 88, "春装", "12", true, "li", recorded, "D01", 3, "自有" },
                new object[] { serial.SerialId, serial.SerialName, serial.CategoryId, serial.Visible, serial.Recorder, serial.RecordTime, serial.DevelopId, serial.BrandId, serial.Brand });
            Assert.Equal("3:颜色:31:红", serial.Properties.Select(p => p.PropertyId + ":" + p.PropertyName + ":" + p.PropertyValueId + ":" + p.PropertyValue).Single());
            Assert.Null(missing);
            // A null brand id becomes 0, and a null brand becomes an empty string.
            Assert.Equal(new object[] { 0, "", false }, new object[] { visible[1].BrandId, visible[1].Brand, visible[1].Visible });
            // VPrice maps to ListPrice and Price to SellPrice, and a serial with no product row
            // gives null.
            Assert.Equal(new object[] { "件", 199m, 99m }, new object[] { info.Unit, info.ListPrice, info.SellPrice });
            Assert.Null(service.GetCommonInfo("99"));
            Request[] requests = Server.Requests.ToArray();
            // The visible-only listing adds an isshow filter to its text, and the full listing has
            // none.
            Assert.Contains("and isshow=1", requests[1].Text);
            Assert.DoesNotContain("isshow", requests[2].Text);
            Assert.Equal("12", requests[1]["@CategoryCode"]);
        }

        [Fact]
        public void SyncCopiesTheSerialItsProductsAndSkusToBelvenixWithoutCategoryAndNothingWhenMissing()
        {
            // For code 88 the read returns three result sets: the serial, its products and its
            // SKUs. For other codes all three come back empty.
            Server.Query("select * from New_ProductSerial where ProductSerialCode=@ProductSerialCode;", call => "88".Equals(call["@ProductSerialCode"])
                ? Answer.Rows(Data.Table("ProductSerialCode,ProductSerialName,CategoryCode", Data.Row(88, "春装", 12)),
                    Data.Table("ProductCode,ProductSerialCode,CategoryCode", Data.Row("1000001", 88, 12)),
                    Data.Table("ClothesCode,ProductCode,CategoryCode", Data.Row("10000011", "1000001", 12)))
                : Answer.Rows(Data.Table("ProductSerialCode"), Data.Table("ProductCode"), Data.Table("ClothesCode")));
            Server.Query("INSERT INTO New_ProductSerial VALUES(", call => Answer.Affected(3));

            IProductSerialManagementService service = new ProductSerial();
            service.SyncToBelvenix("88");
            // An unknown code stops after the read, so there are three requests in all.
            service.SyncToBelvenix("99");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(3, requests.Length);
            // The single copy batch carries a where clause on each copied key, with the serial
            // code unquoted and the product and SKU codes quoted.
            Assert.Contains("where ProductSerialCode=88)", requests[1].Text);
            // Values are inlined as literals, with strings given an N prefix, and the category
            // column is written as 0 instead of 12.
            Assert.Contains("INSERT INTO New_ProductSerial VALUES(88,N'春装',0);", requests[1].Text);
            Assert.Contains("where ProductCode='1000001')", requests[1].Text);
            Assert.Contains("INSERT INTO Product VALUES(N'1000001',88,0);", requests[1].Text);
            Assert.Contains("where ClothesCode='10000011')", requests[1].Text);
            Assert.Contains("INSERT INTO Clothes VALUES(N'10000011',N'1000001',0);", requests[1].Text);
            Assert.Equal("99", requests[2]["@ProductSerialCode"]);
        }
    }
}
