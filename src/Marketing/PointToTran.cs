/*
 * Reads the newest bonus-points campaign and tracks which orders earned points under it.
 * GetInstance loads the latest w_PointsToTran_Info row once per object, caches it in PTI and
 * judges validity by the database clock. IsValid and IsCanJoinPointToTran build on that cache, and
 * the latter also checks the user's source and how many active records they hold against the
 * campaign's Number. SetPointToTranFormCode writes a record carrying the campaign's Points, and
 * the other methods count, sum or restate records in state 1.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;
using Common.Logging;
using Selnotec.ERP.Model.Marketing;

namespace Selnotec.ERP.DAL.Marketing
{
    public class PointToTran:DalBase
    {
        /// <summary>
        /// Once filled, later calls on this instance reuse the cached campaign without querying, so
        /// a change in the table is seen only by a new instance.
        /// </summary>
        private PointToTranInfo PTI = null;
        private readonly ILog logger = LogManager.GetLogger(typeof(PointToTran));

        /// <summary>
        /// 赠送积分活动配置
        /// </summary>
        /// <returns></returns>
        public PointToTranInfo GetInstance()
        {
            if (PTI == null)
            {
                PTI = new PointToTranInfo();
                // CurTime comes from the database's GETDATE, so validity is judged by the server
                // clock, not the application host's.
                string connStr = "SELECT TOP 1 *,getdate() CurTime FROM w_PointsToTran_Info(nolock) ORDER BY id DESC ";
                DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, connStr);
                if (ds.Tables[0].Rows.Count > 0)
                {
                    // Each column is parsed only when its text is not blank, so a NULL in the row
                    // leaves that property at its default.
                    if (ds.Tables[0].Rows[0]["ID"].ToString() != "")
                    {
                        PTI.ID = int.Parse(ds.Tables[0].Rows[0]["ID"].ToString());
                    }
                    if (ds.Tables[0].Rows[0]["Points"].ToString() != "")
                    {
                        PTI.Points = int.Parse(ds.Tables[0].Rows[0]["Points"].ToString());
                    }
                    if (ds.Tables[0].Rows[0]["Number"].ToString() != "")
                    {
                        PTI.Number = int.Parse(ds.Tables[0].Rows[0]["Number"].ToString());
                    }
                    if (ds.Tables[0].Rows[0]["StartTime"].ToString() != "")
                    {
                        PTI.StartTime = DateTime.Parse(ds.Tables[0].Rows[0]["StartTime"].ToString());
                    }
                    if (ds.Tables[0].Rows[0]["EndTime"].ToString() != "")
                    {
                        PTI.EndTime = DateTime.Parse(ds.Tables[0].Rows[0]["EndTime"].ToString());
                    }
                    PTI.IsValid = false;
                    if (ds.Tables[0].Rows[0]["CurTime"].ToString() != "")
                    {
                        DateTime curdate = DateTime.Parse(ds.Tables[0].Rows[0]["CurTime"].ToString());
                        // The window is strict on both ends: with StartTime 10:00 and EndTime
                        // 12:00, a CurTime of exactly 10:00 is not valid, but 11:00 is.
                        if (PTI.StartTime < curdate && PTI.EndTime > curdate)
                            PTI.IsValid = true;
                    }
                    return PTI;
                }
                else
                    return null;
            }
            else
                return PTI;
        }

        /// <summary>
        /// 获取关联订单数量
        /// </summary>
        /// <param name="UserId"></param>
        /// <returns></returns>
        public int GetNumofJoinPointToTran(int UserId)
        {
            // Counts only records in state 1, the state that SetPointToTranFormCode writes.
            string connStr = string.Format("SELECT count(*) FROM w_PointsToTran_Record(nolock) WHERE UserId={0} And States=1", UserId);
            object _ReObj = SqlHelper.ExecuteScalar(connString, CommandType.Text, connStr);
            int num = 0;
            if (_ReObj != null)
                int.TryParse(_ReObj.ToString(), out num);
            return num;
        }

        public int GetPointsOfJoinPointToTran(long orderId)
        {
            // ISNULL makes the result 0 rather than NULL when the order has no active records.
            string connStr = string.Format("select isnull(sum(Points),0) from w_PointsToTran_Record(nolock) where States=1 and formcode={0}", orderId);
            object _ReObj = SqlHelper.ExecuteScalar(connString, CommandType.Text, connStr);
            return _ReObj == null ? 0 : Convert.ToInt32(_ReObj);
        }

        public void UpdateJoinPointToTranStates(long orderId, int states)
        {
            // Only records still in state 1 are changed, so a repeat call leaves records that were
            // already moved to another state untouched.
            string connStr = string.Format("update w_PointsToTran_Record set States={1} where States=1 and formcode={0}", orderId, states);
            SqlHelper.ExecuteScalar(connString, CommandType.Text, connStr);
        }


        /// <summary>
        /// 是否在赠送积分活动时间
        /// </summary>
        /// <returns></returns>
        public bool IsValid()
        {
            PointToTranInfo pInfo = GetInstance();
            // When no campaign row exists, the user is treated as outside the campaign window.
            if (pInfo == null)
                return false;
            return pInfo.IsValid;
        }

        /// <summary>
        /// 是否可以获取积分
        /// </summary>
        /// <returns></returns>
        public bool IsCanJoinPointToTran(int UserId)
        {
            if (!IsValid())
                return false;
            else
            {
                SPNAME = string.Format("SELECT COUNT(1) FROM Users(nolock) WHERE UserId = {0} AND Source <> 5 AND Source <> 8  ", UserId);

                object _ReObj = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, SPNAME);
                // A count of 0 means the user is missing or has source 5 or 8. Otherwise the user
                // may join only while their active records are below the campaign's Number; for
                // example, Number 3 allows 0, 1 or 2 records.
                if (Convert.ToInt32(_ReObj) == 0)
                    return false;
                else if (!(GetNumofJoinPointToTran(UserId) < GetInstance().Number))
                    return false;
                else
                    return true;
            }
        }

        public void SetPointToTranFormCode(int UserId, long FormCode)
        {
            // The values go in as form code, user ID, campaign points, state 1, then the current
            // server time.
            SPNAME = string.Format("insert into w_PointsToTran_Record values({0},{1},{2},1,getdate())", FormCode, UserId, GetInstance().Points);
            try
            {
                SqlHelper.ExecuteNonQuery(connString, CommandType.Text, SPNAME);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("用户{0}订单{1}写入w_PointsToTran_Record表失败", UserId, FormCode), ex);
            }
        } 
    }
}
