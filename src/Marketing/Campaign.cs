/*
 * Reads enabled campaigns with their department names, reads a campaign's total amount and balance
 * through the ProcCampaignBalanceGet stored procedure, and records which campaign an order belongs
 * to. Both balance lookups take one parameter array from BuildCampaignBalanaceGetParameters, fill
 * its three inputs by position, and read its two outputs back after the call. Each method stores
 * its SQL text or procedure name in the inherited field d and then runs it against connString.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using Selnotec.Services.Marketing.DTO;

namespace Selnotec.ERP.DAL.Marketing
{
	/// <summary>
	/// 活动数据层
	/// </summary>
	public class Campaign : Selnotec.ERP.DAL.DalBase
	{
		public DataSet GetById(int campaignId)
		{
			// Only rows with Enable = 1 and a matching Dept row come back, so a disabled campaign
			// or one whose DeptNo has no department yields an empty table rather than an error.
			this.d = string.Format(@"SELECT c.CampaignId, c.Name,c.DeptNo,d.DeptName,c.Description,c.StartTime,c.EndTime,c.CreateBy,c.CreateTime
				  FROM Campaign c
					JOIN Dept d ON c.DeptNo=d.DeptNo
				  WHERE c.Enable = 1 AND c.CampaignId={0}", campaignId);

			return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.d);
		}
		/// <summary>
		/// 通过订单号获取活动信息
		/// </summary>
		/// <param name="orderId">订单号</param>
		/// <param name="campaignAmount">用于摆放的活动金额（活动的总额）</param>
		/// <param name="campaignBalance">活动余额</param>
		/// <returns></returns>
		public DataSet GetByOrderId(long orderId,out decimal campaignAmount,out decimal campaignBalance)
		{
			this.d = "ProcCampaignBalanceGet";
			SqlParameter[] parameters = BuildCampaignBalanaceGetParameters();

			// @Index = 1 with @CampaignId = 0 asks the procedure to look the campaign up by order;
			// the key that is not used is sent as zero.
			parameters[0].Value = 1;
			parameters[1].Value = 0;
			parameters[2].Value = orderId;
			DataSet ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.d, parameters);

			// Outputs are read only after ExecuteDataset has run; if the procedure leaves either
			// one NULL, Value is DBNull and the cast throws InvalidCastException.
			campaignAmount = (decimal)parameters[3].Value;
			campaignBalance = (decimal)parameters[4].Value;

			return ds;
		}
		/// <summary>
		/// 通过活动Id获取活动信息
		/// </summary>
		/// <param name="campaignId">活动编号</param>
		/// <param name="campaignAmount">用于摆放的活动金额（活动的总额）</param>
		/// <param name="campaignBalance">活动余额</param>
		/// <returns></returns>
		public DataSet GetById(int campaignId,out decimal campaignAmount,out decimal campaignBalance)
		{
			this.d = "ProcCampaignBalanceGet";
			SqlParameter[] parameters = BuildCampaignBalanaceGetParameters();

			// Mirrors GetByOrderId with @Index = 0, the campaign id as the key and @OrderId sent
			// as zero.
			parameters[0].Value = 0;
			parameters[1].Value = campaignId;
			parameters[2].Value = 0;
			DataSet ds = SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.d, parameters);

			campaignAmount = (decimal)parameters[3].Value;
			campaignBalance = (decimal)parameters[4].Value;

			return ds;
		}

		public DataSet GetAll()
		{
			this.d = @"SELECT c.CampaignId, c.Name,c.DeptNo,d.DeptName,c.Description,c.StartTime,c.EndTime,c.CreateBy,c.CreateTime
				  FROM Campaign c
					JOIN Dept d ON c.DeptNo=d.DeptNo
				  WHERE c.Enable = 1";
			
			return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.d);
		}
		/// <summary>
		/// 创建订单与活动的关系
		/// </summary>
		/// <param name="orderCampaignDTO"></param>
		public void CreateOrderCampaign(OrderCampaignDTO orderCampaignDTO)
		{
			this.d = "INSERT INTO OrderCampaign(FormCode,CampaignId,CreateBy) VALUES(@FormCode,@CampaignId,@CreateBy)";
			SqlParameter[] parameters =
			{
				new SqlParameter("@FormCode", (object)orderCampaignDTO.OrderId),
				new SqlParameter("@CampaignId", (object)orderCampaignDTO.CampaignId),
				new SqlParameter("@CreateBy", (object)orderCampaignDTO.CreateBy ?? string.Empty)
			};
			SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, this.d, parameters);
		}

		#region 构建存储过程的参数
		public SqlParameter[] BuildCampaignBalanaceGetParameters()
		{
			// Array positions are fixed: 0 is @Index, 1 is @CampaignId, 2 is @OrderId, and 3 and 4
			// are the decimal(18,2) outputs; both callers index into the array by these positions.
			SqlParameter campaignAmount = new SqlParameter("@CampaignAmount",	SqlDbType.Decimal) { Precision = 18, Scale = 2 };
			campaignAmount.Direction=ParameterDirection.Output;
			SqlParameter campaignBalance = new SqlParameter("@CampaignBalance",	SqlDbType.Decimal) { Precision = 18, Scale = 2 };
			campaignBalance.Direction=ParameterDirection.Output;

			SqlParameter[] parameters = 
			{
				new SqlParameter("@Index",SqlDbType.Int),
				new SqlParameter("@CampaignId",SqlDbType.Int),
				new SqlParameter("@OrderId", SqlDbType.BigInt),
				campaignAmount,
				campaignBalance
			};

			return parameters;
		}
		#endregion
	}
}
