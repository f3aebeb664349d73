/*
 * Stores and reads parcel records in the ParcelList and ParcelListDetail tables, together with the
 * abnormal-return rows and transfer-fee log tied to them. Simple calls run one stored procedure or
 * parameterised query on a connection built from connString. ParcelMakeBill, ParcelBillUpdate and
 * ParcelBillDelete instead open their own connection and run several statements inside one
 * transaction, which commits only when no step throws or reports failure. Every method writes its
 * command text to the inherited sql field before running it. Procedure parameters taken from
 * SqlHelperParameterCache are filled by position, so each index must match the procedure's
 * declared parameter order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Delivery.DTO;

namespace Selnotec.ERP.DAL.Delivery
{
    public class Parcel : DalBase
    {
        /// <summary>
        /// 建立包裹列表记录
        /// </summary>
        /// <param name="strParcelNo"></param>
        /// <param name="strHouseCode"></param>
        /// <param name="iDeliveryCompanyID"></param>
        /// <param name="iPaymentType"></param>
        /// <param name="strByPeople"></param>
        /// <returns>0:成功,1:失败,-1:异常</returns>
        public int InsertParcel(string strParcelNo, string strHouseCode, int iDeliveryCompanyID, int iPaymentType, string strByPeople)
        {
            // Slots 0 to 4 take the inputs, and slot 8 holds the result code read back after the
            // call; reordering the procedure's parameters would silently shift these assignments.
            sql = "ProcParcelListInsert";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = strParcelNo;
            _params[1].Value = strHouseCode;
            _params[2].Value = iDeliveryCompanyID;
            _params[3].Value = iPaymentType;
            _params[4].Value = strByPeople;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, _params);
            // The result is parsed from text, so a DBNull output becomes an empty string and
            // int.Parse throws FormatException instead of returning a code.
            return int.Parse(_params[8].Value.ToString());
        }

        /// <summary>
        /// 删除包裹记录
        /// </summary>
        /// <param name="strParcelNo"></param>
        public void DeleteParcel(string strParcelNo)
        {
            sql = "ProcParcelListDelete";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = strParcelNo;
            // The affected-row count from ExecuteNonQuery is discarded, so the caller cannot tell
            // whether any row matched the number.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, _params);
        }

        /// <summary>
        /// 修改包裹记录
        /// </summary>
        /// <param name="strParcelNo"></param>
        /// <param name="iDeliveryCompanyID"></param>
        /// <param name="iPaymentType"></param>
        /// <param name="strUpdateBy"></param>
        /// <param name="strRemark"></param>
        public void UpdateParcel(string strParcelNo, int iDeliveryCompanyID, int iPaymentType, string strUpdateBy, string strRemark)
        {
            // Slot 1 here is the delivery company, not the house code as in InsertParcel, so the
            // two methods' index lists differ.
            sql = "ProcParcelListUpdate";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            _params[0].Value = strParcelNo;
            _params[1].Value = iDeliveryCompanyID;
            _params[2].Value = iPaymentType;
            _params[3].Value = strUpdateBy;
            _params[4].Value = strRemark;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, _params);
        }

        /// <summary>
        /// 按条件查询包裹记录
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet GetParcelList(string condition)
        {
            sql = "ProcParcelListSelectByConditon1";
            SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            // The whole filter travels as one string value in slot 0.
            _params[0].Value = condition;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, _params);
        }

        /// <summary>
        /// 通过包裹单号明细查询
        /// </summary>
        /// <param name="parcelNo"></param>
        /// <returns></returns>
        public DataSet GetDetailByParcelNo(string parcelNo)
        {
            string _sql = "SELECT [ParcelListNo],[ProductCode],[ProductName],[Size],[Amount],[UnitPrice],[Unit],[DisposedAmount],[Status]  FROM [ParcelListDetail] WHERE ParcelListNo = @ParcelListNo";
            sql = _sql;
            // A null parcel number is sent as an empty string, so the query matches rows with an
            // empty ParcelListNo instead of failing.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@ParcelListNo", (object)parcelNo ?? string.Empty));
        }

        /// <summary>
        /// 按parcelNo查询详细
        /// </summary>
        /// <param name="parcelNo"></param>
        /// <returns></returns>
        public DataSet GetParcelDetailByNo(string parcelNo)
        {
            // Unlike GetDetailByParcelNo, this returns UnitPrice under the name SellPrice, adds a
            // constant empty Remark column and omits Unit, DisposedAmount and Status.
            string _sql = "SELECT ProductCode,ProductName,Size,Amount,UnitPrice SellPrice,'' Remark FROM ParcelListDetail  WHERE ParcelListNo = @ParcelListNo";
            sql = _sql;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@ParcelListNo", (object)parcelNo ?? string.Empty));
        }

        /// <summary>
        /// 生成包裹单
        /// </summary>
        /// <param name="parcelInfo"></param>
        /// <param name="lstParcelDetail"></param>
        /// <param name="ip"></param>
        public void ParcelMakeBill(ParcelDTO parcelInfo, IList<ParcelDetailDTO> lstParcelDetail, string ip)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // The header procedure and all detail inserts run on this one transaction, so a
                // failure in any detail also rolls back the header change; parameter sets are
                // looked up through connString but executed through trans.
                SqlTransaction trans = conn.BeginTransaction();
                try
                {
                    //修改包裹列表
                    sql = "ProcReturnAbnormityMakeBill";
                    // Slots 0 to 8 are inputs in declared order, and slot 9 is the success flag
                    // read after the call.
                    SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                    _params[0].Value = parcelInfo.BatchNo;
                    _params[1].Value = parcelInfo.ParcelNo;
                    _params[2].Value = parcelInfo.MakeBillBy;
                    _params[3].Value = parcelInfo.Phone;
                    _params[4].Value = parcelInfo.MobilePhone;
                    _params[5].Value = parcelInfo.ServiceRemark;
                    _params[6].Value = ip;
                    _params[7].Value = parcelInfo.TransferFee;
                    _params[8].Value = parcelInfo.IsUnClear;
                    SqlHelper.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, _params);
                    // When the procedure reports failure through slot 9, the method rolls back and
                    // throws, so the caller knows that nothing was saved.
                    if (!Convert.ToBoolean(_params[9].Value))
                    {
                        throw new DataException("ProcReturnAbnormityMakeBill reported failure.");
                    }

                    //插入包裹清单
                    sql = "ProcParcelDetailInsert";
                    SqlParameter[] _params1 = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                    // One parameter array is reused for every detail, and each pass overwrites
                    // slots 0 to 8 before the call. An empty list commits the header change alone,
                    // while a null list throws NullReferenceException inside the try and rolls
                    // back.
                    foreach (ParcelDetailDTO obj in lstParcelDetail)
                    {
                        _params1[0].Value = obj.ParcelNo;
                        _params1[1].Value = obj.ProductId;
                        _params1[2].Value = obj.ProductName;
                        _params1[3].Value = obj.Size;
                        _params1[4].Value = obj.Amount;
                        _params1[5].Value = obj.UnitPrice;
                        _params1[6].Value = obj.Unit;
                        _params1[7].Value = parcelInfo.BatchNo;
                        // Slot 8 is true here and false in ParcelBillUpdate; it is the only input
                        // that differs between the two callers of ProcParcelDetailInsert.
                        _params1[8].Value = true;
                        SqlHelper.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, _params1);
                        // Convert.ToBoolean returns false for a null value and throws
                        // InvalidCastException for DBNull, so either case ends in rollback.
                        if (!Convert.ToBoolean(_params1[9].Value))
                        {
                            throw new DataException("ProcParcelDetailInsert reported failure.");
                        }
                    }
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    // The bare throw rethrows the original exception with its stack trace, and the
                    // using block then closes the connection.
                    throw;
                }
            }
        }

        /// <summary>
        /// One text batch updates the ParcelList contact fields, stamps the matching
        /// ReturnBatchDetailAbnormity rows and deletes every detail row of the parcel. The loop
        /// then reinserts the supplied details, so the list fully replaces the old detail set, and
        /// both phases share one transaction.
        /// </summary>
        public void ParcelBillUpdate(ParcelDTO parcelInfo, IList<ParcelDetailDTO> lstParcelDetail)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                System.Text.StringBuilder strbSql = new System.Text.StringBuilder();
                // The three statements run as one command before the insert loop, so the delete
                // cannot remove the freshly inserted rows.
                strbSql.AppendLine(ParcelBillUpdateText);
                strbSql.AppendLine(ReturnBatchDetailAbnormalUpdate);
                strbSql.AppendLine(ParcelDetailDeleteByParcelNo);
                // Null DTO fields are sent as empty strings, so this update stores '' rather than
                // NULL in Phone, MobilePhone and ServiceRemark; @BatchNo is used only by the
                // ReturnBatchDetailAbnormity update.
                SqlParameter[] textParams = new SqlParameter[] {
                    new SqlParameter("@Phone", (object)parcelInfo.Phone ?? string.Empty),
                    new SqlParameter("@MobilePhone", (object)parcelInfo.MobilePhone ?? string.Empty),
                    new SqlParameter("@ServiceRemark", (object)parcelInfo.ServiceRemark ?? string.Empty),
                    new SqlParameter("@UpdateBy", (object)parcelInfo.UpdateBy ?? string.Empty),
                    new SqlParameter("@BatchNo", (object)parcelInfo.BatchNo ?? string.Empty),
                    new SqlParameter("@ParcelListNo", (object)parcelInfo.ParcelNo ?? string.Empty)
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(trans, CommandType.Text, strbSql.ToString(), textParams);

                    sql = "ProcParcelDetailInsert";
                    SqlParameter[] _params = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                    foreach (ParcelDetailDTO obj in lstParcelDetail)
                    {
                        // Each detail carries its own ParcelNo while the delete uses
                        // parcelInfo.ParcelNo, so a detail whose number differs from the header is
                        // inserted under that other parcel.
                        _params[0].Value = obj.ParcelNo;
                        _params[1].Value = obj.ProductId;
                        _params[2].Value = obj.ProductName;
                        _params[3].Value = obj.Size;
                        _params[4].Value = obj.Amount;
                        _params[5].Value = obj.UnitPrice;
                        _params[6].Value = obj.Unit;
                        _params[7].Value = parcelInfo.BatchNo;
                        _params[8].Value = false;
                        // The success flag is checked here, as in ParcelMakeBill.
                        SqlHelper.ExecuteNonQuery(trans, CommandType.StoredProcedure, sql, _params);
                        if (!Convert.ToBoolean(_params[9].Value))
                        {
                            throw new DataException("ProcParcelDetailInsert reported failure.");
                        }
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Copies the parcel's current fee and refund columns from ParcelList into the log with
        /// Action 1, so it must run before ParcelBillDeleteText clears those columns.
        /// </summary>
        private const string ParcelBillLogText = "insert into ParcelTransferFeeLog([Action],ParcelListNo,logBy,LogTime,Ip,TransferFee,IsUnClear,RefundOrderId,IsRefund) (select 1,ParcelListNo,@LogBy,getdate(),@Ip,TransferFee,IsUnClear,RefundOrderId,IsRefund from parcelList where ParcelListNo=@ParcelListNo)";
        /// <summary>
        /// Keeps the ParcelList row: it resets Status to '0', sets the bill, fee and refund fields
        /// to NULL and sets IsRefund to 0.
        /// </summary>
        private const string ParcelBillDeleteText = "UPDATE ParcelList SET Phone = NULL,MobilePhone=NULL,Status='0',MakeBillBy=NULL,MakeBillTime=NULL,ServiceRemark=NULL,TransferFee=NULL,IsUnClear=NULL,RefundOrderId=NULL,IsRefund=0 WHERE ParcelListNo=@ParcelListNo";
        /// <summary>
        /// Only abnormal-return rows with Status 1 are removed; rows in other states remain.
        /// </summary>
        private const string ReturnBatchDetailAbnormalDel = "DELETE FROM ReturnBatchDetailAbnormity WHERE ParcelListNo=@ParcelListNo AND Status = 1";
        private const string ParcelBillUpdateText = "UPDATE ParcelList SET Phone = @Phone,MobilePhone=@MobilePhone,ServiceRemark=@ServiceRemark,UpdateBy=@UpdateBy,UpdateTime=GetDate() WHERE ParcelListNo = @ParcelListNo";
        /// <summary>
        /// Shared by ParcelBillUpdate and ParcelBillDelete; it removes every detail row of the
        /// parcel.
        /// </summary>
        private const string ParcelDetailDeleteByParcelNo = "DELETE FROM ParcelListDetail WHERE ParcelListNo = @ParcelListNo";
        private const string ReturnBatchDetailAbnormalUpdate = "UPDATE ReturnBatchDetailAbnormity SET UpdateMan = @UpdateBy,UpdateTime=GetDate() WHERE BatchNo = @BatchNo AND ParcelListNo = @ParcelListNo";

        /// <summary>
        /// Undoes a parcel bill in one transaction by logging the current fee data, resetting the
        /// ParcelList row, dropping Status 1 abnormal rows and deleting all detail rows. A parcel
        /// number that matches nothing still commits, with no rows changed.
        /// </summary>
        public void ParcelBillDelete(string parcelNo, string oper, string ip)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction trans = conn.BeginTransaction();
                System.Text.StringBuilder strbSql = new System.Text.StringBuilder();
                // Append order is execution order; moving the log insert after the reset would log
                // NULL fees.
                strbSql.AppendLine(ParcelBillLogText);
                strbSql.AppendLine(ParcelBillDeleteText);
                strbSql.AppendLine(ReturnBatchDetailAbnormalDel);
                strbSql.AppendLine(ParcelDetailDeleteByParcelNo);
                // @LogBy and @Ip are read only by the log insert, and @ParcelListNo is used by all
                // four statements.
                SqlParameter[] textParams = new SqlParameter[] {
                    new SqlParameter("@LogBy", (object)oper ?? string.Empty),
                    new SqlParameter("@Ip", (object)ip ?? string.Empty),
                    new SqlParameter("@ParcelListNo", (object)parcelNo ?? string.Empty)
                };
                try
                {
                    SqlHelper.ExecuteNonQuery(trans, CommandType.Text, strbSql.ToString(), textParams);
                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 在途包裹查询
        /// </summary>
        /// <param name="productCode"></param>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public bool GetParcelExistByProductAndHouse(string productCode, string houseCode)
        {
            // Counts status 1 parcels in the given house that contain the product. Both values are
            // trimmed and their single quotes doubled before being placed inside the literals, so
            // A'B becomes 'A''B'. A null argument throws NullReferenceException at Trim, and the
            // nolock hints read without taking shared locks.
            sql = "select count(0) from ParcelList pl(nolock) "
                 + "join ParcelListDetail pd(nolock) on pl.parcelListNo=pd.parcelListNo "
                 + "where pl.status=1 and pl.housecode='" + houseCode.Trim().Replace("'", "''") + "' and pd.productCode='" + productCode.Trim().Replace("'", "''") + "'";
            object _obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql);
            // count(0) returns an int, so for example 3 matching rows give true and 0 gives false.
            int? result = _obj as int?;
            return result != 0;
        }

        public void UpdateParcelRefundInfo(string parcelNo, bool isRefund, string refundOrderId)
        {
            sql = "UPDATE ParcelList SET RefundOrderId = @RefundOrderId,IsRefund = @IsRefund WHERE ParcelListNo = @ParcelListNo";
            // A null or empty value, or the text NULL in any case with surrounding spaces such as
            // ' null ', stores database NULL. Any other value is stored trimmed, so a value of
            // only spaces stores an empty string.
            object refundValue = string.IsNullOrEmpty(refundOrderId) || refundOrderId.Trim().Equals("NULL", StringComparison.OrdinalIgnoreCase)
                ? (object)DBNull.Value : refundOrderId.Trim();
            SqlParameter[] _params = new SqlParameter[] {
                new SqlParameter("@RefundOrderId", refundValue),
                new SqlParameter("@IsRefund", isRefund ? 1 : 0),
                new SqlParameter("@ParcelListNo", (object)parcelNo ?? string.Empty)
            };
            // This runs through CurrentConnection instead of a connection built from connString.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql, _params);
        }
    }
}
