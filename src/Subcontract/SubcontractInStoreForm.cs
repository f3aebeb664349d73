/*
 * Creates subcontract receipt forms through a stored procedure and reads them back with their
 * supplier names. Create sends parameters built by GetCreateParms over the inherited
 * CurrentConnection and reads the new form id and status code from fixed positions in that array.
 * The select methods filter forms by receipt plan and outbound form, by receipt plan alone, or not
 * at all, join Supplier, and map each row with DataRowBind, which also derives a total from
 * received and broken quantities. GetInStoreAmountByOutFormIdAndOutProductId sums received plus
 * broken quantities for one outbound product across all receipt forms of one outbound form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Logistics.Subcontract;
using DTO = Selnotec.Services.Logistics.Subcontract.DTO;
namespace Selnotec.ERP.DAL.Subcontract
{
    public class SubcontractInStoreForm : DalBase{

        #region Create
        /// <summary>
        /// 新建-委托加工入库单
        /// </summary>
        /// <returns></returns>
        public string Create(DTO::SubcontractInStoreFormDTO inStoreFormDTO)
        {
            // Returns the new form ID when @Rs is 1. Codes -1 and -2 throw naming the missing
            // outbound form or receipt plan; any other code throws as an unknown failure.
            strSql = "ProcSubcontractInStoreFormInsert";
            SqlParameter[] parms = GetCreateParms(inStoreFormDTO);
            SqlHelper.ExecuteNonQuery(CurrentConnection,CommandType.StoredProcedure, strSql, parms);
            // Index 10 is @Rs and index 9 the output form id, because GetCreateParms appends those
            // two after the nine inputs; changing that array's order breaks these reads.
            int result = (int)parms[10].Value;//执行sp返回值
            if (result == 1)//新建成功
            {
                return parms[9].Value.ToString();
            }
            else if (result == -1)
            {
                throw new Exception(string.Format("委托加工出库单号{0}不存在", inStoreFormDTO.SubcontractOutFormId));
            }
            else if (result == -2)
            {
                throw new Exception(string.Format("委托加工入库计划单号{0}不存在", inStoreFormDTO.SubcontractInStorePlanId));
            }
            else
            {
                throw new Exception(string.Format("委托加工入库单创建失败:原因不明({0})", result));
            }
        }
        /// <summary>
        /// Builds nine input parameters in a fixed order, followed by the output form id of up to
        /// 50 characters and the status code; Create depends on that order.
        /// </summary>
        private SqlParameter[] GetCreateParms(DTO::SubcontractInStoreFormDTO dto)
        {
            SqlParameter id = new SqlParameter("@SubcontractInStoreFormId", SqlDbType.NVarChar, 50);
            id.Direction = ParameterDirection.Output;
            SqlParameter rs = new SqlParameter("@Rs", SqlDbType.Int);
            rs.Direction = ParameterDirection.Output;

            SqlParameter[] parms = new SqlParameter[] 
                {new SqlParameter("@SubcontractOutFormId",SqlDbType.NVarChar,20),//委托加工出库单号
				new SqlParameter("@SubcontractInStorePlanId",SqlDbType.NVarChar,20),//委托加工入库计划单号
                new SqlParameter("@HouseCode",SqlDbType.NVarChar,50),//仓库
				new SqlParameter("@ContractCode",SqlDbType.NVarChar,50),//合同号
				new SqlParameter("@SupplierId",SqlDbType.Int,4),//供应商代号
				new SqlParameter("@InStoreBy",SqlDbType.NVarChar,20),//操作员
				new SqlParameter("@Description",SqlDbType.NVarChar,254),//备注
				new SqlParameter("@CreateBy",SqlDbType.NVarChar,20),//创建人
                new SqlParameter("@UpdateBy",SqlDbType.NVarChar,20),//修改人
                id,rs};
            parms[0].Value = dto.SubcontractOutFormId;
            parms[1].Value = dto.SubcontractInStorePlanId;
            // WarehouseId is sent as @HouseCode and ContractId as @ContractCode; DataRowBind maps
            // those columns back to the same properties.
            parms[2].Value = dto.WarehouseId;
            parms[3].Value = dto.ContractId;
            parms[4].Value = dto.SupplierId;
            parms[5].Value = dto.InStoreBy;
            parms[6].Value = dto.Description;
            parms[7].Value = dto.CreateBy;
            parms[8].Value = dto.UpdateBy;
            return parms;
        }
        #endregion
        #region Select
        public IList<DTO::SubcontractInStoreFormDTO> GetByInStorePlanIdAndOutFormId(string inStorePlanId, string outFormId)
        {
            StringBuilder sbSql = new StringBuilder();
            // The inner join on Supplier means a form whose SupplierId has no Supplier row is not
            // returned.
            sbSql.Append("SELECT sisf.*,s.SupplierName FROM dbo.SubcontractInStoreForm sisf(NOLOCK) JOIN Supplier s(NOLOCK) ON s.SupplierID = sisf.SupplierId WHERE sisf.SubcontractOutFormId=@OutFormId AND sisf.SubcontractInStorePlanId=@InStorePlanId");
            strSql = sbSql.ToString();
            IList<DTO::SubcontractInStoreFormDTO> list = new List<DTO::SubcontractInStoreFormDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, strSql,
                new SqlParameter("@OutFormId", outFormId ?? string.Empty),
                new SqlParameter("@InStorePlanId", inStorePlanId ?? string.Empty));
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    list.Add(DataRowBind(row));
                }
                return list;
            }
            // Null is returned only when the DataSet has no table; a query with no matching rows
            // still returns an empty list.
            return null;
        }

        public IList<DTO::SubcontractInStoreFormDTO> GetByInStorePlanId(string inStorePlanId)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append("SELECT sisf.*,s.SupplierName FROM dbo.SubcontractInStoreForm sisf(NOLOCK) JOIN Supplier s(NOLOCK) ON s.SupplierID = sisf.SupplierId WHERE sisf.SubcontractInStorePlanId=@InStorePlanId");
            strSql = sbSql.ToString();
            IList<DTO::SubcontractInStoreFormDTO> list = new List<DTO::SubcontractInStoreFormDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, strSql,
                new SqlParameter("@InStorePlanId", inStorePlanId ?? string.Empty));
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    list.Add(DataRowBind(row));
                }
                return list;
            }
            // Same rule as GetByInStorePlanIdAndOutFormId: null only when no table comes back, an
            // empty list when no rows match.
            return null;
        }

        
        /// <summary>
        /// 通过出库单号与出库商品编码获取入库数量
        /// 完全入库:入库单入库数量+残品
        /// </summary>
        /// <param name="outFromId">委托加工出库单号</param>
        /// <param name="outProductId">出库商品编码</param>
        /// <returns></returns>
        public int GetInStoreAmountByOutFormIdAndOutProductId(string outFromId,string outProductId)
        {
            StringBuilder sbSql = new StringBuilder();
            // Each detail row adds its Quantity plus Broken, so rows of 8+1 and 5+0 give 14; a row
            // where either column is NULL adds nothing, since the sum is NULL and SUM skips it.
            sbSql.Append(@"SELECT SUM(sisd.Quantity+sisd.Broken)
                FROM SubcontractInStoreForm sisf(NOLOCK)
                  JOIN SubcontractInStoreDetail sisd(NOLOCK) ON sisf.SubcontractInStoreFormId=sisd.SubcontractInStoreFormId");
             sbSql.Append(" WHERE sisf.SubcontractOutFormId=@OutFormId AND sisd.OutProductCode=@OutProductCode");
            strSql = sbSql.ToString();
            
            object obj= SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, strSql,
                new SqlParameter("@OutFormId", outFromId ?? string.Empty),
                new SqlParameter("@OutProductCode", outProductId ?? string.Empty));
            // With no matching rows SUM yields NULL, which comes back as DBNull and prints as an
            // empty string, so the method returns 0.
            if (obj != null && obj.ToString()!="")
            {
                return int.Parse(obj.ToString());
            }
            return 0;
        }
        #endregion


        public IList<DTO::SubcontractInStoreFormDTO> GetAllInStoreForm()
        {
            // Returns all forms with no filter, oldest CreateTime first.
            strSql = "SELECT sisf.*,s.SupplierName FROM SubcontractInStoreForm sisf JOIN Supplier s(NOLOCK) ON s.SupplierID = sisf.SupplierId ORDER BY sisf.CreateTime ";
            IList<DTO::SubcontractInStoreFormDTO> list = new List<DTO::SubcontractInStoreFormDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, strSql);
            if (ds != null && ds.Tables.Count > 0)
            {
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    list.Add(DataRowBind(row));
                }
                return list;
            }
            return null;
        }

        /// <summary>
        /// Text columns turn NULL into empty strings, while typed columns are set only when present
        /// and otherwise keep the DTO's defaults.
        /// </summary>
        private DTO.SubcontractInStoreFormDTO DataRowBind(DataRow dataRow)
        {
            DTO.SubcontractInStoreFormDTO dto = new DTO.SubcontractInStoreFormDTO();
            dto.Id = dataRow["SubcontractInStoreFormId"].ToString();
            dto.SubcontractOutFormId = dataRow["SubcontractOutFormId"].ToString();
            dto.SubcontractInStorePlanId = dataRow["SubcontractInStorePlanId"].ToString();
            dto.WarehouseId = dataRow["HouseCode"].ToString();
            dto.ContractId = dataRow["ContractCode"].ToString();
            // Parsed from text; SupplierId is never NULL in these queries, because the inner join
            // on it would drop such a row.
            dto.SupplierId = int.Parse(dataRow["SupplierId"].ToString());
            dto.SupplierName = dataRow["SupplierName"].ToString();
            dto.InStoreBy = dataRow["InStoreBy"].ToString();
            object obj = dataRow["InStoreTime"];
            if (obj != null && obj != System.DBNull.Value)
            {
                dto.InStoreTime = (DateTime)obj;
            }
            obj = dataRow["Status"];
            if (obj != null && obj != System.DBNull.Value)
            {
                // Status is unboxed straight to the SubcontractInStorePlanStatus enum and stored
                // as its member name; a value with no defined member prints as its number.
                dto.Status = ((SubcontractInStorePlanStatus)obj).ToString();
            }
            obj = dataRow["InStoreQuantity"];
            if (obj != null && obj != System.DBNull.Value)
            {
                dto.InStoreQuantity = (int)obj;
            }
            // Received and broken quantities are both read before TotalAmount is computed from
            // them, so 95 received and 5 broken give 100; a NULL column leaves its default value
            // in that sum.
            obj = dataRow["InStoreBroken"];
            if (obj != null && obj != System.DBNull.Value)
            {
                dto.InStoreBroken = (int)obj;
            }
            //入库总数量
            dto.TotalAmount = dto.InStoreQuantity + dto.InStoreBroken;


            obj = dataRow["TotalSubcontractPrice"];
            if (obj != null && obj != System.DBNull.Value)
            {
                // TotalSubcontractPrice must come back as decimal for this unboxing to succeed.
                dto.TotalSubcontractPrice = (decimal)obj;
            }
            dto.Description = dataRow["Description"].ToString();
            dto.CreateBy = dataRow["CreateBy"].ToString();
            obj = dataRow["CreateTime"];
            if (obj != null && obj != System.DBNull.Value)
            {
                dto.CreateTime = (DateTime)obj;
            }
            dto.UpdateBy = dataRow["UpdateBy"].ToString();
            obj = dataRow["UpdateTime"];
            if (obj != null && obj != System.DBNull.Value)
            {
                dto.UpdateTime = (DateTime)obj;
            }
            return dto;
        }
    }
}
