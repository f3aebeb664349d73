/*
 * Reads and maintains three levels of return reasons: product types stored as StatusCodeInfo codes
 * under one fixed CodeType, categories in ReturnReasonCategory tied to a product type, and reason
 * details in ReturnReasonNew tied to a category. Reject reasons are also kept in ReturnReasonNew,
 * under typeId 1 and without a category. Reads filter out rows that are disabled or marked
 * deleted, and the delete methods only set those flags, so removed rows stay in the tables. The
 * product-type and reason inserts take the next id from the current maximum inside a unit of work
 * and reuse it as the sort value. The Validate methods let callers check for a duplicate name
 * before inserting.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using Selnotec.Common;

namespace Selnotec.ERP.DAL.Order.AfterSales
{
    public class ReturnReason:DalBase
    {
        /// <summary>
        /// Returns the whole DataSet rather than its first table, holding the undeleted reasons of
        /// one type in SortOrder order; the inserts below write type 0 for category reasons and 1
        /// for reject reasons.
        /// </summary>
        public DataSet ListByTypeID(string pTypeID)
        {
            sql = @"Select ReasonId,Reason,TypeId,CategoryId From ReturnReasonNew(nolock) Where TypeId=@TypeId and IsDelete=0 order by SortOrder";
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, sql, CreateParameter("@TypeId", pTypeID));
        }

        /// <summary>
        /// 获取全部产品类型
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllProductTypes()
        {
            // Aliases CodeNo and CodeDesc as ProductType and ProductTypeName, and lists only
            // enabled codes, so a type removed by DeleteProductType disappears here.
            sql = @"select CodeNo ProductType,CodeDesc ProductTypeName from StatusCodeInfo where CodeType='退换货原因产品类型' and enabled=1 order by CodeNo";
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// 获取全部原因类型
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllReasonTypes()
        {
            // Lists every undeleted category across all product types;
            // GetReturnReasonsByProductType narrows the same rows to one type.
            sql = @"select categoryId,productType,categoryName from ReturnReasonCategory(nolock) where isDelete=0";
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, sql).Tables[0];
        }

        /// <summary>
        /// 插入一个新的产品类型
        /// </summary>
        public void InsertNewProductType(string text,string oper)
        {
            // The max lookup and the insert share one unit of work, and Complete is called only
            // after both statements return without throwing.
            using (IUnitOfWork trans = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // The next code is the highest existing code plus one, counted over all codes of
                // this CodeType including disabled ones; for example, codes up to 7 give 8.
                sql = @"select max(CodeNo)+1 from StatusCodeInfo where CodeType='退换货原因产品类型'";
                object objCode = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, sql);
                // With no codes yet, MAX returns NULL, which ExecuteScalar hands back as DBNull,
                // so numbering starts at "01" and SortNo becomes Convert.ToInt32("01") = 1.
                if (objCode == null || objCode == DBNull.Value)
                    objCode = "01";
                // The insert is positional, so the values must follow the table's column order;
                // the new code doubles as its sort number.
                sql = @"insert into StatusCodeInfo values('退换货原因产品类型',@CodeNo,@CodeDesc,@SortNo,1,@Oper,getdate(),NULL,NULL)";
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                    CreateParameter("@CodeNo", objCode.ToString()),
                    CreateParameter("@CodeDesc", text),
                    CreateParameter("@SortNo", System.Convert.ToInt32(objCode)),
                    CreateParameter("@Oper", oper));
                trans.Complete();
            }
        }
        /// <summary>
        /// 插入一个新的原因类型
        /// </summary>
        public void InsertNewReasonType(string text, string productType)
        {
            // Inserts product type, name and 0 positionally in the table's column order, on
            // CurrentConnection, without opening a unit of work as the other inserts do, and
            // without supplying an id.
            sql = @"insert into ReturnReasonCategory values(@ProductType,@CategoryName,0)";
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                CreateParameter("@ProductType", productType),
                CreateParameter("@CategoryName", text));
        }

        /// <summary>
        /// 插入一个新的原因
        /// </summary>
        /// <param name="text"></param>
        /// <param name="categoryId"></param>
        public void InsertNewReasonDetail(string text, string categoryId)
        {
            using (IUnitOfWork trans = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // Ids for category reasons are numbered only among typeId 0 rows, separately from
                // reject reasons, and deleted rows still count; for example, a highest id of 12
                // gives 13.
                sql = @"select max(ReasonId)+1 from ReturnReasonNew where typeId=0";
                object objCode = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, sql);
                if (objCode == null || objCode == DBNull.Value)
                    objCode = "001";
                // The values are positional: id, the type '0' that the category reads filter on,
                // text, sort order, 0, and the category.
                sql = @"insert into ReturnReasonNew values(@ReasonId,'0',@Reason,@SortOrder,0,@CategoryId)";
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                    CreateParameter("@ReasonId", objCode.ToString()),
                    CreateParameter("@Reason", text),
                    CreateParameter("@SortOrder", objCode.ToString()),
                    CreateParameter("@CategoryId", categoryId));
                trans.Complete();
            }
        }

        /// <summary>
        /// 插入一个新的拒收退货原因
        /// </summary>
        public void InsertNewRejectReasonDetail(string text)
        {
            using (IUnitOfWork trans = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // Reject reasons are numbered separately among typeId 1 rows; with none yet,
                // numbering starts at "01".
                sql = @"select max(ReasonId)+1 from ReturnReasonNew where typeId=1";
                object objCode = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, sql);
                if (objCode == null || objCode == DBNull.Value)
                    objCode = "01";
                // Written with type '1' and a NULL category, so reads that filter on a category or
                // on typeId '0' never return these rows; ListByTypeID with "1" does.
                sql = @"insert into ReturnReasonNew values(@ReasonId,'1',@Reason,@SortOrder,0,NULL)";
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql,
                    CreateParameter("@ReasonId", objCode.ToString()),
                    CreateParameter("@Reason", text),
                    CreateParameter("@SortOrder", objCode.ToString()));
                trans.Complete();
            }
        }

        /// <summary>
        /// 修改产品类型
        /// </summary>
        public void UpdateProductType(string text, string oper, string codeNo)
        {
            // Changes only the description and audit fields; the code itself stays, so categories
            // stored with that code as their productType keep pointing at it.
            string sql = @"update StatusCodeInfo set CodeDesc=@CodeDesc,UpdateBy=@Oper,UpdateDate=getdate() where CodeType='退换货原因产品类型' and CodeNo=@CodeNo";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                CreateParameter("@CodeDesc", text),
                CreateParameter("@Oper", oper),
                CreateParameter("@CodeNo", codeNo));
        }

        /// <summary>
        /// 修改原因类型
        /// </summary>
        public void UpdateReasonType(string text, string categoryId)
        {
            string sql = @"update ReturnReasonCategory set categoryName=@CategoryName where categoryId=@CategoryId";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                CreateParameter("@CategoryName", text),
                CreateParameter("@CategoryId", categoryId));
        }

        /// <summary>
        /// 修改原因
        /// </summary>
        public void UpdateReasonDetail(string reasonId, string reason)
        {
            // Limited to typeId '0', so a reject reason that shares the same id number, which
            // separate numbering allows, is left unchanged.
            string sql = @"update ReturnReasonNew set Reason=@Reason where ReasonId=@ReasonId and typeId='0'";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                CreateParameter("@Reason", reason),
                CreateParameter("@ReasonId", reasonId));
        }

        /// <summary>
        /// 删除产品类型
        /// </summary>
        public void DeleteProductType(string oper, string codeNo)
        {
            // Soft delete: Enabled=0 hides the code from GetAllProductTypes and
            // ValidateProductTypeExists, yet it still counts toward the next code in
            // InsertNewProductType; its categories are not touched.
            string sql = @"update StatusCodeInfo set Enabled=0,UpdateBy=@Oper,UpdateDate=getdate() where CodeType='退换货原因产品类型' and CodeNo=@CodeNo";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                CreateParameter("@Oper", oper),
                CreateParameter("@CodeNo", codeNo));
        }

        /// <summary>
        /// 删除原因类型
        /// </summary>
        public void DeleteReasonType(string categoryId)
        {
            // Flags only the category; its reasons keep isDelete=0 and their categoryId.
            string sql = @"update ReturnReasonCategory set isDelete=1 where categoryId=@CategoryId";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, CreateParameter("@CategoryId", categoryId));
        }

        /// <summary>
        /// 删除原因
        /// </summary>
        public void DeleteReasonDetail(string reasonId)
        {
            // Soft delete by id among ordinary reasons (typeId '0') only.
            string sql = @"update ReturnReasonNew set isDelete=1 where ReasonId=@ReasonId and typeId='0'";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, CreateParameter("@ReasonId", reasonId));
        }

        /// <summary>
        /// 按照产品类型获取所有原因类型
        /// </summary>
        public DataTable GetReturnReasonsByProductType(string productType)
        {
            // Matches the productType value that InsertNewReasonType stored, skipping deleted
            // categories.
            sql = @"select categoryId,categoryName from ReturnReasonCategory(nolock) where productType=@ProductType and isDelete=0";
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, sql, CreateParameter("@ProductType", productType)).Tables[0];
        }

        /// <summary>
        /// 按照原因类型获取所有原因
        /// </summary>
        public DataTable GetDetailReasonsByReasonType(string categoryId)
        {
            // Only typeId '0' rows are written with a category, and the typeId filter keeps reject
            // reasons out regardless.
            sql = @"select reasonId,reason from ReturnReasonNew(nolock) where categoryId=@CategoryId and isDelete=0 and typeId='0'";
            return SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, sql, CreateParameter("@CategoryId", categoryId)).Tables[0];
        }

        /// <summary>
        /// 按照原因ID获取一条原因明细
        /// </summary>
        /// <param name="reasonId"></param>
        /// <returns></returns>
        public DataTable GetDetailReasonByReasonId(string reasonId)
        {
            System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
            // The left join keeps a reason whose category row is missing, returning NULL for
            // productType.
            strBuilder.Append(@"select reasonId,reason,rr.categoryId,rc.productType from ReturnReasonNew(nolock) rr");
            strBuilder.Append(@" left join ReturnReasonCategory(nolock) rc on rr.categoryId=rc.categoryId");
            strBuilder.Append(@" where rr.reasonId=@ReasonId and rr.isDelete=0 and rr.typeId='0'");
            DataTable dt = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, strBuilder.ToString(), CreateParameter("@ReasonId", reasonId)).Tables[0];

            // When no undeleted typeId '0' reason has this id, the lookup falls back to the
            // returnReason table, whose result has only reasonId and reason columns, so callers
            // must not assume categoryId or productType exist.
            if (dt == null || dt.Rows.Count == 0)
            {
                strBuilder = new System.Text.StringBuilder();
                strBuilder.Append(@"select reasonId,reason from returnReason(nolock) where reasonId=@ReasonId");
                dt = SqlHelper.ExecuteDataset(connString, System.Data.CommandType.Text, strBuilder.ToString(), CreateParameter("@ReasonId", reasonId)).Tables[0];
            }
            return dt;
        }

        /// <summary>
        /// 验证产品类型是否存在
        /// </summary>
        public bool ValidateProductTypeExists(string text)
        {
            sql = @"select codeno from statusCodeInfo(nolock) where CodeType='退换货原因产品类型' and Enabled=1 and codeDesc=@CodeDesc";
            // The name is trimmed before comparing, and ExecuteScalar returns null when no row
            // matches, so any enabled code with this description gives true.
            object tmp = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.Text, sql, CreateParameter("@CodeDesc", text.Trim()));
            return tmp != null;
        }

        /// <summary>
        /// 验证原因类型是否存在
        /// </summary>
        public bool ValidateReasonCategoryExists(string productType, string text)
        {
            // The duplicate check is scoped to one product type, so the same category name can
            // exist under different types.
            sql = @"select categoryId from ReturnReasonCategory(nolock) where isDelete=0 and productType=@ProductType and categoryName=@CategoryName";
            object tmp = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.Text, sql,
                CreateParameter("@ProductType", productType),
                CreateParameter("@CategoryName", text.Trim()));
            return tmp != null;
        }

        /// <summary>
        /// 验证原因是否存在
        /// </summary>
        public bool ValidateReasonDetailExists(string categoryId, string text)
        {
            // Scoped to one category and to undeleted rows; typeId is not filtered, though only
            // typeId '0' rows are written with a category.
            sql = @"select reasonId from ReturnReasonNew(nolock) where isDelete=0 and categoryId=@CategoryId and reason=@Reason";
            object tmp = SqlHelper.ExecuteScalar(connString, System.Data.CommandType.Text, sql,
                CreateParameter("@CategoryId", categoryId),
                CreateParameter("@Reason", text.Trim()));
            return tmp != null;
        }

        private static SqlParameter CreateParameter(string name, object value)
        {
            // A null value is sent as an empty string rather than SQL NULL, so every parameter
            // built here carries a value.
            return new SqlParameter(name, value ?? string.Empty);
        }
    }
}
