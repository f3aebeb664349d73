using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.Product
{
	/// <summary>
	/// 提供产品相关查询操作的工具
	/// </summary>
	public static class ProductQueryUtil
	{
		/// <summary>
		/// The get sql by category and properties.
		/// </summary>
		/// <param name="categoryId">
		/// 长数类别
		/// </param>
		/// <param name="props">
		/// 属性ID-属性值ID集合
		/// </param>
		/// <param name="beginWithWhere">
		/// 是否用'where 1=1'开始，else 用'and'开始
		/// </param>
		/// <param name="tableName">
		/// 表名
		/// </param>
		/// <returns>
		/// 返回sql语句段
		/// </returns>
		public static string GetSqlByCategoryAndProperties(int categoryId, Dictionary<int, int> props, bool beginWithWhere, string tableName)
		{
			StringBuilder sb = new StringBuilder();
			if (beginWithWhere) sb.Append(" where 1=1 ");

			// tableName must not be null because Trim is called on it; an empty or blank name
			// leaves columns unqualified.
			string tn = string.IsNullOrEmpty(tableName.Trim()) ? string.Empty : tableName.Trim() + ".";
			// Matches the category itself as well as every child category listed in
			// New_Category_Relation.
			if (categoryId > 0)//add sql where by category id
				sb.AppendFormat(" and ( {0}CategoryCode in (select ChildCategoryCode from New_Category_Relation \r\nwhere categorycode= {1}) or {0}CategoryCode={1})"
					, tn, categoryId);
			if (props != null && props.Count > 0)//add sql whre by properities,include by features;
			{
				StringBuilder subSqlString = new StringBuilder();
				int i = 0;
				// INTERSECT keeps only products matching every property/value pair. Because the
				// dictionary is keyed by property, each property can require only one value.
				foreach (KeyValuePair<int, int> item in props)
				{
					subSqlString.AppendFormat("{0} (SELECT ClothesCode FROM New_Clothes_Info where PropertyID={1} and PropertyValueID={2})"
						, (i == 0 ? " " : " INTERSECT ")
						, item.Key, item.Value);
					i++;
				}
				sb.AppendFormat(" and {0}ClothesCode in ({1})", tn, subSqlString);
			}
			return sb.ToString();
		}

		/// <summary>
		/// 通过类别ID列表获得符合条件的查询条件
		/// </summary>
		/// <param name="categoryIds">
		/// 类别ID列表
		/// </param>
		/// <param name="beginWithWhere">
		/// 起始关键词，true为where 1=1，false为and
		/// </param>
		/// <param name="tableName">
		/// 要使用的查询表名
		/// </param>
		/// <returns>
		/// 符合条件的查询条件SQL语句片段
		/// </returns>
		public static string GetSqlByCategoryIds(IList<string> categoryIds, bool beginWithWhere, string tableName)
		{
			StringBuilder sb = new StringBuilder();
			if (beginWithWhere) sb.Append(" where 1=1 ");
			// With no category IDs, only the optional where prefix is returned, so the caller's
			// query stays unfiltered.
			if (categoryIds == null || categoryIds.Count == 0) return sb.ToString();

			string tn = string.IsNullOrEmpty(tableName.Trim()) ? string.Empty : tableName.Trim() + ".";
			string condition = Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(categoryIds);
			sb.AppendFormat(" and ( {0}CategoryCode in (select ChildCategoryCode from New_Category_Relation \r\nwhere categorycode in ({1})) or {0}CategoryCode in ({1}))"
					, tn, condition);
			return sb.ToString();
		}
	}
}
