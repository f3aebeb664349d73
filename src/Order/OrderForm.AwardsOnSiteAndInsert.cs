/*
 * Data-access methods for orders and their related records (awards, on-site payments, notices,
 * points, VIP rows, batch picks), each building SQL text or naming a stored procedure, binding
 * parameters and running it through SqlHelper. Most calls either open a connection from connString
 * or run on the CurrentConnection member, and every method first writes the shared _sql field, so
 * two calls running at once on one instance would overwrite each other's statement text.
 * EditAwards runs award cancels and then exchanges inside one SqlTransaction and stops at the
 * first status other than 1. Insert writes the order header through a procedure, then its details,
 * promotions, suits, freight flag, points deduction and VIP row in that order, and throws as soon
 * as any step reports a status other than 1.
 */
using System;
using System.Text;
using System.Transactions;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;

using Microsoft.ApplicationBlocks.Data;
using Selnotec.Util;
using Selnotec.Services;
using Selnotec.Domain.Repository;
using Selnotec.Domain;
using Selnotec.Common;
using Selnotec.ERP.Model.Order;
using Selnotec.ERP.Common;
using Selnotec.ERP.Common.Security;
namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// OrderForm
    /// </summary>
    public partial class OrderForm : DalBase
    {
        #region 修改订单

        #region 获取原始订单
        /// <summary>
        /// 获取原始订单
        /// </summary>
        /// <param name="orderID">订单号</param>
        /// <returns>原始订单</returns>
        public long GetOrigOrder(long orderID)
        {
            // The id is a long, so concatenating it always yields plain digits.
            _sql = "select OrigOrder from OrderForm where FormCode=" + orderID;
            object oriOrderObj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);
            // ExecuteScalar gives null when no order row matches and DBNull when OrigOrder is
            // NULL, and both map to 0. A 0 result therefore means either "no such order" or "no
            // original order". The unboxing cast needs the column to come back as a bigint; any
            // other numeric type throws InvalidCastException.
            return oriOrderObj != null && oriOrderObj != DBNull.Value ? (long)oriOrderObj : 0;
        }
        #endregion

        #region 根据订单号获取子单
        /// <summary>
        /// 根据父订单号订单号获取子单
        /// </summary>
        /// <param name="orderID">订单号</param>
        /// <returns>具体子单</returns>
        public long[] GetChildOrder(long orderID)
        {
            // This is the reverse lookup of GetOrigOrder: it returns every order whose OrigOrder
            // points at the given code.
            _sql = "select FormCode from OrderForm where OrigOrder=" + orderID;
            List<long> list = new List<long>();
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, _sql))
            {
                while (dr.Read())
                {
                    // Unboxing needs a non-null bigint FormCode. When nothing matches, the loop
                    // never runs and an empty array is returned.
                    list.Add((long)dr[0]);
                }
            }
            return list.ToArray();
        }
        #endregion

        #region 判断是否存在入库单
        /// <summary>
        /// 判断是否存在入库单
        /// </summary>
        /// <param name="returnsCode">入库单号</param>
        /// <returns>存在与否</returns>
        public bool ExistsReturnsCode(string returnsCode)
        {
            // The subquery picks the return's code only when its ReturnsForm row has status 1. If
            // no such row exists, the comparison is with NULL and the count is 0. If several rows
            // match, SQL Server raises an error because the subquery is used as a scalar.
            _sql = "select count(*) from OrderForm where ReturnsCode=(select   ReturnsCode from ReturnsForm where ReturnsCode=@ReturnsCode and status = 1)";
            // A null code is sent as an empty string, because a SqlParameter whose Value is null
            // is left out of the command and the statement would then fail.
            SqlParameter[] pars = { new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty) };
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql, pars)) > 0;
        }
        #endregion

        #region 售后处理中组换货订单 组换货通知单化对象
        /// <summary>
        /// Works like ExistsReturnsCode but finds the return by its NoticeCode, and it runs on
        /// CurrentConnection rather than a fresh connection from connString.
        /// </summary>
        public bool ExistsChangeOrder(string noticeCode)
        {
            _sql = "select count(*) from OrderForm where ReturnsCode=(select   ReturnsCode from ReturnsForm where NoticeCode=@NoticeCode and status = 1)";
            SqlParameter[] pars = { new SqlParameter("@NoticeCode", noticeCode ?? string.Empty) };
            return Convert.ToInt32(SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, _sql, pars)) > 0;
        }
        #endregion

        #region 确认人更新确认人信息的方法和存储过程

        /// <summary>
        /// Calls the confirm-info procedure. Positions follow the procedure's declared parameter
        /// order: 0 is the form code, 1 is the staff text, and 2 is an output flag.
        /// </summary>
        public bool SetConfirmInfo(long lFormCode, string strStaffNameAndNo)
        {
            _sql = "ProcOrderFormConfirmInfoUpdate";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = lFormCode;
            pars[1].Value = strStaffNameAndNo;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, _sql, pars);
            // The output flag is read after execution. If the procedure leaves it NULL,
            // Convert.ToBoolean on DBNull throws InvalidCastException.
            return Convert.ToBoolean(pars[2].Value);

        }

        #endregion

        #region 修订点购换领奖品查询
        /// <summary>
        /// Returns the procedure's result sets unchanged; the form code is its first declared
        /// parameter.
        /// </summary>
        public DataSet GetAwards(long formCode)
        {
            _sql = "ProcOrderDetailGetAwards";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, _sql, pars);
        }
        #endregion

        #region editAwards
        /// <summary>
        /// 修改订单商品的时候处理点购领奖品的取消和调整
        /// </summary>
        public void EditAwards(long formCode, int userID, Hashtable needCancel, Hashtable needChange, string oper, string ip)
        {
            // Returns before opening any connection when there is nothing to cancel or change.
            // Both tables must be non-null, because Count on null throws.
            if (needCancel.Count <= 0 && needChange.Count <= 0)
                return;
            using (SqlConnection _conn = new SqlConnection(connString))
            {
                _conn.Open();
                string transactionName = "EditAwardTran";
                // The transaction's name is passed again to every Rollback, so the whole
                // transaction is rolled back and not a savepoint.
                SqlTransaction _tran = _conn.BeginTransaction(transactionName);
                try
                {
                    if (needCancel.Count > 0)
                    {
                        // needCancel maps award record ids to amounts, and both are converted with
                        // Convert.ToInt32. Hashtable iteration order is unspecified, so entries
                        // may run in any order.
                        foreach (DictionaryEntry de in needCancel)
                        {
                            int flag = CancelAwardByEdit(Convert.ToInt32(de.Key), Convert.ToInt32(de.Value), oper, ip, _tran);
                            // A status other than 1 rolls back every cancel done so far and leaves
                            // the method normally, without an exception. Nothing is committed and
                            // no change entry is processed.
                            if (flag != 1)
                            {
                                _tran.Rollback(transactionName);
                                return;
                            }
                        }
                    }
                    // Exchanges start only after all cancels succeeded, and they run inside the
                    // same transaction.
                    if (needChange.Count > 0)
                    {
                        foreach (DictionaryEntry de in needChange)
                        {
                            // needChange maps product codes (keys) to amounts (values). Each
                            // exchange is charged to userID.
                            int flag = ExchangeAward(userID, de.Key.ToString(), Convert.ToInt32(de.Value), oper, ip, _tran);
                            if (flag != 1)
                            {
                                _tran.Rollback(transactionName);
                                return;
                            }
                            // After a successful exchange, the award for the same product code is
                            // attached to formCode. A failure here also undoes the exchange just
                            // made.
                            int flag1 = AwardFollowOrder(de.Key.ToString(), formCode, _tran);
                            if (flag1 != 1)
                            {
                                _tran.Rollback(transactionName);
                                return;
                            }
                        }

                    }
                    // Commits only when every cancel, exchange and attach returned 1.
                    _tran.Commit();
                }
                catch (Exception ex)
                {
                    // Any exception from a step rolls the whole transaction back before it is
                    // rethrown to the caller.
                    _tran.Rollback(transactionName);
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Parameters are discovered through connString, but the procedure runs on tran, so it
        /// joins the EditAwards transaction. Slots 0–3 are id, amount, operator and IP; slot 4 is
        /// the status output, and 1 means success.
        /// </summary>
        private int CancelAwardByEdit(int autoID, int amount, string oper, string ip, SqlTransaction tran)
        {
            _sql = "ProcChangedAwardCancelByEdit";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = autoID;
            pars[1].Value = amount;
            pars[2].Value = oper;
            pars[3].Value = ip;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, _sql, pars);
            return Convert.ToInt32(pars[4].Value);
        }

        /// <summary>
        /// Points exchange of one product for the user, inside the caller's transaction. Slots 0–4
        /// are inputs and slot 5 is the status output.
        /// </summary>
        private int ExchangeAward(int userID, string productCode, int amount, string oper, string ip, SqlTransaction tran)
        {
            _sql = "ProcPointsExchangeAward";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = userID;
            pars[1].Value = productCode;
            pars[2].Value = amount;
            pars[3].Value = oper;
            pars[4].Value = ip;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, _sql, pars);
            return Convert.ToInt32(pars[5].Value);
        }

        /// <summary>
        /// Links the award for productCode to formCode, with slot 2 always set to true. Slot 3 is
        /// the status output that EditAwards expects to be 1.
        /// </summary>
        private int AwardFollowOrder(string productCode, long formCode, SqlTransaction tran)
        {
            _sql = "ProcChangedAwardUpdateFormCode";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = productCode;
            pars[1].Value = formCode;
            pars[2].Value = true;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, _sql, pars);
            return Convert.ToInt32(pars[3].Value);
        }
        #endregion
        #region 检查付款 因为添加了货到付款，所以需要检查审核后的付款金额
        /// <summary>
        /// Runs the paid-amount check for the order on CurrentConnection. The result is not read.
        /// </summary>
        public void CheckPaidPrice(long orderId)
        {
            _sql = "ProcOrderFormCheckPaidPrice";
            SqlParameter[] parameters =
            {
                new SqlParameter("@formcode", orderId)
            };
            SqlHelper.ExecuteNonQuery(CurrentConnection, System.Data.CommandType.StoredProcedure, _sql, parameters);
        }
        #endregion

        #region [CK01] 现场－白条表－下单
        /// <summary>
        /// Convert.ToDecimal turns a null scalar (no row) into 0, but it throws if the procedure
        /// returns a NULL value.
        /// </summary>
        public decimal GetOnSiteBalance(long formCode)
        {
            _sql = "ProcGetOnSiteBalance";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = formCode;
            decimal price = Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, _sql, pars));
            return price;
        }
        #endregion

        #region [CK01] 现场-换货补差价-财务实收-取订单的补差价格
        /// <summary>
        /// Same null handling as GetOnSiteBalance, for the exchange price-difference procedure.
        /// </summary>
        public decimal GetOnSiteExchange(long formCode)
        {
            _sql = "ProcGetOnSiteExchange";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = formCode;
            decimal price = Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, _sql, pars));
            return price;
        }
        #endregion

        #region [CK01] 现场-获取退已支付金额
        public decimal GetOnSiteReturnCash(long formCode)
        {
            // abs makes the amount non-negative. If several accept forms share the NewFormCode,
            // only the first row's value is used.
            _sql = "SELECT abs(ReturnCash) FROM acceptform WHERE NewFormCode=@FormCode ";
            SqlParameter[] pars = new SqlParameter[] { new SqlParameter("@FormCode", SqlDbType.BigInt) };
            pars[0].Value = formCode;
            // No matching row gives null, which converts to 0.
            decimal price = Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql, pars));
            return price;
        }
        #endregion

        #region [CK01]现场-查询返回DataSet
        /// <summary>
        /// pCondition为查询条件
        /// pageSize为需要取的数据记录数。为0表示取所有数据。
        /// </summary>
        /// <param name="pCondition"></param>
        /// <param name="pageSize">为需要取的数据记录数</param>
        public DataSet GetOneSitePayment(string pCondition, int pageSize)
        {
            // When pageSize is 0, no TOP clause is added and all rows come back. For example,
            // pageSize 20 gives "SELECT  top 20 T1.StationID,...".
            string PagesIZE = string.Empty;
            if (pageSize != 0)
            {
                PagesIZE = " top " + pageSize;//需要取的数据记录数
            }
            // pCondition is placed right after the join and followed by " and T1.IsCancel=0", so
            // it must start a WHERE clause. For example, " where T1.StationID=5" becomes "where
            // T1.StationID=5 and T1.IsCancel=0 group by ...". The left join keeps payments that
            // have no order row, with NULL order columns. ReceivingStatus codes R, X and E map to
            // labels, and any other code yields NULL.
            _sql = @"SELECT " + PagesIZE + @" T1.StationID,T1.Formcode,sum(T1.paymentSum) TotalPrice ,CompanyName,PostTime,DeliverTime,Addressee
                ,case ReceivingStatus when 'R'then '已入库' when 'X' then '应入库' when 'E' then '异常'end as StatusName
                                        from onsitepayment T1
                                        left join View_OrderForm T2 on T1.FormCode=T2.Formcode
                                        " + pCondition + " and T1.IsCancel=0 group by T1.StationID,T1.Formcode,CompanyName,PostTime,DeliverTime,Addressee,ReceivingStatus";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, _sql);
        }
        #endregion

        #region [CK01]现场-查询返回DataTable
        /// <summary>
        /// condition为查询条件。
        /// </summary>
        public DataTable GetOneSitePayment(string condition)
        {
            // Uses an inner join, so payments without a matching order row are dropped. condition
            // must again begin with a WHERE clause, and only the first result table is returned.
            _sql = @"select T1.StationID,T1.Formcode,sum(T1.paymentSum) TotalPrice ,CompanyName,PostTime,DeliverTime,Addressee
                ,case ReceivingStatus when 'R'then '已入库' when 'X' then '应入库' when 'E' then '异常'end as StatusName
                 from onsitepayment T1 
                 inner join View_OrderForm T2 on T1.FormCode=T2.Formcode " + condition + " and T1.IsCancel=0  group by T1.StationID,T1.Formcode,CompanyName,PostTime,DeliverTime,Addressee,ReceivingStatus";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, _sql).Tables[0];
        }
        #endregion

        #region 获取信用卡的ID号码
        /// <summary>
        /// 获取信用卡的ID号码
        /// </summary>
        /// <param name="formCode">订单编号</param>
        /// <param name="paymentTypeID">支付方式</param>
        /// <returns>信用卡的Id号码</returns>
        public string GetIDCardFromCreditCard(long formCode, string paymentTypeID)
        {
            _sql = "ProcPhoneBankGetIDCard";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = formCode;
            pars[1].Value = paymentTypeID;
            object idObj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, _sql, pars);
            // A null scalar gives an empty string, and DBNull.ToString() also gives an empty
            // string, so a missing row and a NULL value look the same.
            return idObj == null ? string.Empty : idObj.ToString();
        }
        #endregion

        #region 检查自动补货订单的标示
        /// <summary>
        /// 检查自动补货订单的标示
        /// </summary>
        /// <param name="index">当前订单的流程是否应该打上已检查的标示 0表示为打上检查的标示 1表示为打上检查的标示</param>
        /// <param name="formcode">订单的编号</param>
        public void CheckAutoRedeploy(int index, long formcode)
        {
            // index is the procedure's first parameter and formcode its second. The procedure
            // decides what each index value marks.
            _sql = "ProcStockRedeployAutoFormCode";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = index;
            pars[1].Value = formcode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, _sql, pars);
        }
        #endregion

        #region 通过批拣单号获取订单编号
        /// <summary>
        /// 通过批拣单号获取订单编号
        /// </summary>
        /// <param name="batchPickCode">批拣单号</param>
        /// <returns>返回订单编号</returns>
        public long[] GetFormCodesByBatchPickCode(string batchPickCode)
        {
            _sql = "ProcBatchPickGetFormCodeByBatchPickCode";
            SqlParameter[] pars =
                {
                    new SqlParameter("@batchPickCode", batchPickCode)
                };
            ArrayList list = new ArrayList();
            // Runs on CurrentConnection and reads the FormCode column by name from each row.
            using (SqlDataReader dr = SqlHelper.ExecuteReader(CurrentConnection, CommandType.StoredProcedure, _sql, pars))
            {
                while (dr.Read())
                {
                    list.Add(dr["FormCode"]);
                }
            }
            // ToArray(typeof(long)) requires every element to be a boxed long. A NULL or int
            // FormCode throws InvalidCastException.
            return (long[])(list.ToArray(typeof(long)));
        }
        #endregion

        #region 判断是否可以电话银行付款
        /// <summary>
        /// 判断是否可以电话银行付款
        /// *在信用卡表记录的记录是为处理的
        ///  可以电话银行付款
        /// </summary>
        /// <param name="formCode">订单编号</param>
        /// <returns>真或者假</returns>
        public bool IsCanPhonePayment(string formCode)
        {
            // Counts the order's credit-card rows whose status is 0.
            _sql = "SELECT COUNT(0) FROM dbo.CreditCard(nolock) WHERE status=0 AND formcode=@FormCode";
            SqlParameter[] pars = { new SqlParameter("@FormCode", formCode ?? string.Empty) };
            int? n = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql, pars) as int?;
            // Returns true only when the count is exactly 0. One or more rows, or a scalar that
            // isn't an int, gives false.
            return n.GetValueOrDefault() == 0 && n.HasValue;
        }
        #endregion

        #region 送货通知单 [2009-09-25]

        /// <summary>
        /// 根据订单报Id查询相应的送货通知单Id
        /// </summary>
        /// <param name="formId"></param>
        public DataTable GetNoticeIdByFormId(long formId)
        {
            // Returns notice codes for the order, skipping notices in status 40 or 41. The table
            // is empty when none match.
            _sql = string.Format(@"select NoticeCode from notice where FormCode = {0} and Status <> 40  and Status <> 41", formId);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, _sql).Tables[0];

        }

        /// <summary>
        /// 根据送货通知单号查询与其匹配的订单号id
        /// </summary>
        /// <param name="noticeId"></param>
        public long GetFormIdByNoticeId(string noticeId)
        {
            _sql = @"SELECT FORMCODE FROM NOTICE WHERE NOTICECODE = @NoticeCode";
            SqlParameter[] pars = { new SqlParameter("@NoticeCode", noticeId ?? string.Empty) };
            object idObj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql, pars);
            // No notice gives 0. A NULL FormCode throws, because Convert.ToInt64 rejects DBNull.
            return idObj == null ? 0 : Convert.ToInt64(idObj);
        }
        #endregion


        #region 积分使用
        /// <summary>
        /// 获取用户可以兑换的点购积分[2010-05-10]
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <returns>用户可以兑换的点购积分</returns>
        public int GetUserPoints(long formCode)
        {
            // isnull turns a NULL balance into 0. When the order or its bank row is missing, the
            // scalar is null and 0 is returned too.
            _sql = string.Format(@"SELECT isnull(Points,0) Points FROM bank WHERE UserID = (SELECT UserID FROM orderForm WHERE formCode = {0})", formCode);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);

            return obj == null ? 0 : Convert.ToInt32(obj);
        }

        public int GetUserPointsFromBank(int userId)
        {
            // Same lookup keyed directly by user id, and missing rows also give 0.
            _sql = string.Format(@"SELECT isnull(Points,0) Points FROM bank WHERE UserID = {0}", userId);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);

            return obj == null ? 0 : Convert.ToInt32(obj);
        }


        /// <summary>
        /// 获取订单中存在的积分
        /// </summary>
        /// <param name="orderId"></param>
        public int GetOrderPoints(long orderId)
        {
            // The points stored on the order itself, with the same 0 for a missing row or NULL
            // value.
            _sql = string.Format(@"SELECT isnull(Points,0) Points FROM OrderForm WHERE FormCode = {0}", orderId);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);

            return obj == null ? 0 : Convert.ToInt32(obj);
        }
        #endregion

        #region  打印订单异常
        /// <summary>
        ///  查询本地化打印时的异常订单
        /// </summary>
        public DataSet GetPrintOrderException(string sql)
        {
            // Runs the caller's SQL text exactly as given.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }
        #endregion

        #region  客服申请订单处理
        public void UpdateStatusToCSDeal(Int64 pFormCode)
        {
            // Sets status -2 for the order whatever its current status; no status guard is
            // applied.
            _sql = "update OrderForm set Status=-2 where FormCode=@FormCode";
            SqlParameter[] pars = new SqlParameter[] { 
                new SqlParameter("@FormCode", SqlDbType.BigInt,8)};
            pars[0].Value = pFormCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, _sql, pars);
        }
        #endregion

        #region [CK01]销售单未处理状态判断
        /// <summary>
        /// true:表示存在 false:表示不存在
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="houseCode"></param>
        public bool GetOrderExistsByProductAndStatus(string productCode, string houseCode)
        {
            // Counts detail lines of the product in orders with status 2 or 3 in the given
            // warehouse.
            _sql = "SELECT COUNT(0) from OrderForm o(nolock) inner join OrderDetail od(nolock) on o.formcode=od.formcode where(o.status=2" +
                      " or o.status=3) and od.productCode=@ProductCode and o.housecode=@HouseCode";
            // productCode is trimmed, so a null productCode throws NullReferenceException. A null
            // houseCode is sent as an empty string.
            SqlParameter[] pars = {
                new SqlParameter("@ProductCode", productCode.Trim()),
                new SqlParameter("@HouseCode", houseCode ?? string.Empty)};
            int? count = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql, pars) as int?;
            // Returns true when the count is non-zero, and also when the scalar isn't an int. An
            // unreadable result is therefore treated as "exists".
            return count.GetValueOrDefault() != 0 || !count.HasValue;
        }
        #endregion

        #region 修改拒收时判断状态
        public int GetOrderStausById(string formCode)
        {

            _sql = @"select status from orderform where formcode = @FormCode";
            SqlParameter[] pars = { new SqlParameter("@FormCode", formCode ?? string.Empty) };
            // A missing order gives a null scalar, which converts to 0. A NULL status throws.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, _sql, pars));
        }
        #endregion

        #region 添加异常订单

        /// <summary>
        /// 添加异常订单
        /// 然后再删除Orderform表中的纪录
        /// </summary>
        /// <param name="formCode">订单号</param>
        /// <param name="status">状态</param>
        /// <param name="disuseFlow">作废工作流</param>
        /// <param name="userName">用户名</param>
        public void AddDisuseOrder(long formCode, int status, int disuseFlow, string userName)
        {
            // Slots follow the procedure order: form code, status, disuse flow, user name. Any
            // effect on the OrderForm row happens inside the procedure.
            _sql = "ProcAddDisuseOrder";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, _sql);
            pars[0].Value = formCode;
            pars[1].Value = status;
            pars[2].Value = disuseFlow;
            pars[3].Value = userName;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, _sql, pars);
        }

        #endregion

        #region 是否存在订单
        /// <summary>
        /// 是否存在订单
        /// </summary>
        /// <param name="orderId">订单编号</param>
        /// <returns>存在与否</returns>
        public bool IsExistFormCode(long orderId)
        {
            _sql = string.Format("SELECT COUNT(1) FROM OrderForm WHERE FormCode = {0}", orderId);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);
            // COUNT(1) always returns an int, so the unboxing cast holds.
            return (int)obj == 0 ? false : true;
        }
        #endregion

        #region 获取订单抵消的金额

        /// <summary>
        /// 获取订单抵消的金额
        /// </summary>	
        public decimal GetAmt_Red(long mFormCode)
        {
            // The WHERE on ol.OrderCode drops detail rows without a log header, so only this
            // order's details with PaymentTypeId 23 are summed. ISNULL gives 0 when none exist,
            // which keeps the decimal unboxing valid.
            _sql = string.Format(" SELECT ISNULL(SUM(Amt_Red),0) FROM OrderPay_Log ol(NOLOCK) RIGHT JOIN OrderPay_Log_Detail old(NOLOCK) ON ol.Id = old.PayLogId WHERE ol.OrderCode = {0} AND old.PaymentTypeId = 23", mFormCode);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);
            return (decimal)obj;
        }
        #endregion

        #region cib专卖店销售查询

        public DataSet CibShopOrdersByCondition(string pCondition, out int records, out decimal allPrice, out decimal paidPricesum, out decimal premiumPartpricesum, out decimal paymentsum, bool isSimpleSearch)
        {
            _sql = "ProcCibShopOrderFormByCondition_E";
            // Simple searches use connString; all other searches use readOnlyConnString. Parameter
            // discovery and execution both use the chosen string.
            string conn = isSimpleSearch ? connString : readOnlyConnString;
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(conn, _sql);
            pars[0].Value = pCondition;

            DataSet ds = SqlHelper.ExecuteDataset(conn, CommandType.StoredProcedure, _sql, pars);
            // Output slots 1–5 hold the record count and four sums, read after the dataset is
            // filled. Each DBNull becomes 0.
            records = pars[1].Value == DBNull.Value ? 0 : Convert.ToInt32(pars[1].Value);
            allPrice = pars[2].Value == DBNull.Value ? 0 : Convert.ToDecimal(pars[2].Value);
            paidPricesum = pars[3].Value == DBNull.Value ? 0 : Convert.ToDecimal(pars[3].Value);
            premiumPartpricesum = pars[4].Value == DBNull.Value ? 0 : Convert.ToDecimal(pars[4].Value);
            paymentsum = pars[5].Value == DBNull.Value ? 0 : Convert.ToDecimal(pars[5].Value);

            return ds;
        }
        #endregion

        #region 订单列表更新为订单处理
        /// <summary>
        /// 订单列表更新为订单处理
        /// </summary>
        /// <param name="orderId">订单Id</param>
        /// <param name="isReleaseForOrder">是否锁定为订单 true:不需要锁定前期进行了锁定 false:需要锁定</param>
        public bool UpdateForOrderByOrderId(long orderId, bool isReleaseForOrder)
        {
            _sql = "ProcOrderDetailUpdateForOrder";
            // The return-value parameter has no name and is listed first. It captures the
            // procedure's RETURN code, where 1 means success.
            SqlParameter rt = new SqlParameter(); rt.Direction = ParameterDirection.ReturnValue;
            SqlParameter[] parameters = new SqlParameter[]{
                rt,
                new SqlParameter("@FormCode",orderId),
                new SqlParameter("@HouseCode",string.Empty),
                new SqlParameter("@oper",isReleaseForOrder)
            };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sql, parameters);
            int result = Convert.ToInt32(rt.Value);
            return result == 1 ? true : false;
        }
        #endregion

        #region 订单修改锁定商品
        public bool OccupyForOrderWhenModify(long orderId)
        {
            _sql = "ProcOrderFormModifyUpdateForOrder";
            SqlParameter rt = new SqlParameter(); rt.Direction = ParameterDirection.ReturnValue;
            // Same return-code pattern as UpdateForOrderByOrderId, with only the form code as
            // input.
            SqlParameter[] parameters = new SqlParameter[]{
                rt,
                new SqlParameter("@FormCode",orderId)
            };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sql, parameters);
            int result = Convert.ToInt32(rt.Value);
            return result == 1 ? true : false;
        }
        #endregion

        #region 审核成功后 修改大促销订单信息
        /// <summary>
        /// 审核成功后 修改大促销订单信息
        /// </summary>
        /// <param name="orderId">订单Id</param>
        /// <param name="oper">操作人</param>
        /// <param name="ip">IP</param>
        public int CampaignOrderAuditing(long orderId, string oper, string ip)
        {
            _sql = "ProcCampaignOrderAuditing";
            SqlParameter rs = new SqlParameter("@Rs", SqlDbType.Int, 4);
            // @Rs is an output parameter and is read after execution.
            rs.Direction = ParameterDirection.Output;
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@OrderId",SqlDbType.BigInt),
                new SqlParameter("@Oper",SqlDbType.NVarChar,50),
                new SqlParameter("@Ip",SqlDbType.NVarChar,50),
                rs
            };
            parameters[0].Value = orderId;
            parameters[1].Value = oper;
            parameters[2].Value = ip;
            int result = 0;
            // The procedure runs on CurrentConnection while a unit of work from the
            // "adoNetUnitOfWorkFactory" is open.
            using (IUnitOfWork u = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sql, parameters);
                // Unboxing throws if the procedure leaves @Rs NULL.
                result = (int)rs.Value;
                // Complete is called only when the procedure reports 1. Otherwise the unit is
                // disposed without Complete, and the status is still returned.
                if (result == 1)
                {
                    u.Complete();
                }
            }
            return result;
        }
        #endregion

        #region 取消点购领奖信息
        public void CancelExchangeAwardByOrderId(long orderId)
        {
            _sql = "ProcPointsExchangeCancelByOrder";
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@orderid",orderId)
            };
            // Cancels the award exchanges for the order on CurrentConnection. No status is read.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sql, parameters);
        }
        #endregion

        #region 全额退款终结现场退换货完成状态调整
        /// <summary>
        /// 全额退款终结现场退换货完成状态调整
        /// </summary>
        /// <param name="orderId"></param>
        public bool OnSiteExchangEnd(string orderId)
        {
            // Counts accept forms linked through NewFormCode that have acceptType 2, ReturnType 2
            // and a status in 70, 80, 90 or -1.
            _sql = @"SELECT count(1) FROM AcceptForm T1 WHERE acceptType=2 AND T1.ReturnType=2 AND STATUS IN(70,80,90,-1) and t1.NewFormCode=@NewFormCode";
            SqlParameter[] pars = { new SqlParameter("@NewFormCode", orderId ?? string.Empty) };
            int? res = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql, pars) as int?;
            // True only when at least one such form exists. A null scalar gives false.
            return (res.GetValueOrDefault() > 0 && res.HasValue);
        }
        #endregion

        #region bug 85797 订单确认反馈物流状态标识 [2010-06-10]
        /// <summary>
        /// 更新订单状态为订单处理(使用事物保持操作在unitwork之中)
        /// </summary>
        /// <param name="formCode">订单编号</param>
        /// <param name="oper">操作者</param>
        /// <param name="ip">IP地址</param>
        public bool UpdateStatusToPrintByUnitwork(long formCode, string oper, string ip)
        {
            _sql = "ProcOrderFormUpdateStatusPrintByUnitwork";
            SqlParameter rs = new SqlParameter("@rs", SqlDbType.Int);
            // @rs is an output parameter at slot 3 and is read after execution.
            rs.Direction = ParameterDirection.Output;
            SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@FormCode",SqlDbType.BigInt),
                new SqlParameter("@oper",SqlDbType.NVarChar,50),
                new SqlParameter("@ip",SqlDbType.VarChar,20),
                rs
            };
            parameters[0].Value = formCode;
            parameters[1].Value = oper;
            parameters[2].Value = ip;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sql, parameters);
            // Unboxing throws if @rs comes back NULL. Only 1 is treated as success.
            return ((int)parameters[3].Value == 1 ? true : false);
        }
        #endregion


        #region 修改订单状态
        /// <summary>
        /// 修改订单状态
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="statusTo"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="returnsId"></param>
        public bool ChangeStatus(long formCode, int statusTo, string oper, string ip, string returnsId)
        {
            StringBuilder sb = new StringBuilder();
            // The log text embeds returnsId as given; a null returnsId is concatenated as nothing.
            string txt = "拒收入库，入库单号" + returnsId;
            // The update only applies when the current status is 6 or at least 20.
            sb.AppendLine(string.Format("UPDATE OrderForm SET Status = {0},UpdateTime = getdate() WHERE (Status=6 or Status>=20) and formCode={1}", statusTo, formCode));
            // The log row is inserted in the same batch whatever the update matched, with statusTo
            // recorded as StatusID.
            sb.AppendLine(string.Format("INSERT INTO OrderLog(FormCode,Operater,IP,LogTxt,LogTime,StatusID,LogType) VALUES({0},@Oper,@Ip,@LogTxt,getdate(),{1},0)", formCode, statusTo));
            _sql = sb.ToString();
            SqlParameter[] pars = {
                new SqlParameter("@Oper", oper ?? string.Empty),
                new SqlParameter("@Ip", ip ?? string.Empty),
                new SqlParameter("@LogTxt", txt)};
            // ExecuteNonQuery sums affected rows across both statements when NOCOUNT is off. For
            // example, an order in status 3 gives 0 updated plus 1 log row, which returns true.
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, _sql, pars) > 0;
        }
        #endregion

        public DataSet OrderBatchPrintSearch(string fields, string condition)
        {
            // fields and condition are concatenated as given, so condition must begin with WHERE
            // or ORDER BY (or be empty).
            _sql = "select " + fields + " from View_OrderForm(nolock) " + condition;
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, _sql);
        }

       /// <summary>
       /// 编个拣货单位置并返回订单信息
       /// </summary>
       /// <param name="batchPickCode"></param>
       /// <param name="houseCode"></param>
       public DataSet GetBatchPickPosition(string batchPickCode, string houseCode)
       {
            // Returns every column of the batch-pick rows in the given warehouse, ordered by
            // BatchPickPosition.
            _sql = @"SELECT *FROM dbo.BatchPick WHERE BatchPickCode=@BatchPickCode and HouseCode=@HouseCode order by BatchPickPosition";
            SqlParameter[] pars =  {
                new SqlParameter("@BatchPickCode",SqlDbType.NVarChar),
                new SqlParameter("@HouseCode",SqlDbType.NVarChar)};
            pars[0].Value = batchPickCode;
            pars[1].Value = houseCode;
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, _sql, pars);
       }

       public string GetBatchPickCode(long formCode, string houseCode)
       {
            // Picks the batch code with the lowest position for the order in that warehouse.
            _sql = @"SELECT Top 1 BatchPickCode FROM dbo.BatchPick WHERE FormCode=@FormCode and HouseCode=@HouseCode order by BatchPickPosition";
            SqlParameter[] pars =  {
                new SqlParameter("@FormCode",SqlDbType.NVarChar),
                new SqlParameter("@HouseCode",SqlDbType.NVarChar)};
            pars[0].Value = formCode;
            pars[1].Value = houseCode;
            DataSet ds=SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, _sql, pars);
            // Returns an empty string when the order has no batch-pick row there.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["BatchPickCode"].ToString();
            }
            else return "";
       }

        #region VIP专区
        /// <summary>
        /// 订单是否享受VIP活动 0:不享受 1:享受
        /// </summary>
        /// <param name="orderId">订单id</param>
        /// <returns>享受与否</returns>
        public bool GetOrderEnjoyVipAreaActivity(long orderId)
        {
            // True when the order has a VIP row with IsPoint 1 that isn't in status -1.
            _sql = string.Format("SELECT COUNT(1) FROM w_vip_order(NOLOCK) WHERE OrderCode = {0} AND IsPoint = 1 AND Status <> -1", orderId);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);
            return (Convert.ToInt32(obj) == 0 ? false : true);
        }
        #endregion

        #region 获取订单是否存在相应的Accept
        /// <summary>
        /// 获取订单是否存在相应的Accept
        /// </summary>
        /// <param name="orderId">订单号</param>
        public bool IsHaveCorrespondingAccept(long orderId)
        {
            // True when any accept form with status other than -1 has this order as its
            // NewFormCode.
            _sql = string.Format("SELECT COUNT(1) FROM AcceptForm(NOLOCK) WHERE NewFormCode = {0} AND Status <> -1", orderId);
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, _sql);
            return (Convert.ToInt32(obj) == 0 ? false : true);
        }
		#endregion  
     
		#region 检查订单号是否存在
		public DataSet AcceptOrderQuery(long formCode)
		{
			// Returns every accept-form column for rows whose FormCode matches. The dataset's
			// table is empty when none match.
			_sql = "select * from AcceptForm(nolock) where FormCode=@FormCode ";
			SqlParameter[] parameters =
			{
				new SqlParameter("@FormCode",SqlDbType.NVarChar)
			};
			parameters[0].Value = formCode;

			return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, _sql, parameters);
		}
		#endregion
		
        /// <summary>
        /// 添加一个订单对象
        /// </summary>
        public void Insert(OrderInfo order, int isMustReturnMoneyToProductCard)
        {
            // Slot 0 of the built parameter array receives the procedure's status, and it must
            // equal 1.
            SqlParameter[] parames = BulidOrderFormInsertParameters(order, isMustReturnMoneyToProductCard);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, "ProcOrderFormInsertEx10", parames);
            int result = Convert.ToInt32(parames[0].Value);
            // A failed header insert throws before any detail, promotion or suit row is written.
            if (result != 1) throw new Exception(
                string.Format("订单{0}写入失败", order.Id));
            int payPointsResult = 0;
            // Child rows are written in this order: details, promotions, suits.
            InsertDetail(order);
            InsertPromotion(order);
            InsertSuit(order);
            #region 设置免邮
            // The freight-free flag is written only when it is true.
            if (order.IsFreightFree)
            {
                SetOrderExCsIsFreightFree(order.Id, order.IsFreightFree);
            }
            #endregion

            #region 扣减用户积分
            // Points are deducted only when the order uses some. A failure throws after the header
            // and child rows were already written, and this method doesn't remove them.
            if (order.SumInfo.AllPoints > 0)
            {
                payPointsResult = PayPoints(order.Id, order.OperatorInfo.CsNameAndNo, "");
                if (payPointsResult != 1)
                    throw new Exception("积分扣减失败，不能生成订单，请检查是否有足够的积分！");
            }
            #endregion

            #region 购买VIP专区商品 享受了200积分抵 顺丰运费
            if (order.ContainVipMemberAreaProduct)
            {
                // When the points-for-freight option is chosen, the points are deducted first. The
                // VIP row is recorded with IsPoint 1 only after that deduction returns 1.
                if (order.IsPointsEqualFreight)
                {
                    payPointsResult = PayPointsWriteOffFreight(order.Id, order.OperatorInfo.CsNameAndNo, "");
                    if (payPointsResult != 1) throw new Exception("购买VIP专区商品享受200积分抵运费扣减失败，不能生成订单，请检查是否有足够的积分！");
                    AddVipOrder(order.Id, 1);
                }
                else
                {
                    // VIP orders without the option still get a VIP row, with IsPoint 0.
                    AddVipOrder(order.Id, 0);
                }
            }
            #endregion 
        }


        /// <summary>
        /// 产生订单 针对VIP专区订单
        /// </summary>
        /// <param name="orderCode">订单Id</param>
        /// <param name="isPoint">是否免运费0:不免 1:免</param>
        public void AddVipOrder(long orderCode, int isPoint)
        {
            // Inserts with State 0 and copies isPoint into both IsPoint and History.
            _sql = string.Format("insert into w_Vip_Order(OrderCode,State,IsPoint,Addtime,History) values({0},0,{1},getdate(),{1})", orderCode, isPoint);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, _sql);
        }

        #region 修改订单VIP专区抵运费
        /// <summary>
        /// 修改用户是否使用 200分抵运费 针对VIP专区订单
        /// </summary>
        /// <param name="orderId">订单Id</param>
        /// <param name="isPoint">是否免运费0:不免 1:免</param>
        public void UpdateVipOrderPointed(long orderId, int isPoint)
        {
            // Clearing IsPoint leaves History alone, so History stays 1 once it has been set. For
            // example, an insert with 1 followed by an update with 0 leaves IsPoint 0 and History
            // 1.
            if (isPoint == 0)
            {
                _sql = string.Format("UPDATE w_Vip_Order SET IsPoint = {1} WHERE OrderCode = {0}", orderId, isPoint);
            }
            else
            {
                // A non-zero isPoint sets IsPoint and History together.
                _sql = string.Format("UPDATE w_Vip_Order SET IsPoint = {1},History = {1} WHERE OrderCode = {0}", orderId, isPoint);
            }
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, _sql);
        }
        #endregion

        #endregion
    }
}
