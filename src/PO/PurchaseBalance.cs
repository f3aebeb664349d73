/*
 * Writes and reads rows of the Contract_Purchase table. Create inserts a batch of detail records
 * inside one transaction. The three query methods group rows by purchase code and return per-bill
 * totals, the earliest store time and a tax amount backed out of tax-inclusive totals, filtered by
 * contract code, supplier or payment serial number. Each method puts its SQL in sqlStr and
 * connects through connString, both inherited from DalBase, and maps result columns by position
 * into PurchaseBalanceDetailInfo objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Selnotec.ERP.Model.PO;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.PO
{
    public class PurchaseBalance:DalBase
    {
        /// <summary>
        /// Each detail becomes one row. The model's BillId is stored as PurchaseCode and its
        /// TotalSum as TotalUnitPrice, which the query methods later read back through sums.
        /// </summary>
        const string INSERT_SQL = @"INSERT INTO Contract_Purchase(ContractCode,SupplierID,PurchaseCode,
InTaxRate,Tax,TotalUnitPrice,StoreTime,PayAfterDays,ShouldPayTime,Recorder) 
VALUES(@ContractCode,@SupplierID,@PurchaseCode,@InTaxRate,@Tax,@TotalUnitPrice,@StoreTime,@PayAfterDays,@ShouldPayTime,@Recorder);";

        /// <summary>
        /// 插入添加入库单
        /// </summary>
        public void Create(List<PurchaseBalanceDetailInfo> details)
        {

            using (SqlConnection cn = new SqlConnection(connString))
            {
                cn.Open();
                SqlTransaction tx = cn.BeginTransaction();

                try
                {
                    // Every insert shares tx, so either all details are stored or none are. An
                    // empty list commits an empty transaction; a null list throws inside the try,
                    // so it is rolled back and rethrown like any other error.
                    foreach (PurchaseBalanceDetailInfo info in details)
                    {
                        // The casts to object let null model values fall through the ?? operator
                        // to DBNull.Value, which SQL Server stores as NULL.
                        SqlParameter[] parameters = {
                                                        new SqlParameter("@ContractCode", (object)info.ContractCode ?? DBNull.Value),
                                                        new SqlParameter("@SupplierID", (object)info.SupplierID ?? DBNull.Value),
                                                        new SqlParameter("@PurchaseCode", (object)info.BillId ?? DBNull.Value),
                                                        new SqlParameter("@InTaxRate", (object)info.InTaxRate ?? DBNull.Value),
                                                        new SqlParameter("@Tax", (object)info.Tax ?? DBNull.Value),
                                                        new SqlParameter("@TotalUnitPrice", (object)info.TotalSum ?? DBNull.Value),
                                                        new SqlParameter("@StoreTime", (object)info.StoreTime ?? DBNull.Value),
                                                        new SqlParameter("@PayAfterDays", (object)info.PayAfterDays ?? DBNull.Value),
                                                        new SqlParameter("@ShouldPayTime", (object)info.ShouldPayTime ?? DBNull.Value),
                                                        new SqlParameter("@Recorder", (object)info.Recorder ?? DBNull.Value)
                                                    };
                        // The transaction overload runs the command on tx's connection. A command
                        // on this connection without tx would fail while the local transaction is
                        // pending.
                        SqlHelper.ExecuteNonQuery(tx, CommandType.Text, INSERT_SQL, parameters);
                    }
                    tx.Commit();
                }
                catch
                {
                    tx.Rollback(); throw;
                }
                finally
                {
                    cn.Close();
                    cn.Dispose(); 
                }
            }
        }


        /// <summary>
        /// Groups the contract's Flag=1 rows by purchase code. Tax uses the group's largest rate:
        /// with a sum of 113 and a maximum InTaxRate of 0.13, 113 - 113/1.13 gives 13.000 after
        /// rounding to three decimals.
        /// </summary>
        const string GET_NOTICE_SQL = @"select PurchaseCode,sum(TotalUnitPrice) TotalSum,min(StoreTime) StoreTime,
convert(decimal(18,3),sum(TotalUnitPrice)-sum(TotalUnitPrice)/(1+max(InTaxRate))) as Tax  
from Contract_Purchase where Contractcode=@ContractCode and Flag=1 group by PurchaseCode";

        /// <summary>
        /// 根据合同号得到相关的单据
        /// </summary>
        public IList<PurchaseBalanceDetailInfo> GetToNotice(string contractCode)
        {
            IList<PurchaseBalanceDetailInfo> _list = new List<PurchaseBalanceDetailInfo>();
            sqlStr = GET_NOTICE_SQL;
            using (System.Data.IDataReader _reader = SqlHelper.ExecuteReader(connString, CommandType.Text, sqlStr, new SqlParameter("@ContractCode", (object)contractCode ?? DBNull.Value)))
            {
                while (_reader.Read())
                {
                    PurchaseBalanceDetailInfo _info = new PurchaseBalanceDetailInfo();
                    // The query does not select the contract code, so it is copied from the
                    // argument.
                    _info.ContractCode = contractCode;
                    _info.BillId = _reader[0].ToString();
                    // The direct casts require non-null sums. A group whose TotalUnitPrice values
                    // are all NULL returns DBNull and the cast throws InvalidCastException, as
                    // does Convert.ToDateTime on a NULL StoreTime.
                    _info.TotalSum = (decimal)_reader[1];
                    _info.StoreTime = Convert.ToDateTime(_reader[2]);
                    _info.Tax = (decimal)_reader[3];
                    _list.Add(_info);
                }
            }
            return _list;
        }


        /// <summary>
        /// Combines three result sets with UNION ALL. The first takes purchase rows whose Purchase
        /// status is 2. The second takes rows with status -2 or -3 whose OriginalPurchaseCode also
        /// appears in Contract_Purchase. The third takes rows whose code matches a Backtrack
        /// record. The sixth column holds the original purchase or backtrack code. Grouping
        /// includes ShouldPayTime, so one purchase code with two due dates yields two rows.
        /// </summary>
        const string GET_NOTICE_BY_SUPPLIER_SQL = @"select cp.PurchaseCode,sum(TotalUnitPrice) TotalSum,min(cp.StoreTime) StoreTime,
convert(decimal(18,3),sum(TotalUnitPrice)-sum(TotalUnitPrice)/(1+max(InTaxRate))) as Tax ,Contractcode,p.OriginalPurchaseCode,cp.ShouldPayTime
from Contract_Purchase cp JOIN Purchase p ON cp.PurchaseCode = p.PurchaseCode
where cp.SupplierID='{0}' and Flag=1 AND p.[Status] IN (2) group by cp.Contractcode,cp.PurchaseCode,p.OriginalPurchaseCode,cp.ShouldPayTime
UNION ALL
select cp.PurchaseCode,sum(cp.TotalUnitPrice) TotalSum,min(cp.StoreTime) StoreTime,
convert(decimal(18,3),sum(cp.TotalUnitPrice)-sum(cp.TotalUnitPrice)/(1+max(cp.InTaxRate))) as Tax ,cp.Contractcode,p.OriginalPurchaseCode,cp.ShouldPayTime
from Contract_Purchase cp JOIN Purchase p ON cp.PurchaseCode = p.PurchaseCode JOIN Contract_Purchase cp2 ON p.OriginalPurchaseCode = cp2.PurchaseCode     
where cp.SupplierID='{0}' and cp.Flag=1 AND p.[Status] IN (-2, -3) group by cp.Contractcode,cp.PurchaseCode,p.OriginalPurchaseCode,cp.ShouldPayTime
UNION ALL
select cp.PurchaseCode,sum(TotalUnitPrice) TotalSum,min(cp.StoreTime) StoreTime,
convert(decimal(18,3),sum(TotalUnitPrice)-sum(TotalUnitPrice)/(1+max(InTaxRate))) as Tax ,cp.Contractcode, p.OriginalBacktrackCode,cp.ShouldPayTime
from Contract_Purchase cp JOIN dbo.Backtrack p ON cp.PurchaseCode = p.BacktrackCode
where cp.SupplierID='{0}' and Flag=1 group by cp.Contractcode,cp.PurchaseCode,p.OriginalBacktrackCode, cp.ShouldPayTime";

        public IList<PurchaseBalanceDetailInfo> GetToNoticeBySupplier(int supplierId)
        {
            IList<PurchaseBalanceDetailInfo> _list = new List<PurchaseBalanceDetailInfo>();
            // The integer supplier id fills every {0} placeholder, inside the quotes of the
            // SupplierID comparisons.
            sqlStr = string.Format(GET_NOTICE_BY_SUPPLIER_SQL, supplierId);
            using (System.Data.IDataReader _reader = SqlHelper.ExecuteReader(connString, CommandType.Text, sqlStr))
            {
                while (_reader.Read())
                {
                    PurchaseBalanceDetailInfo _info = new PurchaseBalanceDetailInfo();
                    // Columns are read by position, so their order must match the SELECT lists of
                    // all three branches: 4 is the contract code, 5 the original code and 6 the
                    // due date.
                    _info.ContractCode = _reader[4].ToString();
                    _info.BillId = _reader[0].ToString();
                    _info.TotalSum = (decimal)_reader[1];
                    _info.StoreTime = Convert.ToDateTime(_reader[2]);
                    _info.Tax = (decimal)_reader[3];
                    _info.RedBill = _reader[5].ToString();
                    // ShouldPayTime is assigned only when the column is not NULL; otherwise it
                    // keeps the value the new model object starts with.
                    if (DBNull.Value != _reader[6]) { _info.ShouldPayTime = Convert.ToDateTime(_reader[6]); }
                    _list.Add(_info);
                }
            }
            return _list;
        }
        /// <summary>
        /// Selects the rows linked to one PayInfo serial number, from both purchases and
        /// backtracks, without the due-date column. The second branch still groups by
        /// ShouldPayTime, so a backtrack code with several due dates appears once per date. ORDER
        /// BY sorts the whole union by contract code, then purchase code.
        /// </summary>
        const string GET_NOTICE_BY_PAYINFOID_SQL = @"select cp.PurchaseCode,sum(cp.TotalUnitPrice) TotalSum,min(cp.StoreTime) StoreTime,
convert(decimal(18,3),sum(cp.TotalUnitPrice)-sum(cp.TotalUnitPrice)/(1+max(cp.InTaxRate))) as Tax ,cp.Contractcode,p.OriginalPurchaseCode
FROM dbo.PayInfo AS _pi
JOIN dbo.Contract_Purchase AS cp ON _pi.PayInfoSerialNo = cp.PayInfoSerialNo
JOIN Purchase p ON cp.PurchaseCode = p.PurchaseCode 
where _pi.PayInfoSerialNo = {0}
group by cp.Contractcode,cp.PurchaseCode,p.OriginalPurchaseCode 
UNION ALL
select cp.PurchaseCode,sum(CP.TotalUnitPrice) TotalSum,min(cp.StoreTime) StoreTime,
convert(decimal(18,3),sum(CP.TotalUnitPrice)-sum(CP.TotalUnitPrice)/(1+max(CP.InTaxRate))) as Tax ,cp.Contractcode,p.OriginalBacktrackCode
FROM dbo.PayInfo AS _pi
JOIN  Contract_Purchase cp ON _pi.PayInfoSerialNo = cp.PayInfoSerialNo
JOIN dbo.Backtrack p ON cp.PurchaseCode = p.BacktrackCode 
where _pi.PayInfoSerialNo = {0} group by cp.Contractcode,cp.PurchaseCode,p.OriginalBacktrackCode,cp.ShouldPayTime
order by cp.Contractcode,cp.PurchaseCode ";
        public IList<PurchaseBalanceDetailInfo> GetToNoticeByPayInfoId(int payInfoId)
        {
            IList<PurchaseBalanceDetailInfo> _list = new List<PurchaseBalanceDetailInfo>();
            sqlStr = string.Format(GET_NOTICE_BY_PAYINFOID_SQL, payInfoId);
            using (System.Data.IDataReader _reader = SqlHelper.ExecuteReader(connString, CommandType.Text, sqlStr))
            {
                while (_reader.Read())
                {
                    PurchaseBalanceDetailInfo _info = new PurchaseBalanceDetailInfo();
                    _info.ContractCode = _reader[4].ToString();
                    _info.BillId = _reader[0].ToString();
                    _info.TotalSum = (decimal)_reader[1];
                    _info.StoreTime = Convert.ToDateTime(_reader[2]);
                    _info.Tax = (decimal)_reader[3];
                    // RedBill holds OriginalPurchaseCode or OriginalBacktrackCode, depending on
                    // the branch; ShouldPayTime is not selected and stays unset.
                    _info.RedBill = _reader[5].ToString();
                    _list.Add(_info);
                }
            }
            return _list;
        }
    }
}
