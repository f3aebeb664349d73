/*
 * Reads and changes the detail lines of scrap orders held in scrapdetail and a parallel
 * scrapdetailModify table, and forwards edits, clearing, stock-out and rejection to stored
 * procedures. The three plain-text methods put the scrap number straight into the SQL after
 * uppercasing it, doubling its quotes and trimming it. Every procedure call has the same shape: a
 * fixed @Index of 1, the caller's values, and an InputOutput bit @rs whose value after execution
 * becomes the method's boolean result. UpdateModifyByDetail fills the modify table from the detail
 * rows, and DeleteDetailModify removes single products from it.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model;

namespace Selnotec.ERP.DAL.Defective
{
    public class ScrapDetailData : DalBase
    {

        public DataSet GetDetailbyScrapID(string scrapID)
        {
            // The scrap number is uppercased, then its quotes are doubled, then it is trimmed, so
            // " ab'c " is embedded as 'AB''C'. The other inlined lookups use the same sequence, so
            // they match the same rows.
            this.d = "select * from scrapdetail where scrapNo='" + scrapID.ToUpper().Replace("'", "''").Trim() + "'";
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, this.d);
        }

        #region 报废订单详细明细里添加记录
        /// <summary>
        /// Refreshes the modify copy of one scrap order. Old modify rows are deleted first so the
        /// copy holds no duplicates. All detail rows are then copied with insert-select *, which
        /// needs both tables to have the same columns in the same order.
        /// </summary>
        public bool UpdateModifyByDetail(string scrapID)
        {
            this.d = "delete from scrapdetailModify where scrapNo='" + scrapID.ToUpper().Replace("'", "''").Trim() + "'";
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, this.d);

            this.d = "insert into scrapdetailModify select * from scrapdetail where scrapNo='" + scrapID.ToUpper().Replace("'", "''").Trim() + "'";
            // Only the insert's row count decides the result, so an order with no detail rows
            // returns false even though its old modify rows were already deleted.
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, this.d) > 0;
        }

        public bool DeleteDetailModify(string scrapID, string productCode)
        {
            // The scrap number is inlined as above, while the product code goes in as a parameter;
            // a null code is sent as an empty string rather than NULL.
            this.d = "delete from scrapdetailModify where scrapNo='" + scrapID.ToUpper().Replace("'", "''").Trim() + "' and productCode=@ProductCode";
            // True only when exactly one row is deleted. Zero matches return false, and so do
            // several rows for the same order and product, even though those rows are gone.
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, this.d, new SqlParameter("@ProductCode", (object)productCode ?? string.Empty)) == 1;
        }
        //报废修改调用此存储过程
        public Boolean InsertDetailModify(string scrapNo, string productCode, string productName, int quality, string unit,
                                 string size, string updateBy)
        {
            // The procedure reports its outcome through this bit. The InputOutput direction lets
            // its value be read back from cif after ExecuteNonQuery, and Convert.ToBoolean turns
            // it into the result.
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapDetailModifyAdd";
            // @UpdateTime takes DateTime.Now from the machine running this code, not the database
            // server's clock.
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),
								new SqlParameter("@ProductCode",productCode),
								new SqlParameter("@ProductName",productName),
								new SqlParameter("@Quality",quality),
								new SqlParameter("@Unit",unit),
								new SqlParameter("@Size",size),
								new SqlParameter("@UpdateBy",updateBy),
								new SqlParameter("@UpdateTime",DateTime.Now),
                                cif
							};

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }

        public Boolean ScrapDetailModify(string scrapNo, string productCode, int quality)
        {
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapDetailModifyEdit";
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),
								new SqlParameter("@ProductCode",productCode),
								new SqlParameter("@Quality",quality),								
                                cif
							};

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }

        /// <summary>
        ///修改执行存储过程操作
        /// </summary>
        public Boolean InsertScrapDetail(string scrapNo, string productCode, string productName, int quality, string unit,
                                  string size, string updateBy)
        {
            // Calls ProcScrapDetailEdit with the same nine values as InsertDetailModify; only the
            // procedure receiving them differs.
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapDetailEdit";
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),
								new SqlParameter("@ProductCode",productCode),
								new SqlParameter("@ProductName",productName),
								new SqlParameter("@Quality",quality),
								new SqlParameter("@Unit",unit),
								new SqlParameter("@Size",size),
								new SqlParameter("@UpdateBy",updateBy),
								new SqlParameter("@UpdateTime",DateTime.Now),
                                cif
							};

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }

        /// <summary>
        /// Order-wide variant that passes only the scrap number and the updater, so the lines
        /// affected are chosen inside ProcScrapDetailEditBatch.
        /// </summary>
        public Boolean InsertScrapDetailBatch(string scrapNo, string updateBy)
        {
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapDetailEditBatch";
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),
                                new SqlParameter("@UpdateBy",updateBy),
                                cif
							};

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }

        public Boolean ClearScrapDetail(string scrapNo)
        {
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapDetailClear";
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),                                
                                cif
							};

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }

        public Boolean OutStock(string scrapNo, string productCode, int amount, string ip)
        {
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapDetailOutStock";
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),
								new SqlParameter("@ProductCode",productCode),
								new SqlParameter("@Quality",amount),
                                new SqlParameter("@IP",ip),
								cif,
							};
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }

        /// <summary>
        /// Whole-order counterpart of OutStock, passing only the scrap number and ip to
        /// ProcScrapDetailBatchOutStock.
        /// </summary>
        public Boolean OutStockBatch(string scrapNo, string ip)
        {
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapDetailBatchOutStock";
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),
								new SqlParameter("@IP",ip),
								cif
							};

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }

        public Boolean ScrapReject(string scrapNo, string productCode, int amount)
        {
            SqlParameter cif = new SqlParameter("@rs", SqlDbType.Bit);
            cif.Direction = ParameterDirection.InputOutput;

            this.d = "ProcScrapRejectEditBrokenQuality";
            SqlParameter[] val2 = new SqlParameter[]
							{
                                new SqlParameter("@Index",1),
								new SqlParameter("@ScrapNo",scrapNo),
								new SqlParameter("@ProductCode",productCode),
								new SqlParameter("@Quality",amount),
								cif
							};

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.d, val2);
            return Convert.ToBoolean(cif.Value);
        }
        #endregion

    }
}
