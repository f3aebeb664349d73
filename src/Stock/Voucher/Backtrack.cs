/*
 * Reads and writes return-to-factory vouchers (the Backtrack table and its BacktrackDetail lines)
 * on SQL Server through the SqlHelper data-access helper. Writes go through stored procedures:
 * each method fetches the procedure's cached parameter set, fills it by position, executes it, and
 * reads any output or return value from the same array. Queries build SQL text by appending
 * optional "and ..." clauses to a fixed WHERE and bind user values with CreateParameter.
 * SearchOutStock and ExportDetail share BuildFilterSql, so totals, lists and exports apply the
 * same filters. Methods named Fanku run the same logic against fanKuconnString instead of
 * connString.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.ERP.Model;
using Selnotec.ERP.DAL.Stock.Voucher;
using System.Text;
namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class Backtrack : DalBase
    {

        /// <summary>
        /// ExistsOutStock
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public bool ExistsOutStock(string id)
        {
            // True only when a voucher with this code has status 2, which SearchOutStock labels as
            // already shipped out.
            d = "if exists(select 0 from Backtrack where BacktrackCode=@BacktrackCode and status=2) select 1 else select 0;";
            // The batch always yields a single 1 or 0, so the comparison turns it straight into a
            // bool.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, d, CreateParameter("@BacktrackCode", id))) > 0;
        }

        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="pHouseCode"></param>
        /// <param name="pSupplierID"></param>
        /// <param name="pRemark"></param>
        /// <param name="pMaker"></param>
        /// <param name="contractCode"></param>
        /// <param name="status"></param>
        /// <returns>订单号</returns>
        public string Add(string pHouseCode, int pSupplierID, string pRemark, string pMaker, string contractCode, int status, string factoryId, string ContractCodeFanku, string supplierIDFanku)
        {
            d = "ProcBacktrackInsertEx1";
            // GetSpParameterSet returns the parameters in the procedure's declared order, so these
            // indexes must match that order exactly. Index 0 is left unset here because it is read
            // back after execution.
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[1].Value = pHouseCode;
            p[2].Value = pSupplierID;
            p[3].Value = pRemark;
            p[4].Value = pMaker;
            p[5].Value = contractCode;
            p[6].Value = status;
            p[7].Value = factoryId;
            p[8].Value = ContractCodeFanku;
            p[9].Value = supplierIDFanku;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            // The new voucher code comes back through the procedure's first parameter, which must
            // be an output parameter.
            return p[0].Value.ToString();
        }
        /// <summary>
        /// A生成返厂编号
        /// </summary>
        /// <param name="pHouseCode"></param>
        /// <returns></returns>
        public string CrtBacktrackCode(string pHouseCode)
        {
            d = "ProcNoGenerateGet2";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = "FC";
            p[1].Value = pHouseCode;
            // Prefix, warehouse and this fixed numeric argument go in; the generated code is read
            // from the fourth parameter after execution.
            p[2].Value = 4;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            return p[3].Value.ToString();
        }

        /// <summary>
        /// 添加订单
        /// </summary>
        /// <param name="pHouseCode"></param>
        /// <param name="pSupplierID"></param>
        /// <param name="pRemark"></param>
        /// <param name="pMaker"></param>
        /// <param name="contractCode"></param>
        /// <param name="status"></param>
        /// <param name="backtrackType"></param>
        /// <returns>订单号</returns>
        public string Add(string pHouseCode, int pSupplierID, string pRemark, string pMaker, string contractCode, int status, string factoryId, string ContractCodeFanku, string supplierIDFanku, string supplierFankuName, string backtrackType)
        {
            // Same flow as the shorter Add overload, but it calls a different procedure with two
            // extra inputs at positions 10 and 11. The new code is again returned through index 0.
            d = "ProcBacktrackInsertEx2";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[1].Value = pHouseCode;
            p[2].Value = pSupplierID;
            p[3].Value = pRemark;
            p[4].Value = pMaker;
            p[5].Value = contractCode;
            p[6].Value = status;
            p[7].Value = factoryId;
            p[8].Value = ContractCodeFanku;
            p[9].Value = supplierIDFanku;
            p[10].Value = supplierFankuName;
            p[11].Value = backtrackType;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            return p[0].Value.ToString();
        }

        /// <summary>
        /// 修改订单
        /// </summary>
        /// <param name="pBacktrackCode"></param>
        /// <param name="pRemark"></param>
        /// <param name="pByPeople"></param>
        public void Edit(string pBacktrackCode, string pRemark, string pByPeople)
        {
            d = "ProcBacktrackUpdate";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pBacktrackCode;
            p[1].Value = pRemark;
            p[2].Value = pByPeople;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
        }


        /// <summary>
        /// 确认
        /// </summary>
        /// <param name="pBacktrackCode"></param>
        public void Confirm(string pBacktrackCode, string pManager)
        {
            d = "ProcBacktrackPass";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pBacktrackCode;
            p[1].Value = pManager;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
        }

        /// <summary>
        /// 确认（仓库）
        /// </summary>
        /// <param name="pBacktrackCode"></param>
        /// <param name="pHouseAdmin"></param>
        /// <returns></returns>
        public int Auditing(string pBacktrackCode, string pHouseAdmin)
        {
            d = "ProcBacktrackStoreCofirm";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = pBacktrackCode;
            p[1].Value = pHouseAdmin;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            // The third parameter is an output value that the procedure sets. Convert.ToInt32
            // throws if it comes back as DBNull.
            return Convert.ToInt32(p[2].Value);
        }


        /// <summary>
        /// 按状态查看订单
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public DataTable ListByStatus(int status, string employeeNo, List<string> houses)
        {
            // Comma joins act as inner joins, so a voucher without a matching Supplier row is left
            // out. Placeholder {0} takes the integer status, {1} an optional employee-to-supplier
            // restriction and {2} an optional warehouse IN list.
            d = @"SELECT BacktrackCode,HouseCode,b.SupplierID SupplierID,SupplierName,Remark,Maker,createTime,
ByPeople,ContractCode,PriceSum,FactoryID
FROM Backtrack b,Supplier s
WHERE b.SupplierID=s.SupplierID and  b.Status={0} {1} {2} order by b.createTime";
            // houses must not be null because Count is read. An empty list adds no warehouse
            // filter, so every warehouse is returned.
            d = string.Format(d, status, string.IsNullOrEmpty(employeeNo) ? "" : " and b.SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo=@EmployeeNo) ", houses.Count > 0 ? string.Format(" and b.HouseCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(houses)) : "");
            // @EmployeeNo is always bound, even when the clause that uses it was not added. A null
            // value becomes DBNull through CreateParameter.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, CreateParameter("@EmployeeNo", employeeNo)).Tables[0];
        }
        /// <summary>
        /// 按状态查看订单、厂家和反哭合同号
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public DataTable ListByStatus1(int status, string employeeNo)
        {
            // LEFT JOINs keep vouchers whose supplier, factory or Backtrack_Syn row is missing,
            // with those columns returned as null. Unlike ListByStatus there is no warehouse
            // filter and no ordering.
            d = @"select BacktrackCode,HouseCode,b.SupplierID SupplierID,s.SupplierName,b.Remark, b.backtrackType,b.Maker,b.createTime,
                            b.ByPeople,b.ContractCode,b.PriceSum,b.FactoryID,f.FactoryName,b.SupplierIDFanName,b.ContractCodeFanKu,
                            bs.BacktrackCodeku,b.SupplierIDFanku
                        FROM Backtrack b
                        LEFT JOIN Supplier s ON b.SupplierID=s.SupplierID
                        LEFT JOIN dbo.Factory f ON b.FactoryID=f.FactoryID
                        LEFT JOIN Backtrack_Syn bs ON b.BacktrackCode = bs.BacktrackCodeke         
                        WHERE b.Status={0} {1}";

            d = string.Format(d, status, string.IsNullOrEmpty(employeeNo) ? "" : " and b.SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo=@EmployeeNo) ");
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, CreateParameter("@EmployeeNo", employeeNo)).Tables[0];
        }

        /// <summary>
        /// 指定仓库的已离线审核订单
        /// </summary>
        /// <param name="arrHouse"></param>
        public DataTable GetConfirmedByStoreHouse1(string backtrackCode, List<string> arrHouse, string specialHouse)
        {
            d = @"select b.*,s.SupplierName,f.FactoryName  from Backtrack b 
LEFT JOIN Supplier s ON b.SupplierID=s.SupplierID
LEFT JOIN dbo.Factory f ON b.FactoryID=f.FactoryID where  b.Status=1";
            // A non-empty specialHouse takes precedence, and arrHouse is then ignored.
            if (!string.IsNullOrEmpty(specialHouse))
            {
                d += " and  b.HouseCode=@HouseCode  ";
            }
            else
            {
                // Reached only when specialHouse is empty, so arrHouse must then be non-null.
                d += string.Format(" and b.HouseCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(arrHouse));
            }

            if (!string.IsNullOrEmpty(backtrackCode)) { d += " and BacktrackCode=@BacktrackCode"; }

            // Both parameters are always supplied. SQL Server ignores the one the text does not
            // reference.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, CreateParameter("@HouseCode", specialHouse), CreateParameter("@BacktrackCode", backtrackCode)).Tables[0];
        }

        /// <summary>
        /// 指定仓库的已离线审核订单
        /// </summary>
        /// <param name="arrHouse"></param>
        public DataTable GetConfirmedByStoreHouse(string backtrackCode, List<string> arrHouse, string specialHouse)
        {
            // Same selection as GetConfirmedByStoreHouse1, except that the supplier join is an
            // inner join and there is no factory name column, so vouchers without a supplier row
            // drop out.
            d = @"select b.*,SupplierName  from Backtrack b ,Supplier s 
 where b.SupplierID=s.SupplierID  and  b.Status=1";
            if (!string.IsNullOrEmpty(specialHouse))
            {
                d += " and  b.HouseCode=@HouseCode  ";
            }
            else
            {
                d += string.Format(" and b.HouseCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(arrHouse));
            }

            if (!string.IsNullOrEmpty(backtrackCode)) { d += " and BacktrackCode=@BacktrackCode"; }

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, CreateParameter("@HouseCode", specialHouse), CreateParameter("@BacktrackCode", backtrackCode)).Tables[0];
        }

        /// <summary>
        /// 取消订单
        /// </summary>
        /// <param name="backtrackCode"></param>
        public void Cancel(string backtrackCode)
        {
            d = "ProcBacktrackCancel";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = backtrackCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
        }

        /// <summary>
        /// 查看订单
        /// </summary>
        /// <param name="pBacktrackCode"></param>
        /// <returns></returns>
        public SqlDataReader View(string pBacktrackCode)
        {
            // The inner join on Supplier means a voucher whose supplier row is missing returns no
            // row, while a missing factory only nulls FactoryName and BackAddress.
            d = @"SELECT b.* ,s.SupplierName,f.FactoryName,f.BackAddress
FROM Backtrack b inner join Supplier s on b.SupplierID=s.SupplierID 
                        LEFT JOIN dbo.Factory f ON b.FactoryID=f.FactoryID";
            d += " where BacktrackCode=@BacktrackCode";
            // The caller owns the returned reader and its open connection, and must close or
            // dispose it.
            return SqlHelper.ExecuteReader(connString, CommandType.Text, d, CreateParameter("@BacktrackCode", pBacktrackCode));
        }


        /// <summary>
        /// 拼装出库过滤条件
        /// </summary>
        /// <param name="backtrackCode"></param>
        /// <param name="houseCode"></param>
        /// <param name="byPeople"></param>
        /// <param name="supplierID"></param>
        /// <param name="employeeNo"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="payState"></param>
        /// <param name="contractId"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        private static string BuildFilterSql(string backtrackCode, string houseCode, string byPeople, int supplierID, string employeeNo, DateTime beginTime, DateTime endTime, int payState, string contractId, List<SqlParameter> parameters)
        {
            // Appends clauses to the caller's SQL and adds the matching parameters to the caller's
            // list, so the returned text and the list must be used together.
            StringBuilder sb = new StringBuilder();
            // A non-empty voucher code is the only filter applied. House, maker, supplier, pay
            // state, contract and even the audit-time window are all skipped.
            if (!string.IsNullOrEmpty(backtrackCode))
            {
                sb.Append(" and b.BacktrackCode=@BacktrackCode");
                parameters.Add(CreateParameter("@BacktrackCode", backtrackCode));
            }
            else
            {
                if (!string.IsNullOrEmpty(houseCode))
                {
                    sb.Append(" and b.houseCode=@HouseCode");
                    parameters.Add(CreateParameter("@HouseCode", houseCode));
                }
                if (!string.IsNullOrEmpty(byPeople))
                {
                    sb.Append(" and Maker=@Maker");
                    parameters.Add(CreateParameter("@Maker", byPeople));
                }
                // A positive supplier id is embedded as an integer literal. Only when it is zero
                // or negative can the employee's supplier list restrict the results instead.
                if (supplierID > 0)
                {
                    sb.Append(" and b.SupplierID=" + supplierID);
                }
                else
                {
                    if (!string.IsNullOrEmpty(employeeNo))
                    {
                        sb.Append(" and b.SupplierID in (select SupplierId from EmployeeSupplier where EmployeeNo=@EmployeeNo)");
                        parameters.Add(CreateParameter("@EmployeeNo", employeeNo));
                    }
                }
                // A negative payState disables the pay-state filter.
                if (payState >= 0) sb.Append(" and paystate=" + payState);
                // The audit-time window is always applied in this branch and is inclusive at both
                // ends. The "s" format writes yyyy-MM-ddTHH:mm:ss, which SQL Server reads the same
                // regardless of language settings.
                sb.AppendFormat("  and  b.AuditTime>='{0}' and AuditTime<='{1}'", beginTime.ToString("s"), endTime.ToString("s"));
                if (!string.IsNullOrEmpty(contractId))
                {
                    sb.Append(" and b.ContractCode=@ContractCode");
                    parameters.Add(CreateParameter("@ContractCode", contractId));
                }
            }
            return sb.ToString();
        }

        private static SqlParameter CreateParameter(string name, object value)
        {
            // A SqlParameter whose Value is null is treated as not supplied, which makes the query
            // fail. DBNull.Value sends SQL NULL instead, so null arguments are allowed everywhere
            // this helper is used.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        private static SqlParameter[] CloneParameters(List<SqlParameter> parameters)
        {
            // A SqlParameter can belong to only one command's parameter collection at a time.
            // SearchOutStock runs two commands with the same filter, so each command gets fresh
            // copies carrying the same names and values.
            return parameters.ConvertAll(x => new SqlParameter(x.ParameterName, x.Value)).ToArray();
        }

        /// <summary>
        /// 筛选出库订单
        /// </summary>
        /// <param name="backtrackCode"></param>
        /// <param name="houseCode"></param>
        /// <param name="byPeople"></param>
        /// <param name="supplierID"></param>
        /// <param name="employeeNo"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="payState"></param>
        /// <param name="backType"></param>
        /// <param name="contractId"></param>
        /// <returns></returns>
        public DataSet SearchOutStock(string backtrackCode, string houseCode, string byPeople, int supplierID, string employeeNo, DateTime beginTime, DateTime endTime, int payState, int backType, string contractId, out int amount, out decimal sum)
        {
            string stat = "";
            // backType 1 selects shipped vouchers (status 2), 2 selects statuses -2 and -3, 3
            // selects cancelled vouchers (status -1), and any other value selects everything
            // except cancelled.
            if (backType == 1)
                stat = " and b.Status = 2 ";
            else if (backType == 2)
                stat = " and ((b.Status = -2) or (b.Status = -3)) ";
            else if (backType == 3)
                stat = "  and  b.status=-1 ";
            else
                stat = "  and  b.status<>-1 ";
            // Out values stay zero if the totals query returns no row.
            amount = 0;
            sum = 0;

            List<SqlParameter> parameters = new List<SqlParameter>();
            String filter = BuildFilterSql(backtrackCode, houseCode, byPeople, supplierID, employeeNo, beginTime, endTime, payState, contractId, parameters);
            // StatusName labels statuses 0, 1, 2 and -1. The CASE has no ELSE, so statuses such as
            // -2 or -3 get a NULL label.
            d = @"select b.* ,SupplierName , f.FactoryName,f.BackAddress,CASE b.[Status] WHEN 0 THEN '原始单' WHEN 1 THEN '已批准' WHEN 2 THEN '已出库' WHEN -1 THEN '已取消' END  StatusName  from Backtrack b LEFT OUTER JOIN  Factory f ON b.FactoryID=f.FactoryID ,Supplier s 
 where b.SupplierID=s.SupplierID " + stat;
            // Totals are taken over detail lines. amount adds Quality+Broken+Unrepaired, and sum
            // adds unitprice times that count. For example, a line with 3 good, 1 broken, 0
            // unrepaired at price 10 adds 4 to amount and 40 to sum. ISNULL yields 0 when nothing
            // matches.
            string sqlQ = @"select isnull(sum(Quality+Broken+Unrepaired),0),isnull(sum(unitprice*(Quality+Broken+Unrepaired)),0)
            from Backtrack b,BacktrackDetail d where b.BacktrackCode=d.BacktrackCode " + stat;
            sqlQ += filter;
            // Runs first with its own cloned parameters, because the same filter parameters are
            // needed again for the list query.
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sqlQ, CloneParameters(parameters)))
            {
                if (dr.Read())
                {
                    amount = dr.GetInt32(0);
                    sum = dr.GetDecimal(1);
                }
            }
            // The filter is appended to the list query only after the totals query has used it, so
            // both queries see identical conditions.
            d += filter;

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, CloneParameters(parameters));
        }


        /// <summary>
        /// 搜索
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet Search(string condition)
        {
            // condition is appended right after the join with no separator, so it must begin with
            // a space and its own WHERE or further clauses. The inner join drops vouchers whose
            // ContractCode has no Contract row.
            d = @"SELECT bt.* FROM Backtrack bt JOIN CONTRACT cc ON bt.ContractCode = cc.ContractCode" + condition;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        /// <summary>
        /// 判断返款金额是否需要审核
        /// </summary>
        /// <returns></returns>
        public bool IsRequireRatify(int supplierId, decimal returnSum)
        {
            d = "ProcBacktrackCompareToArrearage";
            // Passing true includes the return value as p[0], which shifts the inputs to indexes 1
            // and 2. After execution p[0] holds the procedure's RETURN value, and any positive
            // value means ratification is required.
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d, true);
            p[1].Value = supplierId;
            p[2].Value = returnSum;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);

            return Convert.ToInt32(p[0].Value) > 0;
        }

        /// <summary>
        /// 判断反哭返款金额是否需要审核～～～
        /// </summary>
        /// <returns></returns>
        public bool IsRequireRatifyFanKu(int supplierId, decimal returnSum)
        {
            d = "ProcBacktrackCompareToArrearage";
            // Same procedure and return-value convention as IsRequireRatify. The parameter set is
            // looked up and cached per connection string, so the fanKu database's own definition
            // is used.
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(fanKuconnString, d, true);
            p[1].Value = supplierId;
            p[2].Value = returnSum;
            SqlHelper.ExecuteNonQuery(fanKuconnString, CommandType.StoredProcedure, d, p);

            return Convert.ToInt32(p[0].Value) > 0;
        }

        /// <summary>
        /// 导出明细
        /// </summary>
        /// <param name="backtrackCode"></param>
        /// <param name="houseCode"></param>
        /// <param name="byPeople"></param>
        /// <param name="supplierID"></param>
        /// <param name="employeeNo"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <param name="payState"></param>
        /// <param name="contractId"></param>
        /// <returns></returns>
        public DataTable ExportDetail(string backtrackCode, string houseCode, string byPeople, int supplierID, string employeeNo, DateTime beginTime, DateTime endTime, int payState, string contractId)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Produces one row per detail line with Chinese column aliases. 小计 is
            // (Quality+Broken+Unrepaired)*UnitPrice. Unlike SearchOutStock, no status restriction
            // is added, so cancelled vouchers are included.
            d = @"select d.BacktrackCode 返厂单号,AuditTime 出库时间,SupplierName 供应商, ContractCode 合同号,
ProductCode 产品编码,ProductName 品名,Size 尺寸,Quality 正品数,
Broken 残品数,Unrepaired 返修数,UnitPrice 单价,(Quality+Broken+Unrepaired)*UnitPrice as 小计 
from    Backtrack b,BacktrackDetail  d ,Supplier s
where b.BacktrackCode=d.BacktrackCode and b.SupplierId=s.SupplierId
   " + BuildFilterSql(backtrackCode, houseCode, byPeople, supplierID, employeeNo, beginTime, endTime, payState, contractId, parameters);
            // The parameters are used by a single command only, so they are passed without
            // cloning.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d, parameters.ToArray()).Tables[0];

        }

        /// <summary>
        /// 更新合同号
        /// </summary>
        /// <param name="backtrackCode"></param>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public int UpdateContractCode(string backtrackCode, string contractCode)
        {
            d = "ProcbacktrackUpdateContractCode";

            // As in IsRequireRatify, true puts the return value at p[0], and the method returns it
            // as an int.
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d, true);
            p[1].Value = backtrackCode;
            p[2].Value = contractCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, p);
            return Convert.ToInt32(p[0].Value);
        }


        /// <summary>
        /// 通过合同ID获产品一级码
        /// </summary>
        /// <param name="contractCode">合同号</param>
        /// <returns>返回四级码</returns>
        public DataSet GetProductCodeByContractCode(string contractCode)
        {
            d = "ProcProductCodeGetByContractCode";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = contractCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, p);
        }
        /// <summary>
        /// 通过合同ID获产品一级码 反哭的
        /// </summary>
        /// <param name="contractCode">合同号</param>
        /// <returns>返回四级码</returns>
        public DataSet GetProductCodeByFanKuContractCode(string contractCode)
        {
            d = "ProcProductCodeGetByContractCode";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(fanKuconnString, d);
            p[0].Value = contractCode;
            return SqlHelper.ExecuteDataset(fanKuconnString, CommandType.StoredProcedure, d, p);
        }

        /// <summary>
        /// 通过合同ID、产品编码获单价信息
        /// </summary>
        /// <param name="contractCode">合同号</param>
        /// <param name="clothesCode">一级码（即产品编码）</param>
        /// <returns></returns>
        public DataSet GetUnitPriceByContractCodeClothesCode(string contractCode, string clothesCode)
        {
            d = "ProcUnitPriceGetByContractCodeClothesCode";
            SqlParameter[] p = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            p[0].Value = contractCode;
            p[1].Value = clothesCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, p);

        }
        /// <summary>
        /// 通过合同ID、产品编码获单价信息反哭的
        /// </summary>
        /// <param name="contractCode">合同号</param>
        /// <param name="clothesCode">一级码（即产品编码）</param>
        /// <returns></returns>
        public DataSet GetUnitPriceByFankuContractCodeClothesCode(string contractCode, string clothesCode)
        {
            // Unlike the connString variant, this reads the price directly instead of calling a
            // procedure. MAX picks the highest price when several rows share the product and
            // contract. Because it is an aggregate, the result is always one row, holding NULL
            // when nothing matches.
            d = "select max(UnitPrice) UnitPrice from Contract_Purchase_Project where \r\n                                        ProductCode=@ProductCode and ContractCode=@ContractCode";
            return SqlHelper.ExecuteDataset(fanKuconnString, CommandType.Text, d, CreateParameter("@ProductCode", clothesCode), CreateParameter("@ContractCode", contractCode));

        }

        /// <summary>
        /// 通过合同ID获取合同税率
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public Decimal GetInTaxRateByContractCode(string contractCode)
        {
            // Returns the stored rate scaled by 100, so a stored 0.17 returns 17. An unknown
            // contract returns 0.
            d = "select InTaxRate from contract where contractcode=@ContractCode";
            DataSet myDataSet = SqlHelper.ExecuteDataset(connString, CommandType.Text, d, CreateParameter("@ContractCode", contractCode));
            Decimal purchaseRate = 0;
            DataTable contractTable = myDataSet.Tables[0];
            if (contractTable.Rows.Count > 0)
            {
                purchaseRate = decimal.Parse(contractTable.Rows[0][0].ToString());
            }
            return purchaseRate * 100;
        }

        /// <summary>
        /// 通过合同ID获取合同税率反哭的
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public Decimal GetInTaxRateByFanKuContractCode(string contractCode)
        {
            d = "select InTaxRate from contract where contractcode=@ContractCode";
            // Same lookup and scaling as GetInTaxRateByContractCode, but run against
            // fanKuconnString.
            DataSet myDataSet = SqlHelper.ExecuteDataset(fanKuconnString, CommandType.Text, d, CreateParameter("@ContractCode", contractCode));
            Decimal purchaseRate = 0;
            DataTable contractTable = myDataSet.Tables[0];
            if (contractTable.Rows.Count > 0)
            {
                purchaseRate = decimal.Parse(contractTable.Rows[0][0].ToString());
            }
            return purchaseRate * 100;
        }

    }
}
