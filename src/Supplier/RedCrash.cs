/*
 * Supplier-side data access for red-crash documents and payment verification. RedCrash reads the
 * source document's supplier and lines by inspecting the code, then creates or deletes RedCrash
 * header and detail rows. It also obtains new numbers and records master and detail modifications
 * through stored procedures, approves a document inside its own transaction, and reads back
 * status, saved data and print data. PayVerify lists payment and prepayment entries and marks them
 * as verified, which takes them out of those lists. Each class keeps a private queryText that
 * every method overwrites before executing.
 */
#region using

using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

#endregion

namespace Selnotec.ERP.DAL.Supplier
{
    public class RedCrash : DalBase
    {
        /// <summary>
        /// Holds the SQL text or procedure name of the latest call on this instance.
        /// </summary>
        private string queryText = string.Empty;

        /// <summary>
        /// 获取发票的源信息
        /// </summary>
        /// <param name="code">单据编号</param>
        /// <returns></returns>
        public DataSet GetInvoiceInfo(string code)
        {
            // The upper-cased code is used both for the branch test and as the @code value sent to
            // the database.
            code = code.ToUpper();

            // A code containing J anywhere is checked first. For example, "FC0J1" takes the
            // purchase branch even though it also contains FC.
            if (code.IndexOf("J") >= 0)
            {
                // The first result set gives the purchase's supplier, and the second gives its
                // lines.
                queryText = ""
                    + "SELECT p.SupplierID, s.SupplierName "
                    + "FROM Purchase p, Supplier s "
                    + "WHERE p.SupplierID = s.SupplierID "
                    + "    AND  p.PurchaseCode = @code;";

                // Only lines with a positive good quantity on purchases with Status 2 and PayState
                // 0 are listed. Usable batch stock is summed per line from the purchase's
                // warehouse. The LEFT JOIN keeps lines with no batch rows, and their Useable is
                // then NULL. Broken is a constant 0 column.
                queryText += ""
                    + "SELECT p.PurchaseCode, "
                    + "       pd.ProductCode, "
                    + "       pd.ProductName, "
                    + "       pd.Unit, "
                    + "       pd.Size, "
                    + "       pd.Amount, "
                    + "       pd.Quality, "
                    + "       pd.UnitPrice, "
                    + "       SUM(s.Useable) Useable, "
                    + "       0 Broken "
                    + "FROM   PurchaseDetail pd "
                    + "       JOIN purchase p "
                    + "            ON  pd.PurchaseCode = p.PurchaseCode " 
                    + "       LEFT JOIN Batch_Stock s "
                    + "            ON  pd.PurchaseCode = s.OperationCode "
                    + "            AND p.HouseCode = s.HouseCode "
                    + "            AND pd.productcode = s.productcode "
                    + "WHERE  pd.Quality > 0 and p.Status = 2 and p.PayState = 0 " 
                    + "       AND p.PurchaseCode = @code "
                    + "GROUP BY "
                    + "       p.PurchaseCode, "
                    + "       pd.ProductCode, "
                    + "       pd.ProductName, "
                    + "       pd.Unit, "
                    + "       pd.Size, "
                    + "       pd.Amount, "
                    + "       pd.Quality, "
                    + "       pd.UnitPrice";
            }
            else if (code.IndexOf("FC") >= 0)
            {
                // Supplier header of a return with Status 2, plus any red-crash code already
                // attached to it (empty text when none).
                queryText = ""
                    + "SELECT b.SupplierID, s.SupplierName,isnull(b.RedCrashCode,'') RedCrashCode "
                    + "FROM Backtrack b, Supplier s "
                    +"WHERE b.status=2 and  b.SupplierID = s.SupplierID "
                    + "    AND b.BacktrackCode = @code;";

                // Return lines with NULL good or broken quantities reported as 0.
                queryText += ""
                    +"SELECT bd.ProductCode, "
		            +" bd.ProductName, "
		            +" bd.UnitPrice, "
		            +"   isnull(bd.Quality, 0) Quality, "
		            +" isnull(bd.Broken, 0) Broken "
                    + "FROM   BacktrackDetail bd, Backtrack b "
                    + "WHERE bd.BacktrackCode = b.BacktrackCode and b.status=2 "
                    + "    and bd.BacktrackCode = @code";
            }

            // One @code parameter serves both statements of the batch.
            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@code", code) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText, parms);
        }

        /// <summary>
        /// 添加红冲单信息(初始单据，数据需要修改)
        /// </summary>
        /// <param name="redCrashCode">红冲单编号</param>
        /// <param name="invoiceCode">源单据编号</param>
        public void InsertRedCrash(string redCrashCode, string invoiceCode, string productCode)
        {
            // Creates the header and a single detail row keyed by the same red-crash code in one
            // command. Other columns keep their defaults until later updates.
            queryText = "insert into RedCrash(RedCrashCode, InvoiceCode) values (@redCrashCode, @invoiceCode); ";
            queryText += "insert into RedCrashDetail(RedCrashCode, ProductCode) values (@redCrashCode, @productCode)";

            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@redCrashCode", redCrashCode ?? string.Empty),
                new SqlParameter("@invoiceCode", invoiceCode ?? string.Empty),
                new SqlParameter("@productCode", productCode ?? string.Empty)
            };

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, queryText, parms);
        }

        /// <summary>
        /// 获取红冲单号
        /// </summary>
        /// <param name="invoiceCode">源单据编号</param>
        /// <returns></returns>
        public DataSet GetRedCrashCode(string invoiceCode)
        {
            // Every red-crash code recorded for the source document is returned, so several rows
            // are possible.
            queryText = "SELECT rc.RedCrashCode "
                + "FROM RedCrash rc "
                + "WHERE rc.InvoiceCode =  @invoiceCode";

            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@invoiceCode", invoiceCode ?? string.Empty) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText, parms);
        }

        public void DelRedCrash(string redCrashCode)
        {
            // Removes the header and all detail rows for the code in one batch.
            queryText = "delete from RedCrash where RedCrashCode =  @redCrashCode; ";
            queryText += "delete from RedCrashDetail where RedCrashCode =  @redCrashCode";

            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@redCrashCode", redCrashCode ?? string.Empty) };

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, queryText, parms);
        }

        /// <summary>
        /// 生成红冲编号
        /// </summary>
        /// <param name="noType"></param>
        /// <param name="invoiceCode"></param>
        /// <returns></returns>
        public string MakeRedCrashCode(string noType, string invoiceCode)
        {
            // Slot 0 takes the number type, slot 1 the first four characters of the source code
            // (for "ABCD123" that is "ABCD"), and slot 2 the constant 4. Slot 3 returns the new
            // number. A source code shorter than four characters makes Substring throw
            // ArgumentOutOfRangeException.
            queryText = "ProcNoGenerateGet2";

            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parm[0].Value = noType;
            parm[1].Value = invoiceCode.Substring(0, 4);
            parm[2].Value = 4;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, queryText, parm);

            return parm[3].Value.ToString();
        }

        public int RecordRedCrashMaster(string redCrashCode, string invoiceCode, string modifyType, string oper)
        {
            // Slots 0–3 are inputs, and slot 4 is an integer output returned to the caller.
            queryText = "ProcRecordRedCrashMaster";

            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parm[0].Value = redCrashCode;
            parm[1].Value = invoiceCode;
            parm[2].Value = modifyType;
            parm[3].Value = oper;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, queryText, parm);

            return Convert.ToInt32(parm[4].Value);
        }

        /// <summary>
        /// 插入采购记录
        /// </summary>
        /// <param name="redCrashCode"></param>
        public void AddPurchaseSyn(string redCrashCode)
        {
            // Queues a row with an empty purchaseCodeKu, the red-crash code in purchaseCodeKe,
            // status -2 and OperationStatus 1.
            string strSql = "insert into purchase_Syn(purchaseCodeKu,purchaseCodeKe,status,OperationStatus)"
+ " values ('',@redCrashCode,-2,1)";

            SqlParameter[] parm = new SqlParameter[1];

            // With Size 20, a longer code is cut to 20 characters when the value is sent.
            parm[0] = new SqlParameter("@redCrashCode", SqlDbType.VarChar, 20);
            parm[0].Value = redCrashCode;

            SqlHelper.ExecuteNonQuery(connString,CommandType.Text, strSql, parm);
        }

        /// <summary>
        /// 审核红冲单
        /// </summary>
        /// <param name="redCrashCode">红冲单编号</param>
        /// <param name="privilege">权限校验码</param>
        public int ExamingAndApprove(string redCrashCode, string privilege, string oper)
        {
            // Opens its own connection and transaction so that everything the approval procedure
            // changes is committed or rolled back together.
            SqlTransaction trans = null;
            SqlConnection con = null;
            try
            {
                con = new SqlConnection(connString);
                con.Open();
                trans = con.BeginTransaction();

                queryText = "ProcRedCrashDirection";
                SqlParameter result = new SqlParameter("@result", SqlDbType.Int, 20);
                result.Direction = ParameterDirection.Output;

                SqlParameter[] parms = new SqlParameter[]
                {
                    new SqlParameter("@RedCrashCode", redCrashCode),
                    new SqlParameter("@Privilege", privilege),
                    new SqlParameter("@oper", oper),
                    result
                };

                // The procedure runs through ExecuteDataset on the transaction. Any rows it
                // returns are discarded, and only the @result output is used.
                SqlHelper.ExecuteDataset(trans, CommandType.StoredProcedure, queryText, parms);

                int ret = Convert.ToInt32(result.Value);

                // A result of 0 rolls back and any other value commits, and the value is returned
                // either way.
                if (ret == 0)
                {
                    trans.Rollback();
                }
                else 
                {
                    trans.Commit();
                }

                return ret;
            }
            catch (Exception)
            {
                if (trans != null)
                {
                    trans.Rollback();
                }
                return 0;
            }
            finally
            {
                // The connection is closed on every path, including after an exception.
                if (con != null)
                {
                    con.Close();
                }
            }
        }

        /// <summary>
        /// 查询红冲单
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns></returns>
        public DataSet GetRedCrashInfo(string condition)
        {
            queryText = "ProcGetRedCrashInfo";

            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            // The condition text is passed as the procedure's first parameter value.
            parm[0].Value = condition;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, queryText, parm);
        }

        /// <summary>
        /// 记录红冲单修改记录
        /// </summary>
        /// <param name="redCrashCode">红冲单编号</param>
        /// <param name="productCode">商品编码</param>
        /// <param name="productName">商品名称</param>
        /// <param name="beforeModifyPrice">修改前单价</param>
        /// <param name="beforeModifyAmount">修改前良品数</param>
        /// <param name="beforeModifyBrokenAmount">修改前坏品数</param>
        /// <param name="afterModifyPrice">修改后单价</param>
        /// <param name="afterModifyAmount">修改后良品数</param>
        /// <param name="afterModifyBrokenAmount">修改后坏品数</param>
        /// <param name="modifyType">修改类型</param>
        /// <param name="userName">操作人</param>
        public void RecordRedCrashDetail(string redCrashCode, string productCode, string productName, decimal beforeModifyPrice, int beforeModifyAmount, int beforeModifyBrokenAmount, decimal afterModifyPrice, int afterModifyAmount, int afterModifyBrokenAmount, string modifyType, string userName)
        {
            queryText = "ProcRecordRedCrashDetail";

            // Eleven slots are filled in the procedure's order: code, product, name, the before
            // price and quantities, the after price and quantities, the modification type, and the
            // user.
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parm[0].Value = redCrashCode;
            parm[1].Value = productCode;
            parm[2].Value = productName;
            parm[3].Value = beforeModifyPrice;
            parm[4].Value = beforeModifyAmount;
            parm[5].Value = beforeModifyBrokenAmount;
            parm[6].Value = afterModifyPrice;
            parm[7].Value = afterModifyAmount;
            parm[8].Value = afterModifyBrokenAmount;
            parm[9].Value = modifyType;
            parm[10].Value = userName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, queryText, parm);
        }
        /// <summary>
        /// 获取红冲单审核状态
        /// </summary>
        /// <param name="redCrashCode">红冲单号</param>
        /// <returns></returns>
        public DataSet GetRedCrashExamingStatus(string redCrashCode)
        {
            // Returns the ExamingStatus column for the given red-crash code.
            queryText = "SELECT rc.ExamingStatus "
                + "FROM RedCrash rc "
                + "WHERE rc.RedCrashCode =  @redCrashCode";

            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@redCrashCode", redCrashCode ?? string.Empty) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText, parms);
        }

        /// <summary>
        /// 获取单据确认后单据信息SQL
        /// </summary>
        /// <param name="invoiceCode">单据编号</param>
        /// <returns></returns>
        public DataSet GetInvoiceInfoAfterSure(string invoiceCode)
        {
            // Returns two result sets: all header columns for the source document, then its detail
            // rows. In the detail rows, NULL quantities become 0, while prices stay as stored.
            queryText = "SELECT * FROM RedCrash rc WHERE rc.InvoiceCode =  @invoiceCode; ";

            queryText += "SELECT rcd.[ID], "
+ "       rcd.[RedCrashCode], "
+ "       rcd.[ProductCode], "
+ "       rcd.[ProductName], "
+ "       rcd.[beforeModifyPrice], "
+ "       ISNULL(rcd.[beforeModifyAmount], 0) [beforeModifyAmount], "
+ "       ISNULL(rcd.[beforeModifyBrokenAmount], 0) [beforeModifyBrokenAmount], "
+ "       rcd.[AfterModifyPrice], "
+ "       ISNULL(rcd.[AfterModifyAmount], 0) [AfterModifyAmount], "
+ "       ISNULL(rcd.[afterModifyBrokenAmount], 0) [afterModifyBrokenAmount] "
+ "FROM   [RedCrashDetail] rcd, "
+ "       RedCrash rc "
+"WHERE  rcd.RedCrashCode = rc.RedCrashCode "
+ "       AND rc.InvoiceCode = @invoiceCode";

            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@invoiceCode", invoiceCode ?? string.Empty) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText, parms);
        }

        /// <summary>
        /// 获取打印冲单所需信息
        /// </summary>
        /// <param name="invoiceCode">初始单据编号</param>
        /// <returns></returns>
        public DataSet GetPrintInfo(string invoiceCode)
        {
            // Rows need a matching Contract through ContractCode. beforeModifyPrice and
            // redCrashPrice are literal text columns holding their own names, not amounts.
            string strSql = "SELECT rc.SupplierID, "
+ "       rc.SupplierName, "
+ "       dbo.GetCategoryName(c.CategoryCode) CategoryName, "
+ "       rc.ContractCode, "
+ "       rc.InvoiceCode, "
+ "       'beforeModifyPrice' beforeModifyPrice, "
+ "       rc.RedCrashCode, "
+ "       'redCrashPrice' redCrashPrice "
+ "FROM   RedCrash rc, "
+ "       [Contract] c "
+ "WHERE  rc.invoiceCode = @invoiceCode "
+ "       AND rc.ContractCode = c.ContractCode";

            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@invoiceCode", invoiceCode ?? string.Empty) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql, parms);
        }
    }

    /// <summary>
    /// Lists payment and prepayment entries and marks them verified. Marked entries drop out of
    /// both listings.
    /// </summary>
    public class PayVerify : DalBase
    {
        private string queryText = string.Empty;

        /// <summary>
        /// 获取首次付款的发票信息
        /// </summary>
        /// <returns>返回发票信息的DataSet</returns>
        public DataSet GetPayInfo(string condition)
        {
            // Selects entries not yet at Flag 4: either Flag 2 joined to their invoice, or Flag 1
            // with a negative total. Flag 1 rows are not tied to any invoice, so grouping by
            // PayInfoSerialNo leaves one row each, and UserMoney is forced to 0 for them. The
            // condition text is spliced in just before GROUP BY, so it has to begin with a
            // connector such as AND.
            queryText = "SELECT pi1.PayInfoSerialNo, " 
+ "       s.SupplierID, " 
+ "       s.SupplierName, " 
+ "       CASE WHEN pi1.Flag = 2 THEN '发票抵扣已审核' WHEN pi1.Flag = 3 THEN '待录税票' WHEN pi1.Flag = 1 THEN '勾单已确认' end flag, " 
+ "       pi1.TotalUnitPrice, " 
+ "       pi1.ApproveTime, " 
+ "       CASE WHEN pi1.Flag = 1 THEN 0 ELSE SUM(ISNULL(i.UseMoney, 0)) END UserMoney  " 
+ " FROM   PayInfo pi1, " 
+ "        Supplier s, " 
+ "        Invoice i " 
+ " WHERE  pi1.SupplierID = s.SupplierID and pi1.Flag <> 4  " 
+ "       AND (((i.InvoiceSerialNo = pi1.InvoiceSerialNo)  " 
+ "       AND (pi1.Flag = 2)) or ((pi1.Flag = 1) AND (pi1.TotalUnitPrice < 0)))" + condition + " GROUP BY " 
+ "       pi1.PayInfoSerialNo, " 
+ "       s.SupplierID, " 
+ "       s.SupplierName, " 
+ "       pi1.Flag, " 
+ "       pi1.TotalUnitPrice, " 
+ "       pi1.ApproveTime";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText);
       }

        /// <summary>
        /// 获取预付款的信息
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>返回预付款信息的DataSet</returns>
        public DataSet GetPrePay(string condition)
        {
            // Lists prepayment details with Status 1. The appended condition follows that filter
            // directly, so it has to start with a connector such as AND.
            queryText = "SELECT pp.ContractCode, " 
+ "       pp.SupplierID, " 
+ "       s.SupplierName, " 
+ "       case when ppd.[Status] = 1 THEN '已审核' end status, " 
+ "       ppd.Money PrePayTotal, " 
+ "       ppd.ApproveTime, " 
+ "       ppd.PrepayDetailId " 
+ "FROM   PrePay_Detail ppd, " 
+ "       PrePay pp, " 
+ "       Supplier s " 
+ "WHERE  ppd.ContractCode = pp.ContractCode " 
+ "       AND pp.SupplierID = s.SupplierID " 
+ "       AND ppd.[Status] = 1" + condition;

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, queryText);
        }

        /// <summary>
        /// 更新单据状态
        /// </summary>
        /// <param name="type">单据类型（PayInfo或PrePay)</param>
        [System.Obsolete("请使用UpdateInvoiceStatus Method的新版本")]
        public void UpdateInvoiceStatus(string type, string code)
        {
            // PayInfo rows move to Flag 4, which GetPayInfo excludes. PrePay details move from
            // Status 1 to 4, which leaves GetPrePay's Status = 1 list.
            if (type == "PayInfo")
            {
                queryText = "UPDATE payinfo SET Flag = 4, payVerifyTime = GETDATE() WHERE PayInfoSerialNo = @code";
            }
            else if (type == "PrePay")
            {
                queryText = "UPDATE PrePay_Detail SET Status = 4, payVerifyTime = GETDATE() WHERE Status = 1 and PrepayDetailId = @code";
            }

            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@code", code ?? string.Empty) };

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, queryText, parms);
        }

        /// <summary>
        /// Same status changes as the older overload, and also records who verified the entry in
        /// payVerifyBy.
        /// </summary>
        public void UpdateInvoiceStatus(string type, string code, string operatorStr)
        {
            if (type == "PayInfo")
            {
                queryText = "UPDATE payinfo SET Flag = 4, payVerifyTime = GETDATE(), payVerifyBy=@operator WHERE PayInfoSerialNo = @code";
            }
            else if (type == "PrePay")
            {
                queryText = "UPDATE PrePay_Detail SET Status = 4, payVerifyTime = GETDATE(), payVerifyBy=@operator WHERE Status = 1 and PrepayDetailId = @code";
            }

            // Null operator or code values are sent as empty strings.
            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@operator", operatorStr ?? string.Empty),
                new SqlParameter("@code", code ?? string.Empty)
            };

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, queryText, parms);
        }
    }
}
