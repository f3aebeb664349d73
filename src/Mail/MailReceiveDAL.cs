/*
 * Reads and writes received mail records in SQL Server through the Application Blocks SqlHelper.
 * Inserts and state changes such as delete, restore, allocate and return go through stored
 * procedures, while lookups and paged lists use SQL text. Each method stores its procedure name or
 * statement in the inherited sqlcmd field just before running it. Stored procedure parameters are
 * fetched from SqlHelperParameterCache and filled by position, so their order has to match the
 * procedure's declared order. Text spliced into SQL first passes through EscapeSql, while
 * single-row lookups bind @MailID as a typed parameter.
 */
using System;
using System.Data;
using System.Text;
using System.Data.SqlClient;
using Selnotec.ERP.Common.Data;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Mail;
namespace Selnotec.ERP.DAL.Mail
{
    public class MailReceiveDAL: DalBase
    {   
        /// <summary>
        /// Doubles every single quote so the value can sit inside a quoted T-SQL literal; for
        /// example, it's becomes it''s. Null comes back as null, which string concatenation then
        /// turns into an empty literal.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region Add

        /// <summary>
        /// Runs ProcMailInsert with nine positional values and returns the integer left in the
        /// first parameter after execution. If that parameter comes back as DBNull, its text is
        /// empty and int.Parse throws FormatException.
        /// </summary>
        public int AddMailReceive(int MailID, string MailTo, string MaiFrom, string Subject, string SendDate, string BodyText, string MailStatus, string CreatePerson,string MessageID)
        {
			sqlcmd = "ProcMailInsert";
			SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
		    
            sp[0].Value = MailID;
		    
            sp[1].Value = MailTo;
		    
            sp[2].Value = MaiFrom;
		    
            sp[3].Value = Subject;
		    
            sp[4].Value = SendDate;
		    
            sp[5].Value = BodyText;
		    
            sp[6].Value = MailStatus;
		    
            sp[7].Value = CreatePerson;
            sp[8].Value = MessageID;

			SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);

            return int.Parse(sp[0].Value.ToString());;
        }

        /// <summary>
        /// Uses the same positional mapping and read-back of the first parameter as AddMailReceive,
        /// but against ProcMailInsert1.
        /// </summary>
        public int AddMailReceive1(int MailID, string MailTo, string MaiFrom, string Subject, string SendDate, string BodyText, string MailStatus, string CreatePerson, string MessageID)
        {
            sqlcmd = "ProcMailInsert1";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);

            sp[0].Value = MailID;

            sp[1].Value = MailTo;

            sp[2].Value = MaiFrom;

            sp[3].Value = Subject;

            sp[4].Value = SendDate;

            sp[5].Value = BodyText;

            sp[6].Value = MailStatus;

            sp[7].Value = CreatePerson;
            sp[8].Value = MessageID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);

            return int.Parse(sp[0].Value.ToString()); ;
        }

        #endregion

        #region Get

        /// <summary>
        /// Loads one MailReceive row by MailID and maps it onto a model, or returns null when no
        /// row matches. DBNull columns render as empty text, so each numeric or date column is
        /// parsed only when its text is non-empty and otherwise keeps the model's default. String
        /// columns simply receive an empty string.
        /// </summary>
        public MailReceive GetMailReceiveModel(int MailID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"select * from MailReceive ");
            strSql.Append(" where MailID=@MailID ");
            SqlParameter[] sqlp = { new SqlParameter("@MailID", SqlDbType.Int, 4)};
            sqlp[0].Value = MailID;
            MailReceive model = new MailReceive();
            DataSet ds = SqlHelper.ExecuteDataset(connString,CommandType.Text,strSql.ToString(),sqlp);
            if (ds.Tables[0].Rows.Count>0)
            {
                if(ds.Tables[0].Rows[0]["MailID"].ToString()!="")
                {
                    model.MailID = int.Parse(ds.Tables[0].Rows[0]["MailID"].ToString());
                }
                model.MailTo=ds.Tables[0].Rows[0]["MailTo"].ToString();
                model.MaiFrom=ds.Tables[0].Rows[0]["MaiFrom"].ToString();
                model.Subject=ds.Tables[0].Rows[0]["Subject"].ToString();
                if(ds.Tables[0].Rows[0]["SendDate"].ToString()!="")
                {
                    model.SendDate=DateTime.Parse(ds.Tables[0].Rows[0]["SendDate"].ToString());
                }
                model.BodyText=ds.Tables[0].Rows[0]["BodyText"].ToString();
                if(ds.Tables[0].Rows[0]["MailStatus"].ToString()!="")
                {
                    model.MailStatus=int.Parse(ds.Tables[0].Rows[0]["MailStatus"].ToString());
                }
                if(ds.Tables[0].Rows[0]["BackSign"].ToString()!="")
                {
                    model.BackSign=int.Parse(ds.Tables[0].Rows[0]["BackSign"].ToString());
                }
                if(ds.Tables[0].Rows[0]["BackNumber"].ToString()!="")
                {
                    model.BackNumber=int.Parse(ds.Tables[0].Rows[0]["BackNumber"].ToString());
                }
                if(ds.Tables[0].Rows[0]["BackTime"].ToString()!="")
                {
                    model.BackTime=DateTime.Parse(ds.Tables[0].Rows[0]["BackTime"].ToString());
                }
                if(ds.Tables[0].Rows[0]["AllocateTime"].ToString()!="")
                {
                    model.AllocateTime=DateTime.Parse(ds.Tables[0].Rows[0]["AllocateTime"].ToString());
                }
                if(ds.Tables[0].Rows[0]["DeleteTime"].ToString()!="")
                {
                    model.DeleteTime=DateTime.Parse(ds.Tables[0].Rows[0]["DeleteTime"].ToString());
                }
                if(ds.Tables[0].Rows[0]["ForeverDeleteTime"].ToString()!="")
                {
                    model.ForeverDeleteTime=DateTime.Parse(ds.Tables[0].Rows[0]["ForeverDeleteTime"].ToString());
                }
                if(ds.Tables[0].Rows[0]["HandledTime"].ToString()!="")
                {
                    model.HandledTime=DateTime.Parse(ds.Tables[0].Rows[0]["HandledTime"].ToString());
                }
                model.HandledPerson=ds.Tables[0].Rows[0]["HandledPerson"].ToString();
                 model.HandledPersonName =ds.Tables[0].Rows[0]["HandledPersonName"].ToString();
                if(ds.Tables[0].Rows[0]["CreateTime"].ToString()!="")
                {
                    model.CreateTime=DateTime.Parse(ds.Tables[0].Rows[0]["CreateTime"].ToString());
                }
                model.CreatePerson=ds.Tables[0].Rows[0]["CreatePerson"].ToString();
                return model;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// 获取所有
        /// </summary>
        /// <returns></returns>
        public DataTable GetMessageID()
        {
            StringBuilder strSql = new StringBuilder();
            // Returns the MessageID of every loaded mail whose received row has a SendDate later
            // than ten days before the server's current time; subtracting an integer from
            // getdate() counts in days.
            strSql.Append("select MessageID from MailLoaded(NOLOCK) WHERE MailID IN(SELECT MailID FROM MailReceive(NOLOCK) WHERE SendDate>getdate()-10)");
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString());

            return ds.Tables[0];
        }
  

        #endregion

        #region 分页查询
        //查询待处理邮件带分页
        public DataSet GetMailReceive(string MailTo,PagingInfo mPage)
        {
            string fieldSql;
            string orderSql;
            string tableSql;
            string whereSql;

            // Lists this recipient's mail with status '1', newest first, one page at a time as
            // described by mPage, adding each row's attachment count from dbo.MailAttachCount. The
            // two methods below differ only in the status value and, for allocation, in filtering
            // on AllocatePerson instead of MailTo.
            tableSql = "MailReceive";
            fieldSql = "*,dbo.MailAttachCount(MailID) AS MailAttachCount";

            orderSql = " order by SendDate desc";
            // MailTo is escaped because it is spliced into the WHERE text rather than bound; a
            // null MailTo produces MailTo=''.
            whereSql = " where MailTo='" + EscapeSql(MailTo) + "' and MailStatus='1'";


            DataSet ds = SqlServer.PagingByCondition(connString, fieldSql, tableSql, orderSql, whereSql, mPage);

            return ds;
        }
        //查询已删除邮件带分页
        public DataSet GetMailDeleteList(string MailTo, PagingInfo mPage)
        {
            string fieldSql;
            string orderSql;
            string tableSql;
            string whereSql;

            tableSql = "MailReceive";
            fieldSql = "*,dbo.MailAttachCount(MailID) AS MailAttachCount";

            orderSql = " order by SendDate desc";
            whereSql = " where MailTo='" + EscapeSql(MailTo) + "' and MailStatus='3'";

            DataSet ds = SqlServer.PagingByCondition(connString, fieldSql, tableSql, orderSql, whereSql, mPage);

            return ds;
        }
        //查询分配的邮件带分页
        public DataSet GetMailAllocateList(string AllocatePerson, PagingInfo mPage)
        {
            string fieldSql;
            string orderSql;
            string tableSql;
            string whereSql;

            tableSql = "MailReceive";
            fieldSql = "*,dbo.MailAttachCount(MailID) AS MailAttachCount";

            orderSql = " order by SendDate desc";
            // Filters on AllocatePerson with status '2' instead of on the recipient.
            whereSql = " where AllocatePerson='" + EscapeSql(AllocatePerson) + "' and MailStatus='2'";

            DataSet ds = SqlServer.PagingByCondition(connString, fieldSql, tableSql, orderSql, whereSql, mPage);

            return ds;
        }

        #endregion

        #region 查看文本
        public string GetBodyText(int MailID)
        {
            // Returns only the BodyText of the matching row, or an empty string when none matches,
            // so callers cannot tell a missing mail from an empty body.
            StringBuilder strSql = new StringBuilder();
            strSql.Append(@"select * from MailReceive where MailID=@MailID");
            SqlParameter[] sqlp = { new SqlParameter("@MailID", SqlDbType.Int, 4)};
            sqlp[0].Value = MailID;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), sqlp);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0]["BodyText"].ToString();
            }
            else
            {
                return "";
            }
        }

        #endregion

        #region 删除 恢复

        public void DeleteMailReceive(int MailID,string UserCode,string UserName)
        {
            // Runs ProcMailDelete with the mail ID and the acting user's code and name as
            // positional parameters. ForeverDeleteMailReceive and RestoreMailReceive below follow
            // the same three-value layout against their own procedures.
            sqlcmd = "ProcMailDelete";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
		    
            sp[0].Value = MailID;

            sp[1].Value = UserCode;

            sp[2].Value = UserName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
        }

        public void ForeverDeleteMailReceive(int MailID, string UserCode, string UserName)
        {
            sqlcmd = "ProcMailForeverDelete";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
		    
            sp[0].Value = MailID;

            sp[1].Value = UserCode;

            sp[2].Value = UserName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
        }

        public void RestoreMailReceive(int MailID, string UserCode, string UserName)
        {
            sqlcmd = "ProcMailRestore";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);

            sp[0].Value = MailID;

            sp[1].Value = UserCode;

            sp[2].Value = UserName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
        }
        #endregion

        #region 分配 退回
        /// <summary>
        /// 分配
        /// </summary>
        /// <param name="MailID">邮件流水号</param>
        /// <param name="UserCode">操作人</param>
        /// <param name="UserName">操作人名字</param>
        /// <param name="AllocatePerson">分配人</param>
        /// <param name="AllocatePersonName">分配人名字</param>
        public void AllocateMailReceive(int MailID, string UserCode, string UserName, string AllocatePerson, string AllocatePersonName)
        {
            // The five values go in the order mail ID, acting user code and name, then the code
            // and name of the person the mail is allocated to.
            sqlcmd = "ProcMailAllocate";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);

            sp[0].Value = MailID;

            sp[1].Value = UserCode;

            sp[2].Value = UserName;

            sp[3].Value = AllocatePerson;

            sp[4].Value = AllocatePersonName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
        }
        /// <summary>
        /// 退回
        /// </summary>
        /// <param name="MailID">邮件流水号</param>
        /// <param name="UserCode">操作人</param>
        /// <param name="UserName">操作人名字</param>
        public void BackMailReceive(int MailID, string UserCode, string UserName)
        {
             // Uses the same three-value layout as the delete procedures.
             sqlcmd = "ProcMailBack";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);

            sp[0].Value = MailID;

            sp[1].Value = UserCode;

            sp[2].Value = UserName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlcmd, sp);
        }

        #endregion

        #region 查询
        /// <summary>
        /// 根据条件查询
        /// </summary>
        /// <param name="mPage">分页</param>
        /// <returns></returns>
        public DataTable MailReceiveSearch(string MailTo, string MailFrom, string MailStatus, string Subject, string BeginDate,
                                             string EndDate,string HandledPerson,int mailType,PagingInfo mPage)
        {
            // Builds the WHERE text one filter at a time: each non-blank input adds a clause,
            // prefixed with and once something is already present. For example, MailStatus 1 and
            // Subject abc with all else blank give where MailStatus='1' and Subject like '%abc%'.
            // The text filters are trimmed before testing, so they must not be null, since Trim on
            // null throws NullReferenceException.
            string priCondition = "";
            // The MailTo argument filters the MailAddress column of the view.
            if (MailTo.Trim() != "")
            { if(priCondition != "")
               priCondition = priCondition + " and MailAddress='" + EscapeSql(MailTo) + "'";
              else
              priCondition = priCondition + " MailAddress='" + EscapeSql(MailTo) + "'";
            }
            // One address is matched against the sender, recipient and Bcc columns at once.
            if (MailFrom.Trim() != "")
            {
                if (priCondition != "")
                    priCondition = priCondition + " and (MailFrom='" + EscapeSql(MailFrom) + "' or MailTo='" + EscapeSql(MailFrom) + "' or Bcc='" + EscapeSql(MailFrom) + "')";
                else
                    priCondition = priCondition + "  (MailFrom='" + EscapeSql(MailFrom) + "' or MailTo='" + EscapeSql(MailFrom) + "' or Bcc='" + EscapeSql(MailFrom) + "')";
            }
            if (MailStatus.Trim() != "")
            {
                if (priCondition != "")
                    priCondition = priCondition +  " and MailStatus='" + EscapeSql(MailStatus) + "'";
                else 
                    priCondition = priCondition + " MailStatus='" + EscapeSql(MailStatus) + "'";
            }
            // Only quotes are escaped, so % and _ typed into Subject still act as LIKE wildcards.
            if (Subject.Trim()!="")
            {
                if (priCondition != "")
                    priCondition = priCondition + " and Subject like '%" + EscapeSql(Subject) + "%'";
                else
                    priCondition = priCondition + " Subject like '%" + EscapeSql(Subject) + "%'";
            }
            // The date range applies only when both ends are given, and these two values are not
            // trimmed; BETWEEN includes both endpoints.
            if (BeginDate != "" && EndDate != "")
            {
                if (priCondition != "")
                    priCondition = priCondition + " and SendDate between '" + EscapeSql(BeginDate) + "' and  '" + EscapeSql(EndDate) + "'";
                else
                    priCondition = priCondition + " SendDate between '" + EscapeSql(BeginDate) + "' and  '" + EscapeSql(EndDate) + "'";
            }
            if (HandledPerson.Trim() != "")
            {
                if (priCondition != "")
                    priCondition = priCondition + " and HandledPerson='" + EscapeSql(HandledPerson) + "'";
                else
                    priCondition = priCondition + " HandledPerson='" + EscapeSql(HandledPerson) + "'";

            }
            // A mailType of 0 or below adds nothing, 1 keeps rows with MailSendID 0, and any other
            // positive value keeps rows with MailSendID above 0.
            if (mailType > 0)
            {
                if (mailType == 1)
                {
                    if (priCondition != "")
                        priCondition += " and MailSendID=0";
                    else
                        priCondition += " MailSendID=0";
                }
                else
                {
                     if (priCondition != "")
                        priCondition += " and MailSendID>0";
                    else
                        priCondition += " MailSendID>0";
                }
            }
            
            string table = "View_Mail(nolock)";


            string prifeild = "*";
            string priorder = " order by SendDate desc";
            string priWhere;
            // With no filters, the page runs over the whole view.
            if (priCondition != "")
            {
                priWhere = " where " + priCondition;
            }
            else
            {
                priWhere = "";
            }

            DataSet ds = SqlServer.PagingByCondition(connString, prifeild, table, priorder, priWhere, mPage);
            // Returns null when the paging call yields no table.
            if (ds.Tables.Count > 0)
                return ds.Tables[0];
            else
                return null;
        }
        /// <summary>
        /// 获取邮件状态
        /// </summary>
        /// <returns></returns>
        public DataTable GetMailStatus()
        {
            // Combines receive and send status codes into one StatusID/StatusName list, adding a
            // leading '6' to each send status code. UNION drops rows that repeat across both
            // halves.
            string sql = @"SELECT * FROM (
					SELECT CodeNo as StatusID,CodeDesc as StatusName FROM StatusCodeInfo
					 WHERE CodeType='MailReceiveStatus'
					 UNION
					SELECT '6'+CodeNo as StatusID,CodeDesc as StatusName FROM StatusCodeInfo
					 WHERE CodeType='MailSendStatus') AS x";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }
        #endregion
        #region 统计报表
        public DataTable MailStatByTime(DateTime begin, DateTime end, string HandlePerson,string CreatePerson,string MailFrom)
        {
            // Runs ProcMailStatByTime with the range ends first, then the handling person, creator
            // and sender filters, and returns its first result table.
            sqlcmd = "ProcMailStatByTime";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = begin;
            sp[1].Value = end;
            sp[2].Value = HandlePerson;
            sp[3].Value = CreatePerson;
            sp[4].Value = MailFrom;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlcmd, sp).Tables[0];
        }

        public DataTable MailStatDetailByTime(DateTime begin, DateTime end,string HandledPerson,string HandledPerson1,string MailFrom)
        {
            // Uses the same layout as MailStatByTime against the detail procedure; the fourth
            // value is HandledPerson1, not a creator.
            sqlcmd = "ProcMailStatDetailByTime";
            SqlParameter[] sp = SqlHelperParameterCache.GetSpParameterSet(connString, sqlcmd);
            sp[0].Value = begin;
            sp[1].Value = end;
            sp[2].Value = HandledPerson;
            sp[3].Value = HandledPerson1;
            sp[4].Value = MailFrom;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlcmd, sp).Tables[0];
        }
        /// <summary>
        /// Calls dbo.MailDeliverCount for the range and recipient and returns its value as text;
        /// deliverto is escaped because the call is built as SQL text.
        /// </summary>
        public string MailDeliverCount(DateTime begin, DateTime end,string deliverto)
        {
            // The dates are written in the ISO 8601 form, which the server reads the same way
            // under any culture or language setting.
            sqlcmd = "SELECT dbo.MailDeliverCount('"+begin.ToString("s")+"','"+end.ToString("s")+"','"+EscapeSql(deliverto)+"') as count";
            // A SELECT without FROM yields exactly one row, so the count is read from the first
            // row.
            DataTable dt=SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlcmd).Tables[0];
            return dt.Rows[0]["count"].ToString();
        }
        /// <summary>
        /// 获取部门
        /// </summary>
        /// <returns></returns>
        public DataTable GetMailDept()
        {
            // The procedure takes no parameters, so no parameter lookup is done.
            sqlcmd = "ProcMailDeptSelect";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlcmd).Tables[0];
        }
        /// <summary>
        /// 获取部门员工
        /// </summary>
        /// <param name="DeptNo"></param>
        /// <returns></returns>
        public DataTable GetMailEmployee(string DeptNo)
        {
            sqlcmd = "ProcMailEmployeeSelect";
            SqlParameter[] sp =SqlHelperParameterCache.GetSpParameterSet(connString,sqlcmd);
            // The single positional parameter is the department number.
            sp[0].Value = DeptNo;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sqlcmd,sp).Tables[0];
        }

        #endregion
    }
}
