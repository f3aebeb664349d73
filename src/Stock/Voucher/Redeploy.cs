/*
 * Reads and writes warehouse transfer orders (调拨单) and their detail lines. Each method puts a
 * stored procedure name or a SQL text into the shared m_Command field, binds its arguments and
 * runs the command through SqlHelper, usually on connString. Stored procedure calls get their
 * parameters from SqlHelperParameterCache and fill them by position. After the call they read
 * output parameters at the next indexes to return codes, numbers and success flags. Text queries
 * filter the Redeploy, RedeployDetail and Employee tables by status, type, warehouse and date,
 * using the numbers that the nested enums at the end name.
 */
#region
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common;
#endregion

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// Inherits m_Command, connString, readOnlyConnString and CurrentConnection from DalBase. Every
    /// method overwrites m_Command before it uses it, so after any call the field holds the last
    /// command text this instance ran.
    /// </summary>
    public class Redeploy : DalBase
    {
        /// <summary>
        /// 调拨单信息记录方法,返回调拨单编号
        /// </summary>
        /// <param name="pRedeployTime">调拨时间</param>
        /// <param name="pFromWhere">调出仓库</param>
        /// <param name="pToWhere">调入仓库</param>
        /// <param name="pRemark">备注</param>
        /// <param name="pMaker">制单人</param>
        /// <param name="pByPeople">调出库管员</param>
        /// <param name="pStatus">调拨单状态</param>
        /// <returns>调拨单编号</returns>
        public string AddByIunitWork(DateTime pRedeployTime, string pFromWhere, string pToWhere
            , string pRemark, string pMaker, string pByPeople, int pStatus)
        {
            // Unlike the positional Add overload, this method builds its parameters by hand. It
            // runs on CurrentConnection rather than connString, which is the same connection that
            // GetConnection returns to callers.
            m_Command = "ProcRedeployInsert";
            // The new order code comes back through this 20-character output parameter. Because
            // the parameters are built by name, their order in the array does not have to follow
            // the procedure's declaration.
            var pRedeployCode = new SqlParameter("@RedeployCode", SqlDbType.NVarChar, 20);
            pRedeployCode.Direction = ParameterDirection.Output;
            var parameters = new[]{
                                      new SqlParameter("@RedeployTime", pRedeployTime)
                                      , new SqlParameter("@FromWhere", pFromWhere), new SqlParameter("@ToWhere", pToWhere)
                                      , new SqlParameter("@Remark", pRemark), new SqlParameter("@Maker", pMaker)
                                      , new SqlParameter("@ByPeople", pByPeople), new SqlParameter("@Status", pStatus), pRedeployCode
                                  };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, m_Command, parameters);
            // The value is only set once ExecuteNonQuery has returned. A NULL output comes back as
            // DBNull, which ToString turns into an empty string rather than an exception.
            return pRedeployCode.Value.ToString();
        }

        /// <summary>
        /// 通过采购单直接生成调拨单，用于备货处理
        /// </summary>
        /// <param name="purchaseCode">采购单编号</param>
        /// <param name="pToWhere">调入仓库</param>
        /// <param name="percentage">备货百分比</param>
        /// <param name="pMaker">制单人</param>
        /// <returns>调拨单编号</returns>
        public string Add(string purchaseCode, string pToWhere, decimal percentage, string pMaker)
        {
            // Creates a transfer order from a purchase order. percentage is passed to the
            // procedure as a decimal, with no range check here.
            m_Command = "ProcRedeployInsertByPurchase";
            // GetSpParameterSet discovers the procedure's parameters on first use and caches them,
            // excluding the return value, in declared order. The indexes below must therefore
            // match the procedure's parameter list exactly.
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = purchaseCode;
            pParameterCache[1].Value = pToWhere;
            pParameterCache[2].Value = percentage;
            pParameterCache[3].Value = pMaker;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            // Index 4 is the first slot after the four inputs and holds the output order code.
            return pParameterCache[4].Value.ToString();
        }

        /// <summary>
        /// 添加调拨单
        /// </summary>
        /// <param name="pRedeployTime">调拨时间</param>
        /// <param name="pFromWhere">调出仓库</param>
        /// <param name="pToWhere">调入仓库</param>
        /// <param name="pRemark">备注</param>
        /// <param name="pMaker">制单人</param>
        /// <param name="pByPeople">调出库管员</param>
        /// <param name="pStatus">调拨单状态</param>
        /// <returns>调拨单编号</returns>
        public string Add(DateTime pRedeployTime, string pFromWhere, string pToWhere
            , string pRemark, string pMaker, string pByPeople, int pStatus)
        {
            // Same procedure as AddByIunitWork, but bound by position from the cache and run on
            // connString instead of CurrentConnection.
            m_Command = "ProcRedeployInsert";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = pRedeployTime;
            pParameterCache[1].Value = pFromWhere;
            pParameterCache[2].Value = pToWhere;
            pParameterCache[3].Value = pRemark;
            pParameterCache[4].Value = pMaker;
            pParameterCache[5].Value = pByPeople;
            pParameterCache[6].Value = pStatus;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            // Index 7 follows the seven inputs and must be the procedure's output code, the same
            // one AddByIunitWork reads by name.
            return pParameterCache[7].Value.ToString();
        }

        /// <summary>
        /// 删除调拨申请单据
        /// </summary>
        /// <param name="pRedeployCode">调拨单编码</param>
        public void Delete(string pRedeployCode)
        {
            // Takes one input and returns nothing, so the caller only learns of a problem through
            // an exception thrown during execution.
            m_Command = "ProcRedeployDelete";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = pRedeployCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 调拨单浏览
        /// </summary>
        /// <param name="pRedeployCode">调拨单编码</param>
        public SqlDataReader View(string pRedeployCode)
        {
            m_Command = "ProcRedeployView";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = pRedeployCode;
            // SqlHelper opens the connection from connString and ties it to the returned reader.
            // The caller must close the reader to release the connection.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }
        /// <summary>
        /// 绩效获取调出量
        /// </summary>
        public DataSet GetMoveOut(DateTime beginTime, DateTime endTime, string myHouse)
        {
            // Transfers out of a warehouse: status 1 or 2 (ManagerAgree and StorageAgree in
            // RedeployStatus) and any type except 3, 4 and 5 (Auto, ManuZtoO and ManuOtoZ in
            // Type). The time range is written into the text, while the warehouse is sent as a
            // parameter.
            m_Command = "select * from Redeploy  where RedeployType not in (3,4,5) and (status=1 or status=2)  and MakeTime between '{0}' and '{1}' and FromWhere=@FromWhere ";
            // ToString("s") gives the sortable yyyy-MM-ddTHH:mm:ss form, which SQL Server reads
            // the same way under any language setting. The between test includes both ends and
            // takes the time of day into account.
            m_Command = string.Format(m_Command, beginTime.ToString("s"), endTime.ToString("s"));
            // A null warehouse is sent as an empty string, so it matches only rows whose FromWhere
            // is empty; it does not remove the filter.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command, new SqlParameter("@FromWhere", myHouse ?? string.Empty));
        }
        /// <summary>
        /// 绩效获取调出量
        /// </summary>
        public DataSet GetMoveOut(string myHouse)
        {
            // Same status and type filter with no time range, so every qualifying order ever sent
            // out of the warehouse is returned.
            m_Command = "select * from Redeploy  where RedeployType not in (3,4,5) and (status=1 or status=2)  and FromWhere=@FromWhere ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command, new SqlParameter("@FromWhere", myHouse ?? string.Empty));
        }

        /// <summary>
        /// 绩效获取调入量
        /// </summary>
        public DataSet GetMoveIn(DateTime beginTime, DateTime endTime, string targetHouse)
        {
            // Transfers into a warehouse use status 5 or 6 (Received and OnWay) and filter on
            // ConfirmTime instead of MakeTime. The target warehouse is matched against ToWhere.
            m_Command = "select * from Redeploy where RedeployType not in (3,4,5) and (status=6 or status=5) and ConfirmTime between '{0}' and '{1}'and ToWhere=@ToWhere ";
            m_Command = string.Format(m_Command, beginTime.ToString("s"), endTime.ToString("s"));
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command, new SqlParameter("@ToWhere", targetHouse ?? string.Empty));
        }
        /// <summary>
        /// 绩效获取调入量
        /// </summary>
        public DataSet GetMoveIn(string targetHouse)
        {
            // Same filter with no time range.
            m_Command = "select * from Redeploy where RedeployType not in (3,4,5) and (status=6 or status=5) and ToWhere=@ToWhere ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command, new SqlParameter("@ToWhere", targetHouse ?? string.Empty));
        }

        /// <summary>
        /// 根据调拨编号更新状态、快递单号，发出时间，发出人
        /// </summary>
        public bool UpdateMoveStatusAndExpressNote(string redeployNo, int toStatusId, int fromStatusId, string expressNote, string sendMan)
        {
            // The two status ids are formatted into the text as integers, and the remaining values
            // are sent as parameters. Because of the where status={1} test, the change is a
            // guarded transition: with toStatusId 6 and fromStatusId 2, the row changes only if it
            // is still at 2. sendTime takes the database server's clock, not the caller's.
            m_Command = "update Redeploy set status={0},ExpressNote=@ExpressNote,sendTime=getdate(),sendMan=@SendMan where status={1} and RedeployCode=@RedeployCode";
            m_Command = string.Format(m_Command, toStatusId, fromStatusId);
            int result = SqlHelper.ExecuteNonQuery(connString, CommandType.Text, m_Command,
                new SqlParameter("@ExpressNote", expressNote ?? string.Empty),
                new SqlParameter("@SendMan", sendMan ?? string.Empty),
                new SqlParameter("@RedeployCode", redeployNo ?? string.Empty));
            // Returns true only when exactly one row changed. Zero means the code was not found or
            // the order was no longer at fromStatusId, for example because another caller had
            // already moved it.
            return result == 1;
        }
        /// <summary>
        /// 根据调拨编号更新状态、收货人、收货时间
        /// </summary>
        public bool UpdateMoveStatus(string redeployNo, int toStatusId, int fromStatusId, string receiveMan)
        {
            // The same guarded status transition as UpdateMoveStatusAndExpressNote, but it records
            // the receiver and the server's receive time instead of the shipping data.
            m_Command = "update Redeploy set status={0},receiveTime=getdate(),receiveMan=@ReceiveMan where status={1} and RedeployCode=@RedeployCode";
            m_Command = string.Format(m_Command, toStatusId, fromStatusId);
            int result = SqlHelper.ExecuteNonQuery(connString, CommandType.Text, m_Command,
                new SqlParameter("@ReceiveMan", receiveMan ?? string.Empty),
                new SqlParameter("@RedeployCode", redeployNo ?? string.Empty));
            // False means no row was at fromStatusId with this code, so nothing was written.
            return result == 1;
        }

        /// <summary>
        /// 汇总查询所有调拨单（包括已从表里删除的）
        /// </summary>
        /// <param name="id">调拨单编码</param>
        /// <param name="sourceHouse">调出仓库</param>
        /// <param name="targetHouse">调入仓库</param>
        /// <param name="timeFlag">时间类型</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="typeID">调拨单类型</param>
        /// <param name="ioFalg">出库or入库</param>
        /// <returns>所有调拨单</returns>
        public DataSet ListByConditionAll(string id, string sourceHouse, string targetHouse, int timeFlag, DateTime beginTime, DateTime endTime, string productCode, int typeID, int ioFalg)
        {
            // Parameters are collected while the filters are added, so only placeholders that
            // appear in the final text are sent.
            var parameters = new List<SqlParameter>();
            // StatusName turns the numeric status into a Chinese label. A status without a branch,
            // such as 4 (DownConfirmed), gets an empty string. The three left joins keep orders
            // whose employee numbers have no Employee row; the name columns are then NULL.
            m_Command = @"select r.*,e.EmployeeName MakerName,e2.EmployeeName SourceByPeopleName,e3.EmployeeName TargetByPeopleName,
                        (case Status when -1 then '删除' when 0 then '未确认' when 1 then '经理审批' when 2 then '已出库' 
                        when 3 then '已入库' when 5 then '已收货' when 6 then  '调拨在途' else '' end) as StatusName
                        from Redeploy r 
                        left outer join Employee e on r.Bypeople=e.EmployeeNo 
                        left outer join Employee e2 on r.HouseAdmin = e2.EmployeeNo 
                        left outer join Employee e3 on r.TargetByPeople = e3.EmployeeNo ";
            // ioFalg 1 keeps statuses 3 and 5, and ioFalg 0 keeps status 2 and above. Any other
            // value adds no status filter, so orders with status -1 are returned as well. This
            // first branch has no leading space and relies on the trailing space of the select
            // text.
            if (ioFalg == 1)
                m_Command += "where r.RedeployType not in (3,4,5) and (r.status=3 or r.status=5)";
            else if (ioFalg == 0)
                m_Command += " where r.RedeployType not in (3,4,5) and r.status>=2";
            else
            {
                m_Command += " where r.RedeployType not in (3,4,5)";
            }
            // If an order code is given, all the filters in the else branch are skipped. Only the
            // type and status clause above still applies.
            if (!string.IsNullOrEmpty(id))
            {
                m_Command += " and RedeployCode=@RedeployCode";
                parameters.Add(new SqlParameter("@RedeployCode", id));
            }
            else
            {
                if (!string.IsNullOrEmpty(sourceHouse))
                {
                    m_Command += " and FromWhere=@FromWhere";
                    parameters.Add(new SqlParameter("@FromWhere", sourceHouse));
                }
                if (!string.IsNullOrEmpty(targetHouse))
                {
                    m_Command += " and ToWhere=@ToWhere";
                    parameters.Add(new SqlParameter("@ToWhere", targetHouse));
                }
                // timeFlag selects the date column: 0 MakeTime, 1 ConfirmTime, 2 SendTime, 3
                // ReceiveTime, 4 TargetInTime. Any other value adds no date filter. datediff with
                // d counts day boundaries, so a row made at any hour of the end day still matches,
                // even if endTime carries an earlier time.
                if (timeFlag == 0)
                {
                    m_Command += " and datediff(d,'" + beginTime.ToString("s") + "',MakeTime)>=0 and datediff(d,'" + endTime.ToString("s") + "',MakeTime)<=0";
                }
                else if (timeFlag == 1)
                {
                    m_Command += " and datediff(d,'" + beginTime.ToString("s") + "',ConfirmTime)>=0 and datediff(d,'" + endTime.ToString("s") + "',ConfirmTime)<=0";
                }
                else if (timeFlag == 2)
                {
                    m_Command += " and datediff(d,'" + beginTime.ToString("s") + "',SendTime)>=0 and datediff(d,'" + endTime.ToString("s") + "',SendTime)<=0";
                }
                else if (timeFlag == 3)
                {
                    m_Command += " and datediff(d,'" + beginTime.ToString("s") + "',ReceiveTime)>=0 and datediff(d,'" + endTime.ToString("s") + "',ReceiveTime)<=0";
                }
                else if (timeFlag == 4)
                {
                    m_Command += " and datediff(d,'" + beginTime.ToString("s") + "',TargetInTime)>=0 and datediff(d,'" + endTime.ToString("s") + "',TargetInTime)<=0";
                }
                // productCode must not be null, because Trim is called on it. A blank or all-space
                // code adds no product filter. An order matches if any of its detail lines has
                // that product.
                if (productCode.Trim().Length > 0)
                {
                    m_Command += " and RedeployCode in (select RedeployCode from RedeployDetail where ProductCode=@ProductCode)";
                    parameters.Add(new SqlParameter("@ProductCode", productCode));
                }
                // typeID is shifted down by one so that 0 can mean all types; for example, typeID
                // 3 filters RedeployType=2. Since typeID is an int, joining it into the text adds
                // only digits.
                if (typeID > 0)
                {
                    typeID--;
                    m_Command += " and RedeployType=" + typeID;
                }
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command, parameters.ToArray());
        }

        /// <summary>
        /// 查询调拨单
        /// </summary>
        /// <param name="id">调拨单编码</param>
        /// <param name="sourceHouse">调出仓库</param>
        /// <param name="targetHouse">调入仓库</param>
        /// <param name="timeFlag">时间类型</param>
        /// <param name="beginTime">开始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="typeID">调拨单类型</param>
        /// <param name="ioFalg">出库or入库</param>
        /// <returns>调拨单</returns>
        public DataSet ListByCondition(string id, string sourceHouse, string targetHouse, int timeFlag, DateTime beginTime, DateTime endTime, string productCode, int typeID, int ioFalg)
        {
            // A narrower form of ListByConditionAll without the StatusName column. Here any ioFalg
            // other than 1 falls through to the status>=2 filter, so orders at status -1 or 0
            // never appear.
            var parameters = new List<SqlParameter>();
            m_Command = @"select r.*,e.EmployeeName MakerName,e2.EmployeeName SourceByPeopleName,e3.EmployeeName TargetByPeopleName
from Redeploy r 
left outer join Employee e on r.Bypeople=e.EmployeeNo 
left outer join Employee e2 on r.HouseAdmin = e2.EmployeeNo 
left outer join Employee e3 on r.TargetByPeople = e3.EmployeeNo ";
            if (ioFalg == 1)
                m_Command += "where r.RedeployType not in (3,4,5) and (r.status=3 or r.status=5)";
            else
                m_Command += " where r.RedeployType not in (3,4,5) and r.status>=2";
            if (!string.IsNullOrEmpty(id))
            {
                m_Command += " and RedeployCode=@RedeployCode";
                parameters.Add(new SqlParameter("@RedeployCode", id));
            }
            else
            {
                if (!string.IsNullOrEmpty(sourceHouse))
                {
                    m_Command += " and FromWhere=@FromWhere";
                    parameters.Add(new SqlParameter("@FromWhere", sourceHouse));
                }
                if (!string.IsNullOrEmpty(targetHouse))
                {
                    m_Command += " and ToWhere=@ToWhere";
                    parameters.Add(new SqlParameter("@ToWhere", targetHouse));
                }
                // Only two date columns exist here: timeFlag 0 filters ConfirmTime and any other
                // value filters TargetInTime. When no code is given, a date range is therefore
                // always applied. The day-based datediff test works the same way as in
                // ListByConditionAll.
                if (timeFlag == 0)
                {
                    m_Command += " and datediff(d,'" + beginTime.ToString("s") + "',ConfirmTime)>=0 and datediff(d,'" + endTime.ToString("s") + "',ConfirmTime)<=0";
                }
                else
                {
                    m_Command += " and datediff(d,'" + beginTime.ToString("s") + "',TargetInTime)>=0 and datediff(d,'" + endTime.ToString("s") + "',TargetInTime)<=0";
                }
                // As in ListByConditionAll, productCode must not be null, and a positive typeID is
                // lowered by one before it is compared with RedeployType.
                if (productCode.Trim().Length > 0)
                {
                    m_Command += " and RedeployCode in (select RedeployCode from RedeployDetail where ProductCode=@ProductCode)";
                    parameters.Add(new SqlParameter("@ProductCode", productCode));
                }
                if (typeID > 0)
                {
                    typeID--;
                    m_Command += " and RedeployType=" + typeID;
                }
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command, parameters.ToArray());
        }

        /// <summary>
        /// 分公司经理审核，产生调拨出货单
        /// </summary>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="manager">经理姓名</param>
        public void ManagerAgree(string redeployCode, string manager)
        {
            // Manager approval step. Nothing is returned, so the caller gets no result beyond an
            // exception thrown during execution.
            m_Command = "ProcRedeployManagerAgree";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = redeployCode;
            pParameterCache[1].Value = manager;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 调出库管员审核，产生调拨分单
        /// </summary>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="houseAdmin">调出库管员</param>
        public bool StorageAgree(string redeployCode, string houseAdmin)
        {
            // Output index 2 reports whether the store approval succeeded. Convert.ToBoolean
            // throws if the procedure leaves that output NULL.
            m_Command = "ProcRedeployStorageAgree";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = redeployCode;
            pParameterCache[1].Value = houseAdmin;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            return Convert.ToBoolean(pParameterCache[2].Value);
        }

        /// <summary>
        /// 调拨入库
        /// </summary>
        /// <param name="oldCode">旧调拨单编码</param>
        /// <param name="houseAdmin">调入库管员</param>
        /// <param name="byPeople">制单人</param>
        /// <param name="remark">备注</param>
        public void RedeployIn(string oldCode, string houseAdmin, string byPeople, string remark)
        {
            // oldCode identifies the existing order to book into stock. The four inputs are bound
            // in this order and no output is read.
            m_Command = "ProcRedeployIn";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = oldCode;
            pParameterCache[1].Value = houseAdmin;
            pParameterCache[2].Value = byPeople;
            pParameterCache[3].Value = remark;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// status is sent as a plain int whose values follow RedeployStatus, for example 6 for
        /// OnWay.
        /// </summary>
        public DataSet ListByStatus(int status)
        {
            m_Command = "ProcRedeploySelectByStatus";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = status;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 调拨任务信息
        /// </summary>
        /// <param name="index">环境</param>
        public void RedeployAuto(int index)
        {
            // index is passed through to the job procedure unchanged, with no output read back.
            m_Command = "ProcStockRedeployAutoJob";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 查询调拨单基本类型
        /// </summary>
        /// <param name="index">查询模式</param>
        /// <param name="redeployNo">调拨单编码</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="districtCode">区域编码</param>
        /// <param name="redeployType">调拨单类型</param>
        /// <param name="status">调拨单状态</param>
        /// <returns>调拨单</returns>
        public DataSet QueryRedeployHeadInfo(RedeployQueryMode index, string redeployNo, string productCode, string districtCode, Type redeployType,RedeployStatus status)
        {
            // index, redeployType and status are nested enum values assigned directly to the
            // parameters, so their numbers reach the procedure as the cached parameter types
            // convert them. Type here means the nested enum, not System.Type.
            m_Command = "ProcStockRedeployQueryEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            pParameterCache[1].Value = redeployNo;
            pParameterCache[2].Value = productCode;
            pParameterCache[3].Value = districtCode;
            pParameterCache[4].Value = redeployType;
            pParameterCache[5].Value = status;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 查询调拨单基本类型
        /// </summary>
        /// <param name="index">查询模式</param>
        /// <param name="redeployNo">调拨单编码</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="districtCode">区域编码</param>
        /// <param name="redeployType">调拨单类型</param>
        /// <returns>调拨单</returns>
        public DataSet QueryRedeployHeadInfoAutoQuery(RedeployQueryMode index, string redeployNo, string productCode, string districtCode, Type redeployType)
        {
            // The same query shape as QueryRedeployHeadInfo with no status input, calling a
            // different procedure.
            m_Command = "ProcStockRedeployQueryAutoEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            pParameterCache[1].Value = redeployNo;
            pParameterCache[2].Value = productCode;
            pParameterCache[3].Value = districtCode;
            pParameterCache[4].Value = redeployType;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        ///  打印调拨单，更新打印次数统计
        /// </summary>
        /// <param name="redeployNo">调拨单编码</param>
        /// <param name="districtCode">区域编码</param>
        /// <param name="redeployType">调拨单类型</param>
        /// <returns>是否成功</returns>
        public bool UpdateReployPrintCount(string redeployNo, string districtCode, Type redeployType)
        {
            // Increments the print count of one order, identified by code, district and nested
            // Type value.
            m_Command = "ProcUpdateRedeployPrintCountEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = redeployNo;
            pParameterCache[1].Value = districtCode;
            pParameterCache[2].Value = redeployType;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            bool result;
            // bool.TryParse leaves result false when the output is NULL, whose text is empty, or
            // is not True or False. False therefore covers both a reported failure and a missing
            // answer.
            bool.TryParse(pParameterCache[3].Value.ToString(), out result);
            return result;
        }

        /// <summary>
        /// 调拨单数量的修正
        /// </summary>
        /// <param name="index">查询模式</param>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="quality">数量</param>
        /// <param name="locationNo">货位编码</param>
        /// <param name="locationNoNew">新货位编码</param>
        /// <param name="oper">操作人</param>
        /// <param name="result">返回值</param>
        /// <returns>是否成功</returns>
        public bool RedeployQualityModify(Type index, string redeployCode, string productCode, int quality, string locationNo, string locationNoNew, string oper, out int result)
        {
            // index is typed as the nested Type enum even though the parameter doc calls it a
            // query mode; it is bound to slot 0 as given.
            m_Command = "ProcStockRedeployDetailModifyEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            pParameterCache[1].Value = redeployCode;
            pParameterCache[2].Value = productCode;
            pParameterCache[3].Value = quality;
            pParameterCache[4].Value = locationNo;
            pParameterCache[5].Value = locationNoNew;
            pParameterCache[6].Value = oper;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            // Output 7 is a numeric code handed back through result. int.Parse throws a
            // FormatException if it comes back NULL, because DBNull turns into empty text. Output
            // 8 is the success flag.
            result = int.Parse(pParameterCache[7].Value.ToString());
            return Convert.ToBoolean(pParameterCache[8].Value);
        }

        /// <summary>
        /// 调拨入库
        /// </summary>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="houseAdmin">入库人</param>
        /// <returns>是否成功</returns>
        public bool RedeployStorage(string redeployCode, string houseAdmin)
        {
            // Output index 2 is the success flag, read with Convert.ToBoolean after execution.
            m_Command = "ProcRedeployStorageEx1";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = redeployCode;
            pParameterCache[1].Value = houseAdmin;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            return Convert.ToBoolean(pParameterCache[2].Value);
        }

        /// <summary>
        /// 获取调拨单号
        /// </summary>
        /// <param name="numberPrefix">基本单据类型</param>
        /// <param name="houseCode">仓库编码</param>
        /// <param name="length">长度</param>
        /// <returns>调拨单号</returns>
        public string GetSerialNumber(string numberPrefix, string houseCode, int length)
        {
            // Generates a document number from a prefix, a warehouse code and a length. Output
            // index 3 holds the result, which is returned as text.
            m_Command = "ProcNoGenerateGet2";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = numberPrefix;
            pParameterCache[1].Value = houseCode;
            pParameterCache[2].Value = length;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            return pParameterCache[3].Value.ToString();
        }

        /// <summary>
        /// 调拨单编辑方法
        /// </summary>
        /// <param name="mode">调拨模式</param>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="type">调拨单类型</param>
        /// <param name="districtCode">区域编码</param>
        /// <param name="fromWhere">调出仓库</param>
        /// <param name="maker">制单人</param>
        /// <param name="houseAdmin">调出库管理员</param>
        /// <param name="remark">备注</param>
        /// <returns>是否成功</returns>
        public bool Edit(RedeployEditMode mode, string redeployCode, int type, string districtCode, string fromWhere ,string maker, string houseAdmin, string remark)
        {
            // Edits an order header or a detail line, depending on mode, through one procedure.
            m_Command = "ProcStockRedeployEdit";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            // mode is cast to its int value, for example RedeployDetailInsert gives 3. The other
            // enum arguments in this class are passed without a cast.
            pParameterCache[0].Value = (int)mode;
            pParameterCache[1].Value = redeployCode;
            pParameterCache[2].Value = type;
            pParameterCache[3].Value = districtCode;
            pParameterCache[4].Value = fromWhere;
            pParameterCache[5].Value = fromWhere;
            pParameterCache[6].Value = maker;
            pParameterCache[7].Value = houseAdmin;
            pParameterCache[8].Value = remark;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            // Output index 9 is the success flag that follows the nine inputs.
            return Convert.ToBoolean(pParameterCache[9].Value);
        }

        /// <summary>
        /// 调拨单扫描插入方法(大转小)
        /// </summary>
        /// <param name="index">模式（添加或修改）</param>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="quality">应调拨数量</param>
        /// <param name="staff">操作人</param>
        /// <param name="ifDelete">是否删除</param>
        /// <returns>成功与否</returns>
        public bool InsertOneBigToSmall(int index, string redeployCode, string productCode, int quality, string staff, int ifDelete, out int iReturn)
        {
            // One scan of a product for a big-to-small order. index selects add or modify, and
            // ifDelete is passed as a number.
            m_Command = "ProcStockRedeployDetailEditBigToSmallEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            pParameterCache[1].Value = redeployCode;
            pParameterCache[2].Value = productCode;
            pParameterCache[3].Value = quality;
            pParameterCache[4].Value = staff;
            pParameterCache[5].Value = ifDelete;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            // Output 6 goes to iReturn through int.Parse, which throws if it comes back NULL.
            // Output 7 is the returned success flag.
            iReturn = int.Parse(pParameterCache[6].Value.ToString());
            return Convert.ToBoolean(pParameterCache[7].Value);
        }

        /// <summary>
        /// 调拨单扫描插入方法(小转大)
        /// </summary>
        /// <param name="index">模式（添加或修改）</param>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="quality">应调拨数量</param>
        /// <param name="staff">操作人</param>
        /// <param name="locationNo">库位编码</param>
        /// <param name="ifDelete">是否删除</param>
        /// <param name="iReturn">返回值</param>
        /// <returns>成功与否</returns>
        public bool InsertOneSmallToBig(int index, string redeployCode, string productCode, int quality, string staff, string locationNo, int ifDelete, out int iReturn)
        {
            // The small-to-big form also takes a location code, which moves the outputs to indexes
            // 7 (iReturn) and 8 (success).
            m_Command = "ProcStockRedeployDetailEditSmallToBigEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            pParameterCache[1].Value = redeployCode;
            pParameterCache[2].Value = productCode;
            pParameterCache[3].Value = quality;
            pParameterCache[4].Value = staff;
            pParameterCache[5].Value = locationNo;
            pParameterCache[6].Value = ifDelete;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            iReturn = int.Parse(pParameterCache[7].Value.ToString());
            return Convert.ToBoolean(pParameterCache[8].Value);
        }

        /// <summary>
        /// 调拨单查询
        /// </summary>
        /// <param name="index">查询模式</param>
        /// <param name="condition">查询条件</param>
        /// <returns>检索到的调拨单</returns>
        public DataSet QueryByCondition(int index, string condition)
        {
            m_Command = "ProcStockRedeployQueryByConditionEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            pParameterCache[1].Value = condition;
            // The parameters are discovered through connString, but the query runs on
            // readOnlyConnString. Both connections must therefore see the same procedure
            // signature.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 调拨单删除
        /// </summary>
        /// <param name="index">查询模式</param>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="deleteReason">删除理由</param>
        /// <param name="cancelBy">删除人</param>
        /// <returns>是否成功</returns>
        public bool RedeployDetailDelete(int index, string redeployCode, string deleteReason, string cancelBy)
        {
            // Deletes with a reason and the name of the person deleting; index selects the
            // procedure's mode. Output index 4 is the success flag.
            m_Command = "ProcStockRedeployDetailDeleteEx";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = index;
            pParameterCache[1].Value = redeployCode;
            pParameterCache[2].Value = deleteReason;
            pParameterCache[3].Value = cancelBy;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            return Convert.ToBoolean(pParameterCache[4].Value);
        }

        /// <summary>
        /// 通过商品和仓库查询调拨
        /// </summary>
        /// <param name="productCode">商品编码</param>
        /// <param name="houseCode">仓库编码</param>
        /// <returns>是否存在</returns>
        public bool QueryDepeloyByProductAndCity(string productCode,string houseCode)
        {
            // Run with ExecuteNonQuery even though it only asks a question. The answer, whether a
            // transfer exists for this product and warehouse, arrives in output index 2.
            m_Command = "ProcRedeployQueryByProductAndHouseCode";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = productCode;
            pParameterCache[1].Value = houseCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
            return Convert.ToBoolean(pParameterCache[2].Value);
        }

        /// <summary>
        /// 调拨下货确认
        /// </summary>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="byMan"> 操作人</param>
        public void RedeployDownConfirm(string redeployCode, string byMan)
        {
            // Confirms unloading for one order and records the operator. Nothing is returned.
            m_Command = "ProcRedeployDownConfirm";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = redeployCode;
            pParameterCache[1].Value = byMan;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 获取单据状态
        /// </summary>
        /// <param name="redeployCode">单据编码</param>
        /// <returns>状态</returns>
        public string GetStatus(string redeployCode)
        {
            // Only the Status column of the first matching row is used. The code is sent as a
            // 50-character parameter.
            m_Command = "select * from Redeploy where RedeployCode=@RedeployCode";
            var ds = new DataSet();
            var parms = new SqlParameter[]{
													   new SqlParameter("@RedeployCode",SqlDbType.NVarChar,50)};
            parms[0].Value = redeployCode;

            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command,parms);
            // With no matching row the method returns an empty string instead of a status number,
            // and callers can tell the two apart.
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["Status"].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 调拨单汇总数量修改
        /// </summary>
        /// <param name="redeployCode">调拨单编码</param>
        /// <param name="productCode">产品编码</param>
        /// <param name="upQuantity">白班上架数量</param>
        /// <param name="locationNo">库位编码</param>
        public void RedeployUpQuantityModify(string redeployCode, string productCode, int upQuantity, string locationNo)
        {
            // Writes the put-away quantity for one product and location on an order. No output is
            // read.
            m_Command = "ProcRedeployDetailUpQuantityModify";
            var pParameterCache = SqlHelperParameterCache.GetSpParameterSet(connString, m_Command);
            pParameterCache[0].Value = redeployCode;
            pParameterCache[1].Value = productCode;
            pParameterCache[2].Value = upQuantity;
            pParameterCache[3].Value = locationNo;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, m_Command, pParameterCache);
        }

        /// <summary>
        /// 查询调拨单
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>符合条件的调拨单</returns>
        public DataSet RedeployDiffQuery(string condition)
        {
            // condition is appended verbatim after the joins, so the caller supplies the whole
            // trailing clause, including its where keyword. DiffQuantity is UpQuantity minus
            // Quality, with a missing UpQuantity counted as 0: UpQuantity NULL and Quality 5 give
            // -5.
            m_Command = "select *,(isnull(rd.UpQuantity,0)-rd.Quality) as DiffQuantity from redeploydetail rd left join redeploy r "
                      +" on rd.RedeployCode=r.RedeployCode LEFT JOIN clothes c ON rd.ProductCode=c.ClothesCode " + condition;
            return SqlHelper.ExecuteDataset(connString,CommandType.Text,m_Command);
        }

        /// <summary>
        /// 获取SqlConnection对象
        /// </summary>
        /// <returns>CurrentConnection</returns>
        public SqlConnection GetConnection()
        {
            // Returns the same connection that AddByIunitWork runs on.
            return CurrentConnection;
        }

        /// <summary>
        /// 调拨单明细导出
        /// </summary>
        /// <param name="redeployCodeList">调拨单编码LIST</param>
        /// <returns>商品信息(调拨单编码,产品编码，产品名称，尺寸，下架数量，上架数量)</returns>
        public DataSet ExportRedeployDetail(string redeployCodeList)
        {
            var parameters = new List<SqlParameter>();
            var names = new List<string>();
            // Builds one parameter per code. The input 'A1', 'B2',, gives @RedeployCode0 = A1 and
            // @RedeployCode1 = B2, and the clause in(@RedeployCode0,@RedeployCode1). A null list
            // is treated as empty text.
            foreach (var item in (redeployCodeList ?? string.Empty).Split(','))
            {
                var code = item.Trim();
                if (code.Length == 0)
                    continue;
                // Spaces are trimmed first, then single quotes, so quoted and unquoted lists give
                // the same codes.
                code = code.Trim('\'');
                // Names are numbered by the current parameter count, so skipped empty pieces leave
                // no gaps in the numbering.
                var name = "@RedeployCode" + parameters.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, code));
            }
            // The Chinese column aliases become the export headings.
            m_Command = @"select RedeployCode as 调拨单号,ProductCode as 产品编码,ProductName as 产品名称,
						Size as  尺寸,Quality as 下架数量,UpQuantity  as 上架数量
						from redeploydetail where RedeployCode in(" + string.Join(",", names) + ")";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, m_Command, parameters.ToArray());
        }

        /// <summary>
        /// Edit casts this to int and sends it as the procedure's first argument.
        /// </summary>
        public enum RedeployEditMode
        {
            RedeployInsert = 1,
            RedeployUpdate = 2,
            RedeployDetailInsert = 3,
            RedeployDetailUpdate = 4
        }

        /// <summary>
        /// Sent as the first argument of QueryRedeployHeadInfo and QueryRedeployHeadInfoAutoQuery.
        /// </summary>
        public enum RedeployQueryMode
        {
            Redeploy = 1,
            RedeployDetailBigToSmall = 2,
            RedeployHead = 3,
            RedeployDetailQuery = 4,
            RedeployDetailSmallToBig = 5,
            RedeployDetailLocationQuery = 6,
            RedeployDetailBigToSmallEx=7
        }

        /// <summary>
        /// These numbers match the Status column: the labels in ListByConditionAll, the 1 and 2
        /// filter in GetMoveOut and the 5 and 6 filter in GetMoveIn. OnWay is 6 and Received is 5,
        /// so the declaration order is not the status order.
        /// </summary>
        public enum RedeployStatus
        {
            Del = -1,
            UnSure = 0,
            ManagerAgree = 1,
            StorageAgree = 2,
            Arrived = 3,
            DownConfirmed = 4,
            OnWay = 6,
            Received = 5
        }

        #region enum Types

        /// <summary>
        /// Because this nested enum is named Type, it hides System.Type inside this class. Its
        /// values 3, 4 and 5 are the ones the text queries exclude with RedeployType not in
        /// (3,4,5).
        /// </summary>
        public enum Type
        {
            Active = 0,
            ForOrders = 1,
            Distributive = 2,
            Auto = 3,
            ManuZtoO = 4,
            ManuOtoZ = 5
        }
        #endregion
    }
}
