/*
 * Builds report tables from the readOnlyConnString database and returns the first table of each
 * result. One report groups by product category through a stored procedure; the other groups by
 * delivery company through inline SQL.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;
 
namespace Selnotec.ERP.DAL.Report
{
    public class CallCenter:DalBase
    {
        public DataTable StatByProductCategory( DateTime begin, DateTime end)
        {
            sp_name = "ProcStatByProductCategory";
            SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@begin", begin), new SqlParameter("@end", end) };
            DataTable dt=SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sp_name, parameters).Tables[0] ;
            return dt;
        }


        /// <summary>
        /// 按配送商统计
        /// </summary>
        /// <param name="begin">指定的开始时间yyyy-MM-dd</param>
        /// <param name="end">指定的结束时间yyyy-MM-dd</param>
        public DataTable StatByExpress(DateTime begin, DateTime end)
        {
            // The date range is half-open, so a delivery exactly at end is excluded. Orders with
            // status 5 are skipped. Subquery a counts orders per company and b sums detail
            // orderamount, so an order with lines of 2 and 3 adds 1 to 数量 and 5 to 件数. The inner
            // joins drop any company missing from expresscompany.
            sp_name = @"
select companyname 配送公司,cnt 数量,sm 件数 from
(
select expresscompanyid,count(*) cnt from orderform
where   delivertime>=@begin
and  delivertime<@end
AND status<>5
group by expresscompanyid
) a
join 
(
select expresscompanyid,sum(orderamount) sm from orderform f,orderdetail d
where   delivertime>=@begin
and  delivertime<@end AND status<>5 and f.formcode=d.formcode
group by expresscompanyid
) b on a.expresscompanyid=b.expresscompanyid
join expresscompany c  on a.expresscompanyid=c.expresscompanyid
";
            SqlParameter[] spm=new SqlParameter[2];
            // The second argument is treated as an initial value, not a type. The next line
            // replaces it, and the DateTime value determines the SQL type.
            spm[0] = new SqlParameter("begin", (object)DbType.DateTime);
            spm[0].Value = begin;
            spm[1] = new SqlParameter("end", (object)DbType.DateTime);
            spm[1].Value = end;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sp_name,spm).Tables[0];
        }
    }
}
