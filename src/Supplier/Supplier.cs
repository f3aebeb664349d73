/*
 * Supplier data access: looks up, inserts and updates supplier rows, lists active suppliers for
 * lists and combo boxes, links suppliers to managing employees, and runs the supplier,
 * outsourced-processing and agent reports. The text queries run against the inherited connection
 * strings, most of them against connString. The stored-procedure calls fill parameters by position
 * from the set cached by SqlHelperParameterCache, so argument order must follow each procedure's
 * declared parameter order. Report queries use readOnlyConnString, and one combo-box list uses
 * fanKuconnString.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Supplier
{

    public class Supplier : DalBase
    {

        /// <summary>
        /// 查询是否存在该供应商
        /// </summary>
        /// <param name="name">供应商名称</param>
        /// <returns>返回查询结果</returns>
        public bool Exists(string name)
        {
            sql = "select count(*) from Supplier where SupplierName=@SupplierName";
            // A null name is sent as an empty string. The result is true for any count above zero,
            // including duplicate names.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString,CommandType.Text,sql,
                new SqlParameter("@SupplierName", (object)name ?? string.Empty)))>0;
        }

        public void Add(string pSupplierName, byte pSupplierType, string pLinkman, string pPhone, 
            string pProvince, string pCity, string pAddress, string pPostalcode, string pBank, string pBankAccount, 
            string pBankCard, decimal taxRate, string supplierCode, string email, string mobile, string returnAddress,
            int settlementType)
        {
            sql = "ProcSupplierInsert3";
            // Values go in by position, so the 17 entries must match the procedure's parameter
            // order.
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            ps[0].Value = pSupplierName;
            ps[1].Value = pSupplierType;
            ps[2].Value = pLinkman;
            ps[3].Value = pPhone;
            ps[4].Value = pProvince;
            ps[5].Value = pCity;
            ps[6].Value = pAddress;
            ps[7].Value = pPostalcode;
            ps[8].Value = pBank;
            ps[9].Value = pBankAccount;
            ps[10].Value = pBankCard;
            ps[11].Value = taxRate;
            ps[12].Value = supplierCode;
            ps[13].Value = email;
            ps[14].Value = mobile;
            ps[15].Value = returnAddress;
            ps[16].Value = settlementType;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, ps);
        }

        public void Edit(int pSupplierID, byte pSupplierType, string pSupplierName, string pLinkman,
            string pPhone, string pProvince, string pCity, string pAddress, string pPostalcode, string pBank, 
            string pBankAccount,string pBankCard, decimal taxRate, string supplierCode, string email, string mobile, 
            string returnAddress,int settlementType)
        {
            sql = "ProcSupplierUpdate3";
            // Eighteen positional values. The ID comes first and the type comes before the name,
            // an order unlike Add's.
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            ps[0].Value = pSupplierID;
            ps[1].Value = pSupplierType;
            ps[2].Value = pSupplierName;
            ps[3].Value = pLinkman;
            ps[4].Value = pPhone;
            ps[5].Value = pProvince;
            ps[6].Value = pCity;
            ps[7].Value = pAddress;
            ps[8].Value = pPostalcode;
            ps[9].Value = pBank;
            ps[10].Value = pBankAccount;
            ps[11].Value = pBankCard;
            ps[12].Value = taxRate;
            ps[13].Value = supplierCode;
            ps[14].Value = email;
            ps[15].Value = mobile;
            ps[16].Value = returnAddress;
            ps[17].Value = settlementType;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, ps);
        }

        /// <summary>
        /// 查看供应商
        /// </summary>
        /// <param name="id">供应商ID</param>
        /// <returns>返回读取的供应商信息</returns>
        public SqlDataReader View(int id)
        {
            sql = "select * from Supplier where SupplierId=" + id;
            // The reader keeps its connection busy until the caller closes or disposes it.
            return SqlHelper.ExecuteReader(connString, CommandType.Text, sql);
        }

        /// <summary>
        /// 根据供应商类型查询供应商
        /// </summary>
        /// <param name="pSupplierType">供应商类型</param>
        /// <returns>返回查询结果</returns>
        public DataSet ListBySupplierType(byte pSupplierType)
        {
            // The byte is formatted straight into the text. Only suppliers with status 0 are
            // listed.
            sql = string.Format(
                @"SELECT SupplierID,SupplierCode,SupplierName,Linkman,Phone,Province,City,Address,Postalcode,ReturnAddress,Email,Mobile
                                      FROM Supplier
                                      WHERE SupplierType={0} AND status=0", pSupplierType);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商信息，for ComboBox
        /// </summary>
        /// <param name="pSupplierType">供应商类型</param>
        /// <returns>返回查询结果</returns>
        public DataSet ListForComboBox(byte pSupplierType)
        {
            sql = "select SupplierID,SupplierName from Supplier where status=0 and SupplierType=" + pSupplierType;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商信息，for ComboBox
        /// </summary>
        /// <returns>返回查询结果</returns>
        public DataSet ListAllForComboBox()
        {
            sql = "select SupplierID,SupplierName,SupplierType from Supplier where status=0 ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商信息，for ComboBox
        /// </summary>
        /// <returns>返回查询结果</returns>
        public DataSet ListAllForComboBoxObtaTro() {
            // Runs against fanKuconnString and drops suppliers whose name matches the LIKE
            // pattern.
            sql = "select SupplierID,SupplierName,SupplierType from Supplier where status=0 and SupplierName not like '%凡库%'";
            return SqlHelper.ExecuteDataset(fanKuconnString, CommandType.Text, sql);
        }

        /// <summary>
        /// 加工供应商信息
        /// </summary>
        /// <param name="managerId">用户家员工编号</param>
        /// <returns>返回查询结果</returns>
        public DataTable ListByManager(string managerId)
        {
            // Lists active suppliers linked to the employee through EmployeeSupplier. A null
            // managerId is sent as an empty string.
            sql = @"select s.* from Supplier s,EmployeeSupplier es 
where s.SupplierId=es.SupplierId and EmployeeNo=@EmployeeNo and status=0";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,
                new SqlParameter("@EmployeeNo", (object)managerId ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// 加工供应商信息
        /// </summary>
        /// <param name="managerId">用户家员工编号</param>
        /// <param name="supplierType">供应商类型</param>
        /// <returns>返回查询结果</returns>
        public DataTable ListByManager(string managerId,byte supplierType)
        {
            // Same as the single-argument overload, with an added supplier type filter.
            sql = string.Format(@"select s.* from Supplier s,EmployeeSupplier es 
where s.SupplierId=es.SupplierId and EmployeeNo=@EmployeeNo and status=0 and SupplierType={0}", supplierType);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,
                new SqlParameter("@EmployeeNo", (object)managerId ?? string.Empty)).Tables[0];
        }

        /// <summary>
        /// 绣花供应商信息，for ComboBox
        /// </summary>
        /// <returns>返回查询结果</returns>
        public DataSet ListForFinishClothes()
        {
            sql = "Select SupplierID,SupplierName from Supplier Where status=0 and IsFinishClothes=1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        public bool SupplierProductInsert(int pSupplierID, string pProductCode)
        {
            sql = "ProcSupplierProductInsert";
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            ps[0].Value = pSupplierID;
            ps[1].Value = pProductCode;
            // Any failure of the procedure is turned into false rather than thrown.
            try
            {
                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, ps);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public DataSet ListByProductCode(string pProductCode)
        {
            sql = "ProcGetSupplierByProductCode";
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            ps[0].Value = pProductCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, ps) ;
        }

        /// <summary>
        /// save managers of a supplier
        /// </summary>
        /// <param name="supplierId">supplier id</param>
        /// <param name="managers">managers</param>
        public void SaveManagers(int supplierId, List<string> managers)
        {
            // Builds one batch: delete every existing link for the supplier, then one insert per
            // manager. The inserts give no column list, so they depend on EmployeeSupplier's
            // column order, employee number then supplier ID.
            StringBuilder sb = new StringBuilder();
            List<SqlParameter> ps = new List<SqlParameter>();
            sb.AppendFormat("delete from EmployeeSupplier where supplierId={0};", supplierId);
            
            foreach (string no in managers)
            {
                // Parameter names run @no0, @no1 and so on. For example, managers "A" and "B" for
                // supplier 7 give "delete ...;insert ... values(@no0,7);insert ...
                // values(@no1,7);". An empty list only deletes.
                string paramName = "@no" + ps.Count;
                sb.AppendFormat("insert into EmployeeSupplier values({0},{1});", paramName, supplierId);
                ps.Add(new SqlParameter(paramName, (object)no ?? string.Empty));
            }

            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sb.ToString(), ps.ToArray());
        }

        public List<string> GetManagers(int supplierId)
        {
            sql = string.Format("select EmployeeNo from EmployeeSupplier where supplierId={0}", supplierId);
            List<string> list = new List<string>();
            // The using block closes the reader, and the connection with it, once all rows are
            // read.
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql))
            {
                while (dr.Read())
                    list.Add(dr[0].ToString());
            }
            return list;
        }

        /// <summary>
        /// Sums OperationType 120 detail rows joined to their header rows on six key columns, per
        /// day, operation code and supplier. Style 120 with varchar(10) turns each timestamp into
        /// yyyy-mm-dd, so rows are grouped by calendar day.
        /// </summary>
        public DataSet QueryEntrustProcessSum(DateTime dtBegin, DateTime dtEnd,string supplierID,string OperationCode)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("select convert(varchar(10),d.happentime,120) as InStoreDate ,d.OperationCode,s.SupplierId,");
            strBuilder.Append("isnull(s.SupplierNo,'') as SupplierNo,s.SupplierName,");
            strBuilder.Append("sum(d.amount) as Quantity,");
            // TotalMoney splits into outSourceFee plus cost. With amount 10, detail price 50 and
            // header price 30, outSourceFee is 300, cost is 200 and TotalMoney is 500.
            strBuilder.Append("sum((d.unitprice-o.unitprice)*d.amount) as cost,");
            strBuilder.Append("sum(o.unitprice*d.amount) as outSourceFee,");
            strBuilder.Append("sum(d.unitprice*d.amount) as TotalMoney");
            strBuilder.Append(" from operation_stock_io_detail d");
            strBuilder.Append(" left join operation_stock_io o on d.operationcode = o.operationcode");
            strBuilder.Append("  and d.operationtype = o.operationtype");
            strBuilder.Append("   and d.productcode = o.productcode");
            strBuilder.Append("  and d.productstatus = o.productstatus");
            strBuilder.Append("  and d.suitcode = o.suitcode");
            strBuilder.Append("  and d.suitrowno = o.suitrowno");
            strBuilder.Append("  left join Supplier s on s.SupplierId = o.SupplierId");
            strBuilder.Append("  where d.OperationType=120 and d.happentime >= @begindate and d.happentime <=@enddate");
            // "0" means all suppliers. supplierID must not be null because Equals is called on it.
            if (!supplierID.Equals("0"))
            {
                strBuilder.Append("  and o.SupplierId = @SupplierId");
            }
            if (OperationCode != "" && OperationCode != null)
            {
                strBuilder.Append("  and d.OperationCode = @OperationCode");
            }
            strBuilder.Append("  group by convert(varchar(10),d.happentime,120),d.OperationCode,s.SupplierId,isnull(s.SupplierNo,''),s.SupplierName");
            strBuilder.Append("  order by s.supplierid,convert(varchar(10),d.happentime,120)");
            // All four parameters are always sent, even when their filters are not added. The
            // supplier value must be numeric text because the parameter is Int. Both dates are
            // passed as text and both bounds are inclusive.
            SqlParameter[] prams = new SqlParameter[]{
				new SqlParameter("@begindate",SqlDbType.NVarChar,20),
				new SqlParameter("@enddate",SqlDbType.NVarChar,20),
                new SqlParameter("@SupplierID",SqlDbType.Int,4),
                new SqlParameter("@OperationCode",SqlDbType.NVarChar,20)};

            prams[0].Value = dtBegin.ToString("yyyy-MM-dd HH:mm:ss");
            prams[1].Value = dtEnd.ToString("yyyy-MM-dd HH:mm:ss");
            prams[2].Value = supplierID;
            prams[3].Value = OperationCode;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, strBuilder.ToString(), prams);
        }

        /// <summary>
        /// Lists the individual rows behind QueryEntrustProcessSum, with the same filters and the
        /// same price split, plus product and finance category details.
        /// </summary>
        public DataSet QueryEntrustProcessDetail(DateTime dtBegin, DateTime dtEnd, string supplierID, string OperationCode)
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append("       select p.ProductCode,p.ProductName,(d.amount) as DQuantity,f.CategoryNameS,");
            strBuilder.Append("              c.Size as DSize,o.unitprice,c.CategoryCode,");
            strBuilder.Append("              (o.unitprice*d.amount) as DOutSourceFee,");
            strBuilder.Append("              ((d.unitprice-o.unitprice)*d.amount) as DCost,");
            strBuilder.Append("               (d.amount * d.unitprice) as DTotalMoney");
            strBuilder.Append("               from operation_stock_io_detail d");
            strBuilder.Append("               left join operation_stock_io o on d.operationcode = o.operationcode");
            strBuilder.Append("	                                            and d.operationtype = o.operationtype");
            strBuilder.Append("	                                            and d.productcode = o.productcode");
            strBuilder.Append("	                                            and d.productstatus = o.productstatus");
            strBuilder.Append("	                                            and d.suitcode = o.suitcode");
            strBuilder.Append("	                                            and d.suitrowno = o.suitrowno");
            strBuilder.Append("                left join Supplier s on s.SupplierId = o.SupplierId");
            strBuilder.Append("                left join Clothes c on c.ClothesCode = d.ProductCode");
            strBuilder.Append("                left join Product p on c.ProductCode = p.ProductCode");
            strBuilder.Append("                left join New_Category n on n.CategoryCode = c.CategoryCode ");
            strBuilder.Append("                left join DictCategoryFinance f on n.CategoryCode = f.New_ContrastCode ");
            strBuilder.Append("        where d.OperationType=120 and d.happentime >= @begindate and d.happentime <=@enddate");

            if (!supplierID.Equals("0"))
            {
                strBuilder.Append(" and o.SupplierID = @SupplierID ");
            }
            if (OperationCode != "" && OperationCode != null)
            {
                strBuilder.Append(" and d.OperationCode = @OperationCode");
            }
            //过滤部分数据 amount=0
            strBuilder.Append("                           and d.amount > 0");
            SqlParameter[] prams = new SqlParameter[]{
				new SqlParameter("@begindate",SqlDbType.NVarChar,20),
				new SqlParameter("@enddate",SqlDbType.NVarChar,20),
                new SqlParameter("@SupplierID",SqlDbType.Int,4),
                new SqlParameter("@OperationCode",SqlDbType.NVarChar,20)};

            prams[0].Value = dtBegin.ToString("yyyy-MM-dd HH:mm:ss");
            prams[1].Value = dtEnd.ToString("yyyy-MM-dd HH:mm:ss");
            prams[2].Value = supplierID;
            prams[3].Value = OperationCode;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, strBuilder.ToString(), prams);
        }

        public DataSet QuerySupplierJointReportDetail(DateTime dtBegin, DateTime dtEnd,int supplierID)
        {
            sql = "ProcSupplierJointReportDetail";
            // Dates use the sortable "s" format, yyyy-MM-ddTHH:mm:ss.
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            ps[0].Value = dtBegin.ToString("s");
            ps[1].Value = dtEnd.ToString("s");
            ps[2].Value = supplierID;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, ps);
        }

        public DataSet QuerySupplierJointReportSum(DateTime dtBegin, DateTime dtEnd, string strEmployeeNo)
        {
            // An empty employee number selects the procedure without an employee parameter. Any
            // other value, null included, selects the Ex procedure and fills its third parameter.
            sql = strEmployeeNo == string.Empty ? "ProcSupplierJointReportSum" : "ProcSupplierJointReportSumEx";
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);

            if (strEmployeeNo == string.Empty)
            {
                ps[0].Value = dtBegin.ToString("s");
                ps[1].Value = dtEnd.ToString("s");
            }
            else
            {
                ps[0].Value = dtBegin.ToString("s");
                ps[1].Value = dtEnd.ToString("s");
                ps[2].Value = strEmployeeNo;
            }
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, ps);
        }
        public DataSet QuerySupplierJointReportSum2(DateTime dtBegin, DateTime dtEnd, string supplierID)
        {
            sql = "ProcJointStatementPrimaryStatX";
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            ps[0].Value = dtBegin.ToString("yyyy-MM-dd HH:mm:ss");
            ps[1].Value = dtEnd.ToString("yyyy-MM-dd HH:mm:ss");
            ps[2].Value = supplierID;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, ps);
        }
        public DataSet QuerySupplierJointReportSum2Detail(DateTime dtBegin, DateTime dtEnd, string supplierID, string contractCode)
        {
            sql = "ProcJointStatementDetailStatX2";
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            ps[0].Value = dtBegin.ToString("yyyy-MM-dd HH:mm:ss");
            ps[1].Value = dtEnd.ToString("yyyy-MM-dd HH:mm:ss");
            ps[2].Value = supplierID;
	        ps[3].Value=contractCode;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, ps);
        }
        public DataSet QuerySupplierJointReportSum3Detail(DateTime dtBegin, DateTime dtEnd, string supplierID, string contractCode)
        {
            // Builds the command by hand with named VarChar(50) parameters and a 600-second
            // timeout.
            SqlConnection objConnection = new SqlConnection(readOnlyConnString);
            objConnection.Open();
            SqlCommand objCommand = new SqlCommand("ProcJointStatementDetailStatX", objConnection);
            objCommand.CommandType = CommandType.StoredProcedure;
            objCommand.Parameters.Add("@begindate", SqlDbType.VarChar, 50).Value = dtBegin.ToString("yyyy-MM-dd HH:mm:ss");
            objCommand.Parameters.Add("@enddate", SqlDbType.VarChar, 50).Value = dtEnd.ToString("yyyy-MM-dd HH:mm:ss");
            objCommand.Parameters.Add("@supplierid", SqlDbType.VarChar, 50).Value = supplierID;
            objCommand.Parameters.Add("@contractCode", SqlDbType.VarChar, 50).Value = contractCode;
            objCommand.CommandTimeout = 600;
            objCommand.ExecuteNonQuery();
            DataSet ds = new DataSet();
            SqlDataAdapter sqlAdapter = new SqlDataAdapter(objCommand);
            sqlAdapter.Fill(ds);
            objConnection.Close();
            return ds;
        }
        public DataSet QuerySupplierAgentReport(DateTime dtEnd,string strEmployeeNo)
        {
            // Same choice as QuerySupplierJointReportSum. The Ex procedure takes the employee
            // number as its second parameter.
            sql = strEmployeeNo == string.Empty?"ProcSupplierAgentReport":"ProcSupplierAgentReportEx";
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);

            if(strEmployeeNo == string.Empty)
            {
                ps[0].Value = dtEnd.ToString("s");
            }
            else
            {
                ps[0].Value = dtEnd.ToString("s");
                ps[1].Value = strEmployeeNo;
            }
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, ps);
        }
        public DataSet QuerySupplierAgentReportDetails(DateTime dtEnd, int employeeNo)
        {
            sql = "ProcSupplierAgentReportDetails";
            SqlParameter[] ps = SqlHelperParameterCache.GetSpParameterSet(readOnlyConnString, sql);
            ps[0].Value = dtEnd.ToString("s");
            ps[1].Value = employeeNo;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, sql, ps);
        }

        /// <summary>
        /// 供应商月结统计，以供应商为单位
        /// </summary>
        public DataSet SupplierMonthSettlement()
        {
            // Returns every row, with no filter.
            sql = "select * from SupplierMonthSettlement;";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text , sql);
        }

        /// <summary>
        /// 供应商月结统计，以供应商为单位
        /// </summary>
        /// <param name="date">月结账期</param>
        public DataSet SupplierMonthSettlementDetail(string date)
        {
            sql = "select * from SupplierMonthSettlementDetail where Date = @Date";
            // Date is compared as a string. A null date is sent as an empty string.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,
                new SqlParameter("@Date", (object)date ?? string.Empty));
        }
    }
}
