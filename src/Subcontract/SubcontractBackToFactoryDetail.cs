/*
 * Records return-to-factory detail lines for subcontract processing and reads them back as DTOs.
 * Create sends a DTO through a stored procedure on CurrentConnection and turns the procedure's @Rs
 * status into either the new detail id or an exception carrying the reason.
 * GetBybackToFactoryFormId loads every detail of one return form together with size, product name
 * and unit. DataRowBind maps each row to a DTO and derives the total processing price from the
 * unit price and both quantities.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Logistics.Subcontract.DTO;
using System.Text;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 委托加工返厂明细
    /// </summary>
    public class SubcontractBackToFactoryDetail : DalBase
    {
        /// <summary>
        /// 创建
        /// </summary>
        public long Create(SubcontractBackToFactoryDetailDTO backToFactoryDetailDTO)
        {
            cmdText = "ProcSubcontractBackToFactoryDetail";
            SqlParameter[] parm = GetCreateParms(backToFactoryDetailDTO);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, cmdText, parm);
            // Index 13 is @Rs and index 12 is the generated id, fixed by the array order in
            // GetCreateParms; adding a parameter there shifts both. An output the procedure leaves
            // unset comes back as DBNull, and the unboxing cast then throws.
            int Result = (int)parm[13].Value;

            // Only 1 counts as success; every other code throws, so a returned id always comes
            // from a successful insert.
            if (Result == 1)
            {
                return (long)parm[12].Value;
            }
            else
            {
                // Codes -1 to -3 report a missing subcontract order, a missing in-store plan and
                // too little orderable quantity; -4 to -7 report a failed step while updating
                // quantities, inserting the detail or updating totals.
                switch (Result)
                {
                    case -1:
                        throw new Exception("返厂单明细添加失败\r\n原因：委托加工单号不存在");
                    case -2:
                        throw new Exception("返厂单明细添加失败\r\n原因：委托加工入库计划单号不存在");
                    case -3:
                        throw new Exception("返厂单明细添加失败\r\n原因：可订量不足");
                    case -4:
                        // This message and the next three name the return form, as the default one
                        // does.
                        throw new Exception(string.Format("返厂单明细{0}添加失败\r\n原因：更新可订量失败", backToFactoryDetailDTO.SubcontractBackToFactoryFormId));
                    case -5:
                        throw new Exception(string.Format("返厂单明细{0}添加失败\r\n原因：插入返厂单明细失败", backToFactoryDetailDTO.SubcontractBackToFactoryFormId));
                    case -6:
                        throw new Exception(string.Format("返厂单明细{0}添加失败\r\n原因：更新入库单总商品数量和总加工费失败", backToFactoryDetailDTO.SubcontractBackToFactoryFormId));
                    case -7:
                        throw new Exception(string.Format("返厂单明细{0}添加失败\r\n原因：更新入库明细的已返厂正品数量、已返厂残品数量失败", backToFactoryDetailDTO.SubcontractBackToFactoryFormId));
                    default:
                        throw new Exception(string.Format("返厂单明细{0}添加失败\r\n原因：未知", backToFactoryDetailDTO.SubcontractBackToFactoryFormId));
                }
            }
        }

        /// <summary>
        /// The twelve inputs come first and the two outputs last, at indexes 12 and 13, which
        /// Create reads by position.
        /// </summary>
        private SqlParameter[] GetCreateParms(SubcontractBackToFactoryDetailDTO dto)
        {
            SqlParameter id = new SqlParameter("@SubcontractBackToFactoryDetailId", SqlDbType.BigInt);
            id.Direction = ParameterDirection.Output;
            SqlParameter rs = new SqlParameter("@Rs", SqlDbType.Int);
            rs.Direction = ParameterDirection.Output;

            SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("@SubcontractBackToFactoryFormId",SqlDbType.NVarChar,20),
                new SqlParameter("@SubcontractInStoreFormId",SqlDbType.NVarChar,20),
                new SqlParameter("@SubcontractInStorePlanId",SqlDbType.NVarChar,20),
                new SqlParameter("@ProductCode",SqlDbType.NVarChar,20),
                new SqlParameter("@Quantity",SqlDbType.Int,4),
                new SqlParameter("@Broken",SqlDbType.Int,4),
                new SqlParameter("@LocationId",SqlDbType.Int,4),
                new SqlParameter("@ColorType",SqlDbType.NVarChar,50),
                new SqlParameter("@Price",SqlDbType.Decimal),
                new SqlParameter("@CreateBy",SqlDbType.NVarChar,20),
                new SqlParameter("@UpdateBy",SqlDbType.NVarChar,20),
                new SqlParameter("@ContractCode",SqlDbType.NVarChar,20),
            id,rs };
            //编号
            parms[0].Value = dto.SubcontractBackToFactoryFormId;
            parms[1].Value = dto.SubcontractInStoreFormId;
            parms[2].Value = dto.SubcontractInStorePlanId;
            // Some DTO names differ from the procedure's names: ProductId fills @ProductCode,
            // SingleSubcontractPrice fills @Price and ContractId fills @ContractCode.
            parms[3].Value = dto.ProductId;
            parms[4].Value = dto.Quantity;
            parms[5].Value = dto.Broken;
            parms[6].Value = dto.LocationId;
            parms[7].Value = dto.ColorType;
            parms[8].Value = dto.SingleSubcontractPrice;
            parms[9].Value = dto.CreateBy;
            parms[10].Value = dto.UpdateBy;
            parms[11].Value = dto.ContractId;
            return parms;
        }
        /// <summary>
        /// 委托加工返厂单
        /// </summary>
        public IList<SubcontractBackToFactoryDetailDTO> GetBybackToFactoryFormId(string formId)
        {
            StringBuilder sql = new StringBuilder();
            // Clothes is inner-joined, so a detail whose ProductCode has no Clothes row is left
            // out. Storage is left-joined on the form's house and product, so ProductName and Unit
            // can be DBNull, which DataRowBind turns into empty strings.
            sql.Append(@"SELECT tfd.*,c.Size,s.ProductName,s.Unit FROM dbo.SubcontractBackToFactoryDetail tfd
                JOIN SubcontractBackToFactoryForm sbtff ON tfd.SubcontractBackToFactoryFormId = sbtff.SubcontractBackToFactoryFormId
                JOIN Clothes c(NOLOCK) ON c.ClothesCode=tfd.ProductCode 
                LEFT JOIN Storage s(NOLOCK) ON s.HouseCode=sbtff.HouseCode AND s.ProductCode=tfd.ProductCode ");
            sql.Append(" WHERE sbtff.SubcontractBackToFactoryFormId=@FormId ");

            cmdText = sql.ToString();

            IList<SubcontractBackToFactoryDetailDTO> list = new List<SubcontractBackToFactoryDetailDTO>();

            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, cmdText, new SqlParameter("@FormId", formId ?? string.Empty));

            // A missing result gives an empty list, never null.
            if (ds == null || ds.Tables.Count == 0)
                return list;

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                list.Add(DataRowBind(dr));
            }

            return list;
        }
        private SubcontractBackToFactoryDetailDTO DataRowBind(DataRow dr)
        {
            SubcontractBackToFactoryDetailDTO dto = new SubcontractBackToFactoryDetailDTO();
            // Text columns go through ToString, so DBNull becomes an empty string; numeric and
            // date columns are assigned only when not DBNull, otherwise the new DTO keeps its
            // initial value.
            dto.Id = dr["SubcontractBackToFactoryDetailId"].ToString();
            dto.SubcontractBackToFactoryFormId = dr["SubcontractBackToFactoryFormId"].ToString();
            dto.SubcontractInStoreFormId = dr["SubcontractInStoreFormId"].ToString();
            dto.SubcontractInStorePlanId = dr["SubcontractInStorePlanId"].ToString();
            dto.ContractId = dr["ContractCode"].ToString();
            dto.ProductId = dr["ProductCode"].ToString();
            dto.ProductName = dr["ProductName"].ToString();
            object obj = dr["Quantity"];
            if (obj != null && obj != DBNull.Value)
            {
                // The unboxing cast needs the column to arrive as a 32-bit int; any other numeric
                // type throws InvalidCastException.
                dto.Quantity = (int)obj;
            }
            obj = dr["Broken"];
            if (obj != null && obj != DBNull.Value)
            {
                dto.Broken = (int)obj;
            }
            dto.LocationId = dr["LocationId"].ToString();
            dto.ColorType = dr["ColorType"].ToString();
            obj = dr["SingleSubcontractPrice"];
            if (obj != null && obj != DBNull.Value)
            {
                dto.SingleSubcontractPrice = (decimal)obj;
            }
            // The total is computed here, not read from the row, and counts good and broken pieces
            // alike: a price of 2.5 with Quantity 10 and Broken 2 gives 30. When the price column
            // is DBNull, the DTO's initial price is used.
            dto.TotalSubcontractPrice = dto.SingleSubcontractPrice * (decimal)(dto.Quantity + dto.Broken);
            dto.CreateBy = dr["CreateBy"].ToString();
            obj = dr["CreateTime"];
            if (obj != null && obj != DBNull.Value)
            {
                dto.CreateTime = (DateTime)obj;
            }
            dto.UpdateBy = dr["UpdateBy"].ToString();
            obj = dr["UpdateTime"];
            if (obj != null && obj != DBNull.Value)
            {
                dto.UpdateTime = (DateTime)obj;
            }
            // Size comes from Clothes, and Unit, like ProductName, comes from Storage through the
            // left join.
            dto.Size = dr["Size"].ToString();
            dto.Unit = dr["Unit"].ToString();
            return dto;
        }
    }
}
