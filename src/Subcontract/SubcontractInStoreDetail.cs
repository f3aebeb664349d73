/*
 * Data access for the detail lines of subcontract inbound forms. Two writers run stored procedures
 * and turn their @Rs result codes into exceptions. Four readers run the same style of joined query
 * with different filters, and two methods summarise stock per product. Every reader passes each
 * row to DataRowBind, so each query must return the columns it reads. A result code of 1 means
 * success, and any other value throws with a message naming the inbound form.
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

namespace Selnotec.ERP.DAL.Subcontract
{
    public class SubcontractInStoreDetail:DalBase
    {
        /// <summary>
        /// 委托加工多明细入库
        /// </summary>
        /// <param name="model">入库明细</param>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="oper">操作人</param>
        /// <param name="totalAmount">入库总数</param>
        public bool MultiInStroe(SubcontractInStoreDetailDTO model, string houseCode, string oper, int totalAmount)
        {
            // Posts one detail line into stock. The procedure reports its outcome only through
            // @Rs, which is appended last so it sits at index 12.
            sql = "ProcSubContractInStoreDetailMultiInStore";
            SqlParameter p_Rs = new SqlParameter("@Rs", SqlDbType.Int);
            p_Rs.Direction = ParameterDirection.Output;
            SqlParameter[] parameter = { new SqlParameter("@subcontractInStoreFormId",SqlDbType.NVarChar,20), 
                                         new SqlParameter("@productCode",SqlDbType.NVarChar,20),
                                         new SqlParameter("@outProductCode",SqlDbType.NVarChar,20),
                                         new SqlParameter("@houseCode",SqlDbType.NVarChar,20),
                                         new SqlParameter("@locationNo",SqlDbType.NVarChar,50),
                                         new SqlParameter("@colorType",SqlDbType.NVarChar,20),   
                                         new SqlParameter("@amount",SqlDbType.Int,4),
                                         new SqlParameter("@totalAmount",SqlDbType.Int,4), 
                                         new SqlParameter("@isQuality",SqlDbType.Bit),
                                         new SqlParameter("@price",SqlDbType.Decimal),  
                                         new SqlParameter("@oper",SqlDbType.NVarChar,50),  
                                         new SqlParameter("@subcontractInStorePlanId",SqlDbType.NVarChar,20),
                                         p_Rs
                                       };
            // Values are assigned by position, so each index must stay in step with the parameter
            // list above. For example, index 6 is @amount, the line quantity, while index 7 is
            // @totalAmount, supplied by the caller.
            parameter[0].Value = model.SubcontractInFormId;
            parameter[1].Value = model.ProductId;
            parameter[2].Value = model.OutProductId;
            parameter[3].Value = houseCode;
            parameter[4].Value = model.LocationId;
            parameter[5].Value = model.ColorType;
            parameter[6].Value = model.Quantity;
            parameter[7].Value = totalAmount;
            parameter[8].Value = model.IsQuanlity;
            parameter[9].Value = model.SingleSubcontractPrice;
            parameter[10].Value = oper;
            parameter[11].Value = model.SubcontractInStorePlanId;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parameter);

            // 1 means success; -1 to -5 map to the specific reasons below, and any other value
            // maps to an unknown failure.
            int rs = (int)parameter[12].Value;
            if (rs != 1)
            {
                switch (rs)
                {
                    case -1: { throw new Exception(string.Format("入库单明细{0}添加失败\r\n原因：数量不能小于等于0", model.SubcontractInFormId)); }
                    case -2: { throw new Exception(string.Format("入库单明细{0}添加失败\r\n原因：货位号不存在", model.SubcontractInFormId)); }
                    case -3: { throw new Exception(string.Format("入库单明细{0}添加失败\r\n原因：委托加工入库单号不存在", model.SubcontractInFormId)); }
                    case -4: { throw new Exception(string.Format("入库单明细{0}添加失败\r\n原因：更新入库单总商品数量和总加工费失败", model.SubcontractInFormId)); }
                    case -5: { throw new Exception(string.Format("入库单明细{0}添加失败\r\n原因：更新委托加工入库计划明细单实入正品、实入残品数量失败", model.SubcontractInFormId)); }
                    default: { throw new Exception(string.Format("入库计划明细{0}添加失败\r\n原因：未知", model.SubcontractInFormId)); }
                }
            }
            // This method only ever returns true, because every failure surfaces as an exception.
            return true;
        }

        /// <summary>
        /// 创建入库检验单
        /// </summary>
        public long Create(SubcontractInStoreDetailDTO inStoreDetailDTO)
        {
            // Inserts one detail line and returns the new id from the @SubcontractInStoreDetailId
            // output.
            sql = "ProcSubcontractInStoreDetailInsert";
            SqlParameter[] parms = GetCreateParms(inStoreDetailDTO);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parms);
            // Index 11 is @Rs and index 10 is the new id, matching the order in GetCreateParms.
            // The id parameter is BigInt, hence the cast to long.
            int rs = (int)parms[11].Value;
            if (rs == 1)
            {
                return (long)parms[10].Value;
            }
            // Codes -1 to -3 each name a failed step of the procedure, and any other non-1 value
            // is reported as unknown. Every branch throws, so no path reaches the end of the
            // method.
            switch (rs)
            {
                case -1: { throw new Exception(string.Format("入库明细{0}添加失败\r\n原因：委托加工入库单号不存在", inStoreDetailDTO.SubcontractInFormId)); }
                case -2: { throw new Exception(string.Format("入库明细{0}添加失败\r\n原因：插入入库明细失败", inStoreDetailDTO.SubcontractInFormId)); }
                case -3: { throw new Exception(string.Format("入库明细{0}添加失败\r\n原因：更新入库单总商品数量和总加工费失败", inStoreDetailDTO.SubcontractInFormId)); }
                default: { throw new Exception(string.Format("入库明细{0}添加失败\r\n原因：未知", inStoreDetailDTO.SubcontractInFormId)); }
            }

        }

        /// <summary>
        /// 创建参数
        /// </summary>        
        private SqlParameter[] GetCreateParms(SubcontractInStoreDetailDTO dto)
        {
            // Both output parameters are added after the ten inputs, so Create can find them at
            // the fixed indexes 10 and 11.
            SqlParameter p_Id = new SqlParameter("@SubcontractInStoreDetailId", SqlDbType.BigInt);
            p_Id.Direction = ParameterDirection.Output;
            SqlParameter p_Rs = new SqlParameter("@Rs", SqlDbType.Int);
            p_Rs.Direction = ParameterDirection.Output;
            SqlParameter[] parms = {	
									new SqlParameter("@SubcontractInStoreFormId", SqlDbType.NVarChar,20),						
									new SqlParameter("@OutProductCode", SqlDbType.NVarChar,20),	
                                    new SqlParameter("@ProductCode", SqlDbType.NVarChar,20),						
                                    new SqlParameter("@Quantity", SqlDbType.Int,4),					     
			                        new SqlParameter("@Broken", SqlDbType.Int,4),
                                    new SqlParameter("@LocationID", SqlDbType.Int,4),					     
			                        new SqlParameter("@ColorType", SqlDbType.NVarChar,50),
                                    new SqlParameter("@Price", SqlDbType.Decimal),					     
			                        new SqlParameter("@CreateBy", SqlDbType.NVarChar,20),
                                    new SqlParameter("@UpdateBy", SqlDbType.NVarChar,20),
                                    p_Id,p_Rs
                                };
            // Positions 0 to 9 follow the array order above. Unlike MultiInStroe, where
            // @productCode comes before @outProductCode, here @OutProductCode sits at index 1 and
            // @ProductCode at index 2.
            parms[0].Value = dto.SubcontractInFormId;
            parms[1].Value = dto.OutProductId;
            parms[2].Value = dto.ProductId;
            parms[3].Value = dto.Quantity;
            parms[4].Value = dto.Broken;
            parms[5].Value = dto.LocationId;
            parms[6].Value = dto.ColorType;
            parms[7].Value = dto.SingleSubcontractPrice;
            parms[8].Value = dto.CreateBy;
            parms[9].Value = dto.UpdateBy;
            return parms;
        }

        /// <summary>
        /// 获取明细(通过主表ID)
        /// </summary>
        public IList<SubcontractInStoreDetailDTO> GetByInStoreFormId(string inStoreFormId)
        {
            // Clothes is inner-joined, so a detail whose ProductCode has no Clothes row is left
            // out. Storage is left-joined on the form's house, so ProductName and Unit come back
            // empty when that house has no stock row for the product.
            StringBuilder strSql = new StringBuilder();
            // sisd.* must supply the columns DataRowBind reads, including SubcontractInStoreDetailId
            // and the reject counts.
            strSql.Append(@"SELECT sisd.*,sisf.SubcontractInStoreFormId,sisf.SubcontractInStorePlanId,
                    sisf.HouseCode,sisf.ContractCode,c.Size,s.ProductName,s.Unit,s.QualityPos 
                    FROM SubcontractInStoreDetail sisd(NOLOCK) 
                    JOIN SubcontractInStoreForm sisf(NOLOCK) ON sisd.SubcontractInStoreFormId = sisf.SubcontractInStoreFormId 
                    JOIN Clothes c(NOLOCK) ON c.ClothesCode=sisd.ProductCode 
                    LEFT JOIN Storage s(NOLOCK) ON s.HouseCode=sisf.HouseCode AND s.ProductCode=sisd.ProductCode ");
            // A null form id is sent as an empty string, so it matches only a form stored with an
            // empty id.
            strSql.Append(" WHERE sisf.SubcontractInStoreFormId=@SubcontractInStoreFormId ");
           
            sql = strSql.ToString();
            IList<SubcontractInStoreDetailDTO> list = new List<SubcontractInStoreDetailDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@SubcontractInStoreFormId", inStoreFormId ?? string.Empty));
            // A query with no matches still yields one empty table, so the list comes back empty;
            // this guard covers a missing DataSet or table.
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }
            else
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    list.Add(DataRowBind(dr)); ;
                }
                return list;
            }
        }

        /// <summary>
        /// 通过委托加工入库计划ID获取详细信息
        /// </summary>
        public IList<SubcontractInStoreDetailDTO> GetByInStorePlanId(string inStorePlanId)
        {
            StringBuilder strSql = new StringBuilder();
            // Same query as GetByInStoreFormId, filtered by plan id instead of form id.
            strSql.Append(@"SELECT sisd.*,sisf.SubcontractInStoreFormId,sisf.SubcontractInStorePlanId,
                    sisf.HouseCode,sisf.ContractCode,c.Size,s.ProductName,s.Unit,s.QualityPos 
                    FROM SubcontractInStoreDetail sisd(NOLOCK) 
                    JOIN SubcontractInStoreForm sisf(NOLOCK) ON sisd.SubcontractInStoreFormId = sisf.SubcontractInStoreFormId 
                    JOIN Clothes c(NOLOCK) ON c.ClothesCode=sisd.ProductCode 
                    LEFT JOIN Storage s(NOLOCK) ON s.HouseCode=sisf.HouseCode AND s.ProductCode=sisd.ProductCode ");
            strSql.Append(" WHERE sisf.SubcontractInStorePlanId=@SubcontractInStorePlanId ");

            sql = strSql.ToString();
            IList<SubcontractInStoreDetailDTO> list = new List<SubcontractInStoreDetailDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@SubcontractInStorePlanId", inStorePlanId ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }
            else
            {
                SubcontractInStoreDetailDTO dto;
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dto = new SubcontractInStoreDetailDTO();
                    dto = DataRowBind(dr);
                    // After binding, the plan id on each DTO is set from the argument, replacing
                    // the value DataRowBind read from the joined form.
                    dto.SubcontractInStorePlanId = inStorePlanId;
                    list.Add(dto);
                }
                return list;
            }
        }

        /// <summary>
        /// 通过委托加工单Id和出库商品Id获取明细
        /// </summary>
        /// <param name="outFormId">委托加工单Id</param>
        /// <param name="outProductId">委托加工出库商品Id</param>
        public IList<SubcontractInStoreDetailDTO> GetByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            // SubcontractInStoreFormId, which DataRowBind needs, comes here from sisd.* rather
            // than from the form.
            sql = @" SELECT sisd.* ,sisf.SubcontractInStorePlanId,sisf.ContractCode,c.Size,s.ProductName, s.Unit,s.QualityPos FROM dbo.SubcontractInStoreDetail sisd(NOLOCK) 
                JOIN SubcontractInStoreForm sisf(NOLOCK) ON sisd.SubcontractInStoreFormId = sisf.SubcontractInStoreFormId 
                JOIN Clothes c(NOLOCK) ON c.ClothesCode=sisd.ProductCode 
                LEFT JOIN Storage s(NOLOCK) ON s.HouseCode=sisf.HouseCode AND s.ProductCode=sisd.ProductCode";
            // Matches details whose inbound form points at the given outbound form and whose
            // outbound product code equals outProductId.
            sql += " WHERE sisf.SubcontractOutFormId = @SubcontractOutFormId AND sisd.outproductcode=@OutProductCode";
            IList<SubcontractInStoreDetailDTO> list = new List<SubcontractInStoreDetailDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@SubcontractOutFormId", outFormId ?? string.Empty),
                new SqlParameter("@OutProductCode", outProductId ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                list.Add(this.DataRowBind(row));
            }

            return list;
        }

        /// <summary>
        /// 通过商品Id获取明细
        /// 销账时用
        /// </summary>
        public IList<SubcontractInStoreDetailDTO> GetByProductId(string productId)
        {
            StringBuilder strSql = new StringBuilder();
            // Used for write-off. All joins are inner and carry no NOLOCK hints. A detail is
            // returned only when its plan exists and Storage holds a row for its product in the
            // form's house.
            strSql.Append(@"SELECT sisd.*,s.ProductName,s.Unit,c.size,sisf.SubcontractInStorePlanId,
                    sisf.ContractCode,sisf.SubcontractOutFormId,sisf.HouseCode,sisf.SupplierId
                      FROM SubcontractInStoreDetail sisd 
                    JOIN SubcontractInStoreForm sisf ON sisf.SubcontractInStoreFormId=sisd.SubcontractInStoreFormId
                    JOIN SubcontractInStorePlan sisp ON sisf.SubcontractInStorePlanId = sisp.SubcontractInStorePlanId
                    JOIN Storage s ON sisd.ProductCode = s.ProductCode AND s.HouseCode = sisf.HouseCode
                    JOIN Clothes c ON c.ClothesCode=sisd.ProductCode");
            // GetHashCode on an enum returns its underlying value, which is written here as a
            // quoted literal. Only details under plans in the InStoreDetailConfirmed state are
            // returned.
            strSql.AppendFormat(" WHERE sisd.ProductCode=@ProductCode AND sisp.Status='{0}'",SubcontractInStorePlanStatus.InStoreDetailConfirmed.GetHashCode());

            sql = strSql.ToString();
            IList<SubcontractInStoreDetailDTO> list = new List<SubcontractInStoreDetailDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@ProductCode", productId ?? string.Empty));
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

        /// <summary>
        /// 绑定数据实体
        /// </summary>
        private SubcontractInStoreDetailDTO DataRowBind(DataRow dr)
        {
            // Each column is turned into a string and then parsed. A NULL in Quantity, Broken,
            // RejectQuantity, RejectBroken, SingleSubcontractPrice, CreateTime or UpdateTime
            // therefore becomes an empty string and the parse throws. String columns from the
            // left-joined Storage simply come back empty.
            return new SubcontractInStoreDetailDTO
            {
                Id = dr["SubcontractInStoreDetailId"].ToString(),
                SubcontractInFormId = dr["SubcontractInStoreFormId"].ToString(),
                SubcontractInStorePlanId = dr["SubcontractInStorePlanId"].ToString(),
                OutProductId = dr["OutProductCode"].ToString(),
                ProductId = dr["ProductCode"].ToString(),
                ProductName = dr["ProductName"].ToString(),
                ContractId = dr["ContractCode"].ToString(),
                LocationId = dr["LocationID"].ToString(),
                Quantity = int.Parse(dr["Quantity"].ToString()),
                Broken = int.Parse(dr["Broken"].ToString()),
                RejectQuantity = int.Parse(dr["RejectQuantity"].ToString()),
                RejectBroken = int.Parse(dr["RejectBroken"].ToString()),
                ColorType = dr["ColorType"].ToString(),
                SingleSubcontractPrice = decimal.Parse(dr["SingleSubcontractPrice"].ToString()),
                CreateBy = dr["CreateBy"].ToString(),
                CreateTime = DateTime.Parse(dr["CreateTime"].ToString()),
                UpdateBy = dr["UpdateBy"].ToString(),
                UpdateTime = DateTime.Parse(dr["UpdateTime"].ToString()),
                Size = dr["Size"].ToString(),
                Unit = dr["Unit"].ToString()
            };
        }

        #region 库存汇总
        /// <summary>
        /// 获取每个商品在委托加工总的库存数
        /// </summary>
        public Dictionary<string, int> GetAllProductAmount()
        {
            StringBuilder strSql = new StringBuilder(500);
            // The net amount per product is Quantity + Broken - RejectQuantity - RejectBroken,
            // summed over all its details, so a line with 10, 2, 3 and 1 contributes 8. If any of
            // the four is NULL, that line adds nothing. If every line of a product is NULL, the
            // sum is NULL and int.Parse throws.
            strSql.Append(@"SELECT sisd.ProductCode,sum(Quantity+Broken-RejectQuantity-RejectBroken) 
                FROM dbo.SubcontractInStoreDetail sisd GROUP BY ProductCode");

            sql = strSql.ToString();
            Dictionary<string, int> dic = new Dictionary<string, int>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql);
            if (ds == null || ds.Tables.Count == 0)
            {
                return dic;
            }
            // Column 0 is the product code and column 1 is the unnamed sum; both are read by
            // position.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                // GROUP BY already gives one row per code, so the add branch is the usual path.
                // The else branch adds to an existing entry rather than failing on a repeated key.
                if (!dic.ContainsKey(row[0].ToString()))
                {
                    dic.Add(row[0].ToString(), int.Parse(row[1].ToString()));
                }
                else
                {
                    dic[row[0].ToString()] += int.Parse(row[1].ToString());
                }
            }

            return dic;
        }

        /// <summary>
        /// 获取所有的商品编码
        /// </summary>
        public IList<string> GetAllProductCodes()
        {
            // Lists the distinct codes across all details, with no status or plan filter.
            // GetString throws if a NULL productcode is returned.
            sql = "SELECT DISTINCT productcode FROM SubcontractInStoreDetail ";
            IList<string> results = new List<string>();
            // The using block closes the reader once all rows have been read.
            using (SqlDataReader reader = SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, sql))
            {
                while (reader.Read())
                {
                    results.Add(reader.GetString(0));
                }
            }

            return results;
        }
        #endregion
    }
}
