/*
 * Provides the data-access calls for user accounts: registration, profile edits, login, passwords
 * and security questions, lookups, paging, blacklisting, cards and member-level checks. Each
 * method loads a statement or stored-procedure name into the inherited cmdText field and runs it
 * through SqlHelper, using connString, readOnlyConnString or CurrentConnection. Most procedure
 * calls take the parameter set from SqlHelperParameterCache, fill the input slots by position,
 * execute, then read an output slot at a fixed index to build the return value. cmdText is
 * reassigned at the start of nearly every method, so its value only matters within one call.
 * Methods returning SqlDataReader hand an open reader to the caller, who must close it.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
namespace Selnotec.ERP.DAL.Customer
{
    /// <summary>
    /// 用户信息维护
    /// </summary>
    public class Users : DalBase
    {
        /// <summary>
        /// 绑定信誉CS用户和网店用户
        /// </summary>
        /// <param name="pCSID">信誉CS用户id</param>
        /// <param name="pCSName">信誉CS账号</param>
        /// <param name="pUserID">网店用户id</param>
        public void AddCStoUser(string pCSID, string pCSName, int pUserID)
        {
            // The user id goes into slot 0 and the CS id and name into slots 1 and 2, so the
            // assignment order follows the procedure's parameter order rather than this method's
            // argument order.
            cmdText = "ProcUsersAddCStoUser";

            // The cached set lists the procedure's parameters in declaration order; every index
            // below depends on that order and becomes wrong if the procedure's signature changes.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;
            parameters[1].Value = pCSID;
            parameters[2].Value = pCSName;

            // Unlike the rest of the class, this call passes no CommandType and uses the overload
            // that takes the procedure name and a list of values.
            SqlHelper.ExecuteNonQuery(connString, cmdText, parameters);
        }


        /// <summary>
        /// 添加用户信息
        /// </summary>
        /// <param name="pUserName">用户名</param>
        /// <param name="pUserPwd">用户密码</param>
        /// <param name="pTrueName">用户真实姓名</param>
        /// <param name="pEmail">Email地址</param>
        /// <param name="pPhone">固定电话</param>
        /// <param name="pMobile">移动电话</param>
        /// <param name="pAddress">用户地址</param>
        /// <param name="pPostalcode">邮政编码</param>
        /// <param name="pQuestion">安全提问</param>
        /// <param name="pAnswer">安全答案</param>
        /// <param name="pLastIP">最后登录IP地址</param>
        /// <param name="pSource">用户来源0;开放经销,1;卡充值,2;参团,3支付宝，4，银联，5，用户QQ服务，6信誉前台,7VIP8，中粮查询，9中粮自动注册，10，7.12注册，11，中行，12，邮政，13，移动，14，工行，15，建行，16，农行，17，交行，18，招行，19，邮政赠送,20邮储卡，21，老用户购裤子赠送的卡</param>
        /// <param name="pUserType">注册用户类型,0:非注册会员,1有效会员</param>
        /// <param name="pEduLevel">用户教育水平</param>
        /// <param name="pVocation">用户职业</param>
        /// <param name="pProvince">所在省</param>
        /// <param name="pCity">所在市</param>
        /// <param name="pArea">所在县（区）</param>
        /// <param name="pSourceID">来源来源</param>
        /// <param name="pSex">用户性别</param>
        public int Add(string pUserName, string pUserPwd, string pTrueName, string pEmail, string pPhone, string pMobile, string pAddress, string pPostalcode, string pQuestion, string pAnswer, string pLastIP, byte pSource, int pUserType, string pEduLevel, string pVocation, string pProvince, string pCity, string pArea, string pSourceID, int pSex, int pSendOrderMsg, int pSendPromotionMsg, int pSendOrderEmail, int pSendPromotionEmail, int siteType, string webSourceUserName)
        {
            // Slots 0 to 25 carry the inputs in the procedure's order, and slot 26 is read back
            // afterwards, so the set must hold at least 27 entries or the indexing throws.
            cmdText = "ProcUsersInsertAndReturnID_E3";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserName;
            parameters[1].Value = pUserPwd;
            parameters[2].Value = pTrueName;
            parameters[3].Value = pEmail;
            parameters[4].Value = pPhone;
            parameters[5].Value = pMobile;
            parameters[6].Value = pAddress;
            parameters[7].Value = pPostalcode;
            parameters[8].Value = pQuestion;
            parameters[9].Value = pAnswer;
            parameters[10].Value = pLastIP;
            parameters[11].Value = pSource;
            parameters[12].Value = pUserType;
            parameters[13].Value = pEduLevel;
            parameters[14].Value = pVocation;
            parameters[15].Value = pProvince;
            parameters[16].Value = pCity;
            parameters[17].Value = pArea;
            parameters[18].Value = pSourceID;
            parameters[19].Value = pSex;
            parameters[20].Value = pSendOrderMsg;
            parameters[21].Value = pSendPromotionMsg;
            parameters[22].Value = pSendOrderEmail;
            parameters[23].Value = pSendPromotionEmail;
            parameters[24].Value = siteType;
            parameters[25].Value = webSourceUserName;
            
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // Slot 26 is the output carrying the new user's id; Convert.ToInt32 throws if the
            // procedure leaves it as DBNull, so a missing id surfaces as an exception rather than
            // as 0.
            return Convert.ToInt32(parameters[26].Value);
        }

        /// <summary>
        /// 修改用户信息
        /// </summary>
        /// <param name="pUserID">用户ID</param>
        /// <param name="pTrueName">用户真实姓名</param>
        /// <param name="pEmail">Email地址</param>
        /// <param name="pPhone">固定电话</param>
        /// <param name="pMobile">移动电话</param>
        /// <param name="pAddress">用户地址</param>
        /// <param name="pPostalcode">邮政编码</param>
        /// <param name="pEduLevel">用户教育水平</param>
        /// <param name="pVocation">用户职业</param>
        /// <param name="pProvince">所在省</param>
        /// <param name="pCity">所在市</param>
        /// <param name="pArea">所在县（区）</param>
        public void Edit(int pUserID, string pTrueName, string pEmail, string pPhone, string pMobile, string pAddress, string pPostalcode, string pEduLevel, string pVocation, string pProvince, string pCity, string pArea,
            int pSendOrderMsg, int pSendPromotionMsg, int pSendOrderEmail, int pSendPromotionEmail)
        {
            // This update sends no password, security question, answer, source or user type; the
            // password and question have their own methods further down.
            cmdText = "ProcUsersUpdate_E1";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;
            parameters[1].Value = pTrueName;
            parameters[2].Value = pEmail;
            parameters[3].Value = pPhone;
            parameters[4].Value = pMobile;
            parameters[5].Value = pAddress;
            parameters[6].Value = pPostalcode;
            parameters[7].Value = pEduLevel;
            parameters[8].Value = pVocation;
            parameters[9].Value = pProvince;
            parameters[10].Value = pCity;
            parameters[11].Value = pArea;
            parameters[12].Value = pSendOrderMsg;
            parameters[13].Value = pSendPromotionMsg;
            parameters[14].Value = pSendOrderEmail;
            parameters[15].Value = pSendPromotionEmail;

            // No output is read, so the caller gets no signal about whether a user with pUserID
            // existed.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);
        }

        /// <summary>
        /// 查看用户信息
        /// </summary>
        /// <param name="pUserID">用户ID</param>
        public SqlDataReader View(int pUserID)
        {
            cmdText = "ProcUsersView_E1";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;

            // The returned reader keeps its connection open; the caller must close or dispose it
            // to release that connection, and it can only be read forward.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, cmdText, parameters);
        }

        /// <summary>
        /// 查看用户信息
        /// </summary>
        /// <param name="pUserName">用户名</param>
        public SqlDataReader View(string pUserName)
        {
            // Has the same shape as View(int) but looks the user up by name through a different
            // procedure; the same reader-closing rule applies.
            cmdText = "ProcUsersViewByName_E1";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserName;

            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, cmdText, parameters);          
        }

        /// <summary>
        /// 提供给MIS使用的方法,根据订单号得到用户信息
        /// </summary>
        /// <param name="orderNo">订单号</param>
        public SqlDataReader ViewByOrder(long orderNo)
        {
            // The square brackets are SQL Server identifier quoting and are passed to the cache
            // and to the execution as they stand.
            cmdText = "[ProcUsersSelectByOrderForm]";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = orderNo;

            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, cmdText, parameters);    
        }

        /// <summary>
        /// 用户显示全部用户信息
        /// </summary>
        public SqlDataReader ListAll()
        {
            // Takes no parameters, so the cache lookup is skipped; every row comes back through
            // one open reader that the caller must close.
            cmdText = "ProcUsersSelectAll";

            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, cmdText);              
        }

        /// <summary>
        /// 检查用户名是否存在
        /// </summary>
        /// <param name="pUserName">用户名</param>
        public bool chackName(string pUserName)
        {
            cmdText = "ProcUserschackName";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // Convert.ToBoolean maps any nonzero value in output slot 1 to true and 0 to false;
            // what true signifies is set by the procedure.
            return Convert.ToBoolean(parameters[1].Value);
        }

        /// <summary>
        /// 用户登录验证
        /// </summary>
        /// <param name="pUserName">用户名</param>
        /// <param name="pUserPwd">登录密码</param>
        /// <param name="pLastIP">最后登录IP</param>
        public int Login(string pUserName, string pUserPwd, string pLastIP)
        {
            cmdText = "ProcUsersLogin";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserName;
            parameters[1].Value = pUserPwd;
            // The IP is passed along with the credentials so the procedure can record it during
            // the same call.
            parameters[2].Value = pLastIP;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // The integer in output slot 3 is returned unchanged; the meaning of its values is
            // defined by the procedure, not here.
            return Convert.ToInt32(parameters[3].Value);
        }        

        /// <summary>
        /// 用户密码修改
        /// </summary>
        /// <param name="pUserName">用户名</param>
        /// <param name="pUserAnswer">回答密码</param>
        public void ChangePwd(string pUserName, string pUserAnswer)
        {           
            // No new password is passed and nothing is read back, so the caller cannot tell from
            // this method whether the answer matched.
            cmdText = "ProcUserChangePwd";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserName;
            parameters[1].Value = pUserAnswer;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

        }

        /// <summary>
        /// 修改登录密码
        /// </summary>
        /// <param name="pUserID">用户ID</param>
        /// <param name="pOldPwd">旧密码</param>
        /// <param name="pNewPwd">新密码</param>
        public bool ModifyPwd(int pUserID, string pOldPwd, string pNewPwd)
        {
            cmdText = "ProcUserModifyPwd";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;
            parameters[1].Value = pOldPwd;
            parameters[2].Value = pNewPwd;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // Output slot 3 is treated as a count: for example, 1 gives true, while 0 or a
            // negative value gives false.
            return Convert.ToInt32(parameters[3].Value) > 0;
        }

        /// <summary>
        /// 修改保密问题回答
        /// </summary>
        /// <param name="pUserID">用户ID</param>
        /// <param name="pUserPwd">密码</param>
        /// <param name="pAnswer">答案</param>
        /// <param name="pQuestion">问题</param>
        public bool ModifyQuestion(int pUserID, string pUserPwd, string pAnswer, string pQuestion)
        {
            cmdText = "ProcUserModifyQuestion";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;
            parameters[1].Value = pUserPwd;
            parameters[2].Value = pAnswer;
            parameters[3].Value = pQuestion;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // The password is sent with the new question and answer, and output slot 4 decides the
            // result: greater than 0 gives true, anything else false.
            return Convert.ToInt32(parameters[4].Value) > 0;
        }

        /// <summary>
        /// 验证保密问题回答
        /// </summary>
        /// <param name="pUserName">用户名</param>
        /// <param name="pAnswer">回复密码</param>
        public bool AnswerQuestion(string pUserName, string pAnswer)
        {
            cmdText = "ProcUserAnswerQuestion";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserName;
            parameters[1].Value = pAnswer;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // Only -1 means failure. For example, both 0 and 1 return true, so the procedure must
            // report a wrong answer as exactly -1.
            if (Convert.ToInt32(parameters[2].Value) == -1)
                return false;
            else
                return true;
        }

        /// <summary>
        /// 重新设置用户密码
        /// </summary>
        /// <param name="pUserID">用户ID</param>
        /// <param name="newPwd">新密码</param>
        public void RebuildPwd(int pUserID, string newPwd)
        {
            // Takes no old password or answer, unlike ModifyPwd, so any check of the user must
            // happen before this is called.
            cmdText = "ProcUserRebuildPwd";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;
            parameters[1].Value = newPwd;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

        }

        /// <summary>
        /// 查看用户Email地址
        /// </summary>
        /// <param name="pUserID">用户ID</param>
        /// <param name="pUserName">用户名</param>
        public string GetEmailByUserName(int pUserID,string pUserName)
        {
            cmdText = "ProcUserGetEmailByUserName";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;
            parameters[1].Value = pUserName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);     

            // The email comes back in output slot 2; if it is DBNull, ToString turns it into an
            // empty string.
            return parameters[2].Value.ToString();
        }        

        /// <summary>
        /// 查看用户Email地址
        /// </summary>
        /// <param name="pUserID">用户ID</param>
        public string GetEmailByUserID(int pUserID)
        {
            cmdText = "ProcUserGetEmailByUserID";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // Same pattern keyed by id alone, with the email in output slot 1.
            return parameters[1].Value.ToString();
        }
        /// <summary>
        /// 查看用户安全问题
        /// </summary>
        /// <param name="pUserName">用户名</param>
        public string GetQuestionByUserName(string pUserName)
        {
            cmdText = "ProcUserGetQuestionByUserName";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pUserName;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);

            // The question text comes from output slot 1; DBNull becomes an empty string.
            return parameters[1].Value.ToString();
        }





        /// <summary>
        /// 根据条件搜索用户
        /// </summary>
        /// <param name="psql">搜索条件</param>
        public DataSet Query(string psql)
        {
            // The caller's text runs as it stands on the read-only connection, so it must be a
            // complete statement; the DataSet holds whatever tables it produces.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, psql);
        }

        /// <summary>
        /// pCondition is passed as a string for the procedure to apply; pageSize and pageNo select
        /// the page, and output slots 3 and 4 return the total record count and page count.
        /// </summary>
        public DataSet PagingByCondition(string pCondition, int pageSize, int pageNo, out int records, out int pages)
        {
            cmdText = "ProcUserFormPagingByCondition";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = pCondition;
            parameters[1].Value = pageSize;
            parameters[2].Value = pageNo;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, parameters);
            // The DBNull checks make a missing count read as 0 instead of letting Convert throw.
            records = parameters[3].Value == DBNull.Value ? 0 : Convert.ToInt32(parameters[3].Value);
            pages = parameters[4].Value == DBNull.Value ? 0 : Convert.ToInt32(parameters[4].Value);
            return ds;
        }

        /// <summary>
        /// 判断指定订单对应的用户是否是第一个Shop订单的客户
        /// </summary>
        public bool IsFirstShop(int userID, long formCode)
        {
            cmdText = "ProcOrderFormIsFirstShopEx";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = userID;
            parameters[1].Value = formCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);
            // Output slot 2 goes through Convert.ToBoolean, so any nonzero value means the order
            // is the user's first Shop order.
            return Convert.ToBoolean(parameters[2].Value);
        }

        /// <summary>
        /// 判断用户名是否被占用
        /// </summary>
        public bool IsUsedUserName(string userName)
        {
            // This local cmdText shadows the inherited field, so this method leaves the shared
            // field untouched.
            string cmdText = "select 1 from Users Where UserName=@UserName";

            // A null name becomes the empty string because a SqlParameter whose Value is null is
            // sent as not supplied. ExecuteScalar returns null when no row matches,
            // Convert.ToBoolean(null) is false, and the selected 1 converts to true.
            var result = SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText, new SqlParameter("@UserName", userName ?? string.Empty));

            return Convert.ToBoolean(result);
        }

        /// <summary>
        /// 判断邮件是否被占用
        /// </summary>
        public bool IsUsedEmail(string email)
        {
            string cmdText = "select 1 from Users where Email=@Email";

            // Uses the same pattern as IsUsedUserName, with the same null-to-empty rule, but
            // matches on Email.
            var result = SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText, new SqlParameter("@Email", email ?? string.Empty));

            return Convert.ToBoolean(result);
        }

        public DataSet SelectByPhone(string fromPhone)
        {
            // The parameter is built by name instead of taken from the cache, so "@fromPhone" must
            // match the procedure's declaration; the query runs on the read-only connection.
            cmdText = "ProcUsersSelectByPhone";

            SqlParameter[] parameters = new SqlParameter[] { 
                new SqlParameter("@fromPhone",fromPhone)
            };

            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, parameters);
        }

        /// <summary>
        ///  根据卡ID及用户ID 得到该卡是否可以充值为VIP客户,返回该卡的金额，如果返回0 表示该卡不符合条件
        /// </summary>
        /// <param name="cardID">卡ID</param>
        /// <param name="userID">用户ID</param>
        public int ActiveToVIP(string cardID, int userID, string csno)
        {
            cmdText = "ProcCNCVIPCardActive";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);

            parameters[0].Value = cardID;
            parameters[1].Value = userID;
            parameters[2].Value = csno;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);
            // Output slot 3 carries the card amount. Following the summary, 0 marks a card that
            // cannot be activated, while a value such as 100 means an eligible card worth 100.
            return Convert.ToInt32(parameters[3].Value);
        }

        /// <summary>
        /// 判断是否是老用户  true 是老用户，false 不是
        /// </summary>
        public bool IsOldUser(int userID)
        {
            // userID is an int, so the concatenated text can only contain digits. If no row
            // matches, the scalar is null, which converts to false.
            cmdText = "select IsOld from Users where UserID=" + userID;
            return Convert.ToBoolean(SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText));
        }

        /// <summary>
        ///  老用户是否可以购买裤子
        /// </summary>
        public bool CanBuyOldUserTrousers(int userID)
        {
            cmdText = "ProcSPOldUserBuyTrousers";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            parameters[0].Value = userID;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, parameters);
            // Output slot 1 becomes the answer; nonzero means the user may buy.
            return Convert.ToBoolean(parameters[1].Value);
        }

        /// <summary>
        /// 加入或移除黑名单
        /// </summary>
        public int UpdateBlacklist(int blackType, int userID, bool isBlicklist, string reasion)
        {
            // A blackType of 0 selects the IsBlacklist columns; any other value, not only 1,
            // selects the IsReturnBlack columns.
            if (blackType == 0)
            {
                cmdText = "update users set IsBlacklist={0} , BlackReason=@Reason where UserID={1} ";
            }
            else
            {
                cmdText = "update users set IsReturnBlack={0} , ReturnBlackReason=@Reason where UserID={1} ";
            }

            // The reason is passed as a parameter, while the flag and id are formatted into the
            // text below.
            SqlParameter reasionParam = new SqlParameter("@Reason", reasion);

            // For example, blackType 0, userID 42 and isBlicklist true give "update users set
            // IsBlacklist=1 , BlackReason=@Reason where UserID=42 ".
            cmdText = string.Format(cmdText, isBlicklist ? 1 : 0, userID);

            // Returns the number of rows affected, so 0 means no user had that id.
            return SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText, reasionParam);
        }

        /// <summary>
        /// 得到用户有效卡
        /// </summary>
        public DataSet GetValidCardsByUserID(int userID)
        {
            cmdText = "ProcSP_Card_ExpGetValidByUserID";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            parameters[0].Value = userID;

            // All tables the procedure returns are passed back as one DataSet.
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, parameters);
        }

        /// <summary>
        /// 根据UserID获得会员级别的名称
        /// </summary>
        /// <param name="userID">UserID</param>
        /// <returns>string</returns>
        public string GetUserLevelName(int userID)
        {
            // The LEFT JOIN keeps the user row even without a matching level; in that case
            // LevelName is DBNull and ToString yields an empty string.
            cmdText = @" SELECT b.LevelName FROM dbo.Users a LEFT JOIN dbo.UserLevel b ON a.LevelID=b.LevelID WHERE a.UserID=@UserID";

            DataTable dt;
            SqlParameter parameters = new SqlParameter("@UserID", userID);
            dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, parameters).Tables[0];

            // An unknown userID gives no rows. That case and a user without a level both return an
            // empty string.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["LevelName"].ToString();
            }
            else
            {
                return "";
            }

        }

        /// <summary>
        /// 分页获取保障价
        /// </summary>
        public DataSet GetProtectivePrice(int userid, int status, int pageNo, int pageSize, out int records)
        {
            cmdText = "ProcProtectivePriceList";

            // @Recount is InputOutput with no value set; after execution it holds the total record
            // count used for paging.
            SqlParameter prcount = new SqlParameter("@Recount", SqlDbType.Int);
            prcount.Direction = ParameterDirection.InputOutput;
            // These parameters are built by name rather than from the cache, so the names must
            // match the procedure's declaration.
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@UserID",userid),
                new SqlParameter("@Status",status),
                new SqlParameter("@indexPage",pageNo),
                new SqlParameter("PageSize",pageSize),
                 prcount
            };
            // This method and GetProtectivePriceLog run on CurrentConnection instead of
            // connString.
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, cmdText, parameters);
            // Convert.ToInt32 reads the output; a DBNull count would throw here.
            records = Convert.ToInt32(prcount.Value);
            return ds;
        }

        public DataTable GetProtectivePriceLog(int protectivePriceID)
        {
            cmdText = "ProcProtectivePriceLogGetByID";
            SqlParameter[] parameters = new SqlParameter[] {
                new SqlParameter("@ProtectivePriceID",protectivePriceID)
            };
            // Only the first result table is returned; any further tables are dropped.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, cmdText, parameters).Tables[0];
        }

        #region 用户活动奖励



        /// <summary>
        /// 过滤来源情况
        /// </summary>
        public SqlDataReader GetUserSourceType(int userid)
        {
            cmdText = "ProcUsersSourceTypeGetByUserid";
            SqlParameter[] parameters = new SqlParameter[] 
            {
                new SqlParameter("@userID",userid)
            };
            // The parameter is built by name, and the caller must close the returned reader to
            // free its connection.
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, cmdText, parameters);
        }
        #endregion

        #region 第二期会员2012-06-12

        /// <summary>
        /// 通过levelId获取积分倍数
        /// </summary>
        /// <param name="levelId">会员等级ID</param>
        public decimal GetPointRateByLevelId(string levelId)
        {
            // The rate starts at 1, so an unknown levelId yields 1 instead of failing. A level row
            // with PointRate 1.5 yields 1.5.
            decimal point = new decimal(1);
            cmdText = "Select * From UserLevel Where LevelId=@LevelId";
            SqlParameter prc = new SqlParameter("@LevelId", levelId);
            // Runs on the read-only connection, and only the first matching row is read.
            DataTable table = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, cmdText, prc).Tables[0];
            if (table.Rows.Count > 0)
            {
                point = Convert.ToDecimal(table.Rows[0]["PointRate"]);
            }
            return point;
        }

        /// <summary>
        /// 检查是否有权享受会员专区特权。
        /// 需满足以下条件：
        /// 老用户（来源不为5、8）
        /// 满足以下条件之一：
        ///     1.老用户已经购物过 即等级不=0
        ///     2.老用户UserDetail里的birthday 为当天
        /// </summary>
        /// <param name="userId">用户ID</param>
        public bool EntitledEnjoyMemberAreaAdvantages(int userId)
        {
            // Counts the user only if Source is neither 5 nor 8, IsOld is 1, and either a level
            // other than 0 exists or the birthday's month and day match today, ignoring the year.
            // Without a UserLevelInfo row, LevelId is NULL and "NULL <> 0" is not true, so only
            // the birthday test can qualify that user.
            cmdText = string.Format(@"SELECT COUNT(1) FROM Users u LEFT JOIN UserLevelInfo uli ON u.UserId = uli.UserId LEFT JOIN UserDetail ud ON u.UserId = ud.UserId WHERE u.Source <> 5 AND u.Source <> 8 AND u.IsOld = 1 AND (uli.LevelId <> 0  OR (DATEPART(MONTH,ud.Birthday) = DATEPART(MONTH,GETDATE()) AND DATEPART(DAY,ud.Birthday) = DATEPART(DAY,GETDATE()))) AND u.UserId = {0}", userId);
            object obj = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, cmdText);
            // COUNT returns how many joined rows matched; any value above 0, even 2 from repeated
            // joined rows, gives true.
            if (Convert.ToInt32(obj) == 0)
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}
