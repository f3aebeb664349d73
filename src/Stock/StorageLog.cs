/*
 * Records one stock movement by passing its log id, house, form, product, product name, amount and
 * log type to ProcStorageLogInsert. Nothing is read back from the procedure.
 */
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Stock
{
    public class StorageLog : DalBase
    {
        /// <summary>
        /// 添加出库入库记录
        /// </summary>
        /// <param name="pLogID">库存记录号</param>
        /// <param name="pHouseCode">仓库编码</param>
        /// <param name="pFormCode">出入库单据</param>
        /// <param name="pProductCode">商品编码</param>
        /// <param name="pProductCodeName">商品名称</param>
        /// <param name="pAmount">入出数量</param>
        /// <param name="pLogType">类型:一单记录,一单多次记录;一单一次记录</param>
        public void Add(string pLogID, string pHouseCode, string pFormCode, string pProductCode,
            string pProductCodeName, int pAmount, int pLogType)
        {
            sp_name = "ProcStorageLogInsert";
            // Values are assigned by index, so the argument order here must match the procedure's
            // declared parameter order. The cache returns a copy, so filling it does not affect
            // later calls.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sp_name);
            parameters[0].Value = pLogID;
            parameters[1].Value = pHouseCode;
            parameters[2].Value = pFormCode;
            parameters[3].Value = pProductCode;
            parameters[4].Value = pProductCodeName;
            parameters[5].Value = pAmount;
            parameters[6].Value = pLogType;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp_name, parameters);
        }
    }
}
