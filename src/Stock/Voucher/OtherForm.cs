/*
 * Handles other stock-in/out vouchers: creation with lines, cancellation, lookups, audit,
 * execution and three report queries. Create is the only multi-step path. On one connection and
 * transaction it inserts the header, which returns the new code, inserts each line under that
 * code, audits and executes, and rolls back at the first failing step. The public Aduit and
 * Execute run the same procedures on their own connections, while the private overloads that take
 * a SqlTransaction serve Create. The report methods build SQL text with optional filters; the rest
 * fill cached stored-procedure parameter lists by position.
 */
using System;
using System.Collections.Generic;
#region
using System.Linq;
#endregion
using System.Text;
#region
using Microsoft.ApplicationBlocks.Data;
#endregion
using System.Data;
using System.Data.SqlClient;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 其他出入库
    /// </summary>
    public class OtherForm : DalBase
    {
        /// <summary>
        /// 生成其他出入库单
        /// </summary>
        /// <param name="ov"></param>
        public int Create(OtherVoucher ov)
        {
            // Return codes are -6 when there are no lines, 0 when the header is not created or any
            // exception occurs, and 1 on commit. Any other value is the non-1 result of a line
            // insert or of execution.
            if (ov.DetailList.Count <= 0) return -6;

            // The connection is opened here rather than per helper, so every step shares it and
            // the transaction below.
            using (var conn = new SqlConnection(connString))
            {
                conn.Open();
                // One transaction spans header, lines, audit and execution, so a failure at any
                // step undoes every earlier write of this call.
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    Insert(ov, tran);
                    // Insert writes the procedure's output code into ov.Code; "0" marks a header
                    // that was not created.
                    if (ov.Code == "0")
                    {
                        tran.Rollback();
                        return 0;
                    }
                    int res;
                    foreach (var od in ov.DetailList)
                    {
                        // Lines are stamped with the new code before insertion. This value and
                        // ov.Code stay set on the caller's objects even when the transaction is
                        // rolled back later.
                        od.VoucherID = ov.Code;
                        // Each line is checked as it goes. With three lines where the second
                        // returns 3, the third is never sent, and 3 is returned after rollback.
                        res = InsertDetail(od,ov.HouseCode,tran);
                        if (res != 1)
                        {
                            tran.Rollback();
                            return res;
                        }
                    }
                    int ret;

                    // The audit's result is not checked; only execution's output decides whether
                    // the voucher is committed.
                    Aduit(ov.Code, ov.Inputer,tran);
                    // Execution runs after the audit in the same transaction, so it sees the rows
                    // the audit call changed before anything is committed.
                    ret = Execute(ov.Code, ov.Inputer, tran);
                    if (ret != 1)
                    {
                        tran.Rollback();
                        return ret;
                    }             
                    // Commit happens only after every line, the audit and the execution have
                    // succeeded.
                    tran.Commit();
                }
                catch
                {
                    //如果成功创建单据后发生了异常没有提交，直接任其回滚
                    tran.Rollback();
                    // Exceptions are dropped after rollback and reported only as 0, the same code
                    // as a failed header insert.
                    return 0;
                }

            }
            return 1;

        }

        /// <summary>
        /// 废弃其他出入库单
        /// </summary>
        /// <param name="otherCode"></param>
        public void Cancel(string otherCode)
        {
            // Nothing is read back from this call, so it reports no outcome to the caller.
            queryText = "ProcOtherFormCancel";            

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value = otherCode;

            SqlHelper.ExecuteNonQuery(connString,CommandType.StoredProcedure,queryText,parameterSet);
 
        }

        /// <summary>
        /// 按库房代入其他出入库类型
        /// </summary>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataSet GetOtherTpyeByHouseCode(string houseCode)
        {
            queryText = "ProcOtherTypeGetByHouseCode";            

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value = houseCode;

            return SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,queryText,parameterSet);
        }

        /// <summary>
        /// 根据ID详细信息
        /// </summary>
        /// <param name="otherCode"></param>
        /// <returns></returns>
        public OtherVoucher View(string otherCode)
        {
            // If the procedure returns no row, this model comes back with its constructor
            // defaults.
            var model=new OtherVoucher();

            queryText = "ProcOtherFormView";            

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);

            parameterSet[0].Value = otherCode;

            using (var reader=SqlHelper.ExecuteReader(connString,CommandType.StoredProcedure,queryText,parameterSet))
            {
                        if (reader.Read())
                        {
                            model.Code = reader["OtherCode"].ToString();
                            // TypeID, Price and IsValid are converted without a DBNull check, so
                            // the procedure must return values for them.
                            model.TypeID = Convert.ToInt32(reader["TypeID"]);
                            model.TypeName = reader["TypeName"].ToString();
                            model.Inputer =reader["Maker"].ToString();
                            model.InputerName = reader["MakerName"].ToString();
                            // Nullable date columns map to DateTime.MinValue, nullable text to
                            // string.Empty and a missing ReasonID to 0, so callers test those
                            // values rather than null.
                            model.InputTime = reader["MakeTime"]!=DBNull.Value?Convert.ToDateTime(reader["MakeTime"]):DateTime.MinValue;
                            model.Aduiter=reader["Aduiter"]!=DBNull.Value?reader["Aduiter"].ToString():string.Empty;
                            model.AduiterName=reader["AduiterName"]!=DBNull.Value?reader["AduiterName"].ToString():string.Empty;
                            model.AduitTime=reader["aduitTime"] != DBNull.Value ? Convert.ToDateTime(reader["AduitTime"]) : DateTime.MinValue;
                            model.Executer =reader["Executer"] != DBNull.Value ? reader["Executer"].ToString() : string.Empty;
                            model.ExecuterName =reader["ExecuterName"]!=DBNull.Value?reader["ExecuterName"].ToString() : string.Empty;
                            model.ExecutTime = reader["ExecutTime"]!=DBNull.Value?Convert.ToDateTime(reader["ExecutTime"]):DateTime.MinValue;
                            model.TargetName=reader["TargetName"] != DBNull.Value ? reader["TargetName"].ToString() : string.Empty;
                            model.TargetPhone=reader["TargetPhone"] != DBNull.Value ? reader["TargetPhone"].ToString() : string.Empty;
                            model.TargetAddress=reader["TargetAddress"] != DBNull.Value ? reader["TargetAddress"].ToString() : string.Empty;
                            model.TargetPostalCode=reader["TargetPostalCode"] != DBNull.Value ? reader["TargetPostalCode"].ToString() : string.Empty;
                            model.Price = Convert.ToDecimal(reader["Price"]);
                            model.HouseCode = reader["HouseCode"].ToString();
                            model.TargetHouseCode=reader["TargetHouseCode"].ToString();
                            model.IsValid = Convert.ToBoolean(reader["IsValid"]);
                            model.Remark=reader["Remark"]!=DBNull.Value?reader["Remark"].ToString():string.Empty;
                            model.ReasonID =reader["ReasonID"]!=DBNull.Value?Convert.ToInt32(reader["ReasonID"]):0;
                            model.RelateCode =reader["RelateCode"]!=DBNull.Value?reader["RelateCode"].ToString():string.Empty;
                        }
                        reader.Close();                
            }
            return model;
        }

        /// <summary>
        /// 表单综合查询
        /// </summary>
        /// <param name="condition"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageNo"></param>
        /// <param name="records"></param>
        /// <param name="pages"></param>
        /// <returns></returns>
        public DataSet Paging(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            queryText = "ProcOtherFormPaging";            

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value = condition;
            parameterSet[1].Value = pageSize ;
            parameterSet[2].Value = pageNo;

            DataSet ds=SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,queryText,parameterSet);
            // Indexes 3 and 4 are output parameters, readable only after the call returns, and
            // give the total record count and page count for the condition.
            records = Convert.ToInt32(parameterSet[3].Value);
            pages = Convert.ToInt32(parameterSet[4].Value);

            return ds;
        }

        /// <summary>
        /// 单据审核
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="aduiter"></param>
        public void Aduit(string otherCode,string aduiter)
        {
            // Opens its own connection from connString; the private overload below runs the same
            // procedure on Create's transaction instead.
            queryText = "ProcOtherFormAduit";            

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value = otherCode;
            parameterSet[1].Value = aduiter;

            SqlHelper.ExecuteNonQuery(connString,CommandType.StoredProcedure,queryText,parameterSet);
 
        }

        /// <summary>
        /// 单据审核
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="aduiter"></param>
        private void Aduit(string otherCode, string aduiter, SqlTransaction tran)
        {
            queryText = "ProcOtherFormAduit";

            // The parameter list is still looked up through connString, which only supplies
            // metadata; the command itself runs on tran's connection.
            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = otherCode;
            parameterSet[1].Value = aduiter;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, queryText, parameterSet);

        }

        /// <summary>
        /// 单据执行
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="executer"></param>
        /// <returns></returns>
        public int Execute(string otherCode, string executer)
        {
            // The result comes only from output index 2; the row count from ExecuteNonQuery is
            // discarded.
            queryText = "ProcOtherFormExecute";            

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value =otherCode;
            parameterSet[1].Value =executer;

            SqlHelper.ExecuteNonQuery(connString,CommandType.StoredProcedure,queryText,parameterSet);

            // Create treats 1 as success and returns any other value as the failure code.
            return Convert.ToInt32(parameterSet[2].Value);
        }

        /// <summary>
        /// 单据执行
        /// </summary>
        /// <param name="otherCode"></param>
        /// <param name="executer"></param>
        /// <returns></returns>
        private int Execute(string otherCode, string executer, SqlTransaction tran)
        {
            queryText = "ProcOtherFormExecute";

            SqlParameter[] parameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, queryText);

            parameterSet[0].Value = otherCode;
            parameterSet[1].Value = executer;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, queryText, parameterSet);

            return Convert.ToInt32(parameterSet[2].Value);
        }

        /// <summary>
        /// 取其他出入库的明细单
        /// </summary>
        /// <param name="otherCode"></param>
        /// <returns></returns>
        public DataSet GetDetail(string otherCode)
        {
            queryText = "ProcOtherDetailSelectByOtherCode";

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value = otherCode;

            return SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,queryText,parameterSet);
        }

        /// <summary>
        /// 取其他出入库的可打印的明细信息
        /// </summary>
        /// <param name="otherCode"></param>
        /// <returns></returns>
        public DataSet GetPrintDetail(string otherCode)
        {
            queryText = "ProcOtherDetailPrintByOtherCode";

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value = otherCode;

            return SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure,queryText,parameterSet);
        }

        /// <summary>
        /// Inserts the voucher header on tran. Index 0 is not assigned before the call and is read
        /// back afterwards as the new voucher code.
        /// </summary>
        private void Insert(OtherVoucher ov,SqlTransaction tran)
        {
            queryText = "ProcOtherFormInsert";

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[1].Value = ov.TypeID;
            parameterSet[2].Value = ov.Inputer;
            parameterSet[3].Value = ov.TargetName;
            parameterSet[4].Value = ov.TargetPhone;
            parameterSet[5].Value = ov.TargetAddress;
            parameterSet[6].Value = ov.TargetPostalCode;
            parameterSet[7].Value = ov.Price;
            parameterSet[8].Value = ov.HouseCode;
            parameterSet[9].Value = ov.TargetHouseCode;
            parameterSet[10].Value = ov.Remark;
            parameterSet[11].Value = ov.ReasonID;
            parameterSet[12].Value = ov.RelateCode;
            parameterSet[13].Value = ov.SupplierID;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, queryText, parameterSet);
            // The output is turned into text, which Create compares with "0" to detect a failed
            // insert.
            ov.Code = parameterSet[0].Value.ToString();
        }

        /// <summary>
        /// Inserts one line on tran. The header's warehouse goes in as parameter 5, and output
        /// index 6 is the result, where Create accepts only 1.
        /// </summary>
        private int InsertDetail(OtherDetail od,string housecode,SqlTransaction tran)
        {
            queryText = "ProcOtherDetailInsert";

            SqlParameter[] parameterSet=SqlHelperParameterCache.GetSpParameterSet(connString,queryText);
            
            parameterSet[0].Value = od.VoucherID;
            parameterSet[1].Value = od.ProductCode;
            parameterSet[2].Value = od.Amount;
            parameterSet[3].Value = od.Price;
            parameterSet[4].Value = od.ReasonID;
            parameterSet[5].Value = housecode;

            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, queryText, parameterSet);
            return Convert.ToInt32(parameterSet[6].Value);
        }

        #region 其他出入库综合查询报表处理

        /// <summary>
        /// 按表头单号为条件来请求
        /// </summary>
        /// <returns></returns>
        public DataSet Search(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode, bool isRepairing)
        {
            // A reversed date range returns null without querying; this check runs even when a
            // voucher code is given.
            if (begin > end)
            {
                return null;
            }
            // Text filters are bound as parameters, while the dates and typeID are formatted into
            // the SQL.
            var strSql=new StringBuilder();
            var parameters = new List<SqlParameter>();
            
            // isRepairing adds the Supplier join and a supplier column; otherwise the result has
            // the same columns without it.
            if(isRepairing)
            {
                strSql.Append(
                    @"select o.othercode 单据号,o.housecode 出库房,t.typename 单据类型,o.targetHouseCode 入库房,e.employeename 制单人,o.maketime 制单时间,o.remark 备注,s.SupplierName 供应商
from OtherForm as o(nolock) left outer join otherType as t(nolock) on o.typeid=t.typeid left outer join	employee as e(nolock) on o.maker=e.employeeno left outer join Supplier as s(nolock) on o.SupplierID=s.SupplierID
Where Isvalid=1 ");
            }
            else
            {
                strSql.Append(
                    @"select o.othercode 单据号,o.housecode 出库房,t.typename 单据类型,o.targetHouseCode 入库房,e.employeename 制单人,o.maketime 制单时间,o.remark 备注
from OtherForm as o(nolock) left outer join otherType as t(nolock) on o.typeid=t.typeid left outer join	employee as e(nolock) on o.maker=e.employeeno
Where Isvalid=1 ");
            }
           

            // A voucher code replaces every other filter, including the date range, so a code
            // search ignores begin and end apart from the check above.
            if (!string.IsNullOrEmpty(otherCode))
            {
                strSql.Append(" and o.OtherCode=@otherCode");
                parameters.Add(new SqlParameter("@otherCode", otherCode));
            }
            else
            {
                // The range is widened to whole days, begin at midnight and end at 23:59:59, so
                // equal begin and end days return that whole day's vouchers.
                strSql.Append(string.Format(" and o.MakeTime>='{0}' and o.MakeTime<='{1}'", begin.ToString("yyyy-MM-dd 00:00:00"), end.ToString("yyyy-MM-dd 23:59:59")));
                
                if(!string.IsNullOrEmpty(houseCode))
                {
                    strSql.Append(" and o.HouseCode=@houseCode");
                    parameters.Add(new SqlParameter("@houseCode", houseCode));
                }
                // A typeID of zero or less means any type.
                if(typeID>0)
                    strSql.Append(string.Format(" and o.TypeID={0}",typeID));
                if (!string.IsNullOrEmpty(productCode))
                {
                    // Filtering through a subquery keeps one row per voucher even when the product
                    // appears on several of its lines.
                    strSql.Append(" and o.OtherCode in (Select otherCode from OtherDetail(nolock) where ProductCode=@productCode) ");
                    parameters.Add(new SqlParameter("@productCode", productCode));
                }
            }

            return SqlHelper.ExecuteDataset(connString,CommandType.Text,strSql.ToString(),parameters.ToArray());
        }

        /// <summary>
        /// Takes the same filters as Search without the supplier option, but joins line, clothes
        /// and product rows. It returns one row per voucher line and filters lines directly by
        /// product code.
        /// </summary>
        public DataSet SearchDetail(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode)
        {
            if (begin > end)
            {
                return null;
            }
            var strSql = new StringBuilder();
            var parameters = new List<SqlParameter>();

            // Left outer joins keep a voucher that has no lines as one row with null product
            // columns.
            strSql.Append(
                @"select o.othercode 单据号,o.housecode 出库房,t.typename 单据类型,o.targetHouseCode 入库房,d.productcode 商品编码,p.productname 商品名称,c.[size] 尺码, d.amount 数量,e.employeename 制单人,o.maketime 制单时间,o.remark 备注
from OtherForm as o(nolock) left outer join otherType as t(nolock) on o.typeid=t.typeid left outer join	employee as e(nolock) on o.maker=e.employeeno left outer join otherdetail as d(nolock) on o.othercode=d.othercode left outer join clothes as c(nolock) on d.productcode=c.clothescode left outer join product as p(nolock) on c.productcode=p.productcode
Where Isvalid=1 ");

            if (!string.IsNullOrEmpty(otherCode))
            {
                strSql.Append(" and o.OtherCode=@otherCode");
                parameters.Add(new SqlParameter("@otherCode", otherCode));
            }
            else
            {
                strSql.Append(string.Format(" and o.MakeTime>='{0}' and o.MakeTime<='{1}'", begin.ToString("yyyy-MM-dd 00:00:00"), end.ToString("yyyy-MM-dd 23:59:59")));

                if (!string.IsNullOrEmpty(houseCode))
                {
                    strSql.Append(" and o.HouseCode=@houseCode");
                    parameters.Add(new SqlParameter("@houseCode", houseCode));
                }
                if (typeID > 0)
                    strSql.Append(string.Format(" and o.TypeID={0}", typeID));
                if (!string.IsNullOrEmpty(productCode))
                {
                    // Unlike Search, the product filter applies to each line, so only the matching
                    // lines of a voucher come back.
                    strSql.Append(" and d.ProductCode=@productCode");
                    parameters.Add(new SqlParameter("@productCode", productCode));
                }
            }

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), parameters.ToArray());
        }

        /// <summary>
        /// Totals quantities per product code over the same filters as SearchDetail.
        /// </summary>
        public DataSet SumDetail(string otherCode, string houseCode, int typeID, DateTime begin, DateTime end, string productCode)
        {
            if (begin > end)
            {
                return null;
            }
            var strSql = new StringBuilder();
            var parameters = new List<SqlParameter>();

            // Grouping is by product code only, so min() picks one name and size per code, and
            // isnull turns a null sum into 0.
            strSql.Append(
                @"select d.productcode 商品编码,min(p.productname) 商品名称,min(c.[size]) 尺码,isnull(sum(d.amount),0) 合计
from OtherForm as o(nolock) left outer join otherType as t(nolock) on o.typeid=t.typeid left outer join	employee as e(nolock) on o.maker=e.employeeno left outer join otherdetail as d(nolock) on o.othercode=d.othercode left outer join clothes as c(nolock) on d.productcode=c.clothescode left outer join product as p(nolock) on c.productcode=p.productcode
Where Isvalid=1 ");

            if (!string.IsNullOrEmpty(otherCode))
            {
                strSql.Append(" and o.OtherCode=@otherCode");
                parameters.Add(new SqlParameter("@otherCode", otherCode));
            }
            else
            {
                strSql.Append(string.Format(" and o.MakeTime>='{0}' and o.MakeTime<='{1}'", begin.ToString("yyyy-MM-dd 00:00:00"), end.ToString("yyyy-MM-dd 23:59:59")));

                if (!string.IsNullOrEmpty(houseCode))
                {
                    strSql.Append(" and o.HouseCode=@houseCode");
                    parameters.Add(new SqlParameter("@houseCode", houseCode));
                }
                if (typeID > 0)
                    strSql.Append(string.Format(" and o.TypeID={0}", typeID));
                if (!string.IsNullOrEmpty(productCode))
                {
                    // Only matching lines are summed, so the result holds at most one group, for
                    // this product.
                    strSql.Append(" and d.ProductCode=@productCode");
                    parameters.Add(new SqlParameter("@productCode", productCode));
                }
            }

            // Without a product filter, vouchers that have no lines fall into one group with a
            // null product code and a total of 0.
            strSql.Append(" group by d.productCode");
            
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), parameters.ToArray());
        }

        #endregion
    }
}
