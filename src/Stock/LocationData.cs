/*
 * Reads and changes stock-location data. Quantity lookups sum locationStorage rows for enabled
 * locations, and the move-log methods read and append LocationMoveLog rows. The move and paging
 * methods call stored procedures whose parameters are bound by position; their output parameters
 * return a result code or counts. Several queries take a raw condition string that is appended to
 * the SQL text.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock
{
	public class LocationData : DalBase
	{
		#region 获取商品的库存数量
		/// <summary>
		/// Returns the summed quantity as text. An aggregate without GROUP BY always yields one
		/// row, so when nothing matches the value is DBNull and the result is an empty string; "-1"
		/// is returned only if no row comes back at all.
		/// </summary>
		public string GetAmountByLocationAndProduct(string locationNo,string productId)
		{
			sqlStr="select sum(ls.quality) as amount from locationStorage ls,location l "+
					" where l.enable=1 and ls.locationid=l.locationid and ls.productCode=@ProductCode and l.locationNo=@LocationNo";
			SqlParameter[] parameters = {
											new SqlParameter("@ProductCode", (object)productId ?? DBNull.Value),
											new SqlParameter("@LocationNo", (object)locationNo ?? DBNull.Value)
										};
			SqlDataReader reader=SqlHelper.ExecuteReader(connString,CommandType.Text,sqlStr,parameters);
			string returnStr="-1";
			if(reader.Read())
			{
				returnStr=reader[0].ToString();
			}
			reader.Close();
			reader.Dispose();
			return returnStr;
		}
		#endregion
		/// <summary>
		/// 获取库存明细
		/// </summary>
		public DataSet GetLocationDetailByProductAndCity(string productId,string locationCity)
		{
            // The locationCity argument is bound to districtcode. Rows are limited to enabled
            // locations with belongto '00', and each matching location comes back as its own row
            // rather than as a sum.
            sqlStr = "select ls.quality as amount,l.locationNo,l.belongto from location l,locationstorage ls where l.enable=1 and l.locationid=ls.locationid and ls.productcode=@ProductCode and l.districtcode=@DistrictCode and l.belongto='00'";
			SqlParameter[] parameters = {
											new SqlParameter("@ProductCode", (object)productId ?? DBNull.Value),
											new SqlParameter("@DistrictCode", (object)locationCity ?? DBNull.Value)
										};

			DataSet ds=SqlHelper.ExecuteDataset(connString,CommandType.Text,sqlStr,parameters);
			return ds;
		}
 

		/// <summary>
		/// 获取库位移动
		/// </summary>
		/// <param name="condition">查询条件</param>
		public DataSet GetLocationMoveLogByConditions(string condition)
		{
			// The condition is appended after where 1=1, so it must start with AND, for example "
			// and MoveAmount>5"; an empty condition returns the whole log.
			sqlStr="select LocationMoveLog.*,Clothes.ClothesName,Clothes.Size from LocationMoveLog LEFT JOIN dbo.Clothes "+ 
				" ON LocationMoveLog.productCode=Clothes.clothesCode where 1=1"+condition;
			DataSet ds=SqlHelper.ExecuteDataset(connString,CommandType.Text,sqlStr);
			return ds;
		}
		/// <summary>
		/// 保存日志
		/// </summary>
		public void SaveLocationMoveLog(string productId,string locationOut,int locationOutAmount,string locationOutBelongTo,
			string locationIn,int locationInAmount,string locationInBelongTo,int moveAmount,string moveMan,string districtCode)
		{
			// MoveDate comes from the server's getdate(), not from the caller. The integer amounts
			// are always sent as values, never as NULL.
			sqlStr="insert into LocationMoveLog(ProductCode,LocationOut,LocationOutAmount,LocationOutBelongTo,"+
				"LocationIn,LocationInAmount,LocationInBelongTo,MoveAmount,MoveMan,MoveDate,DistrictCode) values(@ProductCode,"+
				"@LocationOut,@LocationOutAmount,@LocationOutBelongTo,"+
				"@LocationIn,@LocationInAmount,@LocationInBelongTo,"+
				"@MoveAmount,@MoveMan,getdate(),@DistrictCode)";
			SqlParameter[] parameters = {
											new SqlParameter("@ProductCode", (object)productId ?? DBNull.Value),
											new SqlParameter("@LocationOut", (object)locationOut ?? DBNull.Value),
											new SqlParameter("@LocationOutAmount", (object)locationOutAmount),
											new SqlParameter("@LocationOutBelongTo", (object)locationOutBelongTo ?? DBNull.Value),
											new SqlParameter("@LocationIn", (object)locationIn ?? DBNull.Value),
											new SqlParameter("@LocationInAmount", (object)locationInAmount),
											new SqlParameter("@LocationInBelongTo", (object)locationInBelongTo ?? DBNull.Value),
											new SqlParameter("@MoveAmount", (object)moveAmount),
											new SqlParameter("@MoveMan", (object)moveMan ?? DBNull.Value),
											new SqlParameter("@DistrictCode", (object)districtCode ?? DBNull.Value)
										};
			SqlHelper.ExecuteNonQuery(connString,CommandType.Text,sqlStr,parameters);
		}
        public int LocationMove(bool realMove, string productId, string locationIn, string locationOut, int moveAmount, string moveMan)
        {
            sqlStr = "ProcLocationMove";
            // Values are set by position, so ProcLocationMove must declare the move flag, product,
            // locationIn, locationOut, amount and mover in that order. true is sent as 1 and false
            // as 0.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sqlStr);
            parameters[0].Value = (realMove) ? 1 : 0;
            parameters[1].Value = productId;
            parameters[2].Value = locationIn;
            parameters[3].Value = locationOut;
            parameters[4].Value = moveAmount;
            parameters[5].Value = moveMan;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlStr, parameters);
            // Position 6 is read after execution as the procedure's output; the int cast throws if
            // it comes back NULL.
            return (int)parameters[6].Value;
        }
		/// <summary>
		/// 库位商品移动
		/// </summary>
		public int SmallLocationMove(bool realMove,string productId,string locationIn,string locationOut,string moveMan)
		{
            // Same flow as LocationMove but without an amount; the result is read from position 5.
            sqlStr = "ProcLocationMoveSmall";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sqlStr);
            parameters[0].Value = (realMove) ? 1 : 0;
            parameters[1].Value = productId;
            parameters[2].Value = locationIn;
            parameters[3].Value = locationOut;
            parameters[4].Value = moveMan;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlStr, parameters);
            return (int)parameters[5].Value;
		}

		/// <summary>
		/// 库位数据分页
		/// </summary>
		/// <param name="index">索引值</param>
		/// <param name="condition">条件</param>
		/// <param name="pageSize">页尺寸</param>
		/// <param name="pageNo">页码</param>
		/// <param name="records">总记录数</param>
		/// <param name="pages">总页数</param>
		public DataSet LocationPagingByCondition(int index,string condtion,int pageSize,int pageNo,out int records,out int pages)
		{
			sqlStr = "ProcLocationPagingByCondition";
			SqlParameter [] parameters =SqlHelperParameterCache.GetSpParameterSet(connString,sqlStr);

			parameters[0].Value=index;
			parameters[1].Value=condtion;
			parameters[2].Value=pageSize;
			parameters[3].Value=pageNo;

			DataSet ds = SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,sqlStr,parameters);
			// Output positions 4 and 5 carry the total record and page counts; NULL becomes 0.
			records = (parameters[4].Value==System.DBNull.Value)?0:System.Convert.ToInt32(parameters[4].Value);
			pages = (parameters[5].Value==System.DBNull.Value)?0:System.Convert.ToInt32(parameters[5].Value);
			return ds;
		}
		/// <summary>
		/// 查询库位
		/// </summary>
		public SqlDataReader LocationEmptyQuery(int index,string condition)
		{
			// Index 0 sums locationstorage quantities per locationid. Any other index sums
			// storage.qualitySmall grouped by qualityPos and joins on locationNo. t1.amount is not
			// selected, so only the appended condition can use it, and that condition must supply
			// its own WHERE.
			if(index==0)
			{
				sqlStr = @"SELECT locationNo,CreateBy,CreateTime from location(nolock)
					  left join (select sum(quality) as amount,locationid  
					 from locationstorage(nolock) group by locationid) t1
					on location.locationid=t1.locationid "+condition;
			}
			else
			{
				sqlStr=@"SELECT location.locationNo,CreateBy,CreateTime from location(nolock)
					  left join (select sum(qualitySmall) as amount,qualityPos as locationNo 
					 from storage(nolock) group by qualityPos) t1
					on location.locationNo=t1.locationNo
					 "+condition;
			}
			// The caller must close the returned reader, which also releases the connection
			// SqlHelper opened for it.
			return SqlHelper.ExecuteReader(connString,CommandType.Text,sqlStr);
		}

	}
}
