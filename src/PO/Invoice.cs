/*
 * Records supplier invoices against payment notices, lists open invoices and their deduction
 * terms, and voids invoices, all through SqlHelper on the inherited connString. Insert and Cancel
 * each open their own connection and transaction, so invoice rows, PayInfo flags and
 * SupplierInvoice balances change together or not at all. The query methods run single commands
 * with no transaction. Every method first stores its command text or procedure name in the shared
 * SPNAME member, so SPNAME only reflects the latest call. Most templates are filled with
 * string.Format, where {0} is an id and {1} is a value list.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.PO;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.PO
{
    public class Invoice : DalBase
    {
        #region SQL

        /// <summary>
        /// Sets the listed PayInfo rows to flag 3 and links them to invoice serial {0}. If no row
        /// matched, the batch returns before any balance changes. Otherwise it subtracts each
        /// linked invoice's RealMoney from the matching SupplierInvoice balance, but only where the
        /// result stays zero or above.
        /// </summary>
        private const string UPDATE_NOTICE_SQL  = @"
				update PayInfo set flag=3,InvoiceSerialNo={0}, InvoiceConfirmBy = @Oper, InvoiceConfirmTime = getdate() 
				where PayInfoSerialNo in ({1})
				if (@@rowcount = 0)
				return
				UPDATE sb
                SET sb.balance = sb.balance - v.RealMoney 
                FROM dbo.SupplierInvoice AS sb
                JOIN dbo.Invoice AS v ON sb.InvoiceNo = v.InvoiceNo
                JOIN dbo.PayInfo AS pp ON pp.InvoiceSerialNo = v.InvoiceSerialNo
                WHERE pp.flag = 3 and pp.PayInfoSerialNo in ({1})
				and sb.balance - v.RealMoney >= 0";

        private const string GetUnpaidSql=@"SELECT  InvoiceSerialNo,InvoiceSubNo,InvoiceNo,InvoiceDate,ShouldMoney,RealMoney,
ShouldTax,RealTax,InTaxRate FROM Invoice where SupplierId={0} and Flag=1";
        /// <summary>
        /// The join to PayInfo repeats an invoice row once per linked payment, so grouping with min
        /// collapses those repeats to one row per invoice sub-number.
        /// </summary>
        private const string GetUnpaidSql2=@"SELECT  v.InvoiceSerialNo,InvoiceSubNo,min(v.InvoiceNo) InvoiceNo,min(InvoiceDate) InvoiceDate,
min(ShouldMoney) ShouldMoney,min(RealMoney) RealMoney,
min(ShouldTax) ShouldTax,min(RealTax) RealTax,min(v.InTaxRate) InTaxRate
FROM Invoice v inner join PayInfo p  on v.InvoiceSerialNo=p.InvoiceSerialNo
where p.ContractCode=@ContractCode and v.Flag=1
group by  v.InvoiceSerialNo,InvoiceSubNo";
        /// <summary>
        /// Adds UseMoney and the SupplierInvoice Amount, skipping SupplierInvoice rows whose State
        /// is -1.
        /// </summary>
        private const string GET_INVOICE_BY_PAY_INFO_ID_SQL = @"SELECT  v.InvoiceSerialNo,InvoiceSubNo,v.InvoiceNo, v.InvoiceDate,
 ShouldMoney, RealMoney, ShouldTax, RealTax, v.InTaxRate,v.UseMoney, si.Amount
FROM Invoice v inner join PayInfo p  on v.InvoiceSerialNo=p.InvoiceSerialNo JOIN SupplierInvoice si ON si.SupplierId = v.SupplierID AND si.InvoiceNo = v.InvoiceNo AND si.[State]<>-1
where p.PayInfoSerialNo={0} and v.Flag=1";

        /// <summary>
        /// diff is the amount still outstanding on each contract term, ShouldMoney minus
        /// AlreadyMoney.
        /// </summary>
        private const string GetDeductionTermsSql=@"SELECT  t.SerialNo,t.ContractCode, TermName,t.ShouldMoney-t.AlreadyMoney as diff
FROM Invoice v inner join PayInfo p on v.InvoiceSerialNo=p.InvoiceSerialNo
 inner join Contract_TermDetail t on p.PayInfoSerialNo=t.PayInfoSerialNo
 inner join TermName tn on t.TermNameID=tn.TermNameID
 where v.SupplierId={0} and v.Flag=1";
        private const string CancelSql=@"UPDATE PayInfo SET Flag=1 WHERE InvoiceSerialNo={0} and Flag=2;
            UPDATE Invoice SET   Flag=-1 WHERE  InvoiceSerialNo={0} and Flag=1;
IF @@ROWCOUNT>0
UPDATE si  set Balance=Balance+i.RealMoney 
from SupplierInvoice si,Invoice i where si.InvoiceNo=i.InvoiceNo and i.InvoiceSerialNo={0}
";

        #endregion

        #region 发票录入

        ///<summary>
        /// 发票录入
        ///</summary>
        ///<param name="info"></param>
        ///<param name="notices"></param>
        ///<param name="oper"></param>
        ///<returns></returns>
        public bool Insert(InvoiceInfo info, List<string> notices, string oper)
        {

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    // The serial is drawn inside the transaction, so every sub-row inserted below
                    // shares it.
                    info.SerialNo = GetSerialNO(tran);

                    SPNAME = "ProcInvoiceInsert";
                    // Values are assigned by position, so indexes 0 to 11 must follow the
                    // procedure's declared parameter order.
                    SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
                    
                    // Inserts one row per sub-invoice, with the header amounts repeated on each
                    // row. An empty SubList inserts nothing, but the notice update below still
                    // runs.
                    foreach(InvoiceSub sub in info.SubList)
                    {
                        parameters[0].Value = info.SerialNo;
                        parameters[1].Value = sub.SubNo;
                        parameters[2].Value = sub.InvoiceNo;
                        parameters[3].Value = sub.InvoiceDate;
                        parameters[4].Value = info.SupplierID;
                        parameters[5].Value = info.ShouldMoney;
                        parameters[6].Value = sub.RealMoney;
                        parameters[7].Value = info.ShouldTax;
                        parameters[8].Value = sub.RealTax;
                        parameters[9].Value = info.InTaxRate;
                        parameters[10].Value = info.Recorder;
                        parameters[11].Value = sub.UseMoney;
                        SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, SPNAME, parameters);
                    }

                    SPNAME = string.Format(UPDATE_NOTICE_SQL, info.SerialNo, Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(notices));

                    // The count is the total across the batch. For example, two notices updated
                    // plus one balance updated gives 3. If no notice matched, the batch stops
                    // early and returns 0, so the inserted rows are rolled back and false is
                    // returned.
                    if (SqlHelper.ExecuteNonQuery(tran, CommandType.Text, SPNAME, new SqlParameter("@Oper", oper ?? string.Empty)) <= 0)
                    {
                        tran.Rollback();
                        return false;
                    }

                    tran.Commit();
                    return true;
                }
                catch
                {
                    // The rollback undoes the serial draw and any rows already inserted before the
                    // exception is rethrown.
                    tran.Rollback();
                    throw;
                }
            }
        }
        #endregion

        #region 获取流水号

        ///<summary>
        /// 获取流水号
        ///</summary>
        ///<param name="tran"></param>
        ///<returns></returns>
        private int GetSerialNO(SqlTransaction tran)
        {
            SPNAME = "get_cur_seq";

            // Convert.ToInt32 turns a null scalar into 0 rather than throwing.
            int nextSerialNO = System.Convert.ToInt32(SqlHelper.ExecuteScalar(tran, CommandType.StoredProcedure, SPNAME));

            return nextSerialNO;
        }

        #endregion

        #region 查询预付款明细

        ///<param name="supplierId"></param>
        ///<returns></returns>
        public DataTable GetUnpaid(int supplierId)
        {
            // Returns the supplier's invoices with Flag 1.
            SPNAME = string.Format(GetUnpaidSql,supplierId);

            DataTable result = SqlHelper.ExecuteDataset(connString, CommandType.Text,SPNAME).Tables[0];
            return result;
        }
        ///<param name="contractCode"></param>
        ///<returns></returns>
        public DataTable GetUnpaid(string contractCode)
        {
            SPNAME = GetUnpaidSql2;
            // A null contract code is sent as an empty string.
            DataTable result = SqlHelper.ExecuteDataset(connString, CommandType.Text, SPNAME, new SqlParameter("@ContractCode", contractCode ?? string.Empty)).Tables[0];
            return result;
        }

        ///<summary>
        /// 根据付款单获取发票明细
        ///</summary>
        ///<param name="payInfoId"></param>
        ///<returns></returns>
        public DataTable GetInvoiceByPayInfoId(int payInfoId)
        {
            // Returns the flag-1 invoices linked to one payment notice.
            SPNAME = string.Format(GET_INVOICE_BY_PAY_INFO_ID_SQL,payInfoId);

            DataTable result = SqlHelper.ExecuteDataset(connString, CommandType.Text, SPNAME).Tables[0];
            return result;
        }

        ///<summary>
        /// 获取已存在的目标余额（扣款）
        ///</summary>
        ///<param name="supplierId"></param>
        ///<returns></returns>
        public DataTable GetDeductionTerms(int supplierId)
        {
            SPNAME = string.Format(GetDeductionTermsSql, supplierId);
          

            // Tables[0] is the only result set the query produces.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SPNAME).Tables[0];

        }

        #endregion

        #region 作废

        ///<summary>
        /// 作废
        ///</summary>
        ///<param name="ids"></param>
        public void Cancel(int[] ids)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                StringBuilder sb = new StringBuilder();
                // Appends one full copy of the cancel batch per id, so all ids run in a single
                // command. An empty array leaves the text empty.
                foreach(int id in ids)
                {
                    sb.AppendFormat(CancelSql, id);
                }
              
               

                try
                {
            // Every id's statements run in one round trip inside the same transaction.
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sb.ToString());
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
                // Commit is reached only if the whole batch succeeded; any failure is rolled back
                // and rethrown first.
                tran.Commit();
            }
        }
        #endregion
    }
}
