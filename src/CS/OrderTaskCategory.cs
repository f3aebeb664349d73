/*
 * Reads and writes rows of the OrderTaskCate table, a list of task categories linked into a tree
 * through ParentID. Creation and deletion go through stored procedures whose results come back in
 * parameters read by index after execution, while the other methods run text SQL directly. Every
 * method puts its command text in the inherited strSql member before running it, so that member
 * holds only the last command issued on the instance. No method needs another to have been called
 * first.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
namespace Selnotec.ERP.DAL.CS
{
    /// <summary>
    /// 任务类型类
    /// </summary>
    public class OrderTaskCategory : DalBase
    {
        public int Add(string cateName,string description,int parentID)
        {
            strSql = "ProcOrderTaskCateInsert";
            // The parameter set is discovered from the procedure's own declaration, so indexes 0
            // to 3 follow its declared order; reordering the procedure's parameters would shift
            // every index used here.
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, strSql);
            parms[0].Value = cateName;
            parms[1].Value = description;
            parms[2].Value = parentID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSql, parms);
            // Index 3 is read only after execution, so it returns the value the procedure wrote
            // back.
            return Convert.ToInt32(parms[3].Value);
        }
        public void Rename(int cateID,string name)
        {
            strSql = @"update OrderTaskCate set CategoryName=@Name where CategoryID=@CategoryID";
            // Apostrophes are stripped before binding, so a name like O'Neil is stored as ONeil; a
            // null name throws before the database is reached.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSql,
                new SqlParameter("@Name", name.Replace("'", "")),
                new SqlParameter("@CategoryID", cateID));
        }

        public void UpdateDescription(int cateID,string description)
        {
            strSql = @"update OrderTaskCate set Desp=@Desp where CategoryID=@CategoryID";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSql,
                new SqlParameter("@Desp", description.Replace("'", "")),
                new SqlParameter("@CategoryID", cateID));
        }

        public void UpdateTemplate(int cateID, string template)
        {
            strSql = @"update OrderTaskCate set Template=@Template where CategoryID=@CategoryID";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSql,
                new SqlParameter("@Template", template.Replace("'", "")),
                new SqlParameter("@CategoryID", cateID));
        }

        public string GetTemplate(int cateID)
        {
            strSql = @"select template from ordertaskcate(nolock) where categoryid={0}";
            strSql = string.Format(strSql, cateID);
            object o = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql);
            // ExecuteScalar gives null when no row matches and DBNull when the column is NULL;
            // DBNull prints as an empty string, so both cases return empty.
            return o == null ? string.Empty : o.ToString();
        }

        public DataTable ListAll()
        {
            // Rows flagged with IsDelete are left out here, unlike SearchTree.
            strSql = @"SELECT CategoryID,CategoryName,ParentID,Desp FROM OrderTaskCate where IsDelete=0";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql).Tables[0];
        }

        public string GetDequeryText(int cateID)
        {
            strSql = @"select Desp from OrderTaskCate where CategoryID=" + cateID;
            return SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql).ToString();
        }

        public void UpdateParentID(int cateID,int parentID)
        {
            strSql = @"update OrderTaskCate set ParentID={0} where CategoryID={1}";
            strSql = string.Format(strSql, parentID, cateID);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSql);
        }

        public DataTable Search(string keyword)
        {
            // The keyword is wrapped in % on both sides, so "ab" matches "xaby"; % or _ inside the
            // keyword still act as LIKE wildcards after apostrophes are removed.
            strSql = @"SELECT  CategoryID,CategoryName,Desp FROM OrderTaskCate WHERE CategoryName like '%' + @Keyword + '%'";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql,
                new SqlParameter("@Keyword", keyword.Replace("'",""))).Tables[0];
            
           
        }

        public DataTable SearchTree()
        {
            // Returns every column of every row, deleted flags included, sorted by ParentID so
            // children of the same parent sit next to each other.
            strSql = @"SELECT * FROM OrderTaskCate ORDER BY  ParentID";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql).Tables[0];


        }

        public int Delete(int cateID)
        {
            strSql = "ProcOrderTaskCateDel";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, strSql);
            parms[0].Value = cateID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strSql, parms);
            // Index 1 holds the value the procedure writes back once the delete has run.
            return Convert.ToInt32(parms[1].Value);
        }

        public string GetDesp(int cateID)
        {
            // Runs the same query as GetDequeryText and returns the Desp text.
            strSql = @"select Desp from OrderTaskCate where CategoryID=" + cateID;
            return SqlHelper.ExecuteScalar(connString, CommandType.Text, strSql).ToString();

        }
    }
}
