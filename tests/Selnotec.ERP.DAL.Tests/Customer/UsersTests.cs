/*
 * Covers the users data access class. It registers, edits and reads users, and checks names,
 * logins, passwords and security questions. It also answers a range of questions about a user,
 * mostly through stored procedures and partly through plain queries. Each test registers every
 * answer it needs, makes its calls in a fixed order and reads the recorded requests by that
 * position, so adding or moving a call shifts the indices the asserts use. The last test fixes
 * what the class returns when the database gives no rows or a zero.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.DAL.Customer;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Customer
{
    public class UsersTests : StandInTest
    {
        public UsersTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// Contact, Place and Messages are shared pieces of the insert and update signatures.
        /// Paging is the signature of the user paging procedure that two tests use.
        /// </summary>
        private const string Contact = "@TrueName nvarchar(50), @Email varchar(100), @Phone varchar(50), @Mobile varchar(50), @Address nvarchar(200), @Postalcode varchar(10)";
        private const string Place = "@EduLevel varchar(10), @Vocation varchar(10), @Province nvarchar(50), @City nvarchar(50), @Area nvarchar(50)";
        private const string Messages = "@SendOrderMsg int, @SendPromotionMsg int, @SendOrderEmail int, @SendPromotionEmail int";
        private const string Paging = "@Condition nvarchar(2000), @PageSize int, @PageNo int, @Records int output, @Pages int output";

        /// <summary>
        /// Reads the first row of a reader returned by the class and checks one column. The using
        /// block disposes the reader whether or not the asserts pass.
        /// </summary>
        private static void AssertRead(SqlDataReader reader, string column, object expected)
        {
            using (reader)
            {
                Assert.True(reader.Read());
                Assert.Equal(expected, reader[column]);
            }
        }

        [Fact]
        public void RegistersEditsBindsAndViewsUsers()
        {
            // The new user id, 1001, comes back through the @UserID output, and Add is expected to
            // return it.
            Server.Procedure("ProcUsersInsertAndReturnID_E3", "@UserName varchar(50), @UserPwd varchar(50), " + Contact + ", @Question nvarchar(100), @Answer nvarchar(100), @LastIP varchar(50), @Source tinyint, @UserType int, "
                + Place + ", @SourceID varchar(50), @Sex int, " + Messages + ", @SiteType int, @WebSourceUserName varchar(50), @UserID int output", call => new Answer { Outputs = { ["@UserID"] = 1001 } });
            Server.Procedure("ProcUsersUpdate_E1", "@UserID int, " + Contact + ", " + Place + ", " + Messages, call => Answer.Affected(1));
            Server.Procedure("ProcUsersAddCStoUser", "@UserID int, @CSID varchar(50), @CSName varchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcUsersView_E1", "@UserID int", call => Data.One("UserName", "zhang"));
            Server.Procedure("ProcUsersViewByName_E1", "@UserName varchar(50)", call => Data.One("UserID", 1001));
            Server.Procedure("ProcUsersSelectByOrderForm", "@FormCode bigint", call => Data.One("UserID", 1001));
            Server.Procedure("ProcUsersSelectAll", "", call => Answer.Rows(Data.Table("UserName", Data.Row("zhang"), Data.Row("li"))));

            Users dal = new Users();
            // The source argument 6 must reach the tinyint @Source as a byte, which is why the
            // assert below compares it with (byte)6.
            Assert.Equal(1001, dal.Add("zhang", "pw", "张三", "z@x.com", "010", "138", "北京", "100000", "问", "答", "10.0.0.1", 6, 1, "3", "2", "北京", "北京", "朝阳区", "s1", 1, 1, 0, 1, 0, 2, "web1"));
            dal.Edit(1001, "张三丰", "z@x.com", "010", "139", "北京", "100000", "3", "2", "北京", "北京", "海淀区", 0, 1, 0, 1);
            // The customer service id and name come first and the user id last, yet they are
            // expected to reach @UserID, @CSID and @CSName as asserted.
            dal.AddCStoUser("cs9", "csname", 1001);
            AssertRead(dal.View(1001), "UserName", "zhang");
            // View is overloaded. An int looks a user up by id and a string looks one up by name,
            // each through its own procedure.
            AssertRead(dal.View("zhang"), "UserID", 1001);
            AssertRead(dal.ViewByOrder(2012345678L), "UserID", 1001);
            AssertRead(dal.ListAll(), "UserName", "zhang");

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "zhang", "张三", "10.0.0.1", (byte)6, "朝阳区", 1, 2, "web1" }, new[] { "@UserName", "@TrueName", "@LastIP", "@Source", "@Area", "@Sex", "@SiteType", "@WebSourceUserName" }.Select(n => requests[0][n]));
            Assert.Equal(new object[] { 1001, "张三丰", "139", "海淀区", 0, 1 }, new[] { "@UserID", "@TrueName", "@Mobile", "@Area", "@SendOrderMsg", "@SendPromotionEmail" }.Select(n => requests[1][n]));
            Assert.Equal(new object[] { 1001, "cs9", "csname" }, new[] { "@UserID", "@CSID", "@CSName" }.Select(n => requests[2][n]));
            // Requests 3 to 5 are the three single-row views, each checked for its one key
            // parameter.
            Assert.Equal(new object[] { 1001, "zhang", 2012345678L }, new[] { "@UserID", "@UserName", "@FormCode" }.Select((n, i) => requests[3 + i][n]));
            Assert.Equal("ProcUsersSelectAll", requests[6].Text);
        }

        [Fact]
        public void ChecksNamesLoginsPasswordsAndQuestions()
        {
            Server.Procedure("ProcUserschackName", "@UserName varchar(50), @Exists bit output", call => new Answer { Outputs = { ["@Exists"] = true } });
            Server.Procedure("ProcUsersLogin", "@UserName varchar(50), @UserPwd varchar(50), @LastIP varchar(50), @UserID int output", call => new Answer { Outputs = { ["@UserID"] = 1001 } });
            Server.Procedure("ProcUserChangePwd", "@UserName varchar(50), @Answer nvarchar(100)", call => Answer.Affected(1));
            Server.Procedure("ProcUserModifyPwd", "@UserID int, @OldPwd varchar(50), @NewPwd varchar(50), @Result int output", call => new Answer { Outputs = { ["@Result"] = 1 } });
            Server.Procedure("ProcUserModifyQuestion", "@UserID int, @UserPwd varchar(50), @Answer nvarchar(100), @Question nvarchar(100), @Result int output", call => new Answer { Outputs = { ["@Result"] = 0 } });
            // The answer decides the outcome: "对" gives 1001 and anything else gives -1.
            // AnswerQuestion is expected to report these as true and false.
            Server.Procedure("ProcUserAnswerQuestion", "@UserName varchar(50), @Answer nvarchar(100), @Result int output", call => new Answer { Outputs = { ["@Result"] = "对".Equals(call["@Answer"]) ? 1001 : -1 } });
            Server.Procedure("ProcUserRebuildPwd", "@UserID int, @NewPwd varchar(50)", call => Answer.Affected(1));
            Server.Procedure("ProcUserGetEmailByUserName", "@UserID int, @UserName varchar(50), @Email varchar(100) output", call => new Answer { Outputs = { ["@Email"] = "z@x.com" } });
            Server.Procedure("ProcUserGetEmailByUserID", "@UserID int, @Email varchar(100) output", call => new Answer { Outputs = { ["@Email"] = "y@x.com" } });
            Server.Procedure("ProcUserGetQuestionByUserName", "@UserName varchar(50), @Question nvarchar(100) output", call => new Answer { Outputs = { ["@Question"] = "小学?" } });

            Users dal = new Users();
            // chackName returns the @Exists output as a bool.
            Assert.True(dal.chackName("zhang"));
            Assert.Equal(1001, dal.Login("zhang", "pw", "10.0.0.1"));
            dal.ChangePwd("zhang", "对");
            // ModifyPwd reads @Result 1 as true. ModifyQuestion reads @Result 0 as false.
            Assert.True(dal.ModifyPwd(1001, "pw", "pw2"));
            Assert.False(dal.ModifyQuestion(1001, "pw2", "答", "问"));
            Assert.True(dal.AnswerQuestion("zhang", "对"));
            Assert.False(dal.AnswerQuestion("zhang", "错"));
            dal.RebuildPwd(1001, "pw3");
            Assert.Equal("z@x.com", dal.GetEmailByUserName(1001, "zhang"));
            Assert.Equal("y@x.com", dal.GetEmailByUserID(1001));
            Assert.Equal("小学?", dal.GetQuestionByUserName("zhang"));

            Request[] requests = Server.Requests.ToArray();
            // Request 0 is the name check, so the login is request 1. The two AnswerQuestion calls
            // take 5 and 6, which puts RebuildPwd at 7.
            Assert.Equal(new object[] { "zhang", "pw", "10.0.0.1" }, new[] { "@UserName", "@UserPwd", "@LastIP" }.Select(n => requests[1][n]));
            Assert.Equal("对", requests[2]["@Answer"]);
            Assert.Equal(new object[] { 1001, "pw", "pw2" }, new[] { "@UserID", "@OldPwd", "@NewPwd" }.Select(n => requests[3][n]));
            Assert.Equal(new object[] { "pw2", "答", "问" }, new[] { "@UserPwd", "@Answer", "@Question" }.Select(n => requests[4][n]));
            Assert.Equal("pw3", requests[7]["@NewPwd"]);
            // GetEmailByUserName sends both the user id and the name.
            Assert.Equal(new object[] { 1001, "zhang" }, new[] { "@UserID", "@UserName" }.Select(n => requests[8][n]));
        }

        [Fact]
        public void AnswersQuestionsAboutAUser()
        {
            Server.Query("select UserID from Users where Email like '%x.com'", call => Data.One("UserID", 1001));
            // The paging procedure reports 41 records in 3 pages through its outputs.
            Server.Procedure("ProcUserFormPagingByCondition", Paging, call => new Answer { Tables = { Data.Table("UserID", Data.Row(1001)) }, Outputs = { ["@Records"] = 41, ["@Pages"] = 3 } });
            Server.Procedure("ProcOrderFormIsFirstShopEx", "@UserID int, @FormCode bigint, @IsFirst bit output", call => new Answer { Outputs = { ["@IsFirst"] = true } });
            // A scalar of 1 means the user name is taken. No result at all means the email is
            // free.
            Server.Query("select 1 from Users Where UserName=@UserName", call => Answer.Scalar(1));
            Server.Query("select 1 from Users where Email=@Email", call => Answer.Empty);
            Server.Procedure("ProcUsersSelectByPhone", "@fromPhone varchar(50)", call => Data.One("UserID", 1001));
            Server.Procedure("ProcCNCVIPCardActive", "@CardID varchar(50), @UserID int, @CSNo varchar(50), @CardSum int output", call => new Answer { Outputs = { ["@CardSum"] = 200 } });
            // Whether a user is old is read with the user id written into the query text.
            Server.Query("select IsOld from Users where UserID=1001", call => Answer.Scalar(true));
            Server.Procedure("ProcSPOldUserBuyTrousers", "@UserID int, @CanBuy bit output", call => new Answer { Outputs = { ["@CanBuy"] = false } });
            Server.Query("update users set", call => Answer.Affected(1));
            Server.Procedure("ProcSP_Card_ExpGetValidByUserID", "@UserID int", call => Data.One("CardID", "C01"));
            Server.Query("LEFT JOIN dbo.UserLevel b ON a.LevelID=b.LevelID WHERE a.UserID=@UserID", call => Data.One("LevelName", "金卡"));
            Server.Query("Select * From UserLevel Where LevelId=@LevelId", call => Answer.Rows(Data.Table("LevelId,PointRate", Data.Row("2", 1.5m))));
            Server.Query("WHERE u.Source <> 5 AND u.Source <> 8 AND u.IsOld = 1", call => Answer.Scalar(1));

            Users dal = new Users();
            // Query sends the given SQL text and returns its rows as a data set.
            Assert.Equal(1001, dal.Query("select UserID from Users where Email like '%x.com'").Tables[0].Rows[0]["UserID"]);
            // The condition, page size and page number go out as @Condition, @PageSize and
            // @PageNo. Records and pages come from the outputs.
            Assert.Equal(1001, dal.PagingByCondition("Sex=1", 20, 2, out int records, out int pages).Tables[0].Rows[0]["UserID"]);
            Assert.Equal(new[] { 41, 3 }, new[] { records, pages });
            Assert.True(dal.IsFirstShop(1001, 2012345678L));
            Assert.True(dal.IsUsedUserName("zhang"));
            Assert.False(dal.IsUsedEmail("n@x.com"));
            Assert.Single(dal.SelectByPhone("138").Tables[0].Rows);
            // ActiveToVIP returns the @CardSum output.
            Assert.Equal(200, dal.ActiveToVIP("C01", 1001, "cs9"));
            Assert.True(dal.IsOldUser(1001));
            Assert.False(dal.CanBuyOldUserTrousers(1001));
            // Type 0 sets IsBlacklist and BlackReason, and type 1 sets IsReturnBlack and
            // ReturnBlackReason. The flag is written as 1 or 0 and the user id as a literal in the
            // text, while the reason stays a parameter, as requests 9 and 10 show.
            Assert.Equal(1, dal.UpdateBlacklist(0, 1001, true, "恶意拒收"));
            dal.UpdateBlacklist(1, 1001, false, "");
            Assert.Equal("C01", dal.GetValidCardsByUserID(1001).Tables[0].Rows[0]["CardID"]);
            Assert.Equal("金卡", dal.GetUserLevelName(1001));
            // The rate is read from the PointRate column of the level's row.
            Assert.Equal(1.5m, dal.GetPointRateByLevelId("2"));
            // A scalar of 1 from the member area query counts as entitled. The user id is appended
            // as a literal at the end of that query.
            Assert.True(dal.EntitledEnjoyMemberAreaAdvantages(1001));

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { "Sex=1", 20, 2 }, new[] { "@Condition", "@PageSize", "@PageNo" }.Select(n => requests[1][n]));
            Assert.Equal(2012345678L, requests[2]["@FormCode"]);
            // Requests 3 to 5 are the name check, the email check and the phone lookup.
            Assert.Equal(new object[] { "zhang", "n@x.com", "138" }, new[] { "@UserName", "@Email", "@fromPhone" }.Select((n, i) => requests[3 + i][n]));
            Assert.Equal(new object[] { "C01", 1001, "cs9" }, new[] { "@CardID", "@UserID", "@CSNo" }.Select(n => requests[6][n]));
            Assert.Equal("update users set IsBlacklist=1 , BlackReason=@Reason where UserID=1001 ", requests[9].Text);
            Assert.Equal("恶意拒收", requests[9]["@Reason"]);
            Assert.Equal("update users set IsReturnBlack=0 , ReturnBlackReason=@Reason where UserID=1001 ", requests[10].Text);
            // Request 11 is the valid card list, so the level name and rate lookups are 12 and 13,
            // and the member area query is 14.
            Assert.Equal(new object[] { 1001, "2" }, new[] { "@UserID", "@LevelId" }.Select((n, i) => requests[12 + i][n]));
            Assert.EndsWith("AND u.UserId = 1001", requests[14].Text);
        }

        [Fact]
        public void ListsProtectivePricesAndSources()
        {
            Server.Procedure("ProcProtectivePriceList", "@UserID int, @Status int, @indexPage int, @PageSize int, @Recount int output", call => new Answer { Tables = { Data.Table("ProtectivePriceID", Data.Row(8)) }, Outputs = { ["@Recount"] = 21 } });
            Server.Procedure("ProcProtectivePriceLogGetByID", "@ProtectivePriceID int", call => Data.One("Remark", "已退差价"));
            Server.Procedure("ProcUsersSourceTypeGetByUserid", "@userID int", call => Data.One("SourceType", 3));

            Users dal = new Users();
            // The arguments map in order to @UserID, @Status, @indexPage and @PageSize, and the
            // out value comes from @Recount.
            Assert.Equal(8, dal.GetProtectivePrice(1001, 1, 2, 10, out int records).Tables[0].Rows[0]["ProtectivePriceID"]);
            Assert.Equal(21, records);
            // GetProtectivePriceLog returns a DataTable rather than a DataSet.
            Assert.Equal("已退差价", dal.GetProtectivePriceLog(8).Rows[0]["Remark"]);
            AssertRead(dal.GetUserSourceType(1001), "SourceType", 3);

            Request[] requests = Server.Requests.ToArray();
            Assert.Equal(new object[] { 1001, 1, 2, 10 }, new[] { "@UserID", "@Status", "@indexPage", "@PageSize" }.Select(n => requests[0][n]));
            Assert.Equal(8, requests[1]["@ProtectivePriceID"]);
            // The source type procedure spells its parameter @userID in lower case.
            Assert.Equal(1001, requests[2]["@userID"]);
        }

        [Fact]
        public void MissingAnswersGiveZeroFalseEmptyAndTheDefaultRate()
        {
            // The paging answer has no output values, so both totals must fall back to 0.
            Server.Procedure("ProcUserFormPagingByCondition", Paging, call => Answer.Rows(Data.Table("UserID")));
            Server.Query("LEFT JOIN dbo.UserLevel b ON a.LevelID=b.LevelID WHERE a.UserID=@UserID", call => Answer.Rows(Data.Table("LevelName")));
            Server.Query("Select * From UserLevel Where LevelId=@LevelId", call => Answer.Rows(Data.Table("PointRate")));
            Server.Query("WHERE u.Source <> 5 AND u.Source <> 8 AND u.IsOld = 1", call => Answer.Scalar(0));

            Users dal = new Users();
            dal.PagingByCondition("", 20, 1, out int records, out int pages);
            Assert.Equal(new[] { 0, 0 }, new[] { records, pages });
            // An empty level table gives an empty name.
            Assert.Equal("", dal.GetUserLevelName(9));
            // A level with no PointRate row gives a rate of 1, not 0.
            Assert.Equal(1m, dal.GetPointRateByLevelId("9"));
            // A scalar of 0 from the member area query means the user is not entitled.
            Assert.False(dal.EntitledEnjoyMemberAreaAdvantages(9));
        }
    }
}
