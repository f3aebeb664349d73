/*
 * Lists every row of the Company table as a DataSet, returning CompanyID and CompanyName in
 * ascending CompanyID order through the inherited connection string.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// 快递公司
    /// </summary>
    public class Company : DalBase
    {
        /// <summary>
        /// 列出所有快递公司
        /// </summary>
        /// <returns></returns>
        public DataSet ListAll()
        {
            d = "SELECT CompanyID,CompanyName \r\nFROM Company\r\nORDER BY CompanyID ASC";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }
    }
}
