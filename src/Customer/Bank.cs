/*
 * Reads and changes a customer's money balance and points through stored procedures. Each method
 * first sets the inherited procedureName and then binds its parameters. Some methods take the
 * parameter list from SqlHelperParameterCache and fill it by position. Others build the list by
 * hand. The calls run on connString, on CurrentConnection, or on DBConn.CustomerConnString, so
 * they do not all share one connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model;
using Microsoft.ApplicationBlocks.Data;
using System.Transactions;

namespace Selnotec.ERP.DAL.Customer
{
    /// <summary>
    /// 处理帐户余额及积分
    /// </summary>
    public class Bank : DalBase
    {
        /// <summary>
        /// Returns an open reader. The caller must close it so that the connection SqlHelper opened
        /// for it is released.
        /// </summary>
        public SqlDataReader View(int pUserID)
        {
            procedureName = "ProcBankView";
            // The cached set follows the procedure's own declared parameter order, so paras[0] is
            // its first parameter whatever that parameter is named.
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, procedureName);
            paras[0].Value = pUserID;
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, procedureName, paras);
        }

        public void SetUserMoney(int pUserID, decimal pMoeny, long formcode, string paymentTypeid, decimal giftSum,string inputMan,string byPeople,string remark,string ip)
        {
            procedureName = "ProcBankSetUserMoneyEx";
            // The array order and the index assignments below must stay aligned. Adding a
            // parameter in the middle shifts every later index.
            SqlParameter[] paras = new SqlParameter[]{
				new SqlParameter("@UserID",SqlDbType.Int)
				,new SqlParameter("@UserMoney",SqlDbType.Decimal)
				,new SqlParameter("@FormCode",SqlDbType.BigInt)
                ,new SqlParameter("@PaymentTypeID",SqlDbType.Char)
                ,new SqlParameter("@GiftSum",SqlDbType.Decimal)
                ,new SqlParameter("@InputMan",SqlDbType.VarChar)
                ,new SqlParameter("@ByPeople",SqlDbType.VarChar)
                ,new SqlParameter("@Remark",SqlDbType.NVarChar)
                ,new SqlParameter("@IP",SqlDbType.NVarChar)
			};
            paras[0].Value = pUserID;
            paras[1].Value = pMoeny;
            paras[2].Value = formcode;
            paras[3].Value = paymentTypeid;
            paras[4].Value = giftSum;
            paras[5].Value = inputMan;
            paras[6].Value = byPeople;
            paras[7].Value = remark;
            paras[8].Value = ip;
            // Runs on CurrentConnection, unlike View, which opens its own connection from
            // connString.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, procedureName, paras);
        }

        public decimal GetUserMoney(int pUserID)
        {
            procedureName = "ProcBankGetUserMoney";
            // The procedure writes the balance into @reMoney.
            SqlParameter para = new SqlParameter("@reMoney", SqlDbType.Decimal);
            para.Direction = ParameterDirection.InputOutput;
            // Precision 18 and scale 2 keep the fractional digits of the output. With the default
            // scale of 0, a balance of 12.50 would come back without its cents.
            para.Precision = 18;
            para.Scale = 2;
            SqlParameter[] paras = new SqlParameter[] 
            { 
                new SqlParameter("@userID",pUserID),
                para 
            };
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, procedureName, paras);
            // If the procedure leaves @reMoney NULL, para.Value is DBNull and Convert.ToDecimal
            // throws rather than returning 0.
            return Convert.ToDecimal(para.Value);
        }

        #region integral
        /// <summary>
        /// 获得会员当前积分
        /// </summary>
        public int GetUserPoints(int userID)
        {
            procedureName = "ProcBankGetPoints";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, procedureName);
            paras[0].Value = userID;
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.StoredProcedure, procedureName, paras);
            // ExecuteScalar gives null when the procedure returns no row, which is mapped to 0
            // points. A row whose first column is NULL yields DBNull, and Convert.ToInt32 throws
            // on it.
            return (null == obj) ? 0 : Convert.ToInt32(obj);
        }

        /// <summary>
        /// 修改积分
        /// </summary>
        public void UpdateUserPoints(int userID, int points, string RelateCode, string inputMan, string mark, string ip, decimal price)
        {
            procedureName = "ProcBankSetPoints";
            // The values are bound by position against the cached parameter set, so their meaning
            // depends entirely on the procedure's declaration order.
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, procedureName);
            paras[0].Value = userID;
            paras[1].Value = points;
            paras[2].Value = RelateCode;
            paras[3].Value = inputMan;
            // The fifth parameter also receives inputMan, and the eighth is always 1.
            paras[4].Value = inputMan;
            paras[5].Value = mark;
            paras[6].Value = ip;
            paras[7].Value = 1;
            paras[8].Value = price;
            int count = SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, procedureName, paras);
        }

        /// <summary>
        /// 根据定单号设积分
        /// </summary>
        public void SetPointsByFormCode(long orderId, int points, string remark)
        {
            procedureName = "ProcBankSetPointsByFormCode";
            // InputMan and ByPeople are sent as empty strings, so callers cannot supply them.
            SqlParameter[] paras = new SqlParameter[] {
				new SqlParameter("@formCode",orderId),
				new SqlParameter("@points",points),
				new SqlParameter("@InputMan",""),
                new SqlParameter("@ByPeople",""),
                new SqlParameter("@Remark",remark),
				new SqlParameter("@rs",SqlDbType.BigInt,50)
			};
            // @rs must be marked Output so the procedure can assign it. Without this, it would be
            // passed as input only.
            paras[5].Direction = ParameterDirection.Output;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, procedureName, paras);
        }

        /// <summary>
        /// 更新会员积分账户，直接扣除及增加积分，并更新其他相关信息
        /// </summary>
        /// <param name="userId">用户ID</param>
        /// <param name="points">积分数，正为增加积分，负为扣除积分</param>
        /// <param name="relateCode">相关订单号</param>
        /// <param name="ioType">积分生成方式</param>
        public int UpdateUserPoints(int userId, int points, string relateCode, string inputMan, string byPeople, string remark, string ip, int ioType, decimal consume, decimal pointRate, bool isChangeExpireTime, short sourceId)
        {
            // Returns the value the procedure leaves in @rs. A DBNull there makes Convert.ToInt32
            // throw.
            procedureName = "ProcBankSetPoints4";
            SqlParameter rs = new SqlParameter("@rs", SqlDbType.Int) { Direction = ParameterDirection.InputOutput };
            SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@UserID",userId),
                new SqlParameter("@points",points),
                new SqlParameter("@RelateCode",relateCode),
                new SqlParameter("@InputMan",inputMan),
                new SqlParameter("@ByPeople",byPeople),
                new SqlParameter("@Remark",remark),
                new SqlParameter("@IP",ip),
                new SqlParameter("@iotype",ioType),
                new SqlParameter("@consume",consume),
                new SqlParameter("@pointRate",pointRate),
                new SqlParameter("@IsChangeTime",isChangeExpireTime),
                new SqlParameter("@SourceId", sourceId),
                rs
            };
            // Uses the customer connection string directly, so this call runs outside
            // CurrentConnection even when other calls on this object use it.
            SqlHelper.ExecuteNonQuery(Selnotec.ERP.DAL.DBConn.CustomerConnString, CommandType.StoredProcedure, procedureName, paras);
            return Convert.ToInt32(rs.Value);
        }
        #endregion
    }
}
