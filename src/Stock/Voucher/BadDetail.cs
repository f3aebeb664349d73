/*
 * Data access for defect-report detail rows: adding rows through two stored procedures and reading
 * one report's details in two sort orders. Add and GetDetailbyBadID use cached stored procedure
 * parameters over connString; AddByUnit builds its own parameter list and runs on
 * CurrentConnection; the two inline queries differ only in their ORDER BY.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 报残明细数据访问类
    /// </summary>
    public class BadDetail:DalBase
    {
        /// <summary>
        /// 新增报残明细
        /// </summary>
        /// <param name="pBadID">报残编号</param>
        /// <param name="pProductCode">产品编号</param>
        /// <param name="pProductName">货品名称</param>
        /// <param name="pUnit">尺码</param>
        /// <param name="pAmount">报残数量</param>
        /// <param name="pSize">仓位</param>
        /// <param name="pBadTypeName">报残类型</param>
        public void Add(string pBadID,string pProductCode,string pProductName,string pUnit,int pAmount,string pSize ,string pBadTypeName)
        {
            prcName = "ProcBadDetailInsertEx1";

            // The cached set follows the procedure's declared parameter order, so the seven
            // assignments below depend on it; no output value is read.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            parameters[0].Value = pBadID;
            parameters[1].Value = pProductCode;
            parameters[2].Value = pProductName;
            parameters[3].Value = pUnit;
            parameters[4].Value = pAmount;          
            parameters[5].Value = pSize;
            parameters[6].Value = pBadTypeName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, parameters);

        }

        /// <summary>
        /// 新增报残明细
        /// </summary>
        /// <param name="pBadID">报残编号</param>
        /// <param name="pProductCode">产品编号</param>
        /// <param name="pAmount">报残数量</param>
        /// <param name="pBadTypeName">报残类型</param>
        public int AddByUnit(string pBadID, string pProductCode, int pAmount, string pBadTypeName)
        {
            prcName = "ProcBadDetailInsertExByUnitwork";
            // The output parameter is kept in its own variable so its value can be read after the
            // call without indexing the array.
            SqlParameter outParam = new SqlParameter("@Rs", SqlDbType.Int);
            outParam.Direction = ParameterDirection.Output;
            SqlParameter[] parameters = new SqlParameter[]{
                 new SqlParameter("@BadID", SqlDbType.NVarChar, 20),
                          new SqlParameter("@ProductCode", SqlDbType.VarChar, 20),
                          new SqlParameter("@Amount", SqlDbType.Int),
                          new SqlParameter("@BadType", SqlDbType.VarChar, 200),
                          outParam
            };
            parameters[0].Value = pBadID;
            parameters[1].Value = pProductCode;
            parameters[2].Value = pAmount;
            parameters[3].Value = pBadTypeName;

            // Unlike Add, this runs on CurrentConnection rather than connString.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, prcName, parameters);
            // A DBNull output becomes an empty string here, which makes int.Parse throw a
            // FormatException.
            return int.Parse(outParam.Value.ToString());
        }

        /// <summary>
        /// 根据报残ID获取报残明细
        /// </summary>
        /// <param name="pBadID">报残编号</param>
        /// <returns>报残明细列表</returns>
        public DataSet GetDetailbyBadID(string pBadID)
        {
            try
            {
                prcName = "ProcBadDetailSelectByBadIDEx";

                SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
                parameters[0].Value = pBadID;                

                return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, prcName,parameters);
            }
            catch
            {
                // The bare throw rethrows the original exception with its stack trace unchanged.
                throw;
            }
        }

        /// <summary>
        /// 获得报残明细内容,以品质位为排序条件 
        /// </summary>
        /// <param name="pBadID">报残编号</param>
        /// <returns>报残明细列表</returns>
        public DataSet GetDetailOrderByQualityPos(string pBadID)
        {
            try
            {
                // Left joins keep every detail row: QualityPos comes from the Storage row for the
                // report's warehouse and product, and the type name from StatusCodeInfo under a
                // fixed code type, so either is null when no match exists. In ascending order SQL
                // Server puts null QualityPos values first.
                prcName =
@" SELECT  d.ProductCode ProductCode,d.ProductName ProductName,d.Amount Amount,d.Size Size, QualityPos,c.CodeDesc AS BadTypeName  FROM    BadDetail d LEFT JOIN Bad b ON d.BadID = b.BadID
LEFT JOIN Storage s ON b.HouseCode = s.HouseCode AND s.ProductCode = d.ProductCode 
LEFT JOIN dbo.StatusCodeInfo c ON c.CodeNo = d.BadType AND c.CodeType = '库存报残类别'
WHERE   d.BadID = @BadID ORDER BY QualityPos";
                   
                // A null report ID is sent as an empty string rather than a null parameter.
                return SqlHelper.ExecuteDataset(connString, CommandType.Text, prcName, new SqlParameter("@BadID", pBadID ?? string.Empty));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// 获得报残明细内容,以条码为排序条件 
        /// </summary>
        /// <param name="pBadID">报残编号</param>
        /// <returns>报残明细列表</returns>
        public DataSet GetDetailOrderByProductCode(string pBadID)
        {
            try
            {
                // Same query as GetDetailOrderByQualityPos except that rows are sorted by product
                // code.
                prcName =
@" SELECT  d.ProductCode ProductCode,d.ProductName ProductName,d.Amount Amount,d.Size Size, QualityPos,c.CodeDesc AS BadTypeName  FROM    BadDetail d LEFT JOIN Bad b ON d.BadID = b.BadID
LEFT JOIN Storage s ON b.HouseCode = s.HouseCode AND s.ProductCode = d.ProductCode 
LEFT JOIN dbo.StatusCodeInfo c ON c.CodeNo = d.BadType AND c.CodeType = '库存报残类别'
WHERE   d.BadID = @BadID ORDER BY ProductCode";

                return SqlHelper.ExecuteDataset(connString, CommandType.Text, prcName, new SqlParameter("@BadID", pBadID ?? string.Empty));
            }
            catch
            {
                throw;
            }
        }


    }
}
