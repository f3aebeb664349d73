/*
 * Serves as the base class for the data-access classes, giving them connection strings and open
 * connections that are all read from the static DBConn class each time a property is used. The
 * properties hold no state of their own. GetCurrentConnection and GetCurrentConnectionString map a
 * DBConnectionType to a connection or a connection string for three enum members and throw for any
 * other. The class also declares many protected string fields that subclasses can use as scratch
 * space for command text; SubcontractOutForm writes every command into d.
 */
using System;

using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Transactions;

using Selnotec.Domain.Repository;


namespace Selnotec.ERP.DAL
{
    public abstract class DalBase
    {
        /// <summary>
        /// SubcontractOutForm writes each method's SQL text or procedure name here just before
        /// running it, so the value only reflects the most recent call on this instance.
        /// </summary>
        protected string d;
        protected string sql;
        protected string cmdText;
        protected string spName;
        protected string _sqlQuery;
        protected string m_Command;
        protected string strProc;
        protected string _sql;
        protected string sSqlString;
        protected string SQL;
        protected string sqlProcName;
        protected string strSql;
        protected string prcName;
        protected string SPNAME;
        protected string sqlcmd;
        protected string queryText;
        protected string storeProcedure;
        protected string proc;
        protected string storeProcName;
        protected string commandText;
        protected string strProcName;
        protected string sqlStr;
        protected string sqlstr;
        protected string sqlCommand;
        protected string procName;
        protected string strSQL;
        protected string sp;
        protected string Command;
        protected string sp_name;
        protected string _queryText;
        protected string procedureName;
        protected string m_spName;
        protected string mProcName;
        protected string strSqlCommText;
        protected string CmdText;
        protected string CommandText;
        /// <summary>
        /// This reads DBConn.ConnString on every access, so a change made in DBConn is seen at
        /// once; nothing is cached here.
        /// </summary>
        protected string connString
        {
            get { return Selnotec.ERP.DAL.DBConn.ConnString; }
        }
        protected string fanKuconnString
        {
            get { return Selnotec.ERP.DAL.DBConn.ObtaTroConnString; }
        }
        protected string readOnlyConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.ReadOnlyConnString; }
        }
        protected string belvenixConnString
        {
            get
            {
                return Selnotec.ERP.DAL.DBConn.BelveNixConnString;
            }
        }
        protected string belvenixReadOnlyConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.BelvenixReadOnlyConnString; }
        }
        protected string selnotecConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.SelnotecConnString; }
        }
        protected string selnotecReadOnlyConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.SelnotecReadOnlyConnString; }
        }
        protected string customerConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.CustomerConnString; }
        }
        protected string customerReadOnlyConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.CustomerReadOnlyConnString; }
        }
        /// <summary>
        /// These two are static, unlike the instance properties above, so static members of
        /// subclasses can also use them.
        /// </summary>
        protected static string switchableConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.SwitchableConnString; }
        }
        protected static string orderConnString
        {
            get { return Selnotec.ERP.DAL.DBConn.OrderConnString; }

        }
        /// <summary>
        /// This hands out a SqlConnection object rather than a string, so SqlHelper calls that take
        /// it run on the connection DBConn supplies instead of opening one of their own.
        /// </summary>
        protected SqlConnection CurrentConnection
        {
            get { return DBConn.CurrentConnection; }

        }
        /// <summary>
        /// OdsConn, WmsConn and CrmConn each map to one DBConn connection; any other value, such as
        /// a member added to the enum later, reaches the default branch and throws.
        /// </summary>
        protected SqlConnection GetCurrentConnection(DBConnectionType dbConnectionType)
        {

            switch (dbConnectionType)
            {
                case DBConnectionType.OdsConn:
                    return DBConn.CurrentSelnotecConnection;
                case DBConnectionType.WmsConn:
                    return DBConn.CurrentBelveNixConnection;
                case DBConnectionType.CrmConn:
                    return DBConn.CurrentCustomerConnection;

                default:
                    throw new Exception("Unknow DbConnection Type");
            }

        }
        /// <summary>
        /// This switch must stay in step with GetCurrentConnection: both cover the same three enum
        /// members, so a new connection type needs a case in each.
        /// </summary>
        protected string GetCurrentConnectionString(DBConnectionType dbConnectionType)
        {
            switch (dbConnectionType)
            {
                case DBConnectionType.OdsConn:
                    return selnotecConnString;
                case DBConnectionType.WmsConn:
                    return belvenixConnString;
                case DBConnectionType.CrmConn:
                    return customerConnString;
                default:
                    throw new Exception("Unknow DbConnection Type");
            }
        }
    }
}
