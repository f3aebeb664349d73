/*
 * Records payments against orders keyed by form code and reports sums and lists of them. The two
 * Add overloads call the same insert procedure and return a difference amount plus a success flag:
 * one fills the cached parameter set by position, and the other builds named parameters.
 * PayByUserAccount and PayByUserAccountEx do the same pairing for the account-balance procedure.
 * The sum queries written as text count only rows with IsCancel = 0 and return 0 when nothing
 * matches. Some calls run on CurrentConnection and the rest on a connection from connString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Transactions;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;
using Selnotec.ERP.Model;
namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 离线订单的帮助类
    /// </summary>
    public class OrderPayment : DalBase
    {
        /// <summary>
        /// 构建用于访问数据库类型为SqlConnection。
        /// </summary>
        public OrderPayment() { }
        /// <summary>
        /// 离线订单付款单确认方法
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="pPaymentTypeID"></param>
        /// <param name="pPaymentBank"></param>
        /// <param name="pPaymentComment"></param>
        /// <param name="pPaymentSum"></param>
        /// <param name="pPaymentTime"></param>
        /// <param name="pCardNum"></param>
        /// <param name="pMoneyType"></param>
        /// <param name="pInputMan"></param>
        /// <param name="pByPeople"></param>
        /// <returns></returns>
        public bool Add(long pFormCode, string pPaymentTypeID,
            string pPaymentBank, string pPaymentComment,
            decimal pPaymentSum, DateTime pPaymentTime,
            string pCardNum, string pMoneyType,
            string pInputMan, string pByPeople, out decimal diff)
        {
            // Slots 0 to 9 are inputs in declared order, slot 10 returns the difference and slot
            // 11 the success flag; the call runs on CurrentConnection although the parameters are
            // looked up through connString.
            sql = "ProcOrderPaymentInsert2";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = pFormCode;
            _params[1].Value = pPaymentTypeID;
            _params[2].Value = pPaymentBank;
            _params[3].Value = pPaymentComment;
            _params[4].Value = pPaymentSum;
            _params[5].Value = pPaymentTime;
            _params[6].Value = pCardNum;
            _params[7].Value = pMoneyType;
            _params[8].Value = pInputMan;
            _params[9].Value = pByPeople;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, _params);
            // Convert.ToDecimal and Convert.ToBoolean throw InvalidCastException if the procedure
            // leaves an output as DBNull.
            diff = Convert.ToDecimal(_params[10].Value);
            return Convert.ToBoolean(_params[11].Value);
        }


        /// <summary>
        /// 离线订单付款单确认方法
        /// </summary>
        /// <param name="pay"></param>
        /// <param name="diff"></param>
        /// <returns></returns>
        public bool Add(OrderPaymentInfo pay, out decimal diff)
        {
            sql = "ProcOrderPaymentInsert2";
            // PaymentTime is always the current local time rather than a value from pay, both
            // @InputMan and @ByPeople take pay.ByPeople, and a missing card sends an empty card
            // number.
            SqlParameter[] param = new SqlParameter[] { 
                                                        new SqlParameter("@FormCode",pay.Order.Id),
                                                        new SqlParameter("@PaymentTypeID",pay.TypeId),
                                                        new SqlParameter("@PaymentBank",pay.Paybank),
                                                        new SqlParameter("@PaymentComment",pay.Comment),
                                                        new SqlParameter("@PaymentSum",pay.PaySum),
                                                        new SqlParameter("@PaymentTime",DateTime.Now),
                                                        new SqlParameter("@CardNum",pay.Card==null?string.Empty:pay.Card.CardID),
                                                        new SqlParameter("@MoneyType",pay.MoneyType),
                                                        new SqlParameter("@InputMan",pay.ByPeople),
                                                        new SqlParameter("@ByPeople",pay.ByPeople),
                                                        new SqlParameter("@diffsum",SqlDbType.Decimal) { Precision = 18, Scale = 2 },
                                                        new SqlParameter("@isSucc",SqlDbType.Bit)
                                                     };
            // Precision and Scale on @diffsum keep two decimal places in the returned difference.
            param[10].Direction = ParameterDirection.Output;
            param[11].Direction = ParameterDirection.Output;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, param);
            diff = Convert.ToDecimal(param[10].Value);
            return Convert.ToBoolean(param[11].Value);
        }
        /// <summary>
        /// 获取订单的付款记录
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public SqlDataReader ListByFormCode(long pFormCode)
        {
            sql = "ProcOrderPaymentSelectByFormCode";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = pFormCode;
            // SqlHelper opens a connection for this reader and closes it with the reader, so the
            // caller must close or dispose the reader.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, sql, _params);
        }
        /// <summary>
        /// 获取订单的付款记录
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet ListValidByFormCode(long formCode)
        {
            sql = "ProcOrderPaymentListValidByFormCode";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, _params);
        }

        /// <summary>
        /// 查询订单已付多少钱(未取消有效的)
        /// </summary>
        /// <param name="pFormCode"></param>
        public decimal StatPaid(long pFormCode)
        {
            // The form code is a long, so formatting it into the text adds only digits.
            sql = string.Format("select isnull(sum(paymentsum),0) from orderpayment where formcode={0} and iscancel=0", pFormCode);
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);
            return Convert.ToDecimal(result);//无数据返回0,不返回dbnull
        }

        /// <summary>
        /// 订单支付信息是否有使用卡
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public decimal IsUsedCard(long formCode)
        {
            // Returns an amount, not a flag: the sum of non-cancelled payments whose type
            // dbo.IsCardPaid marks with 1, or 0 when there are none.
            sql = string.Format("select isnull(sum(paymentsum),0) from orderpayment where formcode={0} and dbo.IsCardPaid(paymenttypeid)=1 and iscancel=0", formCode);
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);
            return Convert.ToDecimal(result);
        }
        /// <summary>
        /// 支付方式为卡支付（09福利卡支付的计算方式不同，特别处理）(返回 A/C)
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public decimal IsUsedCardA(long pFormCode)
        {
            sql = "ProcOrderPaymentCardSum";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = pFormCode;
            // The procedure is run for its output, which comes back in slot 1; slot 0 takes the
            // form code.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, _params);
            return Convert.ToDecimal(_params[1].Value);
        }
        /// <summary>
        /// 支付方式为卡支付(返回 A/B)
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public decimal IsUsedCardB(long pFormCode)
        {
            sql = "ProcOrderPaymentCardSumB";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = pFormCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, _params);
            return Convert.ToDecimal(_params[1].Value);
        }

        public decimal IsUsedCardB2(long formCode)
        {
            // This sums non-cancelled payments of type '08' only.
            sql = "select isnull(sum(PaymentSum),0) from orderPayment where formcode=" + formCode + " and paymentTypeID='08' and IsCancel=0";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);
            return Convert.ToDecimal(result);
        }

        /// <summary>
        /// 支付方式为卡支付(扣除Card支付的VIP积分)
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public decimal IsUsedCardC(long pFormCode)
        {
            sql = "ProcOrderPaymentCardSumC";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = pFormCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, _params);
            return Convert.ToDecimal(_params[1].Value);
        }
        public DataSet GetPaymentByFormCodeString(string codeString)
        {
            // Example: "'101', 102,,'103'" splits into three entries once the empty one is
            // dropped; trimming spaces and then quotes gives 101, 102 and 103, sent as @FormCode0
            // to @FormCode2 and listed in the IN clause. An entry of only spaces is kept and sent
            // as an empty string.
            string[] codes = (codeString ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            List<SqlParameter> codeParams = new List<SqlParameter>();
            List<string> codeNames = new List<string>();
            for (int n = 0; n < codes.Length; n++)
            {
                string name = "@FormCode" + n;
                codeNames.Add(name);
                codeParams.Add(new SqlParameter(name, codes[n].Trim().Trim('\'')));
            }
            // The join adds payments.paymenttype to each non-cancelled row.
            sql = @"select Formcode,PaymentTime,paymenttype from orderpayment op,payments p
where op.PaymentTypeID=p.PaymentTypeID  and IsCancel=0  and FormCode in (" + string.Join(",", codeNames) + ")";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, codeParams.ToArray());
        }

        /// <summary>
        /// 通过账户余额支付订单
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns>成功/余额不足/失败/订单不存在/支付失败</returns>
        public int PayByUserAccount(long orderID, string byPeople, out decimal accountBalance, out decimal orderPaidSum)
        {
            sql = "ProcBankPayOrder";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = orderID;
            _params[1].Value = byPeople;
            //sqlHelper会从sqlHelperParameterCache中查询访问的存储过程参数，并将Direction设置为Output类型
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, _params);
            // Slot 2 returns the result code and slots 3 and 4 the balance and the order's paid
            // sum; the direct casts throw InvalidCastException if any of these comes back as
            // DBNull.
            int result = (int)(_params[2].Value);
            accountBalance = (decimal)(_params[3].Value);
            orderPaidSum = (decimal)(_params[4].Value);
            return result;
        }

        public int PayByUserAccountEx(long orderID, string byPeople, out decimal accountBalance, out decimal orderPaidSum)
        {
            // This calls the same procedure as PayByUserAccount, but with named parameters and on
            // CurrentConnection.
            sql = "ProcBankPayOrder";
            // Both out values go in as 0 and come back as the procedure's outputs, like PayByUserAccount.
            orderPaidSum = 0;
            accountBalance = 0;
            // InputOutput with no value sends NULL in.
            var returnInt = new SqlParameter("@rs", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
            var Balance = new SqlParameter("@Balance", SqlDbType.Decimal) { Precision = 18, Scale = 2, Value = accountBalance, Direction = ParameterDirection.InputOutput };
            var PaidSum = new SqlParameter("@PaidSum", SqlDbType.Decimal) { Precision = 18, Scale = 2, Value = orderPaidSum, Direction = ParameterDirection.InputOutput };
            SqlParameter[] _params = new SqlParameter[] { 
                                                        new SqlParameter("@FormCode", orderID), 
                                                        new SqlParameter("@ByPeople", byPeople),
                                                        returnInt,
                                                        Balance,
                                                        PaidSum
                                                        };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, _params);
            // Convert.ToInt32 and Convert.ToDecimal still throw InvalidCastException on DBNull
            // outputs.
            int result = Convert.ToInt32(returnInt.Value);
            accountBalance = Convert.ToDecimal(Balance.Value);
            orderPaidSum = Convert.ToDecimal(PaidSum.Value);
            return result;
        }

        public DataSet GetCardValidPay(long formCode)
        {
            sql = "ProcOrderPaymentForCard";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, _params);
        }

        public DataSet GetCardAllPay(long formCode)
        {
            // Returns positive payments of types 05, 08 and 10 with no IsCancel filter, so
            // cancelled payments are included; it runs on CurrentConnection.
            sql = string.Format(@"Select PaymentTypeID,PaymentSum,CardNum from orderpayment
where formcode={0} and PaymentSum>0 and (PaymentTypeID='05' or PaymentTypeID='08' or PaymentTypeID='10')", formCode);
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql);
        }

        public decimal GetCanReturnPaid(long formCode)
        {
            // The left join counts payments whose type is missing from payments (canreturn NULL)
            // as returnable. Example: 100 on a type with canreturn 1, 50 on one with 0 and 20 on
            // an unknown type give 120.
            sql = string.Format(@"select isnull(sum(paymentsum),0) from orderpayment as o left outer join payments as p on p.paymenttypeid=o.paymenttypeid where (p.canreturn<>0 or p.canreturn is null) and o.isCancel=0 and o.formcode={0}"
                                               , formCode);
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);
            return result == null ? 0 : Convert.ToDecimal(result);
        }
    }
}
