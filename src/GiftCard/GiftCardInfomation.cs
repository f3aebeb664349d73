/*
 * Reads a user's gift cards into model objects and gives back part of a card's used amount.
 * GetGiftCardInfo runs a procedure and maps each row of the first result table to a
 * GiftCardInfoModel. ReturnBack first lowers the card's used sum with a guarded UPDATE on
 * CurrentConnection. Only when a row changed does it record the movement through
 * ProcGiftCardIOInsert on the same connection.
 */
using System;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model;
using Selnotec.ERP.Model.GiftCard;


namespace Selnotec.ERP.DAL.GiftCard
{
    /// <summary>
    /// 礼品卡信息
    /// </summary>
    public class GiftCardInfomation : DalBase 
    {
        /// <summary>
        ///  获取礼品卡信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public IList<GiftCardInfoModel> GetGiftCardInfo(int userId)
        {
            List<GiftCardInfoModel> giftCardList = new List<GiftCardInfoModel>();
            DataSet ds = null;
            procName = "ProcGiftCardInfomation";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, procName);
            parameters[0].Value = userId;
            ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, procName, parameters);
            // Only the first table is read; an empty table yields an empty list, not null.
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                GiftCardInfoModel giftCard = new GiftCardInfoModel();
                giftCard.Id = row["CardID"].ToString();
                giftCard.Type = row["CardType"].ToString();
                // Values go through ToString before conversion, so a DBNull column becomes an
                // empty string and Convert.ToDecimal or Convert.ToDateTime throws FormatException.
                // Parsing also follows the current culture.
                giftCard.Denomination = Convert.ToDecimal(row["CardSum"].ToString());
                giftCard.UsedMoney = Convert.ToDecimal(row["UsedSum"].ToString());
                giftCard.ValiditUntil = Convert.ToDateTime(row["EndTime"].ToString());
                giftCard.Status = row["Status"].ToString();
                giftCard.Remarks = row["Remarks"].ToString();
                // These columns are converted directly without ToString, so a DBNull here throws
                // InvalidCastException instead.
                giftCard.IsMulti = Convert.ToBoolean(row["IsMulti"]);
                giftCard.AllowExp = Convert.ToBoolean(row["AllowExp"]);
                giftCard.AllowSpe = Convert.ToBoolean(row["AllowSpe"]);
                giftCard.AllowTrans = Convert.ToBoolean(row["AllowTrans"]);
                giftCard.MoneyLimit = Convert.ToDecimal(row["NeedSum"].ToString());
                giftCardList.Add(giftCard);
            }
            return giftCardList;
        }


        /// <summary>
        /// 从礼品卡退还到金额
        /// </summary>
        /// <param name="cardId"></param>
        /// <param name="returnSum"></param>
        /// <param name="oper"></param>
        /// <param name="ip"></param>
        /// <returns></returns>
        public bool ReturnBack(string cardId,decimal returnSum,string oper,string ip,string remark)
        {
            bool rval = false;
            // procName holds SQL text here, not a procedure name. The UsedSum>=@ReturnSum guard
            // means the subtraction never leaves UsedSum below zero. For example, with UsedSum 80,
            // returning 30 leaves 50, while returning 100 matches no row.
            procName = "update GiftCard set UsedSum=UsedSum-@ReturnSum,Status=2 where CardID=@CardID and UsedSum>=@ReturnSum";
            int ret= SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, procName,
                new SqlParameter("@CardID", (object)cardId ?? DBNull.Value),
                new SqlParameter("@ReturnSum", returnSum));
            // ret is the affected-row count. Zero means no card matched the ID or its used sum was
            // too small; the method then returns false without writing a movement record.
            if (ret > 0)
            {
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@CardID", cardId),  
                new SqlParameter("@UserID",SqlDbType.BigInt),
                new SqlParameter("@FormCode",SqlDbType.BigInt),
                new SqlParameter("@MoneySum",returnSum),
                new SqlParameter("@Direction",1),
                new SqlParameter("@ByPeople",oper),
                new SqlParameter("@IP",ip),
                new SqlParameter("@Remark",remark)
                };
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, "ProcGiftCardIOInsert", parameters);
                rval = true;
            }
            return rval;
        }
    }
}
