/*
 * Answers three VIP questions with single queries: whether a user qualifies for member-area
 * benefits, whether any code in a list maps to a VIP product, and whether one product code is a
 * VIP product.
 */
using Microsoft.ApplicationBlocks.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Marketing
{
    public class VipMemberArea : DalBase
    {
        /// <summary>
        /// 是否VIP会员
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public bool EntitledEnjoyMemberAreaAdvantages(int userId)
        {

            // A user qualifies when the source is neither 5 nor 8, IsOld is 1, and either the
            // level is not 0 or today's month and day match the birthday. Because of the left
            // joins, a user without a level row can still qualify through the birthday branch.
            SPNAME = string.Format(@"SELECT COUNT(1) FROM Users u(nolock) LEFT JOIN UserLevelInfo uli(nolock) ON u.UserId = uli.UserId LEFT JOIN UserDetail ud(nolock) ON u.UserId = ud.UserId WHERE u.Source <> 5 AND u.Source <> 8 AND u.IsOld = 1 AND (uli.LevelId <> 0  OR (DATEPART(MONTH,ud.Birthday) = DATEPART(MONTH,GETDATE()) AND DATEPART(DAY,ud.Birthday) = DATEPART(DAY,GETDATE()))) AND u.UserId = {0}", userId);

            object _ReObj = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, SPNAME);

            if (Convert.ToInt32(_ReObj) == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 是否VIP会员商品
        /// </summary>
        /// <param name="skuStr"></param>
        /// <returns></returns>
        public bool ContainVipMemberAreaProduct(string skuStr)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            List<string> names = new List<string>();
            // Items are comma-separated and may be wrapped in single quotes with doubled inner
            // quotes. For example, "'A1', B2,,'O''K'" yields A1, B2 and O'K, and the empty item is
            // skipped.
            foreach (string item in (skuStr ?? string.Empty).Split(','))
            {
                string sku = item.Trim();
                if (sku.Length >= 2 && sku[0] == '\'' && sku[sku.Length - 1] == '\'')
                    sku = sku.Substring(1, sku.Length - 2).Replace("''", "'");
                if (sku.Length == 0)
                    continue;
                // Each code gets its own numbered parameter, @Sku0, @Sku1 and so on, and only
                // these names are joined into the IN list.
                string name = "@Sku" + parameters.Count;
                names.Add(name);
                parameters.Add(new SqlParameter(name, sku));
            }
            // An empty or all-blank list returns false without querying, which also avoids an IN
            // clause with nothing in it.
            if (parameters.Count == 0)
                return false;

            // A row is returned when any listed clothes code belongs to a product that appears in
            // w_Vip_Products.
            SPNAME = "SELECT top 1 ProductCode from w_Vip_Products(nolock) where EXISTS(SELECT TOP 1 1 FROM Clothes(nolock) WHERE clothescode  in (" + string.Join(",", names.ToArray()) + ") AND ProductCode=w_Vip_Products.ProductCode)";
            DataTable _DT = SqlHelper.ExecuteDataset(connString, CommandType.Text, SPNAME, parameters.ToArray()).Tables[0];
            if (_DT != null && _DT.Rows.Count > 0)
                return true;
            else
                return false;
        }

        /// <summary>
        /// 判断产品是否vip产品
        /// </summary>
        /// <param name="productId"></param>
        /// <returns></returns>
        public bool IsVipMemberAreaProduct(string productId)
        {
            SPNAME = "select top 1 1 from w_Vip_Products(nolock) where ProductCode=@ProductCode";
            // A null code is sent as an empty string, and any returned row means the product is a
            // VIP product.
            DataTable _DT = SqlHelper.ExecuteDataset(connString, CommandType.Text, SPNAME, new SqlParameter("@ProductCode", productId ?? string.Empty)).Tables[0];
            if (_DT != null && _DT.Rows.Count > 0)
                return true;
            else
                return false;
        }
    }
}
