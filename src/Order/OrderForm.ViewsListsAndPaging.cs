/*
 * Reads and updates order records in SQL Server through SqlHelper. Most calls fill
 * stored-procedure parameter sets, fetched from SqlHelperParameterCache, by position, then read
 * status codes, totals or page counts back from output parameters. The other queries are text SQL
 * built from a view name, a field list and a WHERE string. The financial and warehouse listings
 * share private builders that turn flags, a date range and warehouse signs into that WHERE string,
 * which then feeds either SqlServer.PagingByCondition or a plain select. Work runs on connString
 * or readOnlyConnString, and one static method posts a payment row to a transfer account through
 * an IAccountRepos repository.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;

using Common.Logging;

using Selnotec.ERP.Common.Data;

using Microsoft.ApplicationBlocks.Data;

using System.Data.SqlClient;
using System.Transactions;
using Selnotec.Domain.Repository.Accounts;
using Selnotec.Domain.Model.Accounts;

using Selnotec.Common;

#endregion;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单表
    /// </summary>
	public partial class OrderForm : DalBase
	{
	    #region 定义参数

        /// <summary>
        /// Builds by name the three parameters for a pay-change call: the order code, the amount
        /// and an output difference. Precision 18 and Scale 2 on the output let the returned
        /// decimal keep two fractional digits.
        /// </summary>
        private SqlParameter[] GetOrderFormPayChange(long orderCode, decimal totalPrice)
        {
            return new SqlParameter[]{
                    new SqlParameter("@formCode", orderCode),
                    new SqlParameter("@m", totalPrice),
                    new SqlParameter("@diff", SqlDbType.Decimal){Direction = ParameterDirection.Output, Precision = 18, Scale = 2}
			    };
        }
	    #endregion

        #region 定制记录的处理

        //定制和转账记录中心的交互统一用此方法处理

        /// <summary>
        /// 入转账记录
        /// </summary>
        public static void DepositToTransferAccount(DataRow row)
        {
            #region new
            // as int? yields null when UserId is DBNull or is not boxed as an int, and the whole
            // method then does nothing. A missing Amount becomes 0.
            int? userId = row["UserId"] as int?;
            decimal amount = row["Amount"] as decimal? ?? 0M;
            string formCode = row["Formcode"].ToString();
            string paymentTypeId = row["PaymentTypeID"].ToString();
            string remark = row["Remark"].ToString();
            // The direct cast throws if Direction is DBNull. True sends the amount in as a deposit
            // and false takes it out.
            bool direction = (bool)row["Direction"];

            if(userId.HasValue)
            {
                // The repository is resolved from the service locator on each call, and accounts
                // are looked up by the user id as a string.
                IAccountRepos accountRepos = ServiceLocator.GetService<IAccountRepos>();
                TransferAccount account = accountRepos.GetByUserId<TransferAccount>(userId.Value.ToString());

                if (account == null)
                {
                    // With no existing account, a new one is opened with a signed starting balance
                    // instead of calling Withdraw: Direction false with Amount 50 opens it at -50.
                    account = new TransferAccount(userId.Value.ToString(), direction ? amount : -amount);
                }
                else
                {
                    // An existing account changes only through its own Deposit or Withdraw, so
                    // whatever those methods enforce does not apply to the opening balance above.
                    if (direction)
                        account.Deposit(amount);
                    else
                        account.Withdraw(amount);
                }

                // The log keeps the unsigned amount together with the direction flag, and the
                // operator name is fixed for these system entries.
                AccountLog log = new AccountLog();
                log.Amount = amount;
                log.FormCode = formCode;
                log.PaymentTypeId = paymentTypeId;
                log.Remark = remark;
                log.DepositDirection = direction;
                log.InputMan = "系统";

                // The log is attached to the account before SaveOrCreate, so one save call stores
                // both, for a new account as well as an existing one.
                account.Logs.Add(log);
                accountRepos.SaveOrCreate(account);
            }

            #endregion
        }

        /// <summary>
        /// Runs the pay-change procedure inside the caller's transaction and returns the third
        /// parameter as the difference. The decimal cast throws if the procedure leaves it null.
        /// The parameter set is looked up through connString, while the command runs on the
        /// transaction's connection.
        /// </summary>
        private decimal PayForChange(long orderCode, decimal m, SqlTransaction tran)
        {
            d = "ProcOrderFormPayChange";
            // GetSpParameterSet returns parameters in the procedure's declared order, so every
            // index assignment in this file depends on that order.
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            p[0].Value = orderCode;
            p[1].Value = m;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, d, p);
            return (decimal)p[2].Value;        
        }

        #endregion

        #region 查询

		/// <summary>
		/// Returns an open reader. SqlHelper ties the connection to the reader, so the caller must
		/// dispose the reader to release the connection.
		/// </summary>
		public SqlDataReader View(long pFormCode)
		{
            d = "ProcOrderFormView";
			SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString,d);
			p[0].Value=pFormCode;
			return SqlHelper.ExecuteReader(connString,CommandType.StoredProcedure,d,p);	
		}

        public SqlDataReader ViewForZJS(long formcode)
        {
            // formcode is a long, so it goes into the text as a plain number. The listed columns
            // are the address, price, receive-time and user fields of one order.
            d = "select formcode,address,addressee,province,city,area,phone,mobilephone,price,transferprice,additionalprice,paidprice,ReceiveTime,UserID from orderform where formcode=" + formcode;
            return SqlHelper.ExecuteReader(connString, CommandType.Text, d);
        }

        /// <summary>
        /// Stores an express code against an order and returns the procedure's third parameter,
        /// converted to bool, as the success flag.
        /// </summary>
        public bool SaveZJSCode(long formcode, string zjxCode)
        {
           
                d = "ProcOrderExpressInsertZJS";
                SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
                p[0].Value = formcode;
                p[1].Value = zjxCode;
                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
                return Convert.ToBoolean(p[2].Value);          
        }

        /// <summary>
        /// Same kind of lookup as the formcode overload, but keyed by bar code through its own
        /// procedure. The caller again owns and must dispose the returned reader.
        /// </summary>
        public SqlDataReader View(string barCode)
        {
            d = "ProcOrderFormViewByBarCode";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = barCode;
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, d, p);
        }

        #endregion

        #region 修改

        /// <summary>
        /// Updates the delivery address, contact, transfer-way, receive-time, comment and email
        /// fields of one order. The twelve values are bound by position in the same order as this
        /// method's arguments.
        /// </summary>
        public void Modify(long pFormCode, string pAddressee, string pProvince, string pCity, string pAddress, string pPostalcode, string pPhone, string pMobilePhone, string pTransferWay,string pReceiveTime,string pComment,string pEmail)
        {
            d = "ProcOrderFormUpdateAddress";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            p[0].Value = pFormCode;
            p[1].Value = pAddressee;

            p[2].Value = pProvince;
            p[3].Value = pCity;

            p[4].Value = pAddress;
            p[5].Value = pPostalcode;
            p[6].Value = pPhone;
            p[7].Value = pMobilePhone;
            p[8].Value = pTransferWay;
            p[9].Value = pReceiveTime;
            p[10].Value = pComment;
            p[11].Value = pEmail;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
        }

        /// <summary>
        /// Second overload, told apart by its argument count. It sends only the invoice and
        /// payment-type fields, to a separate procedure.
        /// </summary>
        public void Modify(long pFormCode, string pInvoiceTitle, string pInvoiceType, string pPaymentTypeID, string pPaymentType)
        {
            d = "ProcOrderFormUpdatePay";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            p[0].Value = pFormCode;
            p[1].Value = pInvoiceTitle;
            p[2].Value = pInvoiceType;
            p[3].Value = pPaymentTypeID;
            p[4].Value = pPaymentType;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
        }

        /// <summary>
        /// 更新订单状态
        /// </summary>
        /// <returns>int -15 修改0元订单失败 。int -13,-14 修改订单状态</returns>
        public int ChangeStatus(long pFormCode, int pStatus, string csNo, string csName)
        {
            // The result code is read from the fifth parameter after the call. Convert.ToInt32
            // throws if the procedure leaves it null.
            d = "ProcOrderFormUpdateStatusEx";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            p[0].Value = pFormCode;
            p[1].Value = pStatus;
            p[2].Value = csNo;
            p[3].Value = csName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            return Convert.ToInt32(p[4].Value);
        }


        /// <summary>
        /// 更新订单已支付金额 返回业务状态代码
        /// </summary>
        public int PayOrderFormPoints(long formCode, int paidPoints)
        {
            d = "ProcOrderFormPayOrderFormPoints";
            // Parameters are built by hand here rather than taken from the cache, so their names
            // must match the procedure's own.
            SqlParameter[] p = new SqlParameter[3];
            p[0] = new SqlParameter("@formCode", formCode);
            p[1] = new SqlParameter("@points", paidPoints);
            // The output is declared BigInt but is converted to int on return.
            p[2] = new SqlParameter("@rs", SqlDbType.BigInt, 50);
            p[2].Direction = ParameterDirection.Output;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);

            return Convert.ToInt32(p[2].Value);
        }

        /// <summary>
        /// Marks an order as printed, passing the operator and IP, and returns the fourth parameter
        /// as the success flag.
        /// </summary>
        public bool UpdateStatusToPrint(long formCode, string oper,string ip)
        {
            d = "ProcOrderFormUpdateStatusPrint";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = formCode;
            p[1].Value = oper;
            p[2].Value = ip;


            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            return Convert.ToBoolean(p[3].Value);
        }

        /// <summary>
        /// 修改订单状态为配送中
        /// </summary>
        /// <returns>
        /// 订单不存在            -3
        /// 订单状态改变失败      -4
        /// </returns>
        public bool UpdateStatusToSent(long pFormCode, string oper, string ip, out string msg)
        { 
            d = "[ProcOrderFormUpdateStatusSent2]";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pFormCode;
            p[1].Value = oper;
            p[2].Value = ip;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            // The fifth parameter carries a message. A null result becomes an empty string, since
            // DBNull converts to empty text.
            msg = p[4].Value.ToString();
            return Convert.ToBoolean(p[3].Value);
        }
        #endregion

        #region List 方法

        /// <summary>
        ///根据OrdrID列出订单信息
        /// </summary>
        public DataSet ListByOrderIDStatus(long orderID, int pStatus, string houseCode)
        {
            // Status and FormCode are numbers and go into the text directly. Only the house code
            // is sent as a parameter.
            d = "select * from View_OrderForm where Status=" + pStatus + " and FormCode=" + orderID;
            if (!string.IsNullOrEmpty(houseCode))
            {
                // The house filter is added only for a non-empty code, yet the parameter is always
                // passed, so ?? gives it a value even when the text does not use it.
                d = d + " and HouseCode=@houseCode";
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, new SqlParameter("@houseCode", houseCode ?? string.Empty));
        }

        /// <summary>
        /// 根据订单状态取订单
        /// </summary>
        public DataSet ListByStatus(int pStatus, string houseCode)
        {
            d = "select * from View_OrderForm where Status=" + pStatus;
            if (!string.IsNullOrEmpty(houseCode))
            {
                d = d + " and HouseCode=@houseCode";
            }
            // Rows come back in ascending UpdateTime order, earliest first.
            d += " order by UpdateTime";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, new SqlParameter("@houseCode", houseCode ?? string.Empty));
        }

        /// <summary>
        /// The condition string is handed to the procedure unchanged, so the procedure decides what
        /// form it must take.
        /// </summary>
        public DataSet ListByCondition(string pCondition)
        {
            d = "ProcOrderFormListByCondition";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            p[0].Value = pCondition;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, p);
        }

        public DataSet ListByCondition2(string pCondition, int listSize)
        {
            string size = String.Empty;
            // A listSize of 0 means no row limit. A listSize of 20 produces "SELECT  top 20
            // *,...".
            if (listSize != 0)
            {
                size = " top " + listSize;
            }
            // pCondition follows the view name directly, so it must bring its own WHERE or ORDER
            // BY keyword. TotalPrice is computed for each row from the three price columns.
            d = "SELECT " + size + " *,(TransferPrice+AdditionalPrice+Price) as TotalPrice FROM View_OrderForm " + pCondition;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        /// <summary>
        /// Paged financial listing: the shared financial filter is combined with a field list and
        /// an ordering by company, then deliver time, and pageInfo drives the paging. Returns null
        /// instead of an empty table.
        /// </summary>
        public DataTable PagingForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, PagingInfo pageInfo, int iSendHouseSign)
        {
            string fields = " FormCode ,UserID, UserType,MoneyType,Price ,PaidPrice,Addressee ,CountryID,Province , City,Area , TransferID,TransferWay,TransferPrice ,AdditionalPrice,PostTime,DeliverTime,PaymentTypeID ,PaymentType, (Price+TransferPrice+AdditionalPrice) TotalPrice ,Status,StatusName,CompanyName";
            string tables = "View_OrderPay";
            d = CreateConditionStringForFinancy(expressCom,beginTime,endTime,statusFlag,payFlag,iSendHouseSign);
            string order = " order by CompanyName,DeliverTime";

            DataSet ds = SqlServer.PagingByCondition(connString, fields, tables, order, d, pageInfo);
            return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }

        /// <summary>
        /// Builds the WHERE clause shared by the three financial methods. The range covers whole
        /// days: times are dropped, and the end becomes the last second of endTime's day, so an
        /// endTime at 09:15 yields 23:59:59 of that day. The "s" format writes the sortable
        /// yyyy-MM-ddTHH:mm:ss form.
        /// </summary>
        private static string CreateConditionStringForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign)
        {
            string condition = " where  DeliverTime>='{0}' and   DeliverTime<='{1}'";
            condition = string.Format(condition, beginTime.Date.ToString("s"), endTime.Date.AddDays(+1).AddSeconds(-1).ToString("s"));
            // An expressCom of 0 or less means any company.
            if (expressCom > 0)
            {
                condition += string.Format(" and ExpressCompanyID={0}  ", expressCom);
            }

            // statusFlag values 1 to 3 each pick a fixed set of statuses, and any other value adds
            // no status filter.
            if (statusFlag == 1)
                condition += " and (status=5 or status=6 or  status=-6  or status>=20 )";
            if (statusFlag == 2)
                condition += " and (status=5  or status=6 or status>=20 )";
            if (statusFlag == 3)
                condition += " and (status=-6 )";
            // A negative iSendHouseSign leaves the warehouse sign unfiltered, while 0 is a real
            // filter value.
            if (iSendHouseSign >= 0)
                condition += string.Format(" and SendHouseSign={0}  ", iSendHouseSign);
            // A payFlag of 0 skips the check. A negative value keeps orders paid less than their
            // total, and a positive one keeps orders paid in full or more.
            if (payFlag != 0)
            {
                if (payFlag < 0)
                    condition += "  and PaidPrice<(Price+TransferPrice+AdditionalPrice) ";
                else
                    condition += "  and PaidPrice>=(Price+TransferPrice+AdditionalPrice) ";
            }


            return condition;
        }

        /// <summary>
        /// Same filter as PagingForFinancy but unpaged and without CompanyName, ordered only by
        /// deliver time. Returns null when nothing matches.
        /// </summary>
        public DataTable ListForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign)
        {
            string fields = " FormCode ,UserID,UserType,MoneyType,Price ,PaidPrice,Addressee ,CountryID,Province , City,Area , TransferID,TransferWay,TransferPrice ,AdditionalPrice,PostTime,DeliverTime,PaymentTypeID ,PaymentType, (Price+TransferPrice+AdditionalPrice) TotalPrice ,Status,StatusName";
            string tables = "  View_OrderPay ";
            string condition = CreateConditionStringForFinancy(expressCom, beginTime, endTime, statusFlag, payFlag, iSendHouseSign);
            string order = " order by DeliverTime";
            d = string.Format("select {0} from {1} {2} {3}", fields, tables, condition, order);

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
            return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }

        /// <summary>
        /// Totals for the same financial filter, read from the OrderForm table rather than the
        /// view. ISNULL makes each sum 0 when no order matches, and the outputs are preset to 0 so
        /// they hold a value even if no row is read.
        /// </summary>
        public void SumPriceForFinancy(int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign, out decimal totalSum, out decimal goodsSum,out  decimal paidSum)
        {
            string sql = "select isnull(sum(Price+TransferPrice+AdditionalPrice),0) TotalPrice, isnull(sum(Price),0) GoodsPrice,isnull(sum(PaidPrice),0) PaidPrice  from OrderForm ";
            sql += CreateConditionStringForFinancy(expressCom, beginTime, endTime, statusFlag, payFlag, iSendHouseSign);
            totalSum = goodsSum = paidSum =0;
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql))
            {
                if (dr.Read())
                {
                    totalSum = Convert.ToDecimal(dr[0]);
                    goodsSum = Convert.ToDecimal(dr[1]);
                    paidSum = Convert.ToDecimal(dr[2]);
                }
            }
        }

      /// <summary>
      /// 分页查询增加仓库查询
      /// </summary>
      public DataTable PagingForHouse1(string condition, int pageSize, int pageNo, out int records, out int pages)
      {
          // Paged warehouse listing driven by a condition the caller builds. The parameter set is
          // looked up through connString, while the query runs on readOnlyConnString.
          d = "ProcOrderFormSendHousedPagingByCondition";
          SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
          p[0].Value = condition;
          p[1].Value = pageSize;
          p[2].Value = pageNo;

          DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, d, p);
          // Only the record count comes back from the procedure, and the page count is a ceiling
          // division done here, so pageSize must not be 0. For example, 45 records at 20 per page
          // give 2 pages, plus 1 for the remainder, so 3.
          records = Convert.ToInt32(p[3].Value);
          pages = records / pageSize;
          if (records % pageSize > 0) pages = pages + 1;
         

          return ds.Tables[0];
      }
        
		/// <summary>
		/// Paged warehouse listing from the flag-based house filter, read with the nolock hint and
		/// ordered by deliver time. Returns null when the page is empty.
		/// </summary>
		public DataTable PagingForHouse(int iWhichTime,  int iTime, int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, PagingInfo pageInfo, int iSendHouseSign)
		{
            string fields = " FormCode ,UserID, UserType,MoneyType,Price ,PaidPrice,Addressee ,CountryID,Province , City,Area , TransferID,TransferWay,TransferPrice ,AdditionalPrice,PostTime,DeliverTime,PaymentTypeID ,PaymentType, (Price+TransferPrice+AdditionalPrice) TotalPrice ,Status,StatusName,CompanyName,ConfirmMan,ConfirmTime,HandInTime,PrintTime,PackTime";
			string tables = "View_OrderForm(nolock)";
            string condition = CreateConditionStringForHouse(iWhichTime, iTime, expressCom, beginTime, endTime, statusFlag, payFlag, iSendHouseSign);
			string order = " order by DeliverTime";

			DataSet ds = SqlServer.PagingByCondition(connString,fields,tables,order,condition,pageInfo);
            d = "ProcOrderFormSendHousedPagingByCondition";
			return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds)?null:ds.Tables[0];
		}

        /// <summary>
        /// Starts from "where 1 = 1" so every later clause can begin with "and". A date filter is
        /// added only when iTime is 1, on the column chosen by iWhichTime: 0 for deliver time, 1
        /// for post time and 2 for hand-in time. Any other combination leaves dates unfiltered.
        /// </summary>
        private static string CreateConditionStringForHouse(int iWhichTime, int iTime, int expressCom, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign)
        {
            string condition = " where 1 = 1";
            if (iTime==1 && iWhichTime == 0)
            {
                // BETWEEN runs from midnight of beginTime to the midnight after endTime with both
                // ends inclusive, so a row stamped exactly at that next midnight is kept. The
                // financial filter instead stops at 23:59:59.
                condition = string.Format(" where DeliverTime between '{0}' and '{1}' ", beginTime.Date.ToString("s"), endTime.AddDays(+1).Date.ToString("s"));
            }
            else if (iTime == 1 && iWhichTime==1)
            {
                condition = string.Format(" where PostTime between '{0}' and '{1}' ", beginTime.Date.ToString("s"), endTime.AddDays(+1).Date.ToString("s"));
            }
            else if (iTime == 1 && iWhichTime ==2)
            {
                condition = string.Format(" where HandInTime between '{0}' and '{1}' ", beginTime.Date.ToString("s"), endTime.AddDays(+1).Date.ToString("s"));
            }
            
            if (expressCom > 0)
            {
                condition += string.Format(" and ExpressCompanyID={0}  ",expressCom);
            }
            // 1000 turns the status filter off, and any other value matches that exact status.
            if (statusFlag != 1000)
            {
                condition += string.Format(" and status={0}  ", statusFlag);
            }

            // Only signs 0 to 4 filter by warehouse; any other value, negatives included, adds
            // nothing.
            if (iSendHouseSign == 0)
            {
                condition += " and (housecode = '0101' and SendHouseSign = 0)"; //北京(正常单)
            }
            else if (iSendHouseSign == 1)
            {
                condition += " and (SendHouseSign=0  and housecode = '0201' )"; //上海（正常单）
            }
            else if (iSendHouseSign == 2)
            {
                condition += " and (SendHouseSign=0  and housecode = '0301')";  //广州（正常单）
            }
            else if (iSendHouseSign == 3)
            {
                condition += " and (SendHouseSign=1  and housecode = '0101')"; //京配(换货单)
            }
            else if (iSendHouseSign == 4)
            {
                condition += " and (SendHouseSign=2  and housecode = '0101')";  //京配(补件单)
            }

            if (payFlag != 0)
            {
                if (payFlag < 0)
                    condition += "  and PaidPrice<(Price+TransferPrice+AdditionalPrice) ";
                else
                    condition += "  and PaidPrice>=(Price+TransferPrice+AdditionalPrice) ";
            }

            return condition;
        }

        /// <summary>
        /// Same as CreateConditionStringForHouse with two changes: companies come as a list, and a
        /// statusFlag of 1000 narrows to a fixed status set instead of dropping the filter.
        /// </summary>
        private static string CreateConditionStringForHouse1(int iWhichTime, int iTime, string expressComList, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign)
        {
            string condition = " where 1 = 1";
            if (iTime == 1 && iWhichTime == 0)
            {
                condition = string.Format(" where DeliverTime between '{0}' and '{1}' ", beginTime.Date.ToString("s"), endTime.AddDays(+1).Date.ToString("s"));
            }
            else if (iTime == 1 && iWhichTime == 1)
            {
                condition = string.Format(" where PostTime between '{0}' and '{1}' ", beginTime.Date.ToString("s"), endTime.AddDays(+1).Date.ToString("s"));
            }
            else if (iTime == 1 && iWhichTime == 2)
            {
                condition = string.Format(" where HandInTime between '{0}' and '{1}' ", beginTime.Date.ToString("s"), endTime.AddDays(+1).Date.ToString("s"));
            }

            if (!string.IsNullOrEmpty(expressComList))
            {
                // The list text is inserted as it stands, so it must be comma-separated ids: "3,7"
                // gives " and ExpressCompanyID in(  3,7)". A null or empty list adds nothing.
                condition += " and ExpressCompanyID in(  " + expressComList + ")";
            }
            if (statusFlag != 1000)
            {
                condition += string.Format(" and status={0}  ", statusFlag);
            }
            else
            {
                // Here 1000 limits the rows to statuses 2, 3, 4, 5, 6 and 12 rather than allowing
                // every status.
                condition += string.Format(" and status in(2,3,4,5,6,12) ");
            }

            if (iSendHouseSign == 0)
            {
                condition += " and (housecode = '0101' and SendHouseSign = 0)"; //北京(正常单)
            }
            else if (iSendHouseSign == 1)
            {
                condition += " and (SendHouseSign=0  and housecode = '0201' )"; //上海（正常单）
            }
            else if (iSendHouseSign == 2)
            {
                condition += " and (SendHouseSign=0  and housecode = '0301')";  //广州（正常单）
            }
            else if (iSendHouseSign == 3)
            {
                condition += " and (SendHouseSign=1  and housecode = '0101')"; //京配(换货单)
            }
            else if (iSendHouseSign == 4)
            {
                condition += " and (SendHouseSign=2  and housecode = '0101')";  //京配(补件单)
            }

            if (payFlag != 0)
            {
                if (payFlag < 0)
                    condition += "  and PaidPrice<(Price+TransferPrice+AdditionalPrice) ";
                else
                    condition += "  and PaidPrice>=(Price+TransferPrice+AdditionalPrice) ";
            }

            return condition;
        }

        /// <summary>
        /// Unpaged warehouse listing built from the list-based filter, including company name and
        /// ordered by deliver time. Returns null when no rows match.
        /// </summary>
        public DataTable ListForHouse(int iWhichTime, int iTime, string expressComList, DateTime beginTime, DateTime endTime, int statusFlag, int payFlag, int iSendHouseSign)
        {
            string fields = " FormCode ,UserID,UserType,MoneyType,Price ,PaidPrice,Addressee ,CountryID,Province , City,Area , TransferID,TransferWay,TransferPrice ,AdditionalPrice,PostTime,DeliverTime,PaymentTypeID ,PaymentType, (Price+TransferPrice+AdditionalPrice) TotalPrice ,Status,StatusName,CompanyName";
            string tables = "  View_OrderForm(nolock)";
            string condition = CreateConditionStringForHouse1(iWhichTime, iTime, expressComList, beginTime, endTime, statusFlag, payFlag, iSendHouseSign);
            string order = " order by DeliverTime";
            d = string.Format("select {0} from {1} {2} {3}", fields, tables, condition, order);

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
            return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds) ? null : ds.Tables[0];
        }

        #endregion

        #region Paging

        /// <summary>
        /// The procedure computes both the record count and the page count, which are read from the
        /// fourth and fifth parameters after the call.
        /// </summary>
        public DataSet PagingByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages)
        {
            d = "ProcOrderFormPagingByConditionEx";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pCondition;
            p[1].Value = pageSize;
            p[2].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, p);
            records = Convert.ToInt32(p[3].Value);
            pages = Convert.ToInt32(p[4].Value);
            return ds;
        }

        /// <summary>
        /// Same parameter layout and outputs as PagingByCondition, but against the campaign paging
        /// procedure.
        /// </summary>
        public DataSet PagingByConditionEx(string pCondition, int pageSize, int pageNo, out int records, out int pages)
        {
            d = "ProcCampaignOrderFormPagingByCondition";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pCondition;
            p[1].Value = pageSize;
            p[2].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, p);
            records = Convert.ToInt32(p[3].Value);
            pages = Convert.ToInt32(p[4].Value);
            return ds;
        }

        /// <summary>
        /// Adds a caller-chosen field list as the second parameter, which shifts the record and
        /// page outputs to the fifth and sixth positions.
        /// </summary>
        public DataSet PagingByCondition(string pCondition, string fields, int pageSize, int pageNo, out int records, out int pages)
        {
            d = "ProcOrderFormPagingFieldsByCondition";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);

            p[0].Value = pCondition;
            p[1].Value = fields;
            p[2].Value = pageSize;
            p[3].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, p);
            records = Convert.ToInt32(p[4].Value);
            pages = Convert.ToInt32(p[5].Value);
            return ds;
        }

        /// <summary>
        /// When isSimpleSearch is true the query runs on connString, and otherwise on
        /// readOnlyConnString. Each output is mapped from DBNull to 0, so an empty result gives
        /// zero counts and totals rather than an exception.
        /// </summary>
        public DataSet PagingByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages, out decimal allPrice, out decimal goodsPrice, bool isSimpleSearch)
        {
            d = "ProcOrderFormPagingByConditionSumPrice2";
            string newConnstring = isSimpleSearch ? connString : readOnlyConnString;
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(newConnstring, d);
            p[0].Value = pCondition;
            p[1].Value = pageSize;
            p[2].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(newConnstring, CommandType.StoredProcedure, d, p);
            records = p[3].Value == DBNull.Value ? 0 : Convert.ToInt32(p[3].Value);
            pages = p[4].Value == DBNull.Value ? 0 : Convert.ToInt32(p[4].Value);
            allPrice = p[5].Value == DBNull.Value ? 0 : Convert.ToDecimal(p[5].Value);
            goodsPrice = p[6].Value == DBNull.Value ? 0 : Convert.ToDecimal(p[6].Value);
            return ds;
        }
        /// <summary>
        /// Same inputs, outputs and connection choice as the summed-price PagingByCondition, but it
        /// calls a different procedure.
        /// </summary>
        public DataSet PagingSplitByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages, out decimal allPrice, out decimal goodsPrice, bool isSimpleSearch)
        {
            d = "ProcOrderFormPagingByConditionSumPrice4";
            string newConnstring = isSimpleSearch ? connString : readOnlyConnString;
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(newConnstring, d);
            p[0].Value = pCondition;
            p[1].Value = pageSize;
            p[2].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(newConnstring, CommandType.StoredProcedure, d, p);
            records = p[3].Value == DBNull.Value ? 0 : Convert.ToInt32(p[3].Value);
            pages = p[4].Value == DBNull.Value ? 0 : Convert.ToInt32(p[4].Value);
            allPrice = p[5].Value == DBNull.Value ? 0 : Convert.ToDecimal(p[5].Value);
            goodsPrice = p[6].Value == DBNull.Value ? 0 : Convert.ToDecimal(p[6].Value);
            return ds;
        }


        //绣花统计
        //关联到orderdetail
        /// <summary>
        /// 获取绣花统计订单数
        /// </summary>
        public int GetEmbroideryValidOrderCount(string condition)
        {
            // condition must be empty or start with its own WHERE. The clause excluding statuses
            // -1 and -5 is then either appended to it or becomes the whole WHERE.
            if(condition!="")
            {
                 condition += " and status<>-1 and status<>-5 ";
            }else
            {
                condition = " where status<>-1 and status<>-5";
            }
            d = "select count(*) as orderCount FROM dbo.View_OrderForm vo " + condition;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
            // COUNT(*) returns one row even when nothing matches, so the first row is present.
            return Convert.ToInt32(ds.Tables[0].Rows[0]["orderCount"]);
        }

        public decimal GetEmbroideryZhiBanSum(string condition)
        {
            if (condition != "")
            {
                condition += " and status<>-1 and status<>-5";
            }
            else
            {
                condition = " where status<>-1 and status<>-5";
            }
            // ISNULL turns missing cixiu or zhiban values into 0 row by row, but SUM over no rows
            // still yields NULL, which the check below turns into 0.
            d = "SELECT SUM(ISNULL(cixiu,0)+ISNULL(zhiban,0)) as sum FROM dbo.View_OrderForm vo " + condition;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
            if (Convert.IsDBNull(ds.Tables[0].Rows[0]["sum"]))
            {
                return 0;
            }
            else
            {
                return Convert.ToDecimal(ds.Tables[0].Rows[0]["sum"]);
            }
        }

        /// <summary>
        /// 导出绣花订单
        /// </summary>
        public DataSet EmbroideryExportByCondition(string condition)
        {
            // Exports one row per order with Chinese column headings. The left joins keep orders
            // that lack a user or detail rows, and the quantity is the sum of detail OrderAmount
            // values, which is NULL when no detail exists. condition sits between the joins and
            // GROUP BY, so it must be a WHERE clause and may use the aliases a, b and c.
            d = string.Format(@"SELECT a.formcode as 订单,a.posttime as 下单时间,b.Address as 用户地址,b.truename as 用户,
                        SUM(c.OrderAmount) AS 数量,a.AdditionalPrice as 附加费
                        FROM dbo.View_OrderForm a 
                        LEFT join dbo.Users b ON a.userid=b.userid 
                        LEFT JOIN  dbo.OrderDetail c ON a.formcode=c.FormCode 
                        {0} 
                        GROUP BY a.formCode,a.posttime,b.truename,b.Address,a.AdditionalPrice", condition);
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, d);
        }
        /// <summary>
        /// 根据订单号查询套件单数目   
        /// </summary>
        public int GetOrderSuitCount(string formCode)
        {
            // formCode is sent as a parameter, and a null formCode becomes an empty string so the
            // parameter has a value. COUNT(*) guarantees that one row comes back.
            d = "SELECT count(*) as count FROM OrderSuit WHERE FormCode=@formCode";
            DataTable dt = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, d, new SqlParameter("@formCode", formCode ?? string.Empty)).Tables[0];
            return Convert.ToInt32(dt.Rows[0]["count"]);
        }

        public DataSet ExportByCondition(string condition)
        {
            // Runs on readOnlyConnString against the export view with the nolock hint. condition
            // follows the alias vo and must be a WHERE clause or empty, and the total price is the
            // sum of the three price columns.
            d = string.Format(@"Select formcode as 订单号,posttime as 下单时间,updatetime as 更新时间,statusName as 状态,
houseCode as 发货仓库,deliverTime as 发货时间,delivercompleteTime as 配送完成时间,(price+additionalPrice+transferprice) as 总价格,
paidprice as 已支付,companyname as 配送公司,limittime as 妥投时限
            from View_OrderForm_ForExport as vo(nolock) {0}", condition);
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, d); 
        }
        #endregion
    }
}
