/*
 * Reads and writes purchase orders, their receiving batches (PurchaseBatchProcess) and the batch
 * process log. Reads use stored procedures or SQL assembled with named parameters and are mapped
 * into DTOs. The write helpers each run one procedure inside a caller-supplied SqlTransaction.
 * InsertPurchaseBatch and ConfirmPurchaseBatch open their own connection and combine these helpers
 * into a single transaction, so a batch set is written all-or-nothing. Every method first stores
 * its SQL or procedure name in the inherited sqlCommand field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Manufacture.Purchase.DTO;
using Selnotec.Services.Manufacture.Purchase;
using System.Collections;
using System.Data;
using System.Text;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.PurchaseOrder
{
    public class PurchaseStockTransfer:DalBase
    {
        /// <summary>
        /// 质检入库时取入库单号
        /// </summary>
        /// <param name="statusId"></param>
        /// <param name="supplierId"></param>
        /// <param name="houseCodeIn"></param>
        /// <param name="purchaseCode"></param>
        /// <returns></returns>
        public DataSet GetQcConfirmStartInfo(int statusId, int supplierId, string houseCodeIn, string purchaseCode)
        {
            sqlCommand = "ProcPurchaseSelectByBatchStatus";
            // Parameters are named explicitly rather than taken from the cache. The integer status
            // and supplier IDs are sent as VarChar strings, so the procedure receives text.
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@SupplierID",SqlDbType.VarChar,20){ Value=supplierId.ToString()},
                new SqlParameter("@HouseCode",SqlDbType.VarChar,20){ Value=houseCodeIn},
                new SqlParameter("@StatusIdForm",SqlDbType.VarChar,20){ Value=statusId.ToString()},
                new SqlParameter("@PurchaseCode",SqlDbType.NVarChar,50){ Value=purchaseCode}
            };
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlCommand, param);
        }

        /// <summary>
        /// Base query for QueryPurchase. It ends in "where 1=1" so the criteria fragments, which
        /// all begin with " and", can be appended directly. Header columns are wrapped in MAX
        /// because rows are grouped by PurchaseCode, and TotalQuantity sums Amount over the detail
        /// rows. The inner join drops purchases with no details, and the left join keeps purchases
        /// without a factory.
        /// </summary>
        private string sqlText = @"SELECT 
		        p.PurchaseCode, 
		        MAX(p.SupplierID)SupplierID,
		        max(p.SupplierName)SupplierName,
		        max(p.Boxs)Boxs, 
                max(p.Status) as PurchaseStatus,
		        SUM(pd.Amount)TotalQuantity, 
		        max(p.HouseCode)HouseInCode, 
		        max(p.HeTong)ContractCode,
		        max(p.Maker)CreateBy,
		        max(p.CreateTime)CreateTime,
		        max(p.Remark)Remark,
		        max(p.ArriveConfirmRecoder)ArriveConfirmRecoder,
		        max(p.ArriveConfirmTime)ArriveConfirmTime,
		        max(p.ArriveConfirmComment)ArriveConfirmComment,
		        max(p.FactoryID)FactoryID,
		        max(f.FactoryName)FactoryName
	        FROM Purchase p 
		        JOIN PurchaseDetail pd ON p.PurchaseCode=pd.PurchaseCode
		        LEFT OUTER JOIN Factory f ON f.FactoryID = p.FactoryID
		        where 1=1
		";

        private string sqls = @"SELECT pbp.BatchCode, pbp.Status FROM PurchaseBatchProcess pbp 
		                WHERE pbp.PurchaseCode IN {0} ";

        public DataSet GetDetailsByPurchaseCode(string purchaseCode)
        {
            sqlCommand = "ProcPurchaseDetailSelectByPurchaseCode";
            // Cached parameter set; position 0 is the purchase code.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            param[0].Value = purchaseCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlCommand, param);
        }

        public DataSet GetBatchProcessByPurchaseCode(string purchaseCode, int statusId)
        {
            sqlCommand = "ProcPurchaseBatchProcessSelectByPurchaseCode";
            // Position 0 takes the purchase code and position 1 the status ID, in the procedure's
            // declared order.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            param[0].Value = purchaseCode;
            param[1].Value = statusId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlCommand, param);
        }

        #region 新入库单

        /// <summary>
        /// 更新采购单状态(仅当找到流程会影响到的采购单)
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <param name="tran"></param>
        public void UpdatePurchase(string purchaseCode, SqlTransaction tran)
        {
            sqlCommand = "ProcPurchaseUpdateStatus";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            param[0].Value = purchaseCode;
            // Runs on the transaction's connection. connString is used only to obtain the cached
            // parameter set. The caller owns the commit or rollback.
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sqlCommand, param);
        }

        /// <summary>
        /// 新增采购单批次流程日志
        /// </summary>
        public void InsertPurchaseBatchProcessLog(string batchCode, int processType, string processOperator, SqlTransaction tran)
        {
            sqlCommand = "ProcPurchaseBatchProcessLogInsert";
            // Positions 0–2 are batch code, process type and operator. This runs inside the
            // caller's transaction, so the log row is kept only if that transaction commits.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            param[0].Value = batchCode;
            param[1].Value = processType;
            param[2].Value = processOperator;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sqlCommand, param);
        }

        /// <summary>
        /// 新增采购单批次记录
        /// </summary>
        public void InsertPurchaseBatchProcess(string batchCode, string purchaseCode, int boxs, int statusId, int batchProductType, string createBy, SqlTransaction tran)
        {
            sqlCommand = "ProcPurchaseBatchProcessInsert";
            // Six positional values, in the procedure's order: batch, purchase, boxes, status,
            // product type, creator.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            param[0].Value = batchCode;
            param[1].Value = purchaseCode;
            param[2].Value = boxs;
            param[3].Value = statusId;
            param[4].Value = batchProductType;
            param[5].Value = createBy;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sqlCommand, param);
        }

        /// <summary>
        /// 发起入库,流程启动
        /// </summary>
        /// <param name="logDtos"></param>
        public void InsertPurchaseBatch(IList<PurchaseBatchDTO> logDtos)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // A single transaction covers every DTO, so either every batch row is inserted or
                // none are.
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    // With an empty list nothing is executed and an empty transaction is
                    // committed.
                    foreach (PurchaseBatchDTO log in logDtos)
                    {
                        InsertPurchaseBatchProcess(log.PurchaseBatchId, log.PurchaseId, log.Boxs, log.StatusId, log.BatchProductTypeId, log.StaffName, tran);
                    }
                }
                catch (System.Exception)
                {
                    // Any failure rolls back all inserts made so far and rethrows to the caller.
                    // This differs from ConfirmPurchaseBatch, which returns false instead.
                    tran.Rollback();
                    throw;
                }
                tran.Commit();
                conn.Close();
            }
        }

        /// <summary>
        /// 更新采购单批次
        /// </summary>
        public void UpdatePurchaseBatchProcess(string batchCode, int statusId, int boxs, SqlTransaction tran)
        {
            sqlCommand = "ProcPurchaseBatchProcessUpdate";
            // Sets status and box count for one batch, positions 0–2, within the caller's
            // transaction.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sqlCommand);
            param[0].Value = batchCode;
            param[1].Value = statusId;
            param[2].Value = boxs;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sqlCommand, param);
        }

        /// <summary>
        /// 采购批次流程更新
        /// </summary>
        /// <param name="logDtos"></param>
        /// <returns></returns>
        public bool ConfirmPurchaseBatch(IList<PurchaseBatchDTO> logDtos)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    string purchaseId = "";
                    // For each batch, the log row is written first and then the batch row is
                    // updated, both in the shared transaction.
                    foreach (PurchaseBatchDTO log in logDtos)
                    {
                        InsertPurchaseBatchProcessLog(log.PurchaseBatchId, log.StatusId, log.StaffName, tran);
                        UpdatePurchaseBatchProcess(log.PurchaseBatchId, log.StatusId, log.Boxs, tran);
                        // Only the last DTO's PurchaseId survives the loop, so the purchase status
                        // update below targets a single purchase. An empty list leaves it as "".
                        purchaseId = log.PurchaseId;
                    }
                    // Runs after all batch rows are updated in the same transaction, so the
                    // procedure sees the new batch statuses.
                    UpdatePurchase(purchaseId, tran);
                }
                catch (System.Exception)
                {
                    // Any failure, including in UpdatePurchase, rolls everything back and is
                    // reported as false rather than thrown.
                    tran.Rollback();
                    return false;
                }
                tran.Commit();
                conn.Close();
                return true;
            }
        }
        /// <summary>
        /// 采购批次最大批次编码
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <returns></returns>
        public int GetMaxBatchCodeByPurchaseCode(string purchaseCode)
        {
            // Batch codes have the form PurchaseCode + "_" + number. Example: PurchaseCode "P100"
            // with BatchCode "P100_12" gives CHARINDEX 5, start 6, length 7 - 4 - 1 = 2, so "12"
            // becomes 12, and MAX takes the highest such number for that purchase.
            sqlCommand = @"SELECT MAX(CAST((SUBSTRING(BatchCode,CHARINDEX('_',BatchCode)+1,LEN(BatchCode)-LEN(PurchaseCode)-1)) AS INT))
                         FROM PurchaseBatchProcess
                         WHERE PurchaseCode=@PurchaseCode";
            DataTable table = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlCommand,
                new SqlParameter("@PurchaseCode", (object)purchaseCode ?? string.Empty)).Tables[0];
            // With no batches MAX yields NULL, which arrives as DBNull, so the method returns 0.
            if (table.Rows.Count > 0 && table.Rows[0][0] != DBNull.Value)
            {
                return Int32.Parse(table.Rows[0][0].ToString());
            }

            return 0;
        }

        /// <summary>
        /// 采购单查询
        /// </summary>
        /// <param name="queryCriteria">查询条件</param>
        /// <returns></returns>
        public IList<PurchaseDTO> QueryPurchase(BatchQueryCriteriaDTO queryCriteria)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            StringBuilder sbSearchBuilder = new StringBuilder();
            // Filters are appended after the base query's "where 1=1" and their values are
            // collected in param. GROUP BY must come after them.
            sbSearchBuilder.Append(BindQueryCriteriaString(queryCriteria, param));
            sbSearchBuilder.Append(" GROUP BY p.PurchaseCode");
            sqlCommand = sqlText + sbSearchBuilder;
            IList<PurchaseDTO> purchaseDTOS = new List<PurchaseDTO>();
            DataSet dr = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sqlCommand, param.ToArray());
            if (dr == null || dr.Tables.Count == 0)
                return purchaseDTOS;			//如果没有数据，则直接返回空列表
            foreach (DataRow row in dr.Tables[0].Rows)		//创建采购单DTO对象
            {
                PurchaseDTO purchaseDTO = new PurchaseDTO();
                purchaseDTO.PurchaseCode = row["PurchaseCode"].ToString();
                purchaseDTO.SupplierName = row["SupplierName"].ToString();
                // Boxs is set only when the column is not null; otherwise the DTO keeps its
                // default.
                object obj = row["Boxs"];
                if (obj != null && obj != DBNull.Value)
                {
                    purchaseDTO.Boxs = Convert.ToInt32(row["Boxs"].ToString());
                }
                purchaseDTO.TotalQuantity = Convert.ToInt32(row["TotalQuantity"].ToString());
                purchaseDTO.HouseInCode = row["HouseInCode"].ToString();
                obj = row["PurchaseStatus"];
                // The raw status value is cast to PurchaseBatchStatus, and its enum description
                // becomes the displayed status text.
                purchaseDTO.PurchaseStatus = EnumHelper.GetEnumDescription((PurchaseBatchStatus)obj);
                purchaseDTO.CreateBy = row["CreateBy"].ToString();
                purchaseDTO.CreateTime = Convert.ToDateTime(row["CreateTime"].ToString());
                purchaseDTO.ArriveConfirmRecoder = row["ArriveConfirmRecoder"].ToString();
                purchaseDTO.ArriveConfirmComment = row["ArriveConfirmComment"].ToString();
                // ArriveConfirmTime is optional; null leaves the DTO property unset.
                obj = row["ArriveConfirmTime"];
                if (obj != null && obj != DBNull.Value)
                {
                    purchaseDTO.ArriveConfirmTime = Convert.ToDateTime(row["ArriveConfirmTime"].ToString());
                }
                purchaseDTO.Remark = row["Remark"].ToString();
                purchaseDTO.ContractCode = row["ContractCode"].ToString();
                purchaseDTO.Remark = row["Remark"].ToString();
                purchaseDTO.FactoryName = row["FactoryName"].ToString();
                purchaseDTOS.Add(purchaseDTO);
            }
            return purchaseDTOS;
        }

        /// <summary>
        /// 根据采购单号和批次查询入库批次
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public PurchaseBatchDTO GetPurchaseBatchById(string batchId)
        {
            return null;
        }

        /// <summary>
        /// 根据采购单号进行查询操作
        /// </summary>
        /// <param name="purchaseId">要查询的采购单</param>
        /// <returns></returns>
        public IList<PurchaseBatchDTO> QueryPurchaseBatchByPurchaseId(string purchaseId, string batchId, string status)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            StringBuilder strBuilder = new StringBuilder();
            // Batches are joined to Purchase, so only batches whose purchase row exists are
            // returned.
            strBuilder.Append("SELECT pbp.BatchCode,pbp.PurchaseCode,pbp.Status,pbp.BatchProductType,pbp.Boxs,pbp.CreateBy,\r\n                pbp.CreateTime  FROM PurchaseBatchProcess pbp JOIN Purchase p ON pbp.PurchaseCode=p.PurchaseCode \r\n                Where pbp.PurchaseCode=@PurchaseId");
            // A null purchase ID becomes an empty string so the parameter always has a value.
            param.Add(new SqlParameter("@PurchaseId", (object)purchaseId ?? string.Empty));
            // Batch and status filters are added only when non-empty, each with its own named
            // parameter.
            if (!string.IsNullOrEmpty(batchId))
            {
                strBuilder.Append(" AND pbp.BatchCode= @BatchId");
                param.Add(new SqlParameter("@BatchId", batchId));
            }
            if (!string.IsNullOrEmpty(status))
            {
                strBuilder.Append(" AND pbp.Status=@Status");
                param.Add(new SqlParameter("@Status", status));
            }

            sqlCommand = strBuilder.ToString();
            IList<PurchaseBatchDTO> purchaseBatchDtos = new List<PurchaseBatchDTO>();
            DataSet dr = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sqlCommand, param.ToArray());
            if (dr == null || dr.Tables.Count == 0)
                return purchaseBatchDtos;			//如果没有数据，则直接返回空列表
            foreach (DataRow row in dr.Tables[0].Rows)		//创建采购单批次DTO对象
            {
                // Row-to-DTO mapping is shared through DataRowBind, which expects the columns
                // selected above.
                purchaseBatchDtos.Add(DataRowBind(row));
            }
            return purchaseBatchDtos;
        }

        private string BindQueryCriteriaString(BatchQueryCriteriaDTO queryCriteria, IList<SqlParameter> parameters)
        {
            // Starts with a space so the fragment can follow the base query's "where 1=1". A null
            // criteria object adds no filters.
            StringBuilder sqlSearch = new StringBuilder(" ");
            if (queryCriteria == null)
                return sqlSearch.ToString();						//如果查询条件为空的话，直接返回检索sql语句
            if (!string.IsNullOrEmpty(queryCriteria.PurchaseId))	//检查是否使用PurchaseId
            {
                sqlSearch.Append(" and p.PurchaseCode = @PurchaseId");
                parameters.Add(new SqlParameter("@PurchaseId", queryCriteria.PurchaseId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.SupplierId))	//检查查询条件是否使用到供应商条件
            {
                sqlSearch.Append(" and p.SupplierID = @SupplierId");
                parameters.Add(new SqlParameter("@SupplierId", queryCriteria.SupplierId));
            }

            if (!string.IsNullOrEmpty(queryCriteria.TransferHouseId))	//检查是否使用到转运中心条件
            {
                sqlSearch.Append(" and p.ReceivingHouse = @TransferHouseId");
                parameters.Add(new SqlParameter("@TransferHouseId", queryCriteria.TransferHouseId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.HouseId))		//仓库编号检索条件
            {
                List<string> houseParamNames = new List<string>();
                // A comma-separated house list becomes one parameter per entry, with spaces and
                // single quotes stripped. For example, "'A01', 'B02'" gives @HouseId0 = A01,
                // @HouseId1 = B02 and "in (@HouseId0,@HouseId1)".
                foreach (string houseId in queryCriteria.HouseId.Split(','))
                {
                    string houseParamName = "@HouseId" + houseParamNames.Count;
                    houseParamNames.Add(houseParamName);
                    parameters.Add(new SqlParameter(houseParamName, houseId.Trim().Trim('\'')));
                }
                sqlSearch.AppendFormat(" and p.HouseCode in ({0})", string.Join(",", houseParamNames.ToArray()));
            }

            //时间区间用于检索到货确认时间
            if (!string.IsNullOrEmpty(queryCriteria.BeginTime.ToString()) && !string.IsNullOrEmpty(queryCriteria.EndTime.ToString()))
            {
                // The bounds are written into the SQL text in the sortable "s" format
                // (yyyy-MM-ddTHH:mm:ss) and are inclusive at both ends.
                sqlSearch.AppendFormat(" and p.ArriveConfirmTime >= '{0}' and p.ArriveConfirmTime <= '{1}'", queryCriteria.BeginTime.Value.ToString("s"), queryCriteria.EndTime.Value.ToString("s"));
            }
            return sqlSearch.ToString();
        }
        private PurchaseBatchDTO DataRowBind(DataRow row)
        {
            PurchaseBatchDTO purchaseBatchDto = new PurchaseBatchDTO();		//创建采购单批次DTO对象
            purchaseBatchDto.PurchaseBatchId = row["BatchCode"].ToString();
            purchaseBatchDto.PurchaseId = row["PurchaseCode"].ToString();
            object obj = row["Boxs"];
            if (obj != null && obj != DBNull.Value)
            {
                // A direct unboxing cast, so the Boxs column must come back as int. Null leaves
                // the default.
                purchaseBatchDto.Boxs = (int)obj;
            }
            purchaseBatchDto.Status = row["Status"].ToString();
            purchaseBatchDto.BatchProductType = row["BatchProductType"].ToString();
            purchaseBatchDto.CreateBy = row["CreateBy"].ToString();
            obj = row["CreateTime"];
            if (obj != null && obj != DBNull.Value)
            {
                // CreateTime is likewise cast directly and must be a datetime value when present.
                purchaseBatchDto.CreateTime = (DateTime)obj;
            }

            return purchaseBatchDto;
        }
        #endregion

        #region 批次日志
        /// <summary>
        /// 根据批次查询流程状态
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public IList<PurchaseBatchProcessLogDTO> QueryPurchaseBatchLog(string batchId)
        {

            StringBuilder strBuilder = new StringBuilder();
            // All log columns are selected, but only ProcessId, BatchCode, ProcessType,
            // ProcessTime and ProcessOperator are mapped below.
            strBuilder.Append("SELECT pbpl.* FROM PurchaseBatchProcessLog pbpl WHERE pbpl.BatchCode=@BatchId");

            sqlCommand = strBuilder.ToString();
            IList<PurchaseBatchProcessLogDTO> purchaseBatchLogDtos = new List<PurchaseBatchProcessLogDTO>();
            DataSet dr = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sqlCommand,
                new SqlParameter("@BatchId", (object)batchId ?? string.Empty));
            if (dr == null || dr.Tables.Count == 0)
                return purchaseBatchLogDtos;			//如果没有数据，则直接返回空列表
            foreach (DataRow row in dr.Tables[0].Rows)		//创建批次日志DTO对象
            {
                PurchaseBatchProcessLogDTO dto = new PurchaseBatchProcessLogDTO();
                dto.ProcessId = row["ProcessId"].ToString();
                dto.BatchId = row["BatchCode"].ToString();
                dto.ProcessType = row["ProcessType"].ToString();
                object obj = row["ProcessTime"];
                if (obj != null && obj != DBNull.Value)
                {
                    dto.ProcessTime = (DateTime)obj;
                }
                dto.ProcessOperator = row["ProcessOperator"].ToString();
                purchaseBatchLogDtos.Add(dto);
            }
            return purchaseBatchLogDtos;
        }

        /// <summary>
        /// 根据采购单号查询批次状态
        /// </summary>
        /// <param name="listPurchaeCodes"></param>
        /// <returns></returns>
        public DataSet GetStatusByPurchaseIds(IList<String> listPurchaeCodes)
        {
            string str = "";
            string strFinal = "";
            List<SqlParameter> param = new List<SqlParameter>();
            foreach (string strId in listPurchaeCodes)
            {
                // Each code gets its own numbered parameter, @PurchaseCode0, @PurchaseCode1, and
                // so on, joined with leading commas.
                string paramName = "@PurchaseCode" + param.Count;
                str = str + "," + paramName;
                param.Add(new SqlParameter(paramName, (object)strId ?? string.Empty));
            }
            // Removes the leading comma and wraps the names in parentheses for the {0} slot in
            // sqls. At least one code is required, since Remove(0, 1) on an empty string throws.
            strFinal = "(" + str.Remove(0, 1) + ")";
            sqlCommand = string.Format(sqls, strFinal);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlCommand, param.ToArray());
        }
        /// <summary>
        /// 更新采购单批次
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        public bool UpdatePurchaseBatch(PurchaseBatchDTO dto)
        {
            string sqlBatch = "UPDATE PurchaseBatchProcess SET Boxs =@Boxs,Status = @Status WHERE BatchCode=@BatchCode";
            // Both statements run in one batch. The log row's ProcessType reuses the @Status
            // value, and ProcessTime is the application server's current time.
            string sqlLog = " INSERT INTO PurchaseBatchProcessLog(BatchCode,ProcessType,ProcessTime,ProcessOperator)\r\n                    VALUES(@BatchCode,@Status,@ProcessTime,@ProcessOperator)";
            try
            {
                // ExecuteScalar runs the combined batch; its result is ignored.
                SqlHelper.ExecuteScalar(connString, CommandType.Text, sqlBatch + sqlLog,
                    new SqlParameter("@Boxs", dto.Boxs),
                    new SqlParameter("@Status", (object)dto.Status ?? string.Empty),
                    new SqlParameter("@BatchCode", (object)dto.PurchaseBatchId ?? string.Empty),
                    new SqlParameter("@ProcessTime", DateTime.Now),
                    new SqlParameter("@ProcessOperator", (object)dto.StaffName ?? string.Empty));
                return true;
            }
            catch
            {
                // Any exception is swallowed and reported as false.
                return false;
            }
        }

        #endregion
    }

}
