/*
 * Data access for the line items of a stock transfer voucher: it adds, deletes and adjusts the
 * good and broken quantities of one product on a transfer, and reads the items back, optionally
 * joined with warehouse stock. Most methods call stored procedures whose parameters come from
 * SqlHelperParameterCache in the procedure's declared order. Inputs are filled by index, and
 * output values are read from later indexes after execution. AddByIunitWork builds named
 * parameters and runs on CurrentConnection instead. Every method reassigns the shared _queryText
 * field first, so it holds only the most recent command text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class RedeployDetail:DalBase
    {
        /// <summary>
        /// 新增调拨单明细数据
        /// </summary>
        /// <param name="pRedeployCode">调拨单编号</param>
        /// <param name="pProductCode">商品编码</param>
        /// <param name="pProductName">商品名称</param>
        /// <param name="pUnit">计量单位</param>
        /// <param name="pSize">规格</param>
        /// <param name="pQuality">良品数</param>
        /// <param name="pBroken">坏品数</param>
        /// <returns></returns>
        public int Add(string pRedeployCode, string pProductCode, string pProductName, string pUnit, string pSize, int pQuality, int pBroken,out int curQuality,out int curBroken)
        {
            // Index positions below must match the procedure's parameter order: 0–6 are inputs,
            // and 7, 8 and 9 are read back afterwards as outputs.
            _queryText = "ProcRedeployDetailInsert";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, _queryText);
            parms[0].Value = pRedeployCode;
            parms[1].Value = pProductCode;
            parms[2].Value = pProductName;
            parms[3].Value = pUnit;
            parms[4].Value = pSize;
            parms[5].Value = pQuality;
            parms[6].Value = pBroken;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, _queryText, parms);

            // Slot 8 is the good quantity now recorded, slot 9 the broken quantity, and slot 7 the
            // procedure's result code. A DBNull output makes Convert.ToInt32 throw
            // InvalidCastException.
            curQuality = Convert.ToInt32(parms[8].Value);
            curBroken = Convert.ToInt32(parms[9].Value);
            return Convert.ToInt32(parms[7].Value);
        }

        /// <summary>
        /// 新增调拨单明细数据
        /// </summary>
        /// <param name="pRedeployCode">调拨单编号</param>
        /// <param name="pProductCode">商品编码</param>
        /// <param name="pProductName">商品名称</param>
        /// <param name="pUnit">计量单位</param>
        /// <param name="pSize">规格</param>
        /// <param name="pQuality">良品数</param>
        /// <param name="pBroken">坏品数</param>
        /// <returns></returns>
        public int AddByIunitWork(string pRedeployCode, string pProductCode, string pProductName, string pUnit, string pSize, int pQuality, int pBroken, out int curQuality, out int curBroken)
        {
            // Parameters are built by name here, so their array order does not affect binding for
            // a stored procedure call.
            _queryText = "ProcRedeployDetailInsertUserWithIUnitWork";

            // No parameter discovery is used, so each output parameter is declared explicitly and
            // its Value is only meaningful after ExecuteNonQuery returns.
            SqlParameter parm = new SqlParameter("@result", SqlDbType.Int);
            parm.Direction = ParameterDirection.Output;
            SqlParameter parmcurQuality = new SqlParameter("@curQuality", SqlDbType.Int);
            parmcurQuality.Direction = ParameterDirection.Output;
            SqlParameter parmcurBroken = new SqlParameter("@curBroken", SqlDbType.Int);
            parmcurBroken.Direction = ParameterDirection.Output;

            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@RedeployCode", pRedeployCode),
                new SqlParameter("@ProductCode", pProductCode),
                new SqlParameter("@ProductName", pProductName),
                new SqlParameter("@Unit", pUnit),
                new SqlParameter("@Size", pSize),
                new SqlParameter("@Quality", pQuality),
                new SqlParameter("@Broken", pBroken),
                parm,
                parmcurQuality,
                parmcurBroken };

            // Runs on CurrentConnection rather than opening a new connection from connString, so
            // it uses whatever connection that property supplies.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _queryText, parms);

            curQuality = Convert.ToInt32(parmcurQuality.Value);
            curBroken = Convert.ToInt32(parmcurBroken.Value);
            return Convert.ToInt32(parm.Value);
        }


        /// <summary>
        /// 删除调拨单明细信息
        /// </summary>
        /// <param name="pRedeployCode">调拨单编码</param>
        /// <param name="pProductCode">商品编码</param>
        public void Delete(string pRedeployCode, string pProductCode)
        {
            // The item to remove is identified by the pair of transfer code and product code.
            _queryText = "ProcRedeployDetailDelete";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, _queryText);
            parms[0].Value = pRedeployCode;
            parms[1].Value = pProductCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, _queryText, parms);
        }

        /// <summary>
        /// 修改调拨单明细信息
        /// </summary>
        public int UpdateQuality(string pRedeployCode, string pProductCode, int amount,out int curAmount)
        {
            // Slot 2 carries the amount, and the procedure fills slot 3 with a result code and
            // slot 4 with the resulting quantity.
            _queryText = "[ProcRedeployDetailUpdateQuality]";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, _queryText);

            parms[0].Value = pRedeployCode;
            parms[1].Value = pProductCode;
            parms[2].Value = amount;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, _queryText, parms);

            curAmount= Convert.ToInt32(parms[4].Value);
            return Convert.ToInt32(parms[3].Value);
        }
        /// <summary>
        /// 修改调拨单明细信息
        /// </summary>
        public int UpdateBroken(string pRedeployCode, string pProductCode, int amount, out int curAmount)
        {
            // Same slot layout as UpdateQuality (2 in, 3 result, 4 current amount), but it targets
            // the broken quantity.
            _queryText = "ProcRedeployDetailUpdateBroken";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, _queryText);

            parms[0].Value = pRedeployCode;
            parms[1].Value = pProductCode;
            parms[2].Value = amount;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, _queryText, parms);

            curAmount = Convert.ToInt32(parms[4].Value);
            return Convert.ToInt32(parms[3].Value);
        }

        /// <summary>
        /// 通过调拨单编码查询调拨单明细信息
        /// </summary>
        /// <param name="pRedeployCode">调拨单编码</param>
        /// <returns></returns>
        public DataSet ListByRedeployCode(string pRedeployCode)
        {
            _queryText = "ProcRedeployDetailSelectByRedeployCode";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, _queryText);
            parms[0].Value = pRedeployCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, _queryText, parms);
        }
        /// <summary>
        /// 通过调拨单编码查询调拨单明细信息
        /// </summary>
        /// <param name="redeployCode">调拨单编码</param>
        /// <returns></returns>
        public DataSet ListByRedeployCodeWithStorage(string redeployCode)
        {
            // Inner joins pair each item with the Storage row of the source warehouse (FromWhere)
            // for the same product. An item with no stock row there is left out of the result.
            _queryText = @"select d.ProductCode as ProductCode,d.ProductName as ProductName,d.Size as Size,d.Quality as Quality,d.Broken as Broken,
s.Quality as QualityStorage from RedeployDetail d,Redeploy r,Storage s where d.RedeployCode=r.RedeployCode and r.FromWhere=s.HouseCode 
  and s.ProductCode=d.ProductCode and d.RedeployCode=@redeployCode";

            // A null code is sent as an empty string so the parameter always carries a value.
            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@redeployCode", redeployCode ?? string.Empty) };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, _queryText, parms);
        }
        /// <summary>
        /// 转出or转入库存区域(商品大区)
        /// </summary>
        /// <param name="redeployCode"></param>
        /// <param name="isOutStock"></param>
        /// <returns></returns>
        public DataTable GetDetailWithStockPos(string redeployCode, bool isOutStock)
        {
            _queryText = @"select d.ProductCode,d.ProductName,d.Size,d.Quality,d.Broken,s.QualityPos  
from RedeployDetail d,Redeploy r,Storage s where d.RedeployCode=r.RedeployCode and r.{0}=s.HouseCode 
  and s.ProductCode=d.ProductCode and d.RedeployCode=@redeployCode order by QualityPos";

            // Only one of two fixed column names is inserted into {0}. For isOutStock = false the
            // join becomes r.ToWhere = s.HouseCode, giving stock positions in the destination
            // warehouse, sorted by QualityPos.
            _queryText = string.Format(_queryText, isOutStock ? "FromWhere" : "ToWhere");

            SqlParameter[] parms = new SqlParameter[] { new SqlParameter("@redeployCode", redeployCode ?? string.Empty) };

            // Only the first table of the returned DataSet is handed back.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, _queryText, parms).Tables[0];
        }
    }
}
