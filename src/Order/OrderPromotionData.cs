/*
 * Stores and reads the promotions applied to an order, keyed by its numeric form code, in the
 * OrderPromotion table. ClearAndInsert deletes the order's rows and then sends one INSERT per
 * promotion, batched into a single command. IsAppliedPromotion and GetPromotionByFormCode read the
 * rows back, and every call runs on CurrentConnection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Text;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Order;
using Common.Logging;

namespace Selnotec.ERP.DAL.Order
{
    public class OrderPromotionData : DalBase
    {
        private const string INSERT_PROMOTION_SQL = "INSERT INTO OrderPromotion(FormCode,LineID,PromotionId,PromotionName) VALUES({0},{1},@promotionId{2},@promotionName{2});";
        private const string CLEAR_PROMOTION_SQL = "Delete OrderPromotion where formcode={0}";
        private const string IS_APPLIED_PROMOTION_SQL = "Select 1 from OrderPromotion(nolock) where formcode={0} and promotionid=@promotionId";
        private const string SELECT_PROMOTIONBYFORMCODE = "Select distinct promotionname from OrderPromotion(nolock) where formcode={0} and isConditionItem <> 1";
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public void Insert(long formCode, List<OrderPromotionInfo> infos)
        {
            StringBuilder sb = new StringBuilder();
            var parameters = new List<SqlParameter>();
            if (infos != null && infos.Count > 0)
            {
                foreach (OrderPromotionInfo info in infos)
                {
                    // Each promotion adds two parameters, so halving the count gives a running
                    // index 0, 1, 2 that keeps names unique within the batch. For the third
                    // promotion the count is 4, giving @promotionId2 and @promotionName2. LineID
                    // is written as 0 on every row.
                    int index = parameters.Count / 2;
                    sb.AppendFormat(INSERT_PROMOTION_SQL, formCode, 0, index);
                    parameters.Add(new SqlParameter("@promotionId" + index, Convert.ToString((object)info.Promotion.Id)));
                    parameters.Add(new SqlParameter("@promotionName" + index, Convert.ToString((object)info.Promotion.Name)));
                }                
            }
            // A null or empty list leaves the builder empty, so no command is sent.
            if (sb.Length == 0) return;
            SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, sb.ToString(), parameters.ToArray());
        }

        public void ClearAndInsert(long formCode, List<OrderPromotionInfo> infos)
        {
            // The delete runs first so that rows from an earlier save do not remain beside the new
            // list; with an empty list the order ends up with no promotion rows.
            Clear(formCode);
            Insert(formCode,infos);
        }

        private void Clear(long formCode)
        {
            queryText = string.Format(CLEAR_PROMOTION_SQL, formCode);
            SqlHelper.ExecuteNonQuery(this.CurrentConnection, CommandType.Text, queryText);
        }

        public bool IsAppliedPromotion(long formCode,string promotionId)
        {
            queryText = string.Format(IS_APPLIED_PROMOTION_SQL, formCode);
            object ret = SqlHelper.ExecuteScalar(this.CurrentConnection, CommandType.Text, queryText, new SqlParameter("@promotionId", (object)promotionId ?? string.Empty));
            // ExecuteScalar yields 1 when a matching row exists and null otherwise, and
            // Convert.ToBoolean maps null to false.
            return Convert.ToBoolean(ret);
        }

        /// <summary>
        /// 区分内部促销名称
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable GetPromotionByFormCode(long formCode)
        {
            // Rows whose isConditionItem is 1 or NULL are left out, since the <> comparison is not
            // true for NULL; repeated names collapse through distinct.
            queryText = string.Format(SELECT_PROMOTIONBYFORMCODE, formCode); 
            DataSet ds = SqlHelper.ExecuteDataset(this.CurrentConnection, CommandType.Text, queryText);
            return ds.Tables[0];
        }      
    }
}
