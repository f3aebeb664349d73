/*
 * Reads and writes loan forms and their detail lines in SQL Server through the Data Application
 * Block's SqlHelper. The write operations (adding outbound and return forms, passing, stocking
 * out, cancelling) call stored procedures. They fetch each procedure's parameter set from
 * SqlHelperParameterCache, fill it by position and read generated values back from later positions
 * after execution. Queries either call procedures or build SQL text from constant fragments:
 * selectSQL with status and house filters for form lists, and the voucher and detail constants
 * combined with GetWhereText, which also adds matching SqlParameters to the caller's list. The
 * storeProcName field holds the procedure name or SQL text for the call in progress.
 */
using System;
using System.Collections.Generic;
using System.Data;


using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// Most methods overwrite storeProcName with a procedure name or a full SQL statement just
    /// before executing, so its value is only meaningful within the method that set it.
    /// </summary>
    public class LoanForm : DalBase 
    {
        public LoanForm()
        {
            
        }

        /// <summary>
        /// Header query for voucher reports; it has no WHERE clause because GetWhereText supplies
        /// one starting with WHERE. The fragment ",Price 金额" must keep exactly this spelling, since
        /// GetVoucher removes that column by a literal text replace and would silently keep it
        /// otherwise.
        /// </summary>
        private const string GetVoucherSql =
@"SELECT f.FormCode 单据编号, f.HouseCode 仓库,DeptName 部门,f.Borrower 领用人,
f.Remark 备注,f.Maker 制单人,f.createTime 制单时间,
f.HouseAdmin 仓库经手人 ,e.EmployeeName 审批人, f.PassTime 审批时间,Price 金额
 FROM LoanForm f left outer join Dept on f.DeptNo=Dept.DeptNo  LEFT OUTER JOIN Employee e ON e.EmployeeNo = f.Cashier";

        /// <summary>
        /// {0} and {1} receive the begin and end times, and {2} receives "=" or "&lt;&gt;" so the
        /// form type is compared with 2. The alias f must exist in whatever query this is appended
        /// to.
        /// </summary>
        private const string WhereText =
            " WHERE f.Status=2 and FormType{2}2 and  auditTime>'{0}'  and  auditTime<'{1}' ";




        private const string GetDetailByFormCodeSql =
@"select d.ProductCode 商品编码,d.ProductName 品名,d.Size 尺码,d.Amount 数量,d.broken 残品数量,
isnull(sm,0) 成本小计,QualityPos 货位号,SellPrice 销售单价 
            from LoanDetail d inner join LoanForm f on f.Formcode=d.FormCode 
inner join Storage s on s.housecode=f.housecode and s.productcode=d.productcode
left outer join 
(select operationcode,ProductCode,sum(totalunitprice) sm  
from Operation_Stock_IO_Detail where OperationCode=@FormCode
group by operationcode,ProductCode
) g on f.FormCode=g.OperationCode and d.Productcode=g.Productcode
where f.formcode=@FormCode";

        /// <summary>
        /// Forms joined with their detail lines for a date range. The derived table g here
        /// aggregates all of Operation_Stock_IO_Detail, and the WHERE clause comes from
        /// GetWhereText.
        /// </summary>
        private const string GetDetailWithFormSql =
@"SELECT f.FormCode 单据编号, HouseCode 仓库编码,Borrower 借用人,AuditTime 出库时间,
d.ProductCode 商品编码,ProductName 品名,Size 尺码,d.Amount 数量,d.Broken 残品数量,isnull(sm,0) 成本小计,SellPrice 销售单价
 FROM LoanForm f
inner join LoanDetail d on f.FormCode=d.FormCode 
left outer join 
(select operationcode,ProductCode,sum(totalunitprice) sm  
from Operation_Stock_IO_Detail  
group by operationcode,ProductCode
) g on f.FormCode=g.OperationCode and d.Productcode=g.Productcode";

        /// <summary>
        /// {0} takes the complete WHERE text from GetWhereText inside the subquery, which is why
        /// that subquery aliases LoanForm as f. {1} is either empty or a ProductCode filter on
        /// LoanDetail. min() picks one name and size per grouped product code.
        /// </summary>
        private const string GetDetailSumSql =
            @"select ProductCode 商品编码,min(ProductName) 品名,min(Size) 尺码,sum(Amount) 数量,sum(broken)  残品数量
            from LoanDetail where formcode in (select FormCode from LoanForm f {0}) {1} group by Productcode";

        /// <summary>
        /// 订单类型为0或1的时候新增（订单类型为2的时候为退货新增）
        /// </summary>
        /// <param name="pFormType"></param>
        /// <param name="pHouseCode"></param>
        /// <param name="pBorrower"></param>
        /// <param name="pRemark"></param>
        /// <param name="pMaker"></param>
        /// <param name="pAddressee"></param>
        /// <param name="pAddresseePhone"></param>
        /// <param name="pAddress"></param>
        /// <param name="pPostalCode"></param>
        /// <param name="deptNo"></param>
        /// <param name="pPurposeNo"></param>
        /// <returns></returns>
        public string AddOut(int pFormType, string pHouseCode, string pBorrower,
                  string pRemark, string pMaker, string pAddressee, string pAddresseePhone,
                  string pAddress, string pPostalCode, string deptNo, string pPurposeNo)
        {
            // Per its summary this adds a form of type 0 or 1; returns use AddIn.
            storeProcName = "ProcLoanFormInsertEx";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            // Indexes follow the declared parameter order of the procedure, so reordering the
            // procedure's parameters silently shifts every value here.
            parameters[0].Value = pFormType;
            parameters[1].Value = pHouseCode;
            parameters[2].Value = pBorrower;
            parameters[3].Value = pRemark;
            parameters[4].Value = pMaker;
            parameters[5].Value = pAddressee;
            parameters[6].Value = pAddresseePhone;
            parameters[7].Value = pAddress;
            parameters[8].Value = pPostalCode;
            parameters[9].Value = deptNo;
            parameters[10].Value = pPurposeNo;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, storeProcName, parameters);
            // Position 11 is read after execution as the procedure's output. A DBNull result
            // becomes an empty string through ToString.
            return parameters[11].Value.ToString();
        }

        /// <summary>
        /// 退货新增（订单类型为2）
        /// </summary>
        /// <param name="pHouseCode"></param>
        /// <param name="pBorrower"></param>
        /// <param name="pRemark"></param>
        /// <param name="pMaker"></param>
        /// <param name="pHouseAdmin"></param>
        /// <param name="pRelFormCode"></param>
        /// <returns></returns>
        public string AddIn(string pHouseCode, string pBorrower,
             string pRemark, string pMaker, string pHouseAdmin, string pRelFormCode)
        {
            // Adds a return form tied to an earlier form through pRelFormCode.
            storeProcName = "ProcLoanFormInsertReturn";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parameters[0].Value = pHouseCode;
            parameters[1].Value = pBorrower;
            parameters[2].Value = pRemark;
            parameters[3].Value = pMaker;
            parameters[4].Value = pHouseAdmin;
            parameters[5].Value = pRelFormCode;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, storeProcName, parameters);
            // The new form's code comes back in position 6 after execution.
            return parameters[6].Value.ToString();
        }

        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="pCashier"></param>
        public void CashierCheck(string pFormCode, string pCashier)
        {
            // The bracketed name is also the parameter cache key, so it must stay spelled the same
            // on every call.
            storeProcName = "[ProcLoanFormPass]";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parameters[0].Value = pFormCode;
            parameters[1].Value = pCashier;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, storeProcName, parameters);
        }

        /// <summary>
        /// 出库存储过程
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="pHouseAdmin"></param>
        /// <param name="errorSKU"></param>
        public void OutStock(string pFormCode,
                           string pHouseAdmin, out string errorSKU)
        {
            // Stocks out the form's goods; any SKU reported by the procedure comes back through
            // the output at position 2.
            storeProcName = "[ProcLoanFormOutEx]";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parameters[0].Value = pFormCode;
            parameters[1].Value = pHouseAdmin;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, storeProcName, parameters);
            // An empty string means position 2 returned DBNull or an empty value.
            errorSKU = parameters[2].Value.ToString();
        }

        /// <summary>
        /// 在订单列表里作废
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <param name="oper"></param>
        public void Cancel(string pFormCode, string oper)
        {
            storeProcName = "ProcLoanFormCancel";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parameters[0].Value = pFormCode;
            parameters[1].Value = oper;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, storeProcName, parameters);
        }

        /// <summary>
        /// 查看订单
        /// </summary>
        /// <param name="pFormCode"></param>
        /// <returns></returns>
        public SqlDataReader View(string pFormCode)
        {
            // Reads one form by code; a null code becomes an empty string and matches only a form
            // whose code is empty. The caller must close the returned reader to release its
            // connection.
            storeProcName = "select * from LoanForm where FormCode=@FormCode";

            return SqlHelper.ExecuteReader(connString, CommandType.Text, storeProcName,
                new SqlParameter("@FormCode", pFormCode ?? string.Empty));
        }

        /// <summary>
        /// 待确认
        /// </summary>
        /// <returns></returns>
        public DataSet GetToPass()
        {
            // selectSQL ends with an open WHERE clause, so each appended condition starts with "
            // and".
            storeProcName = selectSQL;

            storeProcName += " and status=0";
            // Restricts the list to forms whose house is of HouseType 1.
            storeProcName += " and LoanForm.HouseCode in ( select HouseCode from Storehouse where HouseType=1 )";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName);
        }

        /// <summary>
        /// 已确认
        /// </summary>
        /// <returns></returns>
        public DataSet GetPassed()
        {
            storeProcName = selectSQL;

            storeProcName += " and Status=1";
            storeProcName += " and LoanForm.HouseCode in ( select HouseCode from Storehouse where HouseType=1 )";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName);
        }

        /// <summary>
        /// 已确认
        /// </summary>
        /// <returns></returns>
        public DataSet GetPassed(string houseCode)
        {
            storeProcName = selectSQL;
            storeProcName += " and Status=1";
            // Unlike the parameterless overload, this filters on one exact house; a null houseCode
            // becomes an empty string.
            storeProcName += " and LoanForm.HouseCode  =@HouseCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName,
                new SqlParameter("@HouseCode", houseCode ?? string.Empty));

        }

        /// <summary>
        /// 获取用于打印的样品借用信息
        /// </summary>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataSet GetSampleLoanDal(string houseCode)
        {
            // Lists type 0 and 1 forms for printing; FormTypeName is 领用 when FormType is 0 and 借用
            // for any other value. Purposes are looked up under a different CodeType than
            // selectSQL uses.
            storeProcName = @"SELECT FormCode,FormType,case when FormType=0 then '领用' else '借用' end  as 'FormTypeName',
                                 LoanForm.HouseCode as HouseCode,Borrower,Addressee,AddresseePhone,
                                 Address,PostalCode,Remark,Maker,createTime,Price,d.DeptNO,DeptName,s.codeDesc PurposeName
                           FROM LoanForm 
                           LEFT OUTER JOIN Dept d on LoanForm.DeptNO=d.DeptNO
                           LEFT OUTER JOIN statuscodeinfo s on LoanForm.PurposeNo=s.CodeNo and s.CodeType='样品领用商品用途'
                           WHERE   FormType < 2 ";
            // Only forms still at Status 0 are printed.
            storeProcName += " AND Status=0";
            storeProcName += " AND LoanForm.HouseCode  =@HouseCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName,
                new SqlParameter("@HouseCode", houseCode ?? string.Empty));
        }


        public DataSet GetOutStock(string houseCode, DateTime beginTime, DateTime endTime, bool checkTime, string borrower)
        {
            // Arguments are bound by position, so they must match the procedure's parameter order;
            // checkTime is sent as a bit value.
            storeProcName = "ProcLoanFormSelectOut";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parameters[0].Value = houseCode;
            parameters[1].Value = beginTime;
            parameters[2].Value = endTime;
            parameters[3].Value = checkTime;
            parameters[4].Value = borrower;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, storeProcName, parameters);
        }

        public DataSet GetUnback(string houseCode, DateTime beginTime, DateTime endTime, string borrower)
        {
            // Same positional binding as GetOutStock, with no time-check flag.
            storeProcName = "ProcLoanFormUnback";

            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parameters[0].Value = houseCode;
            parameters[1].Value = beginTime;
            parameters[2].Value = endTime;
            parameters[3].Value = borrower;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, storeProcName, parameters); ;
        }


        private static string GetWhereText(int type, DateTime beginTime, DateTime endTime, string houseCode, string borrower, List<SqlParameter> parameters)
        {
            // For example, type 2 gives "FormType=2" and type 0 gives "FormType<>2", so any type
            // other than 2 selects every other form type.
            string direction = type == 2 ? "=" : "<>";

            // The dates are written into the SQL text in the ISO 8601 format, which SQL Server
            // parses the same way under any language setting. Both bounds are exclusive.
            string whereText = string.Format(WhereText,
                beginTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
                endTime.ToString("yyyy-MM-ddTHH:mm:ss.fff", System.Globalization.CultureInfo.InvariantCulture),
                direction);
            // Empty or null filters are left out, so the query then covers all houses or all
            // borrowers. Each added parameter is appended to the caller's list, which must then be
            // sent with the same command text.
            if (!string.IsNullOrEmpty(houseCode))
            {
                whereText += " and  f.HouseCode=@HouseCode";
                parameters.Add(new SqlParameter("@HouseCode", houseCode));
            }
            if (!string.IsNullOrEmpty(borrower))
            {
                whereText += " and Borrower=@Borrower";
                parameters.Add(new SqlParameter("@Borrower", borrower));
            }
            return whereText;
        }


        public DataTable GetVoucher(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode, bool sumVisible)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            storeProcName = GetVoucherSql;
            if (!sumVisible)
            {
                // Removes the Price column from the select list when totals are hidden.
                storeProcName = storeProcName.Replace(",Price 金额", string.Empty);
            }

            // GetWhereText fills parameters, so the list must be passed on to ExecuteDataset
            // below.
            storeProcName += GetWhereText(type, beginTime, endTime, houseCode, borrower, parameters);

            if (!string.IsNullOrEmpty(productCode))
            {
                // Keeps forms that contain the product in any detail line, so each header row
                // still appears once.
                storeProcName += " and  FormCode in (select FormCode from LoanDetail where ProductCode=@ProductCode)";
                parameters.Add(new SqlParameter("@ProductCode", productCode));
            }

            storeProcName += " order by AuditTime";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName, parameters.ToArray()).Tables[0];
        }

        public DataTable GetDetailByVoucher(string formCode, bool sumVisible)
        {
            // This is the only query here that runs on readOnlyConnString.
            storeProcName = GetDetailByFormCodeSql;

            DataTable dt = SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, storeProcName,
                new SqlParameter("@FormCode", formCode ?? string.Empty)).Tables[0];
            // The cost column is dropped after the fetch, so the query still computes it.
            if (!sumVisible) dt.Columns.Remove("成本小计");
            return dt;
        }

        public DataTable GetVoucherWithDetail(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode, bool sumVisible)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();

            // GetDetailWithFormSql has no WHERE, so the fragment's leading WHERE opens the clause.
            storeProcName = GetDetailWithFormSql + GetWhereText(type, beginTime, endTime, houseCode, borrower, parameters);
            if (!string.IsNullOrEmpty(productCode))
            {
                storeProcName += " and  d.ProductCode=@ProductCode";
                parameters.Add(new SqlParameter("@ProductCode", productCode));
            }
            storeProcName += " order by f.AuditTime";

            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName, parameters.ToArray()).Tables[0];
            // Same post-fetch removal of the cost column as GetDetailByVoucher.
            if (!sumVisible) dt.Columns.Remove("成本小计");
            return dt;

        }

        public DataTable GetDetailSum(int type, string houseCode, DateTime beginTime, DateTime endTime, string borrower, string productCode)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // The WHERE text goes inside the subquery of GetDetailSumSql, not after the outer
            // FROM.
            string whereText = GetWhereText(type, beginTime, endTime, houseCode, borrower, parameters);

            string productText = string.Empty;
            if (!string.IsNullOrEmpty(productCode))
            {
                productText = " and Productcode=@ProductCode";
                parameters.Add(new SqlParameter("@ProductCode", productCode));
            }

            // With no product code, {1} is empty and the grouping covers every product on the
            // selected forms.
            storeProcName = string.Format(GetDetailSumSql, whereText, productText);

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName, parameters.ToArray()).Tables[0];
        }

        /// <summary>
        /// 根据订单号获取订单明细（展到货位）
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataSet GetDetailWithPos(string formCode)
        {
            storeProcName = "ProcLoanDetailSelectByFormCodeEx";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parameters[0].Value = formCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, storeProcName, parameters);
        }

        /// <summary>
        /// 获取列表行实际可归还的商品明细
        /// </summary>
        /// <param name="formCode"></param>
        /// <returns></returns>
        public DataTable GetUnbackDetailWithPos(string formCode)
        {
            // Amount and Broken are returned as 0 for the caller to fill in, while RealAmount and
            // RealBroken carry what is still out. For example, Amount 5, ReturnAmount 3, Broken 1
            // and ReturnBroken null give RealAmount 2 and RealBroken 1. Lines with nothing
            // outstanding are excluded, and rows are sorted by shelf position.
            storeProcName =
            @"SELECT d.ProductCode as ProductCode,d.ProductName as ProductName,d.Unit as Unit,
0 as Amount,0 as Broken,d.Size as Size,d.Remark as Remark,d.Price  as Price,QualityPos,d.Amount-d.ReturnAmount as RealAmount,
d.Broken-isnull(d.ReturnBroken,0) as RealBroken
FROM LoanDetail d,LoanForm f,Storage s
WHERE d.FormCode=@FormCode and d.FormCode=f.FormCode and s.ProductCode=d.ProductCode
and s.HouseCode=f.HouseCode and (d.Amount > d.ReturnAmount or d.Broken>isnull(d.ReturnBroken,0))
order by qualitypos";

            // The form code is declared as varchar of length 20.
            SqlParameter[] parameters = new SqlParameter[]{
                                              new SqlParameter("@FormCode", SqlDbType.VarChar, 20),
                                          };

            parameters[0].Value = formCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.Text, storeProcName, parameters).Tables[0];
        }

        /// <summary>
        /// 修改订单
        /// </summary>
        public void Modfiy(string borrower, string addressee, string addresseePhone, string address,
            string postalCode, string formCode, string remark)
        {
            // Every value is written into the SQL text as a quoted literal with its single quotes
            // doubled, so it's becomes 'it''s'. Only formCode is null-coalesced; a null in any
            // other argument throws NullReferenceException from Replace before any SQL runs.
            string sql = string.Format("update LoanForm set Borrower='{1}',Addressee='{2}',AddresseePhone='{3}',Address='{4}',PostalCode='{5}',Remark='{6}' where FormCode='{0}'", (formCode ?? string.Empty).Replace("'", "''"), borrower.Replace("'", "''"), addressee.Replace("'", "''"), addresseePhone.Replace("'", "''"), address.Replace("'", "''"), postalCode.Replace("'", "''"), remark.Replace("'", "''"));
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql);

        }

        /// <summary>
        /// 本次新加
        /// </summary>
        /// <param name="strCondition">WHERE条件 like "WHERE　a IS NULL AND｜OR ...."</param>
        /// <param name="houseCode">料品仓</param>
        /// <returns></returns>
        public DataSet GetLoanInfo(string strCondition, string houseCode)
        {
            // strCondition is passed to the procedure as its first parameter without change, and
            // houseCode as its second.
            storeProcName = "ProcLoanAmountByHouseCode";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, storeProcName);
            parms[0].Value = strCondition;
            parms[1].Value = houseCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, storeProcName, parms);
        }

        /// <summary>
        /// Base query for GetToPass and both GetPassed overloads: type 0 and 1 forms with
        /// department, purpose and the employee name looked up through LoanForm.Cashier. It ends
        /// inside an open WHERE clause, so callers append conditions that begin with " and".
        /// </summary>
        private static readonly string selectSQL = "SELECT FormCode,FormType,LoanForm.HouseCode as HouseCode,Borrower,Addressee,AddresseePhone,\r\nAddress,PostalCode,Remark,Maker,createTime,Price,d.DeptNO,DeptName,s.codeDesc PurposeName, e.EmployeeName Cashier, LoanForm.PassTime PassTime\r\nFROM LoanForm \r\nleft outer join Dept d on LoanForm.DeptNO=d.DeptNO\r\nleft outer join statuscodeinfo s on LoanForm.PurposeNo=s.CodeNo and s.CodeType='财务领用商品用途'\r\nLEFT OUTER JOIN Employee e ON e.EmployeeNo = LoanForm.Cashier \r\nWHERE   FormType<2 ";
    }
}
