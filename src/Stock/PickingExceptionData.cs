/*
 * Records packing exceptions per outbound form in OrderPackException, lists them through
 * View_PickingException, and marks a form's exceptions as handled with status '1'. Each method
 * sets the inherited Command text and runs it once through SqlHelper on connString.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Stock
{
    /// <summary>
    /// 包装异常数据访问层操作
    /// </summary>
    public class PickingExceptionData : DalBase
    {
        /// <summary>
        /// 添加包装异常
        /// </summary>
        /// <param name="formCode">出仓单主单号</param>
        /// <param name="productCode">商品编号</param>
        /// <param name="status">状态</param>
        /// <param name="createBy">创建人</param>
        /// <param name="updateBy">修改人</param>
        public void addPickingException(long formCode, string productCode, string status, string createBy, string updateBy)
        {
            // The form code is a long, so it is written into the SQL text directly. The strings go
            // in as parameters, with null sent as an empty string. Both timestamps come from the
            // server's getdate().
            Command = "insert into OrderPackException(FormCode,ProductCode,Status,CreateBy,CreateTime,UpdateBy,UpdateTime) values("+formCode+",@productCode,@status,@createBy,getdate(),@updateBy,getdate() )";

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, Command,
                new SqlParameter("@productCode", productCode ?? string.Empty),
                new SqlParameter("@status", status ?? string.Empty),
                new SqlParameter("@createBy", createBy ?? string.Empty),
                new SqlParameter("@updateBy", updateBy ?? string.Empty));
        }
        /// <summary>
        /// 查询未处理和正在处理的异常
        /// </summary>
        public DataSet queryPickingExceptionByCondition(string condition)
        {
            // The caller's condition is appended as raw SQL after the view name, so it must begin
            // with a clause such as where or order by. An empty or null condition returns every
            // row of the view.
            Command = "select * from View_PickingException "+condition;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, Command);

            return ds;
        }
        /// <summary>
        /// 设置包装异常为已处理
        /// </summary>
        public void setPickingExceptionHandled(long formCode, string handlerUserId)
        {
            // Every row with this form code is updated, whatever its product, and a null handler
            // is stored as an empty string.
            Command = "update OrderPackException set status='1',updateby=@handlerUserId,updatetime=getdate() where formcode="+formCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, Command,
                new SqlParameter("@handlerUserId", handlerUserId ?? string.Empty));
        }
    }
}
