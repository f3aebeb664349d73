/*
 * Stores and reads the line items of a subcontract in-store plan in SQL Server. Create inserts one
 * line through a stored procedure and turns the procedure's status code into either the new key or
 * an exception. RemoveByInStorePlanId deletes all lines of a plan the same way. The three read
 * methods join each line to its plan, clothing and storage rows and pass every row through
 * DataRowBind, which also works out the quantity not yet put in store. Each database call first
 * sets the inherited sp field, so sp holds whatever procedure name or SQL text the last call used.
 */
using System;
using System.Collections.Generic;using System.Transactions;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Logistics.Subcontract.DTO;
using System.Text;
using System.Collections;

namespace Selnotec.ERP.DAL.Subcontract
{
    /// <summary>
    /// 委托加工入库计划单数据访问类
    /// </summary>
    public class SubcontractInStorePlanDetail : DalBase
    {
        /// <summary>
        /// 创建新的入库计划单明细
        /// </summary>
        /// <param name="inStorePlanDetailDTO"></param>
        public long Create(SubcontractInStorePlanDetailDTO inStorePlanDetailDTO)
        {
            sp = "ProcSubcontractInStorePlanDetailInsert";

            // GetCreateParms fixes the slot order read below: slot 10 is the output key and slot
            // 11 the status code. Adding or moving a parameter there means changing these indices
            // too.
            SqlParameter[] parms = GetCreateParms(inStorePlanDetailDTO);
            // The output parameters hold values only after this call returns, so both reads must
            // come after it.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sp, parms);

            // Status 1 is the only success value. Each other code selects the reason text in the
            // exception. The message names the plan id, because on failure no detail key has been
            // produced.
            int result = (int)parms[11].Value;
            if (result == 1)
            {
                // The cast to long matches the BigInt type of the output parameter built in
                // GetCreateParms.
                return (long)parms[10].Value;//返回主键ID
            }
            else
            {
                // -1 means the plan number was not found, -2 that inserting the line failed, and
                // -3 that updating the plan's total quantity and total processing fee failed. Any
                // other code is reported as an unknown reason.
                switch (result)
                {
                    case -1: throw new Exception(string.Format("入库计划明细{0}添加失败\r\n原因：委托加工入库计划单号不存在", inStorePlanDetailDTO.SubcontractInStorePlanId));
                    case -2: throw new Exception(string.Format("入库计划明细{0}添加失败\r\n原因：插入入库计划明细失败", inStorePlanDetailDTO.SubcontractInStorePlanId));
                    case -3: throw new Exception(string.Format("入库计划明细{0}添加失败\r\n原因：更新入库计划总商品数量和总加工费失败", inStorePlanDetailDTO.SubcontractInStorePlanId));
                    default: throw new Exception(string.Format("入库计划明细{0}添加失败\r\n原因：未知", inStorePlanDetailDTO.SubcontractInStorePlanId));
                }
            }
        }

        /// <summary>
        /// 组装创建存储过程的参数
        /// </summary>
        /// <param name="dto"></param>
        /// <returns></returns>
        private SqlParameter[] GetCreateParms(SubcontractInStorePlanDetailDTO dto)
        {
            // Both output parameters are built separately so they can sit at the end of the array,
            // after the ten inputs, where Create expects them.
            SqlParameter outPutParm = new SqlParameter("@SubcontractInStorePlanDetailId", SqlDbType.BigInt);
            outPutParm.Direction = ParameterDirection.Output;
            SqlParameter rs = new SqlParameter("@Rs", SqlDbType.Int);
            rs.Direction = ParameterDirection.Output;
            // This order is the contract with Create and with the assignments below: slots 0 to 9
            // are inputs, and slots 10 and 11 are outputs.
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@SubcontractInStorePlanId",SqlDbType.NVarChar,20), 
                new SqlParameter("@OutProductCode",SqlDbType.NVarChar,20),
                new SqlParameter("@ProductCode",SqlDbType.NVarChar,20),
                new SqlParameter("@Amount",SqlDbType.Int,4),
                new SqlParameter("@InStoreQuantity",SqlDbType.Int,4),
                new SqlParameter("@InStoreBroken",SqlDbType.Int,4),
                new SqlParameter("@ColorType",SqlDbType.NVarChar,50),           
                new SqlParameter("@Price",SqlDbType.Decimal),
                new SqlParameter("@CreateBy",SqlDbType.NVarChar,20),
                new SqlParameter("@UpdateBy",SqlDbType.NVarChar,20),
                outPutParm,
                rs
            };

            parms[0].Value = dto.SubcontractInStorePlanId;
            // The DTO's OutProductId and ProductId fill the procedure's code parameters, and
            // SingleSubcontractPrice fills @Price, so DTO names and parameter names do not match
            // one to one.
            parms[1].Value = dto.OutProductId;
            parms[2].Value = dto.ProductId;
            parms[3].Value = dto.Amount;
            parms[4].Value = dto.InStoreQuantity;
            parms[5].Value = dto.InStoreBroken;
            parms[6].Value = dto.ColorType;
            parms[7].Value = dto.SingleSubcontractPrice;
            parms[8].Value = dto.CreateBy;
            parms[9].Value = dto.UpdateBy;

            return parms;
        }

        /// <summary>
        /// 根据出库单号与出库单产品Id查询对应的入库计划明细
        /// </summary>
        /// <param name="outFormId">出库单号</param>
        /// <param name="outProductId">出库单商品Id</param>
        /// <returns></returns>
        public IList<SubcontractInStorePlanDetailDTO> GetByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            StringBuilder sb = new StringBuilder();
            // The inner join to Clothes drops any line whose product code has no clothing row. The
            // left join to Storage keeps lines that have no storage record, leaving ProductName,
            // Unit, QualityPos and HouseCode null. Because HouseCode here comes from Storage, such
            // a line gets an empty WarehouseId in DataRowBind.
            sb.Append(@"SELECT sispd.*,s.HouseCode,s.ProductName,s.Unit,S.QualityPos,c.Size FROM SubcontractInStorePlanDetail sispd(NOLOCK) JOIN SubcontractInStorePlan sisp(NOLOCK)
                     ON sispd.SubcontractInStorePlanId= sisp.SubcontractInStorePlanId 
                     JOIN Clothes c(NOLOCK) ON c.ClothesCode=sispd.ProductCode 
                     LEFT JOIN Storage s(NOLOCK) ON s.HouseCode=sisp.HouseCode AND s.ProductCode=sispd.ProductCode ");

            // Lines are found through their plan's outbound form id together with the outbound
            // product code stored on the line itself.
            sb.Append(" WHERE sisp.SubcontractOutFormId =@OutFormId AND sispd.OutProductCode = @OutProductCode");
            sp = sb.ToString();
            // A null argument is sent as an empty string, so it searches for an empty code instead
            // of failing.
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@OutFormId", outFormId ?? ""),
                new SqlParameter("@OutProductCode", outProductId ?? "")
            };

            IList<SubcontractInStorePlanDetailDTO> list = new List<SubcontractInStorePlanDetailDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sp, parms);
            // An empty list, never null, is returned when no table comes back. Callers can always
            // iterate the result.
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }

            //转换成DTO
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                list.Add(DataRowBind(dr));
            }
            return list;
        }

        /// <summary>
        /// 根据入库单号查找对应的入库计划明细
        /// </summary>
        /// <param name="inStorePlanId">入库计划单ID</param>
        /// <returns></returns>
        public IList<SubcontractInStorePlanDetailDTO> GetByInStorePlanId(string inStorePlanId)
        {
            StringBuilder sb = new StringBuilder();
            // Unlike the query above, HouseCode here is taken from the plan, so WarehouseId is
            // filled even when the Storage row is missing. The column list must still supply every
            // column DataRowBind reads.
            sb.Append(@"select SubcontractInStorePlanDetailId,sisp.SubcontractInStorePlanId,sisp.HouseCode,OutProductCode,sispd.ProductCode,Amount,
                    sispd.InStoreQuantity,sispd.InStoreBroken,sispd.ColorType,SingleSubcontractPrice,sispd.CreateBy,
                    sispd.CreateTime,sispd.UpdateBy,sispd.UpdateTime,
                    c.Size,s.ProductName, s.Unit,s.QualityPos
                    FROM SubcontractInStorePlanDetail sispd(NOLOCK)
                    JOIN SubcontractInStorePlan sisp(NOLOCK) ON sispd.SubcontractInStorePlanId=sisp.SubcontractInStorePlanId
                    JOIN Clothes c(NOLOCK) ON c.ClothesCode=sispd.ProductCode
                    LEFT JOIN Storage s(NOLOCK) ON s.HouseCode=sisp.HouseCode AND s.ProductCode=sispd.ProductCode ");

            sb.Append(" WHERE sispd.SubcontractInStorePlanId=@InStorePlanId ");
            sp = sb.ToString();
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@InStorePlanId", inStorePlanId ?? "")
            };

            IList<SubcontractInStorePlanDetailDTO> list = new List<SubcontractInStorePlanDetailDTO>();
            // Same mapping path as GetByOutFormIdAndOutProductId: no table gives an empty list,
            // and each row goes through DataRowBind.
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sp, parms);
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }

            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                list.Add(DataRowBind(dr));
            }
            return list;
        }

        /// <summary>
        /// 数据绑定dto
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        public SubcontractInStorePlanDetailDTO DataRowBind(DataRow dr)
        {
            SubcontractInStorePlanDetailDTO dto = new SubcontractInStorePlanDetailDTO();
            // Columns are read by name, so every query feeding this method must return all of
            // them, including Size and Unit from the joins.
            dto.Id = dr["SubcontractInStorePlanDetailId"].ToString();
            dto.SubcontractInStorePlanId = dr["SubcontractInStorePlanId"].ToString();
            dto.OutProductId = dr["OutProductCode"].ToString();
            dto.ProductId = dr["ProductCode"].ToString();

            // ProductName is checked because the Storage left join can leave it null. When it is
            // null, the DTO keeps its default name.
            object obj = dr["ProductName"];
            if (obj != null && obj != DBNull.Value)
            {
                dto.ProductName = dr["ProductName"].ToString();
            }
            // Text columns use ToString, which turns a database null into an empty string instead
            // of throwing.
            dto.WarehouseId = dr["HouseCode"].ToString();
            // Numeric and date columns are parsed from their text form. A null in Amount,
            // InStoreQuantity, InStoreBroken, SingleSubcontractPrice, CreateTime or UpdateTime
            // therefore makes this method throw.
            dto.Amount = int.Parse(dr["Amount"].ToString());
            dto.InStoreQuantity = int.Parse(dr["InStoreQuantity"].ToString());
            dto.InStoreBroken = int.Parse(dr["InStoreBroken"].ToString());
            dto.ColorType = dr["ColorType"].ToString();
            dto.SingleSubcontractPrice = decimal.Parse(dr["SingleSubcontractPrice"].ToString());
            dto.CreateBy = dr["CreateBy"].ToString();
            dto.CreateTime = DateTime.Parse(dr["CreateTime"].ToString());
            dto.UpdateBy = dr["UpdateBy"].ToString();
            dto.UpdateTime = DateTime.Parse(dr["UpdateTime"].ToString());
            dto.Size = dr["Size"].ToString();
            dto.Unit = dr["Unit"].ToString();
            // The quantity still to store is the planned amount minus what arrived whole and
            // broken. For example, Amount 100, InStoreQuantity 80 and InStoreBroken 5 give 15.
            // Nothing stops the result from going negative.
            dto.UnStoreQuantity = dto.Amount - (dto.InStoreQuantity + dto.InStoreBroken); //新增未入库数量
            return dto;
        }

        /// <summary>
        /// 根据入库单Id和商品Id查询对应的入库明细
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="productId"></param>
        /// <returns></returns>
        public SubcontractInStorePlanDetailDTO GetByPlanIdAndProductId(string planId, string productId)
        {
            // The procedure's result set must carry the same columns as the text queries, since
            // its first row goes through DataRowBind.
            sp = "ProcSubcontractInStorePlanDetailQuery";

            SqlParameter[] parms = new SqlParameter[]{ 
                new SqlParameter("@ProductCode",SqlDbType.NVarChar,20), 
                new SqlParameter("@SubcontractInStorePlanId",SqlDbType.NVarChar,20)
            };

            // Slot order follows the array above: product code first, then plan id. Values go in
            // as given, without the null-to-empty mapping the text queries use.
            parms[0].Value = productId;
            parms[1].Value = planId;

            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sp, parms);
            // Returns null, not an empty DTO, when nothing matches. If several rows come back,
            // only the first is used.
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            return DataRowBind(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// 根据入库单号删除该入库单下的入库计划明细单
        /// </summary>
        /// <param name="planId"></param>
        public void RemoveByInStorePlanId(string planId)
        {
            sp = "ProcSubcontractInStorePlanDetailDelete";
            // The procedure reports its outcome through @Rs, read after execution from slot 1.
            SqlParameter output = new SqlParameter("@Rs", SqlDbType.Int);
            output.Direction = ParameterDirection.Output;
            SqlParameter[] parms = new SqlParameter[]{ 
                new SqlParameter("@planId",SqlDbType.NVarChar,20),
                output
            };
            parms[0].Value = planId;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sp, parms);
            int result = (int)parms[1].Value;
            // -1 is checked first so that a missing plan gets its own message. Every code other
            // than 1 then falls to the general message, so 1 is the only success value.
            if (result == -1)
            {
                throw new Exception(string.Format("删除委托加工入库单{0}下的明细列表失败:委托加工单号{0}不存在!", planId));
            }
            if (result != 1)
            {
                throw new Exception(string.Format("删除委托加工入库单{0}下的明细列表失败", planId));
            }
        }


    }
}
