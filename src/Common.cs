/*
 * Provides data access shared across screens: paging through a stored procedure or through a
 * generated ROW_NUMBER query, counting the rows of any query, looking up status codes, and warming
 * the stored-procedure parameter cache. The static entry points check their input first. They then
 * create a short-lived Common instance, which reaches the connection strings and helpers inherited
 * from DalBase. Queries that take requestMasterDb go to connString when it is true and to
 * readOnlyConnString when it is false. ActiveSpCache reads the names of the procedures from
 * sysobjects once per process, under a lock and the paramLoaded flag, and hands them to
 * ActiveSpCacheFor so that later GetSpParameterSet calls find their sets already cached.
 */
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 公共操作，比如分页查询
    /// </summary>
    public class Common : DalBase
    {


        /// <summary>
        /// 根据条件分页查询
        /// </summary>
        /// <param name="fields">查询列</param>
        /// <param name="table">视图表</param>
        /// <param name="orderBy">排序字段</param>
        /// <param name="condition">查询条件</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="pageNo">当前页</param>
        /// <param name="records">总记录数</param>
        /// <param name="pages">总页数</param>
        /// <returns>返回数据集</returns>
        public static DataSet PagingByCondition(string fields
            , string table
            , string orderBy
            , string condition
            , int pageSize, int pageNo
            , out int records
            , out int pages)
        {
            // A null or empty column list falls back to selecting every column, while table and
            // orderBy have no default and throw instead.
            if (string.IsNullOrEmpty(fields))
            {
                fields = "*";
            }

            if (string.IsNullOrEmpty(table))
            {
                throw new Exception("table can't be null");
            }

            if (string.IsNullOrEmpty(orderBy))
            {
                throw new Exception("order by can't be null");
            }
            // An instance is needed because PagingByConditionSub is an instance method that uses
            // the inherited connString and mProcName.
            Common operation = new Common();
            return operation.PagingByConditionSub(fields, table, orderBy, condition, pageSize, pageNo, out records, out pages);
        }


        /// <summary>
        /// 根据条件分页查询
        /// </summary>
        /// <param name="fields">查询列</param>
        /// <param name="table">视图表</param>
        /// <param name="orderBy">排序字段</param>
        /// <param name="condition">查询条件</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="pageNo">当前页</param>
        /// <param name="records">总记录数</param>
        /// <param name="pages">总页数</param>
        private DataSet PagingByConditionSub(string fields
            , string table
            , string orderBy
            , string condition
            , int pageSize, int pageNo
            , out int records
            , out int pages)
        {
            // Only zero is rejected; negative pageSize or pageNo values reach the procedure
            // unchanged.
            if (pageSize == 0)
            {
                throw new Exception("PageSize不能为0");
            }

            mProcName = "ProcPagingByCondition";
            // Parameters are filled by index, so positions 0 to 5 must match the inputs in the
            // order the procedure declares them, and positions 6 and 7 are read back as the record
            // and page counts.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, mProcName);
            parameters[0].Value = fields;
            parameters[1].Value = table;
            parameters[2].Value = orderBy;
            parameters[3].Value = condition;
            parameters[4].Value = pageSize;
            parameters[5].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, mProcName, parameters);
            // The out values are read only after ExecuteDataset returns, when the procedure has
            // set its output parameters.
            records = Convert.ToInt32(parameters[6].Value);
            pages = Convert.ToInt32(parameters[7].Value);
            return ds;
        }

        public DataSet GetStatusCodeInfo(string codeType)
        {
            // Returns only enabled codes of the given type, sorted by the orderby column; the type
            // is bound as a parameter, not spliced into the text.
            string sql = "SELECT  CodeNo,CodeDesc FROM   StatusCodeInfo where CodeType=@CodeType and Enabled=1 order by orderby";
            SqlParameter param = new SqlParameter("@CodeType", codeType);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, param);

        }


        /// <summary>
        /// Set to true once ActiveSpCache has enumerated every procedure name and never set back,
        /// so procedures created afterwards are cached only on their first use.
        /// </summary>
        private static bool paramLoaded = false;
        /// <summary>让指定的一组存储过程进入参数缓存.</summary>
        public static void ActiveSpCacheFor(params IEnumerable<string> spNames)
        {
            foreach (string spName in spNames)
            {
                // The returned set is discarded, because the call is made only to fill the cache
                // for DBConn.ConnString.
                SqlHelperParameterCache.GetSpParameterSet(DBConn.ConnString, spName);
            }
        }

        private static readonly object activeSpCacheSyncRoot = new object();
        /// <summary>
        /// 将数据库中所有存储过程载入参数缓存.
        /// 使用这个方法批量载入，可以免却在代码运行中第一次执行存储过程时的"首次访问缓慢现象". 
        /// </summary>
        public static void ActiveSpCache()
        {
            // The lock makes concurrent first callers wait so the database is scanned once; the
            // flag is set only after the whole enumeration finishes, so a scan that throws is
            // retried on the next call.
            lock (activeSpCacheSyncRoot)
            {
                if (!paramLoaded)
                {
                    ActiveSpCacheFor(getSpNames()); paramLoaded = true;
                }
            }
        }

        /// <summary>
        /// Names are yielded while the reader stays open, and the using block disposes it when
        /// enumeration ends or the consumer stops early.
        /// </summary>
        private static IEnumerable<string> getSpNames()
        {
            //从SQLServer取得所有非系统用的存储过程的名字. 
            using (SqlDataReader reader = SqlHelper.ExecuteReader(DBConn.ConnString, CommandType.Text, "Select sysobjects.Name from sysobjects WHERE sysobjects.XType='P'"))
            {
                while (reader.Read())
                {
                    // Formatting with {0} turns a DBNull value into an empty string instead of
                    // throwing.
                    string spName = string.Format("{0}", reader[0]);

                    //在可运行程序段加中括号 in case 存储过程名称包含有点号'.'的情况.
                    if (spName.Contains(".")) { spName = string.Format("[{0}]", spName); }

                    yield return spName;
                }
            }
        }       


        /// <summary>
        /// 分页查询
        /// </summary>
        /// <param name="sql">查询语句</param>
        /// <param name="orderby">排序列语句</param>
        /// <param name="pageSize">每页数量</param>
        /// <param name="pageIndex">当前页索引</param>
        /// <param name="requestMasterDb">是否走主库</param>
        /// <returns>数据集</returns>
        public static DataSet GetPagedData(string sql, string orderby, int pageSize, int pageIndex, bool requestMasterDb)
        {
            // Pages are 1-based and the bounds are inclusive: with pageSize 20 and pageIndex 3,
            // rowId1 is 41 and rowId2 is 60.
            int rowId1 = (pageIndex - 1) * pageSize + 1;
            int rowId2 = rowId1 + pageSize - 1;
            // {0} is the caller's query used as a derived table, {1} must be a complete ORDER BY
            // clause because it sits inside OVER( ), {2} and {3} bound the 序号 column, and {4} and
            // {5} name the CTE and the derived table; the result carries the extra 序号 column.
            const string CommonPagingSql = @"with {4} as( SELECT ROW_NUMBER() OVER( {1} ) AS 序号,*
   FROM ( {0} ) as {5} )  select * from {4} where 序号 between {2} and {3}";


            // Both alias names end in the current UTC file time, which gives each generated
            // statement its own CTE and table names.
            string fullSql = string.Format(CommonPagingSql, sql, orderby, rowId1, rowId2,
                string.Format("tmp1{0}", DateTime.Now.ToFileTimeUtc()),
                string.Format("tmp2{0}", DateTime.Now.ToFileTimeUtc()));
            Common op = new Common();
            return op.ExecuteDataset(fullSql, requestMasterDb);

        }

        /// <summary>
        /// 全类型SQL语句查询语句
        /// </summary>
        /// <param name="sql">query sql string</param>
        /// <param name="requestMasterDb">主库/从库标识,如果无数据延时要求，指定 false</param>
        /// <returns>DataSet</returns>
        private DataSet ExecuteDataset(string sql, bool requestMasterDb)
        {
            return SqlHelper.ExecuteDataset(requestMasterDb ? connString : readOnlyConnString, CommandType.Text, sql);
        }

        /// <summary>
        /// 全类型SQL语句查询语句
        /// </summary>
        /// <param name="sql">query sql string</param>
        /// <param name="requestMasterDb">主库/从库标识,如果无数据延时要求，指定 false</param>
        /// <returns>首行首列的值</returns>
        private object ExecuteScalar(string sql, bool requestMasterDb)
        {
            return SqlHelper.ExecuteScalar(requestMasterDb ? connString : readOnlyConnString, CommandType.Text, sql);
        }

        /// <summary>
        /// 获得查询行数的Sql语句并执行
        /// </summary>
        ///<param name="sql">SQL语句</param>
        /// <param name="requestMasterDb">是否走主库</param>
        /// <returns>总行数</returns>
        public static int GetRowCount(string sql, bool requestMasterDb)
        {
            //1修改sql语句
            string countSql = string.Format("select count(*) from ({0}) as {1}", sql, string.Format("tmp{0}",DateTime.Now.ToFileTimeUtc()));
            Common op = new Common();

            // The caller's query becomes a derived table, so it must be valid as a SQL Server
            // subquery; for example, ORDER BY is not allowed there without TOP.
            return Convert.ToInt32(op.ExecuteScalar(countSql, requestMasterDb));
        }
    }
}
