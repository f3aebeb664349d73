/*
 * Writes and reads product operation log rows in ProductOperationLog with inline parameterized SQL
 * over the inherited connection string: Insert adds one row, and GetLogs returns one product
 * code's rows, newest first.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// 产品操作日志
    /// </summary>
    public class OperationLog:DalBase
    {
        /// <summary>
        /// Column list and parameter names must stay in step with the five parameters built in
        /// Insert.
        /// </summary>
        private const string InsertSql =
            @"INSERT INTO ProductOperationLog(ProductCode,ClothesCode,OperType,Recorder,Desp)
VALUES(@ProductCode,@ClothesCode,@OperType,@Recorder,@Desp)";
        /// <summary>
        /// 产品操作日志
        /// </summary>
        /// <param name="productCode">Sku编码</param>
        /// <param name="clothesCode">产品编码U+</param>
        /// <param name="operType">操作类型</param>
        /// <param name="recorder">操作者</param>
        /// <param name="desp">描述信息</param>
        public void Insert(string productCode, string clothesCode, int operType, string recorder, string desp)
        {
            // Sizes bound what is sent: codes longer than 20 characters or a description longer
            // than 200 are cut to that length.
            SqlParameter[] paramter = new SqlParameter[]
            {
                new SqlParameter("@ProductCode",SqlDbType.VarChar,20),
                new SqlParameter("@ClothesCode",SqlDbType.VarChar,20),
                new SqlParameter("@OperType",SqlDbType.Int,4),
                new SqlParameter("@Recorder",SqlDbType.VarChar,20),
                new SqlParameter("@Desp",SqlDbType.VarChar,200)
            };
            paramter[0].Value = productCode;
            paramter[1].Value = clothesCode;
            paramter[2].Value = operType;
            paramter[3].Value = recorder;
            paramter[4].Value = desp;
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, InsertSql, paramter);
        }

        /// <summary>
        /// 获取产品操作记录
        /// </summary>
        /// <param name="clothesCode">产品编码U+</param>
        /// <returns></returns>
        public DataTable GetLogs(string clothesCode)
        {
            prcName = @"select LogId,OperType,Recorder,LogTime,Desp from ProductOperationLog 
            where ClothesCode=@ClothesCode order by logid desc";
            // A null code is sent as an empty string, and descending LogId puts the latest entry
            // first; only the first table is returned.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, prcName, new SqlParameter("@ClothesCode", clothesCode ?? string.Empty)).Tables[0];
        }
    }
}
