/*
 * Reads and writes the pretreatment records of return and exchange orders: status lookups,
 * pretreatment forms, detail lines, reasons and operation logs, plus stored procedures for work
 * lists, reports, handle counters and status changes. Multi-statement writes (assigning to service
 * staff, raising priority, saving a pretreatment) build one SQL batch from format templates, bind
 * every value as a named parameter, run the batch in one transaction and then commit. These
 * writers, and CheckStatus, first read the order's type and state through GetStatusValue and
 * refuse orders in the wrong state. Most other methods put their command text in the strSQL
 * member, which every call on the same instance overwrites, and run one command.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Domain.Model.AfterSales;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.AfterSales
{
    public class ReturnReplacementPretreatmentDAL : DalBase
    {
        /// <summary>
        /// The first three values match PreStatus literals that appear in the SQL below (1 in the
        /// priority update, 3 in CheckCsReturn); the last three are written as OperateType in
        /// PretreatmentLog rows.
        /// </summary>
        public const int assignable = 1;            // 可分配
        public const int assigned = 2;              // 已分配
        public const int drawn = 3;                 // 已领取
        /// <summary>
        /// assign, advancePrioty and pretreat are formatted straight into InsertPretreatmentLogSQL,
        /// directly in AssignPretreatedToCS and as bound parameters elsewhere.
        /// </summary>
        public const int assign = 10;               // 分配
        public const int advancePrioty = 11;        // 提高优先级
        public const int pretreat = 12;             // 预处理
        private static readonly string updatePreStatusCsSQL =
            "UPDATE PretreatmentForm set PreStatus={0},CSNo = {1},HandleTimes = 0,StartTime = getdate() where ReturnsCode = {2}";
        private static readonly string InsertPretreatmentLogSQL =
            "INSERT INTO PretreatmentLog(ReturnsCode,CsNo,OperateType,IP,LogTxt) VALUES({0},{1},{2},{3},{4})";
        /// <summary>
        /// The left join keeps a row for every existing return order; with no pretreatment row
        /// PreStatus comes back as 0 and PreFrom as DBNull. A ReturnsCode that is not in
        /// ReturnsForm yields an empty table, so callers indexing Rows[0] throw.
        /// </summary>
        private static readonly string SelectPretreatmentFormSQL =
            "SELECT t1.ReturnsType,isnull(t2.PreStatus,0) PreStatus,t2.PreFrom FROM ReturnsForm t1 left join PretreatmentForm t2 on t1.ReturnsCode = t2.ReturnsCode where t1.ReturnsCode = @ReturnsCode";

        /// <summary>
        /// Besides adding 1 to Priority, this sets StartTime three days earlier (SQL Server
        /// subtracts days when an integer is taken from a datetime), puts PreStatus back to 1 and
        /// clears HandleTimes.
        /// </summary>
        private static readonly string updatePriorityFormSQL =
            "UPDATE PretreatmentForm set Priority = Priority + 1 ,starttime = starttime - 3,preStatus = 1,handletimes = 0 where ReturnsCode = {0}";

        private static readonly string InsertPretreatmentFormSQL =
            "INSERT INTO PretreatmentForm(ReturnsCode,Comment,RefundComment,PreFrom,ReturnsType) VALUES({0},{1},{2},{3},{4})";

        private static readonly string UpdatePretreatmentFormSQL =
            "UPDATE PretreatmentForm SET Comment ={0} ,RefundComment = {1},ReturnsType = {2} where ReturnsCode = {3}";

        /// <summary>
        /// Deletes every detail line of the order, whatever its CsFlag.
        /// </summary>
        private static readonly string DeletePretreatmentDetailSQL =
            "DELETE FROM PretreatmentReturnsDetail where ReturnsCode = {0}";

        private static readonly string InsertPretreatmentDetailSQL =
            "INSERT INTO PretreatmentReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,OrderAmount,size,ReturnsType) VALUES({0},{1},{2},{3},{4},{5},{6})";

        /// <summary>
        /// A line is matched on the full key of code, product, suit and suit row, so only the
        /// reason of that one line changes.
        /// </summary>
        private static readonly string updateReturnsDetailSQL =
            "UPDATE ReturnsDetail set ReasonID = {0} where ReturnsCode = {1} and ProductCode = {2} and SuitCode = {3} and SuitRowNo = {4}";
        /// <summary>
        /// 获取接单语句
        /// </summary>
        /// <param name="strQueryText"></param>
        /// <param name="returnCnt"></param>
        /// <returns></returns>
        public DataTable GetAfterSalesReceiptOrder(string strQueryText, out int returnCnt)
        {
            // The procedure returns the total row count through this parameter; it is sent with no
            // value and read back after the call.
            SqlParameter para = new SqlParameter("@ReturnCnt", SqlDbType.Int);
            para.Direction = ParameterDirection.InputOutput;

            strSQL = "ProcGetPretreatmentInfo_EX";
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@Condition",strQueryText),
                para
            };
            // This query is the only one here that uses readOnlyConnString; only the first result
            // table is returned.
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strSQL, param);

            // param[1] is the same object as para, so this reads the output the procedure set.
            returnCnt = Convert.ToInt32(param[1].Value);
            return ds.Tables[0];
        }
        /// <summary>
        /// 将预处理转给客服
        /// </summary>
        /// <param name="returnsCodeList"></param>
        /// <param name="csNo"></param>
        /// <param name="csName"></param>
        /// <param name="staffNO"></param>
        /// <param name="iP"></param>
        public void AssignPretreatedToCS(List<string> returnsCodeList,string csNo,string csName,string staffNO, string iP)
        {
            StringBuilder strSQL = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            // These four shared parameters are bound once and reused by every order's statements
            // in the batch.
            parameters.Add(CreateParameter("@CsNo", csNo));
            parameters.Add(CreateParameter("@StaffNO", staffNO));
            parameters.Add(CreateParameter("@IP", iP));
            parameters.Add(CreateParameter("@LogTxt", "分配任务给 " + csName));
            // Every status check happens before anything is sent, so one rejected order aborts the
            // whole assignment and none of the orders is changed.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();

                int returnsType;
                int PreStatus;
                DataTable statusValue;

                //验证状态
                foreach (string returnsCode in returnsCodeList)
                {
                    // The status read uses its own connection, not trans, and an unknown code
                    // makes Rows[0] throw.
                    statusValue = GetStatusValue(returnsCode);
                    returnsType = Convert.ToInt32(statusValue.Rows[0]["ReturnsType"]);
                    PreStatus = Convert.ToInt32(statusValue.Rows[0]["PreStatus"]);

                    //判断状态
                    if (((returnsType == (int)ReturnsType.Cancel) || (returnsType == (int)ReturnsType.RefundOnly)) ||
                        (PreStatus == (int)ReturnsOption.Drawn) ||
                        (PreStatus == (int)ReturnsOption.Finished) ||
                        (PreStatus == (int)ReturnsOption.ReCustomerAssigned) ||
                        (PreStatus == (int)ReturnsOption.ReEmployeeAssigned) ||
                        (PreStatus == (int)ReturnsOption.ReEmployeeReceived))
                    {
                        // Cancelled and refund-only orders, and orders already drawn, finished or
                        // in either re-assignment or receive state, are rejected here.
                        throw new PretreatmentExclusiveException("处理完成过的退货单，都不能再分配");
                    }
                    else if (PreStatus == (int)ReturnsOption.NotProcessed)
                    {
                        // Checked after the rejection above, so an order must be past NotProcessed
                        // to be assigned.
                        throw new PretreatmentExclusiveException("没有预处理的退货单，不能进行分配");
                    }

                    //更新数据
                    string returnsCodeName = "@ReturnsCode" + parameters.Count;
                    // Named from the list size so each order gets its own name: after the four
                    // shared parameters, the first order is @ReturnsCode4, the second
                    // @ReturnsCode5.
                    parameters.Add(CreateParameter(returnsCodeName, returnsCode));
                    // The new state is formatted in as a number, the staff member and order code
                    // as parameter names; the update also clears HandleTimes and restarts
                    // StartTime.
                    strSQL.AppendLine(string.Format(updatePreStatusCsSQL
                        , (int)ReturnsOption.WaitingForProcess, "@CsNo", returnsCodeName));
                    strSQL.AppendLine(string.Format(InsertPretreatmentLogSQL, returnsCodeName, "@StaffNO", assign, "@IP", "@LogTxt"));
                }

                // All updates and log inserts go to the server as one batch inside trans.
                SqlHelper.ExecuteNonQuery(trans, CommandType.Text, strSQL.ToString(), parameters.ToArray());
                // If the batch throws, Commit is never reached and the transaction is not applied.
                trans.Commit();
            }
        }
        /// <summary>
        /// 提高优先级
        /// </summary>
        /// <param name="returnsId"></param>
        /// <param name="CSNo"></param>
        /// <param name="CSIp"></param>
        public void ImprovePriority(string returnsId,string CSNo,string CSIp)
        {
            StringBuilder strSQL = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();

            //验证状态
            //业务逻辑层已验证
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();

                //更新数据
                strSQL.AppendLine(AddSqlParameters(parameters, updatePriorityFormSQL, returnsId));
                // AddSqlParameters numbers its names from the shared list, so the update uses @p0
                // and the log insert @p1 to @p5, binding returnsId twice.
                strSQL.AppendLine(AddSqlParameters(parameters, InsertPretreatmentLogSQL, returnsId, CSNo, advancePrioty, CSIp, "提高优先级"));

                // Both statements run in one batch and commit together, so the priority change is
                // never left without its log row.
                SqlHelper.ExecuteNonQuery(trans, CommandType.Text, strSQL.ToString(), parameters.ToArray());
                trans.Commit();
            }
        }
        /// <summary>
        /// 获取各个客服已分配，未领取和已领取的行记录 
        /// </summary>
        /// <param name="CSNo"></param>
        /// <param name="returnCnt"></param>
        /// <returns></returns>
        public DataTable GetAssignedPretreatedReturnReplacementInfo(string IsDraw,string CSNo,string CSIp, out int returnCnt)
        {
            // Same output pattern as GetAfterSalesReceiptOrder, but here the count is the fourth
            // parameter and the query runs on connString.
            SqlParameter para = new SqlParameter("@ReturnCnt", SqlDbType.Int);
            para.Direction = ParameterDirection.InputOutput;

            strSQL = "ProcGetAssignedPretreated_EX";
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@IsDraw",IsDraw),
                new SqlParameter("@CsId",CSNo),
                new SqlParameter("@CsIp",CSIp),
                para
            };
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSQL, param);
            // Index 3 is para, the only output parameter in the array.
            returnCnt = Convert.ToInt32(param[3].Value);
            return ds.Tables[0];
        }
        /// <summary>
        /// 获取换货详情
        /// </summary>
        /// <param name="Flag">0退换，1换货</param>
        /// <param name="returnsId">退换货单号</param>
        /// <returns></returns>
        public DataTable GetPretreatmentReturnReplacementDetail(int Flag, string returnsId)
        {
            // Flag picks what the procedure returns; only its first table is used.
            strSQL = "ProcGetPretreatmentDetail";
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@Flag", Flag),
                new SqlParameter("@ReturnsCode", returnsId)
            };
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSQL, param);
            return ds.Tables[0];
        }
        /// <summary>
        /// 保存预处理数据
        /// </summary>
        /// <param name="staffNO"></param>
        /// <param name="ip"></param>
        /// <param name="preFrom">预处理来自什么方</param>
        /// <param name="returnId"></param>
        /// <param name="remark"></param>
        /// <param name="refundment"></param>
        /// <param name="returnsTypeId"></param>
        /// <param name="returnInDetails"></param>
        /// <param name="replaceOrderDetailInfos"></param>
        /// <returns></returns>
        public void SavePretreatmentReturnReplacementInfo(string staffNO, string ip, int preFrom, string returnId, string remark, string refundment, int returnsTypeId, IList<ReturnInDetail> returnInDetails, IList<Selnotec.ERP.Model.Order.OrderDetailInfo> replaceOrderDetailInfos)
        {
            // Statements are collected in sbSQL and bound through one parameter list so they all
            // run in a single batch.
            StringBuilder sbSQL = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // A PretreatmentExclusiveException from the source check is thrown before the
                // batch runs, so nothing is written.
                SqlTransaction trans = conn.BeginTransaction();

                //查看该单是否已预处理
                //无预处理来源为null，第一次预处理，没有预处理来源
                //有预处理来源，如果是来自后台客服则不可以更改，如果来自前台客戒可以进行更改
                DataTable statusValue = GetStatusValue(returnId);
                // DBNull.ToString() gives an empty string, so both a missing pretreatment row and
                // a null PreFrom take the insert path.
                if (statusValue.Rows[0]["PreFrom"].ToString().Length == 0)
                {
                    //无预处理来源
                    sbSQL.AppendLine(AddSqlParameters(parameters, InsertPretreatmentFormSQL, returnId, remark, refundment, preFrom, returnsTypeId));
                    // A first pretreatment inserts the form and logs the pretreat operation.
                    sbSQL.AppendLine(AddSqlParameters(parameters, InsertPretreatmentLogSQL, returnId, staffNO, pretreat, ip, "预处理录入"));
                }
                else
                {
                    //有预处理来源
                    int PreFrom = Convert.ToInt32(statusValue.Rows[0]["PreFrom"]);
                    // The stored source decides, as the note above says: a pretreatment that came
                    // from the back-office service may not be changed, while one from the front end,
                    // or one with no source yet, may be rewritten by any caller.
                    if (PreFrom == (int)PretreatedFrom.NotProcess || PreFrom == (int)PretreatedFrom.Frontend)
                    {
                        //来自前台客服或者没有客户预处理过
                        sbSQL.AppendLine(AddSqlParameters(parameters, UpdatePretreatmentFormSQL, remark, refundment, returnsTypeId, returnId));
                        // On the update path the old detail lines are removed before the new ones
                        // are inserted later in the same batch, so the saved lines replace rather
                        // than add to the old set.
                        sbSQL.AppendLine(AddSqlParameters(parameters, DeletePretreatmentDetailSQL, returnId));
                        // Edits are logged with the PreStatusFlag.ModifyPreTreatment value, while
                        // first entries use the pretreat constant.
                        sbSQL.AppendLine(AddSqlParameters(parameters, InsertPretreatmentLogSQL, returnId, staffNO, (int)PreStatusFlag.ModifyPreTreatment, ip, "预处理修改 "));
                    }
                    else
                    {
                        // Any other stored source, such as the back-office service, blocks changes
                        // from every caller.
                        throw new PretreatmentExclusiveException("后台客服已经处理，不需再操作！");
                    }
                }

                //插入预处理退货明细
                foreach (ReturnInDetail returnInDetail in returnInDetails)
                {
                    // Returned items are stored with ReturnsType "0"; CsFlag is not set by this
                    // insert.
                    sbSQL.AppendLine(AddSqlParameters(parameters, InsertPretreatmentDetailSQL,
                        returnId,
                        returnInDetail.ProductCode,
                        returnInDetail.SuitCode,
                        returnInDetail.SuitRowNO,
                        returnInDetail.Amount,
                        returnInDetail.Size,
                        "0"));
                    //更新原因
                    sbSQL.AppendLine(AddSqlParameters(parameters, updateReturnsDetailSQL, 
                        returnInDetail.ReasonID,
                        returnId,
                        returnInDetail.ProductCode,
                        returnInDetail.SuitCode,
                        returnInDetail.SuitRowNO));
                }
                //插入预处理换货明细
                foreach (Selnotec.ERP.Model.Order.OrderDetailInfo replaceInfo in replaceOrderDetailInfos)
                {
                    // Replacement items are stored with ReturnsType "1" and take their row number
                    // from SuitSerial.
                    sbSQL.AppendLine(AddSqlParameters(parameters, InsertPretreatmentDetailSQL, returnId,
                        replaceInfo.ProductCode, replaceInfo.SuitCode,
                        replaceInfo.SuitSerial, replaceInfo.OrderAmount, replaceInfo.Size, "1"));
                }
                // With empty detail lists the batch holds only the form and log statements.
                SqlHelper.ExecuteNonQuery(trans, CommandType.Text, sbSQL.ToString(), parameters.ToArray());
                trans.Commit();
            }
        }
        /// <summary>
        /// 根据单号查询该单的状态值
        /// </summary>
        /// <param name="returnId"></param>
        /// <returns></returns>
        public DataTable GetStatusValue(string returnId)
        {
            // Runs on its own connection, outside any transaction a caller may hold open.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SelectPretreatmentFormSQL, CreateParameter("@ReturnsCode", returnId)).Tables[0];
        }
        /// <summary>
        /// 检查状态
        /// </summary>
        /// <param name="returnId"></param>
        /// <returns></returns>
        public int CheckStatus(string returnId)
        {
            // The checks below run in order and the first match wins: for example, a cancelled
            // order whose PreStatus is Drawn returns 2, not 5, because Drawn is tested first.
            DataTable statusValue = GetStatusValue(returnId);
            int result;

            //状态返回值
            //0 正常，1换货，2已分配，3已退款，领取，4已完成，5已取消
            //6客户验货分配，7客服验货分配，8客服验货完成，9
            int returnsType = Convert.ToInt32(statusValue.Rows[0]["ReturnsType"]);   //退换类型
            int PreStatus = Convert.ToInt32(statusValue.Rows[0]["PreStatus"]);   //处理状态
            //以客服名义领取的换货
            if (PreStatus == (int)ReturnsOption.Drawn)
            {
                result = 2;      //已分配
            }
            //以下情况不能进行预处理操作
            else if (((returnsType == (int)ReturnsType.Cancel) || (returnsType == (int)ReturnsType.RefundOnly))
                || (PreStatus == (int)ReturnsOption.ReCustomerAssigned)
                    || (PreStatus == (int)ReturnsOption.ReEmployeeAssigned)
                        || (PreStatus == (int)ReturnsOption.ReEmployeeReceived)
                            || (PreStatus == (int)ReturnsOption.OrderCancle))
            {
                // Cancel or refund-only orders and the re-assignment, re-receive and order-cancel
                // states all map to 5.
                result = 5;          //已取消
            }
            //未处理
            else if (PreStatus == (int)ReturnsOption.NotProcessed)
            {
                // Orders with no pretreatment row reach this branch only if
                // ReturnsOption.NotProcessed equals the 0 that the query puts in for a missing
                // row.
                result = 0;      //处理类型  0 为正常      
            }
            // 处理类型为处理中
            else if (PreStatus == (int)ReturnsOption.Processing)
            {
                result = 3;      // 已领取
            }
            // 已完成
            else if (PreStatus == (int)ReturnsOption.Completed)
            {
                result = 4;      //处理类型  换货4
            }
            else if (PreStatus == (int)ReturnsOption.Finished)
            {
                // Finished maps to 6.
                result = 6;
            }
            //正常
            else
            {
                // Every PreStatus not tested above falls through to 1.
                result = 1;      //正常
            }
            return result;
        }


        /// <summary>
        /// 取得所有的还货员信息
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable GetCSId(DateTime beginTime, DateTime endTime)
        {
            // The range includes beginTime and excludes endTime, and each staff number with a form
            // in the range is listed once.
            strSQL = "select distinct(CSNo) as CSNo from PretreatmentForm where CSNo is not null and PreTime >= @BeginTime and PreTime < @EndTime";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL,
                new SqlParameter("@BeginTime", beginTime),
                new SqlParameter("@EndTime", endTime)).Tables[0];
        }
        /// <summary>
        /// 根据时间和CSNo获取最终数据
        /// </summary>
        /// <param name="CSNo"></param>
        /// <param name="DateFrom"></param>
        /// <param name="DateTo"></param>
        /// <returns></returns>
        public DataTable GetReportDetailByCSIdAndDate(string CSNo, DateTime DateFrom, DateTime DateTo)
        {
            // Report for one staff member over a time range, computed by the stored procedure;
            // only the first table is returned.
            strSQL = "ProcPretreatmentCSReport";
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@CSNo",CSNo),
                new SqlParameter("@BeginTime",DateFrom),
                new SqlParameter("@EndTime",DateTo)
            };
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSQL, param).Tables[0];
        }
        /// <summary>
        /// 根据时间获取最终数据
        /// </summary>
        /// <param name="DateFrom"></param>
        /// <param name="DateTo"></param>
        /// <returns></returns>
        public DataTable GetReportDetailByDate(DateTime DateFrom, DateTime DateTo)
        {
            // Same range parameters without a staff filter; GetReportDetailByDateNew passes the
            // same values to a different procedure.
            strSQL = "ProcPretreatmentTotalReport";
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@BeginTime",DateFrom),
                new SqlParameter("@EndTime",DateTo)
            };
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSQL, param).Tables[0];
        }
        /// <summary>
        /// 根据时间查找数据,新报表
        /// </summary>
        /// <param name="DateFrom"></param>
        /// <param name="DateTo"></param>
        /// <returns></returns>
        public DataTable GetReportDetailByDateNew(DateTime DateFrom, DateTime DateTo)
        {
            strSQL = "ProcPretreatmentTotalReportNew";
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@BeginTime",DateFrom),
                new SqlParameter("@EndTime",DateTo)
            };
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strSQL, param).Tables[0];
        }
        /// <summary>
        /// 取得预处理退换货的日志
        /// </summary>
        /// <param name="returnsId"></param>
        /// <returns></returns>
        public DataTable GetPretreatmentLog(string returnsId)
        {
            // The left join keeps log rows whose CSNo has no matching Employee, with a null
            // EmployeeName.
            strSQL = "select e.EmployeeName as EmployeeName,p.LogTxt as LogTxt,p.LogTime as LogTime from PretreatmentLog p left join Employee e on p.CSNo = e.EmployeeNo where p.ReturnsCode = @ReturnsCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL, CreateParameter("@ReturnsCode", returnsId)).Tables[0];
        }
        /// <summary>
        /// 增加接单计数器
        /// </summary>
        /// <param name="returnId"></param>
        /// <param name="logTxt"></param>
        /// <param name="csNo"></param>
        /// <param name="ip"></param>
        /// <returns>增加后的次数返回</returns>
        public int AddHandleTimes(string returnId,string logTxt,string csNo,string ip)
        {
            // The procedure writes the counter after the increment into this output parameter.
            SqlParameter sp = new SqlParameter("@ReturnInfo", SqlDbType.Int);
            strSQL = "ProcAddHandleTimes";
            sp.Direction = ParameterDirection.InputOutput;
            SqlParameter[] spParameters = new SqlParameter[] {
                new SqlParameter("@ReturnsCode", returnId) ,
                new SqlParameter("@LogTxt", logTxt),
                new SqlParameter("@CSNo", csNo),
                new SqlParameter("@IP", ip),
                sp
            };
            // The scalar result is ignored; only the output parameter matters.
            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strSQL, spParameters);
            // spParameters[4] is sp.
            return Convert.ToInt32(spParameters[4].Value);
        }
        /// <summary>
        /// 更新预处理状态
        /// </summary>
        /// <param name="returnsId"></param>
        /// <param name="returnsType"></param>
        public void UpdatePreStatus(string returnsId, int returnsType, string staffNO, string IP)
        {
            // The new state is chosen by the procedure from returnsType; this method only passes
            // the values along.
            strSQL = "ProcUpdatePretreateFormStatus";
            SqlParameter[] param = new SqlParameter[]{new SqlParameter("@ReturnsId",returnsId),
            new SqlParameter("@ReturnsType",returnsType),
            new SqlParameter("@CsNo",staffNO),
            new SqlParameter("@IP",IP)
            };
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSQL, param);
        }
        /// <summary>
        /// 删除指定退换货单的预处理记录
        /// </summary>
        /// <param name="returnsId"></param>
        public void DeletePretreatmentDetailsByReturnsId(string returnsId)
        {
            // Only back-office lines (CsFlag 1) are removed; front-end lines with CsFlag 0 remain.
            strSQL = "DELETE FROM PretreatmentReturnsDetail WHERE ReturnsCode = @ReturnsCode AND CsFlag = 1";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSQL, CreateParameter("@ReturnsCode", returnsId));
        }
        /// <summary>
        /// 保存退换货详情
        /// </summary>
        /// <param name="returnsId"></param>
        /// <param name="productId"></param>
        /// <param name="suitId"></param>
        /// <param name="suitRowNo"></param>
        /// <param name="orderAmount"></param>
        /// <param name="size"></param>
        /// /// <param name="returnType">0 退货，1 换货</param>
        /// <param name="csFlag">0 前台客服，1 后台客服</param>
        public void SaveReturnReplaceInfo(string returnsId,string productId,string suitId,int suitRowNo,int orderAmount,string size,int returnType,int csFlag)
        {
            // ReturnsType takes the caller's returnType: 0 for a return line, 1 for an exchange line.
            strSQL = @"INSERT INTO PretreatmentReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,OrderAmount,size,ReturnsType,CsFlag) VALUES(@ReturnsCode,@ProductCode,@SuitCode,@SuitRowNo,@OrderAmount,@Size,@ReturnsType,@CsFlag)";
            // Unlike the batch insert in SavePretreatmentReturnReplacementInfo, this sets CsFlag
            // explicitly, so it can write back-office lines that
            // DeletePretreatmentDetailsByReturnsId later removes.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSQL,
                CreateParameter("@ReturnsCode", returnsId),
                CreateParameter("@ProductCode", productId),
                CreateParameter("@SuitCode", suitId),
                new SqlParameter("@SuitRowNo", suitRowNo),
                new SqlParameter("@OrderAmount", orderAmount),
                CreateParameter("@Size", size),
                new SqlParameter("@ReturnsType", returnType),
                new SqlParameter("@CsFlag", csFlag));
        }
        /// <summary>
        /// 保存退换货类型
        /// </summary>
        /// <param name="returnsId"></param>
        /// <param name="returnsType"></param>      
        public void UpdateReturnReplaceType(string returnsId, int returnsType)
        {
            // Changes only the pretreatment form, not ReturnsForm.ReturnsType.
            strSQL = "UPDATE PretreatmentForm SET ReturnsType = @ReturnsType where ReturnsCode = @ReturnsCode";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSQL,
                new SqlParameter("@ReturnsType", returnsType),
                CreateParameter("@ReturnsCode", returnsId));
        }
        /// <summary>
        /// 检查是否已经入库
        /// </summary>
        /// <param name="returnId"></param>
        /// <returns></returns>
        public bool IsReturnInHouse(string returnId)
        {
            // When no row matches, ExecuteScalar returns null and Convert.ToInt32(null) gives 0,
            // so the method returns false.
            strSQL = "SELECT Status FROM ReturnsForm where ReturnsCode = @ReturnsCode";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSQL, CreateParameter("@ReturnsCode", returnId));
            // Only a Status of exactly 1 counts as in the warehouse.
            if (Convert.ToInt32(result) == 1)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 检查是否要插入预处理数据
        /// </summary>
        /// <param name="returnId"></param>
        /// <returns></returns>
        public bool IsPretreatment(string returnId)
        {
            // Counts only front-end lines (CsFlag 0), so back-office lines alone make this false.
            strSQL = "SELECT count(1) FROM PretreatmentReturnsDetail where ReturnsCode = @ReturnsCode and CsFlag = 0";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSQL, CreateParameter("@ReturnsCode", returnId));
            if (Convert.ToInt32(result) > 0)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 获取预处理详情
        /// </summary>
        /// <param name="returnsId"></param>
        /// <returns></returns>
        public DataTable GetPretreatmentInfoByReturnsId(string returnsId)
        {
            // Returns the same front-end lines that IsPretreatment counts.
            strSQL = "SELECT ProductCode,SuitCode,SuitRowNo,OrderAmount,SIZE,ReturnsType FROM PretreatmentReturnsDetail WHERE ReturnsCode = @ReturnsCode AND CsFlag = 0";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL, CreateParameter("@ReturnsCode", returnsId)).Tables[0];
        }
        /// <summary>
        /// 获取目前处理次数
        /// </summary>
        /// <param name="returnsId"></param>
        /// <returns></returns>
        public int GetAddHandleTimesResult(string returnsId)
        {
            // Reads the counter without changing it, through the same output pattern as
            // AddHandleTimes.
            strSQL = "ProcGetHandleTimes";
            SqlParameter sp = new SqlParameter("@ReturnInfo", SqlDbType.Int);
            sp.Direction = ParameterDirection.InputOutput;
            SqlParameter[] spParameters = new SqlParameter[] {
                new SqlParameter("@ReturnsId", returnsId) ,
               sp
            };
            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strSQL, spParameters);
            // spParameters[1] is sp.
            return Convert.ToInt32(spParameters[1].Value);
        }
        /// <summary>
        /// 引用存储过程ChangePretreatmentStatus_EX1。 用来改
        /// 变预处理状态
        /// </summary>
        /// <param name="returnsId">退换货ID</param>
        /// <param name="statusValue">状态值</param>
        /// <param name="staffNO">预处理员ID</param>
        /// <param name="IP">IP地址</param>
        public int ChangePretreatmentStatus(string returnsId, int statusValue, string staffNO, string IP)
        {
            // Calls the procedure ChangePretreatmentStatus_EX1 and returns its scalar result.
            strSQL = "ChangePretreatmentStatus_EX1";
             int i;
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("@ReturnsCode", returnsId),
                new SqlParameter("@statusValue", statusValue),
                new SqlParameter("@CSNo", staffNO),
                new SqlParameter("@IP", IP)
            };
           // A null result converts to 0.
           i= Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strSQL, param));

           return i;

          
        }
        /// <summary>
        /// 是否需要配送退款
        /// </summary>
        /// <param name="returnsId"></param>
        /// <returns></returns>
        public bool IsNeedCreteRefund(string returnsId)
        {
            // True only when the form has PreStatus 7 and the order in ReturnsForm has returnstype
            // 0; the nolock hint applies only to PretreatmentForm.
            strSQL = @"select count(1) from PretreatmentForm T1 (nolock) 
						INNER JOIN dbo.ReturnsForm T2 ON T1.ReturnsCode = T2.ReturnsCode
						where T1.ReturnsCode=@ReturnsCode and prestatus=7
						AND T2.returnstype=0";
            SqlParameter sp = new SqlParameter("@ReturnsCode",returnsId);

            // With no such row the count is 0 and the method returns false.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, strSQL, sp)) > 0;
        }
        /// <summary>
        /// 获取可退金额
        /// </summary>
        /// <param name="returnsId"></param>
        /// <returns></returns>
        public decimal GetCanRefundMoney(string returnsId)
        {
            strSQL = "ProcGetCanRefundMoney";
            SqlParameter sp = new SqlParameter("@ReturnsCode", returnsId);
            // A null scalar converts to 0.
            return Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strSQL, sp));
        }
        /// <summary>
        /// 验证是否已领取
        /// </summary>
        /// <param name="returnId"></param>
        /// <param name="staffNO"></param>
        /// <returns></returns>
        public int CheckCsReturn(string returnId, string staffNO)
        {
            // Matches an order drawn by this staff member (PreStatus 3) or one in PreStatus 6 for
            // anyone, and only when StartTime is not in the future.
            strSQL = 
@"select count(*) from pretreatmentForm where ReturnsCode = @ReturnsCode and ((CSNo = @CSNo and PreStatus = 3) or PreStatus = 6) and StartTime <= getdate() ";
            // Returns the count itself, so 0 means no matching form.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, strSQL,
                CreateParameter("@ReturnsCode", returnId),
                CreateParameter("@CSNo", staffNO)));
        }
        /// <summary>
        /// 不退该退换货
        /// </summary>
        /// <param name="returnId"></param>
        /// <param name="staffNO"></param>
        public void CancelReturn(string returnId, string staffNO, string IP)
        {
            // All changes for declining the return are made by the procedure.
            strSQL = "ProcCancelReturn";
            SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("@ReturnsCode",returnId),
                new SqlParameter("@CsNo",staffNO),
                new SqlParameter("@IP",IP)
            };
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSQL, param);
        }

        /// <summary>
        /// Null becomes an empty string rather than DBNull, so a null value is stored as '' in text
        /// columns.
        /// </summary>
        private static SqlParameter CreateParameter(string name, object value)
        {
            return new SqlParameter(name, value ?? string.Empty);
        }

        /// <summary>
        /// Binds each value as a parameter and fills the template slots with the parameter names,
        /// in the order the values are given.
        /// </summary>
        private static string AddSqlParameters(List<SqlParameter> parameters, string sqlFormat, params object[] values)
        {
            object[] names = new object[values.Length];
            for (int index = 0; index < values.Length; index++)
            {
                // Numbering from the list size keeps names unique across calls sharing one list:
                // with three parameters already present, the next values become @p3, @p4 and so
                // on.
                string name = "@p" + parameters.Count;
                parameters.Add(CreateParameter(name, values[index]));
                names[index] = name;
            }
            // The returned text holds only parameter names in place of values, for example "...
            // where ReturnsCode = @p0".
            return string.Format(sqlFormat, names);
        }
    }
}
