/*
 * Creates, updates and queries refund records in the Refund table through stored procedures and
 * inline SQL, and writes a matching refund log entry whenever a refund is inserted or edited. The
 * insert paths run the insert procedure, read the new refund ID from its output parameter, copy
 * that ID onto the supplied log model and then write the log through the shared RefundLog data
 * object. The log write happens under a unit of work, on the caller's current connection, or
 * inside a SqlTransaction opened here. Query methods return readers, data sets or scalar values,
 * and some also return totals through output parameters. Before each execution the procedure name
 * or SQL text is stored in m_spName, which then supplies the command text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Transactions;
using Selnotec.ERP.Model.Financy;
using System.Collections.Generic;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 退款单，数据库CRUD类。
    /// </summary>
    public class Refund : DalBase
    {
        /// <summary>
        /// Refund log data object shared by the Add overloads, AddWithoutUnitWork, Edit and
        /// FinanceEdit, so each refund insert or edit can write its log row.
        /// </summary>
        Selnotec.ERP.DAL.Finance.RefundLog mRefundLogData = new Selnotec.ERP.DAL.Finance.RefundLog();

        /// <summary>
        /// 新增退款单。
        /// </summary>
        /// <param name="pFormCode">订单ID。</param>
        /// <param name="pNoticeCode">异常留言单的单据编号。</param>
        /// <param name="pRefundType">退款方式。</param>
        /// <param name="pRefundTime">退款时间。</param>
        /// <param name="pRefunder">退款人。</param>
        /// <param name="pRefundAddr">退款人的地址。</param>
        /// <param name="pPostalCode">退款人的邮编。</param>
        /// <param name="pInputMan">录入人编号。</param>
        /// <param name="pInputManName">录入人姓名</param>
        /// <param name="pGatherSum">退款金额。</param>
        /// <param name="pRemark">退款备注。</param>
        /// <param name="pPhone">退款人的母机。</param>
        /// <param name="pMobile">退款人的手机。</param>
        /// <param name="pPoundage">手续费。（如果没有手续费，此字段不会被使用。）</param>
        /// <param name="pUserID">客户的ID。</param>
        /// <param name="pType">1为审核后,2为退运费</param>
        /// <param name="pUserName">客户的登录名。</param>
        /// <returns>新增的退款单的ID。</returns>
        public int Add(long pFormCode, string pNoticeCode, int pRefundType,
            DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode,
            string pInputMan, string pInputManName, decimal pGatherSum, string pRemark, string pPhone, string pMobile,
            decimal pPoundage, int pUserID, string pUserName, int pType, string BankName, string OpenAccountBank, string AccountNumber)
        {
            // The parameter set is found from the stored procedure's own definition, so the
            // positional assignments below must follow the procedure's parameter order exactly.
            this.m_spName = "ProcRefundInsertEx1";
            // The parameter array is looked up by connection string and procedure name, and each
            // slot is then filled by index rather than by name.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            parms[0].Value = pFormCode;
            parms[1].Value = pNoticeCode;
            parms[2].Value = pRefundType;
            parms[3].Value = pRefundTime;
            parms[4].Value = pRefunder;
            parms[5].Value = pRefundAddr;
            parms[6].Value = pPostalCode;
            parms[7].Value = pInputMan;
            parms[8].Value = pInputManName;
            parms[9].Value = pGatherSum;
            parms[10].Value = pRemark;
            parms[11].Value = pPhone;
            parms[12].Value = pMobile;
            parms[13].Value = pPoundage;
            parms[14].Value = pUserID;
            parms[15].Value = pUserName;
            // Index 16 is skipped because that slot is read after execution as the new refund ID,
            // so it is treated as the procedure's output parameter; the remaining inputs continue
            // from 17.
            parms[17].Value = pType;
            parms[18].Value = BankName;
            parms[19].Value = OpenAccountBank;
            parms[20].Value = AccountNumber;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.m_spName, parms);
            // The new ID is read from the output slot only after ExecuteNonQuery returns; if the
            // procedure leaves it NULL, Convert.ToInt32 turns DBNull into an exception rather than
            // 0.
            return System.Convert.ToInt32(parms[16].Value);
        }

        /// <summary>
        /// 新增退款单（事务）。
        /// </summary>
        /// <param name="pFormCode">订单ID。</param>
        /// <param name="pNoticeCode">异常留言单的单据编号。</param>
        /// <param name="pRefundType">退款方式。</param>
        /// <param name="pRefundTime">退款时间。</param>
        /// <param name="pRefunder">退款人。</param>
        /// <param name="pRefundAddr">退款人的地址。</param>
        /// <param name="pPostalCode">退款人的邮编。</param>
        /// <param name="pInputMan">录入人编号。</param>
        /// <param name="pInputManName">录入人姓名。</param>
        /// <param name="pGatherSum">退款金额。</param>
        /// <param name="pRemark">退款备注。</param>
        /// <param name="pPhone">退款人的母机。</param>
        /// <param name="pMobile">退款人的手机。</param>
        /// <param name="pPoundage">手续费。（如果没有手续费，此字段不会被使用。）</param>
        /// <param name="pUserID">客户的ID。</param>
        /// <param name="pType">1为审核后,2为退运费</param>
        /// <param name="pUserName">客户的登录名。</param>
        /// <returns>新增的退款单的ID。</returns>
        public int Add(long pFormCode, string pNoticeCode, int pRefundType,
            DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode,
            string pInputMan, string pInputManName, decimal pGatherSum, string pRemark, string pPhone, string pMobile,
            decimal pPoundage, int pUserID, string pUserName, int pType,
             string mBankName, string mOpenAccountBank, string mAccountNumber, string mReturnsCode , RefundLog modelRefundLog
            )
        {
            // Stays 0 unless the insert produces a positive ID, so a caller can treat 0 as no
            // refund created.
            int result = 0;
            // Obtains a unit of work from the service locator with the default definition; the
            // insert and the log write both happen inside this using block.
            using (Selnotec.Domain.Repository.IUnitOfWork uow = Selnotec.Common.ServiceLocator.GetObject<Selnotec.Domain.Repository.IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(Selnotec.Services.UnitOfWorkDefinition.DefaultDefinition))
            {
                // Uses the extended insert procedure, which also takes the returns code that the
                // first overload does not send.
                this.m_spName = "ProcRefundInsertEx2";
                // The output parameter for the new ID is built by hand, and its position in the
                // array (index 16) is what the read after execution relies on.
                SqlParameter prm = new SqlParameter("@RefundId", DbType.Int32);
                prm.Direction = ParameterDirection.Output;
                // Parameters are bound by name here, so their order in the array matters only for
                // the index 16 lookup of the output value.
                SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@FormCode", pFormCode),
                        new SqlParameter("@NoticeCode", pNoticeCode),
                        new SqlParameter("@RefundType", pRefundType),
                        new SqlParameter("@RefundTime", pRefundTime),
                        new SqlParameter("@Refunder", pRefunder),
                        new SqlParameter("@RefundAddr", pRefundAddr),
                        new SqlParameter("@PostalCode", pPostalCode),
                        new SqlParameter("@InputMan", pInputMan),
                        new SqlParameter("@InputManName", pInputManName),
                        new SqlParameter("@GatherSum", pGatherSum),
                        new SqlParameter("@Remark", pRemark),
                        new SqlParameter("@phone", pPhone),
                        new SqlParameter("@mobile", pMobile),
                        new SqlParameter("@poundage", pPoundage),
                        new SqlParameter("@userID", pUserID),
                        new SqlParameter("@userName", pUserName),
                        prm,
                        new SqlParameter("@Type", pType),
                              new  SqlParameter("@BankName", mBankName)     ,
                        new  SqlParameter("@OpenAccountBank", mOpenAccountBank)     ,
                        new  SqlParameter("@AccountNumber", mAccountNumber),
                        new  SqlParameter("@ReturnsCode", mReturnsCode)
                        };

                // Runs on CurrentConnection instead of the connection string, so the insert and
                // the log write below share the same connection.
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.m_spName, parms);
                // Copies the new refund ID onto the log model, which links the log row to the
                // refund just inserted.
                modelRefundLog.RefundID = System.Convert.ToInt32(parms[16].Value);
                //退款记录
                if (modelRefundLog.RefundID > 0)
                {
                    // Notes whether the connection was closed before the log write, so that only a
                    // connection opened here is closed again in the finally block.
                    bool isAutoOpen = CurrentConnection.State != ConnectionState.Open ? true : false;
                    if (isAutoOpen)
                    {
                        CurrentConnection.Open();
                    }
                    try
                    {
                        // Passing null means the log write is given no SqlTransaction object and
                        // runs on its own.
                        mRefundLogData.Add(modelRefundLog, null);
                    }
                    catch
                    {
                        throw;
                    }
                    finally
                    {
                        // A connection that was already open on entry is left open for the caller;
                        // only one opened in this method is closed.
                        if (isAutoOpen)
                        {
                            CurrentConnection.Close();
                        }
                    }
                   
                    // The result is set only after the log write returns, so an exception from it
                    // skips both this line and Complete below.
                    result = modelRefundLog.RefundID;
                };
                // Complete is reached even when the ID is not positive and no log was written; it
                // is skipped only when an earlier step throws.
                uow.Complete();
            }

            // Returns the new refund ID, or 0 when the procedure produced no positive ID.
            return result;

        }

        /// <summary>
        /// 新增退款单（事务）（不带事务头）。
        /// </summary>
        /// <param name="pFormCode">订单ID。</param>
        /// <param name="pNoticeCode">异常留言单的单据编号。</param>
        /// <param name="pRefundType">退款方式。</param>
        /// <param name="pRefundTime">退款时间。</param>
        /// <param name="pRefunder">退款人。</param>
        /// <param name="pRefundAddr">退款人的地址。</param>
        /// <param name="pPostalCode">退款人的邮编。</param>
        /// <param name="pInputMan">录入人编号。</param>
        /// <param name="pInputManName">录入人姓名。</param>
        /// <param name="pGatherSum">退款金额。</param>
        /// <param name="pRemark">退款备注。</param>
        /// <param name="pPhone">退款人的母机。</param>
        /// <param name="pMobile">退款人的手机。</param>
        /// <param name="pPoundage">手续费。（如果没有手续费，此字段不会被使用。）</param>
        /// <param name="pUserID">客户的ID。</param>
        /// <param name="pType">1为审核后,2为退运费</param>
        /// <param name="pUserName">客户的登录名。</param>
        /// <returns>新增的退款单的ID。</returns>
        public int AddWithoutUnitWork(long pFormCode, string pNoticeCode, int pRefundType,
            DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode,
            string pInputMan, string pInputManName, decimal pGatherSum, string pRemark, string pPhone, string pMobile,
            decimal pPoundage, int pUserID, string pUserName, int pType,
             string mBankName, string mOpenAccountBank, string mAccountNumber, string mReturnsCode, RefundLog modelRefundLog
            )
        {
            // Stays 0 unless the insert returns a positive ID.
            int result = 0;
            this.m_spName = "ProcRefundInsertEx2";

            // Same parameter list as the unit-of-work overload, built by GetParms, with the output
            // ID at index 16.
            SqlParameter[] parms = GetParms(pFormCode, pNoticeCode, pRefundType, pRefundTime, pRefunder, pRefundAddr, pPostalCode, pInputMan, pInputManName, pGatherSum, pRemark, pPhone, pMobile, pPoundage, pUserID, pUserName, pType, mBankName, mOpenAccountBank, mAccountNumber, mReturnsCode);

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.m_spName, parms);
            // The ID is read from index 16, the output parameter GetParms puts in that position.
            modelRefundLog.RefundID = System.Convert.ToInt32(parms[16].Value);
            //退款记录
            if (modelRefundLog.RefundID > 0)
            {
                // Logs without a unit of work, so whether the insert and the log commit together
                // depends on the caller's surrounding context.
                mRefundLogData.AddWithoutUnitWork(modelRefundLog);
                result = modelRefundLog.RefundID;
            };

            // Returns the new ID, or 0 if the procedure produced no positive ID.
            return result;
        }

        /// <summary>
        /// 获取参数对象。
        /// </summary>
        /// <param name="pFormCode">订单ID。</param>
        /// <param name="pNoticeCode">异常留言单的单据编号。</param>
        /// <param name="pRefundType">退款方式。</param>
        /// <param name="pRefundTime">退款时间。</param>
        /// <param name="pRefunder">退款人。</param>
        /// <param name="pRefundAddr">退款人的地址。</param>
        /// <param name="pPostalCode">退款人的邮编。</param>
        /// <param name="pInputMan">录入人编号。</param>
        /// <param name="pInputManName">录入人姓名。</param>
        /// <param name="pGatherSum">退款金额。</param>
        /// <param name="pRemark">退款备注。</param>
        /// <param name="pPhone">退款人的母机。</param>
        /// <param name="pMobile">退款人的手机。</param>
        /// <param name="pPoundage">手续费。（如果没有手续费，此字段不会被使用。）</param>
        /// <param name="pUserID">客户的ID。</param>
        /// <param name="pType">1为审核后,2为退运费</param>
        /// <param name="pUserName">客户的登录名。</param>
        /// <returns>参数对象。</returns>
        private SqlParameter[] GetParms(long pFormCode, string pNoticeCode, int pRefundType,
            DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode,
            string pInputMan, string pInputManName, decimal pGatherSum, string pRemark, string pPhone, string pMobile,
            decimal pPoundage, int pUserID, string pUserName, int pType,
             string mBankName, string mOpenAccountBank, string mAccountNumber, string mReturnsCode
            )
        {
            // Output parameter that receives the new refund ID from the insert procedure.
            SqlParameter prm = new SqlParameter("@RefundId", DbType.Int32);
            prm.Direction = ParameterDirection.Output;
            // Callers read the output value from index 16 of this array, so inserting or removing
            // an element before prm shifts that index and breaks the ID read.
            return new SqlParameter[] { new SqlParameter("@FormCode", pFormCode),
                        new SqlParameter("@NoticeCode", pNoticeCode),
                        new SqlParameter("@RefundType", pRefundType),
                        new SqlParameter("@RefundTime", pRefundTime),
                        new SqlParameter("@Refunder", pRefunder),
                        new SqlParameter("@RefundAddr", pRefundAddr),
                        new SqlParameter("@PostalCode", pPostalCode),
                        new SqlParameter("@InputMan", pInputMan),
                        new SqlParameter("@InputManName", pInputManName),
                        new SqlParameter("@GatherSum", pGatherSum),
                        new SqlParameter("@Remark", pRemark),
                        new SqlParameter("@phone", pPhone),
                        new SqlParameter("@mobile", pMobile),
                        new SqlParameter("@poundage", pPoundage),
                        new SqlParameter("@userID", pUserID),
                        new SqlParameter("@userName", pUserName),
                        prm,
                        new SqlParameter("@Type", pType),
                        new  SqlParameter("@BankName", mBankName)     ,
                        new  SqlParameter("@OpenAccountBank", mOpenAccountBank)     ,
                        new  SqlParameter("@AccountNumber", mAccountNumber),
                        new  SqlParameter("@ReturnsCode", mReturnsCode)
                        };
        }
            
        /// <summary>
        /// 修改退款单的单据状态字段状态（不带事务）。
        /// </summary>
        /// <param name="pRefundID">退款单的ID。</param>
        /// <param name="pStatus">退款单的单据状态Status字段的新状态。</param>
        public void UpdateStatusWithoutUnitWork(int pRefundID, int pStatus)
        {
            // Builds named, typed parameters instead of the cached set, and runs on
            // CurrentConnection so it follows the caller's connection.
            this.m_spName = "ProcRefundUpdateStatus";
            List<SqlParameter> list = new List<SqlParameter>();
            SqlParameter param1 = new SqlParameter("@RefundID", SqlDbType.Int);
            param1.Value = pRefundID;
            list.Add(param1);
            SqlParameter param2 = new SqlParameter("@Status", SqlDbType.Int);
            param2.Value = pStatus;
            list.Add(param2);
            // Sends only the ID and the new status; nothing is returned and no log row is written.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.m_spName, list.ToArray());
        }

        /// <summary>
        /// 删除退款单。
        /// </summary>
        /// <param name="pRefundID">退款单的ID。</param>
        public void Delete(int pRefundID)
        {
            // Deletes by ID on a new connection from the connection string; the log rows are not
            // touched here.
            this.m_spName = "ProcRefundDelete";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            parms[0].Value = pRefundID;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.m_spName, parms);

        }
        /// <summary>
        /// 修改退款单的单据状态字段状态。
        /// </summary>
        /// <param name="pRefundID">退款单的ID。</param>
        /// <param name="pStatus">退款单的单据状态Status字段的新状态。</param>
        public void UpdateStatus(int pRefundID, int pStatus)
        {
            // Same procedure as UpdateStatusWithoutUnitWork, but with cached positional parameters
            // on its own connection.
            this.m_spName = "ProcRefundUpdateStatus";
            // Index 0 takes the refund ID and index 1 the status, matching the procedure's
            // parameter order.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            parms[0].Value = pRefundID;
            parms[1].Value = pStatus;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.m_spName, parms);
        }

        /// <summary>
        /// 修改退款单。
        /// </summary>
        /// <param name="pRefundID">退款单ID</param>
        /// <param name="pRefundType">退款方式</param>
        /// <param name="pRefundTime">退款时间</param>
        /// <param name="pRefunder">退款人</param>
        /// <param name="pRefundAddr">退款人地址</param>
        /// <param name="pPostalCode">退款人邮编</param>
        /// <param name="pInputMan">录入人</param>
        /// <param name="pInputManName">录入人姓名</param>
        /// <param name="pGatherSum">退款金额</param>
        /// <param name="pRemark">备注</param>
        /// <param name="pPhone">退款人电话</param>
        /// <param name="pMobile">退款人手机</param>
        /// <param name="pPoundage">手续费</param>
        /// <param name="pUserID">用户ID</param>
        /// <param name="pUserName">用户名</param>
        /// <param name="pAbnormityAnswer">异常应答</param>
        /// <param name="pType">类型</param>
        public void Edit(int pRefundID, int pRefundType,
            DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode, string pInputMan, string pInputManName,
            decimal pGatherSum, string pRemark, string pPhone, string pMobile, decimal pPoundage, int pUserID, string pUserName,
            string pAbnormityAnswer, int pType,
            string BankName, string OpenAccountBank, string AccountNumber, Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {
            // Updates the refund and writes a log row inside one SqlTransaction opened on a new
            // connection.
            this.m_spName = "ProcRefundUpdate";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            // Positional slots 0 to 15 must match ProcRefundUpdate's parameter order; the input
            // man, user ID and user name arguments are not assigned to any slot.
            parms[0].Value = pRefundID;
            parms[1].Value = pRefundType;
            parms[2].Value = pRefundTime;
            parms[3].Value = pRefunder;
            parms[4].Value = pRefundAddr;
            parms[5].Value = pPostalCode;
            parms[6].Value = pGatherSum;
            parms[7].Value = pRemark;
            parms[8].Value = pPhone;
            parms[9].Value = pMobile;
            parms[10].Value = pPoundage;
            parms[11].Value = pAbnormityAnswer;
            parms[12].Value = pType;
            parms[13].Value = BankName;
            parms[14].Value = OpenAccountBank;
            parms[15].Value = AccountNumber;

            // The using block disposes the connection on exit, including when an exception escapes
            // before Commit.
            using (SqlConnection conn = new SqlConnection(this.connString))
            {
                conn.Open();
                // The update and the log write both receive this transaction, so they commit
                // together or not at all.
                SqlTransaction tran = conn.BeginTransaction();
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, this.m_spName, parms);

                // Links the log row to the refund being edited by copying the caller's refund ID
                // onto the model.
                modelRefundLog.RefundID = pRefundID;
                mRefundLogData.Add(modelRefundLog, tran);
                // Commit runs only after both the update and the log write return without
                // throwing.
                tran.Commit();
            }
        }

        /// <summary>
        /// 查看退款单。
        /// </summary>
        /// <param name="pRefundID">退款单ID.</param>
        /// <returns>查询到的退款单。</returns>
        public SqlDataReader View(int pRefundID)
        {
            // Returns the single refund identified by the ID through the view procedure.
            this.m_spName = "ProcRefundView";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            parms[0].Value = pRefundID;
            // The reader keeps the connection SqlHelper opened for it, so the caller must close
            // the reader to release that connection.
            return SqlHelper.ExecuteReader(this.connString, CommandType.StoredProcedure, this.m_spName, parms);
        }

        #region 分页
        /// <summary>
        /// 根据条件分页查询退款单。
        /// </summary>
        /// <param name="condition">SQL查询条件语句。</param>
        /// <param name="pageSize">每页显示记录数。</param>
        /// <param name="pageNo">要获取的页号。</param>
        /// <param name="records">输出符合查询条件的记录总数。</param>
        /// <param name="pages">输出符合查询条件的记录所占的总页数。</param>
        /// <returns>符合分页条件的记录集。</returns>
        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Pages with a caller-supplied condition string; positions 0 to 2 are inputs and 3 to
            // 4 are outputs.
            this.m_spName = "ProcRefundPagingByCondition";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            parms[0].Value = condition;
            parms[1].Value = pageSize;
            parms[2].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.m_spName, parms);
            // Total record count and page count are read from output slots 3 and 4 after the data
            // set is filled; for example, 45 matching rows at page size 20 would report 3 pages if
            // the procedure rounds up.
            records = Convert.ToInt32(parms[3].Value);
            pages = Convert.ToInt32(parms[4].Value);
            return ds;
        }
        #endregion

        #region 自定义：根据条件查询退款单列表

        /// <summary>
        /// Returns creation time, order code, amount, refund method text and the entering user for
        /// rows that match the condition.
        /// </summary>
        public SqlDataReader GetReaderByCondition(string condition)
        {
            // The condition is appended verbatim after the joins, so it must supply its own WHERE
            // or ORDER BY keywords; an empty string returns every refund row.
            this.m_spName = @"select CreateTime,FormCode,GatherSum,sci1.codedesc,InputManName,InputMan
                 FROM Refund 
                left join StatusCodeInfo sci1 on sci1.codetype = '退款方式' and sci1.codeno = Refund.RefundType
                " + condition;
            // Runs on the read-only connection string; the caller must close the reader to release
            // the connection.
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(this.readOnlyConnString, CommandType.Text, this.m_spName);
        }


        #endregion

        #region 自定义：根据查询条件分页查询退款

        /// <summary>
        /// 取数据集
        /// </summary>
        /// <returns>返回DataSet对象</returns>
        public DataSet PagingByCondition(int iIndex, string condition, int pageSize, int pageNo, out int records, out int pages,out decimal gatherSum)
        {
            // Extended paging that also takes a selector iIndex and returns the summed refund
            // amount through an extra output parameter.
            this.m_spName = "ProcRefundPagingByConditionEx2";
            // The parameter set is discovered with the read-only connection string, while the
            // command itself runs on connString below.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.readOnlyConnString, this.m_spName);
            parms[0].Value = iIndex;
            parms[1].Value = condition;
            parms[2].Value = pageSize;
            parms[3].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.m_spName, parms);
            records = Convert.ToInt32(parms[4].Value);
            pages = Convert.ToInt32(parms[5].Value);
            // Slots 4, 5 and 6 return record count, page count and summed amount;
            // Convert.ToDecimal on a DBNull output throws rather than returning 0.
            gatherSum = Convert.ToDecimal(parms[6].Value);
            return ds;
        }

        #endregion

        #region 自定义：根据查询条件查询退款【umi用】

        /// <summary>
        /// 取数据集
        /// </summary>
        /// <returns>返回DataSet对象</returns>
        public DataTable GetReaderTransferForExcelByCondition(string condition)
        {
            // Sends the condition as a single named parameter to the export procedure.
            this.m_spName = "ProcRefundTransferForExcel";
            SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("@condition",condition)
            };
            // Returns only the first table of the data set; any further result sets from the
            // procedure are dropped.
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.StoredProcedure, this.m_spName, parms).Tables[0];
        }

        #endregion

        #region 自定义

        /// <summary>
        /// 财务编辑
        /// </summary>
        public void FinanceEdit(int iIndex, int iRefundID, string strAbnormityDesc, string strRemarkFinance, decimal dMoney,decimal handlingCharge
            ,string refundBank,Selnotec.ERP.Model.Financy.RefundLog modelRefundLog,int iUserID
        )
        {
             
            // Opens its own connection so the finance update and the log write can share one
            // transaction.
            using (SqlConnection conn = new SqlConnection(this.connString))
            {
                conn.Open();
                // The transaction is begun before the try, so the catch block always has a
                // transaction to roll back.
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                   
                // The finance fields are updated first, inside the transaction, before the log row
                // is written.
                FinanceDealEdit(iIndex, iRefundID, strAbnormityDesc, strRemarkFinance, dMoney, handlingCharge, refundBank, tran);

                // The log row is written in the same transaction, so it is kept only if the commit
                // below succeeds.
                mRefundLogData.Add(modelRefundLog, tran);

                    // Commit is reached only when both the update and the log write succeed.
                    tran.Commit();

                }
                catch
                {
                    // Any failure in either step undoes both, and the original exception is
                    // rethrown to the caller.
                    tran.Rollback();
                    throw;
                }

                
            }
        }

        /// <summary>
        /// Runs the finance edit procedure on the caller's transaction and does no commit or
        /// rollback itself.
        /// </summary>
        public void FinanceDealEdit(int iIndex, int pRefundID, string strAbnormityDesc, string strRemarkFinance, decimal dMoney, decimal handlingCharge
            , string refundBank,SqlTransaction tran)
        {
            this.m_spName = "ProcRefundEdit";
            // Parameters are discovered with the connection string but executed on the
            // transaction's connection, so the slot order must match ProcRefundEdit.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            parms[0].Value = iIndex;
            parms[1].Value = pRefundID;
            parms[2].Value = strAbnormityDesc;
            parms[3].Value = strRemarkFinance;
            parms[4].Value = dMoney;
            parms[5].Value = handlingCharge;
            parms[6].Value = refundBank;
            // Executes through the transaction overload, which uses the transaction's own
            // connection.
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, this.m_spName, parms);
        }

        /// <summary>
        ///  为客户更新储值卡余额
        /// </summary>
        /// <param name="pUserID">客户的编号。</param>
        /// <param name="pMoeny">退款金额。</param>
        public void SetUserMoney(int pUserID, decimal pMoeny, long formcode, string paymentTypeid, decimal giftSum, string inputMan, string byPeople, string remark, string ip, SqlTransaction tran)
        {

            // Updates the customer's stored-value balance through a procedure that also receives
            // order, payment type, gift amount, operator and remark details.
            this.m_spName = "ProcBankSetUserMoneyEx";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.m_spName);
            parms[0].Value = pUserID;
            parms[1].Value = pMoeny;
            parms[2].Value = formcode;
            parms[3].Value = paymentTypeid;
            parms[4].Value = giftSum;
            parms[5].Value = inputMan;
            parms[6].Value = byPeople;
            parms[7].Value = remark;
            parms[8].Value = ip;
            // Runs on the caller's transaction, so the balance change is kept only if the caller
            // commits.
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, this.m_spName, parms);
        }

        /// <summary>
        /// 根据条件查询退款单列表
        /// </summary>
        /// <param name="condition">条件语句。</param>
        /// <returns>符合条件的退款单列表。</returns>
        public SqlDataReader GetReaderByCondition(int iIndex, string condition)
        {
            // Only selector 1 is handled; any other value returns null, so callers must check for
            // null before reading.
            if (iIndex == 1)
            {
                // Joins refund method and refund status text from StatusCodeInfo, plus the order
                // addressee and user's real name; the condition is inserted before ORDER BY
                // RefundID, so it must be a WHERE clause or empty.
                m_spName = @"SELECT tt.RefundID,tt.Refunder,tt.GatherSum,tt.FormCode,tt.ReturnsCode,sci1.codedesc,sci2.codedesc,
                     tt.RefundAddr,tt.PostalCode,tt.CreateTime,tt.UserName,u.TrueName,o.Addressee,tt.remark,tt.AbnormityDesc,tt.AbnormityAnswer
                     FROM Refund  tt left join StatusCodeInfo sci1 on sci1.codetype = '退款方式' and sci1.codeno = tt.RefundType
                     left join StatusCodeInfo sci2 on sci2.codetype = '退款状态' and sci2.codeno = tt.Status 
					left join OrderForm o on tt.FormCode=o.FormCode
					left join Users u on tt.UserID=u.UserID
					" + condition + " order by RefundID";
                return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(this.connString
                    , CommandType.Text
                    , this.m_spName);
            }
            else
            {
                // Any iIndex other than 1 produces no reader at all.
                return null;
            }
        }

        /// <summary>
        /// Returns only order code and amount for refunds that match the condition, ordered by
        /// refund ID.
        /// </summary>
        public SqlDataReader ExportUser(string condition)
        {
            // The condition sits between the joins and ORDER BY, so it must be a WHERE clause or
            // empty; the joined status tables let the condition filter on sci1 and sci2 columns.
            m_spName = @"SELECT FormCode,GatherSum
                     FROM Refund  tt left join StatusCodeInfo sci1 on sci1.codetype = '退款方式' and sci1.codeno = tt.RefundType
                     left join StatusCodeInfo sci2 on sci2.codetype = '退款状态' and sci2.codeno = tt.Status " + condition + " order by RefundID";
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(this.connString
                , CommandType.Text
                , this.m_spName);
        }

        public SqlDataReader ExportUserLog(string condition)
        {
          // The literal '''' in SQL is one single-quote character, so the account number column
          // comes back with an apostrophe prefixed; refund method and refund bank codes are turned
          // into text through StatusCodeInfo.
          m_spName = string.Format(@"SELECT tt.FormCode,tt.Refunder,tt.GatherSum,tt.HandlingCharge,tt.BankName,tt.OpenAccountBank,''''+tt.AccountNumber,sci1.codedesc StatusRefundType,sci3.codedesc RefundBankName,tt.RemarkFinance
									FROM    Refund tt
									LEFT JOIN StatusCodeInfo sci1 ON sci1.codetype = '退款方式'				 AND sci1.codeno = tt.RefundType
									LEFT JOIN StatusCodeInfo sci2 ON sci2.codetype = '退款状态'				 AND sci2.codeno = tt.Status 
									LEFT JOIN StatusCodeInfo sci3 ON sci3.codetype = '退款银行'				 AND sci3.codeno = tt.RefundBank
									{0} order by RefundID", condition);

            // The caller must close the reader to release the connection SqlHelper opened for it.
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(this.connString
                , CommandType.Text
                , m_spName);
        }
      
        /// <summary>
        /// 根据退单号查询退款ID 
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public SqlDataReader GetRefundInfoByReturnCode(string returnsCode)
        {
            // Looks up refund information by returns code through a procedure on
            // CurrentConnection.
            this.m_spName = @"ProcGetRefundInfoByReturnCode";
            SqlParameter parm = new SqlParameter("@ReturnsCode", returnsCode);
            // The reader runs on the shared CurrentConnection, so it must be closed before another
            // command uses that connection unless it allows multiple active result sets.
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(CurrentConnection, CommandType.StoredProcedure,
                                                       this.m_spName,
                                                       parm);
        }

        /// <summary>
        /// 退单是否录入过运费
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public Boolean IsFreightInput(string returnsCode)
        {
            // Counts Type 2 refunds for the returns code whose status is not 4; NOLOCK reads
            // without waiting on locks held by other writers.
            this.m_spName = "SELECT count(*) FROM dbo.Refund(Nolock) WHERE [Type]=2 AND ReturnsCode=@ReturnsCode and Status<>4 ";
            // A null returns code is sent as an empty string; the count is cast to int, and any
            // count above 0 returns true.
            return (int)Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text,
                                                       this.m_spName,
                                                       new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty)) > 0;
        }

        /// <summary>
        /// 查询运费退款单Id
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public int GetRefundId(long formCode)
        {
            // The form code is formatted into a quoted literal, for example 123 becomes
            // FormCode='123', and descending order picks the highest refund ID.
            this.m_spName = string.Format("SELECT top 1 RefundId FROM dbo.Refund WHERE [Type]=2 AND FormCode='{0}' order by RefundId desc ", formCode);
            DataTable dt = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(this.connString, CommandType.Text,
                                                      this.m_spName).Tables[0];
            // No matching Type 2 refund gives an empty table rather than an error.
            if (dt.Rows.Count > 0)
            {
                return Convert.ToInt32(dt.Rows[0]["RefundId"]);
            }
            else
            {
                // 0 stands for no refund found for this order.
                return 0;
            }
        }
        /// <summary>
        /// Sums the amounts of Type 2 refunds for a returns code, leaving out those with status 4.
        /// </summary>
        public decimal FreightMoney(string returnsCode)
        {
            // SUM over no matching rows yields NULL rather than 0.
            this.m_spName = "SELECT SUM(GatherSum) FROM dbo.Refund WHERE [Type]=2 AND ReturnsCode=@ReturnsCode and Status<>4 ";
            object sum = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(this.connString, CommandType.Text, this.m_spName,
                new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty));
            // Maps that NULL to 0; for example, two matching rows of 10.00 and 5.50 return 15.50.
            return sum == DBNull.Value ? 0 : (decimal)sum;
           
        }

        /// <summary>
        /// 获取当前退单是否存在记录
        /// </summary> 
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public bool IsExistRefund(string returnsCode)
        {
           

              // Counts refunds with status 1 for this returns code.
              this.m_spName = @"SELECT COUNT(1) FROM dbo.Refund WHERE ReturnsCode = @ReturnsCode AND Status = 1";
              object obj = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(this.connString, CommandType.Text, this.m_spName,
                  new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty));
              // Returns true only when the count is exactly 1; a count of 0 or 2 both return
              // false.
              return Convert.ToInt32(obj)==1?true:false;

         
        }

        /// <summary>
        /// 修正账户储值卡差异退款单
        /// </summary> 
        /// <param name="returnsCode"></param> 
        /// <param name="backMoney"></param>
        /// <param name="inputMan"></param>
        /// <param name="inputManName"></param>
        public void UpdateRefund(string returnsCode,  decimal backMoney,string inputMan, string inputManName)
        {
            // Overwrites amount and entering user on every status 1 refund with this returns code;
            // a null input man or name is stored as an empty string.
            this.m_spName = @"UPDATE dbo.Refund SET GatherSum = @GatherSum, InputMan = @InputMan, InputManName = @InputManName WHERE ReturnsCode = @ReturnsCode AND Status = 1";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, this.m_spName,
                new SqlParameter("@GatherSum", backMoney),
                new SqlParameter("@InputMan", inputMan ?? string.Empty),
                new SqlParameter("@InputManName", inputManName ?? string.Empty),
                new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty));
        }

        /// <summary>
        /// 创建退款单
        /// </summary>
        /// <param name="preRefundId"></param>
        public void CreateRefundByPreRefundId(string preRefundId)
        {
            // Builds a refund record from a pre-refund record inside the procedure, on
            // CurrentConnection, returning nothing.
            this.m_spName = @"ProcRefundInsertByPreRefundId";
            SqlParameter parm = new SqlParameter("@preRefundId", preRefundId);
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure,
                                                       this.m_spName,
                                                       parm);
        }
        /// <summary>
        /// 获取退单的问题
        /// </summary>
        /// <returns></returns>
        public DataTable GetReturnsDetailReason(string returnsCode)
        {
            // Left join keeps each returns detail row even when its reason ID has no match, giving
            // a null Reason in that row.
            this.m_spName = @"SELECT Reason FROM ReturnsDetail d LEFT JOIN ReturnReason r ON d.ReasonId = r.ReasonId WHERE d.ReturnsCode = @ReturnsCode";
           return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(this.connString, CommandType.Text,
                                                       this.m_spName,
                                                       new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// 获取退单往退款账户退现金的退款金额
        /// </summary>
        /// <param name="returnsCode">退单Id</param>
        /// <param name="formId">订单Id</param>
        /// <returns></returns>
        public decimal GetRefundMoney(string returnsCode, long formId)
        {
            // Asks the procedure for the cash refund amount of a returns code and order, read back
            // through a decimal output parameter.
            this.m_spName = "ProcReturnsFormGetRefundMoney";
            List<SqlParameter> list = new List<SqlParameter>();
            // The returns code is typed as varchar of length 20, and the order ID as bigint.
            SqlParameter param1 = new SqlParameter("@ReturnsCode", SqlDbType.VarChar, 20);
            param1.Value = returnsCode;
            list.Add(param1);
            SqlParameter param2 = new SqlParameter("@FormCode", SqlDbType.BigInt);
            param2.Value = formId;
            list.Add(param2);
            // The output is declared decimal(18,2), so the returned amount carries two decimal
            // places.
            SqlParameter param3 = new SqlParameter("@RefundMoney", SqlDbType.Decimal);
            param3.Precision = 18;
            param3.Scale = 2;
            param3.Direction = ParameterDirection.Output;
            list.Add(param3);
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.StoredProcedure, this.m_spName, list.ToArray());
            // Casting the output value straight to decimal throws InvalidCastException if the
            // procedure leaves it NULL.
            return (decimal)param3.Value;
        }

        /// <summary>
        /// 获取退单往退款账户退现金的退款金额
        /// </summary>
        /// <param name="returnsCode">退单Id</param>
        /// <param name="formId">订单Id</param>
        /// <returns></returns>
        public decimal GetRefundMoneyByUnit(string returnsCode, long formId)
        {
            // Same procedure and parameters as GetRefundMoney, also run on CurrentConnection.
            m_spName = "ProcReturnsFormGetRefundMoney";
            List<SqlParameter> list = new List<SqlParameter>();
            SqlParameter param1 = new SqlParameter("@ReturnsCode", SqlDbType.VarChar, 20);
            param1.Value = returnsCode;
            list.Add(param1);
            SqlParameter param2 = new SqlParameter("@FormCode", SqlDbType.BigInt);
            param2.Value = formId;
            list.Add(param2);
            SqlParameter param3 = new SqlParameter("@RefundMoney", SqlDbType.Decimal);
            param3.Precision = 18;
            param3.Scale = 2;
            param3.Direction = ParameterDirection.Output;
            list.Add(param3);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, m_spName, list.ToArray());
            // As in GetRefundMoney, a NULL output makes this cast throw instead of returning 0.
            return (decimal)param3.Value;
        }

        #endregion
    }
}
