/*
 * Stores and reads the links between subcontract outbound detail lines and the products received
 * back for them. Save sends one link to a stored procedure over the inherited CurrentConnection
 * and turns its status code into either the new row id or an exception whose text names both
 * product codes. GetByFormId loads all links for one outbound form through the read-only
 * connection string, joining in product name, size, unit and the outbound product code.
 * DataRowBind maps each of those rows onto a DTO.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Logistics.Subcontract;
using DTO = Selnotec.Services.Logistics.Subcontract.DTO;
namespace Selnotec.ERP.DAL.Subcontract
{
    public class SubcontractDetailRelation: DalBase
    {
        /// <summary>
        /// 创建入库单时保存入库单明细与出库单明细关系
        /// </summary>
        /// <param name="subcontractDetailRelationDTO"></param>
        /// <returns></returns>
        public long Save(DTO::SubcontractDetailRelationDTO subcontractDetailRelationDTO)
        {
            strSql = "ProcSubcontractDetailRelationInsert";
            // @Id and @Rs are output parameters kept in their own variables, so their values can
            // be read back after execution without relying on array positions.
            SqlParameter id = new SqlParameter("@Id", SqlDbType.BigInt);
            id.Direction = ParameterDirection.Output;
            SqlParameter rs = new SqlParameter("@Rs", SqlDbType.Int);
            rs.Direction = ParameterDirection.Output;
            SqlParameter[] parms = new SqlParameter[] { 
                    new SqlParameter("@SubcontractOutDetailId", SqlDbType.BigInt, 8),
                    new SqlParameter("@ProductCode", SqlDbType.NVarChar, 20),
                    new SqlParameter("@Quantity", SqlDbType.Int, 4),
                    new SqlParameter("@SingleSubcontractPrice", SqlDbType.Decimal, 9),
                    new SqlParameter("@ColorType", SqlDbType.NVarChar, 20),
                    new SqlParameter("@Operator", SqlDbType.NVarChar, 20),
                    id,
                    rs
                    };
            parms[0].Value = subcontractDetailRelationDTO.SubcontractOutDetailId;
            // The DTO's ProductId is sent as @ProductCode, and CreateBy below is sent as
            // @Operator.
            parms[1].Value = subcontractDetailRelationDTO.ProductId;
            parms[2].Value = subcontractDetailRelationDTO.Quantity;
            parms[3].Value = subcontractDetailRelationDTO.SingleSubcontractPrice;
            parms[4].Value = subcontractDetailRelationDTO.ColorType;
            parms[5].Value = subcontractDetailRelationDTO.CreateBy;
            
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strSql, parms);
            // Only status 1 yields the id; -1 means the outbound detail line does not exist, -2
            // that the inbound detail insert failed, -3 that updating the order's total processing
            // fee failed, and any other value is reported as unknown.
            int result = (int)rs.Value;
            if (result == 1)
            {
                // The cast assumes the procedure sets @Id to a bigint whenever it reports success.
                return (long)id.Value;
            }
            else if (result == -1)
            {
                throw new Exception(string.Format("出库商品{0}对应入库商品{1}插入失败\r\n原因：出库明细不存在", subcontractDetailRelationDTO.OutProductId, subcontractDetailRelationDTO.ProductId));
            }
            else if (result == -2)
            {
                throw new Exception(string.Format("出库商品{0}对应入库商品{1}插入失败\r\n原因：入库明细插入失败", subcontractDetailRelationDTO.OutProductId, subcontractDetailRelationDTO.ProductId));
            }
            else if (result == -3)
            {
                throw new Exception(string.Format("出库商品{0}对应入库商品{1}插入失败\r\n原因：更新委托加工单总加工费失败", subcontractDetailRelationDTO.OutProductId, subcontractDetailRelationDTO.ProductId));
            }
            else
            {
                throw new Exception(string.Format("出库商品{0}对应入库商品{1}插入失败\r\n原因：未知", subcontractDetailRelationDTO.OutProductId, subcontractDetailRelationDTO.ProductId));
            }
        }
        /// <summary>
        /// 根据入库单号得到入库商品列表
        /// </summary>
        /// <param name="formId">委托加工入库计划单号</param>
        /// <returns></returns>
        public IList<DTO::SubcontractDetailRelationDTO> GetByFormId(string formId)
        {
            StringBuilder sbSql = new StringBuilder();
             // Inner joins drop any link whose outbound detail, Clothes row or Product row is
             // missing; Size comes from Clothes, name and unit from Product, and the outbound
             // product code from the outbound detail.
             sbSql.Append(@"select sdr.SubcontractDetailRelationId,sdr.SubcontractOutDetailId,sdr.ProductCode,sdr.Quantity,sdr.InStoreQuantity,
				sdr.SingleSubcontractPrice,sdr.ColorType,sdr.CreateBy,sdr.CreateTime,sdr.UpdateBy,sdr.UpdateTime,p.ProductName,c.Size,p.Unit,sod.ProductCode OutProductCode");
             sbSql.Append(@" FROM SubcontractDetailRelation sdr(NOLOCK)
					JOIN SubcontractOutDetail sod(NOLOCK) ON sod.SubcontractOutDetailId=sdr.SubcontractOutDetailId
					JOIN Clothes c(NOLOCK) ON sdr.ProductCode=c.ClothesCode
					JOIN Product p(NOLOCK) ON c.ProductCode=p.ProductCode ");
             // The filter is on the outbound form id of the joined detail line, so formId is
             // matched against SubcontractOutFormId.
             sbSql.Append(" WHERE sod.SubcontractOutFormId=@FormId");
             strSql = sbSql.ToString();
             IList<DTO::SubcontractDetailRelationDTO> list = new List<DTO::SubcontractDetailRelationDTO>();
             // A null formId is sent as an empty string rather than as NULL.
             DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, strSql,
                 new SqlParameter("@FormId", formId ?? string.Empty));
             if (ds != null && ds.Tables.Count > 0)
             {
                 
                 foreach (DataRow row in ds.Tables[0].Rows)
                 {
                     list.Add(DataRowBind(row));
                 }
                 return list;
             }
             // An empty list is returned, never null, when the query yields no table or no rows.
             return list;
        }

        
        


        /// <summary>
        /// Text columns are copied with ToString, so a NULL becomes an empty string; numeric and
        /// date columns are assigned only when not NULL, otherwise the DTO keeps its default. The
        /// row must carry every column selected in GetByFormId, including the OutProductCode alias.
        /// </summary>
        public DTO::SubcontractDetailRelationDTO DataRowBind(DataRow dataRow)
        {

            DTO::SubcontractDetailRelationDTO dto = new DTO::SubcontractDetailRelationDTO();
            dto.Id = dataRow["SubcontractDetailRelationId"].ToString();
            dto.SubcontractOutDetailId = dataRow["SubcontractOutDetailId"].ToString();
            
            dto.OutProductId = dataRow["OutProductCode"].ToString();
            dto.ProductId = dataRow["ProductCode"].ToString();
            
            dto.ProductName = dataRow["ProductName"].ToString();
            dto.Size = dataRow["Size"].ToString();
            dto.Unit = dataRow["Unit"].ToString();
            object obj = dataRow["Quantity"];
            if (obj != null && obj != System.DBNull.Value)
            {
                // Direct unboxing, so the column must come back as an int; any other numeric type
                // throws an InvalidCastException.
                dto.Quantity = (int)obj;
            }
            obj = dataRow["InStoreQuantity"];
            if (obj != null && obj != System.DBNull.Value)
            {
                dto.InStoreQuantity = (int)obj;
            }
            obj = dataRow["SingleSubcontractPrice"];
            if (obj != null && obj != System.DBNull.Value)
            {
                dto.SingleSubcontractPrice = (decimal)obj;
            }
            dto.ColorType = dataRow["ColorType"].ToString();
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
