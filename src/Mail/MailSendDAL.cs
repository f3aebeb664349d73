/*
 * Stores, lists and looks up sent mail, and creates order tasks raised from mail. Inserts, deletes
 * and restores call stored procedures whose parameters are derived from the procedure and filled
 * by position. Paged lists and searches build a WHERE string, double single quotes through
 * EscapeSql and pass the string to a shared paging helper; single-row lookups use parameterized
 * SELECTs. AddOrderTask is the only multi-statement write: it inserts a task and then its product
 * suggestions on the unit of work's connection. GetMailSend shows rows with status '1' and
 * GetMailSendDeleteList shows rows with status '2'.
 */
namespace Selnotec.ERP.DAL.Mail
{
    using Microsoft.ApplicationBlocks.Data;
    using System;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    public class MailSendDAL : DalBase
    {
        public void AddMailSend(int MailID, string MailFrom, string MailFromName, string MailTo, string Subject, string BodyText, string CustomerType, int TemplateID, int TaskID, string CreatePerson, string bcc, string bccBodyText)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcMailSendInsert2";
            // Slots 0–11 follow the declared parameter order of ProcMailSendInsert2. Reordering
            // that procedure's parameters would silently assign values to the wrong fields.
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = MailID;
            parameterValues[1].Value = MailFrom;
            parameterValues[2].Value = MailFromName;
            parameterValues[3].Value = MailTo;
            parameterValues[4].Value = Subject;
            parameterValues[5].Value = BodyText;
            parameterValues[6].Value = CustomerType;
            parameterValues[7].Value = TemplateID;
            parameterValues[8].Value = TaskID;
            parameterValues[9].Value = CreatePerson;
            parameterValues[10].Value = bcc;
            parameterValues[11].Value = bccBodyText;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        /// <summary>
        /// The task insert and the suggestion inserts share the unit of work taken from the service
        /// locator. Both run on base.CurrentConnection rather than on a fresh connection from
        /// connString.
        /// </summary>
        public int AddOrderTask(int TaskId, string CategoryID, string Title, long FormCode, string Problem, int Level, string ToDept, string InputMan, string UpwardType, string UserName, string UserTrueName, string Address, string Phone, string CurrentExecutor, string OffTime, string Advice, string SalesType, string Sex, string Email, int orderType, System.Collections.Generic.List<Selnotec.ERP.Model.CS.CsWorkProductSuggest> productSuggests)
        {
            SqlParameter[] parameterValues;
            string str;
            using (Selnotec.Domain.Repository.IUnitOfWork work = Selnotec.Common.ServiceLocator.GetObject<Selnotec.Domain.Repository.IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(Selnotec.Services.UnitOfWorkDefinition.DefaultDefinition))
            {
                base.CmdText = "ProcMailOrderTaskInsert1";
                parameterValues = new SqlParameter[] { new SqlParameter("@id", TaskId), new SqlParameter("@CategoryID", CategoryID), new SqlParameter("@Title", Title), new SqlParameter("@FormCode", FormCode), new SqlParameter("@Problem", Problem), new SqlParameter("@Level", Level), new SqlParameter("@ToDept", ToDept), new SqlParameter("@InputMan", InputMan), new SqlParameter("@UpwardType", UpwardType), new SqlParameter("@UserName", UserName), new SqlParameter("@UserTrueName", UserTrueName), new SqlParameter("@Address", Address), new SqlParameter("@Phone", Phone), new SqlParameter("@CurrentExecutor", CurrentExecutor), new SqlParameter("@OffTime", OffTime), new SqlParameter("@Advice", Advice), new SqlParameter("@SalesType", SalesType), new SqlParameter("@Sex", Sex), new SqlParameter("@Email", Email), new SqlParameter("@OrderType", orderType) };
                // @id is switched to Output so that the procedure's new task ID can be read back
                // once the call returns.
                parameterValues[0].Direction = ParameterDirection.Output;
                SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.StoredProcedure, base.CmdText, parameterValues);
                // The new ID is kept as a string because it is reused as @TaskId for each
                // suggestion row. A NULL output becomes an empty string here, which makes the
                // final Convert.ToInt32 throw.
                str = parameterValues[0].Value.ToString();
                // A null list skips the suggestion inserts, and an empty list also inserts
                // nothing.
                if (productSuggests != null)
                {
                    foreach (Selnotec.ERP.Model.CS.CsWorkProductSuggest suggest in productSuggests)
                    {
                        // The INSERT has no column list, so the seven values must match the
                        // OrderTaskProductSuggest column order exactly. Convert.ToString turns a
                        // null field into an empty string, not a NULL.
                        string sql = "Insert into OrderTaskProductSuggest Values(@TaskId,@ProductCode,@ProductName,@SuitId,@SuitName,@Size,@Remark)";
                        SqlParameter[] suggestParameters = new SqlParameter[] { new SqlParameter("@TaskId", str), new SqlParameter("@ProductCode", Convert.ToString((object)suggest.ProductCode)), new SqlParameter("@ProductName", Convert.ToString((object)suggest.ProductName)), new SqlParameter("@SuitId", Convert.ToString((object)suggest.SuitId)), new SqlParameter("@SuitName", Convert.ToString((object)suggest.SuitName)), new SqlParameter("@Size", Convert.ToString((object)suggest.Size)), new SqlParameter("@Remark", Convert.ToString((object)suggest.Remark)) };
                        SqlHelper.ExecuteNonQuery(base.CurrentConnection, CommandType.Text, sql, suggestParameters);
                    }
                }
                // Complete is reached only when every insert has succeeded. An exception skips it,
                // and the using block then disposes the unit of work without it being completed.
                work.Complete();
            }
            // The conversion happens after the using block, so the ID is returned only after the
            // unit of work has been disposed.
            return Convert.ToInt32(str);
        }

        public void DeleteMailSend(int MailSendID, string UserCode, string UserName)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcMailSendDelete";
            // This uses the same positional pattern as the other procedure calls: slot 0 takes the
            // mail send ID, and slots 1–2 take the acting user's code and name.
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = MailSendID;
            parameterValues[1].Value = UserCode;
            parameterValues[2].Value = UserName;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public void ForeverDeleteMailSend(int MailSendID, string UserCode, string UserName)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcMailSendForeverDelete";
            // This differs from DeleteMailSend only in the procedure it calls; both send the same
            // three values.
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = MailSendID;
            parameterValues[1].Value = UserCode;
            parameterValues[2].Value = UserName;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public void RestoreMailSendReceive(int MailID, string UserCode, string UserName)
        {
            SqlParameter[] parameterValues;
            base.CmdText = "ProcMailSendRestore";
            // Slot 0 receives a MailID here, unlike the MailSendID passed by the two delete
            // methods.
            parameterValues = SqlHelperParameterCache.GetSpParameterSet(base.connString, base.CmdText);
            parameterValues[0].Value = MailID;
            parameterValues[1].Value = UserCode;
            parameterValues[2].Value = UserName;
            SqlHelper.ExecuteNonQuery(base.connString, CommandType.StoredProcedure, base.CmdText, parameterValues);
        }

        public DataSet GetMailSend(string MailFrom, Selnotec.ERP.Common.Data.PagingInfo mPage)
        {
            string str;
            string tbName = "MailSend";
            str = "*";
            string orderby = " order by SendDate desc";
            // The sender is embedded as a quoted literal, so a value of it's becomes 'it''s' after
            // EscapeSql. A null MailFrom concatenates as empty text, which gives MailFrom=''.
            string condition = " where MailFrom='" + EscapeSql(MailFrom) + "' and MailSendStatus='1'";
            return Selnotec.ERP.Common.Data.SqlServer.PagingByCondition(base.connString, str, tbName, orderby, condition, mPage);
        }

        public DataSet GetMailSendDeleteList(string MailFrom, Selnotec.ERP.Common.Data.PagingInfo mPage)
        {
            string str;
            string tbName = "MailSend";
            str = "*";
            string orderby = " order by SendDate desc";
            // This is the same query as GetMailSend except for status '2', so the two lists split
            // the sender's mail by MailSendStatus.
            string condition = " where MailFrom='" + EscapeSql(MailFrom) + "' and MailSendStatus='2'";
            return Selnotec.ERP.Common.Data.SqlServer.PagingByCondition(base.connString, str, tbName, orderby, condition, mPage);
        }

        public string GetBodyText(int MailSendID)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("select * from MailSend where MailSendID=@MailSendID");
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@MailSendID", SqlDbType.Int, 4) };
            commandParameters[0].Value = MailSendID;
            DataSet set = SqlHelper.ExecuteDataset(base.connString, CommandType.Text, builder.ToString(), commandParameters);
            // When no row matches, the result is an empty string. A NULL BodyText also becomes an
            // empty string through DBNull's ToString.
            if (set.Tables[0].Rows.Count > 0)
            {
                return set.Tables[0].Rows[0]["BodyText"].ToString();
            }
            return "";
        }

        public string GetMailID(int MailSendID)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append("select * from MailSend where MailSendID=@MailSendID");
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@MailSendID", SqlDbType.Int, 4) };
            commandParameters[0].Value = MailSendID;
            DataSet set = SqlHelper.ExecuteDataset(base.connString, CommandType.Text, builder.ToString(), commandParameters);
            if (set.Tables[0].Rows.Count > 0)
            {
                // The MailID is returned as text, or as an empty string when no row matches, so
                // callers must parse it themselves.
                return set.Tables[0].Rows[0]["MailID"].ToString();
            }
            return "";
        }

        public DataSet SearchOrderForm(string FormCode)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(" SELECT *FROM dbo.OrderForm WHERE FormCode=@FormCode");
            // @FormCode is sized as VarChar(50), so a longer FormCode is truncated to 50
            // characters when sent.
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, builder.ToString(), new SqlParameter[] { new SqlParameter("@FormCode", SqlDbType.VarChar, 50) { Value = FormCode } });
        }

        /// <summary>
        /// Each non-blank filter is appended as a condition, and only the first one lacks the
        /// leading "and". For example, MailFrom a with Subject x yields " MailFrom='a' and Subject
        /// like '%x%'", and this is later prefixed with " where ". A null argument among the first
        /// six filters throws on Trim.
        /// </summary>
        public DataTable MailSendSearch(string MailFrom, string MailTo, string MailStatus, string Subject, string BeginDate, string EndDate, string CreatePerson, string CreatePerson1, Selnotec.ERP.Common.Data.PagingInfo mPage)
        {
            string columns;
            string where;
            string builder = "";
            if (MailFrom.Trim() != "")
            {
                if (builder != "")
                {
                    builder = builder + " and MailFrom='" + EscapeSql(MailFrom) + "'";
                }
                else
                {
                    builder = builder + " MailFrom='" + EscapeSql(MailFrom) + "'";
                }
            }
            if (MailTo.Trim() != "")
            {
                if (builder != "")
                {
                    builder = builder + " and MailTo='" + EscapeSql(MailTo) + "'";
                }
                else
                {
                    builder = builder + " MailTo='" + EscapeSql(MailTo) + "'";
                }
            }
            if (MailStatus.Trim() != "")
            {
                if (builder != "")
                {
                    builder = builder + " and MailSendStatus='" + EscapeSql(MailStatus) + "'";
                }
                else
                {
                    builder = builder + " MailSendStatus='" + EscapeSql(MailStatus) + "'";
                }
            }
            if (Subject.Trim() != "")
            {
                if (builder != "")
                {
                    builder = builder + " and Subject like '%" + EscapeSql(Subject) + "%'";
                }
                else
                {
                    builder = builder + " Subject like '%" + EscapeSql(Subject) + "%'";
                }
            }
            if (CreatePerson.Trim() != "")
            {
                if (builder != "")
                {
                    builder = builder + " and CreatePerson='" + EscapeSql(CreatePerson) + "'";
                }
                else
                {
                    builder = builder + " CreatePerson='" + EscapeSql(CreatePerson) + "'";
                }
            }
            // CreatePerson1 filters the same CreatePerson column, so two different non-blank
            // values match no rows.
            if (CreatePerson1.Trim() != "")
            {
                if (builder != "")
                {
                    builder = builder + " and CreatePerson='" + EscapeSql(CreatePerson1) + "'";
                }
                else
                {
                    builder = builder + " CreatePerson='" + EscapeSql(CreatePerson1) + "'";
                }
            }
            // The date range applies only when both bounds are non-empty, and unlike the other
            // filters they are not trimmed. BETWEEN includes both ends, and the bounds are passed
            // as quoted literals for SQL Server to convert.
            if ((BeginDate != "") && (EndDate != ""))
            {
                if (builder != "")
                {
                    builder = builder + " and SendDate between '" + EscapeSql(BeginDate) + "' and  '" + EscapeSql(EndDate) + "'";
                }
                else
                {
                    builder = builder + " SendDate between '" + EscapeSql(BeginDate) + "' and  '" + EscapeSql(EndDate) + "'";
                }
            }
            string tbName = "MailSend";
            columns = "*";
            string orderby = " order by SendDate desc";
            // With no filters the WHERE clause is empty, and the helper pages through the whole
            // MailSend table.
            if (builder != "")
            {
                where = " where " + builder;
            }
            else
            {
                where = "";
            }
            DataSet set = Selnotec.ERP.Common.Data.SqlServer.PagingByCondition(base.connString, columns, tbName, orderby, where, mPage);
            // A result with no tables gives null rather than an empty table, so callers must check
            // for null.
            if (set.Tables.Count > 0)
            {
                return set.Tables[0];
            }
            return null;
        }

        public DataTable GetMailStatus()
        {
            // Status codes come from the shared StatusCodeInfo table, aliased to StatusID and
            // StatusName, and are returned in its OrderBy sequence.
            string cmdText = "SELECT CodeNo as StatusID,CodeDesc as StatusName FROM StatusCodeInfo WHERE CodeType='MailSendStatus' ORDER BY OrderBy";
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, cmdText).Tables[0];
        }

        public DataTable GetMailReplyInfo(int MailID)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(" SELECT *FROM dbo.MailSend WHERE MailID=@MailID");
            // Returns every MailSend row that shares the MailID, which may be several rows, as one
            // table.
            return SqlHelper.ExecuteDataset(base.connString, CommandType.Text, builder.ToString(), new SqlParameter[] { new SqlParameter("@MailID", SqlDbType.Int, 4) { Value = MailID } }).Tables[0];
        }

        public int GetTaskID(int MailID)
        {
            StringBuilder builder = new StringBuilder();
            builder.Append(" SELECT *FROM dbo.MailSend WHERE MailID=@MailID");
            SqlParameter[] commandParameters = new SqlParameter[] { new SqlParameter("@MailID", SqlDbType.Int, 4) };
            commandParameters[0].Value = MailID;
            DataTable table = SqlHelper.ExecuteDataset(base.connString, CommandType.Text, builder.ToString(), commandParameters).Tables[0];
            // Only the first matching row's TaskID is used. No row gives 0, while a NULL TaskID
            // makes Convert.ToInt32 throw.
            if (table.Rows.Count > 0)
            {
                return Convert.ToInt32(table.Rows[0]["TaskID"]);
            }
            return 0;
        }

        /// <summary>
        /// Doubles each single quote, which SQL Server reads as one literal quote inside a quoted
        /// string; for example, a'b becomes a''b. A null value passes through as null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
