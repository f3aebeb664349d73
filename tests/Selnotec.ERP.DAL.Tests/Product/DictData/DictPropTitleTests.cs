/*
 * Checks DictPropTitle adding, editing and both listings of property titles against four declared
 * procedures, and the values each call sends.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product.DictData;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product.DictData
{
    public class DictPropTitleTests : StandInTest
    {
        public DictPropTitleTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void APropertyTitleIsAddedEditedAndListed()
        {
            // Insert and update take the same four inputs and no output.
            const string Columns = "@RootCode char(1), @CategoryCode char(1), @ParaNo int, @PropName nvarchar(50)";
            Server.Procedure("ProcDictPropTitleInsert", Columns, call => Answer.Affected(1));
            Server.Procedure("ProcDictPropTitleUpdate", Columns, call => Answer.Affected(1));
            Server.Procedure("ProcDictPropTitleSelectAll", "", call => Answer.Rows(Data.Table("PropName", Data.Row("颜色"), Data.Row("尺码"))));
            Server.Procedure("ProcDictPropTitleSelectByCate", "@RootCode char(1), @CategoryCode char(1)", call => Data.One("PropName", "颜色"));

            DictPropTitle title = new DictPropTitle();
            title.Add("A", "1", 1, "颜色");
            title.Edit("A", "1", 1, "色彩");
            // ListAll takes no arguments and returns all the declared rows.
            Assert.Equal(2, title.ListAll().Tables[0].Rows.Count);
            Assert.Equal("颜色", title.ListByCate("A", "1").Tables[0].Rows[0][0]);

            var requests = Server.Requests.ToArray();
            // @ParaNo is sent as the int 1.
            Assert.Equal(new object[] { "A", "1", 1, "颜色" }, requests[0].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "A", "1", 1, "色彩" }, requests[1].Parameters.Select(p => p.Value));
            // Request 3 is ListByCate, which sends only the root and the category. Request 2, the
            // unfiltered listing, has no parameters and is not checked.
            Assert.Equal(new object[] { "A", "1" }, requests[3].Parameters.Select(p => p.Value));
        }
    }
}
