/*
 * Reads every education level (EduLevelID, EduLevelName) from the EduLevel table, either loaded
 * whole into a DataSet or streamed through a SqlDataReader that the caller must close.
 */
namespace Selnotec.ERP.DAL.Customer
{
    using Microsoft.ApplicationBlocks.Data;
    using System.Data;
    using System.Data.SqlClient;

    public class EduLevel : DalBase
    {
        public DataSet GetAll()
        {
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, "SELECT [EduLevelID],[EduLevelName] FROM [EduLevel] ");
        }

        public SqlDataReader ListAll()
        {
            return SqlHelper.ExecuteReader(base.connString, CommandType.Text, "SELECT [EduLevelID],[EduLevelName] FROM [EduLevel] ");
        }
    }
}
