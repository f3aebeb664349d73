/*
 * Calls stored procedures and a few inline queries for orders keyed by form code and for express
 * companies keyed by ID. These cover inserting express records, reading per-company string and
 * decimal results over a time range, plain and paged status queries, status and acceptance-type
 * changes, dispatch numbers, and status logs. Most methods get the procedure's parameter array
 * from SqlHelperParameterCache, fill it by position, execute, and then read output slots or return
 * the DataSet. The range reports run on readOnlyConnString, while writes and most lookups use
 * connString.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Selnotec.ERP.Model.ThirdExpress;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;
using Selnotec.ERP.DAL.Order;

namespace Selnotec.ERP.DAL.ThirdExpress
{
    public class OrderExpress : DalBase
    {
        /// <summary>
        /// Twenty inputs fill slots 0 to 19 in the procedure's declared order, ending with the
        /// operator and IP, and slot 20 is the output success flag.
        /// </summary>
        public bool Insert(OrderExpressInfo info, string oper,string ip)
        {
            sql = "ProcOrderExpressInsertEx";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parm[0].Value = info.FormCode;
            parm[1].Value = info.ExpressCode;
            parm[2].Value = info.RealWeight;
            parm[3].Value = info.VolumeWeight;
            parm[4].Value = info.GoalStation;
            parm[5].Value = info.SignMan;
            parm[6].Value = info.ExpressMan;
            parm[7].Value = info.ExpressPhone;
            parm[8].Value = info.ExpressRemark;
            parm[9].Value = info.GuestRemark;
            parm[10].Value = info.RemarkTime;
            parm[11].Value = info.DealResult;
            parm[12].Value = info.OtherRemark;
            parm[13].Value = info.IsExcept;
            parm[14].Value = info.Compensate;
            parm[15].Value = info.IsReturn;
            parm[16].Value = info.Status;
            parm[17].Value = info.DeliverCompleteTime;
            parm[18].Value = oper;
            parm[19].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parm);
            return Convert.ToBoolean(parm[20].Value);
        }

        public string GetDeliver(DateTime begin, DateTime end,int expressID)
        {
            sql = "ProcThirdExpressDeliver";
            // Discovery and execution both use the read-only connection.
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            arParms[0].Value = begin;
            arParms[1].Value = end;
            arParms[2].Value = expressID;

            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
            // Slot 3 is an output string returned as it is; a NULL output becomes an empty string.
            return arParms[3].Value.ToString();
        }

        /// <summary>
        /// Has the same shape as GetDeliver: the range and company go in slots 0 to 2, and the
        /// string output comes from slot 3.
        /// </summary>
        public string GetReturnMoney(DateTime begin, DateTime end,int expressID)
        {
            sql = "ProcThirdExpressReturnMoney";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            arParms[0].Value = begin;
            arParms[1].Value = end;
            arParms[2].Value = expressID;

            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
            return arParms[3].Value.ToString();
        }

        /// <summary>
        /// The two decimal outputs in slots 1 and 2 come back through out parameters; a NULL in
        /// either one makes Convert.ToDecimal throw.
        /// </summary>
        public void GetExpressEarnest(int expressID, out decimal earnest, out decimal nopaid)
        {
            sql = "ProcThirdExpressEarnest";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            arParms[0].Value = expressID;

            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
            earnest = Convert.ToDecimal(arParms[1].Value);
            nopaid = Convert.ToDecimal(arParms[2].Value);
        }

        /// <summary>
        /// Has the same slot layout as GetDeliver, with only the procedure name changed.
        /// </summary>
        public string GetReject(DateTime begin, DateTime end,int expressID)
        {
            sql = "ProcThirdExpressReject";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            arParms[0].Value = begin;
            arParms[1].Value = end;
            arParms[2].Value = expressID;

            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
            return arParms[3].Value.ToString();
        }

        /// <summary>
        /// Has the same slot layout as GetDeliver, with only the procedure name changed.
        /// </summary>
        public string GetZhiLiu(DateTime begin, DateTime end,int expressID)
        {
            sql = "ProcThirdExpressZhiLiu";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            arParms[0].Value = begin;
            arParms[1].Value = end;
            arParms[2].Value = expressID;

            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
            return arParms[3].Value.ToString();
        }
        /// <summary>
        /// 未经第三方询问数据
        /// </summary>
        /// <param name="index"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="timeType"></param>
        /// <returns></returns>
        public DataSet OrderThirdPartyResultQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType)
        {
            // Only slots 0 to 6 are filled here; slot 7, which OrderThirdPartyResulExport sets on
            // the same procedure, is left without a value.
            sql = "ProcOrderThirdPartyQuery";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            arParms[0].Value = index;
            arParms[1].Value = expressCompanyID;
            arParms[2].Value = status;
            arParms[3].Value = orderForm;
            arParms[4].Value = timeBegin;
            arParms[5].Value = timeEnd;
            arParms[6].Value = timeType;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
        }

        public DataSet OrderThirdPartyResulExport(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType,string replaceType)
        {
            sql = "ProcOrderThirdPartyQuery";
            // Parameters are discovered through connString but the query runs on
            // readOnlyConnString, so both connections must expose the same procedure signature.
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            arParms[0].Value = index;
            arParms[1].Value = expressCompanyID;
            arParms[2].Value = status;
            arParms[3].Value = orderForm;
            arParms[4].Value = timeBegin;
            arParms[5].Value = timeEnd;
            arParms[6].Value = timeType;
            // replaceType in slot 7 is the only input this call adds to
            // OrderThirdPartyResultQuery.
            arParms[7].Value = replaceType;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
        }

        /// <summary>
        /// 未经第三方询问数据（分页）
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="expressCompanyID"></param>
        /// <param name="status"></param>
        /// <param name="orderForm"></param>
        /// <param name="timeBegin"></param>
        /// <param name="timeEnd"></param>
        /// <param name="timeType"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataSet PagingByCondition(int iIndex, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType,int ReplaceType,string province,string city,string area1, int pageSize, int pageNo, out int records, out int pages)
        {
            // Adds the replace type, three region filters and the paging inputs in slots 7 to 12;
            // slots 13 and 14 are outputs.
            sql = "ProcOrderThirdPartyQueryPage";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            arParms[0].Value = iIndex;
            arParms[1].Value = expressCompanyID;
            arParms[2].Value = status;
            arParms[3].Value = orderForm;
            arParms[4].Value = timeBegin;
            arParms[5].Value = timeEnd;
            arParms[6].Value = timeType;
            arParms[7].Value = ReplaceType;
            arParms[8].Value = province;
            arParms[9].Value = city;
            arParms[10].Value = area1;
            arParms[11].Value = pageSize;
            arParms[12].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, arParms);
            // The record and page counts are read after ExecuteDataset has consumed every result
            // set, since SQL Server returns output values only once the results are finished.
            records = Convert.ToInt32(arParms[13].Value);
            pages = Convert.ToInt32(arParms[14].Value);
            return ds;
        }
        /// <summary>
        /// 询问结果
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet ShowLog(int index, long formCode)
        {
            // Runs on connString, unlike the plain and paged queries above, which execute on
            // readOnlyConnString.
            sql = "ProcOrderThirdPartyShowLogEx";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            arParms[0].Value = index;
            arParms[1].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, arParms);
        }

        #region 已转介

        /// <summary>
        /// The status, reasons, reason descriptions and acceptance type go in slots 1 to 6, the
        /// operator and IP in slots 7 and 8, and the success flag comes back from slot 9.
        /// </summary>
        public bool OrderThirdPartyChangeStatus(long formcode, string status, string resortReason, string rejectReason, string resortReasonDesc, string rejectReasonDesc, string acceptType, string oper, string ip)
        {
            sql = "ProcOrderThirdPartyChangeStatusEx";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            arParms[0].Value = formcode;
            arParms[1].Value = status;
            arParms[2].Value = resortReason;
            arParms[3].Value = rejectReason;
            arParms[4].Value = resortReasonDesc;
            arParms[5].Value = rejectReasonDesc;
            arParms[6].Value = acceptType;
            arParms[7].Value = oper;
            arParms[8].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, arParms);
            return Convert.ToBoolean(arParms[9].Value);
        }

        public bool OrderThirdPartyChangeAcceptType(long formcode, string acceptType)
        {
            // The form code is a long, so it is written into the SQL text as its decimal number;
            // acceptType travels as a parameter, and null is sent as an empty string.
            sql = string.Format("update OrderThirdParty set AcceptType = @acceptType where FormCode = {0}", formcode);
            // Returns true when at least one row changed, so a form code with no OrderThirdParty
            // row gives false.
            return SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, new SqlParameter("@acceptType", acceptType ?? string.Empty)) > 0;
        }
        #endregion

        /// <summary>
        /// 分派菜鸟运单
        /// </summary>
        /// <param name="formcode"></param>
        /// <param name="dispatchNo"></param>
        /// <param name="userName"></param>
        /// <param name="ip"></param>
        public void AddDispatchOrderMatch(long formcode, string dispatchNo, string userName, string ip)
        {
            // Nothing is read back from the procedure; errors reach the caller as exceptions from
            // ExecuteNonQuery.
            sql = "ProcAddDispatchOrder";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parms[0].Value = formcode;
            parms[1].Value = dispatchNo;
            parms[2].Value = userName;
            parms[3].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
        }

        /// <summary>
        /// 询问记录
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public DataTable ListByFormCode(long orderId)
        {
            // Builds a query over the order's log rows, each joined to its status description,
            // ordered by LogTime with the oldest first.
            StringBuilder sb = new StringBuilder();
            sb.Append("SELECT ot.*,CodeDesc as StatusName");
            sb.Append(" FROM OrderThirdPartylog(nolock) ot left join StatusCodeInfo(nolock) sc on ot.status=sc.codeNo");
            // orderId is a long and is formatted into the text as its decimal number.
            sb.Append(string.Format(" Where codetype='配送管理系统订单状态' and enabled=1 and formCode={0}", orderId));
            sb.Append(" Order by LogTime");
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sb.ToString()).Tables[0];
            // Each row's StatusName is rewritten in the form "label(original)", so 妥投 becomes
            // 送达成功(妥投).
            foreach (DataRow dr in dt.Rows)
            {
                switch (dr["StatusName"].ToString())
                { 
                    case "待接收":
                        dr["StatusName"] = string.Format("{0}({1})","已出库，未配送", dr["StatusName"]);
                        break;
                    case "已接收":
                        dr["StatusName"] = string.Format("{0}({1})", "已入站，等待配送", dr["StatusName"]);
                        break;
                    case "妥投":
                        dr["StatusName"] = string.Format("{0}({1})", "送达成功", dr["StatusName"]);
                        break;
                    default:
                        // Any other description is repeated, so X becomes X(X) and every row keeps
                        // the same shape; a NULL description gives "()".
                        dr["StatusName"] = string.Format("{0}({1})", dr["StatusName"], dr["StatusName"]);
                        break;
                }
            }
            // The rows are changed in place and AcceptChanges is not called, so the edited rows
            // are in the Modified state in the returned table.
            return dt;
        }

        /// <summary>
        /// 获取配送的某个子节点以下的快递ID
        /// </summary>
        /// <returns></returns>
        public DataTable GetBelongLikeWindGoExpressCompanyId()
        {
            // Walks two levels down the parentId hierarchy from every company whose name contains
            // the fixed pattern and returns the IDs at the second level down.
            StringBuilder sb = new StringBuilder();
            sb.Append("Select ec3.expressCompanyId From expressCompany(nolock) ec1");
            sb.Append(" left join expressCompany(nolock) ec2 on ec2.parentId=ec1.ExpressCompanyId");
            // Both joins are left joins, so a matching company with no children or grandchildren
            // still yields a row whose ID is NULL.
            sb.Append(" left join expressCompany(nolock) ec3 on ec3.parentId=ec2.ExpressCompanyId");
            sb.Append(" Where ec1.CompanyName like '%如风达%'");
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, sb.ToString()).Tables[0];
        }

        /// <summary>
        /// 订单分派
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public DataSet OrderDispatchingSearch(int index, long formCode)
        {
            // The index goes in slot 0 and the form code in slot 1, and every result set comes
            // back in the DataSet.
            sql = "ProcOrderDispatchingSearch";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parms[0].Value = index;
            parms[1].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parms);
        }

        /// <summary>
        /// 获取配送方订单状态信息
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet GetOrderThirdPartyDispatchingStatusList(long formCode)
        {
            // The single input is the form code in slot 0; the procedure's result sets are
            // returned unchanged.
            sql = "ProcOrderThirdPartyDispatchingSearch";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parms[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parms);
        }
        /// <summary>
        /// 订单是否已入站
        /// </summary>
        /// <param name="index"></param>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet OrderThirdPartyIsInStore(int index, long formCode)
        {
            // Has the same slot layout as OrderDispatchingSearch: the index in slot 0 and the form
            // code in slot 1.
            sql = "ProcOrderThirdPartyIsInStore";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parms[0].Value = index;
            parms[1].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parms);
        }
    }
}
