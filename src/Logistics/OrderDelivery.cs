/*
 * Looks up delivery warehouses for an order by passing a products string, together with a
 * warehouse code, area id or old order number, to stored procedures. Each method returns whatever
 * result sets its procedure produces as a DataSet. Every method stores the procedure name in the
 * inherited sSqlString field, builds its parameters by name and runs on the inherited
 * CurrentConnection. Calls need no fixed order, and only GetFixedAreaByAll reads a value back from
 * its procedure.
 */
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;

namespace Selnotec.ERP.DAL.Logistics
{
    /// <summary>
    /// Parameters here are bound by name, so their order in each array does not have to match the
    /// order in which the procedure declares them.
    /// </summary>
    public class OrderDelivery : DalBase
    {
        //获取配送仓库
        public DataSet GetDeliveryWarehouse(string originalWarehouseID, string products)
        {
            sSqlString = "ProOrderDeliveryCheckWarehouseAndOOS";

            SqlParameter[] Param = new SqlParameter[2];
            Param[0] = new SqlParameter("@LocalHouseCode", originalWarehouseID);
            Param[1] = new SqlParameter("@Products", products);

            // The products string is passed through unchanged, so its format is whatever the
            // procedure parses. The DataSet holds every result set the procedure returns.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sSqlString, Param);
        }

        /// <summary>
        /// 获取一个仓库订单配送仓库
        /// </summary>
        /// <param name="products"></param>
        /// <param name="areaId"></param>
        /// <returns></returns>
        public DataSet GetDeliveryWarehouseByAll(string areaId, string products)
        {
            // Only an area id is sent, with no starting warehouse, so the procedure works from the
            // area and products alone.
            sSqlString = "ProOrderWarehouse_OnlyOne";
            SqlParameter[] Param = new SqlParameter[2];
            Param[0] = new SqlParameter("@AreaId", areaId);
            Param[1] = new SqlParameter("@Products", products);
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sSqlString, Param);
        }

        /// <summary>
        /// 获取配送仓库
        /// </summary>
        /// <param name="originalWarehouseID"></param>
        /// <param name="products"></param>
        /// <param name="productId"></param>
        /// <param name="amount"></param>
        /// <returns></returns>
        public DataSet GetDeliveryWarehouseByAddSku(string originalWarehouseID
            , string products,string productId, int amount)
        {
            sSqlString = "ProOrderDeliveryCheckWarehouseAndOOSAddSKU";

            SqlParameter[] Param = new SqlParameter[4];
            Param[0] = new SqlParameter("@LocalHouseCode", originalWarehouseID);
            Param[1] = new SqlParameter("@Products", products);
            Param[2] = new SqlParameter("@OrderProductId", productId);
            // The amount is sent as an int next to productId, so the procedure gets the extra SKU
            // and its quantity alongside the full products string.
            Param[3] = new SqlParameter("@OrderAmount", amount);

            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sSqlString, Param);
        }


        public DataSet GetForOrderBySKUIds(string warehouseId, string skuIds)
        {
            sSqlString = "ProOrderDeliveryGetForOrderBySKUIds";

            SqlParameter[] Param = new SqlParameter[2];
            Param[0] = new SqlParameter("@WarehouseId", warehouseId);
            // The SKU id list is bound to the same @Products name the other lookups use, so it
            // must be in the format this procedure expects.
            Param[1] = new SqlParameter("@Products", skuIds);

            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sSqlString, Param); 
        }

        /// <summary>
        /// 订单拆单获取配送仓库
        /// </summary>
        /// <param name="areaId"></param>
        /// <param name="products"></param>
        /// <returns></returns>
        public DataSet GetDeliveryWarehouseBySplit(string areaId, string products)
        {
            // This sends the same two parameters as GetDeliveryWarehouseByAll to a different
            // procedure, so the two methods differ only in server-side logic.
            sSqlString = "ProSplitOrder";

            SqlParameter[] Param = new SqlParameter[2];
            Param[0] = new SqlParameter("@AreaId", areaId);
            Param[1] = new SqlParameter("@Products", products);

            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sSqlString, Param);
        }

        /// <summary>
        /// 指定地区订单拆单获取配送仓库
        /// </summary>
        /// <param name="oldOrderId"></param>
        /// <param name="areaId"></param>
        /// <param name="products"></param>
        /// <param name="isNoStock"></param>
        /// <returns></returns>
        public DataSet GetFixedAreaByAll(string oldOrderId, string areaId, string products, out bool isNoStock)
        {
            sSqlString = "ProOrderWarehouse_FixedArea";

            // @isNoStock is both sent and read back, but no input value is assigned, so only the
            // value the procedure writes matters to the caller.
            SqlParameter p1 = new SqlParameter("@isNoStock", SqlDbType.Bit);
            p1.Direction = ParameterDirection.InputOutput;

            SqlParameter[] Param = new SqlParameter[]{
                new SqlParameter("@OldFormCode", oldOrderId),
                new SqlParameter("@AreaId", areaId),
                new SqlParameter("@Products", products),
                p1
            };

            // ExecuteDataset runs the procedure to completion before it returns, so the output
            // parameter is already filled when it is read below.
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sSqlString, Param);

            // The direct cast needs a non-NULL bit. If the procedure leaves @isNoStock NULL, Value
            // is DBNull and the cast throws InvalidCastException.
            isNoStock = (bool)p1.Value;

            return ds;
        }
    }
}
