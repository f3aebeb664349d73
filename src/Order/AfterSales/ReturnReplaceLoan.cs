/*
 * Keeps discount records, each linking an original order to a new order with a type, amount and
 * reason. AddLoan creates a record and returns its id, which ModifyLoan, UpdateStatus, AddLog and
 * GetLoansLog then take as the key. GetLoans and GetConfirmedLoan query records by a filter or by
 * original order. Every call builds named parameters and runs on a connection made from
 * connString.
 */
namespace Selnotec.ERP.DAL.Order.AfterSales
{
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using Microsoft.ApplicationBlocks.Data;
    /// <summary>
    /// 订单售后处理--处理换货退货的折让信息
    /// </summary>
    public class ReturnReplaceLoan : DalBase
    {
        /// <param name="origOrderId">原订单ID</param>
        /// <param name="newOrderId">新订单ID</param>
        /// <param name="loanTypeId">[折让类别ID]</param>
        /// <param name="loanMoney">[折让金额]</param>
        /// <param name="reason"></param>
        /// <returns>折让记录ID</returns>
        public int AddLoan(long origOrderId, long newOrderId, string loanTypeId, decimal loanMoney, string reason)
        {
            this.sql = "ProcReturnReplacementLoanInsert";
            // InputOutput with no value sends NULL in, and the procedure's new id comes back here;
            // if it returns DBNull, Convert.ToInt32 throws InvalidCastException.
            SqlParameter pLoanId = new SqlParameter("@LoanId", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
            SqlParameter[] _params = new SqlParameter[]{
                pLoanId,
                new SqlParameter("@OrigFormCode",origOrderId),
                new SqlParameter("@NewFormCode",newOrderId),
                new SqlParameter("@LoanType",loanTypeId),
                new SqlParameter("@LoanMoney",loanMoney),
                new SqlParameter("@Reason",reason)
            };
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.sql, _params);
            return Convert.ToInt32(_params[0].Value);
        }

        /// <summary>
        /// 修改折让记录：状态必须为：未确定
        /// </summary>
        /// <param name="loanId"></param>
        /// <param name="origOrderId"></param>
        /// <param name="newOrderId"></param>
        /// <param name="loanTypeId"></param>
        /// <param name="loanMoney"></param>
        /// <param name="reason"></param>
        public void ModifyLoan(int loanId, long origOrderId, long newOrderId, string loanTypeId, decimal loanMoney, string reason)
        {
            this.sql = "ProcReturnReplacementLoanModify";
            // All six values are plain inputs and nothing is read back, so this method reports
            // nothing unless the procedure raises an error.
            SqlParameter[] _params = new SqlParameter[]{
                new SqlParameter("@LoanId",loanId),
                new SqlParameter("@OrigFormCode",origOrderId),
                new SqlParameter("@NewFormCode",newOrderId),
                new SqlParameter("@LoanType",loanTypeId),
                new SqlParameter("@LoanMoney",loanMoney),
                new SqlParameter("@Reason",reason)
            };
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.sql, _params);
        }

        public void UpdateStatus(int loanId, string loanStatus)
        {
            // The status is sent as a string, and GetConfirmedLoan returns only records whose
            // status is '2'.
            this.sql = "ProcLoanUpdateStatus";
            SqlParameter[] _params = new SqlParameter[]{
                new SqlParameter("@LoanId",loanId),
                new SqlParameter("@LoanStatus",loanStatus)
            };
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.sql, _params);
        }

        public void AddLog(int loanId, string csNo, string ip, string logTxt)
        {
            this.sql = "INSERT INTO ReturnReplacementLoanLog(LoanId,CsNo,IP,LogTxt) VALUES(@LoanId,@CsNo,@IP,@LogTxt)";
            // Null texts are stored as empty strings, so a log with an empty CsNo appears in
            // GetLoansLog only if an employee has an empty EmployeeNo, because that query uses an
            // inner join.
            SqlParameter[] _params = new SqlParameter[]{
                new SqlParameter("@LoanId",loanId),
                new SqlParameter("@CsNo",(object)csNo ?? string.Empty),
                new SqlParameter("@IP",(object)ip ?? string.Empty),
                new SqlParameter("@LogTxt",(object)logTxt ?? string.Empty)
            };
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, this.sql, _params);
        }

        public DataTable GetLoans(string condition)
        {
            this.sql = "ProcLoanSelectByCondition";
            SqlParameter[] _params = new SqlParameter[] { 
                new SqlParameter("@Condition",condition)
            };
            // Tables[0] is the first result set; indexing throws IndexOutOfRangeException if the
            // procedure returns none.
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.sql, _params).Tables[0];
        }

        public DataTable GetLoansLog(string loanId)
        {
            this.sql = "SELECT * FROM dbo.ReturnReplacementLoanLog JOIN dbo.Employee "
                                     + "ON dbo.ReturnReplacementLoanLog.CsNo=dbo.Employee.EmployeeNo WHERE LoanId= @LoanId ";
            SqlParameter[] _params = new SqlParameter[] {
                new SqlParameter("@LoanId",(object)loanId ?? DBNull.Value)
            };
            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.sql, _params).Tables[0];
        }

        /// <summary>
        /// 获取确认的折让信息
        /// </summary>
        /// <param name="originalOrderId"></param>
        /// <returns></returns>
        public DataTable GetConfirmedLoan(string originalOrderId)
        {
            // The left join keeps loans whose type has no StatusCodeInfo entry, and for them
            // LoanTypeName is NULL.
            this.sql = @"SELECT LoanId,OrigFormCode,NewFormCode,LoanType AS LoanTypeId,s2.CodeDesc AS LoanTypeName,ConfirmTime FROM ReturnReplacementLoan r 
LEFT JOIN StatusCodeInfo s2 ON r.LoanType = s2.CodeNo AND s2.CodeType = 'ReturnsType退货状态' WHERE OrigFormCode = @OrigFormCode AND LoanStatus = '2'";
            SqlParameter[] _params = new SqlParameter[] {
                new SqlParameter("@OrigFormCode",(object)originalOrderId ?? DBNull.Value)
            };
            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.sql, _params).Tables[0];
        }
    }
}
