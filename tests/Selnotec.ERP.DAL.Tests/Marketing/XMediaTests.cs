/*
 * Checks XMedia listings and URL updates. The three listing procedures share one scripted table,
 * and the requests are compared in call order to tie each method to its procedure. GetXMediaURL
 * with an id uses ProcXMediaURLSelectByAutoID and without one uses ProcXMediaURLSelect. UpdateURL
 * uses a parameterized update statement.
 */
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Marketing;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Marketing
{
    public class XMediaTests : StandInTest
    {
        public XMediaTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void ListsMediaAndItsUrlsAndUpdatesThem()
        {
            DataTable urls = Data.Table("AutoID,URL,Name,Title", Data.Row("A1", "http://x/1", "首页", "标题"));
            // An empty parameter list means these procedures are called without arguments.
            foreach (string name in new[] { "ProcXMediaSelectUnExpire", "ProcXMediaSelectAll", "ProcXMediaURLSelect" })
            {
                Server.Procedure(name, "", call => Answer.Rows(urls));
            }
            Server.Procedure("ProcXMediaURLUpdate", "", call => Answer.Affected(3));
            Server.Procedure("ProcXMediaURLSelectByAutoID", "@AutoID varchar(100)", call => Answer.Rows(urls));
            Server.Query("update XMediaURL set URL=@URL,Name=@Name,Title=@Title where AutoID=@AutoID", call => Answer.Affected(1));

            XMedia dal = new XMedia();
            Assert.Equal("A1", dal.SelectUnExpire().Tables[0].Rows[0]["AutoID"]);
            Assert.Single(dal.GetAll().Tables[0].Rows);
            dal.UpdateXMediaURL();
            Assert.Equal("http://x/1", dal.GetXMediaURL("A1").Tables[0].Rows[0]["URL"]);
            Assert.Equal("标题", dal.GetXMediaURL().Tables[0].Rows[0]["Title"]);
            dal.UpdateURL("A1", "http://x/2", "新", "新标题");

            Request[] requests = Server.Requests.ToArray();
            // GetXMediaURL("A1") comes before the parameterless overload, so the by-id procedure
            // is fourth and the plain select is fifth.
            Assert.Equal(new[] { "ProcXMediaSelectUnExpire", "ProcXMediaSelectAll", "ProcXMediaURLUpdate", "ProcXMediaURLSelectByAutoID", "ProcXMediaURLSelect" }, requests.Take(5).Select(r => r.Text));
            Assert.Equal("A1", requests[3]["@AutoID"]);
            // requests[5] is UpdateURL. Its arguments map in order to @AutoID, @URL, @Name and
            // @Title.
            Assert.Equal(new object[] { "A1", "http://x/2", "新", "新标题" }, new[] { "@AutoID", "@URL", "@Name", "@Title" }.Select(n => requests[5][n]));
        }
    }
}
