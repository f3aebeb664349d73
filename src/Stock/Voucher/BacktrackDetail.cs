/*
 * Reads and writes the detail lines of returns, keyed by BacktrackCode. Add inserts one line
 * through a stored procedure and returns the value of its output parameter. AddBacktrackSyn
 * records a code in Backtrack_Syn with Status and OperationStatus set to 1. The three queries
 * return detail rows with a computed TotalAmount of Quality plus Broken plus Unrepaired: for one
 * code, for a list of codes, or joined with storage positions.
 */
namespace Selnotec.ERP.DAL.Stock.Voucher
{
    #region 命名空间
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    using Microsoft.ApplicationBlocks.Data;

    #endregion 命名空间

    public class BacktrackDetail : DalBase
    {
        #region  SQL查询语句模版

        /// <summary>
        /// This sum has no isnull, unlike the other two queries, so a NULL in any of the three
        /// columns makes TotalAmount NULL.
        /// </summary>
        private const string GetDetailByVoucherSql = @"SELECT  *,(Quality+Broken+Unrepaired) as TotalAmount  
			FROM BacktrackDetail WHERE BacktrackCode=@BacktrackCode";

        /// <summary>
        /// Storage is matched on the return's house code and the detail's product code, so a line
        /// with no Storage row for that house is left out; rows come back sorted by QualityPos.
        /// </summary>
        private const string GetDetailWithPosSql = @"select d.*,QualityPos,isnull(d.Quality,0) + isnull(d.Broken,0) + isnull(d.Unrepaired,0)  as TotalAmount 
from Backtrack b,BacktrackDetail d,Storage s 
where b.BacktrackCode=d.BacktrackCode and b.Housecode=s.HouseCode and d.ProductCode=s.ProductCode 
and b.BacktrackCode=@BacktrackCode order by QualityPos";

        #endregion  SQL查询语句模版

        #region 同步

        /// <summary>推送同步给江苏返单
        /// </summary>
        /// <param name="pBacktrackCode">返单号码</param>
        public void AddBacktrackSyn(string pBacktrackCode)
        {
            string mSql =
                "insert into Backtrack_Syn(backTrackCodeKe,Status,OperationStatus) values (@BacktrackCode,1,1)";
            // The parameter is sized to 20 characters, so a longer code is cut to 20 when sent.
            SqlParameter[] para ={
			new SqlParameter("@BacktrackCode", SqlDbType.VarChar,20)
			};
            para[0].Value = pBacktrackCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, mSql, para);
        }

        #endregion 同步

        #region 增加

        public int Add(string pBacktrackCode, string pProductCode, string pProductName, string pUnit, string pSize, int pQuality, int pBroken, int pUnrepaired, decimal pUnitPrice, decimal taxRate)
        {
            mProcName = "ProcBacktrackDetailInsert";
            // Inputs 0 to 9 are assigned by position and index 10 is read after execution, so the
            // procedure must declare its output parameter last.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, mProcName);
            parameters[0].Value = pBacktrackCode;
            parameters[1].Value = pProductCode;
            parameters[2].Value = pProductName;
            parameters[3].Value = pUnit;
            parameters[4].Value = pSize;
            parameters[5].Value = pQuality;
            parameters[6].Value = pBroken;
			parameters[7].Value = pUnrepaired;
            parameters[8].Value = pUnitPrice;
			parameters[9].Value = taxRate;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, mProcName, parameters);
            return Convert.ToInt32(parameters[10].Value);
        }
        #endregion 增加

        #region 查询

        /// <summary>
        /// 返单查询 根据返单号查询
        /// </summary>
        /// <param name="pBacktrackCode">返单号</param>
        /// <returns>返回 DataSet</returns>
        public DataSet ListByBacktrackCode(string pBacktrackCode)
        {
            // The name has no @ prefix; SqlClient adds one, so it binds to @BacktrackCode in
            // GetDetailByVoucherSql.
            SqlParameter parameter = new SqlParameter("BacktrackCode", SqlDbType.VarChar, 20);
            parameter.Value = pBacktrackCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, GetDetailByVoucherSql, parameter);
        }

        /// <summary>
        /// 根据返单号查询明细
        /// </summary>
        public DataTable GetDeatilByBacktrackCodes(List<string> pBacktrackCodes)
        {
            // {0} is replaced with a list of parameter names, not values, so each code is sent as
            // its own parameter.
            mProcName = @"SELECT bd.*,isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0) as TotalAmount ,c.productserialcode,c.Color,c.[Size]
FROM BacktrackDetail bd  left JOIN Clothes c ON c.ClothesCode=bd.ProductCode
WHERE BacktrackCode in ({0})";
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            for (int i = 0; i < pBacktrackCodes.Count; i++)
            {
                // For three codes the list becomes @BacktrackCode0,@BacktrackCode1,@BacktrackCode2
                // with three matching parameters, and a null entry is sent as an empty string.
                string name = "@BacktrackCode" + i;
                if (i > 0)
                {
                    sb.Append(",");
                }
                sb.Append(name);
                parameters.Add(new SqlParameter(name, (object)pBacktrackCodes[i] ?? string.Empty));
            }
            // An empty list would leave IN () invalid, so '' is inserted and the query returns
            // only rows whose code is empty.
            if (sb.Length == 0)
            {
                sb.Append("''");
            }
            string sql = string.Format(mProcName, sb);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameters.ToArray()).Tables[0];
        }

        public DataTable GetDetailWithPos(string backtrackCode)
        {
            mProcName = GetDetailWithPosSql;
            SqlParameter parameter = new SqlParameter("@BacktrackCode", SqlDbType.VarChar);
            // A null code is sent as an empty string, so it matches only rows with an empty code.
            parameter.Value = (object)backtrackCode ?? string.Empty;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, mProcName, parameter).Tables[0];
        }
        #endregion
    }
}
