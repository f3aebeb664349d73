/*
 * Stores and queries stock damage vouchers in the Bad and BadDetail tables. Add and AddByUnitWork
 * both run ProcBadInsert and return the new voucher number from its output parameter. Add takes
 * its parameter set from the cached procedure metadata on connString. AddByUnitWork builds the
 * parameters by hand and runs on CurrentConnection. Search and Export share BuildConditionString,
 * which appends to the caller's parameter list while it builds the WHERE clause, so the same list
 * must go to the executed command.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
	/// <summary>
	///库存报残管理
	/// </summary>
	public class Bad:DalBase
	{
       

		/// <summary>
		/// 录入单据(单据主表)
		/// </summary>
		public string Add(string pHouseCode,string pMaker,string pByPeople,string pRemarks,string pReason,string pBurdeMan,int typeNo)
		{
            this.cmdText = "ProcBadInsert";
            // GetSpParameterSet returns the procedure's parameters in declaration order, so each
            // index below must match that order; index 7 is the output read back after execution.
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
			parm[0].Value=pHouseCode; 
			parm[1].Value=pMaker; 
			parm[2].Value=pByPeople; 
			parm[3].Value=pRemarks; 
			parm[4].Value=pReason; 
			parm[5].Value=pBurdeMan;
            parm[6].Value = typeNo;
			SqlHelper.ExecuteNonQuery(connString,CommandType.StoredProcedure,this.cmdText,parm);
			// The eighth parameter holds the voucher number the procedure generated; a DBNull
			// result becomes an empty string through ToString.
			return parm[7].Value.ToString();
		}

        /// <summary>
        /// 作业层调用
        /// </summary>
        public string AddByUnitWork(string pHouseCode, string pMaker, string pByPeople, string pRemarks, string pReason, string pBurdeMan, int typeNo)
        {
            this.cmdText = "ProcBadInsert";
            // Keeping the output parameter in its own variable lets its value be read after the
            // call without relying on its array position.
            SqlParameter parmOut = new SqlParameter("@BadID", SqlDbType.NVarChar, 20);
            parmOut.Direction = ParameterDirection.Output;
            SqlParameter[] parm = {
	                new SqlParameter("@HouseCode", SqlDbType.VarChar,20),
		            new SqlParameter("@Maker", SqlDbType.NVarChar,20),
		            new SqlParameter("@ByPeople", SqlDbType.NVarChar,20),
		            new SqlParameter("@Remarks", SqlDbType.NVarChar,50),		
		            new SqlParameter("@Reason", SqlDbType.NVarChar,50),		
                    new SqlParameter("@BurdeMan", SqlDbType.NVarChar,50),	
		            new SqlParameter("@TypeNo", SqlDbType.Int),	
                    parmOut
	                };
            parm[0].Value = pHouseCode;
            parm[1].Value = pMaker;
            parm[2].Value = pByPeople;
            parm[3].Value = pRemarks;
            parm[4].Value = pReason;
            parm[5].Value = pBurdeMan;
            parm[6].Value = typeNo;
            // Unlike Add, this runs on CurrentConnection instead of a new connection from
            // connString, with a parameter list fixed in code.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, this.cmdText, parm);
            return parmOut.Value.ToString();
        }
		#region 查询报残单
		/// <summary>
		/// 报残单查询条件
		/// </summary>
		/// <param name="formNo">报残单号</param>
		/// <param name="beginTime">录入时间起</param>
		/// <param name="endTime">录入时间止</param>
		/// <param name="byPeople">被报残人</param>
		/// <param name="housecode">报残仓库代码</param>
		/// <param name="typeNo">报残类型编码</param>
		/// <param name="badType">报残原因</param>
		/// <param name="productCode">商品编码</param>
		/// <param name="parms">查询参数</param>
		/// <returns>
		/// 查询条件字符串
		/// </returns>
        private string BuildConditionString(string formNo, DateTime beginTime, DateTime endTime, string byPeople, string housecode, int typeNo, string badType, string productCode, List<SqlParameter> parms)
        {
            string condition = "";
            // A non-empty form number replaces every other filter: only the voucher id and the
            // not-cancelled flag apply. formNo must not be null, since Length is read directly.
            if (formNo.Length > 0)
            {
                condition = " where a.BadID=@BadID and IsCancel=0";
                parms.Add(new SqlParameter("@BadID", formNo));
            }
            else
            {
                // Without a form number the date range is always applied, and each further filter
                // is added only when its argument is non-empty.
                condition += " where  OrderTime between @BeginTime and @EndTime and IsCancel=0 ";

                // Widens the range to whole days: the end becomes 23:59:59 of endTime's date. The
                // dates are passed as parameters.
                parms.Add(new SqlParameter("@BeginTime", beginTime.Date));
                parms.Add(new SqlParameter("@EndTime", endTime.Date.AddDays(1).AddSeconds(-1)));
                if (!string.IsNullOrEmpty(byPeople))//被报残人
                {
                    condition = condition + " and ByPeople =@ByPeople";
                    parms.Add(new SqlParameter("@ByPeople", byPeople));
                }
                if (!string.IsNullOrEmpty(housecode))//仓库
                {
                    condition = condition + " and HouseCode = @HouseCode";
                    parms.Add(new SqlParameter("@HouseCode", housecode));
                }
                // Only zero or more filters by type, so a negative value such as -1 selects every
                // type; the number is written into the SQL text, not passed as a parameter.
                if (typeNo >= 0)//报残类型编码
                {
                    condition = condition + "  and TypeNo=" + typeNo;
                }
                if (!string.IsNullOrEmpty(badType))//报残原因
                {
                    condition = condition + "  and BadType=@BadType";
                    parms.Add(new SqlParameter("@BadType", badType));
                }
                if (!string.IsNullOrEmpty(productCode))//商品编码
                {
                    condition = condition + "  and ProductCode=@ProductCode";
                    parms.Add(new SqlParameter("@ProductCode", productCode));
                }
            }
            // The text starts with " where", so callers append it directly after their FROM
            // clause.
            return condition;
        }

		public DataSet Search
					(string formNo,DateTime beginTime,DateTime endTime,string byPeople,string housecode,int typeNo, string badReason,string productCode)
		{
            // BuildConditionString fills this list as it adds conditions, so passing it to
            // ExecuteDataset supplies exactly the parameters the condition names.
            List<SqlParameter> parms = new List<SqlParameter>();
            string condition = BuildConditionString(formNo, beginTime, endTime, byPeople, housecode, typeNo, badReason, productCode, parms);

           // The join to BadDetail lets detail-level filters such as ProductCode and BadType
           // select vouchers; distinct a.* then collapses the repeated header rows to one per
           // voucher.
           this.cmdText="select distinct a.* from Bad a left join BadDetail c on a.BadId=c.BadId LEFT JOIN dbo.StatusCodeInfo b  ON b.CodeNo=c.BadType AND b.CodeType='库存报残类别' "+condition;

			return (SqlHelper.ExecuteDataset(this.connString ,CommandType.Text ,cmdText, parms.ToArray()));
		}

        public DataTable Export(string formNo, DateTime beginTime, DateTime endTime, string byPeople, string housecode, int typeNo, string badReason, string productCode)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // Starting from BadDetail gives one row per detail line, with the voucher columns
            // repeated. The CASE maps TypeNo 0, 1 and 2 to their labels and any other value to the
            // fourth label.
            cmdText = @"select a.badid 单号,
                        a.housecode 仓库编码,a.maker 经手人,a.ordertime 制单时间,a.Remarks 备注,
                        c.ProductCode 商品编码,c.ProductName 品名,c.Unit 单位,c.Amount 数量,c.Size 尺码,
                       (case TypeNo
                        when 0 then '正品报残' 
                        when 1 then '残品转正'
                        when 2 then '残品报修'
else '报修转正'
end 
                        ) as 类型
                        from  BadDetail c left join Bad  a on a.badid=c.badid " + BuildConditionString(formNo, beginTime, endTime, byPeople, housecode, typeNo, badReason, productCode, parms);

            // Only the first table of the result is returned.
            return (SqlHelper.ExecuteDataset(this.connString, CommandType.Text, cmdText, parms.ToArray())).Tables[0];
        }
		#endregion

        /// <summary>
        /// 报修报残报表
        /// </summary>
        public DataSet ReturnBrokenQuery(string clothesCode, string houseCode, DateTime dtStart, DateTime dtEnd)
        {
            this.cmdText = "ProcReturnBrokenQuery";
            SqlParameter[] parm ={ 
									 new SqlParameter("@ClothesCode", SqlDbType.VarChar,20),								
									 new SqlParameter("@HouseCode", SqlDbType.VarChar,20),		
									 new SqlParameter("@InStoreTimeBegin", SqlDbType.DateTime),		
									 new SqlParameter("@InStoreTimeEnd", SqlDbType.DateTime),
                                     new SqlParameter("@Index", SqlDbType.Int),
								 };
            parm[0].Value = clothesCode;
            parm[1].Value = houseCode;
            parm[2].Value = dtStart;
            parm[3].Value = dtEnd;
            // @Index is set to 1 on every call.
            parm[4].Value = 1;
            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parm);

        }
	}
}
