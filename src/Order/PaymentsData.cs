/*
 * Reads payment types from the Payments table as PaymentTypeID/PaymentType pairs through inline
 * SQL via SqlHelper. ListAll returns the whole DataSet, while the customer-facing variants return
 * only its first table. The "Plus" variants add type '20' only when the caller passes 1.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 付款方式数据类
    /// </summary>
    public class PaymentsData : DalBase
    {

        public PaymentsData() { }

        /// <summary>
        /// 返回付款方式列表
        /// </summary>
        /// <returns></returns>
        public DataSet ListAll()
        {
            sqlCommand = @"SELECT PaymentTypeID,PaymentType FROM Payments";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlCommand);
        }

        /// <summary>
        /// 返回客戶端付款方式列表
        /// </summary>
        /// <returns></returns>
        public DataTable ListForCustomer()
        {
            sqlCommand = @"SELECT PaymentTypeID,PaymentType FROM Payments where IsForCustomer=1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlCommand).Tables[0];
        }

        /// <summary>
        /// 返回客戶端付款方式列表
        /// </summary>
        /// <returns></returns>
        public DataTable ListForCustomerPlus(int IsPhoneCmbChina)
        {
            // Keeps customer types other than '20' and '21', then unions in type '20' only when
            // the integer argument is 1. For example, 0 gives "and 0 = 1", so the second branch
            // adds nothing. Type '21' is never returned. UNION also drops duplicate rows.
            sqlCommand = @"SELECT PaymentTypeID,PaymentType FROM Payments where IsForCustomer=1
                  and PaymentTypeID != '20' and PaymentTypeID != '21'
                    union 
                    select PaymentTypeID,PaymentType FROM Payments where PaymentTypeID = '20' 
                    and " + IsPhoneCmbChina + " = 1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlCommand).Tables[0];
        }

        /// <summary>
        /// 返回客戶端付款方式列表(不包括货到付款)
        /// </summary>
        /// <returns></returns>
        public DataTable ListUnCODForCustomer()
        {
            // Same customer filter as ListForCustomer, but with type '01' removed.
            sqlCommand = @"SELECT PaymentTypeID,PaymentType FROM Payments where IsForCustomer=1 and PaymentTypeID<>'01'";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlCommand).Tables[0];
        }

        /// <summary>
        /// 返回客戶端付款方式列表(不包括货到付款)
        /// </summary>
        /// <returns></returns>
        public DataTable ListUnCODForCustomerPlus(int IsPhoneCmbChina)
        {
            // Combines the '01' exclusion with the same conditional union of type '20' as
            // ListForCustomerPlus. An argument of 1 adds '20' back, and any other value leaves it
            // out.
            sqlCommand = @"SELECT PaymentTypeID,PaymentType FROM Payments where IsForCustomer=1 and PaymentTypeID<>'01'
                    and PaymentTypeID != '20' and PaymentTypeID != '21'
                    union 
                    select PaymentTypeID,PaymentType FROM Payments where PaymentTypeID = '20' 
                    and " + IsPhoneCmbChina + " = 1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlCommand).Tables[0];
        }
    }
}
