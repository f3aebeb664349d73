/*
 * Maintains the Vocation lookup table with plain SQL text. Add inserts a name, Edit renames a row
 * by its ID, and ListAll and GetAll return every ID and name, the first as an open data reader and
 * the second as a filled DataSet.
 */
using System.Data.SqlClient;
using System.Data;
using Microsoft.ApplicationBlocks.Data;


namespace Selnotec.ERP.DAL.Customer
{
    public class Vocation : DalBase
    {
    
        #region 添加
        public void Add(string pVocationName)
        {
           
            // A null name is stored as an empty string, so this insert never writes NULL into
            // VocationName.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, 
                "INSERT INTO [Vocation]([VocationName]) VALUES (@VocationName)",
                new SqlParameter("@VocationName", pVocationName ?? string.Empty));
        }
        #endregion 

        #region 编辑
        public void Edit(int pVocationID, string pVocationName)
        {            
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text,
                "UPDATE [Vocation] SET [VocationName] = @VocationName WHERE VocationID =" + pVocationID,
                new SqlParameter("@VocationName", pVocationName ?? string.Empty));
        }
        #endregion 
       

        #region 列表ListAll()
        /// <summary>
        /// 列表数据ListAll()
        /// </summary>
        /// <returns></returns>
        public SqlDataReader ListAll()
        {
            // The reader stays open on its own connection, so the caller must close it to release
            // that connection.
            return SqlHelper.ExecuteReader(connString,CommandType.Text,
                "SELECT [VocationID],[VocationName]FROM  [Vocation] ");
        }
        #endregion

        #region GetAll()

        public DataSet GetAll()
        {
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, "SELECT [VocationID],[VocationName]FROM  [Vocation] ");
        }
        #endregion
    }
}
