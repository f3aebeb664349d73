/*
 * Reads and writes return and exchange vouchers: the ReturnsForm header, its ReturnsDetail lines,
 * batch links, and the payment, refund and points records that follow from them. Most write paths
 * build many SQL statements from the format templates below into one StringBuilder. They collect
 * text values as numbered parameters through AddTextParameter and send the whole text as a single
 * batch. They then call stored procedures such as ProcReturnsStore and ProcReturnsPaymentInsert on
 * the same connection or transaction. Connections come from a fresh SqlConnection with a local
 * SqlTransaction, from a TransactionScope, or from the base class's CurrentConnection inside a
 * unit of work, while many methods put their command text or procedure name into the shared proc
 * field just before use.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using DataStructure = Selnotec.DataStructure;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 退换货单(退换货单标头ReturnsForm)
    /// </summary>
    public class ReturnsForm : DalBase
    {
        #region 插入退换货单保存过程快速语句

        /// <summary>
        /// 插入退换货单保存过程快速语句
        /// </summary>
        /// <remarks>
        /// 用在C#生成相应语句
        /// </remarks>
        private const string INSERT_VOUCHER = "INSERT INTO ReturnsForm(ReturnsCode,ReturnsType,NoticeCode,FormCode,HouseCode,Remark,Maker,TransferPrice,CanReturnMoney,ReturnMoney,ExpressCompanyID,ReasonID,Status,ProductSum,PackageSum,CiXiu,ZhiBan,AuditTime) VALUES('{0}',{1},'{2}',{3},'{4}',{5},{6},'{7}',{8},{9},{10},'{11}',1,{12},{13},{14},{15},getdate())";

        /// <summary>
        /// 插入退换货单保存过程快速语句
        /// </summary>
        /// <remarks>
        /// 用在C#生成相应语句
        /// </remarks>
        private const string INSERT_DETAIL = "INSERT INTO ReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,ProductName,Amount,SellPrice,Size,ReasonID,Remark,Discount,CiXiu,PresentPoint) VALUES('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},'{8}',{9},{10},{11},{12})";
        /// <summary>
        /// 插入拒收保存过程快速语句
        /// </summary>
        /// <remarks>
        /// 用在C#生成相应语句
        /// </remarks>
        private const string INSERT_REJECT_DETAIL = @"insert into ReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,ProductName,Amount,SellPrice,Size,Discount,CiXiu,ZhiBan,ProductCodeCom,SuitCodeCom,SuitRowNoCom,SellPriceCom,AmountCom,PresentPoint) 
            select '{0}',ProductCode,SuitCode,SuitRowNo,ProductName,OrderAmount,SellPrice,Size,Discount,CiXiu,ZhiBan,ProductCode,SuitCode,SuitRowNo,SellPrice ,OrderAmount,PresentPoint
from OrderDetail where FormCode={1} ";


        /// <summary>
        /// 查看退换货单语句
        /// </summary>
        private const string VIEW_SELECT = @"Select  ReturnsCode,  NoticeCode,ReturnsType,Formcode,r.HouseCode as HouseCode,
r.CreateTime  CreateTime,r.Remark   Remark,Maker,e.EmployeeName as MakerName,
HouseAdmin,ByPeople,r.TransferPrice as TransferPrice,ReturnMoney,r.Status as Status,r.ExpressCompanyID,CompanyName ,ReasonID,
TotalSum,ProductSum,CiXiu,ZhiBan,PackageSum,r.ReturnPoints,r.ReplacementType,r.AcceptCode
FROM ReturnsForm r left join Employee e on r.Maker=e.EmployeeNo 
left outer join ExpressCompany ec on r.ExpressCompanyID=ec.ExpressCompanyID";

        /// <summary>
        /// 插入退套退换退换货单语句
        /// </summary>
        private const string INSERT_RETURNFORM = @"INSERT INTO ReturnsForm(ReturnsCode,ReturnsType,FormCode,HouseCode,Remark,Maker,TransferPrice,CanReturnMoney,ReturnMoney,
                                                 ExpressCompanyID,Status,ProductSum,PackageSum,CiXiu,ZhiBan,ReplacementType,NoticeCode,ReturnPoints,ParcelListNo,AcceptCode,RelHouseCode) 
                                                 VALUES('{0}',{1},{2},'{3}',{4},{5},'{6}','{7}',{8},{9},0,'{10}',{11},{12},{13},{14},'{15}',{16},'{17}','{18}','{19}')";

        /// <summary>
        /// 插入退套退换退换货物明细语句
        /// </summary>
        private const string INSERT_RETURNDETAIL = @"INSERT INTO ReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,ProductName,Amount,SellPrice,Size,ReasonID,Remark,
                                                   Discount,CiXiu,HouseCode,ProductStatus,ProductCodeCom,SuitCodeCom,SuitRowNoCom,SellPriceCom,AmountCom,points,lineId) 
                                                   VALUES('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},'{8}',{9},{10},{11},'{12}','{13}','{14}','{15}',{16},{17},{18},{19},{20})";

        /// <summary>
        /// 插入退换备份退换货物明细语句
        /// </summary>
        private const string INSERT_RETURNDETAILHISTORY = @"INSERT INTO ReturnsDetailHistory(ReturnsCode,ProductCode,SuitCode,SuitRowNo,ProductName,Amount,SellPrice,Size,ReasonID,Remark,
                                                   Discount,CiXiu,HouseCode,ProductStatus,ProductCodeCom,SuitCodeCom,SuitRowNoCom,SellPriceCom,AmountCom,points,lineId) 
                                                   VALUES('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},'{8}',{9},{10},{11},'{12}','{13}','{14}','{15}',{16},{17},{18},{19},{20})";

        /// <summary>
        /// 插入退换货单批次信息语句
        /// </summary>
        /// <remarks>
        /// 用在C#生成相应语句
        /// </remarks>
        private const string INSERT_RETURNBATCHDETAIL = "INSERT INTO ReturnBatchDetail(BatchNo,ReturnsCode,CreatMan,UpdateMan,Status) VALUES('{0}','{1}',{2},{3},{4})";

        /// <summary>
        /// Variant of INSERT_VOUCHER used by CreateReplaceMent. It has the same slots {0} to {15},
        /// plus ReplacementType fixed at 2 and IsException taken from {16}. Status is fixed at 1
        /// and AuditTime at the server time, so the row is written already audited. Slots {5} and
        /// {6} are unquoted because they receive parameter names from AddTextParameter, not values.
        /// </summary>
        private const string INSERT_VOUCHER_REPLACEMENT = "INSERT INTO ReturnsForm(ReturnsCode,ReturnsType,NoticeCode,FormCode,HouseCode,Remark,Maker,TransferPrice,CanReturnMoney,ReturnMoney,ExpressCompanyID,ReasonID,Status,ProductSum,PackageSum,CiXiu,ZhiBan,AuditTime,ReplacementType,IsException) VALUES('{0}',{1},'{2}',{3},'{4}',{5},{6},'{7}',{8},{9},{10},'{11}',1,{12},{13},{14},{15},getdate(),2,{16})";
        /// <summary>
        /// Detail insert for CreateReplaceMent with sixteen slots, {0} to {15}. {7} Size and {9}
        /// Remark are unquoted parameter-name slots, while HouseCode and the exchanged product,
        /// suit code and suit row ({12} to {15}) are quoted literals. Unlike INSERT_RETURNDETAIL it
        /// writes no exchanged price, exchanged amount, points or line id.
        /// </summary>
        private const string INSERT_DETAIL_REPLACEMENT = "INSERT INTO ReturnsDetail(ReturnsCode,ProductCode,SuitCode,SuitRowNo,ProductName,Amount,SellPrice,Size,ReasonID,Remark,Discount,CiXiu,HouseCode,ProductCodeCom,SuitCodeCom,SuitRowNoCom) VALUES('{0}','{1}','{2}',{3},'{4}',{5},{6},{7},'{8}',{9},{10},{11},'{12}','{13}','{14}','{15}')";
        #endregion

        #region 获得订单总退款和总使用礼品卡的金额
        /// <summary>
        /// 订单总退款金额
        /// </summary>
        /// <returns>金额</returns>
        public decimal GetRefundMoney(string returnsCode)
        {
            // Sums the absolute value of every live (IsCancel=0), refund-flagged, IsCOD=0 payment
            // row of the return, so the sign stored in PaymentSum does not matter: rows of -100
            // and 50 give 150. isnull turns the NULL that SUM yields over no rows into 0, so a
            // return without payments gives 0 instead of a conversion failure.
            string sql = @"select  isnull(sum(abs(PaymentSum)),0)  from ReturnsPayment
	                        where ReturnsCode=@ReturnsCode and IsCancel=0 and IsRefund=1 and IsCOD=0";

            // The return code is bound as an NVarChar parameter instead of being formatted into
            // the text; the next three money lookups repeat this pattern.
            SqlParameter spm = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            spm.Value = returnsCode;
            SqlParameter[] spmArr = new SqlParameter[] { spm };
            // ExecuteScalar reads the first column of the first row, which this query always
            // produces, and Convert.ToDecimal turns it into the result.
            return System.Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, spmArr));
            
        }

        /// <summary>
        /// 订单总退礼品卡金额
        /// </summary>
        /// <returns>金额</returns>
        public decimal GetGiftCardMoney(string returnsCode)
        {
            // Only non-refund rows (IsRefund=0) that carry a card number are counted: an empty or
            // NULL CardNum and the literal '0' are both excluded. The result is again a sum of
            // absolute values, with 0 when nothing matches.
            string sql = @"select  isnull(sum(abs(PaymentSum)),0)  from ReturnsPayment
	                        where ReturnsCode=@ReturnsCode and IsCancel=0 and IsRefund=0 and isnull(CardNum,'')<>'' and CardNum<>'0'";

            SqlParameter spm = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            spm.Value = returnsCode;
            SqlParameter[] spmArr = new SqlParameter[] { spm };
            return System.Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, spmArr));
        }
        #endregion
        #region 订单总支付的礼品卡金额
        /// <summary>
        /// 订单总退礼品卡金额
        /// </summary>
        /// <returns>金额</returns>
        public decimal GetGiftCardMoney(long formCode)
        {
            // Overload keyed by order instead of by return. It totals absolute PaymentSum over
            // live orderPayment rows whose paymentTypeid is one of the three listed codes and
            // whose CardNum is set and not '0'. Callers choose between the two same-named queries
            // by passing a long form code or a string return code.
            string sql = @"select  isnull(sum(abs(PaymentSum)),0)
                            from orderPayment
                            where
                            Formcode=@formCode
                            and IsCancel=0 
                            and paymentTypeid in('05','08','10')
                            and isnull(CardNum,'')<>'' and CardNum<>'0'";

            // The order code is bound as BigInt, matching the long argument.
            SqlParameter spm = new SqlParameter("@formCode", SqlDbType.BigInt);
            spm.Value = formCode;
            SqlParameter[] spmArr = new SqlParameter[] { spm };
            return System.Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, spmArr));
        }
        #endregion

        #region 获得退货后剩余金额

        /// <summary>
        /// 订单总退款金额
        /// </summary>
        /// <returns>金额</returns>
        public decimal GetCanUseMoney(string returnsCode)
        {
            // Totals every live non-refund payment row of the return, with or without a card
            // number. GetGiftCardMoney(string) adds only a subset of these rows and both sum
            // absolute values, so this result is never below that one for the same code.
            string sql = @"select isnull(sum(abs(paymentSum)),0) from returnspayment where returnscode=@ReturnsCode and IsCancel=0 and IsRefund=0 ";

            SqlParameter spm = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            spm.Value = returnsCode;
            SqlParameter[] spmArr = new SqlParameter[] { spm };
            return System.Convert.ToDecimal(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, spmArr));
        }
        #endregion

        #region 修改退换货单

        /// <summary>
        /// 修改退换货单的退换货标识
        /// </summary>
        public bool Update(
                           Model.Stock.Voucher.ReturnInVoucher returnInVoucher
            )
        {
            // result turns true only when the update procedure's scalar is positive. The procedure
            // also receives the voucher's Freight as @TransferPrice.
            bool result = false;
            // The work runs inside a unit of work obtained from the service locator. Complete is
            // reached only after the inner transaction commits, so an exception skips both the
            // commit and Complete.
            using (Selnotec.Domain.Repository.IUnitOfWork uow = Selnotec.Common.ServiceLocator.GetObject<Selnotec.Domain.Repository.IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(Selnotec.Services.UnitOfWorkDefinition.DefaultDefinition))
            {
                // A local transaction on the base class's CurrentConnection groups the type update
                // with the payment cancellation. The Receipt helpers receive tran, so their writes
                // fall under the same commit.
                using (SqlTransaction tran = CurrentConnection.BeginTransaction())
                {

                    proc = "ProcUpdateReturnsFormReturnsType";
                    SqlParameter[] param_UpdateReturnsForm_ReturnsType = new SqlParameter[]{
                        new SqlParameter("@ReturnsCode", returnInVoucher.Code),
                        new SqlParameter("@TransferPrice", returnInVoucher.Freight)
                    };
                    // If the procedure returns no rows, ExecuteScalar yields null, Convert.ToInt32
                    // turns it into 0, and the method reports false.
                    int i = System.Convert.ToInt32(SqlHelper.ExecuteScalar(tran, CommandType.StoredProcedure, proc, param_UpdateReturnsForm_ReturnsType));

                    if (i > 0)
                    {
                        //修改退款金额操作
                        bool isNeedUpdateReturnPayment = Order.AfterSales.Receipt.IsNeedUpdateReturnPayment(tran, returnInVoucher.Code);
                        // Payments are cancelled only when the Receipt check asks for it. result
                        // becomes true after a successful type update whichever way this check
                        // goes.
                        if (isNeedUpdateReturnPayment)
                        {
                            Order.AfterSales.Receipt.UpdaetReturnsPaymentToCancel(tran, returnInVoucher.Code);
                        }
                        result = true;
                    }

                    // Commit also runs when i is 0, because the update changed nothing to undo. An
                    // exception before this line leaves the transaction uncommitted, and disposing
                    // it rolls it back.
                    tran.Commit();
                }
                uow.Complete();
            }

            return result;
        }
        #endregion

        #region 修改退换货单
        /// <summary>
        /// 修改退换货单，并返回可退款金额
        /// </summary>
        /// <param name="returnInVoucher"></param>
        /// <returns></returns>
        public decimal UpdateReturnsForm(
           Model.Stock.Voucher.ReturnInVoucher returnInVoucher
            )
        {
            // Runs the same type update as Update, but on a fresh connection with no transaction.
            // money stays 0 when the procedure's scalar is not positive; otherwise it comes from
            // ProcReturnMoneyEx2 through ReturnMoneyNotToAccount.
            decimal money = 0;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                proc = "ProcUpdateReturnsFormReturnsType";
                SqlParameter[] param_UpdateReturnsForm_ReturnsType = new SqlParameter[]{
                        new SqlParameter("@ReturnsCode", returnInVoucher.Code),
                        new SqlParameter("@TransferPrice", returnInVoucher.Freight)
                    };
                // A missing result row converts to 0 here, which skips the money calculation and
                // returns 0.
                int i = System.Convert.ToInt32(SqlHelper.ExecuteScalar(conn, CommandType.StoredProcedure, proc, param_UpdateReturnsForm_ReturnsType));

                if (i > 0)
                {
                    //订单可退款金额
                    money = ReturnMoneyNotToAccount(conn, returnInVoucher); 
                }
            }

            return money;
        }
        #endregion

        #region 创建退换货单

        /// <summary>
        /// 创建退货单
        /// </summary>
        /// <param name="v"></param>
        public decimal CreateReturnsForm(
               Model.Stock.Voucher.ReturnInVoucher v
            )
        {
            // Writes an audited header (INSERT_VOUCHER fixes Status to 1) and, for a reject,
            // detail lines copied from the order plus the order-side status changes, all as one
            // text batch. It then runs the store, payment and return-money procedures on the same
            // open connection and returns the refundable amount. There is no local transaction
            // here, so each statement commits as it runs unless the connection joined an ambient
            // transaction when it was opened.
            decimal money = 0;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                StringBuilder sbSql = new StringBuilder();
                // parms collects every text value for the whole batch. AddTextParameter names each
                // one after the current count, so names stay unique even though the Remark and
                // Maker prefixes repeat.
                List<SqlParameter> parms = new List<SqlParameter>();
                // Slots follow INSERT_VOUCHER: NoticeCode and HouseCode are quoted literals, and
                // OrderCode is unquoted, so it must format as a number. With parms empty, Remark
                // and Maker become @Remark0 and @Maker1.
                sbSql.AppendLine(string.Format(INSERT_VOUCHER,
                    v.Code
                    , v.VoucherTypeValue
                    , v.NoticeCode
                    , v.OrderCode
                    , v.HouseCode
                    , AddTextParameter(parms, "@Remark", v.Remark)
                    , AddTextParameter(parms, "@Maker", v.Inputer)
                    , v.Freight
                    , v.TotalSum
                    , v.ReturnMoney
                    , v.ExpressCompanyID
                    , v.ReasonID
                    , v.ProductSum
                    , v.PackageSum
                    , v.CiXiu
                    , v.ZhiBan
                    ));

                //如果是拒收入库
                if (v.VoucherType == Model.Stock.Voucher.ReturnInVoucher.ReturnInVoucherType.TypeReject)
                {
                    // For a reject, the detail lines do not come from v.DetailList. They are
                    // copied from the order's OrderDetail rows, with OrderAmount as Amount and the
                    // same product, suit, price and amount repeated in the *Com columns.
                    sbSql.AppendLine(string.Format(INSERT_REJECT_DETAIL
                                        , v.Code
                                        , v.OrderCode)
                                        );

                    #region 拒收修改订单表状态为-6(加预处理同步)

                    // The pretreatment block runs only when the order has OrderType=2 and a form
                    // code whose first digit is 3. It reads the return code stored on that order,
                    // sets PreStatus 9 on the matching pretreatment rows and writes a log row. It
                    // declares @ReturnsCode in the batch, so it can appear only once per batch.
                    sbSql.AppendLine(string.Format(@" IF EXISTS(SELECT formcode FROM dbo.OrderForm(NOLOCK) WHERE formcode={0} AND OrderType=2  and  substring(Cast(FormCode as varchar),1,1) = '3')
								BEGIN
                                                    declare @ReturnsCode VARCHAR(20)              
                                                    set  @ReturnsCode = (select ReturnsCode from OrderForm where FormCode={0})
 									--update ReturnsForm set ReturnsType = 3 where ReturnsCode= @ReturnsCode 
                                                    UPDATE PretreatmentForm SET PreStatus = 9 WHERE ReturnsCode = @ReturnsCode 
                                                    INSERT INTO PretreatmentLog(ReturnsCode,CsNo,OperateType,IP,LogTxt) VALUES( @ReturnsCode,'','13','','拒收入库')
								 END", v.OrderCode));
                    // Sets the order to Status -6 and stamps updatetime. Notices whose NewFormCode
                    // is this order are set to -1 next.
                    sbSql.AppendLine(string.Format("update orderForm set Status=-6,updatetime=getdate() where FormCode={0}"
                                                    , v.OrderCode));

                    #region 修改通知单状态

                    // After the notices, the reject branch sets iscancel=1 on every OnSitePayment
                    // row of the order.
                    sbSql.AppendLine(string.Format("update Notice Set status=-1 where NewFormCode={0}"//取消
                                                    , v.OrderCode));

                    #endregion
                    //允许改单之后，原单的不支持的付款方式会被修改为iscancel=1,所以到货付款只会存在最后一笔有效金额
                    //如：原始单：[到货付款]-169.00，现在改单[礼品卡]-169，换货之后原始单最后一笔到货付款才会标示为iscancel=1
                    sbSql.AppendLine(string.Format("update OnSitePayment set iscancel=1 where FormCode={0}", v.OrderCode));

                    #endregion
                }
                // The whole text and all collected parameters go in one round trip. An error
                // raised by the batch throws here, so the procedures below do not run.
                SqlHelper.ExecuteNonQuery(conn, CommandType.Text, sbSql.ToString(), parms.ToArray());


                //产生退款单的存储过程调用
                Store(v.Code, null, conn);
                // ProcReturnsStore runs before ProcReturnsPaymentInsert, and both run before
                // ProcReturnMoneyEx2, all on conn, so each later procedure sees the rows the
                // earlier ones wrote. Passing null for the transaction makes both overloads use
                // conn.
                CreatePayments(v.Code, null, conn);
                money = ReturnMoneyNotToAccount(conn, v);
            }

            return money;
        }

        /// <summary>
        /// 申请拒收的sql
        /// </summary>
        static void AppendSwapOrderRejectSQL(StringBuilder sb, Model.Stock.Voucher.ReturnInVoucher v)
        {

            // Appends one statement, ended by a semicolon, that sets status -1 on after-sales rows
            // still at status 1 whose SwapOrderId equals the OrigOrder of the given order. The
            // subquery must yield at most one row, or SQL Server raises an error.
            sb.AppendFormat(@"update OrderDetailAfterSales set status=-1 
where status=1 and SwapOrderId=(select OrigOrder from OrderForm where FormCode={0});", v.OrderCode);

        }

        /// <summary>
        /// 根据订单明细列表信息，计算可退金额
        /// </summary>
        /// <param name="conn">数据库连接</param>
        /// <param name="v">退换货单</param>
        private decimal ReturnMoneyNotToAccount(SqlConnection conn, Model.Stock.Voucher.ReturnInVoucher v)
        {
            // Calls ProcReturnMoneyEx2 with @IsReturnVirtualAccount false and adds up the Amount
            // column of its first result table. A DataSet with no tables gives 0.
            decimal money = 0;
            //生成所有资金在途记录，并计算可退金额
            proc = "ProcReturnMoneyEx2";

            SqlParameter[] param = new SqlParameter[] { 
                        new SqlParameter("@ReturnsCode", v.Code),
                        new SqlParameter("@IsReturnVirtualAccount",false)
                                                      };
            // The procedure runs on the caller's open connection, so it sees rows the caller wrote
            // earlier on that connection.
            DataSet ds = SqlHelper.ExecuteDataset(conn, CommandType.StoredProcedure, proc, param);
            if (ds.Tables.Count > 0)
            {
                DataTable dtReturnUnit = ds.Tables[0];
                foreach (DataRow dr in dtReturnUnit.Rows)
                {
                    // The as-cast yields null for DBNull or for any boxed type other than decimal,
                    // so such rows add 0. For example, Amounts of 30.00, DBNull and 20.50 give
                    // 50.50.
                    money += (dr["Amount"] as decimal?) ?? 0;
                }
            }

            return money;
        }

        /// <summary>
        /// 创建换货退退货单()
        /// </summary>
        /// <param name="v"></param>
        public void Create(Model.Stock.Voucher.ReturnInVoucher v)
        {
            // A connection opened inside the TransactionScope enlists in its transaction. The
            // batch, the procedures and the points call in CreateScope therefore commit together
            // at Complete and roll back if an exception leaves the scope first.
            using (System.Transactions.TransactionScope tran = new System.Transactions.TransactionScope())
            {
                this.CreateScope(v);
                // Complete only marks the scope; the commit happens when the using block disposes
                // it.
                tran.Complete();
            }
        }

        /// <summary>
        /// 创建换货退退货单()
        /// </summary>
        /// <param name="v"></param>
        public void CreateScope(Model.Stock.Voucher.ReturnInVoucher v)
        {


            using (SqlConnection conn = new SqlConnection(connString))
            {
                // The open connection is published under a context key for the duration of the
                // writes, so other code that reads that key meanwhile gets this connection. The
                // finally block clears the key even when a step throws.
                Selnotec.Util.Context.NeutralContext.Put("NC_UNITOFWORK_TRANSACTION_CONNECTION", conn);
                try
                {
                    conn.Open();
                    StringBuilder sbSql = new StringBuilder();
                    List<SqlParameter> parms = new List<SqlParameter>();
                    // Writes the same audited header as CreateReturnsForm, with Status 1 and
                    // AuditTime set to the server time.
                    sbSql.AppendLine(string.Format(INSERT_VOUCHER, v.Code, v.VoucherTypeValue, v.NoticeCode, v.OrderCode, v.HouseCode, AddTextParameter(parms, "@Remark", v.Remark), AddTextParameter(parms, "@Maker", v.Inputer), v.Freight, v.TotalSum, v.ReturnMoney, v.ExpressCompanyID, v.ReasonID, v.ProductSum, v.PackageSum, v.CiXiu, v.ZhiBan));

                    //如果是拒收入库
                    if (v.VoucherType == Model.Stock.Voucher.ReturnInVoucher.ReturnInVoucherType.TypeReject)
                    {
                        sbSql.AppendLine(string.Format(INSERT_REJECT_DETAIL, v.Code, v.OrderCode));

                        #region 拒收修改订单表状态为-6(加预处理同步)

                        // This is the same pretreatment block as in CreateReturnsForm. It declares
                        // @ReturnsCode, and the later reject statement declares @PriceDeductions,
                        // so neither name may be declared again in this batch.
                        sbSql.AppendLine(string.Format(@" IF EXISTS(SELECT formcode FROM dbo.OrderForm(NOLOCK) WHERE formcode={0} AND OrderType=2  and  substring(Cast(FormCode as varchar),1,1) = '3')
								BEGIN
                                                    declare @ReturnsCode VARCHAR(20)              
                                                    set  @ReturnsCode = (select ReturnsCode from OrderForm where FormCode={0})
 									--update ReturnsForm set ReturnsType = 3 where ReturnsCode= @ReturnsCode 
                                                    UPDATE PretreatmentForm SET PreStatus = 9 WHERE ReturnsCode = @ReturnsCode 
                                                    INSERT INTO PretreatmentLog(ReturnsCode,CsNo,OperateType,IP,LogTxt) VALUES( @ReturnsCode,'','13','','拒收入库')
								 END", v.OrderCode));

                        // Sets the order to Status -6; the notices that point to it through
                        // NewFormCode follow.
                        sbSql.AppendLine(string.Format("update orderForm set Status=-6,updatetime=getdate() where FormCode={0}", v.OrderCode));

                        #region 修改通知单状态

                        // The reject branch also cancels the order's on-site payments. It then
                        // writes PromotionDeductions as the sum of absolute amounts of the order's
                        // price rows with pricetypeid 3 or 4, or 0 when there are none. That last
                        // update matches the header by v.Code, so it must come after the header
                        // insert in the same batch.
                        sbSql.AppendLine(string.Format("update Notice Set status=-1 where NewFormCode={0}"//取消
                                                        , v.OrderCode));

                        #endregion
                        //允许改单之后，原单的不支持的付款方式会被修改为iscancel=1,所以到货付款只会存在最后一笔有效金额
                        //如：原始单：[到货付款]-169.00，现在改单[礼品卡]-169，换货之后原始单最后一笔到货付款才会标示为iscancel=1
                        sbSql.AppendLine(string.Format("update OnSitePayment set iscancel=1 where FormCode={0}", v.OrderCode));

                        //更新劵：拒收退回扣除金额（rejectMoney）
                        sbSql.AppendLine(string.Format(@"DECLARE @PriceDeductions DECIMAL(18,2)
														SELECT @PriceDeductions=SUM(ABS(amount)) FROM orderprices(nolock) WHERE pricetypeid IN(3,4) AND formcode='{0}'			
														UPDATE ReturnsForm SET PromotionDeductions=ISNULL(@PriceDeductions,0) WHERE ReturnsCode='{1}'", v.OrderCode, v.Code));
                        #endregion
                    }
                    else
                    {
                        #region 根据退换货类型对订单信息表的退包标志赋值
                        // GetHashCode on an int-backed enum returns its underlying value, so
                        // intValue is that value plus 1. With intValue 2, an AfterSales of 0
                        // becomes 2, an AfterSales of 1 or 3 becomes 3, and 2 stays 2. The two
                        // statements touch disjoint rows, so their order does not change the
                        // outcome.
                        int intValue = v.VoucherType.GetHashCode() + 1;
                        sbSql.AppendLine(string.Format("update OrderForm set AfterSales=3,updatetime=getdate() where AfterSales>0 and  AfterSales<>{1} and FormCode={0}", v.OrderCode, intValue));
                        sbSql.AppendLine(string.Format("update OrderForm set AfterSales={1},updatetime=getdate() where AfterSales=0 and FormCode={0}", v.OrderCode, intValue));
                        #endregion

                        #region 处理订单退换物明细表

                        // Each detail line becomes one INSERT_DETAIL statement. ProductName has
                        // its single quotes doubled because it is written as a literal, while Size
                        // and Remark go in as parameters such as @Size2 and @Remark3. A null
                        // ProductName throws NullReferenceException here, before anything is sent.
                        foreach (Model.Stock.Voucher.ReturnInDetail d in v.DetailList)
                        {
                            sbSql.AppendLine(string.Format(INSERT_DETAIL, v.Code, d.ProductCode, d.SuitCode, d.SuitRowNO, d.ProductName.Replace("'", "''")
                                , d.Amount
                                , d.SellPrice
                                , AddTextParameter(parms, "@Size", d.Size)
                                , d.ReasonID
                                , AddTextParameter(parms, "@Remark", d.Remark)
                                , d.Discount
                                , d.CiXiu
                                , d.PresentPoint
                                ));
                        }

                        #endregion
                        // The notice status written below is 13 for every non-reject type and 23
                        // for an exchange.
                        int st = 13;

                        if (v.VoucherType == Model.Stock.Voucher.ReturnInVoucher.ReturnInVoucherType.TypeExchange)
                        {
                            st = 23;
                        }
                        #region 更新退换货通知单状态

                        // NoticeCode is matched as a quoted literal, and InTime is set to the
                        // server time.
                        sbSql.AppendLine(string.Format("update Notice set [status]={1},InTime=getdate() where NoticeCode='{0}'",
                            v.NoticeCode
                            , st));
                        #endregion
                    }
                    // Header, order flags, details and notice update all go in one batch. A
                    // failure throws before any procedure runs and, under Create's scope, rolls
                    // back with everything else.
                    SqlHelper.ExecuteNonQuery(conn, CommandType.Text, sbSql.ToString(), parms.ToArray());
                    //产生退款单的存储过程调用
                    Store(v.Code, null, conn);
                    // After the batch, ProcReturnsStore, ProcReturnsPaymentInsert and
                    // ProcReturnMoneyEx run in that order on conn.
                    CreatePayments(v.Code, null, conn);
                    //以下为应付账协议代码
                    PayableAccount(v.Code, conn, false);
                }
                finally
                {
                    // Clearing the key here means code reading it after the try block no longer
                    // finds this connection; the points call below uses conn directly.
                    Selnotec.Util.Context.NeutralContext.Put("NC_UNITOFWORK_TRANSACTION_CONNECTION", null);
                }

                #region 调用存储过程回退积分
                // ProcBankSetPointsByFormCode runs whatever the voucher type, with v.ReturnPoits
                // as @points, empty operator fields and a fixed remark. It runs after the finally
                // block but still inside the Create scope when called through Create.
                proc = "ProcBankSetPointsByFormCode";

                SqlParameter[] param = new SqlParameter[]{
                    new SqlParameter("@formCode",v.OrderCode),
                    new SqlParameter("@points",v.ReturnPoits),
                    new SqlParameter("@InputMan",""),
                    new SqlParameter("@ByPeople",""),
                    new SqlParameter("@Remark","订单拒收，积分返还"),
                    new SqlParameter("@rs",SqlDbType.BigInt,50)};
                // The sixth parameter, @rs, is marked Output so that the procedure can assign it.
                param[5].Direction = ParameterDirection.Output;

                SqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, proc, param);
                #endregion
            }
        }

        /// <summary>
        /// 通过存储过程产生退货单的信箱
        /// </summary>
        /// <param name="returnsCode"></param>
        private void Store(string returnsCode, SqlTransaction tran)
        {
            // Two-argument overload for transaction-bound callers such as CreateReplaceMent.
            // Passing null as conn sends the call down the transaction path.
            Store(returnsCode, tran, null);
        }
        /// <summary>
        /// 通过存储过程产生退货单的信箱
        /// </summary>
        /// <param name="returnsCode"></param>
        private void Store(string returnsCode, SqlTransaction tran, SqlConnection conn)
        {
            // ProcReturnsStore receives only the return code. When conn is non-null it is used and
            // tran is ignored; otherwise the call goes through tran.
            proc = "ProcReturnsStore";
            SqlParameter sp = new SqlParameter("ReturnsCode", SqlDbType.NVarChar);
            sp.Value = returnsCode;
            SqlParameter[] param = new SqlParameter[] {sp};
            if (conn != null)
            {
                SqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, proc, param);
            }
            else
            {
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);
            }

        }
        #region 应收账
        /// <summary>
        /// 通过存储过程产生退货表对应数据退到应收账
        /// </summary>
        /// <param name="returnsCode"></param>
        private void PayableAccount(string returnsCode, SqlConnection connection, bool isReturnVirtualAccount)
        {
            // Runs ProcReturnMoneyEx with only the return code on the given open connection;
            // CreateScope calls it last of its three procedures.
            proc = "ProcReturnMoneyEx";
            SqlParameter sp = new SqlParameter("ReturnsCode", SqlDbType.NVarChar);
            sp.Value = returnsCode;
            SqlParameter[] param = new SqlParameter[] { sp };
            SqlHelper.ExecuteNonQuery(connection, CommandType.StoredProcedure, proc, param);

        }
        #endregion

        /// <summary>
        /// 退货单退回金额
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <param name="tran"></param>
        private void ReturnMoney(string returnsCode, SqlTransaction tran)
        {
            // Runs ProcReturnMoney for the return code inside the caller's transaction.
            proc = "ProcReturnMoney";
            SqlParameter sp = new SqlParameter("ReturnsCode", SqlDbType.NVarChar);
            sp.Value = returnsCode;
            SqlParameter[] param = new SqlParameter[] { sp };
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);
        }

        /// <summary>
        /// 产生退换货单的支付
        /// </summary>
        /// <param name="returnsCode"></param>
        private void CreatePayments(string returnsCode, SqlTransaction tran)
        {
            // Transaction overload: it passes null for conn, so the three-argument version uses
            // tran.
            CreatePayments(returnsCode, tran, null);
        }
        /// <summary>
        /// 产生退换货单的支付
        /// </summary>
        /// <param name="returnsCode"></param>
        private void CreatePayments(string returnsCode, SqlTransaction tran, SqlConnection conn)
        {
            // Same conn-or-tran dispatch as Store, here for ProcReturnsPaymentInsert: conn wins
            // when both are given.
            proc = "ProcReturnsPaymentInsert";
            SqlParameter sp = new SqlParameter("ReturnsCode", SqlDbType.NVarChar);
            sp.Value = returnsCode;
            SqlParameter[] param = new SqlParameter[] { sp };
            if (conn != null)
            {
                SqlHelper.ExecuteNonQuery(conn, CommandType.StoredProcedure, proc, param);
            }
            else
            {
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);
            }


        }
        #endregion

        #region 查看退换货单
        /// <summary>
        /// 查看退换货单
        /// </summary>
        /// <param name="pReturnsCode">退货单号</param>
        /// <returns>SqlDataReader</returns>
        public SqlDataReader View(string pReturnsCode)
        {
            // Appends the filter to VIEW_SELECT. That query left-joins Employee for MakerName and
            // ExpressCompany for CompanyName, so a header with no match there still returns, with
            // NULLs in those columns. A null code is sent as an empty string.
            proc = VIEW_SELECT + " where   ReturnsCode=@ReturnsCode";
            // SqlHelper opens its own connection for this reader, so the caller must dispose the
            // reader to close it, as AcceptAnalyzeExceptionUpdateUserPoints does with using.
            return SqlHelper.ExecuteReader(connString, CommandType.Text, proc, new SqlParameter("@ReturnsCode", pReturnsCode ?? string.Empty));
        }
        /// <summary>
        /// 通过订单号查看退换货单
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns>DataSet</returns>
        public DataSet GetByFormCode(long formCode)
        {
            proc = "ProcReturnsFormSelectByFormCode";
            // SqlHelperParameterCache discovers the procedure's parameters and caches them. Index
            // 0 is taken to be the form-code input, so reordering the procedure's parameters
            // breaks this positional assignment.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = formCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, param);
        }
        #endregion

        #region 快速查询退换货单
        ///<summary>
        /// 快速查询退换货单
        /// </summary>
        /// <param name="condition">查询条件</param>
        public DataSet Search(string condition)
        {
            // condition is inserted as raw SQL after WHERE and must be a complete predicate, such
            // as Status=1. An empty string leaves "where  order by", which SQL Server rejects.
            // Rows come from View_ReturnsForm without locks, ordered by CreateTime.
            proc = string.Format("select * from View_ReturnsForm (nolock) where {0} order by CreateTime", condition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, proc);
        }

        #endregion

        #region 获得件数

        /// <summary>
        /// 获得件数
        /// </summary>
        /// <param name="returnCodeList"></param>
        /// <returns></returns>
        public int GetProductCount(string returnCodeList)
        {
            // returnCodeList is pasted inside IN (...), so it must already be a comma-separated
            // list of quoted codes, such as 'R1','R2'. The result is the sum of Amount over all
            // their detail lines, or 0 when none match, read over the read-only connection string.
            proc = string.Format("select ISNULL(SUM(amount),0) from ReturnsDetail(nolock) where ReturnsCode in ({0})", returnCodeList);
            return System.Convert.ToInt32(SqlHelper.ExecuteScalar(readOnlyConnString, CommandType.Text, proc));
        }
        #endregion

        #region 获得SKU数量

        /// <summary>
        /// 获得SKU数量
        /// </summary>
        /// <param name="returnCodeList"></param>
        /// <returns></returns>
        public int GetSKUCount(string returnCodeList)
        {
            // Distinct product codes are counted over all listed returns together. Lines for
            // products A, A and B spread over 'R1' and 'R2' give 2.
            proc = string.Format("select  count(distinct ProductCode) from ReturnsDetail(nolock) where ReturnsCode in ({0})", returnCodeList);
            return System.Convert.ToInt32(SqlHelper.ExecuteScalar(readOnlyConnString, CommandType.Text, proc));
        }
        #endregion

        #region 获得可退货款
        /// <summary>
        /// 获得可退货款
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public decimal GetCanReturnMoney(long formCode)
        {
            proc = "ProcOrderFormCheckReturnMoney";
            // Index 0 is bound as the form code. Index 1 is read after execution as the refundable
            // amount, so it must be an output parameter of the procedure; a DBNull there makes
            // Convert.ToDecimal throw.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = formCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, param);
            return System.Convert.ToDecimal(param[1].Value);
        }
        #endregion
        #region 获得取消退换货单
        /// <summary>
        /// 获得可取消退换货单
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public DataSet GetCancelByFormCode(long pFormCode)
        {
            // Binds the form code to the first discovered parameter and returns every result table
            // of the procedure.
            proc = "ProcReturnsFormByCancel";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, param);
        }
        #endregion

        #region 获得可换退换货单
        /// <summary>
        /// 获得可换退换货单
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public DataSet GetChangeByFormCode(long pFormCode)
        {
            // Same positional binding as GetCancelByFormCode, for ProcReturnsFormByChange.
            proc = "ProcReturnsFormByChange";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = pFormCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, param);
        }
        #endregion

        #region 取消退换货单
        /// <summary>
        /// 取消退换货单
        /// </summary>
        /// <param name="returnsCode">退换货单ID</param>
        /// <param name="oper">操作员</param>
        /// <param name="ip">操作员IP</param>
        /// <param name="reason">操作原因</param>
        /// <returns>值为0表示成功，非0表示出失败</returns>
        public int Cancel(string returnsCode, string oper, string ip, string reason)
        {
            // Inputs are bound by position: return code, operator, IP and reason. The outcome is
            // read from index 4 after execution, so a DBNull there makes Convert.ToInt32 throw.
            proc = "ProcReturnsFormCancel";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = returnsCode;
            param[1].Value = oper;
            param[2].Value = ip;
            param[3].Value = reason;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, param);
            return System.Convert.ToInt32(param[4].Value);
        }
        #endregion


        #region 更新退换货的退货原因
        public void UpdateReturnsReason(Model.Stock.Voucher.ReturnInVoucher voucher)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Selnotec.ERP.Model.Stock.Voucher.ReturnInDetail d in voucher.DetailList)
            {
                // One UPDATE per detail line, matched on return code, product, suit code and suit
                // row, with ReasonId written as a quoted literal. All statements go in one batch
                // without a transaction, so lines updated before a failing statement keep their
                // new reason.
                sb.AppendLine(string.Format("update ReturnsDetail set ReasonId='{4}' where ReturnsCode='{0}' and ProductCode='{1}' and SuitCode='{2}' and SuitRowNo={3};",
                    voucher.Code, d.ProductCode, d.SuitCode, d.SuitRowNO, d.ReasonID));
            }
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sb.ToString());
        }

        #endregion

        #region 修改退换货单
        /// <summary>
        /// 修改退换货单
        /// </summary>
        /// <param name="iEditType">修改类型 1为插入 2为修改(更新主表+删除详细再插入) 3为取消退换货</param>
        /// <param name="strBatchNo">批次号码</param>
        /// <param name="modelReturnInVoucher">退换货单</param>
        /// <param name="stroper">操作员</param>
        public void EditReturn(int iEditType, Model.Stock.Voucher.ReturnInVoucher modelReturnInVoucher, string strBatchNo, string stroper)
        {
            // iEditType picks the batch. 1 writes a new header, batch link, details and history
            // through BindingExecuteSql; 2 rewrites an open header and replaces all of its detail
            // lines; 3 sets the header to -1 and releases its batch link. Any other value leaves
            // the batch empty. Everything runs in one local transaction that is rolled back, and
            // the exception rethrown, on any error.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                StringBuilder strsql = new StringBuilder();
                List<SqlParameter> parms = new List<SqlParameter>();

                if (iEditType == 1)
                {
                    // BindingExecuteSql returns a new builder that replaces the empty one, and it
                    // adds its text parameters to parms.
                    strsql = BindingExecuteSql(modelReturnInVoucher, strBatchNo, stroper, parms);
                }
                else if (iEditType == 2)
                {
                    // The header update changes CiXiu, ProductSum, PackageSum, ZhiBan and
                    // CanReturnMoney (from TotalSum) only while Status is 0. The delete and
                    // re-insert that follow carry no such status check.
                    strsql.AppendLine(string.Format(@"update ReturnsForm set CiXiu = {1}, ProductSum = {3}, PackageSum = {4}, ZhiBan = {5},CanReturnMoney={6} where Status = 0 and  ReturnsCode = '{2}'"
                        , modelReturnInVoucher.ExpressCompanyID, modelReturnInVoucher.CiXiu, modelReturnInVoucher.Code,
                        modelReturnInVoucher.ProductSum, modelReturnInVoucher.PackageSum, modelReturnInVoucher.ZhiBan, modelReturnInVoucher.TotalSum));

                    // All existing detail lines are removed before the new list is inserted, so
                    // the return ends up holding exactly DetailList. No history rows are written
                    // on this path.
                    strsql.AppendLine(string.Format(@"delete ReturnsDetail where ReturnsCode = '{0}'", modelReturnInVoucher.Code));

                    foreach (Model.Stock.Voucher.ReturnInDetail model in modelReturnInVoucher.DetailList)
                    {
                        // Uses the 21-slot INSERT_RETURNDETAIL. Size and Remark go through
                        // AddTextParameter, and the name has its quotes doubled for the literal.
                        strsql.AppendLine(string.Format(INSERT_RETURNDETAIL,
                            modelReturnInVoucher.Code,                  //退货单号
                            model.ProductCode,                          //商品编号
                            model.SuitCode,                             //套装编号
                            model.SuitRowNO,                            //套装序号
                            model.ProductName.Replace("'", "''"),       //商品名称
                            model.Amount,                               //数量
                            model.SellPrice,                            //商品售价
                            AddTextParameter(parms, "@Size", model.Size), //商品尺码
                            model.ReasonID,                             //退货原因
                            AddTextParameter(parms, "@Remark", model.Remark), //备注
                            model.Discount,                             //折扣
                            model.CiXiu,                                //是否修饰
                            model.HouseCode,                            //仓库编号
                            model.ProductStatus,                        //商品状态
                            model.ProductCodeCom,                       //换货商品编号
                            model.SuitCodeCom,                          //换货套装单号
                            model.SuitRowNOCom,                         //换货套装序号
                            model.SellPriceCom,                         //换货售价
                            model.AmountCom,                            //换货数量
                            model.Points,                               //积分
                            model.LineId                                //退换货项次
                           ));
                    }
                }
                else if (iEditType == 3)
                {
                    // Cancelling sets Status -1 on the header and resets the ReturnBatchDetail row
                    // to Status 0 with the operator and the server time. Detail lines are kept.
                    strsql.AppendLine(string.Format(@"update ReturnsForm set Status = -1 where ReturnsCode = '{0}'",
                        modelReturnInVoucher.Code));


                    strsql.AppendLine(string.Format("update ReturnBatchDetail set UpdateMan = '{0}', UpdateTime = getdate() , Status = 0 where ReturnsCode = '{1}'"
                        , stroper, modelReturnInVoucher.Code));
                }

                try
                {
                    // The batch runs under tran. When it succeeds, the commit follows; otherwise
                    // the catch rolls back and rethrows the original exception.
                    SqlHelper.ExecuteNonQuery(tran, CommandType.Text, strsql.ToString(), parms.ToArray());
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 修改退换货单 再包装
        /// </summary>
        /// <param name="iEditType">修改类型 3为取消退换货</param>
        /// <param name="modelReturnInVoucher">退换货单</param>
        /// <param name="strBatchNo">批次号码</param>
        /// <param name="stroper">操作员</param>
        /// <param name="ip">ip</param>
        public void EditReturn(int iEditType, Model.Stock.Voucher.ReturnInVoucher modelReturnInVoucher, string strBatchNo, string stroper, string ip)
        {
            // Only iEditType 3 adds statements, and for other values the batch is empty. The whole
            // batch runs in a local transaction with rollback and rethrow on error.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                StringBuilder strsql = new StringBuilder();

                if (iEditType == 3)
                {
                    // The fee log row (Action 1) is inserted before ParcelList is cleared, because
                    // it copies TransferFee, IsUnClear, RefundOrderId and IsRefund from the
                    // parcel. Swapping the two statements would log the cleared values.
                    strsql.AppendLine(string.Format("insert into ParcelTransferFeeLog([Action],ParcelListNo,logBy,LogTime,Ip,TransferFee,IsUnClear,RefundOrderId,IsRefund) (select 1,pl.ParcelListNo,'{0}',getdate(),'{1}',pl.TransferFee,pl.IsUnClear,pl.RefundOrderId,pl.IsRefund from parcelList pl left join ReturnsForm rf ON rf.ParcelListNo = pl.ParcelListNo where rf.ReturnsCode='{2}')", stroper, ip, modelReturnInVoucher.Code));
                    // Resets the parcel linked to this return through a join on ParcelListNo.
                    // Phones and billing fields become NULL, Status becomes '0' and IsRefund
                    // becomes 0.
                    strsql.AppendLine(string.Format("UPDATE ParcelList SET Phone = NULL,MobilePhone=NULL,Status='0',MakeBillBy=NULL,MakeBillTime=NULL,ServiceRemark=NULL,TransferFee=NULL,IsUnClear=NULL,RefundOrderId=NULL,IsRefund=0 FROM ParcelList pl inner join ReturnsForm rf ON rf.ParcelListNo = pl.ParcelListNo where rf.ReturnsCode='{0}'", modelReturnInVoucher.Code));
                    strsql.AppendLine(string.Format(@"update ReturnsForm set Status = -1 where ReturnsCode = '{0}'",
                        modelReturnInVoucher.Code));


                    strsql.AppendLine(string.Format("update ReturnBatchDetail set UpdateMan = '{0}', UpdateTime = getdate() , Status = 0 where ReturnsCode = '{1}'"
                        , stroper, modelReturnInVoucher.Code));
                    //修改包装象限箱表状态
                    strsql.AppendLine(string.Format("UPDATE ReturnNotSelnotecProduct SET Status = -1,UpdateBy = '{0}',UpdateTime = getdate() WHERE ReturnsCode = @ReturnsCode",stroper));
                }

                try
                {
                    // The single @ReturnsCode parameter feeds the batch's last statement, which
                    // sets Status -1 on the packaging rows of this return. A null code is sent as
                    // an empty string.
                    SqlHelper.ExecuteNonQuery(tran, CommandType.Text, strsql.ToString(), new SqlParameter("@ReturnsCode", (object)modelReturnInVoucher.Code ?? string.Empty));
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 修改退换货单 退货
        /// </summary>
        /// <param name="iEditType">修改类型 1为插入 2为修改(更新主表+删除详细再插入) 3为取消退换货</param>
        /// <param name="strBatchNo">批次号码</param>
        /// <param name="modelReturnInVoucher">退换货单</param>
        /// <param name="stroper">操作员</param>
        public void EditReturn(int iEditType, Model.Stock.Voucher.ReturnInVoucher modelReturnInVoucher, string strBatchNo, string stroper, string parcelNo, decimal transferFee, bool isUnClear, string ip)
        {
            // Only iEditType 1 builds statements: the same inserts as the four-argument overload,
            // plus the parcel fee and a fee log row with Action 0.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                StringBuilder strsql = new StringBuilder();
                List<SqlParameter> parms = new List<SqlParameter>();

                if (iEditType == 1)
                {
                    strsql = BindingExecuteSql(modelReturnInVoucher, strBatchNo, stroper, parms);

                    // The fee is written only when the parcel has no fee yet (NULL or 0), so a
                    // later return on the same parcel keeps the first fee. Boolean.GetHashCode
                    // gives 1 for true and 0 for false, and that number is written as isUnClear.
                    strsql.AppendLine(string.Format(@"update ParcelList set transferFee={0},isUnClear={1} where ParcelListNo = '{2}' and ((transferFee is null) or (transferFee=0))", transferFee, isUnClear.GetHashCode(), parcelNo));
                    // The log copies the parcel row after the update, so it records the new fee,
                    // or the fee already stored when the update was skipped.
                    strsql.AppendLine(string.Format("insert into ParcelTransferFeeLog([Action],ParcelListNo,logBy,LogTime,Ip,TransferFee,IsUnClear,RefundOrderId,IsRefund) (select 0,ParcelListNo,'{0}',getdate(),'{1}',TransferFee,IsUnClear,RefundOrderId,IsRefund from parcelList where ParcelListNo='{2}')", stroper, ip, parcelNo));
                }

                try
                {
                    SqlHelper.ExecuteNonQuery(tran, CommandType.Text, strsql.ToString(), parms.ToArray());
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }
        #endregion

        #region 根据退换货单号和退货单状态查询退换货单
        /// <summary>
        /// 根据退换货单号和退货单状态查询退换货单
        /// </summary>
        /// <param name="strRetrunsCode">退换货单</param>
        /// <param name="iStatus">状态 -1：删除 0：保存 1：审核</param>
        public DataSet QueryByReturnsCode(string strRetrunsCode, int iStatus)
        {
            // Return code and status are bound to positions 0 and 1 of the discovered parameter
            // set.
            proc = "ProcReturnsQueryByReturnsCode";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = strRetrunsCode;
            param[1].Value = iStatus;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, param);
        }

        #endregion



        #region 根据条件查询退换货单

        /// <summary>
        /// 根据条件查询退换货单
        /// </summary>
        /// <param name="iIndex">条件索引</param>
        /// <param name="condition">查询条件</param>
        public DataSet QueryByCondition(int iIndex, string condition)
        {
            // Discovery and execution both use the read-only connection string, so the procedure
            // must exist there.
            proc = "ProcReturnsQueryByAll";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, proc);
            param[0].Value = iIndex;
            param[1].Value = condition;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, proc, param);
        }

        #endregion

        #region 修改退换货批次信息

        /// <summary>
        /// 更新已插入退换货单的批次信息
        /// </summary>
        /// <param name="returnBatchHead">退换货批次信息</param>
        /// <param name="oper">操作人员账号</param>
        public bool EditReturnInByUnit(Model.Stock.Voucher.ReturnBatchHead returnBatchHead, string oper)
        {
            #region 更新货品批次状态
            // Uses the base class's CurrentConnection with no local transaction. When the status
            // procedure reports false, the method returns before any stock change; whether work
            // already done is kept depends on the caller's transaction.
            if (!StoreReturnStatusByUnit(returnBatchHead.BatchType, returnBatchHead.BatchNo, oper))
            {
                return false;
            }
            #endregion
            #region 更新商品在库存中的可用库存
            foreach (Model.Stock.Voucher.ReturnBatchInHouse inHouse in returnBatchHead.ListInHouse)
            {
                // Lines with an Amount of 0 or below are skipped. Each remaining line calls
                // ProcReturnsBatchStore with type 1 for the batch's house and the line's product.
                if (inHouse.Amount > 0)
                {//批次数量不为0时才更新商品数量
                    StoreReturnByUnit(1, returnBatchHead.BatchNo,
                        returnBatchHead.HouseCode, inHouse.ProductCode,
                        inHouse.Amount);
                }
            }
            return true;
            #endregion
        }

        /// <summary>
        /// 更新已插入退换货单的批次信息
        /// </summary>
        /// <param name="mReturnBatchHead">退换货批次信息</param>
        /// <param name="strOper">操作人员账号</param>
        public bool EditReturnIn(Selnotec.ERP.Model.Stock.Voucher.ReturnBatchHead mReturnBatchHead, string strOper)
        {
            // Transaction version of EditReturnInByUnit. The status procedure and every stock
            // update share tran; a false status rolls back and returns false, and any exception
            // rolls back and is rethrown.
            bool rs = false;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    #region 更新货品批次状态
                    if (!StoreReturnStatus(mReturnBatchHead.BatchType, mReturnBatchHead.BatchNo, strOper, tran))
                    {
                        tran.Rollback();
                        return false;
                    }
                    #endregion
                    #region 更新商品在库存中的可用库存
                    foreach (Model.Stock.Voucher.ReturnBatchInHouse inHouse in mReturnBatchHead.ListInHouse)
                    {
                        if (inHouse.Amount > 0)
                        {//批次数量不为0时才更新商品数量
                            StoreReturn(1, mReturnBatchHead.BatchNo,
                                mReturnBatchHead.HouseCode, inHouse.ProductCode,
                                inHouse.Amount, tran);
                        }
                    }
                    #endregion
                    // The commit comes only after every stock line has run, so a failure on one
                    // line undoes the status change and the earlier lines.
                    tran.Commit();
                    rs = true;
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
            return rs;
        }

        /// <summary>
        /// 修改退换货单批次状态
        /// </summary>
        /// <param name="batchType">批次类型</param>
        /// <param name="strBatchNo">批次号码</param>
        /// <param name="strOper">操作员</param>
        private bool StoreReturnStatus(int batchType, string strBatchNo, string strOper, SqlTransaction tran)
        {
            // batchType 0 selects the normal status procedure and any other value selects the
            // Abnormal one. Index 2 of the discovered set is read after execution as the bool
            // result.
            proc = batchType == 0 ? "ProcReturnsBatchStoreStatus" : "ProcReturnsBatchStoreStatusAbnormal";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = strBatchNo;
            param[1].Value = strOper;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);
            // Convert.ToBoolean throws on a DBNull output, so the procedure must assign the
            // result.
            return Convert.ToBoolean(param[2].Value);
        }
        /// <summary>
        /// 修改退换货单批次状态
        /// </summary>
        /// <param name="batchType">批次类型</param>
        /// <param name="batchNo">批次号码</param>
        /// <param name="oper">操作员</param>
        private bool StoreReturnStatusByUnit(int batchType, string batchNo, string oper)
        {
            // Same procedure choice as StoreReturnStatus, with the three parameters built by hand
            // instead of discovered. @BatchNo and @Oper are VarChar(20), so SqlClient cuts longer
            // values to 20 characters.
            this.proc = "ProcReturnsBatchStoreStatus";
            if (batchType != 0)
            {
                this.proc = "ProcReturnsBatchStoreStatusAbnormal";
            }
            SqlParameter rs = new SqlParameter("@rs", SqlDbType.Bit);
            rs.Direction = ParameterDirection.Output;
            SqlParameter[] paras = new SqlParameter[]
			{
				new SqlParameter("@BatchNo",SqlDbType.VarChar,20),
				new SqlParameter("@Oper",SqlDbType.VarChar,20),
				rs
			};
            paras[0].Value = batchNo;
            paras[1].Value = oper;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure,
                                      this.proc, paras);
            // The bool output is read from the rs object itself, which is the third element of
            // paras.
            return Convert.ToBoolean(rs.Value);
        }

        /// <summary>
        /// 修改商品在库存中的可用库存
        /// </summary>
        /// <param name="iType">操作类型 0 插入 1 删除</param>
        /// <param name="strBatchNO">批次号码</param>
        /// <param name="strHouseCode">仓库编号</param>
        /// <param name="strProductCode">商品编号</param>
        /// <param name="iAmount">更新数量</param>
        private void StoreReturn(int iType, string strBatchNO, string strHouseCode, string strProductCode, int iAmount, SqlTransaction tran)
        {
            // Five inputs by position: operation type, batch, house, product and amount. The call
            // runs inside the caller's transaction.
            proc = "ProcReturnsBatchStore";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            param[0].Value = iType;
            param[1].Value = strBatchNO;
            param[2].Value = strHouseCode;
            param[3].Value = strProductCode;
            param[4].Value = iAmount;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);
        }
        /// <summary>
        /// 修改商品在库存中的可用库存
        /// </summary>
        /// <param name="iType">操作类型 0 插入 1 删除</param>
        /// <param name="strBatchNO">批次号码</param>
        /// <param name="strHouseCode">仓库编号</param>
        /// <param name="strProductCode">商品编号</param>
        /// <param name="iAmount">更新数量</param>
        private void StoreReturnByUnit(int iType, string strBatchNO, string strHouseCode, string strProductCode, int iAmount)
        {
            // Same procedure as StoreReturn, with parameters declared by name and type and run on
            // CurrentConnection instead of a passed transaction.
            this.proc = "ProcReturnsBatchStore";
            SqlParameter[] paras = new SqlParameter[]
			{
				new SqlParameter("@Type",SqlDbType.Int),
				new SqlParameter("@BatchNo",SqlDbType.VarChar,20),
				new SqlParameter("@Housecode",SqlDbType.VarChar,20),
				new SqlParameter("@ProductCode",SqlDbType.NVarChar,20),
				new SqlParameter("@Amount",SqlDbType.Int),
			};
            paras[0].Value = iType;
            paras[1].Value = strBatchNO;
            paras[2].Value = strHouseCode;
            paras[3].Value = strProductCode;
            paras[4].Value = iAmount;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.proc, paras);
        }


        /// <summary>
        /// 创建退换货单
        /// </summary>
        /// <param name="v"></param>
        /// <param name="newFormCode">新单号</param>
        public void CreateReplaceMent(Model.Stock.Voucher.ReturnInVoucher v, long newFormCode)
        {
            // Writes a replacement header through INSERT_VOUCHER_REPLACEMENT inside a unit of work
            // and a transaction on CurrentConnection. Exchange vouchers also get order flags,
            // detail lines and a notice update. After the batch it runs the store and payment
            // procedures, adjusts the original order's payment for the replacement and updates
            // on-site payment by the exception flag. The commit and Complete happen only when
            // every step succeeds.
            using (Selnotec.Domain.Repository.IUnitOfWork uow = Selnotec.Common.ServiceLocator.GetObject<Selnotec.Domain.Repository.IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(Selnotec.Services.UnitOfWorkDefinition.DefaultDefinition))
            {
                using (SqlTransaction tran = CurrentConnection.BeginTransaction())
                {

                    StringBuilder sbSql = new StringBuilder();
                    List<SqlParameter> parms = new List<SqlParameter>();
                    var afterSalesDAL = new Order.AfterSales.Receipt();
                    // For an IsException of 1, TotalSum is recomputed from the notice inside the
                    // transaction before it is formatted into the header. This also changes v for
                    // the caller.
                    if (v.IsException.Equals(1))
                    {
                        v.TotalSum = afterSalesDAL.GetCanReturnMoney(v.NoticeCode, tran);
                    }
                    // Same slot mapping as INSERT_VOUCHER, plus IsException in slot {16}.
                    sbSql.AppendLine(string.Format(INSERT_VOUCHER_REPLACEMENT, v.Code, v.VoucherTypeValue, v.NoticeCode, v.OrderCode, v.HouseCode, AddTextParameter(parms, "@Remark", v.Remark), AddTextParameter(parms, "@Maker", v.Inputer), v.Freight, v.TotalSum, v.ReturnMoney, v.ExpressCompanyID, v.ReasonID, v.ProductSum, v.PackageSum, v.CiXiu, v.ZhiBan, v.IsException));
                    if (v.VoucherType == Model.Stock.Voucher.ReturnInVoucher.ReturnInVoucherType.TypeExchange)
                    {
                        // Same AfterSales rules as CreateScope: an order at 0 takes intValue, and
                        // one already at a different positive value becomes 3.
                        int intValue = v.VoucherType.GetHashCode() + 1;
                        sbSql.AppendLine(string.Format("update OrderForm set AfterSales=3,updatetime=getdate() where AfterSales>0 and  AfterSales<>{1} and FormCode={0}", v.OrderCode, intValue));
                        sbSql.AppendLine(string.Format("update OrderForm set AfterSales={1},updatetime=getdate() where AfterSales=0 and FormCode={0}", v.OrderCode, intValue));
                        // The new order named by newFormCode is pointed back at this return
                        // through its returnscode column.
                        sbSql.AppendLine(string.Format("update OrderForm set returnscode='{0}',updatetime=getdate() where FormCode={1}", v.Code, newFormCode));
                        #region 处理订单退换物明细表

                        foreach (Model.Stock.Voucher.ReturnInDetail d in v.DetailList)
                        {
                            // Details go through INSERT_DETAIL_REPLACEMENT with the line's
                            // HouseCode and its exchanged product, suit code and suit row. Size
                            // and Remark are bound as parameters.
                            sbSql.AppendLine(string.Format(INSERT_DETAIL_REPLACEMENT, v.Code, d.ProductCode, d.SuitCode, d.SuitRowNO, d.ProductName.Replace("'", "''")
                                , d.Amount
                                , d.SellPrice
                                , AddTextParameter(parms, "@Size", d.Size)
                                , d.ReasonID
                                , AddTextParameter(parms, "@Remark", d.Remark)
                                , d.Discount
                                , d.CiXiu
                                , d.HouseCode
                                , d.ProductCodeCom
                                , d.SuitCodeCom
                                , d.SuitRowNOCom
                                ));
                        }

                        #endregion
                        // Exchange replacements always set the notice status to 23.
                        int st = 23;
                        #region 更新退换货通知单状态

                        sbSql.AppendLine(string.Format("update Notice set [status]={1},InTime=getdate() where NoticeCode='{0}'",
                                                        v.NoticeCode
                                                        , st));
                        #endregion
                    }
                    // Non-exchange vouchers reach this point with only the header insert in the
                    // batch.
                    SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sbSql.ToString(), parms.ToArray());

                    //产生退款单的存储过程调用
                    Store(v.Code, tran);
                    decimal paidAmount;
                    // GetOrderInfo yields orderFormCode and, through paidAmount, the amount that
                    // PayForReplacement receives below. The call sits between the store and
                    // payment procedures.
                    long orderFormCode = afterSalesDAL.GetOrderInfo(v.Code, out paidAmount);
                    CreatePayments(v.Code, tran);

                    #region 修改原始订单支付金额
                    var orderFormDAL = new Selnotec.ERP.DAL.Order.OrderForm();
                    // PayForReplacement receives the transaction and v.IsReturnVirtualAccount. An
                    // IsException of 0 updates on-site payment with false. Any other value takes
                    // the else branch, passes true and inserts the inventory exception, although
                    // only 1 triggered the TotalSum recompute above.
                    orderFormDAL.PayForReplacement(orderFormCode, paidAmount, tran, v.IsReturnVirtualAccount);
                    if (v.IsException.Equals(0))
                        afterSalesDAL.UpdateOnSitePayment(false, orderFormCode, tran);
                    else
                    {
                        afterSalesDAL.UpdateOnSitePayment(true, orderFormCode, tran);
                        //插入盘点异常表
                        CreateInventoryException(v.Code, tran);
                    }
                    #endregion

                    tran.Commit();
                }

                // Complete runs only after the transaction has committed; an exception anywhere
                // above skips both.
                uow.Complete();
            }
        }

        /// <summary>
        /// 创建盘点异常退换货
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <param name="tran"></param>
        private void CreateInventoryException(string returnsCode, SqlTransaction tran)
        {
            // Runs ProcInventoryException for the return code inside the caller's transaction.
            proc = "ProcInventoryException";
            SqlParameter[] param = new SqlParameter[]{
                new SqlParameter("@ReturnsCode",returnsCode)
                                                      };
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);
        }

        /// <summary>
        /// 判断当前退大货是否是货到付款的换货
        /// </summary>
        /// <param name="returnsCode">退/换货单号</param>
        /// <returns>true=是；false=不是</returns>
        public bool IsOnSiteReplacement(string returnsCode)
        {
            // True when the return exists with ReplacementType 2, the value that
            // INSERT_VOUCHER_REPLACEMENT writes. The NOLOCK read may also see rows not yet
            // committed.
            SqlParameter spm = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            spm.Value = returnsCode;
            SqlParameter[] spmArr = new SqlParameter[] { spm };
            return
                Convert.ToInt32(
                               SqlHelper.ExecuteScalar(connString, CommandType.Text,
                                                       @"select COUNT(0)
                                from dbo.ReturnsForm (NOLOCK)
                                where returnscode=@ReturnsCode AND ReplacementType=2 ", spmArr)
                               ) > 0;
        }

        /// <summary>
        /// 判断是否存在退货记录,存在则返回true 不存在返回false
        /// </summary>
        /// <param name="formCode">订单编号</param>
        /// <returns></returns>
        public bool IfReturnRecordRepeated(long formCode)
        {
            // The long form code travels in an NVarChar parameter and SQL Server converts it for
            // the comparison. The method returns true only when two or more returns of type 0, 1
            // or 3 exist for the order; with exactly one it returns false.
            SqlParameter spm = new SqlParameter("@FormCode", SqlDbType.NVarChar);
            spm.Value = formCode;
            SqlParameter[] spmArr = new SqlParameter[] { spm };
            return
                Convert.ToInt32(
                                SqlHelper.ExecuteScalar(connString, CommandType.Text,
                                    @"SELECT COUNT(*) FROM ReturnsForm (nolock)
								WHERE FormCode = @FormCode
								AND ReturnsType IN (0,1,3) ", spmArr)
                               ) > 1;
        }
        #endregion

        /// <summary>
        /// 登记退货信息并更新批次状态
        /// </summary>
        /// <param name="modelReturnInVoucher">退换货单</param>
        /// <param name="staffNameAndNo">操作员</param>
        /// <param name="userIp">操作员IP</param>
        /// <param name="batchNo">批次号码</param>
        public bool ParcelDetailMatchingOrder(Model.Stock.Voucher.ReturnInVoucher modelReturnInVoucher, string staffNameAndNo, string userIp, string batchNo)
        {
            // Runs the BindingExecuteSql batch and then ProcReturnsFormStoreStatus in one local
            // transaction. The procedure's bool result decides between commit and rollback with
            // false; any exception rolls back and is rethrown.
            bool rs = false;
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();

                List<SqlParameter> parms = new List<SqlParameter>();
                StringBuilder strsql = BindingExecuteSql(modelReturnInVoucher, batchNo, staffNameAndNo, parms);

                try
                {
                    SqlHelper.ExecuteNonQuery(tran, CommandType.Text, strsql.ToString(), parms.ToArray());

                    // Parameters are discovered with connString but executed under tran. Positions
                    // 0 to 2 are batch, return code and operator, and position 3 is read as the
                    // result.
                    proc = "ProcReturnsFormStoreStatus";
                    SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
                    param[0].Value = batchNo;
                    param[1].Value = modelReturnInVoucher.Code;
                    param[2].Value = staffNameAndNo;

                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, param);

                    if (!Convert.ToBoolean(param[3].Value))
                    {
                        tran.Rollback();
                        return false;
                    }
                    tran.Commit();
                    rs = true;
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
            return rs;
        }

        /// <summary>
        /// 包裹单退货 登记条码后操作插入退货信息表
        /// </summary>
        /// <param name="modelReturnInVoucher">退换货单</param>
        /// <param name="staffNameAndNo">操作员</param>
        /// <param name="staffNo">操作员编号</param>
        /// <param name="userIp">操作员IP</param>
        /// <param name="batchNo">批次号码</param>
        public bool ParcelDetailMatchingOrderWithoutUnit(Model.Stock.Voucher.ReturnInVoucher modelReturnInVoucher, string staffNameAndNo, string staffNo, string userIp, string batchNo)
        {
            // Variant on the base class's CurrentConnection without its own transaction. A false
            // result from ProcReturnsFormStoreStatusEx returns false but does not undo the rows
            // already inserted, which are left to the caller's transaction. The catch only
            // rethrows.
            bool rs = false;

            List<SqlParameter> parms = new List<SqlParameter>();
            StringBuilder strsql = BindingExecuteSql(modelReturnInVoucher, batchNo, staffNameAndNo, parms);
            try
            {
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strsql.ToString(), parms.ToArray());

                proc = "ProcReturnsFormStoreStatusEx";
                // Parameters are built by hand: staffNo is sent as @redeployOper, and @rs is the
                // bool output checked afterwards.
                SqlParameter rs1 = new SqlParameter("@rs", SqlDbType.Bit);
                rs1.Direction = ParameterDirection.Output;
                SqlParameter[] paras = new SqlParameter[]
                {
                    new SqlParameter("@BatchNo",SqlDbType.VarChar),
                    new SqlParameter("@ReturnsCode",SqlDbType.VarChar),
                    new SqlParameter("@Operator",SqlDbType.VarChar),
                    new SqlParameter("@redeployOper",SqlDbType.VarChar),
                    rs1
                };
                paras[0].Value = batchNo;
                paras[1].Value = modelReturnInVoucher.Code;
                paras[2].Value = staffNameAndNo;
                paras[3].Value = staffNo;

                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, proc, paras);

                if (!Convert.ToBoolean(rs1.Value))
                {
                    return false;
                }
                rs = true;
            }
            catch
            {
                throw;
            }
            return rs;
        }

        private StringBuilder BindingExecuteSql(Model.Stock.Voucher.ReturnInVoucher modelReturnInVoucher, string batchNo, string staffNameAndNo, List<SqlParameter> parms)
        {
            StringBuilder strsql = new StringBuilder();

            strsql.AppendLine(string.Format(INSERT_RETURNFORM,
                modelReturnInVoucher.Code,                  //退货单号
                modelReturnInVoucher.VoucherTypeValue,      //退货单类型
                modelReturnInVoucher.OrderCode,             //订单编号
                modelReturnInVoucher.HouseCode,             //仓库编号
                AddTextParameter(parms, "@Remark", modelReturnInVoucher.Remark), //备注
                AddTextParameter(parms, "@Maker", modelReturnInVoucher.Inputer), //录入人员
                modelReturnInVoucher.Freight,               //运费
                modelReturnInVoucher.TotalSum,              //退款金额
                modelReturnInVoucher.ReturnMoney,           //可退款金额
                modelReturnInVoucher.ExpressCompanyID,      //快递公司
                modelReturnInVoucher.ProductSum,            //商品总金额
                modelReturnInVoucher.PackageSum,            //包装金额
                modelReturnInVoucher.CiXiu,                 //修饰金额
                modelReturnInVoucher.ZhiBan,                //制版金额
                modelReturnInVoucher.ReplacementType,       //换货类型
                modelReturnInVoucher.NoticeCode,             //换货通知单编号
                modelReturnInVoucher.ReturnPoits,           //返还积分
                modelReturnInVoucher.ParcelNo,              //包裹单号
                modelReturnInVoucher.AcceptCode,            //受理单号
                modelReturnInVoucher.RelHouseCode           //实际更新的仓库编号
                ));

            // The batch row links batchNo to the return, with creator and updater both set to
            // staffNameAndNo.
            strsql.AppendLine(string.Format(INSERT_RETURNBATCHDETAIL,
                    batchNo,
                    modelReturnInVoucher.Code,
                    AddTextParameter(parms, "@CreatMan", staffNameAndNo),
                    AddTextParameter(parms, "@UpdateMan", staffNameAndNo),
                    1
                    ));
            foreach (Model.Stock.Voucher.ReturnInDetail model in modelReturnInVoucher.DetailList)
            {
                strsql.AppendLine(string.Format(INSERT_RETURNDETAIL,
                            modelReturnInVoucher.Code,                  //退货单号
                            model.ProductCode,                          //商品编号
                            model.SuitCode,                             //套装编号
                            model.SuitRowNO,                            //套装序号
                            model.ProductName.Replace("'", "''"),       //商品名称
                            model.Amount,                               //数量
                            model.SellPrice,                            //商品售价
                            AddTextParameter(parms, "@Size", model.Size), //商品尺码
                            model.ReasonID,                             //退货原因
                            AddTextParameter(parms, "@Remark", model.Remark), //备注
                            model.Discount,                             //折扣
                            model.CiXiu,                                //是否修饰
                            model.HouseCode,                            //仓库编号
                            model.ProductStatus,                        //商品状态
                            model.ProductCodeCom,                       //换货商品编号
                            model.SuitCodeCom,                          //换货套装编号
                            model.SuitRowNOCom,                         //换货套装序号
                            model.SellPriceCom,                         //换货售价
                            model.AmountCom,                            //换货数量
                            model.Points,                               //积分
                            model.LineId                                //退换货订单行号
                           ));
                // The history copy calls AddTextParameter again, so it gets its own parameter
                // names instead of reusing those of the ReturnsDetail insert.
                strsql.AppendLine(string.Format(INSERT_RETURNDETAILHISTORY,
                            modelReturnInVoucher.Code,                  //退货单号
                            model.ProductCode,                          //商品编号
                            model.SuitCode,                             //套装编号
                            model.SuitRowNO,                            //套装序号
                            model.ProductName.Replace("'", "''"),       //商品名称
                            model.Amount,                               //数量
                            model.SellPrice,                            //商品售价
                            AddTextParameter(parms, "@Size", model.Size), //商品尺码
                            model.ReasonID,                             //退货原因
                            AddTextParameter(parms, "@Remark", model.Remark), //备注
                            model.Discount,                             //折扣
                            model.CiXiu,                                //是否修饰
                            model.HouseCode,                            //仓库编号
                            model.ProductStatus,                        //商品状态
                            model.ProductCodeCom,                       //换货商品编号
                            model.SuitCodeCom,                          //换货套装编号
                            model.SuitRowNOCom,                         //换货套装序号
                            model.SellPriceCom,                         //换货售价
                            model.AmountCom,                            //换货数量
                            model.Points,                               //积分
                            model.LineId                                //退换货订单行号
                           ));
            }
            return strsql;
        }

        //文本值作为参数加入批处理，返回参数名(空值按空字符串处理)
        private static string AddTextParameter(List<SqlParameter> parms, string prefix, string value)
        {
            // Names the parameter after the list's current count, so each call gets a new index:
            // with three parameters already present, prefix @Size yields @Size3. The returned name
            // is placed unquoted into a template slot, and a null value is bound as an empty
            // string.
            string name = prefix + parms.Count;
            parms.Add(new SqlParameter(name, (object)value ?? string.Empty));
            return name;
        }

        /// <summary>
        /// 获取 该仓库是产品是否有货到付款的换货单 正在退货申请
        /// </summary>
        /// <returns>true:存在 false:不存在</returns>
        public bool GetRerutnExistByProductAndHouse(string productCode, string houseCode)
        {
            // House and product codes are trimmed and their single quotes doubled before going
            // into the literal; a null argument throws on Trim. Only ReturnsType 3 returns still
            // at Status 0 are counted.
            this.proc = "SELECT COUNT(*) FROM ReturnsForm rf (nolock) JOIN ReturnsDetail rd ON rd.ReturnsCode = rf.ReturnsCode WHERE rf.ReturnsType = 3 AND rf.Status = 0 and rf.housecode='" + houseCode.Trim().Replace("'", "''") + "' and rd.productCode='" + productCode.Trim().Replace("'", "''") + "'";
            object orderDetailCount = SqlHelper.ExecuteScalar(connString, CommandType.Text, this.proc);
            // A null or DBNull scalar is treated as existing, as is any positive count; only a
            // count of 0 returns false. COUNT(*) comes back as int, which the cast expects.
            if (orderDetailCount == null || orderDetailCount == DBNull.Value || (int)orderDetailCount > 0)
                return true;
            else
                return false;
        }

        public DataSet GetOrderTask(long orderID)
        {
            // orderID is concatenated as a number. Only tasks whose category is 33 or 72 are
            // joined, and the query returns the category name and problem text.
            this.proc = @"select otc.CategoryName,ot.Problem
						 from OrderTask (nolock) ot 
						join OrderTaskCate otc (nolock) on ot.categoryid = otc.categoryid and otc.categoryid in (33,72)
						where ot.formcode = " + orderID;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, this.proc);
        }

        /// <summary>
        /// 根据退换货单号获取包裹单号
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public string GetParcelNoByReturnsCode(string returnsCode)
        {
            this.proc = "SELECT rf.ParcelListNo FROM ReturnsForm rf WHERE rf.ReturnsCode = @ReturnsCode";
            // When no return matches, ExecuteScalar returns null and ToString throws
            // NullReferenceException. A NULL ParcelListNo returns an empty string.
            return SqlHelper.ExecuteScalar(connString, CommandType.Text, this.proc, new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty)).ToString();
        }

        #region 检货登记状态为 支持转退大件指令 的自动审核
        /// <summary>
        /// 对检货登记状态为 支持转退大件指令 受理分析表状态为已办结的自动审核通过
        /// </summary>
        /// <param name="returnsId">退换货单号</param>
        /// <param name="acceptId">受理单号</param>
        /// <returns></returns>
        public bool AcceptAnalyzeException(string returnsId,out string acceptId)
        {
            //保存存储过程执行结果
            bool saveProcResult = false;
            //受理单号，返回值
            acceptId = string.Empty;

            // @Result and @AcceptCode are InputOutput and start with no value. After the call,
            // acceptId holds the returned accept code as text, with DBNull giving an empty string.
            this.proc = "ProcAcceptAnalyzeException";
            SqlParameter retuenCode = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            retuenCode.Value = returnsId;
            SqlParameter result = new SqlParameter("@Result", SqlDbType.Int);
            result.Direction = ParameterDirection.InputOutput;
            SqlParameter accCode = new SqlParameter("@AcceptCode", SqlDbType.VarChar, 20);
            accCode.Direction = ParameterDirection.InputOutput;

            SqlParameter[] sqlParameter = new SqlParameter[]
			{
				retuenCode,
				result,
				accCode
			};

            //执行存储过程
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, proc, sqlParameter);

            //读取返回值
            acceptId = accCode.Value.ToString();
            // Only a positive @Result reports true; a DBNull there makes Convert.ToInt32 throw.
            var resultValue = Convert.ToInt32(result.Value);
            if (resultValue > 0) saveProcResult = true;

            return saveProcResult;
        }

        /// <summary>
        /// 更新用户积分
        /// </summary>
        /// <param name="returnsId"></param>
        /// <returns></returns>
        public bool AcceptAnalyzeExceptionUpdateUserPoints(string returnsId)
        {
            //保存存储过程执行结果
            int result = 0;
            // strTitle opens every failure mail below, with the return code and the local time.
            string strTitle =
                    string.Format("模块：ReturnsForm\r\n方法：AcceptAnalyzeException\r\n退货单号：{0}\r\n时间：{1}", returnsId,
                                  DateTime.Now);

            try
            {
                // The using block disposes View's reader and so closes its connection. With no
                // row, result stays 0 and the method returns false.
                using (var reader = View(returnsId))
                {

                    if (reader.Read())
                    {
                        //退换货单类型
                        int returnsType = reader["ReturnsType"] != DBNull.Value
                                              ? Convert.ToInt32(reader["ReturnsType"])
                                              : 0;
                        //订单编号
                        long formCode = reader["FormCode"] != DBNull.Value
                                            ? Convert.ToInt64(reader["FormCode"])
                                            : 0;
                        //退换货单积分
                        int returnPoints = reader["ReturnPoints"] != DBNull.Value
                                               ? Convert.ToInt32(reader["ReturnPoints"])
                                               : 0;
                        //换货类型
                        short replacementType = reader["ReplacementType"] != DBNull.Value
                                                    ? Convert.ToInt16(reader["ReplacementType"])
                                                    : (short)0;
                        // A NULL AcceptCode becomes an empty string, which the non-replacement
                        // branch below still treats as different from "0".
                        string acceptCode = reader["AcceptCode"] != DBNull.Value
                                                ? Convert.ToString(reader["AcceptCode"])
                                                : string.Empty;
                        // For ReplacementType 2, points go to the accept form's user, against its
                        // new order, when the form has ReturnType 2 and is Completed. When the
                        // form has ReturnType 1 and the return's type is not 1, points go to the
                        // order's user, against the form code. Any other combination changes
                        // nothing and the method returns false.
                        if (replacementType == 2)
                        {
                            //现货换货
                            Selnotec.ERP.DAL.AfterSales.ApplicationDAL dalAcception = new Selnotec.ERP.DAL.AfterSales.ApplicationDAL();
                            Selnotec.Services.AfterSales.DTO.ApplicationDTO acceptDTO =
                                dalAcception.GetById(acceptCode);

                            if (acceptDTO.ReturnType == 2 &&
                                acceptDTO.Status == Selnotec.Services.AfterSales.AcceptStatus.Completed)
                            {
                                Selnotec.ERP.DAL.Customer.Bank userInfo = new Selnotec.ERP.DAL.Customer.Bank();
                                // UpdateUserPoints must return 1 to count as success. Any other
                                // value sends a failure mail to the BugMail recipient but does not
                                // throw, and the method then returns false.
                                result = userInfo.UpdateUserPoints(acceptDTO.UserId, returnPoints,
                                                                           acceptDTO.NewOrderId.ToString(), "系统",
                                                                           string.Empty, "订单拒收，积分返还", string.Empty,
                                                                           0, 1, 1, true, 2);
                                if (result != 1)
                                {
                                    Selnotec.ERP.DAL.Mail.MailLogDAL maillog = new Mail.MailLogDAL();
                                    maillog.SendMail("换货：更新客户积分失败", strTitle,
                                                     Selnotec.ERP.Common.MailAddressBook.BugMail.MailTo);
                                }

                            }
                            else if (acceptDTO.ReturnType == 1 && returnsType != 1)
                            {
                                Order.OrderForm customerDAL = new Order.OrderForm();
                                // The order reader is read once; a missing order skips the credit
                                // and leaves result at 0.
                                var resultOrder = customerDAL.View(formCode);
                                if (resultOrder.Read())
                                {
                                    int userId = resultOrder["UserID"] != DBNull.Value
                                                     ? Convert.ToInt32(resultOrder["UserID"])
                                                     : 0;

                                    Selnotec.ERP.DAL.Customer.Bank userInfo = new Selnotec.ERP.DAL.Customer.Bank();
                                    result = userInfo.UpdateUserPoints(userId, returnPoints, formCode.ToString(),
                                                                               string.Empty, string.Empty, string.Empty,
                                                                               string.Empty, 0, 1, 1, true, 2);
                                    if (result != 1)
                                    {
                                        Selnotec.ERP.DAL.Mail.MailLogDAL maillog = new Mail.MailLogDAL();
                                        maillog.SendMail("退货：更新客户积分失败", strTitle,
                                                         Selnotec.ERP.Common.MailAddressBook.BugMail.MailTo);
                                    }
                                }
                            }
                        }
                        else
                        {
                            //非现货换货
                            if (acceptCode != "0")
                            {
                                //查找该退货单所对应的受理单信息
                                Selnotec.ERP.DAL.AfterSales.ApplicationDAL dalAcception = new Selnotec.ERP.DAL.AfterSales.ApplicationDAL();
                                // For other replacement types, only accept forms with ReturnType 1
                                // lead to a credit, to the order's user against the order's form
                                // code. An accept code of "0" skips the lookup entirely.
                                Selnotec.Services.AfterSales.DTO.ApplicationDTO acceptDTO =
                                    dalAcception.GetById(acceptCode);
                                //受理单类型为退货时退回退货单上的积分
                                if (acceptDTO.ReturnType == 1)
                                {
                                    Order.OrderForm customerDAL = new Order.OrderForm();
                                    var resultOrder = customerDAL.View(formCode);
                                    if (resultOrder.Read())
                                    {
                                        int userId = resultOrder["UserID"] != DBNull.Value
                                                         ? Convert.ToInt32(resultOrder["UserID"])
                                                         : 0;

                                        Selnotec.ERP.DAL.Customer.Bank userInfo = new Selnotec.ERP.DAL.Customer.Bank();
                                        result = userInfo.UpdateUserPoints(userId, returnPoints, formCode.ToString(),
                                                                                   string.Empty, string.Empty,
                                                                                   string.Empty, string.Empty, 0, 1, 1, true,
                                                                                   2);
                                        if (result != 1)
                                        {
                                            Selnotec.ERP.DAL.Mail.MailLogDAL maillog = new Mail.MailLogDAL();
                                            maillog.SendMail("退货：更新客户积分失败", strTitle,
                                                             Selnotec.ERP.Common.MailAddressBook.BugMail.MailTo);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {

                //异常信息发邮件
                Selnotec.ERP.DAL.Mail.MailLogDAL maillog = new Mail.MailLogDAL();
                // Any exception from the reads or updates is caught and mailed with its message
                // instead of propagating. The method then returns result == 1, which is false
                // unless a credit had already returned 1.
                maillog.SendMail("发生异常", string.Format("{0}\r\n异常信息：\r\n{1}", strTitle, ex.Message),
                                 Selnotec.ERP.Common.MailAddressBook.BugMail.MailTo);

            }
            return result == 1;
        }
        

        #endregion

        #region 检查受理单单号是否已生成退换货单
        /// <summary>
        /// 检查受理单单号是否已生成退换货单
        /// </summary>
        /// <param name="acceptId"></param>
        /// <returns></returns>
        public bool IsAcceptMade(string acceptId)
        {
            //保存执行结果
            bool result = false;

            // Counts returns for the accept code with Status 0 or above, so headers set to -1 by
            // EditReturn's cancel path do not count. A null or DBNull scalar is treated as already
            // made.
            this.proc = "SELECT count(*) FROM ReturnsForm rf WHERE rf.AcceptCode=@AcceptCode AND rf.Status>=0";
            var returnscode = SqlHelper.ExecuteScalar(connString, CommandType.Text, proc, new SqlParameter("@AcceptCode", acceptId ?? string.Empty));
            if (returnscode == null || returnscode == DBNull.Value || (int)returnscode > 0)
                result = true;

            return result;
        }
        #endregion

        #region
        /// <summary>
        /// 获取当前退换货单待审核的待检货登记单信息（退换货单编号）
        /// </summary>
        /// <returns></returns>
        public IList<string> GetAnalyzeExceptionReturnsCode()
        {
            IList<string> result = new List<string>();

            // Selects returns of type 3 at Status 1 with IsAccepAnalyze 0 whose AuditTime is more
            // than five minutes old, oldest first, on the base class's CurrentConnection.
            this.proc = "SELECT returnscode FROM ReturnsForm(NOLOCK) WHERE ReturnsType='3' AND Status='1' AND IsAccepAnalyze=0 and dateadd(n,5,audittime)<getdate() ORDER BY audittime";
            using (IDataReader reader = SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, proc))
            {
                while (reader.Read())
                {
                    // Only the first column is read, converted to text, and the using block closes
                    // the reader after the last row.
                    result.Add(reader[0].ToString());
                }
            }

            return result;
        }
        #endregion

        #region
        /// <summary>
        /// 更新退换货单的受理分析状态
        /// </summary>
        public void UpdateAnalyzeExceptionStatus(string returnsId, int staus)
        {
            // Writes the given value into IsAccepAnalyze. The query above selects returns at 0 and
            // the two pair lookups below select returns at 1, so this value decides which list a
            // return appears in.
            this.proc = "UPDATE ReturnsForm SET IsAccepAnalyze=@Status WHERE ReturnsCode=@ReturnsCode ";
            SqlHelper.ExecuteNonQuery(CurrentConnection,CommandType.Text, proc, new SqlParameter("@ReturnsCode", returnsId ?? string.Empty), new SqlParameter("@Status", staus));
        } 
        #endregion

        #region 查找_拒收受理单状态为完成但受理分析表未更新的但退换货单
        /// <summary>
        /// 查找_拒收受理单状态为完成但受理分析表未更新的但退换货单
        /// </summary>
        /// <returns></returns>
        public IList<DataStructure.Pair<string, string>> GetReturnOnSiteRejectReturnsCode()
        {

            // Pairs each return code with the accept form's newformcode for type 2 returns at
            // Status 1 that are marked analysed (IsAccepAnalyze 1) and were audited over five
            // minutes ago. The accept form must have accepttype 2, returntype 2 and Status 90.
            proc = @"SELECT Returnscode,t2.newformcode
						FROM ReturnsForm(NOLOCK) T1
						INNER JOIN AcceptForm(nolock) T2 ON T1.AcceptCode=T2.AcceptCode
						WHERE IsAccepAnalyze=1 AND T1.ReturnsType=2 	AND T1.status='1'
						And dateadd(n,5,T1.Audittime)<getdate()
						AND T2.accepttype=2	AND T2.returntype=2	AND T2.[Status] = 90";

            IList<DataStructure.Pair<string, string>> reval = new List<DataStructure.Pair<string, string>>();

            using (SqlDataReader reader = SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, proc))
            {
                while (reader.Read())
                {
                    // Both fields go through ToString, so a NULL newformcode becomes an empty
                    // string.
                    DataStructure.Pair<string, string> temp = new DataStructure.Pair<string, string>
                    {
                        first = reader["Returnscode"].ToString(),
                        second = reader["newformcode"].ToString()
                    };
                    reval.Add(temp);
                }
            }
            return reval;
        }
        #endregion

        #region 查找_普通退货受理单状态为完成但管理信息表未更新的退换货单
        /// <summary>
        /// 查找_普通退货受理单状态为完成但管理信息表未更新的退换货单
        /// </summary>
        /// <returns></returns>
        public IList<DataStructure.Pair<string, string>> GetReturnReceiptNormalReturnsCode()
        {

            // Same shape for type 0 returns, pairing each with the accept form's formcode and
            // keeping only accept codes that have no ReturnsFormEx row yet.
            proc = @"SELECT Returnscode,t2.formcode
						FROM ReturnsForm(NOLOCK) T1
						INNER JOIN AcceptForm(nolock) T2 ON T1.AcceptCode=T2.AcceptCode
						where  IsAccepAnalyze=1 AND T1.ReturnsType=0 AND T1.status='1'
						And dateadd(n,5,T1.Audittime)<getdate()
						AND NOT EXISTS(SELECT 1 FROM dbo.ReturnsFormEx WHERE dbo.ReturnsFormEx.AcceptCode=t1.AcceptCode)";

            IList<DataStructure.Pair<string, string>> reval = new List<DataStructure.Pair<string, string>>();

            using (SqlDataReader reader = SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, proc))
            {
                while (reader.Read())
                {
                    DataStructure.Pair<string, string> temp = new DataStructure.Pair<string, string>
                    {
                        first = reader["Returnscode"].ToString(),
                        second = reader["formcode"].ToString()
                    };
                    reval.Add(temp);
                }
            }
            // Returns an empty list when nothing matches; the reader is already closed by the
            // using block.
            return reval;
        } 
        #endregion
    }
}
