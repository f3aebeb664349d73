/*
 * Supplies connection strings and SqlConnection objects to the data layer. Most strings are read
 * from configuration under a fixed name, decrypted with Decrypt3DES and cached in a static field
 * on first use, while ConnString and ReadOnlyConnString choose a string from
 * ServerConnection.CurrentServer on every call. SwitchableConnString reloads a read-only string
 * from the config table through ConnString at intervals and falls back to ConnString after
 * repeated failures. The Current*Connection properties pass a chosen string to GetConnection,
 * which returns the unit-of-work connection stored in NeutralContext whenever one exists, so
 * callers inside a unit of work share that connection whatever string they asked for.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Util.Context;
using Common.Logging;

namespace Selnotec.ERP.DAL
{
    public class DBConn
    {
        #region 主库

        /// <summary>
        /// Returns an empty string when no current server is set. The name "BelveNix" (in any case)
        /// selects the BelveNix string, and anything else selects the Selnotec string.
        /// </summary>
        public static string ConnString
        {
            get
            {
                //这段代码的存在是为了应付管理平台中VSHOP和VANCL的切换
                if (string.IsNullOrEmpty(ServerConnection.CurrentServer))
                    return string.Empty;
                // The third argument makes the comparison case-insensitive, so "belvenix" also
                // matches.
                return string.Compare(ServerConnection.CurrentServer, "BelveNix", true) == 0 ? BelveNixConnString : SelnotecConnString;
            }
        }

        /// <summary>
        /// Always resolves to the ObtaTro string.
        /// </summary>
        public static string FKConnString {
            get {
                return ObtaTroConnString;
            }
        }

        /// <summary>
        /// Every getter below writes a Trace entry on each read, not only when it first loads its
        /// value.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(DBConn));

        private static string orderConnString;
        /// <summary>
        /// 订单表
        /// </summary>
        public static string OrderConnString
        {
            get
            {
                // The config entry is read and decrypted only while the cached value is null or
                // empty; afterwards changes to configuration are not seen for the lifetime of the
                // static field.
                if (string.IsNullOrEmpty(orderConnString))
                {
                    orderConnString = ConfigurationManager.ConnectionStrings["OrderConnStringTest"].ConnectionString;
                    orderConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(orderConnString, Encoding.UTF8);
                }

                logger.Trace("OrderConnString loaded.");

                return orderConnString;
            }
        }


        /// <summary>
        /// ThreadStatic gives each thread its own field starting as null, which is why the value is
        /// created lazily in the getter instead of by an initializer.
        /// </summary>
        [ThreadStatic]
        private static SqlConnection sqlConn;
        /// <summary>
        /// 返回和数据库的连接对象实例
        /// </summary>
        public static SqlConnection SqlConn
        {
            get
            {
                if (sqlConn == null)
                {
                    // Built once per thread from the ConnString value at first use. A later server switch
                    // does not change this instance.
                    sqlConn = new SqlConnection(ConnString);
                }
                return sqlConn;
            }
        }


        /// <summary>
        /// Computed once when the type is initialized; an exception here surfaces as a
        /// TypeInitializationException on the first use of any DBConn member.
        /// </summary>
        private static readonly string webConnStr = new Selnotec.PMethod.Sql.SqlConn().getStringConnention();
        private static string selnotecConnString;
        /// <summary>
        /// 主站的连接字符串
        /// </summary>
        public static string SelnotecConnString
        {
            get
            {
                if (string.IsNullOrEmpty(selnotecConnString)) {
                    // Same load-once pattern as OrderConnString, under the entry name
                    // BackConnStringTest.
                    selnotecConnString = ConfigurationManager.ConnectionStrings["BackConnStringTest"].ConnectionString;
                    selnotecConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(selnotecConnString, Encoding.UTF8);
                }
                logger.Trace("SelnotecConnString loaded.");
                return selnotecConnString;
            }
        }

        private static string belvenixConnString;
        public static string BelveNixConnString
        {
            get
            {
                if (string.IsNullOrEmpty(belvenixConnString))
                {
                    // Loaded and cached like SelnotecConnString; ConnString selects this value
                    // when the current server is BelveNix.
                    belvenixConnString = ConfigurationManager.ConnectionStrings["BelveNixBackConnStringTest"].ConnectionString;
                    belvenixConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(belvenixConnString, Encoding.UTF8);
                }
                logger.Trace("BelveNixConnString loaded.");
                return belvenixConnString;
            }
        }

        private static string obtatroConnString;
        public static string ObtaTroConnString {
            get {
                if(string.IsNullOrEmpty(obtatroConnString)){
                    // FKConnString returns this value, so both names share the one cached string.
                    obtatroConnString = ConfigurationManager.ConnectionStrings["ObtatroConnStringTest"].ConnectionString;
                    obtatroConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(obtatroConnString, Encoding.UTF8);
                }
                logger.Trace("ObtaTroConnString loaded.");
                return obtatroConnString;
            }
        }

        private static string customerConnString;
        /// <summary>
        /// 会员的连接字符串
        /// </summary>
        public static string CustomerConnString
        {
            get
            {
                if (string.IsNullOrEmpty(customerConnString))
                {
                    customerConnString = ConfigurationManager.ConnectionStrings["CustomerBackConnStringTest"].ConnectionString;
                    customerConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(customerConnString, Encoding.UTF8);
                }
                logger.Trace("CustomerConnString loaded.");
                return customerConnString;
            }
        }

        #endregion


        #region 只读库

        private static string readOnlyConnString;
        /// <summary>
        /// 只读库的链接字符串
        /// </summary>
        public static string ReadOnlyConnString
        {
            get
            {
                // Returns null here, unlike ConnString, which returns an empty string in the same
                // case.
                if (string.IsNullOrEmpty(ServerConnection.CurrentServer))
                    return null;

                // "BelveNix" becomes "BelveNixQueryConnStringTest", while "Selnotec" in any case
                // becomes "QueryConnStringTest". The comparison uses a lowercase value.
                string connName = string.Format("{0}QueryConnString", (ServerConnection.CurrentServer.ToLower()!="selnotec")?ServerConnection.CurrentServer:"");
                connName += "Test";
                // Nothing is cached on read: the entry is looked up and decrypted on every call,
                // and an unknown server name leaves the indexer returning null, so reading
                // ConnectionString throws NullReferenceException.
                readOnlyConnString = ConfigurationManager.ConnectionStrings[connName].ConnectionString;
                readOnlyConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(readOnlyConnString, Encoding.UTF8);
                logger.Trace("ReadOnlyConnString loaded.");
                return readOnlyConnString;
            }
        }

        private static string selnotecReadOnlyConnString;
        /// <summary>
        /// 只读库的链接字符串
        /// </summary>
        public static string SelnotecReadOnlyConnString
        {
            get
            {
                // Fixed-name read-only strings below are cached, unlike ReadOnlyConnString; this
                // one uses the same entry ReadOnlyConnString picks for "Selnotec".
                if (string.IsNullOrEmpty(selnotecReadOnlyConnString))
                {
                    selnotecReadOnlyConnString = ConfigurationManager.ConnectionStrings["QueryConnStringTest"].ConnectionString;
                    selnotecReadOnlyConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(selnotecReadOnlyConnString, Encoding.UTF8);
                }
                logger.Trace("SelnotecReadOnlyConnString loaded.");
                return selnotecReadOnlyConnString;
            }
        }

        private static string belvenixReadOnlyConnString;
        /// <summary>
        /// 只读库的链接字符串
        /// </summary>
        public static string BelvenixReadOnlyConnString
        {
            get
            {
                if (string.IsNullOrEmpty(belvenixReadOnlyConnString))
                {
                    belvenixReadOnlyConnString = ConfigurationManager.ConnectionStrings["BelveNixQueryConnStringTest"].ConnectionString;
                    belvenixReadOnlyConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(belvenixReadOnlyConnString, Encoding.UTF8);
                }
                logger.Trace("BelvenixReadOnlyConnString loaded.");
                return belvenixReadOnlyConnString;
            }
        }

        private static string customerReadOnlyConnString;
        /// <summary>
        /// 会员库的只读连接字符串
        /// </summary>
        public static string CustomerReadOnlyConnString
        {
            get
            {
                if (string.IsNullOrEmpty(customerReadOnlyConnString))
                {
                    customerReadOnlyConnString = ConfigurationManager.ConnectionStrings["CustomerQueryConnStringTest"].ConnectionString;
                    customerReadOnlyConnString = Selnotec.ERP.Common.Security.DES.Decrypt3DES(customerReadOnlyConnString, Encoding.UTF8);
                }
                logger.Trace("CustomerReadOnlyConnString loaded.");
                return customerReadOnlyConnString;
            }
        }
        #endregion

        /// <summary>
        /// Refresh period in minutes; it is negated in the age check of SwitchableConnString.
        /// </summary>
        private const int GetReadOnlyConnStringPeriod = 10;

        /// <summary>
        /// Number of load attempts before falling back to the master string.
        /// </summary>
        private const int RetryCount =3;
        /// <summary>
        /// Passed to DesDecrypt in getWebReadOnlyDbConnStr, a different routine from the
        /// Decrypt3DES used elsewhere.
        /// </summary>
        private const string key = "CHANGEME";
        #region 获取连接字符串
        /// <summary>
        /// 获取可切换的连接字符串（默认每10分钟从DB里面读取最新的只读库连接字符串）
        ///但是，万一出错，连接会被切换为主库的连接字符串
        /// </summary>
        private static string switchableConnString;
        /// <summary>
        /// Time of the last successful load; it stays at DateTime.MinValue until the first success.
        /// </summary>
        private static DateTime lastGetReadOnlyConnStringTime;
        public static string SwitchableConnString
        {
            get
            {
                // The difference is last-load minus now, so it goes negative as time passes:
                // loaded at 10:00 and read at 10:11 gives -11, below -10, so it reloads; read at
                // 10:05 gives -5 and the cached value is kept.
                if (string.IsNullOrEmpty(switchableConnString) || lastGetReadOnlyConnStringTime.Subtract(DateTime.Now).TotalMinutes < -GetReadOnlyConnStringPeriod)
                {
                    int retry = 0;
                    bool succeced = false;
                    // Up to three attempts, each failure sleeping 500 ms on the calling thread, so
                    // a fully failed load blocks the caller for about 1.5 seconds.
                    while ((!succeced) && retry < RetryCount)
                    {
                        try
                        {
                            // The timestamp moves only on success, so the period is measured from
                            // the last good load.
                            switchableConnString = GetSwtichableConnString();
                            lastGetReadOnlyConnStringTime = DateTime.Now;
                            succeced = true;
                        }
                        catch
                        {
                            System.Threading.Thread.Sleep(500);
                            retry++;
                        }
                    }

                    // After a fallback the timestamp is not advanced, so the next read runs the
                    // whole retry loop again.
                    if (!succeced)
                    {
                        switchableConnString = ConnString; //强制连接主库
                        logger.Error("Get readonly connstring failed,use master connstring.");
                    }
                }
                return switchableConnString;
            }
        }

        private static string GetSwtichableConnString()
        {
            string sql = "select ConfigValue from [config] where ConfigId='ReadOnlyConnString'";
            // Reads through the master ConnString; if no row exists ExecuteScalar returns null and
            // ToString throws, which the caller's retry loop catches.
            return SqlHelper.ExecuteScalar(ConnString, CommandType.Text, sql).ToString();
        }

        private static string getWebReadOnlyDbConnStr()
        {
            string tmpConnString = ConfigurationManager.AppSettings["DBCONNSTR_READONLYTest"];
            if (string.IsNullOrEmpty(tmpConnString))
            {
                // A missing or empty setting yields an empty string instead of attempting
                // decryption.
                return "";
            }
            else
                return Selnotec.PMethod.SafeEncrypt.DES.DesDecrypt(tmpConnString, key);
        }
        #endregion

        #region 获取连接

        #region sqlconnection接口
        public static bool IsInUnitOfWork
        {
            get
            {
                // The same context key is read by GetConnection, so this returns true exactly when
                // GetConnection would hand back the shared connection.
                return (NeutralContext.Get("NC_UNITOFWORK_TRANSACTION_CONNECTION") as SqlConnection) != null;
            }
        }

        public static SqlConnection GetConnection(string connstr)
        {
            // When a unit-of-work connection exists, connstr is ignored entirely.
            SqlConnection connection = NeutralContext.Get("NC_UNITOFWORK_TRANSACTION_CONNECTION") as SqlConnection;
            if (connection != null)
            {
                logger.Debug("CurrentConnection is in UnitOfWork.");
                // A shared connection that is closed is reopened so callers can use it straight
                // away.
                if (!(connection.State == ConnectionState.Open))
                {
                    logger.Warn("CurrentConnection is not opened, open it!");
                    connection.Open();
                }
            }
            else
            {
                logger.Debug("CurrentConnection is not in UnitOfWork.");
                // A new connection is returned unopened and belongs to the caller, who must open
                // and dispose it; the shared one belongs to the unit of work.
                connection = new SqlConnection(connstr);
                logger.Warn("New connection create in CurrentConnection!");
            }
            logger.Debug(string.Format("Get CurrentConnection:database={0};state={1}.", connection.Database, connection.State));
            return connection;
        }

        public static SqlConnection CurrentConnection
        {
            get
            {
                return GetConnection(ConnString);
            }
        }

        public static SqlConnection CurrentReadOnlyConnection
        {
            get
            {
                return GetConnection(ReadOnlyConnString);
            }
        }

        public static SqlConnection CurrentSelnotecConnection
        {
            get
            {
                return GetConnection(SelnotecConnString);
            }
        }

        public static SqlConnection CurrentBelveNixConnection
        {
            get
            {
                return GetConnection(BelveNixConnString);
            }
        }

        public static SqlConnection CurrentCustomerConnection
        {
            get
            {
                return GetConnection(CustomerConnString);
            }
        }

        public static SqlConnection CurrentWebConnection
        {
            get
            {
                // Uses the web string computed once at type initialization, not a config entry
                // read here.
                return GetConnection(WebDbConnectionString);
            }
        }

        public static string WebDbConnectionString
        {
            get
            {
                return webConnStr;
            }
        }

        #endregion
        #endregion
    }
}
