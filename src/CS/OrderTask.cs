/*
 * Reads and writes customer-service order tasks: it creates and edits tasks with their product
 * suggestions, changes executors, status, level and trace flags, builds report and call-back
 * lists, and maintains call-center group membership. Nearly every method stores its statement in
 * the inherited sql field and hands it to SqlHelper, using connString for writes and
 * readOnlyConnString for most reads. Multi-statement writes open a unit of work from the service
 * locator, run every statement on CurrentConnection, and call Complete only after the last one
 * succeeds. Parameters come either from hand-built arrays or from the parameter cache filled by
 * index, so positions must match the stored procedure's declaration order.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.CS;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using System.Text;
using System.Collections.Generic;

namespace Selnotec.ERP.DAL.CS
{
    /// <summary>
    /// Derives from DalBase, which supplies the sql field, connString, readOnlyConnString and
    /// CurrentConnection used by every method here. Because sql is an instance field, each call
    /// overwrites whatever the previous call left in it.
    /// </summary>
    public class OrderTask : DalBase
    {

        /// <summary>
        /// Creates a task and then its product suggestions inside one unit of work, returning the
        /// database-generated task id as a string. The id is read from an output parameter rather
        /// than a result set.
        /// </summary>
        public string Insert(CSWorkInfo task)
        {

            string id;
            // The stored procedure and every suggestion insert run on CurrentConnection inside
            // this scope. Complete is reached only when all of them have succeeded.
            using (IUnitOfWork _uw = Selnotec.Common.ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                sql = "ProcOrderTaskInsertEx2";
                SqlParameter[] pms = new SqlParameter[]{
		                 new SqlParameter("@CategoryID",task.CategoryID)
			            ,new SqlParameter("@Title",task.Title)
                        ,new SqlParameter("@FormCode",task.FormCode)
                        ,new SqlParameter("@Problem",task.Problem)
                        ,new SqlParameter("@Level",task.Level)
                        ,new SqlParameter("@Advice",task.Advice)
                        ,new SqlParameter("@ToDept",task.ToDept)
                        ,new SqlParameter("@Executor",task.CurrentExecutor)
                        ,new SqlParameter("@OffTime",task.OffTime)
                        ,new SqlParameter("@InputMan",task.Creator)
                        ,new SqlParameter("@ContactWay",task.ContactWay)
                        ,new SqlParameter("@orderType",task.OrderType)
                        ,new SqlParameter("@Phone",task.Phone)
                        ,new SqlParameter("@salesType",task.SalesType)
                        ,new SqlParameter("@userName",task.UserName)
                        ,new SqlParameter("@trueName",task.TrueName)
                        ,new SqlParameter("@address",task.Address)
                        ,new SqlParameter("@id",SqlDbType.BigInt)
                        ,new SqlParameter("@UpwardType", task.UpwardType)
                        ,new SqlParameter("@Sex", task.Sex)
                        ,new SqlParameter("@CallPhone", task.CallPhone)
                        };
                // Index 17 is the @id entry, counting from @CategoryID at 0. Inserting or removing
                // a parameter before @id shifts this index, and the same index is read back below.
                pms[17].Direction = ParameterDirection.Output;
                SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.StoredProcedure, sql, pms);
                // The id must be read after ExecuteNonQuery returns, because only then has the
                // procedure filled the output parameter. A DBNull output turns into an empty
                // string here.
                id = pms[17].Value.ToString();

                // A null list skips suggestions entirely, and an empty list inserts nothing.
                if (task.ProductSuggests != null)
                {
                    string suggestSql;
                    foreach (CsWorkProductSuggest cps in task.ProductSuggests)
                    {
                        // The INSERT has no column list, so the seven values must match
                        // OrderTaskProductSuggest's column order exactly.
                        suggestSql = "Insert into OrderTaskProductSuggest Values(@TaskId,@ProductCode,@ProductName,@SuitId,@SuitName,@Size,@Remark)";

                        // Each suggestion row is keyed by the id just returned, so it belongs to
                        // the task created above.
                        SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, suggestSql, GetProductSuggestParameters(id, cps));
                    }
                }

                // Complete is called once, after the task row and every suggestion row have been
                // written.
                _uw.Complete();
            }
            return id;
        }

        /// <summary>
        /// Creates an exceptional-order task through a stored procedure and returns the value of
        /// its sixth parameter as a string.
        /// </summary>
        public string ExceptionalOrderInsert(long formCode, int typeID, string problem)
        {
            sql = "ProcOrderTaskInsertExceptionalOrder";
            // The cached set is looked up by procedure name. Indexes 0 to 5 follow the procedure's
            // declaration order: form code, type, problem, operator, trace text, and then the
            // value returned.
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, sql);
            pms[0].Value =formCode;
            pms[1].Value = typeID;
            pms[2].Value = problem;
            // The operator is the fixed literal "系统" instead of a caller-supplied name.
            pms[3].Value = "系统";
            //插入缺货调换投诉初始化轨迹(组合销售等)
            pms[4].Value = "组合销售,部分商品缺货";
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);
            // This is read only after the call has completed, once the procedure has written it.
            return pms[5].Value.ToString();
        }

        //库存不符
        public void StockDiffInsert(long formCode, string problem, string oper, string ip)
        {
            // Records a stock-difference task for an order. Form code, problem, operator and IP
            // fill the first four cached parameters in order.
            sql = "ProcOrderTaskInsertStockDiff";

            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.sql);

            param[0].Value = formCode;
            param[1].Value = problem;
            param[2].Value = oper;
            param[3].Value = ip;

            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, param);
        }

        //判断订单是否存在库存不符的投诉
        public bool IsStockDiff(long formCode)
        {
            // formCode is a long, so formatting it into the text yields only digits. A task counts
            // only when it has typeid 60 and a TaskStatus other than 20 or -1.
            sql = string.Format("Select 1 from OrderTask Where FormCode={0} and typeid=60 and (TaskStatus<>20 and TaskStatus<>-1) ", formCode);
            object result = SqlHelper.ExecuteScalar(this.connString, CommandType.Text, sql);

            // ExecuteScalar returns null when no row matches, which gives false. When a row
            // exists, the selected 1 converts to true.
            return result != null && Convert.ToBoolean(result);
        }

        /// <summary>
        /// Ends an exceptional-order task. Form code and type identify it, and the operator and log
        /// text are fixed literals.
        /// </summary>
        public bool ExceptionalOrderEnd(long formcode,int typeid, string oper, string ip)
        {
            sql = "ProcOrderTaskExceptionalOrderEnd";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, sql);
            pms[0].Value = formcode;
            pms[1].Value = typeid;
            pms[2].Value = "系统";
            pms[3].Value = "订单拦截完成";
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);
            // The fifth cached parameter carries the procedure's result and is converted with
            // Convert.ToBoolean.
            return Convert.ToBoolean(pms[4].Value);
        }

        public bool Update(CSWorkInfo task, string oper)
        {
            bool rs;
            using (IUnitOfWork _uw = Selnotec.Common.ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                sql = "ProcOrderTaskUpdateEx2";
                SqlParameter[] pms = new SqlParameter[]{
		                new SqlParameter("@id",task.ID)
			            ,new SqlParameter("@CategoryID",task.CategoryID)
			            ,new SqlParameter("@Title",task.Title)
                        ,new SqlParameter("@FormCode",task.FormCode)
                        ,new SqlParameter("@Problem",task.Problem)
                        ,new SqlParameter("@Level",task.Level)
                        ,new SqlParameter("@Advice",task.Advice)
                        ,new SqlParameter("@ToDept",task.ToDept)
                        ,new SqlParameter("@Executor",task.CurrentExecutor)
                        ,new SqlParameter("@OffTime",task.OffTime)
                        ,new SqlParameter("@ContactWay",task.ContactWay)
                        ,new SqlParameter("@orderType",task.OrderType)
                        ,new SqlParameter("@Phone",task.Phone)
                        ,new SqlParameter("@salesType",task.SalesType)
                        ,new SqlParameter("@userName",task.UserName)
                        ,new SqlParameter("@trueName",task.TrueName)
                        ,new SqlParameter("@address",task.Address)
                        ,new SqlParameter("@oper",oper)
                        ,new SqlParameter("@rs",SqlDbType.Bit)
                        ,new SqlParameter("@UpwardType", task.UpwardType)
                        ,new SqlParameter("@Sex", task.Sex)
                        ,new SqlParameter("@CallPhone", task.CallPhone)
                        };
                // Index 18 is @rs, counting from @id at 0. It follows @oper, so reordering the
                // array changes which value is read as the result.
                pms[18].Direction = ParameterDirection.Output;
                SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.StoredProcedure, sql, pms);
                rs = Convert.ToBoolean(pms[18].Value);

                // A null ProductSuggests leaves the stored suggestions untouched.
                if (task.ProductSuggests != null)
                {
                    string deleteSql;
                    // Old rows are deleted only when the new list has entries. An empty list
                    // therefore neither deletes nor inserts, and the existing suggestions stay,
                    // while a list of 2 deletes all old rows and inserts those 2.
                    if (task.ProductSuggests.Count > 0)
                    {
                        deleteSql = string.Format("Delete From OrderTaskProductSuggest Where TaskId={0}"
                            , task.ID);
                        // The delete runs before the inserts on the same connection, so the new
                        // rows are never removed by it.
                        SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, deleteSql);
                    }
                    string suggestSql;
                    foreach (CsWorkProductSuggest cps in task.ProductSuggests)
                    {
                        suggestSql = "Insert into OrderTaskProductSuggest Values(@TaskId,@ProductCode,@ProductName,@SuitId,@SuitName,@Size,@Remark)";
                        // task.ID is passed as an object. GetProductSuggestParameters converts it
                        // to text, just as it does for the string id in Insert.
                        SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, suggestSql, GetProductSuggestParameters(task.ID, cps));
                    }
                }

                _uw.Complete();
            }
            return rs;
        }
        /// <summary>
        /// fileds is placed verbatim between SELECT and FROM, and condition is appended verbatim
        /// after the view name. Condition must therefore be a complete clause such as a WHERE.
        /// </summary>
        public DataSet ListExceptional(string fileds, string condition)
        {
            sql = "SELECT  " + fileds + " FROM View_ExceptionalOrdersEx ";
            sql += condition;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sql);
        }

        public DataSet ListExceptionalChanges(string condition)
        {
            // condition is appended straight after the view name, so it has to begin with its own
            // WHERE or ORDER BY text.
            sql = " select * from View_ExceptionalChanges " + condition;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sql);
        }

        /// <summary>
        /// Runs the execution-count procedure with task id, operator and comment in the first three
        /// cached positions.
        /// </summary>
        public void IncCounter(long taskID, string oper, string comment)
        {
            sql = "ProcOrderTaskUpdateExeCount";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.sql);
            pms[0].Value = taskID;
            pms[1].Value = oper;
            pms[2].Value = comment;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);

        }

        /// <summary>
        /// Hands a task to another executor. The fifth cached parameter is the result, cast
        /// directly to bool, so the procedure must return an actual bit value there.
        /// </summary>
        public bool UpdateExecutor(long taskID, string oper, string deliverTo, string comment)
        {
            sql = "ProcOrderTaskUpdateExecutor";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, sql);
            pms[0].Value = taskID;
            pms[1].Value = oper;
            pms[2].Value = deliverTo;
            pms[3].Value = comment;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);
            return (bool)pms[4].Value;

        }
        /// <summary>
        /// Overload that also passes a department. Its result sits at index 5 because deptID shifts
        /// the later parameters by one.
        /// </summary>
        public bool UpdateExecutor(long taskID, string oper, string deptID, string deliverTo, string comment)
        {
            sql = "ProcOrderTaskUpdateExecutorEx";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, sql);
            pms[0].Value = taskID;
            pms[1].Value = oper;
            pms[2].Value = deptID;
            pms[3].Value = deliverTo;
            pms[4].Value = comment;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);
            return (bool)pms[5].Value;

        }
        /// <summary>
        /// Same inputs as the department overload, plus a sixth input set to false. The result is
        /// read from index 6.
        /// </summary>
        public bool UpdateExecutorNotLog(long taskID, string oper, string deptID, string deliverTo, string comment)
        {
            sql = "ProcOrderTaskUpdateExecutorEx_IsOutputLog";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, sql);
            pms[0].Value = taskID;
            pms[1].Value = oper;
            pms[2].Value = deptID;
            pms[3].Value = deliverTo;
            pms[4].Value = comment;
            // This position holds the extra flag of the _IsOutputLog procedure and is always sent
            // as false by this method.
            pms[5].Value = false;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);
            return (bool)pms[6].Value;
        }
        /// <summary>
        /// Sends a task back through ProcOrderTaskUpdateBackEx, with task id, operator and comment
        /// in the first three positions.
        /// </summary>
        public void SetBack(long taskID, string oper, string comment)
        {
            sql = "ProcOrderTaskUpdateBackEx";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, sql);
            pms[0].Value = taskID;
            pms[1].Value = oper;
            pms[2].Value = comment;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);

        }
        /// <summary>
        /// Identical to SetBack except that it calls ProcOrderTaskUpdateBackEx1.
        /// </summary>
        public void SetBack1(long taskID, string oper, string comment)
        {
            sql = "ProcOrderTaskUpdateBackEx1";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, sql);
            pms[0].Value = taskID;
            pms[1].Value = oper;
            pms[2].Value = comment;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);

        }
        /// <summary>
        /// Returns the status id and name lookup as a DataTable read from the read-only connection.
        /// </summary>
        public DataTable GetStatusTable()
        {
            sql = "select StatusID,StatusName from OrderTaskStatus";
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sql).Tables[0];
        }

        public IDataReader GetModel(long taskID)
        {
            // taskID is a long, so concatenating it inserts only digits. The method returns a live
            // reader, and the caller must close it to release the connection.
            sql = "select * from View_CSWork where TaskID="+taskID;
            return SqlHelper.ExecuteReader(readOnlyConnString, CommandType.Text, sql);
        }

        //获取OrderTaskProductSuggest相关商品建议
        public IDataReader GetOrderTaskProductSuggest(long taskID)
        {
            // Returns an open reader over every suggestion row for the task. The caller is
            // responsible for closing it.
            sql = "select * from OrderTaskProductSuggest where TaskID=" + taskID;
            return SqlHelper.ExecuteReader(readOnlyConnString, CommandType.Text, sql);
        }

        public string GetStatus(long taskID)
        {
            // The task must exist. With no matching row ExecuteScalar returns null and the
            // ToString call below throws.
            sql = "select TaskStatus from OrderTask where TaskID=" + taskID;
            object o = SqlHelper.ExecuteScalar(readOnlyConnString, CommandType.Text, sql);
            return o.ToString();
        }
        public void UpdateStatus(long taskID, int status)
        {
            // The status is an int and is concatenated directly into the SET clause.
            sql = "update OrderTask set TaskStatus=" + status;

            // For an enum, GetHashCode yields its underlying integer, so this compares status with
            // the Handling and Resolved values. Handling additionally stamps LastHandleTime,
            // Resolved stamps ResolveTime, and any other value only changes TaskStatus.
            if (status == CSWorkInfo.TaskStatus.Handling.GetHashCode())
                sql += ",LastHandleTime=getdate()";
            else if (status == CSWorkInfo.TaskStatus.Resolved.GetHashCode())
                sql += ",ResolveTime=getdate()";

            // Without this WHERE clause the update would apply to every task.
            sql += " where TaskID=" + taskID;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, sql);
        }

        public void IncLevel(long taskID, int level, DateTime expireTime)
        {
            // Placeholder order differs from argument order: {0} is taskID, {1} is expireTime in
            // the sortable "s" format yyyy-MM-ddTHH:mm:ss, and {2} is level. The row changes only
            // while Level is below 5 and TaskStatus is not 10, so otherwise the call silently
            // updates nothing.
            sql = string.Format("update OrderTask set Level={2},OffTime='{1}' where TaskID={0}  and Level<5 and TaskStatus<>10",
                taskID, expireTime.ToString("s"), level);
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, sql);
        }

        public DataTable Query(string condition)
        {
            // Fixed column list over View_CSWork read with NOLOCK. The two CASE expressions
            // produce the type label and the sales-type label.
            sql = @"SELECT  TaskID,CategoryID,CategoryName,Title,FormCode,CurrentExecutor,CreateTime,LastHandleTime,TaskStatus,Level,
                    ToDept,OffTime,InputMan,ContactWay,ExecutorName,CreatorName,DeptName,StatusName,HouseCode,CompanyName ,
                    DistributeTime,ResolveTime ,case when(categoryname='其他') then parentcatename+'-'+categoryname else categoryname end  
                    类型,case SalesType when 1 then '售后' when 0 then '售前' else '其他' end as 销售类型,TraceCreateTime,TraceTime,TraceComment,TraceResult,
                    TracePerson,CreateDepName,SalesTypeName,ExecutorName1,UserTypeLevel,IsAgency,IsBlacklist,GPState,IsAgencyName,IsBlacklistName,
                    GPStateName,UserTypeLevelName,ReplyCount,CallPhone
                     FROM View_CSWork (nolock) "; //GPState, GPStateName 滚屏状态

            // A '#' splits the condition into text placed before the SELECT and text appended
            // after the FROM. For example, "X#where TaskID=1" becomes "X SELECT ... FROM
            // View_CSWork (nolock) where TaskID=1".
            int index = condition.IndexOf('#');
            // Only an index greater than 0 triggers the split. A '#' at position 0, or no '#' at
            // all, appends the whole condition unchanged after the FROM.
            if (index > 0)
            {
                sql = string.Format("{0} {1}{2}", condition.Substring(0, index), sql, condition.Substring(index + 1));
            }
            else
            {
                sql += condition;
            }
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sql).Tables[0];
        }

        public DataTable TaskQueryCSV(string condition)
        {
            // Delegates filtering to ProcOrderTaskDataOutput, passing the caller's condition as a
            // single VarChar parameter.
            sql = "ProcOrderTaskDataOutput";
            SqlParameter[] pms = new SqlParameter[] {
                new SqlParameter("@Condition", SqlDbType.VarChar) {  Value = condition },
            };

            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, pms).Tables[0];
        }

        public DataTable QueryExist(string condition)
        {
            // The fixed text ends with "and", so condition must be a bare predicate without WHERE
            // or AND. Only tasks with Taskstatus '3' are considered.
            sql = "SELECT top 1 CurrentExecutor,Createtime FROM  OrderTask where Taskstatus='3' and";
            // ORDER BY taskid desc together with top 1 returns only the newest matching task. The
            // query runs on the writable connection string.
            sql = string.Format("{0} {1} ORDER BY taskid desc ",sql, condition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }

        public void OrderTaskUpdateStatus(string TaskID, string TaskStatus)
        {
            // Both values are sent as text parameters. ToSqlText turns a null into an empty
            // string, so SQL Server has to convert that text to the column types.
            sql = "update OrderTask set TaskStatus=@TaskStatus where TaskID=@TaskID";
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, sql,
                new SqlParameter("@TaskStatus", ToSqlText(TaskStatus)),
                new SqlParameter("@TaskID", ToSqlText(TaskID)));
        }

        public DataTable QueryForExport(string condition)
        {
            // Style 120 gives yyyy-mm-dd hh:mi:ss, and varchar(10) keeps just the date part.
            // Commas in problem become full-width commas, so the content column holds no ASCII
            // comma; condition is appended after the view name.
            sql = @"select convert(varchar(10),CreateTime,120) 日期,
case when(categoryname='其他') then parentcatename+'-'+categoryname else categoryname end  
 类型 ,formcode 订单号,createtime 创建时间,replace(problem,',','，') 内容,
distributetime 分配时间,lasthandletime 处理时间,resolvetime 解决时间,StatusName 状态 from
View_CSWorkExport ";

            sql += condition;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, sql).Tables[0];
        }

        //获取执行人的email
        public string GetExecutorMail(string taskID)
        {
            // Joins the task's CurrentExecutor to Employee. Both a missing row and a NULL email
            // end up as an empty string, because DBNull.ToString returns "".
            sql = "select e.email from Employee e,OrderTask t where e.EmployeeNO=t.CurrentExecutor and TaskID=@TaskID";
            object o = SqlHelper.ExecuteScalar(this.connString, CommandType.Text, sql, new SqlParameter("@TaskID", ToSqlText(taskID)));
            return o == null ? "" : o.ToString();
        }

        //获取分配人的email
        public string GetDistributorMail(string taskID)
        {
            // Same lookup as GetExecutorMail but through the Distributor column, with the same
            // empty-string result when nothing is found.
            sql = "select e.email from  Employee e,OrderTask t where e.EmployeeNO=t.Distributor and TaskID=@TaskID";
            object o = SqlHelper.ExecuteScalar(this.connString, CommandType.Text, sql, new SqlParameter("@TaskID", ToSqlText(taskID)));
            return o == null ? "" : o.ToString();
        }

        public DataTable GetAfterSalesData(DateTime begin, DateTime end)
        {
           
            // Returns the after-sales rows for the date range and cleans the 内容 column before
            // handing them back.
            sql = "ProcGetAfterSalesData";
            SqlParameter[] pms = new SqlParameter[2];
            pms[0] = new SqlParameter("begin", SqlDbType.DateTime);
            pms[0].Value = begin;
            pms[1] = new SqlParameter("end", SqlDbType.DateTime);
            pms[1].Value = end;
            DataTable dt = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, pms).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                // The result must contain a 内容 column. Commas become full-width commas, and tabs,
                // carriage returns and line feeds become spaces, so each value stays on one line
                // with no ASCII comma.
                dr["内容"] = dr["内容"].ToString().Replace(',', '，').Replace("\t", " ").Replace("\r", " ").Replace("\n", " ");
            }
            return dt;
        }

        public void CloseExpressTimeOut(long taskID,string oper, string operName, string ip,bool isUpdateOrderStatus)
        {
            // Closes an express-timeout task. The last cached parameter tells the procedure
            // whether to update the order status as well.
            sql = "ProcOrderTaskCloseExpressTimeOut";

            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.sql);

            param[0].Value = taskID;
            param[1].Value = oper;
            param[2].Value = operName;
            param[3].Value = ip;
            param[4].Value = isUpdateOrderStatus;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, param);
        }

        public void CloseStockDiff(long taskID, string oper, string operName, string ip, string remark)
        {
            // Closes a stock-difference task with operator id, operator name, IP and remark in
            // cached positions 1 to 4.
            sql = "ProcOrderTaskCloseStockDiff";

            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.sql);

            param[0].Value = taskID;
            param[1].Value = oper;
            param[2].Value = operName;
            param[3].Value = ip;
            param[4].Value = remark;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, param);
        }

        /// <summary>
        /// 判断是否是合法的库存不符投诉
        /// </summary>
        /// <param name="taskID"></param>
        /// <returns></returns>
        public bool IsValidDiffByTaskID(long taskID)
        {
            // This local sql shadows the inherited field. Unlike the form-code variant, it does
            // not filter on typeid, so any task with a status other than 20 or -1 passes.
            string sql = string.Format("select 1 from OrderTask where TaskID={0} and TaskStatus<>20 and TaskStatus<>-1", taskID);
            object o = SqlHelper.ExecuteScalar(this.connString, CommandType.Text, sql);

            // Convert.ToBoolean returns false for a null object, so a missing row gives false
            // without an explicit null check.
            return Convert.ToBoolean(o);
        }

        /// <summary>
        /// 判断是否是合法的库存不符投诉
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public bool IsValidDiffByFormCode(long formCode)
        {
            // Same test by form code, restricted to typeid 60, matching the condition used in
            // IsStockDiff.
            string sql = string.Format("select 1 from OrderTask where formCode={0} and typeid=60 and TaskStatus<>20 and TaskStatus<>-1", formCode);

            object o = SqlHelper.ExecuteScalar(this.connString, CommandType.Text, sql);

            return Convert.ToBoolean(o);
        }

        public DataSet StatByTime(DateTime begin, DateTime end,string dept)
        {
            sql = "ProcOrderTaskStatByTime2";
            // Both the parameter cache lookup and the execution use readOnlyConnString. Begin, end
            // and department fill positions 0 to 2.
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.readOnlyConnString, sql);
            pms[0].Value = begin;
            pms[1].Value = end;
            pms[2].Value = dept;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, pms);

        }

        public DataSet StatPeopleByTime(DateTime begin, DateTime end,string dept)
        {
            // Same shape as StatByTime, but runs the per-person statistics procedure.
            sql = "ProcOrderTaskStatPeopleByTime2";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.readOnlyConnString, sql);
            pms[0].Value = begin;
            pms[1].Value = end;
            pms[2].Value = dept;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, pms);

        }
        public void TaskTraceUpdate(int TaskID, int IsTrace, DateTime TraceTime, string TraceComment, string oper)
        {
            // Sets the trace flag, trace time and comment on a task, recording the operator in the
            // fifth position.
            sql = "ProcOrderTaskTraceUpdate";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.sql);
            pms[0].Value = TaskID;
            pms[1].Value = IsTrace;
            pms[2].Value = TraceTime;
            pms[3].Value = TraceComment;
            pms[4].Value = oper;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);

        }
        public void TaskTraceEnd(int TaskID, string TraceResult, string oper)
        {
            // Ends tracing with a result text and operator, in cached positions 1 and 2.
            sql = "ProcOrderTaskTraceEnd";
            SqlParameter[] pms = SqlHelperParameterCache.GetSpParameterSet(this.connString, this.sql);
            pms[0].Value = TaskID;
            pms[1].Value = TraceResult;
            pms[2].Value = oper;
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, sql, pms);

        }

        /// <summary>
        /// Returns true only when the task exists and IsTrace is neither NULL nor "0". For example,
        /// an IsTrace of 1 gives true.
        /// </summary>
        public bool CheckTraceSign(string TaskID)
        {
            sql = "SELECT * FROM  OrderTask where TaskID=@TaskID";
            // TaskID goes through ToSqlText, so a null id becomes "" and simply matches no row.
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@TaskID", ToSqlText(TaskID))).Tables[0];
            if (dt.Rows.Count > 0)
            {
                if (Convert.IsDBNull(dt.Rows[0]["IsTrace"]))
                {
                    return false;
                }
                else
                {
                    if (dt.Rows[0]["IsTrace"].ToString() == "0")
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Phone-sale, front-service and web-service call-backs share one query. The only
        /// difference between them is the employee list passed in.
        /// </summary>
        public DataTable GetPhoneSaleCallBackData(DateTime begin, DateTime end, string queryString, string phoneSaleEmployees, string complainingEmployees)
        {
            return GetCallBackData(begin, end, queryString, phoneSaleEmployees, complainingEmployees);
        }

        public DataTable GetFrontServiceCallBackData(DateTime begin, DateTime end, string queryString, string frontServiceEmployees, string complainingEmployees)
        {
            return GetCallBackData(begin, end, queryString, frontServiceEmployees, complainingEmployees);
        }

        public DataTable GetWebServiceCallBackData(DateTime begin, DateTime end, string queryString, string webServiceEmployees, string complainingEmployees)
        {
            return GetCallBackData(begin, end, queryString, webServiceEmployees, complainingEmployees);
        }

        /// <summary>
        /// employees and complainingEmployees are inserted verbatim inside IN(...), so each must
        /// already be SQL list text such as quoted, comma-separated codes.
        /// </summary>
        private DataTable GetCallBackData(DateTime begin, DateTime end, string queryString, string employees, string complainingEmployees)
        {
            StringBuilder builder = new StringBuilder();
            // Base rows are tasks entered by the given employees with status -1, 3 or 10 and a
            // createTime inside the range, both ends inclusive.
            builder.Append(string.Format("Select inputMan as 录入工号,employeeName as 录入人,ot.taskID as 事件编号,ot.title as 工单标题,formCode as 订单号,phone as 来电号码,createTime as 录入时间 From OrderTask(nolock) ot" +
                       " Left Join Employee(nolock) e On ot.inputMan=e.EmployeeNo" +
                       " Where inputMan in({0})" +
                       " and (taskStatus=-1 or taskStatus=3 or taskStatus=10) and createTime>='{1}' and createTime<='{2}'", employees, begin.ToString("s"), end.ToString("s")));

            // First subquery: tasks with status -1 whose log has an action containing 人工关闭
            // performed by an operator outside complainingEmployees.
            string closedTasks = string.Format("Select distinct ot.taskid From ordertask(nolock) ot" +
                       " Left Join ordertasklog(nolock) ol On ot.taskid=ol.taskid" +
                       " Where taskStatus=-1 and ActionDesp like '%人工关闭%'and createTime>='{0}' and createTime<='{1}' and oper not in({2})", begin.ToString("s"), end.ToString("s"), complainingEmployees);

            // Second subquery: tasks in the same statuses whose log shows a hand-off to someone
            // outside complainingEmployees, or that have log rows with no deliverto.
            string deliveredTasks = string.Format("Select distinct ot.taskid From ordertask(nolock) ot" +
                       " Left Join ordertasklog(nolock) ol On ot.taskid=ol.taskid" +
                       " Where (taskStatus=-1 or taskStatus=3 or taskStatus=10) and createTime>='{0}' and createTime<='{1}' and ( deliverto not in({2}) or deliverto is null )", begin.ToString("s"), end.ToString("s"), complainingEmployees);

            // A base row is kept when it appears in either subquery. The subqueries use the same
            // date window as the outer query.
            builder.Append(string.Format(" and ( taskid in({0}) or taskid in({1}) )", closedTasks, deliveredTasks));

            if (!string.IsNullOrEmpty(queryString))
            {
                // queryString is appended before ORDER BY, so it must start with its own " and
                // ..." predicate.
                builder.Append(queryString);
            }
            builder.Append(" Order by inputMan");
            return SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.Text, builder.ToString()).Tables[0];
        }

        public DataTable GetSyntheticServiceCallBackData(DateTime begin, DateTime end, string queryString, string syntheticServiceEmployees, string complainingEmployees)
        {
            StringBuilder builder = new StringBuilder();
            // DISTINCT is needed because the join to ordertasklog repeats each task once per log
            // row.
            builder.Append("Select distinct inputMan as 录入工号,employeeName as 录入人,ot.taskID as 事件编号,ot.title as 工单标题,formCode as 订单号,phone as 来电号码,createTime as 录入时间 From OrderTask(nolock) ot");
            builder.Append(" Left Join ordertasklog(nolock) l on ot.taskid = l.taskid");
            builder.Append(" Left Join Employee(nolock) e On ot.inputMan=e.EmployeeNo");
            builder.Append(string.Format(" Where inputMan in({0})", syntheticServiceEmployees));
            builder.Append(string.Format(" and (taskStatus=-1 or taskStatus=3 or taskStatus=10) and createTime>='{0}' and createTime<='{1}'", begin.ToString("s"), end.ToString("s")));

            string closedTasks = string.Format("Select distinct ot.taskid From ordertask(nolock) ot" +
                       " Left Join ordertasklog(nolock) ol On ot.taskid=ol.taskid" +
                       " Where taskStatus=-1 and ActionDesp like '%人工关闭%' and createTime>='{0}' and createTime<='{1}' and oper not in({2})", begin.ToString("s"), end.ToString("s"), complainingEmployees);

            string deliveredTasks = string.Format("Select distinct ot.taskid From ordertask(nolock) ot" +
                       " Left Join ordertasklog(nolock) ol On ot.taskid=ol.taskid" +
                       " Where (taskStatus=-1 or taskStatus=3 or taskStatus=10) and createTime>='{0}' and createTime<='{1}' and ( deliverto not in({2}) or deliverto is null )", begin.ToString("s"), end.ToString("s"), complainingEmployees);

            // Third subquery: tasks in which the synthetic-service employees themselves logged a
            // close, handled or resolved action.
            string handledTasks = string.Format("Select distinct ot.taskid From ordertask(nolock) ot" +
                       " Left Join ordertasklog(nolock) ol On ot.taskid=ol.taskid" +
                       " Where (taskStatus=-1 or taskStatus=3 or taskStatus=10) and (ActionDesp like '%人工关闭%' or ActionDesp like '%已处理%' or ActionDesp like '%已解决%') and createTime>='{0}' and createTime<='{1}' and oper in({2})", begin.ToString("s"), end.ToString("s"), syntheticServiceEmployees);

            // These subqueries use the alias-qualified ot.taskid, because the outer query now
            // joins ordertasklog, which also has a taskid column.
            builder.Append(string.Format(" and ( ot.taskid in({0}) or ot.taskid in({1}) or ot.taskid in({2}))", closedTasks, deliveredTasks, handledTasks));

            if (!string.IsNullOrEmpty(queryString))
            {
                builder.Append(queryString);
            }
            builder.Append(" Order by inputMan");
            return SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.Text, builder.ToString()).Tables[0];
        }

        public DataTable GetComplainingCallBackData(DateTime begin, DateTime end, string queryString, string complainingEmployees)
        { 
            StringBuilder builder = new StringBuilder();
            // One row per task and closing operator, with the latest log time as the close time.
            builder.Append("Select oper as 关闭工号,employeeName as 关闭人,o.taskid as 事件编号,title as 工单标题,formCode as 订单号,phone as 来电号码,max(logtime) as 关闭时间 From ordertask(nolock) o");
            builder.Append(" Left Join ordertasklog(nolock) l on o.taskid = l.taskid");
            builder.Append(" Left Join employee(nolock) e on l.oper=e.employeeno");
            builder.Append(" Where (o.taskstatus = 3 or o.taskstatus = 10 or o.taskStatus=-1)");
            // The WHERE combines two alternatives: log entries by complaining employees inside the
            // range, or tasks those employees entered inside the range. The parentheses opened
            // here close two appends later.
            builder.Append(string.Format(" and (( logTime>='{0}' and logTime<='{1}'" , begin.ToString("s"),end.ToString("s")));
            builder.Append(string.Format(" and Oper in({0}))",complainingEmployees));
            builder.Append(string.Format(" or ( inputMan in({0})", complainingEmployees));
            builder.Append(string.Format(" and createTime>='{0}' and createTime<='{1}'))", begin.ToString("s"), end.ToString("s")));
            if (!string.IsNullOrEmpty(queryString))
            {
                // queryString lands after both alternatives and before GROUP BY, so it must start
                // with " and ..." and then applies to the whole OR.
                builder.Append(queryString);
            }
            // The grouping covers every non-aggregated output column. Without it, max(logtime)
            // would not be a valid query.
            builder.Append(" group by o.taskid,oper,employeeName,title,formCode,phone");
            builder.Append(" order by oper");
            return SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.Text, builder.ToString()).Tables[0];
        }

        public DataTable GetEmployeeNoByGroupNo(string groupNo)
        {
            // Only rows with isDelete=0 count, so group members removed by
            // DeleteDeptGroupEmployees are excluded.
            string groupSql = "select employeeNo from deptGroup where isDelete=0 and groupNo=@GroupNo";
            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, groupSql, new SqlParameter("@GroupNo", ToSqlText(groupNo))).Tables[0];
        }


        public DataSet PagingByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages)
        {
            // The stored procedure applies the condition and paging, and reports the total record
            // and page counts through the two InputOutput parameters.
            sql = "ProcTaskFormPagingByCondition";
            SqlParameter records_parm = new SqlParameter("@records", System.Data.SqlDbType.Int);
            records_parm.Direction = ParameterDirection.InputOutput;
            SqlParameter pages_parm = new SqlParameter("@pages", System.Data.SqlDbType.Int);
            pages_parm.Direction = ParameterDirection.InputOutput;

            SqlParameter[] pms = new SqlParameter[]{
                                   new SqlParameter("@condition"     , pCondition),
                                   new SqlParameter("@pageSize"  , pageSize),
                                   new SqlParameter("@pageNo"   , pageNo),
		                            records_parm,pages_parm
		             };

            DataSet ds = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, pms);
            // Both counts are read after execution. A DBNull becomes 0, so callers get 0 records
            // and 0 pages instead of an exception.
            records = records_parm.Value == DBNull.Value ? 0 : Convert.ToInt32(records_parm.Value);
            pages = pages_parm.Value == DBNull.Value ? 0 : Convert.ToInt32(pages_parm.Value);
            return ds;
        }

        //商品建议的插入参数
        private static SqlParameter[] GetProductSuggestParameters(object taskId, CsWorkProductSuggest cps)
        {
            return new SqlParameter[]{
                new SqlParameter("@TaskId", ToSqlText(taskId)),
                new SqlParameter("@ProductCode", ToSqlText(cps.ProductCode)),
                new SqlParameter("@ProductName", ToSqlText(cps.ProductName)),
                new SqlParameter("@SuitId", ToSqlText(cps.SuitId)),
                new SqlParameter("@SuitName", ToSqlText(cps.SuitName)),
                new SqlParameter("@Size", ToSqlText(cps.Size)),
                new SqlParameter("@Remark", ToSqlText(cps.Remark))
            };
        }

        //空值按空字符串处理
        private static object ToSqlText(object value)
        {
            // Maps null to an empty string and everything else to its ToString text, so a
            // SqlParameter never receives a null Value here.
            return value == null ? string.Empty : value.ToString();
        }

        //逗号分隔的值(可带单引号)转为IN参数列表
        private static string BuildInParameters(string values, string prefix, List<SqlParameter> pms)
        {
            // Splits a comma list into one named parameter per element. For example, "'a', 'b'"
            // with prefix "TaskId" adds @TaskId0='a' and @TaskId1='b', and returns
            // "@TaskId0,@TaskId1" for the IN list.
            string[] array = values.Split(',');
            string[] names = new string[array.Length];
            for (int i = 0; i < array.Length; i++)
            {
                names[i] = "@" + prefix + i;
                // Surrounding spaces are trimmed first, then single quotes, so both quoted and
                // unquoted lists produce the same values. An empty input string still yields one
                // parameter with an empty value.
                pms.Add(new SqlParameter(names[i], array[i].Trim().Trim('\'')));
            }
            return string.Join(",", names);
        }

        /// <summary>
        /// 为领取人员分配最多五个待分配的投诉工单
        /// </summary>
        /// <param name="toEmployeeId">领取人员ID</param>
        /// <returns>-2 分配异常，-1 无可分配的投诉工单，0 已达处理上限，N 分配的工单数目</returns>
        public int GetFiveComplaintTask(string toEmployeeId)
        {
            // Claims up to five tasks for an employee in one unit of work. The return codes: -2
            // means any exception, -1 means no candidate tasks, 0 means no remaining capacity, and
            // otherwise it is the number of tasks claimed.
            int result;
            try
            {
                using (IUnitOfWork _uw = Selnotec.Common.ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
                {
                    // Remaining capacity is 15 minus the employee's open tasks (GetTaskSource 1,
                    // status 1 or 2). For example, 12 open tasks gives 3.
                    this.sql = string.Format(@"select {0}-count(taskId) from ordertask(nolock) where CurrentExecutor=@Executor and GetTaskSource=1 and TaskStatus in(1,2)",15);
                    int taskUnterminated = Convert.ToInt32(SqlHelper.ExecuteScalar(this.CurrentConnection,
                                                                       CommandType.Text, sql, new SqlParameter("@Executor", ToSqlText(toEmployeeId))));
                    // Returning here leaves the scope without calling Complete, so nothing is
                    // committed, and nothing has been written yet anyway.
                    if (taskUnterminated == 0)
                    {
                        return 0;
                    }
                    

                    //每次最多领取5个工单
                    int sumNumber = taskUnterminated < 5 ? taskUnterminated : 5;

                    // Candidates are tasks in status 0 or 1 whose executor is the fixed literal
                    // code. There is no ORDER BY, so the server decides which ones are taken.
                    sql = string.Format("select top {0} taskId from ordertask(nolock) where currentexecutor='{1}' and taskstatus in (0,1)", sumNumber, "05691");
                    DataTable dt = SqlHelper.ExecuteDataset(this.CurrentConnection, CommandType.Text, sql).Tables[0];
                    if (dt != null && dt.Rows.Count > 0)
                    {
                        string taskId;
                        foreach (DataRow drSingleTask in dt.Rows)
                        {
                            taskId = drSingleTask["taskId"].ToString();
                            //更新Task信息
                            sql = string.Format("update orderTask set CurrentExecutor=@Executor,DistributeTime=getdate(),TaskStatus=1,GetTaskSource=1 where taskId={0}",
                                taskId);
                            // Setting status 1 and GetTaskSource 1 makes each claimed task count
                            // toward the capacity query on the next call.
                            SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, this.sql, new SqlParameter("@Executor", ToSqlText(toEmployeeId)));

                            //插入操作日志
                            sql =
                                string.Format("insert into ordertasklog values({0},@Executor,@Executor,'{1}','系统自动分配',getdate(),'')", taskId,
                                              "领取投诉工单");
                            SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, this.sql, new SqlParameter("@Executor", ToSqlText(toEmployeeId)));
                        }

                        // The result is the number of rows actually selected, which can be fewer
                        // than sumNumber.
                        result = dt.Rows.Count;
                    }
                    else
                        return -1;

                    _uw.Complete();
                }
            }
            catch
            {
                // Any exception, including one from disposing the unit of work, is swallowed and
                // reported as -2.
                return -2;
            }

            return result;
        }

        /// <summary>
        /// 通过工单ID取得工单备注记录
        /// </summary>
        /// <param name="taskIds"></param>
        /// <returns></returns>
        public DataTable GetCommentsByTaskIds(string taskIds)
        {
            StringBuilder builder = new StringBuilder();
            // An empty or null list returns null rather than an empty table, so callers must check
            // for null.
            if (string.IsNullOrEmpty(taskIds))
                return null;
            builder.Append("select taskId,logTime,oper,e.employeeName,Comment,actiondesp");
            builder.Append(" from ordertasklog(nolock) o");
            builder.Append(" left join employee(nolock) e on o.oper=e.employeeno");
            List<SqlParameter> pms = new List<SqlParameter>();
            // The ids become @TaskId0, @TaskId1 and so on, and only log rows whose action mentions
            // a reply or handling are returned.
            builder.AppendFormat(" where taskid in({0})", BuildInParameters(taskIds, "TaskId", pms));
            builder.Append(" and ( actiondesp like '%回复%' or actiondesp like '%已处理%')");
            return SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.Text, builder.ToString(), pms.ToArray()).Tables[0];
        }

        /// <summary>
        /// 通过工单ID取得商品建议记录
        /// </summary>
        /// <param name="taskIds"></param>
        /// <returns></returns>
        public DataTable GetProductSuggestByTaskIds(string taskIds)
        {
            StringBuilder builder = new StringBuilder();
            // Returns null for an empty or null list, just like GetCommentsByTaskIds.
            if (string.IsNullOrEmpty(taskIds))
                return null;
            builder.Append("select taskId,brand,dbo.GetCategoryName(c.categoryCode) categoryName,ots.productName");
            builder.Append(" from OrderTaskProductSuggest(nolock) ots");
            builder.Append(" left join clothes(nolock) c on ots.productCode=c.clothesCode");
            builder.Append(" left join product(nolock) p on c.productCode=p.productCode");
            builder.Append(" left join brand(nolock) b on p.brandId=b.brandId");
            List<SqlParameter> pms = new List<SqlParameter>();
            // Rows with an empty productCode are skipped. The brand comes through three left
            // joins, so it is NULL when any link is missing.
            builder.AppendFormat(" where len(ots.productCode)>0 and taskid in({0})", BuildInParameters(taskIds, "TaskId", pms));
            return SqlHelper.ExecuteDataset(this.readOnlyConnString,CommandType.Text,builder.ToString(), pms.ToArray()).Tables[0];
        }

        /// <summary>
        /// 取得所有分组明细
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllDeptGroupEmployees()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("select groupNo,codeDesc,d.employeeNo,employeeName from deptgroup(nolock) d");
            builder.Append(" left join employee(nolock) e on d.employeeNo=e.employeeNo");
            // The codeType filter sits in the join condition, so a group without a matching
            // description still appears, with a NULL codeDesc.
            builder.Append(" left join statusCodeInfo(nolock) s on d.groupNo=s.codeNo and codeType='呼叫中心分组'");
            builder.Append(" where isDelete=0");
            builder.Append(" order by groupNo,employeeNo");
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, builder.ToString()).Tables[0];
        }

        /// <summary>
        /// 取得呼叫中心所以分组
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllDeptGroup()
        {
            StringBuilder builder = new StringBuilder();
            // The group list comes from statuscodeinfo, ordered by code number.
            builder.Append("select codeNo,codeDesc from statuscodeinfo where codeType='呼叫中心分组' order by codeNo");
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, builder.ToString()).Tables[0];
        }

        /// <summary>
        /// 通过人员编号取得工号
        /// </summary>
        /// <param name="employeeIds"></param>
        /// <returns></returns>
        public DataTable GetDeptGroupEmployeesByEmployeeIds(string employeeIds) 
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("select employeeNo from deptgroup(nolock) d");
            List<SqlParameter> pms = new List<SqlParameter>();
            // This query does not filter on isDelete, so soft-deleted members also match.
            builder.AppendFormat(" where employeeNo in({0})", BuildInParameters(employeeIds, "EmployeeNo", pms));
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, builder.ToString(), pms.ToArray()).Tables[0];
        }

        /// <summary>
        /// 新增分组人员
        /// </summary>
        /// <param name="employeeIds"></param>
        /// <param name="groupNo"></param>
        /// <param name="creatorId"></param>
        public void InsertDeptGroupEmployees(string employeeIds,string groupNo,string creatorId)
        {
            using (IUnitOfWork _uw = Selnotec.Common.ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // The ids are split on commas without trimming, so spaces or quotes remain part of
                // each employee number. A repeated id is inserted twice.
                string[] array = employeeIds.Split(',');
                string employeeId;
                string sql;
                foreach (string singleEmployeeId in array)
                {
                    employeeId = singleEmployeeId;
                    // The positional insert sets the last three columns to NULL, NULL and 0, and
                    // the final 0 matches the isDelete=0 filter used by the group queries.
                    sql = "Insert Into DeptGroup Values(@GroupNo,@EmployeeNo,@Creator,getdate(),NULL,NULL,0)";
                    SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, sql,
                        new SqlParameter("@GroupNo", ToSqlText(groupNo)),
                        new SqlParameter("@EmployeeNo", ToSqlText(employeeId)),
                        new SqlParameter("@Creator", ToSqlText(creatorId)));
                }
                // Complete runs only after every member has been inserted, so a failure midway
                // never reaches it.
                _uw.Complete();
            }
        }

        /// <summary>
        /// 更新分组人员
        /// </summary>
        /// <param name="employeeIds"></param>
        /// <param name="groupNo"></param>
        /// <param name="updatorId"></param>
        public void UpdateDeptGroupEmployees(string employeeIds, string groupNo, string updatorId)
        {
            string sql;
            sql = "Update deptgroup set groupNo=@GroupNo,updater=@Updater,updatetime=getdate() Where employeeno in ({0})";
            List<SqlParameter> pms = new List<SqlParameter>();
            // {0} is replaced by the generated @EmployeeNo names. The group and updater parameters
            // are added afterward, which is fine because SqlClient binds them by name.
            sql = string.Format(sql, BuildInParameters(employeeIds, "EmployeeNo", pms));
            pms.Add(new SqlParameter("@GroupNo", ToSqlText(groupNo)));
            pms.Add(new SqlParameter("@Updater", ToSqlText(updatorId)));
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, sql, pms.ToArray());
        }

        /// <summary>
        /// 删除分组人员
        /// </summary>
        /// <param name="employeeIds"></param>
        /// <param name="updatorId"></param>
        public void DeleteDeptGroupEmployees(string employeeIds, string updatorId)
        {
            string sql;
            // Deletion is soft: it sets isDelete=1 and records the updater and time, so the rows
            // remain in the table.
            sql = "Update deptgroup set isDelete=1,updater=@Updater,updatetime=getdate() Where employeeno in ({0})";
            List<SqlParameter> pms = new List<SqlParameter>();
            sql = string.Format(sql, BuildInParameters(employeeIds, "EmployeeNo", pms));
            pms.Add(new SqlParameter("@Updater", ToSqlText(updatorId)));
            SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, sql, pms.ToArray());
        }
    }
}
