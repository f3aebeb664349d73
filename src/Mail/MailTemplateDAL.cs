/*
 * Stores and queries mail templates. Inserts, updates and deletes go through stored procedures,
 * while lookups use inline SQL. The write methods fill discovered procedure parameters by
 * position, so the values must be given in the order the procedure declares them. The query
 * methods return whole DataSets, either a short TemplateID and TemplateName list or full rows
 * joined with the category name.
 */
using System;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;

namespace Selnotec.ERP.DAL.Mail
{
    public class MailTemplateDAL : DalBase
    {
        #region 添加邮件模板信息
        /// <summary>
        /// 添加邮件模板信息
        /// </summary>
        /// <param name="templateName"></param>
        /// <param name="templateContent"></param>
        /// <param name="categoryID"></param>
        public void MailTemplateAdd(string TemplateName, string TemplateContent, int CateGoryID)
        {
            sqlstr = "ProcMailTemplateInsert";
            // The parameter array comes from the procedure's declared parameters. Index 0, 1 and 2
            // must be the name, the content and the category, in that order.
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet
                (connString, sqlstr);
            prams[0].Value = TemplateName;
            prams[1].Value = TemplateContent;
            prams[2].Value = CateGoryID;
            SqlHelper.ExecuteNonQuery
                (connString, CommandType.StoredProcedure, sqlstr, prams);
        }
        #endregion

        #region 编辑邮件模板信息
        /// <summary>
        /// 编辑邮件模板信息
        /// </summary>
        /// <param name="templateID"></param>
        /// <param name="templateName"></param>
        /// <param name="templateContent"></param>
        /// <param name="categoryID"></param>
        public void MailTemplateUpdate(int TemplateID, string TemplateName, string TemplateContent, int CategoryID)
        {
            sqlstr = "ProcMailTemplateUpdate";
            // Positional again: ID, name, content, category must match the procedure's declaration
            // order.
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, sqlstr);
            prams[0].Value = TemplateID;
            prams[1].Value = TemplateName;
            prams[2].Value = TemplateContent;
            prams[3].Value = CategoryID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlstr, prams);
        }
        #endregion

        #region 删除邮件模板信息
        /// <summary>
        /// 删除邮件模板信息
        /// </summary>
        /// <param name="templateID"></param>
        public void MailTemplateDelete(int TemplateID)
        {
            sqlstr = "ProcMailTemplateDelete";
            SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, sqlstr);
            prams[0].Value = TemplateID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sqlstr, prams);
        }
        #endregion

        #region 获得邮件模板信息
        /// <summary>
        /// 获得邮件模板信息
        /// </summary>
        /// <returns></returns>
        public DataSet GetMailTemplate()
        {
            StringBuilder sbSql = new StringBuilder();
            // Returns every template's ID and name with no filter or ordering.
            sbSql.Append("select TemplateID,TemplateName from MailTemplate");
            DataSet ds = SqlHelper.ExecuteDataset
                (connString, CommandType.Text, sbSql.ToString());
            return ds;
        }
        #endregion

        #region 根据模板名和模板内容查询
        /// <summary>
        /// 根据模板名和模板内容查询
        /// </summary>
        /// <param name="templateNameContent"></param>
        /// <returns></returns>
        public DataSet SearchMailTemplateByNameOrContent(string templateNameContent)
        {
            StringBuilder sbSql = new StringBuilder();
            DataSet ds;
            // A blank or whitespace-only search returns all templates, the same as
            // GetMailTemplate. The untrimmed text is what is searched otherwise.
            if (templateNameContent.Trim() == "")
            {
                sbSql.Append("select TemplateID,TemplateName from MailTemplate");
                ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sbSql.ToString());
            }
            else
            {
                // Matches the text anywhere in the name or in the content. Because it is bound as
                // a parameter and put inside a LIKE pattern, any % or _ in the input still acts as
                // a wildcard.
                sbSql.Append(@"select TemplateID,TemplateName from MailTemplate where TemplateName like '%' + @TemplateNameContent + '%' or TemplateContent like '%' + @TemplateNameContent + '%'");
                SqlParameter[] prams = { new SqlParameter("@TemplateNameContent", templateNameContent) };
                ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sbSql.ToString(), prams);
            }
            return ds;
        }
        #endregion

        #region 根据邮件模板信息类型获得邮件模板信息
        /// <summary>
        /// 根据邮件模板信息类型获得邮件模板信息
        /// </summary>
        /// <param name="categoryID"></param>
        /// <returns></returns>
        public DataSet GetMailTemplate1(int categoryId)
        {
            DataSet ds;
            // A categoryId of 0 means no category filter and returns every template.
            if (categoryId != 0)
            {
                StringBuilder sbSql = new StringBuilder();
                // The LEFT JOIN keeps templates whose CategoryID has no MailTemplateType row, and
                // gives them a NULL CategoryName.
                sbSql.Append("select a.*,b.CategoryName from MailTemplate a LEFT JOIN MailTemplateType b ON a.CategoryID=b.CateGoryID where a.CategoryID=@CategoryID");
                SqlParameter[] prams = { new SqlParameter("@CategoryID", SqlDbType.Int, 4) };
                prams[0].Value = categoryId;
                ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sbSql.ToString(), prams);
            }
            else
            {
                StringBuilder sbSql = new StringBuilder();
                sbSql.Append("select a.*,b.CategoryName from MailTemplate a LEFT JOIN MailTemplateType b ON a.CategoryID=b.CateGoryID");
                ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sbSql.ToString());
            }

            return ds;
        }
        #endregion

        #region 根据模板编号查询模板信息,用于修改
        /// <summary>
        /// 根据模板编号查询模板信息,用于修改
        /// </summary>
        /// <param name="templateID"></param>
        /// <returns></returns>
        public DataSet SearchMailTemplate(int TemplateID)
        {
            StringBuilder sbSql = new StringBuilder();
            // Returns every column of the one template with this ID, or an empty table if there is
            // none.
            sbSql.Append("select * from MailTemplate where TemplateID=@TemplateID");
            SqlParameter[] prams = { new SqlParameter("@TemplateID", SqlDbType.Int, 4) };
            prams[0].Value = TemplateID;
            DataSet ds = SqlHelper.ExecuteDataset
                (connString, CommandType.Text, sbSql.ToString(), prams);
            return ds;
        }
        #endregion
    }
}
