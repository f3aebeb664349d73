/*
 * Reads and writes the product lines of an order, together with its suit rows and the print,
 * report and refund data built around them. Most methods fetch a stored procedure's parameters
 * from SqlHelperParameterCache, fill them by position and run on a fresh connection from
 * connString. A few methods build inline SQL instead. ClearAndAdd is the only multi-step path:
 * inside one SqlTransaction it calls the private Delete, Add, UpdateForOrderByFormCode and AddSuit
 * overloads and then Notice.Modify, and it commits only if every step succeeds. Every method
 * overwrites the inherited sSqlString field before running.
 */
using System;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Transactions;
using Selnotec.ERP.DAL.Order.AfterSales;

namespace Selnotec.ERP.DAL.Order
{
    public class OrderDetail : DalBase
    {
         /// <summary>
         /// Inserts one order line, including points and product type, outside any transaction. The
         /// parameter list is discovered through connString, but the command runs on
         /// CurrentConnection.
         /// </summary>
         public void Add(long pFormCode,
                        string pProductCode,
                        string pProductName,
                        string pUnit,
                        int pOrderAmount,
                        decimal pSellPrice,
                        string pSize,
                        string pSuitCode,
                        int pSuitRowNo,
                        int points,
                        string productType)
        {
            sSqlString = "ProcOrderDetailInsert_AddPoints";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            // Indexes 0 to 10 must follow the procedure's declared parameter order, because the
            // cache returns the parameters in that order.
            Param[0].Value = pFormCode;
            Param[1].Value = pProductCode;
            Param[2].Value = pProductName;
            Param[3].Value = pUnit;
            Param[4].Value = pOrderAmount;
            Param[5].Value = pSellPrice;
            Param[6].Value = pSize;
            Param[7].Value = pSuitCode;
            Param[8].Value = pSuitRowNo;
            Param[9].Value = points;
            Param[10].Value = productType;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sSqlString, Param);
        }
   

        //删除
        public void Delete(
                         long pFormCode,
                         string pProductCode,
                         string pSuitCode,
                         int pSuitRowNo)
        {
            sSqlString = "ProcOrderDetailDelete";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            // The four values together identify the line. The same product under another suit code
            // or suit row is a separate line.
            Param[0].Value = pFormCode;
            Param[1].Value = pProductCode;
            Param[2].Value = pSuitCode;
            Param[3].Value = pSuitRowNo;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);
        }


        /// <summary>
        /// Removes every line of the order in its own call, which commits on its own. ClearAndAdd
        /// uses the private overload below so that this delete can be rolled back.
        /// </summary>
        public void Delete(long pFormCode)
        {
            sSqlString = "ProcOrderDetailDeleteAll";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        /// <summary>
        /// Uses the same procedure as the public overload but runs on the caller's transaction.
        /// Only ClearAndAdd calls it.
        /// </summary>
        private void Delete(long formCode, SqlTransaction tran)
        {
            sSqlString = "ProcOrderDetailDeleteAll";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = formCode;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sSqlString, Param);
        }


        /// <summary>
        /// The transactional insert used by ClearAndAdd. It calls a different procedure from the
        /// public Add and sends ten values with no product type.
        /// </summary>
        private void Add(long pFormCode, string pProductCode, string pProductName, string pUnit, int pOrderAmount,
            decimal pSellPrice, string pSize, string pSuitCode, int pSuitRowNo, SqlTransaction tran, int points)
        {
            sSqlString = "ProcOrderDetailInsert2";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;
            Param[1].Value = pProductCode;
            Param[2].Value = pProductName;
            Param[3].Value = pUnit;
            Param[4].Value = pOrderAmount;
            Param[5].Value = pSellPrice;
            Param[6].Value = pSize;
            Param[7].Value = pSuitCode;
            Param[8].Value = pSuitRowNo;
            Param[9].Value = points;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sSqlString, Param);
        }

        /// <summary>
        /// Inserts one suit row with its two prices inside the caller's transaction, so it is
        /// rolled back together with the order lines.
        /// </summary>
        private void AddSuit(long pFormCode, int pSuitRowNo, string pSuitCode,
           string pSuitName, decimal pVPrice, decimal pPrice, SqlTransaction tran)
        {
            sSqlString = "ProcOrderSuitInsert";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;
            Param[1].Value = pSuitRowNo;
            Param[2].Value = pSuitCode;
            Param[3].Value = pSuitName;
            Param[4].Value = pVPrice;
            Param[5].Value = pPrice;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sSqlString, Param);
        }

        private int UpdateForOrderByFormCode(long formCode, bool isInc, SqlTransaction tran)
        {
            sSqlString = "ProcOrderDetailUpdateForOrder";
            // Passing true makes the cache include the return-value parameter at index 0, which
            // shifts the procedure's own parameters to indexes 1 onward.
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString, true);
            Param[1].Value = formCode;
            Param[2].Value = string.Empty;
            Param[3].Value = isInc;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sSqlString, Param);
            // The procedure's RETURN value becomes the result. ClearAndAdd treats anything other
            // than 1 as failure.
            return Convert.ToInt32(Param[0].Value);
        }

        public bool ClearAndAdd(long formCode, DataTable dtDetail, DataTable dtSuit, int status)
        {
            // A non-positive form code, or a null or empty detail table, returns false before any
            // connection opens, so no lines are deleted.
            if (formCode <= 0)
                return false;
            if (dtDetail == null || dtDetail.Rows.Count <= 0)
                return false;

            // Disposing the connection at the end of the using block closes it on every path,
            // including the early return of false after a rollback.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    // Existing lines are removed first, so the table passed in replaces the
                    // order's lines rather than adding to them. If a later step fails, the
                    // rollback restores the old lines.
                    Delete(formCode, tran);
                    foreach (DataRow dr in dtDetail.Rows)
                    {
                        // A DBNull Points becomes 0, and string columns that are DBNull become
                        // empty strings. A DBNull in OrderAmount, SellPrice or SuitRowNo makes
                        // Convert throw, which takes the catch path and rolls everything back.
                        int points = dr["Points"] == DBNull.Value ? 0 : Convert.ToInt32(dr["Points"]);
                        Add(formCode, dr["ProductCode"].ToString()
                            , dr["ProductName"].ToString()
                            , dr["Unit"].ToString()
                            , Convert.ToInt32(dr["OrderAmount"])
                            , Convert.ToDecimal(dr["SellPrice"])
                            , dr["Size"].ToString()
                            , dr["SuitCode"].ToString()
                            , Convert.ToInt32(dr["SuitRowNo"]), tran, points);
                    }
                    // Only status 1 or 12 runs the extra update. For example, status 12 with a
                    // return value of 0 rolls everything back and returns false, while status 5
                    // skips the call.
                    if (status == 1 || status == 12)
                    {
                        int i = UpdateForOrderByFormCode( formCode, false, tran);
                        if (i != 1)
                        {
                            tran.Rollback();
                            return false;
                        }
                    }
                    // Suit rows are optional: a null or empty dtSuit simply skips this step.
                    if (dtSuit != null && dtSuit.Rows.Count > 0)
                    {
                        foreach (DataRow dr in dtSuit.Rows)
                        {
                            AddSuit(formCode, Convert.ToInt32(dr["SuitRowNo"]), dr["SuitCode"].ToString()
                                , dr["SuitName"].ToString(), Convert.ToDecimal(dr["VPrice"]), Convert.ToDecimal(dr["Price"]), tran);
                        }
                    }

                    //新增商品组件后，原订单所对应的通知单里的商品信息也应改变（BUG #19254）
                    Notice db = new Notice();
                    // Notice.Modify receives the same transaction and runs before the commit. An
                    // exception from it reaches the catch below and undoes the line changes.
                    db.Modify(formCode, tran);                  

                    // The commit comes only after every step, so the lines are never replaced
                    // without the suits and the notice update.
                    tran.Commit();
                }
                catch (Exception err)
                {
                    // Any failure rolls back and the exception goes on to the caller, so true is
                    // returned only after a successful commit.
                    tran.Rollback();
                    throw err;
                }
            }

            return true;
        }

        public SqlDataReader ListByFormCode(long pFormCode)
        {
            // The long form code is placed directly into the text. OrderPoints repeats Points,
            // with NULL read as 0.
            sSqlString= "Select *, isnull(Points, 0) OrderPoints from OrderDetail where FormCode=" + pFormCode;

            // Given a connection string, SqlHelper opens its own connection and ties it to the
            // reader. The caller must close or dispose the reader to release that connection.
            return SqlHelper.ExecuteReader(connString, CommandType.Text, sSqlString);
        }

        public DataSet ListDataTableByFormCode(long pFormCode)
        {
            sSqlString = "ProcOrderDetailSelectByFormCode";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        /// <summary>
        /// 打印订单押金部分
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet PrintTableByFormCode(long formCode)
        {
            sSqlString = "ProcOrderDetailPrintByFormCode";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            Param[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param); 
        }
        /// <summary>
        /// 打印换货
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet PrintExchangeTableByFormCode(long formCode)
        {
            sSqlString = "ProcAcceptDetailPrintByFormCode";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            Param[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param); 
        }

        //打印退货
        public DataSet PrintReturnTableByFormCode(long formCode)
        {
            sSqlString = "ProcAcceptDetailPrintReturnByFormCodeEx";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            Param[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        /// <summary>
        /// 获取应退现金
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public decimal GetReturnCash(string formCode)
        {
            // The parameter holds an AcceptCode, not an order code. isnull turns a NULL ReturnCash
            // into 0.00, and the row-count check below turns an unknown code into 0.
            sSqlString = "select isnull(ReturnCash,0.00) as ReturnCash from AcceptForm where AcceptCode=@AcceptCode";
            DataSet ds;
            SqlParameter[] param = new SqlParameter[] {
                                                        new SqlParameter("@AcceptCode",SqlDbType.NVarChar,50)
                                                      };
            param[0].Value = formCode;
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sSqlString, param);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return Convert.ToDecimal(ds.Tables[0].Rows[0]["ReturnCash"]);
            }
            else
                return 0;
        }


        public DataSet PrintHouseTableByFormCode(long formCode)
        {
            sSqlString = "ProcOrderDetailPrintHouseByFormCode";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            Param[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param); 
        }

       

        public DataSet ListSuitProduct(long pFormCode,
                        string pSuitCode,
                        int pSuitRowNo)
        {
            sSqlString = "ProcOrderDetailSelectSuitProduct";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;
            Param[1].Value = pSuitCode;
            Param[2].Value = pSuitRowNo;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param);
        }
       
        public DataSet ListEveryProducts(long pFormCode)
        {
            sSqlString = "[ProcOrderDetailSelectProduct]";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);
            Param[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        public void UpdateSellPrice(long pFormCode, string pProductCode
            , string pSuitCode, int pSuitRowNo, decimal newPrice)
        {
            sSqlString = "ProcOrderDetailUpdateSellPrice";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;
            Param[1].Value = pProductCode;
            Param[2].Value = pSuitCode;
            Param[3].Value = pSuitRowNo;
            Param[4].Value = newPrice;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        public bool UpdateCardNum(long pFormCode, int newNum)
        {
            sSqlString = "ProcOrderDetailModifyCardNum";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;
            Param[1].Value = newNum;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);

            // The result is read from the procedure's third parameter after execution, so the
            // procedure must set it as an output value that Convert.ToBoolean accepts.
            return Convert.ToBoolean(Param[2].Value);
        }

        public bool DelCard(long pFormCode)
        {
            sSqlString = "ProcOrderDetailDelCard";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = pFormCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sSqlString, Param);

            // The outcome is read from the second parameter after execution, in the same way as
            // UpdateCardNum.
            return Convert.ToBoolean(Param[1].Value);
        }

        public DataSet GetByProvince(string province, DateTime beginTime, DateTime endTime)
        {
            sSqlString = "ProcOrderDetailByProvince";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = province;
            Param[1].Value = beginTime;
            Param[2].Value = endTime;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        public DataSet GetByArea(string province, string city, string area, DateTime beginTime, DateTime endTime)
        {
            sSqlString = "ProcOrderDetailByArea";
            SqlParameter[] Param = SqlHelperParameterCache.GetSpParameterSet(connString, sSqlString);

            Param[0].Value = province;
            Param[1].Value = city;
            Param[2].Value = area;
            Param[3].Value = beginTime;
            Param[4].Value = endTime;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sSqlString, Param);
        }

        public DataSet GetByCondition(string condition)
        {
            // condition is appended right after the OrderForm alias vo, so it must be empty or a
            // complete where clause that may refer to vo. An empty string selects the lines of
            // every order. Result columns carry display headers as aliases.
            sSqlString = "select FormCode 订单号,ProductCode 商品编码,ProductName 品名,Size 尺寸,OrderAmount 数量,SellPrice 单价 "
            + "from OrderDetail(nolock) where FormCode in (select FormCode "
            + " from OrderForm as vo(nolock) " + condition + " )";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sSqlString);
        }

        public DataSet GetSumByCondition(string condition)
        {
            // Uses the same filter rule as GetByCondition but sums quantities per product code,
            // name and size. For example, two orders each holding 3 of one sized product give a
            // single row with 6.
            sSqlString = "select  ProductCode 商品编码,ProductName 品名,Size 尺寸,sum(OrderAmount) 数量 "
                + " from OrderDetail(nolock) where FormCode in (select FormCode "
                + " from OrderForm as vo(nolock) " + condition + " )"
                + " group by ProductCode,ProductName, Size";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sSqlString);
        }

        public DataSet GetSumAndUnitByCondition(string condition)
        {
            // Despite its name, condition is the form code value itself and is bound to @FormCode.
            // A null value is sent as an empty string.
            sSqlString = "select  ProductCode,ProductName,Size,Unit,sum(OrderAmount) Amount "
                + "from OrderDetail(nolock) where formcode=@FormCode"
                + " group by ProductCode,ProductName, Size, Unit";
            SqlParameter[] param = new SqlParameter[] {
                                                        new SqlParameter("@FormCode", (object)condition ?? string.Empty)
                                                      };

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sSqlString, param);
        }

        public int SumProductsByCondition(string condition)
        {
            // Here condition follows a left join of each order's user and level. It may therefore
            // use vo and the u columns Userid, IsAgency, IsblackList and UserTypeLevel, where a
            // user without a level has UserTypeLevel 0.
            sSqlString = "select sum(OrderAmount) from OrderDetail(nolock) where FormCode in (select FormCode "
            + " from OrderForm vo(nolock)\r\n"
                    + @"					LEFT JOIN 
					 (
						 SELECT u.Userid,u.IsAgency ,u.IsblackList,
						 CASE WHEN l.LevelID IS NULL 
						 THEN 0 ELSE l.LevelID END AS UserTypeLevel	                      
						from users u(nolock)
						 LEFT JOIN dbo.UserLevelInfo l(nolock) ON u.LevelID=l.LevelID                     
					 ) u
					ON vo.userid=u.userid
					" + condition + " )";

            object o = SqlHelper.ExecuteScalar(connString, CommandType.Text, sSqlString);

            // SUM over no rows gives NULL, which arrives as DBNull and is mapped to 0.
            return o != null && o != DBNull.Value ? Convert.ToInt32(o) : 0;
        }

        public DataSet GetDetailWithForOrder(long formCode)
        {
            // Inner joins to Clothes, matching ClothesCode to the line's ProductCode, and then to
            // Product leave out any line without both matches. Points1 reads a NULL Points as 0.
            sSqlString = "select d.*,c.ForOrder ForOrder,SalesFlag, ISNULL(d.Points,0) Points1 from OrderDetail d(nolock),Clothes c(nolock), Product p(nolock) where " +
                          "    c.ClothesCode=d.ProductCode and c.ProductCode=p.ProductCode and d.FormCode=" + formCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sSqlString);
        }

        //判断是否存在指定SKU的订单
        public bool ExistsProduct(string productCode)
        {
            // Counts lines in orders whose status is 0 to 4, -4, 10 or 12, matching product codes
            // by prefix. For example, AB12 also matches AB123. A null argument becomes an empty
            // string, which matches every product code.
            sSqlString = @"select count(*) from OrderForm f,OrderDetail d where f.Formcode=d.FormCode and 
                (status>=0 and status<5 or status=-4 or status=12 or status=10) and ProductCode like @ProductCode + '%'";
            SqlParameter[] param = new SqlParameter[] {
                                                        new SqlParameter("@ProductCode", (object)productCode ?? string.Empty)
                                                      };
            int count = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, sSqlString, param));
            return count > 0;
        }

        /// <summary>
        /// 获取待处置订单明细
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet GetDisuseOrderDetail(string formCode)
        {
            // Each line is joined to the storage row for its order's own warehouse and product, so
            // a line with no storage record there is left out. A null formCode is sent as DBNull,
            // and the comparison with NULL matches no rows.
            sSqlString = @"SELECT od.ProductCode,od.ProductName,od.[Size],od.Unit,od.OrderAmount Amount,s.QualityPos "
                            + " FROM OrderDetail od, orderform of1, storage s "
                            + "WHERE od.FormCode = of1.FormCode AND of1.HouseCode = s.HouseCode "
                            + "AND s.ProductCode = od.ProductCode and  od.FormCode = @FormCode";
            SqlParameter[] param = new SqlParameter[] {
                                                        new SqlParameter("@FormCode", (object)formCode ?? DBNull.Value)
                                                      };
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sSqlString, param);
        }
    }
}
