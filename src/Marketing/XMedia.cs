/*
 * Reads and updates XMedia records and their URL rows. Most operations call parameterless stored
 * procedures. GetXMediaURL(AutoID) fills the first discovered parameter of its procedure.
 * UpdateURL writes the URL, name and title of one row with inline SQL and typed parameters.
 */
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using Selnotec.ERP.Common;

namespace Selnotec.ERP.DAL.Marketing
{
    public class XMedia : DalBase
    {
        #region 查询未过期的信息
        /// <summary>
        /// 查询未过期的信息
        /// </summary>
        /// <returns></returns>
        public DataSet SelectUnExpire()
        {
            sqlstr = "ProcXMediaSelectUnExpire";
            // Which rows count as not expired is decided inside the procedure, and this method
            // takes no date.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlstr);
        }
        #endregion

        /// <summary>
        /// 查询所有信息
        /// </summary>
        /// <returns>大家都知道</returns>
        public DataSet GetAll()
        {
            sqlstr = "ProcXMediaSelectAll";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlstr);
        }

        /// <summary>
        /// 更新URL
        /// </summary>
        public void UpdateXMediaURL()
        {
            sqlstr = "ProcXMediaURLUpdate";
            // Runs the procedure with no parameters and ignores the affected-row count.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlstr);
        }
        /// <summary>
        /// 通过自动编号获取url
        /// </summary>
        /// <param name="AutoID">编号</param>
        /// <returns>大家都知道</returns>
        public DataSet GetXMediaURL(string AutoID)
        {
            sqlstr = "ProcXMediaURLSelectByAutoID";
            // Discovers the procedure's parameters and sets only the first, so AutoID must be the
            // procedure's first declared parameter.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, sqlstr);
            parms[0].Value = AutoID;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlstr, parms);
        }
        /// <summary>
        /// 获取url
        /// </summary>
        /// <returns>大家都知道</returns>
        public DataSet GetXMediaURL()
        {
            sqlstr = "ProcXMediaURLSelect";
            // Overload with no argument: returns whatever the procedure selects, with no AutoID
            // filter.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlstr);
        }

        #region 更新URL、说明、标题
        /// <summary> 
        /// 更新URL、说明、标题
        /// </summary>
        /// <param name="AutoID">编号</param>
        /// <param name="URL">地址</param>
        /// <param name="Name">标名</param>
        /// <param name="Title">标题</param>
        public void UpdateURL(string AutoID, string URL, string Name, string Title)
        {
            // Updates the row whose AutoID equals the argument. If none matches, nothing changes,
            // and the row count from ExecuteNonQuery is not checked.
            sqlstr = "update XMediaURL set URL=@URL,Name=@Name,Title=@Title where AutoID=@AutoID";
            // Each parameter has a fixed VarChar size of 100, 8000, 200 and 2000. ADO.NET
            // truncates a longer string value to that size before it is sent.
            SqlParameter[] parms = new SqlParameter[] {
                new SqlParameter("@AutoID",SqlDbType.VarChar,100),
                new SqlParameter("@URL",SqlDbType.VarChar,8000),
                new SqlParameter("@Name",SqlDbType.VarChar,200),                
                new SqlParameter("@Title",SqlDbType.VarChar,2000)};
            parms[0].Value = AutoID;
            parms[1].Value = URL;
            parms[2].Value = Name;
            parms[3].Value = Title;

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sqlstr, parms);

        }
        #endregion
    }
}
