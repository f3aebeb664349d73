/*
 * Stores and queries pre-refund records in the PreRefund table, and writes a matching refund log
 * entry whenever a record is created. Creation goes through ProcPreRefundInsert with an array
 * built by GetRefundParms, whose output @RefundId at position 16 carries the new ID back. Add
 * wraps the insert and the log write in a unit of work, while AddWithoutUnitWork leaves
 * transaction handling to its caller. The queries use inline SQL joined to StatusCodeInfo for
 * descriptions. The status -1, set by UpdatePreRefundStatusCancel, marks records that IsNeedInput
 * and GetByApplicationId skip. View and GetByApplicationId return an open SqlDataReader that the
 * caller must close.
 */
using System;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using Selnotec.ERP.Model.Financy;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using Selnotec.ERP.DAL.Finance;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
	/// <summary>
	/// 预退款单
	/// </summary>
	public class PreRefund : DalBase
	{
        /// <summary>
        /// Log writer shared by both insert methods; each new pre-refund with a positive ID gets
        /// one log entry through it.
        /// </summary>
        private readonly PreRefundLog mRefundLogData = new PreRefundLog();

        #region 新增
        /// <summary>
        /// 新增
        /// </summary>
        /// <returns>成功标识 0-失败 否则-新增的预退款单ID</returns>
        public int Add(long pFormCode, string pNoticeCode, int pRefundType, DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode, string pInputMan, string pInputManName, decimal pGatherSum, string pRemark, string pPhone, string pMobile, decimal pPoundage, int pUserID, string pUserName, int pType, string mBankName,
            string mOpenAccountBank, string mAccountNumber, string mReturnsCode, Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {
            int result = 0;
            // The unit of work spans the insert and the log write; Complete is reached only if
            // both steps return without an exception.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                d = "ProcPreRefundInsert";
                SqlParameter returnParam = new SqlParameter("@RefundId", DbType.Int32);
                returnParam.Direction = ParameterDirection.Output;
                SqlParameter[] mParam = this.GetRefundParms(returnParam, pFormCode, pNoticeCode, pRefundType, pRefundTime, pRefunder, pRefundAddr, pPostalCode, pInputMan, pInputManName, pGatherSum, pRemark,
                    pPhone, pMobile, pPoundage, pUserID, pUserName, pType, mBankName, mOpenAccountBank, mAccountNumber, mReturnsCode);
                SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.StoredProcedure, d, mParam);
                // mParam[16] is the @RefundId output, because GetRefundParms places returnParam at
                // that position; the value is copied into modelRefundLog so the log entry refers
                // to the new record.
                modelRefundLog.RefundID = Convert.ToInt32(mParam[16].Value);
                // Example: if the procedure outputs 57, the log is written and 57 is returned; if
                // it outputs 0 or a negative value, no log is written and result stays 0.
                if (modelRefundLog.RefundID > 0)//新增退款记录成功，记录退款日志
                {
                    this.mRefundLogData.Add(modelRefundLog, null);
                    result = modelRefundLog.RefundID;
                }
                // Called on both paths, including when the ID was not positive and nothing was
                // logged.
                work.Complete();
            }
            return result;
        }

        /// <summary>
        /// 新增 不在事务中执行
        /// </summary>
        /// <remarks>用于执行事务中包含卡券充值的方法</remarks>
        /// <returns>成功标识</returns>
        public int AddWithoutUnitWork(long pFormCode, string pNoticeCode, int pRefundType, DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode, string pInputMan, string pInputManName, decimal pGatherSum, string pRemark, string pPhone, string pMobile, decimal pPoundage, int pUserID, string pUserName, int pType, string mBankName, string mOpenAccountBank, string mAccountNumber, string mReturnsCode, Selnotec.ERP.Model.Financy.RefundLog modelRefundLog)
        {
            // Same insert-then-log sequence as Add, but with no unit of work of its own, so the
            // caller's surrounding scope decides whether the insert and the log entry commit
            // together.
            int i = 0;
            d = "ProcPreRefundInsert";

            SqlParameter returnParam = new SqlParameter("@RefundId", DbType.Int32);
            returnParam.Direction = ParameterDirection.Output;

            SqlParameter[] mParam = this.GetRefundParms(returnParam, pFormCode, pNoticeCode, pRefundType, pRefundTime, pRefunder, pRefundAddr, pPostalCode, pInputMan, pInputManName, pGatherSum, pRemark,
                pPhone, pMobile, pPoundage, pUserID, pUserName, pType, mBankName, mOpenAccountBank, mAccountNumber, mReturnsCode);

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, d, mParam);
            modelRefundLog.RefundID = Convert.ToInt32(mParam[16].Value);
            if (modelRefundLog.RefundID > 0)//新增退款记录成功，记录退款日志
            {
                // Uses the log writer's variant without a unit of work, to match this method.
                this.mRefundLogData.AddWithoutUnitWork(modelRefundLog);
                i = modelRefundLog.RefundID;
            }

            return i;
        }

        /// <summary>
        /// 获取新增退款申请SqlParameter[]
        /// </summary>
        /// <param name="returnParam"></param>
        /// <param name="pFormCode"></param>
        /// <param name="pNoticeCode"></param>
        /// <param name="pRefundType"></param>
        /// <param name="pRefundTime"></param>
        /// <param name="pRefunder"></param>
        /// <param name="pRefundAddr"></param>
        /// <param name="pPostalCode"></param>
        /// <param name="pInputMan"></param>
        /// <param name="pInputManName"></param>
        /// <param name="pGatherSum"></param>
        /// <param name="pRemark"></param>
        /// <param name="pPhone"></param>
        /// <param name="pMobile"></param>
        /// <param name="pPoundage"></param>
        /// <param name="pUserID"></param>
        /// <param name="pUserName"></param>
        /// <param name="pType"></param>
        /// <returns></returns>
        private SqlParameter[] GetRefundParms(SqlParameter returnParam, long pFormCode, string pNoticeCode, int pRefundType, DateTime pRefundTime, string pRefunder, string pRefundAddr, string pPostalCode, string pInputMan, string pInputManName, decimal pGatherSum, string pRemark, string pPhone, string pMobile, decimal pPoundage, int pUserID, string pUserName, int pType, string mBankName, string mOpenAccountBank, string mAccountNumber, string mReturnsCode)
        {
            // Order matters for reading the result: returnParam must stay at index 16 because both
            // insert methods read mParam[16], and adding or removing an entry before it shifts
            // that index. The procedure itself matches parameters by name.
            return new SqlParameter[]{
                new SqlParameter("@FormCode", pFormCode),
                new SqlParameter("@NoticeCode", pNoticeCode),
                new SqlParameter("@RefundType", pRefundType),
                new SqlParameter("@RefundTime", pRefundTime),
                new SqlParameter("@Refunder", pRefunder),
                new SqlParameter("@RefundAddr", pRefundAddr),
                new SqlParameter("@PostalCode", pPostalCode),
                new SqlParameter("@InputMan", pInputMan),
                new SqlParameter("@InputManName", pInputManName),
                new SqlParameter("@GatherSum", pGatherSum),
                new SqlParameter("@Remark", pRemark),
                new SqlParameter("@phone", pPhone),
                new SqlParameter("@mobile", pMobile),
                new SqlParameter("@poundage", pPoundage),
                new SqlParameter("@userID", pUserID),
                new SqlParameter("@userName", pUserName),
                returnParam,
                new SqlParameter("@Type", pType),
                new SqlParameter("@BankName", mBankName),
                new SqlParameter("@OpenAccountBank", mOpenAccountBank),
                new SqlParameter("@AccountNumber", mAccountNumber),
                new SqlParameter("@ReturnsCode", mReturnsCode)
            };

        }

        #endregion

        #region 判断是否需要录入修改退回单
        public bool IsNeedInput(string returnsCode)
        {
            // Counts type-1 records for the returns code whose status is not the cancelled value
            // -1.
            d = @"SELECT count(*) FROM dbo.PreRefund WHERE [Type]=1 AND ReturnsCode=@ReturnsCode and Status<>-1 ";
            // A null returns code is sent as an empty string rather than DBNull, so it matches
            // only rows whose ReturnsCode is empty.
            SqlParameter param1 = new SqlParameter("@ReturnsCode", (object)returnsCode ?? string.Empty);
            // count(*) yields an int, so the cast gives a value; a count of 0 returns false and
            // any positive count returns true.
            int? result = SqlHelper.ExecuteScalar(connString, CommandType.Text, d, param1) as int?;
            return result.HasValue && result > 0;
        }
        #endregion
	
        #region 根据条件获取预退款单表
        /// <summary>
        /// 根据条件获取预退款单表
        /// </summary>
        /// <param name="condition">查询条件</param>
        /// <returns></returns>
        public DataTable GetPreRefundsByCondition(string condition)
        {

            // The {0} placeholder receives the caller's condition verbatim, so the caller supplies
            // the whole trailing clause including the WHERE keyword, and an empty string returns
            // every row. Refund type and status are translated through two separate StatusCodeInfo
            // joins, each filtered by its own code type.
            d = @"SELECT RefundID,FormCode,NoticeCode,ReturnsCode,RefundType,RefundTime,Refunder,RefundAddr,PostalCode,CreateTime,FinishTime,InputMan,InputManName,GatherSum,Status,Type
						,T2.Codedesc RefundTypeDesc,T3.Codedesc StatusDesc
						FROM PreRefund  T1
						left join StatusCodeInfo  T2 on T1.RefundType=T2.CodeNo and T2.codetype='退款方式'
						left join StatusCodeInfo  T3 on T1.Status=T3.CodeNo and T3.codetype='退款状态' 
						{0} ";
            d = string.Format(d, condition);
            // Only the first table of the result is returned.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d).Tables[ 0 ];

        }
        #endregion

        #region 预退款分页带条件查询预退款
        /// <summary>
        /// 预退款分页带条件查询预退款
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataTable PagingByCondition( string condition, int pageSize, int pageNo, out int records, out int pages )
        {

            d = "ProcPreRefundPagingByCondition";

            SqlParameter[] mParm = SqlHelperParameterCache.GetSpParameterSet( connString, d );
            // condition, pageSize and pageNo fill the first three positions of the discovered
            // parameter set.
            mParm[0].Value = condition;
            mParm[1].Value = pageSize;
            mParm[2].Value = pageNo;

            DataSet mDataSet = SqlHelper.ExecuteDataset( connString, CommandType.StoredProcedure, d, mParm );
            // Indices 3 and 4 are output parameters holding the total record count and the page
            // count; they are read after ExecuteDataset has consumed the results.
            records = Convert.ToInt32( mParm[3].Value );
            pages = Convert.ToInt32( mParm[4].Value );

            return mDataSet.Tables[ 0 ];
        }
        #endregion
	
        #region 取消预退款记录
        /// <summary>
		/// 取消预退款记录
		/// </summary>
		/// <param name="refundId"></param>
		public void UpdatePreRefundStatusCancel(string refundId)
		{
            // -1 is the cancelled status that IsNeedInput and GetByApplicationId filter out.
            UpdatePreRefundStatus(refundId, "-1");
		}
		#endregion
	
        /// <summary>
        /// 更新预退款状态
        /// </summary>
        /// <param name="refundId"></param>
        /// <param name="status"></param>
        public void UpdatePreRefundStatus(string refundId, string status)
        {
            // Writes whatever status string is given, without checking the record's current status
            // first.
            d = @"update PreRefund set status=@status where RefundID=@refundId";

            SqlParameter param1 = new SqlParameter( "@refundId", refundId );
            // A null status is written as DBNull, which clears the column.
            SqlParameter param2 = new SqlParameter( "@status", (object)status ?? DBNull.Value );

            SqlHelper.ExecuteNonQuery( connString, CommandType.Text, d, param1, param2 );
        }

		#region 查看预退款记录
		/// <summary>
		/// 查看预退款记录
		/// </summary>
		/// <param name="preRefundID"></param>
		/// <returns></returns>
		public SqlDataReader View(string preRefundID)
		{
            // StatusCodeInfo is joined only for the refund-type description; the status code comes
            // back unchanged within T1.*.
            d = @"SELECT T1.* ,StatusCodeInfo.Codedesc
							FROM PreRefund  T1
							left join StatusCodeInfo on T1.RefundType=StatusCodeInfo.CodeNo and codetype='退款方式'
							WHERE RefundID=@RefundID";
		 
			SqlParameter param1 = new SqlParameter("@refundId",preRefundID);
			
			// The returned reader keeps its connection open, so the caller must close or dispose
			// it.
			return SqlHelper.ExecuteReader(connString, CommandType.Text, d,param1 );
		}
		#endregion

        /// <summary>
        /// 根据预退款单通知号获取预退款单
        /// </summary>
        /// <param name="applicationId">预退款单通知号</param>
        /// <returns>预退款单</returns>
        public SqlDataReader GetByApplicationId(string applicationId)
        {
            // Unlike View, this selects by notice code and skips cancelled records, so several
            // non-cancelled records for one notice come back as several rows.
            d = @"SELECT T1.* ,StatusCodeInfo.Codedesc
							FROM PreRefund  T1
							left join StatusCodeInfo on T1.RefundType=StatusCodeInfo.CodeNo and codetype='退款方式'
							WHERE NoticeCode = @NoticeCode AND status <> -1";

            // A null ID is sent as an empty string.
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@NoticeCode", (object)applicationId ?? string.Empty) };

            return SqlHelper.ExecuteReader(connString, CommandType.Text, d, parameters);
        }
	}
}
