/*
 * Lists every InvoiceType row as a DataSet through SqlHelper, with no filtering or parameters.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;

namespace Selnotec.ERP.DAL.Order
{
    /// <summary>
    /// 发票类型
    /// </summary>
    public class InvoiceType: DalBase
    {
        public InvoiceType()
        { }

        public DataSet ListAll()
        {
            sqlcmd = "SELECT * FROM InvoiceType";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlcmd);
        }
    }
}
