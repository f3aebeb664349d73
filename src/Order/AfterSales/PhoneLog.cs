/*
 * Stores and queries customer service call records. It adds and edits a record, updates only its
 * handling fields, sends a log with a department and person to ProcPhoneLogCancel, and reads one
 * record by ID. It also lists records by a SQL condition, with or without paging. Each method puts
 * its statement or procedure name in the inherited field d and runs it through SqlHelper on
 * connString. Stored procedure parameters come from SqlHelperParameterCache and are filled by
 * position, so each index must follow the procedure's declared order. The condition-based methods
 * take raw SQL predicate text from the caller.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
namespace Selnotec.ERP.DAL.Order.AfterSales
{
    public class PhoneLog : DalBase
    {
        public PhoneLog()
        {
        }

        /// <summary>
        /// 增加一条服务记录
        /// </summary>
        /// <param name="pTypeID">问题类型(db.Enum.ServiceTypeEnum)</param>
        /// <param name="pFormCode">订单编号</param>
        /// <param name="pUserID">用户ID</param>
        /// <param name="pUserName">用户名</param>
        /// <param name="pTrueName">姓名</param>
        /// <param name="pPhone">固定电话</param>
        /// <param name="pMobile">移动电话</param>
        /// <param name="pAddress">地址</param>
        /// <param name="pPostalcode">邮编</param>
        /// <param name="pLogText">服务内容/问题描述</param>
        /// <param name="pByDept">转接到部门(null:无转接)</param>
        /// <param name="pByPeople">转接到负责人(null:无转接)</param>
        /// <param name="pResult">处理结果</param>
        /// <param name="pMediaCode">媒体编码(Null,'','Internal','EXTnn')</param>
        /// <param name="pSalesType">销售类型(db.Enum.LogSaleTypeEnum)</param>
        public void Add(int pTypeID,long pFormCode,int pUserID,string pUserName,string pTrueName,string pPhone,string pMobile,string pAddress,string pPostalcode,string pLogText,string pByDept,string pByPeople,string pResult,string pMediaCode, int pSalesType)
        {
            d = "ProcPhoneLogInsert2";

            // Fifteen values, indices 0–14, filled in ProcPhoneLogInsert2's declared order; the
            // type ID comes first here.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pTypeID;
            spParameterSet[1].Value = pFormCode;
            spParameterSet[2].Value = pUserID;
            spParameterSet[3].Value = pUserName;
            spParameterSet[4].Value = pTrueName;
            spParameterSet[5].Value = pPhone;
            spParameterSet[6].Value = pMobile;
            spParameterSet[7].Value = pAddress;
            spParameterSet[8].Value = pPostalcode;
            spParameterSet[9].Value = pLogText;
            spParameterSet[10].Value = pByDept;
            spParameterSet[11].Value = pByPeople;
            spParameterSet[12].Value = pResult;
            spParameterSet[13].Value = pMediaCode;
            spParameterSet[14].Value = pSalesType;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 编辑信息

        /// </summary>
        public void Edit(long pLogID, string pPhone, string pMobile, string pAddress, string pPostalcode, string pLogText, string pByDept, string pByPeople, string pResult, int typeID, string mediaCode, int salesType)
        {
            d = "ProcPhoneLogUpdate";

            // Edit takes the log ID first but puts typeID, mediaCode and salesType last, at
            // indices 9–11, so this order follows ProcPhoneLogUpdate, not Add.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pLogID;
            spParameterSet[1].Value = pPhone;
            spParameterSet[2].Value = pMobile;
            spParameterSet[3].Value = pAddress;
            spParameterSet[4].Value = pPostalcode;
            spParameterSet[5].Value = pLogText;
            spParameterSet[6].Value = pByDept;
            spParameterSet[7].Value = pByPeople;
            spParameterSet[8].Value = pResult;
            spParameterSet[9].Value = typeID;
            spParameterSet[10].Value = mediaCode;
            spParameterSet[11].Value = salesType;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 编辑处理结果

        /// </summary>
        /// <param name="pLogID"></param>
        /// <param name="pByDept"></param>
        /// <param name="pByPeople"></param>
        /// <param name="pResult"></param>
        public void EditResult(long pLogID, string pByDept, string pByPeople, string pResult)
        {
            d = "ProcPhoneLogUpdateResult";

            // Sends only the log ID, transfer department, person and result; none of the contact
            // fields or log text that Edit sends are passed.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pLogID;
            spParameterSet[1].Value = pByDept;
            spParameterSet[2].Value = pByPeople;
            spParameterSet[3].Value = pResult;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 转给财务

        /// </summary>
        /// <param name="pLogID"></param>
        /// <param name="pByDept"></param>
        /// <param name="pByPeople"></param>
        public void Cancel(long pLogID, string pByDept, string pByPeople)
        {
            d = "ProcPhoneLogCancel";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            // Three inputs: log ID, department and person; unlike EditResult, no result text is
            // sent.
            spParameterSet[0].Value = pLogID;
            spParameterSet[1].Value = pByDept;
            spParameterSet[2].Value = pByPeople;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }



        /// <summary>
        /// 根据ID浏览服务记录

        /// </summary>
        public SqlDataReader View(long pLogID)
        {
            d = "ProcPhoneLogView";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pLogID;
            // ExecuteReader keeps its connection open for the reader, so the caller must close or
            // dispose the returned reader to release it.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 使用条件查询电话联系、分页

        /// </summary>
        /// <param name="condition"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataSet PagingByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            d = "ProcPhoneLogPagingByCondition";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = condition;
            spParameterSet[1].Value = pageSize;
            spParameterSet[2].Value = pageNo;
            // pageSize and pageNo are passed as given, with no range check here.
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, spParameterSet);
            // records and pages come from output parameters 3 and 4, read only after
            // ExecuteDataset has finished; Convert.ToInt32 throws InvalidCastException if the
            // procedure leaves either as DBNull.
            records = Convert.ToInt32(spParameterSet[3].Value);
            pages = Convert.ToInt32(spParameterSet[4].Value);
            return ds;
        }

        /// <summary>
        /// 使用条件查询电话联系
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet ListByCondition(string condition)
        {
            d = "select typename,userName,TrueName,Formcode,LogText,Result,EmployeeName,InputTime,Address,CompanyName,\r\nPostTime,DeliverTime,Phone,Mobile\r\n from View_phonelog  where 1=1 and ";
            // The base text ends in "where 1=1 and ", so condition must be a non-empty predicate
            // such as "Formcode = 123"; it is appended as is, and an empty condition leaves the
            // statement ending in "and", which SQL Server rejects.
            d += condition;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }
    }
}
