/*
 * Counts order-placing users per form type and new/old flag for orders of type 1 whose status
 * isn't -1 or -5, within a date range. The inner grouping keeps one row per user, so each user
 * counts once per combination.
 */
using System;
using System.Data;

namespace Selnotec.ERP.DAL.Finance
{

    public class FinanceStatistic : DalBase
    {

        public DataSet GetOrderStatistic(DateTime dtStart, DateTime dtEnd)
        {
            // A FormType other than 1 or 2 gets a NULL label. The end bound is midnight after
            // dtEnd's date, compared with <=, so an order stamped exactly at that midnight is also
            // counted.
            string sql = @"SELECT CASE  
            WHEN a.FormType = 1 THEN '电话订单' 
            WHEN a.FormType = 2 THEN '网络订单' 
       END FormType, 
       CASE  
            WHEN a.IsNew = 0 THEN '老用户' 
            ELSE '新用户' 
       END IsOld, 
       COUNT(a.UserID) total FROM  
(SELECT of1.FormType, of1.IsNew, of1.UserID FROM OrderForm of1(nolock) 
       WHERE  of1.PostTime >= '" + dtStart.Date.ToString("s") + "' " +
       "       AND of1.PostTime <= '" + dtEnd.AddDays(+1).Date.ToString("s") + "' " +
       "       AND of1.OrderType = 1 " +
       @"       AND of1.[Status] NOT IN (-1, -5) 
GROUP BY of1.FormType, of1.IsNew,of1.UserID 
) a 
GROUP BY a.FormType, a.IsNew 
ORDER BY a.FormType, a.IsNew";
            return Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, sql);
        }

    }
}
