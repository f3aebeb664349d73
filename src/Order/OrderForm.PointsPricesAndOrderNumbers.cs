/*
 * Part of the order data-access class: finds orderable goods by product code or sales category,
 * and runs the point-payment and freight write-off procedures, which report an integer result
 * code. It also reads and sets the free-freight flag on an order's extension row, writes price
 * rows as one batch, and draws new order numbers from a procedure. Each method stores its
 * statement in the inherited sql field before running it, so that field holds whichever statement
 * ran last. Most methods run on CurrentConnection, but the goods lookup uses connString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.DAL.Order
{
    public partial class OrderForm : DalBase
    {
        public IList<GoodsForOrderDTO> GetGoodsByProductIdsOrSalesCategoryIds(IList<string> productIds,
                                                                              IList<string> salesCategoryIds)
        {
            // An empty list becomes the literal '0' so that the in (...) clause stays valid. For
            // example, with no product ids and category ids {5}, only products reached through
            // category 5 can match.
            string productCodeString = productIds.Count > 0 ? Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(productIds, true) : "'0'";
            string pcidString = salesCategoryIds.Count > 0 ? Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(salesCategoryIds, false) : "'0'";

            // A good qualifies if its code is listed directly or belongs to a category linked to
            // one of the given categories through w_CateSelect, and only while its main-warehouse
            // stock is above zero. The mapping tables are read with nolock.
            sql = string.Format(@"select * from View_GoodsForOrder where   ([productcode] in ({0}) or 
ProductCode in (select w_ProductsAndCategorys.productcode from w_ProductsAndCategorys(nolock) 
inner join w_CateSelect(nolock) on (w_ProductsAndCategorys.PCID=w_CateSelect.w_P_PCID) where w_CateSelect.PCID in({1})))
and AvilableStockInMainWarehouse>0", productCodeString, pcidString);

            return DataReaderToGoodsList(SqlHelper.ExecuteReader(connString, CommandType.Text, sql));
        }

        /// <summary>
        /// 支付积分
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <param name="oper">操作人</param>
        /// <param name="ip">ip</param>
        /// <returns> 
        /// -1: 订单已支付过
        /// -2：订单不可支付
        /// -3：出库配货单不存在
        /// -4：获取付款积分失败
        /// -5：会员不存在
        /// -6：更新会员等级失败
        /// -7：更新会员显示等级失败
        /// -8：添加积分记录失败
        /// -9：更新订单状态失败
        /// -10：添加订单操作日志失败
        /// </returns>
        public int PayPoints(long formCode, string oper, string ip)
        {
            sql = "ProcOrderFormPayPoints";
            // The procedure writes its outcome into @rs, one of the codes listed above, and the
            // method returns that code unchanged.
            SqlParameter pResult = new SqlParameter("@rs", SqlDbType.Int);
            pResult.Direction = ParameterDirection.InputOutput;
            SqlParameter[] parms = new SqlParameter[]{
                                            pResult,
                                            new SqlParameter("@formcode", formCode),
                                            new SqlParameter("@oper",oper),
                                            new SqlParameter("@ip",ip)
                                            };
            // Stored procedure parameters are bound by name, so the order of this array does not
            // affect which value reaches which parameter.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parms);
            return Convert.ToInt32(pResult.Value);
        }

        /// <summary>
        /// 运费积分抵消付款积分
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public int PayPointsWriteOffFreight(long formCode, string oper, string ip)
        {
            sql = "ProcOrderFormPayPointsWriteOffFreight";
            // This follows the same result-code pattern as PayPoints, against the freight
            // write-off procedure.
            SqlParameter pResult = new SqlParameter("@rs", SqlDbType.Int);
            pResult.Direction = ParameterDirection.InputOutput;
            SqlParameter[] parms = new SqlParameter[]{
                                            pResult,
                                            new SqlParameter("@formcode", formCode),
                                            new SqlParameter("@oper",oper),
                                            new SqlParameter("@ip",ip)
                                            };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parms);
            return Convert.ToInt32(pResult.Value);
        }

        /// <summary>
        /// 是否是预售订单，目前预售订购单的状态仍然是订购，实际上已经不能审核修改或取消。
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool IsPromotionOrder(long formCode)
        {
            sql = "ProcIsPromotionOrder";
            SqlParameter[] parms = new SqlParameter[]{
                                            new SqlParameter("@formcode", formCode)
                                            };
            // ExecuteScalar yields the first column of the first row. If the procedure returns no
            // row, rs is null and Convert.ToBoolean gives false, while a numeric 1 gives true.
            object rs = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.StoredProcedure, sql, parms);
            return Convert.ToBoolean(rs);
        }

        /// <summary>
        /// 更改扩展信息的isFreightFree
        /// <param name="isFreightFree" value="True">免邮</param>
        /// <param name="isFreightFree" value="False">不免邮</param>
        /// </summary>
        public void SetOrderExCsIsFreightFree(long orderId, bool isFreightFree)
        {
            sql = "ProcOrderExCSUpdateFreightFree";
            SqlParameter[] parms = new SqlParameter[]{
                                            new SqlParameter("@orderId", orderId),
                                            new SqlParameter("@isFreightFree", isFreightFree)
                                            };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parms);
        }

        /// <summary>
        /// 返回扩展信息的isFreightFree
        /// <return value="True">免邮</return>
        /// <return value="False">不免邮</return>
        /// </summary>
        public bool GetOrderExCsIsFreightFree(long orderId)
        {
            // The extension row is looked up by order number. With no matching row the scalar is
            // null and the method returns false.
            sql = string.Format(@"SELECT isFreightFree FROM orderEx_CS WHERE Formcode='{0}'", orderId);
            object rs = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, sql);
            return Convert.ToBoolean(rs);
        }

        /// <summary>
        /// 保存价格信息
        /// </summary>
        /// <param name="orderId">订单号</param>
        /// <param name="details">价格列表</param>
        public void SavePrice(long orderId, List<OrderPriceDetail> details)
        {
            StringBuilder detailBuilder = new StringBuilder();
            foreach (OrderPriceDetail detail in details)
            {
                // Each detail adds one formatted statement, with the price type cast to its
                // integer value, so all prices reach the server in a single batch. Two details
                // mean two statements in one round trip.
                detailBuilder.AppendFormat(SavePriceSql, orderId, (int)detail.PriceType, detail.Sum);
            }
            // An empty details list yields an empty batch string, which is not sent to the
            // server.
            if (detailBuilder.Length > 0)
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, detailBuilder.ToString());
        }

        /// <summary>
        /// Text columns ({1}, {2}, {3}, {7}, {8}) are wrapped in quotes, while numeric columns are
        /// placed bare.
        /// </summary>
        private static readonly  string insertDetailSQL = "INSERT INTO OrderDetail(FormCode,ProductCode,ProductName,Unit,OrderAmount,SellPrice,Discount,Size,SuitCode,SuitRowNo,Points,PresentPoint) VALUES({0},'{1}','{2}','{3}',{4},{5},{6},'{7}','{8}',{9},{10},{11})";

        public void GenerateOrderId(OrderInfo orderInfo)
        {
            // The source defaults to 1 and becomes 3 only when a previous order id exists, has at
            // least two digits and starts with 3. For example, 312345 gives 3, while 212345 or the
            // single digit 3 give 1.
            int orderSource = 1;
            if (orderInfo.PrevOrderID > 0)
            {
                string orderId = orderInfo.PrevOrderID.ToString();
                if (orderId.Length>1)
                    if (orderId.Substring(0,1)=="3")
                        orderSource=3;
            }
            // The new number is written straight into the passed order.
            orderInfo.Id = GenerateOrderId(orderSource);
        }

        
        public long GenerateOrderId(int orderSource)
        {
            sql = "ProcOrderFormGetNo";
            // @LatestNo is InputOutput and is given no value here; the procedure returns the
            // allocated number through it.
            SqlParameter ResultCode = new SqlParameter("@LatestNo", SqlDbType.BigInt);
            ResultCode.Direction = ParameterDirection.InputOutput;
            SqlParameter[] parms = new SqlParameter[]{
                                            new SqlParameter("@OrderSource", orderSource),
                                            new SqlParameter("@len", 5),
                                            ResultCode};
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parms);
            return Convert.ToInt64(ResultCode.Value);
        }
    }
}
