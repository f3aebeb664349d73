/*
 * Data-access methods for orders cover barcodes and waybill codes, claiming, packing and outbound
 * status changes, carrier and delivery-staff assignment, delivery confirmation, shipment and
 * delivery reports, carrier print lists, delivery comments and group-purchase edits. Most methods
 * follow one pattern: fetch the stored procedure's parameter array from SqlHelperParameterCache by
 * name, fill the input slots by position, run the procedure with SqlHelper, then read the result
 * from output slots at fixed indexes. The indexes follow the procedure's declared parameter order,
 * so reordering a procedure's parameters means changing the matching method here. The remaining
 * methods build SQL text directly. Nearly every method writes its command text into the shared
 * strSqlCommText field before executing it. Reports and shipment lists run on readOnlyConnString,
 * writes use connString, and a few batch writes use CurrentConnection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Order;
using System.Collections.Generic;
namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 对应的数据库中订单信息表OrderForm
    /// </summary>
    public partial class OrderForm : DalBase
    {
        /// <summary>
        /// 取订单状态
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <param name="status">返回状态编号</param>
        /// <param name="statusName">返回状态名称</param>
        /// <returns>订单是否存在</returns>
        public bool GetStatus(long formCode, out int status, out string statusName)
        {
            // Slot 0 takes the order code; after the call, slot 1 holds the status number, slot 2
            // the status name and slot 3 the exists flag.
            strSqlCommText = "ProcOrderFormGetStatus";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            bool blnExists = Convert.ToBoolean(parameterArr[3].Value);
            // The out values get -1 and an empty name first, so a caller receives these
            // placeholders whenever the order is not found.
            status = -1;
            statusName = string.Empty;
            if (blnExists)
            {
                status = Convert.ToInt32(parameterArr[1].Value);
                statusName = parameterArr[2].Value.ToString();
            }
            return blnExists;
        }


        /// <summary>
        /// Doubles every single quote, so O'Neil becomes O''Neil, for values placed inside quoted
        /// literals in the SQL built below; null passes through unchanged.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Rebuilds a comma-separated list of order codes into bare integers for an IN clause. For
        /// example, "'101', 102,,'103'" becomes "101,102,103". Entries that are blank after
        /// trimming are dropped, and a null list gives an empty string.
        /// </summary>
        private static string ToFormCodeList(string codeList)
        {
            List<string> codes = new List<string>();
            if (codeList == null)
            {
                return string.Empty;
            }
            foreach (string item in codeList.Split(','))
            {
                // Trims whitespace, then quotes, then whitespace again, so entries written as '
                // 101 ' or '101' reduce to the same digits.
                string code = item.Trim().Trim('\'').Trim();
                if (code.Length > 0)
                {
                    // long.Parse throws FormatException on any non-numeric entry and
                    // OverflowException past the long range, so one bad code fails the whole list
                    // and no query runs.
                    codes.Add(long.Parse(code).ToString());
                }
            }
            return string.Join(",", codes.ToArray());
        }

        /// <summary>
        /// 条码录入新增
        /// </summary>
        public bool AddBarCode(string pBarCode, long pFormCode)
        {
            // Inserts a barcode for an order through a stored procedure; slot 0 is the barcode,
            // slot 1 the order code, and slot 2 returns the success flag.
            strSqlCommText = "ProcOrderBarCodeInsert";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = pBarCode;
            parameterArr[1].Value = pFormCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            // The bool comes only from the procedure's output slot 2, so any rule that rejects a
            // barcode lives in the procedure.
            return Convert.ToBoolean(parameterArr[2].Value);
        }

        /// <summary>
        /// 条码删除
        /// </summary>
        public void DelBarCode(string barCode, long formCode)
        {
            // Removes the pairing of one barcode with one order; nothing is returned, so the
            // caller cannot tell whether a row matched.
            strSqlCommText = "ProcOrderBarCodeDel";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = barCode;
            parameterArr[1].Value = formCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }

        /// <summary>
        /// 录入条码是否已经维护
        /// </summary>
        public bool IsUsedBarCode(string barCode)
        {
            // ExecuteScalar returns null when no row matches, and Convert.ToBoolean turns null
            // into false and the selected 1 into true. A null barcode is sent as an empty string.
            string strSql = "Select 1 from OrderBarCode Where BarCode=@BarCode";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql, new SqlParameter("@BarCode", (object)barCode ?? string.Empty));
            return Convert.ToBoolean(obj);
        }

        /// <summary>
        /// 录入运单码是否使用
        /// </summary>
        public bool IsUsedzjsCode(string barCode)
        {
            // Uses the same existence check as IsUsedBarCode, but against ExpressCode in
            // OrderExpress.
            string strSql = "Select 1 from OrderExpress Where ExpressCode=@ExpressCode";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql, new SqlParameter("@ExpressCode", (object)barCode ?? string.Empty));
            return Convert.ToBoolean(obj);
        }
        /// <summary>
        /// 在订单条码数据库中查找最大的条码
        /// </summary>
        public string GetBigestBarCode(string barCode)
        {
            // Keeps barcodes whose numeric value is at least the given one, then takes the first
            // row after ordering on the stored BarCode column descending.
            string strSql = " Select top 1 BarCode From OrderBarCode Where cast(BarCode as bigint)>=@BarCode" +
                          " Order By BarCode desc";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql, new SqlParameter("@BarCode", barCode));
            // An empty string means no barcode met the threshold.
            return obj == null ? string.Empty : obj.ToString();
        }

        /// <summary>
        /// 查询系统中是否存在出入库条码
        /// </summary>
        public long GetFormCode(string pBarCode)
        {
            // Looks up the order that owns a barcode. The scalar result is parsed as a long, and 0
            // stands for both no match and a value that does not parse.
            strSqlCommText = "ProcOrderBarCodeViewByBarCode";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = pBarCode;
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            long formCode = 0;
            if (obj != null)
            {
                long.TryParse(obj.ToString(), out formCode);
            }
            return formCode;
        }

        /// <summary>
        /// 根据一组订单编号和订单状态，获取订单集合，可用于检查一批订单是否已被某一用户领取（状态小于等于2，表示订单还没有被领取）
        /// </summary>
        public DataSet GetOrdersByCodeStringAndStatus(string codeList, int status)
        {
            // The code list is normalised by ToFormCodeList, and the integer status is formatted
            // in directly. Only orders whose status equals the given value are returned.
            strSqlCommText = string.Format(@"select * from View_OrderForm where FormCode in ({0}) and Status={1}", ToFormCodeList(codeList), status);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSqlCommText);
        }

        /// <summary>
        /// 订单出入库批次管理功能，通过指定条件、操作类型、查询日期，获得订单数据集
        /// </summary>
        /// <param name="condition">指定条件</param>
        /// <param name="operateType">正常出入库(1)、换单入库(2)、换单出库(3)、出库保存(40)、出库查单(41)、入库查单(42)、未取订单(43)、标识订单(44)、普通订单(45)、团购订单(46)</param>
        public DataTable GetShipmentDelivery(string condition, string operateType, DateTime startDate, DateTime eDate)
        {
            // Slots 0 to 3 take the condition text, the operation type and the start and end of
            // the date range.
            strSqlCommText = "ProcGetShipmentDelivery";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = condition;
            parameterArr[1].Value = operateType;
            // The "s" format gives a culture-independent yyyy-MM-ddTHH:mm:ss string, so the
            // procedure receives the same text whatever the server's locale.
            parameterArr[2].Value = startDate.ToString("s");
            parameterArr[3].Value = eDate.ToString("s");
            // The query runs on the read-only connection, and only the first result table is
            // returned.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strSqlCommText, parameterArr).Tables[0];
        }

        /// <summary>
        /// 订单出入库批次管理功能，通过指定条件、操作类型、查询日期，获得订单数据集
        /// </summary>
        /// <param name="condition">指定条件</param>
        /// <param name="operateType">正常出入库(1)、换单入库(2)、换单出库(3)、出库保存(40)、出库查单(41)、入库查单(42)、未取订单(43)、标识订单(44)、普通订单(45)、团购订单(46)</param>
        public DataTable GetShipmentDeliveryWuZhou(string condition, string operateType, DateTime startDate, DateTime endDate)
        {
            // Takes the same inputs and returns the same shape as GetShipmentDelivery, but runs
            // the WuZhou procedure.
            strSqlCommText = "ProcGetShipmentDeliveryWuZhou";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = condition;
            parameterArr[1].Value = operateType;
            parameterArr[2].Value = startDate.ToString("s");
            parameterArr[3].Value = endDate.ToString("s");
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strSqlCommText, parameterArr).Tables[0];
        }

        /// <summary>
        /// 订单出入库批次管理功能，通过指定条件、操作类型、查询日期，获得订单数据集（修改后的存储过程）
        /// </summary>
        /// <param name="condition">指定条件</param>
        /// <param name="operateType">正常出入库(1)、换单入库(2)、换单出库(3)、出库保存(40)、出库查单(41)、入库查单(42)、未取订单(43)、标识订单(44)、普通订单(45)、团购订单(46)</param>
        public DataTable GetShipmentDeliveryDaily(string condition, string operateType, DateTime startDate, DateTime endDate, int days)
        {
            // Here the parameter set is looked up and executed through readOnlyConnString.
            strSqlCommText = "ProcGetShipmentDeliveryDailyEx2";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, strSqlCommText);
            parameterArr[0].Value = condition;
            parameterArr[1].Value = operateType;
            parameterArr[2].Value = startDate.ToString("s");
            parameterArr[3].Value = endDate.ToString("s");
            // Slot 4 carries the extra days argument that the Daily procedures take beyond the
            // date range.
            parameterArr[4].Value = days;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strSqlCommText, parameterArr).Tables[0];
        }

        /// <summary>
        /// 订单出入库批次管理功能，通过指定条件、操作类型、查询日期，获得订单数据集（五洲物流）
        /// </summary>
        /// <param name="condition">指定条件</param>
        /// <param name="operateType">正常出入库(1)、换单入库(2)、换单出库(3)、出库保存(40)、出库查单(41)、入库查单(42)、未取订单(43)、标识订单(44)、普通订单(45)、团购订单(46)</param>
        public DataTable GetShipmentDeliveryDailyWuZhou(string condition, string operateType
            , DateTime startDate, DateTime endDate, int days)
        {
            // The parameter set is looked up through connString, while execution uses
            // readOnlyConnString.
            strSqlCommText = "ProcGetShipmentDeliveryDailyWuZhou2";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = condition;
            parameterArr[1].Value = operateType;
            parameterArr[2].Value = startDate.ToString("s");
            parameterArr[3].Value = endDate.ToString("s");
            parameterArr[4].Value = days;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strSqlCommText, parameterArr).Tables[0];
        }

        /// <summary>
        /// 4.07.	物流商查询订单打印(详细)
        /// </summary>
        public DataSet ListForExpressCompany(string pCondition, string oper, string ip, string remark, int companyID, DateTime accountTime, int pageType)
        {
            // Passes seven values to the carrier print-list procedure, including operator, IP,
            // remark, company ID, account time and page type, and returns every result table it
            // produces.
            strSqlCommText = "ProcOrderFormListForExpressCompanyEx";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = pCondition;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            parameterArr[3].Value = remark;
            parameterArr[4].Value = companyID;
            parameterArr[5].Value = accountTime;
            parameterArr[6].Value = pageType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }

        /// <summary>
        /// 批量下载订单详情
        /// </summary>
        public DataSet ListForExpressCompanyByBatch(string batchNo, string pCondition, string oper, string ip, string remark, DateTime accountTime, int pageType)
        {
            // This is the batch form of ListForExpressCompany: the batch number comes first and
            // the company ID slot is absent.
            strSqlCommText = "ProcOrderFormListForExpressCompanyExByBatch";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = batchNo;
            parameterArr[1].Value = pCondition;
            parameterArr[2].Value = oper;
            parameterArr[3].Value = ip;
            parameterArr[4].Value = remark;
            parameterArr[5].Value = accountTime;
            parameterArr[6].Value = pageType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }


        /// <summary>
        /// 根据批次号批量下载订单详情，用于任务工具组通过Email自动下载快递单,特殊存储过程没有添加日志
        /// </summary>
        public DataSet ListForExpressCompanyByBatchEx(string batchNo, string pCondition, int pageType)
        {
            // Takes only batch number, condition and page type; no operator or IP is sent.
            strSqlCommText = "ProcOrderFormListForExpressCompanyExBySendMail";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = batchNo;
            parameterArr[1].Value = pCondition;
            parameterArr[2].Value = pageType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }

        /// <summary>
        /// 根据快递公司ID批量下载订单详情，用于任务工具组通过Email自动下载快递单,特殊存储过程没有添加日志
        /// </summary>
        public DataSet ListForExpressCompanyByBatchListEx(int expressCompanyId, string pCondition, int pageType)
        {
            // Selects by express company ID instead of batch number, with the same three-slot
            // layout as ListForExpressCompanyByBatchEx.
            strSqlCommText = "ProcOrderFormListForExpressCompanyExBySendMailEx";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = expressCompanyId;
            parameterArr[1].Value = pCondition;
            parameterArr[2].Value = pageType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }

        /// <summary>
        /// 4.07.	物流商查询订单打印(详细)
        /// </summary>
        public DataSet ListForZJS(string pConditon, string oper, string ip, string remark)
        {
            // Sends condition, operator, IP and remark in the same four-slot layout as
            // ListByOutCode and ListByPrint.
            strSqlCommText = "ProcOrderFormListForZJS";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = pConditon;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            parameterArr[3].Value = remark;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }
        /// <summary>
        /// 根据订单外单号查询订单
        /// </summary>
        public DataSet ListByOutCode(string outCode, string oper, string ip, string remark)
        {
            // Slot 0 carries the external order code; the operator, IP and remark slots follow.
            strSqlCommText = "ProcOrderFormListByOutCode";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = outCode;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            parameterArr[3].Value = remark;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }
        /// <summary>
        /// 根据条件查询订单打印(详细)
        /// </summary>
        public DataSet ListByPrint(string condition, string oper, string ip, string remark)
        {
            // Passes the condition text unchanged to the procedure, along with operator, IP and
            // remark.
            strSqlCommText = "ProcOrderFormListByPrint";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = condition;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            parameterArr[3].Value = remark;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }

        /// <summary>
        /// 4.09. 更改分拣状态
        /// </summary>
        /// <param name="pFormCode">订单号</param>
        /// <param name="oper">操作者</param>
        /// <param name="ip">操作者ip地址</param>
        /// <param name="geter">领取者和操作者相同</param>
        public bool UpdateStatusToDistribute(long pFormCode, string oper, string ip, string geter)
        {
            // Slots 0 to 3 are order code, operator, IP and claimer, and slot 4 returns whether
            // the status changed.
            strSqlCommText = "ProcOrderFormUpdateStatusDistribute";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = pFormCode;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            parameterArr[3].Value = geter;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(parameterArr[4].Value);
        }

        /// <summary>
        /// 更改打包状态
        /// </summary>
        public bool UpdateStatusToPack(long pFormCode, string oper, string ip, string geter, decimal weight, string boxno)
        {
            // Also records the weight and box number; the result flag is read from slot 6.
            strSqlCommText = "ProcOrderFormUpdateStatusPack2";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = pFormCode;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            parameterArr[3].Value = geter;
            parameterArr[4].Value = weight;
            parameterArr[5].Value = boxno;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(parameterArr[6].Value);
        }

        /// <summary>
        /// 更改出库状态
        /// </summary>
        public bool UpdateStatusToOutStock(long pFormCode, string oper, string ip
            , string batchNo, int batchDetailStatus, out string msg)
        {
            // Slot 5 returns the success flag and slot 6 a message, which is read with ToString
            // and so is never null even when the procedure sets no text.
            strSqlCommText = "ProcOrderFormUpdateStatusOutStock3";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = pFormCode;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            parameterArr[3].Value = batchNo;
            parameterArr[4].Value = batchDetailStatus;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            msg = parameterArr[6].Value.ToString();
            return Convert.ToBoolean(parameterArr[5].Value);
        }

        /// <summary>
        /// 3.32. 订单处理统计报表(门店签收)
        /// </summary>
        public DataSet StatDealOrder(string condition, string sub)
        {
            // The parameter set is fetched and the query run on the read-only connection;
            // condition and sub go to slots 0 and 1.
            strSqlCommText = "StatDealOrderExAll5";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, strSqlCommText);
            parameterArr[0].Value = condition;
            parameterArr[1].Value = sub;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }
        /// <summary>
        /// 更改订单相关负责人
        /// </summary>
        /// <param name="what">1-领取人，2-打包厂商，3-配送员</param>
        public int UpdateMan(long formCode, string manID, string operater, string ip, int what, out string beforeMan)
        {
            // The what argument picks the procedure, and all four share one layout: order, person
            // ID, operator and IP in, result code in slot 4 and previous person in slot 5. Case 4
            // is accepted as well as the three in the summary.
            switch (what)
            {
                case 1:
                    strSqlCommText = "ProcOrderFormUpdateGeterMan";
                    break;
                case 2:
                    strSqlCommText = "ProcOrderFormUpdatePackMan";
                    break;
                case 3:
                    strSqlCommText = "ProcOrderFormChangeDeliverMan";
                    break;
                case 4:
                    strSqlCommText = "ProcOrderFormUpdateHandInMan";
                    break;
                // Any other value returns 0 with an empty previous person and never reaches the
                // database.
                default:
                    beforeMan = "";
                    return 0;

            }
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formCode;
            parameterArr[1].Value = manID;
            parameterArr[2].Value = operater;
            parameterArr[3].Value = ip;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            beforeMan = parameterArr[5].Value.ToString();
            return Convert.ToInt32(parameterArr[4].Value);
        }

        /// <summary>
        /// This is the short overload: it sets only the status, and slot 4 returns the success
        /// flag.
        /// </summary>
        public bool UpdateDeliveryStatus(long orderID, int status, string oper, string ip)
        {
            strSqlCommText = "ProcOrderFormUpdateStatusForDeliveryEx";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = orderID;
            parameterArr[1].Value = status;
            parameterArr[2].Value = oper;
            parameterArr[3].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(parameterArr[4].Value);
        }

        #region ========配送妥投信息提交=========

        /// <summary>
        /// 配送妥投信息提交
        /// </summary>
        public bool UpdateDeliveryStatus(long orderID, int status,
            string acceptType, string reject, string resort,
            string rejectDesc, string resortDesc,
            string oper, string ip)
        {
            // This overload also records acceptance type, reject and resort codes, and their
            // descriptions, in slots 2 to 6; the result flag is in slot 9.
            strSqlCommText = "ProcOrderFormUpdateForDeliveryEx";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = orderID;
            parameterArr[1].Value = status;
            parameterArr[2].Value = acceptType;
            parameterArr[3].Value = reject;
            parameterArr[4].Value = resort;
            parameterArr[5].Value = rejectDesc;
            parameterArr[6].Value = resortDesc;
            parameterArr[7].Value = oper;
            parameterArr[8].Value = ip;
            // Unlike the other writes, it executes on CurrentConnection rather than opening one
            // from connString.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(parameterArr[9].Value);
        }

        #endregion

        public bool IsRightExpress(long formCode, int expressID)
        {
            // Both values are numeric, so they go straight into the text. The result is true only
            // when the order exists and its ExpressCompanyID equals the given ID.
            strSqlCommText = "Select 1 from OrderForm Where FormCode=" + formCode + " and ExpressCompanyID=" + expressID;
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSqlCommText);
            return Convert.ToBoolean(obj);
        }

        /// <summary>
        /// 更改配送员
        /// </summary>
        public bool UpdateDeliverMan(long orderID, string deliverManID, string oper, string ip)
        {
            // Slots 0 to 3 are order, deliverer ID, operator and IP, and slot 4 returns the
            // success flag. UpdateMan with what=3 reaches a different procedure.
            strSqlCommText = "ProcOrderFormUpdateDeliverMan";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = orderID;
            parameterArr[1].Value = deliverManID;
            parameterArr[2].Value = oper;
            parameterArr[3].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(parameterArr[4].Value);
        }

        /// <summary>
        /// 根据状态取得订单列表
        /// </summary>
        /// <param name="status">状态码</param>
        /// <param name="stationID">配送站id，根据获得的状态码及配送站id，获得配送订单列表</param>
        public DataSet ListByDeliveryStatus(int status, int stationID)
        {
            // Reads a fixed column list from View_OrderForm filtered on exact status.
            strSqlCommText = "select FormCode,PostTime,UpdateTime,Status,StatusName,EnterStationTime,Addressee,Address,Postalcode,Phone,MobilePhone,"
            + "CallBefore,ReceiveTime,Comment,DeliverMan,DeliverManName,DeliverMobile,ExpressCompanyID,CompanyName,HouseCode " + "from View_OrderForm ";
            strSqlCommText += " where Status=" + status;
            // A positive station ID also includes child companies. With 5, orders of company 5 and
            // of any company whose ParentID is 5 are returned; 0 or less applies no station
            // filter.
            if (stationID > 0)
            {
                strSqlCommText += string.Format(" and ( ExpressCompanyID={0} or ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID={0}))", stationID);
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSqlCommText);
        }

        /// <summary>
        /// 根据订单号获取承运商使用的运单码
        /// </summary>
        /// <param name="formCode">订单号</param>
        public DataSet GetBarCode(long formCode)
        {
            // Returns every barcode row the procedure reports for the order, as a DataSet.
            strSqlCommText = "ProcOrderBarCodeViewByFormCode";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }

        /// <summary>
        /// 通用订单查询
        /// </summary>
        public DataSet ListForMan(string condition, string fields)
        {
            // Both the condition and the field list are passed as text to the procedure, which
            // shapes the result from them.
            strSqlCommText = "ProcOrderFormListForMan";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = condition;
            parameterArr[1].Value = fields;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
        }

        /// <summary>
        /// 拒收换货单查询,用于分配配送员页面
        /// </summary>
        public DataTable PagingAllocated(DateTime beginTime, DateTime endTime, int expressCompanyID, string deliverMan, PagingInfo pageInfo)
        {
            // Selects rows from View_SendFormForDistribute that are ready for deliverer assignment
            // and hands the paging to SqlServer.PagingByCondition.
            string fieldShow = "FormCode,FormType,Price,Price-PayedPrice as PriceDiff,Extra,Addressee,Province,City,Area,Address,"
                + "Postalcode,Phone,MobilePhone,CallBefore,ReceiveTime,NeedInvoice,HouseCode,Remark,SendTime,"
                + "DeliverMan,DeliverManName,Mobile,UpdateTime,DistributeStatus,SendTime,DistributeRemark";
            string fieldTable = "[View_SendFormForDistribute]";
            string fieldOrder = "order by SendCode";
            // The two datediff tests keep rows whose UpdateTime day falls from beginTime's day to
            // endTime's day inclusive, so the times of day are ignored. Status=2, FormType=1 and
            // DistributeStatus=1 are fixed filters.
            string fieldWhere = string.Format(" where datediff(d,UpdateTime,'{0}')<=0 "
            + "and datediff(d,UpdateTime,'{1}')>=0 and Status=2 and FormType=1 and  DistributeStatus=1  ", beginTime.ToString("s"), endTime.ToString("s"));
            if (expressCompanyID > 0)
            {
                fieldWhere += "  and ExpressCompanyID=" + expressCompanyID;
            }
            if (!string.IsNullOrEmpty(deliverMan))
            {
                // The deliverer ID is quoted after EscapeSql; an empty or null value adds no
                // deliverer filter.
                fieldWhere += " and DeliverMan='" + EscapeSql(deliverMan) + "'";
            }

            DataSet ds = SqlServer.PagingByCondition(connString, fieldShow, fieldTable, fieldOrder, fieldWhere, pageInfo);

            // Returns null instead of an empty table when Common.DataSetIsEmpty reports the result
            // empty, so callers must check for null.
            return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }

        /// <summary>
        /// 撤销配送员对订单的操作记录（撤销拒收换货）
        /// </summary>
        public bool UndoDeliverStatus(long orderID, string oper, string ip)
        {
            // Slots 0 to 2 are order, operator and IP, and slot 3 returns whether the undo
            // succeeded.
            strSqlCommText = "ProcOrderFormUndoStatusForDelivery";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = orderID;
            parameterArr[1].Value = oper;
            parameterArr[2].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(parameterArr[3].Value);
        }

        /// <summary>
        /// 已出站订单查询
        /// </summary>
        public DataTable PagingOutStaion(int status, bool limitTime, DateTime beginTime, DateTime endTime, int expressCompanyID, string deliverMan, PagingInfo pageInfo)
        {
            // Only statuses 22 through 25 are accepted: 21 or 26 throws before any query runs,
            // while 22 passes.
            if (status < 22 || status > 25)
            {
                throw new Exception("invalid status id");
            }

            string fieldShow = "FormCode,PaidPrice,CallBefore,ReceiveTime,PostTime,Status,"
                + "Comment,StatusName,DeliverMan,DeliverManName,DeliverMobile,EnterStationTime,OutStationTime,DeliverTimes,"
                + "DeliverCompleteTime,HouseCode,DeliverComment";
            string fieldTable = "[View_OrderFormDistribution]";
            string fieldOrder = "order by FormCode";
            // Status and company ID are integers and go into the WHERE text directly; a company ID
            // of 0 or less applies no company filter.
            string fieldWhere = " where status= " + status;
            if (expressCompanyID > 0)
            {
                fieldWhere += " and ExpressCompanyID=" + expressCompanyID;
            }
            // When limitTime is false, the date arguments are ignored entirely.
            if (limitTime)
            {
                //根据出库时间段筛选
                fieldWhere += string.Format(" and datediff(d,DeliverTime,'{0}')<=0 "
            + "and datediff(d,DeliverTime,'{1}')>=0", beginTime.ToString("s"), endTime.ToString("s"));
            }
            if (!string.IsNullOrEmpty(deliverMan))
                fieldWhere += " and DeliverMan='" + EscapeSql(deliverMan) + "'";

            DataSet ds = SqlServer.PagingByCondition(connString, fieldShow, fieldTable, fieldOrder, fieldWhere, pageInfo);

            // As in PagingAllocated, an empty result comes back as null.
            return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }

        public DataSet GetDeliverReport(DateTime timeBegin, DateTime timeEnd, int stationID)
        {
            // Builds a delivery report from View_OrderFormDistribution ordered by DeliverTime.
            string fieldShow = "FormCode,OutStationTime,Status,StatusName,TotalPrice,TotalPrice-PaidPrice as PriceDiff,DeliverMan,"
                + " DeliverManName,DeliverMobile,DeliverComment,DeliverTime";
            string fieldTable = "[View_OrderFormDistribution]";
            string fieldOrder = "order by delivertime asc";
            // Status 24 and 25 rows must have a DeliverTime day within the range, while status 23
            // rows are included whatever their date.
            string fieldWhere = "where ((datediff(d,DeliverTime,'{0}')<=0 "
            + "and datediff(d,DeliverTime,'{1}')>=0 and Status>23 and status<=25) or Status=23)";
            fieldWhere = string.Format(fieldWhere, timeBegin.ToString("s"), timeEnd.ToString("s"));
            if (stationID > 0)
            {
                // The station filter is appended after the parenthesised OR, so it applies to both
                // branches. It matches only the exact company, with no child companies as in
                // ListByDeliveryStatus.
                fieldWhere += string.Format(" and ExpressCompanyID={0}", stationID);
            }

            // Assembles the select, the table, the WHERE text and the ORDER BY into one statement,
            // run without paging.
            strSqlCommText = "select  {0}  from {1} {2} {3}";
            strSqlCommText = string.Format(strSqlCommText, fieldShow, fieldTable, fieldWhere, fieldOrder);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSqlCommText);
        }

        public void UpdateDeliverComment(long orderID, string comment)
        {
            // Two statements in one batch write the same comment to OrderForm and to
            // orderThirdParty for the order; a null comment is stored as an empty string.
            strSqlCommText = @"Update OrderForm Set DeliverComment=@DeliverComment  where FormCode=@FormCode
Update orderThirdParty Set DeliverRemark=@DeliverComment  where FormCode=@FormCode";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSqlCommText,
                new SqlParameter("@DeliverComment", (object)comment ?? string.Empty),
                new SqlParameter("@FormCode", orderID));
        }

        /// <summary>
        /// 一次性修改配送员备注
        /// </summary>
        /// <param name="dt"></param>
        public void UpdateDataTableDeliverComment(DataTable dt)
        {
            // Writes the DeliverComment of every modified row back to OrderForm through a data
            // adapter. Only UpdateCommand is set, so rows in the Added or Deleted state make
            // Update throw; unchanged rows are skipped. Unlike UpdateDeliverComment,
            // orderThirdParty is not touched.
            using (SqlDataAdapter sda = new SqlDataAdapter())
            {
                SqlCommand updateCmd = new SqlCommand();
                SqlConnection conn = new SqlConnection(connString);
                updateCmd.Connection = conn;

                updateCmd.CommandText = "Update OrderForm Set DeliverComment=@DeliverComment  where FormCode=@FormCode";
                updateCmd.CommandType = CommandType.Text;
                SqlParameter p = new SqlParameter("@FormCode", SqlDbType.BigInt);
                // FormCode is taken from the row's original version, so a key edited in the table
                // still updates the row it was loaded from.
                p.SourceColumn = "FormCode";
                p.SourceVersion = DataRowVersion.Original;
                updateCmd.Parameters.Add(p);
                SqlParameter p1 = new SqlParameter("@DeliverComment", SqlDbType.NVarChar, 200, "DeliverComment");
                // Default resolves to the row's current value, so the edited comment is sent,
                // bounded to 200 characters by the parameter size.
                p1.SourceVersion = DataRowVersion.Default;
                updateCmd.Parameters.Add(p1);
                sda.UpdateCommand = updateCmd;
                // The adapter opens the closed connection for the update and closes it again
                // afterwards.
                sda.Update(dt);
            }

        }

        /// <summary>
        /// 验证卡券是否已经收取过
        /// </summary>
        public void CheckPaidCard(long formcode, out string cardID, out decimal needSum, out string paymentTypeID, out decimal paymentSum)
        {
            // Slot 0 takes the order, and slots 1 to 4 return the card ID, amount needed, payment
            // type ID and amount paid. Decimal slots must come back non-null, because
            // Convert.ToDecimal throws on DBNull.
            strSqlCommText = "ProcOrderPaymentCheckCard";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formcode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            cardID = parameterArr[1].Value.ToString();
            needSum = Convert.ToDecimal(parameterArr[2].Value);
            paymentTypeID = parameterArr[3].Value.ToString();
            paymentSum = Convert.ToDecimal(parameterArr[4].Value);
        }

        /// <summary>
        /// 计算订单金额
        /// </summary>
        public decimal CalculatePrice(long formcode)
        {
            // The total is computed by the procedure and returned from slot 1; nothing is summed
            // here.
            strSqlCommText = "ProcOrderDetailCalculatePrice";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formcode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToDecimal(parameterArr[1].Value);
        }

        /// <summary>
        /// 订单是否还有商品没领取
        /// </summary>
        public bool CheckDetail(long formcode)
        {
            // The first column of the procedure's first row is converted to bool, and no row
            // counts as false.
            strSqlCommText = "ProcOrderDetailCheck";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formcode;
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(obj);
        }

        /// <summary>
        /// 检查一张订单是否是换单
        /// </summary>
        public bool CheckTransfer(long formcode)
        {
            // Uses the same scalar-to-bool conversion as CheckDetail, with the answer coming from
            // the transfer-check procedure.
            strSqlCommText = "ProcOrderFormTransferCheck";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formcode;
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return Convert.ToBoolean(obj);
        }

        public SqlDataReader ViewForCheck(long formcode)
        {
            strSqlCommText = "ProcOrderFormViewForCheck";
            SqlParameter[] parameterArr = SqlHelperParameterCache.GetSpParameterSet(connString, strSqlCommText);
            parameterArr[0].Value = formcode;
            // The reader is returned open. SqlHelper closes its own connection only when the
            // reader is closed, so the caller must dispose it.
            SqlDataReader sdr = SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, strSqlCommText, parameterArr);
            return sdr;
        }

        /// <summary>
        /// 更新团购订单
        /// </summary>
        public void UpdateGroupPurchase(long orderID, string houseCode, string province, string city, string area, string areaID, string address, decimal price, decimal discount,
            decimal zhiban, decimal cixiu, List<OrderDetailInfo> details)
        {
            // All statements for one group-purchase edit go into a single text batch, sent in one
            // round trip.
            StringBuilder sb = new StringBuilder();

            // The UPDATE_GP_MAIN format receives the summed value zhiban + cixiu in its second
            // slot, for example 10 + 5 = 15. Text values pass through EscapeSql, while numbers are
            // formatted directly.
            sb.AppendLine(string.Format(UPDATE_GP_MAIN,
                price, zhiban + cixiu, EscapeSql(houseCode), discount, orderID,
                EscapeSql(province), EscapeSql(city), EscapeSql(area), EscapeSql(areaID), EscapeSql(address)));
            // INSERT_GP receives the order and the two amounts separately.
            sb.AppendLine(string.Format(INSERT_GP, orderID, zhiban, cixiu));
            foreach (OrderDetailInfo od in details)
            {
                // Adds one UpdateDetailSql statement per detail line, in list order; an empty list
                // leaves only the two main statements.
                string sql = string.Format(
                    UpdateDetailSql,
                    od.Discount, orderID, EscapeSql(od.ProductCode), EscapeSql(od.SuitCode), od.SuitSerial, od.CiXiu, od.ZhiBan);
                sb.AppendLine(sql);
            }
            // The batch runs on CurrentConnection, like the detailed UpdateDeliveryStatus
            // overload.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sb.ToString());
        }
        public void GetZhibanAndCixiu(long orderID, out decimal zhiban, out decimal cixiu)
        {
            // Both amounts start at zero and keep that value when the order has no GroupPurchase
            // row.
            zhiban = cixiu = new decimal(0);
            strSqlCommText = "select Zhiban,Cixiu from GroupPurchase where FormCode=" + orderID;

            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, strSqlCommText))
            {
                if (dr.Read())
                {
                    // The direct casts need non-null decimal columns; a DBNull value throws
                    // InvalidCastException.
                    zhiban = (decimal)dr[0];
                    cixiu = (decimal)dr[1];
                }
            }
        }
        public void AuditGroupPurchase(long orderID, int state)
        {
            // The State=0 condition means only a pending record changes, so a second audit of the
            // same order affects no rows and the first decision stays. Note the format order: {1}
            // is the state and {0} the order.
            strSqlCommText = string.Format("update GroupPurchase set state={1},AuditTime=getdate() where FormCode={0} and State=0", orderID, state);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSqlCommText);
        }
        /// <summary>
        /// 手工修改最后划账日期
        /// </summary>
        public int UpdateAccountTime(DateTime newTime, string condition)
        {
            // The condition is appended verbatim after the SET clause, so it must be a full WHERE
            // clause; an empty string updates every SendForm row. The return value is the number
            // of rows affected.
            strSqlCommText = "Update SendForm set AccountTime='" + newTime.ToString("s") + "' " + condition;
            return SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSqlCommText);
        }

    }
}
