/*
 * Data access for after-sales swap orders in SQL Server. It creates a replacement order from a
 * SwapOrderDTO, finds an order's original order and its swap orders, reads return lines and XML
 * snapshots, and records redeploy rows. CreateSwapOrder drives the write path in a fixed order: it
 * inserts the header through a stored procedure and takes the generated order id from the first
 * output parameter. It then adds the detail lines, an optional promotion price, the suit rows and
 * a log entry, since each of these steps keys on that id. Every method stores its command text in
 * the inherited sql field before running it, so that field only reflects the latest call. Writes
 * use base.CurrentConnection, except SaveSnap, which uses orderConnString. GetOriginalOrder also
 * reads through CurrentConnection, while the other reads and the rule check use connString.
 */
namespace Selnotec.ERP.DAL.AfterSales
{
    using global::Common.Logging;
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;
    using Selnotec.Domain.Model.Orders;
    using Selnotec.ERP.DAL.Order;
    using Selnotec.Services.AfterSales.DTO;
    using Selnotec.Services.Legacy.AfterSales.DTO;
    using Selnotec.Services.Order;
    using Selnotec.Services.Order.DTO;

    public class AfterSalesDAL : DalBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AfterSalesDAL));
        /// <summary>
        /// Two-branch query. When the order has a positive OrigOrder, it returns the FormCode and
        /// PostTime of that original order; otherwise it returns those of the order itself. So a
        /// swap order resolves to its source and a plain order resolves to itself. GetOriginalOrder
        /// reads the columns by position: 0 is FormCode, 1 is PostTime.
        /// </summary>
        private const string GetOrigOrderSql = "if exists(select 0 from OrderForm(nolock) where FormCode=@FormCode and OrigOrder>0) \r\n\tselect FormCode,PostTime from OrderForm (nolock) where FormCode=(select OrigOrder from OrderForm(nolock) where FormCode=@FormCode);\r\nelse\r\n\tselect FormCode,PostTime from OrderForm (nolock) where FormCode=@FormCode;\r\n";
        private const string AddOrderSuitSql = "INSERT INTO OrderSuit(FormCode,SuitRowNo,SuitCode,SuitName,VPrice,Price)\r\nSELECT top 1 @FormCode{0},@SuitRowNo{0},SuitCode,SuitName,@VPrice{0},@Price{0} \r\nFROM OrderSuit where FormCode=@OrigFormCode{0} and SuitCode=@SuitCode{0};";
        private const string SavePriceSql = "INSERT INTO OrderPrices(FormCode,PriceTypeId,Amount)\r\nVALUES(@FormCode,@PriceTypeId,@Amount);";

        /// <summary>
        /// Asks ProcCanApplyNewAfterSales whether the new after-sales rule applies to the order.
        /// The answer is the procedure's return value, captured by the ReturnValue parameter, and
        /// any positive value means true. This runs on connString rather than CurrentConnection.
        /// </summary>
        public bool CanApplyNewAfterSalesRule(string orderId)
        {
            this.sql = "ProcCanApplyNewAfterSales";
            SqlParameter parameter = new SqlParameter {
                Direction = ParameterDirection.ReturnValue
            };
            SqlParameter[] commandParameters = new SqlParameter[] { parameter, new SqlParameter("@OrderId", orderId) };
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.sql, commandParameters);
            return (Convert.ToInt32(parameter.Value) > 0);
        }

        /// <summary>
        /// Creates the swap order and all its dependent rows. It throws before writing any detail
        /// if the procedure yields order id "0".
        /// </summary>
        public void CreateSwapOrder(SwapOrderDTO order, string applicationId)
        {
            this.sql = "ProcOrderFormInsertSwap3";
            SqlParameter[] parameterArray = buildCreateSwapOrderSqlParameters(order, applicationId);
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.StoredProcedure, this.sql, parameterArray);
            // The procedure writes the new order id into @FormCode, which
            // buildCreateSwapOrderSqlParameters puts first in the array, so reordering that list
            // would make this line read a different parameter.
            order.Id = parameterArray[0].Value.ToString();
            if (order.Id == "0")
            {
                throw new Exception("创建订单失败");
            }
            this.SaveOrderDetails(order);
            // A carried-forward promotion is always stored as a negative price row, whatever its
            // sign: 25 and -25 both become an OrderPrices amount of -25 under the
            // PromotionCarriedForward type. A value of zero writes nothing.
            if (order.PromotionCarriedForward != 0M)
            {
                decimal amount = Math.Abs(order.PromotionCarriedForward);
                this.SavePrice(order.Id, ChargeType.PromotionCarriedForward.GetHashCode(), -amount);
            }
            // Needs order.Id set above, because every suit row is keyed to the new order. Suit
            // prices come from the in-memory order.Items, not from the saved detail rows.
            this.SaveSwapOrderSuits(order);
            // The log entry records the operator as "Name(Id)" together with their IP. long.Parse
            // is given the id that the BigInt output parameter produced.
            new OrderLog().Add(long.Parse(order.Id), string.Format("{0}({1})", order.Operator.Name, order.Operator.Id), order.Operator.IP, "创建订单");
        }

        private static SqlParameter[] buildCreateSwapOrderSqlParameters(SwapOrderDTO order, string applicationId)
        {
            List<SqlParameter> sqls = new List<SqlParameter>();
            SqlParameter parameter = new SqlParameter("@FormCode", SqlDbType.BigInt) {
                Direction = ParameterDirection.InputOutput
            };
            sqls.Add(parameter);
            SqlParameter parameter2 = new SqlParameter("@returnWay", SqlDbType.Int) {
                Value = order.ReturnWay.GetHashCode()
            };
            sqls.Add(parameter2);
            SqlParameter parameter3 = new SqlParameter("@AcceptCode", SqlDbType.VarChar) {
                Value = applicationId
            };
            sqls.Add(parameter3);
            SqlParameter parameter4 = new SqlParameter("@returnsCode", SqlDbType.VarChar) {
                Value = order.ReceiptId
            };
            sqls.Add(parameter4);
            SqlParameter parameter5 = new SqlParameter("@Price", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = order.GoodsSum
            };
            sqls.Add(parameter5);
            SqlParameter parameter6 = new SqlParameter("@TransferPrice", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = order.Freight
            };
            sqls.Add(parameter6);
            SqlParameter parameter7 = new SqlParameter("@TransferID", SqlDbType.Char) {
                Value = order.DeliveryInfo.DeliveryTypeId
            };
            sqls.Add(parameter7);
            SqlParameter parameter8 = new SqlParameter("@PaymentTypeID", SqlDbType.Char) {
                Value = order.PaymentTypeId
            };
            sqls.Add(parameter8);
            SqlParameter parameter9 = new SqlParameter("@Phone", SqlDbType.NVarChar) {
                Value = order.DeliveryInfo.Phone
            };
            sqls.Add(parameter9);
            SqlParameter parameter10 = new SqlParameter("@MobilePhone", SqlDbType.NVarChar) {
                Value = order.DeliveryInfo.MobilePhone
            };
            sqls.Add(parameter10);
            SqlParameter parameter11 = new SqlParameter("@ReceiveTime", SqlDbType.NVarChar) {
                Value = order.DeliveryInfo.ReceiveTime
            };
            sqls.Add(parameter11);
            SqlParameter parameter12 = new SqlParameter("@CallBefore", SqlDbType.Bit) {
                Value = order.DeliveryInfo.CallBefore
            };
            sqls.Add(parameter12);
            SqlParameter parameter13 = new SqlParameter("@Remark", SqlDbType.NVarChar) {
                Value = order.DeliveryInfo.Comment
            };
            sqls.Add(parameter13);
            SqlParameter parameter14 = new SqlParameter("@Addressee", SqlDbType.NVarChar) {
                Value = order.DeliveryInfo.Addressee
            };
            sqls.Add(parameter14);
            SqlParameter parameter15 = new SqlParameter("@Address", SqlDbType.NVarChar) {
                Value = order.DeliveryInfo.Address
            };
            sqls.Add(parameter15);
            SqlParameter parameter16 = new SqlParameter("@postalcode", SqlDbType.VarChar) {
                Value = order.DeliveryInfo.Postalcode
            };
            sqls.Add(parameter16);
            SqlParameter parameter17 = new SqlParameter("@PremiumPartPrice", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = order.DiscountSum
            };
            sqls.Add(parameter17);
            SqlParameter parameter18 = new SqlParameter("@CSNo", SqlDbType.VarChar) {
                Value = order.Operator.Id
            };
            sqls.Add(parameter18);
            SqlParameter parameter19 = new SqlParameter("@CSName", SqlDbType.NVarChar) {
                Value = order.Operator.Name
            };
            sqls.Add(parameter19);
            SqlParameter parameter20 = new SqlParameter("@HouseCode", SqlDbType.VarChar) {
                Value = order.DeliveryInfo.WareHouseId
            };
            sqls.Add(parameter20);
            SqlParameter parameter21 = new SqlParameter("@province", SqlDbType.VarChar) {
                Value = order.DeliveryInfo.Province
            };
            sqls.Add(parameter21);
            SqlParameter parameter22 = new SqlParameter("@city", SqlDbType.VarChar) {
                Value = order.DeliveryInfo.City
            };
            sqls.Add(parameter22);
            SqlParameter parameter23 = new SqlParameter("@area", SqlDbType.VarChar) {
                Value = order.DeliveryInfo.Area
            };
            sqls.Add(parameter23);
            SqlParameter parameter24 = new SqlParameter("@areaId", SqlDbType.VarChar) {
                Value = order.DeliveryInfo.AreaId
            };
            sqls.Add(parameter24);
            SqlParameter parameter25 = new SqlParameter("@TotalPrice", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = order.TotalSum
            };
            sqls.Add(parameter25);
            SqlParameter item = new SqlParameter("@OldOrder", order.OriginalOrderId);
            sqls.Add(item);
            SqlParameter parameter27 = new SqlParameter("@ReplacementType", order.ReturnWay.GetHashCode());
            sqls.Add(parameter27);
            SqlParameter parameter28 = new SqlParameter("@SendHouseSign", order.DeliveryInfo.WareHouseFlag);
            sqls.Add(parameter28);
            SqlParameter parameter29 = new SqlParameter("@CODTypeId", order.CODTypeId);
            sqls.Add(parameter29);
            return sqls.ToArray();
        }

        private static SqlParameter[] bulidOrderDetailInsertParameter(string orderId, AfterSalesOrderItemDTO item)
        {
            List<SqlParameter> sqls = new List<SqlParameter>();
            SqlParameter parameter = new SqlParameter("@lineid", SqlDbType.BigInt) {
                Direction = ParameterDirection.InputOutput
            };
            sqls.Add(parameter);
            SqlParameter parameter2 = new SqlParameter("@FormCode", SqlDbType.BigInt) {
                Value = orderId
            };
            sqls.Add(parameter2);
            SqlParameter parameter3 = new SqlParameter("@ProductCode", SqlDbType.NVarChar, 20) {
                Value = item.SKUId
            };
            sqls.Add(parameter3);
            SqlParameter parameter4 = new SqlParameter("@ProductName", SqlDbType.NVarChar, 100) {
                Value = item.ProductName
            };
            sqls.Add(parameter4);
            SqlParameter parameter5 = new SqlParameter("@Unit", SqlDbType.NChar, 2) {
                Value = item.Unit
            };
            sqls.Add(parameter5);
            SqlParameter parameter6 = new SqlParameter("@Size", SqlDbType.NVarChar, 50) {
                Value = item.Size
            };
            sqls.Add(parameter6);
            SqlParameter parameter7 = new SqlParameter("@OrderAmount", SqlDbType.Int) {
                Value = item.Amount
            };
            sqls.Add(parameter7);
            SqlParameter parameter8 = new SqlParameter("@SellPrice", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = item.Price
            };
            sqls.Add(parameter8);
            // Discount carries three decimal places, while prices carry two.
            SqlParameter parameter9 = new SqlParameter("@Discount", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 3,
                Value = item.Discount
            };
            sqls.Add(parameter9);
            SqlParameter parameter10 = new SqlParameter("@SuitCode", SqlDbType.NVarChar, 20) {
                Value = item.SuitIdInSwapOrder
            };
            sqls.Add(parameter10);
            SqlParameter parameter11 = new SqlParameter("@SuitRowNo", SqlDbType.Int) {
                Value = item.SuitSerialNumber
            };
            sqls.Add(parameter11);
            // CiXiu, ZhiBan, IsSpecial and ISShortInSize are always sent as zero or false for
            // swap-order lines.
            SqlParameter parameter12 = new SqlParameter("@CiXiu", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = 0
            };
            sqls.Add(parameter12);
            SqlParameter parameter13 = new SqlParameter("@ZhiBan", SqlDbType.Decimal) {
                Precision = 0x12,
                Scale = 2,
                Value = 0
            };
            sqls.Add(parameter13);
            SqlParameter parameter14 = new SqlParameter("@IsLargess", SqlDbType.Bit) {
                Value = item.IsLargess
            };
            sqls.Add(parameter14);
            SqlParameter parameter15 = new SqlParameter("@IsSpecial", SqlDbType.Bit) {
                Value = false
            };
            sqls.Add(parameter15);
            SqlParameter parameter16 = new SqlParameter("@ISShortInSize", SqlDbType.Bit) {
                Value = false
            };
            sqls.Add(parameter16);
            SqlParameter parameter17 = new SqlParameter("@Points", SqlDbType.Int) {
                Value = item.PointsSpent
            };
            sqls.Add(parameter17);
            SqlParameter parameter18 = new SqlParameter("@PresentPoint", SqlDbType.Int) {
                Value = item.PointsEarned
            };
            sqls.Add(parameter18);
            return sqls.ToArray();
        }

        /// <summary>
        /// Runs GetOrigOrderSql and returns the resolved FormCode, setting orderTime to its
        /// PostTime. When no row comes back, it returns 0 and orderTime stays DateTime.MinValue.
        /// Only the first row is read.
        /// </summary>
        public long GetOriginalOrder(string orderId, out DateTime orderTime)
        {
            orderTime = DateTime.MinValue;
            this.sql = GetOrigOrderSql;
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@FormCode", (object)orderId ?? DBNull.Value) };
            using (SqlDataReader reader = SqlHelper.ExecuteReader(base.CurrentConnection, CommandType.Text, this.sql, commandParameters))
            {
                if (reader.Read())
                {
                    orderTime = Convert.ToDateTime(reader[1]);
                    return Convert.ToInt64(reader[0]);
                }
            }
            return 0L;
        }

        /// <summary>
        /// Same lookup without the time. A missing order yields "0".
        /// </summary>
        public string GetOriginalOrder(string orderId)
        {
            DateTime time;
            return this.GetOriginalOrder(orderId, out time).ToString();
        }

        /// <summary>
        /// Reads one level of OrigOrder as text. The value "0" means the order has no original, so
        /// orderId itself is returned. For example, order 1002 with OrigOrder 1001 gives "1001",
        /// and order 1001 with OrigOrder 0 also gives "1001".
        /// </summary>
        public string GetOrigOrderId(string orderId)
        {
            this.sql = "select origorder from orderform where formcode=@FormCode";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@FormCode", (object)orderId ?? DBNull.Value) };
            string orderNo = SqlHelper.ExecuteScalar(this.connString, CommandType.Text, this.sql, commandParameters).ToString();
            return ((orderNo != "0") ? orderNo : orderId);
        }

        /// <summary>
        /// Deserializes the order's snapshot XML into an SS object and wraps it in a Snapshot. If
        /// GetSnapshotXml returns an empty string, XmlSerializer.Deserialize throws
        /// InvalidOperationException.
        /// </summary>
        public Snapshot GetLatest(string orderId)
        {
            Snapshot snap = new Snapshot {
                OrderId = orderId
            };
            XmlSerializer serializer = new XmlSerializer(typeof(SS));
            using (TextReader reader = new StringReader(this.GetSnapshotXml(orderId)))
            {
                snap.Content = (SS) serializer.Deserialize(reader);
            }
            return snap;
        }

        /// <summary>
        /// The procedure may return the XML split across several rows. The first column of each row
        /// is appended in read order to rebuild a single document, and no rows gives an empty
        /// string.
        /// </summary>
        public string GetSnapshotXml(string orderId)
        {
            this.sql = "ProcOrderGetSnapshotXML";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@orderId", orderId) };
            StringBuilder result = new StringBuilder();
            using (IDataReader imageDataReader = SqlHelper.ExecuteReader(this.connString, CommandType.StoredProcedure, this.sql, commandParameters))
            {
                while (imageDataReader.Read())
                {
                    result.Append(imageDataReader[0]);
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Lists the swap orders created from the given order: rows whose OrigOrder is orderId,
        /// skipping negative statuses. Both id and status come back as strings.
        /// </summary>
        public List<CartDTO> GetSwapOrders(string orderId)
        {
            List<CartDTO> datas = new List<CartDTO>();
            this.sql = "SELECT formcode,status FROM OrderForm where OrigOrder=@OrderId and status>=0";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@OrderId", (object)orderId ?? DBNull.Value) };
            using (SqlDataReader reader = SqlHelper.ExecuteReader(this.connString, CommandType.Text, this.sql, commandParameters))
            {
                while (reader.Read())
                {
                    datas.Add(new CartDTO { OrderId = reader[0].ToString(), OrderStatus = reader[1].ToString() });
                }
            }
            return datas;
        }

        /// <summary>
        /// Collects returned line ids and quantities for the order and for every swap order made
        /// from it. Return forms with a negative status are skipped. A form is also skipped if
        /// returnsformex holds a row for it with a status other than 40; forms with no such row are
        /// kept.
        /// </summary>
        public List<ApplicationReturnDetailDTO> GetReturnItems(string orderId)
        {
            List<ApplicationReturnDetailDTO> datas = new List<ApplicationReturnDetailDTO>();
            // When a ReceiptException row matches on return code and product, its lineid takes the
            // place of the detail's lineId. A null result becomes 0 below.
            this.sql = "select isnull(e.lineid,d.lineId),d.Amount \r\n\t\t\t\t\t\t from ReturnsForm f join ReturnsDetail d on f.returnscode=d.returnscode\r\n\t\t\t\t\t\t LEFT OUTER JOIN ReceiptException e on d.ReturnsCode=e.ReturnsCode and d.ProductCode=e.ProductCode\r\n\t\t\t\t\t\tWHERE (f.formcode=@OrderId or f.formcode in (select formcode from orderform where origorder=@OrderId) ) and f.status>=0 and  \r\n\t\t\t\t\t\tf.returnscode not in (select  returnscode from returnsformex (nolock) where status<>40)  ";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@OrderId", (object)orderId ?? DBNull.Value) };
            using (SqlDataReader reader = SqlHelper.ExecuteReader(this.connString, CommandType.Text, this.sql, commandParameters))
            {
                while (reader.Read())
                {
                    List<ApplicationReturnDetailDTO> returnItems = datas;
                    ApplicationReturnDetailDTO item = new ApplicationReturnDetailDTO {
                        LineId = (reader[0] == DBNull.Value) ? 0L : reader.GetInt64(0),
                        Amount = reader.GetInt32(1)
                    };
                    returnItems.Add(item);
                }
            }
            return datas;
        }

        /// <summary>
        /// Inserts one snapshot row through orderConnString. typeId goes to the TimePoint column
        /// and time to RecordTime, and a null xml is stored as an empty string. Returns true when
        /// at least one row was inserted.
        /// </summary>
        public bool SaveSnap(string orderId, int typeId, DateTime time, int status, string xml)
        {
            this.sql = "INSERT INTO OrderSnapshot(FormCode,Snapshot,TimePoint,RecordTime,Status)\r\nVALUES(@FormCode,@Snapshot,@TimePoint,@RecordTime,@Status)";
            SqlParameter[] commandParameters = new SqlParameter[] {
                new SqlParameter("@FormCode", (object)orderId ?? DBNull.Value),
                new SqlParameter("@Snapshot", (object)xml ?? string.Empty),
                new SqlParameter("@TimePoint", typeId),
                new SqlParameter("@RecordTime", time),
                new SqlParameter("@Status", status)
            };
            return (SqlHelper.ExecuteNonQuery(orderConnString, CommandType.Text, this.sql, commandParameters) > 0);
        }

        /// <summary>
        /// Inserts each item through ProcOrderDetailInsert7 and writes the generated line id back
        /// to item.Id, so afterwards the items carry their database ids. It needs order.Id already
        /// set, and an empty Items list sends nothing.
        /// </summary>
        private void SaveOrderDetails(SwapOrderDTO order)
        {
            this.sql = "ProcOrderDetailInsert7";
            foreach (AfterSalesOrderItemDTO item in order.Items)
            {
                SqlParameter[] parameterArray = bulidOrderDetailInsertParameter(order.Id, item);
                SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.StoredProcedure, this.sql, parameterArray);
                item.Id = long.Parse(parameterArray[0].Value.ToString());
            }
        }

        /// <summary>
        /// Sets each redeploy's FormCode to application.NewOrderId, changing the passed objects,
        /// then inserts one row per entry in list order.
        /// </summary>
        public void SaveOrderRedeploy(ApplicationDTO application)
        {
            this.sql = "ProcOrderRedeployInsert";
            foreach (OrderRedeploy redeploy in application.OrderRedeploy)
            {
                redeploy.FormCode = application.NewOrderId;
                SqlParameter[] parameterArray = RedeployInsertParameter(redeploy);
                SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.StoredProcedure, this.sql, parameterArray);
            }
        }

        /// <summary>
        /// All five parameters take their SQL types from the property values.
        /// </summary>
        private static SqlParameter[] RedeployInsertParameter(OrderRedeploy redeploy)
        {
            SqlParameter item = new SqlParameter("@FormCode", redeploy.FormCode);
            SqlParameter parameter2 = new SqlParameter("@ProductCode", redeploy.ProductCode);
            SqlParameter parameter3 = new SqlParameter("@HouseCode", redeploy.HouseCode);
            SqlParameter parameter4 = new SqlParameter("@OrderHouseCode", redeploy.OrderHouseCode);
            SqlParameter parameter5 = new SqlParameter("@Amount", redeploy.Amount);
            return new SqlParameter[] { item, parameter2, parameter3, parameter4, parameter5 };
        }

        /// <summary>
        /// Builds one batched INSERT for all suits. For each suit, it sums the items whose SuitId
        /// and SuitSerialNumber both match: gross is Price × Amount, and net is (Price − Discount)
        /// × Amount, so Discount is a per-unit amount. For example, price 100, discount 10 and
        /// amount 2 give VPrice 200 and Price 180. With no suits the batch stays empty and nothing
        /// is sent.
        /// </summary>
        private void SaveSwapOrderSuits(SwapOrderDTO order)
        {
            StringBuilder parameter = new StringBuilder();
            List<SqlParameter> suitParameters = new List<SqlParameter>();
            int index = 0;
            foreach (CustomSuitDTO suit in order.Suits)
            {
                decimal grossPrice = 0M;
                decimal netPrice = 0M;
                foreach (AfterSalesOrderItemDTO item in order.Items)
                {
                    if ((item.SuitId == suit.Id) && (item.SuitSerialNumber == suit.SerialNumber))
                    {
                        grossPrice += item.Price * item.Amount;
                        netPrice += (item.Price - item.Discount) * item.Amount;
                    }
                }
                // Each suit appends its own copy of the template; the second suit, for instance,
                // uses @SuitCode1 and @Price1.
                parameter.AppendFormat(AddOrderSuitSql, index);
                suitParameters.Add(new SqlParameter("@FormCode" + index, (object)order.Id ?? DBNull.Value));
                suitParameters.Add(new SqlParameter("@SuitRowNo" + index, (object)suit.SerialNumber));
                suitParameters.Add(new SqlParameter("@OrigFormCode" + index, (object)order.OriginalOrderId ?? DBNull.Value));
                // A null suit.Id is sent as an empty string, which matches only an empty SuitCode
                // in the original order.
                suitParameters.Add(new SqlParameter("@SuitCode" + index, (object)suit.Id ?? string.Empty));
                suitParameters.Add(new SqlParameter("@VPrice" + index, grossPrice));
                suitParameters.Add(new SqlParameter("@Price" + index, netPrice));
                index++;
            }
            if (parameter.Length > 0)
            {
                SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, parameter.ToString(), suitParameters.ToArray());
            }
        }

        /// <summary>
        /// Inserts one OrderPrices row of the given price type on CurrentConnection.
        /// CreateSwapOrder uses it for the carried-forward promotion.
        /// </summary>
        private void SavePrice(string orderId, int typeId, decimal amount)
        {
            this.sql = SavePriceSql;
            SqlParameter[] commandParameters = new SqlParameter[] {
                new SqlParameter("@FormCode", (object)orderId ?? DBNull.Value),
                new SqlParameter("@PriceTypeId", typeId),
                new SqlParameter("@Amount", amount)
            };
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, this.sql, commandParameters);
        }

        /// <summary>
        /// Moves redeploy rows with status 1 to 4 from origNewOrderId to newOrderId. Rows in any
        /// other status keep their FormCode.
        /// </summary>
        public void UpdateOrderRedeploy(string origNewOrderId, long newOrderId)
        {
            this.sql = "UPDATE Orderredeploy SET FormCode = @NewFormCode WHERE  [Status] in(1,2,3,4)  AND FormCode=@FormCode";
            SqlParameter[] commandParameters = new SqlParameter[] {
                new SqlParameter("@NewFormCode", newOrderId),
                new SqlParameter("@FormCode", (object)origNewOrderId ?? DBNull.Value)
            };
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, this.sql, commandParameters);
        }

        /// <summary>
        /// Passes the order id, operation code and canceller to ProcRedeployUpdateForOrder on
        /// CurrentConnection. The procedure decides what each operation code does.
        /// </summary>
        public void ModifyOrderForOrder(long orderId, int oper, string cancelBy)
        {
            this.sql = "ProcRedeployUpdateForOrder";
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@FormCode", orderId), new SqlParameter("@oper", oper), new SqlParameter("@CancelBy", cancelBy) };
            SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.StoredProcedure, this.sql, commandParameters);
        }
    }
}
