/*
 * Data access for subcontract outbound detail lines. Save inserts a line through a stored
 * procedure and returns its id, and GetByFormId lists a form's lines. GetDetailsByFormId runs the
 * confirmation procedure and lists the rows it returns, and UpdateSingleLossPrice writes the loss
 * deduction. Both list methods map rows through DataRowBind, whose direct casts need the columns
 * in matching types. Procedure failures come back as result codes that are turned into exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Selnotec.Services.Logistics.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;

using Microsoft.ApplicationBlocks.Data;

using Common.Logging;
using System.Collections;

namespace Selnotec.ERP.DAL.Subcontract
{
    public class SubcontractOutDetail : DalBase
    {
        /// <summary>
        /// 委托加工出库单明细保存
        /// </summary>
        public long Save(SubcontractOutDetailDTO subcontractOutDetailDTO)
        {
            sql = "ProcSubcontractOutDetailInsert";
            // The new id and the result code are output parameters. They are read directly from
            // these two objects after execution rather than by array index.
            SqlParameter parameterDetailId = new SqlParameter("@SubcontractOutDetailId", SqlDbType.BigInt);
            parameterDetailId.Direction = ParameterDirection.Output;
            SqlParameter parameterRs = new SqlParameter("@Rs", SqlDbType.Int);
            parameterRs.Direction = ParameterDirection.Output;
            SqlParameter[] parametersCommandText = {
				new SqlParameter("@SubcontractOutFormId", SqlDbType.NVarChar,20),						
				new SqlParameter("@ProductCode", SqlDbType.NVarChar,20),						
				new SqlParameter("@Quantity", SqlDbType.Int,4),					     
			    new SqlParameter("@Operator", SqlDbType.NVarChar,20),
                parameterDetailId,parameterRs
                };
            parametersCommandText[0].Value = subcontractOutDetailDTO.SubcontractOutFormId;
            parametersCommandText[1].Value = subcontractOutDetailDTO.ProductId;
            parametersCommandText[2].Value = subcontractOutDetailDTO.Quantity;
            // CreateBy is sent as @Operator.
            parametersCommandText[3].Value = subcontractOutDetailDTO.CreateBy;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parametersCommandText);
            // 1 returns the new id. Codes -1 to -5 each name a failed step: form missing,
            // insufficient orderable quantity, updating that quantity, the insert, and the form
            // summary. Any other value is reported as unknown, and the message names the product
            // rather than the form.
            int rs = (int)parameterRs.Value;
            if (rs == 1)
            {
                return (long)parameterDetailId.Value;
            }
            else
            {
                switch (rs)
                {
                    case -1: { throw new Exception(string.Format("出库商品{0}添加失败\r\n原因：委托加工单号不存在", subcontractOutDetailDTO.ProductId)); }
                    case -2: { throw new Exception(string.Format("出库商品{0}添加失败\r\n原因：可订量不足", subcontractOutDetailDTO.ProductId)); }
                    case -3: { throw new Exception(string.Format("出库商品{0}添加失败\r\n原因：更新可订量失败", subcontractOutDetailDTO.ProductId)); }
                    case -4: { throw new Exception(string.Format("出库商品{0}添加失败\r\n原因：插入明细失败", subcontractOutDetailDTO.ProductId)); }
                    case -5: { throw new Exception(string.Format("出库商品{0}添加失败\r\n原因：更新委托单汇总失败", subcontractOutDetailDTO.ProductId)); }
                    default: { throw new Exception(string.Format("出库商品{0}添加失败\r\n原因：未知", subcontractOutDetailDTO.ProductId)); }
                }
            }
        }

        /// <summary>
        /// 通过formId获取对应的明细
        /// </summary>
         public IList<SubcontractOutDetailDTO> GetByFormId(string formId)
        {
            StringBuilder strSql = new StringBuilder();
            // Product name, unit and QualityPos come from Storage, left-joined on the form's
            // OutHouseCode, so they are empty when that warehouse has no stock row for the
            // product.
            strSql.Append(@"select SubcontractOutDetailId,sof.SubcontractOutFormId,sod.ProductCode,Quantity,sod.Price,
					sod.CreateBy,sod.CreateTime,sod.UpdateBy,sod.UpdateTime,c.Size,s.ProductName,s.Unit,s.QualityPos,
                    sod.InStoreQuantity,sod.InStoreBroken,sod.LossQuantity,sod.SingleLossDeductPrice ");
            strSql.Append(@"FROM SubcontractOutDetail sod(NOLOCK)
					JOIN Clothes c(NOLOCK) ON c.ClothesCode=sod.ProductCode
					JOIN SubcontractOutForm sof(NOLOCK) ON sod.SubcontractOutFormId=sof.SubcontractOutFormId
					LEFT JOIN Storage s(NOLOCK) ON s.HouseCode=sof.OutHouseCode AND s.ProductCode=sod.ProductCode ");
            strSql.Append(" WHERE sod.SubcontractOutFormId=@SubcontractOutFormId ");

            sql = strSql.ToString();
            IList<SubcontractOutDetailDTO> list = new List<SubcontractOutDetailDTO>();
            // Reads through readOnlyConnString, whereas the other methods in this class use
            // CurrentConnection.
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sql,
                new SqlParameter("@SubcontractOutFormId", formId ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }
            else
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(DataRowBind(dr));
                }
                return list;
            }
        }

        public IList<SubcontractOutDetailDTO> GetDetailsByFormId(string formId, string operateBy)
        {
            // Runs the confirmation procedure for the whole form and binds whatever result set it
            // returns. Those rows must carry every column DataRowBind reads.
            sql = "ProcSubcontractOutDetailConfirm";
            SqlParameter p_RS = new SqlParameter("@rs", SqlDbType.Int);
            p_RS.Direction = ParameterDirection.Output;
            SqlParameter[] parms = {
                                      new SqlParameter("@subcontractOutFormId",SqlDbType.NVarChar,20),
                                      new SqlParameter("@operator",SqlDbType.NVarChar,40),
                                      p_RS
                                  };
            parms[0].Value = formId;
            parms[1].Value = operateBy;
            IList<SubcontractOutDetailDTO> list = new List<SubcontractOutDetailDTO>();
            // The @rs output is read after execution; any value other than 1 is turned into an
            // exception, as in Save.
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sql, parms);
            // A null or DBNull @rs is not treated as failure. Only a non-null value other than 1
            // throws, and the message carries the raw code.
            if (p_RS.Value != null && p_RS.Value != DBNull.Value && (int)p_RS.Value != 1)
            {
                throw new Exception(string.Format("委托加工出库单{0}确认失败\r\n代码：{1}", formId, p_RS.Value));
            }
            // With no DataSet or table this returns null, not the empty list GetByFormId returns,
            // so callers must check for null.
            if (ds == null || ds.Tables.Count == 0)
            {
                return null;
            }
            else
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(DataRowBind(dr));
                }
                return list;
            }
        }

        /// <summary>
        /// 字段绑定
        /// </summary>
        public SubcontractOutDetailDTO DataRowBind(DataRow dataRow)
        {
            // Numeric and date columns are cast directly, so they must arrive as int, decimal and
            // DateTime; a NULL leaves the DTO default. String columns use ToString, so a NULL
            // becomes an empty string.
            SubcontractOutDetailDTO dto = new SubcontractOutDetailDTO();
            dto.Id = dataRow["SubcontractOutDetailId"].ToString();
            dto.SubcontractOutFormId = dataRow["SubcontractOutFormId"].ToString();
            dto.ProductId = dataRow["ProductCode"].ToString();
            dto.ProductName = dataRow["ProductName"].ToString();
            object obj = dataRow["Quantity"];
            if (obj != null && obj != DBNull.Value) { dto.Quantity = (int)obj; }
            obj = dataRow["Price"];
            if (obj != null && obj != DBNull.Value) { dto.Price = (decimal)obj; }
            dto.CreateBy = dataRow["CreateBy"].ToString();
            obj = dataRow["CreateTime"];
            if (obj != null && obj != DBNull.Value) { dto.CreateTime = (DateTime)obj; }
            dto.UpdateBy = dataRow["UpdateBy"].ToString();
            obj = dataRow["UpdateTime"];
            if (obj != null && obj != DBNull.Value) { dto.UpdateTime = (DateTime)obj; }
            dto.Size = dataRow["Size"].ToString();
            dto.Unit = dataRow["Unit"].ToString();
            // QualityPos from Storage fills LocationNo.
            dto.LocationNo = dataRow["QualityPos"].ToString();
            obj = dataRow["InStoreQuantity"];
            if (obj != null && obj != DBNull.Value) { dto.InStoreQuantity = (int)obj; }
            obj = dataRow["InStoreBroken"];
            if (obj != null && obj != DBNull.Value) { dto.InStoreBroken = (int)obj; }
            obj = dataRow["LossQuantity"];
            if (obj != null && obj != DBNull.Value) { dto.LossQuantity = (int)obj; }
            obj = dataRow["SingleLossDeductPrice"];
            if (obj != null && obj != DBNull.Value) { dto.SingleLossDeductPrice = (decimal)obj; }
            return dto;
        }

        /// <summary>
        /// 更新明细损耗扣款
        /// </summary>
        public void UpdateSingleLossPrice(string outFormId, string productCode, decimal singleLossPrice)
        {
            StringBuilder strSql = new StringBuilder();
            // Sets the same per-unit deduction on every line of this form with this product code.
            // Nothing is returned, so zero matching rows goes unnoticed by the caller.
            strSql.Append("UPDATE SubcontractOutDetail SET SingleLossDeductPrice = @SingleLossDeductPrice WHERE SubcontractOutFormId = @SubcontractOutFormId AND ProductCode = @ProductCode");
            sql = strSql.ToString();
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@SingleLossDeductPrice", singleLossPrice),
                new SqlParameter("@SubcontractOutFormId", outFormId ?? string.Empty),
                new SqlParameter("@ProductCode", productCode ?? string.Empty));
        }
    }
}
