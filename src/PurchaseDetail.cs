/*
 * Reads and writes purchase-order detail lines (采购单明细) in the PurchaseDetail table, through stored
 * procedures and inline SQL. Each method puts its procedure name or SQL text into the inherited
 * sql field and runs it through SqlHelper. Most calls use connString; the barcode, product-code
 * and print lookups use CurrentConnection. Single-line edits go through Add, Edit and the quantity
 * updates. A whole order's lines can be replaced in one transaction by UpdatePurchaseDetail, or
 * applied row by row through a DataAdapter in UpdateDataTable. The list methods join details with
 * Purchase, Batch_Stock, Storage, Clothes or a stock view, and add computed price totals.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL
{
      /// <summary>
    /// 采购单明细类
    /// </summary>
    public class PurchaseDetail:DalBase
    {
        /// <summary>
        /// 增加采购单明细记录
        /// </summary>
        /// <param name="pPurchaseCode">采购单编号</param>
        /// <param name="pProductCode">产品编码</param>
        /// <param name="pAmount">产品数量</param>
        /// <param name="pUnitPrice">单位进价</param>
        /// <param name="pTaxRate">收税</param>
        public void Add(string pPurchaseCode, string pProductCode, string pProductName,
            string pUnit, string size, int pAmount, decimal pUnitPrice, decimal pTaxRate)
        {
            sql = "ProcPurchaseDetailInsert";
            // The eight values are set by index in ProcPurchaseDetailInsert's declared order. Unit
            // and size sit between the product name and the amount.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pPurchaseCode;
            parameters[1].Value = pProductCode;
            parameters[2].Value = pProductName;
            parameters[3].Value = pUnit;
            parameters[4].Value = size;
            parameters[5].Value = pAmount;
            parameters[6].Value = pUnitPrice;
            parameters[7].Value = pTaxRate;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 修改采购单实际到货的数量
        /// </summary>
        /// <param name="pPurchaseCode">采购单编号</param>
        /// <param name="pProductCode">产品编码</param>
        /// <param name="num">产品数量</param>
        public void UpdateQuality(string pPurchaseCode, string pProductCode, int num)
        {
            // Sends the order code, product code and received count; how the stored count changes
            // is decided inside the procedure.
            sql = "ProcPurchaseDetailUpdateQuality";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pPurchaseCode;
            parameters[1].Value = pProductCode;
            parameters[2].Value = num;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 更新采购明细的实到数，残次数
        /// </summary>
        /// <param name="pPurchaseCode">采购单编号</param>
        /// <param name="pProductCode">产品编码</param>
        /// <param name="quality">实到数</param>
        /// <param name="unrepaired">残次数</param>
        public void UpdateQualityAndUnrepaired(string pPurchaseCode, string pProductCode, int quality, int unrepaired)
        {
            // Overwrites both counts on the single line identified by order code and product code.
            // A null code becomes an empty string, so it matches no normal line and the update
            // changes zero rows without an error.
            sql = "update PurchaseDetail set Unrepaired=@Unrepaired,Quality=@Quality where PurchaseCode=@PurchaseCode and ProductCode=@ProductCode";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@Unrepaired", unrepaired),
                new SqlParameter("@Quality", quality),
                new SqlParameter("@PurchaseCode", pPurchaseCode ?? string.Empty),
                new SqlParameter("@ProductCode", pProductCode ?? string.Empty)
            };
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 修改采购单明细
        /// </summary>
        /// <param name="pPurchaseCode">采购单编号</param>
        /// <param name="pProductCode">产品编号</param>
        /// <param name="pAmount">产品数量</param>
        /// <param name="pUnitPrice">单位进价</param>
        public void Edit(string pPurchaseCode, string pProductCode, int pAmount, decimal pUnitPrice,decimal tax)
        {
            // Sends five values by index, with the tax rate last. Name, unit and size are not part
            // of this procedure's input.
            sql = "ProcPurchaseDetailUpdate";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pPurchaseCode;
            parameters[1].Value = pProductCode;
            parameters[2].Value = pAmount;
            parameters[3].Value = pUnitPrice;
            parameters[4].Value = tax;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parameters);
        }
        /// <summary>
        /// 根据采购单编号列出该采购单的特定明细
        /// </summary>
        /// <param name="pPurchaseCode">采购单编号</param>
        public DataSet ListByPurchaseCode(string pPurchaseCode)
        {
            // PriceSum multiplies the unit price by the received quantity, while TotalPrice uses
            // the ordered amount. For example, UnitPrice 12.5 with Quality 8 and Amount 10 gives
            // PriceSum 100 and TotalPrice 125.
            sql = "SELECT PurchaseCode,ProductCode,ProductName,Unit,Size,Amount,Quality,UnitPrice,TaxRate,UnitPrice*Quality as PriceSum,UnitPrice*Amount as  TotalPrice \r\n" +
            "FROM PurchaseDetail\r\n" +
            "WHERE PurchaseCode=@PurchaseCode";
           
            // The parameter is declared as VarChar with size 20 and its value is set on the next
            // line, instead of through the constructor shortcut the other queries use.
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("PurchaseCode", SqlDbType.VarChar, 20) };
            parameters[0].Value = pPurchaseCode;
           
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameters);
        }

        /// <summary>
        /// 根据采购单编号列出多个采购单的特定明细
        /// </summary>
        /// <param name="pPurchaseCodes">采购单编号集合</param>
        public DataTable ListByPurchaseCodes(List<string> pPurchaseCodes)
        {
            // The {0} placeholder is filled with generated parameter names, not raw codes.
            // DifferentQuality is Quality minus Amount, so 8 received against 10 ordered gives -2.
            // The left join keeps lines whose product has no Clothes row, leaving
            // productserialcode and Color null.
            sql = "SELECT pd.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,pd.Amount,pd.Quality,pd.Quality-pd.Amount DifferentQuality,pd.UnitPrice,pd.TaxRate,\r\n"+
                 "pd.UnitPrice * pd.Quality as  TotalStorageAmount ,pd.UnitPrice * pd.Amount as TotalPurchaseAmount ,c.productserialcode,c.Color\r\n"+
                 "FROM PurchaseDetail pd left JOIN Clothes c ON c.ClothesCode=pd.ProductCode\r\n" +
                 "WHERE pd.PurchaseCode in ({0})";
            StringBuilder strBud = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Builds one named parameter per code. For three codes the list becomes
            // @PurchaseCode0,@PurchaseCode1,@PurchaseCode2, and each parameter carries its code,
            // with null sent as an empty string.
            for (int index = 0; index < pPurchaseCodes.Count; index++)
            {
                if (index > 0) strBud.Append(",");
                strBud.Append("@PurchaseCode" + index);
                parameters.Add(new SqlParameter("@PurchaseCode" + index, pPurchaseCodes[index] ?? string.Empty));
            }
            // With an empty list nothing was appended, and IN () would be invalid SQL. The query
            // therefore becomes IN (''), which returns only lines whose PurchaseCode is empty.
            if (strBud.Length == 0) strBud.Append("''");
            string strSql= string.Format(sql,strBud);
            // Only the first table of the result is returned.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text,strSql, parameters.ToArray()).Tables[0];
        }

        /// <summary>
        /// 根据采购单编号列出该采购单入库情况
        /// </summary>
        /// <param name="pPurchaseCode">采购单编号</param>
        public DataSet ListStorageByPurchaseCode(string pPurchaseCode)
        {
            // The left join keeps a received line even when Batch_Stock has no matching batch, in
            // which case Useable is null. Batch rows must match the order code as OperationCode,
            // the order's warehouse and the product.
            sql = "SELECT p.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,pd.Amount,pd.Quality,pd.UnitPrice,sum(s.Useable) Useable\r\n" +
                "FROM PurchaseDetail pd\r\njoin purchase p on pd.PurchaseCode = p.PurchaseCode\r\n"+
                "LEFT JOIN Batch_Stock s on pd.PurchaseCode = s.OperationCode and p.HouseCode = s.HouseCode and pd.productcode = s.productcode";
            // Only lines with a positive received quantity are listed. The grouping collapses all
            // matching batch rows into one line per product, with Useable summed across them.
            sql += " where pd.Quality >0 and p.PurchaseCode = @PurchaseCode  GROUP BY  p.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,pd.Amount,pd.Quality,pd.UnitPrice";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@PurchaseCode", pPurchaseCode ?? string.Empty));
        }

        #region 暂时无用
        /// <summary>
        /// 根据采购单编号列出该采购单的明细及产品库位
        /// </summary>
        /// <param name="purchaseCode">采购单编号</param>
        public DataTable ListByPurchaseCodeWithPos(string purchaseCode)
        {
            // These are inner joins, so a detail line appears only if Storage has a row for that
            // product in the order's warehouse. The d.* columns bring in every PurchaseDetail
            // column.
            sql = "SELECT d.*,QualityPos\r\n" +
                "FROM PurchaseDetail d,Purchase p,Storage s\r\n" +
                "WHERE p.PurchaseCode=d.PurchaseCode and d.ProductCode=s.ProductCode and p.HouseCode=s.HouseCode and  p.PurchaseCode=";
            sql = sql + "@PurchaseCode";
            // A null code is sent as an empty string, and only the first table is returned.
            return (SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@PurchaseCode", purchaseCode ?? string.Empty)).Tables[0]);
        }
        #endregion
        
        /// <summary>
        /// 获取采购单的产品列表
        /// </summary>
        /// <param name="pPurchaseCode">采购单编号</param>
        /// <returns>采购单明细数据对象</returns>
        public IDataReader ReadByPurchaseCode(string pPurchaseCode)
        {
            sql = "ProcPurchaseDetailSelectByPurchaseCode";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = pPurchaseCode;
            // The reader stays tied to an open connection until the caller closes it, so the
            // caller owns it and must dispose it.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 根据产品编码查询对应的未上架库存
        /// </summary>
        /// <param name="productCode">产品编码</param>
        public DataSet ListByCondition(string productCode, bool checkTime, DateTime beginTime, DateTime endTime, string houseCode)
        {
            // Joins each detail line to its order and keeps only orders whose status is 2 or -2.
            // ProductCode is always filtered, and the other conditions are appended after it.
            sql = "select ProductCode,ProductName,Size,Purchase.purchaseCode as purchaseCode,Quality,StoreTime,\r\n" +
                "HouseAdmin, HouseCode \r\n" +
                "from Purchase ,PurchaseDetail  where Purchase.purchaseCode=PurchaseDetail.purchaseCode and status in (2,-2)\r\n ";
            sql = sql + " and ProductCode=@ProductCode";
            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@ProductCode", productCode ?? string.Empty));
            // When checkTime is false, beginTime and endTime are ignored and no parameters are
            // added for them.
            if (checkTime)
            {
                // datediff with d counts calendar-day boundaries, so both ends are inclusive by
                // date. A StoreTime late on the end day gives datediff 0 against @EndTime and is
                // still included.
                sql += "  and   datediff(d,@BeginTime,StoreTime)>=0 and datediff(d,@EndTime,StoreTime)<=0 ";
                parameters.Add(new SqlParameter("@BeginTime", beginTime));
                parameters.Add(new SqlParameter("@EndTime", endTime));
            }
            // A null or empty houseCode leaves the warehouse unfiltered.
            if (!string.IsNullOrEmpty(houseCode))
            {
                sql = sql + " and Purchase.HouseCode=@HouseCode";
                parameters.Add(new SqlParameter("@HouseCode", houseCode));
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameters.ToArray());
        }

        /// <summary>
        /// 根据采购单编号取产品明细及各仓库的库存
        /// </summary>
        /// <param name="purchaseCode">采购单编号</param>
        public DataTable ListByPurchaseIDWith3Stock(string purchaseCode)
        {
            // Inner-joins each detail line to View_zxjStorageResult on the view's 编码 column and
            // adds that view's three per-warehouse stock columns. Lines with no row in the view
            // are dropped.
            sql = "select  ProductCode,ProductName,Size,Unit,Amount,Quality,Unrepaired,UnitPrice,北京库存,上海库存,广州库存\r\n" +
            "from PurchaseDetail d,View_zxjStorageResult v\r\n" +
            "where d.PurchaseCode=@PurchaseCode and d.ProductCode=v.[编码] ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@PurchaseCode", purchaseCode ?? string.Empty)).Tables[0];
        }

        #region 采购单修改
        /// <summary>
        /// 更新采购单明细 舍弃
        /// </summary>
        /// <param name="dt">采购单明细表</param>
        public void UpdateDataTable(DataTable dt)
        {
            // Sets up a DataAdapter so that Update picks a command for each row from its RowState:
            // UpdateCommand for modified rows, InsertCommand for added rows, DeleteCommand for
            // deleted rows. Unchanged rows are skipped.
            SqlDataAdapter dapDetail = new SqlDataAdapter();
            SqlConnection connection = new SqlConnection(connString);
            SqlCommand updDetail = new SqlCommand();
            // The connection is never opened here. DataAdapter.Update opens a closed connection
            // itself and closes it again afterwards.
            updDetail.Connection = connection;

            updDetail.CommandText = "UPDATE PurchaseDetail SET  Amount=@Amount,UnitPrice=@UnitPrice,TaxRate=@TaxRate WHERE PurchaseCode=@PurchaseCode AND ProductCode=@ProductCode";
            updDetail.CommandType = CommandType.Text;
            SqlParameter parameter = new SqlParameter("@PurchaseCode", SqlDbType.NVarChar);
            parameter.SourceColumn = "PurchaseCode";
            // The key parameters read the row's Original version, so a line whose PurchaseCode or
            // ProductCode was edited in the table still finds its old database row.
            parameter.SourceVersion = DataRowVersion.Original;
            updDetail.Parameters.Add(parameter);
            SqlParameter pd = new SqlParameter("@ProductCode", SqlDbType.NVarChar);
            pd.SourceColumn = "ProductCode";
            pd.SourceVersion = DataRowVersion.Original;
            updDetail.Parameters.Add(pd);
            // Non-key parameters are bound to same-named columns by SourceColumn, so dt must have
            // Amount, UnitPrice and TaxRate columns.
            updDetail.Parameters.Add("@Amount", SqlDbType.Int, 4, "Amount");
            updDetail.Parameters.Add("@UnitPrice", SqlDbType.Decimal, 20, "UnitPrice");
            updDetail.Parameters.Add("@TaxRate", SqlDbType.Decimal, 20, "TaxRate");
            dapDetail.UpdateCommand = updDetail;

            //	inscommand for insert
            SqlCommand insCommand = new SqlCommand();
            insCommand.Connection = connection;
            // New rows need every column listed here, including ProductName, Unit and Size, or the
            // adapter cannot fill the parameters.
            insCommand.CommandText = "INSERT INTO PurchaseDetail(PurchaseCode,ProductCode,ProductName,Unit,\r\n" +
                "Amount,UnitPrice,TaxRate,Size) \r\n" +
                "VALUES(@PurchaseCode,@ProductCode,@ProductName,@Unit,@Amount,\r\n" +
                "@UnitPrice,@TaxRate,@Size)";
            insCommand.CommandType = CommandType.Text;

            insCommand.Parameters.Add
                ("@PurchaseCode", SqlDbType.NVarChar, 20, "PurchaseCode");

            insCommand.Parameters.Add
                ("@ProductCode", SqlDbType.NVarChar, 20, "ProductCode");
            insCommand.Parameters.Add
              ("@ProductName", SqlDbType.NVarChar, 100, "ProductName");
            insCommand.Parameters.Add
              ("@Unit", SqlDbType.NVarChar, 20, "Unit");
            insCommand.Parameters.Add
               ("@Size", SqlDbType.NVarChar, 100, "Size");
            insCommand.Parameters.Add("@Amount", SqlDbType.Int, 4, "Amount");
             insCommand.Parameters.Add
          ("@UnitPrice", SqlDbType.Decimal, 20, "UnitPrice");
            insCommand.Parameters.Add("@TaxRate",SqlDbType.Decimal,20,"TaxRate");


            dapDetail.InsertCommand = insCommand;


            SqlCommand delComm = new SqlCommand();
            delComm.Connection = connection;
            // Delete removes one line by its order code and product code.
            delComm.CommandText = "delete from PurchaseDetail WHERE PurchaseCode=@PurchaseCode AND ProductCode=@ProductCode";
            delComm.CommandType = CommandType.Text;
            delComm.Parameters.Add
                ("@PurchaseCode", SqlDbType.NVarChar, 20, "PurchaseCode");
            delComm.Parameters.Add
                ("@ProductCode", SqlDbType.NVarChar, 20, "ProductCode");
            dapDetail.DeleteCommand = delComm;
            // The adapter sends each changed row as a separate statement, and these are not
            // wrapped in a transaction.
            dapDetail.Update(dt);

        }

        /// <summary>
        /// 更新采购单明细
        /// </summary>
        /// <param name="purchaseCode">采购单编号</param>
        /// <param name="dt">采购单明细表</param>
        public void UpdatePurchaseDetail(string purchaseCode, DataTable dt)
        {
            // Replaces all lines of one order inside one transaction: the old lines are deleted,
            // then every row in dt is inserted. Any failure rolls back both steps.
            using (SqlConnection sqlConn = new SqlConnection(connString))
            {
                sqlConn.Open();
                SqlTransaction trans = sqlConn.BeginTransaction();
                try
                {
                    // AcceptChanges runs first. It removes rows already marked Deleted and resets
                    // the others to Unchanged, so the loop below sees only rows that should
                    // remain.
                    dt.AcceptChanges();
                    sql = "DELETE FROM PurchaseDetail WHERE PurchaseCode = @PurchaseCode";
                    // Removes every existing line of purchaseCode, with null sent as an empty
                    // string, before any insert.
                    SqlHelper.ExecuteNonQuery(trans, CommandType.Text, sql, new SqlParameter("@PurchaseCode", purchaseCode ?? string.Empty));
                    if (dt.Rows != null || dt.Rows.Count != 0)
                    {
                        sql = "ProcPurchaseDetailInsertEx";
                        // The parameter set is discovered through connString, outside the
                        // transaction. The same array is then reused for every row, with its
                        // values overwritten on each pass.
                        SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                        foreach (DataRow row in dt.Rows)
                        {
                            // Each inserted line takes its order code from the row's own
                            // PurchaseCode column, not from purchaseCode. Rows need to carry the
                            // same code as the one deleted above for the lines to be replaced in
                            // place.
                            parameters[0].Value = row["PurchaseCode"];
                            parameters[1].Value = row["ProductCode"];
                            parameters[2].Value = row["ProductName"];
                            parameters[3].Value = row["Unit"];
                            parameters[4].Value = row["Size"];
                            parameters[5].Value = row["Amount"];
                            parameters[6].Value = row["UnitPrice"];
                            parameters[7].Value = row["TaxRate"];
                            SqlHelper.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, parameters);

                        }
                    }
                    // Commits only after the delete and every insert have succeeded.
                    trans.Commit();
                }
                catch
                {
                    // Undoes the delete and any inserts already made, then rethrows the original
                    // exception with its stack preserved.
                    trans.Rollback();
                    throw;
                }
            }
        }
        #endregion

        /// <summary>
        /// 采购单将要入库，发送邮件
        /// </summary>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        public DataSet SendPurchaseDetail(DateTime beginTime, DateTime endTime)
        {
            // Passes the time range by index, begin first and end second, and returns whatever
            // sets the procedure yields.
            sql = "ProcPurchaseDetailSendMail";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parameters[0].Value = beginTime;
            parameters[1].Value = endTime;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 根据条码和所属仓库取出产品信息
        /// </summary>
        /// <param name="productBarCode">产品条码</param>
        /// <param name="houseParentCode">仓库编码</param>
        public DataSet GetPurchasesByProductBarCode(string productBarCode, string houseParentCode)
        {
            sql = "ProcPurchaseDetailGetPurchaseByProductBarCode";
            // The parameters are built by name instead of taken from the cache, so their array
            // order does not have to follow the procedure's declaration.
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@productBarCode",productBarCode),
                new SqlParameter("@houseParentCode",houseParentCode)
            };
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sql, parameters);
        }

        /// <summary>
        /// 根据产品编码和所属仓库取出产品信息
        /// </summary>
        /// <param name="productCode">产品编码</param>
        /// <param name="houseParentCode">仓库编码</param>
        public DataSet GetPurchasesByProductCode(string productCode, string houseParentCode)
        {
            sql = "ProcPurchaseDetailGetPurchaseByProductCode";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@productCode",productCode),
                new SqlParameter("@houseParentCode",houseParentCode)
            };
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sql, parameters);
        }

        #region 采购打印
        /// <summary>
        /// 根据采购单编号组织打印数据表
        /// </summary>
        /// <param name="purchaseCode">采购单编号</param>
        /// <returns>打印数据集</returns>
        public DataTable ListByPurchaseCodeForMulti(string purchaseCode)
        {
            // Returns only the first table the print procedure produces.
            sql = "ProcPurchaseDetailGetPrintTableForMulti";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@purchaseCode",purchaseCode)                
            };
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sql, parameters).Tables[0];
        }

        /// <summary>
        /// 根据采购单编号组织打印数据表 
        /// </summary>
        /// <param name="purchaseCode">采购单编号</param>
        /// <param name="startDate">开始时间</param>
        /// <param name="endDate">结束时间</param>
        /// <returns>打印数据集</returns>
        public DataTable ListByPurchaseCodeForMulti(string purchaseCode, DateTime startDate, DateTime endDate)
        {
            // This overload calls a different procedure and adds a start and end date after the
            // order code.
            sql = "ProcPurchaseDetailPlusGetPrintTableForMulti";
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@purchaseCode",purchaseCode),
                new SqlParameter("@startDate",startDate),
                new SqlParameter("@endDate",endDate)
            };
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sql, parameters).Tables[0];
        }
        #endregion
    }
}
