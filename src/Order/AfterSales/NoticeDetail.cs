/*
 * Reads and writes the line items of an after-sales notice through stored procedures, with one
 * procedure call per method. Each method sets the procedure name, fetches that procedure's
 * parameter set from SqlHelperParameterCache and fills it by position, so the indices must follow
 * the procedure's declared parameter order. Add runs on CurrentConnection, while the other methods
 * here pass connString to SqlHelper. Add reports its outcome through an output parameter. Delete,
 * StoreAuditing and Clear return nothing, and the list, returns and print methods each return a
 * DataSet.
 */
using System;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
	/// <summary>
	/// 通知单详情数据层
	/// </summary>
	public class NoticeDetail:DalBase
	{

		#region 添加通知单明细
		/// <summary>
		/// 添加通知单明细
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <param name="pProductCode">商品编码</param>
		/// <param name="pSuitCode">套装编码</param>
		/// <param name="pSuitRowNo">套装行号</param>
		/// <param name="pProductName">商品名</param>
		/// <param name="pUnit">单位</param>
		/// <param name="pAmount">申请数量</param>
		/// <param name="pSellPrice">售价</param>
		/// <param name="pSize">商品尺寸</param>
		/// <param name="pDirection">退换货方向</param>
		/// <param name="pRemark">商品备注</param>
		/// <param name="pReasonID">退换货原因</param>
		/// <returns>true-成功 false-通知单不存在或订单状态不正确（已作废,非已发货）</returns>
		public bool Add(string pNoticeCode,string pProductCode, string pSuitCode, int pSuitRowNo,
			string pProductName, string pUnit, int pAmount, decimal pSellPrice, string pSize,
			int pDirection, string pRemark,string pReasonID)
		{
			// The name set here is used twice: as the lookup key for parameter discovery and as
			// the procedure that is executed below.
			d="ProcNoticeDetailInsert2";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet( this.connString ,d);
			// Values are assigned by position, indices 0 to 11 in the procedure's parameter order,
			// so adding or reordering a parameter in the procedure shifts every index after it.
			mParams[0].Value=pNoticeCode;
			mParams[1].Value=pProductCode;
			mParams[2].Value=pSuitCode;
			mParams[3].Value=pSuitRowNo;
			mParams[4].Value=pProductName;
			mParams[5].Value=pUnit;
			mParams[6].Value=pAmount;
			mParams[7].Value=pSellPrice;			
			mParams[8].Value=pSize;
			mParams[9].Value=pDirection;		
			mParams[10].Value=pRemark;
			mParams[11].Value=pReasonID;
			// Runs on CurrentConnection rather than connString, unlike the other methods in this
			// class, so the insert uses the connection the instance currently holds.
			SqlHelper.ExecuteNonQuery( this.CurrentConnection, CommandType.StoredProcedure ,d ,mParams);

			// Index 12 is the thirteenth procedure parameter, read back after execution;
			// Convert.ToBoolean turns any nonzero number into true and 0 into false.
			return Convert.ToBoolean(mParams[12].Value);
		}
		#endregion
				
		#region 删除通知单列表
		/// <summary>
		/// 删除通知单列表
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <param name="pProductCode">商品编码</param>
		/// <param name="pSuitCode">套装编码</param>
		/// <param name="pSuitRowNo">套装行号</param>
		public void Delete(string pNoticeCode,string pProductCode,string pSuitCode,int pSuitRowNo)
		{
			d="ProcNoticeDetailDelete";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet( this.connString ,d);
			// The line to remove is identified by notice code, product code, suit code and suit
			// row number together, the same four keys that Add writes.
			mParams[0].Value=pNoticeCode;
			mParams[1].Value=pProductCode;
			mParams[2].Value=pSuitCode;
			mParams[3].Value=pSuitRowNo;
			SqlHelper.ExecuteNonQuery( this.connString, CommandType.StoredProcedure ,d ,mParams);
		}
		#endregion

		#region 通知单明细表
		/// <summary>
		/// 通知单明细表
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <returns>DataSet</returns>
		public DataSet ListByNoticeCode(string pNoticeCode)
		{
			d="ProcNoticeDetailSelectByNoticeCode";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(this.connString,d);
			mParams[0].Value=pNoticeCode;
			return SqlHelper.ExecuteDataset( this.connString, CommandType.StoredProcedure,d,mParams);
			
		}
		#endregion

		#region 更新通知单详细实际库存审核数
		/// <summary>
		/// 更新通知单详细实际库存审核数
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <param name="pProductCode">商品编码</param>
		/// <param name="pQuality">良品库数量</param>
		/// <param name="pBroken">残品库数量</param>		
		public void StoreAuditing(string pNoticeCode,string pProductCode,int pQuality,int pBroken)
		{
			d="ProcNoticeDetailStoreCheck";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			// The good-stock and damaged-stock counts for one product of the notice go to the
			// procedure as separate values at indices 2 and 3.
			mParams[0].Value=pNoticeCode;
			mParams[1].Value=pProductCode;
			mParams[2].Value=pQuality;
			mParams[3].Value=pBroken;		
			SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, mParams);
		}
		#endregion

		#region 清空通知单明细
		/// <summary>
		/// 清空通知单明细
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		public void Clear(string pNoticeCode)
		{
			// Removes lines by notice code alone, whereas Delete targets a single line.
			d="ProcNoticeDetailClear";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(this.connString,d);
			mParams[0].Value=pNoticeCode;
			SqlHelper.ExecuteNonQuery( this.connString, CommandType.StoredProcedure,d ,mParams);
			
		}
		#endregion

		#region 查出出入库申请的退换货原因
		/// <summary>
		/// 查出出入库申请的退换货原因
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <returns></returns>
		public DataSet GetReturns(string pNoticeCode)
		{
			// The bracketed name is used as written for both the parameter-cache lookup and the
			// execution.
			d="[ProcNoticeDetailSelectReturns]";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			mParams[0].Value=pNoticeCode;
			return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, mParams);
		}
		#endregion

		#region 打印用
		/// <summary>
		/// 打印用
		/// </summary>
		/// <param name="formCode">订单单号</param>
		/// <returns></returns>
		public DataSet PrintTableByFormCode(long formCode)
		{
			d="ProcNoticeDetailPrintByFormCode";
			SqlParameter[] mParam=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			// Keyed by the order's form code, a long, rather than by the notice code that the
			// other queries in this class use.
			mParam[0].Value=formCode;
			return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, mParam);
		}
		#endregion
	}
}
