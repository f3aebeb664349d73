/*
 * Stores and reads payment notices (PayInfo rows) and moves the purchase, return, term and invoice
 * rows tied to them between states. Add inserts a notice through a stored procedure, then stamps
 * its new id onto the chosen Contract_Purchase, Purchase, Backtrack and Contract_TermDetail rows.
 * The Settle methods later move those rows on (confirm) or release them (default), and the invoice
 * pair approves an invoice-stage notice or rolls it back. The list readers run one of several
 * SELECT texts and turn every result row into a PayNoticeInfo through DataReader2List. Writes in
 * Add and the balance settle methods go through CurrentConnection; the readers and the invoice
 * methods use connString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.PO;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Common;
using Common.Logging;

namespace Selnotec.ERP.DAL.PO
{
    public class PayNotice : DalBase
    {
        #region Const Define
        /// <summary>
        /// Marks each listed purchase as attached to notice {0} (Flag 3) and sets PayState 2 on
        /// matching Purchase and Backtrack rows. The same parameter list {1} is matched against
        /// both PurchaseCode and BacktrackCode, so one list can hold codes of either kind.
        /// DesideTime is set to thirty seconds before the database clock.
        /// </summary>
        private const string UPDATE_PURCHASE_BALANCE_SQL_APPROVE = @"update Contract_Purchase set Flag=3,PayInfoSerialNo={0} 
            where PurchaseCode in ({1});
            update purchase set PayState=2, DesideTime = DATEADD(ss, -30, getdate()) where PurchaseCode in ({1});
            update Backtrack set PayState=2, DesideTime = DATEADD(ss, -30, getdate()) where BacktrackCode in ({1});
            ";

        /// <summary>
        /// Confirms notice {0}: PayState becomes 1, attached purchase rows go from Flag 3 to 2, and
        /// the notice goes from Flag 0 to 1 with approver and time. The two PayState updates must
        /// come before the Contract_Purchase update, because their joins select rows by flag = 3
        /// and would find none once those rows hold 2. The PayInfo update changes nothing unless
        /// the notice is still at Flag 0.
        /// </summary>
        private const string UPDATE_PURCHASE_BALANCE_SQL_CONFIRM = @"UPDATE p set p.PayState = 1
            FROM dbo.Contract_Purchase AS A
            JOIN dbo.Purchase AS p ON A.PurchaseCode = P.PurchaseCode
            where A.flag = 3 AND a.PayInfoSerialNo = {0};
            UPDATE p set p.PayState = 1
            FROM dbo.Contract_Purchase AS A
            JOIN dbo.Backtrack AS p ON A.PurchaseCode = P.backtrackcode
            where A.flag = 3 AND a.PayInfoSerialNo = {0};
            update Contract_Purchase set Flag=2 
            where flag = 3 AND PayInfoSerialNo = {0};
            UPDATE dbo.PayInfo
            SET Flag = 1,
			ApproveBy = @Oper,
			ApproveTime = getdate()
            WHERE PayInfoSerialNo = {0}
            AND Flag = 0;
            ";

        /// <summary>
        /// Releases notice {0}: PayState goes back to 0, attached rows return to Flag 1 with
        /// PayInfoSerialNo cleared, and a Flag 0 notice becomes -1. As in the confirm text, the
        /// joins depend on flag = 3, so the Contract_Purchase reset has to run last.
        /// </summary>
        private const string UPDATE_PURCHASE_BALANCE_SQL_DEFAULT = @"UPDATE p set p.PayState = 0
            FROM dbo.Contract_Purchase AS A
            JOIN dbo.Purchase AS p ON A.PurchaseCode = P.PurchaseCode
            where A.flag = 3 AND a.PayInfoSerialNo = {0};
            UPDATE p set p.PayState = 0
            FROM dbo.Contract_Purchase AS A
            JOIN dbo.Backtrack AS p ON A.PurchaseCode = P.backtrackcode
            where A.flag = 3 AND a.PayInfoSerialNo = {0};
            update Contract_Purchase set Flag=1,PayInfoSerialNo = NULL 
            where flag = 3 AND PayInfoSerialNo = {0};
            UPDATE dbo.PayInfo
            SET Flag = -1
            WHERE PayInfoSerialNo = {0}
            AND Flag = 0;
            ";

        /// <summary>
        /// Marks the listed term rows with GatheringFlag 2 and IsMinus 1 and links them to notice
        /// {0}; {1} is a parameter list built by ToInParameterList.
        /// </summary>
        private const string UPDATE_TERM_SQL = @"UPDATE Contract_TermDetail SET  GatheringFlag=2,IsMinus=1,
PayInfoSerialNo={0}   WHERE  SerialNo in ({1})";

        /// <summary>
        /// Notices at Flag 1 for one supplier. PrePaySum is a literal NULL here, so DataReader2List
        /// leaves PrePaySum unset. AssureMoneySum is 0 when the notice has no AssureMoney_Detail
        /// rows.
        /// </summary>
        private const string GET_APPROVED_BY_SUPPLIER_SQL = @"SELECT  p.PayInfoSerialNo,p.InTaxRate,p.TotalUnitPrice,Tax,TermMoneyWithTax,
            TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,p.PrintCount,Printer,p.Comments,p.ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,NULL PrePaySum,
			p.supplierId,s.SupplierName,sci.CodeNo StatusName, isnull(am.AssureMoney, 0) AssureMoneySum 
			FROM PayInfo p
            LEFT JOIN (SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.PayInfoSerialNo FROM AssureMoney_Detail amd GROUP BY amd.PayInfoSerialNo) am ON am.PayInfoSerialNo = p.PayInfoSerialNo
			join supplier s on p.supplierid = s.supplierid
			JOIN dbo.StatusCodeInfo AS sci ON p.Flag = sci.CodeNo AND sci.CodeType = '结算单状态'
			where p.Flag=1 and p.SupplierID={0}";

        private const string GET_CONFIRMED_BY_CONTRACT_SQL = @"SELECT  p.PayInfoSerialNo,InTaxRate,TotalUnitPrice,Tax,TermMoneyWithTax,
            TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,NULL PrePaySum, 
			p.supplierId,s.SupplierName,sci.CodeNo StatusName, isnull(am.AssureMoney, 0) AssureMoneySum 
			FROM PayInfo p
            LEFT JOIN (SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.PayInfoSerialNo FROM AssureMoney_Detail amd GROUP BY amd.PayInfoSerialNo) am ON am.PayInfoSerialNo = p.PayInfoSerialNo
			join supplier s on p.supplierid = s.supplierid
			JOIN dbo.StatusCodeInfo AS sci ON p.Flag = sci.CodeNo AND sci.CodeType = '结算单状态'
			where p.Flag=1 and ContractCode =@ContractCode";

        /// <summary>
        /// Notices at Flag 0 for one supplier, grouped per notice so that PrePay_Detail amounts add
        /// up into PrePaySum; with no prepay rows the ISNULL wrappers give 0.
        /// </summary>
        private const string GET_CONFIRMED_BY_SUPPLIER_SQL = @"SELECT  p.PayInfoSerialNo,InTaxRate,TotalUnitPrice,Tax,TermMoneyWithTax, min(isnull(am.AssureMoney, 0)) AssureMoneySum, 
            TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,
            ISNULL(SUM(ISNULL(pd.[Money],0)),0) PrePaySum,ISNULL(SUM(ISNULL(amd.[Money], 0)), 0) AssureMoneySum,p.supplierId,s.SupplierName,sci.CodeNo StatusName
            FROM PayInfo p
			LEFT JOIN (SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.PayInfoSerialNo FROM AssureMoney_Detail amd GROUP BY amd.PayInfoSerialNo) am ON am.PayInfoSerialNo = p.PayInfoSerialNo
            join supplier s on p.supplierid = s.supplierid
			JOIN dbo.StatusCodeInfo AS sci ON p.Flag = sci.CodeNo AND sci.CodeType = '结算单状态'
            LEFT JOIN dbo.PrePay_Detail AS pd ON p.PayInfoSerialNo = pd.PayInfoSerialNo
            LEFT JOIN dbo.AssureMoney_Detail amd ON amd.PayInfoSerialNo = p.PayInfoSerialNo
            where Flag =0 and p.SupplierID={0}
            GROUP BY p.PayInfoSerialNo,InTaxRate,TotalUnitPrice,Tax,TermMoneyWithTax,
            TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,p.supplierId,s.SupplierName,sci.CodeNo";

        /// <summary>
        /// Notices at Flag 3 for one supplier, with PrePaySum summed per notice from PrePay_Detail
        /// and the assurance total taken from the per-notice subquery.
        /// </summary>
        private const string GET_INVOICECONFIRM_BY_SUPPLIER_SQL = @"SELECT  p.PayInfoSerialNo,InTaxRate,TotalUnitPrice,Tax,TermMoneyWithTax, min(isnull(am.AssureMoney, 0)) AssureMoneySum, 
            TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,ISNULL(SUM(ISNULL(pd.[Money],0)),0) PrePaySum,
			p.supplierId,s.SupplierName,sci.CodeNo StatusName
            FROM PayInfo p
            LEFT JOIN (SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.PayInfoSerialNo FROM AssureMoney_Detail amd GROUP BY amd.PayInfoSerialNo) am ON am.PayInfoSerialNo = p.PayInfoSerialNo 
			join supplier s on p.supplierid = s.supplierid
			JOIN dbo.StatusCodeInfo AS sci ON p.Flag = sci.CodeNo AND sci.CodeType = '结算单状态'
            LEFT JOIN dbo.PrePay_Detail AS pd ON p.PayInfoSerialNo = pd.PayInfoSerialNo
            where Flag=3 and p.SupplierID={0}
            GROUP BY p.PayInfoSerialNo,InTaxRate,TotalUnitPrice,Tax,TermMoneyWithTax,
            TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,p.supplierId,s.SupplierName,sci.CodeNo";

        /// <summary>
        /// Purchase lines attached to notice {0}, oldest StoreTime first.
        /// </summary>
        private const string LIST_DETAIL_SQL = @"select StoreTime,PurchaseCode,ProductCode,ProductName,Size,Amount,UnitPrice from  
            Contract_Purchase
            where    PayInfoSerialNo={0} order by StoreTime";

        /// <summary>
        /// Adds one to PrintCount and sets PrintLastTime on every notice id in the parameter list
        /// {0}.
        /// </summary>
        private const string PRINT_AGAIN_SQL = @"update payinfo set PrintCount=PrintCount+1,PrintLastTime=getdate() where 
           PayInfoSerialNo in ({0})";

        /// <summary>
        /// Moves a notice from Flag 3 to 2 and records the approver; a notice in any other state is
        /// left unchanged.
        /// </summary>
        private const string UPDATE_INVOICE_PAYINFO_SQL_APPROVE = @"	update PayInfo set flag=2, InvoiceApproveBy = @Oper,InvoiceApproveTime = getdate() where flag = 3 and PayInfoSerialNo = {0}";

        /// <summary>
        /// Rolls back an invoice-stage notice. It first adds each linked invoice's RealMoney back
        /// to the SupplierInvoice balance; if no row matched, RETURN ends the batch so nothing is
        /// deleted or reset. The Invoice delete must run before the flag reset, because its
        /// subquery finds the invoice serial only while the notice is still at Flag 3.
        /// </summary>
        private const string UPDATE_INVOICE_PAYINFO_SQL_DISAPPROVE = @" UPDATE sb
                SET sb.balance = sb.balance + v.RealMoney 
                FROM dbo.SupplierInvoice AS sb
                JOIN dbo.Invoice AS v ON sb.InvoiceNo = v.InvoiceNo
                JOIN dbo.PayInfo AS pp ON pp.InvoiceSerialNo = v.InvoiceSerialNo
                WHERE pp.flag = 3 and pp.PayInfoSerialNo = {0}
				if (@@rowcount = 0)
				return
				delete dbo.Invoice WHERE InvoiceSerialNo IN (SELECT InvoiceSerialNo FROM payinfo WHERE flag = 3 and PayInfoSerialNo = {0});
                update PayInfo set flag=1 where flag = 3 and PayInfoSerialNo = {0}
                ";
        #endregion 

        /// <summary>
        /// The notice row is inserted first because its new Id becomes the PayInfoSerialNo written
        /// to the purchases and the terms.
        /// </summary>
        public void Add(PayNoticeInfo payNoticeInfo, List<string> purchaseCode, List<string> terms)
        {
            Insert(payNoticeInfo);
            UpdatePurchaseBalance(payNoticeInfo.Id, purchaseCode);
            UpdateTerm(payNoticeInfo.Id, terms);
        }

        private void UpdatePurchaseBalance(int noticeId, List<string> purchaseCode)
        {
            if (purchaseCode == null || purchaseCode.Count == 0)
            {
                return;
            }
            List<SqlParameter> parms = new List<SqlParameter>();
            string purchaseCodeQueryString = ToInParameterList("PurchaseCode", purchaseCode, parms);
            string sql = string.Format(UPDATE_PURCHASE_BALANCE_SQL_APPROVE, noticeId, purchaseCodeQueryString);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql, parms.ToArray());
        }

        private static string ToInParameterList(string prefix, IList<string> values, List<SqlParameter> parms)
        {
            List<string> names = new List<string>();
            for (int i = 0; i < values.Count; i++)
            {
                string name = "@" + prefix + i;
                names.Add(name);
                parms.Add(new SqlParameter(name, (object)values[i] ?? DBNull.Value));
            }
            return string.Join(",", names.ToArray());
        }

        /// <summary>
        /// Like UpdatePurchaseBalance: returns at once for a null or empty list and otherwise links
        /// each term serial to the notice.
        /// </summary>
        private void UpdateTerm(int noticeId, List<string> terms)
        {
            if (terms == null || terms.Count == 0)
            {
                return;
            }

            List<SqlParameter> parms = new List<SqlParameter>();
            string termQueryString = ToInParameterList("Term", terms, parms);
            string sql = string.Format(UPDATE_TERM_SQL, noticeId, termQueryString);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql, parms.ToArray());
        }

        /// <summary>
        /// Calls ProcPayInfoInsert and reads the new id back into info.Id, which Add then needs for
        /// the follow-up updates.
        /// </summary>
        private void Insert(PayNoticeInfo info)
        {
            string cmdText = "ProcPayInfoInsert";
            // @id is InputOutput and is sent with no value; the procedure has to write it, because
            // the cast after the call fails if it comes back as DBNull.
            SqlParameter returnPara = new SqlParameter("@id", SqlDbType.Int);
            returnPara.Direction = ParameterDirection.InputOutput;

            SqlParameter[] parms =     {
										   new SqlParameter("@ContractCode",info.ContractCode),
                                           new SqlParameter("@SupplierID",info.SupplierID),
                                           new SqlParameter("@InTaxRate",info.InTaxRate),
                                           new SqlParameter("@TotalUnitPrice",info.TotalSum),
                                           new SqlParameter("@Tax",info.Tax),
                                           new SqlParameter("@TermMoneyWithTax",info.TermMoneyWithTax),
                                           new SqlParameter("@TermMoneyWithoutTax",info.TermMoneyWithoutTax),
                                           new SqlParameter("@Printer",info.Printer),
                                           new SqlParameter("@Comments",info.Comments),
                                           returnPara,
								       };

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, cmdText, parms);
            info.Id = (int)returnPara.Value;
        }

        /// <summary>
        /// Reads every row of the reader into a PayNoticeInfo and disposes the reader when done, so
        /// callers pass it over and do not reuse it. The columns read by plain casts must be
        /// non-null, since casting DBNull.Value to decimal or int throws InvalidCastException. The
        /// guarded columns keep the model's default when NULL.
        /// </summary>
        private static IList<PayNoticeInfo> DataReader2List(IDataReader dr)
        {
            IList<PayNoticeInfo> list = new List<PayNoticeInfo>();
            PayNoticeInfo vo;
            using (dr)
            {
                while (dr.Read())
                {
                    vo = new PayNoticeInfo();
                    vo.Id = (int)dr["PayInfoSerialNo"];
                    vo.InTaxRate = (decimal)dr["InTaxRate"];
                    vo.TotalSum = (decimal)dr["TotalUnitPrice"];
                    vo.AssureMoneySum = (decimal)dr["AssureMoneySum"];
                    vo.Tax = (decimal)dr["Tax"];
                    vo.TermMoneyWithTax = (decimal)dr["TermMoneyWithTax"];
                    vo.TermMoneyWithoutTax = (decimal)dr["TermMoneyWithoutTax"];
                    vo.PrintFirstTime = Convert.ToDateTime(dr["PrintFirstTime"]);
                    vo.PrintLastTime = Convert.ToDateTime(dr["PrintLastTime"]);
                    vo.PrintCount = Convert.ToInt32(dr["PrintCount"]);
                    vo.Printer = dr["Printer"].ToString();
                    vo.Printer = dr["Printer"].ToString();
                    vo.ConfirmBy = dr["ConfirmBy"].ToString();

                    // These columns can be NULL, for example a literal NULL PrePaySum or confirm
                    // fields on a notice that has not been confirmed, so each is read only when
                    // present.
                    if (DBNull.Value != dr["ConfirmTime"])
                    {
                        vo.ConfirmTime = Convert.ToDateTime(dr["ConfirmTime"]);
                    }
                    if (DBNull.Value != dr["InvoiceConfirmBy"])
                    {
                        vo.InvoiceConfirmBy = dr["InvoiceConfirmBy"].ToString();
                    }
                    if (DBNull.Value != dr["InvoiceConfirmTime"])
                    {
                        vo.InvoiceConfirmTime = Convert.ToDateTime(dr["InvoiceConfirmTime"]);
                    }
                    if (DBNull.Value != dr["PrePaySum"])
                    {
                        vo.PrePaySum = (decimal)dr["PrePaySum"];
                    }
                    if (DBNull.Value != dr["SupplierId"])
                    {
                        vo.SupplierID = (int)dr["SupplierId"];
                    }
                    if (DBNull.Value != dr["SupplierName"])
                    {
                        vo.SupplierName = dr["SupplierName"].ToString();
                    }
                    if (DBNull.Value != dr["StatusName"])
                    {
                        vo.StatusName = dr["StatusName"].ToString();
                    }

                    // payVerifyTime and payVerifyBy are returned only by
                    // GetInvoicePayInfoBySupplierAndStatus, so the column is checked for first;
                    // reading it from the other result sets would throw.
                    if (dr.IsContainsColumn("payVerifyTime") && DBNull.Value != dr["payVerifyTime"])
                    {
                        vo.PayVerifyTime = Convert.ToDateTime(dr["payVerifyTime"]);
                    }

                    if (dr.IsContainsColumn("payVerifyBy") && DBNull.Value != dr["payVerifyBy"])
                    {
                        vo.PayVerifyBy = string.Format("{0}", dr["payVerifyBy"]);
                    }

                    list.Add(vo);
                }
            }
            return list;
        }

        /// <summary>
        /// Reads Flag 1 notices for a supplier. The int id is formatted straight into the SQL text.
        /// </summary>
        public IList<PayNoticeInfo> GetApprovedPayInfoBySupplier(int supplierId)
        {
            string sql = string.Format(GET_APPROVED_BY_SUPPLIER_SQL, supplierId);
            IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql);
            return DataReader2List(dr);
        }

        /// <summary>
        /// A null contract code is sent as an empty string, so it matches only notices whose
        /// ContractCode is empty.
        /// </summary>
        public IList<PayNoticeInfo> GetApprovedPayInfoByContract(string contractCode)
        {
            string sql = GET_CONFIRMED_BY_CONTRACT_SQL;
            IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql,
                new SqlParameter("@ContractCode", (object)(contractCode ?? string.Empty)));
            return DataReader2List(dr);
        }

        /// <summary>
        /// Reads notices at Flag 3 for a supplier.
        /// </summary>
        public IList<PayNoticeInfo> GetConfirmInvoicePayInfoBySupplier(int supplierId)
        {
            string sql = string.Format(GET_INVOICECONFIRM_BY_SUPPLIER_SQL, supplierId);
            IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql);
            return DataReader2List(dr);
        }
        
        /// <summary>
        /// Filters on supplier and status only when each is given; supplierId 0 or a null or empty
        /// status means no filter on that field. StatusName here is CodeDesc, where the other
        /// queries return CodeNo. The query also returns payVerifyTime and payVerifyBy, which
        /// DataReader2List picks up.
        /// </summary>
        public IList<PayNoticeInfo> GetInvoicePayInfoBySupplierAndStatus(int supplierId, string status)
        {
            string sql = @"SELECT  p.PayInfoSerialNo,InTaxRate,TotalUnitPrice,Tax,TermMoneyWithTax,
            TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,InvoiceConfirmBy,InvoiceConfirmTime,ISNULL(SUM(ISNULL(pd.[Money],0)),0) PrePaySum,
            s.SupplierName,sci.CodeDesc StatusName,p.SupplierId,p.payVerifyTime,p.payVerifyBy, min(isnull(am.AssureMoney, 0)) AssureMoneySum 
            FROM PayInfo p
            JOIN supplier s ON p.SupplierID = s.SupplierID
            JOIN dbo.StatusCodeInfo AS sci ON p.Flag = sci.CodeNo AND sci.CodeType = '结算单状态'
            LEFT JOIN (SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.PayInfoSerialNo FROM AssureMoney_Detail amd GROUP BY amd.PayInfoSerialNo) am ON am.PayInfoSerialNo = p.PayInfoSerialNo
            LEFT JOIN dbo.PrePay_Detail AS pd ON p.PayInfoSerialNo = pd.PayInfoSerialNo";

            // "where 1 = 1" keeps the text valid when no filter applies, because the GROUP BY is
            // appended after it in every case.
            if (supplierId == 0 && string.IsNullOrEmpty(status))
            {
                sql += " where 1 = 1 ";
            }
            else if (supplierId == 0 && !string.IsNullOrEmpty(status))
            {
                sql += " where Flag=@Flag ";
            }
            else if (supplierId != 0 && string.IsNullOrEmpty(status))
            {
                // {0} is left as a placeholder and filled by string.Format below. Example:
                // supplierId 5 with status "2" gives " where Flag=@Flag and p.SupplierID=5 ".
                sql += " where p.SupplierID={0} ";
            }
            else if (supplierId != 0 && !string.IsNullOrEmpty(status))
            {
                sql += " where Flag=@Flag and p.SupplierID={0} ";
            }
            sql += @" GROUP BY p.PayInfoSerialNo,InTaxRate,TotalUnitPrice,Tax,TermMoneyWithTax,
                TermMoneyWithoutTax,PrintFirstTime,PrintLastTime,PrintCount,Printer,Comments,ConfirmBy,ConfirmTime,
                InvoiceConfirmBy,InvoiceConfirmTime,s.SupplierName,sci.CodeDesc,p.SupplierId,p.payVerifyTime,p.payVerifyBy";
            // Runs on every branch; when supplierId is 0 there is no {0} in the text and Format
            // leaves it as it is.
            string formatedSql = string.Format(sql, supplierId);
            // @Flag is always sent, even on branches whose text does not use it, and a null status
            // becomes an empty string.
            IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, formatedSql,
                new SqlParameter("@Flag", (object)(status ?? string.Empty)));
            return DataReader2List(dr);
        }

        /// <summary>
        /// Reads notices at Flag 0 for a supplier, with prepay totals per notice.
        /// </summary>
        public IList<PayNoticeInfo> GetConfirmedPayInfoBySupplier(int supplierId)
        {
            string sql = string.Format(GET_CONFIRMED_BY_SUPPLIER_SQL, supplierId);
            IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql);
            return DataReader2List(dr);
        }


        public void PrintAgain(List<string> ids)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            string idQueryString = ToInParameterList("Id", ids, parms);
            string sql = string.Format(PRINT_AGAIN_SQL, idQueryString);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, parms.ToArray());
        }

        /// <summary>
        /// Returns only the first table of the result, the purchase lines of the notice in
        /// StoreTime order.
        /// </summary>
        public DataTable GetPurchaseDetail(int noticeId)
        {
            string sql = string.Format(LIST_DETAIL_SQL, noticeId);
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
            return ds.Tables[0];
        }


        /// <summary>
        /// Runs the confirm text on CurrentConnection, the same path Add uses; a null operator is
        /// recorded as an empty string.
        /// </summary>
        public void SettleBalanceApprove(int payInfoId, string oper)
        {
            var sql = string.Format(UPDATE_PURCHASE_BALANCE_SQL_CONFIRM, payInfoId);
            SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@Oper", (object)(oper ?? string.Empty)));
        }

        /// <summary>
        /// Releases the notice's purchases and sets a Flag 0 notice to -1; a notice not at Flag 0
        /// keeps its flag, though its Flag 3 purchase rows are still released.
        /// </summary>
        public void SettleBalanceDefault(int payInfoId)
        {
            var sql = string.Format(UPDATE_PURCHASE_BALANCE_SQL_DEFAULT, payInfoId);
            SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// Returns true only when the update changed a row, so it is false when the notice is
        /// missing or not at Flag 3.
        /// </summary>
        public bool SettleInvoiceApprove(int payInfoId,string oper)
        {
            var sql = string.Format(UPDATE_INVOICE_PAYINFO_SQL_APPROVE, payInfoId);
            return SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, sql,
                new SqlParameter("@Oper", (object)(oper ?? string.Empty))) > 0;
        }

        /// <summary>
        /// Returns false when no invoice balance matched, because the batch stops after the first
        /// statement; otherwise the count covers the balance, delete and flag updates.
        /// </summary>
        public bool SettleInvoiceDefault(int payInfoId)
        {
            var sql = string.Format(UPDATE_INVOICE_PAYINFO_SQL_DISAPPROVE, payInfoId);
            return SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, sql) > 0;
        }

        /// <summary>
        /// Hands the notice id to ProcContractFinishByPayInfo as a typed int parameter and ignores
        /// any result.
        /// </summary>
        public void ChargeContractFinish(int payInfoID)
        {
            string cmdText = "ProcContractFinishByPayInfo";
            SqlParameter[] parms =     {
										               new SqlParameter("@PayInfoSerialNo",SqlDbType.Int)
								       };
            parms[0].Value = payInfoID;

            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, cmdText, parms);
        }
    }
}
