/*
 * Data access for third-party delivery orders. It covers order queries, edits, printing and
 * receiving, station transfers, logs, finance reconciliation, daily delivery reports, sub-station
 * and delivery-man maintenance, and stock checks. Every method first writes the inherited cmdText
 * and then either calls a stored procedure or runs a SQL batch through SqlHelper, so that field is
 * scratch state overwritten by each call. Procedure calls either fill by position a parameter set
 * that SqlHelperParameterCache discovers and caches, or build their own named SqlParameter arrays.
 * In both cases outputs are read from the same array after execution returns. Paged queries report
 * totals through @records and @pages outputs, and write operations return bool or int results that
 * the procedures set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using Selnotec.ERP.Model.DMS_WEB;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.DAL;
namespace Selnotec.ERP.DAL.DMS
{
    /// <summary>
    /// 第三方物流快递数据层接口
    /// </summary>   
    public class OrderThirdPartyData:DalBase
    {
        /// <summary>
        /// 第三方物流快递查询方法
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderThirdPartyQuery(int index,int expressCompanyID,string status, string orderForm, DateTime timeBegin, DateTime timeEnd,int replaceType)
        {
            // The parameters come from SqlHelperParameterCache, which discovers them from the
            // procedure's declaration and returns them in that order. Indexes 0 to 6 must
            // therefore follow the procedure's parameter order, not this method's argument names;
            // reordering either side binds values to the wrong parameters without any error.
            cmdText = "ProcDMSOrderThirdPartyQueryEx";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
                param[0].Value = index;
                param[1].Value = expressCompanyID;
                param[2].Value = status;
                param[3].Value = orderForm;
                param[4].Value = timeBegin;
                param[5].Value = timeEnd;
                param[6].Value = replaceType;                            
            // Runs against connString, whereas the paged overloads below read through
            // readOnlyConnString.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);
        }        
        /// <summary>
        /// 第三方物流快递查询方法
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderThirdPartyQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType,
            string province, string city, string houseCode, int PageSize, int pageNo, out int records, out int pages)
        {
            // replaceType only chooses which procedure runs and is never sent as a parameter. Each
            // of 0, 1 and 2 maps to one procedure; for example, 1 selects
            // ProcDMSQueryExchangeOrder.
            switch (replaceType)
            {
                case 0:
                    cmdText = "ProcDMSQueryNormalOrder";
                    break;
                case 1:
                    cmdText = "ProcDMSQueryExchangeOrder";
                    break;
                case 2:
                    cmdText = "ProcDMSQueryBackOrder";
                    break;
            }
            // @records is declared as NVarChar(3000) yet read back as a number: Convert.ToInt32
            // parses the returned text, so "125" becomes 125. @pages is a plain Int output.
            SqlParameter recordsParameter = new SqlParameter("@records", SqlDbType.NVarChar, 3000);
            recordsParameter.Direction = ParameterDirection.Output;
            SqlParameter pagesParameter = new SqlParameter("@pages", SqlDbType.Int);
            pagesParameter.Direction = ParameterDirection.Output;

            // These parameters are built by name, and SqlClient binds stored-procedure parameters
            // by name. The array order therefore matters only for the index-based assignments
            // below and for reading the two outputs at positions 11 and 12.
            SqlParameter[] param = new SqlParameter[]{new SqlParameter("@Index", SqlDbType.Int),            
            new SqlParameter("@ExpressCompanyID", SqlDbType.Int),
            new SqlParameter("@Status", SqlDbType.NVarChar, 20),
            new SqlParameter("@FormCodeStr", SqlDbType.NVarChar, 30),
            new SqlParameter("@TimeBegin", SqlDbType.DateTime),
            new SqlParameter("@TimeEnd", SqlDbType.DateTime),
            new SqlParameter("@Province", SqlDbType.NVarChar),
            new SqlParameter("@City", SqlDbType.NVarChar),
            new SqlParameter("@HouseCode", SqlDbType.NVarChar),
            new SqlParameter("@PageSize", SqlDbType.Int),
            new SqlParameter("@pageNo", SqlDbType.Int),recordsParameter,pagesParameter};
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = province;
            param[7].Value = city;
            param[8].Value = houseCode;
            param[9].Value = PageSize;
            param[10].Value = pageNo;

            // Output parameters hold their values only after the procedure has completed, so
            // records and pages must be read after this call.
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, param);

            records = Convert.ToInt32(param[11].Value);
            pages = Convert.ToInt32(param[12].Value);

            return ds;
        }

        /// <summary>
        /// 第三方物流快递查询方法
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderThirdPartyQuery(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd, int replaceType,
            string province, string city, string houseCode,  int type, int PageSize, int pageNo, out int records, out int pages)
        {
            //总站 - 0
            if (type == 0)
            {
                // type 0 picks the Ex procedures and any other type picks the SubStation variants.
                // Within each family replaceType 0, 1 or 2 selects the normal, exchange or
                // back-order procedure; for example, type 1 with replaceType 2 runs
                // ProcDMSQueryBackOrderSubStation.
                switch (replaceType)
                {
                    case 0:
                        cmdText = "ProcDMSQueryNormalOrderEx";
                        break;
                    case 1:
                        cmdText = "ProcDMSQueryExchangeOrderEx";
                        break;
                    case 2:
                        cmdText = "ProcDMSQueryBackOrderEx";
                        break;
                }
            }
            //分站 - 1
            else
            {
                switch (replaceType)
                {
                    case 0:
                        cmdText = "ProcDMSQueryNormalOrderSubStation";
                        break;
                    case 1:
                        cmdText = "ProcDMSQueryExchangeOrderSubStation";
                        break;
                    case 2:
                        cmdText = "ProcDMSQueryBackOrderSubStation";
                        break;
                }
            }
            // The outputs are built before the array so they can sit at its end, at indexes 11 and
            // 12, where they are read back after execution.
            SqlParameter recordsParameter = new SqlParameter("@records", SqlDbType.NVarChar, 3000);
            recordsParameter.Direction = ParameterDirection.Output;
            SqlParameter pagesParameter = new SqlParameter("@pages", SqlDbType.Int);
            pagesParameter.Direction = ParameterDirection.Output;

            // The parameter list and output handling match the previous overload exactly and only
            // the procedure choice differs, so both overloads must change together if the
            // procedures' parameters change.
            SqlParameter[] param = new SqlParameter[]{new SqlParameter("@Index", SqlDbType.Int),            
            new SqlParameter("@ExpressCompanyID", SqlDbType.Int),
            new SqlParameter("@Status", SqlDbType.NVarChar, 20),
            new SqlParameter("@FormCodeStr", SqlDbType.NVarChar, 30),
            new SqlParameter("@TimeBegin", SqlDbType.DateTime),
            new SqlParameter("@TimeEnd", SqlDbType.DateTime),
            new SqlParameter("@Province", SqlDbType.NVarChar),
            new SqlParameter("@City", SqlDbType.NVarChar),
            new SqlParameter("@HouseCode", SqlDbType.NVarChar),
            new SqlParameter("@PageSize", SqlDbType.Int),
            new SqlParameter("@pageNo", SqlDbType.Int),recordsParameter,pagesParameter};
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = province;
            param[7].Value = city;
            param[8].Value = houseCode;
            param[9].Value = PageSize;
            param[10].Value = pageNo;

            // Reads through readOnlyConnString, like the previous overload.
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, param);

            records = Convert.ToInt32(param[11].Value);
            pages = Convert.ToInt32(param[12].Value);

            return ds;
        }  

        /// <summary>
        /// 第三方物流快递查询方法
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderThirdPartyResultQuery(int index,int expressCompanyId,  string status, string orderForm, DateTime timeBegin, DateTime timeEnd, string timeType, string replaceType)
        {
            // Filled by position from the cached parameter set; timeType and replaceType are
            // passed through unchanged as strings at positions 6 and 7.
            cmdText = "ProcDMSOrderThirdPartyWebQueryEx";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyId;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = timeType;
            param[7].Value = replaceType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);
        }

        /// <summary>
        /// 第三方物流快递查询方法
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderThirdPartyResultQuery(int index, int expressCompanyId, string status, string orderForm, DateTime timeBegin, DateTime timeEnd,
            string timeType, string replaceType, string province, string city, string houseCode, string CachOnDeliveryType, int typeStation, int PageSize, int pageNo, out int records, out int pages)
        {
            // typeStation 0 picks the Ex procedures and any other value picks the SubStation ones.
            // replaceType is compared as a string here, so only "0", "1" and "2" select a
            // procedure.
            if (typeStation == 0)
            {
                switch (replaceType)
                {
                    case "0": //"正常订单"
                        cmdText = "ProcDMSOrderThirdPartyWebNormalOrderQueryEx";
                        break;
                    case "1": //"换货订单"
                        cmdText = "ProcDMSOrderThirdPartyWebExchangeOrderQueryEx";
                        break;
                    case "2": //"退货订单"
                        cmdText = "ProcDMSOrderThirdPartyWebBackOrderQueryEx";
                        break;
                }
            }
            else
            {
                switch (replaceType)
                {
                    case "0": //"正常订单"
                        cmdText = "ProcDMSOrderThirdPartyWebNormalOrderQuerySubStation";
                        break;
                    case "1": //"换货订单"
                        cmdText = "ProcDMSOrderThirdPartyWebExchangeOrderQuerySubStation";
                        break;
                    case "2": //"退货订单"
                        cmdText = "ProcDMSOrderThirdPartyWebBackOrderQuerySubStation";
                        break;
                }
            }
            
            
            SqlParameter recordsParameter = new SqlParameter("@records", SqlDbType.NVarChar, 3000);
            recordsParameter.Direction = ParameterDirection.Output;
            SqlParameter pagesParameter = new SqlParameter("@pages", SqlDbType.Int);
            pagesParameter.Direction = ParameterDirection.Output;

            // Compared with the OrderThirdPartyQuery overloads, this list adds @TimeType and
            // @CachOnDeliveryType and caps @FormCodeStr at 20 characters instead of 30.
            SqlParameter[] param = new SqlParameter[]{new SqlParameter("@Index", SqlDbType.Int),            
            new SqlParameter("@ExpressCompanyID", SqlDbType.Int),
            new SqlParameter("@Status", SqlDbType.NVarChar, 20),
            new SqlParameter("@FormCodeStr", SqlDbType.NVarChar, 20),
            new SqlParameter("@TimeBegin", SqlDbType.DateTime),
            new SqlParameter("@TimeEnd", SqlDbType.DateTime),
            new SqlParameter("@TimeType", SqlDbType.NVarChar, 20),
            new SqlParameter("@Province", SqlDbType.NVarChar),
            new SqlParameter("@City", SqlDbType.NVarChar),
            new SqlParameter("@HouseCode", SqlDbType.NVarChar),
            new SqlParameter("@CachOnDeliveryType", SqlDbType.NVarChar),
            new SqlParameter("@PageSize", SqlDbType.Int),
            new SqlParameter("@pageNo", SqlDbType.Int), recordsParameter, pagesParameter };
            param[0].Value = index;
            param[1].Value = expressCompanyId;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = timeType;
            param[7].Value = province;
            param[8].Value = city;
            param[9].Value = houseCode;
            param[10].Value = CachOnDeliveryType;
            param[11].Value = PageSize;
            param[12].Value = pageNo;
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, param);

            // Records and pages come from indexes 13 and 14, two places later than in the
            // OrderThirdPartyQuery overloads because of the two extra inputs.
            records = Convert.ToInt32(param[13].Value);
            pages = Convert.ToInt32(param[14].Value);

            return ds;
        }

        /// <summary>
        /// 编辑
        /// </summary>   
        /// <returns></returns>
        public bool OrderThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip,
            string rejectReason, string resortReson, out string formCodeNoReceive)
        {
            // The edit procedure reports two outputs. @FormCodeReturn, up to 3000 characters, is
            // handed back to the caller as formCodeNoReceive, and the integer @Rs becomes the
            // return value.
            cmdText = "ProcDMSOrderThirdPartyEditEx3";
            SqlParameter param1 = new SqlParameter("@FormCodeReturn", SqlDbType.NVarChar, 3000);
            param1.Direction = ParameterDirection.Output;
            SqlParameter param2 = new SqlParameter("@Rs", SqlDbType.Int);
            param2.Direction = ParameterDirection.Output;
            // formCodeList travels as a single NVarChar(3000) string, so a whole batch of codes
            // must fit that length. The reject and resort reason lists are limited to 200
            // characters each.
            SqlParameter[] parameters = { new SqlParameter("@Index", SqlDbType.Int),             
            new SqlParameter("@FormCodeList", SqlDbType.NVarChar, 3000),
            new SqlParameter("@ExpressCompanyID", SqlDbType.Int),
            new SqlParameter("@StatusNew", SqlDbType.NVarChar, 20),
            new SqlParameter("@StatusOldInput", SqlDbType.NVarChar, 20),
            new SqlParameter("@Oper", SqlDbType.NVarChar, 20),
            new SqlParameter("@Ip", SqlDbType.NVarChar, 30),
            new SqlParameter("@RejectReasonList", SqlDbType.NVarChar, 200),
            new SqlParameter("@ResortReasonList", SqlDbType.NVarChar, 200), param1, param2};

                parameters[0].Value = index;
                parameters[1].Value = formCodeList;
                parameters[2].Value = expressCompanyID;
                parameters[3].Value = statusNew;
                parameters[4].Value = statusOld;
                parameters[5].Value = oper;
                parameters[6].Value = ip;
                parameters[7].Value = rejectReason;
                parameters[8].Value = resortReson;
                
            // The row count from ExecuteNonQuery is ignored; success comes only from @Rs, where
            // Convert.ToBoolean maps any nonzero integer to true, so 1 gives true and 0 gives
            // false.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);
            // formCodeNoReceive is read from index 9, the @FormCodeReturn output.
            formCodeNoReceive = Convert.ToString(parameters[9].Value);
            return Convert.ToBoolean(parameters[10].Value);
        }

        /// <summary>
        /// 订单打印
        /// </summary>   
        /// <returns></returns>
        public bool OrderThirdPartyPrint(int index, string formCode, int expressCompanyID, string oper, string ip)
        {
            // Print, batch print and batch receive share one shape. Five inputs are filled by
            // position from the cached set, then the procedure's sixth parameter, an output, is
            // read back as the result.
            cmdText = "ProcDMSOrderThirdPartyPrint";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = formCode;
            param[2].Value = expressCompanyID;
            param[3].Value = oper;
            param[4].Value = ip;            

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            // Convert.ToBoolean turns the output into the result; any nonzero value means true.
            return Convert.ToBoolean(param[5].Value);
        }

        /// <summary>
        /// 订单批量打印
        /// </summary>   
        /// <returns></returns> 
        public bool OrderThirdPartyBatchPrint(int index, string formCode, int expressCompanyID, string oper, string ip)
        {
            // Same layout as OrderThirdPartyPrint, with formCode passed unchanged to the batch
            // procedure.
            cmdText = "ProcDMSOrderThirdPartyBatchPrint";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = formCode;
            param[2].Value = expressCompanyID;
            param[3].Value = oper;
            param[4].Value = ip;            

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            return Convert.ToBoolean(param[5].Value);
        }

        /// <summary>
        /// 订单接收
        /// </summary>   
        /// <returns></returns>
        public bool OrderThirdPartyBatchReceive(int index, string formCode, int expressCompanyID, string oper, string ip)
        {
            // Receiving uses the same five-input, one-output layout; the flag at index 5 is the
            // only success signal returned.
            cmdText = "ProcDMSOrderThirdPartyBatchReceive";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = formCode;
            param[2].Value = expressCompanyID;
            param[3].Value = oper;
            param[4].Value = ip;            

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            return Convert.ToBoolean(param[5].Value);
        }
        /// <summary>
        /// 配送订单拒收
        /// </summary>
        /// <param name="orderId"></param>
        public void OrderThirdPartyReject(string orderId)
        {
            // Only the order id is sent and nothing is read back, so the caller learns neither the
            // outcome nor how many rows the procedure changed.
            cmdText = "ProcAcceptRejection";
            SqlParameter param = new SqlParameter("@OrderId", orderId);
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, new SqlParameter[] { param });
        }


        /// <summary>
        /// 第三方物流快递 - 站点接收和回传分页查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderAcceptThirdPartyPageQuery(int index, int expressCompanyID, string status, string orderForm, int orderStatus,
            int pageSize, int pageNo, out int records, out int pages)
        {
            // The square brackets quote the procedure name for SQL Server; it resolves to the same
            // procedure as the bare name.
            cmdText = "[ProcDMSOrderAcceptThirdPartyPageQuery]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = orderStatus;
            param[5].Value = pageSize;
            param[6].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            // The outputs at indexes 7 and 8 are converted to text and parsed with int.Parse, so
            // 42 becomes "42" and then 42. An output the procedure leaves unset would make
            // int.Parse throw.
            records = int.Parse(param[7].Value.ToString());
            pages = int.Parse(param[8].Value.ToString());

            return ds;
        }

        /// <summary>
        /// 第三方物流快递 - 配送员列表
        /// </summary>   
        /// <returns>订单表</returns>             
        public DataSet OrderAcceptThirdPartyPageQueryByEnterStation(int index, int expressCompanyID, string status, string orderForm, int orderStatus,
            int pageSize, int pageNo, out int records, out int pages)
        {
            // Same seven inputs and two outputs as OrderAcceptThirdPartyPageQuery, sent to the
            // EnterStation procedure.
            cmdText = "ProcDMSOrderAcceptThirdPartyPageQueryByEnterStationEx";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = orderStatus;
            param[5].Value = pageSize;
            param[6].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            records = int.Parse(param[7].Value.ToString());
            pages = int.Parse(param[8].Value.ToString());

            return ds;
        }


        /// <summary>
        /// 批量入库查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderAcceptThirdPartyAllQueryEntered(int expressCompanyID, string status, string orderForm,int orderStatus)
        {
            // Not paged: returns every matching row in one DataSet and takes no index argument, so
            // parameter positions start at the company ID.
            cmdText = "[ProcDMSOrderAcceptThirdPartyALLQueryEntered]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = expressCompanyID;
            param[1].Value = status;
            param[2].Value = orderForm;
            param[3].Value = orderStatus;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);
            return ds;
        }

        /// <summary>
        /// 批量分配查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderAcceptThirdPartyPageQueryAllocateByCondition(int expressCompanyID, string status, string orderForm, int orderStatus,DateTime startTime,DateTime endTime,string deliverManId)
        {
            // Seven inputs in the procedure's declared order, ending with the delivery-man ID as a
            // string; no outputs are read.
            cmdText = "[ProcDMSOrderAcceptThirdPartyPageQueryAllocateByCondition]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = expressCompanyID;
            param[1].Value = status;
            param[2].Value = orderForm;
            param[3].Value = orderStatus;
            param[4].Value = startTime;
            param[5].Value = endTime;
            param[6].Value = deliverManId;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);
            return ds;
        }

        /// <summary>
        /// 交接到配送员查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet DMSOrderPagingOutStaion(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd,
            bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // useTime goes in as a bool at position 6 alongside the time range. pageSize and
            // pageNo precede the records and pages outputs, which sit at 11 and 12.
            cmdText = "[ProcDMSOrderPagingOutStaion]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = useTime;
            param[7].Value = orderStatus;
            param[8].Value = deliverMan;
            param[9].Value = pageSize;
            param[10].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            records = int.Parse(param[11].Value.ToString());
            pages = int.Parse(param[12].Value.ToString());

            return ds;
        }

        /// <summary>
        /// 交接到配送员查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet DMSOrderPagingOutStaionByDeliveredTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd,
            bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Same eleven inputs and two outputs as DMSOrderPagingOutStaion, sent to the
            // ByDeliveredTime procedure.
            cmdText = "[ProcDMSOrderPagingOutStaionByDeliveredTime]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = useTime;
            param[7].Value = orderStatus;
            param[8].Value = deliverMan;
            param[9].Value = pageSize;
            param[10].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            records = int.Parse(param[11].Value.ToString());
            pages = int.Parse(param[12].Value.ToString());

            return ds;
        }

        /// <summary>
        /// 交接到配送员查询
        /// </summary>   
        /// <returns></returns>
        public DataSet DMSOrderAllOutStaionByDeliveredTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd,
            bool useTime, int orderStatus, string deliverMan)
        {
            // Unpaged counterpart of DMSOrderPagingOutStaionByDeliveredTime: the same nine filter
            // inputs, with no page arguments and no outputs read.
            cmdText = "[ProcDMSOrderAllOutStaionByDeliveredTime]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = useTime;
            param[7].Value = orderStatus;
            param[8].Value = deliverMan;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            return ds;
        }

        /// <summary>
        /// 交接到配送员查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet DMSOrderPagingOutStaionByReturnTime(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd,
            bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Same parameter layout as the other OutStaion paged queries; this procedure's name
            // has no DMS prefix.
            cmdText = "ProcOrderPagingOutStaionByReturnTime";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = useTime;
            param[7].Value = orderStatus;
            param[8].Value = deliverMan;
            param[9].Value = pageSize;
            param[10].Value = pageNo;

            // Unlike its neighbours, this query executes against readOnlyConnString, while
            // parameter discovery still uses connString.
            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, param);

            records = int.Parse(param[11].Value.ToString());
            pages = int.Parse(param[12].Value.ToString());

            return ds;
        }

        /// <summary>
        /// 交接到配送员查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet DMSOrderPagingOutStaionByReturnTimeResort(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd,
            bool useTime, int orderStatus, string deliverMan, int pageSize, int pageNo, out int records, out int pages)
        {
            // Same layout again, running the Resort procedure on connString.
            cmdText = "ProcDMSOrderPagingOutStaionByReturnTimeResort";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = useTime;
            param[7].Value = orderStatus;
            param[8].Value = deliverMan;
            param[9].Value = pageSize;
            param[10].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            records = int.Parse(param[11].Value.ToString());
            pages = int.Parse(param[12].Value.ToString());

            return ds;
        }


        /// <summary>
        /// 交接到配送员查询
        /// </summary>   
        /// <returns></returns>
        public DataSet DMSOrderAllOutStaion(int index, int expressCompanyID, string status, string orderForm, DateTime timeBegin, DateTime timeEnd,
           bool useTime, int orderStatus, string deliverMan)
        {
            // Unpaged counterpart of DMSOrderPagingOutStaion, with the same nine filter inputs.
            cmdText = "[ProcDMSOrderAllOutStaion]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = expressCompanyID;
            param[2].Value = status;
            param[3].Value = orderForm;
            param[4].Value = timeBegin;
            param[5].Value = timeEnd;
            param[6].Value = useTime;
            param[7].Value = orderStatus;
            param[8].Value = deliverMan;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            return ds;
        }

        /// <summary>
        /// 配送日报明细
        /// </summary>   
        /// <returns></returns>
        public DataSet DMSPostedDailyDetail(int station, DateTime date)
        {
            // Positions 0 and 1 receive the date and then the station, the reverse of the
            // signature's argument order, because the cached set follows the procedure's own
            // declaration.
            cmdText = "[ProcOrderThirdPartyRecodeDailyByStationIDJob2]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = date;
            param[1].Value = station;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            return ds;
        }

        /// <summary>
        /// 配送日报汇总
        /// </summary>   
        /// <returns></returns>
        public DataSet DMSPostedDailySum(int station, DateTime date)
        {
            // Same date-then-station order as DMSPostedDailyDetail.
            cmdText = "[ProcOrderThirdPartySumDailyByStationID]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = date;
            param[1].Value = station;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            return ds;
        }

        #region 配送网站

        /// <summary>
        /// 第三方物流快递编辑
        /// </summary>   
        /// <returns></returns>
        public bool ReturnThirdPartyEdit(int index, string formCodeList, int expressCompanyID, string statusNew, string statusOld, string oper, string ip, string deliverMan, string rejectReason, string resortReson, string rejectReasonDesc, string resortReasonDesc, string acceptType, out string formCodeNoReceive)
        {
            // Thirteen inputs are filled by position, then two outputs are read. Index 13 holds
            // the form codes handed back as formCodeNoReceive, and index 14 holds the success
            // flag, converted as in OrderThirdPartyEdit.
            cmdText = "[ProcDMSReturnThirdPartyEditEx]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = formCodeList;
            param[2].Value = expressCompanyID;
            param[3].Value = statusNew;
            param[4].Value = statusOld;
            param[5].Value = oper;
            param[6].Value = ip;
            param[7].Value = deliverMan;
            param[8].Value = rejectReason;
            param[9].Value = resortReson;
            param[10].Value = rejectReasonDesc;
            param[11].Value = resortReasonDesc;
            param[12].Value = acceptType;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            formCodeNoReceive = Convert.ToString(param[13].Value);
            return Convert.ToBoolean(param[14].Value);
        }

        #endregion

        #region 上门换

        /// <summary>
        /// 判断订单是否已经存在上门退货的信息
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool isReturn(long formCode)
        {
            // Looks for a row of this order with ReplaceType 2. ExecuteScalar returns null when
            // the query yields no row, which gives false; otherwise the same query runs a second
            // time and its first column is compared with "1".
            cmdText = string.Format(@"SELECT 1 FROM OrderThirdParty otp
WHERE otp.FormCode={0} AND otp.ReplaceType=2", formCode);
            if (SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText) == null)
                return false;
            else
                return SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText).ToString() == "1";
        }

        /// <summary>
        /// 根据订单状态获取第三方配送中的相应状态
        /// </summary>
        /// <param name="orderStatus"></param>
        /// <returns></returns>
        public string GetDMSStatusByOrderStatus(int orderStatus)
        {
            // An enabled row for the status code must exist: with none, ExecuteScalar yields null
            // and the ToString call throws a NullReferenceException.
            cmdText = string.Format(@"select codeDesc from statusCodeInfo where codeType='订单对应第三方状态' and codeNo={0} and Enabled=1",orderStatus);
            return SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText).ToString();
        }

        /// <summary>
        /// 获取第三方订单的配送状态
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public string GetDMSStatus(long formCode)
        {
            // Convert.ToString accepts a null scalar, so a form code with no row does not throw
            // here, unlike GetDMSStatusByOrderStatus.
            cmdText = string.Format(@"select status from orderThirdParty where formCode={0}",formCode);
            return Convert.ToString(SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText));
        }

        /// <summary>
        /// Returns orders with ReplaceType 2 joined to their AcceptForm rows with AcceptType 2 and
        /// ReturnType 1. The condition is appended after the fixed filter, so any text supplied
        /// must start with AND, for example "AND otp.ExpressCompanyID=5".
        /// </summary>
        public DataTable GetDMSReturnOrderByCondition(string condition)
        {
            // FormCode is cast to varchar to match AcceptForm.AcceptCode; in SQL Server a CAST to
            // varchar without a length yields varchar(30). The LEFT JOIN to StatusCodeInfo keeps
            // orders whose ReplaceType has no description row and leaves ReplaceTypeName null for
            // them.
            cmdText = string.Format(@"SELECT otp.FormCode,
sci.CodeDesc AS ReplaceTypeName,
af.ReturnCash,
otp.ReceiveTime,
otp.ArrangeTime,
af.CallBefore,
af.ReceiveTime,
af.Remarks AS Remark
 FROM OrderThirdParty otp
JOIN AcceptForm af
ON cast(otp.FormCode AS varchar)=af.AcceptCode
and af.AcceptType=2 and af.ReturnType=1
LEFT JOIN StatusCodeInfo sci
ON sci.CodeNo=otp.ReplaceType
AND sci.CodeType='配送订单退换货类型'
where otp.ReplaceType=2 {0}", condition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        /// <summary>
        /// Same join as GetDMSReturnOrderByCondition for one form code, adding status, amounts,
        /// address and company name. The inner join to expressCompany drops rows whose company ID
        /// has no match.
        /// </summary>
        public DataTable GetAcceptFormByFormCode(string formCode)
        {
            string sql = @"SELECT otp.FormCode,af.Status,
sci.CodeDesc AS ReplaceTypeName,
af.ReturnCash,
otp.ReceiveTime,
otp.ArrangeTime,
af.CallBefore,
af.ReceiveTime,
af.Remarks AS Remark,
af.ReturnSum,af.Addressee,af.Address,af.UserID,
af.expressCompanyId,ec.CompanyName
 FROM OrderThirdParty otp
JOIN AcceptForm af (nolock)
ON cast(otp.FormCode AS varchar)=af.AcceptCode
and af.AcceptType=2 and af.ReturnType=1
join expressCompany ec (nolock) on ec.expressCompanyId=af.ExpressCompanyID
LEFT JOIN StatusCodeInfo sci (nolock)
ON sci.CodeNo=otp.ReplaceType
AND sci.CodeType='配送订单退换货类型'
where otp.ReplaceType=2 and otp.FormCode = @FormCode";
            // A null formCode is replaced with string.Empty before the parameter is built.
            SqlParameter formCodeParam = new SqlParameter("@FormCode", formCode ?? string.Empty);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, formCodeParam).Tables[0];
        }

        /// <summary>
        /// INSERT … SELECT copies the current Status of the OrderThirdParty row into a new log
        /// entry of LogType 0 stamped with server time. If no row has that form code, nothing is
        /// inserted and the method returns false.
        /// </summary>
        public bool LogReturnPrint(string oper, string ip, long formCode)
        {
            cmdText = string.Format(@"insert into orderThirdPartylog(FormCode,Operater,IP,LogTxt,LogTime,Status,LogType)
(select formcode,Operater=@Oper,ip=@Ip,logTxt='上门换货订单补打印',logtime=getdate(),status,0 from orderThirdParty where formCode={0})", formCode);
            return SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText,
                new SqlParameter("@Oper", oper ?? string.Empty), new SqlParameter("@Ip", ip ?? string.Empty)) > 0;
        }

        public bool submitFetchResultInHouse(string oper, string ip, long formCode, int status, string log)
        {
            cmdText = string.Format(@"UPDATE OrderThirdParty SET Status = {3},UpdateMan = @Oper,UpdateTime = getdate()	WHERE FormCode={1}
insert into orderThirdPartylog(FormCode,Operater,IP,LogTxt,LogTime,Status,LogType) values({1},@Oper,@Ip,@Log,getdate(),{3},0)", oper, formCode, ip, status, log);
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText,
                new SqlParameter("@Oper", oper ?? string.Empty), new SqlParameter("@Ip", ip ?? string.Empty),
                new SqlParameter("@Log", log ?? string.Empty)) > 0;
        }

        /// <summary>
        /// Returns null when no OrderThirdParty row has the form code; otherwise returns the first
        /// row's Status as text.
        /// </summary>
        public string GetOrderThirdPartyStatus(string formCode)
        {
            string sql = "SELECT  Status FROM  OrderThirdParty  where FormCode=@FormCode ";
            SqlParameter formCodeParam = new SqlParameter("@FormCode", formCode);
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, formCodeParam);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["Status"].ToString();
            }
            else
                return null;
        }

        /// <summary>
        /// AcceptForm is inner-joined to OrderThirdParty on the shared code, so both tables must
        /// hold the code for a row to appear. The AcceptForm status is returned as IsPrint and the
        /// OrderThirdParty status as IsReceive.
        /// </summary>
        public DataTable GetOrderThirdPartyIsPrint(string formCode)
        {
            string sql = "SELECT  af.Status as IsPrint,otp.status as IsReceive FROM  AcceptForm af inner join OrderThirdParty otp on af.acceptcode=otp.formcode where AcceptCode=@FormCode ";
            SqlParameter formCodeParam = new SqlParameter("@FormCode", formCode);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, formCodeParam).Tables[0];
        }

        /// <summary>
        /// Returns every column of every AcceptForm row with this accept code; the table has no
        /// rows when none matches.
        /// </summary>
        public DataTable GetAcceptForm(string acceptCode)
        {
            cmdText = "SELECT * FROM dbo.AcceptForm where AcceptCode=@AcceptCode";
            SqlParameter paramAcceptCode = new SqlParameter("@AcceptCode", acceptCode);
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, paramAcceptCode);
            return ds.Tables[0];
        }

        /// <summary>
        /// Same pattern over OrderThirdParty, keyed by form code.
        /// </summary>
        public DataTable GetOrderThirdParty(string formCode)
        {
            cmdText = "SELECT * FROM OrderThirdParty where formCode=@formCode";
            SqlParameter paramFormCode = new SqlParameter("@formCode", formCode);
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, paramFormCode);
            return ds.Tables[0];
        }



        #endregion


        #region 分站转单

        /// <summary>
        /// Six inputs are filled by position for the transfer procedure, then the output at index 6
        /// becomes the result through Convert.ToBoolean.
        /// </summary>
        public bool TransferStation(long formCode, string opStatus, int transferToStation, string transferReason, string oper, string ip)
        {
            cmdText = "[ProcOrderThirdPartyTransferStationEx]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = formCode;
            param[1].Value = opStatus;
            param[2].Value = transferToStation;
            param[3].Value = transferReason;
            param[4].Value = oper;
            param[5].Value = ip;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            return Convert.ToBoolean(param[6].Value);
        }

        public DataTable GetTransferByStationAndStatus(string transferStationStatus, int transferToStation)
        {
            string sql = string.Format(@"select orderform.FormCode,OrderThirdParty.Status as ThirdPartyStatus, OrderThirdParty.TransferToStation, OrderThirdParty.TransferReason,
OrderThirdParty.TransferApplyTime,ec.CompanyName,orderform.Address,orderform.ExpressCompanyID
from OrderThirdParty 
inner join orderform (nolock) on OrderThirdParty.FormCode = orderform.FormCode
join expressCompany ec (nolock) on ec.expressCompanyId=orderform.ExpressCompanyID
where OrderThirdParty.Status = @Status and OrderThirdParty.TransferToStation = {1}
union
select AcceptForm.AcceptCode,OrderThirdParty.Status as ThirdPartyStatus, OrderThirdParty.TransferToStation, OrderThirdParty.TransferReason,
OrderThirdParty.TransferApplyTime,ec.CompanyName,AcceptForm.Address,AcceptForm.ExpressCompanyID
from AcceptForm left join OrderThirdParty on AcceptForm.AcceptCode = OrderThirdParty.FormCode
join expressCompany ec (nolock) on ec.expressCompanyId=AcceptForm.ExpressCompanyID
where OrderThirdParty.Status = @Status and OrderThirdParty.TransferToStation = {1}", transferStationStatus, transferToStation);
            SqlParameter statusParam = new SqlParameter("@Status", transferStationStatus ?? string.Empty);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, statusParam).Tables[0];
        }

        public DataTable GetTransferApproveOutByStation(string bTime, string eTime, int transferToStation)
        {
            string sql = string.Format(@"select OrderThirdParty.FormCode, StatusCodeInfo.CodeDesc as FormType, OrderThirdParty.ArrangeTime,
OrderThirdParty.CreateTime, case when OrderForm.EnterStationTime is not null
Then '是' Else '否' end as IsEnterStation, OrderForm.EnterStationTime, OrderThirdParty.TransferApplyTime,
case when OrderThirdParty.Status = 8 then '' else ExpressCompany.CompanyName end as CompanyName, 
OrderThirdParty.Status as ThirdPartyStatus, OrderThirdParty.TransferToStation
from OrderThirdParty inner join OrderForm on OrderThirdParty.FormCode = OrderForm.FormCode
inner join dbo.ExpressCompany on OrderThirdParty.TransferToStation = ExpressCompany.ExpressCompanyID
inner join StatusCodeInfo on OrderThirdParty.ReplaceType = StatusCodeInfo.CodeNo
where (OrderThirdParty.Status = 8 or OrderThirdParty.Status = 9) and OrderThirdParty.BeforeTransferStation = {0} 
and OrderThirdParty.TransferApplyTime > @BTime and OrderThirdParty.TransferApplyTime < @ETime
and CodeType = '配送订单退换货类型'", transferToStation, bTime, eTime);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,
                new SqlParameter("@BTime", bTime ?? string.Empty), new SqlParameter("@ETime", eTime ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// Returns the transfer columns of OrderThirdParty followed by every column of
        /// View_OrderForm for one form code.
        /// </summary>
        public DataTable GetTransferOrderThirdPartyByFormCode(long formCode)
        {
            string sql = @"select OrderThirdParty.Status as ThirdPartyStatus, OrderThirdParty.TransferToStation, 
OrderThirdParty.TransferApplyTime, View_OrderForm.* 
from OrderThirdParty inner join View_OrderForm on OrderThirdParty.FormCode = View_OrderForm.FormCode
where OrderThirdParty.FormCode = @formCode";
            SqlParameter paramFormCode = new SqlParameter("@formCode", formCode);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, paramFormCode).Tables[0];
        }

        /// <summary>
        /// Runs on CurrentConnection, like submitFetchResultInHouse, and returns true when at least
        /// one row's status was updated.
        /// </summary>
        public bool UpdateTransferStatus(string formCode, string status)
        {
            cmdText = @"update OrderThirdParty set Status = @Status where FormCode = @FormCode;";
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText,
                new SqlParameter("@Status", status ?? string.Empty), new SqlParameter("@FormCode", formCode ?? string.Empty)) > 0;
        }
        #endregion

        #region 配送完结
        /// <summary>
        /// 判断订单号是否存在
        /// </summary>   
        /// <returns></returns>
        public bool OrderThirdPartyFormCodeExist(long formCode, int expressCompanyId, int type)
        {
            // type 0 matches on ExpressCompanyID. Any other type matches on SubExpressCompanyID
            // and also requires IsAssign=1, so an order not assigned there reads as absent.
            if (type == 0)
            {
                cmdText = "SELECT * FROM OrderThirdParty where FormCode=@FormCode and ExpressCompanyID=@ExpressCompanyID";
            }
            else
            {
                cmdText = "SELECT * FROM OrderThirdParty where FormCode=@FormCode and SubExpressCompanyID=@ExpressCompanyID and IsAssign=1";
            }
            SqlParameter[] paraleters = { new SqlParameter("@FormCode", SqlDbType.BigInt),
                                        new SqlParameter("@ExpressCompanyID", SqlDbType.Int) };
            paraleters[0].Value = formCode;
            paraleters[1].Value = expressCompanyId;

            // Whole rows are loaded only to be counted; any row at all gives true.
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, paraleters);

            if (ds.Tables[0].Rows.Count > 0)
            {
                return true;
            }
            else
                return false;
        }


        /// <summary>
        /// 批量添加信息
        /// </summary>
        /// <param name="lstOrderThirdPartyLog"></param>
        /// <returns></returns>
        public bool OrderThirdPartyLogBatchImport(IList<OrderThirdPartyLog> lstOrderThirdPartyLog)
        {
            // All inserts share one connection and one transaction, so either every log row is
            // written and committed or none is. The method returns true only after a full commit,
            // and an empty list commits nothing and still returns true.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    cmdText = "ProcOrderThirdPartyLogInsert";
                    // Parameter discovery uses connString outside the transaction. The same array
                    // is then refilled for each item, so all seven values of a row are set before
                    // its ExecuteNonQuery runs inside the transaction.
                    SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
                    foreach (var m in lstOrderThirdPartyLog)
                    {
                        parameters[0].Value = m.FormCode;
                        parameters[1].Value = m.Operater;
                        parameters[2].Value = m.IP;
                        parameters[3].Value = m.LogTxt;
                        parameters[4].Value = m.LogTime;
                        parameters[5].Value = m.Status;
                        parameters[6].Value = m.LogType;


                        SqlHelper.ExecuteNonQuery(trans, CommandType.StoredProcedure, cmdText, parameters);
                    }
                    trans.Commit();
                    return true;
                }
                catch
                {
                    // Rollback undoes every insert made so far in this call, and the bare throw
                    // passes the original exception and stack trace on to the caller.
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 查找日志信息
        /// </summary>   
        /// <returns>信息表</returns>
        public DataSet OrderThirdPartyLogSearch(long formCode, int expressCompanyId, int type)
        {

            // A nonzero formCode narrows the search to that order and picks the company column by
            // type, as in OrderThirdPartyFormCodeExist. formCode 0 instead returns all LogType 2
            // entries for the company, filtered on ExpressCompanyID whatever the type. Results
            // come newest first.
            if (formCode != 0)
            {
                //总站
                if (type == 0)
                {
                    cmdText = @"select a.* from  OrderThirdPartyLog a JOIN dbo.OrderThirdParty b ON a.FormCode=b.FormCode
							WHERE  a.FormCode=@FormCode and b.ExpressCompanyID=@ExpressCompanyID and a.LogType='2' order by a.LogTime desc";
                }
                //分站
                else
                {
                    cmdText = @"select a.* from  OrderThirdPartyLog a JOIN dbo.OrderThirdParty b ON a.FormCode=b.FormCode
							WHERE  a.FormCode=@FormCode and b.SubExpressCompanyID=@ExpressCompanyID and a.LogType='2' and IsAssign=1 order by a.LogTime desc";
                }
                SqlParameter[] parameters = { new SqlParameter("@FormCode", SqlDbType.BigInt),
                                        new SqlParameter("@ExpressCompanyID", SqlDbType.Int) };
                parameters[0].Value = formCode;
                parameters[1].Value = expressCompanyId;

                return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, parameters);
            }
            else
            {
                cmdText = @"select a.* from  OrderThirdPartyLog a JOIN dbo.OrderThirdParty b ON a.FormCode=b.FormCode
							WHERE  b.ExpressCompanyID=@ExpressCompanyID and a.LogType='2' order by a.LogTime desc";
                SqlParameter[] parameters = { new SqlParameter("@ExpressCompanyID", SqlDbType.Int) };
                parameters[0].Value = expressCompanyId;
                return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, parameters);
            }
        }
        #endregion

        #region 配送管理

        /// <summary>
        /// 获取订单状态描述
        /// </summary>   
        /// <returns>状态描述</returns>
        public string GetOrderThirdPartyStatusName(long formCode)
        {
            // The status code is joined to its description under a fixed code type, and the inner
            // join drops an order whose status has no description row.
            cmdText = @"SELECT otd.Status,sc.CodeDesc AS StatusName FROM dbo.OrderThirdParty otd
							JOIN dbo.StatusCodeInfo sc ON otd.Status=sc.CodeNo AND sc.CodeType='配送管理系统订单状态'
							WHERE FormCode=@FormCode";

            SqlParameter[] parameters = { new SqlParameter("@FormCode", SqlDbType.BigInt)
                                    };
            parameters[0].Value = formCode;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, parameters);
            // With no matching row, or with a NULL description, the method returns the same empty
            // text.
            if (ds.Tables[0].Rows.Count > 0)
            {
                if (Convert.IsDBNull(ds.Tables[0].Rows[0]["StatusName"]))
                {
                    return "";
                }
                else
                    return ds.Tables[0].Rows[0]["StatusName"].ToString();
            }
            else
                return "";
        }
        #endregion


        /// <summary>
        /// 批量 快递公司数据导出
        /// </summary>
        /// <param name="expressCompanyId"></param>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataTable DmsOrderBatchQuery(int expressCompanyId, string condition, int type)
        {
            // Parameter discovery uses connString while the query runs on readOnlyConnString. The
            // condition string reaches the procedure as a parameter value and is not spliced into
            // SQL here; only the first result table is returned.
            cmdText = "ProcDMSOrderBatchSendMailQuery";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            parameters[0].Value = expressCompanyId;
            parameters[1].Value = condition;
            parameters[2].Value = type;

            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, parameters).Tables[0];
        }


        /// <summary>
        /// 查询配送订单费用 配送订单财务入账信息
        /// </summary>   
        /// <returns></returns>
        public DataTable OrderThridPartyFinanceInMoneyReport(string sql)
        {
            // The caller's sql is appended verbatim after the last join, so it must supply the
            // WHERE clause and any ordering. Num numbers rows by EnterTime. FinanceStatus 1 yields
            // the received label and the cancel action; any other value, including the NULL
            // written by EnsureFinance with ensure false, yields the not-received label and the
            // confirm action.
            string cmdText = @"select ROW_NUMBER() OVER (ORDER BY StationDailyOrderPrice.EnterTime) AS Num, 
OrderthirdParty.CreateTime as OutStoreTime,StationDailyOrderPrice.EnterTime,
StationDailyOrderPrice.PostTime,OrderthirdParty.FormCode,sc2.codedesc as ReplaceTypeName,
sci.codedesc as StatusName,
StationDailyOrderPrice.PriceDiff,StationDailyOrderPrice.PriceReturnCash,
orderForm.Weight,OrderthirdParty.AcceptType, e.EmployeeName as DeliverManName,
case when StationDailyOrderPrice.FinanceStatus=1 then '已收' else '未收' end as FinanceStatusName,
StationDailyOrderPrice.MoneyInTime,
case when OrderthirdParty.Status=6 or OrderthirdParty.Status=7 then '是' else '否' end as IsInStore,
e.PosNum, ex.CompanyName as StationName,
case when StationDailyOrderPrice.FinanceStatus=1 then '取消' else '确认' end as Ensure
 from StationDailyOrderPrice
inner join OrderthirdParty (nolock) on StationDailyOrderPrice.FormCode = OrderthirdParty.FormCode
left join orderForm (nolock) on StationDailyOrderPrice.FormCode = orderForm.FormCode
left join employee as e (nolock) on e.EmployeeNo=OrderthirdParty.DeliverManID
	 join StatusCodeInfo (nolock) as sc2 on sc2.CodeType = '配送订单退换货类型'
		and OrderthirdParty.replaceType = sc2.codeno
inner join StatusCodeInfo (nolock) sci on sci.CodeType = '配送管理系统订单状态'
	and OrderThirdParty.status = sci.codeno 
left join ExpressCompany as ex (nolock) on OrderthirdParty.ExpressCompanyID = ex.ExpressCompanyID " + sql;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        /// <summary>
        /// 所有主仓列表
        /// </summary>   
        /// <returns></returns>
        public DataSet GetWareHouseList()
        {
            // Returns warehouse ids and names for status-code rows of one code type whose codeno
            // equals a warehouseid.
            string sql = @"select sci.codeno,w.warehousename from statuscodeinfo sci
                           join warehouse w on sci.codeno=w.warehouseid where codetype='主分仓' ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);

        }

        /// <summary>
        /// 快递单汇总对账单
        /// </summary>   
        /// <returns></returns>
        public DataTable OrderThridPartyFinanceInMoneySumReport(string sql)
        {
            // The caller's sql is appended verbatim as the WHERE tail, and Num follows DailyTime.
            // When FinanceStatus is 1 the Ensure column is blank, so a summary already settled by
            // EnsureFinanceSum no longer offers the confirm action.
            string cmdText = @"select ROW_NUMBER() OVER (ORDER BY StationDailySum.DailyTime) AS Num, StationDailySum.*, 
ex.CompanyName as StationName,
case when StationDailySum.FinanceStatus=1 then '已收' else '未收' end as FinanceStatusName,
case when StationDailySum.FinanceStatus=1 then '' else '确认' end as Ensure from StationDailySum
left join ExpressCompany as ex (nolock) on ex.ExpressCompanyID = StationDailySum.StationID " + sql;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        /// <summary>
        /// 快递单汇总对账单明细
        /// </summary>   
        /// <returns></returns>
        public DataTable OrderThridPartyFinanceInMoneySumReportDetail(DateTime dailyTime, string stationID, string acceptType)
        {
            // dailyTime is written in the sortable "s" form yyyy-MM-ddTHH:mm:ss and compared for
            // equality with CreateTime, so only rows stamped with that exact second match. Only
            // Status 3 rows appear, numbered by CreateTime.
            string sql = string.Format(@"select ROW_NUMBER() OVER (ORDER BY StationDailyOrder.CreateTime) AS Num, StationDailyOrder.* 
from StationDailyOrder where CreateTime='{0}' and StationID=@StationID and AcceptType=@AcceptType and Status=3", dailyTime.ToString("s"));
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,
                new SqlParameter("@StationID", stationID ?? string.Empty), new SqlParameter("@AcceptType", acceptType ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// 配送单费用报表
        /// </summary>   
        /// <returns></returns>
        public DataTable OrderThridPartyExpressPriceReport(string sql)
        {
            // The caller's fragment is placed twice, after the last join of each UNION ALL half,
            // so it must be valid for both the OrderForm half and the AcceptForm half. It may
            // start with AND, extending the Area join, or with WHERE. Both halves keep only cities
            // with HasSelriNo = 1 and shown areas whose father is that city, and UNION ALL keeps
            // duplicate rows.
            string cmdText = string.Format(@"select OrderForm.area,OrderThirdParty.ReplaceType,Area.ExpressPrice,OrderThirdParty.FormCode,City.cityid,
OrderThirdParty.ExpressCompanyID,OrderForm.city,OrderThirdParty.Status,Area.father from OrderThirdParty
inner join OrderForm (nolock) on OrderThirdParty.FormCode = OrderForm.FormCode
inner join City (nolock) on OrderForm.City = City.CityName and HasSelriNo = 1
inner join Area (nolock) on OrderForm.Area = Area.area and Area.isShow = 1 and cityid=area.father
{0}
union all
select AcceptForm.Area,OrderThirdParty.ReplaceType,Area.ExpressPrice,OrderThirdParty.FormCode,City.cityid,OrderThirdParty.ExpressCompanyID,
AcceptForm.city,OrderThirdParty.Status,Area.father from OrderThirdParty
inner join AcceptForm (nolock) on OrderThirdParty.FormCode = AcceptForm.AcceptCode
inner join City (nolock) on AcceptForm.City = City.CityName and HasSelriNo = 1
inner join Area (nolock) on AcceptForm.Area = Area.area and Area.isShow = 1 and cityid=area.father
{0}
", sql);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        /// <summary>
        /// 配送单费用报表基础数据
        /// </summary>   
        /// <returns></returns>
        public DataTable OrderThridPartyExpressPriceReportDetail(string cityID, string sql)
        {
            // Slot 0 is never used: the city ID is bound as @CityID and matched to Area.father in
            // both halves. The caller's predicate follows where in each half, so it must name
            // columns that exist in both. AcceptForm rows report Weight and TransferPrice as 0,
            // and rows are numbered by CreateTime across the combined set.
            string cmdText = string.Format(@"select ROW_NUMBER() OVER (ORDER BY t.CreateTime) AS Num,t.* from (
select OrderThirdParty.FormCode,areaForm.area,OrderThirdParty.ReplaceType,Area.ExpressPrice,
OrderThirdParty.CreateTime,OrderThirdParty.ExpressCompanyID,areaForm.city,sci.codedesc as StatusName,
sc2.codedesc as ReplaceTypeName,areaForm.Weight,areaForm.TransferPrice from OrderThirdParty
inner join OrderForm as areaForm (nolock) on OrderThirdParty.FormCode = areaForm.FormCode
inner join Area (nolock) on areaForm.Area = Area.area and isShow = 1 and father = @CityID
inner join StatusCodeInfo (nolock) sci on sci.CodeType = '配送管理系统订单状态'
	and OrderThirdParty.status = sci.codeno 
 join StatusCodeInfo (nolock)  sc2 on sc2.CodeType = '配送订单退换货类型'
and OrderThirdParty.replaceType = sc2.codeno where {1} 
union all
select OrderThirdParty.FormCode,areaForm.area,OrderThirdParty.ReplaceType,Area.ExpressPrice,
OrderThirdParty.CreateTime,OrderThirdParty.ExpressCompanyID,areaForm.city,sci.codedesc as StatusName,
sc2.codedesc as ReplaceTypeName,0 as Weight,0 as TransferPrice from OrderThirdParty
inner join AcceptForm as areaForm (nolock) on OrderThirdParty.FormCode = areaForm.AcceptCode
inner join Area (nolock) on areaForm.Area = Area.area and area.isShow = 1 and father = @CityID
inner join StatusCodeInfo (nolock) sci on sci.CodeType = '配送管理系统订单状态'
	and OrderThirdParty.status = sci.codeno 
 join StatusCodeInfo (nolock)  sc2 on sc2.CodeType = '配送订单退换货类型'
and OrderThirdParty.replaceType = sc2.codeno where {1} 
) as t", cityID, sql);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText,
                new SqlParameter("@CityID", cityID ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// 获取可回单的订单基础数据
        /// </summary>   
        /// <returns></returns>
        public DataTable OrderThridPartyStationReturnReport(DateTime begin,DateTime end,int stationID)
        {
            // Picks priced orders of one station with status 5 or 7 whose PostTime lies strictly
            // between begin and end, with both bounds written in "s" form. RejectReson uses the
            // coded reason's description when RejectReason has any length, and otherwise the
            // free-text RejectReasonDesc. MainStationTime is always blank.
            string cmdText = string.Format(@"select ROW_NUMBER() OVER (ORDER BY otp.CreateTime) AS Num,otp.CreateTime,sdop.FormCode,sdop.EnterTime,
sc2.CodeDesc as ReplaceTypeName,sdop.PriceDiff,sdop.PriceReturnCash,PostTime,
case when len(otp.RejectReaSon)>0 then sci3.CodeDesc else RejectReasonDesc end as RejectReson,'' as MainStationTime
from StationDailyOrderPrice as sdop
inner join OrderThirdParty as otp (nolock) on sdop.FormCode = otp.FormCode
		join StatusCodeInfo (nolock)  sc2 on sc2.CodeType = '配送订单退换货类型'
		and otp.replaceType = sc2.codeno
left join StatusCodeInfo sci3 (nolock) on otp.RejectReason = sci3.CodeNo and sci3.CodeType='配送管理系统拒收原因' and sci3.Enabled=1
where otp.status in (5,7) and posttime > '{0}' and posttime < '{1}' and otp.ExpressCompanyID = {2}", begin.ToString("s"), end.ToString("s"), stationID);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        /// <summary>
        /// 确认财务入账
        /// </summary>   
        /// <returns></returns>
        public bool EnsureFinance(string formCode, bool ensure)
        {
            // ensure true writes 1 into FinanceStatus and false writes the SQL keyword null.
            // MoneyInTime is reset to the current server time either way, and the result is true
            // when a StationDailyOrderPrice row matched the form code.
            cmdText = string.Format(@"Update StationDailyOrderPrice set FinanceStatus={0},MoneyInTime=getdate() where FormCode = @FormCode", ensure == true ? "1" : "null");
            return SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText, new SqlParameter("@FormCode", formCode ?? string.Empty)) > 0;
        }

        /// <summary>
        /// 配送对账汇总确认财务入账
        /// </summary>   
        /// <returns></returns>
        public bool EnsureFinanceSum(int id,DateTime reportTimeBegin,DateTime reportTimeEnd,string accpetType)
        {
            // One batch first marks the summary row as settled, then marks each matching order
            // price as received. Matching orders belong to the station stored on that summary row,
            // have PostTime strictly inside the report window, and have the given AcceptType. The
            // result is true when the two statements together touched any row.
            cmdText = string.Format(@"Update StationDailySum set FinanceStatus=1 where ID = {0};
            update StationDailyOrderPrice set FinanceStatus=1,MoneyInTime=getdate() from StationDailyOrderPrice
    inner join OrderThirdParty on StationDailyOrderPrice.FormCode=OrderThirdParty.FormCode where StationDailyOrderPrice.PostTime>'{1}' and
    StationDailyOrderPrice.PostTime<'{2}' and AcceptType=@AcceptType and OrderThirdParty.ExpressCompanyID=(select StationID from StationDailySum where ID = {0})", id, reportTimeBegin.ToString("s"),reportTimeEnd.ToString("s"));
            return SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText, new SqlParameter("@AcceptType", accpetType ?? string.Empty)) > 0;
        }

        /// <summary>
        /// 配送日报定时器
        /// </summary>   
        /// <returns></returns>
        public bool DMSPostedDailyDetailAndSum(DateTime date)
        {
            // Takes a single date input at position 0; the procedure's output at position 1
            // becomes the result.
            cmdText = "[ProcOrderThirdPartyRecodeDailyJob]";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = date;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            return Convert.ToBoolean(param[1].Value);
        }

        #region 分站信息

        /// <summary>
        /// 绑定分站管理列表
        /// </summary>   
        /// <returns>分站管理表</returns>
        public DataSet BindSubStationList(int expressCompanyID, int status, int subExpCompanyId,
            int PageSize, int pageNo, out int records, out int pages)
        {
            // Builds named parameters: five inputs, then the @records and @pages outputs at 5 and
            // 6, with @records parsed from text as in the order queries.
            cmdText = "ProcSubStationInfo";
            SqlParameter recordsParameter = new SqlParameter("@records", SqlDbType.NVarChar, 3000);
            recordsParameter.Direction = ParameterDirection.Output;
            SqlParameter pagesParameter = new SqlParameter("@pages", SqlDbType.Int);
            pagesParameter.Direction = ParameterDirection.Output;

            SqlParameter[] param = new SqlParameter[]{            
                   new SqlParameter("@ExpressCompanyID", SqlDbType.Int),
                   new SqlParameter("@Status", SqlDbType.Int),
                   new SqlParameter("@SubExpCompanyId", SqlDbType.Int),
                   new SqlParameter("@PageSize", SqlDbType.Int),
                   new SqlParameter("@pageNo", SqlDbType.Int),recordsParameter,pagesParameter};
            param[0].Value = expressCompanyID;
            param[1].Value = status;
            param[2].Value = subExpCompanyId;
            param[3].Value = PageSize;
            param[4].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            records = Convert.ToInt32(param[5].Value);
            pages = Convert.ToInt32(param[6].Value);

            return ds;
        }

        /// <summary>
        /// 通过分站ID获取分站信息
        /// </summary>
        public DataTable GetSubStationByID(int expressCompanyID)
        {
            
            // expressCompanyID is compared with subexpresscompanyid. The inner joins to province
            // and City by name mean that a sub-station whose province or city name has no row is
            // not returned.
            string sql = @"select sec.*,p.provinceID,c.CityID from SubExpressCompany sec 
                           inner JOIN province p ON sec.Province=p.province
                           inner join City c on sec.city=c.cityname
                           where sec.subexpresscompanyid ="+expressCompanyID;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// 添加分站信息
        /// </summary>
        /// <returns></returns>
        public int AddSubStationInfo(int ExpressCompanyID, string CompanyName, string CompanyAllName, string LinkName, string PostCode, string Tel, string Email, string Province, string City, string Address
                                     , string UserID, string PassWord, string oper, out int rs)
        {
            // Thirteen inputs in the procedure's declared order, then the output at 13 is parsed
            // with int.Parse and returned both as rs and as the result.
            cmdText = "ProcSubStationInsert";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = ExpressCompanyID;
            param[1].Value = CompanyName;
            param[2].Value = CompanyAllName;
            param[3].Value = LinkName;
            param[4].Value = PostCode;
            param[5].Value = Tel;
            param[6].Value = Email;
            param[7].Value = Province;
            param[8].Value = City;
            param[9].Value = Address;
            param[10].Value = UserID;
            param[11].Value = PassWord;
            param[12].Value = oper;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            rs = int.Parse(param[13].Value.ToString());
            return rs;
        }
        /// <summary>
        /// 更新分站信息
        /// </summary>
        /// <returns></returns>
        public int EditSubStationInfo(int SubexpressCompanyID, string CompanyName, string CompanyAllName, string LinkName, string PostCode, string Tel, string Email, string Province, string City, string Address
                                     , string UserID, string PassWord, string oper, out int rs)
        {
            // Same layout as AddSubStationInfo, with the sub-station ID first; the output goes
            // through Convert.ToInt32 instead of int.Parse.
            cmdText = "ProcSubStationEdit";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = SubexpressCompanyID;
            param[1].Value = CompanyName;
            param[2].Value = CompanyAllName;
            param[3].Value = LinkName;
            param[4].Value = PostCode;
            param[5].Value = Tel;
            param[6].Value = Email;
            param[7].Value = Province;
            param[8].Value = City;
            param[9].Value = Address;
            param[10].Value = UserID;
            param[11].Value = PassWord;
            param[12].Value = oper;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            rs = Convert.ToInt32(param[13].Value);
            return rs;
        }

        /// <summary>
        /// 删除分站信息
        /// </summary>
        /// <returns></returns>
        public int DelSubStationInfo(int SubExpressCompanyId, out int sucess)
        {
            // One input and one output; the output is both the out argument and the return value.
            cmdText = "ProcSubExpressCompanyDel";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = SubExpressCompanyId;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            sucess = Convert.ToInt32(param[1].Value);
            return sucess;
        }
        #endregion

        public string GetDMSReplaceType(long formCode)
        {
            // A null scalar, meaning no row for the form code, returns empty text; otherwise the
            // same query runs a second time and its value is returned as text.
            cmdText = string.Format(@"select replaceType from orderThirdParty where formCode={0}",formCode);
            if (SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText) == null)
            {
                return "";
            }
            else
            {
                return SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText).ToString();
            }
        }

        #region 配送员管理

        /// <summary>
        /// 配送员管理列表
        /// </summary>   
        /// <returns>配送员管理表</returns>
        public DataSet BindDeliveryManList(int expressCompanyID, string sex, int type, string deliveryManName,
             int PageSize, int pageNo, out int records, out int pages)
        {
            // The array declares @DeliveryManName before @type, while the signature has type
            // before the name. Because values are set by index and SqlClient binds by name, index
            // 2 must hold the name and index 3 the type.
            cmdText = "ProcDeliveryManInfo";
            SqlParameter recordsParameter = new SqlParameter("@records", SqlDbType.NVarChar, 3000);
            recordsParameter.Direction = ParameterDirection.Output;
            SqlParameter pagesParameter = new SqlParameter("@pages", SqlDbType.Int);
            pagesParameter.Direction = ParameterDirection.Output;

            SqlParameter[] param = new SqlParameter[]{            
                   new SqlParameter("@ExpressCompanyID", SqlDbType.Int),                                          
                   new SqlParameter("@sex", SqlDbType.NVarChar),
                   new SqlParameter("@DeliveryManName", SqlDbType.NVarChar),
                   new SqlParameter("@type", SqlDbType.Int),                   
                   new SqlParameter("@PageSize", SqlDbType.Int),
                   new SqlParameter("@pageNo", SqlDbType.Int),recordsParameter,pagesParameter};
            param[0].Value = expressCompanyID;
            param[1].Value = sex;
            param[2].Value = deliveryManName;
            param[3].Value = type;
            param[4].Value = PageSize;
            param[5].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);

            records = Convert.ToInt32(param[6].Value);
            pages = Convert.ToInt32(param[7].Value);

            return ds;
        }

        /// <summary>
        /// 添加配送员信息
        /// </summary>
        /// <returns></returns>
        public int AddDeliveryManInfo(int ExpressCompanyID, string DeliveryManName, int sex, string tel, string Email, int type, string oper, out int rs)
        {
            // Seven inputs are filled by position; the output at 7 is the result code.
            cmdText = "ProcDeliveryManInsert";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = ExpressCompanyID;
            param[1].Value = DeliveryManName;
            param[2].Value = sex;
            param[3].Value = tel;
            param[4].Value = Email;
            param[5].Value = type;
            param[6].Value = oper;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            rs = Convert.ToInt32(param[7].Value);
            return rs;
        }

        /// <summary>
        /// 通过配送员ID获得配送员信息
        /// </summary>
        public DataTable GetDeliveryManByID(string deliveryManId)
        {
            // Returns all columns for one delivery man, with the ID bound as text.
            string sql = "select * from DeliveryMan dm where deliveryManID=@DeliveryManID";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@DeliveryManID", deliveryManId ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// 修改配送员信息
        /// </summary>
        /// <returns></returns>
        public int EditDeliveryManInfo(int deliveryManID, string deliveryManName, string tel, string mail, int sex, string oper, out int rs)
        {
            // Six inputs are filled by position; the output at 6 is returned both as rs and as the
            // result.
            cmdText = "ProcDeliveryManEdit";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = deliveryManID;
            param[1].Value = deliveryManName;
            param[2].Value = tel;
            param[3].Value = mail;
            param[4].Value = sex;
            param[5].Value = oper;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            rs = Convert.ToInt32(param[6].Value);
            return rs;
        }

        /// <summary>
        /// 删除配送员信息
        /// </summary>
        /// <returns></returns>
        public int DelDeliveryManInfo(int deliveryManID, out int sucess)
        {
            // One input, the delivery-man ID, and one output at index 1 returned twice.
            cmdText = "ProcDeliveryManDel";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = deliveryManID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            sucess = Convert.ToInt32(param[1].Value);
            return sucess;
        }
        #endregion

        #region 订单分配
        /// <summary>
        /// 根据快递单号查询订单物流日志
        /// </summary>   
        /// <param name="orderForm">快递单号</param>
        /// <param name="expressCompanyID">配送站点</param>
        /// <returns>订单表</returns>
        public DataSet OrderThirdPartyQueryByFormCode(int index, long orderForm, int expressCompanyID)
        {
            // Three inputs: the index, the form code as a long, and the station.
            cmdText = "ProcOrderThirdPartyShowLogSubStation";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = index;
            param[1].Value = orderForm;
            param[2].Value = expressCompanyID;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);
        }

        /// <summary>
        /// 根据条件查询订单
        /// </summary>   
        /// <param name="pCondition">查询条件</param>
        /// <returns>订单表</returns>
        public DataSet SearchOrderByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages)
        {
            // pCondition reaches the procedure as a parameter value, and the procedure decides how
            // to apply it. The outputs at 3 and 4 give records and pages.
            cmdText = "ProcSearchOrdersByCondition";
          
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = pCondition;
            param[1].Value = pageSize;
            param[2].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, param);
            records = Convert.ToInt32(param[3].Value);
            pages = Convert.ToInt32(param[4].Value);

            return ds;
        }
        #endregion

        public bool SetStation(long formCode, int stationID, string log, string oper, string ip, bool isDelivered)
        {
            // Six inputs, including isDelivered as a bool; the output at 6 is converted to the
            // result.
            cmdText = "ProcOrderFormUpdateStationEx";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = formCode;
            param[1].Value = stationID;
            param[2].Value = log;
            param[3].Value = oper;
            param[4].Value = ip;
            param[5].Value = isDelivered;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            return Convert.ToBoolean(param[6].Value);
        }

        public bool SearchOrderNoPass(long formCode, int stationID, string log, string oper, string ip, bool isDelivered)
        {
            // Same six inputs and output position as SetStation, sent to the no-pass procedure.
            cmdText = "ProcOrderFormSearchNoPassEx";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            param[0].Value = formCode;
            param[1].Value = stationID;
            param[2].Value = log;
            param[3].Value = oper;
            param[4].Value = ip;
            param[5].Value = isDelivered;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, param);
            return Convert.ToBoolean(param[6].Value);
        }
        /// <summary>
        /// 订单库存盘点查询
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderStockCheckQuery2(string beginTime, string endTime, int stationId, string sqlStr)
        {
            // Slot 0 is the station and slot 1 the caller's predicate on the combined rows t, so
            // it must name t's columns, for example "t.status = 3". In each half, AND binds
            // tighter than OR, so the WHERE reads as (status 1, 2 or 4 at the station) OR (status
            // 3 or 5 at the station with ReturnTime strictly inside the window). The first half
            // takes prices from StationDailyOrderPrice; the second takes AcceptForm codes, with
            // PriceDiff 0 and ReturnCash defaulting to 0.
            cmdText = string.Format(@"select t.* from(
select cast(otp.FormCode as varchar(20)) as formCode,otp.ReplaceType,
	sc2.codedesc as replaceTypeName,
	sdop.PriceDiff,
	sdop.PriceReturnCash AS returnCash,	
	otp.status,sci.codedesc StatusName,
	otp.deliverManId as deliverMan,
	ee.EmployeeName AS DeliverManName,
	ee.Mobile AS DeliverMobile,
	otp.deliverRemark as DeliverComment,	
	otp.ReturnTime/*DeliverEndTime*/ as DeliverCompleteTime,
	otp.ReceiveTime as EnterStationTime,
	otp.AssignTime as OutStationTime,
	oo.DeliverTime,otp.AcceptType
	from OrderThirdParty otp (nolock)
	join OrderForm oo (nolock) on  otp.FormCode = oo.FormCode
join StationDailyOrderPrice as sdop (nolock) on otp.FormCode = sdop.FormCode
--	and oo.status=@orderStatus 
	left join acceptForm af (nolock)
	on af.newFormCode=otp.FormCode
	and af.ReturnType=2 and af.AcceptType=2
	join StatusCodeInfo (nolock)  sci on sci.CodeType = '配送管理系统订单状态'
	and otp.status = sci.codeno
	join StatusCodeInfo (nolock)  sc2 on sc2.CodeType = '配送订单退换货类型'
	and otp.replaceType = sc2.codeno
	left outer join employee ee (nolock) on ee.EmployeeNo=otp.deliverManId
	where 
otp.status in (1,2,4) and otp.ExpressCompanyID={0}
or (otp.status in (3,5) and otp.returntime>@BeginTime and otp.returntime<@EndTime and otp.ExpressCompanyID={0})
	union all
	select af.acceptCode as formCode,otp.ReplaceType,	
	sc2.codedesc as replaceTypeName,
	0.00 as PriceDiff,
	isnull(af.ReturnCash,0.00) as ReturnCash,
	otp.status,sci.codedesc StatusName,
	otp.deliverManId as deliverMan,
	ee.EmployeeName AS DeliverManName,
	ee.Mobile AS DeliverMobile,
	otp.deliverRemark as DeliverComment,	
	otp.ReturnTime/*DeliverEndTime*/ as DeliverCompleteTime,
	otp.ReceiveTime as EnterStationTime,
	otp.AssignTime as OutStationTime,
	otp.createTime AS DeliverTime,otp.AcceptType
	from OrderThirdParty otp (nolock)
	join AcceptForm af(nolock) on af.AcceptCode=cast(otp.formcode as varchar(20))	
	and af.ReturnType=1 and af.AcceptType=2
--	and af.status in(10,50,60,70)
	join StatusCodeInfo (nolock)  sci on sci.CodeType = '配送管理系统订单状态'
	and otp.status = sci.codeno
	join StatusCodeInfo (nolock)  sc2 on sc2.CodeType = '配送订单退换货类型'
	and otp.replaceType = sc2.codeno
	left outer join employee ee (nolock) on ee.EmployeeNo=otp.deliverManId
	where
otp.status in (1,2,4) and otp.ExpressCompanyID={0}
or (otp.status in (3,5) and otp.returntime>@BeginTime and otp.returntime<@EndTime and otp.ExpressCompanyID={0})

) as t where {1}", stationId, sqlStr);

            // The window bounds arrive as strings and SQL Server converts them to compare with
            // returntime.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText,
                new SqlParameter("@BeginTime", beginTime ?? string.Empty), new SqlParameter("@EndTime", endTime ?? string.Empty));
        }

        /// <summary>
        /// 订单盘点
        /// </summary>   
        /// <returns>订单表</returns>
        public DataSet OrderStockCheckQuery(string beginTime, string endTime, int stationId, string status,string formCode)
        {
            // Four UNION branches cover non-return orders and ReplaceType 2 orders within the
            // status list and the ReceiveTime window, then the same two shapes for status 4
            // regardless of window or list. Slots 0, 1 and 4 are unused; slot 2 is the station and
            // slot 3 the status list, written directly after IN, so it must carry its parentheses,
            // as in "(1,2,3)". Amount is Price + TransferPrice + AdditionalPrice − ReturnSum +
            // PromotionDeductions − PaidPrice floored at 0: 100+10+0−30+5−50 gives 35, and a
            // negative total shows 0.
            cmdText = string.Format(@"SELECT oth.FormCode,oth.ReturnTime,oth.AssignTime,oth.AcceptType,oth.Status,
                        sc.CodeDesc AS StatusName,e.EmployeeName AS DeliverManName,
                        CASE oth.ReplaceType WHEN 0 THEN '正常订单' ELSE '上门换货订单' END AS ReplaceTypeName,
                        CASE WHEN oo.Price+ oo.TransferPrice + oo.AdditionalPrice - isnull(af.ReturnSum,0.00) + isnull(af.PromotionDeductions,0.00) -oo.PaidPrice>0 
                        THEN oo.Price+ oo.TransferPrice + oo.AdditionalPrice - isnull(af.ReturnSum,0.00) + isnull(af.PromotionDeductions,0.00) -oo.PaidPrice 
                        ELSE 0 END AS Amount,ISNULL(af.ReturnCash,0.00) AS ReturnCash
                        FROM dbo.OrderThirdParty oth(nolock)
                        JOIN dbo.ExpressCompany ec(nolock) ON oth.ExpressCompanyID=ec.ExpressCompanyId
                        JOIN dbo.StatusCodeInfo sc(nolock) ON sc.CodeNo=oth.Status AND CodeType='配送管理系统订单状态'
                        JOIN dbo.Employee e(nolock) ON oth.DeliverManId=e.EmployeeNo
                        join OrderForm oo(nolock) on oth.FormCode = oo.FormCode 
                        LEFT JOIN dbo.AcceptForm af(nolock) ON af.NewFormCode=oth.FormCode AND af.AcceptType=2 AND af.ReturnType=2 
                        WHERE oth.Status in {3} AND oth.ReceiveTime between @BeginTime and @EndTime AND ec.IsOwn='1' and oth.ExpressCompanyId='{2}'
                        AND ReplaceType<>2 and oth.FormCode like '%'+@FormCode+'%'
                        UNION
                        SELECT af.FormCode,oth.ReturnTime,oth.AssignTime,oth.AcceptType,oth.Status,
                        sc.CodeDesc AS StatusName,e.EmployeeName AS DeliverManName,
                        '上门退货订单' as ReplaceTypeName,
                        0 AS Amount,ISNULL(af.ReturnCash,0.00) AS ReturnCash  
                        FROM dbo.OrderThirdParty oth(nolock)
                        JOIN dbo.ExpressCompany ec(nolock) ON oth.ExpressCompanyID=ec.ExpressCompanyId
                        JOIN dbo.StatusCodeInfo sc ON sc.CodeNo=oth.Status AND CodeType='配送管理系统订单状态'
                        JOIN dbo.Employee e(nolock) ON oth.DeliverManId=e.EmployeeNo
                        JOIN dbo.AcceptForm af(nolock) ON af.AcceptCode=oth.FormCode
                        WHERE oth.Status in {3} AND oth.ReceiveTime between @BeginTime and @EndTime AND ec.IsOwn='1' and oth.ExpressCompanyId='{2}' AND ReplaceType=2
                         and af.FormCode like '%'+@FormCode+'%'
                        union
                        SELECT oth.FormCode,oth.ReturnTime,oth.AssignTime,oth.AcceptType,oth.Status,
                        sc.CodeDesc AS StatusName,e.EmployeeName AS DeliverManName,
                        CASE oth.ReplaceType WHEN 0 THEN '正常订单' ELSE '上门换货订单' END AS ReplaceTypeName,
                        CASE WHEN oo.Price+ oo.TransferPrice + oo.AdditionalPrice - isnull(af.ReturnSum,0.00) + isnull(af.PromotionDeductions,0.00) -oo.PaidPrice>0 
                        THEN oo.Price+ oo.TransferPrice + oo.AdditionalPrice - isnull(af.ReturnSum,0.00) + isnull(af.PromotionDeductions,0.00) -oo.PaidPrice 
                        ELSE 0 END AS Amount,ISNULL(af.ReturnCash,0.00) AS ReturnCash  
                        FROM dbo.OrderThirdParty oth(nolock)
                        JOIN dbo.ExpressCompany ec(nolock) ON oth.ExpressCompanyID=ec.ExpressCompanyId
                        JOIN dbo.StatusCodeInfo sc(nolock) ON sc.CodeNo=oth.Status AND CodeType='配送管理系统订单状态'
                        JOIN dbo.Employee e(nolock) ON oth.DeliverManId=e.EmployeeNo
                        join OrderForm oo(nolock) on oth.FormCode = oo.FormCode 
                        LEFT JOIN dbo.AcceptForm af(nolock) ON af.NewFormCode=oth.FormCode AND af.AcceptType=2 AND af.ReturnType=2 
                        WHERE oth.Status=4  AND ec.IsOwn='1' and oth.ExpressCompanyId='{2}'
                        AND ReplaceType<>2 and oth.FormCode like '%'+@FormCode+'%'
                       union
                       SELECT af.FormCode,oth.ReturnTime,oth.AssignTime,oth.AcceptType,oth.Status,
                        sc.CodeDesc AS StatusName,e.EmployeeName AS DeliverManName,
                        '上门退货订单' as ReplaceTypeName,
                        0 AS Amount,ISNULL(af.ReturnCash,0.00) AS ReturnCash    
                        FROM dbo.OrderThirdParty oth(nolock)
                        JOIN dbo.ExpressCompany ec(nolock) ON oth.ExpressCompanyID=ec.ExpressCompanyId
                        JOIN dbo.StatusCodeInfo sc ON sc.CodeNo=oth.Status AND CodeType='配送管理系统订单状态'
                        JOIN dbo.Employee e(nolock) ON oth.DeliverManId=e.EmployeeNo
                        JOIN dbo.AcceptForm af(nolock) ON af.AcceptCode=oth.FormCode
                        WHERE oth.Status=4 AND oth.ExpressCompanyId='{2}' AND ReplaceType=2 and af.FormCode like '%'+@FormCode+'%'
                        ", beginTime, endTime, stationId, status,formCode);
            // formCode is bound as @FormCode inside a '%' + @FormCode + '%' pattern, so it matches
            // any form code containing it. BETWEEN includes both window bounds.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText,
                new SqlParameter("@BeginTime", beginTime ?? string.Empty), new SqlParameter("@EndTime", endTime ?? string.Empty),
                new SqlParameter("@FormCode", formCode ?? string.Empty));
        }

        #region 配送盘点
        public void OrderThirdPartyStationCheckDelete(int stattionId)
        {
            // Rows are marked rather than deleted: rows of the station still at OpType 0 whose
            // LogDate falls on the previous calendar day are set to OpType 1. CONVERT style 120
            // cut to ten characters gives yyyy-mm-dd, so the range runs from yesterday's midnight
            // up to, but not including, today's midnight.
            cmdText = string.Format(@"UPDATE dbo.OrderThirdPartyStationCheck
                        SET OpType=1
                        WHERE LogDate>=CONVERT(VARCHAR(10),GETDATE()-1,120)
                          AND  LogDate<CONVERT(VARCHAR(10),GETDATE(),120) and StationID={0} AND OpType=0     
                          ", stattionId);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText);
        }

        public void OrderThirdPartyStationCheckInsert(long formCode, int stationId,string acceptType, string status, string remark, string createMan)
        {
            // New check rows always start at OpType 0, with server time as LogDate, which is the
            // state OrderThirdPartyStationCheckDelete later looks for.
            cmdText = string.Format(@"INSERT INTO dbo.OrderThirdPartyStationCheck (FormCode,
	                                    LogDate,StationID,AcceptType,Status,Remark,
	                                    CreateMan,OpType
                                    )
                                    VALUES ({0},getdate(),{1},@AcceptType,@Status,@Remark,@CreateMan,0)", formCode, stationId);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText,
                new SqlParameter("@AcceptType", acceptType ?? string.Empty), new SqlParameter("@Status", status ?? string.Empty),
                new SqlParameter("@Remark", remark ?? string.Empty), new SqlParameter("@CreateMan", createMan ?? string.Empty));
        }

        public DataSet OrderThirdPartyStationCheckQuery(int stationId, string beginTime, string endTime, string status, string formCode)
        {
            // stationId 0 drops the station filter and returns checks for all stations. In both
            // branches the status list goes after IN and must carry its own parentheses. The dates
            // are bound as @BeginTime and @EndTime with an inclusive BETWEEN, and formCode is a
            // substring match.
            if (stationId!=0)
            {
                cmdText = string.Format(@"select otpsc.*,ec.CompanyName from OrderThirdPartyStationCheck(nolock) otpsc inner join expressCompany ec (nolock) on ec.expressCompanyId=otpsc.StationID
                        where StationId={0} and LogDate between @BeginTime and @EndTime and status in {3}
                        and formCode like '%'+@FormCode+'%' order by LogDate desc", stationId, beginTime, endTime, status, formCode);
            }
            else
            {
                cmdText = string.Format(@"select otpsc.*,ec.CompanyName from OrderThirdPartyStationCheck(nolock) otpsc inner join expressCompany ec (nolock) on ec.expressCompanyId=otpsc.StationID
                        where  LogDate between @BeginTime and @EndTime and status in {2} 
                        and formCode like '%'+@FormCode+'%' order by LogDate desc", beginTime, endTime, status, formCode);
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText,
                new SqlParameter("@BeginTime", beginTime ?? string.Empty), new SqlParameter("@EndTime", endTime ?? string.Empty),
                new SqlParameter("@FormCode", formCode ?? string.Empty));
        }

        public DataTable OrderThirdPartyStationCheckByFormCode(string formCode)
        {
            // Returns the priced order row for one form code with its status and replace-type
            // descriptions. The inner joins to StatusCodeInfo drop the row if either code has no
            // description, while the employee join is optional.
            string sql = @"select sdop.*,sci.codedesc as StatusName,sc2.codedesc as ReplaceTypeName,otp.AcceptType,otp.ReceiveTime,e.EmployeeName as DeliverManName from 
StationDailyOrderPrice sdop (nolock) inner join OrderThirdParty otp (nolock) on
sdop.FormCode = otp.FormCode 
	 join StatusCodeInfo (nolock)  sc2 on sc2.CodeType = '配送订单退换货类型'
		and otp.replaceType = sc2.codeno
	 join StatusCodeInfo (nolock)  sci on sci.CodeType = '配送管理系统订单状态'
	and otp.status = sci.codeno
left join employee e (nolock) on e.EmployeeNo=otp.DeliverManId
where otp.FormCode = @FormCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@FormCode", formCode ?? string.Empty)).Tables[0];
        }
        #endregion
    }
}
