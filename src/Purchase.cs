/*
 * Reads and writes purchase orders (the Purchase, PurchaseDetail and PurchaseDetailPlus tables),
 * the Backtrack rows netted against them, and the PurchaseLog audit rows, returning ADO.NET sets,
 * tables, readers or scalar flags to the callers. Every method first assigns the inherited cmdText
 * and then hands it to SqlHelper with connString, readOnlyConnString or CurrentConnection. Stored
 * procedure calls take their parameter array from SqlHelperParameterCache and fill it by position,
 * so slot numbers must follow the procedure's declared order; output slots are read back only
 * after execution. Text queries either bind SqlParameter objects or format values into the SQL,
 * doubling quotes through EscapeSqlValue. Several methods splice a caller-built condition string
 * in unchanged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using System.Data;

using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.PO;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// Data-access object for purchase orders. It relies on cmdText, connString, readOnlyConnString
    /// and CurrentConnection, none of which is declared here, so they come from DalBase. Each
    /// public method runs one or two statements and holds no state between calls, apart from the
    /// last cmdText it wrote.
    /// </summary>
    public class Purchase : DalBase
    {
        /// <summary>
        /// Doubles every single quote so the value can sit inside a '...' literal in formatted SQL;
        /// for example O'Neil becomes O''Neil. A null input returns null, which string.Format and +
        /// render as nothing, leaving an empty literal such as ''.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        public string Add(string pHouseCode, int pSupplierID, string pSupplierName, string pByPeople, string pRemark, string pMaker, DateTime pArriveTime, string hetong, int targetSupplierID, bool isLast, int status, string factoryid, DateTime contractDate, bool isBackRepair, string receivingHouse, int boxs, int orderState)
        {
            // Inserts the purchase header through a stored procedure. Slots 0 to 11 and 13 to 17
            // carry inputs, and slot 12 is left unassigned because it comes back as the output
            // that holds the new purchase code.
            cmdText = "ProcPurchaseInsertThree";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = pHouseCode;
            paras[1].Value = pSupplierID;
            paras[2].Value = pSupplierName;
            paras[3].Value = pByPeople;
            paras[4].Value = pRemark;
            paras[5].Value = pMaker;
            paras[6].Value = pArriveTime;
            paras[7].Value = hetong;
            paras[8].Value = targetSupplierID;
            paras[9].Value = isLast;
            paras[10].Value = status;
            paras[11].Value = factoryid;
            // DateTime.MinValue is treated as "no contract date" and sent as an empty string; any
            // other value is sent as text in yyyy-MM-dd form, so its time part is dropped.
            paras[13].Value = contractDate == DateTime.MinValue ? "" : contractDate.ToString("yyyy-MM-dd");
            paras[14].Value = isBackRepair;
            paras[15].Value = receivingHouse;
            paras[16].Value = boxs;
            paras[17].Value = orderState;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
            // Runs after ExecuteNonQuery because only then does slot 12 hold the code the
            // procedure produced; ToString turns it into the string that is returned to the
            // caller.
            return paras[12].Value.ToString();
        }
        public void Edit(string purchaseCode, string remark, DateTime arriveTime, string receivingHouseCode, int boxs)
        {
            // Overwrites four editable header columns for one purchase code, whatever its status.
            // An unknown code updates zero rows and raises no error, and the method returns
            // nothing the caller could check.
            this.cmdText = @"UPDATE Purchase SET 
Remark=@Remark,
ArriveTime=@ArriveTime,
ReceivingHouse=@ReceivingHouseCode,
Boxs=@Boxs
WHERE PurchaseCode=@PurchaseCode
";

            // These are named parameters on a text command, so the order in which they are added
            // to the list does not have to follow the order of the placeholders in the SQL.
            List<SqlParameter> commandParameters = new List<SqlParameter>();

            SqlParameter paraPurchaseCode = new SqlParameter("@PurchaseCode", SqlDbType.NVarChar);
            paraPurchaseCode.Value = purchaseCode;
            commandParameters.Add(paraPurchaseCode);

            SqlParameter paraRemark = new SqlParameter("@Remark", SqlDbType.NVarChar);
            paraRemark.Value = remark;
            commandParameters.Add(paraRemark);

            SqlParameter paraArriveTime = new SqlParameter("@ArriveTime", SqlDbType.DateTime);
            paraArriveTime.Value = arriveTime;
            commandParameters.Add(paraArriveTime);

            // The receiving house code is declared with a size of 20, while the other NVarChar
            // parameters here take their size from the value they are given.
            SqlParameter paramReceivingHouseCode = new SqlParameter("@ReceivingHouseCode", SqlDbType.NVarChar,20);
            paramReceivingHouseCode.Value = receivingHouseCode;
            commandParameters.Add(paramReceivingHouseCode);

            SqlParameter paraBoxs = new SqlParameter("@Boxs", SqlDbType.Int);
            paraBoxs.Value = boxs;
            commandParameters.Add(paraBoxs);
            
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText, commandParameters.ToArray());       
        }
        public void Cancel(string pPurchaseCode, string oper)
        {
            // Cancels a purchase through a stored procedure. Slot 0 takes the purchase code and
            // slot 1 the operator; the method gives no result back to the caller.
            cmdText = "ProcPurchaseCancel2";

            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = pPurchaseCode;
            paras[1].Value = oper;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
        }
        public DataSet GetPassedOfStoreHouse(string pHouseCode)
        {
            // Returns the whole DataSet the procedure produces for one house code, so the caller
            // picks the table it needs, usually Tables[0].
            cmdText = "ProcPurchaseSelectPassedOfStorehouse";

            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = pHouseCode;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, paras);

        }
        public void Pass(string pPurchaseCode, string pManager)
        {
            // Marks a purchase as passed through a stored procedure. Slot 0 takes the purchase
            // code and slot 1 the manager; no result is read back afterwards.
            cmdText = "ProcPurchasePass";

            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = pPurchaseCode;
            paras[1].Value = pManager;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
        }

        /// <summary>
        /// 到货确认（状态1） v1.1
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <param name="oper"></param>
        public void ConfirmArriving(string purchaseCode, string oper,string comment)
        {
            // The status=1 guard makes the update move only orders in status 1 to status 11,
            // stamping the server time, the comment and the recorder. A second call, or a call on
            // any other status, matches no row and changes nothing, and the caller cannot tell the
            // two cases apart.
            cmdText = @"UPDATE Purchase SET    Status=11,ArriveConfirmTime=getdate(),ArriveConfirmComment=@ArriveConfirmComment,
            ArriveConfirmRecoder=@ArriveConfirmRecoder  WHERE  PurchaseCode=@PurchaseCode and status=1";

            // The array order matters only for the index assignments below: slot 0 is the comment,
            // slot 1 the operator, slot 2 the purchase code. SQL Server binds them by the names
            // used in the statement.
            SqlParameter[] paras =
            {
                new SqlParameter("@ArriveConfirmComment",SqlDbType.NVarChar,100),
                new SqlParameter("@ArriveConfirmRecoder",SqlDbType.NVarChar,20),
                new SqlParameter("@PurchaseCode",SqlDbType.VarChar,20)
            };

            paras[0].Value = comment;
            paras[1].Value = oper;
            paras[2].Value = purchaseCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText, paras);
        }

        public bool InStore(string pPurchaseCode, string pHouseAdmin)
        {

            // Stores a purchase through a stored procedure. Slots 0 and 1 are inputs, and slot 2
            // is an output that the procedure sets and that is converted to the bool returned.
            cmdText = "ProcPurchaseStore";

            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = pPurchaseCode;
            paras[1].Value = pHouseAdmin;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);

            // Read only after ExecuteNonQuery, because that is when SqlClient copies the output
            // value back into the cached parameter.
            return Convert.ToBoolean(paras[2].Value);
        }

        public bool InStoreAndAutoRedeploy(string pPurchaseCode, string pHouseAdmin)
        {
            // Has the same parameter shape as InStore (code, house admin, bool output in slot 2)
            // but calls a different procedure, so the two are interchangeable only at the call
            // site.
            cmdText = "ProcPurchaseMoveToSmallHouse";

            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = pPurchaseCode;
            paras[1].Value = pHouseAdmin;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);

            return Convert.ToBoolean(paras[2].Value);

        }

        /// <summary>
        /// Returns an open SqlDataReader over every column of the matching Purchase row. SqlHelper
        /// opens the connection itself for this overload, so the caller must close or dispose the
        /// reader to release that connection.
        /// </summary>
        public SqlDataReader View(string pPurchaseCode)
        {
            cmdText = string.Format("SELECT * FROM  Purchase WHERE PurchaseCode='{0}'", EscapeSqlValue(pPurchaseCode));

            return SqlHelper.ExecuteReader(connString, CommandType.Text, cmdText);
        }

        /// <summary>
        /// Gives one row per PurchaseCode. Because of the GROUP BY, every header column is wrapped
        /// in max(), and the bit columns IsLast and IsBackRepair are cast to int first because SQL
        /// Server does not accept bit in max. AmountSum adds up the detail Amount values through a
        /// left join, so it is NULL for an order with no detail rows. {0} receives a complete WHERE
        /// predicate, as built by SearchToCheckIn.
        /// </summary>
        private const string SearchPurchaseSql = @"select max(p.PurchaseCode) PurchaseCode
                ,max(p.HouseCode) HouseCode,max(p.CreateTime) CreateTime,max(p.SupplierID) SupplierID,max(p.SupplierName) SupplierName,max(p.Remark) Remark
                ,max(p.Maker) Maker,max(p.ArriveTime) ArriveTime,max(p.Manager) Manager,max(p.PassTime) PassTime,max(p.HouseAdmin) HouseAdmin,max(p.ByPeople) ByPeople
                ,max(p.StoreTime) StoreTime,max(p.Status) Status,max(p.InHouse) InHouse,max(p.RedeployCode) RedeployCode,max(p.Hetong) Hetong
                ,max(p.OriginalPurchaseCode) OriginalPurchaseCode,max(p.TargetSupplierID) TargetSupplierID,max(p.PayState) PayState,max(p.PayTime) PayTime
                ,max(p.PriceSum) PriceSum,max(p.Cashier) Cashier,max(p.PayInfoSerialNo) PayInfoSerialNo,max(cast(p.IsLast as int)) IsLast  
                ,max(p.ArriveConfirmTime) ArriveConfirmTime,max(p.ArriveConfirmComment) ArriveConfirmComment,max(p.ArriveConfirmRecoder) ArriveConfirmRecoder
                ,max(p.FactoryID) FactoryID,max(p.Denier) Denier,max(p.DenyTime) DenyTime,max(p.ContractDate) ContractDate,max(cast(p.IsBackRepair as int)) IsBackRepair
                ,max(p.QualificationRate) QualificationRate,max(p.CheckPercentage) CheckPercentage,sum(pd.Amount) as AmountSum ,max(p.Hetong)  as ContractCode
                from Purchase p
                left outer join PurchaseDetail pd on pd.PurchaseCode=p.PurchaseCode  where {0} group by p.PurchaseCode";

        public DataTable ListByStatus(int statusId,string employeeNo ,List<string> houses)
        {
            // Builds everything that follows WHERE, including the ORDER BY, because
            // SearchPurchaseSqlNew ends at "where {0}". For example, statusId 1 with no employee
            // and houses A and B gives " p.status=1  and p.HouseCode in (...) order by
            // CreateTime". An empty house list drops the house filter, and houses must not be null
            // because Count is read.
            string sqlCondition = string.Format(" p.status={0} {1} {2} order by CreateTime",
                statusId,
                string.IsNullOrEmpty(employeeNo) ? "" : string.Format(" and SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo='{0}')", EscapeSqlValue(employeeNo)),
                houses.Count>0?string.Format(" and p.HouseCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(houses)):"");
            // Uses SearchPurchaseSqlNew, so the rows are plain Purchase columns plus ContractCode
            // and FactoryName, not the aggregated shape that SearchPurchaseSql produces.
            cmdText = string.Format(SearchPurchaseSqlNew, sqlCondition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
         }

        /// <summary>
        /// 获取供应商进货单列表。如果有supplierId参数，添加关联供应商参数。
        /// </summary>
        public DataTable ListByStatusBySupplier(int statusId, string employeeNo, List<string> houses,int supplierID)
        {
            // Has the same shape as ListByStatus plus a supplier filter. A supplierID of 0 adds no
            // filter; any other value matches an order whose SupplierID or RelateSupplierID equals
            // it. The number is written inside quotes, so SQL Server converts it when it compares
            // the values.
            string sqlCondition = string.Format(" p.status={0} {1} {2} {3} order by CreateTime",
                statusId,
                supplierID == 0 ? "" : string.Format(" and (p.SupplierID='{0}' or p.RelateSupplierID='{0}')", supplierID),
                string.IsNullOrEmpty(employeeNo) ? "" : string.Format(" and SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo='{0}')", EscapeSqlValue(employeeNo)),
                houses.Count > 0 ? string.Format(" and p.HouseCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(houses)) : "");
            cmdText = string.Format(SearchPurchaseSqlNew, sqlCondition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        public bool CheckProduct(string productCode, out int amount, out string arriveTime)
        {
            // The out values are set to their defaults before the call, so the caller receives 0
            // and an empty string whenever the method returns false.
            amount = 0;
            arriveTime = "";
            cmdText = "ProcPurchaseCheckProduct";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = productCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
            // A DBNull amount in output slot 1 is taken to mean that the procedure found nothing
            // for the product. Otherwise the amount and the arrival time (slot 2, returned as its
            // string form) are copied out and true is returned.
            if (paras[1].Value != DBNull.Value)
            {
                amount = Convert.ToInt32(paras[1].Value);
                arriveTime = paras[2].Value.ToString();
                return true;
            }
            else
                return false;
        }

        public DataTable SearchToCheckIn(List<string> arrHouse, int status, int supplierId)
        {
            // An empty house list returns null rather than an empty table, so callers must check
            // for null before they read rows.
            if (!(arrHouse.Count > 0))
            {
                return null;
            }
            StringBuilder condition = new StringBuilder();
            // status and supplierId are integers, so they are concatenated straight in. A
            // supplierId of 0 or less leaves the supplier filter out; the house list is always
            // required.
            condition.Append("Status=" + status);
            //多部门权限
            condition.AppendFormat(" and HouseCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(arrHouse));
            if (supplierId > 0)
                condition.Append(" and SupplierId=" + supplierId);

            cmdText = string.Format(SearchPurchaseSql, condition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }
        public DataTable SearchPurchaseAndBackTrack(int supplierId, List<string> contractCodes)
        {
            StringBuilder condition = new StringBuilder();
            // Joining with "','" lets the quotes already written in the template close the list:
            // codes C1 and C2 become C1','C2, which reads as IN ('C1','C2') once it is placed in
            // the template. An empty list gives IN (''), which matches only an empty contract
            // code.
            condition.Append(string.Join("','", contractCodes.ConvertAll<string>(EscapeSqlValue).ToArray()));

            // {0} is the numeric supplier id and {1} is the joined contract list; both are used in
            // both halves of the union.
            string strsql = string.Format(SearchPurchaseBackTrackSql, supplierId, condition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strsql).Tables[0];
        }
        public DataTable SearchDetailPurchaseAndBackTrack(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            StringBuilder purchstr = new StringBuilder();
            // Purchase codes and backtrack codes are joined separately because the template places
            // them in different IN lists ({0} for purchase details, {1} for backtrack details).
            purchstr.Append(string.Join("','", pPurchaseCodes.ConvertAll<string>(EscapeSqlValue).ToArray()));
            StringBuilder btstr = new StringBuilder();
            btstr.Append(string.Join("','", pBacktrackCodes.ConvertAll<string>(EscapeSqlValue).ToArray()));

            string strsql = string.Format(SearchDetailPurchaseBackTrackSql,purchstr,btstr);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strsql).Tables[0];
        }
        public DataTable GroupPurchaseDetailAndBackTrackDetailByColor(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            StringBuilder purchstr = new StringBuilder();
            // Prepares the same two joined lists as the detail query; only the SQL template
            // differs, and it groups the rows by color.
            purchstr.Append(string.Join("','", pPurchaseCodes.ConvertAll<string>(EscapeSqlValue).ToArray()));
            StringBuilder btstr = new StringBuilder();
            btstr.Append(string.Join("','", pBacktrackCodes.ConvertAll<string>(EscapeSqlValue).ToArray()));

            string strsql = string.Format(GroupDetailPurchaseBackTrackByColorSql, purchstr, btstr);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strsql).Tables[0];
        }
        public DataTable GroupPurchaseDetailAndBackTrackDetailBySerial(List<string> pPurchaseCodes, List<string> pBacktrackCodes)
        {
            StringBuilder purchstr = new StringBuilder();
            // Prepares the same two joined lists again, for a template that groups by product
            // serial code instead of color.
            purchstr.Append(string.Join("','", pPurchaseCodes.ConvertAll<string>(EscapeSqlValue).ToArray()));
            StringBuilder btstr = new StringBuilder();
            btstr.Append(string.Join("','", pBacktrackCodes.ConvertAll<string>(EscapeSqlValue).ToArray()));

            string strsql = string.Format(GroupDetailPurchaseBackTrackBySerialcodeSql, purchstr, btstr);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strsql).Tables[0];
        }
        /// <summary>
        /// Produces one list per supplier and contract that puts purchase bills (BillType 1)
        /// together with backtrack bills (BillType 2). The backtrack PriceSum and quantity are
        /// negated so that a sum over the list nets the two. Rows in status -3 report a quantity of
        /// 0. Purchase rows appear whether or not a Contract_Purchase match exists, and
        /// DuiZhangStatu shows which case applies, while backtrack rows appear only when such a
        /// match exists. Both halves exclude HouseCode '0902'.
        /// </summary>
        private const string SearchPurchaseBackTrackSql = @"SELECT * FROM (
(--入库单

	SELECT p.HeTong, p.ArriveTime, p.PurchaseCode, p.HouseCode, p.PriceSum, 1 AS BillType, p.Status,
		CASE WHEN p.Status =-3 THEN '红冲单据号：' + isnull(p.OriginalPurchaseCode,'') + '，单价' 
			WHEN  p.Status =-2 THEN '红冲单据号：' + isnull(p.OriginalPurchaseCode,'') + '，数量'
			ELSE '' END  Remark,
		CASE WHEN cp.PurchaseCode IS NULL THEN '未对账' ELSE '已对账' END AS DuiZhangStatu,
		case when p.Status =-3 THEN 0 ELSE  isnull(psta.QualitySum,0) END AS QualitySum --数量红冲，则不计算数量
	 FROM dbo.Purchase AS p (NOLOCK) LEFT OUTER JOIN dbo.Contract_Purchase AS cp (NOLOCK) ON p.PurchaseCode = cp.PurchaseCode
		LEFT OUTER JOIN (--入库数量
			SELECT pd.PurchaseCode,sum(pd.Quality) QualitySum 
			FROM PurchaseDetail pd (NOLOCK)
			GROUP BY pd.PurchaseCode ) psta ON p.PurchaseCode=psta.PurchaseCode
	 WHERE (p.Status IN (2, - 2, - 3)) AND (p.HouseCode <> '0902') AND (p.SupplierID = {0}) AND (p.HeTong IN ('{1}'))
)
UNION ALL
(--返厂单
	SELECT bt.ContractCode,bt.AuditTime,bt.BacktrackCode,bt.HouseCode,-bt.PriceSum,2 BillType,bt.Status,
		CASE WHEN bt.Status =-3 THEN '红冲单据号：' + isnull(bt.RedCrashCode,'') + ',单价' 
			WHEN  bt.Status =-2 THEN '红冲单据号：' + isnull(bt.RedCrashCode,'') + ',数量'
			ELSE '' END  Remark,
		CASE WHEN cp.PurchaseCode IS NULL THEN '未对账'	ELSE '已对账' END DuiZhangStatu,
		case when bt.Status =-3 THEN 0 ELSE  -isnull(bds.QualitySum,0) END AS QualitySum --数量红冲，则不计算数量
	FROM Backtrack bt (NOLOCK) left JOIN Contract_Purchase cp (NOLOCK) on bt.BacktrackCode=cp.PurchaseCode 
		 LEFT OUTER JOIN (
 			SELECT bd.BacktrackCode,SUM( isnull(bd.Quality,0) + isnull(bd.Broken,0) + isnull(bd.Unrepaired,0)) QualitySum
 			FROM BacktrackDetail bd (NOLOCK)
			GROUP BY bd.BacktrackCode
		 ) bds ON bds.BacktrackCode=bt.BacktrackCode
	where bt.status in (2,-2,-3)  and  bt.HouseCode != '0902' AND  bt.SupplierID={0} and  bt.ContractCode IN ('{1}') 
	AND not cp.PurchaseCode IS NULL 
)
) t
ORDER BY t.HeTong,t.BillType,t.Status desc,t.ArriveTime";

        /// <summary>
        /// Four-part union of line items. Purchase lines in status 2 or -2 keep Amount and Quality
        /// and get DifferentQuality = Quality - Amount. Status -3 purchase lines keep only their
        /// money columns. Backtrack lines count Quality+Broken+Unrepaired as a negative quantity;
        /// for example 3, 1 and NULL at unit price 10 give Quality -4 and TotalStorageAmount -40.
        /// The union takes column names from its first branch, so backtrack codes appear under
        /// PurchaseCode and ContractCode under HeTong.
        /// </summary>
        private const string SearchDetailPurchaseBackTrackSql = @"SELECT pnd.*,nps.ProductSerialName FROM 
(
	SELECT p.HeTong, pd.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,pd.Amount,pd.Quality,pd.Quality-pd.Amount DifferentQuality,
	pd.UnitPrice,pd.TaxRate,pd.UnitPrice * pd.Quality as  TotalStorageAmount ,pd.UnitPrice * pd.Amount as TotalPurchaseAmount ,c.productserialcode,c.Color
	FROM PurchaseDetail pd (NOLOCK) INNER JOIN Purchase p (NOLOCK) ON p.PurchaseCode=pd.PurchaseCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=pd.ProductCode
	WHERE p.[Status] IN (2, -2) AND p.HouseCode<>'0902' AND pd.PurchaseCode in ('{0}')
	UNION ALL
	SELECT p.HeTong, pd.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,0 Amount,0 Quality,0 DifferentQuality,
	pd.UnitPrice,pd.TaxRate,pd.UnitPrice * pd.Quality as  TotalStorageAmount ,pd.UnitPrice * pd.Amount as TotalPurchaseAmount ,c.productserialcode,c.Color
	FROM PurchaseDetail pd (NOLOCK) INNER JOIN Purchase p (NOLOCK) ON p.PurchaseCode=pd.PurchaseCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=pd.ProductCode
	WHERE p.[Status] = -3 AND p.HouseCode<>'0902' AND pd.PurchaseCode in ('{0}')
	UNION ALL
	SELECT b.ContractCode, bd.BacktrackCode,bd.ProductCode,	bd.ProductName,	bd.Unit,c.[Size],0 Amount,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) as Quality,0 DifferentQuality,
	bd.UnitPrice,bd.TaxRate,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) * bd.UnitPrice as TotalStorageAmount,0 TotalPurchaseAmount,c.productserialcode,c.Color
	FROM BacktrackDetail bd (NOLOCK) INNER JOIN Backtrack b (NOLOCK) ON b.BacktrackCode=bd.BacktrackCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=bd.ProductCode
	WHERE b.[Status] IN (2,-2) AND b.HouseCode<>'0902'  AND  bd.BacktrackCode in ('{1}')
	UNION ALL
	SELECT b.ContractCode, bd.BacktrackCode,bd.ProductCode,	bd.ProductName,	bd.Unit,c.[Size],0 Amount,0 as Quality,0 DifferentQuality,
	bd.UnitPrice,bd.TaxRate,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) * bd.UnitPrice as TotalStorageAmount,0 TotalPurchaseAmount,c.productserialcode,c.Color
	FROM BacktrackDetail bd (NOLOCK) INNER JOIN Backtrack b (NOLOCK) ON b.BacktrackCode=bd.BacktrackCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=bd.ProductCode
	WHERE b.[Status]=-3 AND b.HouseCode<>'0902'  AND  bd.BacktrackCode in ('{1}')
) pnd LEFT JOIN New_ProductSerial nps (NOLOCK) ON nps.ProductSerialCode=pnd.productserialcode
ORDER BY PND.HeTong,pnd.PurchaseCode,pnd.productserialcode";
        /// <summary>
        /// Applies the detail union's sign rules, then sums per contract, bill, serial code, color,
        /// unit price and product name. Because UnitPrice is a grouping column, the same color
        /// bought at two prices gives two rows, and status -3 lines add money but no quantity.
        /// </summary>
        private const string GroupDetailPurchaseBackTrackByColorSql = @"SELECT pnd.HeTong,pnd.PurchaseCode,pnd.productserialcode,pnd.Color,SUM(Quality) Quality, SUM(Amount) Amount,SUM(DifferentQuality) DifferentQuality,
SUM(TotalStorageAmount) TotalStorageAmount ,pnd.UnitPrice,nps.ProductSerialName,pnd.ProductName
FROM 
(
	SELECT p.HeTong, pd.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,pd.Amount,pd.Quality,pd.Quality-pd.Amount DifferentQuality,
	pd.UnitPrice,pd.TaxRate,pd.UnitPrice * pd.Quality as  TotalStorageAmount ,pd.UnitPrice * pd.Amount as TotalPurchaseAmount ,c.productserialcode,c.Color
	FROM PurchaseDetail pd  (NOLOCK)INNER JOIN Purchase p  (NOLOCK)ON p.PurchaseCode=pd.PurchaseCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=pd.ProductCode
	WHERE p.[Status] IN (2, -2) AND p.HouseCode<>'0902' AND pd.PurchaseCode in ('{0}')
	UNION ALL
	SELECT p.HeTong, pd.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,0 Amount,0 Quality,0 DifferentQuality,
	pd.UnitPrice,pd.TaxRate,pd.UnitPrice * pd.Quality as  TotalStorageAmount ,pd.UnitPrice * pd.Amount as TotalPurchaseAmount ,c.productserialcode,c.Color
	FROM PurchaseDetail pd (NOLOCK) INNER JOIN Purchase p (NOLOCK) ON p.PurchaseCode=pd.PurchaseCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=pd.ProductCode
	WHERE p.[Status] = -3 AND p.HouseCode<>'0902' AND pd.PurchaseCode in ('{0}')-- status =-3 单价红冲不计算数量
	UNION ALL
	SELECT b.ContractCode, bd.BacktrackCode,bd.ProductCode,	bd.ProductName,	bd.Unit,c.[Size],0 Amount,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) as Quality,0 DifferentQuality,
	bd.UnitPrice,bd.TaxRate,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) * bd.UnitPrice as TotalStorageAmount,0 TotalPurchaseAmount,c.productserialcode,c.Color
	FROM BacktrackDetail bd (NOLOCK) INNER JOIN Backtrack b (NOLOCK) ON b.BacktrackCode=bd.BacktrackCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=bd.ProductCode
	WHERE b.[Status] IN (2,-2) AND b.HouseCode<>'0902'  AND  bd.BacktrackCode in ('{1}')
	UNION ALL
	SELECT b.ContractCode, bd.BacktrackCode,bd.ProductCode,	bd.ProductName,	bd.Unit,c.[Size],0 Amount,0 as Quality,0 DifferentQuality,
	bd.UnitPrice,bd.TaxRate,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) * bd.UnitPrice as TotalStorageAmount,0 TotalPurchaseAmount,c.productserialcode,c.Color
	FROM BacktrackDetail bd (NOLOCK) INNER JOIN Backtrack b (NOLOCK) ON b.BacktrackCode=bd.BacktrackCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=bd.ProductCode
	WHERE b.[Status]=-3 AND b.HouseCode<>'0902'  AND  bd.BacktrackCode in ('{1}')-- status =-3 单价红冲不计算数量
) PND
 LEFT JOIN New_ProductSerial nps (NOLOCK) ON nps.ProductSerialCode=pnd.productserialcode
GROUP BY pnd.HeTong,pnd.PurchaseCode,pnd.Color,pnd.UnitPrice,nps.ProductSerialName,pnd.productserialcode,pnd.UnitPrice,pnd.ProductName
ORDER BY PND.HeTong,pnd.PurchaseCode,pnd.Color";
        /// <summary>
        /// Works like the color grouping but at serial-code level: color and product name are left
        /// out of the grouping, so all colors of one serial code at one unit price merge into a
        /// single row.
        /// </summary>
        private const string GroupDetailPurchaseBackTrackBySerialcodeSql = @"SELECT pnd.HeTong,pnd.PurchaseCode,pnd.productserialcode,SUM(Quality) Quality, SUM(Amount) Amount,SUM(DifferentQuality) DifferentQuality,SUM(TotalStorageAmount) TotalStorageAmount,
	pnd.UnitPrice,nps.ProductSerialName 
FROM 
(
	SELECT p.HeTong, pd.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,pd.Amount,pd.Quality,pd.Quality-pd.Amount DifferentQuality,
	pd.UnitPrice,pd.TaxRate,pd.UnitPrice * pd.Quality as  TotalStorageAmount ,pd.UnitPrice * pd.Amount as TotalPurchaseAmount ,c.productserialcode,c.Color
	FROM PurchaseDetail pd (NOLOCK) INNER JOIN Purchase p (NOLOCK) ON p.PurchaseCode=pd.PurchaseCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=pd.ProductCode
	WHERE p.[Status] IN (2, -2) AND p.HouseCode<>'0902' AND pd.PurchaseCode in ('{0}')
	UNION ALL
	SELECT p.HeTong, pd.PurchaseCode,pd.ProductCode,pd.ProductName,pd.Unit,pd.Size,0 Amount,0 Quality,0 DifferentQuality,
	pd.UnitPrice,pd.TaxRate,pd.UnitPrice * pd.Quality as  TotalStorageAmount ,pd.UnitPrice * pd.Amount as TotalPurchaseAmount ,c.productserialcode,c.Color
	FROM PurchaseDetail pd (NOLOCK) INNER JOIN Purchase p (NOLOCK) ON p.PurchaseCode=pd.PurchaseCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=pd.ProductCode
	WHERE p.[Status] = -3 AND p.HouseCode<>'0902' AND pd.PurchaseCode in ('{0}')-- status =-3 单价红冲不计算数量
	UNION ALL
	SELECT b.ContractCode, bd.BacktrackCode,bd.ProductCode,	bd.ProductName,	bd.Unit,c.[Size],0 Amount,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) as Quality,0 DifferentQuality,
	bd.UnitPrice,bd.TaxRate,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) * bd.UnitPrice as TotalStorageAmount,0 TotalPurchaseAmount,c.productserialcode,c.Color
	FROM BacktrackDetail bd INNER JOIN Backtrack b (NOLOCK) ON b.BacktrackCode=bd.BacktrackCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=bd.ProductCode
	WHERE b.[Status] IN (2,-2) AND b.HouseCode<>'0902'  AND  bd.BacktrackCode in ('{1}')
	UNION ALL
	SELECT b.ContractCode, bd.BacktrackCode,bd.ProductCode,	bd.ProductName,	bd.Unit,c.[Size],0 Amount,0 as Quality,0 DifferentQuality,
	bd.UnitPrice,bd.TaxRate,-(isnull(Quality,0) + isnull(Broken,0) + isnull(Unrepaired,0)) * bd.UnitPrice as TotalStorageAmount,0 TotalPurchaseAmount,c.productserialcode,c.Color
	FROM BacktrackDetail bd (NOLOCK) INNER JOIN Backtrack b (NOLOCK) ON b.BacktrackCode=bd.BacktrackCode left JOIN Clothes c (NOLOCK) ON c.ClothesCode=bd.ProductCode
	WHERE b.[Status]=-3 AND b.HouseCode<>'0902'  AND  bd.BacktrackCode in ('{1}')-- status =-3 单价红冲不计算数量
) PND LEFT JOIN New_ProductSerial nps (NOLOCK) ON nps.ProductSerialCode=pnd.productserialcode
GROUP BY pnd.HeTong,pnd.PurchaseCode,pnd.productserialcode,pnd.UnitPrice,nps.ProductSerialName
ORDER BY PND.HeTong,pnd.PurchaseCode,pnd.productserialcode";

        public DataSet SearchPurchase(string condition)
        {
            // condition is appended as it stands after the join, so it must supply its own WHERE
            // or ORDER BY clause and may use the aliases p and sci. The pay-state description
            // comes from StatusCodeInfo rows with one fixed CodeType.
            cmdText = "SELECT p.*,sci.CodeDesc FROM  Purchase p LEFT JOIN dbo.StatusCodeInfo AS sci ON p.PayState = sci.CodeNo AND sci.CodeType = '采购单结算状态' " + condition;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText);
        }

        public DataSet SearchPurchaseCheckDetail(string condition)
        {
            // The inner join to PurchaseDetailPlus repeats a header once for each of its plus
            // rows, and DISTINCT folds those repeats back to one row. The join also drops headers
            // that have no plus rows.
            cmdText = "SELECT distinct p.*,sci.CodeDesc FROM  Purchase p LEFT JOIN dbo.StatusCodeInfo AS sci ON p.PayState = sci.CodeNo AND sci.CodeType = '采购单结算状态' INNER JOIN dbo.PurchaseDetailPlus as pd on p.PurchaseCode=pd.PurchaseCode " + condition;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText);
        }

        public DataTable sumQualityAndBrokenByPurchases(List<string> purchases)
        {
            // An empty list returns null. Otherwise the result is one row with two sums, where
            // isnull turns missing quantities into 0 row by row; if no plus rows match, both sums
            // come back NULL.
            if (!(purchases.Count > 0))
            {
                return null;
            }
            StringBuilder condition = new StringBuilder();
            condition.Append("select sum(isnull(pd.quality,0)) as sumQuality,sum(isnull(pd.broken,0)) as sumBroken from PurchaseDetailPlus as pd (nolock)");
            condition.AppendFormat(" where pd.PurchaseCode in ({0})", Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(purchases));

            cmdText = condition.ToString();
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }


        public DataSet SearchPurchasePlus(string condition)
        {
            
            // WHERE 1=1 lets condition be appended as a run of "AND ..." clauses, and those may
            // use the aliases plus, pu, c, p and l. The inner joins drop plus rows whose product
            // has no Clothes or Product row, while the left join keeps rows that have no location.
            // Column aliases are display captions.
            cmdText = @"SELECT plus.PurchaseCode as 采购单号,plus.ProductCode as 产品编码,p.ProductName as 品名,plus.Quality as 正品数量,plus.Broken as 残品数量,c.[Size] as 尺码,l.LocationNo as 货位号,plus.CreateBy as 操作人,plus.CreateTime as 上架时间 FROM dbo.PurchaseDetailPlus AS plus(NOLOCK) INNER JOIN dbo.Purchase as pu(NOLOCK) ON plus.PurchaseCode=pu.PurchaseCode INNER JOIN dbo.Clothes AS c(NOLOCK) ON c.ClothesCode=plus.productcode INNER JOIN dbo.Product AS p(NOLOCK) ON c.ProductCode=p.ProductCode LEFT OUTER JOIN dbo.Location AS l(NOLOCK) ON plus.locationid=l.locationid WHERE 1=1 "+condition+" order by l.LocationNo";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText);
        }

        public DataSet Search(string condition)
        {
            // Two statements in one batch make the DataSet hold two tables: Tables[0] has the
            // header rows with FactoryName, and Tables[1] has the total detail quality and total
            // quality times unit price. condition is used in both statements, so it may refer only
            // to alias p, because f exists only in the first.
            cmdText = "SELECT p.*, case IsBackRepair when 1 then '返修品' end IsBackRepair1 ,f.FactoryName FROM Purchase AS p LEFT OUTER JOIN Factory AS f on p.FactoryID=f.FactoryID " + condition;
            cmdText += "select isnull(sum(pDetail.Quality),0),isnull(sum(pDetail.Quality*UnitPrice),0) from PurchaseDetail pDetail where pDetail.PurchaseCode in (select PurchaseCode from Purchase p " + condition + ")";

            // Runs on readOnlyConnString, like the other export and report queries in this class.
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, cmdText);
        }

        /// <summary>
        /// {0} receives everything after WHERE, including any ORDER BY, which is why the list
        /// methods add their sorting inside the condition.
        /// </summary>
        private const string SearchPurchaseSqlNew = @"select P.*,P.Hetong as ContractCode,f.FactoryName from Purchase p  left outer join Factory f on p.FactoryID=f.FactoryID 
                    where {0}";
        public DataTable ExportSum(string condition)
        {
            // condition filters a subquery on an unaliased Purchase, so it must begin with WHERE
            // and name columns without a prefix. The inner join to PurchaseDetail leaves out
            // orders that have no detail lines; min() takes the single header value of each
            // grouped order.
            cmdText = @"select p.PurchaseCode 进货单号,min(ArriveConfirmTime) 到货时间,min(StoreTime) 入库时间,min(SupplierName) 供应商,sum(Quality) 数量,sum(Quality*UnitPrice) 金额 from
             Purchase p,PurchaseDetail  d where p.PurchaseCode=d.PurchaseCode and  p.PurchaseCode in (select PurchaseCode from Purchase " + condition + ") group by p.PurchaseCode";
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, cmdText).Tables[0];

        }
        public DataTable ExportDetail(string condition )
        {
            // One row per detail line. The CASE gives readable labels only for statuses 0, 1, 2,
            // -1, -2 and -3; any other value, such as the 11 set by ConfirmArriving, falls through
            // to the ELSE label. The subquery condition follows the same rule as in ExportSum.
            cmdText = @"select d.PurchaseCode 进货单号,ArriveConfirmTime 到货时间,StoreTime 入库时间,SupplierName 供应商, Hetong 合同号,(CASE p.Status
							WHEN '0' THEN '待审批'
							WHEN '1' THEN '已审批'
							WHEN '2' THEN '已入库'
							WHEN '-1' THEN '取消'
							WHEN '-2' THEN '红冲'
							WHEN '-3' THEN '单价红冲'
							ELSE '未知' END) AS 状态,
                            CASE IsBackRepair WHEN 1 THEN '返修品' END 入库类型,
							 p.OriginalPurchaseCode 红冲原始单号,
							ProductCode 产品编码,ProductName 品名,Size 尺寸,Quality 数量,
							UnitPrice 单价,Quality*UnitPrice as 小计 from
							 Purchase p,PurchaseDetail  d where p.PurchaseCode=d.PurchaseCode and  p.PurchaseCode in (select PurchaseCode from Purchase " + condition + ")";
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, cmdText).Tables[0];
        }

        public DataSet ExportDetailPerMonth(string condition, string productCode, DateTime dtBegin, DateTime dtEnd)
        {
            // The condition text goes to the procedure as a VarChar(1000). The two dates are sent
            // as VarChar text in "yyyy-MM-dd HH:mm:ss" form rather than as DateTime values.
            cmdText = @"ProcPurchaseDetailQueryPerMonth";
            SqlParameter[] paras =
            {
                new SqlParameter("@Condition",SqlDbType.VarChar,1000),
                new SqlParameter("@ProductCode",SqlDbType.VarChar,20),
                new SqlParameter("@InStoreTimeBegin",SqlDbType.VarChar,20),
                new SqlParameter("@InStoreTimeEnd",SqlDbType.VarChar,20)
            };
            paras[0].Value = condition;
            paras[1].Value = productCode;
            paras[2].Value = dtBegin.ToString("yyyy-MM-dd HH:mm:ss");
            paras[3].Value = dtEnd.ToString("yyyy-MM-dd HH:mm:ss");
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText,paras);
        }

        public DataTable ExportNonDeliveryDetail(int status)
        {
            // {0} picks the date column and {1} the status. Amount, which is used here rather than
            // Quality, drives both the quantity and the subtotal.
            cmdText = @"select d.PurchaseCode 进货单号,{0},SupplierName 供应商, ProductCode 产品编码,ProductName 品名,Size 尺寸,Amount 数量,
UnitPrice 单价,Amount*UnitPrice as 小计 from
             Purchase p,PurchaseDetail  d where p.PurchaseCode=d.PurchaseCode and  status={1}";
            // Status 11 reports ArriveTime and every other status reports CreateTime; for example,
            // passing 11 yields the column "ArriveTime 到货时间".
            cmdText = string.Format(cmdText, status != 11 ? "CreateTime 制单时间" : "ArriveTime 到货时间", status);
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, cmdText).Tables[0];
        }


        public DataSet PagingFinishClothes(string condition, int pageSize, int pageNo, out int records, out int pages)
        {
            // Slots 0 to 2 carry the condition, page size and page number. Slots 3 and 4 are
            // outputs holding the total record and page counts, read back after the query has run.
            // This call uses connString, while the related stat and list calls use the read-only
            // connection.
            cmdText = "ProcPurchaseFinishClothesPaging";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = condition;
            paras[1].Value = pageSize;
            paras[2].Value = pageNo;
            DataSet result = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, paras);
            records = Convert.ToInt32(paras[3].Value);
            pages = Convert.ToInt32(paras[4].Value);
            return result;
        }

        public DataSet StatFinishClothes(string condition)
        {
            // Passes the caller's condition as the procedure's only input and returns the
            // procedure's DataSet from the read-only connection.
            cmdText = "ProcPurchaseFinishClothesStat";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = condition;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, paras);
        }

        public DataSet ListFinishClothes(string conditoin)
        {
            // Same pattern as StatFinishClothes: the condition goes to slot 0 and the DataSet is
            // read on readOnlyConnString.
            cmdText = "ProcPurchaseFinishClothesList";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = conditoin;
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.StoredProcedure, cmdText, paras);
        }

        public int HongChongInStore(string purchaseCode, string houseCode, string maker,string reason)
        {
            // Slots 0 to 3 are inputs (purchase, house, maker, reason). The int result comes back
            // through output slot 4 once the procedure has finished.
            cmdText = "ProcPurchaseStoreHongchong";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = purchaseCode;
            paras[1].Value = houseCode;
            paras[2].Value = maker;
            paras[3].Value = reason;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
            return Convert.ToInt32(paras[4].Value);
        }

        public void RequestPay(List<string> purchaseCode)
        {
            // Builds a quoted, comma-separated list one code at a time; for example A and B give
            // "'A','B',", and TrimEnd then removes the trailing comma. An empty list leaves "in
            // ()", which SQL Server rejects, so the call throws.
            string condition = string.Empty;
            foreach (string code in purchaseCode)
            {
                condition += string.Format("'{0}',", EscapeSqlValue(code));
            }
            condition = condition.TrimEnd(',');

            // Only orders with PayState 0 move to 1, which makes repeat calls harmless for codes
            // that have already moved on; PayTime is set from the server clock.
            cmdText = string.Format("update Purchase set PayState=1,PayTime=getdate() where PurchaseCode in ({0}) and PayState=0", condition);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText);
        }

        public void Pay(List<string> purchaseCode, string operID)
        {
            string condition = string.Empty;
            foreach (string code in purchaseCode)
            {
                condition += string.Format("'{0}',", EscapeSqlValue(code));
            }
            condition = condition.TrimEnd(',');

            // Moves only PayState 1 to 2 and records the cashier, so an order must have gone
            // through RequestPay before Pay has any effect on it.
            cmdText = string.Format("update Purchase set PayState=2,Cashier='{1}',PayTime=getdate() where PurchaseCode in ({0}) and PayState=1", condition, EscapeSqlValue(operID));
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, cmdText);
        }

        #region SummaryByContract


        /// <summary>
        /// Lists the line items of orders in status 2 for one contract, oldest StoreTime first; {0}
        /// is the escaped contract code.
        /// </summary>
        private const string ListByContractSql = @"select StoreTime,f.PurchaseCode,ProductCode,ProductName,Size,Quality,UnitPrice from  
Purchase f,PurchaseDetail d 
where f.PurchaseCode=d.PurchaseCode and status=2 and Hetong='{0}' order by StoreTime";

        public DataTable ListByContract(string contractCode)
        {
            cmdText = string.Format(ListByContractSql, EscapeSqlValue(contractCode));
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        public DataTable SumByContract(string contractCode, out decimal totalSum, out bool lastIn)
        {
            // Starts at 0 so that an empty result returns a total of 0.
            totalSum = 0;
            cmdText = "ProcContractGetOrderIn3";
            SqlParameter[] paras ={
                new SqlParameter("@ContractCode",SqlDbType.VarChar,20)
            };
            paras[0].Value = contractCode;
            DataTable result = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, paras).Tables[0];
            foreach (DataRow dr in result.Rows)
            {
                // The direct cast needs every TotalSum value to come back as a non-null decimal.
                totalSum += (decimal)dr["TotalSum"];
            }
            // lastIn is true when at least one returned row has IsLast equal to 1.
            lastIn = result.Select("IsLast=1").Length > 0;
            return result;
        }

        public decimal GetQualitySumRate(string contractCode)
        {
            // Stays 0 when the procedure returns no tables, or when the summed check count is 0,
            // so the division below never runs with a zero divisor.
            decimal rate = 0;
            cmdText = "ProcQualityInspectionCheckRateQualityRateSumSelect";
            SqlParameter[] paras ={
                new SqlParameter("@ContractCode",SqlDbType.VarChar,20)
            };
            paras[0].Value = contractCode;

            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, paras);
            int tableCount = ds.Tables.Count;

            if (tableCount > 0)
            {
                int checkNumberSum = 0, qualitySum = 0;
                // Reads only the first row of each result table and adds its CheckNumberSum and
                // QualitySum, skipping values that print as empty, such as DBNull.
                for(int tableIndex=0;tableIndex<tableCount;tableIndex++)
                {
                    DataTable dt= ds.Tables[tableIndex];
                    if (dt.Rows.Count > 0) {
                        DataRow row = dt.Rows[0];
                        if (!string.IsNullOrEmpty(row["CheckNumberSum"].ToString()))
                        {
                            checkNumberSum += int.Parse(row["CheckNumberSum"].ToString());
                        }
                        if (!string.IsNullOrEmpty(row["QualitySum"].ToString()))
                        {
                            qualitySum += int.Parse(row["QualitySum"].ToString());
                        }
                    }
                }
                if (checkNumberSum > 0)
                {
                    // Gives the share of passed items as a percentage; for example, QualitySum 190
                    // over CheckNumberSum 200 gives 95.
                    rate = decimal.Parse(qualitySum.ToString()) / decimal.Parse(checkNumberSum.ToString()) * 100;
                }
            }

            return rate;
        }

        /// <summary>
        /// Counts orders on the contract with IsLast set and a status other than -1, the status
        /// that ExportDetail labels as cancelled.
        /// </summary>
        private const string LastInputedSql = "select count(*) from Purchase where hetong='{0}' and IsLast=1 and status<>-1";

        public bool LastInputed(string contractCode)
        {
            cmdText = string.Format(LastInputedSql, EscapeSqlValue(contractCode));
            // True when at least one such order exists.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText)) > 0;
        }

        #endregion SummaryByContract

        #region AdjustDetail

        public bool AdjustDetail(int ifFirst, string purchaseCode, int type, decimal oldVal, decimal newVal, string productCode, string oper)
        {
            // Slots 0 to 6 are inputs in the procedure's order; slot 7 is the output flag that
            // becomes the returned bool.
            cmdText = "ProcPurchaseDetailAdjust";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = ifFirst;
            paras[1].Value = purchaseCode;
            paras[2].Value = type;
            paras[3].Value = oldVal;
            paras[4].Value = newVal;
            paras[5].Value = productCode;
            paras[6].Value = oper;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
            return Convert.ToBoolean(paras[7].Value);
        }

        /// <summary>
        /// 判断是否条码录入
        /// </summary>
        /// <param name="purchaseCode"></param>
        /// <param name="productCode"></param>
        /// <param name="boxType"></param>
        /// <returns></returns>
        public bool JudgeDetail(string purchaseCode, string productCode, int boxType)
        {
            // Slot 3 is the output the procedure sets, and it is converted to the bool returned.
            cmdText = "ProcPurchaseDetailAdjustJudge";
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = purchaseCode;
            paras[1].Value = productCode;
            paras[2].Value = boxType;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
            return Convert.ToBoolean(paras[3].Value);
        }
        #endregion AdjustDetail

        #region Balance

        /// <summary>
        /// Reports each line with its reversals applied. Quality gains the summed Quality of status
        /// -2 orders whose OriginalPurchaseCode is this order, and UnitPrice gains the summed
        /// UnitPrice of matching status -3 orders, both per product. For example, Quality 10 with
        /// -2 rows summing to -3 is reported as 7, and a product with no reversals keeps its values
        /// because isnull yields 0.
        /// </summary>
        private const string SearchPurchaseDetailSql = @"SELECT PurchaseCode,d.ProductCode,ProductName,Unit,Size,Quality+isnull(QualityDiff,0) as Quality,
UnitPrice+isnull(PriceDiff,0) as UnitPrice,TaxRate 
FROM PurchaseDetail d
left outer join
(
    SELECT ProductCode,sum(Quality) QualityDiff 
FROM purchase p2, PurchaseDetail d2 where p2.PurchaseCode=d2.PurchaseCode and 
 p2.OriginalPurchaseCode=@PurchaseCode and status=-2
group by ProductCode
) as a on d.ProductCode=a.ProductCode
left outer join
(
    SELECT ProductCode,sum(UnitPrice)  priceDiff
FROM purchase p2, PurchaseDetail d2 where p2.PurchaseCode=d2.PurchaseCode and 
 p2.OriginalPurchaseCode=@PurchaseCode and status=-3
group by ProductCode
) as b on d.ProductCode=b.ProductCode
WHERE PurchaseCode=@PurchaseCode";

        public DataTable GetBalanceDetail(string purchaseCode)
        {
            cmdText = SearchPurchaseDetailSql;
            SqlParameter[] paras = new SqlParameter[1]
            {
                new SqlParameter("@PurchaseCode",SqlDbType.VarChar,20)
            };
            paras[0].Value = purchaseCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, paras).Tables[0];
        }

        public int IsBillCanBeAdjust(string purchaseCode)
        {
            // The first check returns -1 when the order is not in status 2; the second is made
            // only when the first passes.
            cmdText = string.Format("if not exists(select 0 from Purchase where PurchaseCode='{0}' and status=2) select -1 else select 1;", EscapeSqlValue(purchaseCode));
            int flag = Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText));
            if (flag < 0)
                return flag;
            else
            {
                // Returns -2 when a Contract_Purchase row with flag 1 exists for the order,
                // otherwise 1. The caller therefore sees -1, -2 or 1, in that order of precedence.
                cmdText = string.Format("if  exists(select 0 from Contract_Purchase where PurchaseCode='{0}' and flag=1) select -2 else select 1;", EscapeSqlValue(purchaseCode));
                return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText));
            }
        }
        #endregion Balance

        public DataSet GetPurchaseStoreInfosByCode(string purchaseCode)
        {
            cmdText = "ProcPurchaseGetStoreInfosByCode";
            SqlParameter[] paras =
			{
				new SqlParameter("@PurchaseCode",purchaseCode)
			};
            // Runs on CurrentConnection rather than connString; the single parameter takes its
            // type from the string value given.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, cmdText, paras);
        }

        #region MultiInStore

        public int MultiInStroe(string purchaseCode, string productCode, string housecode, string locationNo, int amount, bool isquality, string oper)
        {
            cmdText = "ProcPurchaseMultiInStore";
            // @rs is InputOutput and starts without a value; after the procedure runs it holds the
            // int that the method returns.
            SqlParameter ret = new SqlParameter("@rs", SqlDbType.Int);
            ret.Direction = ParameterDirection.InputOutput;
            SqlParameter[] paras =
			{
				new SqlParameter("@purchaseCode", purchaseCode),
				new SqlParameter("@productCode", productCode),
				new SqlParameter("@houseCode",housecode),
				new SqlParameter("@locationNo",locationNo),
				new SqlParameter("@amount",amount),
				new SqlParameter("@isQuality",isquality),
				new SqlParameter("@oper",oper),
                ret
			};
            // Passes CurrentConnection, so the call takes part in whatever connection state
            // DalBase keeps under that member.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure,
                cmdText, paras);
            return Convert.ToInt32(ret.Value);
        }

        public bool MultiInStroe(IList<PurchaseDetailInfo> lstDetails, string houseCode, string oper)
        {
            // A null or empty list returns false before a connection is opened.
            if (lstDetails == null || lstDetails.Count == 0)
            {
                return false;
            }
            // Opens a private connection and transaction so that the stored procedure calls for
            // every detail commit or roll back together.
            SqlConnection conn = new SqlConnection(connString);
            conn.Open();
            SqlTransaction tran = conn.BeginTransaction();

            try
            {
                cmdText = "ProcPurchaseMultiInStore";
                // The cached parameter set is filled again on each pass, so the values for one
                // detail replace those of the previous one before each call.
                SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
                foreach (PurchaseDetailInfo detail in lstDetails)
                {
                    paras[0].Value = detail.PurchaseCode;
                    paras[1].Value = detail.ProductCode;
                    paras[2].Value = houseCode;
                    paras[3].Value = detail.LocationNo;
                    paras[4].Value = detail.Amount;
                    paras[5].Value = detail.IsQuanlity;
                    paras[6].Value = oper;
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, cmdText, paras);
                    // An output of 0 in slot 7 for any detail rolls back every earlier detail in
                    // the batch and returns false. The cast needs the output to come back as an
                    // int.
                    if ((int)paras[7].Value == 0)
                    {
                        tran.Rollback();
                        return false;
                    }
                }
                tran.Commit();
                return true;
            }
            catch
            {
                // Any exception rolls back the whole batch and is rethrown unchanged; the finally
                // block always disposes the connection, whichever path is taken.
                tran.Rollback();
                throw;
            }
            finally
            {
                if (conn != null)
                    conn.Dispose();
            }
        }

        public void MultiInStoreSure(string pPurchaseCode, string pHouseAdmin)
        {
            // Runs after the per-detail MultiInStroe calls, and like them it uses
            // CurrentConnection; it returns nothing.
            cmdText = "ProcPurchaseMultiInStoreSure";
            SqlParameter[] paras =
			{
				new SqlParameter("@purchasecode", pPurchaseCode),
				new SqlParameter("@oper",pHouseAdmin),
			};
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure,
                cmdText, paras);
        }
        #endregion MultiInStore

        public int UpdateContractCode(string purchaseCode, string contractCode)
        {
            cmdText = "ProcPurchaseUpdateContractCode";
            // Passing true adds the return-value parameter at slot 0, which shifts the inputs to
            // slots 1 and 2. The procedure's return value is read back from slot 0.
            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText, true);
            paras[1].Value = purchaseCode;
            paras[2].Value = contractCode;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);
            return Convert.ToInt32(paras[0].Value);
        }

        public DataSet SumByProduct(string contractCode, bool containOnRoad)
        {
            cmdText = "ProcContractGetOrderIn_Ex";
            SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@ContractCode",SqlDbType.VarChar,20),
                new SqlParameter("@ContainOnRoad",SqlDbType.Int)
            };
            paras[0].Value = contractCode;
            // The flag goes to the procedure as an Int, 1 or 0.
            paras[1].Value = containOnRoad ? 1 : 0;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, cmdText, paras);
        }

        /// <summary>
        /// 记录采购单操作日志
        /// </summary>
        /// <param name="purchaseLog"></param>
        public void WriteLog(PurchaseLog purchaseLog)
        {
            // LogTime comes from the server's getdate(). The trailing SELECT scope_identity()
            // produces a value, but ExecuteNonQuery does not return it.
            cmdText = @" INSERT INTO PurchaseLog(PurchaseCode,Type,Oper,Desp,LogTime,ProductCode,OldValue,NewValue)
    VALUES(@PurchaseCode,@Type,@Oper,@Desp,getdate(),@ProductCode,@OldValue,@NewValue) 
      ;SELECT scope_identity()";
            SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@PurchaseCode",SqlDbType.VarChar,20),
                new SqlParameter("@Type",SqlDbType.VarChar,20),
                new SqlParameter("@Oper",SqlDbType.VarChar,20),
                new SqlParameter("@Desp",SqlDbType.VarChar,200),
                new SqlParameter("@ProductCode",SqlDbType.NVarChar,20),
                new SqlParameter("@OldValue",SqlDbType.Decimal,20),
                new SqlParameter("@NewValue",SqlDbType.Decimal,20)
            };
            // Each PurchaseLog property maps one-to-one onto the named parameters above; the write
            // goes through CurrentConnection.
            paras[0].Value = purchaseLog.PurchaseCode;
            paras[1].Value = purchaseLog.Type;
            paras[2].Value = purchaseLog.Oper;
            paras[3].Value = purchaseLog.Desp;
            paras[4].Value = purchaseLog.ProductCode;
            paras[5].Value = purchaseLog.OldValue;
            paras[6].Value = purchaseLog.NewValue;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, paras);
        }

        public bool IsOperatedBy(string purchaseCode, string operationType, string employeeName)
        {
            // Counts log rows matching purchase, operation type and operator name exactly, and
            // returns true when there is at least one.
            cmdText = string.Format(@"select count(*) from PurchaseLog where purchaseCode='{0}' and type='{1}' and Oper='{2}' ",
      EscapeSqlValue(purchaseCode), EscapeSqlValue(operationType), EscapeSqlValue(employeeName));
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText)) > 0;
        }

        public bool IsEverStored(string productId, bool isSku)
        {
            // With isSku set, the id is compared with the detail ProductCode directly. Otherwise
            // it is taken as a Clothes.ProductCode and expanded to that product's ClothesCode
            // values. Only orders in status 2 count.
            cmdText = isSku ?
                                   @"if exists(select 0 from PurchaseDetail d,Purchase p where d.PurchaseCode=p.PurchaseCode 
and p.status=2 and productcode ='{0}') select 1 else select 0"
                : @"if exists(select 0 from PurchaseDetail d,Purchase p where d.PurchaseCode=p.PurchaseCode 
and p.status=2 and productcode in (select clothesCode from Clothes where ProductCode='{0}')) select 1 else select 0";
            cmdText = string.Format(cmdText, EscapeSqlValue(productId));
            // The batch always selects 1 or 0, so comparing with 1 gives the bool.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, cmdText)) == 1;
        }

        public bool InStoreSample(string pPurchaseCode, string pHouseAdmin)
        {
            // Same call shape as InStore and InStoreAndAutoRedeploy: code and house admin go in,
            // and the bool comes back from output slot 2.
            cmdText = "ProcPurchaseStoreSample";

            SqlParameter[] paras = SqlHelperParameterCache.GetSpParameterSet(connString, cmdText);
            paras[0].Value = pPurchaseCode;
            paras[1].Value = pHouseAdmin;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, cmdText, paras);

            return Convert.ToBoolean(paras[2].Value);
        }

        public DataTable ListByStatusAndHouse(int statusId, string employeeNo, string houseCode)
        {
            // Filters on one house by exact match and adds no ORDER BY, unlike ListByStatus, so
            // row order is left to the server.
            string sqlCondition = string.Format(" p.status={0} {1} and  p.HouseCode='{2}'",
                statusId,
                string.IsNullOrEmpty(employeeNo) ? "" : string.Format(" and SupplierId in (select SupplierId from EmployeeSupplier where EmployeeNo='{0}')", EscapeSqlValue(employeeNo)),
                EscapeSqlValue(houseCode));
            cmdText = string.Format(SearchPurchaseSqlNew, sqlCondition);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }


        public DataTable ExportNonDeliveryDetailSample(int status,string houseCode)
        {
            cmdText = @"select d.PurchaseCode 进货单号,{0},SupplierName 供应商, ProductCode 产品编码,ProductName 品名,Size 尺寸,Amount 数量,
                 UnitPrice 单价,Amount*UnitPrice as 小计 from
                 Purchase p,PurchaseDetail  d where p.PurchaseCode=d.PurchaseCode and  status={1} and HouseCode = '{2}' ";
            // Uses the same date-column rule as ExportNonDeliveryDetail, with an extra filter on
            // the escaped house code.
            cmdText = string.Format(cmdText, status != 11 ? "CreateTime 制单时间" : "ArriveTime 到货时间", status,EscapeSqlValue(houseCode));
            return SqlHelper.ExecuteDataset(readOnlyConnString, CommandType.Text, cmdText).Tables[0];
        }

        public DataTable GetPurchasePlus(string purchaseCode, string productCodeList)
        {
            // productCodeList goes into in(...) unchanged, so the caller must pass a quoted,
            // comma-separated list. The result has one row per product, with TotalQuality =
            // Quality + Broken.
            cmdText = "SELECT PurchaseCode,ProductCode AS ProductCode,isnull(SUM(Quality),0)AS Quality,ISNULL(SUM(Broken),0) AS Broken, isnull(SUM(Quality),0)+ISNULL(SUM(Broken),0) AS TotalQuality FROM dbo.PurchaseDetailPlus WHERE PurchaseCode='" + EscapeSqlValue(purchaseCode) + "' and ProductCode in(" +productCodeList+ ") GROUP BY PurchaseCode,ProductCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        public DataTable GetPurchasePlus(string purchaseCode)
        {
            // Returns at most one row, the totals for the whole purchase; the table is empty when
            // the purchase has no plus rows.
            cmdText = "SELECT PurchaseCode,isnull(SUM(Quality),0)AS Quality,ISNULL(SUM(Broken),0) AS Broken, isnull(SUM(Quality),0)+ISNULL(SUM(Broken),0) AS TotalQuality FROM dbo.PurchaseDetailPlus WHERE PurchaseCode='" + EscapeSqlValue(purchaseCode) + "' GROUP BY PurchaseCode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
        }

        public int GetPurchaseDetailAmount(string purchaseCode, string productCode)
        {
            cmdText = "SELECT isnull(Amount,0) as Amount FROM dbo.PurchaseDetail WHERE PurchaseCode='"+EscapeSqlValue(purchaseCode) +"' and productCode='"+EscapeSqlValue(productCode)+"'";
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
            // Returns the Amount of the first matching row, or 0 when there is none; isnull
            // already turned a NULL Amount into 0.
            if (dt.Rows.Count > 0)
            {
                return Convert.ToInt32(dt.Rows[0]["Amount"].ToString());
            }
            else
            {
                return 0;
            }
        }

        public int GetPurchaseDetailAmount(string purchaseCode)
        {
            cmdText = "SELECT SUM(isnull(Amount,0)) as Amount FROM dbo.PurchaseDetail WHERE PurchaseCode='" + EscapeSqlValue(purchaseCode) + "'";
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText).Tables[0];
            // SUM always returns one row, and that row holds NULL when nothing matches; the DBNull
            // check turns this case into 0.
            if (dt.Rows.Count > 0 && dt.Rows[0]["Amount"] != DBNull.Value)
            {
                return Convert.ToInt32(dt.Rows[0]["Amount"].ToString());
            }
            else
            {
                return 0;
            }
        }
        /// <summary>
        /// SOP 增量超收审批功能，
        /// 取得采购单号的历史数量和增量数据，给页面带出History，Adding。
        /// </summary>
        /// <param name="index">第几次</param>
        /// <param name="contractCode">合同号</param>
        /// <param name="purchaseCode">采购单号</param>
        /// <param name="productCode">品编码</param>
        /// <returns></returns>
        public DataSet PurchaseExceedReason(int index, string contractCode, string purchaseCode,string productCode)
        {
            cmdText = "ProcPurchaseExceedReason";
            SqlParameter[] paras = new SqlParameter[]{
                new SqlParameter("@ContractCode",SqlDbType.VarChar),
                new SqlParameter("@PurchaseCode",SqlDbType.VarChar),
                new SqlParameter("@ProductCode",SqlDbType.VarChar),
                new SqlParameter("@Index",SqlDbType.Int)
            };
            paras[0].Value = contractCode;
            paras[1].Value = purchaseCode;
            paras[2].Value = productCode;
            paras[3].Value = index;
            // This SqlHelper overload takes a procedure name and a list of values, so the four
            // entries are matched to the procedure's parameters by position, not by their names,
            // and the array order must follow the procedure's declaration.
            return SqlHelper.ExecuteDataset(readOnlyConnString, cmdText, paras);
        }
    }


}
