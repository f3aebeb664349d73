/*
 * Checks the Bad voucher data access class against the scripted server. It covers inserts through
 * ProcBadInsert, with and without a unit of work, a broken-return report, and search and export
 * queries whose SQL and parameters are built from the given criteria.
 */
using System;
using System.Linq;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Stock.Voucher
{
    using Selnotec.ERP.DAL.Stock.Voucher;

    public class BadTests : StandInTest
    {
        private const string Insert = "@HouseCode varchar(20), @Maker nvarchar(20), @ByPeople nvarchar(20), @Remarks nvarchar(50), @Reason nvarchar(50), @BurdeMan nvarchar(50), @TypeNo int, @BadID nvarchar(20) output";

        public BadTests(StandInFixture fixture) : base(fixture) { }

        [Fact]
        public void AddsVouchersAlsoInsideAUnitOfWorkAndReportsBrokenReturns()
        {
            // The returned id echoes @TypeNo, so BC0 and BC2 show which call produced which id.
            Server.Procedure("ProcBadInsert", Insert, c => new Answer { Outputs = { ["@BadID"] = "BC" + c["@TypeNo"] } });
            Server.Procedure("ProcReturnBrokenQuery", "@ClothesCode varchar(20), @HouseCode varchar(20), @InStoreTimeBegin datetime, @InStoreTimeEnd datetime, @Index int", c => Data.One("ClothesCode", "P1"));

            var bad = new Bad();
            Assert.Equal("BC0", bad.Add("SZ", "maker", "by", "备注", "破损", "burden", 0));
            string id;
            using (IUnitOfWork uow = Data.UnitOfWork())
            {
                id = bad.AddByUnitWork("SZ", "maker", "by", "备注", "破损", "burden", 2);
                uow.Complete();
            }
            Assert.Equal("BC2", id);
            Assert.Single(bad.ReturnBrokenQuery("P1", "SZ", new DateTime(2026, 12, 1), new DateTime(2026, 12, 2)).Tables[0].Rows);

            Request[] r = Server.Requests.ToArray();
            Assert.Equal(new object[] { "SZ", "maker", "by", "备注", "破损", "burden", 0 }, r[0].Parameters.Take(7).Select(p => p.Value));
            Assert.Equal(new object[] { "SZ", "maker", "by", "备注", "破损", "burden", 2 }, r[1].Parameters.Take(7).Select(p => p.Value));
            // The plain Add carries transaction id 0, while the call made inside the unit of work
            // is recorded as committed.
            Assert.Equal(0L, r[0].TransactionId);
            Assert.Equal(TransactionOutcome.Committed, r[1].Outcome);
            // ReturnBrokenQuery appends @Index 1 after the code, house and time range.
            Assert.Equal(new object[] { "P1", "SZ", new DateTime(2026, 12, 1), new DateTime(2026, 12, 2), 1 }, r[2].Parameters.Select(p => p.Value));
        }

        [Fact]
        public void SearchAndExportFilterByTheGivenCriteria()
        {
            Server.Query("select distinct a.* from Bad a left join BadDetail c", c => Data.One("BadID", "BC1"));
            Server.Query("from BadDetail c left join Bad a", c => Data.One("单号", "BC1"));

            var bad = new Bad();
            DateTime day = new DateTime(2026, 12, 1);
            Assert.Single(bad.Search("", day, day, "by", "SZ", 1, "03", "P1").Tables[0].Rows);
            bad.Search("", day, day, null, null, -1, null, null);
            Assert.Single(bad.Export("BC1", day, day, "by", "SZ", 1, "03", "P1").Rows);

            Request[] r = Server.Requests.ToArray();
            Assert.Contains("IsCancel=0  and ByPeople =@ByPeople and HouseCode = @HouseCode  and TypeNo=1  and BadType=@BadType  and ProductCode=@ProductCode", r[0].Text);
            Assert.Contains(" where  OrderTime between @BeginTime and @EndTime", r[0].Text);
            // The end time becomes one second before the next day, so the whole end day is
            // included; each set criterion adds one parameter in filter order.
            Assert.Equal(new object[] { day, day.AddDays(1).AddSeconds(-1), "by", "SZ", "03", "P1" }, r[0].Parameters.Select(p => p.Value));
            Assert.EndsWith("and IsCancel=0 ", r[1].Text);
            // With null criteria and type -1, only the two time parameters remain.
            Assert.Equal(2, r[1].Parameters.Count);
            Assert.EndsWith(" where a.BadID=@BadID and IsCancel=0", r[2].Text);
            Assert.Equal("BC1", r[2].Parameters.Single().Value);
        }
    }
}
