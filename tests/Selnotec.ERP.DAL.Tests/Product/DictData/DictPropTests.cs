/*
 * Drives DictProp through add, edit, a read by parameter number, a list of all parameters and a
 * name lookup for six codes. The lookup procedure echoes each @CodeN input into the matching
 * @NameN output with a prefix. This shows that SelectProductPropName sends codes and reads names
 * by the same position.
 */
using System.Linq;
using Selnotec.ERP.DAL.Product.DictData;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Product.DictData
{
    public class DictPropTests : StandInTest
    {
        public DictPropTests(StandInFixture fixture) : base(fixture)
        {
        }

        [Fact]
        public void APropertyIsAddedEditedReadAndItsNamesComeBackFromTheSixOutputs()
        {
            // These are the leading parameters shared by insert and update, and the insert adds an
            // @Added output after them.
            const string Columns = "@RootCode char(1), @CategoryCode char(1), @ParaNo int, @PropCode varchar(10), @PropName nvarchar(50)";
            Server.Procedure("ProcDictPropInsert", Columns + ", @Added bit output", call => new Answer { Outputs = { ["@Added"] = true } });
            Server.Procedure("ProcDictPropUpdate", Columns, call => Answer.Affected(1));
            Server.Procedure("ProcDictPropSelect", "@RootCode char(1), @CategoryCode char(1), @ParaNo int", call => Data.One("PropName", "红"));
            Server.Procedure("ProcDictPropSelectAllPara", "@RootCode char(1), @CategoryCode char(1)", call => Answer.Rows(Data.Table("ParaNo", Data.Row(1), Data.Row(2))));
            Server.Procedure("ProcDictPropSelectName", "@RootCode char(1), @CategoryCode char(1), @Code1 varchar(10), @Code2 varchar(10), @Code3 varchar(10), @Code4 varchar(10), @Code5 varchar(10), @Code6 varchar(10), "
                + "@Name1 nvarchar(50) output, @Name2 nvarchar(50) output, @Name3 nvarchar(50) output, @Name4 nvarchar(50) output, @Name5 nvarchar(50) output, @Name6 nvarchar(50) output",
                call =>
                {
                    Answer answer = new Answer();
                    // Fills @Name1 to @Name6 from @Code1 to @Code6, so code a becomes the prefix
                    // followed by a.
                    for (int i = 1; i <= 6; i++)
                    {
                        answer.Outputs["@Name" + i] = "名" + call["@Code" + i];
                    }
                    return answer;
                });

            DictProp prop = new DictProp();
            // Add returns the @Added output.
            Assert.True(prop.Add("A", "1", 1, "01", "红"));
            prop.Edit("A", "1", 1, "01", "大红");
            Assert.Equal("红", prop.GetPropByParaNo("A", "1", 1).Tables[0].Rows[0][0]);
            Assert.Equal(2, prop.GetPropAllPara("A", "1").Tables[0].Rows.Count);
            // Six codes are passed, one per @CodeN parameter.
            string[] names = prop.SelectProductPropName("A", "1", new[] { "a", "b", "c", "d", "e", "f" });

            Assert.Equal(new[] { "名a", "名b", "名c", "名d", "名e", "名f" }, names);
            var requests = Server.Requests.ToArray();
            // Take(5) skips @Added, and @ParaNo is sent as the int 1.
            Assert.Equal(new object[] { "A", "1", 1, "01", "红" }, requests[0].Parameters.Take(5).Select(p => p.Value));
            Assert.Equal("大红", requests[1]["@PropName"]);
            // The read sends only the root, the category and the parameter number.
            Assert.Equal(new object[] { "A", "1", 1 }, requests[2].Parameters.Select(p => p.Value));
            Assert.Equal(new object[] { "A", "1" }, requests[3].Parameters.Select(p => p.Value));
            // The root, the category and the six codes come first, and the six name outputs
            // follow.
            Assert.Equal(new object[] { "A", "1", "a", "b", "c", "d", "e", "f" }, requests[4].Parameters.Take(8).Select(p => p.Value));
        }
    }
}
