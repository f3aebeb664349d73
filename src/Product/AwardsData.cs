//------------------------------------------------------------------------------
#region using 自定义引用
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
#endregion
//------------------------------------------------------------------------------
namespace Selnotec.ERP.DAL.Product
{
    /// <summary>
    /// 功能简述：积分商智 -- 产品促销数据访问层。
    /// </summary>
    //------------------------------------------------------------------------------
    public class AwardsData : DalBase
    {
        /// <summary>
        /// 产品积分兑换
        /// </summary>
        /// <param name="productCode">产品编号</param>
        /// <param name="points">兑换积分</param>
        /// <param name="price">兑换价格</param>
        /// <param name="begin">兑换开始时间</param>
        /// <param name="end">兑换结束时间</param>
        /// <returns>ID</returns>
        public int Add(string productCode, int points, decimal price, DateTime begin, DateTime end)
        {
            string proc = "ProcAwardsInsert";
            // GetSpParameterSet fetches the procedure's parameters from the database, cached per
            // connection string and procedure, in declaration order. Every index below is
            // therefore tied to that parameter's position in ProcAwardsInsert, and reordering the
            // procedure's parameters would silently shift which value goes where.
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            
            sqlParams[0].Value = productCode;            
            sqlParams[1].Value = points;
            sqlParams[2].Value = price;
            sqlParams[3].Value = begin;
            sqlParams[4].Value = end;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, sqlParams);
            // Index 5 can only be read after ExecuteNonQuery returns, because the procedure fills
            // it as an output, and that value is the new row's ID. If the procedure leaves it
            // NULL, Convert.ToInt32 on DBNull throws InvalidCastException.
            return Convert.ToInt32(sqlParams[5].Value);
        }

        /// <summary>
        /// 根据产品编号更新积分的有效状态。
        /// </summary>
        /// <param name="productCode">产品编号</param>
        /// <param name="isCancel">积分状态：取消状态（true）；未取消状态（false）。</param>
        public void UpdateIsCancel(string productCode, bool isCancel)
        {
            string proc = "ProcAwardsUpdateIsCancel";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

            // Index 0 takes the product code and index 1 the flag, matching the order of
            // ProcAwardsUpdateIsCancel's parameters.
            sqlParams[0].Value = productCode;

            sqlParams[1].Value = isCancel;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, sqlParams);
        }

        /// <summary>
        /// 根据产品编号更新积分的价格。
        /// </summary>
        /// <param name="productCode">产品编号</param>
        /// <param name="price">价格</param>
        public void UpdatePrice(string productCode, decimal price)
        {
            // Unlike the other updates, this one sends inline SQL text rather than a stored
            // procedure, so the parameter names must match the placeholders @Price and
            // @ProductCode exactly. Every Awards row with that product code gets the new price. A
            // count of zero matching rows is not reported, because the affected-row count is
            // discarded.
            string proc = "update Awards set Price=@Price where productCode=@ProductCode";
            // A null product code is sent as DBNull, so the WHERE comparison with NULL matches no
            // rows and nothing is updated.
            SqlParameter[] sqlParams = new SqlParameter[] { new SqlParameter("@Price", price), new SqlParameter("@ProductCode", (object)productCode ?? DBNull.Value) };
            
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, proc, sqlParams);
        }

        /// <summary>
        /// 根据产品编号更新积分的积分
        /// </summary>
        /// <param name="productCode">产品编号</param>
        /// <param name="points">积分</param>
        public void UpdatePoints(string productCode, int points)
        {
            // This follows the same pattern as UpdateIsCancel: index 0 takes the product code and
            // index 1 the new points value, in ProcAwardsUpdatePoints' parameter order.
            string proc = "ProcAwardsUpdatePoints";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

            sqlParams[0].Value = productCode;

            sqlParams[1].Value = points;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, sqlParams);
        }

        /// <summary>
        /// 根据产品编号更新积分的开始时间
        /// </summary>
        /// <param name="productCode">产品编号</param>
        /// <param name="begin">开始时间</param>
        public void UpdateBeginTime(string productCode, DateTime begin)
        {
            // The product code goes to index 0 and the new start time to index 1, following
            // ProcAwardsUpdateBeginTime's declaration order.
            string proc = "ProcAwardsUpdateBeginTime";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

            sqlParams[0].Value = productCode;

            sqlParams[1].Value = begin;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, sqlParams);
        }

        /// <summary>
        /// 根据产品编号更新积分的结束时间。
        /// </summary>
        /// <param name="productCode">产品编号</param>
        /// <param name="end">结束时间</param>
        public void UpdateEndTime(string productCode, DateTime end)
        {
            // The product code goes to index 0 and the new end time to index 1, following
            // ProcAwardsUpdateEndTime's declaration order.
            string proc = "ProcAwardsUpdateEndTime";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

            sqlParams[0].Value = productCode;

            sqlParams[1].Value = end;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, sqlParams);
        }

        /// <summary>
        /// 根据条件分页获取积分兑换产品信息。
        /// </summary>
        /// <param name="condition">条件</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="pageNo">当前页号</param>
        /// <param name="records">记录数（输出）</param>
        /// <param name="pages">分页数（输出）</param>
        /// <returns>积分兑换产品信息（DataSet）</returns>
        public DataSet Paging(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // The procedure takes the filter, page size and page number as its first three
            // parameters and returns the two totals through output parameters 3 and 4.
            string proc = "ProcAwardsPagingByCondition";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

            sqlParams[0].Value = condition;
            sqlParams[1].Value = pageSize;
            sqlParams[2].Value = pageNo;

            DataSet dsResult = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, sqlParams);

            // The outputs hold values only after ExecuteDataset has run the procedure, which is
            // why records and pages are assigned after the DataSet is built. A NULL output would
            // make Convert.ToInt32 throw before anything is returned.
            records = Convert.ToInt32(sqlParams[3].Value);//记录数量
            pages = Convert.ToInt32(sqlParams[4].Value);//分页数量

            return dsResult;
        }
    }
}
