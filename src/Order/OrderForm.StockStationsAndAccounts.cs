/*
 * Wraps reads and updates of order records, each method talking to the database through SqlHelper
 * from the Microsoft Data Application Block. Most methods call a stored procedure: they store its
 * name in the inherited spName field and get its parameters from SqlHelperParameterCache, which
 * returns them in the procedure's declared order. They then fill the inputs by index, run the
 * command, and read any output values by index afterwards. The other methods build SQL text, or
 * create named parameters, and reuse spName to hold that text. Every method writes spName before
 * using it, and the connection strings come from DalBase.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单信息数据层
    /// </summary>
    public partial class OrderForm : DalBase
    {        
        /// <summary>
        /// 按条件分页查询订单，同时返回订单总金额，总部分，退单数量和换货数量
        /// </summary>
        /// <param name="pCondition"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <param name="allPrice"></param>
        /// <param name="goodsPrice"></param>
        /// <param name="returns"></param>
        /// <param name="changes"></param>
        /// <returns></returns>
        public DataSet PagingByCondition(string pCondition, int pageSize, int pageNo,
            out int records, out int pages, 
            out decimal allPrice, out decimal goodsPrice, 
            out int returns, out int changes)
        {
            // The cached parameter set follows the procedure's declared order: indexes 0-2 are the
            // inputs and indexes 3-8 are read back as outputs. Adding, removing or reordering a
            // parameter in the procedure shifts every index used here.
            spName = "ProcOrderFormPagingByConditionSumPriceEx";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pCondition;
            spParameterSet[1].Value = pageSize;
            spParameterSet[2].Value = pageNo;
            DataSet ret= SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
            // The output values are read only after ExecuteDataset returns, because they are
            // filled in when the command completes. Convert.ToInt32 and Convert.ToDecimal throw
            // InvalidCastException on DBNull, so the procedure must assign all six outputs even
            // when no order matches the condition.
            records = Convert.ToInt32(spParameterSet[3].Value);
            pages = Convert.ToInt32(spParameterSet[4].Value);
            allPrice = Convert.ToDecimal(spParameterSet[5].Value);
            goodsPrice = Convert.ToDecimal(spParameterSet[6].Value);
            returns = Convert.ToInt32(spParameterSet[7].Value);
            changes = Convert.ToInt32(spParameterSet[8].Value);
            return ret;
        }       

        /// <summary>
        /// 出库--按照状态列表
        /// </summary>
        /// <param name="pStatus"></param>
        /// <param name="houseNo"></param>
        /// <returns></returns>
        public DataSet GetOutstockByStatus(int pStatus, string houseNo)
        {
            // Two positional inputs and no outputs; the procedure's result sets come back
            // unchanged as the DataSet.
            spName = "ProcOrderFormGetOutstockByStatus";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pStatus;
            spParameterSet[1].Value = houseNo;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }
        /// <summary>
        /// 出库--按照状态列表
        /// </summary>
        /// <param name="pStatus"></param>
        /// <param name="houseNo"></param>
        /// <returns></returns>
        public DataSet GetSendByStatus(int iIndex, int pStatus, string houseNo, int iSendHouseSign,int mTransferStatus)
        {
            spName = "ProcOrderFormGetOutstockByStatusTransfer";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);

            // iIndex goes first because it is the procedure's first declared parameter. The five
            // values fill indexes 0-4 in that declared order, not in the order the method's own
            // parameters would suggest.
            spParameterSet[0].Value = iIndex;

            spParameterSet[1].Value = pStatus;
            spParameterSet[2].Value = houseNo;
            spParameterSet[3].Value = iSendHouseSign;
            spParameterSet[4].Value = mTransferStatus;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }
        /// <summary>
        /// 根据批次号查询
        /// </summary>
        /// <param name="pOutstockCode"></param>
        /// <returns></returns>
        public DataSet GetByOutStock(string pOutstockCode)
        {
            // The outstock code is passed as a single value, and every result set the procedure
            // produces is returned as-is.
            spName = "ProcOrderFormGetByOutStockCode";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pOutstockCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName,spParameterSet);
        }

        public DataSet ListForStockByCondition(string condition,string fields)
        {
            spName = "ProcOrderFormStockListByCondition";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            // The condition and the field list both go to the procedure as parameter values. How
            // they shape the rows and columns is decided inside the procedure, not here.
            spParameterSet[0].Value = condition;
            spParameterSet[1].Value = fields;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }
        
        /// <summary>
        /// 得到订单信息，主要用于订单重印！！！
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns></returns>
        public DataSet ListForRePrint(string condition,string fields)
        {
            // This has the same two-argument shape as ListForStockByCondition but calls a separate
            // procedure. The same condition can therefore return a different set of columns or
            // rows.
            spName = "ProcOrderFormStockListByConditionForRePrint";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = condition;
            spParameterSet[1].Value = fields;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }

        public DataTable ListForChinaPostPrint(long formId, string outStockId,string batchNo,string houseId)
        {
            spName = "ProcOrderFormListForChinaPostPrint";
            // These parameters are created by name rather than taken from the cache, so their
            // order in the array need not follow the argument order; HouseId comes before BatchNo
            // here. Each name must match the procedure's declaration exactly.
            SqlParameter[] spParameterSet = new SqlParameter[]{
                new SqlParameter("@FormId",formId),
                new SqlParameter("@OutStockId",outStockId),
                new SqlParameter("@HouseId",houseId),
                new SqlParameter("@BatchNo",batchNo)
            };
            DataSet result= SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
            // Only the first result table is returned, and any further result sets from the
            // procedure are discarded.
            return result.Tables[0];
        }

        public DataSet PagingUnsureByCity(string city, int pageSize, int pageNo,
            out int records, out int pages) { 
            records=pages=0;
            return null;
        }        

        /// <summary>
        /// 修改(包括起止站和客户端万象订单信息，默认赠送积分为0)
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="pAddressee"></param>
        /// <param name="pProvince"></param>
        /// <param name="pCity"></param>
        /// <param name="pArea"></param>
        /// <param name="pAddress"></param>
        /// <param name="pPostalcode"></param>
        /// <param name="pPhone"></param>
        /// <param name="pMobilePhone"></param>
        /// <param name="pTranserID"></param>
        /// <param name="pTransferWay"></param>
        /// <param name="pTransferPrice"></param>
        /// <param name="pAdditionalPrice"></param>
        /// <param name="pCallBefore"></param>
        /// <param name="pNeedInvoice"></param>
        /// <param name="pInvoiceTitle"></param>
        /// <param name="pInvoiceType"></param>
        /// <param name="pSysInvoiceNo"></param>
        /// <param name="pTaxInvoiceNo"></param>
        /// <param name="pComment"></param>
        /// <param name="pEmail"></param>
        /// <param name="pIsCasing"></param>
        /// <param name="pWords"></param>
        /// <param name="pPaymentTypeID"></param>
        /// <param name="pPaymentType"></param>
        /// <param name="pHouseCode"></param>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="price"></param>
        /// <param name="premiumPartPrice"></param>
        /// <param name="areaID"></param>
        /// <param name="pSendHouseSign"></param>
        public void Modify(long pFormCode, string pAddressee
            , string pProvince, string pCity, string pArea
            , string pAddress, string pPostalcode, string pPhone
            , string pMobilePhone, string pTranserID, string pTransferWay, decimal pTransferPrice
            , decimal pAdditionalPrice, bool pCallBefore, bool pNeedInvoice, string pInvoiceTitle
            , string pInvoiceType, string pSysInvoiceNo, string pTaxInvoiceNo, string pComment
            , string pEmail, bool pIsCasing, string pWords, string pPaymentTypeID
            , string pPaymentType, string pHouseCode, int pExpressCompanyID, decimal price
            , decimal premiumPartPrice, string areaID, int pSendHouseSign)
        {
            // Index n of the cached set is the procedure's n-th declared parameter. The 31
            // assignments below must therefore stay in the procedure's order; a value put at the
            // wrong index would silently land in another column.
            spName = "ProcOrderFormUpdateEx3"; 

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pFormCode;
            spParameterSet[1].Value = pAddressee;
            spParameterSet[2].Value = pProvince;
            spParameterSet[3].Value = pCity;
            spParameterSet[4].Value = pArea;
            spParameterSet[5].Value = pAddress;
            spParameterSet[6].Value = pPostalcode;
            spParameterSet[7].Value = pPhone;
            spParameterSet[8].Value = pMobilePhone;
            spParameterSet[9].Value = pTranserID;
            spParameterSet[10].Value = pTransferWay;
            spParameterSet[11].Value = pTransferPrice;
            spParameterSet[12].Value = pAdditionalPrice;
            spParameterSet[13].Value = pCallBefore;
            spParameterSet[14].Value = pNeedInvoice;
            spParameterSet[15].Value = pInvoiceTitle;
            spParameterSet[16].Value = pInvoiceType;
            spParameterSet[17].Value = pSysInvoiceNo;
            spParameterSet[18].Value = pTaxInvoiceNo;
            spParameterSet[19].Value = pComment;
            spParameterSet[20].Value = pEmail;
            spParameterSet[21].Value = pIsCasing;
            spParameterSet[22].Value = pWords;
            spParameterSet[23].Value = pPaymentTypeID;
            spParameterSet[24].Value = pPaymentType;
            spParameterSet[25].Value = pHouseCode;
            spParameterSet[26].Value = pExpressCompanyID;
            spParameterSet[27].Value = price;
            spParameterSet[28].Value = premiumPartPrice;
            spParameterSet[29].Value = areaID;
            spParameterSet[30].Value = pSendHouseSign;

            // No output value is read. A failure shows up only as an exception from
            // ExecuteNonQuery.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName,spParameterSet);
        }
        /// <summary>
        /// 修改起止站和客户看到的订单信息，运费优惠额为0
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="pAddressee"></param>
        /// <param name="pProvince"></param>
        /// <param name="pCity"></param>
        /// <param name="pArea"></param>
        /// <param name="pAddress"></param>
        /// <param name="pPostalcode"></param>
        /// <param name="pPhone"></param>
        /// <param name="pMobilePhone"></param>
        /// <param name="pTranserID"></param>
        /// <param name="pTransferWay"></param>
        /// <param name="pTransferPrice"></param>
        /// <param name="pAdditionalPrice"></param>
        /// <param name="pCallBefore"></param>
        /// <param name="pNeedInvoice"></param>
        /// <param name="pInvoiceTitle"></param>
        /// <param name="pInvoiceType"></param>
        /// <param name="pSysInvoiceNo"></param>
        /// <param name="pTaxInvoiceNo"></param>
        /// <param name="pComment"></param>
        /// <param name="pEmail"></param>
        /// <param name="pIsCasing"></param>
        /// <param name="pWords"></param>
        /// <param name="pPaymentTypeID"></param>
        /// <param name="pPaymentType"></param>
        /// <param name="pHouseCode"></param>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="price"></param>
        /// <param name="premiumPartPrice"></param>
        /// <param name="areaID"></param>
        /// <param name="pSendHouseSign"></param>
        /// <param name="isMustReturnMoneyToProductCard"></param>
        /// <param name="points">赠送积分</param>
        public void Modify(long pFormCode, string pAddressee
            , string pProvince, string pCity, string pArea
            , string pAddress, string pPostalcode, string pPhone
            , string pMobilePhone, string pTranserID, string pTransferWay, decimal pTransferPrice
            , decimal pAdditionalPrice, bool pCallBefore, bool pNeedInvoice, string pInvoiceTitle
            , string pInvoiceType, string pSysInvoiceNo, string pTaxInvoiceNo, string pComment
            , string pEmail, bool pIsCasing, string pWords, string pPaymentTypeID
            , string pPaymentType, string pHouseCode, int pExpressCompanyID, decimal price
            , decimal premiumPartPrice, string areaID, int pSendHouseSign, int isMustReturnMoneyToProductCard, int points)
        {
            // This overload calls a different procedure. Its first 31 parameters line up one for
            // one with the ProcOrderFormUpdateEx3 call above, and isMustReturnMoneyToProductCard
            // and points take indexes 31 and 32. A field added to one update usually has to be
            // added to both overloads at the same position.
            spName = "ProcOrderFormUpdateEx5";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pFormCode;
            spParameterSet[1].Value = pAddressee;
            spParameterSet[2].Value = pProvince;
            spParameterSet[3].Value = pCity;
            spParameterSet[4].Value = pArea;
            spParameterSet[5].Value = pAddress;
            spParameterSet[6].Value = pPostalcode;
            spParameterSet[7].Value = pPhone;
            spParameterSet[8].Value = pMobilePhone;
            spParameterSet[9].Value = pTranserID;
            spParameterSet[10].Value = pTransferWay;
            spParameterSet[11].Value = pTransferPrice;
            spParameterSet[12].Value = pAdditionalPrice;
            spParameterSet[13].Value = pCallBefore;
            spParameterSet[14].Value = pNeedInvoice;
            spParameterSet[15].Value = pInvoiceTitle;
            spParameterSet[16].Value = pInvoiceType;
            spParameterSet[17].Value = pSysInvoiceNo;
            spParameterSet[18].Value = pTaxInvoiceNo;
            spParameterSet[19].Value = pComment;
            spParameterSet[20].Value = pEmail;
            spParameterSet[21].Value = pIsCasing;
            spParameterSet[22].Value = pWords;
            spParameterSet[23].Value = pPaymentTypeID;
            spParameterSet[24].Value = pPaymentType;
            spParameterSet[25].Value = pHouseCode;
            spParameterSet[26].Value = pExpressCompanyID;
            spParameterSet[27].Value = price;
            spParameterSet[28].Value = premiumPartPrice;
            spParameterSet[29].Value = areaID;
            spParameterSet[30].Value = pSendHouseSign;
            spParameterSet[31].Value = isMustReturnMoneyToProductCard;
            spParameterSet[32].Value = points;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }
        /// <summary>
        /// 修改邮费
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="price"></param>
        public void UpdateTransferPrice(long pFormCode, decimal price)
        {
            // Sends only the order's form code and the new price, leaving the other order fields
            // to the procedure.
            spName = "ProcOrderFormUpdateTransferPrice";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pFormCode;
            spParameterSet[1].Value = price;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }
        /// <summary>
        /// 已输入缺货，释放产品卡
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="remark"></param>
        /// <returns></returns>
        public bool ReleaseForOrder(long pFormCode,string oper,string ip,string remark, int zuoFeiSource)
        {
            // The parameters are built by name instead of from the cache. @rs is declared
            // InputOutput as a bit with no input value given, and only the value the procedure
            // leaves in it is used.
            spName = "ProcOrderDetailReleaseForOrderEx1";
            SqlParameter rs = new SqlParameter("@rs", SqlDbType.Bit);
            rs.Direction = ParameterDirection.InputOutput;
            SqlParameter[] parms = new SqlParameter[]
            {
                new SqlParameter("@FormCode",pFormCode),
                new SqlParameter("@oper",oper),
                new SqlParameter("@ip",ip),
                new SqlParameter("@remark",remark),
                new SqlParameter("@zouFeiSource",zuoFeiSource),
                rs                
                
            };

            // This uses CurrentConnection from the base class instead of connString, unlike the
            // other methods here, so the release runs on whatever connection the base currently
            // provides.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure,spName
                ,parms);
            // Convert.ToBoolean turns the returned bit into true or false. If the procedure leaves
            // @rs as DBNull, this line throws InvalidCastException.
            return Convert.ToBoolean(rs.Value);
        }

        /// <summary>
        /// 订单退款（状态-6,设置价格为0 包括位置调整 不做退款）
        /// </summary>
        /// <param name="pFormCode"></param>
        public bool Refundment(long pFormCode,decimal pPrice,string oper,
            string ip,string remark)
        {
            // Only indexes 0-4 are filled. The procedure's sixth declared parameter is read after
            // the call as the result, which relies on the procedure declaring it as an output.
            spName = "ProcOrderFormRefundment";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pFormCode;
            spParameterSet[1].Value = pPrice;
            spParameterSet[2].Value = oper;
            spParameterSet[3].Value = ip;
            spParameterSet[4].Value = remark;


            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);
            // The flag is read only after ExecuteNonQuery has completed; a DBNull value makes
            // Convert.ToBoolean throw.
            return Convert.ToBoolean(spParameterSet[5].Value);
        }
        /// <summary>
        /// 所有状态列表
        /// </summary>
        /// <returns></returns>
        public DataSet ListAllStatus()
        {
            // Plain SQL text with no parameters. Rows are sorted by the table's Orderby column
            // rather than by StatusID.
            string sql = "Select StatusID,StatusName From OrderStatus order by Orderby";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }
        /// <summary>
        /// 所有仓库订单状态列表
        /// </summary>
        /// <returns></returns>
        public DataSet ListAllStatusHouse()
        {
            // Runs the same query as ListAllStatus, limited to a fixed list of StatusID values.
            // Changing which statuses appear here means editing this IN list.
            string sql = @"Select StatusID,StatusName From OrderStatus where statusID in(2,3,4,5,6,12) order by Orderby";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        /// <summary>
        /// 按指定站点和时间范围统计信息，信息包括订单量和总金额
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="comID"></param>
        /// <param name="stationID"></param>
        /// <param name="orders"></param>
        /// <param name="total"></param>
        /// <param name="paid"></param>
        public void PriceStat(DateTime beginTime, DateTime endTime,
            int comID, int stationID,
            out int orders, out decimal total, out decimal paid)
        {
            // Four inputs fill indexes 0-3. ExecuteNonQuery is used because only the three output
            // values at indexes 4-6 are wanted, not rows.
            spName = "ProcOrderFormPriceSum";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = beginTime;
            spParameterSet[1].Value = endTime;
            spParameterSet[2].Value = comID;
            spParameterSet[3].Value = stationID;            

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);

            
            // The outputs are read after execution. Each one throws on DBNull, so the procedure
            // must set them even when the station and date range match no orders.
            orders = Convert.ToInt32(spParameterSet[4].Value);
            total = Convert.ToDecimal(spParameterSet[5].Value);
            paid = Convert.ToDecimal(spParameterSet[6].Value);
        }

        public DataSet GetNeedInvoice(DateTime beginTime, DateTime endTime, int sent)
        {
            // Three positional inputs and no outputs, unlike the six-argument overload below,
            // which builds its SQL text here.
            spName = "ProcOrderFormNeedInvoice";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = beginTime;
            spParameterSet[1].Value = endTime;
            spParameterSet[2].Value = sent;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }

        /// <summary>
        /// 查询取得需要发票的订单
        /// </summary>
        /// <param name="beginTime">开始日期</param>
        /// <param name="endTime">结束日期</param>
        /// <param name="type">0:COD 1:COD已签收(COD结算日) 2:所有订单(指定出票日)</param>
        /// <returns>结果集</returns>
        public DataSet GetNeedInvoice(DateTime beginTime, DateTime endTime, int type,
            string province, string city, string area)
        {
            // In this overload spName holds SQL text rather than a procedure name. The amount
            // column adds Price, TransferPrice and AdditionalPrice, for example 100 + 10 + 5 gives
            // 115.
            spName = "select formcode 订单号,Addressee 姓名,Address 地址,postalcode 邮编," +
                "InvoiceTitle 抬头,InvoiceType 内容,(price+TransferPrice+AdditionalPrice) as 金额 " +
                "from OrderForm where needinvoice=1 and datediff(d,DeliverTime,'{0}')<=0" +
                " and datediff(d,DeliverTime,'{1}')>=0  ";
            // The dates are written into the text in the "s" pattern, yyyy-MM-ddTHH:mm:ss.
            // datediff(d, DeliverTime, begin) <= 0 keeps orders delivered on or after the begin
            // date's day, and datediff(d, DeliverTime, end) >= 0 keeps those on or before the end
            // date's day. Both bounds are whole days and inclusive, whatever time of day the
            // arguments carry.
            spName = string.Format(spName, beginTime.ToString("s"), endTime.ToString("s"));

            string condition = "";
            // Type 0 keeps orders with status above 1 and below 5, and type 1 keeps status 5. Both
            // also require SysInvoiceNo to be null or empty. Any other type value adds no status
            // or invoice-number filter at all.
            if (type == 0)
            {
                condition = " and status>1 and status<5  and (SysInvoiceNo is null or len(SysInvoiceNo)=0)";
            }
            else if (type == 1)
            {
                condition = " and status=5  and (SysInvoiceNo is null or len(SysInvoiceNo)=0)";
            }
            else
            {
                condition = "";
            }

            // Only the most specific region is filtered on: area beats city and city beats
            // province, and a value of length 0 or 1 counts as not given. For example, area "" and
            // city "AB" add " AND City=@City". area is always read, while city and province are
            // read only when the earlier checks fall through, so any of them that is read must not
            // be null.
            SqlParameter regionParameter = null;
            if (area.Length > 1)
            {
                condition += " AND Area=@Area";
                regionParameter = new SqlParameter("@Area", area);
            }
            else if (city.Length > 1)
            {
                condition += " AND City=@City";
                regionParameter = new SqlParameter("@City", city);
            }
            else if (province.Length > 1)
            {
                condition += " AND Province=@Province";
                regionParameter = new SqlParameter("@Province", province);
            }

            spName += condition;

            // An empty parameter array is passed when no region applies, so the text runs with no
            // placeholders.
            SqlParameter[] parms = regionParameter == null ? new SqlParameter[0] : new SqlParameter[] { regionParameter };
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, spName, parms);
        }
        /// <summary>
        /// 设置订单为已开票
        /// </summary>
        /// <param name="formCode"></param>
        public void SetInvoiced(long formCode)
        {
            // Writes the marker '1' into SysInvoiceNo. After this the order no longer matches type
            // 0 or type 1 in GetNeedInvoice, since both require that column to be null or empty.
            // formCode is a long, so the appended text is only digits and possibly a minus sign.
            spName = "update OrderForm set SysInvoiceNo='1' where FormCode=" + formCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, spName);
        }

        /// <summary>
        /// 列表，订单确认时间大于指定日期之后的所有在库订单
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetAutoStock(DateTime beginTime, DateTime endTime)
        {
            // Two date inputs and no outputs; the dates are passed as typed values, not formatted
            // into text.
            spName = "ProcOrderFormAutoStock";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = beginTime;
            spParameterSet[1].Value = endTime;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName,spParameterSet);
        }

        /// <summary>
        /// 更改媒体编码
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="mediaCode"></param>
        public void ChangeMeida(long pFormCode, string mediaCode)
        {
            // Two positional inputs, and nothing is read back after the update.
            spName = "ProcOrderFormChangeMeida";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pFormCode;
            spParameterSet[1].Value = mediaCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }

        /// <summary>
        /// 调整订单的起止站并记录
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="stationID"></param>
        /// <param name="log"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <param name="isDelivered"></param>
        /// <returns></returns>
        public bool SetStation(long formCode, int stationID, string log,
            string oper, string ip, bool isDelivered)
        {
            // Six inputs fill indexes 0-5, and the procedure's seventh parameter, index 6, is read
            // back after execution as the boolean result.
            spName = "ProcOrderFormUpdateStationEx";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = formCode;
            spParameterSet[1].Value = stationID;
            spParameterSet[2].Value = log;
            spParameterSet[3].Value = oper;
            spParameterSet[4].Value = ip;
            spParameterSet[5].Value = isDelivered;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);
            // Convert.ToBoolean throws if the procedure leaves the flag as DBNull.
            return Convert.ToBoolean(spParameterSet[6].Value);            

        }

        /// <summary>
        /// 调整订单起始站
        /// </summary>
        /// <param name="formCode"></param>
        /// <param name="stationID"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool SetStationByStation(long formCode, int stationID, string oper, string ip)
        {
            // Four inputs fill indexes 0-3, and index 4 is read back after the call as the success
            // flag.
            spName = "ProcOrderFormUpdateStationByStation";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = formCode;
            spParameterSet[1].Value = stationID;
            spParameterSet[2].Value = oper;
            spParameterSet[3].Value = ip;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);

            return Convert.ToBoolean(spParameterSet[4].Value);  
        }

        /// <summary>
        /// 查看分派
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public SqlDataReader ViewDistribute(long formCode)        
        {
            // Returns the order only if its status is above -1 and DistributeStatus is null or 0,
            // so an order outside these returns an empty reader. SendForm is left-joined, so an
            // order without a send record still appears. The inner join on ExpressCompany drops an
            // order whose company id has no match.
            spName = "select f.HouseCode,f.Province+f.City+f.Area+f.Address as Address,PostTime,f.Status as Status,f.ExpressCompanyID as ExpressCompanyID,CompanyName,"
            + "TransferWay,PaymentType,f.Area as Area,f.Price+f.TransferPrice+f.AdditionalPrice as TotalPrice,PaidPrice,f.DeliverTime,isnull(f.Points,0) Points"
            + " from OrderForm f left outer join SendForm s on f.FormCode=s.FormCode "
            + "inner join ExpressCompany c on f.ExpressCompanyID=c.ExpressCompanyID"
             + " where ( DistributeStatus is null or DistributeStatus=0) and f.status>-1 and  f.FormCode=" + formCode;

            // ExecuteReader given a connection string opens its own connection and ties it to the
            // reader. The caller must close or dispose the returned reader to release that
            // connection.
            return SqlHelper.ExecuteReader(connString,
                    CommandType.Text, spName);

        }

        /// <summary>
        /// 查询已分派的订单
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet SearchDistributed(string condition)
        {
            // The inner joins resolve the order's area to its city by name and parent id, then the
            // city to its province the same way. They then pick the company tied to the area (c2)
            // alongside the order's own company (c). An order whose area, city or province does
            // not resolve is left out. The nolock hints read without waiting on locks, so rows may
            // reflect uncommitted changes.
            spName = "select f.FormCode as FormCode,f.HouseCode as HouseCode, f.Province+f.City+f.Area+f.Address as Address,PostTime,f.Status as Status,f.ExpressCompanyID as ExpressCompanyID,DistributeStatus,c.CompanyName as CompanyName,"
                + "TransferWay,PaymentType,f.Area as Area,c2.CompanyName as AreaCompanyName,f.Price+f.TransferPrice+f.AdditionalPrice as TotalPrice,PaidPrice,f.DeliverTime, f.Points AS Points"
                + " from OrderForm f(nolock) left outer join SendForm s(nolock) on f.FormCode=s.FormCode "
                + "inner join ExpressCompany c(nolock) on f.ExpressCompanyID=c.ExpressCompanyID"
                + " inner join Area a(nolock) on f.Area=a.Area"
                + " inner join City ct(nolock) on f.City = ct.CityName and a.father = ct.CityID"
                + " inner join Province p(nolock)  on f.Province= p.Province and ct.father = p.ProvinceID"
                + " inner join ExpressCompany c2(nolock) on a.ExpressCompanyID=c2.ExpressCompanyID"
                + " ";
            // condition is appended straight after a trailing space, so it must supply its own
            // WHERE and any ORDER BY. An empty string returns every joined row.
            spName = spName + condition;

            return SqlHelper.ExecuteDataset(connString,
                    CommandType.Text, spName);

        }

        /// <summary>
        /// 查询指定时间所有取消的订单
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataSet GetCancelledAfterPrint(DateTime beginTime, DateTime endTime)
        {
            // The comma join with the FormCode equality acts as an inner join, so only orders that
            // have a SendForm row are returned. The time range applies to SendForm.CreateTime and
            // is inclusive at both ends.
            spName = "select v.*,s.Price as TotalPrice from View_OrderForm v,"
            + "SendForm s where "
            + " v.FormCode=s.FormCode and (v.status=-5 or v.Status=-1) " 
            + " and s.CreateTime>='{0}' and s.CreateTime<='{1}'";

            // The "s" format drops fractional seconds. A row created a fraction of a second after
            // endTime's whole second therefore falls outside the range.
            spName = string.Format(spName, beginTime.ToString("s"), endTime.ToString("s"));
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, spName);
        }

        /// <summary>
        /// 按时间查询指定类型作废流程的订单
        /// </summary>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="disuseType"></param>
        /// <param name="flowType"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet GetDisuseOrder(DateTime beginTime, DateTime endTime, int disuseType
            ,int flowType,string condition)
        {
            spName = "ProcDisuseOrderViewEx";
            
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            // Convert.ToDateTime applied to a DateTime returns it unchanged.
            spParameterSet[0].Value = Convert.ToDateTime(beginTime);
            spParameterSet[1].Value = Convert.ToDateTime(endTime);
            spParameterSet[2].Value = disuseType;
            spParameterSet[3].Value = flowType;
            spParameterSet[4].Value = condition;

            // This query runs on readOnlyConnString rather than connString, so it reads through
            // the separate read-only connection.
            return SqlHelper.ExecuteDataset(readOnlyConnString,CommandType.StoredProcedure,spName,spParameterSet);
        }

        /// <summary>
        /// 按订单号查询作废流程的订单
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet GetDisuseOrderByFormCode(string formCode)
        {
           // The CASE expressions turn DisuseFlow 3 and 4, and status -1 and -5, into display
           // labels; any other value comes out as NULL. Geter is left-joined, so an order with no
           // matching GeterMan keeps its row with GeterName null. The other three tables are
           // joined in WHERE, so a disuse record without a matching order or company is dropped.
           spName = @"SELECT do.FormCode,
                                   CASE do.DisuseFlow
                                        WHEN 3 THEN '拣货'
                                        WHEN 4 THEN '打包'
                                   END DisuseFlow,
                                   CASE do.[status]
                                        WHEN -1 THEN '无效'
                                        WHEN -5 THEN '已作废'
                                   END status,
                                   ec.CompanyName DispatchStation,
                                   do.[Time],
                                   do.Operator,
                                   of1.PostTime,
		                           of1.PrintTime,
		                           of1.PickTime,
		                           g.GeterName,
		                           of1.PackTime,
		                           of1.PackMan
                            FROM   DisuseOrder do (nolock), ExpressCompany ec (nolock), OrderForm of1 (nolock) LEFT JOIN Geter (nolock) g ON of1.GeterMan = g.GeterID 
                             WHERE do.DispatchStation = ec.ExpressCompanyID AND of1.FormCode = do.FormCode AND do.FormCode = @FormCode";

            // A null formCode is sent as an empty string. A parameter whose Value is null is not
            // sent at all, and the query would then fail on the undeclared @FormCode.
            SqlParameter formCodeParameter = new SqlParameter("@FormCode", (object)formCode ?? string.Empty);

            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, spName, formCodeParameter);
        }

        /// <summary>
        /// 按条件统计订单总金额
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public decimal SumPriceByCondition(string condition)
        {
            // condition follows "from OrderForm " directly, so it must start with its own WHERE
            // clause, or be empty to sum every order.
            spName = "select sum(Price+TransferPrice+AdditionalPrice) from OrderForm "
                + condition;           

            object result= SqlHelper.ExecuteScalar(connString, CommandType.Text, spName);

            // SUM over no matching rows yields NULL, which arrives as DBNull and is mapped to 0.
            // For example, two orders totalling 10.5 and 4.5 return 15.0, and no matching orders
            // return 0.
            return result!=DBNull.Value?Convert.ToDecimal(result):0;
        }

        /// <summary>
        /// 自动取消的列表
        /// </summary>
        /// <returns></returns>
        public DataSet AutoCancelList()
        {
            // No parameters are needed; the procedure alone chooses which rows make up the list.
            spName="ProcOrderFormAutoCancelList";

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// 自动取消
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public bool AutoCancel(long pFormCode)
        {
            // Only the form code is filled, at index 0; the procedure's second parameter is read
            // back afterwards as a boolean.
            spName = "ProcOrderFormAutoCancel";
            
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = pFormCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);

            // This throws on DBNull, so the procedure must always set the flag.
            return Convert.ToBoolean(spParameterSet[1].Value);
        }

        /// <summary>
        /// 自动提醒的列表
        /// </summary>
        /// <returns></returns>
        public DataSet AutoRemindList()
        {
            // Takes no parameters and returns the procedure's result sets unchanged.
            spName = "ProcOrderFormAutoRemindList";

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// 自动确认的列表
        /// </summary>
        /// <returns></returns>
        public DataSet AutoValidList()
        {
            // Takes no parameters and returns the procedure's result sets unchanged.
            spName = "ProcOrderFormAutoValidList";

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// 自动确认
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public int AutoValid(long formCode)
        {
            // Like AutoCancel it sends one form code, but the output at index 1 is returned as an
            // int instead of a bool, so the procedure can report more than two outcomes.
            spName = "ProcOrderFormAutoValidEx";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = formCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);

            return Convert.ToInt32(spParameterSet[1].Value);
        }

        /// <summary>
        /// 根据订单主键列表查询数据集
        /// </summary>
        /// <param name="codes">订单列表</param>
        /// <returns></returns>
        public DataSet ListForGatheringByCodeString(string codes)
        {
            // TotalPrice adds Price, TransferPrice and AdditionalPrice, and PriceDiff subtracts
            // PaidPrice. For example, 100 + 10 + 5 with 80 paid gives a total of 115 and a
            // difference of 35. The comma join with ExpressCompany drops orders whose company id
            // has no match.
            spName = "select FormCode,Delivertime,UserName,UserTrueName,f.Province Province,f.City City,Area,Addressee,Price+TransferPrice+AdditionalPrice " +
                        "as TotalPrice,Price+TransferPrice+AdditionalPrice-PaidPrice as PriceDiff,Status,f.ExpressCompanyID ExpressCompanyID,IsOwn from OrderForm f,ExpressCompany c";
            SqlParameter[] parms;
            // The codes are turned into bound parameters before the SQL text is finished, so only
            // placeholders are written into the IN list.
            string codeList = BuildFormCodeList(codes, out parms);
            // Rows sort by status descending, then by the largest unpaid difference first.
            spName = spName + " where f.ExpressCompanyID=c.ExpressCompanyID and  FormCode in (" + codeList + ") order by status desc,Price+TransferPrice+AdditionalPrice-PaidPrice desc";

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, spName, parms);
        }

        private static string BuildFormCodeList(string codes, out SqlParameter[] parms)
        {
            string[] items = (codes ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            parms = new SqlParameter[items.Length];
            string[] names = new string[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                // Naming each placeholder by its index keeps every name unique within the command,
                // even when the same code appears twice.
                names[i] = "@FormCode" + i;
                parms[i] = new SqlParameter(names[i], SqlDbType.BigInt);
                parms[i].Value = long.Parse(items[i].Trim().Trim('\'').Trim());
            }
            return names.Length > 0 ? string.Join(",", names) : "NULL";
        }

        /// <summary>
        /// 根据订单主键列表查询数据集
        /// </summary>
        /// <param name="codes">订单列表</param>
        /// <returns></returns>
        public DataSet ListForGatheringByOrderNumber(string codes)
        {
            SqlParameter[] parms;
            string codeList = BuildFormCodeList(codes, out parms);
            // string.Format puts the placeholder list in place of {0}, so any literal brace added
            // to this SQL would need doubling. users is inner-joined, so an order without a
            // matching user drops out. UserSourceType is left-joined, so ExpressCompanyID here
            // comes from that table and is null when the user's source has no row there.
            spName = string.Format(@"select FormCode,Delivertime,f.UserName,UserTrueName,f.Province Province,f.City City,f.Area,Addressee
										,Price+TransferPrice+AdditionalPrice  as TotalPrice
										,Price+TransferPrice+AdditionalPrice-PaidPrice as PriceDiff
										,Status,s.ExpressCompanyID ExpressCompanyID,u.Source
										from OrderForm f
										INNER JOIN users u ON f.UserID=u.userid 
										LEFT JOIN UserSourceType s ON u.Source=s.Source								
										where  FormCode in ({0}) 
										order by status desc,Price+TransferPrice+AdditionalPrice-PaidPrice desc",codeList);
            // The same parameter array built by BuildFormCodeList is passed with the text, so
            // every placeholder in the IN list has a value.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, spName, parms);
        }

        /// <summary>
        /// 获取今日账
        /// </summary>
        /// <param name="stationID"></param>
        /// <param name="isCOD"></param>
        /// <param name="isMainHouse"></param>
        /// <returns></returns>
        public DataSet ListForDailyAccount(int stationID, int isCOD, int isMainHouse,
            string deliverTime)
        {
            spName = "ProcGetDailyAccount";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            // Four positional inputs in the procedure's declared order. deliverTime is passed as a
            // string, and the procedure decides how to read it.
            spParameterSet[0].Value = stationID;
            spParameterSet[1].Value = isCOD;
            spParameterSet[2].Value = isMainHouse;
            spParameterSet[3].Value = deliverTime;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }

        /// <summary>
        /// 获取今日账（增加按仓库筛选）
        /// </summary>
        /// <param name="stationID"></param>
        /// <param name="isCOD"></param>
        /// <param name="isMainHouse"></param>
        /// <param name="deliverTime"></param>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataSet ListForDailyAccount(int stationID, int isCOD, int isMainHouse, string deliverTime,string houseCode)
        {
            spName = "ProcGetDailyAccountEx";
            // The parameters are bound by name, so HouseCode may come before DeliverTime in the
            // array. Each name must match the procedure's declaration, and a parameter missing
            // from the array would make the call fail.
            SqlParameter[] spParameterSet = new SqlParameter[] {
                new SqlParameter("@StationID",stationID),
                new SqlParameter("@IsCOD",isCOD),
                new SqlParameter("@IsMainHouse",isMainHouse),
                new SqlParameter("@HouseCode",houseCode),
                new SqlParameter("@DeliverTime",deliverTime)
            };

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }

        public void UpdateWaitRedeploy(string houseCode)
        {
            // Sends only the house code and reads nothing back.
            spName = "ProcOrderFormUpdateWaitRedeploy";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = houseCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }

        public SqlDataReader ListWaitRedeploy(string houseCode)
        {
            spName="ProcOrderFormWaitRedeployList";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = houseCode;

            // The returned reader owns its own connection, so the caller must close it to release
            // the connection.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, spName, spParameterSet);
        }

        /// <summary>
        /// 等待缺货
        /// </summary>
        /// <returns></returns>
        public SqlDataReader ListNoStock()
        {
            spName="ProcOrderFormNoStockList";

            // Takes no parameters; as with the other readers here, the caller must close the
            // reader to release its connection.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, spName);
        }

        /// <summary>
        /// 缺货
        /// </summary>
        public void UpdateNoStock()
        {
            spName="ProcOrderFormUpdateNoStock";

            // Runs with no parameters and returns nothing, so the procedure alone chooses which
            // orders it changes.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName);

        }

        /// <summary>
        /// 取得订单卡的金额有效期信息
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet GetCardExp(long formCode)
        {
            spName = "ProcCardExpList";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            // The form code is the only input, and the procedure's result sets are returned
            // unchanged.
            spParameterSet[0].Value = formCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, spName, spParameterSet);            
        }

        /// <summary>
        /// 开户
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public int BuildUser(long formCode)
        {
            // The form code fills index 0, and the procedure's second parameter is read back after
            // execution as an int.
            spName = "ProcOrderFormBuildUser";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, spName);
            spParameterSet[0].Value = formCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, spName, spParameterSet);

            // Convert.ToInt32 throws on DBNull, so the procedure must always set this output.
            return Convert.ToInt32(spParameterSet[1].Value);            
        }

        /// <summary>
        /// 送货完成后处理订单，自动开户
        /// </summary>
        /// <returns></returns>
        public DataSet BuildUserList()
        {
            // Takes no parameters and returns the procedure's result sets unchanged.
            spName="ProcOrderFormBuildUserList";

            return SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,spName);
        }
    }
}
