/*
 * Reads and writes subcontract in-store plans in SQL Server through SqlHelper. Each public method
 * assigns the inherited Command to either a stored procedure name or SQL text, then runs it on
 * CurrentConnection. Create and Modify send DTO fields as parameters and turn the procedure's @Rs
 * output code into a return value or an exception. The read methods map rows into
 * SubcontractInStorePlanDTO, mostly through DataRowBind, so every SELECT that feeds it must return
 * all the columns it reads. Query adds a filter and its parameters, both built by
 * BindQueryCriteriaString.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Logistics.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Selnotec.ERP.DAL.Subcontract
{
    public class SubcontractInStorePlan : DalBase
    {
        /// <summary>
        /// 创建委托加工入库计划
        /// </summary>
        public string Create(SubcontractInStorePlanDTO inStorePlan)
        {
            // Command is assigned before every execution in this class and then passed to
            // SqlHelper, so each method overwrites whatever the previous call left there.
            Command = "ProcSubcontractInStorePlan";
           SqlParameter[] paras = GetCreateParms(inStorePlan);
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, Command, paras); 
            // Indexes 8 and 7 depend on the array order fixed in GetCreateParms: 8 is the @Rs
            // output code and 7 is the generated @SubcontractInStorePlanId output. Reordering that
            // array would read the wrong parameters here.
            int result = (int)paras[8].Value;
            // A code of 1 returns the new plan id. A code of -1 throws with SubcontractOutFormId
            // in the message, and any other code throws with the code itself, so the caller gets
            // either an id or an exception.
            if (result == 1)
                return paras[7].Value.ToString();
            else if (result == -1)
                throw new Exception(string.Format("委托加工入库计划单号{0}不存在", inStorePlan.SubcontractOutFormId));
            else
                throw new Exception(string.Format("委托加工入库计划创建失败:原因不明({0})", result));
        }
        /// <summary>
        /// 设置入库单传递参数
        /// </summary>
        public SqlParameter[] GetCreateParms(SubcontractInStorePlanDTO dto)
        {
            // The new plan id comes back through this output parameter, which is sized at 50
            // characters even though the input form id is limited to 20.
            SqlParameter retOutStoreId = new SqlParameter("@SubcontractInStorePlanId", SqlDbType.NVarChar, 50);
            retOutStoreId.Direction = ParameterDirection.Output;
            SqlParameter retVal = new SqlParameter("@Rs", SqlDbType.Int);
            retVal.Direction = ParameterDirection.Output;
            // The seven inputs come first and the two outputs come last, at indexes 7 and 8.
            // Create depends on this order.
            SqlParameter[] sqlParams = new SqlParameter[]{  
                new SqlParameter("@SubcontractOutFormId", SqlDbType.NVarChar, 20),  
                new SqlParameter("@HouseCode", SqlDbType.NVarChar, 50),  
                new SqlParameter("@ContractCode", SqlDbType.NVarChar, 50),  
                new SqlParameter("@SupplierId", SqlDbType.Int, 4),  
                new SqlParameter("@MakeBy", SqlDbType.NVarChar, 20),  
                new SqlParameter("@Description", SqlDbType.NVarChar, 254),  
                new SqlParameter("@UpdateBy", SqlDbType.NVarChar, 20),  
                retOutStoreId,retVal
            };
            sqlParams[0].Value = dto.SubcontractOutFormId;
            // The DTO's WarehouseId and ContractId fill the procedure's @HouseCode and
            // @ContractCode parameters.
            sqlParams[1].Value = dto.WarehouseId;
            sqlParams[2].Value = dto.ContractId;
            sqlParams[3].Value = dto.SupplierId;
            sqlParams[4].Value = dto.MakeBy;
            sqlParams[5].Value = dto.Description;
            sqlParams[6].Value = dto.UpdateBy;
            return sqlParams;
        }
        /// <summary>
        /// 根据Id查询
        /// </summary>
        public SubcontractInStorePlanDTO GetById(string id)
        {
            StringBuilder whereCondition = new StringBuilder();
            whereCondition.Append("SELECT sisp.*,s.SupplierName FROM SubcontractInStorePlan sisp(NOLOCK)  JOIN Supplier s(NOLOCK) ON s.SupplierID = sisp.SupplierId \r\n                    WHERE sisp.SubcontractInStorePlanId=@id");

            Command = whereCondition.ToString();
            // A null id is sent as an empty string. The query then matches no row, and the method
            // returns null rather than throwing.
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, Command, new SqlParameter("@id", id ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0) return null;
            // Only the first row is mapped. The join to Supplier means a plan whose SupplierId has
            // no Supplier row is not found at all.
            return DataRowBind(ds.Tables[0].Rows[0]);
        }
        /// <summary>
        /// 查询
        /// </summary>
        public IList<SubcontractInStorePlanDTO> Query(SubcontractInStorePlanQueryCriteria queryCriteria)
        {
            StringBuilder whereCondition = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The LEFT JOIN keeps plans that have no stock IO detail rows. For those plans the SUM
            // of TotalUnitPrice is NULL, and the loop below leaves the DTO's default value in
            // place.
            whereCondition.Append("select SubcontractInStorePlanId,SubcontractOutFormId,ContractCode,HouseCode,sisp.SupplierId,\r\n                    Description,MakeBy,MakeTime,AuditingBy,AudtingTime,RejectBy,RejectTime,RejectReason,ConfirmBy,ConfirmTime,\r\n                    sisp.Status,TotalAmount, InStoreQuantity,InStoreBroken,LossQuantity,TotalSubcontractPrice,\r\n                    UpdateBy,UpdateTime,SupplierName,Sum(osid.TotalUnitPrice) TotalUnitPrice\r\n                     FROM SubcontractInStorePlan sisp(NOLOCK)\r\n                     JOIN Supplier s(NOLOCK) ON s.SupplierID=sisp.SupplierId\r\n                     LEFT JOIN Operation_Stock_IO_Detail osid ON sisp.SubcontractOutFormId = osid.OperationCode ");
            // The WHERE text has to go between the joins and the GROUP BY. BindQueryCriteriaString
            // also fills the parameters list, which must then be passed to ExecuteDataset
            // unchanged.
            whereCondition.Append(BindQueryCriteriaString(queryCriteria, parameters));
            // Every non-aggregated column in the select list is repeated here so that
            // TotalUnitPrice is summed once per plan. A column added to the SELECT for DataRowBind
            // must be added to this list as well.
            whereCondition.Append(" GROUP BY SubcontractInStorePlanId,SubcontractOutFormId,ContractCode,HouseCode,sisp.SupplierId,\r\n                    Description,MakeBy,MakeTime,AuditingBy,AudtingTime,RejectBy,RejectTime,RejectReason,ConfirmBy,ConfirmTime,\r\n                    sisp.Status,TotalAmount, InStoreQuantity,InStoreBroken,LossQuantity,TotalSubcontractPrice,\r\n                    UpdateBy,UpdateTime,SupplierName");
            Command = whereCondition.ToString();
            IList<SubcontractInStorePlanDTO> outStoreList = new List<SubcontractInStorePlanDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, Command, parameters.ToArray());
            if (ds == null || ds.Tables.Count == 0)
                return outStoreList;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                SubcontractInStorePlanDTO dto = DataRowBind(row);
                // SUM over decimal values yields decimal, so the cast holds whenever at least one
                // detail row matched.
                if (row["TotalUnitPrice"] != DBNull.Value)
                {
                    dto.TotalUnitPrice = (decimal)row["TotalUnitPrice"];
                }
                outStoreList.Add(dto);
            }
            return outStoreList;
        }
        /// <summary>
        /// 根据商品编号及仓库编号查询可入库单据
        /// </summary>
        public IList<SubcontractInStorePlanDTO> GetByProductId(string productId, string houseId)
        {
            StringBuilder whereCondition = new StringBuilder();
            // Rows come from joining plan, detail and supplier. Each matching detail row therefore
            // yields one DTO, even when several rows belong to the same plan.
            whereCondition.Append("SELECT sisp.*,s.SupplierName FROM  SubcontractInStorePlan sisp ");
            whereCondition.Append(" JOIN SubcontractInStorePlanDetail sispd(NOLOCK) ON sispd.SubcontractInStorePlanId = sisp.SubcontractInStorePlanId");
            whereCondition.Append(" JOIN Supplier s(NOLOCK) ON s.SupplierID = sisp.SupplierId ");
            whereCondition.Append(" WHERE housecode=@houseId AND sispd.ProductCode=@productId");
            Command = whereCondition.ToString();
            IList<SubcontractInStorePlanDTO> outStoreList = new List<SubcontractInStorePlanDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, Command,
                new SqlParameter("@houseId", houseId ?? string.Empty),
                new SqlParameter("@productId", productId ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0)
                return outStoreList;
            // Only identity, warehouse, contract, supplier and creation fields are filled here.
            // Audit, status and quantity fields keep their defaults, unlike the results that
            // DataRowBind produces.
            SubcontractInStorePlanDTO dto;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                dto = new SubcontractInStorePlanDTO();
                dto.Id = row["SubcontractInStorePlanId"].ToString();
                dto.SubcontractOutFormId = row["SubcontractOutFormId"].ToString();
                dto.WarehouseId = row["HouseCode"].ToString();
                dto.ContractId = row["ContractCode"].ToString();
                dto.SupplierId = (int)row["SupplierId"];
                dto.MakeBy = row["MakeBy"].ToString();
                // MakeTime is cast directly, with none of the DBNull check that DataRowBind
                // applies.
                dto.MakeTime = (DateTime)row["MakeTime"];
                dto.SupplierName = row["SupplierName"].ToString();
                outStoreList.Add(dto);
            }
            return outStoreList;
        }

        /// <summary>
        /// 根据商品批次及仓库编号查询可入库单据
        /// </summary>
        public IList<SubcontractInStorePlanDTO> GetByProductBarId(string productBarId, string houseId)
        {
            StringBuilder whereCondition = new StringBuilder();
            whereCondition.Append("SELECT sisp.*,s.SupplierName FROM  SubcontractInStorePlan sisp(NOLOCK) ");
            whereCondition.Append(" JOIN SubcontractInStorePlanDetail sispd(NOLOCK) ON sispd.SubcontractInStorePlanId = sisp.SubcontractInStorePlanId ");
            // The WHERE filter on c.BarCode drops any detail row that has no matching Clothes row,
            // so in practice this LEFT JOIN only returns plans whose product code resolves to the
            // given barcode.
            whereCondition.Append(" LEFT JOIN Clothes c(NOLOCK) ON c.ClothesCode = sispd.ProductCode ");
            whereCondition.Append(" JOIN Supplier s(NOLOCK) ON s.SupplierID = sisp.SupplierId ");
            whereCondition.Append(" WHERE housecode=@houseId AND c.BarCode=@productBarId");
            Command = whereCondition.ToString();
            IList<SubcontractInStorePlanDTO> outStoreList = new List<SubcontractInStorePlanDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, Command,
                new SqlParameter("@houseId", houseId ?? string.Empty),
                new SqlParameter("@productBarId", productBarId ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0)
                return outStoreList;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // The full DataRowBind mapping is used here because sisp.* plus SupplierName
                // supplies every column it reads.
                outStoreList.Add(DataRowBind(row));
            }
            return outStoreList;
        }
    
        /// <summary>
        /// 确认入库
        /// </summary>
        /// <param name="id">入库计划ID</param>
        /// <param name="operateBy">操作人</param>
        public void Confirm( string id, string operateBy)
        {
            // The procedure is given the plan id and the operator. No return code or output is
            // read, so this method reports a problem only through an exception thrown by the call
            // itself.
            Command = "ProcSubContractInStoreDetailMultiInStoreSure";
            SqlParameter[] sqlParams = new SqlParameter[]{ 
                new SqlParameter("@inStorePlanId", SqlDbType.NVarChar, 20),
                new SqlParameter("@oper", SqlDbType.NVarChar, 50)
            };
            sqlParams[0].Value = id;
            sqlParams[1].Value = operateBy;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, Command, sqlParams);
        }
        /// <summary>
        /// 修改委托加工入库计划
        /// </summary>
        public void Modify(SubcontractInStorePlanDTO inStorePlan)
        {
            Command = "ProcSubcontractInStorePlanModify";
            // @Rs is the last element, index 6, and the switch below reads it after execution.
            SqlParameter retVal = new SqlParameter("@Rs", SqlDbType.Int);
            retVal.Direction = ParameterDirection.Output;
            // Warehouse and MakeBy are not sent, so this procedure call cannot change them.
            SqlParameter[] paras = new SqlParameter[]{  
                new SqlParameter("@SubcontractInStorePlanId", SqlDbType.NVarChar, 20),  
                new SqlParameter("@SubcontractOutFormId", SqlDbType.NVarChar, 20),   
                new SqlParameter("@ContractCode", SqlDbType.NVarChar, 50),  
                new SqlParameter("@SupplierId", SqlDbType.Int, 4),    
                new SqlParameter("@Description", SqlDbType.NVarChar, 254),  
                new SqlParameter("@UpdateBy", SqlDbType.NVarChar, 20), retVal};
            paras[0].Value = inStorePlan.Id; 
            paras[1].Value = inStorePlan.SubcontractOutFormId; 
            paras[2].Value = inStorePlan.ContractId;
            paras[3].Value = inStorePlan.SupplierId;
            paras[4].Value = inStorePlan.Description;
            paras[5].Value = inStorePlan.UpdateBy;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, Command, paras); 
            int result = (int)paras[6].Value;
            // Code 1 returns normally. Code -1 reports the plan id as missing, and -2 reports the
            // subcontract out form id as missing. Any other code throws a generic message naming
            // the plan id.
            switch (result)
            {
                case 1:
                    return;
                case -1:
                    throw new Exception(string.Format("委托加工入库计划单号{0}不存在", inStorePlan.Id));
                case -2:
                    throw new Exception(string.Format("委托加工出库单号{0}不存在", inStorePlan.SubcontractOutFormId));
                default:
                    throw new Exception(string.Format("委托加工入库计划单号{0}不存在:原因不明", inStorePlan.Id));
            }
        }

        /// <summary>
        /// 组织查询条件
        /// </summary>
        private string BindQueryCriteriaString(SubcontractInStorePlanQueryCriteria queryCriteria, IList<SqlParameter> parameters)
        {
            // Starting with "where 1=1" lets every optional filter be appended uniformly with "
            // and". When the criteria is null, the query is left unfiltered.
            StringBuilder whereString = new StringBuilder(" where 1=1");
            if (queryCriteria == null) return whereString.ToString();
            if (!string.IsNullOrEmpty(queryCriteria.Id))
            {
                // Each filter has a fixed parameter name, so each can appear at most once. Empty
                // and null strings are treated the same way and add no filter.
                whereString.Append(" and SubcontractInStorePlanId = @Id");
                parameters.Add(new SqlParameter("@Id", queryCriteria.Id));
            }
            if (!string.IsNullOrEmpty(queryCriteria.OutStoreFormId))
            {
                whereString.Append(" and SubcontractOutFormId = @OutStoreFormId");
                parameters.Add(new SqlParameter("@OutStoreFormId", queryCriteria.OutStoreFormId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.SupplierId))
            {
                whereString.Append(" and sisp.SupplierId = @SupplierId");
                parameters.Add(new SqlParameter("@SupplierId", queryCriteria.SupplierId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.ContractId))
            {
                whereString.Append(" and ContractCode = @ContractId");
                parameters.Add(new SqlParameter("@ContractId", queryCriteria.ContractId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.WarehouseId))
            {
                whereString.Append(" and HouseCode = @WarehouseId");
                parameters.Add(new SqlParameter("@WarehouseId", queryCriteria.WarehouseId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.Status))
            {
                // Status is a comma-separated list, and each entry becomes its own parameter. For
                // example, "'1', '2'" splits into "'1'" and " '2'", which are trimmed of spaces
                // and then of single quotes to "1" and "2". That produces " and sisp.Status in
                // (@Status0,@Status1)".
                string[] statuses = queryCriteria.Status.Split(',');
                List<string> statusNames = new List<string>();
                for (int i = 0; i < statuses.Length; i++)
                {
                    string statusName = "@Status" + i;
                    statusNames.Add(statusName);
                    parameters.Add(new SqlParameter(statusName, statuses[i].Trim().Trim('\'')));
                }
                whereString.AppendFormat(" and sisp.Status in ({0})", string.Join(",", statusNames));
            }
            if (!string.IsNullOrEmpty(queryCriteria.QueryTimeColumnName))
            {
                // A column name cannot be passed as a parameter, so it is checked instead. Only
                // one identifier, optionally qualified by a single dot, is accepted:
                // "sisp.MakeTime" passes, while "MakeTime;x" or "a.b.c" throws an
                // ArgumentException before any SQL runs.
                if (!Regex.IsMatch(queryCriteria.QueryTimeColumnName, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$"))
                    throw new ArgumentException("查询时间列名无效");
                whereString.AppendFormat(" and {0} >= @BeginTime", queryCriteria.QueryTimeColumnName);
                parameters.Add(new SqlParameter("@BeginTime", (object)queryCriteria.BeginTime ?? string.Empty));
                // The upper bound is optional: without EndTime the filter is only "column >=
                // @BeginTime".
                if (queryCriteria.EndTime != null)
                {
                    whereString.AppendFormat(" and {0} <= @EndTime", queryCriteria.QueryTimeColumnName);
                    parameters.Add(new SqlParameter("@EndTime", queryCriteria.EndTime));
                }
            }
            return whereString.ToString();
        }

        /// <summary>
        /// 绑定入库计划DataRow
        /// </summary>
        private SubcontractInStorePlanDTO DataRowBind(DataRow dataRow)
        {
            SubcontractInStorePlanDTO dto = new SubcontractInStorePlanDTO();
            dto.Id = dataRow["SubcontractInStorePlanId"].ToString();
            dto.SubcontractOutFormId = dataRow["SubcontractOutFormId"].ToString();
            dto.ContractId = dataRow["ContractCode"].ToString();
            dto.WarehouseId = dataRow["HouseCode"].ToString();
            // Parsing the text form accepts whatever integer-compatible type the SupplierId column
            // uses. A non-numeric value throws a FormatException.
            dto.SupplierId = int.Parse(dataRow["SupplierId"].ToString());
            dto.SupplierName = dataRow["SupplierName"].ToString();
            dto.MakeBy = dataRow["MakeBy"].ToString();
            // Nullable date columns are only assigned when the database value is not DBNull.
            // Otherwise the DTO keeps its default.
            object value = dataRow["MakeTime"];
            if (value != null && value != DBNull.Value)
            {
                dto.MakeTime = (DateTime)value;
            }
            dto.AuditingBy = dataRow["AuditingBy"].ToString();
            value = dataRow["AudtingTime"];
            if (value != null && value != DBNull.Value)
            {
                dto.AudtingTime = (DateTime)value;
            }
            dto.RejectBy = dataRow["RejectBy"].ToString();
            value = dataRow["RejectTime"];
            if (value != null && value != DBNull.Value)
            {
                dto.RejectTime = (DateTime)value;
            }
            dto.RejectReason = dataRow["RejectReason"].ToString();
            dto.ConfirmBy = dataRow["ConfirmBy"].ToString();
            value = dataRow["ConfirmTime"];
            if (value != null && value != DBNull.Value)
            {
                dto.ConfirmTime = (DateTime)value;
            }

            value = dataRow["Status"];
            if (value != null && value != DBNull.Value)
            {
                // The boxed value is unboxed straight to SubcontractInStorePlanStatus, so the
                // column's type must match the enum's underlying type. The DTO stores the member
                // name, for example the name of the member whose value is 1. A number with no
                // defined member becomes its digits as text.
                dto.Status = ((SubcontractInStorePlanStatus)value).ToString();
            }
            value = dataRow["TotalAmount"];
            if (value != null && value != DBNull.Value)
            {
                // TotalAmount and the quantity columns below are unboxed as int, and
                // TotalSubcontractPrice as decimal. These columns must have exactly those SQL
                // types, or the cast throws an InvalidCastException.
                dto.TotalAmount = (int)value;
            }
            value = dataRow["InStoreQuantity"];
            if (value != null && value != DBNull.Value)
            {
                dto.InStoreQuantity = (int)value;
            }
            value = dataRow["InStoreBroken"];
            if (value != null && value != DBNull.Value)
            {
                dto.InStoreBroken = (int)value;
            }
            value = dataRow["LossQuantity"];
            if (value != null && value != DBNull.Value)
            {
                dto.LossQuantity = (int)value;
            }
            value = dataRow["TotalSubcontractPrice"];
            if (value != null && value != DBNull.Value)
            {
                dto.TotalSubcontractPrice = (decimal)value;
            }
            // ToString turns a DBNull Description or UpdateBy into an empty string, so these DTO
            // fields are never null after binding.
            dto.Description = dataRow["Description"].ToString();
            dto.UpdateBy = dataRow["UpdateBy"].ToString();
            value = dataRow["UpdateTime"];
            if (value != null && value != DBNull.Value)
            {
                dto.UpdateTime = (DateTime)value;
            }
            return dto;
        }
    }
}
