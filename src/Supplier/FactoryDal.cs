/*
 * Keeps factory records and their links to suppliers in SQL Server, through stored procedures and
 * parameterised text queries run on connString. Adding, updating and deleting a factory go through
 * stored procedures. Their parameter lists come from SqlHelperParameterCache and are filled by
 * position, so each procedure's parameter order is part of the contract. The search methods build
 * a WHERE clause only from the filters that are not blank, and the list versions map rows to
 * Factory objects. The Supplier_Factory link has its own Status: the code restores a link by
 * setting it to 0, filters on 0, and marks 1 with an asterisk in one query.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Supplier;

namespace Selnotec.ERP.DAL.Supplier
{
	/// <summary>
	/// 数据访问类:Factory
	/// </summary>
	public class FactoryDal:DalBase
	{
		#region  BasicMethod

		/// <summary>
		/// 增加一条工厂档案信息
		/// </summary>
        public bool AddFactory(string factoryId, string factoryName, string backAddress, string linkMan,string phone)
        {
            base.sp = "ProcFactoryInsert";
            // The set is requested with the return value included, which the cache places at index
            // 0. The procedure's own parameters therefore start at index 1 here, unlike the other
            // procedure calls in this class.
            SqlParameter[] insertCommandParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp, true);
            insertCommandParms[1].Value = factoryId;
            insertCommandParms[2].Value = factoryName;
            insertCommandParms[3].Value = backAddress;
            insertCommandParms[4].Value = linkMan;
            insertCommandParms[5].Value = phone;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, insertCommandParms);
            // Success is read from slot 6, the parameter after the five inputs. A value of 1 gives
            // true; anything else gives false.
            return Convert.ToInt32(insertCommandParms[6].Value) == 1;
        }
        /// <summary>
        /// 更新一条数据
        /// </summary>
        public void UpdateFactory(string factoryId, string factoryName, string backAddress, string linkMan,string phone)
        {
            base.sp = "ProcFactoryUpdate";
            // Without the return-value flag, index 0 is the procedure's first parameter, so the
            // five values map in order to slots 0 to 4.
            SqlParameter[] updateCommandParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            updateCommandParms[0].Value = factoryId;
            updateCommandParms[1].Value = factoryName;
            updateCommandParms[2].Value = backAddress;
            updateCommandParms[3].Value = linkMan;
            updateCommandParms[4].Value = phone;
            // No output is read back, so the method returns nothing about how many rows changed.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, updateCommandParms);
        }


        /// <summary>
        /// 删除一条工厂档案信息
        /// 逻辑删除
        /// </summary>
        public void DeleteFactory(string factoryId)
        {
            base.sp = "ProcFactoryLogicDelete";
            // Only the factory id goes in slot 0, and no outcome is read back after the call.
            SqlParameter[] deleteCommandParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            deleteCommandParms[0].Value = factoryId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, deleteCommandParms);
        }

        /// <summary>
        /// 得到一个对象实体
        /// </summary>
        public Factory GetFactoryModel(string FactoryID)
        {
            StringBuilder strSql = new StringBuilder();
            strSql.Append("select   ");
            // Status is not selected, so the returned model leaves Status at its default.
            strSql.Append(" FactoryID,FactoryName,BackAddress,LinkMan,Phone,CreateTime,UpdateTime ");
            strSql.Append(" from Factory ");
            strSql.Append(" where FactoryID=@FactoryID ");
            SqlParameter[] parameters = {
                    new SqlParameter("@FactoryID", FactoryID ?? "")
            };
            Factory model = new Factory();
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), parameters);
            // The method expects at least one table back. It returns null when no row matches;
            // otherwise it maps the first row.
            if (ds.Tables[0].Rows.Count > 0)
            {
                model.FactoryId = ds.Tables[0].Rows[0]["FactoryID"].ToString();
                model.FactoryName = ds.Tables[0].Rows[0]["FactoryName"].ToString();
                model.BackAddress = ds.Tables[0].Rows[0]["BackAddress"].ToString();
                model.LinkMan = ds.Tables[0].Rows[0]["LinkMan"].ToString();
                model.Phone = ds.Tables[0].Rows[0]["Phone"].ToString();

                // ToString turns a database null into an empty string. This check therefore leaves
                // CreateTime and UpdateTime at their defaults when the column is null, instead of
                // letting DateTime.Parse throw.
                if (ds.Tables[0].Rows[0]["CreateTime"].ToString() != "")
                {
                    model.CreateTime = DateTime.Parse(ds.Tables[0].Rows[0]["CreateTime"].ToString());
                }
                if (ds.Tables[0].Rows[0]["UpdateTime"].ToString() != "")
                {
                    model.UpdateTime = DateTime.Parse(ds.Tables[0].Rows[0]["UpdateTime"].ToString());
                }

                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 采用模糊查找
        /// </summary>
        /// <param name="factoryId"></param>
        /// <param name="factoryName"></param>
        /// <param name="backAddress"></param>
        /// <param name="linkMan"></param>
        /// <param name="phone"></param>
        /// <returns></returns>
        public DataSet SearchFactory(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // Every filter argument must be non-null, since each one is trimmed. A blank or
            // whitespace-only argument skips its filter, but a non-blank value is sent untrimmed.
            string sqlStr;
            string where1 = "";
            List<SqlParameter> parms = new List<SqlParameter>();
            // The first filter added starts the clause, and later ones are joined with "and". For
            // example, a blank factoryId with factoryName "abc" gives FactoryName like '%' +
            // @FactoryName + '%', which matches any name containing abc.
            if (factoryId.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and FactoryId=@FactoryId";
                }
                else
                {
                    where1 = where1 + " FactoryId=@FactoryId";
                }
                // FactoryId is matched exactly. The other four columns use like with wildcards on
                // both sides, so they match substrings.
                parms.Add(new SqlParameter("@FactoryId", factoryId));
            }
            if (factoryName.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and FactoryName like '%' + @FactoryName + '%'";
                }
                else
                {
                    where1 = where1 + " FactoryName like '%' + @FactoryName + '%'";
                }
                parms.Add(new SqlParameter("@FactoryName", factoryName));
            }
            if (backAddress.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and  BackAddress like '%' + @BackAddress + '%'";
                }
                else
                {
                    where1 = where1 + "  BackAddress like '%' + @BackAddress + '%'";
                }
                parms.Add(new SqlParameter("@BackAddress", backAddress));
            }
            if (linkMan.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and  LinkMan like '%' + @LinkMan + '%'";
                }
                else
                {
                    where1 = where1 + "  LinkMan like '%' + @LinkMan + '%'";
                }
                parms.Add(new SqlParameter("@LinkMan", linkMan));
            }
            if (phone.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and  Phone like '%' + @Phone + '%'";
                }
                else
                {
                    where1 = where1 + "  Phone like '%' + @Phone + '%'";
                }
                parms.Add(new SqlParameter("@Phone", phone));
            }

            // With no filters, every Factory row is returned whatever its Status. Values stay in
            // parameters, and only the fixed clause text is concatenated.
            if (where1 != "")
            {
                sqlStr = "select * from Factory where " + where1;
            }
            else
            {
                sqlStr = "select * from Factory";
            }
            // The raw DataSet goes back to the caller, holding every column of Factory as selected
            // by *.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlStr, parms.ToArray());

        }
        /// <summary>
        /// 搜索，返回IList
        /// </summary>
        /// <param name="factoryId"></param>
        /// <param name="factoryName"></param>
        /// <param name="backAddress"></param>
        /// <param name="linkMan"></param>
        /// <param name="phone"></param>
        /// <returns></returns>
        public IList<Factory> SearchFactoryList(string factoryId, string factoryName, string backAddress, string linkMan, string phone)
        {
            // Builds the same filters as SearchFactory, with the same non-null rule for each
            // argument.
            string sqlStr;
            string where1 = "";
            List<SqlParameter> parms = new List<SqlParameter>();
            if (factoryId.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and FactoryId=@FactoryId";
                }
                else
                {
                    where1 = where1 + " FactoryId=@FactoryId";
                }
                parms.Add(new SqlParameter("@FactoryId", factoryId));
            }
            if (factoryName.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and FactoryName like '%' + @FactoryName + '%'";
                }
                else
                {
                    where1 = where1 + " FactoryName like '%' + @FactoryName + '%'";
                }
                parms.Add(new SqlParameter("@FactoryName", factoryName));
            }
            if (backAddress.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and  BackAddress like '%' + @BackAddress + '%'";
                }
                else
                {
                    where1 = where1 + "  BackAddress like '%' + @BackAddress + '%'";
                }
                parms.Add(new SqlParameter("@BackAddress", backAddress));
            }
            if (linkMan.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and  LinkMan like '%' + @LinkMan + '%'";
                }
                else
                {
                    where1 = where1 + "  LinkMan like '%' + @LinkMan + '%'";
                }
                parms.Add(new SqlParameter("@LinkMan", linkMan));
            }
            if (phone.Trim() != "")
            {
                if (where1 != "")
                {
                    where1 = where1 + " and  Phone like '%' + @Phone + '%'";
                }
                else
                {
                    where1 = where1 + "  Phone like '%' + @Phone + '%'";
                }
                parms.Add(new SqlParameter("@Phone", phone));
            }

            if (where1 != "")
            {
                // Status = 0 is always prepended, so only factories with that status are returned,
                // unlike SearchFactory.
                sqlStr = "select * from Factory where Status = 0 and " + where1;
            }
            else
            {
                sqlStr = "select * from Factory where Status = 0";
            }
            IList<Factory> list = new List<Factory>();
            // Any exception in the query or in mapping a row is caught and replaced by an empty
            // list, so callers cannot tell a failure from no match.
            try
            {
                DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sqlStr, parms.ToArray()).Tables[0];
                foreach (DataRow row in dt.Rows)
                {
                    Factory item = new Factory();
                    item.FactoryId = row["FactoryID"].ToString();
                    item.FactoryName = row["FactoryName"].ToString();
                    item.BackAddress = row["BackAddress"].ToString();
                    item.LinkMan = row["LinkMan"].ToString();
                    item.Phone = row["Phone"].ToString();
                    // CreateTime is converted without a null check, unlike UpdateTime. A null
                    // CreateTime therefore raises inside the try and empties the whole result.
                    item.CreateTime = Convert.ToDateTime(row["CreateTime"]);
                    // A null UpdateTime leaves the item's UpdateTime at its default.
                    if (!Convert.IsDBNull(row["UpdateTime"]))
                    {
                        item.UpdateTime = Convert.ToDateTime(row["UpdateTime"]);
                    }
                    list.Add(item);
                }
                return list;
            }
            catch (Exception)
            {
                list = new List<Factory>();
                return list;
            }
 
        }

        /// <summary>
        /// 查找关联到供应商的工厂档案
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public DataSet GetFactoryBySupplierId(int supplierId)
        {
            // Finds factories linked to the supplier through Supplier_Factory, with no filter on
            // either table's Status, so links and factories at any status are included.
            sp = "SELECT * FROM dbo.Factory WHERE FactoryID IN(SELECT FactoryID FROM dbo.Supplier_Factory WHERE SupplierID=@SupplierID)";
            SqlParameter[] supplierCommandParms = new SqlParameter[]
        {
            new SqlParameter("@SupplierID", SqlDbType.Int,4)
        };
            supplierCommandParms[0].Value = supplierId;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sp, supplierCommandParms);
        }

        /// <summary>
        /// 查找关联到供应商的工厂档案
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public IList<Factory> GetFactoryListBySupplierId(int supplierId)
        {
            // Runs the same query as GetFactoryBySupplierId and maps it to Factory objects. Unlike
            // SearchFactoryList, it also copies Status and has no catch, so errors reach the
            // caller.
            IList<Factory> list = new List<Factory>();
            sp = "SELECT * FROM dbo.Factory WHERE FactoryID IN(SELECT FactoryID FROM dbo.Supplier_Factory WHERE SupplierID=@SupplierID)";
            SqlParameter[] supplierCommandParms = new SqlParameter[]
        {
            new SqlParameter("@SupplierID", SqlDbType.Int,4)
        };
            supplierCommandParms[0].Value = supplierId;
            DataTable dt=SqlHelper.ExecuteDataset(connString, CommandType.Text, sp, supplierCommandParms).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                Factory item = new Factory();
                item.FactoryId = row["FactoryID"].ToString();
                item.FactoryName = row["FactoryName"].ToString();
                item.BackAddress = row["BackAddress"].ToString();
                item.LinkMan = row["LinkMan"].ToString();
                item.Phone = row["Phone"].ToString();
                item.CreateTime = Convert.ToDateTime(row["CreateTime"]);
                // This Status is the factory's own column, and int.Parse needs it to be non-null
                // in every row.
                item.Status = int.Parse(row["Status"].ToString());
                if (!Convert.IsDBNull(row["UpdateTime"]))
                {
                    item.UpdateTime = Convert.ToDateTime(row["UpdateTime"]);
                }
                list.Add(item);
            }
            return list;
        }


        #region 供应商与工厂的关系
        /// <summary>
        /// 检查供应商和工厂的关系是否存在
        /// </summary>
        /// <returns></returns>
        public int SupplierFactoryIsExist(int supplierId, string factoryId)
        {
            // The result is the procedure's third parameter, slot 2, parsed as an int.
            // GetSupplierFactoryStatus runs the same procedure in the same way.
            base.sp = "ProcSupplierFactoryStatus";
            SqlParameter[] supplierCommandParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            supplierCommandParms[0].Value = supplierId;
            supplierCommandParms[1].Value = factoryId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, supplierCommandParms);
            // Parsing goes through ToString, so a null output comes back as an empty string and
            // int.Parse throws.
            return int.Parse(supplierCommandParms[2].Value.ToString());
        }

        /// <summary>
        /// 增加供应商和工厂的关系
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        public void AddSupplierFactory(int supplierId, string factoryId)
        {
            // Plain insert of one link. Status is not supplied, so its value comes from the table,
            // and any duplicate rule is left to the database.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("insert into Supplier_Factory(");
            strSql.Append("SupplierID,FactoryID)");
            strSql.Append(" values (");
            strSql.Append("@SupplierID,@FactoryID)");

            SqlParameter[] parameters = {
					new SqlParameter("@SupplierID", SqlDbType.Int,4),
					new SqlParameter("@FactoryID", SqlDbType.VarChar,50)
			};
            parameters[0].Value = supplierId;
            parameters[1].Value = factoryId;

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSql.ToString(), parameters);
             

        }

        /// <summary>
        /// 删除供应商和工厂的关系
        /// </summary>
        /// <param name="SupplierID"></param>
        /// <param name="FactoryID"></param>
        public void DeleteSupplierFactory(int SupplierID, string FactoryID)
        {
            // Removes the matching link row outright. DeleteSupplierFactoryRelation instead hands
            // the removal to a stored procedure and keeps no SQL text here.
            StringBuilder strSql = new StringBuilder();
            strSql.Append("delete Supplier_Factory ");
            strSql.Append(" where SupplierID=@SupplierID and FactoryID=@FactoryID ");
            SqlParameter[] parameters = {
					new SqlParameter("@SupplierID", SqlDbType.Int,4),
					new SqlParameter("@FactoryID", SqlDbType.VarChar,50)
			};
            parameters[0].Value = SupplierID;
            parameters[1].Value = FactoryID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSql.ToString(), parameters);
        }


        /// <summary>
        /// 逻辑删除供应商和工厂的关系
        /// </summary>
        /// <param name="SupplierID"></param>
        /// <param name="FactoryID"></param>
        public void DeleteSupplierFactoryRelation(int SupplierID, string FactoryID)
        {
            base.sp = "ProcFactorySupplierLogicDelete";
            // Without the return-value flag, slot 0 is the supplier id and slot 1 the factory id,
            // in the procedure's declared order.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            parameters[0].Value = SupplierID;
            parameters[1].Value = FactoryID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, parameters);
        }

        /// <summary>
        /// 查询供应商和工厂的关系
        /// </summary>
        /// <param name="SupplierID"></param>
        /// <param name="FactoryID"></param>
        /// <returns></returns>
        public int GetSupplierFactoryStatus(int SupplierID, string FactoryID)
        {
            // Same procedure and slot as SupplierFactoryIsExist, so both methods return the same
            // number for the same pair.
            base.sp = "ProcSupplierFactoryStatus";
            SqlParameter[] spParms = SqlHelperParameterCache.GetSpParameterSet(connString, sp);
            spParms[0].Value = SupplierID;
            spParms[1].Value = FactoryID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sp, spParms);
            return  int.Parse(spParms[2].Value.ToString());

        }


        /// <summary>
        /// 恢复关系
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="factoryId"></param>
        public void UpdateSupplierFactory(int supplierId, string factoryId)
        {
            // Sets the link's Status back to 0, the value the filtering queries treat as in use.
            // If no link row exists, no row is changed, so a new link must be added with
            // AddSupplierFactory instead.
            StringBuilder strSql = new StringBuilder();
            strSql.Append(" update Supplier_Factory ");
            strSql.Append(" set Status = 0 ");
            strSql.Append(" where ");
            strSql.Append(" SupplierID = @SupplierID and FactoryID = @FactoryID ");
            SqlParameter[] parameters = {
					new SqlParameter("@SupplierID", SqlDbType.Int,4),
					new SqlParameter("@FactoryID", SqlDbType.VarChar,50)
			};
            parameters[0].Value = supplierId;
            parameters[1].Value = factoryId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, strSql.ToString(), parameters);
        }
        #endregion
        /// <summary>
        /// 查询供应商验货位列表
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public IList<Factory> GetValidateFactory(int supplierId)
        {
            IList<Factory> list = new List<Factory>();
            // Factory and Supplier_Factory both have a Status column, so the link's status is read
            // through the statusUse alias. Links at every status are returned.
            sp = "SELECT * ,SF.Status statusUse FROM dbo.Factory F ,dbo.Supplier_Factory SF  WHERE F.FactoryID =SF.FactoryID AND SF.SupplierID=@SupplierID ";
            DataTable dt;
            SqlParameter[] supplierCommandParms = new SqlParameter[]
        {
            new SqlParameter("@SupplierID", SqlDbType.Int,4)
        };
            supplierCommandParms[0].Value = supplierId;
            dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sp, supplierCommandParms).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                Factory item = new Factory();
                item.FactoryId = row["FactoryID"].ToString();
                item.FactoryName = row["FactoryName"].ToString();
                // Only id, name, link status and UpdateTime are mapped; the other columns of the
                // row are ignored.
                item.Status = int.Parse(row["statusUse"].ToString());
                if (!Convert.IsDBNull(row["UpdateTime"]))
                {
                    item.UpdateTime = Convert.ToDateTime(row["UpdateTime"]);
                }
                list.Add(item);
            }
            return list;
        }
        /// <summary>
        /// 查询供应商验货位列表
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public DataSet GetValidateFactoryDataSet(int supplierId)
        {
            // Lists only links with Status 0, and only the id and name columns.
            sp = "SELECT F.FactoryID,F.FactoryName FROM dbo.Factory F ,dbo.Supplier_Factory SF  WHERE F.FactoryID =SF.FactoryID AND SF.SupplierID=@SupplierID AND SF.Status=0 ";
            SqlParameter[] supplierCommandParms = new SqlParameter[]
        {
            new SqlParameter("@SupplierID", SqlDbType.Int,4)
        };
            supplierCommandParms[0].Value = supplierId;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sp, supplierCommandParms);
        }
        /// <summary>
        /// 查询供应商验货位列表(弃用禁用状态)
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public DataSet GetValidateFactoryDataSetEx(int supplierId)
        {
            // Lists links at every status and adds FactoryNameMark, where a link with Status 1
            // gets "(*)" after the name. For example, factory name A with link status 1 shows
            // A(*); any other status shows just A.
            sp = "SELECT F.FactoryID,F.FactoryName,SF.Status, CASE when (SF.Status=1) then F.FactoryName + '(*)' ELSE F.FactoryName END AS FactoryNameMark"
                +" FROM dbo.Factory F ,dbo.Supplier_Factory SF  WHERE F.FactoryID =SF.FactoryID AND SF.SupplierID=@SupplierID ";
            SqlParameter[] supplierCommandParms = new SqlParameter[]
        {
            new SqlParameter("@SupplierID", SqlDbType.Int,4)
        };
            supplierCommandParms[0].Value = supplierId;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sp, supplierCommandParms);
        }
		#endregion

	}
}
