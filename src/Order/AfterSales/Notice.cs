/*
 * Data access for after-sales notices: the Notice class creates, updates and queries notice rows
 * through stored procedures, parameterized text commands and WHERE clauses built as strings for
 * paging helpers. Write methods fill stored-procedure parameter arrays by position, and some read
 * output slots back after execution. List methods build a condition and pass it either to
 * PagingByCondition, which reports counts through out values, or to SqlServer.PagingByCondition
 * with a PagingInfo. The methods share status columns: UpdateExpressCompany sets IsDistribute,
 * which the print and distribute lists filter on, and UpdateDeliverMan and CancelDeliverMan switch
 * DistributeStatus between the values the allocate lists select.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Common;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
	/// <summary>
	/// 通知单数据层
	/// </summary>
	public class Notice:DalBase
	{
		#region 添加通知单
		///<summary>
		///添加通知单
		///</summary>
		///<param name="pNoticeType">通知单类型</param>
		///<param name="pFormCode">订单号(选择订单-必填,其它类型-默认0)</param>
		///<param name="pUserID">用户ID(默认-用户ID或0)</param>
		///<param name="pHouseCode">原仓库</param>
		///<param name="pMoneyType">原订单结算方式(不用)</param>
		///<param name="pCountryID">换货时的国家</param>
		///<param name="pProvince">换货时的省份</param>
		///<param name="pCity">换货时的城市</param>
		///<param name="pArea">换货时的地区</param>
		///<param name="pAddressee">换货时的收件人</param>
		///<param name="pPhone">换货时的收件人电话</param>
		///<param name="pMobilePhone">换货时的手机</param>
		///<param name="pAddress">换货时的地址</param>
		///<param name="pPostalcode">换货时的邮编</param>
		///<param name="pTransferID">换货时的运送方式ID</param>
		///<param name="pPaymentTypeID">换货时的支付方式ID</param>
		///<param name="pCallBefore">送货是否要提前联系</param>
		///<param name="pReceiveTime">送货时间</param>
		///<param name="pRemark">备注</param>
		///<param name="pTotalSum">总金额</param>
		///<param name="pAdditionalPrice">退换补差价格</param>
		///<param name="pMaker">操作者(申请人)</param>
		///<param name="pReasonID">退换原因(不用)</param>
		///<param name="pReason">退换理由</param>
        ///<param name="pStatus">通知单状态(默认11-待出库)</param>
		///<param name="pRefundType">退款方式</param>
        ///<param name="pGetType">操作类型（0-普通订单申请 1-外部订单申请）</param>
		///<returns>通知单号</returns>
        public string Add(byte pNoticeType, long pFormCode, int pUserID, string pHouseCode, string pMoneyType, string pCountryID, string pProvince, string pCity, string pArea,
			string pAddressee, string pPhone, string pMobilePhone, string pAddress, string pPostalcode, string pTransferID, string pPaymentTypeID,
			bool pCallBefore, string pReceiveTime, string pRemark, decimal pTotalSum, decimal pAdditionalPrice, string pMaker, string pReasonID, string pReason,
            int pStatus, int pRefundType, int pGetType)
		{
			// ProcNoticeInsertEx receives its values by position, so indexes 0 to 27 must follow
			// the procedure's declared parameter order; adding or reordering a procedure parameter
			// shifts every index below.
			d="ProcNoticeInsertEx";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet( this.connString ,d);
            // Slot 0 is read back after execution as the returned notice code, so it starts as an
            // empty string; if the procedure leaves it unchanged, the method returns that empty
            // string.
            mParams[0].Value = "";
			mParams[1].Value=pNoticeType;
			mParams[2].Value=pFormCode;
			mParams[3].Value=pUserID;
			mParams[4].Value=pHouseCode;
			mParams[5].Value=pMoneyType;
			mParams[6].Value=pCountryID;
			mParams[7].Value=pProvince;
			mParams[8].Value=pCity;
			mParams[9].Value=pArea;
			mParams[10].Value=pAddressee;
			mParams[11].Value=pPhone;
			mParams[12].Value=pMobilePhone;
			mParams[13].Value=pAddress;
			mParams[14].Value=pPostalcode;
			mParams[15].Value=pTransferID;
			mParams[16].Value=pPaymentTypeID;
			mParams[17].Value=pCallBefore;
			mParams[18].Value=pReceiveTime;
			mParams[19].Value=pRemark;
			mParams[20].Value=pTotalSum;
			mParams[21].Value=pAdditionalPrice;
			mParams[22].Value=pMaker;
			mParams[23].Value=pReasonID;
			mParams[24].Value=pReason;
			mParams[25].Value=pStatus;
			mParams[26].Value=pRefundType;
            mParams[27].Value = pGetType;
			// This insert runs on CurrentConnection, while the parameter discovery above and the
			// other write methods use connString.
			SqlHelper.ExecuteNonQuery( this.CurrentConnection, CommandType.StoredProcedure ,d ,mParams);

			// A DBNull in the output slot would turn into an empty string here, because
			// DBNull.ToString returns empty text.
			return mParams[0].Value.ToString();
		}
		#endregion
		
		#region 更新通知单状态
		/// <summary>
		/// 更新通知单状态
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <param name="pStatus">通知单状态</param>
		public void UpdateStatus(string pNoticeCode,int pStatus)
		{
			d="ProcNoticeUpdateStatus";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet( this.connString ,d);
			// The status is passed through unchecked; the list queries in this class select only
			// the values 11, 12, 21 and 22.
			mParams[0].Value=pNoticeCode;
			mParams[1].Value=pStatus;
			SqlHelper.ExecuteNonQuery( this.connString, CommandType.StoredProcedure ,d ,mParams);
		}
		#endregion			
				
		#region 修改包裹状态为已打印
		/// <summary>
		/// 修改包裹状态为已打印
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <param name="pExpressCompanyID">配送公司编码</param>
		/// <param name="pExpressStation">配送网点ID</param>
		/// <param name="pStatus">通知单状态</param>
		public void Print(string pNoticeCode,int pExpressCompanyID,int pExpressStation,int pStatus)
		{
			d="ProcNoticePrint";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet( this.connString ,d);
			// Company, station and status travel in one procedure call, filled by position in the
			// order of the method's parameters.
			mParams[0].Value=pNoticeCode;
			mParams[1].Value=pExpressCompanyID;
			mParams[2].Value=pExpressStation;
			mParams[3].Value=pStatus;
			SqlHelper.ExecuteNonQuery( this.connString, CommandType.StoredProcedure ,d ,mParams);
		}
		#endregion
				
		#region 查看通知单详情
		/// <summary>
		/// 查看通知单详情
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <returns></returns>
		public SqlDataReader View(string pNoticeCode)
		{
			d="ProcNoticeView";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(this.connString,d);
			mParams[0].Value=pNoticeCode;
			// The reader is returned open; the caller owns it and must dispose it to release its
			// resources.
			return SqlHelper.ExecuteReader( this.connString, CommandType.StoredProcedure,d,mParams);
		}
		#endregion

		#region 分页带查询条件查询通知单表
		/// <summary>
		/// 分页带查询条件查询通知单表
		/// </summary>
		/// <returns></returns>
		public DataSet PagingByCondition(string condition,int pageSize,int pageNo,out int records,out int pages)
		{
			d="ProcNoticePagingByCondition";
			SqlParameter[] mParm=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			mParm[0].Value=condition;
			mParm[1].Value=pageSize;
			mParm[2].Value=pageNo;
			// Parameters are discovered against connString but the query runs on
			// readOnlyConnString, so both must reach the same procedure definition.
			DataSet mDataSet=SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, d, mParm); 
			// Slots 3 and 4 are output values, read only after the dataset has been filled; if the
			// procedure leaves either as DBNull, Convert.ToInt32 throws.
			records=Convert.ToInt32(mParm[3].Value);
			pages=Convert.ToInt32(mParm[4].Value);
			return mDataSet;
		}
		#endregion

		#region 打印通知单不需要配送员
		/// <summary>
		/// 打印通知单不需要配送员
		/// </summary>
		/// <param name="houseNo"></param>
		/// <param name="noticeCode"></param>
		/// <param name="formCode"></param>
		/// <param name="stationID"></param>
		/// <param name="beginTime"></param>
		/// <param name="endTime"></param>
		/// <param name="validTime"></param>
		/// <param name="pageInfo"></param>
		/// <returns></returns>
		public DataSet PagingForPrint(string houseNo,string noticeCode,long formCode,int stationID,DateTime beginTime,DateTime endTime,bool validTime,
			PagingInfo pageInfo)
		{
			// Filters apply by priority: a notice code alone decides, otherwise a positive
			// formCode, and only when both are absent do the station, time and GetType=1 filters
			// apply. The base clause keeps statuses 11 or 21 in the given warehouse with
			// IsDistribute=1, the flag UpdateExpressCompany sets; houseNo goes through EscapeSql,
			// so A'1 becomes A''1 inside the quoted literal.
			string where=" where (Status=11 or Status=21) and HouseCode='"+EscapeSql(houseNo)+"' and IsDistribute=1 ";
			//预退货单
			if(!string.IsNullOrEmpty(noticeCode))
			{
				where+=" and NoticeCode='"+EscapeSql(noticeCode)+"'";
			}
			//订单
			else if(formCode>0)
			{
				where+=" and Formcode="+formCode;
			}
			else
			{
				//配送公司、配送网点
				if(stationID>0)
				{
					where+=string.Format(" and (ExpressCompanyID={0} or (ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID={0})))",stationID);
				}
				//---审核时间
				if(validTime)
				{
					where+=string.Format(" and datediff(d,'{0}',CreateTime)>=0 and datediff(d,'{1}',CreateTime)<=0",beginTime.ToString("s"),endTime.ToString("s"));
				}
                //---GetType　操作类型（0-普通订单退货申请 1-外部订单退货申请）
                where += " and GetType=1";
			}
			int records,pages;
			// For example, with no notice code, formCode 0, stationID 5 and validTime false, the
			// condition ends with the ExpressCompanyID=5 test, the ParentID=5 subquery and
			// GetType=1. The out counts are then copied into pageInfo, so the caller reads them
			// from the object it passed in.
			DataSet ds=this.PagingByCondition(where,pageInfo.PageSize,pageInfo.PageNo,out records,out pages);
			pageInfo.Records=records;
			pageInfo.Pages=pages;
			return ds;
		}
		#endregion

		#region 来自于某一订单的打印过的通知单
		/// <summary>
		/// 来自于某一订单的打印过的通知单
		/// </summary>
		/// <param name="formCode">订单号</param>
		/// <returns></returns>
		public DataSet ListPrintedByFormCode(long formCode)
		{
			d="ProcNoticeSelectPrintedByFormCode";
			SqlParameter[] mParam=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			mParam[0].Value=formCode;
			// The whole result comes back in one dataset with no paging.
			return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, mParam);
		}
		#endregion

		#region 修改通知单信息
		/// <summary>
		/// 修改通知单信息
		/// </summary>
		/// <param name="pNoticeCode">通知单号</param>
		/// <param name="pNoticeType">通知类型</param>
		/// <param name="pPhone">联系电话</param>
		/// <param name="pMobilePhone">移动电话</param>
		/// <param name="pGetType">更换方式</param>
		/// <param name="pRefundType">付款方式</param>
		/// <param name="pReceiveTime">通知时间</param>
		/// <param name="pCallBefore">提前联系</param>
		/// <param name="pRemark">备注</param>
		/// <param name="pAddiPrice">补差价格</param>
		/// <param name="pTransferID">运输方式</param>
		public void Modify(string pNoticeCode,int pNoticeType,string pPhone,string pMobilePhone,int pGetType,
						   int pRefundType,string pReceiveTime,bool pCallBefore,string pRemark,decimal pAddiPrice,string pTransferID)
		{
			// ProcNoticeModify2 gets eleven values by position, indexes 0 to 10 following the
			// method's parameter order; pNoticeCode in slot 0 selects the row.
			d="ProcNoticeModify2";
			SqlParameter[] mParam=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			mParam[0].Value=pNoticeCode;
			mParam[1].Value=pNoticeType;
			mParam[2].Value=pPhone;
			mParam[3].Value=pMobilePhone;
			mParam[4].Value=pGetType;
			mParam[5].Value=pRefundType;
			mParam[6].Value=pReceiveTime;
			mParam[7].Value=pCallBefore;
			mParam[8].Value=pRemark;
			mParam[9].Value=pAddiPrice;
			mParam[10].Value=pTransferID;
			SqlHelper.ExecuteNonQuery(connString,CommandType.StoredProcedure ,d ,mParam);
		}
		#endregion
	
		#region 根据订单号查找通知单
		/// <summary>
		/// 根据订单号查找通知单
		/// </summary>
		/// <param name="formCode">订单号</param>
		/// <param name="noticeType">通知单类型</param>
		/// <returns></returns>
		public SqlDataReader GetByFormCode(long formCode,int noticeType)
		{
			d="ProcNoticeSelectLatestByOrder";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(connString,d);
			mParams[0].Value=formCode;
			mParams[1].Value=noticeType;
			// Like View, this returns an open reader that the caller must dispose.
			return SqlHelper.ExecuteReader(connString,CommandType.StoredProcedure,d,mParams);
		}
		#endregion

		#region 修改换货记录
		/// <summary>
		/// 修改换货记录
		/// </summary>
		/// <param name="noticeCode">通知单号</param>
		/// <param name="oper">操作人</param>
		/// <param name="ip">客户端IP</param>
		/// <returns>0-失败 1-成功</returns>
		public int ModifyChangeToReturn(string noticeCode,string oper,string ip)
		{
			d="ProcNoticeUpdateChangeToReturn";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			mParams[0].Value=noticeCode;
			mParams[1].Value=oper;
			mParams[2].Value=ip;
			SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure,d,mParams);
			// Slot 3 is an output value read after execution, where 0 means failure and 1 success;
			// a DBNull there makes Convert.ToInt32 throw.
			return Convert.ToInt32(mParams[3].Value);
		}
		#endregion

		#region 修改配送公司
		/// <summary>
		/// 修改配送公司,设为待分配
		/// </summary>
		/// <param name="strNoticeCode"></param>
		/// <param name="expressCompanyID"></param>
		public void UpdateExpressCompany(string strNoticeCode,int expressCompanyID)
		{
			// strNoticeCode is a comma-separated list of codes, quoted or not; each code gets its
			// own numbered parameter, so the IN list holds only parameter names and never the
			// codes themselves.
			List<SqlParameter> mParams=new List<SqlParameter>();
			List<string> mNames=new List<string>();
			mParams.Add(new SqlParameter("@ExpressCompanyID",expressCompanyID));
			foreach(string item in (strNoticeCode??string.Empty).Split(','))
			{
				// Trimming spaces first and then single quotes makes 'N1', 'N2' and N1,N2 yield
				// the same codes.
				string code=item.Trim().Trim('\'');
				if(code.Length==0)
				{
					// Empty pieces from doubled or trailing commas are skipped without leaving
					// gaps, because each name is taken from mNames.Count.
					continue;
				}
				string name="@NoticeCode"+mNames.Count;
				mNames.Add(name);
				mParams.Add(new SqlParameter(name,code));
			}
			if(mNames.Count==0)
			{
				// With no usable code the update is skipped, which also avoids sending an empty IN
				// list that SQL Server rejects as a syntax error.
				return;
			}
			// Setting IsDistribute to 1 marks the notice as assigned, which PagingForPrint
			// requires and which PagingForDistribute selects when isDistributed is true.
			d="Update Notice set expressCompanyID=@ExpressCompanyID,IsDistribute=1,UpdateTime=getdate() where NoticeCode in ({0})";
			// For example, "'A1', A2,,'A3'" yields in (@NoticeCode0,@NoticeCode1,@NoticeCode2),
			// with @ExpressCompanyID as the first entry in mParams.
			d=string.Format(d,string.Join(",",mNames.ToArray()));
			SqlHelper.ExecuteNonQuery(connString,CommandType.Text,d,mParams.ToArray());
		}
		#endregion

		#region 修改配送员
		/// <summary>
		/// 修改配送员
		/// </summary>
		/// <param name="noticeCode"></param>
		/// <param name="deliverMan"></param>
		public void UpdateDeliverMan(string noticeCode,string deliverMan)
		{
			// DistributeStatus 1 moves the notice out of the PagingForAllocate list (0 or 2) and
			// into PagingAllocated.
			d="update notice set DeliverMan=@DeliverMan,DistributeStatus=1,UpdateTime=getdate() where noticeCode=@NoticeCode";
			// The cast to object lets ?? supply an empty string, because a parameter whose Value
			// is null is not sent at all and the command would then fail for a missing parameter.
			SqlParameter param1=new SqlParameter("@DeliverMan",(object)deliverMan??string.Empty);
			SqlParameter param2=new SqlParameter("@NoticeCode",(object)noticeCode??string.Empty);
			SqlHelper.ExecuteNonQuery(connString,CommandType.Text,d,param1,param2);
		}
		#endregion

		#region 取消配送员
		/// <summary>
		/// 取消配送员
		/// </summary>
		/// <param name="noticeCode"></param>
		public void CancelDeliverMan(string noticeCode)
		{
			// Reverses UpdateDeliverMan: DistributeStatus goes back to 0 and DeliverMan is
			// cleared, so the notice appears again in PagingForAllocate if its status is 12 or 22;
			// the refreshed UpdateTime also moves it within that list's date window.
			d="update notice set DistributeStatus=0,UpdateTime=getdate(),DeliverMan='' where noticeCode=@NoticeCode";
			SqlParameter param1=new SqlParameter("@NoticeCode",(object)noticeCode??string.Empty);
			SqlHelper.ExecuteNonQuery(connString,CommandType.Text,d,param1);
		}
		#endregion

		#region 分页查询通知单
		/// <summary>
		/// 分页查询通知单
		/// </summary>
		/// <param name="orderNo"></param>
		/// <param name="houseCode"></param>
		/// <param name="beginTime"></param>
		/// <param name="endTime"></param>
		/// <param name="timeEnable"></param>
		/// <param name="curStation"></param>
		/// <param name="isDistributed"></param>
		/// <param name="pageInfo"></param>
		/// <returns></returns>
		public DataTable PagingForDistribute(long orderNo,string houseCode, DateTime beginTime, DateTime endTime,
			bool timeEnable, int curStation, bool isDistributed, PagingInfo pageInfo)
		{
			// These column, view, ordering and condition strings go unchanged to
			// SqlServer.PagingByCondition, which fills pageInfo.
			string strCols="NoticeCode,FormCode,Province,City,Area,Addressee,MobilePhone,Address,Phone,Reason,CreateTime,Remark,\r\n"+
				"ExpressCompanyID,CompanyName";
			string strTbsSelects="View_NoticeDistribute";
			string strOrderBy="order by UpdateTime";
			
			string strCondition=" where (status=11 or status=21) and HouseCode='{0}'   and IsDistribute={1}";
			// Convert.ToInt32 turns isDistributed into 1 or 0, selecting notices that have or have
			// not been assigned a company; houseCode is quote-doubled by EscapeSql.
			strCondition=string.Format(strCondition, EscapeSql(houseCode), Convert.ToInt32(isDistributed));
			// A positive order number overrides the time and station filters.
			if(orderNo>0)
			{
				strCondition+=" and FormCode="+orderNo;
				
			}
			else
			{
				//通知单生成时间
				if (timeEnable)
				{
					// datediff in days compares calendar dates only: the first term keeps rows
					// updated on or after the begin day and the second keeps rows on or before the
					// end day, so time-of-day in either bound has no effect.
					strCondition+=" and datediff(d,UpdateTime,'"+beginTime.ToString("s")+"')<=0 and datediff(d,UpdateTime,'"+endTime.ToString("s")+"')>=0 ";
				}
				//配送点
				if (curStation > 0)
				{
					// Rows match the station itself or any company whose ParentID is curStation.
					strCondition+=" and ( ExpressCompanyID="+curStation+" or ExpressCompanyID in (select ExpressCompanyID from ExpressCompany where ParentID="+curStation+"))";
				}
			}
			DataSet mDataSet=SqlServer.PagingByCondition(connString,strCols,strTbsSelects,strOrderBy,strCondition,pageInfo);
			// An empty result returns null instead of an empty table, so callers must check for
			// null.
			return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(mDataSet)?null:mDataSet.Tables[0];
		}

		/// <summary>
		/// 分页查询待分配通知单
		/// </summary>
		/// <param name="beginTime"></param>
		/// <param name="endTime"></param>
		/// <param name="stationID"></param>
		/// <param name="pageInfo"></param>
		/// <returns></returns>
		public DataTable PagingForAllocate(DateTime beginTime,DateTime endTime,
			int stationID,PagingInfo pageInfo)
		{
			string strCols="NoticeCode,FormCode,CreateTime,Addressee,MobilePhone,Address,Phone,Reason,Remark,\r\n"+
				"ExpressCompanyID,CompanyName,DeliverMan,DeliverManName,DeliverMobile,CallBefore,ReceiveTime,UpdateTime";
			string strTbsSelects="View_NoticeDistribute";
			string strOrderBy="order by UpdateTime";
			
			// The date window always applies here. Only statuses 12 or 22 with DistributeStatus 0
			// or 2 qualify, the states left by a new assignment or by CancelDeliverMan.
			string strCondition=" where datediff(d,UpdateTime,'{0}')<=0 and  datediff(d,UpdateTime,'{1}')>=0 and (Status=12 or Status=22) and "+
				"( DistributeStatus=0 or  DistributeStatus=2 ) ";
			strCondition=string.Format(strCondition,beginTime.ToString("s"),endTime.ToString("s"));
			if(stationID>0)
			{
				// Only the exact company matches; unlike the print and distribute lists, child
				// companies under ParentID are not included.
				strCondition+=" and ExpressCompanyID="+stationID;
			}
			
			DataSet mDataSet=SqlServer.PagingByCondition(connString,strCols,strTbsSelects,strOrderBy,strCondition,pageInfo);
			// As in PagingForDistribute, an empty result returns null.
			return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(mDataSet)?null:mDataSet.Tables[0];
		}
		
		/// <summary>
		/// 分页查询已分配配送员通知单
		/// </summary>
		/// <param name="beginTime"></param>
		/// <param name="endTime"></param>
		/// <param name="stationID"></param>
		/// <param name="deliverMan"></param>
		/// <param name="pageInfo"></param>
		/// <returns></returns>
		public DataTable PagingAllocated(DateTime beginTime,DateTime endTime,
			int stationID,string deliverMan,PagingInfo pageInfo)
		{
			string strCols="NoticeCode,FormCode,CreateTime,Addressee,MobilePhone,Address,Phone,Reason,Remark,\r\n"+
				"ExpressCompanyID,CompanyName,DeliverMan,DeliverManName,DeliverMobile,CallBefore,ReceiveTime,UpdateTime";
			string strTbsSelects="View_NoticeDistribute";
			string strOrderBy="order by UpdateTime";
			
			// DistributeStatus=1 is the value UpdateDeliverMan writes, so this lists notices that
			// have a deliverer assigned.
			string strCondition=" where datediff(d,UpdateTime,'{0}')<=0 and  datediff(d,UpdateTime,'{1}')>=0 and (Status=12 or Status=22) and "+
				"DistributeStatus=1 ";
			strCondition=string.Format(strCondition,beginTime.ToString("s"),endTime.ToString("s"));
			if(stationID>0)
			{
				strCondition+=" and ExpressCompanyID="+stationID;
			}
			if(!string.IsNullOrEmpty(deliverMan))
			{
				// The deliverer filter is an exact match on the quote-doubled value and is skipped
				// for null or empty input.
				strCondition+=" and DeliverMan='"+EscapeSql(deliverMan)+"'";
			}
			
			DataSet mDataSet=SqlServer.PagingByCondition(connString,strCols,strTbsSelects,strOrderBy,strCondition,pageInfo);
			// Returns null when no rows match.
			return Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(mDataSet)?null:mDataSet.Tables[0];
		}
		#endregion

		#region  WebService GetReturns 
		/// <summary>
		/// 根据新订单号查询通知单数据
		/// </summary>
		/// <param name="index"></param>
		/// <param name="mNewFormCode"></param>
		/// <returns></returns>
		public DataSet GetByNewFormCode(int index, long mNewFormCode)
		{
			d="ProcNoticeSelectByNewFormCode";
			SqlParameter[] mParams=SqlHelperParameterCache.GetSpParameterSet(connString,d);
			mParams[0].Value=index;
			mParams[1].Value=mNewFormCode;
			// Both values go to the procedure by position, and the method adds no filtering or
			// paging of its own.
			DataSet dr= SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,d,mParams);
			return dr;
		}
		#endregion

		#region 外部接口通知单清空重录
		/// <summary>
		/// 修改穿透单信息
		/// </summary>		
		public void Modify(long formCode,SqlTransaction tran)
		{
			d="ProcNoticeClearAndAdd";
			SqlParameter[] mParam=SqlHelperParameterCache.GetSpParameterSet(connString, d);
			mParam[0].Value=formCode;
			// The procedure runs inside the caller's transaction and commits or rolls back with
			// it, while parameter discovery above uses connString outside that transaction.
			SqlHelper.ExecuteNonQuery(tran,CommandType.StoredProcedure ,d ,mParam);
		}
		#endregion

        /// <summary>
        /// 通过通知单编码查询预约配送公司id,配送公司id默认是0
        /// </summary>
        /// <param name="noticeNo"></param>
        /// <returns></returns>
        public int GetExpressCompanyIdByNoticeNo(string noticeNo)
        {
            // Stays 0 when no row matches or the value cannot be parsed.
            int expressCompanyId = 0;

            // isnull turns a NULL company into 0, so a found row and a missing row both give 0
            // when no company is set.
            d = "select isnull(ExpressCompanyId,0) from Notice where NoticeCode=@NoticeCode";
            SqlParameter param1 = new SqlParameter("@NoticeCode", (object)noticeNo ?? string.Empty);
            using (SqlDataReader dr = SqlHelper.ExecuteReader(readOnlyConnString, CommandType.Text, d, param1))
            {
                if (dr.Read())
                {
                    // On failure TryParse sets expressCompanyId to 0, which keeps the documented
                    // default.
                    int.TryParse(dr.GetValue(0).ToString(), out expressCompanyId);
                }
            }
            return expressCompanyId;
        }

		/// <summary>
		/// 转义查询条件中的单引号
		/// </summary>
		/// <param name="value"></param>
		/// <returns></returns>
		private static string EscapeSql(string value)
		{
			// Doubling single quotes keeps a value inside the '...' literal of a built clause, so
			// O'Brien becomes O''Brien. Null passes through, and concatenating it gives empty
			// text, so a null houseCode yields HouseCode=''.
			return value==null?null:value.Replace("'","''");
		}
	}
}
