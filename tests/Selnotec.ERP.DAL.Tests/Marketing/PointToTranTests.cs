/*
 * Checks PointToTran, which reads the latest points campaign, decides whether a user may join,
 * counts the user's joins, records an order's points and changes their state. Declare registers
 * the three reads every join check needs, and Campaign builds one campaign row whose end is offset
 * from CurTime. The second test declares new answers between its steps. Requests pile up across
 * those steps, so each assertion on Server.Requests covers every earlier step as well.
 */
using System;
using System.Data;
using System.Linq;
using Selnotec.ERP.DAL.Marketing;
using Selnotec.ERP.Model.Marketing;
using SqlServerStandIn;
using Xunit;

namespace Selnotec.ERP.DAL.Tests.Marketing
{
    public class PointToTranTests : StandInTest
    {
        public PointToTranTests(StandInFixture fixture) : base(fixture)
        {
        }

        /// <summary>
        /// userCount is the scalar for the Users query that excludes Source 5 and 8, so 0 means
        /// user 1001 is not eligible. joined is the count of that user's records with States=1.
        /// </summary>
        private void Declare(DataTable campaign, int userCount, int joined)
        {
            Server.Query("FROM w_PointsToTran_Info(nolock) ORDER BY id DESC", call => Answer.Rows(campaign));
            Server.Query("SELECT COUNT(1) FROM Users(nolock) WHERE UserId = 1001 AND Source <> 5 AND Source <> 8", call => Answer.Scalar(userCount));
            Server.Query("SELECT count(*) FROM w_PointsToTran_Record(nolock) WHERE UserId=1001 And States=1", call => Answer.Scalar(joined));
        }

        /// <summary>
        /// The start is ten days before CurTime and the end is daysToEnd days after it, so a
        /// negative daysToEnd gives a campaign that has already ended. Number 3 acts as the join
        /// limit here: 2 joins pass and 3 fail.
        /// </summary>
        private static DataTable Campaign(int daysToEnd)
        {
            DateTime now = new DateTime(2026, 12, 1, 12, 0, 0);
            return Data.Table("ID,Points,Number,StartTime,EndTime,CurTime", Data.Row(4, 50, 3, now.AddDays(-10), now.AddDays(daysToEnd), now));
        }

        [Fact]
        public void GivesPointsForAnOrderOfAUserWhoMayStillJoin()
        {
            Declare(Campaign(5), 1, 2);
            Server.Query("insert into w_PointsToTran_Record values(2012345678,1001,50,1,getdate())", call => Answer.Affected(1));
            Server.Query("select isnull(sum(Points),0) from w_PointsToTran_Record(nolock) where States=1 and formcode=2012345678", call => Answer.Scalar(50));
            Server.Query("update w_PointsToTran_Record set States=0 where States=1 and formcode=2012345678", call => Answer.Affected(1));

            PointToTran dal = new PointToTran();
            PointToTranInfo info = dal.GetInstance();
            Assert.Equal(new[] { 4, 50, 3 }, new[] { info.ID, info.Points, info.Number });
            // StartTime comes back as CurTime minus ten days, which shows the row's times are read
            // as stored.
            Assert.Equal(new DateTime(2026, 11, 21, 12, 0, 0), info.StartTime);
            Assert.True(dal.IsValid());
            Assert.True(dal.IsCanJoinPointToTran(1001));
            Assert.Equal(2, dal.GetNumofJoinPointToTran(1001));
            dal.SetPointToTranFormCode(1001, 2012345678L);
            Assert.Equal(50, dal.GetPointsOfJoinPointToTran(2012345678L));
            dal.UpdateJoinPointToTranStates(2012345678L, 0);

            // The campaign table is queried once although GetInstance, IsValid and
            // IsCanJoinPointToTran all use it, so an instance reuses the row it read. The 7
            // requests are 1 campaign read, 2 for the join check, 1 join count, then the insert,
            // the sum and the update.
            Assert.Equal(1, Server.Requests.Count(r => r.Text.Contains("w_PointsToTran_Info")));
            Assert.Equal(7, Server.Requests.Count);
        }

        [Fact]
        public void NoOneJoinsWithoutACurrentCampaignFromAnExcludedSourceOrPastTheLimit()
        {
            // An empty campaign table makes GetInstance return null and refuses the join.
            Declare(Data.Table("ID,Points,Number,StartTime,EndTime,CurTime"), 1, 0);
            Assert.Null(new PointToTran().GetInstance());
            Assert.False(new PointToTran().IsCanJoinPointToTran(1001));

            Declare(Campaign(-1), 1, 0);
            Assert.False(new PointToTran().IsCanJoinPointToTran(1001));
            // Neither the missing nor the ended campaign leads to a Users query, so the campaign
            // checks come before the user check.
            Assert.DoesNotContain(Server.Requests, r => r.Text.Contains("FROM Users"));

            Declare(Campaign(5), 0, 0);
            Assert.False(new PointToTran().IsCanJoinPointToTran(1001));
            // With Number 3, a user with 3 joins is refused.
            Declare(Campaign(5), 1, 3);
            Assert.False(new PointToTran().IsCanJoinPointToTran(1001));
        }
    }
}
