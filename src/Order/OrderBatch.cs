/*
 * Runs the order-batch stored procedures and a few inline queries for batch heads, batch details,
 * moving orders between batches, sealing or partly receiving a batch, and batch contents and
 * price. Most methods get the procedure's parameter array from SqlHelperParameterCache, fill the
 * input slots by position, execute, and then read output slots for the result. The shared sp field
 * is assigned at the start of each method before it is used. BatchSent and BatchPartReceive also
 * turn a comma-separated id list from an output slot into a list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Order;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Order
{
    public class OrderBatch : DalBase
    {
        /// <summary>
        /// Holds the procedure name or SQL text for the current call; every method overwrites it
        /// first, so it carries nothing between calls.
        /// </summary>
        protected string sp;

        /// <summary>
        /// 批次头的创建和编辑
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="mOrderBatchHead"></param>
        /// <returns>true=执行成功 false=执行失败</returns>
        public bool EditHead(int iIndex, OrderBatchHead mOrderBatchHead)
        {
            sp = "ProcOrderBatchHeadEditEx";
            // The parameter set is positional: each index below must match the procedure's
            // declared parameter order, and reordering the procedure's parameters would send
            // values to the wrong slots without an error.
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = iIndex;
            arParms[1].Value = mOrderBatchHead.BatchNo;
            arParms[2].Value = mOrderBatchHead.CreatMan;
            arParms[3].Value = mOrderBatchHead.UpdateMan;
            arParms[4].Value = mOrderBatchHead.HouseCode;
            arParms[5].Value = mOrderBatchHead.ExpressCompanyId;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, arParms);
            // Slot 6 is an output flag set by the procedure; Convert.ToBoolean accepts a bit or a
            // number, and it throws if the procedure leaves the flag NULL.
            return Convert.ToBoolean(arParms[6].Value);
        }

        /// <summary>
        /// 批次明细的创建和编辑
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="mOrderBatchDetail"></param>
        /// <returns></returns>
        public bool EditDetail(int iIndex, OrderBatchDetail mOrderBatchDetail)
        {
            // Seven inputs fill slots 0 to 6, and the success flag comes back in slot 7.
            sp = "ProcOrderBatchDetailEdit";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = iIndex;
            arParms[1].Value = mOrderBatchDetail.BatchNo;
            arParms[2].Value = mOrderBatchDetail.FormCode;
            arParms[3].Value = mOrderBatchDetail.CreatMan;
            arParms[4].Value = mOrderBatchDetail.UpdateMan;
            arParms[5].Value = mOrderBatchDetail.Status;
            arParms[6].Value = mOrderBatchDetail.Ip;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, arParms);
            return Convert.ToBoolean(arParms[7].Value);
        }

        //为重复录入时，不重新计算OrderFormItem表的价格
        public bool EditDetail2(int iIndex, OrderBatchDetail mOrderBatchDetail)
        {
            // Uses exactly the same slot layout as EditDetail and differs only in the procedure
            // name, so the two procedures must keep matching parameter lists.
            sp = "ProcOrderBatchDetailEdit2";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = iIndex;
            arParms[1].Value = mOrderBatchDetail.BatchNo;
            arParms[2].Value = mOrderBatchDetail.FormCode;
            arParms[3].Value = mOrderBatchDetail.CreatMan;
            arParms[4].Value = mOrderBatchDetail.UpdateMan;
            arParms[5].Value = mOrderBatchDetail.Status;
            arParms[6].Value = mOrderBatchDetail.Ip;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, arParms);
            return Convert.ToBoolean(arParms[7].Value);
        }

        /// <summary>
        /// 批次查询---返回DataSet
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="strBatchNo"></param>
        /// <param name="iStatus"></param>
        /// <returns></returns>
        public DataSet QueryBatch(int iIndex, string strBatchNo, int iStatus)
        {
            // The bracketed name is used for both parameter discovery and execution; the slots
            // hold the mode index, batch number and status.
            sp = "[ProcOrderBatchQuery]";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = iIndex;
            arParms[1].Value = strBatchNo;
            arParms[2].Value = iStatus;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sp, arParms);
        }

        /// <summary>
        /// 带条件查询---返回DataSet
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="strCondition"></param>
        /// <returns></returns>
        public DataSet QueryBatchInfoByCondition(int iIndex, string strCondition)
        {
            // The condition string goes to the procedure as an ordinary parameter value, and all
            // result sets come back in the DataSet.
            sp = "ProcOrderBatchQueryByCondition";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = iIndex;
            arParms[1].Value = strCondition;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sp, arParms);
        }

        /// <summary>
        /// 得到__未封帐__状态的批次编号---返回批次编号字符串
        /// </summary>
        /// <param name="mOrderBatchHead"></param>
        /// <returns></returns>
        public string FindOrCreateActiveBatch(OrderBatchHead mOrderBatchHead)
        {
            // The head's house, status, express company, send-house flag and updater are the
            // inputs; slot 5 is the output batch number.
            sp = "ProcOrderBatchHeadGetOrCreate";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = mOrderBatchHead.HouseCode;
            arParms[1].Value = mOrderBatchHead.Status;
            arParms[2].Value = mOrderBatchHead.ExpressCompanyId;
            arParms[3].Value = mOrderBatchHead.SendHouseSign;
            arParms[4].Value = mOrderBatchHead.UpdateMan;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, arParms);
            // A NULL output turns into an empty string through DBNull.ToString, so callers see ""
            // and not an exception.
            return arParms[5].Value.ToString();
        }

        public DataSet QueryEditBatchByOrder(int index, long formCode, string oper)
        {
            // Looks up batch data for one order by form code, with the operator name passed in the
            // third slot.
            sp = "ProcOrderBatchQueryByOrder";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = index;
            arParms[1].Value = formCode;
            arParms[2].Value = oper;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sp, arParms);
        }

        public DataTable QueryBatchOrderByBatchNo(string batchNo)
        {
            // Only detail rows with Status 1 count. The inner join to ExpressCompany drops orders
            // whose company has no row, and DISTINCT folds duplicate detail rows for one order.
            // statusDesc is the same constant text on every row, and the nolock hints read without
            // waiting on locks.
            sp = @"
                SELECT distinct
                of1.FormCode,
                of1.Status,
                '当前状态' as statusDesc,
                of1.ExpressCompanyID,
                of1.Weight,
                of1.Price,
                of1.HandInTime,
                of1.BoxNo,
                of1.HouseCode,
                of1.DeliverTime,
                ec.CompanyName
                FROM OrderForm of1(nolock)
                JOIN OrderBatchDetail obd(nolock)
                ON obd.FormCode = of1.FormCode
                JOIN ExpressCompany ec
                ON of1.ExpressCompanyID=ec.ExpressCompanyID
                WHERE obd.Status=1
                AND obd.BatchNo=@batchNo ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sp, new SqlParameter("@batchNo", batchNo ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// realMove goes to the procedure as a bit in slot 4; the integer result comes from slot 5,
        /// and Convert.ToInt32 throws if it is NULL.
        /// </summary>
        public int MoveOrderToBatch(string toBatchNo, long formCode, string oper, string ip, bool realMove)
        {
            sp = "ProcOrderBatchMoveBatch";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = toBatchNo;
            arParms[1].Value = formCode;
            arParms[2].Value = oper;
            arParms[3].Value = ip;
            arParms[4].Value = realMove;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, arParms);
            // The meaning of the returned integer is defined by the procedure; it is passed back
            // unchanged.
            return Convert.ToInt32(arParms[5].Value);
        }

        /// <summary>
        /// 带条件查询
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="strCondition"></param>
        /// <returns></returns>
        public DataTable QueryBatchHeadByCondition(int iIndex, string strCondition)
        {
            // Only the first table of the result is returned, so any further result sets the
            // procedure produces are dropped.
            sp = "ProcOrderBatchHeadQueryByConditionEx";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = iIndex;
            arParms[1].Value = strCondition;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sp, arParms).Tables[0];
        }

        /// <summary>
        /// 批次封账---需要返回出错信息
        /// </summary>
        /// <param name="batchNo"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool BatchSent(string batchNo, string oper, string ip, out string err, out List<string> snapOrderIds)
        {
            // The output slots are 3 for the success flag, 4 for the error message and 5 for a
            // comma-separated list of order ids.
            sp = "ProcOrderFormBatchUpdateStatusSent";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = batchNo;
            arParms[1].Value = oper;
            arParms[2].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, arParms);
            err = arParms[4].Value.ToString();
            snapOrderIds = null;
            // The id list is parsed only when it is non-empty, so snapOrderIds stays null, not an
            // empty list, when nothing comes back, and callers must check for null.
            string orderids = arParms[5].Value.ToString();
            if (orderids.Length > 0)
            {
                snapOrderIds = new List<string>();
                // Trailing commas are trimmed before the split, so "101,102," gives ["101","102"],
                // while an inner gap such as "101,,102" keeps an empty entry.
                snapOrderIds.AddRange((orderids.TrimEnd(',')).Split(','));
            }
            return Convert.ToBoolean(arParms[3].Value);
        }

        /// <summary>
        /// Handles outputs the same way as BatchSent, with every slot shifted by the two extra
        /// inputs: the success flag is in slot 5, the error in 6 and the order ids in 7.
        /// </summary>
        public bool BatchPartReceive(int index, string batchNo, string houseCode, string oper, string ip, out string err, out List<string> snapOrderIds)
        {
            sp = "ProcOrderBatchPartReceiveSend";
            SqlParameter[] arParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            arParms[0].Value = index;
            arParms[1].Value = batchNo;
            arParms[2].Value = houseCode;
            arParms[3].Value = oper;
            arParms[4].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, arParms);
            // err is taken from slot 6 even when the success flag is true, so it may hold text on
            // success.
            err = arParms[6].Value.ToString();
            snapOrderIds = null;
            string orderids = arParms[7].Value.ToString();
            if (orderids.Length > 0)
            {
                snapOrderIds = new List<string>();
                snapOrderIds.AddRange((orderids.TrimEnd(',')).Split(','));
            }
            return Convert.ToBoolean(arParms[5].Value);
        }

        /// <summary>
        /// Totals the price of the orders in the batch. The IN subquery counts a form once even if
        /// several detail rows list it, and detail status is not filtered here, unlike in
        /// QueryBatchOrderByBatchNo.
        /// </summary>
        public decimal GetOrderBatchPrice(string batchNo)
        {
            sp = "  SELECT SUM(price) AS Price FROM dbo.OrderForm " + " WHERE FormCode  IN (SELECT FormCode FROM dbo.OrderBatchDetail WHERE BatchNo=@batchNo)";
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sp, new SqlParameter("@batchNo", batchNo ?? string.Empty));
            // An aggregate without GROUP BY always returns one row, so Rows[0] exists; a batch
            // with no orders makes SUM NULL, and the method returns 0.
            if (Convert.IsDBNull(ds.Tables[0].Rows[0]["Price"]))
                return 0;
            else
                return Convert.ToDecimal(ds.Tables[0].Rows[0]["Price"]);
        }

        /// <summary>
        /// 用于批次发送邮件时，修改发送次数
        /// </summary>
        /// <param name="batchNoList">范例：in ('1','2')和in (‘1’)</param>
        public void UpdateOrderBatchSendMailCount(string batchNoList)
        {
            // Each batch number in the comma list becomes its own SqlParameter, so the numbers
            // reach SQL Server as values while the statement text holds only parameter names.
            List<SqlParameter> parms = new List<SqlParameter>();
            List<string> names = new List<string>();
            foreach (string item in (batchNoList ?? string.Empty).Split(','))
            {
                // Spaces and then single quotes are stripped from both ends, so " 'B1'" becomes
                // B1; items left empty are skipped.
                string batchNo = item.Trim().Trim('\'');
                if (batchNo.Length == 0)
                    continue;
                // Names come from the current parameter count, so they stay consecutive
                // (@batchNo0, @batchNo1, and so on) even when empty items are skipped.
                string name = "@batchNo" + parms.Count;
                names.Add(name);
                parms.Add(new SqlParameter(name, batchNo));
            }
            // With no usable batch number the update is skipped, since an empty IN list would be
            // invalid SQL.
            if (parms.Count == 0)
                return;
            // isnull makes a NULL count become 1 on the first send; for example, "'B1','B2'"
            // produces IN (@batchNo0,@batchNo1).
            sp = "Update OrderBatchHead set SendMailCount=isnull(SendMailCount,0)+1 where BatchNo in (" + string.Join(",", names.ToArray()) + ")";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sp, parms.ToArray());
        }
    }
}
