/*
 * Compares two product quantity lists for a return voucher and stores the differences in
 * ReturnDifference. The caller runs CreatTable, fills the two temporary tables through InsertTmp1
 * and InsertTmp2, and then calls AddDifference, which replaces the voucher's open difference rows
 * with the comparison. GcTable drops the tables afterwards. All of these steps run on
 * CurrentConnection and must share one session, because the # tables exist only there. ClearDiff
 * and the SetDifferenceComplete methods later move rows to status -1 or 1. The read methods page
 * and export results through stored procedures on readOnlyConnString.
 */
using System;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class ReturnDifference: DalBase
    {
        const string CLEAR_TABLE = "delete {0}";

        const string CREATE_TABLE = @"CREATE TABLE {0}(
	[ProductCode] [nvarchar](20) NULL,
	[Qty] [int] NULL,
	[Price] [decimal](18, 3) NULL,
	[Type] [int] NULL
)";

        /// <summary>
        /// Adds to the Qty of an existing row for the product, or inserts a row when the update
        /// touched nothing. Feeding product P1 with 3 and then 2 leaves one row with Qty 5, and the
        /// price and type of the first insert stay. Qty, price and type are formatted into the
        /// text; only the product code is a parameter.
        /// </summary>
        const string INSERT_TABLE = @"Update {0} set qty=qty+{2} where ProductCode=@ProductCode
			if(@@RowCount=0)
			insert into {0} (ProductCode,Qty,Price,Type) values(@ProductCode,{2},{3},{4})";

        /// <summary>
        /// The derived table diff covers four cases. A product in both tables with more in the
        /// first gives the first table's row and a positive amount. More in the second gives the
        /// second table's row and a negative amount. A product only in the first, or only in the
        /// second, gives its own Qty. Equal quantities give no row. For example, 5 against 3 gives
        /// 2, and 3 against 5 gives -2 with the second table's price and type.
        /// </summary>
        const string SELECT_DIFF = @" (SELECT c.*,c.qty - c2.qty AS amount
			FROM {0} c
			JOIN {1} c2 ON c.productcode = c2.productcode
			WHERE c.qty - c2.qty > 0
			UNION
			SELECT c2.*,c.qty - c2.qty AS amount
			FROM {0} c
			JOIN {1} c2 ON c.productcode = c2.productcode
			WHERE c.qty - c2.qty < 0
			union
			SELECT c.*,c.Qty AS amount
			FROM {0} c
			LEFT JOIN {1} c2 ON c.productcode = c2.productcode
			WHERE c2.productcode IS null
			union
			SELECT c2.*,c2.Qty AS amount
			FROM {0} c
			right JOIN {1} c2 ON c.productcode = c2.productcode
			WHERE c.productcode IS null) as diff ";

        /// <summary>
        /// The leading # inside the brackets makes these local temporary tables of the current
        /// session.
        /// </summary>
        const string TMP_TABLE1 = "[#chengdan-a]";

        const string TMP_TABLE2 = "[#chengdan-b]";

        /// <summary>
        /// Must run before any InsertTmp call; running it twice in one session without GcTable
        /// fails because the tables already exist.
        /// </summary>
        public void CreatTable()
        {
            cmdText = string.Format(CREATE_TABLE, TMP_TABLE1);
            SqlHelper.ExecuteNonQuery(CurrentConnection,CommandType.Text, cmdText);
            cmdText = string.Format(CREATE_TABLE, TMP_TABLE2);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText);
        }

        public void GcTable()
        {
            cmdText = "drop table" + TMP_TABLE1;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText);
            cmdText = "drop table" + TMP_TABLE2;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText);
        }

        /// <summary>
        /// Sets every difference row of the voucher to -1 whatever its status, unlike
        /// SetDifferenceComplete, which moves only rows at 0.
        /// </summary>
        public void ClearDiff(string returnsId)
        {
            cmdText = "update ReturnDifference set status=-1 where ReturnCode='" + returnsId + "'";
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText);
        }

        private void InsertTmp(string productCode, int qty, decimal price, int type,string table)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat(INSERT_TABLE, table, productCode, qty, price, type);
            cmdText = sb.ToString();
            // A null product code is stored as an empty string.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, new SqlParameter("@ProductCode", productCode ?? string.Empty));
        }

        public void InsertTmp1(string productCode, int qty, decimal price, int type)
        {
            InsertTmp(productCode, qty, price, type, TMP_TABLE1);
        }
        public void InsertTmp2(string productCode, int qty, decimal price, int type)
        {
            InsertTmp(productCode, qty, price, type, TMP_TABLE2);
        }
        /// <param name="returnsId">退供到此仓库的单号</param>
        /// <param name="returnType">当前仓库的类型</param>
        public void AddDifference(string returnsId,int returnType)
        {
            // diff reads both temporary tables, so they must be filled before this call.
            string diff = string.Format(SELECT_DIFF, TMP_TABLE1, TMP_TABLE2);
            // Deleting only rows at status 0 lets the comparison be rerun for a voucher: earlier
            // open rows are replaced, while rows already at 1 or -1 stay.
            string delSql = @"delete from ReturnDifference where ReturnCode=@ReturnCode and Status=0";
            cmdText = delSql;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, new SqlParameter("@ReturnCode", returnsId ?? string.Empty));
            // The Qty column comes from amount. For products in both tables, that is the
            // signed difference between the two quantities.
            string sql = "insert into ReturnDifference(ReturnCode,ReturnType,ProductCode,Qty,Price,Type,Status) (select @ReturnCode," + returnType + ",ProductCode,amount,Price,Type,Status=0 from " + diff + ")";
            cmdText = sql;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, new SqlParameter("@ReturnCode", returnsId ?? string.Empty));
        }
        public DataSet PagingByCondition(string condition,string conditionEx, int pageSize, int pageNo, out int records, out int pages)
        {
            this.cmdText = "ProcReturnInCallDiffQuery";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.readOnlyConnString, cmdText);
            parm[0].Value = condition;
            parm[1].Value = conditionEx;
            parm[2].Value = pageSize;
            parm[3].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.StoredProcedure, this.cmdText, parm);
            // Indexes 4 and 5 are procedure outputs read after execution; DBNull becomes 0 for
            // both the record count and the page count.
            records = parm[4].Value == DBNull.Value ? 0 : System.Convert.ToInt32(parm[4].Value);
            pages = parm[5].Value == DBNull.Value ? 0 : System.Convert.ToInt32(parm[5].Value);
            return ds;
        }

        public DataSet ExportByCondition(string condition, string conditionEx)
        {
            this.cmdText = "ProcReturnInCallDiffQueryExport";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.readOnlyConnString, cmdText);
            parm[0].Value = condition;
            parm[1].Value = conditionEx;
            DataSet ds = SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.StoredProcedure, this.cmdText, parm);
            return ds;
        }

        public DataSet GetReturnDetail(string returnsCode, string acceptCode)
        {
            this.cmdText = "ProcReturnInCallDiffQueryDetail";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.readOnlyConnString, cmdText);
            parm[0].Value = returnsCode;
            parm[1].Value = acceptCode;
            DataSet ds = SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.StoredProcedure, this.cmdText, parm);
            return ds;
        }

        public void SetDifferenceComplete(string returnsId)
        {
            // Only rows still at 0 move to 1, so rows set to -1 by ClearDiff keep that status.
            this.cmdText = "update ReturnDifference set status=1 where status=0 and ReturnCode=@ReturnCode";
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, new SqlParameter("@ReturnCode", returnsId ?? string.Empty));
        }

        public void SetDifferenceCompleteByBatchNo(string batchNo)
        {
            // This is the same status move as SetDifferenceComplete, applied to every return
            // voucher listed under the batch in ReturnBatchDetail.
            this.cmdText = @"UPDATE rd
			SET rd.status = 1
			FROM ReturnBatchDetail rbd
			JOIN ReturnDifference rd ON rbd.ReturnsCode = rd.ReturnCode
			WHERE rd.Status = 0 AND rbd.BatchNo = @BatchNo";
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, new SqlParameter("@BatchNo", batchNo ?? string.Empty));
        }
    }
}
