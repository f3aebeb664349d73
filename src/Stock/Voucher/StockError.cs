/*
 * Data access for stock-difference vouchers, stored as a StockError header with StockErrorDetail
 * lines, where the queries caption type 0 as loss and 1 as gain. A voucher is created in two
 * steps: Add runs a procedure and returns the new voucher ID, and AddDetail then needs that ID for
 * each line. GetDetailTable and the three searches read data back. The searches share one filter
 * scheme in which a voucher code overrides every other criterion, and only headers with Status 0
 * are returned. The remaining methods check for an existing ID or for earlier receipts of a
 * product into a warehouse, and count distinct gain or loss products across a comma-separated ID
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class StockError : DalBase
    {
        #region SelectDetail      

        /// <summary>
        /// Returns one row per line of the voucher, with Chinese column captions used as display
        /// headers. Storage is matched on both product and the voucher's warehouse, so location
        /// comes from that warehouse's stock row; size is the line's own. The reason text is
        /// looked up only among codes of the stock-difference reason type.
        /// </summary>
        private const string SelectDetail = @"SELECT d.ProductCode 产品编码,d.ProductName   品名,d.Size 尺寸,Balance 盘点前库存,Amount 损溢数量,QualityPos 货位,
                    (case d.TypeNo when 0 then '盘亏' when 1 then '盘盈' else '' end) as 类型,c.CodeDesc as 原因,d.RedStockErrorNo as 单号
                    FROM StockErrorDetail d
                    left join StockError e on e.StockErrorID=d.StockErrorID 
                    left join Storage s on s.ProductCode=d.ProductCode and s.HouseCode=e.HouseCode
                    LEFT JOIN dbo.StatusCodeInfo c ON c.CodeNo=d.reason AND c.CodeType='库存差异调整原因'
                    WHERE e.StockErrorID=@StockErrorID";


        #endregion


        #region Add 插入仓库盘损表数据

        /// <summary>
        /// Parameters come from the cached set for ProcStockErrorInsertEx, so indices follow the
        /// procedure's declared order. The first four are inputs, and index 4 is read after
        /// execution as the generated voucher ID; a DBNull there becomes an empty string through
        /// ToString.
        /// </summary>
        public string Add(string pHouseCode, string pMaker, string pByPeople, string pRemark)
        {
            d = "ProcStockErrorInsertEx";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parameters[0].Value = pHouseCode;
            parameters[1].Value = pMaker;
            parameters[2].Value = pByPeople;
            parameters[3].Value = pRemark;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, parameters);
            return parameters[4].Value.ToString();
        }

        /// <summary>
        /// Inserts one line for a voucher ID obtained from Add. Index 7 is left unset and read back
        /// as the success flag, while 8 to 10 carry the type, the reason and the linked number.
        /// Adding a parameter to the procedure shifts every later index.
        /// </summary>
        public bool AddDetail(string pStockErrorID, string pProductCode, string pProductName, string pUnit, string pSize, int pAmount, string pRemark, int typeNo, string reason, string redStockErrorNo)
        {
            d = "ProcStockErrorDetailInsertEx";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parameters[0].Value = pStockErrorID;
            parameters[1].Value = pProductCode;
            parameters[2].Value = pProductName;
            parameters[3].Value = pUnit;
            parameters[4].Value = pSize;
            parameters[5].Value = pAmount;
            parameters[6].Value = pRemark;
            parameters[8].Value = typeNo;
            parameters[9].Value = reason;
            parameters[10].Value = redStockErrorNo;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, parameters);
            return Convert.ToBoolean(parameters[7].Value);

        }
        #endregion

        #region GetDetailTable 仓库盘损表明细

        public DataTable GetDetailTable(string stockErrorID)
        {
            // The name lacks the @ prefix, which SqlClient accepts and binds to @StockErrorID in
            // SelectDetail.
            SqlParameter[] arpaOrderTrack ={
				new SqlParameter("StockErrorID",SqlDbType.VarChar)
		                                  };
            arpaOrderTrack[0].Value = stockErrorID;
            // Only the first table is returned; an unknown ID gives an empty table.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, SelectDetail, arpaOrderTrack).Tables[0];
        }

        #endregion

        #region Search 查询损益单(无参数则查询所有未审核单据)
        /// <summary>
        /// 查询损益单
        /// </summary>
        /// <param name="voucherCode">单据编号</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>查询结果</returns>
        public DataTable Search(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            // DISTINCT is needed because the left join to StockErrorDetail yields one row per line
            // while only header columns are selected; it collapses them back to one row per
            // voucher.
            strSql.Append(@"select distinct s.StockErrorID 单据编号,case s.TypeNo when 1 then '盘盈' when 0 then '盘亏' else '' end as 单据类型,e1.EmployeeName   经手人,
                    s.Createtime 制单时间,s.HouseCode  仓库,s.Remark 备注
                    from StockError s
                     left join dbo.StockErrorDetail se on s.StockErrorID=se.StockErrorID
                     LEFT JOIN Employee e1  ON s.Maker=e1.EmployeeNo
                     where s.Status=0  ");
            // A voucher code short-circuits the search: dates, house, type and product are all
            // ignored when it is given.
            if (!string.IsNullOrEmpty(voucherCode))
            {
                strSql.Append(" and s.StockErrorID=@VoucherCode");
                parameters.Add(new SqlParameter("@VoucherCode", voucherCode));
            }
            else
            {
                // datediff in days compares calendar days only. The first test keeps vouchers
                // created on or after the begin day and the second keeps those on or before the
                // end day, so a voucher made at any hour of the end day still matches.
                strSql.Append(" and datediff(d,s.Createtime,@BeginTime)<=0 and datediff(d,s.Createtime,@EndTime)>=0 ");
                parameters.Add(new SqlParameter("@BeginTime", beginTime));
                parameters.Add(new SqlParameter("@EndTime", endTime));
                if (!string.IsNullOrEmpty(houseCode))
                {
                    strSql.Append(" and s.HouseCode=@HouseCode");
                    parameters.Add(new SqlParameter("@HouseCode", houseCode));
                }
                // formType is 0 for loss and 1 for gain, and 2 or more skips the type filter. It
                // is formatted into the text as an integer, and a voucher matches if its header or
                // any of its lines has that type.
                if (formType < 2)
                {
                    strSql.Append(string.Format(" and (s.TypeNo={0} or se.TypeNo={1})", formType, formType));
                }
                if (!string.IsNullOrEmpty(productCode))
                {
                    // The voucher qualifies if any of its lines carries the product; the subquery
                    // does not change which header columns are returned.
                    strSql.Append(" and s.StockErrorID in (select StockErrorID from StockErrorDetail where ProductCode=@ProductCode)");
                    parameters.Add(new SqlParameter("@ProductCode", productCode));
                }
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), parameters.ToArray()).Tables[0];
        }
        #endregion

        #region SearchDetail 查询损益单详细单(无单据则查询所有未审核单据)
        /// <summary>
        /// 查询损益单详细单
        /// </summary>
        /// <param name="voucherCode">单据编号</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>查询结果</returns>
        public DataTable SearchDetail(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {
            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Returns one row per detail line. Both the header and the line must have status 0, so
            // a line with another status is hidden even when its header qualifies.
            strSql.Append(@"select s.StockErrorID 单据编号,case d.TypeNo when 1 then '盘盈' when 0 then '盘亏' else '' end as 类型,
                     d.ProductCode 产品编码,
                    d.ProductName 品名,d.Size 尺寸,d.Balance 盘点前库存,d.Amount 损溢数量,
                    e1.EmployeeName   经手人,s.Createtime 制单时间,
                    s.HouseCode   仓库,d.Remark 备注,c.CodeDesc AS 库存差异原因,
                    d.RedStockErrorNo AS 单号
                    from StockErrorDetail d 
                    LEFT JOIN StockError s ON s.StockErrorID=d.StockErrorID
                    LEFT JOIN Employee e1 ON s.Maker=e1.EmployeeNo
                    LEFT JOIN dbo.StatusCodeInfo c ON c.CodeNo=d.reason AND c.CodeType='库存差异调整原因'
                    where   s.Status=0 AND  d.status=0 
                    ");
            if (!string.IsNullOrEmpty(voucherCode))
            {
                strSql.Append(" and s.StockErrorID=@VoucherCode");
                parameters.Add(new SqlParameter("@VoucherCode", voucherCode));
            }
            else
            {
                strSql.Append(" and datediff(d,s.Createtime,@BeginTime)<=0 and datediff(d,s.Createtime,@EndTime)>=0 ");
                parameters.Add(new SqlParameter("@BeginTime", beginTime));
                parameters.Add(new SqlParameter("@EndTime", endTime));
                if (!string.IsNullOrEmpty(houseCode))
                {
                    strSql.Append(" and s.HouseCode=@HouseCode");
                    parameters.Add(new SqlParameter("@HouseCode", houseCode));
                }
                if (formType < 2)
                {
                    // Because the header type and the line type are joined by OR, a line of the
                    // other type still appears when its voucher's header matches formType.
                    strSql.Append(string.Format(" and (s.TypeNo={0} or d.TypeNo={1})", formType, formType));
                }
                if (!string.IsNullOrEmpty(productCode))
                {
                    // Unlike Search, the product filter applies to the line itself, so only that
                    // product's lines are returned.
                    strSql.Append(" and d.ProductCode=@ProductCode ");
                    parameters.Add(new SqlParameter("@ProductCode", productCode));
                }
            }

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), parameters.ToArray()).Tables[0];
        }
        #endregion

        #region SumDetail 统计有关损益单的情况(无参数则查询所有未审核单据)
        /// <summary>
        /// 统计有关损益单的情况
        /// </summary>
        /// <param name="voucherCode">单据编号</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <returns>查询结果</returns>
        public DataTable SumDetail(string voucherCode, DateTime beginTime, DateTime endTime, string houseCode, int formType, string productCode)
        {

            StringBuilder strSql = new StringBuilder();
            List<SqlParameter> parameters = new List<SqlParameter>();

            // Totals Amount per product across the matching vouchers. The join is an inner join
            // written in the WHERE clause, and min picks one name and size when a product's lines
            // differ.
            strSql.Append(@"select ProductCode 产品编码,min(ProductName) 品名,min(Size) 尺寸,sum(amount) 合计 from StockError s,StockErrorDetail d where s.StockErrorID=d.StockErrorID and s.Status=0  ");
            if (!string.IsNullOrEmpty(voucherCode))
            {
                strSql.Append(" and s.StockErrorID=@VoucherCode");
                parameters.Add(new SqlParameter("@VoucherCode", voucherCode));
            }
            else
            {
                strSql.Append(" and datediff(d,Createtime,@BeginTime)<=0 and datediff(d,Createtime,@EndTime)>=0 ");
                parameters.Add(new SqlParameter("@BeginTime", beginTime));
                parameters.Add(new SqlParameter("@EndTime", endTime));
                if (!string.IsNullOrEmpty(houseCode))
                {
                    strSql.Append(" and s.HouseCode=@HouseCode");
                    parameters.Add(new SqlParameter("@HouseCode", houseCode));
                }
                if (formType < 2)
                {
                    // With formType 2 or more, the gain and loss lines of a product fall into the
                    // same total.
                    strSql.Append(string.Format(" and (d.TypeNo={0}or s.TypeNo={1})", formType, formType));
                }
                if (!string.IsNullOrEmpty(productCode))
                {
                    strSql.Append(" and   ProductCode=@ProductCode ");
                    parameters.Add(new SqlParameter("@ProductCode", productCode));
                }

            }
            // GROUP BY has to stay after every filter, because all conditions are appended to the
            // WHERE clause before it.
            strSql.Append(" group by ProductCode");
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), parameters.ToArray()).Tables[0];
        }
        #endregion

        #region CheckStockErrorIdExist
        public bool CheckStockErrorIdExist(string StockErrorId)
        {
            // Any matching row returns true; with a varchar size of 20, a longer ID is sent cut to
            // 20 characters.
            d = "select * from StockError where StockErrorID=@StockErrorId";
            SqlParameter[] parameter = new SqlParameter[] { new SqlParameter("@StockErrorId", SqlDbType.VarChar, 20) };
            parameter[0].Value = StockErrorId;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d, parameter);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region CheckProductExist
        public bool CheckProductExist(string houseCode, string productCode)
        {
            // Looks for receipts of the product into the warehouse: purchase lines with Quality
            // above 0, or redeploy lines sent to it with Status 3 and RedeployType 0. UNION ALL is
            // enough because only whether any row exists is used, and NOLOCK reads without waiting
            // on locks.
            d = @"SELECT pd.ProductCode FROM purchasedetail pd (nolock) 
					JOIN Purchase p (nolock)  ON p.PurchaseCode = pd.PurchaseCode
					WHERE pd.ProductCode = @ProductCode AND p.HouseCode = @HouseCode
					AND pd.Quality > 0
					UNION all
					SELECT rd.ProductCode FROM redeploy r (nolock)
					JOIN RedeployDetail rd (nolock) ON rd.RedeployCode = r.RedeployCode
					WHERE r.ToWhere = @HouseCode AND rd.ProductCode = @ProductCode
					AND r.Status = 3 AND r.RedeployType = 0";
            SqlParameter[] parameter = new SqlParameter[]{
                    new SqlParameter("@HouseCode",SqlDbType.VarChar,20),
                    new SqlParameter("@ProductCode",SqlDbType.VarChar,20)
                };
            parameter[0].Value = houseCode;
            parameter[1].Value = productCode;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d, parameter);
            // The result is inverted: true only when both queries find nothing, false as soon as
            // one row exists.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 盘盈和盘亏的品展数量

        /// <summary>
        /// Counts distinct products on gain lines (TypeNo 1) of the listed vouchers, taking the row
        /// count of the DISTINCT query as the answer. The IDs go in as parameters built by
        /// BuildIdListParameters, which fills the same list that is passed to the query.
        /// </summary>
        public int GetCheckProfitCount(string stockErrorIdList)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            d = @"SELECT DISTINCT ProductCode FROM dbo.StockErrorDetail WHERE StockErrorID IN(" + BuildIdListParameters(stockErrorIdList, parameters) + ") AND TypeNo=1";
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d, parameters.ToArray());
            return ds.Tables[0].Rows.Count;
        }

        /// <summary>
        /// Same as GetCheckProfitCount, but for loss lines with TypeNo 0.
        /// </summary>
        public int GetCheckLossCount(string stockErrorIdList)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            d = @"SELECT DISTINCT ProductCode FROM dbo.StockErrorDetail WHERE StockErrorID IN(" + BuildIdListParameters(stockErrorIdList, parameters) + ") AND TypeNo=0";
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d, parameters.ToArray());
            return ds.Tables[0].Rows.Count;
        }

        private static string BuildIdListParameters(string idList, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string part in (idList ?? string.Empty).Split(','))
            {
                string id = part.Trim();
                if (id.Length == 0)
                {
                    continue;
                }
                // SQL-quoted entries are accepted too: one enclosing pair of quotes is removed and
                // doubled quotes are undone, so 'O''K' becomes O'K.
                if (id.Length >= 2 && id[0] == '\'' && id[id.Length - 1] == '\'')
                {
                    id = id.Substring(1, id.Length - 2).Replace("''", "'");
                }
                // Numbering counts accepted entries, not split positions, so skipped blanks leave
                // no gaps in the names.
                string name = "@StockErrorID" + names.Count;
                names.Add(name);
                SqlParameter parameter = new SqlParameter(name, SqlDbType.VarChar);
                parameter.Value = id;
                parameters.Add(parameter);
            }
            return string.Join(",", names);
        }
        #endregion
    }
}
