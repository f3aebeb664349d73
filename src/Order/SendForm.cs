/*
 * Reads and writes the SendForm shipment records tied to orders. It creates send forms for orders,
 * change-outs and additions, and changes their status, delivery assignment and courier company. It
 * also records payments and refunds on change-outs and returns searches, paging lists and delivery
 * reports. Most methods set the inherited CommandText, fetch the stored procedure's parameters
 * from SqlHelperParameterCache, fill them by position and run the call through SqlHelper; results
 * come back as output parameter values, DataSets, DataTables or open SqlDataReaders. Delivery work
 * moves rows through DistributeStatus: PagingForAllocate lists rows at 0 or 2, UpdateDeliverMan
 * sets 1, where PagingAllocated finds them, and CancelDeliverMan sets 0 again.
 */
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.Order
{
  /// <summary>
  /// connString, readOnlyConnString, CurrentConnection and CommandText come from DalBase;
  /// CommandText is instance state that each method setting it overwrites, so after a call it holds
  /// only the last command text run.
  /// </summary>
  public class SendForm : DalBase
  {
    private const string GetAllSendSql = "select sendcode,SendTime,formtype,HouseCode from  SendForm (nolock) where formCode=@formcode and status=2\r\norder by sendtime asc;\r\nselect f.SendCode as SendCode,productcode, productname ,size,amount, sellprice, suitcode, suitRowNO, discount, cixiu, zhiban\r\nfrom  SendForm f (nolock) ,senddetail d (nolock)\r\n where   f.sendCode=d.SendCode and f.Status=2 and f.Formcode=@formcode\r\n";

    /// <summary>
    /// Creates a send form for an order and an out-stock code and returns the new send code. The
    /// cached parameter set follows the procedure's declared parameter order, so indexes 0 and 1
    /// are the inputs and index 2 is the output read after execution.
    /// </summary>
    public string Add(long pFormCode, string pOutStockCode)
    {
      this.CommandText = "ProcSendFormInsert";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pFormCode;
      spParameterSet[1].Value = pOutStockCode;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      // A DBNull output turns into an empty string through ToString, so callers see an empty code
      // rather than an exception when the procedure leaves it unset.
      return spParameterSet[2].Value.ToString();
    }

    public int AddByUnitwork(long pFormCode, string pOutStockCode, out string sendCode)
    {
      this.CommandText = "ProcSendFormInsertByUnitwork";
      SqlParameter resultParameter = new SqlParameter("@Rs", SqlDbType.Int);
      resultParameter.Direction = ParameterDirection.Output;
      SqlParameter sendCodeParameter = new SqlParameter("@SendCode", SqlDbType.NVarChar, 50);
      sendCodeParameter.Direction = ParameterDirection.Output;
      SqlParameter[] commandParameters = new SqlParameter[4]
      {
        new SqlParameter("@FormCode", SqlDbType.BigInt),
        new SqlParameter("@OutstockCode", SqlDbType.VarChar, 50),
        sendCodeParameter,
        resultParameter
      };
      commandParameters[0].Value = pFormCode;
      commandParameters[1].Value = pOutStockCode;
      SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.StoredProcedure, this.CommandText, commandParameters);
      sendCode = commandParameters[2].Value.ToString();
      // The direct cast needs @Rs to come back as an int; if the procedure leaves it as DBNull,
      // the cast throws InvalidCastException.
      return (int) commandParameters[3].Value;
    }

    public string Add(long formCode, string outStockCode, string batchPickCode, string batchPickPosition)
    {
      this.CommandText = "ProcSendFormInsertForBatchPickByUnitwork";
      SqlParameter sqlParameter = new SqlParameter("@SendCode", SqlDbType.NVarChar, 50);
      sqlParameter.Direction = ParameterDirection.InputOutput;
      SqlParameter[] commandParameters = new SqlParameter[5]
      {
        new SqlParameter("@FormCode", formCode),
        new SqlParameter("@OutstockCode", outStockCode),
        new SqlParameter("@batchPickCode", batchPickCode),
        new SqlParameter("@batchPickPosition", batchPickPosition),
        sqlParameter
      };
      SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.StoredProcedure, this.CommandText, commandParameters);
      return sqlParameter.Value.ToString();
    }

    /// <summary>
    /// Creates a change-out send form from a notice with its money amounts, delivery details and
    /// contact data. Fourteen inputs fill indexes 0 to 13 in the procedure's order, and the new
    /// send code is the output at index 14.
    /// </summary>
    public string AddChangeOut(string pNoticeCode, decimal price, decimal paid, decimal extra, string pTransferID, string pPaymentTypeID, string pPhone, string pMobilePhone, string pReceiveTime, bool pCallBefore, string pRemark, string pAddressee, string pAddress, decimal premiumPartPrice)
    {
      this.CommandText = "ProcSendFormInsertChangeOutEx";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pNoticeCode;
      spParameterSet[1].Value = price;
      spParameterSet[2].Value = paid;
      spParameterSet[3].Value = extra;
      spParameterSet[4].Value = pTransferID;
      spParameterSet[5].Value = pPaymentTypeID;
      spParameterSet[6].Value = pPhone;
      spParameterSet[7].Value = pMobilePhone;
      spParameterSet[8].Value = pReceiveTime;
      spParameterSet[9].Value = pCallBefore;
      spParameterSet[10].Value = pRemark;
      spParameterSet[11].Value = pAddressee;
      spParameterSet[12].Value = pAddress;
      // Index 13 is the last input; adding or reordering procedure parameters shifts every index
      // here and the output index after it.
      spParameterSet[13].Value = premiumPartPrice;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return spParameterSet[14].Value.ToString();
    }

    /// <summary>
    /// Creates an additional send form for an existing order with extra charge, transfer and
    /// address data; inputs fill indexes 0 to 10 and the new send code is read from index 11.
    /// </summary>
    public string AddAdditionOut(long pFormCode, decimal extra, string transferID, string pPhone, string pMobilePhone, string pReceiveTime, bool pCallBefore, string pRemark, string addressee, string address, string postalCode)
    {
      this.CommandText = "[ProcSendFormInsertAddition]";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pFormCode;
      spParameterSet[1].Value = extra;
      spParameterSet[2].Value = transferID;
      spParameterSet[3].Value = pPhone;
      spParameterSet[4].Value = pMobilePhone;
      spParameterSet[5].Value = pReceiveTime;
      spParameterSet[6].Value = pCallBefore;
      spParameterSet[7].Value = pRemark;
      spParameterSet[8].Value = addressee;
      spParameterSet[9].Value = address;
      spParameterSet[10].Value = postalCode;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return spParameterSet[11].Value.ToString();
    }

    /// <summary>
    /// Sets the out-stock code on the send forms of the given order through the procedure; nothing
    /// is returned.
    /// </summary>
    public void SetOutStockByOrderForm(string pOrderCode, string pOutStockCode)
    {
      this.CommandText = "ProcSendFormUpdateOutStockByFormCode";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pOrderCode;
      spParameterSet[1].Value = pOutStockCode;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Writes pStatus to the send form identified by pSendCode. The values the Status column takes
    /// are defined by the procedure and callers; the queries here filter on Status=2.
    /// </summary>
    public void UpdateStatus(string pSendCode, int pStatus)
    {
      this.CommandText = "ProcSendFormUpdateStatus";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pSendCode;
      spParameterSet[1].Value = pStatus;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Records a delivery status change with remark, operator, client address and log text, and
    /// returns the procedure's result code from output index 6.
    /// </summary>
    public int UpdateDistributeStatus(string sendCode, int status, string remark, string oper, string ip, string log)
    {
      this.CommandText = "ProcSendFormUpdateDeliverStatus";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = sendCode;
      spParameterSet[1].Value = status;
      spParameterSet[2].Value = remark;
      spParameterSet[3].Value = oper;
      spParameterSet[4].Value = ip;
      spParameterSet[5].Value = log;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      // Convert.ToInt32 throws InvalidCastException if the output comes back as DBNull, so the
      // procedure must always set it.
      return Convert.ToInt32(spParameterSet[6].Value);
    }

    /// <summary>
    /// Passes condition to the procedure as one string and returns whatever tables it selects; how
    /// the condition is applied is up to the procedure.
    /// </summary>
    public DataSet SearchChangeToSend(string condition)
    {
      this.CommandText = "ProcSendFormSearchChangeOutToSend";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = condition;
      return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Sends a change-out for the given send code and out-stock code and returns the procedure's
    /// integer result from output index 2.
    /// </summary>
    public int ChangeOutSend(string pSendCode, string outStockCode)
    {
      this.CommandText = "procSendFormSendChange";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pSendCode;
      spParameterSet[1].Value = outStockCode;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return Convert.ToInt32(spParameterSet[2].Value);
    }

    /// <summary>
    /// Reads through readOnlyConnString for both parameter discovery and execution, so this search
    /// runs against the read-only connection rather than connString.
    /// </summary>
    public DataSet Search(string condition)
    {
      this.CommandText = "ProcSendFormSearch";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.readOnlyConnString, this.CommandText);
      spParameterSet[0].Value = condition;
      return SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Paged search. The procedure returns the page rows and fills two outputs: total records at
    /// index 3 and total pages at index 4. These are read only after ExecuteDataset finishes, when
    /// output values are available.
    /// </summary>
    public DataSet SearchByPage(string condition, int pageSize, int pageNo, out int records, out int pages)
    {
      this.CommandText = "ProcSendFormSearchEx";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = condition;
      spParameterSet[1].Value = pageSize;
      spParameterSet[2].Value = pageNo;
      DataSet dataset = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      records = Convert.ToInt32(spParameterSet[3].Value);
      pages = Convert.ToInt32(spParameterSet[4].Value);
      return dataset;
    }

    /// <summary>
    /// Returns the send forms tied to one out-stock code as the procedure's result tables.
    /// </summary>
    public DataSet ListByOutstockCode(string pOutStockCode)
    {
      this.CommandText = "ProcSendFormSelectByOutStockCode";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pOutStockCode;
      return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Returns the procedure's rows for unpaid change-outs of one order.
    /// </summary>
    public DataSet GetChangeUnpay(long pFormCode)
    {
      this.CommandText = "ProcSendFormSelectChangeUnpay";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pFormCode;
      return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Returns an open SqlDataReader for one send form. SqlHelper's connection-string overload
    /// opens the reader with CommandBehavior.CloseConnection, so the caller must close or dispose
    /// the reader to release the connection.
    /// </summary>
    public SqlDataReader View(string pSendCode)
    {
      this.CommandText = "ProcSendFormView";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pSendCode;
      return SqlHelper.ExecuteReader(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Joins SendForm to Users on UserName, so a send form whose user has no Users row is not
    /// returned. The order number and form type are numeric and are written into the text with
    /// ToString. As with View, the caller must close the reader.
    /// </summary>
    public SqlDataReader ViewByOrderNo(long orderNo, int sendType)
    {
      this.CommandText = "select SendForm.*,Users.UserID as UserID from SendForm,Users where SendForm.UserName=Users.UserName and FormCode=" + orderNo.ToString() + " and FormType=" + sendType.ToString();
      return SqlHelper.ExecuteReader(this.connString, CommandType.Text, this.CommandText);
    }

    /// <summary>
    /// Looks up the send code for an out code and an order through the procedure and returns it
    /// from output index 2, or an empty string when the output is DBNull.
    /// </summary>
    public string GetSendCode(string outCode, long formCode)
    {
      this.CommandText = "ProcSendFormGetSendCode";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = outCode;
      spParameterSet[1].Value = formCode;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return spParameterSet[2].Value.ToString();
    }

    /// <summary>
    /// Appends the out code to an existing send form and returns the procedure's integer result
    /// from output index 2.
    /// </summary>
    public int SendAppend(string sendCode, string outCode)
    {
      this.CommandText = "[procSendFormSendAppend]";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = sendCode;
      spParameterSet[1].Value = outCode;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return Convert.ToInt32(spParameterSet[2].Value);
    }

    /// <summary>
    /// Returns the boolean output of ProcSendFormCanPrint at index 1; Convert.ToBoolean treats any
    /// non-zero number as true and throws InvalidCastException on DBNull.
    /// </summary>
    public bool CanCostForOrder(string sendCode)
    {
      this.CommandText = "[ProcSendFormCanPrint]";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = sendCode;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return Convert.ToBoolean(spParameterSet[1].Value);
    }

    /// <summary>
    /// Cancels a change-out send form with a remark through the procedure; no result is read back.
    /// </summary>
    public void CancelOut(string sendCode, string remark)
    {
      this.CommandText = "ProcSendChangeCancel";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = sendCode;
      spParameterSet[1].Value = remark;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Returns the change-out send forms of an order as the procedure's result tables.
    /// </summary>
    public DataSet GetChangeOut(long orderCode)
    {
      this.CommandText = "ProcSendFormGetChangeOutByOrder";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = orderCode;
      return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Returns all send forms of an order through the procedure; GetAllSendForReturn runs the fixed
    /// GetAllSendSql text instead and returns headers and detail lines as two tables.
    /// </summary>
    public DataSet GetAllSend(long orderCode)
    {
      this.CommandText = "ProcSendFormByOrder";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = orderCode;
      return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    public DataSet GetAllSendForReturn(long orderCode)
    {
      // The parameter name must match @formcode in GetAllSendSql; SQL Server matches parameter
      // names without regard to case under the usual collations, so @formcode binds in both
      // batches.
      SqlParameter[] commandParameters = new SqlParameter[1]
      {
        new SqlParameter("@formcode", SqlDbType.BigInt)
      };
      commandParameters[0].Value = orderCode;
      return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, GetAllSendSql, commandParameters);
    }

    /// <summary>
    /// Updates an existing send form's money, transfer, payment, contact and address fields.
    /// Fifteen inputs fill indexes 0 to 14 and nothing is read back.
    /// </summary>
    public void Edit(string pSendCode, decimal price, decimal paid, decimal extra, string pTransferID, string pPaymentTypeID, string pPhone, string pMobilePhone, string pReceiveTime, bool pCallBefore, string pRemark, string pAddressee, string pAddress, string pPostalCode, decimal premiumPartPrice)
    {
      this.CommandText = "ProcSendFormEditEx";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = pSendCode;
      spParameterSet[1].Value = price;
      spParameterSet[2].Value = paid;
      spParameterSet[3].Value = extra;
      spParameterSet[4].Value = pTransferID;
      spParameterSet[5].Value = pPaymentTypeID;
      spParameterSet[6].Value = pPhone;
      spParameterSet[7].Value = pMobilePhone;
      spParameterSet[8].Value = pReceiveTime;
      spParameterSet[9].Value = pCallBefore;
      spParameterSet[10].Value = pRemark;
      spParameterSet[11].Value = pAddressee;
      spParameterSet[12].Value = pAddress;
      spParameterSet[13].Value = pPostalCode;
      spParameterSet[14].Value = premiumPartPrice;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Records a payment against a change-out send form with payment method, bank, amount, card
    /// number, operator and client address.
    /// </summary>
    public void PayForChange(string sendCode, string paymentID, string bank, decimal sum, string cardNo, string inputMan, string ip)
    {
      this.CommandText = "ProcOrderPaymentInsertForChange";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = sendCode;
      spParameterSet[1].Value = paymentID;
      spParameterSet[2].Value = bank;
      spParameterSet[3].Value = sum;
      spParameterSet[4].Value = cardNo;
      spParameterSet[5].Value = inputMan;
      spParameterSet[6].Value = ip;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }

    /// <summary>
    /// Records money paid back on a change-out and returns the procedure's boolean output from
    /// index 5.
    /// </summary>
    public bool GetBackForChange(string sendCode, decimal sum, string remark, string inputMan, string ip)
    {
      this.CommandText = "ProcOrderPaymentInsertForChangeBack";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = sendCode;
      spParameterSet[1].Value = sum;
      spParameterSet[2].Value = remark;
      spParameterSet[3].Value = inputMan;
      spParameterSet[4].Value = ip;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return Convert.ToBoolean(spParameterSet[5].Value);
    }

    /// <summary>
    /// Assigns a delivery person and moves DistributeStatus to 1, where PagingAllocated lists the
    /// row. Null arguments become empty strings: a SqlParameter whose Value is null is not sent,
    /// and the command would then fail for a missing parameter.
    /// </summary>
    public void UpdateDeliverMan(string sendCode, string deliverMan)
    {
      this.CommandText = "update Sendform set DeliverMan=@DeliverMan,DistributeStatus=1,UpdateTime=getdate() where SendCode=@SendCode";
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, this.CommandText, new SqlParameter("@DeliverMan", deliverMan ?? string.Empty), new SqlParameter("@SendCode", sendCode ?? string.Empty));
    }

    /// <summary>
    /// Moves DistributeStatus back to 0 and stamps UpdateTime, which makes the row show up again in
    /// PagingForAllocate. DeliverMan itself is left as it was.
    /// </summary>
    public void CancelDeliverMan(string sendCode)
    {
      this.CommandText = "update Sendform set DistributeStatus=0,UpdateTime=getdate() where SendCode=@SendCode";
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, this.CommandText, new SqlParameter("@SendCode", sendCode ?? string.Empty));
    }

    /// <summary>
    /// Returns -1 when no row matches, because ExecuteScalar returns null for an empty result. A
    /// row whose Status is NULL gives DBNull, on which Convert.ToInt32 throws.
    /// </summary>
    public int GetStatus(string sendCode)
    {
      this.CommandText = "select Status from SendForm where SendCode=@SendCode";
      object obj = SqlHelper.ExecuteScalar(this.connString, CommandType.Text, this.CommandText, new SqlParameter("@SendCode", sendCode ?? string.Empty));
      if (obj == null)
        return -1;
      return Convert.ToInt32(obj);
    }

    /// <summary>
    /// Delivery report over the view for one form type, limited to DistributeStatus above 1. The
    /// datediff(d, ...) tests compare calendar days only, so both ends are inclusive and the time
    /// of day is ignored. For example, a begin time of 18:00 still includes rows updated at 08:00
    /// that day.
    /// </summary>
    public DataSet GetDeliverReport(DateTime timeBegin, DateTime timeEnd, int stationID, int formTypeID)
    {
      string columns = "FormCode,SendCode,UpdateTime,DistributeStatus,Price,Price-PayedPrice as PriceDiff,DeliverMan,DeliverManName,DistributeRemark";
      string table = "[View_SendFormForDistribute]";
      string orderBy = " ";
      string whereFormat = "where datediff(d,UpdateTime,'{0}')<=0 and datediff(d,UpdateTime,'{1}')>=0 and DistributeStatus>1 and FormType={2}";
      // The DateTime values are embedded in the SQL text in the ISO 8601 form.
      string where = string.Format(whereFormat, timeBegin.ToString("s"), timeEnd.ToString("s"), formTypeID);
      // A stationID of 0 or less means all courier companies; a positive value restricts the
      // report to that ExpressCompanyID.
      if (stationID > 0)
        where += string.Format(" and ExpressCompanyID={0}", stationID);
      string sqlFormat = "select  {0}  from {1} {2} {3}";
      string sql = string.Format(sqlFormat, columns, table, where, orderBy);
      return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, sql);
    }

    /// <summary>
    /// Finance list for one DistributeStatus over an inclusive day range on UpdateTime, ordered by
    /// SendCode. A positive stationID filters by courier company.
    /// </summary>
    public DataSet GetForFinancy(DateTime beginTime, DateTime endTime, int stationID, int status)
    {
      string columns = "SendCode,FormCode,FormType,Price,Price-PayedPrice as PriceDiff,Extra,Addressee,Province,City,Area,\r\nPhone,MobilePhone,HouseCode,Remark,SendTime,DeliverMan,DeliverManName,UpdateTime,UserName,UserTrueName,SendTime,\r\nCompanyName";
      string table = "[View_SendFormForDistribute]";
      string orderBy = "order by SendCode";
      string whereFormat = " where  DistributeStatus={2} and  Datediff(d,'{0}',UpdateTime)>=0 and Datediff(d,'{1}',UpdateTime)<=0 ";
      string where = string.Format(whereFormat, beginTime.ToString("s"), endTime.ToString("s"), status);
      if (stationID > 0)
        where = where + " and ExpressCompanyID=" + stationID;
      // For status 3, only rows whose paid amount is below order price plus transfer and
      // additional price are kept. GetGathered keeps the opposite case, so the two lists split
      // status-3 rows into underpaid and fully paid.
      if (status == 3)
        where += " and PaidPrice<OrderPrice+TransferPrice+AdditionalPrice";
      string sqlFormat = "select {0} from {1} {2} {3}";
      this.CommandText = string.Format(sqlFormat, columns, table, where, orderBy);
      return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.CommandText);
    }

    /// <summary>
    /// Fully paid delivered rows: DistributeStatus 3 with PaidPrice at least OrderPrice plus
    /// TransferPrice plus AdditionalPrice, in an inclusive day range on UpdateTime.
    /// </summary>
    public DataSet GetGathered(DateTime beginTime, DateTime endTime, int stationID)
    {
      string columns = "SendCode,FormCode,FormType,Price,Price-PayedPrice as PriceDiff,Extra,Addressee,Province,City,Area,\r\nPhone,MobilePhone,HouseCode,Remark,SendTime,DeliverMan,DeliverManName,UpdateTime,UserName,UserTrueName,SendTime,\r\nCompanyName";
      string table = "[View_SendFormForDistribute]";
      string orderBy = "order by SendCode";
      string whereFormat = " where  DistributeStatus=3 and  Datediff(d,'{0}',UpdateTime)>=0 and Datediff(d,'{1}',UpdateTime)<=0   and PaidPrice>=OrderPrice+TransferPrice+AdditionalPrice";
      string where = string.Format(whereFormat, beginTime.ToString("s"), endTime.ToString("s"));
      if (stationID > 0)
        where = where + " and ExpressCompanyID=" + stationID;
      string sqlFormat = "select {0} from {1} {2} {3}";
      this.CommandText = string.Format(sqlFormat, columns, table, where, orderBy);
      return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.CommandText);
    }

    public DataSet GetDeliverManInfo(string orderNoList)
    {
      List<string> names = new List<string>();
      List<SqlParameter> commandParameters = new List<SqlParameter>();
      foreach (string item in (orderNoList ?? string.Empty).Split(','))
      {
        string value = item.Trim().Trim('\'').Trim();
        if (value.Length == 0)
          continue;
        // Naming by the current count keeps the names unique and in step with the names list,
        // because skipped entries add no parameter.
        string name = "@FormCode" + commandParameters.Count.ToString();
        SqlParameter parameter = new SqlParameter(name, SqlDbType.BigInt);
        // long.Parse throws FormatException for an entry that is not a whole number once the
        // spaces and single quotes are trimmed.
        parameter.Value = long.Parse(value);
        names.Add(name);
        commandParameters.Add(parameter);
      }
      this.CommandText = "select FormCode,DeliverManName,Mobile,CompanyName from View_SendFormForDistribute where FormCode in (" + string.Join(",", names) + ")";
      return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.CommandText, commandParameters.ToArray());
    }

    /// <summary>
    /// Sets the courier company and UpdateTime on every listed send code. When the common helper
    /// returns null for the list, the method returns without touching the database.
    /// </summary>
    public void UpdateExpressCompany(ArrayList sendCodeList, int expressCompanyID)
    {
      string sendCodes;
      if ((sendCodes = Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(sendCodeList)) == null)
        return;
      this.CommandText = "Update SendForm set ExpressCompanyID={0},UpdateTime=getdate() where SendCode in ({1})";
      this.CommandText = string.Format(this.CommandText, expressCompanyID, sendCodes);
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, this.CommandText);
    }

    /// <summary>
    /// Returns order, address, price and courier data for the listed send codes, or null when the
    /// helper returns null for the list. The inner join drops send forms whose ExpressCompanyID has
    /// no ExpressCompany row.
    /// </summary>
    public DataSet GetOrdersInfoBySendCodeArray(ArrayList sendCodeList)
    {
      string sendCodes;
      if ((sendCodes = Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(sendCodeList)) == null)
        return null;
      this.CommandText = "select FormCode,f.Address,Price,PayedPrice,Price-PayedPrice,Addressee,f.PostalCode,CompanyName,SendTime from  SendForm f,ExpressCompany e where f.ExpressCompanyID=e.ExpressCompanyID and SendCode in (" + sendCodes + ")";
      return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.CommandText);
    }

    /// <summary>
    /// Page of order send forms (FormType 1, Status 2) still waiting for a delivery person, meaning
    /// DistributeStatus 0 or 2, in an inclusive day range on UpdateTime. Returns null instead of an
    /// empty table when the paging call yields nothing, so callers must check for null.
    /// </summary>
    public DataTable PagingForAllocate(DateTime beginTime, DateTime endTime, int expressCompanyID, PagingInfo pageInfo)
    {
      string queryFields = "SendCode,FormCode,FormType,Price,Price-PayedPrice as PriceDiff,Extra,Addressee,Province,City,Area,Address,\r\nPostalcode,Phone,MobilePhone,CallBefore,ReceiveTime,NeedInvoice,HouseCode,Remark,SendTime,DeliverMan,DeliverManName,Mobile,UpdateTime,\r\nDistributeStatus,SendTime,DistributeRemark";
      string strTables = "[View_SendFormForDistribute]";
      string strOrder = "order by SendCode";
      string format = " where datediff(d,UpdateTime,'{0}')<=0 and datediff(d,UpdateTime,'{1}')>=0 and ( DistributeStatus=2 or  DistributeStatus=0 )  and Status=2 and FormType=1";
      string strWhere = string.Format(format, beginTime.ToString("s"), endTime.ToString("s"));
      if (expressCompanyID > 0)
        strWhere = strWhere + "  and ExpressCompanyID=" + expressCompanyID;
      DataSet dataSet = SqlServer.PagingByCondition(this.connString, queryFields, strTables, strOrder, strWhere, pageInfo);
      if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
        return null;
      return dataSet.Tables[0];
    }

    /// <summary>
    /// Page of send forms already assigned (DistributeStatus 1, set by UpdateDeliverMan),
    /// optionally for one courier company and one delivery person. Returns null when nothing is
    /// found.
    /// </summary>
    public DataTable PagingAllocated(DateTime beginTime, DateTime endTime, int expressCompanyID, string deliverMan, PagingInfo pageInfo)
    {
      string queryFields = "SendCode,FormCode,FormType,Price,Price-PayedPrice as PriceDiff,Extra,Addressee,Province,City,Area,Address,\r\nPostalcode,Phone,MobilePhone,CallBefore,ReceiveTime,NeedInvoice,HouseCode,Remark,SendTime,DeliverMan,DeliverManName,Mobile,UpdateTime,\r\nDistributeStatus,SendTime,DistributeRemark";
      string strTables = "[View_SendFormForDistribute]";
      string strOrder = "order by SendCode";
      string format = " where datediff(d,UpdateTime,'{0}')<=0 and datediff(d,UpdateTime,'{1}')>=0 and Status=2 and FormType=1 and  DistributeStatus=1  ";
      string strWhere = string.Format(format, beginTime.ToString("s"), endTime.ToString("s"));
      if (expressCompanyID > 0)
        strWhere = strWhere + "  and ExpressCompanyID=" + expressCompanyID;
      // Single quotes are doubled so the name stays one SQL string literal; for example, a'b is
      // written as 'a''b'.
      if (!string.IsNullOrEmpty(deliverMan))
        strWhere = strWhere + " and DeliverMan='" + deliverMan.Replace("'", "''") + "'";
      DataSet dataSet = SqlServer.PagingByCondition(this.connString, queryFields, strTables, strOrder, strWhere, pageInfo);
      if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
        return null;
      return dataSet.Tables[0];
    }

    /// <summary>
    /// Same page shape as PagingAllocated, but the caller picks the DistributeStatus. Returns null
    /// when nothing is found.
    /// </summary>
    public DataTable PagingForGathering(DateTime beginTime, DateTime endTime, int expressCompanyID, int distributeStatus, string deliverMan, PagingInfo pageInfo)
    {
      string queryFields = "SendCode,FormCode,FormType,Price,Price-PayedPrice as PriceDiff,Extra,Addressee,Province,City,Area,Address,\r\nPostalcode,Phone,MobilePhone,CallBefore,ReceiveTime,NeedInvoice,HouseCode,Remark,SendTime,DeliverMan,DeliverManName,Mobile,UpdateTime,\r\nDistributeStatus,SendTime,DistributeRemark";
      string strTables = "[View_SendFormForDistribute]";
      string strOrder = "order by SendCode";
      string format = " where datediff(d,UpdateTime,'{0}')<=0 and datediff(d,UpdateTime,'{1}')>=0 and DistributeStatus={2} and Status=2 and FormType=1  ";
      string strWhere = string.Format(format, beginTime.ToString("s"), endTime.ToString("s"), distributeStatus);
      if (expressCompanyID > 0)
        strWhere = strWhere + "  and ExpressCompanyID=" + expressCompanyID;
      if (!string.IsNullOrEmpty(deliverMan))
        strWhere = strWhere + " and DeliverMan='" + deliverMan.Replace("'", "''") + "'";
      DataSet dataSet = SqlServer.PagingByCondition(this.connString, queryFields, strTables, strOrder, strWhere, pageInfo);
      if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
        return null;
      return dataSet.Tables[0];
    }

    /// <summary>
    /// Page of order send forms not yet finished on delivery, meaning DistributeStatus 0 to 2, with
    /// the day range applied to SendTime rather than UpdateTime and rows ordered by SendTime.
    /// Returns null when nothing is found.
    /// </summary>
    public DataTable PagingExpireOrders(DateTime beginTime, DateTime endTime, int stationID, PagingInfo pageInfo)
    {
      string queryFields = "SendCode,Formcode,SendTime,Addressee,Address,Phone,MobilePhone,CompanyName";
      string strTables = "View_SendFormForDistribute";
      string whereFormat = " where  datediff(d,SendTime,'{0}')<=0 and  datediff(d,SendTime,'{1}')>=0 and DistributeStatus>=0 and  DistributeStatus<3 and FormType=1 and Status=2";
      string strWhere = string.Format(whereFormat, beginTime.ToString("s"), endTime.ToString("s"));
      // A positive stationID matches that company and every company whose ParentID is that
      // company, so a parent station also sees its children's rows.
      if (stationID > 0)
        strWhere += string.Format(" and ( ExpressCompanyID={0} or  ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID={0} ) )", stationID);
      DataSet dataSet = SqlServer.PagingByCondition(this.connString, queryFields, strTables, "order by SendTime", strWhere, pageInfo);
      if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(dataSet))
        return null;
      return dataSet.Tables[0];
    }

    /// <summary>
    /// Passes condition to the procedure and returns the count it writes to output index 1; DBNull
    /// there makes Convert.ToInt32 throw.
    /// </summary>
    public int GetCountByFormCode(string condition)
    {
      this.CommandText = "ProcSendFormCountByFormCode";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = condition;
      SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
      return Convert.ToInt32(spParameterSet[1].Value);
    }

    /// <summary>
    /// Returns the send codes for one order as the procedure's result tables.
    /// </summary>
    public DataSet GetCodeByFormCode(long formCode)
    {
      this.CommandText = "ProcSendFormGetCodeByFormCode";
      SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.CommandText);
      spParameterSet[0].Value = formCode;
      return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.CommandText, spParameterSet);
    }
  }
}
