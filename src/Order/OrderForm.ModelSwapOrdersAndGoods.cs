/*
 * Loads one order with its lines, promotions, suits and member-area flags into an OrderInfo. It
 * also writes exchange orders through stored procedures, settles payment on them, and looks up
 * goods for ordering. GetModel reads the header row first, then runs follow-up queries keyed by
 * the same order id; line-level promotions are matched against details that were loaded just
 * before. CreateSwapOrder gets the new order id back from the first parameter of its insert
 * procedure, then saves details and prices under that id; the payment methods expect an order
 * whose Id is already set. Every method assigns the shared strSql field just before use, so its
 * value only holds until the next call.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

using System.Data;
using System.Collections;
using System.Transactions;

using Selnotec.ERP.Common.Data;

using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.DAL.Order
{
    ///<summary>
    ///功能:订单处理
    /// </summary>
    public partial class OrderForm : DalBase
    {
        /// <summary>
        /// GetModel discovers this procedure's parameters at runtime and fills only the first one,
        /// so the order id must be that procedure's first parameter.
        /// </summary>
        private const string PROC_ORDERFORMVIEW = "ProcOrderFormView";
        /// <summary>
        /// InsertSuit calls this procedure once per suit in the order.
        /// </summary>
        private const string PROC_ORDERSUIT_INSERT = "ProcOrderSuitInsert";
        /// <summary>
        /// 取一个订单的详细信息
        ///结果包括订单及订单详细内容
        /// </summary>
        /// <param name="orderId">订单单号</param>
        /// <returns>订单信息</returns>
        public OrderInfo GetModel(long orderId)
        {
            strSql = PROC_ORDERFORMVIEW;
            // Only index 0 is assigned below; any other parameter the procedure declares is sent
            // with no value set.
            SqlParameter[] cmdParms = SqlHelperParameterCache.GetSpParameterSet(connString, strSql);
            cmdParms[0].Value = orderId;

            // Stays null, and is returned as null, when the procedure yields no row.
            OrderInfo order=null;
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, strSql, cmdParms))
            {
                // Only the first row is read; any further header rows are ignored.
                if (dr.Read())
                {
                    order = new OrderInfo();
                    order.Id = orderId;
                    // Direct casts such as (int) and (bool) throw if the column is DBNull or of
                    // another type. Only ExpressCompanyID, AllPoints, IsFreeze, WebSourceUserName
                    // and Weight are guarded against DBNull. ToString on DBNull gives an empty
                    // string.
                    order.UserID = (int)dr["UserId"];
                    order.UserName = dr["UserName"].ToString();
                    order.PostTime = Convert.ToDateTime(dr["PostTime"]);
                    order.StatusCode = (int)dr["Status"];
                    order.StatusName = dr["StatusName"].ToString();

                    // The code assigns through ShipInfo, SumInfo, InvoiceInfo and OperatorInfo
                    // without creating them, so it relies on a new OrderInfo already holding these
                    // objects.
                    order.ShipInfo.Addressee = dr["Addressee"].ToString();
                    order.ShipInfo.Province=  dr["Province"].ToString();
                    order.ShipInfo.City =  dr["City"].ToString();
                    order.ShipInfo.Area = dr["Area"].ToString();
                    order.ShipInfo.AreaId = dr["AreaId"].ToString();
                    order.ShipInfo.Address = dr["Address"].ToString();
                    order.ShipInfo.Postalcode = dr["Postalcode"].ToString();
                    order.ShipInfo.Phone = dr["Phone"].ToString();
                    order.ShipInfo.MobilePhone = dr["MobilePhone"].ToString();
                    order.ShipInfo.TransferId = dr["TransferID"].ToString();
                    order.ShipInfo.TransferWay = dr["TransferWay"].ToString();
                    order.ShipInfo.CallBefore = (bool)dr["CallBefore"];
                    order.ShipInfo.ReceiveTime = dr["ReceiveTime"].ToString();
                    order.ShipInfo.Comment = dr["Comment"].ToString();
                    order.ShipInfo.Email =dr["Email"].ToString();
                    order.ShipInfo.IsCasing = (bool)dr["IsCasing"];
                    order.ShipInfo.SendHouseSign = (int)dr["SendHouseSign"];
                    // A NULL express company becomes 0; for example, DBNull gives 0 and 12 gives
                    // 12.
                    order.ShipInfo.ExpressCompanyId = dr["ExpressCompanyID"] == DBNull.Value ? 0 : Convert.ToInt32(dr["ExpressCompanyID"]);

                    order.SumInfo.GoodsSum = (decimal)dr["Price"];
                    order.SumInfo.PaidSum = (decimal)dr["PaidPrice"];
                    order.SumInfo.Freight = (decimal)dr["TransferPrice"];
                    order.SumInfo.PackageSum = (decimal)dr["PackageSum"];
                    order.SumInfo.AdditionalSum = (decimal)dr["AdditionalPrice"];
                    order.SumInfo.DiscountSum = (decimal)dr["PremiumPartPrice"];
                    // A NULL points total is read as 0 rather than throwing.
                    order.SumInfo.AllPoints =dr["AllPoints"]==DBNull.Value ?0: Convert.ToInt32(dr["AllPoints"]);

                    order.PaymentTypeId = dr["PaymentTypeID"].ToString();
                    order.PaymentType = dr["PaymentType"].ToString();

                    order.InvoiceInfo.NeedInvoice = (bool)dr["NeedInvoice"];
                    order.InvoiceInfo.Title = dr["InvoiceTitle"].ToString();
                    order.InvoiceInfo.Type = dr["InvoiceType"].ToString();

                    // Convert.ToByte throws OverflowException for values outside 0–255.
                    order.OrderSourceCode = Convert.ToByte(dr["FormType"]);
                    order.OrderTypeCode = Convert.ToByte(dr["OrderType"]);
                    order.MediaCode = dr["MediaCode"].ToString();

                    order.HouseCode = dr["HouseCode"].ToString();

                    order.OperatorInfo.CsNo = dr["CSNo"].ToString();
                    order.OperatorInfo.CsName = dr["CSName"].ToString();
                    //增加是否锁定标志位
                    order.IsFreeze = dr["IsFreeze"] != System.DBNull.Value && Convert.ToBoolean(dr["IsFreeze"]);
                    order.WebSourceUserName = dr["WebSourceUserName"] == DBNull.Value ? string.Empty : dr["WebSourceUserName"].ToString();

                    // A NULL weight is read as 0M.
                    order.Weight = dr["Weight"] == DBNull.Value ? 0M : Convert.ToDecimal(dr["Weight"]);

                    order.TransferStatus = Convert.ToInt32(dr["TransferStatus"]);
                    order.SendCode = dr["SendCode"].ToString();

                    //获得订单详细
                    strSql = string.Format(@"SELECT  LineId,ProductCode,ProductName,Unit,OrderAmount,SellPrice,Discount,Size,SuitCode,SuitRowNo,
DistributeAmount,IsLargess,IsSpecial,IsShortInSize,Points,PresentPoint FROM OrderDetail where FormCode={0}", orderId);
                    // This reader is opened while the header reader dr is still open and uses the
                    // same connString.
                    using (IDataReader dr2 = SqlHelper.ExecuteReader(connString, CommandType.Text, strSql))
                    {
                        OrderDetailInfo detail;
                        while (dr2.Read())
                        {
                            // The first eight values are read by position and must follow the
                            // SELECT column order: LineId, ProductCode, ProductName, Unit,
                            // OrderAmount, SellPrice, Discount, Size. The three flags are read by
                            // name and passed as IsSpecial, IsLargess, IsShortInSize, which
                            // differs from their order in the SELECT.
                            detail = new OrderDetailInfo(order,
                                (long)dr2[0],
                                dr2[1].ToString(),
                                dr2[2].ToString(), 
                                dr2[3].ToString(),
                                (int)dr2[4], (decimal)dr2[5], 
                                (decimal)dr2[6], dr2[7].ToString(), 
                                (bool)dr2["IsSpecial"], (bool)dr2["IsLargess"], (bool)dr2["IsShortInSize"]);
                            detail.SuitCode = dr2["SuitCode"].ToString();
                            // SuitRowNo is cast without a DBNull check, so a NULL row number
                            // throws here.
                            detail.SuitSerial = (int)dr2["SuitRowNo"];
                            detail.Points = dr2["Points"] == DBNull.Value ? 0 : Convert.ToInt32(dr2["Points"]);
                            detail.DistributeAmount = dr2["DistributeAmount"] == DBNull.Value ? 0 : Convert.ToInt32(dr2["DistributeAmount"]);
                            detail.PresentPoint = dr2["PresentPoint"] == DBNull.Value ? 0 : Convert.ToInt32(dr2["PresentPoint"]);
                            // Details must be fully loaded before the promotion pass below,
                            // because line-level promotions are attached by searching this list.
                            order.Details.Add(detail);
                        }
                    }

                    //获得订单促销
                    strSql = string.Format(@"SELECT LineID,PromotionId,PromotionName,IsConditionItem FROM OrderPromotion where FormCode={0}", orderId);
                    using (IDataReader dr2 = SqlHelper.ExecuteReader(connString, CommandType.Text, strSql))
                    {
                        long lineId;
                        string promotionId, promotionName;
                        bool isConditionItem;
                        
                        while (dr2.Read())
                        {
                            lineId = (long)dr2[0];
                            promotionId = dr2[1].ToString();
                            promotionName = dr2[2].ToString();
                            isConditionItem = Convert.ToBoolean(dr2[3]);
                            // A LineID of 0 marks an order-level promotion. For example, a row
                            // with LineID 0 goes to order.Promotions, and a row with LineID 5 goes
                            // to the detail whose LineId is 5.
                            if(lineId == 0)     //订单级促销
                            {
                                OrderPromotion p = new OrderPromotion(order, new PromotionInfo(promotionId, promotionName,isConditionItem));
                                order.Promotions.Add(p);
                            }
                            else                //商品级促销
                            {
                                // This is a linear search that stops at the first matching detail.
                                // A promotion row whose LineID matches no loaded detail is not
                                // added anywhere.
                                foreach (OrderDetailInfo detail in order.Details)
                                {
                                    if (lineId == detail.LineId)
                                    {
                                        // The list is created only when a first promotion arrives,
                                        // so a detail without promotions keeps Promotions as null.
                                        if (detail.Promotions == null)
                                            detail.Promotions = new List<PromotionInfo>();
                                        detail.Promotions.Add(new PromotionInfo(promotionId, promotionName, isConditionItem));
                                        break;
                                    }
                                }
                            }


                        }
                    }

                    //获得套装
                    strSql = string.Format(@"select SuitCode,SuitName,SuitRowNo,VPrice,Price from orderSuit where FormCode={0}", orderId);
                    using (IDataReader dr2 = SqlHelper.ExecuteReader(connString, CommandType.Text, strSql))
                    {
                        while (dr2.Read())
                        {
                            // Suits is created only when at least one suit row exists, so an order
                            // without suits returns Suits as null, not as an empty list.
                            if (order.Suits == null)
                                order.Suits = new List<OrderSuitInfo>();
                            order.Suits.Add(new OrderSuitInfo(
                                order,
                                dr2[0].ToString(),
                                dr2[1].ToString(),
                                Convert.ToInt32(dr2[2]),
                                Convert.ToDecimal(dr2[3]),
                                Convert.ToDecimal(dr2[4])));
                        }
                    }

                    #region 判断订单是否包含会员专区的商品（DD_Action_Order_Goods）

                    // Counts rows for this order whose Status is not -1, and any count above zero
                    // sets the flag. The next two queries use the same count with an extra filter,
                    // History = 1 and IsPoint = 1.
                    strSql =string.Format( "SELECT COUNT(1) FROM w_vip_order WHERE OrderCode = {0} AND Status <> -1",orderId);
                    object objIsMemberArea = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql);
                    // For example, a count of 3 gives true and a count of 0 gives false.
                    order.IsContainVipMemberAreaProductPre = (Convert.ToInt32(objIsMemberArea) == 0) ? false : true;

                    #endregion

                    #region 判断订单是否有加价换购（DD_Action_Past_Goods）

                    strSql =string.Format( "SELECT COUNT(1) FROM w_vip_order WHERE OrderCode = {0} AND History = 1 AND Status <> -1",orderId);
                    object objIsPointsEqualFreightHistory = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql);
                    order.IsPointsEqualFreightHistory = (Convert.ToInt32(objIsPointsEqualFreightHistory) == 0) ? false : true;

                    #endregion

                    #region 判断订单是否积分抵运费

                    strSql =string.Format( "SELECT COUNT(1) FROM w_vip_order WHERE OrderCode = {0} AND IsPoint = 1 AND Status <> -1",orderId);
                    object objIsPointsEqualFreight = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql);
                    order.IsPointsEqualFreightPre = (Convert.ToInt32(objIsPointsEqualFreight) == 0) ? false : true;

                    #endregion
                }
            }

            // This is null when the header procedure returned no row.
            return order;
        }

        ///<summary>
        ///取配货数量
        /// </summary>
        /// <param name="orderId">订单单号</param>
        /// <param name="clothesCode">sku编号</param>
        /// <param name="suitCode">套装编号</param>
        /// <param name="suitRowNo">套装行</param>
        /// <returns>配货数量</returns>
        public int GetDistributeAmount(long orderId,string clothesCode,string suitCode,int suitRowNo)
        {
            // All four columns must match. If several rows match, ExecuteScalar returns the first
            // column of the first row.
            strSql = "Select DistributeAmount From OrderDetail where FormCode=@FormCode and ProductCode=@ProductCode and SuitCode=@SuitCode and SuitRowNo=@SuitRowNo";
            // A null clothesCode or suitCode is sent as an empty string, so it matches rows
            // holding '' and not rows holding NULL.
            SqlParameter[] cmdParms = new SqlParameter[]{
                new SqlParameter("@FormCode", orderId),
                new SqlParameter("@ProductCode", (object)clothesCode ?? string.Empty),
                new SqlParameter("@SuitCode", (object)suitCode ?? string.Empty),
                new SqlParameter("@SuitRowNo", suitRowNo)
            };
            // This runs on CurrentConnection, while GetModel uses connString.
            object ret = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, strSql, cmdParms);
            // No matching row gives null and a NULL amount gives DBNull; both return 0.
            return ret == null || ret == DBNull.Value ? 0 : Convert.ToInt32(ret);
        }

        /// <summary>
        /// 增加套装（套装、套装单品明细在订单详细写入时，自动完成）
        /// 根据Order实体中是的套装的列表信息
        /// </summary>
        /// <param name="order"></param>
        private void InsertSuit(OrderInfo order)
        {
            strSql = PROC_ORDERSUIT_INSERT;
            SqlParameter[] cmdParms = null;
            // When Suits is null or empty, no procedure is called.
            if (order.Suits != null && order.Suits.Count > 0)
            {
                foreach (OrderSuitInfo suit in order.Suits)
                {
                    // The parameters are untyped here, so SqlClient infers each SQL type from the
                    // value's CLR type.
                    cmdParms = new SqlParameter[]{
                        new SqlParameter("@FormCode",order.Id),
                        new SqlParameter("@SuitRowNo",suit.SuitSerial),
                        new SqlParameter("@SuitCode",suit.Code),
                        new SqlParameter("@SuitName",suit.Name),
                        new SqlParameter("@VPrice",suit.VPrice),
                        new SqlParameter("@Price",suit.Price)
                    };
                    SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strSql, cmdParms);
                }
            }
        }

        /// <summary>
        /// 创建换货单的参数
        /// </summary>
        /// <param name="order">换货单因子</param>
        private static SqlParameter[] buildCreateSwapOrderSqlParameters(SwapOrder order)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // @FormCode must stay at index 0. It is InputOutput with no value, and CreateSwapOrder
            // reads the new order id back from paras[0] after the call.
            SqlParameter FormCodePara = new SqlParameter("@FormCode", SqlDbType.BigInt);
            FormCodePara.Direction = ParameterDirection.InputOutput;
            paras.Add(FormCodePara);

            SqlParameter returnwayPara = new SqlParameter("@returnWay", SqlDbType.Int);
            // The ReturnWay enum is sent as its underlying int.
            returnwayPara.Value = ((int)order.ReturnWay);
            paras.Add(returnwayPara);

            SqlParameter noticeCodePara = new SqlParameter("@NoticeCode", SqlDbType.VarChar);
            noticeCodePara.Value = order.NoticeId;
            paras.Add(noticeCodePara);

            SqlParameter returnsCodePara = new SqlParameter("@returnsCode", SqlDbType.VarChar);
            returnsCodePara.Value = order.AcceptId;
            paras.Add(returnsCodePara);

            SqlParameter pricePara = new SqlParameter("@Price", SqlDbType.Decimal);
            // The money parameters are declared decimal(18,2).
            pricePara.Precision = 18;
            pricePara.Scale = 2;
            // Every order field is read through the OrderInfo view of the SwapOrder. Only the
            // notice and accept ids and the return way come from SwapOrder itself.
            pricePara.Value = ((OrderInfo)order).SumInfo.GoodsSum;
            paras.Add(pricePara);

            SqlParameter transferPricePara = new SqlParameter("@TransferPrice", SqlDbType.Decimal);
            transferPricePara.Precision = 18;
            transferPricePara.Scale = 2;
            transferPricePara.Value = ((OrderInfo)order).SumInfo.Freight;
            paras.Add(transferPricePara);

            // TransferID and PaymentTypeID are sent as fixed-length Char, while the other codes
            // are VarChar.
            SqlParameter transferIdPara = new SqlParameter("@TransferID", SqlDbType.Char);
            transferIdPara.Value = ((OrderInfo)order).ShipInfo.TransferId;
            paras.Add(transferIdPara);

            SqlParameter transferWayPara = new SqlParameter("@TransferWay", SqlDbType.VarChar);
            transferWayPara.Value = ((OrderInfo)order).ShipInfo.TransferWay;
            paras.Add(transferWayPara);

            SqlParameter paymentTypeIDPara = new SqlParameter("@PaymentTypeID", SqlDbType.Char);
            paymentTypeIDPara.Value = ((OrderInfo)order).PaymentTypeId;
            paras.Add(paymentTypeIDPara);

            SqlParameter paymentTypePara = new SqlParameter("@PaymentType", SqlDbType.VarChar);
            paymentTypePara.Value = ((OrderInfo)order).PaymentType;
            paras.Add(paymentTypePara);

            SqlParameter phonePara = new SqlParameter("@Phone", SqlDbType.NVarChar);
            phonePara.Value = ((OrderInfo)order).ShipInfo.Phone;
            paras.Add(phonePara);

            SqlParameter mobilePhonePara = new SqlParameter("@MobilePhone", SqlDbType.NVarChar);
            mobilePhonePara.Value = ((OrderInfo)order).ShipInfo.MobilePhone;
            paras.Add(mobilePhonePara);

            SqlParameter receiveTimePara = new SqlParameter("@ReceiveTime", SqlDbType.NVarChar);
            receiveTimePara.Value = ((OrderInfo)order).ShipInfo.ReceiveTime;
            paras.Add(receiveTimePara);

            SqlParameter callBeforePara = new SqlParameter("@CallBefore", SqlDbType.Bit);
            callBeforePara.Value = ((OrderInfo)order).ShipInfo.CallBefore;
            paras.Add(callBeforePara);

            SqlParameter remarkPara = new SqlParameter("@Remark", SqlDbType.NVarChar);
            remarkPara.Value = ((OrderInfo)order).ShipInfo.Comment;
            paras.Add(remarkPara);

            SqlParameter addresseePara = new SqlParameter("@Addressee", SqlDbType.NVarChar);
            addresseePara.Value = ((OrderInfo)order).ShipInfo.Addressee;
            paras.Add(addresseePara);

            SqlParameter addressPara = new SqlParameter("@Address", SqlDbType.NVarChar);
            addressPara.Value = ((OrderInfo)order).ShipInfo.Address;
            paras.Add(addressPara);

            SqlParameter postalcodePara = new SqlParameter("@postalcode", SqlDbType.VarChar);
            postalcodePara.Value = ((OrderInfo)order).ShipInfo.Postalcode;
            paras.Add(postalcodePara);

            SqlParameter premiumPartPricePara = new SqlParameter("@PremiumPartPrice", SqlDbType.Decimal);
            premiumPartPricePara.Precision = 18;
            premiumPartPricePara.Scale = 2;
            premiumPartPricePara.Value = ((OrderInfo)order).SumInfo.DiscountSum;
            paras.Add(premiumPartPricePara);

            SqlParameter csnoPara = new SqlParameter("@CSNo", SqlDbType.VarChar);
            csnoPara.Value = ((OrderInfo)order).OperatorInfo.CsNo;
            paras.Add(csnoPara);

            SqlParameter csNamePara = new SqlParameter("@CSName", SqlDbType.NVarChar);
            csNamePara.Value = ((OrderInfo)order).OperatorInfo.CsName;
            paras.Add(csNamePara);

            SqlParameter houseCodePara = new SqlParameter("@HouseCode", SqlDbType.VarChar);
            houseCodePara.Value = ((OrderInfo)order).HouseCode;
            paras.Add(houseCodePara);

            SqlParameter provincePara = new SqlParameter("@province", SqlDbType.VarChar);
            provincePara.Value = ((OrderInfo)order).ShipInfo.Province;
            paras.Add(provincePara);

            SqlParameter cityPara = new SqlParameter("@city", SqlDbType.VarChar);
            cityPara.Value = ((OrderInfo)order).ShipInfo.City;
            paras.Add(cityPara);

            SqlParameter areaPara = new SqlParameter("@area", SqlDbType.VarChar);
            areaPara.Value = ((OrderInfo)order).ShipInfo.Area;
            paras.Add(areaPara);

            SqlParameter areaIdPara = new SqlParameter("@areaId", SqlDbType.VarChar);
            areaIdPara.Value = ((OrderInfo)order).ShipInfo.AreaId;
            paras.Add(areaIdPara);

            return paras.ToArray();
        }

        /// <summary>
        /// Builds the same suit parameters InsertSuit passes, but with explicit SQL types: BigInt
        /// order id, Int row number, VarChar code, NVarChar name and decimal(18,2) prices.
        /// </summary>
        private static SqlParameter[] buildInsertSuitSqlParameters(OrderInfo order, OrderSuitInfo suit)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            SqlParameter formCodePara = new SqlParameter("@FormCode", SqlDbType.BigInt);
            formCodePara.Value = order.Id;
            paras.Add(formCodePara);

            SqlParameter suitRowNo = new SqlParameter("@SuitRowNo", SqlDbType.Int);
            suitRowNo.Value = suit.SuitSerial;
            paras.Add(suitRowNo);

            SqlParameter suitCodePara = new SqlParameter("@SuitCode", SqlDbType.VarChar);
            suitCodePara.Value = suit.Code;
            paras.Add(suitCodePara);

            SqlParameter suitNamePara = new SqlParameter("@SuitName", SqlDbType.NVarChar);
            suitNamePara.Value = suit.Name;
            paras.Add(suitNamePara);

            SqlParameter vPricePara = new SqlParameter("@VPrice", SqlDbType.Decimal);
            vPricePara.Precision = 18;
            vPricePara.Scale = 2;
            vPricePara.Value = suit.VPrice;
            paras.Add(vPricePara);

            SqlParameter unitPricePara = new SqlParameter("@Price", SqlDbType.Decimal);
            unitPricePara.Precision = 18;
            unitPricePara.Scale = 2;
            unitPricePara.Value = suit.Price;
            paras.Add(unitPricePara);

            return paras.ToArray();
        }

        /// <summary>
        /// 创建换货订单
        /// </summary>
        /// <param name="order"></param>
        public void CreateSwapOrder(SwapOrder order)
        {
            // This procedure inserts the order header and returns the new order id through
            // @FormCode.
            strSql = "ProcOrderFormInsertSwap";
            SqlParameter[] paras = buildCreateSwapOrderSqlParameters(order);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strSql, paras);
            ((OrderInfo)order).Id = (long)paras[0].Value;
            // An id of 0 is treated as no order created, so neither details nor prices are saved.
            if (((OrderInfo)order).Id == 0)
                return;

            // The Id was assigned to the order first, so details and prices are written under the
            // newly created order id.
            SaveOrderDetails(order);
            SavePrice(((OrderInfo)order).Id, ((OrderInfo)order).PriceDetails);
        }

        /// <summary>
        /// Calls the detail insert procedure once per detail, using order.Id, so Id must be set
        /// before this runs. An empty Details list writes nothing.
        /// </summary>
        private void SaveOrderDetails(OrderInfo order)
        {
            foreach (OrderDetailInfo detail in order.Details)
            {
                strSql = "ProcOrderDetailInsert6";
                SqlParameter[] paras = bulidOrderDetailInsertParameter(order.Id, detail);
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strSql, paras);
            }
        }

        /// <summary>
        /// 换货单客户付款
        /// </summary>
        /// <param name="order">生成好单详的订单因子</param>
        /// <returns>客户付款后不符合还需要退多少钱</returns>
        public decimal PayForSwapOrder(SwapOrder order)
        {
            // Settles payment for an exchange order whose Id is already set, and returns the
            // difference the procedure reports through @diff.
            strSql = "ProcOrderFormPayChange";
            List<SqlParameter> parasList = new List<SqlParameter>();

            SqlParameter formCodePara = new SqlParameter("@formCode", SqlDbType.BigInt);
            formCodePara.Value = ((OrderInfo)order).Id;
            parasList.Add(formCodePara);

            SqlParameter mPara = new SqlParameter("@m", SqlDbType.Decimal);
            mPara.Precision = 18;
            mPara.Scale = 2;
            // The amount due is goods plus freight; for example, 200.00 + 10.00 sends 210.00.
            mPara.Value = ((OrderInfo)order).SumInfo.GoodsSum + ((OrderInfo)order).SumInfo.Freight;
            parasList.Add(mPara);

            SqlParameter diffPara = new SqlParameter("@diff", SqlDbType.Decimal);
            diffPara.Precision = 18;
            diffPara.Scale = 2;
            // @diff is sent with no value and read back by position after the call, so it must
            // stay third in the list.
            diffPara.Direction = ParameterDirection.InputOutput;
            parasList.Add(diffPara);

            SqlParameter[] paras = parasList.ToArray();
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strSql, paras);
            // The unboxing cast needs the procedure to set @diff to a decimal value.
            return (decimal)paras[2].Value;
        }


        /// <summary>
        /// 生成订单换货单时付款所用的参数
        /// </summary>
        /// <param name="orderCode">订单单号</param>
        /// <param name="totalPrice">订单总金额</param>
        /// <returns>存储过程参数</returns>
        private static SqlParameter[] GetParametersForReplacementNoRefund(long orderCode, decimal totalPrice)
        {
            // @formCode and @m take their SQL types from the CLR values. @IsReturnVirtualAccount
            // is always sent as false, and @diff is declared decimal(18,2) as Output.
            var paras = new[]
            {
                new SqlParameter("@formCode", orderCode),
                new SqlParameter("@m", totalPrice),
                new SqlParameter("@IsReturnVirtualAccount",false), 
                new SqlParameter("@diff",SqlDbType.Decimal){Direction = ParameterDirection.Output,Precision = 18,Scale = 2}
            };
            return paras;
        }
        public decimal PayForReplacementNoRefund(SwapOrder order)
        {
            strSql = "ProcOrderFormPayChangeEx2";
            var paras = GetParametersForReplacementNoRefund(((OrderInfo)order).Id,
                                                            ((OrderInfo)order).TotalSum);
            decimal vAmountFromOrder = 0; //订单应退回的V盘金额，如果是正数，表示不完全支付了虚拟账户中的金额
            var ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, strSql, paras);
            // When the procedure returns no table, the method returns 0.
            if (ds.Tables.Count > 0)
            {
                var dt = ds.Tables[0];
                foreach (DataRow r in dt.Rows)
                {
                    // Direction true adds the amount and false subtracts it; a NULL Direction
                    // throws on the cast. For example, rows (true, 30), (false, 12.5) and (true,
                    // NULL) give 30 - 12.5 + 0 = 17.5.
                    if ((bool)r["Direction"])
                    {
                        // The as decimal? operator yields null for DBNull or a non-decimal value,
                        // which then counts as 0.
                        vAmountFromOrder += (r["Amount"] as decimal?) ?? 0;
                    }
                    else
                    {
                        vAmountFromOrder -= (r["Amount"] as decimal?) ?? 0;
                    }
                }
            }
            return vAmountFromOrder;
        }


        /// <summary>
        /// Returns true when the order has at least one payment row that is not cancelled and has a
        /// non-empty CardNum.
        /// </summary>
        public bool IsUsedGiftCard(long orderId)
        {
            strSql = string.Format("select count(*) from OrderPayment where Formcode={0} and IsCancel=0 and CardNum is not null \r\n" +
                "and CardNum<>''", orderId);
            return Convert.ToInt32(SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, strSql)) > 0;
        }

        /// <summary>
        /// The method takes ownership of the reader and disposes it through using, even if a row
        /// fails to convert. The int casts throw on NULL stock or purchase columns.
        /// </summary>
        private static IList<GoodsForOrderDTO> DataReaderToGoodsList(IDataReader dr)
        {
            var gList = new List<GoodsForOrderDTO>();

            using (dr)
            {
                while (dr.Read())
                {
                    var goods = new GoodsForOrderDTO();
                    goods.Id = dr["Id"].ToString();
                    goods.Name = dr["Name"].ToString();
                    goods.Unit = dr["Unit"].ToString();
                    goods.Size = dr["Size"].ToString();
                    goods.Status = dr["Status"].ToString();
                    // The DTO's Price is taken from the view's FinalPrice column.
                    goods.Price = Convert.ToDecimal(dr["FinalPrice"]);
                    goods.PurchaseArrivalTime = dr["PurchaseArrivalTime"].ToString();
                    goods.PurchaseNumber = (int)dr["PurchaseNumber"];
                    goods.TotalAvailableStock = (int)dr["TotalAvailableStock"];
                    // The lookup name must match the view's column text exactly as written.
                    goods.AvailableStockInMainWarehouse = (int)dr["AvilableStockInMainWarehouse"];
                    gList.Add(goods);
                }
            }
            return gList;
        }

        public IList<GoodsForOrderDTO> GetGoodsInSameSerail(string skuId)
        {
            // The subquery finds the series code of the given SKU, and the outer query returns
            // every goods row in that series with main-warehouse stock above zero. An unknown SKU
            // makes the subquery NULL, which matches nothing and gives an empty list. More than
            // one Clothes row for the SKU makes the subquery raise an error.
            strSql = "select * from View_GoodsForOrder where productserialcode=\r\n(select productserialcode from Clothes where ClothesCode=@ClothesCode) and AvilableStockInMainWarehouse>0";
            return DataReaderToGoodsList(SqlHelper.ExecuteReader(connString, CommandType.Text, strSql,
                new SqlParameter("@ClothesCode", (object)skuId ?? string.Empty)));
        }
        public IList<GoodsForOrderDTO> GetGoodsByProductIds(IList<string> productIds)
        {
            // The IN list text comes from ValueArrayToQueryString. Unlike the series lookup, this
            // query has no stock filter.
            strSql = string.Format("select * from View_GoodsForOrder where " +
                                   "  [ProductCode] in ({0}) ",
                                   Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(productIds, true));

            return DataReaderToGoodsList(SqlHelper.ExecuteReader(connString, CommandType.Text, strSql));
        }
        
    }
}
