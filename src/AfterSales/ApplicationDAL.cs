/*
 * Reads and writes after-sales applications (returns and exchanges), their detail lines and their
 * exception letters in SQL Server, using SqlParameter arrays and the
 * Microsoft.ApplicationBlocks.Data SqlHelper. Creating or modifying an application writes the
 * header first, then the return lines, then the exchange lines (for exchanges only), which point
 * back to the ids generated for those return lines, and finally a price-change log entry. Loading
 * runs in the same order: header row, return lines, then exchange lines, so each exchange line can
 * find its return line by id. Most methods put their SQL text or procedure name into the inherited
 * strProc field just before running it. Each method picks its own connection: the inherited
 * CurrentConnection, connString, or readOnlyConnString.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using Selnotec.ERP.DAL.Order.AfterSales;
using Selnotec.Services.AfterSales;
using Selnotec.Services.AfterSales.DTO;
using Selnotec.Services.Financy;
using Selnotec.Services.Legacy.AfterSales.DTO;
using Selnotec.Services.Legacy.AfterSales.Faults;
using Selnotec.Services.Legacy.AfterSales.ReturnExchangeQuery;
using Selnotec.Services.Order.AfterSales;
using Selnotec.Services.Order.DTO;
using Selnotec.ERP.DAL.AfterSales;
using Selnotec.Services.Common.DTO;
using System.Data;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.AfterSales
{
    /// <summary>
    /// 受理单的数据访问类
    /// </summary>
    public class ApplicationDAL : DalBase
    {
        /// <summary>
        /// A separate data-access object that only Cancel uses. Cancel calls its
        /// ModifyOrderForOrder on the replacement order once the application has been marked
        /// cancelled. Each ApplicationDAL instance creates its own copy when it is constructed.
        /// </summary>
        private readonly AfterSalesDAL afterSalesDAL = new AfterSalesDAL();

        #region IApplicationDAL 成员

        /// <summary>
        /// 增加受理单
        /// </summary>
        /// <param name="application"></param>
        public void Add(ApplicationDTO application)
        {
            // Creation runs in three strict phases. The header insert returns the new application
            // code, that code is copied onto the DTO, and only then are the detail lines and the
            // price log written. Each of those later rows is keyed by the code.
            strProc = @"ProcAcceptFormInsertEx3";
            SqlParameter[] spParms = GetApplicationParms(application);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strProc, spParms);
            // The value comes from the output @AcceptCode and can only be read after
            // ExecuteNonQuery has returned. If the procedure leaves the output unset, Value is
            // DBNull and ToString gives an empty string, which AddDetails would then copy onto
            // every detail line.
            application.Id = spParms[0].Value.ToString();
            // AddDetails also changes the detail DTOs in place. After Add returns, callers can
            // read the application code from ApplicationID on every line and the generated LineId
            // on every return line.
            AddDetails(application);
        }

        /// <summary>
        /// 添加受理单详情
        /// </summary>
        /// <param name="application"></param>
        private void AddDetails(ApplicationDTO application)
        {
            // Return lines are inserted first, and each one receives the database LineId from the
            // procedure. Exchange lines inserted below send ReturnItem.LineId as their related
            // line id, so those ids must already be set when the exchange loop runs. Reversing the
            // two loops would send whatever LineId the DTOs held beforehand.
            foreach (ApplicationReturnDetailDTO returnDetail in application.ReturnDetails)
            {
                // The application code is stamped onto each line here rather than by the caller.
                // Lines built before the header had a code still end up filed under the right
                // application.
                returnDetail.ApplicationID = application.Id;
                // The LineId returned by AddReturnDetail replaces whatever the DTO held. It is 0
                // when the procedure hands no id back.
                returnDetail.LineId = AddReturnDetail(returnDetail);
            }
            // Exchange lines are written only when ReturnType equals the Exchange value of
            // ApplicationReturnType. For any other return type the ExchangeDetails collection is
            // ignored, even if it has entries.
            if (application.ReturnType == (int)ApplicationReturnType.Exchange)
            {
                foreach (ApplicationExchangeDetailDTO exchangeDetail in application.ExchangeDetails)
                {
                    exchangeDetail.ApplicationID = application.Id;
                    AddExchangeDetail(exchangeDetail);
                }
            }
            // The price log runs last so that its AcceptLog row carries the final application
            // code. It writes nothing when no price was changed.
            SavePriceModification(application);
        }

        /// <summary>
        /// 记录调价日志
        /// </summary>
        /// <param name="application"></param>
        private void SavePriceModification(ApplicationDTO application)
        {
            // An empty PriceChangeLog writes no log row at all. The list itself must not be null,
            // because Count is read directly.
            if (application.PriceChangeLog.Count == 0) return;
            StringBuilder log = new StringBuilder();
            foreach (PriceChangeLogDTO pcLog in application.PriceChangeLog)
            {
                // Each changed SKU adds one segment, all inside a single log entry. For example,
                // Sku A1 going from 100 to 80 and Sku B2 going from 50 to 45 give the text
                // A1由100改为80;B2由50改为45;.
                log.AppendFormat("{0}由{1}改为{2};", pcLog.Sku, pcLog.OrigPrice, pcLog.NewPrice);
            }
            // The operator's Id goes into the csNo argument of AddLog, so it lands in
            // AcceptLog.Operator. GetApplicationLog later joins that column against
            // Employee.EmployeeNo to show a name.
            AddLog(application.Id, (int)ApplicationOprerationType.ModificationPrice, application.Operator.Id, application.Operator.IP, log.ToString());
        }

        /// <summary>
        /// 获取参数，创建受理单时使用
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        private static SqlParameter[] GetApplicationParms(ApplicationDTO application)
        {
            // The order matters: Add reads the generated code from index 0, so @AcceptCode must
            // stay first. It is an output: the procedure assigns the new application code and
            // hands it back through this parameter, and the detail lines are then written under
            // that code.
            return new SqlParameter[]
                       {
                           new SqlParameter("@AcceptCode", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output },
                           new SqlParameter("@AcceptType", application.ApplicationType),
                           new SqlParameter("@ReturnType", application.ReturnType),
                           new SqlParameter("@FormCode", application.OrderId),
                           new SqlParameter("@UserID", application.UserId),
                           new SqlParameter("@Province", application.DeliveryInfo.Province),
                           new SqlParameter("@City", application.DeliveryInfo.City),
                           new SqlParameter("@Area", application.DeliveryInfo.Area),
                           new SqlParameter("@Addressee", application.DeliveryInfo.Addressee),
                           new SqlParameter("@Phone", application.DeliveryInfo.Phone),
                           new SqlParameter("@MobilePhone", application.DeliveryInfo.MobilePhone),
                           new SqlParameter("@Address", application.DeliveryInfo.Address),
                           new SqlParameter("@Postalcode", application.DeliveryInfo.Postalcode),
                           new SqlParameter("@ReceiveTime", application.DeliveryInfo.ReceiveTime),
                           new SqlParameter("@Remarks", application.Remarks),
                           new SqlParameter("@ReturnSum", application.ReturnSum),
                           new SqlParameter("@ExchangeSum", application.ExchangeSum),
                           new SqlParameter("@Recorder", application.Recorder),
                           new SqlParameter("@Status", application.Status),
                           new SqlParameter("@ReasonID", application.ReasonId),
                           new SqlParameter("@Reason", application.Reason),
                           new SqlParameter("@TransferID", application.DeliveryInfo.DeliveryTypeId),
                           new SqlParameter("@PaymentTypeID", application.PaymentTypeId),
                           new SqlParameter("@HouseCode", application.DeliveryInfo.WareHouseId),
                           new SqlParameter("@UpdateTime", application.UpdateTime),
                           new SqlParameter("@IsPayByCarriage", application.IsPayByCarriage),
                           new SqlParameter("@IsManualHandling", application.IsManualHandling),
                           new SqlParameter("@PromotionDeductions", application.PromotionDeductions),
                           new SqlParameter("@FreightDeductions", application.FreightDeductions),
                           new SqlParameter("@ReturnPoints", application.ReturnPoints),
                           new SqlParameter("@CalcPriceType", application.CalcPriceType),
                           new SqlParameter("@ExpressCompanyId", application.DeliveryInfo.ExpressCompanyId),
                           new SqlParameter("@ReturnCash", application.ReturnCash),
                           new SqlParameter("@CallBefore", application.DeliveryInfo.CallBefore),
                           new SqlParameter("@AreaId", application.DeliveryInfo.AreaId),
                           new SqlParameter("@ExchangePoints", application.ExchangePoints),
                           new SqlParameter("@BalancePay", application.BalancePay),
                           new SqlParameter("@CODTypeId", application.CODTypeId),
                       };
        }

        /// <summary>
        /// 修改受理单
        /// </summary>
        /// <param name="application"></param>
        public void Modify(ApplicationDTO application)
        {
            // Modification reuses the creation flow, except that no code is generated. The header
            // is updated under the existing AcceptCode, then AddDetails runs exactly as in Add: it
            // inserts the DTO's return and exchange lines through the insert procedure and logs
            // any price changes.
            strProc = @"ProcAcceptFormUpdateEx2";
            // Unlike creation, every parameter here is an input. application.Id must therefore
            // already hold the code of an existing application.
            SqlParameter[] spParms = GetApplicationUpdateParms(application);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strProc, spParms);
            AddDetails(application);
        }

        /// <summary>
        /// 获取更新受理单需要的参数
        /// </summary>
        /// <param name="application"></param>
        /// <returns></returns>
        private static SqlParameter[] GetApplicationUpdateParms(ApplicationDTO application)
        {
            // The update sends no @FormCode, @UserID, @ReceiveTime, @Status or @UpdateTime, so
            // Modify never writes those header fields. The remaining parameters get explicit SQL
            // types and sizes, where the insert list lets SqlParameter infer them.
            List<SqlParameter> l = new List<SqlParameter>();
            SqlParameter temp;
            // Sent as an input VarChar(20), the same width as the output code that creation
            // returns, so any code produced by Add fits.
            temp = new SqlParameter("@AcceptCode", SqlDbType.VarChar, 20);
            temp.Value = application.Id;
            l.Add(temp);
            SqlParameter temp2;
            temp2 = new SqlParameter("@ReturnType", SqlDbType.TinyInt);
            temp2.Value = application.ReturnType;
            l.Add(temp2);
            SqlParameter temp3;
            temp3 = new SqlParameter("@AcceptType", SqlDbType.TinyInt);
            temp3.Value = application.ApplicationType;
            l.Add(temp3);
            SqlParameter temp5;
            // For input strings, ADO.NET sends at most Size characters. A 25-character province
            // would reach the procedure as its first 20 characters, and the same rule applies to
            // every sized text parameter below.
            temp5 = new SqlParameter("@Province", SqlDbType.NVarChar, 20);
            temp5.Value = application.DeliveryInfo.Province;
            l.Add(temp5);
            SqlParameter temp6;
            temp6 = new SqlParameter("@City", SqlDbType.NVarChar, 20);
            temp6.Value = application.DeliveryInfo.City;
            l.Add(temp6);
            SqlParameter temp8;
            temp8 = new SqlParameter("@Area", SqlDbType.NVarChar, 20);
            temp8.Value = application.DeliveryInfo.Area;
            l.Add(temp8);
            SqlParameter temp9;
            temp9 = new SqlParameter("@Addressee", SqlDbType.NVarChar, 20);
            temp9.Value = application.DeliveryInfo.Addressee;
            l.Add(temp9);
            SqlParameter temp10;
            temp10 = new SqlParameter("@Phone", SqlDbType.VarChar, 20);
            temp10.Value = application.DeliveryInfo.Phone;
            l.Add(temp10);
            SqlParameter temp11;
            temp11 = new SqlParameter("@MobilePhone", SqlDbType.VarChar, 20);
            temp11.Value = application.DeliveryInfo.MobilePhone;
            l.Add(temp11);
            SqlParameter temp12;
            temp12 = new SqlParameter("@Address", SqlDbType.NVarChar, 100);
            temp12.Value = application.DeliveryInfo.Address;
            l.Add(temp12);
            SqlParameter temp13;
            // Postal codes are limited to six characters by this size.
            temp13 = new SqlParameter("@Postalcode", SqlDbType.VarChar, 6);
            temp13.Value = application.DeliveryInfo.Postalcode;
            l.Add(temp13);
            SqlParameter temp16;
            temp16 = new SqlParameter("@Remarks", SqlDbType.NVarChar, 500);
            temp16.Value = application.Remarks;
            l.Add(temp16);
            SqlParameter temp17;
            // decimal(18,2) allows up to 16 integer digits and two decimal places. The other
            // header amounts that use these settings (ExchangeSum, PromotionDeductions) share that
            // range.
            temp17 = new SqlParameter("@ReturnSum", SqlDbType.Decimal);
            temp17.Precision = 18;
            temp17.Scale = 2;
            temp17.Value = application.ReturnSum;
            l.Add(temp17);
            SqlParameter temp18;
            temp18 = new SqlParameter("@ExchangeSum", SqlDbType.Decimal);
            temp18.Precision = 18;
            temp18.Scale = 2;
            temp18.Value = application.ExchangeSum;
            l.Add(temp18);
            SqlParameter temp19;
            temp19 = new SqlParameter("@Recorder", SqlDbType.NVarChar, 20);
            temp19.Value = application.Recorder;
            l.Add(temp19);
            SqlParameter temp22;
            // ReasonID is VarChar(4) here, while the insert list sends it without a size.
            // TransferID and PaymentTypeID below are fixed Char(2), so shorter codes are padded by
            // the server's char semantics.
            temp22 = new SqlParameter("@ReasonID", SqlDbType.VarChar, 4);
            temp22.Value = application.ReasonId;
            l.Add(temp22);
            SqlParameter temp23;
            temp23 = new SqlParameter("@Reason", SqlDbType.NVarChar, 100);
            temp23.Value = application.Reason;
            l.Add(temp23);
            SqlParameter temp24;
            temp24 = new SqlParameter("@TransferID", SqlDbType.Char, 2);
            temp24.Value = application.DeliveryInfo.DeliveryTypeId;
            l.Add(temp24);
            SqlParameter temp25;
            temp25 = new SqlParameter("@PaymentTypeID", SqlDbType.Char, 2);
            temp25.Value = application.PaymentTypeId;
            l.Add(temp25);
            SqlParameter temp26;
            temp26 = new SqlParameter("@HouseCode", SqlDbType.VarChar, 4);
            temp26.Value = application.DeliveryInfo.WareHouseId;
            l.Add(temp26);
            // From here the temp variable is reused. Each assignment creates a new SqlParameter
            // before it is added, so the entries already in the list are not changed.
            temp = new SqlParameter("@IsPayByCarriage", SqlDbType.Bit);
            temp.Value = application.IsPayByCarriage;
            l.Add(temp);
            temp = new SqlParameter("@IsManualHandling", SqlDbType.Bit);
            temp.Value = application.IsManualHandling;
            l.Add(temp);
            temp = new SqlParameter("@PromotionDeductions", SqlDbType.Decimal);
            temp.Precision = 18;
            temp.Scale = 2;
            temp.Value = application.PromotionDeductions;
            l.Add(temp);
            // FreightDeductions uses decimal(6,3), unlike the other amounts. That allows at most
            // three integer digits and three decimals, so the largest value it can carry is
            // 999.999.
            temp = new SqlParameter("@FreightDeductions", SqlDbType.Decimal);
            temp.Precision = 6;
            temp.Scale = 3;
            temp.Value = application.FreightDeductions;
            l.Add(temp);
            temp = new SqlParameter("@ReturnPoints", SqlDbType.Int);
            temp.Value = application.ReturnPoints;
            l.Add(temp);
            temp = new SqlParameter("@CalcPriceType", SqlDbType.SmallInt);
            temp.Value = application.CalcPriceType;
            l.Add(temp);
            temp = new SqlParameter("@ExpressCompanyId", SqlDbType.Int);
            temp.Value = application.DeliveryInfo.ExpressCompanyId;
            l.Add(temp);
            // The last six parameters let SqlParameter infer their SQL types from the CLR values.
            // The insert list does the same for every parameter after its first.
            l.Add(new SqlParameter("@CallBefore", application.DeliveryInfo.CallBefore));
            l.Add(new SqlParameter("@ReturnCash", application.ReturnCash));
            l.Add(new SqlParameter("@AreaId", application.DeliveryInfo.AreaId));
            l.Add(new SqlParameter("@ExchangePoints", application.ExchangePoints));
            l.Add(new SqlParameter("@BalancePay", application.BalancePay));
            l.Add(new SqlParameter("@CODTypeId", application.CODTypeId));
            return l.ToArray();
        }

        /// <summary>
        /// 添加受理单换货参数
        /// </summary>
        /// <param name="exchangeDetail"></param>
        private void AddExchangeDetail(ApplicationExchangeDetailDTO exchangeDetail)
        {
            // Exchange lines go through the same insert procedure as return lines. They are told
            // apart only by the @Direction value "1", and their @RelateItemId points at the return
            // line they replace.
            strProc = @"ProcAcceptDetailInsert";
            SqlParameter[] spParms = GetParmsDetails(exchangeDetail);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strProc, spParms);
        }

        /// <summary>
        /// 添加受理单退货参数
        /// </summary>
        /// <param name="returnDetail"></param>
        /// <returns></returns>
        private long AddReturnDetail(ApplicationReturnDetailDTO returnDetail)
        {
            strProc = @"ProcAcceptDetailInsert";
            SqlParameter[] spParms = GetParmsDetails(returnDetail);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strProc, spParms);
            // @LineId comes back holding the procedure's new line id. The as-cast gives null for
            // DBNull or for any value that is not a long, and that null becomes 0. For example, a
            // returned 5012 gives LineId 5012, while an unset output gives 0.
            return (spParms[0].Value as long?) ?? 0;
        }

        /// <summary>
        /// 获取创建受理单详情时需要的参数，退货
        /// </summary>
        /// <param name="returnDetail"></param>
        /// <returns></returns>
        private SqlParameter[] GetParmsDetails(ApplicationReturnDetailDTO returnDetail)
        {
            // @LineId is InputOutput with no Value assigned, and the procedure writes the new line
            // id back into it. It must stay at index 0, because AddReturnDetail reads spParms[0]
            // after the call.
            SqlParameter linedIdParam = new SqlParameter("@LineId", SqlDbType.BigInt);
            linedIdParam.Direction = ParameterDirection.InputOutput;
            // Return lines always send @Direction "0", @RelateItemId 0 and an empty
            // @SpecialOfferType. They carry their own reason id and remarks, which exchange lines
            // send as empty strings.
            return new SqlParameter[]
                       {
                           linedIdParam,
                           new SqlParameter("@AcceptCode", returnDetail.ApplicationID),
                           new SqlParameter("@Direction","0"),//0:退货明细，1:换货明细
                           new SqlParameter("@OrderLineId",returnDetail.OrderLineId),
                           new SqlParameter("@ProductCode", returnDetail.SKUId),
                           new SqlParameter("@SuitCode", returnDetail.SuitId),
                           new SqlParameter("@SuitRowNo", returnDetail.SuitSerial),
                           new SqlParameter("@ProductName", returnDetail.ProductName),
                           new SqlParameter("@Unit", returnDetail.Unit),
                           new SqlParameter("@Size", returnDetail.Size),
                           new SqlParameter("@Amount", returnDetail.Amount),
                           new SqlParameter("@SellPrice", returnDetail.SellPrice),
                           new SqlParameter("@Discount", returnDetail.Discount),
                           new SqlParameter("@Points", returnDetail.Points),
                           new SqlParameter("@RelateItemId",SqlDbType.BigInt){Value = 0},
                           new SqlParameter("@ReasonID",returnDetail.ReasonId),
                           new SqlParameter("@Remarks", returnDetail.Remarks),
                           new SqlParameter("@PointsEarned", returnDetail.PointsEarned),
                           new SqlParameter("@SpecialOfferType",""),
                       };
        }

        /// <summary>
        /// 获取创建受理单详情时需要的参数，换货
        /// </summary>
        /// <param name="exchangeDetail"></param>
        /// <returns></returns>
        private SqlParameter[] GetParmsDetails(ApplicationExchangeDetailDTO exchangeDetail)
        {
            // This set has the same names and order as the return-line set, so the procedure sees
            // one signature for both kinds. The differences are @Direction "1", the related return
            // line id, empty reason and remarks, and the line's own SpecialOfferType.
            SqlParameter linedIdParam = new SqlParameter("@LineId", SqlDbType.BigInt);
            linedIdParam.Direction = ParameterDirection.InputOutput;
            // ReturnItem is dereferenced without a check, so every exchange line must be linked to
            // a return line before it is inserted. Because the return loop runs first, that LineId
            // is the id just generated for the linked line.
            return new SqlParameter[]
                       {
                           linedIdParam,
                           new SqlParameter("@AcceptCode", exchangeDetail.ApplicationID),
                           new SqlParameter("@Direction","1"),//0:退货明细，1:换货明细
                           new SqlParameter("@OrderLineId",exchangeDetail.OrderLineId),
                           new SqlParameter("@ProductCode", exchangeDetail.SKUId),
                           new SqlParameter("@SuitCode", exchangeDetail.SuitId),
                           new SqlParameter("@SuitRowNo", exchangeDetail.SuitSerial),
                           new SqlParameter("@ProductName", exchangeDetail.ProductName),
                           new SqlParameter("@Unit", exchangeDetail.Unit),
                           new SqlParameter("@Size", exchangeDetail.Size),
                           new SqlParameter("@Amount", exchangeDetail.Amount),
                           new SqlParameter("@SellPrice", exchangeDetail.SellPrice),
                           new SqlParameter("@Discount", exchangeDetail.Discount),
                           new SqlParameter("@Points", exchangeDetail.Points),
                           new SqlParameter("@RelateItemId",exchangeDetail.ReturnItem.LineId),
                           new SqlParameter("@ReasonID",""),
                           new SqlParameter("@Remarks", ""),
                           new SqlParameter("@PointsEarned", exchangeDetail.PointsEarned),
                           new SqlParameter("@SpecialOfferType",exchangeDetail.SpecialOfferType),

                       };
        }

        /// <summary>
        /// 根据原单Id获取该原单下的受理单列表
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public IList<ApplicationDTO> GetByOrderId(string orderId)
        {
            // Only headers are built. The returned DTOs carry no loaded ReturnDetails or
            // ExchangeDetails. An order with no applications gives an empty list, never null.
            IList<ApplicationDTO> list = new List<ApplicationDTO>();
            System.Data.DataTable head = GetApplicationHead(orderId);
            foreach (System.Data.DataRow row in head.Rows)
            {
                ApplicationDTO application = GetApplicationHeadDTO(row);
                list.Add(application);
            }
            return list;
        }

        /// <summary>
        /// 根据换出订单Id获取受理单
        /// </summary>
        /// <param name="newOrderId"></param>
        /// <returns></returns>
        public ApplicationDTO GetByNewOrderId(string newOrderId)
        {
            // When several applications share the replacement order, only the first row is used.
            // When none match, the method returns null, whereas GetById returns an empty DTO in
            // that case.
            System.Data.DataTable head = GetApplicationHeadNew(newOrderId);
            if (head.Rows.Count == 0) return null;
            ApplicationDTO application = GetApplicationHeadDTO(head.Rows[0]);
            // Return lines must be loaded before exchange lines, because
            // GetApplicationExchangeDetail looks up each exchange line's return line in
            // application.ReturnDetails.
            application.ReturnDetails = GetApplicationReturnDetail(application.Id);
            application.ExchangeDetails = GetApplicationExchangeDetail(application.Id, application);
            return application;

        }

        /// <summary>
        /// 获取订单下所有的受理单的头信息
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        private System.Data.DataTable GetApplicationHead(string orderId)
        {
            // Every AcceptForm column is read because GetApplicationHeadDTO needs the full set,
            // including ReturnType, NewFormCode, SnapshotId and CashOnDeliveryType. Rows are
            // matched on the original order code.
            strProc = @"select * from AcceptForm(nolock)  WHERE formcode=@FormCode";
            SqlParameter formCode = new SqlParameter("@FormCode", orderId);
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text,
                              strProc, formCode).Tables[0];
        }
        /// <summary>
        /// 获取订单下所有的受理单的头信息
        /// </summary>
        /// <param name="newOrderId"></param>
        /// <returns></returns>
        private System.Data.DataTable GetApplicationHeadNew(string newOrderId)
        {
            // Returns the same column set as GetApplicationHead, matched on NewFormCode instead.
            // It runs through the connString overload, so SqlHelper opens a separate connection
            // rather than using CurrentConnection.
            strProc = @"select * from AcceptForm(nolock) WHERE NewFormCode=@NewFormCode";
            SqlParameter newFormCode = new SqlParameter("@NewFormCode", newOrderId);
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.Text,
                              strProc, newFormCode).Tables[0];
        }

        /// <summary>
        /// 获取受理单下所有的详情信息
        /// </summary>
        /// <param name="applicationID"></param>
        /// <param name="direction">0：退货明细，1：换货明细</param>
        /// <returns></returns>
        private System.Data.DataTable GetApplicationDetail(string applicationID, string direction)
        {
            // Both kinds of line live in one table and are separated by the direction flag.
            // Passing "0" returns the return lines and "1" the exchange lines, matching what the
            // insert methods write.
            strProc = "ProcAcceptDetailSelect";
            SqlParameter[] sp = new SqlParameter[2];
            sp[0] = new SqlParameter("@AcceptCode", applicationID);
            sp[1] = new SqlParameter("@Direction", direction);
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(
                CurrentConnection, CommandType.StoredProcedure, strProc, sp).Tables[0];
        }

        /// <summary>
        /// 用受理单的头信息实例化受理单对象
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private ApplicationDTO GetApplicationHeadDTO(System.Data.DataRow row)
        {
            ApplicationDTO application = new ApplicationDTO();
            // AcceptCode, AcceptType, FormCode and Status are read with direct casts and no DBNull
            // check. Those columns must therefore be non-null, AcceptType must be tinyint for the
            // byte unboxing, and FormCode must be bigint for the long unboxing.
            application.Id = row["AcceptCode"].ToString();
            application.ApplicationType = (byte)row["AcceptType"];
            application.OrderId = (long)row["FormCode"];
            if (row["ReturnType"] != DBNull.Value)
            {
                application.ReturnType = (byte)row["ReturnType"];
            }
            if (row["NewFormCode"] != DBNull.Value)
            {
                // NewFormCode is parsed through its text form. This works whatever numeric or
                // string type the column has, as long as the text is a valid long.
                application.NewOrderId = long.Parse(row["NewFormCode"].ToString()); 
            }
            if (row["UserID"] != DBNull.Value)
            {
                application.UserId = (int)row["UserID"];
            }
            // Nullable columns are copied only when present, so a NULL leaves the DTO's own
            // default untouched. This block writes into DeliveryInfo on a freshly constructed DTO,
            // so that object must already exist at this point.
            if (row["Province"] != DBNull.Value)
            {
                application.DeliveryInfo.Province = row["Province"].ToString();
            }
            if (row["City"] != DBNull.Value)
            {
                application.DeliveryInfo.City = row["City"].ToString();
            }
            if (row["Area"] != DBNull.Value)
            {
                application.DeliveryInfo.Area = row["Area"].ToString();
            }
            if (row["Address"] != DBNull.Value)
            {
                application.DeliveryInfo.Address = row["Address"].ToString();
            }
            if (row["Addressee"] != DBNull.Value)
            {
                application.DeliveryInfo.Addressee = row["Addressee"].ToString();
            }
            if (row["ReceiveTime"] != DBNull.Value)
            {
                application.DeliveryInfo.ReceiveTime = row["ReceiveTime"].ToString();
            }
            if (row["Phone"] != DBNull.Value)
            {
                application.DeliveryInfo.Phone = row["Phone"].ToString();
            }
            if (row["MobilePhone"] != DBNull.Value)
            {
                application.DeliveryInfo.MobilePhone = row["MobilePhone"].ToString();
            }
            if (row["Postalcode"] != DBNull.Value)
            {
                application.DeliveryInfo.Postalcode = row["Postalcode"].ToString();
            }
            if (row["HouseCode"] != DBNull.Value)
            {
                application.DeliveryInfo.WareHouseId = row["HouseCode"].ToString();
            }
            if (row["TransferID"] != DBNull.Value)
            {
                application.DeliveryInfo.DeliveryTypeId = row["TransferID"].ToString();
            }
            if (row["PaymentTypeID"] != DBNull.Value)
            {
                application.PaymentTypeId = row["PaymentTypeID"].ToString();
            }
            if (row["Remarks"] != DBNull.Value)
            {
                application.Remarks = row["Remarks"].ToString();
            }
            // The bit, decimal, int and smallint columns below are unboxed directly. A non-null
            // value must therefore already be a bool, decimal, int or short respectively, or the
            // cast throws.
            if (row["IsPayByCarriage"] != DBNull.Value)
            {
                application.IsPayByCarriage = (bool)row["IsPayByCarriage"];
            }
            if (row["IsManualHandling"] != DBNull.Value)
            {
                application.IsManualHandling = (bool)row["IsManualHandling"];
            }
            if (row["PromotionDeductions"] != DBNull.Value)
            {
                application.PromotionDeductions = (decimal)row["PromotionDeductions"];
            }
            if (row["FreightDeductions"] != DBNull.Value)
            {
                application.FreightDeductions = (decimal)row["FreightDeductions"];
            }
            if (row["ExpressCompanyId"] != DBNull.Value)
            {
                application.DeliveryInfo.ExpressCompanyId = (int)row["ExpressCompanyId"];
            }
            if (row["CalcPriceType"] != DBNull.Value)
            {
                application.CalcPriceType = (short)row["CalcPriceType"];
            }
            if (row["BalancePay"] != DBNull.Value)
            {
                application.BalancePay = (bool)row["BalancePay"];
            }
            // From here on, nulls are handled differently. SnapshotId and the money and points
            // fields fall back to 0 on NULL (a NULL ReturnCash reads as 0), while Status is cast
            // to AcceptStatus without any check.
            application.SnapshotId = row["SnapshotId"] == DBNull.Value ? 0 : (long)row["SnapshotId"];
            application.Status = (AcceptStatus)row["Status"];
            application.ReturnSum = (row["ReturnSum"] as decimal?) ?? 0;
            application.ExchangeSum = (row["ExchangeSum"] as decimal?) ?? 0;
            application.ReturnCash = (row["ReturnCash"] as decimal?) ?? 0;
            application.ReturnPoints = (row["ReturnPoints"] as int?) ?? 0;
            application.ExchangePoints = (row["ExchangePoints"] as int?) ?? 0;
            // The CashOnDeliveryType column feeds CODTypeId. DBNull.ToString returns an empty
            // string, so a NULL becomes "" rather than null.
            application.CODTypeId = row["CashOnDeliveryType"].ToString();
            return application;
        }

        /// <summary>
        /// 获取受理单的换货详情
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        private List<ApplicationExchangeDetailDTO> GetApplicationExchangeDetail(string applicationId, ApplicationDTO applicationDTO)
        {
            List<ApplicationExchangeDetailDTO> list = new List<ApplicationExchangeDetailDTO>();
            // Must run after ReturnDetails has been filled on applicationDTO, because the Find
            // below searches that list.
            System.Data.DataTable tableDetail = GetApplicationDetail(applicationId, "1");
            foreach (System.Data.DataRow row in tableDetail.Rows)
            {
                ApplicationExchangeDetailDTO application = new ApplicationExchangeDetailDTO();
                application.LineId = (long)row["LineId"];
                application.ApplicationID = row["AcceptCode"].ToString();
                application.OrderLineId = (long)row["OrderLineId"];
                application.SKUId = row["ProductCode"].ToString();
                application.SuitId = row["SuitCode"].ToString();
                application.SuitSerial = (int)row["SuitRowNo"];
                application.ProductName = row["ProductName"].ToString();
                application.Unit = row["Unit"].ToString();
                application.Size = row["Size"].ToString();
                application.Amount = (int)row["Amount"];
                application.SellPrice = (decimal)row["SellPrice"];
                application.Discount = (decimal)row["Discount"];
                application.Points = (int)row["Points"];
                application.PointsEarned = (int)row["PointsEarned"];
                // Links the exchange line to the return line whose LineId equals RelateItemId. If
                // none matches (for example RelateItemId 0, which return lines are stored with),
                // Find returns null and ReturnItem stays null.
                application.ReturnItem = applicationDTO.ReturnDetails.Find(m => m.LineId == (long)row["RelateItemId"]);
                application.SpecialOfferType = row["SpecialOfferType"].ToString();
                list.Add(application);
            }
            return list;
        }

        /// <summary>
        /// 获取受理单的退货详情
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        private List<ApplicationReturnDetailDTO> GetApplicationReturnDetail(string applicationId)
        {
            List<ApplicationReturnDetailDTO> list = new List<ApplicationReturnDetailDTO>();
            // One ReturnReason instance serves every row in the loop. It is only used when a
            // stored line has no reason text.
            System.Data.DataTable tableDetail = GetApplicationDetail(applicationId, "0");
            ReturnReason servicerOrder = new ReturnReason();
            foreach (System.Data.DataRow row in tableDetail.Rows)
            {
                ApplicationReturnDetailDTO application = new ApplicationReturnDetailDTO();
                application.LineId = (long)row["LineId"];
                application.ApplicationID = row["AcceptCode"].ToString();
                application.OrderLineId = (long)row["OrderLineId"];
                application.SKUId = row["ProductCode"].ToString();
                application.SuitId = row["SuitCode"].ToString();
                application.SuitSerial = (int)row["SuitRowNo"];
                application.ProductName = row["ProductName"].ToString();
                application.Unit = row["Unit"].ToString();
                application.Size = row["Size"].ToString();
                application.Amount = (int)row["Amount"];
                application.SellPrice = (decimal)row["SellPrice"];
                application.Discount = (decimal)row["Discount"];
                application.Points = (int)row["Points"];
                application.PointsEarned = (int)row["PointsEarned"];
                application.Remarks = row["Remarks"].ToString();
                application.ReasonId = row["ReasonID"].ToString();
                application.Reason = row["Reason"].ToString();
                // When the stored line has no reason text, the text is looked up by ReasonId. A
                // null table or an empty table leaves Reason as the empty string read from the
                // row.
                if (string.IsNullOrEmpty(application.Reason))
                {
                    System.Data.DataTable detailReason = servicerOrder.GetDetailReasonByReasonId(application.ReasonId);
                    if (detailReason != null && detailReason.Rows.Count > 0)
                    {
                        application.Reason = detailReason.Rows[0]["Reason"].ToString();
                    }
                }
                list.Add(application);
            }
            return list;
        }

        /// <summary>
        /// 根据受理单Id获得受理单
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public ApplicationDTO GetById(string applicationId)
        {
            // A missing code returns a new, empty ApplicationDTO rather than null, so callers can
            // only detect that case through its Id. If several rows matched, the loop keeps the
            // last one together with that row's lines.
            System.Data.DataTable head = GetApplicationById(applicationId);
            ApplicationDTO application = new ApplicationDTO();
            foreach (System.Data.DataRow row in head.Rows)
            {
                application = GetApplicationHeadDTO(row);
                //退货详情
                application.ReturnDetails = GetApplicationReturnDetail(application.Id);
                //换货详情
                application.ExchangeDetails = GetApplicationExchangeDetail(application.Id, application);
            }
            return application;
        }

        /// <summary>
        /// Reads the AcceptForm row for one application code on CurrentConnection. GetById and
        /// GetSummaryById both map its rows through GetApplicationHeadDTO.
        /// </summary>
        private System.Data.DataTable GetApplicationById(string applicationId)
        {
            strProc = @"select * from Acceptform(nolock) where AcceptCode=@AcceptCode ";
            SqlParameter acceptCode = new SqlParameter("@AcceptCode", applicationId);
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(
                    CurrentConnection, CommandType.Text, strProc,
                    acceptCode).Tables[0];
        }

        /// <summary>
        /// 通过订单Id获取受理单Id
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public string GetIdByOrderId(string orderId)
        {
            // Looks the code up by the replacement order id stored in NewFormCode. Only
            // applications with Status 0, 1 or 2 are considered, and the first match is taken.
            strProc = @"select top 1 AcceptCode from Acceptform(nolock) where NewFormCode=@OrderId and Status in (0,1,2) ";
            SqlParameter newOrderId = new SqlParameter("@OrderId", orderId);
            string result = SqlHelper.ExecuteScalar(connString
                , CommandType.Text, strProc, newOrderId) as string;
            // No matching row gives null from ExecuteScalar, which becomes an empty string so
            // callers never receive null.
            if (result == null) result = "";
            return result;
        }

        /// <summary>
        /// 处理异常信件
        /// </summary>
        /// <param name="returnsId"></param>
        public void AcceptAnalyzeException(string returnsId)
        {
            // Runs the exception-letter analysis procedure for one letter code. @Result and
            // @AcceptCode are passed as InputOutput parameters, and @AcceptCode has the same
            // VarChar(20) width used for application codes elsewhere.
            strProc = @"ProcAcceptAnalyzeException";
            SqlParameter returnsCode = new SqlParameter("@ReturnsCode", SqlDbType.NVarChar);
            returnsCode.Value = returnsId;
            SqlParameter result = new SqlParameter("@Result", SqlDbType.Int);
            result.Direction = ParameterDirection.InputOutput;
            SqlParameter acceptCode = new SqlParameter("@AcceptCode", SqlDbType.VarChar, 20);
            acceptCode.Direction = ParameterDirection.InputOutput;
            SqlParameter[] spParms = new SqlParameter[]{returnsCode,result,acceptCode};
            SqlHelper.ExecuteNonQuery(CurrentConnection, 
                CommandType.StoredProcedure, strProc, spParms);
        }

        /// <summary>
        /// 拒收原单
        /// </summary>
        /// <param name="orderId"></param>
        public void AcceptRejection(string orderId) 
        {
            // Runs through connString, not CurrentConnection, so it executes on its own
            // connection.
            strProc = @"ProcAcceptRejection";
            SqlParameter orderIdParam = new SqlParameter("@OrderId", orderId);
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure,
                strProc,orderIdParam);
        }

        #endregion


        /// <summary>
        /// 查找应付款
        /// </summary>
        /// <param name="payableQueryCriteria"></param>
        /// <returns></returns>
        public IList<CashPayableDTO> GetCashPayable(CashPayableQueryCriteriaDTO payableQueryCriteria)
        {
            // The per-order list and the summary list both come from the same procedure through
            // GetCashPayableData. The two converters read different columns (orderid and
            // ReceiptDate here, orderCount in the summary), so the rows returned for the criteria
            // must carry the columns of the converter used.
            IList<CashPayableDTO> list = new List<CashPayableDTO>();
            System.Data.DataTable tableCashPayable = GetCashPayableData(payableQueryCriteria);
            foreach (System.Data.DataRow row in tableCashPayable.Rows)
            {
                CashPayableDTO cashPayDTO = ConvertToCashPayableDTO(row);
                list.Add(cashPayDTO);
            }
            return list;
        }

        /// <summary>
        /// Same query path as GetCashPayable, but each row is mapped into the summary DTO. This
        /// needs the orderCount column, which is expected when the criteria ask for summarised
        /// rows.
        /// </summary>
        public IList<OrderManage.Financy.CashPayableSumDTO> GetCashPayableSum(CashPayableQueryCriteriaDTO payableQueryCriteria)
        {
            IList<OrderManage.Financy.CashPayableSumDTO> list = new List<OrderManage.Financy.CashPayableSumDTO>();
            System.Data.DataTable tableCashPayableSum = GetCashPayableData(payableQueryCriteria);
            foreach (System.Data.DataRow row in tableCashPayableSum.Rows)
            {
                OrderManage.Financy.CashPayableSumDTO cashPayDTO = ConvertToCashPayableSumDTO(row);
                list.Add(cashPayDTO);
            }
            return list;
        }

        private OrderManage.Financy.CashPayableSumDTO ConvertToCashPayableSumDTO(System.Data.DataRow row)
        {
            // CreatedDate is parsed from the column's text form, unlike the direct cast in
            // ConvertToCashPayableDTO. This accepts a string column too, but the text must parse
            // under the current culture. SendHouseSign becomes 是 only when the column value is the
            // string "0".
            return new OrderManage.Financy.CashPayableSumDTO
            {
                SerialNumber = (long)row["SequenceNum"],
                CreatedDate = DateTime.Parse(row["CreatedDate"].ToString()),
                StationName = row["CompanyName"].ToString(),
                OrderAmount = (int)row["orderCount"],
                TotalAmount = (decimal)row["TotalAmount"],
                PaidAmount = (decimal)row["paidamount"],
                CashAmount = (decimal)row["cashamount"],
                HouseCode = row["HouseCode"].ToString(),
                SendHouseSign = row["SendHouseSign"].Equals("0") ? "是" : "否",
                Address =row["Address"].ToString()
            };  
        
        }
        /// <summary>
        /// 将DataRow转换为应付款DTO对象
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private CashPayableDTO ConvertToCashPayableDTO(System.Data.DataRow row)
        {
            // SendHouseSign uses object.Equals against the string "0", which also compares type. A
            // string "0" maps to 是, while a numeric 0 or any other value maps to 否. ReceiptDate
            // and CreatedDate are unboxed directly and must be non-null datetime values.
            return new CashPayableDTO
                       {
                           SerialNumber = (long)row["SequenceNum"],
                           OrderId = (long)row["orderid"],
                           TotalAmount = (decimal)row["TotalAmount"],
                           PaidAmount = (decimal)row["paidamount"],
                           CashAmount = (decimal)row["cashamount"],
                           SendHouseSign = row["SendHouseSign"].Equals("0") ? "是" : "否",
                           HouseCode = row["HouseCode"].ToString(),
                           StationName = row["CompanyName"].ToString(),
                           ReceiptDate = (DateTime)row["ReceiptDate"],
                           CreatedDate = (DateTime)row["CreatedDate"],
                           Address =row["Address"].ToString()
                       };
        }

        /// <summary>
        /// 根据查询条件查询应付款数据。
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        private System.Data.DataTable GetCashPayableData(CashPayableQueryCriteriaDTO criteria)
        {
            // Runs on connString and returns the first result set, or a new empty DataTable when
            // the procedure returns none. Both callers therefore always get a table they can
            // iterate.
            strProc = "ProcGetStationCashPayableEx";
            SqlParameter[] sp = GetCashPayableParameters(criteria);
            System.Data.DataSet dataSet = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,strProc,sp);
            if (dataSet.Tables.Count > 0)
            {
                return dataSet.Tables[0];
            }
            else
                return new System.Data.DataTable();
        }

        /// <summary>
        /// 获取查询应付款的参数
        /// </summary>
        /// <param name="criteria"></param>
        /// <returns></returns>
        private SqlParameter[] GetCashPayableParameters(CashPayableQueryCriteriaDTO criteria)
        {
            // The station id is sent as text. ReturnType uses the codes noted beside it, where -1
            // asks for every type.
            return new SqlParameter[]
            {
                new SqlParameter("@StartDate",criteria.StartDate),
                new SqlParameter("@EndDate", criteria.EndDate),
                new SqlParameter("@Stationid", criteria.Stationid.ToString()),
                new SqlParameter("@SummaryFlag",criteria.SummaryFlag),//是否汇总id 默认否
                new SqlParameter("@ReturnType",criteria.ReturnType)//退换类型   :0退转/1换转/2退换/-1全部
            };
           
        }
        /// <summary>
        /// 更新受理单中的换出订单号
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="newOrderId"></param>
        public void UpdateApplicationNewOrderId(string applicationId, string newOrderId)
        {
            // Links an application to its replacement order by writing NewFormCode, which
            // GetByNewOrderId, GetIdByOrderId and GetStatusTableById match on. A null
            // applicationId is sent as an empty string through TextParameter.
            strProc = "update Acceptform set NewFormCode=@NewFormCode where AcceptCode=@AcceptCode";
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             new SqlParameter("@NewFormCode", newOrderId),
                                             TextParameter("@AcceptCode", applicationId)
                                         };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc, arParms);
        }
        /// <summary>
        /// 后台售后录单品项列表
        /// </summary>
        /// <param name="acceptCode"></param>
        /// <returns></returns>
        public System.Data.DataSet GetDetailWithForOrder(long acceptCode)
        {
            // acceptCode is a long, so the text appended to the query is a plain number. The query
            // returns at most 100 return lines (Direction 0) of that application, joined to the
            // order line, clothes, product and warehouse stock position.
            strProc = @"SELECT TOP 100 ad.*,ad.acceptCode as FormCode,
od.cixiu,ad.Amount AS orderAmount,
c.ForOrder ForOrder,SalesFlag, 
ISNULL(od.Points,0) Points1,
s.QualityPos,ad.Amount AS DistributeAmount
FROM OrderDetail od(nolock)
JOIN AcceptDetail ad(nolock)
JOIN AcceptForm af ON af.AcceptCode = ad.AcceptCode
ON ad.OrderLineId=od.LineId
JOIN Clothes c(nolock)
ON c.ClothesCode=ad.ProductCode
JOIN Product p(nolock)
ON c.ProductCode=p.ProductCode 
left JOIN Storage s ON s.ProductCode=ad.ProductCode AND s.HouseCode=af.HouseCode 
where ad.Direction=0 and ad.acceptCode=" + acceptCode;
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString,CommandType.Text,strProc);
        }


        /// <summary>
        /// Runs the same query as GetDetailWithForOrder and adds a Reason column from
        /// ReturnReasonNew. Reason is an empty string when no reason row matches.
        /// </summary>
        public System.Data.DataSet GetDetailWithForOrder1(long acceptCode)
        {
            strProc = @"SELECT TOP 100 ad.*,ad.acceptCode as FormCode,
od.cixiu,ad.Amount AS orderAmount,
c.ForOrder ForOrder,SalesFlag, 
ISNULL(od.Points,0) Points1,
s.QualityPos,ad.Amount AS DistributeAmount,ISNULL(rr.Reason,'') AS Reason
FROM OrderDetail od(nolock)
JOIN AcceptDetail ad(nolock)
JOIN AcceptForm af ON af.AcceptCode = ad.AcceptCode
ON ad.OrderLineId=od.LineId
JOIN Clothes c(nolock)
ON c.ClothesCode=ad.ProductCode
JOIN Product p(nolock)
ON c.ProductCode=p.ProductCode 
left JOIN Storage s ON s.ProductCode=ad.ProductCode AND s.HouseCode=af.HouseCode 
LEFT JOIN dbo.ReturnReasonNew rr(nolock) ON rr.ReasonID=ad.ReasonId
where ad.Direction=0 and ad.acceptCode=" + acceptCode;
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.Text, strProc);
        }

        /// <summary>
        /// 后台一键退换货录单过滤套装记录
        /// </summary>
        /// <param name="acceptCode"></param>
        /// <returns></returns>
        public System.Data.DataSet GetSuitDetailFromOrderDetail(long acceptCode)
        {
            strProc = "ProcOrderSuitSelectByAcceptDetail";
            // The parameter set is read from the procedure's definition and cached by
            // SqlHelperParameterCache, so index 0 is the procedure's first declared parameter.
            // Reordering the procedure's parameters changes which one this assignment fills.
            System.Data.SqlClient.SqlParameter[] arParms = Microsoft.ApplicationBlocks.Data.SqlHelperParameterCache.GetSpParameterSet(connString, strProc);
            arParms[0].Value = acceptCode;
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms);
        }

        public System.Data.DataSet PagingByCondition(string pCondition, int pageSize, int pageNo,
            out int records, out int pages)
        {
            // Indexes follow the procedure's declared order: 0 to 2 take the condition, page size
            // and page number. After execution, 3 and 4 are read back as the total record count
            // and page count. pCondition is passed to the procedure exactly as the caller built
            // it.
            strProc = "[ProcAcceptFormPagingByConditionEx]";
            System.Data.SqlClient.SqlParameter[] arParms = Microsoft.ApplicationBlocks.Data.SqlHelperParameterCache.GetSpParameterSet(connString, strProc);
            arParms[0].Value = pCondition;
            arParms[1].Value = pageSize;
            arParms[2].Value = pageNo;
            System.Data.DataSet ds = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms);
            records = Convert.ToInt32(arParms[3].Value);
            pages = Convert.ToInt32(arParms[4].Value);
            return ds;
        }

        /// <summary>
        /// The four inputs go into the first four declared parameters of the procedure. The
        /// method's result is whatever the fifth parameter holds after execution, converted to
        /// bool.
        /// </summary>
        public bool SetStation(long formCode, int stationID, string oper, string ip)
        {
            strProc = "[ProcAcceptFormUpdateStationEx]";
            System.Data.SqlClient.SqlParameter[] arParms = Microsoft.ApplicationBlocks.Data.SqlHelperParameterCache.GetSpParameterSet(connString, strProc);
            arParms[0].Value = formCode;
            arParms[1].Value = stationID;
            arParms[2].Value = oper;
            arParms[3].Value = ip;
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProc, arParms);
            return Convert.ToBoolean(arParms[4].Value);
        }
        /// <summary>
        /// 根据工号获取异常受理单
        /// </summary>
        /// <param name="csNo"></param>
        /// <returns></returns>
        public IList<ReturnExchangeInfoDTO> GetReturnExchangeInfoByCsNo(string csNo, int exceptionType)
        {
            // Both exception-list lookups and both draw methods share GetReturnExchangeList. Every
            // procedure they call must therefore return the full column set that
            // GetReturnExchangeInfoDTO reads, or the indexer throws.
            strProc = "ProcGetReturnExchageInfo";
            SqlParameter[] arParms = new SqlParameter[] {
                new SqlParameter("@csNo",csNo),
                new SqlParameter("@exceptionType",exceptionType)};
            System.Data.DataTable temp = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms).Tables[0];
            IList<ReturnExchangeInfoDTO> list = GetReturnExchangeList(temp);
            return list;
        }
        /// <summary>
        /// 根据员工号查询异常受理单
        /// </summary>
        /// <param name="csNo"></param>
        /// <returns></returns>
        public IList<ReturnExchangeInfoDTO> GetReturnExchangeInfoByStaffNo(string csNo)
        {
            strProc = "ProcGetReturnExchageInfoEx";
            SqlParameter[] arParms = new SqlParameter[] {
                new SqlParameter("@csNo",csNo)};
            System.Data.DataTable temp = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms).Tables[0];
            IList<ReturnExchangeInfoDTO> list = GetReturnExchangeList(temp);
            return list;
        }

        /// <summary>
        /// Maps every row through GetReturnExchangeInfoDTO. An empty table gives an empty list.
        /// </summary>
        private IList<ReturnExchangeInfoDTO> GetReturnExchangeList(System.Data.DataTable table)
        {
            IList<ReturnExchangeInfoDTO> list = new List<ReturnExchangeInfoDTO>();
            foreach (System.Data.DataRow row in table.Rows)
            {
                ReturnExchangeInfoDTO returnInfo = GetReturnExchangeInfoDTO(row);
                list.Add(returnInfo);
            }
            return list;
        }


        /// <summary>
        /// 领取异常受理单
        /// </summary>
        /// <param name="csNo"></param>
        /// <returns></returns>
        public IList<ReturnExchangeInfoDTO> DrawReturnExchangeInfo(int exceptionType, string csNo, string ip)
        {
            // Drawing differs from the lookup methods in its procedure name and in passing the
            // caller's ip. The rows the procedure returns are mapped the same way.
            strProc = "ProcDrawReturnExchageInfo";
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             new SqlParameter("@csNo", csNo),
                                             new SqlParameter("@ip", ip), 
                                             new SqlParameter("@exceptionType",exceptionType)
                                         };
            System.Data.DataTable temp = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms).Tables[0];
            IList<ReturnExchangeInfoDTO> list = GetReturnExchangeList(temp);
            return list;
        }
        /// <summary>
        /// 领取异常受理单
        /// </summary>
        /// <param name="csNo"></param>
        /// <returns></returns>
        public IList<ReturnExchangeInfoDTO> DrawReturnExchangeInfoByStaffNo(string csNo, string ip)
        {
            strProc = "ProcDrawReturnExchageInfoEx";
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             new SqlParameter("@csNo", csNo),
                                             new SqlParameter("@ip", ip)                                           
                                         };
            System.Data.DataTable temp = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms).Tables[0];
            IList<ReturnExchangeInfoDTO> list = GetReturnExchangeList(temp);
            return list;
        }
        /// <summary>
        /// 获取受理单的信息
        /// </summary>
        /// <param name="row"></param>
        /// <returns></returns>
        private ReturnExchangeInfoDTO GetReturnExchangeInfoDTO(System.Data.DataRow row)
        {
            // Columns read with a plain ToString turn a NULL into an empty string. Columns with an
            // explicit DBNull test also end up as "". Date columns are assigned only when
            // non-null, so a NULL leaves the DTO's default date.
            ReturnExchangeInfoDTO returnInfo = new ReturnExchangeInfoDTO();
            returnInfo.ApplicationId = row["ApplicationId"].ToString();
            returnInfo.OrderId = row["OrderId"].ToString();
            returnInfo.OrderStyle = row["OrderStyle"].ToString();
            returnInfo.ReplacementOrderId = row["ReplacementOrderId"] != DBNull.Value ? row["ReplacementOrderId"].ToString() : "";
            if (row["ReturnsCreateTime"] != DBNull.Value)
            {
                returnInfo.ReturnsCreateTime = Convert.ToDateTime(row["ReturnsCreateTime"]);
            }
            returnInfo.Source = row["Source"].ToString();
            if (row["SendTime"] != DBNull.Value)
            {
                returnInfo.SendTime = Convert.ToDateTime(row["SendTime"]);
            }
            returnInfo.AcceptTypeId = row["AcceptTypeId"].ToString();
            returnInfo.AcceptTypeName = row["AcceptTypeName"].ToString();
            returnInfo.ReturnsId = row["ReturnsId"] != DBNull.Value ? row["ReturnsId"].ToString() : string.Empty;
            returnInfo.ReturnTypeId = row["ReturnTypeId"].ToString();
            returnInfo.ReturnTypeName = row["ReturnTypeName"].ToString();
            returnInfo.StatusName = row["StatusName"].ToString();
            returnInfo.ExceptionTypeId = row["ExceptionTypeId"] != DBNull.Value ? row["ExceptionTypeId"].ToString() : "";
            if (row["StockInTime"] != DBNull.Value)
            {
                returnInfo.StockInTime = Convert.ToDateTime(row["StockInTime"]);
            }
            returnInfo.ProductSum = (row["ProductSum"] != DBNull.Value) ? row["ProductSum"].ToString() : string.Empty;
            returnInfo.UserName = row["UserName"].ToString();
            returnInfo.Addressee = row["Addressee"].ToString();
            returnInfo.OrderSum = (row["OrderSum"] != DBNull.Value) ? row["OrderSum"].ToString() : string.Empty;
            returnInfo.CompanyName = row["CompanyName"].ToString();
            if (row["AcceptCreateTime"] != DBNull.Value)
            {
                returnInfo.AcceptCreateTime = Convert.ToDateTime(row["AcceptCreateTime"]);
            }
            returnInfo.HouseCode = row["HouseCode"] != DBNull.Value ? row["HouseCode"].ToString() : "";
            returnInfo.Recorder = row["Recorder"].ToString();
            returnInfo.Handler = row["Handler"] != DBNull.Value ? row["Handler"].ToString() : "";
            returnInfo.NewOrderId = row["NewOrderId"] != DBNull.Value ? row["NewOrderId"].ToString() : "";
            returnInfo.LoanTypeName = row["LoanTypeName"] != DBNull.Value ? row["LoanTypeName"].ToString() : "";
            returnInfo.IsLoan = row["IsLoan"] != DBNull.Value ? row["IsLoan"].ToString() : "";
            if (row["ConfirmTime"] != DBNull.Value)
            {
                returnInfo.ConfirmTime = Convert.ToDateTime(row["ConfirmTime"]);
            }
            return returnInfo;
        }

        /// <summary>
        /// 根据异常信号获取信件明细信息
        /// </summary>
        /// <param name="returnsCode"></param>
        /// <returns></returns>
        public IList<ReturnsDetailDTO> GetReturnsDetail(string returnsCode)
        {
            // Every column is copied as text, so a NULL becomes an empty string and numbers keep
            // the format their ToString gives. The Com-suffixed columns sit beside the plain ones
            // in the same DTO.
            strProc = "ProcReturnsDetailSelectByReturnsCode";
            SqlParameter[] arParms = new SqlParameter[]{
            new SqlParameter("@returnsCode",returnsCode)};
            IList<ReturnsDetailDTO> list = new List<ReturnsDetailDTO>();
            System.Data.DataTable temp = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms).Tables[0];
            foreach (System.Data.DataRow row in temp.Rows)
            {
                ReturnsDetailDTO returnDetail = new ReturnsDetailDTO();
                returnDetail.ProductId = row["ProductCode"].ToString();
                returnDetail.ProductName = row["ProductName"].ToString();
                returnDetail.Size = row["Size"].ToString();
                returnDetail.StockInAmount = row["Amount"].ToString();
                returnDetail.SellPrice = row["SellPrice"].ToString();
                returnDetail.ProductCodeCom = row["ProductCodeCom"].ToString();
                returnDetail.AmountCom = row["AmountCom"].ToString();
                returnDetail.SellPriceCom = row["SellPriceCom"].ToString();
                returnDetail.Discount = row["Discount"].ToString();
                returnDetail.SuitCode = row["SuitCode"].ToString();
                returnDetail.SuitRowNo = row["SuitRowNo"].ToString();
                returnDetail.SuitCodeCom = row["SuitCodeCom"].ToString();
                returnDetail.SuitRowNoCom = row["SuitRowNoCom"].ToString();
                returnDetail.ReturnPoints = row["ReturnPoints"].ToString();
                list.Add(returnDetail);
            }
            return list;
        }


        /// <summary>
        /// 根据异常信号获取信件明细信息
        /// </summary>
        /// <param name="returnsId"></param>
        /// <returns></returns>
        public List<ApplicationReturnDetailDTO> GetApplicationReturnsDetail(string returnsId)
        {
            // Uses the same procedure as GetReturnsDetail but maps into typed return-line DTOs.
            // Amount, SellPrice, Discount, SuitRowNo and ReturnPoints go through Convert, which
            // throws on DBNull, so those columns must be populated.
            strProc = "ProcReturnsDetailSelectByReturnsCode";
            SqlParameter[] arParms = new SqlParameter[]{
            new SqlParameter("@returnsCode",returnsId)};
            List<ApplicationReturnDetailDTO> list = new List<ApplicationReturnDetailDTO>();
            System.Data.DataTable temp = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, strProc, arParms).Tables[0];
            foreach (System.Data.DataRow row in temp.Rows)
            {
                ApplicationReturnDetailDTO returnDetail = new ApplicationReturnDetailDTO();
                returnDetail.SKUId = row["ProductCode"].ToString();
                returnDetail.ProductName = row["ProductName"].ToString();
                returnDetail.Size = row["Size"].ToString();
                returnDetail.Amount = Convert.ToInt32(row["Amount"]);
                returnDetail.SellPrice = Convert.ToDecimal(row["SellPrice"]);
                returnDetail.Discount = Convert.ToDecimal(row["Discount"]);
                returnDetail.SuitId = row["SuitCode"].ToString();
                returnDetail.SuitSerial = Convert.ToInt32(row["SuitRowNo"]);
                // LineId is the original order line. NULL becomes 0.
                returnDetail.OrderLineId = row["LineId"] == DBNull.Value ? 0 : Convert.ToInt64(row["LineId"]);
                // Both NULL and blank reason ids become null. A value is trimmed only for the
                // blank test and is otherwise kept as read: "  " gives null, while " 12 " stays "
                // 12 ".
                returnDetail.ReasonId = row["ReasonId"] == DBNull.Value ? null : (row["ReasonId"].ToString().Trim().Equals("") ? null : row["ReasonId"].ToString());
                // The letter's ReturnPoints column fills PointsEarned, while Points keeps the
                // DTO's default.
                returnDetail.PointsEarned = Convert.ToInt32(row["ReturnPoints"]);
                list.Add(returnDetail);
            }
            return list;
        }
        /// <summary>
        /// 获取异常信件的处理状态
        /// </summary>
        /// <param name="acceptCode"></param>
        /// <returns></returns>
        public int GetExceptionalAcceptStatus(string acceptCode)
        {
            // ReturnsFormEx.Status drives the exception-letter workflow: ReleaseFrozen sets 10,
            // AssignToCs 20, Freeze 30 and HandleComplete 40. When no row exists for the code,
            // this method returns 0.
            strProc = "SELECT Status FROM ReturnsFormEx(NOLOCK) WHERE AcceptCode = @AcceptCode";
            object result = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, strProc,
                TextParameter("@AcceptCode", acceptCode));
            // A non-null Status is unboxed directly, so the column must be int.
            return result == null ? 0 : (int)result;
        }
        /// <summary>
        /// 异常信件分配客服
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="csNo"></param>
        public void AssignToCs(string applicationId, string csNo)
        {
            // Assigning a letter to a staff number also moves it to status 20. Freeze requires
            // exactly that state before it will freeze the letter.
            strProc = "UPDATE ReturnsFormEx SET CsNo = @CsNo,Status = 20 WHERE AcceptCode = @AcceptCode";
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             TextParameter("@CsNo", csNo),
                                             new SqlParameter("@AcceptCode", applicationId)
                                         };
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(connString,CommandType.Text, strProc, arParms);
        }
        /// <summary> 
        /// 解冻异常信件
        /// </summary>
        /// <param name="applicationId"></param>
        public void ReleaseFrozen(string applicationId)
        {
            // Release puts the letter back to 10 and clears both the staff number and HandleTimes.
            // GetAddHandleTimesResult then sees a count of 0 and returns 0 for that letter.
            strProc = "UPDATE ReturnsFormEx SET Status = 10, HandleTimes = 0, CsNo = '' WHERE AcceptCode = @AcceptCode";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(connString,CommandType.Text, strProc,
                new SqlParameter("@AcceptCode", applicationId));
        }
        /// <summary>
        /// 异常信件提升优先级
        /// </summary>
        /// <param name="applicationId"></param>
        public void AdvanceExceptionAcceptPriority(string applicationId)
        {
            // The increment happens in SQL, so two calls each add one instead of both writing a
            // value read earlier. No row for the code means nothing changes.
            strProc = "UPDATE ReturnsFormEx SET Priority = Priority + 1 WHERE AcceptCode = @AcceptCode";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(connString,CommandType.Text, strProc,
                new SqlParameter("@AcceptCode", applicationId));
        }
        /// <summary>
        /// 修改受理单状态
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="status"></param>
        public void UpdateStaus(string applicationId, AcceptStatus status)
        {
            // The status is formatted into the SQL text as its short value in quotes. For example,
            // a status of 80 produces Status = '80', which SQL Server converts for a numeric
            // column. Only the code travels as a parameter.
            string sql = string.Format("UPDATE AcceptForm SET Status = '{0}' WHERE AcceptCode = @AcceptCode",
                (short)status);
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                new SqlParameter("@AcceptCode", applicationId));
        }
        /// <summary>
        /// 取消受理单
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="acceptType"></param>
        /// <param name="returnType"></param>
        /// <param name="newFormCode"></param>
        /// <param name="csNo"></param>
        /// <param name="ip"></param>
        public void Cancel(string applicationId, int acceptType, int returnType,
            long newFormCode, string csNo, string ip, string csNameAndNo)
        {
            // Cancellation runs in this order: the application is marked -1, the replacement
            // order's details are released, and afterSalesDAL sets the replacement order to -1.
            // For on-site applications (AcceptType 2) the third-party delivery record is then
            // cancelled. Last, any pre-refund under this code is set to -1.
            strProc = "UPDATE AcceptForm SET Status = -1 WHERE AcceptCode = @AcceptCode";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc,
                new SqlParameter("@AcceptCode", applicationId));
            // Runs for every cancellation, with the caller's newFormCode, csNo and ip passed
            // straight through.
            CancelSwapOrder(newFormCode, csNo, ip);
            afterSalesDAL.ModifyOrderForOrder(newFormCode, -1, csNameAndNo);
            // With AcceptType 2 and ReturnType 2, the third-party record is keyed by the
            // replacement order, whose number is formatted into the statement. The
            // IF(@@ROWCOUNT>0) means the log row is inserted only when an OrderThirdParty row was
            // actually updated.
            if (acceptType == 2 && returnType == 2)
            {
                strProc = string.Format(
                    @"UPDATE OrderThirdParty SET Status = -1,UpdateTime = getdate() WHERE formCode= {0} IF(@@ROWCOUNT>0) " + 
                    @" BEGIN INSERT INTO OrderThirdPartyLog(
                        FormCode,
                        Operater,
                        IP,
                        LogTxt,
                        LogTime,
                        Status,
                        LogType)
                     VALUES({0},'系统','127.0.0.1','客服取消上门换货订单',getdate(),-1,0)
                    END",
                    newFormCode);
                Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc);
            }
            // With AcceptType 2 and ReturnType 1, the same update-then-log statement runs, keyed
            // by the application code passed as @FormCode.
            if (acceptType == 2 && returnType == 1)
            {
                strProc = @"UPDATE OrderThirdParty SET Status = -1,UpdateTime = getdate() WHERE formCode= @FormCode IF(@@ROWCOUNT>0) 
                                    BEGIN INSERT INTO OrderThirdPartyLog(
                                        FormCode,
                                        Operater,
                                        IP,
                                        LogTxt,
                                        LogTime,
                                        Status,
                                        LogType)
                                     VALUES
                                     (
                                        @FormCode,
                                        '系统',
                                        '127.0.0.1',
                                        '客服取消上门退货订单',
                                        getdate(),
                                        -1,
                                        0
                                      )
                                     END";
                Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc,
                    new SqlParameter("@FormCode", applicationId));
            }
            //还原预退款
            string strPremoveSql = "update PreRefund set status = -1 where NoticeCode = @NoticeCode";
            // Runs for every cancellation type. PreRefund rows are found by NoticeCode equal to
            // the application code, and no matching row means no change.
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strPremoveSql,
                TextParameter("@NoticeCode", applicationId));
           

        }

        /// <summary>
        /// 上门换货待揽件取消受理单，订单三方配送取消
        /// </summary>
        /// <param name="applicationId"></param>
        public void CancelOrderThirdParty(string applicationId)
        {   
            // The same statement as the ReturnType 1 branch of Cancel, callable on its own. The
            // log row is written only when the OrderThirdParty update touched a row.
            strProc = @"UPDATE OrderThirdParty SET Status = -1,UpdateTime = getdate() WHERE formCode= @FormCode IF(@@ROWCOUNT>0) 
                                    BEGIN INSERT INTO OrderThirdPartyLog(
                                        FormCode,
                                        Operater,
                                        IP,
                                        LogTxt,
                                        LogTime,
                                        Status,
                                        LogType)
                                     VALUES
                                     (
                                        @FormCode,
                                        '系统',
                                        '127.0.0.1',
                                        '客服取消上门退货订单',
                                        getdate(),
                                        -1,
                                        0
                                      )
                                     END";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc,
                new SqlParameter("@FormCode", applicationId));
        }

        public void CancelSwapOrder(long newFormCode, string csNo, string ip)
        {
            strProc = "ProcOrderDetailReleaseForOrderEx1";
            SqlParameter rs = new SqlParameter("@rs", SqlDbType.Bit);
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             new SqlParameter("@FormCode", newFormCode),
                                             new SqlParameter("@oper", csNo),
                                             new SqlParameter("@ip", ip), 
                                             new SqlParameter("@remark", "取消受理单"),
                                             new SqlParameter("@zouFeiSource",1),
                                             rs
                                         };
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strProc, arParms);
        }

        /// <summary>
        /// 拒收受理单
        /// </summary>
        /// <param name="applicationId"></param>
        public void Reject(string applicationId)
        {
            // Sets AcceptForm status 80, one of the statuses that ValidateCreate leaves out when
            // it counts active applications.
            strProc = @"UPDATE AcceptForm SET Status = 80 WHERE AcceptCode = @AcceptCode";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc,
                new SqlParameter("@AcceptCode", applicationId));
        }

        /// <summary>
        /// 检查是否有换货单进入了仓库
        /// </summary>
        /// <param name="applicationId"></param>
        public bool ExistsCallExchangeInHouse(string applicationId)
        {
            // Counts the application's ReturnsForm rows whose status is not -1. Any count above
            // zero means true, and a null scalar counts as 0.
            strProc = "SELECT COUNT(1) FROM ReturnsForm(NOLOCK) WHERE AcceptCode = @AcceptCode AND Status <> -1";
            object result = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, strProc,
                TextParameter("@AcceptCode", applicationId));
            return (result == null ? 0 : Convert.ToInt32(result)) == 0 ? false : true;
        }

        /// <summary>
        /// 转义拼接到查询条件中的文本值
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlText(object value)
        {
            // Doubles each single quote so the value stays inside the quoted literal it is placed
            // in: a'b becomes a''b. null becomes an empty string, and any other object is
            // converted with ToString first.
            return value == null ? string.Empty : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 创建文本参数，空值按空字符串处理
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        private static SqlParameter TextParameter(string name, string value)
        {
            // A SqlParameter whose Value is null carries no value at all. Null strings are
            // therefore replaced by an empty string, so the command always receives a value for
            // this name.
            return new SqlParameter(name, (object)value ?? string.Empty);
        }

        #region 受理单查询
        /// <summary>
        /// 受理单查询:不带分页
        /// </summary>
        /// <param name="arguments">查询条件</param>
        /// <returns></returns>
        public IList<ReturnExchangeInfoDTO> GetReturnExchangeInfoByCondition(ReturnExchangeQueryDTO arguments)
        {

            // The WHERE clause is built as text and passed to the procedure as @condition. It
            // refers to the aliases af, of1, of2, rfe, u and otp, which the procedure's query must
            // define. The builder in GetReturnExchangeInfoPageingByCondition is identical, so a
            // change to one belongs in both.
            StringBuilder condition = new StringBuilder();

            #region
            // A direct id overrides every other filter, checked in this order: original order id,
            // then application id, then replacement order id. For example, OrigOrderId 0 with
            // ApplicationId 77 gives only WHERE af.AcceptCode = '77' and ignores dates, names and
            // status.
            if (arguments.OrigOrderId != 0)
            {
                condition.AppendFormat("WHERE af.FormCode = {0}", arguments.OrigOrderId);
            }
            else if (arguments.ApplicationId != 0)
            {
                condition.AppendFormat("WHERE af.AcceptCode = '{0}'", arguments.ApplicationId);
            }
            else if (arguments.ReplacementOrderId != 0)
            {
                condition.AppendFormat("WHERE af.NewFormCode = {0}", arguments.ReplacementOrderId);
            }
            else
            {
                /*********查询条件1***************/
                condition.Append("WHERE 1=1");
                // SearchTimeType 0 filters on audit time, 1 filters on creation time, and any
                // other value adds no date filter. Both bounds are exclusive and are inserted as
                // quoted text.
                if (0 == arguments.SearchTimeType)//审核时间
                {
                    condition.AppendFormat(" AND af.AuditTime > '{0}' AND af.AuditTime < '{1}'", EscapeSqlText(arguments.BeginTime), EscapeSqlText(arguments.EndTime));
                }
                else if (1 == arguments.SearchTimeType)//UED申请时间
                {
                    condition.AppendFormat(" AND af.CreateTime > '{0}' AND af.CreateTime < '{1}'", EscapeSqlText(arguments.BeginTime), EscapeSqlText(arguments.EndTime));
                }
                /*********查询条件2***************/
                if (arguments.Addressee.Length > 0)
                {
                    // Addressee, Phone, UserName and ReturnHouseCode are tested with Length, so
                    // they must be non-null strings. CsNo, AcceptType, ReturnType, Status and
                    // ExceptionType accept null because they go through IsNullOrEmpty.
                    condition.AppendFormat(" AND of2.Addressee = '{0}'", EscapeSqlText(arguments.Addressee));
                }
                if (arguments.Phone.Length > 0)
                {
                    // One phone value is matched against both the landline and the mobile column.
                    // Example: Phone 138 with SearchTimeType 1 gives WHERE 1=1 AND af.CreateTime >
                    // 'begin' AND af.CreateTime < 'end' AND (of2.Phone = '138' OR of2.MobilePhone
                    // = '138').
                    condition.AppendFormat(" AND (of2.Phone = '{0}' OR of2.MobilePhone = '{0}')", EscapeSqlText(arguments.Phone));
                }
                if (arguments.UserName.Length > 0)
                {
                    condition.AppendFormat(" AND u.UserName = '{0}'", EscapeSqlText(arguments.UserName));
                }
                /*********查询条件3***************/
                if (arguments.ReturnHouseCode.Length > 0)
                {
                    condition.AppendFormat(" AND af.HouseCode = '{0}'", EscapeSqlText(arguments.ReturnHouseCode));
                }
                if (!string.IsNullOrEmpty(arguments.CsNo))
                {
                    condition.AppendFormat(" AND rfe.CsNo = '{0}'", EscapeSqlText(arguments.CsNo));
                }
                if (!string.IsNullOrEmpty(arguments.AcceptType))
                {
                    condition.AppendFormat(" AND af.AcceptType = '{0}'", EscapeSqlText(arguments.AcceptType));
                }
                if (!string.IsNullOrEmpty(arguments.ReturnType))
                {
                    condition.AppendFormat(" AND af.ReturnType = '{0}'", EscapeSqlText(arguments.ReturnType));
                }
                if (!string.IsNullOrEmpty(arguments.Status))
                {
                    // Status is a screen-level code, not a column value. It is mapped onto a
                    // condition on the application (af), the exception letter (rfe), the
                    // replacement order (of1) or the third-party delivery (otp), and several codes
                    // can share one condition. For example, 50, 180 and 200 all become af.Status =
                    // 70.
                    switch (arguments.Status)
                    {
                        case "10":
                        case "70":
                        case "150":
                            {
                                condition.AppendFormat(" AND af.Status = 10");
                                break;
                            }
                        case "50":  //格式错误
                        case "180":
                        case "200":
                            {
                                condition.AppendFormat(" AND af.Status = 70");
                                break;
                            }
                        case "60":
                        case "140":
                            {
                                condition.AppendFormat(" AND af.Status = -1");
                                break;
                            }
                        case "110":
                            {
                                condition.AppendFormat(" AND af.Status = 40");
                                break;
                            }
                        case "160":
                            {
                                condition.AppendFormat(" AND af.Status = 50");
                                break;
                            }
                        case "170":
                            {
                                condition.AppendFormat(" AND af.Status = 60");
                                break;
                            }
                        case "190":
                        case "205":
                            {
                                condition.AppendFormat(" AND af.Status = 80");
                                break;
                            }
                        case "410":
                            {
                                condition.AppendFormat(" AND af.Status = 90");
                                break;
                            }
                        case "20":
                        case "80":
                            {
                                // Codes 20 and 80 select letters in status 10, the released state
                                // that ReleaseFrozen sets. The next two cases select 20 (assigned)
                                // and 30 (frozen).
                                condition.AppendFormat(" AND rfe.Status = 10");
                                break;
                            }
                        case "30": //异常纠缠
                        case "90":
                            {
                                condition.AppendFormat(" AND rfe.Status = 20");  //异常信件已领取
                                break;
                            }
                        case "40":
                        case "100":
                            {
                                condition.AppendFormat(" AND rfe.Status = 30");  //异常信件已冻结
                                break;
                            }
                        case "130":
                            {
                                condition.AppendFormat(" AND of1.Status = -6");  //拒收
                                break;
                            }
                        case "210":
                            {
                                condition.AppendFormat(" AND of1.Status = -7");  //等待系统处理
                                break;
                            }
                        case "220":
                        case "230":
                            {
                                condition.AppendFormat(" AND of1.Status = -5");  //订单出库
                                break;
                            }
                        case "240":
                            {
                                condition.AppendFormat(" AND of1.Status = -2");  //缺货
                                break;
                            }
                        case "260":
                            {
                                condition.AppendFormat(" AND of1.Status = -1");//作废

                                break;
                            }
                        case "270":
                            {
                                condition.AppendFormat(" AND of1.Status = 1");  //下传普通订单
                                break;
                            }
                        case "280":
                            {
                                condition.AppendFormat(" AND of1.Status = 2");  //下传加急
                                break;
                            }
                        case "290":
                            {
                                condition.AppendFormat(" AND of1.Status = 3");  //下传预订
                                break;
                            }
                        case "300":
                            {
                                condition.AppendFormat(" AND of1.Status = 4");  //下传货到付款
                                break;
                            }
                        case "310":
                            {
                                condition.AppendFormat(" AND of1.Status = 5");  //已出仓
                                break;
                            }
                        case "320":
                            {
                                condition.AppendFormat(" AND of1.Status = 6");  //已快递公司揽件
                                break;
                            }
                        case "330":
                            {
                                condition.AppendFormat(" AND of1.Status = 10");  //已签收
                                break;
                            }
                        case "340":
                            {
                                condition.AppendFormat(" AND of1.Status = 11");  //已退货 
                                break;
                            }
                        case "350":
                            {
                                condition.AppendFormat(" AND of1.Status = 12");  //退货异常
                                break;
                            }
                        case "360":
                            {
                                // Codes 360 to 405 also require af.Status <= 60, so applications
                                // already past 60 drop out even when the order or delivery status
                                // matches.
                                condition.AppendFormat(" AND of1.Status = 20 AND af.Status <=60");  //等待复核
                                break;
                            }
                        case "370":
                            {
                                condition.AppendFormat(" AND of1.Status = 21 AND af.Status <=60");  //等待退款物流确认
                                break;
                            }
                        case "380":
                            {
                                condition.AppendFormat(" AND of1.Status = 22 AND af.Status <=60"); //工商调查中
                                break;
                            }
                        case "390":
                            {
                                condition.AppendFormat(" AND of1.Status = 23 AND af.Status <=60");  //退款终审
                                break;
                            }
                        case "400":
                            {
                                condition.AppendFormat(" AND otp.Status = 5 AND af.Status <=60");  //上门换货待揽件
                                break;
                            }
                        case "405":
                            {
                                condition.AppendFormat(" AND of1.Status = 25 AND af.Status <=60");  //财务待复核
                                break;
                            }

                        case "120":
                            {
                               // Code 120 is the only range condition: order status 6, or above 12
                               // and up to 22. So 6, 13, 20 and 22 match, while 12 and 23 do not.
                               condition.AppendFormat(" AND (of1.Status = 6 OR (of1.Status > 12 AND of1.Status <= 22))");//已退货，无能直退等待处理中
                               break;
                            }

                        // An unknown status code adds no condition, so the query runs without any
                        // status restriction. The only trace is a line written to the console.
                        default:
                            Console.WriteLine("Not sure what it is.");
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(arguments.ExceptionType))
                {
                    condition.AppendFormat(" AND rfe.ExceptionType = '{0}'", EscapeSqlText(arguments.ExceptionType));
                }

            }
            #endregion

            // Runs against readOnlyConnString. The rows are mapped the same way as in the
            // exception-list methods.
            strProc = "SelectReturnExchangeInfoByCondition";
            var parameters = new[]
                                  {
                                      new SqlParameter("@condition", condition.ToString())
                                  };
            System.Data.DataTable temp =
                Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strProc, parameters)
                    .Tables[0];
            IList<ReturnExchangeInfoDTO> list = new List<ReturnExchangeInfoDTO>();
            foreach (System.Data.DataRow row in temp.Rows)
            {
                ReturnExchangeInfoDTO returnInfo = GetReturnExchangeInfoDTO(row);
                list.Add(returnInfo);
            }
            return list;
        }
        /// <summary>
        /// 受理单查询:带分页
        /// </summary>
        /// <param name="arguments">查询条件</param>
        /// <returns></returns>
        public ReturnExchangeInfoPagingDTO GetReturnExchangeInfoPageingByCondition(ReturnExchangeQueryDTO arguments)
        {

            // Builds the same clause as GetReturnExchangeInfoByCondition, so a change to one
            // builder belongs in both. The paging DTO collects the counts and rows filled in
            // below.
            StringBuilder condition = new StringBuilder();
            ReturnExchangeInfoPagingDTO paging = new ReturnExchangeInfoPagingDTO();

            #region
            // The id precedence, date filters and status mapping below match the unpaged search
            // case for case. Only the procedure called and the paging parameters differ.
            if (arguments.OrigOrderId != 0)
            {
                condition.AppendFormat("WHERE af.FormCode = {0}", arguments.OrigOrderId);
            }
            else if (arguments.ApplicationId != 0)
            {
                condition.AppendFormat("WHERE af.AcceptCode = '{0}'", arguments.ApplicationId);
            }
            else if (arguments.ReplacementOrderId != 0)
            {
                condition.AppendFormat("WHERE af.NewFormCode = {0}", arguments.ReplacementOrderId);
            }
            else
            {
                /*********查询条件1***************/
                condition.Append("WHERE 1=1");
                if (0 == arguments.SearchTimeType)//审核时间
                {
                    condition.AppendFormat(" AND af.AuditTime > '{0}' AND af.AuditTime < '{1}'", EscapeSqlText(arguments.BeginTime), EscapeSqlText(arguments.EndTime));
                }
                else if (1 == arguments.SearchTimeType)//UED申请时间
                {
                    condition.AppendFormat(" AND af.CreateTime > '{0}' AND af.CreateTime < '{1}'", EscapeSqlText(arguments.BeginTime), EscapeSqlText(arguments.EndTime));
                }
                /*********查询条件2***************/
                if (arguments.Addressee.Length > 0)
                {
                    condition.AppendFormat(" AND of2.Addressee = '{0}'", EscapeSqlText(arguments.Addressee));
                }
                if (arguments.Phone.Length > 0)
                {
                    condition.AppendFormat(" AND (of2.Phone = '{0}' OR of2.MobilePhone = '{0}')", EscapeSqlText(arguments.Phone));
                }
                if (arguments.UserName.Length > 0)
                {
                    condition.AppendFormat(" AND u.UserName = '{0}'", EscapeSqlText(arguments.UserName));
                }
                /*********查询条件3***************/
                if (arguments.ReturnHouseCode.Length > 0)
                {
                    condition.AppendFormat(" AND af.HouseCode = '{0}'", EscapeSqlText(arguments.ReturnHouseCode));
                }
                if (!string.IsNullOrEmpty(arguments.CsNo))
                {
                    condition.AppendFormat(" AND rfe.CsNo = '{0}'", EscapeSqlText(arguments.CsNo));
                }
                if (!string.IsNullOrEmpty(arguments.AcceptType))
                {
                    condition.AppendFormat(" AND af.AcceptType = '{0}'", EscapeSqlText(arguments.AcceptType));
                }
                if (!string.IsNullOrEmpty(arguments.ReturnType))
                {
                    condition.AppendFormat(" AND af.ReturnType = '{0}'", EscapeSqlText(arguments.ReturnType));
                }
                if (!string.IsNullOrEmpty(arguments.Status))
                {
                    switch (arguments.Status)
                    {
                        case "10":
                        case "70":
                        case "150":
                            {
                                condition.AppendFormat(" AND af.Status = 10");
                                break;
                            }
                        case "50":  //格式错误
                        case "180":
                        case "200":
                            {
                                condition.AppendFormat(" AND af.Status = 70");
                                break;
                            }
                        case "60":
                        case "140":
                            {
                                condition.AppendFormat(" AND af.Status = -1");
                                break;
                            }
                        case "110":
                            {
                                condition.AppendFormat(" AND af.Status = 40");
                                break;
                            }
                        case "160":
                            {
                                condition.AppendFormat(" AND af.Status = 50");
                                break;
                            }
                        case "170":
                            {
                                condition.AppendFormat(" AND af.Status = 60");
                                break;
                            }
                        case "190":
                        case "205":
                            {
                                condition.AppendFormat(" AND af.Status = 80");
                                break;
                            }
                        case "410":
                            {
                                condition.AppendFormat(" AND af.Status = 90");
                                break;
                            }
                        case "20":
                        case "80":
                            {
                                condition.AppendFormat(" AND rfe.Status = 10");
                                break;
                            }
                        case "30": //异常纠缠
                        case "90":
                            {
                                condition.AppendFormat(" AND rfe.Status = 20");  //异常信件已领取
                                break;
                            }
                        case "40":
                        case "100":
                            {
                                condition.AppendFormat(" AND rfe.Status = 30");  //异常信件已冻结
                                break;
                            }
                        case "130":
                            {
                                condition.AppendFormat(" AND of1.Status = -6");  //拒收
                                break;
                            }
                        case "210":
                            {
                                condition.AppendFormat(" AND of1.Status = -7");  //等待系统处理
                                break;
                            }
                        case "220":
                        case "230":
                            {
                                condition.AppendFormat(" AND of1.Status = -5");  //订单出库
                                break;
                            }
                        case "240":
                            {
                                condition.AppendFormat(" AND of1.Status = -2");  //缺货
                                break;
                            }
                        case "260":
                            {
                                condition.AppendFormat(" AND of1.Status = -1");//作废

                                break;
                            }
                        case "270":
                            {
                                condition.AppendFormat(" AND of1.Status = 1");  //下传普通订单
                                break;
                            }
                        case "280":
                            {
                                condition.AppendFormat(" AND of1.Status = 2");  //下传加急
                                break;
                            }
                        case "290":
                            {
                                condition.AppendFormat(" AND of1.Status = 3");  //下传预订
                                break;
                            }
                        case "300":
                            {
                                condition.AppendFormat(" AND of1.Status = 4");  //下传货到付款
                                break;
                            }
                        case "310":
                            {
                                condition.AppendFormat(" AND of1.Status = 5");  //已出仓
                                break;
                            }
                        case "320":
                            {
                                condition.AppendFormat(" AND of1.Status = 6");  //已快递公司揽件
                                break;
                            }
                        case "330":
                            {
                                condition.AppendFormat(" AND of1.Status = 10");  //已签收
                                break;
                            }
                        case "340":
                            {
                                condition.AppendFormat(" AND of1.Status = 11");  //已退货 
                                break;
                            }
                        case "350":
                            {
                                condition.AppendFormat(" AND of1.Status = 12");  //退货异常
                                break;
                            }
                        case "360":
                            {
                                condition.AppendFormat(" AND of1.Status = 20 AND af.Status <=60");  //等待复核
                                break;
                            }
                        case "370":
                            {
                                condition.AppendFormat(" AND of1.Status = 21 AND af.Status <=60");  //等待退款物流确认
                                break;
                            }
                        case "380":
                            {
                                condition.AppendFormat(" AND of1.Status = 22 AND af.Status <=60"); //工商调查中
                                break;
                            }
                        case "390":
                            {
                                condition.AppendFormat(" AND of1.Status = 23 AND af.Status <=60");  //退款终审
                                break;
                            }
                        case "400":
                            {
                                condition.AppendFormat(" AND otp.Status = 5 AND af.Status <=60");  //上门换货待揽件
                                break;
                            }
                        case "405":
                            {
                                condition.AppendFormat(" AND of1.Status = 25 AND af.Status <=60");  //财务待复核
                                break;
                            }
                        case "120":
                            {
                               condition.AppendFormat(" AND (of1.Status = 6 OR (of1.Status > 12 AND of1.Status <= 22))");//已退货，无能直退等待处理中
                               break;
                            }
                        default:
                            Console.WriteLine("Not sure what it is.");
                            break;
                    }
                }
                if (!string.IsNullOrEmpty(arguments.ExceptionType))
                {
                    condition.AppendFormat(" AND rfe.ExceptionType = '{0}'", EscapeSqlText(arguments.ExceptionType));
                }

            }
            #endregion

            // @records and @pages are outputs and can only be read after ExecuteDataset has
            // finished. PageNo and PageSize are copied from the request, not from the procedure.
            strProc = "SelectReturnExchangeInfoPageingByCondition";
            var parameters = new[]
                                  {
                                      new SqlParameter("@condition", condition.ToString()),
                                      new SqlParameter("@pageSize", arguments.PageSize),
                                      new SqlParameter("@pageNo", arguments.PageNo),
                                      new SqlParameter("@records", SqlDbType.Int),
                                      new SqlParameter("@pages", SqlDbType.Int)
                                  };
            parameters[3].Direction = ParameterDirection.Output;
            parameters[4].Direction = ParameterDirection.Output;
            System.Data.DataTable temp =
                Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, strProc, parameters)
                    .Tables[0];
            // Convert.ToInt32 throws on DBNull, so the procedure must set both outputs.
            paging.Records = Convert.ToInt32(parameters[3].Value);
            paging.Pages = Convert.ToInt32(parameters[4].Value);
            paging.PageNo = arguments.PageNo;
            paging.PageSize = arguments.PageSize;
            // ReturnItems is filled in place, so the paging DTO must provide that list itself.
            foreach (System.Data.DataRow row in temp.Rows)
            {
                ReturnExchangeInfoDTO returnInfo = GetReturnExchangeInfoDTO(row);
                paging.ReturnItems.Add(returnInfo);
            }
            return paging;
        }
        #endregion

        /// <summary>
        /// 获取异常信件关联的入库明细
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public List<ApplicationReturnDetailDTO> GetRelatedDetailsOfExceptionalReceipt(string applicationId)
        {
            // Reads the rows with a data reader on CurrentConnection, which the using block
            // disposes once all rows have been read. Prices come from unitprice and suit data from
            // the Com-suffixed columns, unlike GetApplicationReturnsDetail.
            List<ApplicationReturnDetailDTO> list = new List<ApplicationReturnDetailDTO>();
            strProc = "ProcAcceptGetDetailsOfInStock";
            SqlParameter acceptId = new SqlParameter("@AcceptId", applicationId);
            SqlParameter[] arParms = new SqlParameter[]{acceptId};
            using (IDataReader dr = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(CurrentConnection, CommandType.StoredProcedure, strProc, arParms))
            {
                while (dr.Read())
                {
                    ApplicationReturnDetailDTO returnDetail = new ApplicationReturnDetailDTO();
                    returnDetail.SKUId = dr["ProductCode"].ToString();
                    returnDetail.ProductName = dr["ProductName"].ToString();
                    returnDetail.Size = dr["Size"].ToString();
                    returnDetail.Amount = Convert.ToInt32(dr["Amount"]);
                    returnDetail.SellPrice = Convert.ToDecimal(dr["unitprice"]);
                    returnDetail.Discount = Convert.ToDecimal(dr["discount"]);
                    // Points is the only numeric column here with a NULL fallback. Amount,
                    // unitprice, discount and SuitRowNoCom go through Convert and must be present.
                    returnDetail.Points = dr["Points"] != DBNull.Value ? Convert.ToInt32(dr["Points"]) : 0;
                    // A NULL or blank ReasonId becomes null, since DBNull.ToString is empty. Other
                    // values are kept untrimmed.
                    returnDetail.ReasonId = dr["ReasonId"].ToString().Trim().Equals("") ? null : dr["ReasonId"].ToString();
                    returnDetail.OrderLineId = dr["LineId"] == DBNull.Value ? 0 : Convert.ToInt64(dr["LineId"]);
                    returnDetail.SuitId = dr["SuitCodeCom"].ToString();
                    returnDetail.SuitSerial = Convert.ToInt32(dr["SuitRowNoCom"]);
                    list.Add(returnDetail);
                }
            }
            return list;
        }

        /// <summary>
        /// 通过订单Id获取预退款
        /// cs客服系统
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="deductFreight"></param>
        /// <returns></returns>
        public decimal GetReturnCashByOrderId(string orderId, bool deductFreight, decimal money)
        {
            // The scalar is the pre-refund amount. A NULL or non-decimal result gives 0.
            // deductFreight and money go in as @DeductFreight and @m.
            strProc = "ProcGetReturnCashByOrderIdEx";
            SqlParameter orderIdParam = new SqlParameter("@OrderId", orderId);
            SqlParameter deduckFreghtParam = new SqlParameter("@DeductFreight", deductFreight);
            SqlParameter moneyParam = new SqlParameter("@m", money);
            SqlParameter[] arParms = new SqlParameter[]{
            orderIdParam,deduckFreghtParam,moneyParam};
            return (SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strProc,arParms) as decimal?)??0;
        }

        /// <summary>
        /// 根据受理单Id获取打印受理单的相关数据
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public System.Data.DataTable GetApplicationByIdForPrint(string applicationId)
        {
            // Only on-site return applications (AcceptType 2, ReturnType 1) match, so any other
            // code gives an empty table. TotalPrice is ReturnSum, and the paid, transfer and
            // premium amounts are constant 0 columns.
            strProc = @"select acceptCode,
Addressee,
Phone,
MobilePhone,
Province,
City,
Area,
Address,
ReturnSum as TotalPrice,
0 as PaidPrice,
returnCash,
0 as TransferPrice,
0 as PremiumPartPrice,
remarks
from Acceptform where AcceptCode=@AcceptCode and AcceptType=2 and ReturnType=1";
            SqlParameter acceptCode = new SqlParameter("@AcceptCode", applicationId);
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.Text,
                strProc, acceptCode).Tables[0];
        }

        /// <summary>
        /// 冻结异常信件
        /// </summary>
        /// <param name="applicationId"></param>
        public void Freeze(string applicationId)
        {
            // Freezing is allowed only from status 20, the assigned state that AssignToCs sets.
            // Any other status, including 0 for a missing letter, raises ApplicationExclusiveFault
            // before anything is written.
            if (GetExceptionalAcceptStatus(applicationId) != 20)
            {
                throw new ApplicationExclusiveFault("该异常受理单没有被领取，不允许执行冻结操作！");
            }
            strProc = "UPDATE ReturnsFormEx SET Status = 30 WHERE AcceptCode = @AcceptCode";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strProc,
                TextParameter("@AcceptCode", applicationId));
        }

        /// <summary>
        /// 修改异常受理单处理状态为处理完毕
        /// </summary>
        /// <param name="applicationId"></param>
        public void HandleComplete(string applicationId)
        {
            // Status 40 marks handling as finished. The update makes no check on the current
            // status, so it applies from any state.
            strProc = "UPDATE ReturnsFormEx SET Status = 40 WHERE AcceptCode = @AcceptCode";
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc,
                TextParameter("@AcceptCode", applicationId));
        }

        /// <summary>
        ///异常信件日志
        /// </summary>
        /// <param name="acceptCodem"></param>
        /// <param name="operateType"></param>
        /// <param name="csNo"></param>
        /// <param name="ip"></param>
        /// <param name="logTxt"></param>
        /// <returns></returns>
        public void AddLog(string acceptCodem, int operateType, string csNo, string ip, string logTxt)
        {
            // Operator, Ip and LogTxt go through TextParameter, so a null becomes empty text. The
            // application code and operation type are passed as given.
            strProc = @"INSERT INTO AcceptLog(AcceptCode,OperateType,Operator,Ip,LogTxt) VALUES(@AcceptCode,@OperateType,@Operator,@Ip,@LogTxt)";
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             new SqlParameter("@AcceptCode", acceptCodem),
                                             new SqlParameter("@OperateType", operateType),
                                             TextParameter("@Operator", csNo),
                                             TextParameter("@Ip", ip),
                                             TextParameter("@LogTxt", logTxt)
                                         };
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProc, arParms);
        }

        /// <summary>
        /// 激活异常信件处理权限的条件判断 
        /// </summary>
        /// <param name="returnsId"></param>
        public int GetAddHandleTimesResult(string returnsId)
        {
            strProc = "SELECT HandleTimes, StartDrawTime FROM ReturnsFormEx(NOLOCK) WHERE ReturnsCode = @ReturnsCode";
            System.Data.DataTable table = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.Text,
                strProc, TextParameter("@ReturnsCode", returnsId)).Tables[0];
            // Return codes: 3 when no letter row exists; 1 when the letter has been handled 3 or 6
            // times and its draw start time is still in the future; 2 when it has been handled 9
            // times; 0 otherwise.
            if (table.Rows.Count == 0)
            {
                return 3;
            }
            int handleTimes = Convert.ToInt32(table.Rows[0]["HandleTimes"]);
            // Convert.ToDateTime throws on DBNull, so any letter with a row must have
            // StartDrawTime set.
            DateTime startDrawTime = Convert.ToDateTime(table.Rows[0]["StartDrawTime"]);
            // Example: HandleTimes 3 with StartDrawTime tomorrow returns 1, while HandleTimes 3
            // with a past StartDrawTime falls through to 0. HandleTimes 9 returns 2 whatever the
            // time, because this first test only matches 3 and 6.
            if (DateTime.Now < startDrawTime && (handleTimes == 3 || handleTimes == 6))
            {
                return 1;
            }
            //这种情况这里不判断：今天挂起的，到明天还能重新领取解冻
            if (handleTimes == 9)
            {
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// 激活异常信件成功后添加日志
        /// </summary>
        /// <param name="returnsId"></param>
        /// <param name="logTxt"></param>
        /// <param name="csNo"></param>
        /// <param name="ip"></param>
        public int AddHandleTimes(string returnsId, string logTxt, string csNo, string ip)
        {
            // The method's result is the value the procedure leaves in @ReturnInfo. That parameter
            // is at index 4, which the final line reads.
            SqlParameter returnInfo = new SqlParameter("@ReturnInfo", SqlDbType.Int);
            strProc = "ProcAddHandleTimes";
            returnInfo.Direction = ParameterDirection.InputOutput;
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             new SqlParameter("@ReturnsCode", returnsId), 
                                             new SqlParameter("@LogTxt", logTxt), 
                                             new SqlParameter("@CSNo", csNo),
                                             new SqlParameter("@IP", ip), 
                                             returnInfo
                                         };
            SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strProc, arParms);
            return Convert.ToInt32(arParms[4].Value);
        }
        /// <summary>
        /// 获取日志信息
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public IList<ApplicationLogDTO> GetApplicationLog(string applicationId)
        {
            // Entries come oldest first. The LEFT JOIN keeps entries whose operator has no
            // Employee row, and for those the Operater field becomes an empty string.
            strProc = @"SELECT al.LogTxt,e.EmployeeName,al.CreateTime FROM AcceptLog al(NOLOCK)
                                      LEFT JOIN Employee e ON al.Operator = e.EmployeeNo WHERE AcceptCode = @AcceptCode ORDER BY CreateTime";
            System.Data.DataTable table = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.Text,
                strProc, new SqlParameter("@AcceptCode", applicationId)).Tables[0];
            IList<ApplicationLogDTO> list = new List<ApplicationLogDTO>();
            foreach (System.Data.DataRow row in table.Rows)
            {
                ApplicationLogDTO log = new ApplicationLogDTO();
                log.LogTxt = row["LogTxt"].ToString();
                log.Operater = row["EmployeeName"].ToString();
                log.LogTime = Convert.ToDateTime(row["CreateTime"]);
                list.Add(log);
            }
            return list;
        }

        /// <summary>
        /// 根据受理单号，异常信件单号 调用存储过程
        /// ProcReturnExchangeTransact
        /// 向信件表中插入记录
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="returnsId"></param>
        public void ReturnExchangeTransact(string applicationId, string returnsId)
        {
            // Runs the transact procedure for one application and one letter code on
            // CurrentConnection, with both values passed as given.
            strProc = @"ProcReturnExchangeTransact";
            SqlParameter[] arrayParameters = new SqlParameter[]
                                                 {
                                                     new SqlParameter("@acceptCode", applicationId), 
                                                     new SqlParameter("@ReturnsCode", returnsId),
                                                 };
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(CurrentConnection,
                                                                       CommandType.StoredProcedure, strProc, arrayParameters);
        }
        /// <summary>
        /// 是否验证受理单类型
        /// </summary>
        /// <param name="orderId"></param>
        /// <param name="applicationId"></param>
        /// <param name="returnType"></param>
        /// <returns>true: 新增需验证; false:新增不需验证</returns>
        public bool ValidateCreate(long orderId, string applicationId, byte returnType)
        {
            // Counts other applications (a different AcceptCode) on the same order with the same
            // ReturnType whose status is not -1, 80, 90 or 70. For example, an active status-10
            // return application on order 5 makes ValidateCreate(5, newCode, 1) true, while a
            // cancelled one does not.
            strProc = @"SELECT COUNT(1) FROM AcceptForm(nolock) WHERE FormCode=@FormCode AND AcceptCode <> @AcceptCode AND  ReturnType =@ReturnType AND [Status] NOT IN(-1,80,90,70)";
            SqlParameter[] arParms = new SqlParameter[]
                                         {
                                             new SqlParameter("@FormCode", orderId.ToString()),
                                             TextParameter("@AcceptCode", applicationId),
                                             new SqlParameter("@ReturnType", returnType)
                                         };
            // COUNT returns an int, so the cast succeeds. A null scalar gives 0 and false.
            int? result = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(connString, CommandType.Text,
                strProc, arParms) as int?;
            return (result??0)>0;
        }

        /// <summary>
        /// 订单金账户自动取消列表2010-5-6
        /// </summary>
        /// <returns></returns>
        public System.Data.DataSet AutoCancelList() 
        {
            // Returns every result set of the auto-cancel list procedure unchanged; it takes no
            // parameters.
            strProc = "ProcAcceptFormAutoCancelList";
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,
                strProc);
        }

        /// <summary>
        /// 订单金账户取消自动取消2010-5-6
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public bool AutoCancel(long pFormCode) 
        {
            strProc = "ProcAcceptFormAutoCancel";
            // Parameter positions come from the cached procedure definition. Index 0 is the order
            // code sent in, and index 1 is read back as the boolean result after execution.
            System.Data.SqlClient.SqlParameter[] arParms = Microsoft.ApplicationBlocks.Data.SqlHelperParameterCache.GetSpParameterSet(connString, strProc);
            arParms[0].Value = pFormCode;
            Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProc, arParms);
            return Convert.ToBoolean(arParms[1].Value);
        }

        /// <summary>
        /// 获取受理单状态
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public System.Data.DataTable GetStatusTableById(string applicationId)
        {
            // Both joins are LEFT JOINs. OrderStatus is NULL when there is no replacement order,
            // and ExceptionStatus is NULL when there is no exception letter.
            strProc = @"SELECT af.Status AcceptStatus,of1.Status OrderStatus,af.AcceptType,af.ReturnType,rfe.Status ExceptionStatus
FROM AcceptForm af LEFT JOIN OrderForm of1 ON af.NewFormCode = of1.FormCode
LEFT JOIN ReturnsFormEx rfe ON af.AcceptCode = rfe.AcceptCode
WHERE af.AcceptCode = @AcceptCode";
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, CommandType.Text, strProc,
                TextParameter("@AcceptCode", applicationId)).Tables[0];
        }

        /// <summary>
        /// 检查受理单是否允许修改
        /// 用于受理单的修改
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public bool CanEdit(string applicationId)
        {
            // Checks run in a fixed order, and the first failure throws ApplicationExclusiveFault.
            // Reaching the end always returns true, so false never comes back.
            System.Data.DataTable statusTable = GetStatusTableById(applicationId);
            if (statusTable.Rows.Count == 0)
            {
                throw new ApplicationExclusiveFault("没有查到该受理单！");
            }
            int acceptStatus = Convert.ToInt32(statusTable.Rows[0]["AcceptStatus"]);
            // 30 is the frozen status of the exception letter, read from ReturnsFormEx (Freeze
            // sets it there; AcceptForm has no status 30), while -1 below is the application's
            // own cancelled status. An application without an exception letter gets a NULL
            // there, which is not frozen.
            if (statusTable.Rows[0]["ExceptionStatus"].ToString() == "30")//异常信件已冻结
            {
                throw new ApplicationExclusiveFault("该受理单有异常，应领取后进行处理，不能直接修改！");
            }
            if (acceptStatus == -1)//已作废
            {
                throw new ApplicationExclusiveFault("该受理单已作废，不能修改！");
            }
            int acceptType = Convert.ToInt32(statusTable.Rows[0]["AcceptType"]);
            int returnType = Convert.ToInt32(statusTable.Rows[0]["ReturnType"]);
            // -100 is used when there is no replacement order. It matches none of the order-status
            // checks below, so such an application is judged only on its own status and type.
            int orderStatus = statusTable.Rows[0]["OrderStatus"] == DBNull.Value ? -100 : Convert.ToInt32(statusTable.Rows[0]["OrderStatus"]);
            //处理暂停中
            if (orderStatus == -7)
            {
                throw new ApplicationExclusiveFault("[等待系统处理]状态时不允许进行受理单的修改！");
            }
            // ReturnType 1 is treated as a return, and every other value goes to the exchange
            // branch. For returns, AcceptType 1 is editable only at status 10, and AcceptType 2 is
            // blocked from status 60 upward (60 throws, 50 passes).
            if (returnType == 1)
            {
                if (acceptStatus != 10 && acceptType == 1)//便捷退货受理单已入库
                {
                    throw new ApplicationExclusiveFault("便捷退货受理单已入库，不允许修改！");
                }
                if (acceptType == 2 && (acceptStatus >= 60))//已打印
                {
                    throw new ApplicationExclusiveFault("上门退货单已打印，不允许修改！");
                }
            }
            else//换货
            {
                // An exchange is locked once its replacement order has status 5, 6, or 20 and
                // above: 21 throws, while 10 does not. Status -6 is checked separately.
                if (orderStatus == 5 || orderStatus == 6 || orderStatus >= 20)//已出仓、已快递公司揽件 、已复核
                {
                    throw new ApplicationExclusiveFault("换出订单已出库，不允许修改！");
                }

                if (orderStatus == -6)//拒收
                {
                    throw new ApplicationExclusiveFault("换出订单已拒收，不允许修改！");
                }
            }
            return true;
        }

        /// <summary>
        /// 返回运费，受理单修改中使用
        /// 受理单修改时，取了运费，必须用这个运费值
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public decimal GetTransferFee(string applicationId)
        {
            // The WHERE on T2.IsRefund drops ReturnsForm rows that have no matching parcel, so the
            // LEFT JOIN behaves like an inner join. The first matching TransferFee is returned, or
            // 0 when none matches or the fee is NULL.
            strProc =
                    @"SELECT T2.TransferFee 
					FROM ReturnsForm T1 LEFT JOIN ParcelList T2 ON T1.ParcelListNo=T2.ParcelListNo		
					WHERE T2.IsRefund=1 AND t1.acceptcode=@AcceptCode";
            return SqlHelper.ExecuteScalar(connString, CommandType.Text, strProc,
                TextParameter("@AcceptCode", applicationId)) as decimal? ?? 0;
        }

        /// <summary>
        /// 通过受理单Id获取对应的退货单Id
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public string GetReturnsIdByApplicationId(string applicationId)
        {
            // Takes the ReturnsCode of the first ReturnsForm row for the application. No row gives
            // an empty string.
            strProc = "SELECT ReturnsCode FROM ReturnsForm WHERE AcceptCode = @AcceptCode";
            object result = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, strProc,
                TextParameter("@AcceptCode", applicationId));
            return result != null ? result.ToString() : "";
        }
        /// <summary>
        /// 受理单是否存在
        /// </summary>
        /// <param name="applicationId"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public bool ExistsApplication(string applicationId, AcceptReturnType type)
        {
            // Only HomeReturnAndReexchange narrows the check to AcceptType 2. Every other type
            // tests only that the code exists.
            string queryType = "";
            if (AcceptReturnType.HomeReturnAndReexchange == type)
            {
                queryType = " AND AcceptType = 2";
            }
            // SELECT 0 gives a boxed 0 when a row exists and null when none does. Existence is
            // therefore decided by null alone, never by the value.
            strProc = string.Format("SELECT 0 FROM AcceptForm WHERE AcceptCode = @AcceptCode {0}", queryType);
            object result = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(connString, CommandType.Text, strProc,
                TextParameter("@AcceptCode", applicationId));
            return (result == null ? 0 : 1) == 0 ? false : true;
        }
        /// <summary>
        /// 订单受理单中是否存在除了当前受理单之外的在处理中的受理单
        /// </summary>
        /// <param name="origOrderId"></param>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public bool ExistsReturnsFormNotCurrent(long origOrderId, string applicationId)
        {
            strProc = "ProcExistReturnsBill";
            var parms = new[]
                            {
                                new SqlParameter("@formCode", origOrderId),
                                new SqlParameter("@applicationId", applicationId)
                            };
            // Convert.ToBoolean turns a null scalar (no row) into false. Otherwise the procedure's
            // first value decides: 1 gives true and 0 gives false.
            return Convert.ToBoolean(Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, strProc, parms));
        }

        /// <summary>
        /// 判断是否已有【换货上门取件】
        /// </summary>
        /// <param name="orderID"></param>
        /// <returns></returns>
        public bool ExistsOnSiteApplication(string orderID)
        {
            // Any AcceptType 2 application on the order that is not cancelled (-1) counts,
            // whatever its ReturnType.
            strProc = @"SELECT 1 FROM AcceptForm(nolock) WHERE FormCode=@FormCode AND AcceptType=2 AND Status <>-1";
            int? result = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteScalar(connString, CommandType.Text, strProc,
                TextParameter("@FormCode", orderID)) as int?;
            // SELECT 1 returns an int, so the cast succeeds when a row exists. No row gives null,
            // which becomes false.
            return (result ?? 0) > 0;
        }

        /// <summary>
        /// 根据受理单Id获得受理单简要信息，只是方便页面呈现
        /// </summary>
        /// <param name="applicationId"></param>
        /// <returns></returns>
        public ApplicationDTO GetSummaryById(string applicationId)
        {
            // Loads the header only, like GetById without the line loading. No row gives an empty
            // DTO, and with several rows the last one wins.
            System.Data.DataTable head = GetApplicationById(applicationId);
            ApplicationDTO application = new ApplicationDTO();
            foreach (System.Data.DataRow row in head.Rows)
            {
                application = GetApplicationHeadDTO(row);
            }
            return application;
        }
    }
}
