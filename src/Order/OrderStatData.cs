/*
 * Reads order and service statistics over the read-only connection. Three methods send the same
 * five values (an end date, a day-or-week switch, a person-or-group switch, an employee number and
 * an hour value) to three different stored procedures. One method passes a date range to a fourth
 * procedure, and one runs a plain query for admin users. Each method returns only the first table
 * of the result. mProcName is overwritten on every call and holds either the procedure name or, in
 * GetAdminUsers, the SQL text.
 */
namespace Selnotec.ERP.DAL.Order
{
    using System;
    using System.Data;
    using System.Data.SqlClient;

    using Microsoft.ApplicationBlocks.Data;


    public class OrderStatData : DalBase
    {
        public DataTable GetOrderSendStat(DateTime begin, DateTime end)
        {
            mProcName = "ProcOrderSendStat";
            SqlParameter[] parameters = new[]{
                            new SqlParameter("@Begin",begin),
                            new SqlParameter("@End",end)
            };
            // This SqlHelper overload takes the procedure name and a list of values with no
            // CommandType; the library discovers the procedure's parameters and copies each
            // SqlParameter's Value across by position, so the array order must follow the
            // procedure's declaration while the names are not matched.
            return SqlHelper.ExecuteDataset(readOnlyConnString, mProcName, parameters).Tables[0];
        }

        public DataTable GetMailReceiveStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            mProcName = "ProcMailReceiveStat";
            var parameters = new[]
            {
                new SqlParameter("@end", end),
                new SqlParameter("@byDayOrByWeek", byDayOrByWeek),
                new SqlParameter("@personOrGroup", personOrGroup),
                new SqlParameter("@employeeNo", employeeNo),
                new SqlParameter("@slHour", slHour)
            };
            // As with the other statistics methods, the five values must stay in the procedure's
            // declared order.
            return SqlHelper.ExecuteDataset(readOnlyConnString, mProcName, parameters).Tables[0];
        }

        public DataTable GetWebOrderConfirmStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            mProcName = "ProcWebOrderConfirmStat";
            var parameters = new[]{
                new SqlParameter("@end", end),
                new SqlParameter("@byDayOrByWeek", byDayOrByWeek),
                new SqlParameter("@personOrGroup", personOrGroup),
                new SqlParameter("@employeeNo", employeeNo),
                new SqlParameter("@slHour", slHour)
            };
            return SqlHelper.ExecuteDataset(readOnlyConnString, mProcName, parameters).Tables[0];
        }

        public DataTable GetQuestionReplyStat(DateTime end, int byDayOrByWeek, int personOrGroup, string employeeNo, int slHour)
        {
            mProcName = "ProcQuestionReplyStat";
            var parameters = new[]{
                new SqlParameter("@end", end),
                new SqlParameter("@byDayOrByWeek", byDayOrByWeek),
                new SqlParameter("@personOrGroup", personOrGroup),
                new SqlParameter("@employeeNo", employeeNo),
                new SqlParameter("@slHour", slHour)
            };
            return SqlHelper.ExecuteDataset(readOnlyConnString, mProcName, parameters).Tables[0];
        }

        public DataTable GetAdminUsers()
        {
            // Returns only rows whose enabled column equals 0; the NOLOCK hint reads without
            // shared locks, so rows that are not yet committed may appear.
            const string sql = "select Id,TrueName from admin_users(nolock) where enabled=0";
            mProcName = sql;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, mProcName).Tables[0];
        }
    }
}
