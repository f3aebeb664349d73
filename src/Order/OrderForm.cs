/*
 * Writes sales orders and the orders derived from them (changed, replacement, on-site and re-sent
 * orders) into SQL Server, mostly through stored procedures called via the Microsoft Data Access
 * Application Block's SqlHelper. The Create and CreateByOld methods fill a parameter array by
 * position and read the new order number from the slot that follows the inputs. The derived-order
 * methods run inside a transaction. They insert the header through a procedure and reject a
 * non-positive number. AddDetail then writes the line items in the same transaction, and some
 * paths add a payment step that returns the amount difference. A commit happens only after every
 * step has succeeded, so one failure undoes the header, the lines and any payment rows together.
 */
using System.Data;
using Common.Logging;
using Selnotec.Card;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.ERP.Common;
using Selnotec.ERP.Model.Order;
using Selnotec.PMethod;
using Selnotec.Services;
using Selnotec.Util;
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 订单表
    /// </summary>
    public partial class OrderForm : DalBase
    {
        /// <summary>
        /// 生成配件订单SQL
        /// </summary>
        private const string UPDATE_GP_MAIN = "update OrderForm set totalPrice={0}+transferprice+PackageSum+{1}, status=0,Price={0},AdditionalPrice=PackageSum+{1},HouseCode='{2}',PremiumPartPrice={3},Province='{5}',City='{6}',Area='{7}',AreaID='{8}',Address='{9}' where FormCode={4} ";
        /// <summary>
        /// Inserts or updates the GroupPurchase row for one order. If a row for FormCode {0}
        /// already exists, its ZhiBan ({1}) and CiXiu ({2}) are overwritten and State is reset to
        /// 0. Otherwise a new row is inserted with only those three columns. All three placeholders
        /// are spliced in without quotes, so they must be numeric text.
        /// </summary>
        private const string INSERT_GP = "if exists(select FormCode from GroupPurchase where FormCode={0})  update GroupPurchase set zhiban={1},cixiu={2},State=0 where Formcode={0} else INSERT INTO GroupPurchase(FormCode,ZhiBan,CiXiu) VALUES({0},{1},{2}) ";
        /// <summary>
        /// Placeholders are not in column order: {0} is discount, {1} FormCode, {2} ProductCode,
        /// {3} SuitCode, {4} SuitRowNO, {5} CiXiu and {6} ZhiBan. A detail row is identified by the
        /// four-part key FormCode + ProductCode + SuitCode + SuitRowNO. ProductCode and SuitCode
        /// are quoted in the SQL; the other values are not.
        /// </summary>
        private const string UpdateDetailSql = "update OrderDetail set discount={0},CiXiu={5},ZhiBan={6} where Formcode={1} and ProductCode='{2}' and SuitCode='{3}' and SuitRowNO={4} ";

        #region 促销活动相关

        //清除原有的促销活动
        private const string CLEAR_PROMOTION_SQL = "Delete OrderPromotion where formcode={0}";

        //插入促销活动
        private const string INSERT_PROMOTION_SQL = "INSERT INTO OrderPromotion(FormCode,LineID,PromotionId,PromotionName,IsConditionItem) VALUES({0},{1},'{2}','{3}',{4});";

        //保存订单辅助金额
        private const string SavePriceSql = "INSERT INTO OrderPrices(FormCode,PriceTypeId,Amount) VALUES({0},{1},{2});";

        #endregion

        /// <summary>
        /// 构造方法
        /// </summary>
        public OrderForm()
        {
        }

        /// <summary>
        /// 生成订单的存储过程
        /// 含是否为编辑订单判断，判断保留订单的明细和辅助金额，以及活动并更新，含重新生成签名
        /// 订单的优惠金额已在新增商品时依据比例生成
        /// </summary>
        /// <param name="pUserID">用户UID</param>
        /// <param name="pUserName">用户昵称</param>
        /// <param name="pUserTrueName">用户姓名</param>
        /// <param name="pUserType">客户类型 0/网站会员 1/客户经理 2/普通会员</param>
        /// <param name="pAddressee">收件人</param>
        /// <param name="pProvince">省份</param>
        /// <param name="pCity">市</param>
        /// <param name="pArea">区/县</param>
        /// <param name="pAddress">地址</param>
        /// <param name="pPostalcode">邮编</param>
        /// <param name="pPhone">固定电话</param>
        /// <param name="pMobilePhone">移动电话</param>
        /// <param name="pTransferID">配送类型ID</param>
        /// <param name="pTransferPrice">运费</param>
        /// <param name="pAdditionalPrice">附加金额</param>
        /// <param name="pCallBefore">送前是否打电话联系</param>
        /// <param name="pReceiveTime">收货时间</param>
        /// <param name="pStatus">订单状态，0/待审核，1/待打印，2/已打印，3/待处理，4/处理中，5/已处理，6/完成申请，7/完成， 8/拒签，50/废单工作表，51/废单撤销申请，52/废单</param>
        /// <param name="pNeedInvoice">是否需要发票1/需要，0/不需要</param>
        /// <param name="pInvoiceTitle">发票抬头</param>
        /// <param name="pInvoiceType">发票类型Id</param>
        /// <param name="pSysInvoiceNo">配货清单发票号</param>
        /// <param name="pTaxInvoiceNo">税票号</param>
        /// <param name="pComment">备注</param>
        /// <param name="pEmail">邮箱</param>
        /// <param name="pPaymentTypeID">支付方式</param>
        /// <param name="pPaymentType">支付方式名称（冗余）</param>
        /// <param name="pIsCasing">礼物包装</param>
        /// <param name="pWords">礼物包装赠言</param>
        /// <param name="pCSNo">客服工号</param>
        /// <param name="pCSName">客服邮箱/真实姓名</param>
        /// <param name="pHouseCode">配货中心</param>
        /// <param name="pMediaCode">媒体代码</param>
        /// <param name="pTransferWay">配送方式</param>
        /// <param name="pIsModify">是否可以改派</param>
        /// <param name="pExpressCompanyID">物流公司ID</param>
        /// <param name="price">商品总金额</param>
        /// <param name="discount">商品优惠</param>
        /// <param name="areaID">地区ID</param>
        /// <param name="oldOrder">旧订单号</param>
        /// <param name="pSendHouseSign">派送配货中心</param>
        /// <returns>新订单号</returns>
        public long Create(int pUserID
                            , string pUserName
                            , string pUserTrueName
                            , int pUserType
                            , string pAddressee
                            , string pProvince
                            , string pCity
                            , string pArea
                            , string pAddress
                            , string pPostalcode
                            , string pPhone
                            , string pMobilePhone
                            , string pTransferID
                            , decimal pTransferPrice
                            , decimal pAdditionalPrice
                            , bool pCallBefore
                            , string pReceiveTime
                            , int pStatus
                            , bool pNeedInvoice
                            , string pInvoiceTitle
                            , string pInvoiceType
                            , string pSysInvoiceNo
                            , string pTaxInvoiceNo
                            , string pComment
                            , string pEmail
                            , string pPaymentTypeID
                            , string pPaymentType
                            , bool pIsCasing
                            , string pWords
                            , string pCSNo
                            , string pCSName
                            , string pHouseCode
                            , string pMediaCode
                            , string pTransferWay
                            , bool pIsModify
                            , int pExpressCompanyID
                            , decimal price
                            , decimal discount
                            , string areaID
                            , long oldOrder,int pSendHouseSign)
        {
            // The name assigned here is used both for the parameter lookup and for the execution
            // below. Both calls must therefore refer to the same procedure.
            d = "ProcOrderFormInsertEx5";

            // GetSpParameterSet returns the procedure's parameters in declaration order. Values
            // are then assigned purely by index, so each index below must match the procedure's
            // parameter position. Adding or reordering a parameter in the procedure shifts every
            // later value without any error.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parms[0].Value = pUserID;
            parms[1].Value = pUserName;
            parms[2].Value = pUserTrueName;
            parms[3].Value = pUserType;
            parms[4].Value = pAddressee;
            parms[5].Value = pProvince;
            parms[6].Value = pCity;
            parms[7].Value = pArea;
            parms[8].Value = pAddress;
            parms[9].Value = pPostalcode;
            parms[10].Value = pPhone;
            parms[11].Value = pMobilePhone;
            parms[12].Value = pTransferID;
            parms[13].Value = pTransferPrice;
            parms[14].Value = pAdditionalPrice;
            parms[15].Value = pCallBefore;
            parms[16].Value = pReceiveTime;
            parms[17].Value = pStatus;
            parms[18].Value = pNeedInvoice;
            parms[19].Value = pInvoiceTitle;
            parms[20].Value = pInvoiceType;
            parms[21].Value = pSysInvoiceNo;
            parms[22].Value = pTaxInvoiceNo;
            parms[23].Value = pComment;
            parms[24].Value = pEmail;
            parms[25].Value = pPaymentTypeID;
            parms[26].Value = pPaymentType;
            parms[27].Value = pIsCasing;
            parms[28].Value = pWords;
            parms[29].Value = pCSNo;
            parms[30].Value = pCSName;
            parms[31].Value = pHouseCode;
            parms[32].Value = pMediaCode;
            parms[33].Value = pTransferWay;
            parms[34].Value = pIsModify;
            parms[35].Value = pExpressCompanyID;
            parms[36].Value = price;
            parms[37].Value = discount;
            parms[38].Value = areaID;
            parms[39].Value = oldOrder;
            parms[40].Value = pSendHouseSign;

            // Executes on CurrentConnection rather than on a connection opened from connString,
            // unlike the ProcOrderFormInsertEx_a overload further down.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, d, parms);

            // Slot 41 is the first parameter after the 41 inputs at indexes 0–40, and it is read
            // only after the procedure has returned. If the procedure leaves it NULL,
            // Convert.ToInt64 throws InvalidCastException, so a missing number surfaces as an
            // exception rather than as 0.
            return Convert.ToInt64(parms[41].Value);
        }

        /// <summary>
        /// 生成订单的存储过程
        /// 含是否为编辑订单判断，判断保留订单的明细和辅助金额，以及活动并更新，含重新生成签名
        /// 订单的优惠金额已在新增商品时依据比例生成
        /// </summary>
        /// <param name="pUserID">用户UID</param>
        /// <param name="pUserName">用户昵称</param>
        /// <param name="pUserTrueName">用户姓名</param>
        /// <param name="pUserType">客户类型 0/网站会员 1/客户经理 2/普通会员</param>
        /// <param name="pAddressee">收件人</param>
        /// <param name="pProvince">省份</param>
        /// <param name="pCity">市</param>
        /// <param name="pArea">区/县</param>
        /// <param name="pAddress">地址</param>
        /// <param name="pPostalcode">邮编</param>
        /// <param name="pPhone">固定电话</param>
        /// <param name="pMobilePhone">移动电话</param>
        /// <param name="pTransferID">配送类型ID</param>
        /// <param name="pTransferPrice">运费</param>
        /// <param name="pAdditionalPrice">附加金额</param>
        /// <param name="pCallBefore">送前是否打电话联系</param>
        /// <param name="pReceiveTime">收货时间</param>
        /// <param name="pStatus">订单状态，0/待审核，1/待打印，2/已打印，3/待处理，4/处理中，5/已处理，6/完成申请，7/完成， 8/拒签，50/废单工作表，51/废单撤销申请，52/废单</param>
        /// <param name="pNeedInvoice">是否需要发票1/需要，0/不需要</param>
        /// <param name="pInvoiceTitle">发票抬头</param>
        /// <param name="pInvoiceType">发票类型Id</param>
        /// <param name="pSysInvoiceNo">配货清单发票号</param>
        /// <param name="pTaxInvoiceNo">税票号</param>
        /// <param name="pComment">备注</param>
        /// <param name="pEmail">邮箱</param>
        /// <param name="pPaymentTypeID">支付方式</param>
        /// <param name="pPaymentType">支付方式名称（冗余）</param>
        /// <param name="pIsCasing">礼物包装</param>
        /// <param name="pWords">礼物包装赠言</param>
        /// <param name="pCSNo">客服工号</param>
        /// <param name="pCSName">客服邮箱/真实姓名</param>
        /// <param name="pHouseCode">配货中心</param>
        /// <param name="pMediaCode">媒体代码</param>
        /// <param name="pTransferWay">配送方式</param>
        /// <param name="pIsModify">是否可以改派</param>
        /// <param name="pExpressCompanyID">物流公司ID</param>
        /// <param name="price">商品总金额</param>
        /// <param name="discount">商品优惠</param>
        /// <param name="areaID">地区ID</param>
        /// <param name="oldOrder">旧订单号</param>
        /// <param name="pSendHouseSign">派送配货中心</param>
        /// <returns>新订单号</returns>
        public long Create(int pUserID
                            , string pUserName
                            , string pUserTrueName
                            , int pUserType
                            , string pAddressee
                            , string pProvince
                            , string pCity
                            , string pArea
                            , string pAddress
                            , string pPostalcode
                            , string pPhone
                            , string pMobilePhone
                            , string pTransferID
                            , decimal pTransferPrice
                            , decimal pAdditionalPrice
                            , bool pCallBefore
                            , string pReceiveTime
                            , int pStatus
                            , bool pNeedInvoice
                            , string pInvoiceTitle
                            , string pInvoiceType
                            , string pSysInvoiceNo
                            , string pTaxInvoiceNo
                            , string pComment
                            , string pEmail
                            , string pPaymentTypeID
                            , string pPaymentType
                            , bool pIsCasing
                            , string pWords
                            , string pCSNo
                            , string pCSName
                            , string pHouseCode
                            , string pMediaCode
                            , string pTransferWay
                            , bool pIsModify
                            , int pExpressCompanyID
                            , decimal price
                            , decimal discount
                            , string areaID
                            , long oldOrder
                            , int pSendHouseSign
            ,int isMustReturnMoneyToProduct // 供应商要钱 添加返款账户的标识
            ,int points  //赠送积分数量
            )
        {
            // Uses the same positional layout as the ProcOrderFormInsertEx5 overload, with two
            // extra inputs appended after pSendHouseSign.
            d = "ProcOrderFormInsertEx7";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parms[0].Value = pUserID;
            parms[1].Value = pUserName;
            parms[2].Value = pUserTrueName;
            parms[3].Value = pUserType;
            parms[4].Value = pAddressee;
            parms[5].Value = pProvince;
            parms[6].Value = pCity;
            parms[7].Value = pArea;
            parms[8].Value = pAddress;
            parms[9].Value = pPostalcode;
            parms[10].Value = pPhone;
            parms[11].Value = pMobilePhone;
            parms[12].Value = pTransferID;
            parms[13].Value = pTransferPrice;
            parms[14].Value = pAdditionalPrice;
            parms[15].Value = pCallBefore;
            parms[16].Value = pReceiveTime;
            parms[17].Value = pStatus;
            parms[18].Value = pNeedInvoice;
            parms[19].Value = pInvoiceTitle;
            parms[20].Value = pInvoiceType;
            parms[21].Value = pSysInvoiceNo;
            parms[22].Value = pTaxInvoiceNo;
            parms[23].Value = pComment;
            parms[24].Value = pEmail;
            parms[25].Value = pPaymentTypeID;
            parms[26].Value = pPaymentType;
            parms[27].Value = pIsCasing;
            parms[28].Value = pWords;
            parms[29].Value = pCSNo;
            parms[30].Value = pCSName;
            parms[31].Value = pHouseCode;
            parms[32].Value = pMediaCode;
            parms[33].Value = pTransferWay;
            parms[34].Value = pIsModify;
            parms[35].Value = pExpressCompanyID;
            parms[36].Value = price;
            parms[37].Value = discount;
            parms[38].Value = areaID;
            parms[39].Value = oldOrder;
            parms[40].Value = pSendHouseSign;
            // isMustReturnMoneyToProduct and points take slots 41 and 42. This pushes the returned
            // order number from slot 41 to slot 43.
            parms[41].Value = isMustReturnMoneyToProduct;
            parms[42].Value = points;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, d, parms);

            // Trace: the inputs fill indexes 0 through 42, which is 43 values, so the value
            // produced by the procedure sits at index 43.
            return Convert.ToInt64(parms[43].Value);
        }

        /// <summary>
        /// 生成订单的存储过程
        /// 含是否为编辑订单判断，判断保留订单的明细和辅助金额，以及活动并更新，含重新生成签名
        /// 订单的优惠金额已在新增商品时依据比例生成
        /// </summary>
        /// <param name="pUserID">用户UID</param>
        /// <param name="pUserName">用户昵称</param>
        /// <param name="pUserTrueName">用户姓名</param>
        /// <param name="pUserType">客户类型 0/网站会员 1/客户经理 2/普通会员</param>
        /// <param name="pAddressee">收件人</param>
        /// <param name="pProvince">省份</param>
        /// <param name="pCity">市</param>
        /// <param name="pArea">区/县</param>
        /// <param name="pAddress">地址</param>
        /// <param name="pPostalcode">邮编</param>
        /// <param name="pPhone">固定电话</param>
        /// <param name="pMobilePhone">移动电话</param>
        /// <param name="pTransferID">配送类型ID</param>
        /// <param name="pTransferPrice">运费</param>
        /// <param name="pAdditionalPrice">附加金额</param>
        /// <param name="pCallBefore">送前是否打电话联系</param>
        /// <param name="pReceiveTime">收货时间</param>
        /// <param name="pStatus">订单状态，0/待审核，1/待打印，2/已打印，3/待处理，4/处理中，5/已处理，6/完成申请，7/完成， 8/拒签，50/废单工作表，51/废单撤销申请，52/废单</param>
        /// <param name="pNeedInvoice">是否需要发票1/需要，0/不需要</param>
        /// <param name="pInvoiceTitle">发票抬头</param>
        /// <param name="pInvoiceType">发票类型Id</param>
        /// <param name="pSysInvoiceNo">配货清单发票号</param>
        /// <param name="pTaxInvoiceNo">税票号</param>
        /// <param name="pComment">备注</param>
        /// <param name="pEmail">邮箱</param>
        /// <param name="pPaymentTypeID">支付方式</param>
        /// <param name="pPaymentType">支付方式名称（冗余）</param>
        /// <param name="pIsCasing">礼物包装</param>
        /// <param name="pWords">礼物包装赠言</param>
        /// <param name="pCSNo">客服工号</param>
        /// <param name="pCSName">客服邮箱/真实姓名</param>
        /// <param name="pHouseCode">配货中心</param>
        /// <param name="pMediaCode">媒体代码</param>
        /// <param name="pTransferWay">配送方式</param>
        /// <param name="pIsModify">是否可以改派</param>
        /// <param name="pExpressCompanyID">物流公司ID</param>
        /// <param name="price">商品总金额</param>
        /// <param name="discount">商品优惠</param>
        /// <param name="allPoints">积分</param>
        /// <param name="areaID">地区ID</param>
        /// <param name="oldOrder">旧订单号</param>
        /// <param name="pSendHouseSign">派送配货中心</param>
        /// <returns>新订单号</returns>
        public long Create(int pUserID
                            , string pUserName
                            , string pUserTrueName
                            , int pUserType
                            , string pAddressee
                            , string pProvince
                            , string pCity
                            , string pArea
                            , string pAddress
                            , string pPostalcode
                            , string pPhone
                            , string pMobilePhone
                            , string pTransferID
                            , decimal pTransferPrice
                            , decimal pAdditionalPrice
                            , bool pCallBefore
                            , string pReceiveTime
                            , int pStatus
                            , bool pNeedInvoice
                            , string pInvoiceTitle
                            , string pInvoiceType
                            , string pSysInvoiceNo
                            , string pTaxInvoiceNo
                            , string pComment
                            , string pEmail
                            , string pPaymentTypeID
                            , string pPaymentType
                            , bool pIsCasing
                            , string pWords
                            , string pCSNo
                            , string pCSName
                            , string pHouseCode
                            , string pMediaCode
                            , string pTransferWay
                            , bool pIsModify
                            , int pExpressCompanyID
                            , decimal price
                            , decimal discount
                            , int allPoints
                            , string areaID
                            , long oldOrder
                            , int pSendHouseSign
            )
        {
            // In this variant allPoints is inserted at index 38, between discount and areaID. As a
            // result areaID, oldOrder and pSendHouseSign move to indexes 39–41 compared with the
            // ProcOrderFormInsertEx5 overload.
            d = "ProcOrderFormInsertEx_a";

            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parms[0].Value = pUserID;
            parms[1].Value = pUserName;
            parms[2].Value = pUserTrueName;
            parms[3].Value = pUserType;
            parms[4].Value = pAddressee;
            parms[5].Value = pProvince;
            parms[6].Value = pCity;
            parms[7].Value = pArea;
            parms[8].Value = pAddress;
            parms[9].Value = pPostalcode;
            parms[10].Value = pPhone;
            parms[11].Value = pMobilePhone;
            parms[12].Value = pTransferID;
            parms[13].Value = pTransferPrice;
            parms[14].Value = pAdditionalPrice;
            parms[15].Value = pCallBefore;
            parms[16].Value = pReceiveTime;
            parms[17].Value = pStatus;
            parms[18].Value = pNeedInvoice;
            parms[19].Value = pInvoiceTitle;
            parms[20].Value = pInvoiceType;
            parms[21].Value = pSysInvoiceNo;
            parms[22].Value = pTaxInvoiceNo;
            parms[23].Value = pComment;
            parms[24].Value = pEmail;
            parms[25].Value = pPaymentTypeID;
            parms[26].Value = pPaymentType;
            parms[27].Value = pIsCasing;
            parms[28].Value = pWords;
            parms[29].Value = pCSNo;
            parms[30].Value = pCSName;
            parms[31].Value = pHouseCode;
            parms[32].Value = pMediaCode;
            parms[33].Value = pTransferWay;
            parms[34].Value = pIsModify;
            parms[35].Value = pExpressCompanyID;
            parms[36].Value = price;
            parms[37].Value = discount;
            parms[38].Value = allPoints;
            parms[39].Value = areaID;
            parms[40].Value = oldOrder;
            parms[41].Value = pSendHouseSign;

            // Passing connString makes SqlHelper open and close its own connection for this one
            // call. The insert therefore runs apart from CurrentConnection, which the first
            // overload uses.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, parms);

            // The inputs occupy indexes 0–41, so the new order number is read from index 42.
            return Convert.ToInt64(parms[42].Value);
        }

        /// <summary>
        /// 按旧订单生成新订单
        /// </summary>
        /// <param name="iIndex">订单类型【0,生成新单，修改后的旧单标志为已生成，并更新主表信息总额等 1,修改主表（有效），修改明细，包括有效的添加辅助金额、活动及明细和主表金额，2,作废订单（有效）,3,按某订单做订单（无效）】</param>
        /// <param name="loldOrder">CRM_用户原订单</param>
        /// <param name="strCSNo">客服工号</param>
        /// <param name="strCSName">客服名称</param>
        public long CreateByOld(int iIndex, long loldOrder, string strCSNo, string strCSName, string strIp)
        {
            // iIndex is passed through unchanged and selects the procedure's mode, as listed in
            // the doc comment. This method itself only moves five values in and one value out.
            d = "ProcOrderFormCreateByOld";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            parms[0].Value = iIndex;
            parms[1].Value = loldOrder;
            parms[2].Value = strCSNo;
            parms[3].Value = strCSName;
            parms[4].Value = strIp;

            // Runs on a connection SqlHelper opens from connString, with no transaction supplied
            // by this method.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, parms);

            // The five inputs use indexes 0–4, so the resulting order number is read from index 5.
            return Convert.ToInt64(parms[5].Value);
        }




        /// <summary>
        /// 生成改派单
        /// </summary>
        /// <remarks>
        ///1.生成改派单
        ///2.按照是否允许退款决定是否退款
        ///同时应该支持事务
        /// </remarks>
        /// <param name="price">金额</param>
        /// <param name="transferPrice">快递金额</param>
        /// <param name="transferID">配送方式</param>
        /// <param name="transferWay"></param>
        /// <param name="paymentTypeID"></param>
        /// <param name="paymentType"></param>
        /// <param name="phone"></param>
        /// <param name="mobilePhone"></param>
        /// <param name="receiveTime"></param>
        /// <param name="callBefore"></param>
        /// <param name="remark"></param>
        /// <param name="addressee"></param>
        /// <param name="address"></param>
        /// <param name="postalcode"></param>
        /// <param name="premiumPartPrice"></param>
        /// <param name="csNO"></param>
        /// <param name="csName"></param>
        /// <param name="housecode"></param>
        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <param name="area"></param>
        /// <param name="areaId"></param>
        /// <returns>新生成的订单ID</returns>
        public long CreateChangeOrder(string noticeCode, decimal price,
                                    decimal transferPrice, string transferID,
                                    string transferWay,
                                    string paymentTypeID,
                                    string paymentType,
                                    string phone,
                                    string mobilePhone, string receiveTime,
                                    bool callBefore,
                                    string remark,
                                    string addressee, string address, string postalcode,
                                    decimal premiumPartPrice,
                                    string csNO, string csName,
                                    string housecode, string province, string city, string area, string areaId,
                                    List<OrderDetailInfo> detailList,
                                    out decimal diff)
        {
            // diff is an out parameter and must be assigned before the method can return normally.
            // Setting it to 0 up front gives it a defined value until the payment step overwrites
            // it.
            long ret = 0;
            diff = 0;

            using (SqlConnection c = new SqlConnection(connString))
            {
                c.Open();
                // Once this local transaction is open, every command on c must be given tran.
                // SqlClient rejects a command on a connection that has a pending local transaction
                // unless that transaction is attached to the command.
                SqlTransaction tran = c.BeginTransaction();
                d = "ProcOrderFormInsertChange2";
                // The parameter set is looked up through connString, but execution happens through
                // tran on connection c.
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
                parms[0].Value = noticeCode;
                parms[1].Value = price;
                parms[2].Value = transferPrice;
                parms[3].Value = transferID;
                parms[4].Value = transferWay;
                parms[5].Value = paymentTypeID;
                parms[6].Value = paymentType;
                parms[7].Value = phone;
                parms[8].Value = mobilePhone;
                parms[9].Value = receiveTime;
                parms[10].Value = callBefore;
                parms[11].Value = remark;
                parms[12].Value = addressee;
                parms[13].Value = address;
                parms[14].Value = postalcode;
                parms[15].Value = premiumPartPrice;
                parms[16].Value = csNO;
                parms[17].Value = csName;
                parms[18].Value = housecode;
                parms[19].Value = province;
                parms[20].Value = city;
                parms[21].Value = area;
                parms[22].Value = areaId;

                try
                {
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, d, parms);
                    // The 23 inputs fill indexes 0–22, so the new order number is read from index
                    // 23.
                    ret = Convert.ToInt64(parms[23].Value);

                    // A zero or negative number is treated as a failed header insert. Throwing
                    // here jumps to the catch block, which rolls back before anything else is
                    // written.
                    if (ret <= 0) throw new Exception("主表写入失败");

                    //写入订单明细并更新退货申请单上的订单号
                    AddDetail(ret, detailList, tran);

                    // The payment step receives the goods amount plus freight as one total. For
                    // example, price 300 and transferPrice 20 pass 320. Its return value becomes
                    // diff for the caller.
                    diff = this.PayForChange(ret, price + transferPrice, tran);

                    // The commit comes only after the header insert, the detail rows and the
                    // payment step have all succeeded on the same transaction.
                    tran.Commit();
                }
                catch
                {
                    // The bare throw rethrows the original exception with its stack trace intact,
                    // after the rollback has undone the header and detail writes.
                    tran.Rollback();
                    throw;
                }
                finally
                {
                    // Closing in finally releases the connection on both the success and failure
                    // paths. The using block would also dispose it.
                    c.Close();
                }
            }
            return ret;

        }

        /// <summary>
        /// 生成改派单
        /// </summary>
        /// <remarks>
        ///1.生成改派单
        ///2.按照是否允许退款决定是否退款
        ///同时应该支持事务
        /// </remarks>
        /// <param name="price">金额</param>
        /// <param name="transferPrice">快递金额</param>
        /// <param name="transferID">配送方式</param>
        /// <param name="transferWay"></param>
        /// <param name="paymentTypeID"></param>
        /// <param name="paymentType"></param>
        /// <param name="phone"></param>
        /// <param name="mobilePhone"></param>
        /// <param name="receiveTime"></param>
        /// <param name="callBefore"></param>
        /// <param name="remark"></param>
        /// <param name="addressee"></param>
        /// <param name="address"></param>
        /// <param name="postalcode"></param>
        /// <param name="premiumPartPrice"></param>
        /// <param name="csNO"></param>
        /// <param name="csName"></param>
        /// <param name="housecode"></param>
        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <param name="area"></param>
        /// <param name="areaId"></param>
        /// <returns>新生成的订单ID</returns>
        public long CreateReplacementOrder(string returnsCode, decimal price,
                                    decimal transferPrice, string transferID,
                                    string transferWay,
                                    string paymentTypeID,
                                    string paymentType,
                                    string phone,
                                    string mobilePhone, string receiveTime,
                                    bool callBefore,
                                    string remark,
                                    string addressee, string address, string postalcode,
                                    decimal premiumPartPrice,
                                    string csNO, string csName,
                                    string housecode, string province, string city, string area, string areaId,
                                    bool isReturnVirtualAccount,
                                    List<OrderDetailInfo> detailList,
            int backPoints,
            int CancelPoints,
                                    out decimal diff)
        {
            Common.ActiveSpCacheFor("ProcOrderFormInsertChange5",
                "ProcOrderFormPayChangeEx");
            // Assigned up front because it is an out parameter. This overload has no payment step
            // after AddDetail, so callers receive 0.
            diff = 0;

            long ret;
            // The unit of work is resolved by the name "adoNetUnitOfWorkFactory" and wraps the
            // transaction opened below on CurrentConnection. uow.Complete is reached only after
            // tran.Commit, so any exception leaves the unit of work uncompleted.
            IUnitOfWorkFactory uowFactory = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory");
            using (IUnitOfWork uow = uowFactory.GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // If anything inside throws before Commit, disposing the SqlTransaction at the end
                // of this using rolls it back. That includes the ret <= 0 check, and it undoes
                // both the header and the detail inserts.
                using (SqlTransaction tran = CurrentConnection.BeginTransaction())
                {
                    d = "ProcOrderFormInsertChange5";

                    // Here the parameters are built by name instead of taken from the cache. Their
                    // array order therefore does not have to follow the procedure's, but each name
                    // must match a procedure parameter exactly.
                    SqlParameter[] parms = new SqlParameter[26];
                    parms[0] = new SqlParameter("@ReturnsCode",returnsCode);
                    parms[1] = new SqlParameter("@Price",price);
                    parms[2] = new SqlParameter("@transferPrice",transferPrice);
                    parms[3] = new SqlParameter("@transferID",transferID);
                    parms[4] = new SqlParameter("@transferWay",transferWay);
                    parms[5] = new SqlParameter("@paymentTypeID",paymentTypeID);
                    parms[6] = new SqlParameter("@paymentType",paymentType);
                    parms[7] = new SqlParameter("@phone",phone);
                    parms[8] = new SqlParameter("@mobilePhone",mobilePhone);
                    parms[9] = new SqlParameter("@receiveTime",receiveTime);
                    parms[10] = new SqlParameter("@callBefore",callBefore);
                    parms[11] = new SqlParameter("@remark",remark);
                    parms[12] = new SqlParameter("@addressee",addressee);
                    parms[13] = new SqlParameter("@address",address);
                    parms[14] = new SqlParameter("@postalcode",postalcode);
                    parms[15] = new SqlParameter("@premiumPartPrice",premiumPartPrice);
                    parms[16] = new SqlParameter("@csNO",csNO);
                    parms[17] = new SqlParameter("@csName",csName);
                    parms[18] = new SqlParameter("@housecode",housecode);
                    parms[19] = new SqlParameter("@province",province);
                    parms[20] = new SqlParameter("@city",city);
                    parms[21] = new SqlParameter("@area",area);
                    parms[22] = new SqlParameter("@areaId",areaId);
                    parms[23] = new SqlParameter("@backPoint",backPoints);
                    parms[24] = new SqlParameter("@CancelPoint",CancelPoints);
                    // This is the only output parameter in the array. The new order number comes
                    // back here once the procedure has run.
                    parms[25] = new SqlParameter("@returnID",SqlDbType.BigInt,50);
                    parms[25].Direction = ParameterDirection.Output;
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, d, parms);
                    // Read after execution. If the procedure leaves @returnID NULL,
                    // Convert.ToInt64 throws InvalidCastException.
                    ret = Convert.ToInt64(parms[25].Value);

                    // A non-positive number aborts the method. The exception leaves the using
                    // blocks, which roll back the transaction and skip uow.Complete.
                    if (ret <= 0) throw new Exception("主表写入失败");
                    //写入订单明细并更新退货申请单上的订单号
                    AddDetail(ret, detailList, tran);

                    // The commit comes after the header and details succeed. Only then is the unit
                    // of work completed on the next step.
                    tran.Commit();

                }
                uow.Complete();

            }
            // Returns the number written by the procedure, which the check above guarantees is
            // greater than zero.
            return ret;
        }

        /// <summary>
        /// 生成改派单
        /// </summary>
        /// <remarks>
        ///1.生成改派单
        ///2.按照是否允许退款决定是否退款
        ///同时应该支持事务
        /// </remarks>
        /// <param name="price">金额</param>
        /// <param name="transferPrice">快递金额</param>
        /// <param name="transferID">配送方式</param>
        /// <param name="transferWay"></param>
        /// <param name="paymentTypeID"></param>
        /// <param name="paymentType"></param>
        /// <param name="phone"></param>
        /// <param name="mobilePhone"></param>
        /// <param name="receiveTime"></param>
        /// <param name="callBefore"></param>
        /// <param name="remark"></param>
        /// <param name="addressee"></param>
        /// <param name="address"></param>
        /// <param name="postalcode"></param>
        /// <param name="premiumPartPrice"></param>
        /// <param name="csNO"></param>
        /// <param name="csName"></param>
        /// <param name="housecode"></param>
        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <param name="area"></param>
        /// <param name="areaId"></param>
        /// <returns>新生成的订单ID</returns>
        public long CreateReplacementOrder(string returnsCode, decimal price,
                                    decimal transferPrice, string transferID,
                                    string transferWay,
                                    string paymentTypeID,
                                    string paymentType,
                                    string phone,
                                    string mobilePhone, string receiveTime,
                                    bool callBefore,
                                    string remark,
                                    string addressee, string address, string postalcode,
                                    decimal premiumPartPrice,
                                    string csNO, string csName,
                                    string housecode, string province, string city, string area, string areaId,
                                    bool isReturnVirtualAccount,
                                    List<OrderDetailInfo> detailList,
                                    out decimal diff,
                                    bool allowRefund,
             int backPoints,
            int CancelPoints)
        {
            // Assigned first so the out parameter is defined on every normal return path. The
            // refund branch below then overwrites it.
            diff = 0;

            long ret;
            // This overload opens its own connection from connString instead of using
            // CurrentConnection. Its transaction is therefore separate from anything running on
            // CurrentConnection.
            using (SqlConnection c = new SqlConnection(connString))
            {
                c.Open();
                // An exception anywhere inside disposes this transaction without Commit, which
                // rolls back every write made through tran.
                using (SqlTransaction tran = c.BeginTransaction())
                {
                    #region 创建订单
                    // The positional layout matches ProcOrderFormInsertChange2 with backPoints and
                    // CancelPoints added at indexes 23 and 24. The order number is read from index
                    // 25.
                    d = "ProcOrderFormInsertChange3";

                    SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
                    parms[0].Value = returnsCode;
                    parms[1].Value = price;
                    parms[2].Value = transferPrice;
                    parms[3].Value = transferID;
                    parms[4].Value = transferWay;
                    parms[5].Value = paymentTypeID;
                    parms[6].Value = paymentType;
                    parms[7].Value = phone;
                    parms[8].Value = mobilePhone;
                    parms[9].Value = receiveTime;
                    parms[10].Value = callBefore;
                    parms[11].Value = remark;
                    parms[12].Value = addressee;
                    parms[13].Value = address;
                    parms[14].Value = postalcode;
                    parms[15].Value = premiumPartPrice;
                    parms[16].Value = csNO;
                    parms[17].Value = csName;
                    parms[18].Value = housecode;
                    parms[19].Value = province;
                    parms[20].Value = city;
                    parms[21].Value = area;
                    parms[22].Value = areaId;
                    parms[23].Value = backPoints;
                    parms[24].Value = CancelPoints;
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, d, parms);
                    // The inputs fill indexes 0–24, so the new order number is read from index 25.
                    // Convert.ToInt64 throws if the procedure leaves it NULL.
                    ret = Convert.ToInt64(parms[25].Value);

                    // A non-positive number throws inside the using blocks, so the transaction is
                    // rolled back and no detail or payment row is written.
                    if (ret <= 0) throw new Exception("主表写入失败");
                    #endregion

                    #region 写入明细并更新退货申请单上的订单号
                    // Details are inserted before the payment step and on the same transaction, so
                    // the payment procedure sees the new rows before they are committed.
                    // allowRefund then chooses the helper. If true, PayForReplacement runs with
                    // the isReturnVirtualAccount flag. If false, PayForReplacementNoRefund runs.
                    // Both receive price + transferPrice; for example, 150 + 12 gives 162.
                    AddDetail(ret, detailList, tran);
                    //按照是否允许退款决定是否退款
                    diff = allowRefund ? PayForReplacement(ret, price + transferPrice, tran, isReturnVirtualAccount)
                        : PayForReplacementNoRefund(ret, price + transferPrice, tran);
                    // The commit comes only after the header, details and whichever payment helper
                    // ran have all succeeded.
                    tran.Commit();
                    #endregion
                }
            }
            // Returns the checked positive order number. diff carries the value produced by the
            // chosen payment helper.
            return ret;
        }
        /// <summary>
        /// 根据明细非自愿退订金额
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="tran"></param>
        public decimal PayForReplacementNoRefund(long orderCode, decimal totalPrice, SqlTransaction tran)
        {
            // Calls ProcOrderFormPayChangeEx2 and computes the result from the rows it returns
            // rather than from its @diff output parameter. Incoming rows add and outgoing rows
            // subtract. With no result table the method returns 0.
            decimal result = 0;
            d = "ProcOrderFormPayChangeEx2";
            // The parameters come from GetOrderParameters, which always sends
            // @IsReturnVirtualAccount as false on this path.
            SqlParameter[] prams = GetOrderParameters(orderCode, totalPrice);
            // ExecuteDataset reads every result set on the caller's transaction, so the
            // procedure's work commits or rolls back together with the rest of the order.
            DataSet ds = SqlHelper.ExecuteDataset(tran, CommandType.StoredProcedure, d, prams);
            // If the procedure returns no result set, the loop is skipped and the result stays 0.
            // An empty first table also gives 0.
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];

                foreach (DataRow dr in dt.Rows)
                {
                    // Direction is cast directly to bool, so a NULL Direction column throws
                    // InvalidCastException instead of being skipped.
                    if ((bool)dr["Direction"])
                    {
                        // When Amount is DBNull, "as decimal?" yields null and the ?? makes it 0.
                        // Trace: rows (true, 80.00), (false, 30.00) and (true, NULL) give 80 − 30
                        // + 0 = 50.00.
                        result += (dr["Amount"] as decimal? ?? 0);
                    }
                    else
                    {
                        // A false Direction subtracts the amount, so the total can come out
                        // negative when outgoing rows outweigh incoming ones.
                        result -= (dr["Amount"] as decimal? ?? 0);
                    }
                }
            }
            return result;
        }

        private SqlParameter[] GetOrderParameters(long orderCode, decimal totalPrice)
        {
            // @diff is declared as an output so the procedure can write back a decimal value.
            SqlParameter diffParam = new SqlParameter("@diff", SqlDbType.Decimal);
            diffParam.Direction = ParameterDirection.Output;
            // Precision 18 and scale 2 give the output decimal(18,2) shape. This keeps two decimal
            // places on the value returned through @diff.
            diffParam.Precision = 18;
            diffParam.Scale = 2;
            // Every parameter is named, so the array order does not need to follow the procedure's
            // declaration order.
            return new SqlParameter[]{
                                    new SqlParameter("@formCode", orderCode),
                                    new SqlParameter("@m", totalPrice),
                                    new SqlParameter("@IsReturnVirtualAccount", false),
                                    diffParam};
        }


        /// <summary>
        /// 生成现场单
        /// </summary>
        public long CreateOnSiteOrder(string noticeCode, decimal price,
                                    decimal transferPrice, string transferID,
                                    string transferWay,
                                    string paymentTypeID,
                                    string paymentType,
                                    string phone,
                                    string mobilePhone, string receiveTime,
                                    bool callBefore,
                                    string remark,
                                    string addressee, string address, string postalcode,
                                    decimal premiumPartPrice,
                                    string csNO, string csName,
                                    string housecode, string province, string city, string area, string areaId,
                                    List<OrderDetailInfo> detailList,
                                    out decimal diff)
        {
            // ret and diff start at 0. This method never calls a payment step, so diff is always
            // returned as 0.
            long ret = 0;
            diff = 0;

            using (SqlConnection c = new SqlConnection(connString))
            {
                c.Open();
                SqlTransaction tran = c.BeginTransaction();
                // Uses the same positional layout as ProcOrderFormInsertChange2: the 23 inputs at
                // indexes 0–22 and the new number at index 23.
                d = "ProcOrderFormInsertChange4";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
                parms[0].Value = noticeCode;
                parms[1].Value = price;
                parms[2].Value = transferPrice;
                parms[3].Value = transferID;
                parms[4].Value = transferWay;
                parms[5].Value = paymentTypeID;
                parms[6].Value = paymentType;
                parms[7].Value = phone;
                parms[8].Value = mobilePhone;
                parms[9].Value = receiveTime;
                parms[10].Value = callBefore;
                parms[11].Value = remark;
                parms[12].Value = addressee;
                parms[13].Value = address;
                parms[14].Value = postalcode;
                parms[15].Value = premiumPartPrice;
                parms[16].Value = csNO;
                parms[17].Value = csName;
                parms[18].Value = housecode;
                parms[19].Value = province;
                parms[20].Value = city;
                parms[21].Value = area;
                parms[22].Value = areaId;

                try
                {
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, d, parms);
                    // The number is read from index 23, after the 23 inputs. A NULL value makes
                    // Convert.ToInt64 throw, and the catch rolls back.
                    ret = Convert.ToInt64(parms[23].Value);

                    // A non-positive number throws into the catch block, so no detail rows are
                    // attempted.
                    if (ret <= 0) throw new Exception("主表写入失败");

                    //写入订单明细并更新退货申请单上的订单号
                    AddDetail(ret, detailList, tran);

                    // The commit comes after the header and details only. No payment helper runs
                    // for on-site orders.
                    tran.Commit();
                }
                catch
                {
                    // Rolls back the header and any detail rows, then rethrows the original
                    // exception.
                    tran.Rollback();
                    throw;
                }
                finally
                {
                    // Closing in finally releases the connection whether the commit succeeded or
                    // an exception was rethrown.
                    c.Close();
                }
            }
            return ret;
        }

        /// <summary>
        /// Refreshes the ReturnsBalance row of one returns code inside the caller's transaction, so
        /// the figures it reads include that transaction's uncommitted writes.
        /// </summary>
        private void CalculateBalance(string returnsCode, SqlTransaction tran)
        {
            StringBuilder sbPPSql = new StringBuilder();
            // Sets four columns. ReturnSumBeforeChange is TotalPrice + TransferPrice of the
            // ReturnsForm row. NewOrderSum is the same sum for the orderform whose
            // CallCenterOrderCode equals the returns code. The two PaymentSerialNO sums cover the
            // listed payment type IDs and type 15 respectively. ISNULL turns "no payments" into 0,
            // while a missing ReturnsForm or orderform row leaves NULL. More than one matching
            // orderform makes the subquery raise an error.
            string LINE_PP_SQL = @" UPDATE ReturnsBalance SET ReturnSumBeforeChange=(select TotalPrice+TransferPrice from ReturnsForm where ReturnsCode=@ReturnsCode)
										            ,NewOrderSum=(select TotalPrice+TransferPrice from orderform where CallCenterOrderCode=@ReturnsCode)
										            ,PaymentSumOfAlwaysReturn=(select ISNULL(SUM(Amount),0) from PaymentSerialNO where PaymentTypeID in (3,4,111,24 ,'VWB','GROUPON') and CallCenterOrderCode=@ReturnsCode)
										            ,PaymentSumOfVirtualReturn=(select ISNULL(SUM(Amount),0) from PaymentSerialNO where PaymentTypeID=15 and CallCenterOrderCode=@ReturnsCode)
										            where ReturnsCode=@ReturnsCode";
            // The whole UPDATE is one statement appended once, so the builder produces exactly
            // this text plus a line break.
            sbPPSql.AppendLine(LINE_PP_SQL);
            // A null returnsCode is sent as an empty string because a SqlParameter whose Value is
            // null counts as not supplied. An empty code simply matches no ReturnsBalance row.
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sbPPSql.ToString(),
                new SqlParameter("@ReturnsCode", returnsCode ?? string.Empty));
        }

        /// <summary>
        /// 为客服投诉(破损、错发等)生成再次发货订单
        /// </summary>
        /// <param name="orignalOrderId"></param>
        /// <returns></returns>
        public void CreateResendOrder(long orignalOrderId, OrderInfo order,
                                    string csNO, string csName)
        {
            // Opens a dedicated connection and transaction so that the re-sent order header and
            // its details commit or roll back together.
            using (SqlConnection c = new SqlConnection(connString))
            {
                c.Open();
                // Every command on c from here on must carry tran, which is why AddDetail receives
                // it.
                SqlTransaction tran = c.BeginTransaction();

                // Uses the same procedure and the same positional layout as the other
                // CreateResendOrder overload. The two methods must change together if the
                // procedure's parameters change.
                d = "ProcOrderFormInsertResent2";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
                // Index 0 is the order being re-sent, not the new one. The new order's number
                // comes back in slot 16.
                parms[0].Value = orignalOrderId;
                // The goods amount comes from SumInfo. Every delivery field from index 2 to 11,
                // plus the express company at 15, comes from ShipInfo. order, SumInfo and ShipInfo
                // must all be non-null, or a NullReferenceException is thrown before any database
                // call.
                parms[1].Value = order.SumInfo.GoodsSum;
                parms[2].Value = order.ShipInfo.TransferId;
                parms[3].Value = order.ShipInfo.TransferWay;
                parms[4].Value = order.ShipInfo.Phone;
                parms[5].Value = order.ShipInfo.MobilePhone;
                parms[6].Value = order.ShipInfo.ReceiveTime;
                parms[7].Value = order.ShipInfo.CallBefore;
                parms[8].Value = order.ShipInfo.Comment;
                parms[9].Value = order.ShipInfo.Addressee;
                parms[10].Value = order.ShipInfo.Address;
                parms[11].Value = order.ShipInfo.Postalcode;
                parms[12].Value = csNO;
                parms[13].Value = csName;
                parms[14].Value = order.HouseCode;
                // The inputs end at index 15, so the output sits at 16.
                parms[15].Value = order.ShipInfo.ExpressCompanyId;

                try
                {
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, d, parms);
                    // The new number is written onto the caller's OrderInfo before the details are
                    // inserted, because AddDetail keys every line on it.
                    order.Id = Convert.ToInt64(parms[16].Value);
                    // order.Details supplies the lines. They are inserted on the same transaction,
                    // so a failure here rolls back the header too.
                    AddDetail(order.Id, order.Details, tran);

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
        /// 为客服投诉(破损、错发等)生成再次发货订单
        /// </summary>
        /// <param name="lformCode"></param>
        /// <returns></returns>
        public long CreateResendOrder(long lformCode, decimal sum,
           string transferID,
           string transferWay,
            string phone,
           string mobilePhone, string receiveTime,
           bool callBefore,
           string remark,
           string addressee, string address, string postalcode,
           string csNO, string csName,
           string houseCode, int ExpressCompanyID,
           List<OrderDetailInfo> detailList)
        {
            // ret stays 0 only if an exception is thrown, and in that case it is never returned
            // because the exception is rethrown.
            long ret = 0;

            // Uses the same connection-and-transaction pattern as the OrderInfo overload, but
            // takes the delivery fields as separate arguments.
            using (SqlConnection c = new SqlConnection(connString))
            {
                c.Open();
                SqlTransaction tran = c.BeginTransaction();

                // The parameter positions are identical to the OrderInfo overload. lformCode is
                // the order being re-sent.
                d = "ProcOrderFormInsertResent2";
                SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, d);
                parms[0].Value = lformCode;
                parms[1].Value = sum;
                parms[2].Value = transferID;
                parms[3].Value = transferWay;
                parms[4].Value = phone;
                parms[5].Value = mobilePhone;
                parms[6].Value = receiveTime;
                parms[7].Value = callBefore;
                parms[8].Value = remark;
                parms[9].Value = addressee;
                parms[10].Value = address;
                parms[11].Value = postalcode;
                parms[12].Value = csNO;
                parms[13].Value = csName;
                parms[14].Value = houseCode;
                // ExpressCompanyID fills the last input slot, 15, leaving index 16 for the number
                // the procedure returns.
                parms[15].Value = ExpressCompanyID;

                try
                {
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, d, parms);
                    // Convert.ToInt64 throws on a NULL output, which sends control to the catch
                    // and rolls back.
                    ret = Convert.ToInt64(parms[16].Value);

                    // Detail rows are keyed on the number just returned and inserted on the same
                    // transaction.
                    AddDetail(ret, detailList, tran);

                    tran.Commit();
                }
                catch
                {
                    // Undoes the header and any detail rows, then rethrows the original exception.
                    tran.Rollback();
                    throw;
                }
                finally
                {
                    // Closing in finally releases the connection on both paths before the method
                    // returns or the exception propagates.
                    c.Close();
                }
            }

            return ret;
        }

        /// <summary>
        /// 写入订单明细
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="details"></param>
        /// <param name="tran"></param>
        private void AddDetail(long orderCode, List<OrderDetailInfo> details, SqlTransaction tran)
        {
            // Collects every statement into one batch, so all lines and the returns-link update
            // reach the server in a single round trip on the caller's transaction.
            StringBuilder sbSql = new StringBuilder();
            // An empty list adds no INSERTs, and the batch then holds only the returns-link
            // UPDATE. A null list throws NullReferenceException.
            foreach (OrderDetailInfo detail in details)
            {
                //添加主表明细
                sbSql.AppendLine(string.Format(insertDetailSQL, orderCode,
                                                                EscapeSqlLiteral(detail.ProductCode),
                                                                detail.ProductName.Replace("'", "''"),
                                                                EscapeSqlLiteral(detail.Unit), detail.OrderAmount,
                                                                detail.SellPrice, detail.Discount,
                                                                detail.Size.Replace("'", "''"),
                                                                EscapeSqlLiteral(detail.SuitCode), detail.SuitSerial, detail.Points, detail.PresentPoint));
            }

            //关联退单
            sbSql.AppendLine(
                            string.Format(
                            @" update OrderDetail set SuitRowNo =-2019
                            from returnsdetail T1 
                            where  
                            OrderDetail.FormCode='{0}'
                            and T1.suitRowNo=-2019 
                            and  T1.Productcode=OrderDetail.Productcode
                            and T1.ReturnsCode=(select ReturnsCode from orderform where FormCode='{0}') 
                            ",
                            orderCode));

            // Runs as one command on tran. Statements execute in order, so the UPDATE sees the
            // rows inserted above. Any failing statement raises an exception that the caller's
            // rollback handles.
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sbSql.ToString());
        }

        /// <summary>
        /// Makes a value safe to place inside a single-quoted SQL literal by doubling each
        /// apostrophe. Null stays null, and string.Format renders a null argument as empty text.
        /// </summary>
        private static string EscapeSqlLiteral(object value)
        {
            // Example: "O'Brien" becomes "O''Brien", and a non-string value is first turned into
            // text with ToString().
            return value == null ? null : value.ToString().Replace("'", "''");
        }

        /// <summary>
        /// 换货订单
        /// </summary>
        /// <param name="orderCode"></param>
        /// <param name="m">送货清单内商品的产品总额 + 订单运费</param>
        /// <returns></returns>
        public decimal PayForReplacement(long orderCode, decimal m, SqlTransaction tran, bool isReturnVirtualAccount)
        {
            // Calls ProcOrderFormPayChangeEx1 on the caller's transaction. The returned difference
            // comes from the procedure's @diff output, not from the rows, which are only handed
            // on.
            d = "ProcOrderFormPayChangeEx1";
            SqlParameter diffParam = new SqlParameter("@diff", SqlDbType.Decimal);
            diffParam.Direction = ParameterDirection.Output;
            // Precision 18 and scale 2 let the procedure return a decimal(18,2) value without
            // losing the cents.
            diffParam.Precision = 18;
            diffParam.Scale = 2;
            // The parameters are named, so array order is free. diffParam is deliberately last,
            // because the return statement reads the final element.
            SqlParameter[] prams = new SqlParameter[]{
                                    new SqlParameter("@formCode", orderCode),
                                    new SqlParameter("@m", m),
                                    new SqlParameter("@IsReturnVirtualAccount", isReturnVirtualAccount),
                                    diffParam};
            // ExecuteDataset consumes every result set before it returns. Output parameters become
            // available only after that, so @diff can be read below.
            DataSet ds = SqlHelper.ExecuteDataset(tran, CommandType.StoredProcedure, d, prams);
            // A procedure that returns no result set skips the per-row step but still returns
            // @diff.
            if (ds.Tables.Count > 0)
            {
                DataTable dt = ds.Tables[0];

                foreach (DataRow dr in dt.Rows)
                {
                    // Each row of the first result table is passed on individually. All of them
                    // run inside the caller's transaction.
                    DepositToTransferAccount(dr);
                }
            }
            // Reads @diff through the last array slot. The direct (decimal) cast throws
            // InvalidCastException if the procedure leaves @diff NULL.
            return (decimal)prams[prams.Length - 1].Value;
        }
    }

}
