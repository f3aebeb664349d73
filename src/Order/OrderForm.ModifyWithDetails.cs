/*
 * Writes edits to an existing order to SQL Server, using stored procedures and ad-hoc SQL that all
 * run on CurrentConnection, with the shared cmdText field overwritten by each command. Modify
 * always updates the order header and syncs the freight-free flag. When the caller reports changed
 * detail lines, it rebuilds lines, promotions and suits, re-checks available quantity, then
 * charges points and adjusts the VIP order records, throwing an exception when any check fails.
 * InsertDetail writes each new database line id back onto its detail object, and InsertPromotion
 * reads those ids, so lines must be inserted before promotions. The two static builders produce
 * explicitly typed parameter arrays for the insert procedures.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;
using System.Transactions;
using Selnotec.Services.Marketing.DTO;

namespace Selnotec.ERP.DAL.Order
{
	public partial class OrderForm : DalBase
	{
		//绑定ORDERFORM的存储过程参数
		private static SqlParameter[] BulidOrderFormInsertParameters(OrderInfo orderInfo, int isMustReturnMoneyToProductCard)
		{
			// Builds the typed parameter set for inserting an order header, adding one named
			// parameter per field; the names must match the procedure's parameters.
			List<SqlParameter> list = new List<SqlParameter>();

			// @returnID is element 0 of the returned array and gets no Value here; after execution
			// it holds whatever the procedure wrote back.
			SqlParameter parIdReturn = new SqlParameter("@returnID", SqlDbType.Int);
			parIdReturn.Direction = ParameterDirection.InputOutput;
			list.Add(parIdReturn);
			SqlParameter parCode = new SqlParameter("@FormCode", SqlDbType.BigInt);
			// The form code is taken from orderInfo.Id, so the order number already exists on the
			// model before the insert runs.
			parCode.Value = orderInfo.Id;
			list.Add(parCode);
			SqlParameter parUserId = new SqlParameter("@UserID", SqlDbType.Int);
			parUserId.Value = orderInfo.UserID;
			list.Add(parUserId);
			SqlParameter parUserName = new SqlParameter("@UserName", SqlDbType.NVarChar);
			parUserName.Value = orderInfo.UserName;
			list.Add(parUserName);
			SqlParameter parTrueName = new SqlParameter("@UserTrueName", SqlDbType.NVarChar);
			parTrueName.Value = orderInfo.UserTrueName;
			list.Add(parTrueName);
			SqlParameter parUserType = new SqlParameter("@UserType", SqlDbType.Int);
			// UserType is always sent as 0, whatever the order model holds.
			parUserType.Value = 0;
			list.Add(parUserType);
			SqlParameter parAddressee = new SqlParameter("@Addressee", SqlDbType.NVarChar);
			parAddressee.Value = orderInfo.ShipInfo.Addressee;
			list.Add(parAddressee);
			SqlParameter parProvince = new SqlParameter("@Province", SqlDbType.NVarChar);
			parProvince.Value = orderInfo.ShipInfo.Province;
			list.Add(parProvince);
			SqlParameter parCity = new SqlParameter("@City", SqlDbType.NVarChar);
			parCity.Value = orderInfo.ShipInfo.City;
			list.Add(parCity);
			SqlParameter parArea = new SqlParameter("@Area", SqlDbType.NVarChar);
			parArea.Value = orderInfo.ShipInfo.Area;
			list.Add(parArea);
			SqlParameter parAddress = new SqlParameter("@Address", SqlDbType.NVarChar);
			parAddress.Value = orderInfo.ShipInfo.Address;
			list.Add(parAddress);
			SqlParameter parPostalcode = new SqlParameter("@Postalcode", SqlDbType.NVarChar);
			parPostalcode.Value = orderInfo.ShipInfo.Postalcode;
			list.Add(parPostalcode);
			SqlParameter parPhone = new SqlParameter("@Phone", SqlDbType.NVarChar);
			parPhone.Value = orderInfo.ShipInfo.Phone;
			list.Add(parPhone);
			SqlParameter parMobilePhone = new SqlParameter("@MobilePhone", SqlDbType.NVarChar);
			parMobilePhone.Value = orderInfo.ShipInfo.MobilePhone;
			list.Add(parMobilePhone);
			SqlParameter parTransferId = new SqlParameter("@TransferID", SqlDbType.Char);
			parTransferId.Value = orderInfo.ShipInfo.TransferId;
			list.Add(parTransferId);
			// Money amounts are declared with precision 18 and scale 2, so a freight of 12.5
			// reaches the server as 12.50.
			SqlParameter parFreight = new SqlParameter("@TransferPrice", SqlDbType.Decimal);
			parFreight.Precision = 18;
			parFreight.Scale = 2;
			parFreight.Value = orderInfo.SumInfo.Freight;
			list.Add(parFreight);
			SqlParameter parAdditionPrice = new SqlParameter("@AdditionalPrice", SqlDbType.Decimal);
			parAdditionPrice.Precision = 18;
			parAdditionPrice.Scale = 2;
			parAdditionPrice.Value = orderInfo.SumInfo.AdditionalSum;
			list.Add(parAdditionPrice);
			SqlParameter parCallBefore = new SqlParameter("@CallBefore", SqlDbType.Bit);
			parCallBefore.Value = orderInfo.ShipInfo.CallBefore;
			list.Add(parCallBefore);
			SqlParameter parReceiveTime = new SqlParameter("@ReceiveTime", SqlDbType.NVarChar);
			parReceiveTime.Value = orderInfo.ShipInfo.ReceiveTime;
			list.Add(parReceiveTime);
			SqlParameter parStatus = new SqlParameter("@Status", SqlDbType.Int);
			parStatus.Value = orderInfo.StatusCode;
			list.Add(parStatus);
			SqlParameter parNeedInvoice = new SqlParameter("@NeedInvoice", SqlDbType.Bit);
			parNeedInvoice.Value = orderInfo.InvoiceInfo.NeedInvoice;
			list.Add(parNeedInvoice);
			SqlParameter parInvoiceTitle = new SqlParameter("@InvoiceTitle", SqlDbType.NVarChar);
			parInvoiceTitle.Value = orderInfo.InvoiceInfo.Title;
			list.Add(parInvoiceTitle);
			SqlParameter parInvoiceType = new SqlParameter("@InvoiceType", SqlDbType.NVarChar);
			parInvoiceType.Value = orderInfo.InvoiceInfo.Type;
			list.Add(parInvoiceType);
			SqlParameter parSysInvoiceNo = new SqlParameter("@SysInvoiceNo", SqlDbType.NVarChar);
			// Both invoice numbers start blank on insert and are never taken from InvoiceInfo.
			parSysInvoiceNo.Value = string.Empty;
			list.Add(parSysInvoiceNo);
			SqlParameter parTaxInvoiceNo = new SqlParameter("@TaxInvoiceNo", SqlDbType.NVarChar);
			parTaxInvoiceNo.Value = string.Empty;
			list.Add(parTaxInvoiceNo);
			SqlParameter parComment = new SqlParameter("@Comment", SqlDbType.NVarChar);
			parComment.Value = orderInfo.ShipInfo.Comment;
			list.Add(parComment);

			SqlParameter parEmail = new SqlParameter("@Email", SqlDbType.NVarChar);
			parEmail.Value = orderInfo.ShipInfo.Email;
			list.Add(parEmail);
			SqlParameter parPaymentTypeId = new SqlParameter("@PaymentTypeID", SqlDbType.Char);
			parPaymentTypeId.Value = orderInfo.PaymentTypeId;
			list.Add(parPaymentTypeId);
			SqlParameter parPaymentType = new SqlParameter("@PaymentType", SqlDbType.NVarChar);
			parPaymentType.Value = orderInfo.PaymentType;
			list.Add(parPaymentType);
			SqlParameter parIsCasing = new SqlParameter("@IsCasing", SqlDbType.Bit);
			parIsCasing.Value = orderInfo.ShipInfo.IsCasing;
			list.Add(parIsCasing);
			SqlParameter parWords = new SqlParameter("@Words", SqlDbType.NVarChar);
			parWords.Value = orderInfo.ShipInfo.Words;
			list.Add(parWords);
			SqlParameter parCSNo = new SqlParameter("@CSNo", SqlDbType.VarChar);
			parCSNo.Value = orderInfo.OperatorInfo.CsNo;
			list.Add(parCSNo);
			SqlParameter parCSName = new SqlParameter("@CSName", SqlDbType.NVarChar);
			parCSName.Value = orderInfo.OperatorInfo.CsName;
			list.Add(parCSName);
			SqlParameter parHouseCode = new SqlParameter("@HouseCode", SqlDbType.VarChar);
			parHouseCode.Value = orderInfo.HouseCode;
			list.Add(parHouseCode);
			SqlParameter parMediaCode = new SqlParameter("@MediaCode", SqlDbType.NVarChar);
			parMediaCode.Value = orderInfo.MediaCode;
			list.Add(parMediaCode);
			SqlParameter parTransferWay = new SqlParameter("@TransferWay", SqlDbType.NVarChar);
			parTransferWay.Value = orderInfo.ShipInfo.TransferWay;
			list.Add(parTransferWay);
			SqlParameter parIsModify = new SqlParameter("@IsModify", SqlDbType.Bit);
			// IsModify is fixed to false because this parameter set only describes a new order.
			parIsModify.Value = false;
			list.Add(parIsModify);
			SqlParameter parExpressCompanyId = new SqlParameter("@expressCompanyID", SqlDbType.Int);
			parExpressCompanyId.Value = orderInfo.ShipInfo.ExpressCompanyId;
			list.Add(parExpressCompanyId);
			SqlParameter parPrice = new SqlParameter("@Price", SqlDbType.Decimal);
			parPrice.Precision = 18;
			parPrice.Scale = 2;
			parPrice.Value = orderInfo.SumInfo.GoodsSum;
			list.Add(parPrice);
			// DiscountSum is sent here as @discount; Modify sends the same value under the name
			// @PremiumPartPrice.
			SqlParameter parPremiumPartPrice = new SqlParameter("@discount", SqlDbType.Decimal);
			parPremiumPartPrice.Precision = 18;
			parPremiumPartPrice.Scale = 2;
			parPremiumPartPrice.Value = orderInfo.SumInfo.DiscountSum;
            list.Add(parPremiumPartPrice);
            SqlParameter pareAreaId = new SqlParameter("@areaid", SqlDbType.NVarChar);
            pareAreaId.Value = orderInfo.ShipInfo.AreaId;
            list.Add(pareAreaId);
            SqlParameter parOldOrder = new SqlParameter("@oldOrder", SqlDbType.BigInt);
            parOldOrder.Value = orderInfo.PrevOrderID;
            list.Add(parOldOrder);
            SqlParameter parSendHouseSign = new SqlParameter("@SendHouseSign", SqlDbType.Int);
            parSendHouseSign.Value = orderInfo.ShipInfo.SendHouseSign;
            list.Add(parSendHouseSign);
            // The caller's flag is passed through unchanged as an int.
            SqlParameter parIsMustReturnMoneyToProductCard = new SqlParameter("@isMustReturnMoneyToProductCard", SqlDbType.Int);
            parIsMustReturnMoneyToProductCard.Value = isMustReturnMoneyToProductCard;
            list.Add(parIsMustReturnMoneyToProductCard);
            SqlParameter parAllPoints = new SqlParameter("@Points", SqlDbType.Int);
            parAllPoints.Value = orderInfo.SumInfo.AllPoints;
            list.Add(parAllPoints);
            SqlParameter parWebSource = new SqlParameter("@webSource", SqlDbType.NVarChar);
            parWebSource.Value = orderInfo.WebSourceUserName;
            list.Add(parWebSource);
            return list.ToArray();
		}

		/// <summary>
		/// 订单修改
		/// </summary>
		public void Modify(OrderInfo order, bool detailIsChanged, int isMustReturnMoneyToProductCard)
		{
			#region 订单修改：不修改详单
            // The header update runs on every call, whatever detailIsChanged says; only the fields
            // listed below are rewritten, so user identity and status are left as stored.
            cmdText = "ProcOrderFormUpdateEx7";
			// These parameters use the name/value constructor, so SqlClient infers each database
			// type from the CLR value rather than using the explicit decimal(18,2) typing of the
			// insert builder; AdditionalSum is sent here as @PackageSum.
			SqlParameter[] parameters = new SqlParameter[]{
                new SqlParameter("@FormCode", order.Id),
				new SqlParameter("@Addressee", order.ShipInfo.Addressee),
				new SqlParameter("@Province", order.ShipInfo.Province),
				new SqlParameter("@City", order.ShipInfo.City),
				new SqlParameter("@Area", order.ShipInfo.Area),
				new SqlParameter("@Address", order.ShipInfo.Address),
				new SqlParameter("@Postalcode", order.ShipInfo.Postalcode),
				new SqlParameter("@Phone", order.ShipInfo.Phone),
				new SqlParameter("@MobilePhone", order.ShipInfo.MobilePhone),
				// 配送信息
				new SqlParameter("@TransferID", order.ShipInfo.TransferId),
				new SqlParameter("@TransferWay", order.ShipInfo.TransferWay),
				new SqlParameter("@TransferPrice", order.SumInfo.Freight),
				new SqlParameter("@PackageSum", order.SumInfo.AdditionalSum),
				new SqlParameter("@CallBefore", order.ShipInfo.CallBefore),
				// 发票
				new SqlParameter("@NeedInvoice", order.InvoiceInfo.NeedInvoice),
				new SqlParameter("@InvoiceTitle", order.InvoiceInfo.Title),
				new SqlParameter("@InvoiceType", order.InvoiceInfo.Type),
				new SqlParameter("@SysInvoiceNo", string.Empty),
				new SqlParameter("@TaxInvoiceNo", string.Empty),
				// 其他
				new SqlParameter("@Comment", order.ShipInfo.Comment),
				new SqlParameter("@Email", order.ShipInfo.Email),
				new SqlParameter("@IsCasing", order.ShipInfo.IsCasing),
				new SqlParameter("@Words", order.ShipInfo.Words),
				new SqlParameter("@PaymentTypeID", order.PaymentTypeId),
				new SqlParameter("@PaymentType", order.PaymentType),
				// 外部参数
				new SqlParameter("@HouseCode", order.HouseCode),
				new SqlParameter("@expressCompanyID", order.ShipInfo.ExpressCompanyId),
				new SqlParameter("@price", order.SumInfo.GoodsSum),
				new SqlParameter("@PremiumPartPrice", order.SumInfo.DiscountSum),
                new SqlParameter("@areaid", order.ShipInfo.AreaId),
                new SqlParameter("@SendHouseSign",order.ShipInfo.SendHouseSign),
                new SqlParameter("@IsMustReturnMoneyToProductCard", isMustReturnMoneyToProductCard),
                new SqlParameter("@Points", order.SumInfo.AllPoints),
                new SqlParameter("@ReceiveTime", order.ShipInfo.ReceiveTime)
			};
			SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, cmdText, parameters);
            // res holds the return code of the points procedures further down; 1 means success.
            int res = 0;
            // The freight-free flag is kept apart from the header. It is read back and written
            // only when it differs, so an unchanged flag costs one read and no write.
            if (order.IsFreightFree != GetOrderExCsIsFreightFree(order.Id))
            {
                SetOrderExCsIsFreightFree(order.Id, order.IsFreightFree);
            }
			#endregion
	        // When detailIsChanged is false the method ends here, leaving lines, promotions,
	        // points and VIP records untouched.
	        if (detailIsChanged)
	        {
	            #region 订单修改：修改详单
	            // The order of these steps matters: old lines go first, then InsertDetail assigns
	            // fresh LineIds that InsertPromotion needs for line-level promotion rows, so
	            // promotions must be cleared and inserted after the lines.
	            ClearDetail(order);
	            InsertDetail(order);
	            ClearPromotion(order);
	            InsertPromotion(order);
				InsertSuit(order);
	            // A false result means the quantity procedure did not return 1; the message says
	            // the orderable quantity is insufficient, and the writes made above are not undone
	            // by this method.
	            if (!UpdateForOrderByFormCode(order))
	                throw new Exception("可定量不足");

                //绑定积分扣减相关信息
                if (order.SumInfo.AllPoints > 0)
                {
                    // Points are charged only when the order uses points; PayPoints must return
                    // exactly 1, and any other code throws with a message asking to check the
                    // points balance.
                    res = PayPoints(order.Id, order.OperatorInfo.CsNameAndNo, "");

                    if (res != 1)
                    {
                        throw new Exception("积分扣减失败，不能修改订单，请检查是否有足够的积分！");
                    }
                }

                // VIP records follow the change between the previous and current "contains
                // VIP-area product" flags: true to false cancels the record, false to true adds
                // one with 0, and an unchanged flag does nothing.
                if (!order.ContainVipMemberAreaProduct && order.IsContainVipMemberAreaProductPre)
                {
                    CancelVipOrder(order.Id);
                }
                else if (order.ContainVipMemberAreaProduct && !order.IsContainVipMemberAreaProductPre)
                {
                    AddVipOrder(order.Id, 0);
                }
                // The first branch checks the History flag and the second checks the Pre flag. For
                // example, IsPointsEqualFreight true with History true matches neither branch, so
                // nothing is charged again; true with History false charges points and marks the
                // VIP order as pointed (1).
                if (order.IsPointsEqualFreight && !order.IsPointsEqualFreightHistory)
                {
                    res = PayPointsWriteOffFreight(order.Id, order.OperatorInfo.CsNameAndNo, "");
                    if (res != 1)
                    {
                        // The message says the 200-point deduction that covers freight for
                        // VIP-area goods failed, so the order cannot be modified.
                        throw new Exception("购买VIP专区商品享受200积分抵运费扣减失败，不能修改订单，请检查是否有足够的积分！");
                    }
                    UpdateVipOrderPointed(order.Id, 1);
                }
                else if (order.IsPointsEqualFreightPre && !order.IsPointsEqualFreight)
                {
                    // When points-for-freight was on before and is now off, only the pointed mark
                    // is reset to 0; no points call is made.
                    UpdateVipOrderPointed(order.Id, 0);
                }
	            #endregion
	        }
		}

		/// <summary>
		/// Cancels by setting Status to -1 on every w_vip_order row for the order instead of
		/// deleting them; orderId is a long, so it is formatted as plain digits.
		/// </summary>
		public void CancelVipOrder(long orderId)
		{
            cmdText = string.Format("UPDATE w_vip_order SET Status = -1 WHERE OrderCode = {0}", orderId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText);
		}

		/// <summary>
		/// Reads all VIP order rows for one order with a nolock hint and maps each row to a DTO.
		/// </summary>
		public IList<VipPointedOrderDTO> GetVipOrder(long orderId)
		{
            cmdText = string.Format("SELECT * FROM w_vip_order(nolock) WHERE OrderCode = {0}", orderId);
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, cmdText);
            IList<VipPointedOrderDTO> vipOrder = new List<VipPointedOrderDTO>();
            if (ds != null && ds.Tables != null && ds.Tables[0].Rows != null)
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    // State and history map DBNull to false, and IsPoint maps DBNull to 0; ID,
                    // OrderCode, Addtime and Status are converted directly, so a DBNull in any of
                    // them makes Convert throw InvalidCastException.
                    vipOrder.Add(new VipPointedOrderDTO
                    {
                        Id = Convert.ToInt32(dr["ID"]),
                        OrderId = Convert.ToInt64(dr["OrderCode"]),
                        State = dr["State"] != DBNull.Value && Convert.ToBoolean(dr["State"]),
                        IsPoint = dr["IsPoint"] == DBNull.Value ? 0 : Convert.ToInt32(dr["IsPoint"]),
                        Addtime = Convert.ToDateTime(dr["Addtime"]),
                        Status = Convert.ToInt32(dr["Status"]),
                        History = dr["history"] != DBNull.Value && Convert.ToBoolean(dr["history"])
                    });
                }
            }
            // The list is empty, never null, when no rows match.
            return vipOrder;
		}

        /// <summary>
        /// 清除订单详单
        /// </summary>
        private void ClearDetail(OrderInfo order)
        {
            // Deletes every detail line stored under the order's form code, so InsertDetail can
            // re-create the full set.
            cmdText = "ProcOrderDetailDeleteAll";
            SqlParameter[] parameters = new SqlParameter[]{
				new SqlParameter("@FormCode", order.Id)
			};
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, cmdText, parameters);
        }

        /// <summary>
        /// 修改预返可定量
        /// </summary>
        /// <param name="order">主订单</param>
        /// <returns>成功或失败</returns>
        private bool UpdateForOrderByFormCode(OrderInfo order)
        {
            // Runs the quantity procedure and reads its RETURN value through an unnamed
            // ReturnValue parameter.
            cmdText = "ProcOrderFormModifyUpdateForOrder";
			SqlParameter paramRtn = new SqlParameter();
			paramRtn.Direction = ParameterDirection.ReturnValue;
			SqlParameter[] paramList = new SqlParameter[] { 
				paramRtn, new SqlParameter("@FormCode", order.Id)
			};
			SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, cmdText, paramList);
			int returnValue = Convert.ToInt32(paramRtn.Value);
			// Only a return value of 1 counts as success: 0 or any other code gives false, and
			// Modify then throws.
			return returnValue == 1 ? true : false;
        }

        /// <summary>
        /// 插入订单详单
        /// </summary>
        private void InsertDetail(OrderInfo order)
        {
			// insert detail
			cmdText = "ProcOrderDetailInsert7";
			// Each detail line costs one procedure call; an empty Details collection inserts
			// nothing.
			foreach (OrderDetailInfo detail in order.Details)
			{
				// @lineid is InputOutput with no input value; the procedure writes the new line id
				// into it.
				SqlParameter pLIneID = new SqlParameter("@lineid", SqlDbType.BigInt);
				pLIneID.Direction = ParameterDirection.InputOutput;

				SqlParameter[] parameters = new SqlParameter[]{
					pLIneID,
					new SqlParameter("@FormCode", order.Id),
					new SqlParameter("@ProductCode", detail.ProductCode),
					new SqlParameter("@ProductName", detail.ProductName),
					new SqlParameter("@Unit", detail.Unit),
					new SqlParameter("@Size", detail.Size),
					new SqlParameter("@OrderAmount", detail.OrderAmount),
					new SqlParameter("@SellPrice", detail.SellPrice),
					new SqlParameter("@Discount", detail.Discount),
					new SqlParameter("@SuitCode", detail.SuitCode),
					new SqlParameter("@SuitRowNo", detail.SuitSerial),
					new SqlParameter("@CiXiu", detail.CiXiu),
					new SqlParameter("@ZhiBan", detail.ZhiBan),
					new SqlParameter("@IsLargess", detail.IsLargess),
					new SqlParameter("@IsSpecial",detail.IsSpecial),
					new SqlParameter("@ISShortInSize", detail.IsShortInSize),
					new SqlParameter("@Points", detail.Points),
					new SqlParameter("@PresentPoint", detail.PresentPoint)
				};
				SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, cmdText, parameters);
				// The new id is stored on the detail so that InsertPromotion can link line-level
				// promotions to it.
				detail.LineId = Convert.ToInt64(pLIneID.Value);
			}
        }

        /// <summary>
        /// 绑定订单详单存储过程参数
        /// </summary>
        /// <param name="orderId">订单ID</param>
        /// <param name="detail">详单</param>
        /// <returns>参数集</returns>
        private static SqlParameter[] bulidOrderDetailInsertParameter(long orderId, OrderDetailInfo detail)
        {
            // Builds the explicitly typed parameter set for a detail insert. Unlike the inline
            // list in InsertDetail, it has no Points or PresentPoint and puts @lineid last.
            List<SqlParameter> list = new List<SqlParameter>();
            SqlParameter parCode = new SqlParameter("@FormCode", SqlDbType.BigInt);
            parCode.Value = orderId;
            list.Add(parCode);
            SqlParameter parProductCode = new SqlParameter("@ProductCode", SqlDbType.NVarChar);
            parProductCode.Value = detail.ProductCode;
            list.Add(parProductCode);
            SqlParameter parProductName = new SqlParameter("@ProductName", SqlDbType.NVarChar);
            parProductName.Value = detail.ProductName;
            list.Add(parProductName);
            SqlParameter parUnit = new SqlParameter("@Unit", SqlDbType.NChar);
            parUnit.Value = detail.Unit;
            list.Add(parUnit);
            SqlParameter parSize = new SqlParameter("@Size", SqlDbType.NVarChar);
            parSize.Value = detail.Size;
            list.Add(parSize);
            SqlParameter parAmount = new SqlParameter("@OrderAmount", SqlDbType.Int);
            parAmount.Value = detail.OrderAmount;
            list.Add(parAmount);
            SqlParameter parSellPrice = new SqlParameter("@SellPrice", SqlDbType.Decimal);
            parSellPrice.Precision = 18;
            parSellPrice.Scale = 2;
            parSellPrice.Value = detail.SellPrice;
            list.Add(parSellPrice);
            // Discount uses scale 3 while prices use scale 2, so a discount of 0.875 keeps all
            // three digits.
            SqlParameter parDiscount = new SqlParameter("@Discount", SqlDbType.Decimal);
            parDiscount.Precision = 18;
            parDiscount.Scale = 3;
            parDiscount.Value = detail.Discount;
            list.Add(parDiscount);
            SqlParameter parSuitCode = new SqlParameter("@SuitCode", SqlDbType.NVarChar);
            parSuitCode.Value = detail.SuitCode;
            list.Add(parSuitCode);
            SqlParameter parSuitRowNo = new SqlParameter("@SuitRowNo", SqlDbType.Int);
            parSuitRowNo.Value = detail.SuitSerial;
            list.Add(parSuitRowNo);
            SqlParameter parCixiu = new SqlParameter("@CiXiu", SqlDbType.Decimal);
            parCixiu.Precision = 18;
            parCixiu.Scale = 2;
            parCixiu.Value = detail.CiXiu;
            list.Add(parCixiu);
            SqlParameter parZhiBan = new SqlParameter("@ZhiBan", SqlDbType.Decimal);
            parZhiBan.Precision = 18;
            parZhiBan.Scale = 2;
            parZhiBan.Value = detail.ZhiBan;
            list.Add(parZhiBan);
            SqlParameter parIsLargess = new SqlParameter("@IsLargess", SqlDbType.Bit);
            parIsLargess.Value = detail.IsLargess;
            list.Add(parIsLargess);
            SqlParameter parIsSpecial = new SqlParameter("@IsSpecial", SqlDbType.Bit);
            parIsSpecial.Value = detail.IsSpecial;
            list.Add(parIsSpecial);
            SqlParameter parIsShortInSize = new SqlParameter("@ISShortInSize", SqlDbType.Bit);
            parIsShortInSize.Value = detail.IsShortInSize;
            list.Add(parIsShortInSize);
            SqlParameter parLineId = new SqlParameter("@lineid", SqlDbType.BigInt);
            parLineId.Direction = ParameterDirection.InputOutput;
            list.Add(parLineId);
            return list.ToArray();
        }

        /// <summary>
        /// Removes the order's existing promotion rows by formatting the order id into
        /// CLEAR_PROMOTION_SQL.
        /// </summary>
        private void ClearPromotion(OrderInfo order)
        {
            string sql = string.Format(CLEAR_PROMOTION_SQL, order.Id);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        private void InsertPromotion(OrderInfo order)
        {
            // Collects every promotion insert into one batch so they go to the server in a single
            // round trip. For example, one order-level promotion plus two lines with one promotion
            // each gives three statements.
            StringBuilder sb = new StringBuilder();

            // Order-level promotions are written with line id 0; line-level ones below use the
            // LineId set by InsertDetail.
            if (order.Promotions != null && order.Promotions.Count > 0)
                foreach (OrderPromotion hdt in order.Promotions)
                    sb.AppendFormat(INSERT_PROMOTION_SQL, order.Id, 0, EscapeSqlText(hdt.Promotion.Id), EscapeSqlText(hdt.Promotion.Name), hdt.Promotion.IsConditionItem ? 1 : 0);
            foreach (OrderDetailInfo detail in order.Details)
                if (detail.Promotions != null && detail.Promotions.Count > 0)
                    foreach (PromotionInfo cxdt in detail.Promotions)
                        sb.AppendFormat(INSERT_PROMOTION_SQL, order.Id, detail.LineId, EscapeSqlText(cxdt.Id), EscapeSqlText(cxdt.Name), cxdt.IsConditionItem ? 1 : 0);

            // With no promotions the batch is empty, and running an empty command text would make
            // SqlClient throw, so the call is skipped.
            if (sb.Length == 0)
                return;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sb.ToString());
        }

        /// <summary>
        /// Doubles single quotes so a value can sit inside a quoted SQL literal, e.g. it's becomes
        /// it''s; null stays null, which AppendFormat writes as an empty string.
        /// </summary>
        private static string EscapeSqlText(object value)
        {
            return value == null ? null : Convert.ToString(value).Replace("'", "''");
        }
    }
}
