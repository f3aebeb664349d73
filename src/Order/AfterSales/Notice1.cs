/*
 * Reads and writes shipping notices and their detail lines for after-sales service, mostly through
 * stored procedures called with SqlHelper. AddNotice inserts a header and returns the notice code
 * that the procedure generates. AddNoticeDetail, the status methods, UpdateNoticeInfo and
 * DeleteNoticeDetailByNoticeId all take that code to address the same notice. The insert, update
 * and detail-clearing calls run on CurrentConnection, while lookups and status changes use
 * connString and the unpaged search uses readOnlyConnString. Deleting a notice is a status change,
 * not a row removal.
 */
#region 命名空间

using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Common;
using Microsoft.ApplicationBlocks.Data;

#endregion

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    /// <summary>
    /// 发货通知单的操作类(客户服务专属)
    /// </summary>
    public class Notice1 : DalBase
    {
        #region 客户服务 - 发货通知单逻辑

        /// <summary>
        /// 新建发货通知单
        /// </summary>
        /// <param name="pFormCode">工单号</param>
        /// <param name="pUserId">要货申请人</param>
        /// <param name="pHouseCode">仓库</param>
        /// <param name="pCountryId">国家代码</param>
        /// <param name="pProvince">省</param>
        /// <param name="pCity">城市</param>
        /// <param name="pArea">地区</param>
        /// <param name="pAddressee">收件人</param>
        /// <param name="pPhone">固话</param>
        /// <param name="pMobilePhone">手机</param>
        /// <param name="pAddress">详细地址</param>
        /// <param name="pCallBefore">是否送货上门</param>
        /// <param name="pReceiveTime">约定收货时间</param>
        /// <param name="pRemark">备注</param>
        /// <param name="pMaker">制单人</param>
        /// <param name="pReasonId">发货通知单原因</param>
        /// <param name="pReason">发货通知单原因描述</param>
        /// <param name="pStatus">状态</param>
        /// <returns>【发货通知单主键(格式如：IN34525686)】 sql语句执行失败返回 Null</returns>
        public string AddNotice(long pFormCode, int pUserId, string pHouseCode, string pCountryId, string pProvince, string pCity, string pArea, string pAddressee, string pPhone, string pMobilePhone, string pAddress, bool pCallBefore, string pReceiveTime, string pRemark, string pMaker,
            string pReasonId, string pReason, int pStatus)
        {
            // The procedure assigns the notice code itself. The caller supplies every other header
            // field, including the status the notice starts in.
            _sqlQuery = "ProcNoticeInsertEx3";
            // @NoticeCode must stay first, because the return statement reads the generated code
            // from param[0]. It is declared InputOutput, with no starting value and room for 20
            // characters.
            SqlParameter[] param =
            {
                new SqlParameter("@NoticeCode", SqlDbType.NVarChar, 20) {Direction = ParameterDirection.InputOutput},
                new SqlParameter("@FormCode", pFormCode),
                new SqlParameter("@UserID", pUserId),
                new SqlParameter("@HouseCode", pHouseCode),
                new SqlParameter("@CountryID", pCountryId),
                new SqlParameter("@Province", pProvince),
                new SqlParameter("@City", pCity),
                new SqlParameter("@Area", pArea),
                new SqlParameter("@Addressee", pAddressee),
                new SqlParameter("@Phone", pPhone),
                new SqlParameter("@MobilePhone", pMobilePhone),
                new SqlParameter("@Address", pAddress),
                new SqlParameter("@CallBefore", pCallBefore),
                new SqlParameter("@ReceiveTime", pReceiveTime),
                new SqlParameter("@Remark", pRemark),
                new SqlParameter("@Maker", pMaker),
                new SqlParameter("@ReasonID", pReasonId),
                new SqlParameter("@Reason", pReason),
                new SqlParameter("@Status", pStatus)
            };
            // No result set is read, and the notice code is the only output used. A failing
            // statement surfaces as an exception from ExecuteNonQuery.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sqlQuery, param);

            // If the procedure leaves the output NULL, Value is DBNull and ToString gives an empty
            // string, so in that case an empty string comes back, not null.
            return param[0].Value.ToString();
        }

        /// <summary>
        /// 新建发货通知单明细
        /// </summary>
        /// <param name="pNoticeCode">发货通知单编号</param>
        /// <param name="pProductCode">产品编号</param>
        /// <param name="pSuitCode">套餐编号</param>
        /// <param name="pSuitRowNo">行号</param>
        /// <param name="pProductName">产品名称</param>
        /// <param name="pUnit">单位</param>
        /// <param name="pAmount">数量</param>
        /// <param name="pSellPrice">销售价</param>
        /// <param name="pSize">尺寸</param>
        /// <param name="pRemark">备注</param>
        /// <param name="pReasonId">发货通知单原因</param>
        public void AddNoticeDetail(string pNoticeCode, string pProductCode, string pSuitCode, int pSuitRowNo, string pProductName, string pUnit, int pAmount, decimal pSellPrice, string pSize, string pRemark,
            string pReasonId)
        {
            // pNoticeCode takes the code that AddNotice returns. The header and each of its lines
            // are inserted by separate calls, each with its own round trip.
            _sqlQuery = "ProcNoticeDetailInsert3";
            SqlParameter[] param =
            {
                new SqlParameter("@NoticeCode", pNoticeCode),
                new SqlParameter("@ProductCode", pProductCode),
                new SqlParameter("@SuitCode", pSuitCode),
                new SqlParameter("@SuitRowNo", pSuitRowNo),
                new SqlParameter("@ProductName", pProductName),
                new SqlParameter("@Unit", pUnit),
                new SqlParameter("@Amount", pAmount),
                new SqlParameter("@SellPrice", pSellPrice),
                new SqlParameter("@Size", pSize),
                new SqlParameter("@Remark", pRemark),
                new SqlParameter("@ReasonID", pReasonId)
            };
            // Runs on CurrentConnection like AddNotice, so header and detail inserts go through
            // the same connection member.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sqlQuery, param);
        }

        /// <summary>
        /// 获取全部发货通知单状态
        /// </summary>
        /// <returns>【发货通知单状态集】数据库访问失败返回 Null</returns>
        public DataSet GetAllStatusOfNotice()
        {
            // Returns only status rows whose Description column equals 1, as Status and StatusName
            // pairs.
            _sqlQuery = "select ns.Status,ns.StatusName from dbo.NoticeStatus ns where ns.Description = 1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, _sqlQuery);
        }

        /// <summary>
        /// 根据单据编号获取发货通知单(1个，返回4张表)
        /// </summary>
        /// <param name="noticeId"></param>
        /// <returns>【发货通知单实体】数据库访问失败返回 Null</returns>
        public DataSet GetNoticeByNoticeId(string noticeId)
        {
            _sqlQuery = "ProcNoticeSelectByNoticeId";
            var parNoticeId = new SqlParameter("@NoticeId", noticeId);
            // Reads through connString. The DataSet holds whatever tables the procedure returns
            // for that @NoticeId.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, _sqlQuery, parNoticeId);
        }

        /// <summary>
        /// 根据发货通知单编号获取发货通知单详情
        /// </summary>
        /// <param name="noticeId"></param>
        /// <returns>【发货通知单详情实体】数据库访问失败返回 Null</returns>
        public DataSet GetNoticeDetailByNoticeId(string noticeId)
        {
            _sqlQuery = "ProcNoticeDetailSelectByNoticeId";
            var parNoticeId = new SqlParameter("@NoticeId", noticeId);
            // Uses the same lookup key as GetNoticeByNoticeId, but a separate procedure returns
            // only the detail lines.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, _sqlQuery, parNoticeId);
        }

        /// <summary>
        /// 根据工单Id获取发货通知单
        /// </summary>
        /// <param name="orderId">工单Id</param>
        /// <returns>【发货通知单】数据库访问失败返回 Null</returns>
        public DataSet GetNoticeByOrderId(long orderId)
        {
            _sqlQuery = "ProcNoticeSelectByOrderId";
            var parOrderId = new SqlParameter("@OrderId", orderId);
            // The order id is bound as a long, the same type that AddNotice and UpdateNoticeInfo
            // send as @FormCode.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, _sqlQuery, parOrderId);
        }
        #endregion

        #region 客户服务 - 发货通知单列表逻辑

        /// <summary>
        /// 根据条件查询数据库获取发货通知单
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns>【发货通知单】数据库访问失败返回 Null</returns>
        public DataSet GetNoticeByCondition(string condition)
        {
            _sqlQuery = "ProcNoticeSelectByCondition";
            var pCondition = new SqlParameter("@Condition", condition);
            // The condition text goes to the procedure as a parameter value, and how it is applied
            // is decided inside ProcNoticeSelectByCondition. This is the only read here that uses
            // readOnlyConnString.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, _sqlQuery, pCondition);
        }

        /// <summary>
        /// 根据条件分页查询数据库
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <param name="pageSize">每页的记录数</param>
        /// <param name="pageNo">当前页码</param>
        /// <returns>DataSet 数据集</returns>
        public DataSet GetNoticeByCondition(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // The paged search gets its parameters by asking SQL Server for the procedure's
            // declared parameters through SqlHelperParameterCache, instead of building them by
            // name.
            _sqlQuery = "ProcNoticeSelectPagingByCondition";

            // 检索查询存储过程中的参数
            var paraArr = SqlHelperParameterCache.GetSpParameterSet(connString, _sqlQuery);

            // 为这些参数赋值
            paraArr[0].Value = condition;
            // These positions depend on the procedure's declaration order. The condition, page
            // size and page number are inputs at indexes 0 to 2, and the total records and total
            // pages are outputs at 3 and 4. If the procedure's parameters are reordered, these
            // assignments shift silently.
            paraArr[1].Value = pageSize;
            // The out values are read from indexes 3 and 4 only after the dataset call returns,
            // because output parameters are filled once the procedure finishes. A NULL output
            // makes Convert.ToInt32 throw.
            paraArr[2].Value = pageNo;

            // 执行查询
            var ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, _sqlQuery, paraArr);

            // 将查询到的记录条数赋值给传出的参数
            records = Convert.ToInt32(paraArr[3].Value);
            // 将查询到的总的页数赋值给传出的参数
            pages = Convert.ToInt32(paraArr[4].Value);

            // 返回存储过程的执行结果
            return ds;
        }

        /// <summary>
        /// 改变发货通知单的状态
        /// </summary>
        /// <param name="noticeId">发货通知单编号</param>
        /// <param name="noticeStatusId">发货通知单状态</param>
        public void UpdateNoticeStatus(string noticeId, int noticeStatusId)
        {
            // Sets whatever status number the caller passes, and no transition rule is checked
            // here.
            _sqlQuery = "update notice set Status = @Status where NoticeCode = @NoticeCode";
            // A null noticeId is sent as DBNull. NoticeCode = NULL matches no row under default
            // ANSI_NULLS, so the update changes nothing instead of failing.
            SqlParameter[] param =
            {
                new SqlParameter("@Status", noticeStatusId),
                new SqlParameter("@NoticeCode", (object)noticeId ?? DBNull.Value)
            };
            // Runs on connString, not CurrentConnection, unlike the insert and edit calls.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, _sqlQuery, param);
        }

        /// <summary>
        /// 删除发货通知单 - 作者不兼容Notice真正删除
        /// </summary>
        /// <param name="noticeId">发货通知单编号</param>
        /// <param name="statusId">删除后要设置的状态Id</param>
        public void DeleteNoticeByNoticeId(string noticeId, int statusId)
        {
            // This is the same statement as UpdateNoticeStatus. The notice is only moved to the
            // status id the caller passes, so the notice and its detail rows stay in the database.
            _sqlQuery = "update notice set Status = @Status where NoticeCode = @NoticeCode";
            SqlParameter[] param =
            {
                new SqlParameter("@Status", statusId),
                new SqlParameter("@NoticeCode", (object)noticeId ?? DBNull.Value)
            };
            // A null or unknown code changes no row and raises no error, because the row count is
            // discarded.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, _sqlQuery, param);
        }
        #endregion

        #region 客户服务 - 发货通知单编辑逻辑

        /// <summary>
        /// 修改发货通知单
        /// </summary>
        /// <param name="noticeId">单据编号</param>
        /// <param name="pFormId">工单号</param>
        /// <param name="pUserId">要货申请人</param>
        /// <param name="pHouseCode">仓库</param>
        /// <param name="pCountryId">国家代码</param>
        /// <param name="pProvince">省</param>
        /// <param name="pCity">城市</param>
        /// <param name="pArea">地区</param>
        /// <param name="pAddressee">收件人</param>
        /// <param name="pPhone">固话</param>
        /// <param name="pMobilePhone">手机</param>
        /// <param name="pAddress">详细地址</param>
        /// <param name="pCallBefore">是否送货上门</param>
        /// <param name="pReceiveTime">约定收货时间</param>
        /// <param name="pRemark">备注</param>
        /// <param name="pMaker">制单人</param>
        /// <param name="pReasonId">发货通知单原因</param>
        /// <param name="pReason">发货通知单原因描述</param>
        /// <param name="pStatus">发货通知单状态</param>
        /// <param name="pExpressId">快递公司Id</param>
        public void UpdateNoticeInfo(string noticeId, long pFormId, int pUserId, string pHouseCode, string pCountryId, string pProvince, string pCity, string pArea, string pAddressee, string pPhone, string pMobilePhone, string pAddress, bool pCallBefore, string pReceiveTime, string pRemark, string pMaker,
            string pReasonId, string pReason, int pStatus, int pExpressId)
        {
            // Besides the header fields AddNotice sends, this also sets @ExpressID. Here
            // @NoticeCode is an ordinary input that names the notice to change.
            _sqlQuery = "ProcNoticeUpdate";
            SqlParameter[] param =
            {
                new SqlParameter("@NoticeCode", noticeId),
                new SqlParameter("@FormCode", pFormId),
                new SqlParameter("@UserID", pUserId),
                new SqlParameter("@HouseCode", pHouseCode),
                new SqlParameter("@CountryID", pCountryId),
                new SqlParameter("@Province", pProvince),
                new SqlParameter("@City", pCity),
                new SqlParameter("@Area", pArea),
                new SqlParameter("@Addressee", pAddressee),
                new SqlParameter("@Phone", pPhone),
                new SqlParameter("@MobilePhone", pMobilePhone),
                new SqlParameter("@Address", pAddress),
                new SqlParameter("@CallBefore", pCallBefore),
                new SqlParameter("@ReceiveTime", pReceiveTime),
                new SqlParameter("@Remark", pRemark),
                new SqlParameter("@Maker", pMaker),
                new SqlParameter("@ReasonID", pReasonId),
                new SqlParameter("@Reason", pReason),
                new SqlParameter("@Status", pStatus),
                new SqlParameter("@ExpressID", pExpressId)
            };

            // Runs on CurrentConnection, like AddNotice and the detail procedures.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sqlQuery, param);
        }

        /// <summary>
        /// 根据发货通知单编号清除发货通知单
        /// </summary>
        /// <param name="noticeId">发货通知单编号</param>
        public void DeleteNoticeDetailByNoticeId(string noticeId)
        {
            // Clears the detail lines of one notice through a procedure on CurrentConnection, the
            // same connection member that later AddNoticeDetail calls use.
            _sqlQuery = "ProcNoticeDetailClear";
            var parNoticeId = new SqlParameter("@NoticeCode", noticeId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, _sqlQuery, parNoticeId);
        }
        #endregion

        #region 客户服务 - 发货通知单改变配送方式

        /// <summary>
        /// 改变发货通知单的快递公司
        /// </summary>
        /// <param name="noticeId">发货通知单编号</param>
        /// <param name="companyId">快递公司编号</param>
        public void ChangeNoticeExpressCompany(string noticeId, int companyId)
        {
            // Changing the courier also sets Status to 36 in the same statement, so both changes
            // land together. The status number is fixed here rather than passed in.
            _sqlQuery = "update notice set ExpressCompanyID = @ExpressCompanyID,Status = 36 where NoticeCode = @NoticeCode";
            SqlParameter[] param =
            {
                new SqlParameter("@ExpressCompanyID", companyId),
                new SqlParameter("@NoticeCode", (object)noticeId ?? DBNull.Value)
            };
            // Runs on connString. A null noticeId becomes DBNull and updates no row.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, _sqlQuery, param);
        }
        #endregion
    }
}
