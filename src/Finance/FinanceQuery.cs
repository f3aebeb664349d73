/*
 * Runs read-only reporting queries and stored procedures and hands back either a DataTable or the
 * Exception that stopped them, never throwing. The overload taking a query type builds fixed
 * SELECT text in mGetSqlString and runs it through mExecute. The two overloads taking a procedure
 * name get the procedure's parameter set from SqlHelperParameterCache, fill its values from a
 * keyed collection and run it through mExecuteProc. All three share connString, so every call goes
 * to the same database.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// 基础数据
    /// for Report System
    /// </summary>
    public class FinanceQuery : IFinanceQuery
    {
        #region define variables

        /// <summary>
        /// Cleared before each query-type call; mGetSqlString receives it but none of its cases
        /// read its values.
        /// </summary>
        private FinanceParameter fp = new FinanceParameter();
        /// <summary>
        /// Six string slots that mOprHouseCols creates or blanks.
        /// </summary>
        private Hashtable vHouseCol = new Hashtable();

        protected string connString = DBConn.ReadOnlyConnString;

        #endregion

        #region private method

        /// <summary>
        /// True clears the table and re-adds all six keys, which is needed because Hashtable.Add
        /// throws on a key that already exists. False only sets the values back to empty strings,
        /// leaving other keys in place.
        /// </summary>
        private void mOprHouseCols(bool oType)
        {
            if (oType)
            {
                vHouseCol.Clear();
                vHouseCol.Add("select", string.Empty);
                vHouseCol.Add("group", string.Empty);
                vHouseCol.Add("order", string.Empty);
                vHouseCol.Add("select1", string.Empty);
                vHouseCol.Add("group1", string.Empty);
                vHouseCol.Add("order1", string.Empty);
            }
            else
            {
                vHouseCol["select"] = string.Empty;
                vHouseCol["group"] = string.Empty;
                vHouseCol["order"] = string.Empty;
                vHouseCol["select1"] = string.Empty;
                vHouseCol["group1"] = string.Empty;
                vHouseCol["order1"] = string.Empty;
            }
        }

        #region mGetSqlString

        /// <summary>
        /// Returns string.Empty for any query type without a case here.
        /// </summary>
        private string mGetSqlString(eQueryType qType, FinanceParameter fp)
        {
            string sqlStr = string.Empty;
            DateTime endDate = fp.EndDate;

            switch (qType)
            {
                #region case 2 仓库信息

                case eQueryType.仓库信息:
                    // Maps HouseType 1 to 4 to labels, with a fallback label for any other value,
                    // and leaves out cancelled storehouses.
                    sqlStr = @" select 
	housecode as 仓库编码, 
	housename as 仓库名称, 
	case HouseType 
		when 1 then '零库' 
		when 2 then '低耗库' 
		when 3 then '辅料库' 
		when 4 then '样品库' 
		else '未知类型' 
	end as 仓库类型 
from 
	Storehouse (nolock)
where 
	iscancelled = 0 
 ";

                    break;

                #endregion

                #region case 3 产品品类

                case eQueryType.产品品类:
                    // Takes the first six characters of each product code as a category. Grouping
                    // keeps one row per prefix, so codes "ABC123X" and "ABC123Y" give a single
                    // "ABC123" row. The prefix is returned twice, as a display column and a value
                    // column.
                    sqlStr = @"select substring(productcode ,1,6) as productkind,substring(productcode ,1,6) as productkindCode from product group by substring(productcode ,1,6)  order by substring(productcode ,1,6) ";

                    break;

                #endregion

                #region case 4 供应商

                case eQueryType.供应商:
                    // SupplierNo null becomes ''. The settlementtype values 0, 1 and 2 and the
                    // status values 0 and -1 get labels; any other value gets a fallback label.
                    sqlStr = @"select   
	cast(Supplierid as varchar(20) ) as 供应商编号, 
	SupplierName as 供应商名称, 
	 
	isnull(SupplierNo,'') as 供应商财务编号, 
	case settlementtype  
		when 0 then '经销商' 
		when 1 then '代销商' 
		when 2 then '联营' 
		else '未知类型' 
	end as 经营类型, 
	case status  
		when 0 then '正常' 
		when -1 then '取消' 
		else '未知状态' 
	end as 状态 
from supplier  
order by settlementtype,suppliername   ";
                    break;

                #endregion

                #region case 5 内部部门

                case eQueryType.内部部门:
                    // Self-join on parentno. A one-character parentno shows the name alone. Two
                    // characters indent by two spaces and prefix the parent name with "--> ".
                    // Anything longer indents by five spaces.
                    sqlStr = @"select 
    d.deptno, 
    case len(d.parentno) 
        when 1 then d.deptname 
        when 2 then '  '+p.deptname + '--> ' + d.deptname 
        else '     '+p.deptname + '--> ' + d.deptname 
    end as deptname 
from dept d left join dept p on d.parentno = p.deptno";
                    break;

                #endregion

                #region case 6 经营品牌

                case eQueryType.经营品牌:
                    sqlStr = @" select brandid as 品牌编码,brand as 品牌名称 from brand (nolock) ";
                    break;

                    #endregion
            }

            return sqlStr;
        }

        #endregion

        /// <summary>
        /// On failure the Exception is returned as the result, so callers must check the type of
        /// the returned object.
        /// </summary>
        private object mExecute(string sql)
        {
            DataTable dt = new DataTable();

            try
            {
                dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
            }
            catch (Exception ex)
            {

                return ex;
            }

            return dt;
        }

        /// <summary>
        /// execute procedure
        /// </summary>
        private object mExecuteProc(string procName, SqlParameter[] prams)
        {
            // The parameters are attached to a new command. The timeout is 120 seconds. The
            // finally block closes the connection whether Fill succeeded or not.
            DataTable dt = new DataTable();

            SqlConnection connection = new SqlConnection();

            try
            {
                SqlDataAdapter sda = new SqlDataAdapter();

                connection.ConnectionString = connString;

                SqlCommand cmd = connection.CreateCommand();
                cmd.Connection = connection;
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.CommandTimeout = 120;
                cmd.CommandText = procName;

                for (int i = 0; i < prams.Length; i++)
                {
                    cmd.Parameters.Add(prams[i]);
                }

                connection.Open();
                sda.SelectCommand = cmd;
                sda.Fill(dt);
            }
            catch (Exception ex)
            {
                return ex;
            }
            finally
            {
                connection.Close();
                GC.Collect();
            }

            return dt;
        }

        #endregion

        #region public method

        public object mExecuteSql(string procName, SortedList<string, object> SlParam)
        {
            object temp;
            try
            {
                string temp2 = string.Empty;

                SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);

                foreach (SqlParameter param in prams)
                {
                    // SqlParameter.ToString gives the parameter name, so keys in SlParam must be
                    // the lowercase name including "@", for example "@begindate". A missing key
                    // throws inside the try and comes back as the returned Exception.
                    param.Value = SlParam[param.ToString().ToLower().Trim()];
                }

                temp = this.mExecuteProc(procName, prams);
            }
            catch (Exception ex)
            {
                temp = null;
                return ex;
            }
            return temp;
        }

        public object mExecuteSql(string procName, Hashtable hsParameter, int noneValue)
        {
            object temp;
            try
            {
                string temp2 = string.Empty;

                SqlParameter[] prams = SqlHelperParameterCache.GetSpParameterSet(connString, procName);

                IDictionaryEnumerator myEnumerator = hsParameter.GetEnumerator();
                myEnumerator.Reset();

                // Keys are parameter positions, such as "0" for the first parameter in the cached
                // set. A null value is sent as an empty string. A key that isn't numeric or is out
                // of range makes int.Parse or the indexer throw, and that exception is returned.
                while (myEnumerator.MoveNext())
                {
                    if (myEnumerator.Value == null)
                        prams[int.Parse(myEnumerator.Key.ToString())].Value = string.Empty;
                    else
                        prams[int.Parse(myEnumerator.Key.ToString())].Value = myEnumerator.Value;
                }

                temp = this.mExecuteProc(procName, prams);
            }
            catch (Exception ex)
            {
                temp = null;
                return ex;
            }
            return temp;
        }

        public object mExecuteSql(object queryType)
        {
            object temp;
            try
            {
                string temp2 = string.Empty;

                this.fp.mClearValues();
                // A queryType that can't be unboxed to eQueryType throws InvalidCastException,
                // which is caught and returned like any other error.
                temp = this.mExecute(mGetSqlString((eQueryType)queryType, this.fp));
            }
            catch (Exception ex)
            {
                temp = null;
                return ex;
            }
            return temp;
        }

        #endregion
    }
}
