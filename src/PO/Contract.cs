/*
 * Reads and writes purchase contracts in SQL Server through SqlHelper. It covers the contract
 * header and its child tables (purchase lines, purchase plan, payment plan, settlement terms and
 * rebates), along with prepayments, warranty deposits, cheques, logs and several finance reports.
 * Multi-table writes such as Create, Update, UpdatePlan and AddAssureMoney open their own
 * connection and SqlTransaction, hand it to the private insert helpers, and roll back and rethrow
 * on any exception. Almost every method puts its command text in the shared sql field before
 * running it, and PrePayDetailInfoDataReaderToIList executes whatever that field holds, so its
 * callers must set sql first. GetModel with GetDetails loads a full contract, while the Ratify,
 * Settle and status methods move rows between numeric status values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data;
using Selnotec.ERP.Model.PO;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model;
using System.Transactions;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.PO
{
    /// <summary>
    /// 合同管理数据层
    /// </summary>
    public class Contract : DalBase
    {
        #region 常量
        /// <summary>
        /// 获取操作时间和应付款
        /// </summary>
        private const string GetPaidRecordSql = @"
select RecordTime,RealMoney,(case when paymode=0 then '预付款' else '付款'  end )as TypeName,Recorder
from Cheque  
where ContractCode=@ContractCode 
";
        /// <summary>
        /// 合同向供应商采购的产品列表——用于结案核算
        /// </summary>
        private const string GetPurchaseListByDateSql = @"SELECT cp.ProductCode AS ClothesCode, cp.ProductName,p.Unit,cp.Size,cp.Amount,cp.UnitPrice,ct.InTaxRate,p.ProductCode Code
FROM Contract_Purchase_Project cp
join Clothes c on cp.ProductCode = c.ClothesCode
join Product p on c.ProductCode=p.ProductCode 
join Contract ct on cp.ContractCode=ct.ContractCode 
WHERE ct.Contractcode = @ContractCode AND Convert(varchar(10), ArriveTime, 120) = @Date";

        /// <summary>
        /// Uses the same joins and column list as GetPurchaseListByDateSql but drops the
        /// arrival-date filter, so GetPurchaseList and GetPurchaseListByDate share one mapping by
        /// ordinal. All joins are inner, so a purchase line comes back only when its product has
        /// matching Clothes and Product rows.
        /// </summary>
        private const string GetPurchaseListSql = @"SELECT cp.ProductCode AS ClothesCode, cp.ProductName,p.Unit,cp.Size,cp.Amount,cp.UnitPrice,ct.InTaxRate,p.ProductCode Code
FROM Contract_Purchase_Project cp
join Clothes c on cp.ProductCode = c.ClothesCode
join Product p on c.ProductCode=p.ProductCode 
join Contract ct on cp.ContractCode=ct.ContractCode 
WHERE ct.Contractcode = @ContractCode";
        /// <summary>
        /// 合同日志
        /// </summary>
        private const string GetLogsSql = "SELECT  LogId,Oper,Desp,LogTime FROM ContractLog where ContractCode=@ContractCode";
        /// <summary>
        /// 付款计划表的查询语句
        /// </summary>
        private const string GetPayProjectSql = @"select * from Contract_Pay_Project where ContractCode=@ContractCode order by ShouldPayDate";

        /// <summary>
        /// 合同是否已经生成了采购
        /// </summary>
        private const string HasPurchaseSql = "if exists(select 0 from Purchase where Hetong=@ContractCode and status<>-1) select 1 ; else select 0 ";

        /// <summary>
        /// 直接通过find_in_set 替换了得到包含部门的合同
        /// </summary>
        private const string QuerySqlEx = @"SELECT  c.*, case c.PayMentWay  when 1 then '汇款' when 2 then '90天承兑汇票' end as PayMentWayName,
f.FactoryName,  dbo.GetCategoryName(c.CategoryCode) CategoryName,nc.TopCategoryCode,v.ContractPurchaseNumber
FROM Contract as c left outer join Factory as f on c.FactoryId=f.FactoryID  
                               left outer join New_Category as nc on c.CategoryCode=nc.CategoryCode 
left outer join (select cp.ContractCode,sum(cp.Amount) ContractPurchaseNumber from Contract_Purchase_Project cp
group by cp.ContractCode) as v on  v.ContractCode=c.ContractCode {0} ";
        /// <summary>
        /// 审核或取消审核
        /// </summary>
        private const string RatifySql = @"update Contract set RatifyFlag={0},RatifyTime=getdate(),Ratifier=@Ratifier where ContractCode=@ContractCode 
update Contract_Pay_Project set RatifyTime=getdate(),Ratifier=@Ratifier where ContractCode=@ContractCode 
update Contract_TermDetail set RatifyFlag={0},RatifyTime=getdate(),Ratifier=@Ratifier where ContractCode=@ContractCode ";
        /// <summary>
        /// 审核或取消审核结算明细
        /// </summary>
        private const string RatifyTermSql = "update Contract_TermDetail set RatifyFlag={1},RatifyTime=getdate(),Ratifier=@Ratifier where SerialNo={0} ";
        /// <summary>
        /// 已审核的合同转为执行中
        /// </summary>
        private const string UpdateExecuteStatusSql = "update [contract] set ExecuteStatus=1 where ExecuteStatus=0 and RatifyFlag=1 and ContractCode=@ContractCode";
        /// <summary>
        /// 没有采购单和预付款时恢复为未执行
        /// </summary>
        private const string UpdateExecuteStatusSql2 = "if ( not exists(select 0 from Purchase where Status in (0,1,2) and Hetong=@ContractCode )  and not exists(select 0 from PrePay_Detail where ContractCode=@ContractCode) ) update [contract] set ExecuteStatus=0 where ExecuteStatus=1   and ContractCode=@ContractCode";
        /// <summary>
        /// 写日志
        /// </summary>
        private const string WriteLogSql = "INSERT INTO ContractLog(ContractCode,Oper,Desp) VALUES(@ContractCode,@Oper,@Desp)";
        /// <summary>
        /// 插入返点
        /// </summary>
        private const string InsertPromotionSql = @"INSERT INTO ContractPromotion(ContractCode,StartTime,EndTime,DeductionRate)
VALUES(@ContractCode,'{0}','{1}',{2});SELECT scope_identity()";
        #endregion

        #region 合同能在直接继续排查

        /// <summary>
        /// 检查合同编号是否已经存在
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public bool Exists(string contractCode)
        {
            // Single quotes in the code are doubled before the code is embedded as a literal, so
            // A'1 is searched as 'A''1'. A null contractCode throws here, before any query runs,
            // because Replace is called on it.
            sql = string.Format("select count(*) from [Contract] where contractCode='{0}'", contractCode.Replace("'", "''"));
            // COUNT(*) arrives as a scalar. Any count above zero reports the code as taken.
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql)) > 0;
        }

        private static SqlParameter ContractCodeParameter(string contractCode)
        {
            // A null code is sent as an empty string, not DBNull, so the query compares against an
            // empty code instead of against NULL.
            return new SqlParameter("@ContractCode", SqlDbType.VarChar) { Value = (object)contractCode ?? string.Empty };
        }

        /// <summary>
        /// 创建合同，分三步
        /// 插入合同主表
        /// 插入采购列表
        /// 插入付款计划表
        /// </summary>
        /// <param name="contract"></param>
        public void Create(ContractInfo contract)
        {
            // Each call owns its connection. The using block closes it even when the catch path
            // rethrows.
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // Every insert below runs on this one transaction, so the contract is stored with
                // all of its child rows or not at all.
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    // The header row goes in first, ahead of the child tables that carry the same
                    // ContractCode. Each child helper writes nothing when its list is null or
                    // empty.
                    InsertContractHeader(contract, tran);
                    InsertPurchaseProject(contract, tran);
                    InsertPayProject(contract, tran);
                    InsertTerm(contract, tran);
                    // Calls the list overload, which stores each plan line's Amount as given. The
                    // single-row overload used by UpdatePlan stores ShowAmount instead.
                    InsertPurchaseProjectPlan(contract, tran);
                    // Each rebate's new database id is written back to its ContractPromotionInfo
                    // through SetId, so the caller's objects hold real ids once Create commits.
                    InsertPromotions(contract, tran);//返点
                    tran.Commit();
                }
                catch
                {
                    // A failure in any step undoes every earlier insert of this call. The
                    // exception is rethrown unchanged, so the caller still sees it.
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 创建合同头部
        /// </summary>
        /// <param name="contract"></param>
        private void InsertContractHeader(ContractInfo contract, SqlTransaction tran)
        {
            // The header insert goes through ProcContractInsert6 with named, explicitly typed
            // parameters. Precision and scale are declared separately for each money or rate
            // field.
            sql = "ProcContractInsert6";
            List<SqlParameter> paraList = new List<SqlParameter>();
            SqlParameter paraCode = new SqlParameter("@ContractCode", SqlDbType.VarChar);
            paraCode.Value = contract.Code;
            paraList.Add(paraCode);

            SqlParameter paraSupplierId = new SqlParameter("@SupplierID", SqlDbType.Int);
            paraSupplierId.Value = contract.SupplierID;
            paraList.Add(paraSupplierId);

            SqlParameter paraSupplierName = new SqlParameter("@SupplierName", SqlDbType.VarChar);
            paraSupplierName.Value = contract.SupplierName;
            paraList.Add(paraSupplierName);

            SqlParameter paraAmountTopRate = new SqlParameter("@AmountTopRate", SqlDbType.Decimal);
            // Precision 4 with scale 2 allows rates up to 99.99. The same shape is used for both
            // amount rates here and again in Update.
            paraAmountTopRate.Precision = 4;
            paraAmountTopRate.Scale = 2;
            paraAmountTopRate.Value = contract.AmountTopRate;
            paraList.Add(paraAmountTopRate);

            SqlParameter paraAmountBottomRate = new SqlParameter("@AmountBottomRate", SqlDbType.Decimal);
            paraAmountBottomRate.Precision = 4;
            paraAmountBottomRate.Scale = 2;
            paraAmountBottomRate.Value = contract.AmountBottomRate;
            paraList.Add(paraAmountBottomRate);

            SqlParameter paraContractTotalMoney = new SqlParameter("@ContractTotalMoney", SqlDbType.Decimal);
            // Money fields use precision 10 and scale 2, which allows values up to 99,999,999.99.
            paraContractTotalMoney.Precision = 10;
            paraContractTotalMoney.Scale = 2;
            paraContractTotalMoney.Value = contract.TotalMoney;
            paraList.Add(paraContractTotalMoney);

            SqlParameter paraBalanceMode = new SqlParameter("@BalanceMode", SqlDbType.SmallInt);
            paraBalanceMode.Value = contract.BalanceMode;
            paraList.Add(paraBalanceMode);

            SqlParameter paraInTaxRate = new SqlParameter("@InTaxRate", SqlDbType.Decimal);
            paraInTaxRate.Precision = 6;
            paraInTaxRate.Scale = 2;
            paraInTaxRate.Value = contract.InTaxRate;
            paraList.Add(paraInTaxRate);

            SqlParameter paraGuaranteeDays = new SqlParameter("@GuaranteeDays", SqlDbType.Int);
            paraGuaranteeDays.Value = contract.GuaranteeDays;
            paraList.Add(paraGuaranteeDays);

            SqlParameter paraGuaranteeMoney = new SqlParameter("@GuaranteeMoney", SqlDbType.Decimal);
            paraGuaranteeMoney.Precision = 10;
            paraGuaranteeMoney.Scale = 2;
            paraGuaranteeMoney.Value = contract.GuaranteeMoney;
            paraList.Add(paraGuaranteeMoney);

            SqlParameter paraPrePayMoney = new SqlParameter("@PrePayMoney", SqlDbType.Decimal);
            paraPrePayMoney.Precision = 10;
            paraPrePayMoney.Scale = 2;
            paraPrePayMoney.Value = contract.PrePayMoney;
            paraList.Add(paraPrePayMoney);

            SqlParameter paraPayAfterDays = new SqlParameter("@PayAfterDays", SqlDbType.SmallInt);
            paraPayAfterDays.Value = contract.PayAfterDays;
            paraList.Add(paraPayAfterDays);

            SqlParameter paraRecorder = new SqlParameter("@Recorder", SqlDbType.VarChar);
            paraRecorder.Value = contract.Recorder;
            paraList.Add(paraRecorder);

            SqlParameter paraFactoryID = new SqlParameter("@FactoryID", SqlDbType.VarChar);
            paraFactoryID.Value = contract.FactoryId;
            paraList.Add(paraFactoryID);

            SqlParameter paraCategoryCode = new SqlParameter("@CategoryCode", SqlDbType.Int);
            paraCategoryCode.Value = contract.CategoryCode;
            paraList.Add(paraCategoryCode);

            SqlParameter paraDeductionRate = new SqlParameter("@deductionRate", SqlDbType.Decimal);
            // The deduction rate keeps three decimals (for example 0.125), while the tax rate
            // keeps two.
            paraDeductionRate.Precision = 6;
            paraDeductionRate.Scale = 3;
            paraDeductionRate.Value = contract.DeductionRate;
            paraList.Add(paraDeductionRate);

            // BrandId is passed with its SqlDbType inferred from the value instead of set
            // explicitly.
            SqlParameter para = new SqlParameter("@BrandId", (object)contract.BrandId);
            paraList.Add(para);

            SqlParameter paraPurchasePlanId = new SqlParameter("@PurchasePlanId", SqlDbType.VarChar);
            paraPurchasePlanId.Value = contract.PurchasePlanId;
            paraList.Add(paraPurchasePlanId);

            SqlParameter paraPaymentWay = new SqlParameter("@PaymentWay", SqlDbType.VarChar);
            paraPaymentWay.Value = contract.PaymentWay;
            paraList.Add(paraPaymentWay);

            SqlParameter paraAgreementCompany = new SqlParameter("@AgreementCompany", SqlDbType.VarChar);
            // The model property is spelled AgreementConpany. DataReader2List reads the
            // AgreementCompany column back into it as a display label.
            paraAgreementCompany.Value = contract.AgreementConpany;
            paraList.Add(paraAgreementCompany);

            // Runs inside the caller's transaction. It must complete before Create adds the child
            // rows.
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, paraList.ToArray());
        }

        /// <summary>
        /// 创建外贸付款计划表
        /// </summary>
        private void InsertPayProject(ContractInfo contract, SqlTransaction tran)
        {
            // A null or empty payment plan writes nothing. Update calls this right after deleting
            // the old rows, so an empty list leaves the contract with no payment plan at all.
            if (contract.PayProject != null && contract.PayProject.Count > 0)
            {
                sql = "ProcContract_Pay_ProjectInsertEx";
                // The parameters are created once, and their values are reassigned for each row.
                // The index writes in the loop depend on exactly this Add order.
                List<SqlParameter> paraList = new List<SqlParameter>();
                SqlParameter paraContractCode = new SqlParameter("@ContractCode", SqlDbType.VarChar);
                paraList.Add(paraContractCode);
                SqlParameter paraSupplierID = new SqlParameter("@SupplierID", SqlDbType.Int);
                paraList.Add(paraSupplierID);
                SqlParameter paraShouldPayDate = new SqlParameter("@ShouldPayDate", SqlDbType.DateTime);
                paraList.Add(paraShouldPayDate);
                SqlParameter paraShouldPayRate = new SqlParameter("@ShouldPayRate", SqlDbType.Decimal);
                paraShouldPayRate.Precision = 6;
                paraShouldPayRate.Scale = 3;
                paraList.Add(paraShouldPayRate);
                SqlParameter paraShouldPayMoney = new SqlParameter("@ShouldPayMoney", SqlDbType.Decimal);
                paraShouldPayMoney.Precision = 10;
                paraShouldPayMoney.Scale = 2;
                paraList.Add(paraShouldPayMoney);
                SqlParameter paraRecorder = new SqlParameter("@Recorder", SqlDbType.VarChar);
                paraList.Add(paraRecorder);
                SqlParameter paraComments = new SqlParameter("@comments", SqlDbType.VarChar);
                paraList.Add(paraComments);
                SqlParameter paraTypeId = new SqlParameter("@typeid", SqlDbType.Int);
                paraList.Add(paraTypeId);
                SqlParameter paraPayAfterDays = new SqlParameter("@days", SqlDbType.Int);
                paraList.Add(paraPayAfterDays);
                SqlParameter paraPayModeId = new SqlParameter("@payModeId", SqlDbType.Int);
                paraList.Add(paraPayModeId);
                // Makes one stored-procedure call per payment line, all on the caller's
                // transaction. The contract code, supplier and recorder are copied into every row.
                foreach (ContractPayProjectInfo projectInfo in contract.PayProject)
                {
                    paraList[0].Value = contract.Code;
                    paraList[1].Value = contract.SupplierID;
                    paraList[2].Value = projectInfo.ShouldPayDate;
                    paraList[3].Value = projectInfo.ShouldPayRate;
                    paraList[4].Value = projectInfo.ShouldPayMoney;
                    paraList[5].Value = contract.Recorder;
                    paraList[6].Value = projectInfo.Comments;
                    paraList[7].Value = projectInfo.PayTypeId;
                    paraList[8].Value = projectInfo.PayAfterDays;
                    paraList[9].Value = projectInfo.PayModeId;
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, paraList.ToArray());
                }
            }
        }

        /// <summary>
        /// 创建外贸采购表
        /// </summary>
        private void InsertPurchaseProject(ContractInfo contract, SqlTransaction tran)
        {
            // Writes nothing when there are no purchase lines. Because Update deletes the old
            // lines before calling this, an empty list clears them.
            if (contract.PurchaseProject != null && contract.PurchaseProject.Count > 0)
            {
                sql = "ProcContract_Purchase_ProjectInsert";
                List<SqlParameter> paraList = new List<SqlParameter>();
                SqlParameter paraContractCode = new SqlParameter("@ContractCode", SqlDbType.VarChar);
                paraList.Add(paraContractCode);
                SqlParameter paraSupplierID = new SqlParameter("@SupplierID", SqlDbType.Int);
                paraList.Add(paraSupplierID);
                SqlParameter paraProductCode = new SqlParameter("@ProductCode", SqlDbType.VarChar);
                paraList.Add(paraProductCode);
                SqlParameter paraProductName = new SqlParameter("@ProductName", SqlDbType.VarChar);
                paraList.Add(paraProductName);
                SqlParameter paraUnitPrice = new SqlParameter("@UnitPrice", SqlDbType.Decimal);
                // Unit price allows 18 digits with 2 decimals, which is wider than the contract
                // money fields.
                paraUnitPrice.Precision = 18;
                paraUnitPrice.Scale = 2;
                paraList.Add(paraUnitPrice);
                SqlParameter paraAmount = new SqlParameter("@Amount", SqlDbType.Int);
                paraList.Add(paraAmount);
                SqlParameter paraArriveTime = new SqlParameter("@ArriveTime", SqlDbType.DateTime);
                paraList.Add(paraArriveTime);
                SqlParameter paraSize = new SqlParameter("@size", SqlDbType.VarChar);
                paraList.Add(paraSize);
                // Each line keeps its own arrival time. GetPurchaseTimeList later groups these
                // times by calendar day for closing accounting.
                foreach (ContractPurchaseProjectInfo projectInfo in contract.PurchaseProject)
                {
                    paraList[0].Value = contract.Code;
                    paraList[1].Value = contract.SupplierID;
                    paraList[2].Value = projectInfo.ProductCode;
                    paraList[3].Value = projectInfo.ProductName;
                    paraList[4].Value = projectInfo.UnitPrice;
                    paraList[5].Value = projectInfo.Amount;
                    paraList[6].Value = projectInfo.ArriveTime;
                    paraList[7].Value = projectInfo.Size;
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, paraList.ToArray());
                }
            }
        }

        /// <summary>
        /// 插入结算付款明细(合同条款)
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="tran"></param>
        private void InsertTerm(ContractInfo contract, SqlTransaction tran)
        {
            // Terms go through ProcContract_TermDetailInsert, one call per qualifying term, with
            // the parameters reused across calls.
            if (contract.TermDetail != null && contract.TermDetail.Count > 0)
            {
                sql = "ProcContract_TermDetailInsert";
                List<SqlParameter> paraList = new List<SqlParameter>();
                SqlParameter paraContractCode = new SqlParameter("@ContractCode", SqlDbType.VarChar);
                paraList.Add(paraContractCode);
                SqlParameter paraSupplierID = new SqlParameter("@SupplierID", SqlDbType.Int);
                paraList.Add(paraSupplierID);
                SqlParameter paraTermNameID = new SqlParameter("@TermNameID", SqlDbType.Int);
                paraList.Add(paraTermNameID);
                SqlParameter paraShouldPayDate = new SqlParameter("@ShouldPayDate", SqlDbType.DateTime);
                paraList.Add(paraShouldPayDate);
                SqlParameter paraShouldMoney = new SqlParameter("@ShouldMoney", SqlDbType.Decimal);
                paraShouldMoney.Precision = 10;
                paraShouldMoney.Scale = 2;
                paraList.Add(paraShouldMoney);
                SqlParameter paraRecorder = new SqlParameter("@Recorder", SqlDbType.VarChar);
                paraList.Add(paraRecorder);
                SqlParameter paraComments = new SqlParameter("@Comments", SqlDbType.VarChar);
                paraList.Add(paraComments);

                // Only terms still marked UnRatify are written. Update's delete keeps every row
                // whose RatifyFlag or GatheringFlag is set, so skipping ratified terms here stops
                // them being duplicated after an edit.
                foreach (ContractTermDetailInfo termInfo in contract.TermDetail)
                {
                    //只插入未审核的结算项
                    if (termInfo.RatifyEnum == EnumRatifyFlag.UnRatify)
                    {
                        paraList[0].Value = contract.Code;
                        paraList[1].Value = contract.SupplierID;
                        // Only the term's dictionary id is stored. GetTerms reads it back into a
                        // DictInfo that holds just that Id.
                        paraList[2].Value = termInfo.Term.Id;
                        paraList[3].Value = termInfo.ShouldPayDate;
                        paraList[4].Value = termInfo.ShouldMoney;
                        paraList[5].Value = termInfo.Recorder;
                        paraList[6].Value = termInfo.Comments;
                        SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, paraList.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// 插入合同返点信息
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="tran"></param>
        private void InsertPromotions(ContractInfo contract, SqlTransaction tran)
        {
            // A null list means no rebates. An empty list writes nothing either.
            if (contract.Promotions == null) return;
            foreach (var promo in contract.Promotions)
            {
                // Dates are inserted as text in the sortable "s" format (yyyy-MM-ddTHH:mm:ss), and
                // the rate through string.Format; the contract code stays a parameter. The batch
                // ends with SELECT scope_identity(), so ExecuteScalar returns the new PromotionId.
                sql = string.Format(InsertPromotionSql, promo.StartTime.ToString("s"), promo.EndTime.ToString("s"), promo.DeductionRate);
                var id = SqlHelper.ExecuteScalar(tran, CommandType.Text, sql, ContractCodeParameter(contract.Code));
                // scope_identity() comes back as a numeric value, so it is converted to int before
                // SetId stores it on the rebate.
                promo.SetId(Convert.ToInt32(id));
            }
        }

        #endregion

        #region  合同的修改 直接排查

        /// <summary>
        /// Records payments against terms. Each gathering becomes one call to
        /// ProcContractTermPayDetailInsert, and all of them commit or roll back together.
        /// </summary>
        public void InsertTermGathering(List<ContractTermGatheringInfo> gatherings)
        {

            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    sql = "ProcContractTermPayDetailInsert";
                    // The parameters are discovered from the procedure by SqlHelperParameterCache.
                    // Indexes 0 to 8 therefore follow the procedure's declared order and must
                    // change if that signature changes.
                    SqlParameter[] para = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                    foreach (ContractTermGatheringInfo info in gatherings)
                    {
                        // The term's SerialNo links the payment to its Contract_TermDetail row.
                        // The term's ShouldMoney is copied in as the amount due when the payment
                        // is recorded.
                        para[0].Value = info.Term.SerialNo;
                        para[1].Value = info.PayMode.Id;
                        para[2].Value = info.InvoiceType.Id;
                        para[3].Value = info.InvoiceNo;
                        para[4].Value = info.Term.ShouldMoney;
                        para[5].Value = info.AlreadyMoney;
                        para[6].Value = info.ThisMoney;
                        para[7].Value = info.Recorder;
                        para[8].Value = info.Comments;
                        // The same parameter array is reused for every gathering, with fresh
                        // values each time.
                        SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, para);
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region 合同修改和审核 直接排查

        /// <summary>
        /// 审核或取消审核
        /// </summary>
        /// <param name="id"></param>
        /// <param name="flag"></param>
        /// <param name="ratifier"></param>
        public void Ratify(string id, int flag, string ratifier)
        {
            // RatifySql has flag substituted for {0} in two places. The contract and its term
            // details get the new RatifyFlag, while payment-plan rows only get the ratifier and
            // time stamped. A flag of 1 is the value the execute-status and term queries treat as
            // ratified.
            sql = string.Format(RatifySql, flag);
            // All three updates run as one batch on a fresh connection, without an explicit
            // transaction. A null id or ratifier is sent as an empty string.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                new SqlParameter("@ContractCode", (object)id ?? string.Empty),
                new SqlParameter("@Ratifier", (object)ratifier ?? string.Empty));
        }

        /// <summary>
        /// 审核或取消审核结算明细
        /// </summary>
        /// <param name="idList"></param>
        /// <param name="flag"></param>
        /// <param name="ratifier"></param>
        public void RatifyTerm(int[] idList, int flag, string ratifier)
        {
            // The batch appends one RatifyTermSql update per serial number. For example, ids {3,
            // 7} with flag 1 give two updates setting RatifyFlag=1 on SerialNo 3 and 7, both
            // sharing the single @Ratifier parameter. An empty array leaves the command text
            // empty.
            sql = string.Empty;
            foreach (int id in idList)
            {
                sql += string.Format(RatifyTermSql, id, flag);
            }
            // Every listed term is sent in a single batch, in one round trip.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                new SqlParameter("@Ratifier", (object)ratifier ?? string.Empty));
        }

        /// <summary>
        /// 切换合同执行状态
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="status"></param>
        public void TransferExecuteStatus(string contractCode, ContractExecuteStatus status)
        {
            // Only two target states produce SQL. Any other status leaves sql empty, and the
            // method then does nothing.
            switch (status)
            {
                case ContractExecuteStatus.Executing:
                    // Moves a contract from status 0 to 1 only when RatifyFlag=1. In any other
                    // state no row matches, so repeating the call changes nothing.
                    sql = UpdateExecuteStatusSql;
                    break;
                case ContractExecuteStatus.Unexecuted:
                    // Moves a contract back from 1 to 0 only when no purchase order in status 0, 1
                    // or 2 and no prepayment row refers to it. Otherwise the SQL itself skips the
                    // update.
                    sql = UpdateExecuteStatusSql2;
                    break;
                default:
                    sql = string.Empty;
                    break;
            }
            if (!string.IsNullOrEmpty(sql))
            {
                SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, ContractCodeParameter(contractCode));
            }
        }

        /// <summary>
        /// 修改合同
        /// </summary>
        /// <param name="contract"></param>
        public void Update(ContractInfo contract)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();

                // ProcContractUpdate6 receives only the header fields below. Recorder,
                // PurchasePlanId and AgreementCompany are not passed to it.
                sql = "ProcContractUpdate6";
                List<SqlParameter> paraList = new List<SqlParameter>();
                // The explicit sizes (20 for the code, 50 for the factory id, 60 for the supplier
                // name) cap the length of the values sent.
                SqlParameter paraContractCode = new SqlParameter("@ContractCode", SqlDbType.VarChar, 20);
                paraList.Add(paraContractCode);
                SqlParameter paraAmountTopRate = new SqlParameter("@AmountTopRate", SqlDbType.Decimal);
                paraAmountTopRate.Precision = 4;
                paraAmountTopRate.Scale = 2;
                paraList.Add(paraAmountTopRate);
                SqlParameter paraAmountBottomRate = new SqlParameter("@AmountBottomRate", SqlDbType.Decimal);
                paraAmountBottomRate.Precision = 4;
                paraAmountBottomRate.Scale = 2;
                paraList.Add(paraAmountBottomRate);
                SqlParameter paraContractTotalMoney = new SqlParameter("@ContractTotalMoney", SqlDbType.Decimal);
                paraContractTotalMoney.Precision = 10;
                paraContractTotalMoney.Scale = 2;
                paraList.Add(paraContractTotalMoney);
                SqlParameter paraBalanceMode = new SqlParameter("@BalanceMode", SqlDbType.SmallInt);
                paraList.Add(paraBalanceMode);
                SqlParameter paraInTaxRate = new SqlParameter("@InTaxRate", SqlDbType.Decimal);
                paraInTaxRate.Precision = 6;
                paraInTaxRate.Scale = 2;
                paraList.Add(paraInTaxRate);
                SqlParameter paraGuaranteeDays = new SqlParameter("@GuaranteeDays", SqlDbType.Int);
                paraList.Add(paraGuaranteeDays);
                SqlParameter paraGuaranteeMoney = new SqlParameter("@GuaranteeMoney", SqlDbType.Decimal);
                paraGuaranteeMoney.Precision = 10;
                paraGuaranteeMoney.Scale = 2;
                paraList.Add(paraGuaranteeMoney);
                SqlParameter paraPrePayMoney = new SqlParameter("@PrePayMoney", SqlDbType.Decimal);
                paraPrePayMoney.Precision = 10;
                paraPrePayMoney.Scale = 2;
                paraList.Add(paraPrePayMoney);
                SqlParameter paraPayAfterDays = new SqlParameter("@PayAfterDays", SqlDbType.SmallInt);
                paraList.Add(paraPayAfterDays);
                SqlParameter paraFactoryId = new SqlParameter("@FactoryId", SqlDbType.VarChar, 50);
                paraList.Add(paraFactoryId);
                SqlParameter paraSupplierID = new SqlParameter("@SupplierID", SqlDbType.Int);
                paraList.Add(paraSupplierID);
                SqlParameter paraSupplierName = new SqlParameter("@SupplierName", SqlDbType.VarChar, 60);
                paraList.Add(paraSupplierName);
                SqlParameter paraCategoryCode = new SqlParameter("@CategoryCode", SqlDbType.Int);
                paraList.Add(paraCategoryCode);
                SqlParameter paraDeductionRate = new SqlParameter("@deductionRate", SqlDbType.Decimal);
                paraDeductionRate.Precision = 6;
                paraDeductionRate.Scale = 3;
                paraList.Add(paraDeductionRate);
                // Values are assigned by index after all the Adds, so every index must match the
                // Add order above: 0 is the code and 14 is the deduction rate.
                paraList[0].Value = contract.Code;
                paraList[1].Value = contract.AmountTopRate;
                paraList[2].Value = contract.AmountBottomRate;
                paraList[3].Value = contract.TotalMoney;
                paraList[4].Value = contract.BalanceMode;
                paraList[5].Value = contract.InTaxRate;
                paraList[6].Value = contract.GuaranteeDays;
                paraList[7].Value = contract.GuaranteeMoney;
                paraList[8].Value = contract.PrePayMoney;
                paraList[9].Value = contract.PayAfterDays;
                paraList[10].Value = contract.FactoryId;
                paraList[11].Value = contract.SupplierID;
                paraList[12].Value = contract.SupplierName;
                paraList[13].Value = contract.CategoryCode;
                paraList[14].Value = contract.DeductionRate;

                // BrandId and PaymentWay are added after the indexed block, with their types
                // inferred from their values.
                SqlParameter para = new SqlParameter("@BrandId", contract.BrandId);
                paraList.Add(para);

                //外贸添加s
                SqlParameter paraPaymentWay = new SqlParameter("@PaymentWay", contract.PaymentWay);
                paraList.Add(paraPaymentWay);
                //外贸添加e
                try
                {
                    // The header update runs first. Each child-table block below runs only when
                    // the model's matching *Changed flag is set, so child lists left untouched
                    // keep their rows.
                    SqlHelper.ExecuteNonQuery(tran, sql, paraList.ToArray());
                    //外贸付款计划不为空修改 则先删除后插入新的
                    if (contract.PayProjectChanged)
                    {
                        // The payment plan is replaced wholesale: every row for the contract is
                        // deleted, then the current list is reinserted.
                        sql = "delete from Contract_Pay_Project where ContractCode=@ContractCode";
                        SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql, ContractCodeParameter(contract.Code));
                        InsertPayProject(contract, tran);
                    }
                    //外贸采购单不为空修改 则先删除后插入新的
                    if (contract.PurchaseProjectChanged)
                    {
                        // Purchase lines are replaced the same way: all are deleted, then
                        // PurchaseProject is reinserted.
                        sql = "delete from Contract_Purchase_Project where ContractCode=@ContractCode";
                        SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql, ContractCodeParameter(contract.Code));
                        InsertPurchaseProject(contract, tran);
                    }
                    //结算条款修改 则先删除未审核的后插入新的
                    if (contract.TermDetailChanged)
                    {
                        // Only terms with both GatheringFlag=0 and RatifyFlag=0 are deleted, so
                        // ratified or paid terms survive. InsertTerm then reinserts only UnRatify
                        // terms, so a ratified term is neither lost nor duplicated.
                        sql = "delete from Contract_TermDetail where ContractCode=@ContractCode and GatheringFlag=0 and RatifyFlag=0";
                        SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql, ContractCodeParameter(contract.Code));
                        InsertTerm(contract, tran);
                    }

                    if (contract.PromotionsChanged)
                    {
                        // Rebates are deleted and reinserted, so each rebate gets a new
                        // PromotionId written back to the model.
                        sql = "delete from ContractPromotion where ContractCode=@ContractCode";
                        SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql, ContractCodeParameter(contract.Code));
                        InsertPromotions(contract, tran);

                    }

                    //插入返款记录
                    if (contract.DisCostForLate != 0)
                    {
                        // A nonzero late-delivery discount adds a SupplierBill row with BillType
                        // 20. Negative amounts qualify too, since only zero is skipped. The
                        // supplier id and amount are concatenated into the text, while recorder,
                        // time and code are parameters.
                        sql = "INSERT INTO SupplierBill(SupplierId,BillType,BillSum,Recorder,RecordTime,BalanceContractCode,PayInfoSerialNo,State,Weight) values("
                            + contract.SupplierID + ", 20, " + contract.DisCostForLate + ", @Recorder, @RecordTime, @ContractCode, '', 0, 0)";
                        SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql,
                            new SqlParameter("@Recorder", (object)contract.Recorder ?? string.Empty),
                            new SqlParameter("@RecordTime", contract.RecordTime),
                            new SqlParameter("@ContractCode", (object)contract.Code ?? string.Empty));
                    }

                    //插入质量返款记录
                    if (contract.DisCostForQuality != 0)
                    {
                        // Same shape as the late-delivery bill, but with BillType 21 for
                        // DisCostForQuality. Every Update call with a nonzero value adds another
                        // row.
                        sql = "INSERT INTO SupplierBill(SupplierId,BillType,BillSum,Recorder,RecordTime,BalanceContractCode,PayInfoSerialNo, State,Weight) values("
                            + contract.SupplierID + ", 21, " + contract.DisCostForQuality + ", @Recorder, @RecordTime, @ContractCode, '', 0, 0)";
                        SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql,
                            new SqlParameter("@Recorder", (object)contract.Recorder ?? string.Empty),
                            new SqlParameter("@RecordTime", contract.RecordTime),
                            new SqlParameter("@ContractCode", (object)contract.Code ?? string.Empty));
                    }

                    // One commit covers the header, every replaced child table and any supplier
                    // bills added above.
                    tran.Commit();
                }
                catch
                {
                    // A failure at any point rolls back the whole update, including the deletes of
                    // child rows.
                    tran.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region 直接排查

        /// <summary>
        /// 查询合同具体信息
        /// </summary>
        /// <param name="managedSuppliers">供应商列表 用于权限的设置</param>
        /// <returns></returns>
        public List<ContractInfo> Query(string code, int supplierId, bool inTimeRange, DateTime beginTime, DateTime endTime, int ratifyStatus, int exeStatus, bool finishedOnly, List<int> managedSuppliers)
        {
            // QuerySqlEx's {0} placeholder receives the complete WHERE and ORDER BY text built by
            // BuildQueryConditionText.
            sql = string.Format(QuerySqlEx, BuildQueryConditionText(code, supplierId, inTimeRange, beginTime, endTime, ratifyStatus, exeStatus, finishedOnly));

            // DataReader2List consumes and disposes the reader. Supplier filtering happens there
            // in memory, after SQL has returned every contract that matches the other conditions.
            return DataReader2List(SqlHelper.ExecuteReader(connString, CommandType.Text, sql), managedSuppliers);
        }

        /// <summary>
        /// 合同查询的Sql文本拼接
        /// </summary>
        private static string BuildQueryConditionText(string code, int supplierId, bool inTimeRange, DateTime beginTime, DateTime endTime, int ratifyStatus, int exeStatus, bool finishedOnly)
        {

            // A non-empty code overrides every other filter. Only the exact-code condition is
            // returned, with no ORDER BY.
            if (!string.IsNullOrEmpty(code))
            {
                return " where c.ContractCode='" + code.Replace("'", "''") + "'";
            }
            StringBuilder sb = new StringBuilder();
            // "where 1=1" lets each optional filter below begin with " and".
            sb.Append(" where 1=1 ");

            // A supplier id of zero or below applies no supplier filter.
            if (supplierId > 0)
                sb.AppendFormat(" and SupplierId={0}", supplierId);

            if (inTimeRange)
            {
                // The range is widened to whole days: begin moves to midnight and end to 23:59:59
                // of the end day. Both comparisons are strict, so a RecordTime of exactly midnight
                // on the begin day does not match.
                beginTime = beginTime.Date;
                endTime = endTime.Date.AddDays(1).AddSeconds(-1);
                sb.AppendFormat(" and c.RecordTime>'{0}' and c.RecordTime<'{1}'", beginTime.ToString("s"), endTime.ToString("s"));
            }

            // A negative value, such as -1, applies no RatifyFlag filter. The same rule applies to
            // ExecuteStatus below.
            if (ratifyStatus >= 0)
                sb.AppendFormat(" and RatifyFlag=" + ratifyStatus);

            if (exeStatus >= 0)
                sb.AppendFormat(" and ExecuteStatus=" + exeStatus);


            // Only true adds a filter. False does not limit results to unfinished contracts.
            if (finishedOnly)
                sb.Append(" and IsPurchaseFinished=1");

            // Results are ordered oldest first by record time.
            sb.Append(" order by c.RecordTime ");
            return sb.ToString();
        }

        /// <summary>
        /// 查询合同具体信息
        /// </summary>
        /// <param name="dr"></param>
        /// <param name="managedSuppliers">供应商列表 用于权限的设置</param>
        /// <returns></returns>
        private static List<ContractInfo> DataReader2List(IDataReader dr, List<int> managedSuppliers)
        {
            List<ContractInfo> list = new List<ContractInfo>();

            using (dr)
            {
                while (dr.Read())
                {
                    // SupplierID is read first so that contracts outside managedSuppliers are
                    // skipped before any other column is parsed. A null list switches this filter
                    // off.
                    int supplierID = (int)dr["SupplierID"];

                    if (managedSuppliers != null && !managedSuppliers.Contains(supplierID))
                        continue;

                    ContractInfo cInfo = new ContractInfo()
                    {
                        PurchasePlanId=dr["PurchasePlanId"].ToString(),
                        Code = dr["ContractCode"].ToString(),
                        SupplierID = supplierID,
                        SupplierName = dr["SupplierName"].ToString(),
                        AmountTopRate = (decimal)dr["AmountTopRate"],
                        AmountBottomRate = (decimal)dr["AmountBottomRate"],
                        TotalMoney = (decimal)dr["ContractTotalMoney"],
                        BalanceMode = Convert.ToInt16(dr["BalanceMode"]),
                        InTaxRate = (decimal)dr["InTaxRate"],
                        GuaranteeDays = (int)dr["GuaranteeDays"],
                        GuaranteeMoney = (decimal)dr["GuaranteeMoney"],
                        PrePayMoney = (decimal)dr["PrePayMoney"],
                        PayAfterDays = Convert.ToInt16(dr["PayAfterDays"]),
                        Recorder = dr["Recorder"].ToString(),
                        RecordTime = Convert.ToDateTime(dr["RecordTime"]),
                        RatifyFlag = Convert.ToInt16(dr["RatifyFlag"]),
                        Ratifier = dr["Ratifier"].ToString(),
                        RatifyTime = (dr["RatifyTime"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["RatifyTime"])),
                        ExecuteStatus = Convert.ToInt32(dr["ExecuteStatus"]),
                        IsPurchaseFinished = Convert.ToBoolean(dr["IsPurchaseFinished"]),
                        PurchaseFinishedDate = (dr["PurchaseFinishedDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["PurchaseFinishedDate"])),
                        FactoryId = dr["FactoryId"].ToString(),
                        FactoryName = dr["FactoryName"].ToString(),
                    };
                    // CategoryCode, TopCategoryCode, BrandId, ContractPurchaseNumber and
                    // PayMentWay may be NULL, some because of the outer joins. An empty ToString
                    // result leaves the property at its default instead of failing int.Parse.
                    if (!string.IsNullOrEmpty(dr["CategoryCode"].ToString()))
                    {
                        cInfo.CategoryCode = int.Parse(dr["CategoryCode"].ToString());
                    }
                    cInfo.CategoryName = dr["CategoryName"].ToString();
                    if (!string.IsNullOrEmpty(dr["TopCategoryCode"].ToString()))
                    {
                        cInfo.TopCategoryCode = int.Parse(dr["TopCategoryCode"].ToString());
                    }
                    cInfo.DeductionRate = Convert.ToDecimal(dr["deductionRate"]);
                    if (!string.IsNullOrEmpty(dr["BrandId"].ToString()))
                    {
                        cInfo.BrandId = Convert.ToInt32(dr["BrandId"]);
                    }
                    if (!string.IsNullOrEmpty(dr["ContractPurchaseNumber"].ToString()))
                    {
                        // ContractPurchaseNumber is the summed Amount of the contract's purchase
                        // lines from the grouped subquery. It is NULL for a contract with no
                        // lines.
                        cInfo.ContractPurchaseNumber = int.Parse(dr["ContractPurchaseNumber"].ToString());
                    }
                    // Only a stored "0" gives the first label. Any other value, including NULL,
                    // gives the second.
                    cInfo.AgreementConpany = dr["AgreementCompany"].ToString() == "0" ? "甲方公司" : "乙方公司";

                    //外贸添加
                    if (!string.IsNullOrEmpty(dr["PayMentWay"].ToString()))
                    {
                        cInfo.PaymentWay = int.Parse(dr["PayMentWay"].ToString());
                    }
                    // PaymentWayName comes from the CASE in QuerySqlEx. Only PayMentWay 1 and 2
                    // have labels; any other value yields NULL and therefore an empty string.
                    cInfo.PaymentWayName = dr["PaymentWayName"].ToString();
                    list.Add(cInfo);
                }
            }

            return list;
        }

        /// <summary>
        /// Shortcut that always loads the child lists as well.
        /// </summary>
        public ContractInfo GetModel(string id)
        {
            return GetModel(id, true);
        }
        /// <summary>
        /// 获取合同详细信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public ContractInfo GetModel(string id, bool includeDetails)
        {
            ContractInfo contract = null;

            // This reads only the header. Fields that DataReader2List fills, such as
            // PurchasePlanId, FactoryId, CategoryCode, DeductionRate and PaymentWay, are not set
            // here.
            sql = "select * from [contract] where ContractCode=@ContractCode";

            // A null id is sent as DBNull. The equality test against NULL matches no row, so the
            // method returns null.
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, new SqlParameter("@ContractCode", (object)id ?? DBNull.Value)))
            {
                // Only the first row is read. When no row exists, contract stays null.
                if (dr.Read())
                {
                    contract = new ContractInfo();
                    contract.Code = dr["ContractCode"].ToString();
                    contract.SupplierID = (int)dr["SupplierID"];
                    contract.SupplierName = dr["SupplierName"].ToString();
                    contract.AmountTopRate = (decimal)dr["AmountTopRate"];
                    contract.AmountBottomRate = (decimal)dr["AmountBottomRate"];
                    contract.TotalMoney = (decimal)dr["ContractTotalMoney"];
                    contract.BalanceMode = Convert.ToInt16(dr["BalanceMode"]);
                    contract.InTaxRate = (decimal)dr["InTaxRate"];
                    contract.GuaranteeDays = (int)dr["GuaranteeDays"];
                    contract.GuaranteeMoney = (decimal)dr["GuaranteeMoney"];
                    contract.PrePayMoney = (decimal)dr["PrePayMoney"];
                    // Subtracts 10 from the stored PayAfterDays and floors the result at zero, so
                    // a stored 40 becomes 30 and any stored value under 10 becomes 0.
                    // DataReader2List copies the column without this change.
                    contract.PayAfterDays = Convert.ToInt16(dr["PayAfterDays"]) >= 10 ? Convert.ToInt16(dr["PayAfterDays"]) - 10 : 0;
                    contract.Recorder = dr["Recorder"].ToString();
                    contract.RecordTime = Convert.ToDateTime(dr["RecordTime"]);
                    contract.RatifyFlag = Convert.ToInt16(dr["RatifyFlag"]);
                    contract.Ratifier = dr["Ratifier"].ToString();
                    contract.RatifyTime = (dr["RatifyTime"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["RatifyTime"]));
                    contract.ExecuteStatus = Convert.ToInt16(dr["ExecuteStatus"]);
                    contract.IsPurchaseFinished = Convert.ToBoolean(dr["IsPurchaseFinished"]);
                    contract.PurchaseFinishedDate = (dr["PurchaseFinishedDate"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["PurchaseFinishedDate"]));
                    //获取合同相应的供应商品牌id
                    contract.BrandId = dr["BrandId"] == DBNull.Value ? 0 : Convert.ToInt32(dr["BrandId"]);
                }
            }

            // Child lists load only when a contract was found, and each one is fetched by its own
            // query.
            if (includeDetails && contract != null)
            {
                GetDetails(contract);
            }

            return contract;
        }

        /// <summary>
        /// 查询合同的付款计划
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static List<ContractPayProjectInfo> PayProjectDataReader2List(IDataReader dr)
        {
            List<ContractPayProjectInfo> GPPList = new List<ContractPayProjectInfo>();
            // Disposes the reader it is given, so callers cannot use the reader afterwards.
            using (dr)
            {
                while (dr.Read())
                {
                    // PayModeId defaults to 1 when NULL. The other columns are cast directly and
                    // expect non-null values.
                    ContractPayProjectInfo Info = new ContractPayProjectInfo()
                    {

                        ShouldPayDate = Convert.ToDateTime(dr["ShouldPayDate"]),
                        ShouldPayRate = (decimal)dr["ShouldPayRate"],
                        ShouldPayMoney = (decimal)dr["ShouldPayMoney"],
                        Recorder = dr["Recorder"].ToString(),
                        RecordTime = Convert.ToDateTime(dr["RecordTime"]),
                        Ratifier = dr["Ratifier"].ToString(),
                        RatifyTime = (dr["RatifyTime"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["RatifyTime"])),
                        Comments = dr["Comments"].ToString(),
                        PayTypeId = (int)dr["PayTypeId"],
                        PayAfterDays = (int)dr["PayAfterDays"],
                        PayModeId = (dr["PayModeId"] != DBNull.Value ? (int)dr["PayModeId"] : 1),
                    };
                    GPPList.Add(Info);
                }
            }
            return GPPList;
        }

        /// <summary>
        /// 根据合同编号查询该合同的所有付款计划
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractPayProjectInfo> GetPayProject(string contractCode)
        {
            // Rows come back ordered by due date. A null code is sent as an empty string.
            sql = GetPayProjectSql;
            return PayProjectDataReader2List(SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)));
        }

        #endregion

        /// <summary>
        /// 查询合同的详细情况，包括采购列表，付款计划，条款详细等
        /// </summary>
        /// <param name="contract"></param>
        public void GetDetails(ContractInfo contract)
        {
            // Five separate queries fill PayProject, PurchaseProject, PurchaseProjectPlan,
            // TermDetail and Promotions. Each one replaces its list on the contract rather than
            // appending to it.
            GetPayProject(contract);
            // GetPurchaseProject reads ContractShowStaus and PurchasePlanId from the contract, so
            // those values must be set before this call.
            GetPurchaseProject(contract);
            GetPurchasePlan(contract);
            GetTerms(contract);
            GetPromotions(contract);//返点
        }

        /// <summary>
        /// 获取条款和付款明细
        /// </summary>
        /// <param name="contract"></param>
        public void GetTerms(ContractInfo contract)
        {
            // Starts from a new list, so calling GetTerms again does not duplicate terms.
            contract.TermDetail = new List<ContractTermDetailInfo>();
            sql = "select * from Contract_TermDetail where ContractCode=@ContractCode order by ShouldPayDate";
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contract.Code)))
            {
                while (dr.Read())
                {
                    ContractTermDetailInfo term = new ContractTermDetailInfo();
                    // SerialNo is the key that RatifyTerm and InsertTermGathering later use to
                    // address a term.
                    term.SerialNo = (int)dr["SerialNo"];
                    term.Term = new DictInfo();
                    term.Term.Id = (int)dr["TermNameID"];
                    term.ShouldPayDate = Convert.ToDateTime(dr["ShouldPayDate"]);
                    term.ShouldMoney = (decimal)dr["ShouldMoney"];
                    term.AlreadyMoney = (decimal)dr["AlreadyMoney"];
                    term.GatheringFlag = Convert.ToInt16(dr["GatheringFlag"]);
                    term.IsMinus = (bool)dr["IsMinus"];
                    // PayInfoSerialNo stays at its default when the column is NULL.
                    if (dr["PayInfoSerialNo"] != DBNull.Value)
                    {
                        term.PayInfoSerialNo = (int)dr["PayInfoSerialNo"];
                    }
                    term.Recorder = dr["Recorder"].ToString();
                    term.RecordTime = Convert.ToDateTime(dr["RecordTime"]);
                    term.Ratifier = dr["Ratifier"].ToString();
                    term.RatifyTime = (dr["RatifyTime"] == DBNull.Value ? (DateTime?)null : Convert.ToDateTime(dr["RatifyTime"]));
                    term.RatifyFlag = Convert.ToInt16(dr["RatifyFlag"]);
                    term.Comments = dr["Comments"].ToString();
                    // Each term keeps a reference back to the contract object that owns it.
                    term.Contract = contract;
                    contract.TermDetail.Add(term);
                }
            }
        }

        /// <summary>
        /// 获取付款计划
        /// </summary>
        /// <param name="contract"></param>
        public void GetPayProject(ContractInfo contract)
        {
            // The list is reset here, then replaced by the mapped result of the query.
            contract.PayProject = new List<ContractPayProjectInfo>();
            sql = GetPayProjectSql;
            contract.PayProject = PayProjectDataReader2List(SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contract.Code)));
        }

        /// <summary>
        /// 查询采购计划详情
        /// </summary>
        /// <param name="contract"></param>
        public void GetPurchasePlan(ContractInfo contract)
        {
            contract.PurchaseProjectPlan = new List<ContractPurchaseProjectInfo>();
            // Plan lines are joined to Clothes to fetch the product code as Code, and ordered by
            // arrival time, then AutoId.
            sql = @"SELECT cppp.*, c.ProductCode Code
                                            FROM Contract_Purchase_Project_plan cppp 
                                                JOIN Clothes c ON cppp.ProductCode = c.ClothesCode
                                            WHERE ContractCode=@ContractCode ORDER BY arrivetime, autoid";
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contract.Code)))
            {
                while (dr.Read())
                {
                    ContractPurchaseProjectInfo project = new ContractPurchaseProjectInfo();
                    // AutoId becomes ID, the key UpdatePlan uses. UpdatePlan treats ID -1 as a
                    // line that is not yet stored.
                    project.ID = (int)dr["AutoId"];
                    project.ProductCode = dr["ProductCode"].ToString();
                    project.ProductName = dr["ProductName"].ToString();
                    project.UnitPrice = (decimal)dr["UnitPrice"];
                    project.ArriveTime = Convert.ToDateTime(dr["ArriveTime"]);
                    project.Contract = contract;
                    project.Size = dr["Size"].ToString();
                    project.Code = dr["Code"].ToString();

                    project.Amount = (int)dr["Amount"];
                    project.ArrivedAmount = (int)dr["InStoreAmount"];
                    project.OnRoadAmount = (int)dr["OnRoadAmount"];
                    // ShowAmount is the quantity not yet in stock: Amount 100 with InStoreAmount
                    // 40 gives 60. UpdatePlan writes ShowAmount + ArrivedAmount back as the new
                    // Amount.
                    project.ShowAmount = project.Amount - project.ArrivedAmount;

                    // Lines with nothing left to arrive (ShowAmount 0 or less) are left out of
                    // PurchaseProjectPlan.
                    if (project.ShowAmount > 0)
                        contract.PurchaseProjectPlan.Add(project);
                }
            }
        }

        /// <summary>
        /// 获取采购列表
        /// </summary>
        /// <param name="contract"></param>
        public void GetPurchaseProject(ContractInfo contract)
        {
            contract.PurchaseProject = new List<ContractPurchaseProjectInfo>();

            // Status 2 selects FuncSelectRemainAmountForModify, which also receives the contract
            // code. Other states call FuncSelectRemainAmount with only the plan and product.
            if (contract.ContractShowStaus == 2)
            {
                sql = @"select cpp.ProjectId,cpp.ContractCode,cpp.SupplierID,cpp.ProductCode,cpp.ProductName,cpp.Size,
                         cpp.UnitPrice,cpp.Amount,cpp.ArriveTime,cpp.FactoryID,
                         dbo.FuncSelectRemainAmountForModify (@PurchasePlanId,cpp.ProductCode,cpp.ContractCode) as RemainAmount
                         from Contract_Purchase_Project cpp where ContractCode=@ContractCode order by arrivetime";
            }
            else
            {
                sql = @"select cpp.ProjectId,cpp.ContractCode,cpp.SupplierID,cpp.ProductCode,cpp.ProductName,cpp.Size,
                         cpp.UnitPrice,cpp.Amount,cpp.ArriveTime,cpp.FactoryID,
                         dbo.FuncSelectRemainAmount (@PurchasePlanId,cpp.ProductCode) as RemainAmount
                         from Contract_Purchase_Project cpp where ContractCode=@ContractCode order by arrivetime";
            }
            IList<string> purchaseDateList = new List<string>();

            IList<ContractPurchaseProjectInfo> clotheItem = new List<ContractPurchaseProjectInfo>();
            IList<ContractPurchaseProjectInfo> clotheAndDateItem = new List<ContractPurchaseProjectInfo>();

            // A null PurchasePlanId is sent to the remaining-amount function as an empty string.
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql,
                ContractCodeParameter(contract.Code),
                new SqlParameter("@PurchasePlanId", SqlDbType.VarChar) { Value = (object)contract.PurchasePlanId ?? string.Empty }))
            {
                while (dr.Read())
                {
                    ContractPurchaseProjectInfo project = new ContractPurchaseProjectInfo();
                    project.ProductCode = dr["ProductCode"].ToString();
                    project.ProductName = dr["ProductName"].ToString();
                    project.UnitPrice = (decimal)dr["UnitPrice"];
                    project.Amount = (int)dr["Amount"];
                    project.ArriveTime = Convert.ToDateTime(dr["ArriveTime"]);
                    project.Contract = contract;
                    project.Size = dr["Size"].ToString();
                    // RemainAmount keeps its default when the function returns NULL.
                    if (!string.IsNullOrEmpty(dr["RemainAmount"].ToString()))
                    {
                        project.RemainAmount = int.Parse(dr["RemainAmount"].ToString());
                    }
                    contract.PurchaseProject.Add(project);
                }
            }
        }
        /// <summary>
        /// 得到返点列表
        /// </summary>
        /// <param name="contract"></param>
        public void GetPromotions(ContractInfo contract)
        {
            List<ContractPromotionInfo> list = new List<ContractPromotionInfo>();
            // Column order matters because the mapping reads by ordinal: 0 PromotionId, 1
            // StartTime, 2 EndTime, 3 DeductionRate.
            sql = @"SELECT PromotionId,StartTime,EndTime,DeductionRate 
			FROM  ContractPromotion WHERE ContractCode=@ContractCode";
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contract.Code)))
            {
                while (dr.Read())
                {
                    ContractPromotionInfo promo = new ContractPromotionInfo
                    {
                        StartTime = dr.GetDateTime(1),
                        EndTime = dr.GetDateTime(2),
                        DeductionRate = dr.GetDecimal(3),
                    };
                    // The id goes through SetId, the same way InsertPromotions assigns it.
                    promo.SetId(dr.GetInt32(0));
                    list.Add(promo);
                }
            }
            // The list is assigned even when empty, so a contract without rebates gets an empty
            // list rather than null.
            contract.Promotions = list;
        }

        #region drop down

        /// <summary>
        /// 查询所有结算付款条件
        /// </summary>
        /// <returns></returns>
        public IList<DictInfo> GetTermDict(bool getValidOnly)
        {
            // getValidOnly adds TermNameStatus=1. ORDER BY is appended after any filter so the
            // clauses stay in valid order.
            sql = "select TermNameID,TermName from TermName ";
            if (getValidOnly)
            {
                sql += " where TermNameStatus=1";
            }
            sql += " order by TermNameID";
            return DataReader2DictList(SqlHelper.ExecuteReader(connString, CommandType.Text, sql));
        }

        /// <summary>
        /// Shared mapper for id-name lookups. Column 0 must be an int id and column 1 the display
        /// name, and the mapper disposes the reader.
        /// </summary>
        private static IList<DictInfo> DataReader2DictList(IDataReader dr)
        {
            IList<DictInfo> list = new List<DictInfo>();
            using (dr)
            {
                while (dr.Read())
                {
                    DictInfo dict = new DictInfo((int)dr[0], dr[1].ToString());
                    list.Add(dict);
                }
            }
            return list;
        }

        /// <summary>
        /// 付款方式
        /// </summary>
        /// <returns></returns>
        public IList<DictInfo> GetPayModeDict(bool getValidOnly)
        {
            // Same pattern as GetTermDict. string.Format places the optional Status=1 filter
            // before the ORDER BY.
            sql = string.Format("select PayModeID,PayModeName from PayModeName {0}  order by PayModeID", getValidOnly ? " where  Status=1" : "");
            return DataReader2DictList(SqlHelper.ExecuteReader(connString, CommandType.Text, sql));
        }
        /// <summary>
        /// 游览发票类型
        /// </summary>
        /// <returns></returns>
        public IList<DictInfo> GetInvoiceDict()
        {
            sql = "select InvoiceNameID,InvoiceName from InvoiceName  order by InvoiceNameID";
            return DataReader2DictList(SqlHelper.ExecuteReader(connString, CommandType.Text, sql));
        }
        #endregion

        #region 预付款
        /// <summary>
        /// 添加预付款
        /// </summary>
        /// <param name="payInfo"></param>
        /// <returns></returns>
        public bool AddPrepay(PrePayDetailInfo payInfo)
        {
            sql = "ProcPrePay_DetailInsertEx";
            // The parameters are discovered from ProcPrePay_DetailInsertEx, so indexes follow the
            // procedure's declared order. Index 7 is read back after execution.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            param[0].Value = payInfo.Contract.Code;
            param[1].Value = payInfo.Contract.SupplierID;
            param[2].Value = payInfo.Type;
            param[3].Value = payInfo.Money;
            param[4].Value = payInfo.Recorder;
            param[5].Value = payInfo.ChequeSerialNO;
            param[6].Value = payInfo.Remarks;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, param);
            // The output value is cast straight to bool, so the procedure's output must be a bit.
            return (bool)param[7].Value;
        }
        /// <summary>
        /// 添加预付款
        /// </summary>
        /// <param name="payInfo"></param>
        /// <returns></returns>
        public bool AddPrepayDetail(PrePayDetailInfo payInfo)
        {
            sql = "ProcPrePay_DetailInsert";
            SqlParameter result = new SqlParameter("@result", SqlDbType.Int, 20);
            result.Direction = ParameterDirection.Output;
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@ContractCode", payInfo.Contract.Code),
                new SqlParameter("@SupplierID", payInfo.Contract.SupplierID),
                new SqlParameter("@Type", payInfo.Type),
                new SqlParameter("@Money", payInfo.Money),
                new SqlParameter("@Recorder", payInfo.Recorder),
                new SqlParameter("@Cheque_SerialNo", payInfo.ChequeSerialNO),
                new SqlParameter("@remarks", payInfo.Remarks),
                result
            };
            // Runs on CurrentConnection instead of a new connection from connString. @result is an
            // int output, and any nonzero value counts as success.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, param);
            return Convert.ToBoolean(result.Value);
        }

        #endregion

        #region 预付款查询

        public decimal GetPrepayBalance(string contractCode)
        {
            sql = "select PrePayTotal from PrePay where ContractCode=@ContractCode";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, ContractCodeParameter(contractCode));
            // A missing PrePay row and a NULL total both give 0.
            return result != null && result != DBNull.Value ? Convert.ToDecimal(result) : 0;
        }

        /// <summary>
        /// 获取合同预付款信息,status的取值范围为[-1-4],-1表示全部,其他如下所示:
        /// 0:已保存
        /// 1:预付款审核通过
        /// 2:预付款结算单确认
        /// 3:预付款结算单审核
        /// 4:预付款结算单返还
        /// </summary>
        /// <param name="contract"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public IList<PrePayDetailInfo> GetPrepay(ContractInfo contract, int status)
        {
            IList<PrePayDetailInfo> details = new List<PrePayDetailInfo>();
            // Status -1 selects every row whose status is not -1, through the "!=" branch. Any
            // other value selects rows with exactly that status.
            if (status == -1)
            {
                sql = @"SELECT p.*, 
       s.CodeDesc StatusName, 
       isnull(am.AssureMoney, 0) AssureMoney   
FROM   PrePay_Detail p 
       JOIN statuscodeinfo s 
            ON  p.status = s.codeno 
            AND s.codetype = '合同结算状态' 
       LEFT JOIN 
       ( 
			SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.ContractCode 
			  FROM AssureMoney_Detail amd 
			GROUP BY amd.ContractCode 
       ) am ON am.ContractCode = p.ContractCode "
           + " where p.ContractCode=@ContractCode and status!='"
                    + status + "' order by recordTime";
            }
            else
            {
                sql = @"SELECT p.*, 
       s.CodeDesc StatusName, 
       isnull(am.AssureMoney, 0) AssureMoney   
FROM   PrePay_Detail p 
       JOIN statuscodeinfo s 
            ON  p.status = s.codeno 
            AND s.codetype = '合同结算状态' 
       LEFT JOIN 
       ( 
			SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.ContractCode 
			  FROM AssureMoney_Detail amd 
			GROUP BY amd.ContractCode 
       ) am ON am.ContractCode = p.ContractCode " 
				+ " where p.ContractCode=@ContractCode and status='" + status + "' order by recordTime";
            }

            // The query text travels through the sql field, which
            // PrePayDetailInfoDataReaderToIList executes. The contract code is the only parameter.
            PrePayDetailInfoDataReaderToIList(details, ContractCodeParameter(contract.Code));
            return details;
        }

        /// <summary>
        /// Overload for queries whose values are already written into the sql text.
        /// </summary>
        private void PrePayDetailInfoDataReaderToIList(IList<PrePayDetailInfo> prePayDetailList)
        {
            PrePayDetailInfoDataReaderToIList(prePayDetailList, new SqlParameter[0]);
        }

        private void PrePayDetailInfoDataReaderToIList(IList<PrePayDetailInfo> prePayDetailList, params SqlParameter[] commandParameters)
        {
            // Executes whatever the sql field holds at call time, so every caller assigns sql
            // immediately before calling.
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, commandParameters))
            {
                while (dr.Read())
                {
                    PrePayDetailInfo prepay = new PrePayDetailInfo();
                    // Each prepayment gets a fresh ContractInfo that holds only the code and
                    // supplier id.
                    prepay.Contract = new ContractInfo();
                    prepay.PrePayDetailId = (int)dr["PrepayDetailId"];
                    prepay.Contract.Code = dr["ContractCode"].ToString();
                    prepay.Contract.SupplierID = (int)dr["SupplierID"];
                    prepay.ContractNo = dr["ContractCode"].ToString();
                    prepay.Type = Convert.ToInt16(dr["Type"]);
                    prepay.Money = (decimal)dr["Money"];
                    prepay.Recorder = dr["Recorder"].ToString();
                    prepay.RecordTime = Convert.ToDateTime(dr["RecordTime"]);
                    prepay.ChequeSerialNO = (int)dr["Cheque_SerialNo"];
                    prepay.Remarks = dr["Remarks"].ToString();
                    prepay.StatusName = dr["StatusName"].ToString();
                    prepay.Status = dr["Status"].ToString();
                    if (dr["ApproveBy"] != DBNull.Value)
                    {
                        prepay.ApproveBy = dr["ApproveBy"].ToString();
                    }
                    if (dr["ApproveTime"] != DBNull.Value)
                    {
                        prepay.ApproveTime = Convert.ToDateTime(dr["ApproveTime"]);
                    }
                    // AssureMoney is the contract's total warranty amount from the grouped join,
                    // or 0 when there is none. Every prepayment row of the same contract shows the
                    // same total.
                    prepay.AssureMoney = (decimal)dr["AssureMoney"];
                    // payVerifyTime is read only when the result set has it. Here it can arrive
                    // only through p.*, so the check keeps the mapper working whether or not
                    // PrePay_Detail has such a column.
                    if (DataReaderExtension.IsContainsColumn(dr, "payVerifyTime")
                        && DBNull.Value != dr["payVerifyTime"])
                    {
                        prepay.PayVerifyTime = Convert.ToDateTime(dr["payVerifyTime"]);
                    }
                    prePayDetailList.Add(prepay);
                }
            }
        }
        /// <summary>
        /// 根据供应商ID获取预付款
        /// 2012-11-02质量金需求，关联查询了质保金
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public IList<PrePayDetailInfo> GetPrepayBySupplier(int supplierId, int status)
        {
            IList<PrePayDetailInfo> details = new List<PrePayDetailInfo>();
            sql = "select p.*,s.CodeDesc StatusName, isnull(am.AssureMoney, 0) AssureMoney from PrePay_Detail p join statuscodeinfo s on p.status = s.codeno and s.codetype = '合同结算状态' ";
            sql += "LEFT JOIN (SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.ContractCode FROM AssureMoney_Detail amd GROUP BY amd.ContractCode) am ON am.ContractCode = p.ContractCode ";
            // Supplier id and status are concatenated in as quoted literals. Results are sorted by
            // contract, then by record time.
            sql += " where supplierId ='" + supplierId + "' and status='" + status + "' order by ContractCode,recordTime";
            PrePayDetailInfoDataReaderToIList(details);
            return details;
        }
        /// <summary>
        /// 根据结算单编号获取预付款
        /// 2012-11-02质量金需求，关联查询了质保金
        /// </summary>
        /// <param name="payInfoId"></param>
        /// <returns></returns>
        public IList<PrePayDetailInfo> GetPrepayByPayInfoId(int payInfoId)
        {
            IList<PrePayDetailInfo> details = new List<PrePayDetailInfo>();
            // Only prepayments already linked to a PayInfo row with this serial number are
            // returned, because of the inner join.
            sql = @"select p.*,s.CodeDesc StatusName, isnull(am.AssureMoney, 0) AssureMoney from PrePay_Detail p 
                join statuscodeinfo s on p.status = s.codeno and s.codetype = '合同结算状态' 
                JOIN dbo.PayInfo AS ppi ON ppi.PayInfoSerialNo = p.PayInfoSerialNo
                LEFT JOIN (SELECT isnull(SUM(amd.[Money]),0) AssureMoney, amd.ContractCode FROM AssureMoney_Detail amd GROUP BY amd.ContractCode) am ON am.ContractCode = p.ContractCode 
                where ppi.PayInfoSerialNo='" + payInfoId + "'order by p.ContractCode,p.recordTime";
            PrePayDetailInfoDataReaderToIList(details);
            return details;
        }

        #endregion

        /// <summary>
        /// 合同能的付款情况，总金额，已付金额
        /// </summary>
        /// <param name="cInfo"></param>
        /// <returns></returns>
        public DataSet GetPaidRecord(ContractInfo cInfo)
        {
            sql = "ProcContractGetPaidRecord";

            SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@contractCode", cInfo.Code) };

            // Runs ProcContractGetPaidRecord on CurrentConnection and returns every result set in
            // the order the procedure produces them.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, sql, param);
        }

        /// <summary>
        /// 根据供应商查询其合同清单
        /// </summary>
        /// <param name="supplierId">供应商id</param>
        /// <returns>IList 合同列表</returns>
        public IList<ContractInfo> GetPurchaseContractBySupplier(int supplierId)
        {
            IList<ContractInfo> contractList = new List<ContractInfo>();
            // Excludes contracts with RatifyFlag 2 or ExecuteStatus 3. GetInt16 below requires
            // both flag columns to be smallint.
            sql = string.Format(@"select ContractCode,InTaxRate,AmountTopRate,RatifyFlag,ExecuteStatus
			from Contract where SupplierId={0} and RatifyFlag <> 2 and ExecuteStatus<>3", supplierId);
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql))
            {
                while (dr.Read())
                {
                    ContractInfo contractInfo = new ContractInfo()
                                                             {
                                                                 Code = dr[0].ToString(),
                                                                 InTaxRate = (decimal)dr[1],
                                                                 AmountTopRate = (decimal)dr[2],
                                                                 RatifyFlag = dr.GetInt16(3),
                                                                 ExecuteStatus = dr.GetInt16(4)
                                                             };
                    contractList.Add(contractInfo);
                }
            }
            return contractList;
        }

        /// <summary>
        /// 根据供应商查询其合同清单
        /// </summary>
        /// <param name="supplierId"></param>
        /// <returns></returns>
        public IList<ContractInfo> GetPurchaseContractByObtaTroSupplier(int supplierId)
        {
            IList<ContractInfo> contractList = new List<ContractInfo>();
            sql = string.Format(@"select ContractCode,InTaxRate,AmountTopRate,RatifyFlag,ExecuteStatus
			from Contract where SupplierId={0} and RatifyFlag <> 2 and ExecuteStatus<>3", supplierId);
            // Same query and mapping as GetPurchaseContractBySupplier, but run on fanKuconnString,
            // a separate connection string.
            using (IDataReader dr = SqlHelper.ExecuteReader(fanKuconnString, CommandType.Text, sql))
            {
                while (dr.Read())
                {
                    ContractInfo contractInfo = new ContractInfo()
                    {
                        Code = dr[0].ToString(),
                        InTaxRate = (decimal)dr[1],
                        AmountTopRate = (decimal)dr[2],
                        RatifyFlag = dr.GetInt16(3),
                        ExecuteStatus = dr.GetInt16(4)
                    };
                    contractList.Add(contractInfo);
                }
            }
            return contractList;
        }
        #region  结案核算

        /// <summary>
        /// 查询合同采购列表的不重复到货时间
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<string> GetPurchaseTimeList(string contractCode)
        {
            IList<string> PurchaseList = new List<string>();
            // Converting with style 120 into varchar(10) keeps only the yyyy-mm-dd part, so lines
            // arriving on the same day collapse into one entry. These strings are the @Date values
            // that GetPurchaseListByDate compares against.
            sql = @"select distinct convert(varchar(10),ArriveTime,120) from Contract_Purchase_Project 
where  ContractCode=@ContractCode  order by convert(varchar(10),ArriveTime,120)";
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)))
            {
                while (dr.Read())
                {
                    PurchaseList.Add(dr[0].ToString());
                }
            }
            return PurchaseList;
        }

        /// <summary>
        /// 查询合同采购列表的最晚到货时间
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public object GetMaxPurchaseTime(string contractCode)
        {
            object MaxDate;
            // A local sql variable is declared here, so the shared field is not touched. The
            // HAVING filter returns no row for an unknown contract, and ExecuteScalar then yields
            // null.
            string sql = @"select convert(varchar(10),max(ArriveTime),120) from Contract_Purchase_Project 
group by ContractCode having  ContractCode=@ContractCode ";
            MaxDate = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, ContractCodeParameter(contractCode));
            return MaxDate;
        }

        /// <summary>
        /// 合同向供应商采购的产品列表——用于结案核算
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="date"></param>
        /// <returns></returns>
        public IList<PurchaseDetailInfo> GetPurchaseListByDate(string contractCode, string date)
        {
            IList<PurchaseDetailInfo> purchaseList = new List<PurchaseDetailInfo>();
            sql = GetPurchaseListByDateSql;
            // @Date must use the same yyyy-mm-dd text GetPurchaseTimeList returns, because the SQL
            // compares the converted ArriveTime as a string.
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql,
                ContractCodeParameter(contractCode),
                new SqlParameter("@Date", SqlDbType.VarChar) { Value = (object)date ?? string.Empty }))
            {
                while (dr.Read())
                {
                    // Ordinals follow the select list: Size is turned into a string, while Amount,
                    // UnitPrice and InTaxRate are cast directly.
                    PurchaseDetailInfo purchase = new PurchaseDetailInfo(dr[0].ToString(), dr[1].ToString(), dr[2].ToString(), dr[3].ToString(), (int)dr[4],
                        (decimal)dr[5], (decimal)dr[6], dr[7].ToString());
                    purchaseList.Add(purchase);
                }
            }
            return purchaseList;
        }

        /// <summary>
        /// 合同向供应商采购的产品列表——用于结案核算
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<PurchaseDetailInfo> GetPurchaseList(string contractCode)
        {
            IList<PurchaseDetailInfo> purchaseList = new List<PurchaseDetailInfo>();
            sql = GetPurchaseListSql;
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)))
            {
                while (dr.Read())
                {
                    PurchaseDetailInfo purchase = new PurchaseDetailInfo(dr[0].ToString(), dr[1].ToString(), dr[2].ToString(), dr[3].ToString(), (int)dr[4],
                        (decimal)dr[5], (decimal)dr[6], dr[7].ToString());
                    purchaseList.Add(purchase);
                }
            }
            return purchaseList;
        }

        /// <summary>
        /// 合同采购完成
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="checkPayment"></param>
        /// <returns></returns>
        public bool Finish(string contractCode, bool checkPayment)
        {
            //判断是否有未完成的采购
            sql = "select count(*) from Purchase where hetong=@ContractCode and status>=0 and status<2";
            // Any purchase order for the contract in status 0 or 1 blocks finishing. The method
            // then returns false without changing anything.
            if (Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, ContractCodeParameter(contractCode))) > 0)
            {
                return false;
            }
            // The IsPurchaseFinished=0 guard makes a second call update no row, so it returns
            // false. On success ExecuteStatus becomes 2 and the finish time is stamped.
            sql = @"update Contract set IsPurchaseFinished=1,ExecuteStatus=2,PurchaseFinishedDate=getdate() 
            where contractCode=@ContractCode and IsPurchaseFinished=0";
            int count = SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, ContractCodeParameter(contractCode));
            if (count == 0)
            {
                return false;
            }
            // ProcContractFinish runs only when checkPayment is true. It is a separate command
            // after the update, with no transaction around the two.
            if (checkPayment)
            {
                sql = "ProcContractFinish";
                SqlParameter[] param = new SqlParameter[] { 
                new SqlParameter("@contractCode", SqlDbType.VarChar,50) };
                param[0].Value = contractCode;
                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, param);
            }
            return true;
        }
        #endregion
        /// <summary>
        /// 查询发起付款的条款项
        /// </summary>
        /// <returns></returns>
        public IList<ContractTermDetailInfo> GetUnpayTerms(string contractCode)
        {
            IList<ContractTermDetailInfo> termList = new List<ContractTermDetailInfo>();
            // Offers only ratified terms whose GatheringFlag is below 2, earliest due date first.
            sql = "select * from Contract_TermDetail where ContractCode=@ContractCode and RatifyFlag=1 and GatheringFlag<2  order by ShouldPayDate";

            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)))
            {
                while (dr.Read())
                {
                    ContractTermDetailInfo term = new ContractTermDetailInfo();
                    term.SerialNo = (int)dr["SerialNo"];
                    term.Term = new DictInfo();
                    term.Term.Id = (int)dr["TermNameID"];
                    term.ShouldPayDate = Convert.ToDateTime(dr["ShouldPayDate"]);
                    term.ShouldMoney = (decimal)dr["ShouldMoney"];
                    term.AlreadyMoney = (decimal)dr["AlreadyMoney"];
                    term.Comments = dr["Comments"].ToString();
                    termList.Add(term);
                }
            }
            return termList;
        }

        /// <summary>
        /// 获取已审核的条款项——付款流程中的付款列表
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractTermDetailInfo> GetRatifiedTerms(string contractCode)
        {
            IList<ContractTermDetailInfo> termList = new List<ContractTermDetailInfo>();
            // Returns every ratified term whatever its GatheringFlag, and also maps IsMinus and
            // PayInfoSerialNo.
            sql = "select * from Contract_TermDetail where ContractCode=@ContractCode and RatifyFlag=1   order by ShouldPayDate";

            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)))
            {
                while (dr.Read())
                {
                    ContractTermDetailInfo term = new ContractTermDetailInfo();
                    term.SerialNo = (int)dr["SerialNo"];
                    term.Term = new DictInfo();
                    term.Term.Id = (int)dr["TermNameID"];
                    term.ShouldPayDate = Convert.ToDateTime(dr["ShouldPayDate"]);
                    term.ShouldMoney = (decimal)dr["ShouldMoney"];
                    term.AlreadyMoney = (decimal)dr["AlreadyMoney"];
                    term.IsMinus = (bool)dr["IsMinus"];
                    if (dr["PayInfoSerialNo"] != DBNull.Value)
                    {
                        term.PayInfoSerialNo = (int)dr["PayInfoSerialNo"];
                    }
                    term.Comments = dr["Comments"].ToString();
                    termList.Add(term);
                }
            }
            return termList;
        }

        /// <summary>
        /// 获取已付款流水记录
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ContractTermGatheringInfo> GetGatherdTerms(string contractCode)
        {
            IList<ContractTermGatheringInfo> termList = new List<ContractTermGatheringInfo>();
            // The inner joins to InvoiceName and PayModeName drop any payment whose invoice or
            // pay-mode id has no match in those tables.
            sql = "SELECT  TermDetail_SerialNo,p.PayModeID,PayModeName,p.InvoiceNameID,InvoiceName,InvoiceNo,\r\n" +
            "p.ShouldMoney,p.AlreadyMoney,p.ThisMoney,ChequeSerialNo,p.Recorder,p.RecordTime,p.Comments \r\n" +
            "FROM Contract_TermPayDetail  p \r\n" +
            "inner join Contract_TermDetail t on p.TermDetail_SerialNo=SerialNo\r\n" +
            "inner join InvoiceName iv on p.InvoiceNameID=iv.InvoiceNameID \r\n" +
            "inner join PayModeName pm on p.PayModeID=pm.PayModeID\r\n" +
            "where t.ContractCode=@ContractCode";
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)))
            {
                while (dr.Read())
                {
                    ContractTermGatheringInfo term = new ContractTermGatheringInfo();
                    term.Term = new ContractTermDetailInfo();
                    term.Term.SerialNo = (int)dr["TermDetail_SerialNo"];
                    term.PayMode = new DictInfo((int)dr["PayModeID"], dr["PayModeName"].ToString());
                    // InvoiceNameID is parsed from its string form, so any integer column type
                    // maps to int.
                    term.InvoiceType = new DictInfo(int.Parse(dr["InvoiceNameID"].ToString()), dr["InvoiceName"].ToString());
                    term.InvoiceNo = dr["InvoiceNo"].ToString();
                    term.Term.ShouldMoney = (decimal)dr["ShouldMoney"];
                    term.AlreadyMoney = (decimal)dr["AlreadyMoney"];
                    term.ThisMoney = (decimal)dr["ThisMoney"];
                    // A NULL ChequeSerialNo becomes 0.
                    term.ChequeSerialNo = dr["ChequeSerialNo"] != DBNull.Value ? (int)dr["ChequeSerialNo"] : 0;
                    term.Recorder = dr["Recorder"].ToString();
                    term.RecordTime = Convert.ToDateTime(dr["RecordTime"]);
                    term.Comments = dr["Comments"].ToString();
                    termList.Add(term);
                }
            }
            return termList;
        }

        #region 付款记录

        /// <summary>
        /// 增加付款记录
        /// </summary>
        /// <param name="ck"></param>
        public void AddCheque(ChequeInfo ck, decimal prepay)
        {
            sql = "ProcChequeInsert";
            // Indexes follow ProcChequeInsert's declared parameters. Positions 0 to 8 are inputs,
            // ending with the prepay amount, and position 9 is read back afterwards.
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            param[0].Value = ck.Paymode.Id;
            param[1].Value = ck.Contract.Code;
            param[2].Value = ck.Contract.SupplierID;
            param[3].Value = ck.ChequeNo;
            param[4].Value = ck.ChequeDate;
            param[5].Value = ck.ShouldMoney;
            param[6].Value = ck.RealMoney;
            param[7].Value = ck.Recorder;
            param[8].Value = prepay;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, param);
            // The new cheque's serial number is written back onto ck for the caller.
            ck.SerialNo = (int)param[9].Value;

        }

        /// <summary>
        /// 查询合同的付款记录
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public IList<ChequeInfo> GetChequeRecord(string contractCode)
        {
            IList<ChequeInfo> cList = new List<ChequeInfo>();
            // The left join keeps cheques whose PayMode has no PayModeName row. isnull gives those
            // the prepayment label.
            sql =
@"SELECT  ChequeSerialNo,c.PayMode,isnull(PaymodeName,'预付款') as PaymodeName,ChequeNo,ChequeDate,
ShouldMoney,RealMoney,c.Recorder,c.RecordTime 
FROM Cheque c 
left outer join PayModeName p on c.PayMode=p.PayModeId where ContractCode=@ContractCode";
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)))
            {
                while (dr.Read())
                {
                    ChequeInfo c = new ChequeInfo();
                    c.SerialNo = (int)dr[0];
                    c.Paymode = new DictInfo((int)dr[1], dr[2].ToString());
                    c.ChequeNo = dr[3].ToString();
                    c.ChequeDate = Convert.ToDateTime(dr[4]);
                    c.ShouldMoney = (decimal)dr[5];
                    c.RealMoney = (decimal)dr[6];
                    c.Recorder = dr[7].ToString();
                    c.RecordTime = Convert.ToDateTime(dr[8]);
                    cList.Add(c);
                }
            }
            return cList;
        }

        #endregion

        /// <summary>
        /// 检查合同是否已经生成了采购
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public bool HasPurchase(string contractCode)
        {
            sql = HasPurchaseSql;
            // The batch selects 1 when any purchase for the contract has a status other than -1,
            // and 0 otherwise. Convert.ToBoolean turns that into true or false.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)));
        }

        public void WriteLog(string contractCode, string oper, string desp)
        {
            SqlParameter[] param = new SqlParameter[3];
            // The names are given without the @ prefix, and the declared sizes (20, 20, 200) bound
            // the values sent.
            param[0] = new SqlParameter("ContractCode", SqlDbType.VarChar, 20);
            param[0].Value = contractCode;
            param[1] = new SqlParameter("Oper", SqlDbType.VarChar, 20);
            param[1].Value = oper;
            param[2] = new SqlParameter("Desp", SqlDbType.VarChar, 200);
            param[2].Value = desp;
            // LogTime is not supplied by this insert. GetLogs reads these rows back, and
            // IsLatestUpdateMan checks the newest one.
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, WriteLogSql, param);
        }

        public IList<ContractLogInfo> GetLogs(string contractCode)
        {
            sql = GetLogsSql;
            List<ContractLogInfo> list = new List<ContractLogInfo>();
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)))
            {
                while (dr.Read())
                {
                    ContractLogInfo info = new ContractLogInfo();
                    info.LogId = (int)dr["LogId"];
                    // ContractCode is filled from the argument rather than read from the row.
                    info.ContractCode = contractCode;
                    info.Oper = dr["Oper"].ToString();
                    info.Desp = dr["Desp"].ToString();
                    info.LogTime = Convert.ToDateTime(dr["LogTime"]);
                    list.Add(info);
                }
            }
            return list;
        }
        /// <summary>
        /// Sums column 1 (RealMoney) over every cheque row, so rows of 100 and 250.50 give totalSum
        /// 350.50. With no rows the table is empty and totalSum stays 0.
        /// </summary>
        public DataTable GetPaidRecord(string contractCode, out decimal totalSum)
        {
            sql = GetPaidRecordSql;
            DataTable table = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, ContractCodeParameter(contractCode)).Tables[0];
            totalSum = 0;
            decimal account;
            foreach (DataRow row in table.Rows)
            {
                account = (decimal)row[1];

                totalSum = totalSum + account;
            }
            return table;
        }

        /// <summary>
        /// 合同未付款统计表
        /// 2012-11-28 需求调整，删除了“返款未核销”，将“未冲账返款金额”调整至此表中
        /// </summary>
        /// <returns>返回未跨月的合同 {0}合同编号、{1}供应商编号、{2}供应商名称、{3}合同总价、{4}到货总价、
        ///          {5}已付款金额、{6}产品类别、{7}账期天数、{8}付款方式、{9}流转中款项、{10}返厂金额、 
        ///          {11}应付账款、{12}运费、{13}借贷方情况(已到账期的金额)、{14}质保金、{15}合同扣款、{16}已核销扣款</returns>
        private static DataTable CreateContractUncompletedPaymentTable()
        {
            // Builds eighteen columns. Those given only a name default to string, including the
            // account-period column that gets a day suffix and the last five.
            DataTable table = new DataTable()
            {
                Columns = { 
				"合同编号" ,
				"供应商代码" ,
				"供应商名称" ,
				{ "合同总价",typeof( decimal) },
				{ "到货总价" ,typeof( decimal)} ,
				{ "已付款金额" ,typeof( decimal)},
                "产品类别",
				{ "帐期天数",typeof( string)} ,
				"付款方式" ,
                {"流转中款项" ,typeof( decimal) }, 
				{ "返厂金额" ,typeof( decimal)},
				{ "应付账款" ,typeof( decimal)},
                {"运费" ,typeof( decimal) }, 
				{"已到账期金额" } ,
                {"质保金" }, 
				{"合同扣款" } ,
                {"已核销扣款" }, 
				"备注"
			}
            };
            return table;
        }

        /// <summary>
        /// 合同未付款统计表
        /// </summary>
        /// <returns>返回未跨月的合同 {0}合同编号、{1}供应商编号、{2}供应商名称、{3}合同总价、{4}到货总价、
        ///          {5}已付款金额、{6}产品类别、{7}账期天数、{8}付款方式、{9}流转中款项、{10}返厂金额、 
        ///          {11}应付账款、{12}运费、{13}借贷方情况(已到账期的金额)、{14}质保金、{15}合同扣款、{16}已核销扣款</returns>
        public DataTable StatCurrentUncompletedPayment(string strEmployeeNo)
        {
            DataSet ds;
            // An empty employee number runs the unfiltered procedure. Any other value, null
            // included, runs the per-employee procedure with that value as its first parameter.
            if (strEmployeeNo == string.Empty)
            {
                sql = "ProcContractFinanceStatEx_new2";
                ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql);
            }
            else
            {
                sql = "ProcContractFinanceStatEx2_new2";
                SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                param[0].Value = strEmployeeNo;
                ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, param);
            }
            // The output table has a fixed shape. Each row of result table 0 is copied in, and
            // some columns are then recomputed.
            DataTable newTable = CreateContractUncompletedPaymentTable();
            using (ds)
            {
                string oldCode = string.Empty;
                // The copy loop indexes the output row by source position, so table 0 must not
                // have more columns than the output table.
                int tableColumnsCount = ds.Tables[0].Columns.Count;
                int i = 0;
                bool flag;
                foreach (DataRow row in ds.Tables[0].Rows)
                {
                    object[] tableRowValue = new object[newTable.Columns.Count];
                    int jm;
                    // Source columns are copied position for position. Column 7 gets the day
                    // suffix appended, so 30 becomes "30天".
                    for (jm = 0; jm < tableColumnsCount; jm++)
                    {
                        if (jm == 7)
                        {
                            tableRowValue[jm] = row[jm].ToString() + "天";
                        }
                        else
                        {
                            tableRowValue[jm] = row[jm];
                        }
                    }
                    // Columns 4 and 5 are read as decimals, with NULL or a non-decimal value
                    // treated as 0. They feed the computed difference below.
                    decimal thisDeductPrice = (row[4] as decimal? ?? 0);
                    decimal thisBill = (row[5] as decimal? ?? 0);
                    int supplierId = (int)row["SupplierId"]; //供应商代码

                    // Rows are grouped by contract code in source order. Only the first row of a
                    // contract gets the recomputed columns; later rows of the same contract keep
                    // their copied values, with code and supplier blanked.
                    if (oldCode != row[0].ToString())
                    {
                        // i holds the supplier of the previous contract group, so flag is true
                        // only when a contract starts a new supplier run. i starts at 0, so a
                        // supplier id of 0 on the first row leaves flag false.
                        flag = !(i == supplierId);
                        if (!(i == supplierId))
                        {
                            i = supplierId;
                        }
                        oldCode = row[0].ToString();

                        decimal temp = 0;
                        // Table 1 supplies an in-transit amount per contract: the second column of
                        // the first matching row, or 0 when no row matches.
                        DataRow[] rows = ds.Tables[1].Select(string.Format("ContractCode='{0}'", oldCode));
                        if (rows.Length > 0)
                        {
                            temp = (decimal)rows[0][1];
                        }
                        decimal realContractPrice = 0;
                        // Table 2 supplies one amount per supplier. It is written only on that
                        // supplier's first contract row, so it is not repeated.
                        DataRow[] priceRows = ds.Tables[2].Select("SupplierId=" + supplierId + "");
                        if (priceRows.Length > 0)
                        {
                            realContractPrice = (decimal)priceRows[0][1];
                        }

                        // Computed columns are placed relative to the source column count. With 14
                        // source columns, jm is 11 and the writes land at positions 9 to 16.
                        jm = tableColumnsCount - 3;
                        //合同总价
                        tableRowValue[jm - 2] = row["ForPayPrice"];
                        //流转中款项
                        tableRowValue[jm - 1] = temp;
                        var form_pay = Convert.ToDecimal(row["ForPayPrice"]);

                        // Column 4 minus column 5 minus the in-transit amount; for example 1000 -
                        // 300 - 200 = 500.
                        tableRowValue[jm] = thisDeductPrice - thisBill - temp;

                        //返厂金额
                        if (flag)
                        {
                            tableRowValue[jm + 1] = realContractPrice;
                        }
                        else
                        {
                            tableRowValue[jm + 1] = 0;
                        }

                        tableRowValue[jm + 2] = row["TermPayAfterDays"];
                        //质保金
                        tableRowValue[jm + 3] = row["AssureMoney"];
                        //合同扣款
                        tableRowValue[jm + 4] = row["BillSum"];
                        //已核销扣款
                        tableRowValue[jm + 5] = row["UsedBillSum"];
                    }
                    else
                    {
                        // Repeat rows of a contract show a blank code and supplier, so the report
                        // reads as one group.
                        tableRowValue[0] = string.Empty;
                        tableRowValue[1] = string.Empty;
                    }
                    newTable.Rows.Add(tableRowValue);
                }
            }
            return newTable;
        }

        /// <summary>
        /// 供应商未付款统计表
        /// </summary>
        /// <returns>返回未跨月的合同 {0}合同编号、{1}供应商编号、{2}供应商名称、{3}合同总价、{4}到货总价、
        ///          {5}已付款金额、{6}产品类别、{7}账期天数、{8}付款方式、{9}流转中款项、{10}返厂金额、 
        ///          {11}应付账款、{12}运费、{13}借贷方情况(已到账期的金额)、{14}返厂金额未核销部分、{15}发票余额、{16}扣款未核销部分</returns>
        public DataTable StatCurrentUncompletedPaymentBySupplier(string strEmployeeNo)
        {
            // Returns the first result set unchanged. The empty-string check picks the unfiltered
            // or per-employee procedure, as in StatCurrentUncompletedPayment.
            if (strEmployeeNo == string.Empty)
            {
                sql = "ProcSupplierFinanceStatEx_new2";
                DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql).Tables[0];
                return dt;
            }
            else
            {
                sql = "ProcSupplierFinanceStatEx2_new2";
                SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
                param[0].Value = strEmployeeNo;
                DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, param).Tables[0];
                return dt;
            }
        }

        /// <summary>
        /// 获取付款通知单需要打印的内容
        /// </summary>
        /// <param name="payNoticeId"></param>
        /// <returns></returns>
        public DataSet GetPayNoticePrintData(int payNoticeId, out decimal invoiceBalance, out decimal backSum, out decimal deductSum, out string payPlan)
        {
            sql = "ProcContractGetPrintingInfo";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            param[0].Value = payNoticeId;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, param);

            // Output parameters 1 to 4 are read after ExecuteDataset returns. The decimal casts
            // need the procedure to set all three amounts.
            invoiceBalance = (decimal)param[1].Value;
            backSum = (decimal)param[2].Value;
            deductSum = (decimal)param[3].Value;
            payPlan = param[4].Value.ToString();

            return ds;
        }

        /// <summary>
        /// 获取财务付款通知单打印信息
        /// </summary>
        public DataSet GetPayNoticePrintData(int payNoticeId)
        {
            // Overload without output values, which runs ProcContractPayInfoPrint instead.
            sql = "ProcContractPayInfoPrint";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            param[0].Value = payNoticeId;
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, param);

            return ds;
        }

        /// <summary>
        /// 预付款的通用打印格式查询
        /// </summary>
        /// <param name="prePayDetailId"></param>
        /// <returns></returns>
        public DataSet PrintPrePay(int prePayDetailId)
        {
            sql = "ProcContractPrePayPrint";
            SqlParameter[] param = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            param[0].Value = prePayDetailId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, param);
        }

        /// <summary>
        /// 审核预付款
        /// </summary>
        /// <param name="prePayDetailId"></param>
        /// <param name="staffName"></param>
        /// <param name="status"></param>
        public bool ApproveOrCancell(int prePayDetailId, string staffName, int status)
        {
            sql = "ProcPrePay_DetailEdit";
            SqlParameter result = new SqlParameter("@result", SqlDbType.Int, 20);
            result.Direction = ParameterDirection.Output;
            SqlParameter[] param = new SqlParameter[] {
                new SqlParameter("@PrePayDetailId", prePayDetailId),
                new SqlParameter("@Oper", staffName),
                new SqlParameter("@Status", status),
                result
            };
            // Same convention as AddPrepayDetail: it runs on CurrentConnection and reports success
            // when @result is nonzero.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, param);
            return Convert.ToBoolean(result.Value);
        }

        /// <summary>
        /// 供应商对账单审核后账务通知单生成之前
        ///     预付款结算单里确认结算单
        /// </summary>
        /// <param name="prePayDetail">预付款ID列表的字符串</param>
        /// <param name="payInfoId">账务通知单ID</param>
        public void SettleBalanceConfirm(List<string> prePayDetail, int payInfoId)
        {
            // {0} receives the id list formatted by ValueArrayToQueryString for the IN clause, and
            // {1} the notice id. Only rows in status 4 move to status 2 and get linked to the
            // notice.
            sql = " UPDATE PrePay_Detail SET \r\n   status=2,PayInfoSerialNo='{1}' WHERE PrepayDetailId in ({0}) and status = 4";
            sql = string.Format(sql, Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(prePayDetail), payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商对账单审核后账务通知单生成之前
        ///     质保金结算单里确认结算单
        /// </summary>
        /// <param name="assureMoneyDetail">质保金ID列表的字符串</param>
        /// <param name="payInfoId">账务通知单ID</param>
        public void SettleBalanceConfirmByAssureMoney(List<string> assureMoneyDetail, int payInfoId)
        {
            // Listed warranty rows move to status 2 and are linked to the notice, whatever their
            // current status.
            sql = " UPDATE AssureMoney_Detail SET \r\n   status=2, PayInfoSerialNo='{1}' WHERE AssureMoneyId in ({0})";
            sql = string.Format(sql, Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(assureMoneyDetail), payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// 质保金抵扣预付款，创建预付款
        ///     质保金结算单里确认结算单类型处理
        /// </summary>
        /// <param name="assureMoneyDetail">质保金ID列表的字符串</param>
        public void SettleBalanceConfirmByAssureMoneyForPrepayCreate(List<string> assureMoneyDetail)
        {
            // Sets the listed warranty rows to PayType 2, which GetAssureMoneyDetail labels as
            // warranty money offset against a prepayment.
            sql = " UPDATE AssureMoney_Detail SET PayType=2 WHERE AssureMoneyId in ({0})";
            sql = string.Format(sql, Selnotec.ERP.Common.Data.Common.ValueArrayToQueryString(assureMoneyDetail));
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商对账单审核后账务通知单生成之前
        ///     预付款结算单里审核通过
        /// </summary>
        /// <param name="payInfoId">账务通知单ID</param>
        public void SettleBalanceApprove(int payInfoId)
        {
            // Moves prepayment rows linked to the notice from status 2 to 3. Rows in any other
            // state are untouched.
            sql = " UPDATE PrePay_Detail SET \r\n   status=3 WHERE PayInfoSerialNo = {0} and status = 2";
            sql = string.Format(sql, payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商对账单审核后账务通知单生成之前
        ///     质保金预付款结算单里审核通过
        /// </summary>
        /// <param name="payInfoId">账务通知单ID</param>
        public void SettleBalanceApproveByAssureMoney(int payInfoId)
        {
            // Moves warranty rows linked to the notice to status 1, without checking their current
            // status.
            sql = " UPDATE AssureMoney_Detail SET \r\n   status=1 WHERE PayInfoSerialNo = {0}";
            sql = string.Format(sql, payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商对账单审核后账务通知单生成之前
        ///     预付款结算单里取消确认结算单
        /// </summary>
        /// <param name="payInfoId">账务通知单ID</param>
        public void SettleBalanceDefault(int payInfoId)
        {
            // Undoes SettleBalanceConfirm: rows still in status 2 go back to 4 and lose their
            // notice link, which is set to NULL.
            sql = " UPDATE PrePay_Detail SET \r\n   Status=4,PayInfoSerialNo= null WHERE PayInfoSerialNo = {0} and status = 2";
            sql = string.Format(sql, payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// 供应商对账单审核后账务通知单生成之前
        ///     质保金结算单里取消确认结算单
        /// </summary>
        /// <param name="payInfoId">账务通知单ID</param>
        public void SettleBalanceDefaultByAssureMoney(int payInfoId)
        {
            // Undo for warranty rows: status returns to 0, and the link is reset to 0 rather than
            // NULL.
            sql = " UPDATE AssureMoney_Detail SET \r\n   Status=0,PayInfoSerialNo= 0 WHERE PayInfoSerialNo = {0}";
            sql = string.Format(sql, payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
        }

        /// <summary>
        /// 是否操作人和最后一次操作人是同一个
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="staffName"></param>
        public bool IsLatestUpdateMan(string contractCode, string staffName)
        {
            // Reads the operator of the contract's newest log entry, the one with the highest
            // LogId.
            sql = "select top 1 oper from ContractLog where ContractCode=@ContractCode order by LogId desc";
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, ContractCodeParameter(contractCode));
            if (result == null) return false;
            // Returns false when there is no log entry. Otherwise this is an ordinal,
            // case-sensitive string match, so "A" and "a" differ.
            return object.Equals(staffName, result);
        }

        #region 采购计划管理

        /// <summary>
        /// 修改采购计划
        /// </summary>
        /// <param name="contract"></param>
        public void UpdatePlan(ContractInfo contract, IList<ContractPurchaseProjectInfo> lstDeleted)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    // Nothing is written unless the plan is flagged as changed, but the
                    // transaction is still committed.
                    if (contract.PurchaseProjectPlanChanged)
                    {
                        string delsql = "DELETE FROM Contract_Purchase_Project_Plan WHERE AutoId = {0}";
                        ContractPurchaseProjectInfo projectInfo;

                        foreach (ContractPurchaseProjectInfo temp in lstDeleted)
                        {
                            projectInfo = temp;
                            // Removed lines with ID -1 were never stored and are ignored. A stored
                            // line with nothing in stock is deleted, while one with stock is kept
                            // and cut to its ArrivedAmount; for example, 40 arrived leaves a row
                            // of Amount 40.
                            if (projectInfo.ID != -1 && projectInfo.ArrivedAmount == 0)
                            {
                                sql = string.Format(delsql, projectInfo.ID);
                                SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql);
                            }
                            else if (projectInfo.ID != -1 && projectInfo.ArrivedAmount != 0) //在库数量不为0 不删除更新数量
                            {
                                UpdatePurchaseProjectPlan(projectInfo, projectInfo.ArrivedAmount, tran);
                            }
                        }
                        foreach (ContractPurchaseProjectInfo temp in contract.PurchaseProjectPlan)
                        {
                            projectInfo = temp;
                            // Lines with ID -1 are inserted with ShowAmount as their Amount.
                            // Stored lines get Amount = ShowAmount + ArrivedAmount, so 60 still
                            // due plus 40 arrived gives 100, reversing the subtraction in
                            // GetPurchasePlan.
                            if (projectInfo.ID == -1)
                            {
                                InsertPurchaseProjectPlan(contract, projectInfo, tran);
                            }
                            else if (projectInfo.ID != -1)
                            {
                                UpdatePurchaseProjectPlan(projectInfo, projectInfo.ShowAmount + projectInfo.ArrivedAmount, tran);
                            }
                        }
                        // Once every line is written, ProcContract_Purchase_Project_PlanManage
                        // runs on the same transaction, so it sees the new plan and rolls back
                        // with it.
                        SetPurchaseProjectPlan(contract.Code, tran);
                    }
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }
        /// <summary>
        /// 修改行项目
        /// </summary>
        /// <param name="projectPlanInfo"></param>
        /// <param name="amount">数量</param>
        /// <param name="tran"></param>
        private void UpdatePurchaseProjectPlan(ContractPurchaseProjectInfo projectPlanInfo, int amount, SqlTransaction tran)
        {
            // The amount and UnitPrice go into the text through string.Format. ArriveTime is cut
            // to its date and written as midnight.
            string updatesql = "UPDATE Contract_Purchase_Project_Plan SET Amount = {0}, UnitPrice = {1}, ArriveTime='{2}' WHERE AutoId = {3}";

            sql = string.Format(updatesql, amount, projectPlanInfo.UnitPrice, projectPlanInfo.ArriveTime.Date.ToString("yyyy-MM-dd HH:mm:ss"), projectPlanInfo.ID);
            SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql);
        }


        /// <summary>
        /// 插入采购计划
        /// </summary>
        private void InsertPurchaseProjectPlan(ContractInfo contract, SqlTransaction tran)
        {
            if (contract.PurchaseProjectPlan != null && contract.PurchaseProjectPlan.Count > 0)
            {
                sql = "ProcContract_Purchase_Project_PlanInsert";
                // Builds a fresh parameter list per call, then reassigns the values for each plan
                // line.
                List<SqlParameter> paraList = GetParametersOfPlanInsert();
                //传入参数赋值
                foreach (ContractPurchaseProjectInfo projectInfo in contract.PurchaseProjectPlan)
                {
                    paraList[0].Value = contract.Code;
                    paraList[1].Value = contract.SupplierID;
                    paraList[2].Value = projectInfo.ProductCode;
                    paraList[3].Value = projectInfo.ProductName;
                    paraList[4].Value = projectInfo.UnitPrice;
                    // This overload stores Amount as given, with ArrivedAmount as the in-store
                    // amount.
                    paraList[5].Value = projectInfo.Amount;
                    paraList[6].Value = projectInfo.ArriveTime.Date;
                    paraList[7].Value = projectInfo.Size;
                    paraList[8].Value = projectInfo.ArrivedAmount;
                    SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, paraList.ToArray());
                }
            }
        }
        /// <summary>
        /// 插入存储过程参数
        /// </summary>
        /// <returns></returns>
        private List<SqlParameter> GetParametersOfPlanInsert()
        {
            // Builds the nine parameters for ProcContract_Purchase_Project_PlanInsert. Both insert
            // overloads index into this order, so a new parameter must go at the end or every
            // index must shift.
            List<SqlParameter> paraList = new List<SqlParameter>();
            SqlParameter paraContractCode = new SqlParameter("@ContractCode", SqlDbType.VarChar);
            paraList.Add(paraContractCode);
            SqlParameter paraSupplierID = new SqlParameter("@SupplierID", SqlDbType.Int);
            paraList.Add(paraSupplierID);
            SqlParameter paraProductCode = new SqlParameter("@ProductCode", SqlDbType.VarChar);
            paraList.Add(paraProductCode);
            SqlParameter paraProductName = new SqlParameter("@ProductName", SqlDbType.VarChar);
            paraList.Add(paraProductName);
            SqlParameter paraUnitPrice = new SqlParameter("@UnitPrice", SqlDbType.Decimal);
            paraUnitPrice.Precision = 18;
            paraUnitPrice.Scale = 2;
            paraList.Add(paraUnitPrice);
            SqlParameter paraAmount = new SqlParameter("@Amount", SqlDbType.Int);
            paraList.Add(paraAmount);
            SqlParameter paraArriveTime = new SqlParameter("@ArriveTime", SqlDbType.DateTime);
            paraList.Add(paraArriveTime);
            SqlParameter paraSize = new SqlParameter("@size", SqlDbType.VarChar);
            paraList.Add(paraSize);
            //在库数量
            SqlParameter paraInStoreAmount = new SqlParameter("@InStoreAmount", SqlDbType.Int);
            paraList.Add(paraInStoreAmount);
            return paraList;
        }
        /// <summary>
        /// 插入一条采购计划
        /// </summary>
        private void InsertPurchaseProjectPlan(ContractInfo contractInfo, ContractPurchaseProjectInfo projectInfo, SqlTransaction tran)
        {
            sql = "ProcContract_Purchase_Project_PlanInsert";
            List<SqlParameter> paraList = GetParametersOfPlanInsert();
            //传入参数赋值           
            SqlParameter[] paras = paraList.ToArray();
            paras[0].Value = contractInfo.Code;
            paras[1].Value = contractInfo.SupplierID;
            paras[2].Value = projectInfo.ProductCode;
            paras[3].Value = projectInfo.ProductName;
            paras[4].Value = projectInfo.UnitPrice;
            // Unlike the list overload, the stored amount here is ShowAmount, the quantity still
            // expected.
            paras[5].Value = projectInfo.ShowAmount;
            paras[6].Value = projectInfo.ArriveTime.Date;
            paras[7].Value = projectInfo.Size;
            paras[8].Value = projectInfo.ArrivedAmount;
            SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, paras);
        }
        /// <summary>
        /// 采购计划查询
        /// </summary>
        /// <param name="dtBegin"></param>
        /// <param name="dtEnd"></param>
        /// <param name="supplierID"></param>
        /// <param name="categoryCode"></param>
        /// <param name="productCode"></param>
        /// <returns></returns>
        public DataTable SelectPurchaseProjectPlan(DateTime dtBegin, DateTime dtEnd, int supplierID, int categoryCode,
            string productCode, bool isGroupBySupplier, bool isGroupByTime, bool isGroupByClothes)
        {
            StringBuilder sbWhere = new StringBuilder("WHERE 1=1 ");

            // The date range is inclusive, from midnight of dtBegin to 23:59:59 of dtEnd.
            sbWhere.AppendFormat(" AND cpp.ArriveTime>='{0}' AND cpp.ArriveTime<='{1}'", dtBegin.Date.ToString("s"), dtEnd.Date.AddDays(1).AddSeconds(-1).ToString("s"));

            // The supplier id is ignored unless isGroupBySupplier is set.
            if (isGroupBySupplier && supplierID > 0)
            {
                sbWhere.AppendFormat(" AND sp.SupplierID = {0}", supplierID);
            }

            //按品类查询，查询该品类和子品类下的所有合同采购计划
            if (categoryCode > 0)
            {
                // A category matches itself and every child category listed in
                // New_Category_Relation.
                sbWhere.AppendFormat(" AND (p.CategoryCode IN (SELECT ChildCategoryCode FROM New_Category_Relation WHERE CategoryCode = {0}) OR p.CategoryCode = {0})", categoryCode);
            }

            // With clothes grouping, productCode is matched against the plan's clothes code;
            // without it, against the parent product code.
            if (isGroupByClothes && !string.IsNullOrEmpty(productCode))
            {
                sbWhere.AppendFormat(" AND cpp.ProductCode = '{0}'", productCode.Replace("'", "''"));
            }
            else if (!isGroupByClothes && !string.IsNullOrEmpty(productCode))
            {
                sbWhere.AppendFormat(" AND p.ProductCode = '{0}'", productCode.Replace("'", "''"));
            }


            sql = "ProcContract_Purchase_Project_PlanSelect";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            // The whole WHERE text goes to the procedure as a string parameter, together with the
            // three grouping switches.
            pars[0].Value = sbWhere.ToString();
            pars[1].Value = isGroupBySupplier;
            pars[2].Value = isGroupByTime;
            pars[3].Value = isGroupByClothes;

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, pars).Tables[0];
        }

        /// <summary>
        /// 采购计划管理——把采购计划的最早到货时间设置到采购合同中
        /// </summary>
        /// <param name="contractCode"></param>
        public void SetPurchaseProjectPlan(string contractCode)
        {
            // Public entry without a transaction. The private overload then runs on its own
            // connection from connString.
            SetPurchaseProjectPlan(contractCode, null);
        }
        private void SetPurchaseProjectPlan(string contractCode, SqlTransaction tran)
        {
            sql = "ProcContract_Purchase_Project_PlanManage";
            SqlParameter[] pars = new SqlParameter[] { 
                new SqlParameter("@contractCode", SqlDbType.VarChar, 20)};
            pars[0].Value = contractCode;
            if (tran != null)
            {
                SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, sql, pars);
            }
            else
            {
                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, pars);
            }
        }
        #endregion

        #region 付款通知打印
        public DataSet GetNonExamineAndApprovePrintInfo(string payInfoSerialNo)
        {
            sql = "ProcGetPayInfo5";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            pars[0].Value = payInfoSerialNo;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, pars);
        }
        #endregion

        /// <summary>
        /// 根据合同编号，将已完成的合同执行状态设为结案
        /// </summary>
        /// <param name="contractId">合同编号</param>
        /// <returns>
        /// 非0:成功
        /// 0:失败
        /// </returns>
        public int Close(string contractId)
        {
            // string.Format fills ExecuteStatus with 10. Contracts already at 10, or at -1 or 0,
            // are left alone, so the return is 1 when the contract changed and 0 otherwise.
            sql = " update [Contract] set ExecuteStatus={0} where ContractCode=@ContractCode and ExecuteStatus not in (10,-1,0)";
            sql = string.Format(sql, 10);
            return SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql, ContractCodeParameter(contractId));
        }

        /// <summary>
        /// 记录账务通知单打印次数
        /// </summary>
        /// <param name="payInfoSerialNo"></param>
        /// <param name="oper"></param>
        public void PayInfoPrintAdd(string payInfoSerialNo, string oper)
        {
            sql = @"update PayInfo set IsPrint='1',Oper=@Oper,OperDate=getdate() where PayInfoSerialNo=@PayInfoSerialNo";
            SqlParameter[] pars = new SqlParameter[]{
            new SqlParameter("@PayInfoSerialNo", SqlDbType.Int, 4),
            new SqlParameter("@Oper", SqlDbType.NVarChar,50)};
            // int.Parse throws for a non-numeric serial number before any SQL runs.
            pars[0].Value = int.Parse(payInfoSerialNo);
            pars[1].Value = oper;
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, pars);
        }

        /// <summary>
        /// 查询付款通知单打印状态
        /// </summary>
        /// <param name="payInfoSerialNo"></param>
        /// <returns></returns>
        public bool PayInfoIsPrint(string payInfoSerialNo)
        {
            sql = @"select isnull(IsPrint,0) as IsPrint from PayInfo where PayInfoSerialNo=@PayInfoSerialNo";
            DataSet ds;
            SqlParameter[] pars = new SqlParameter[]{
            new SqlParameter("@PayInfoSerialNo", SqlDbType.Int, 4)};
            pars[0].Value = int.Parse(payInfoSerialNo);
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, pars);
            // A missing PayInfo row and a NULL IsPrint both give false.
            if (ds.Tables[0].Rows.Count > 0)
            {
                if (Convert.ToBoolean(ds.Tables[0].Rows[0]["IsPrint"]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 取得打印操作员
        /// </summary>
        /// <param name="payInfoSerialNo"></param>
        /// <returns></returns>
        public DataSet GetPayInfoPrint(string payInfoSerialNo)
        {
            // Returns the DataSet, so the caller reads the operator and time from its first table.
            sql = @"select isnull(Oper,'') as Oper,isnull(OperDate,'') as OperDate from PayInfo where PayInfoSerialNo=@PayInfoSerialNo";
            SqlParameter[] pars = new SqlParameter[]{
            new SqlParameter("@PayInfoSerialNo", SqlDbType.Int, 4)};
            pars[0].Value = int.Parse(payInfoSerialNo);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, pars);
        }

        #region 采购计划

        /// <summary>
        /// 验证采购计划id是否有效
        /// </summary>
        /// <param name="planId">采购计划id</param>
        /// <returns>0：验证通过  1：计划不存在  2：计划已终止  3：计划已到期</returns>
        public int CheckPurchasePlanId(string planId)
        {
            sql = "ProcPurchasePlanIdCheck";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            pars[0].Value = planId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, pars);
            // The check result comes back through output parameter 1 and is parsed to int from its
            // string form.
            return int.Parse(pars[1].Value.ToString());
        }

        /// <summary>
        /// 返回采购计划详细列表的数据
        /// </summary>
        /// <param name="planId">采购计划的id</param>
        /// <returns></returns>
        public DataSet GetPurchasePlanDetailsForContract(string planId)
        {
            sql = "ProcPurchasePlanDetailsSelectForContract";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            pars[0].Value = planId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, pars);
        }

        /// <summary>
        /// 返回采购计划详细列表的数据（确认计划外采购的产品的唯一性）
        /// </summary>
        /// <param name="planId"></param>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public DataSet GetPurchasePlanDetailsForContractModify(string planId, string contractCode)
        {
            sql = "ProcPurchasePlanDetailsSelectForContractModify";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            pars[0].Value = planId;
            pars[1].Value = contractCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, pars);
        }

        /// <summary>
        /// 校验计划内是否存在该sku
        /// </summary>
        /// <param name="clothesCode">产品编号</param>
        /// <param name="planId">采购计划编号</param>
        /// <returns>true:存在   false：不存在</returns>
        public bool CheckClothesCodeInPurchasePlan(string clothesCode, string planId)
        {
            sql = "ProcPurchasePlanClothesCodeExistsCheck";
            SqlParameter[] pars = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            pars[0].Value = clothesCode;
            pars[1].Value = planId;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, pars);
            // The output at index 2 is converted to bool from its string form.
            return System.Convert.ToBoolean(pars[2].Value.ToString());
        }

        /// <summary>
        /// 根据合同编号校验对应计划状态
        /// </summary>
        /// <param name="contractCode">合同编号</param>
        /// <returns>0：正常（ 未创建合同） 1：失效（结束 终止 挂起 变更） 2：正常（已创建合同）3:欠额（已创建合同）</returns>
        public string GetPurchasePlanStatus(string contractCode)
        {
            // Uses an inner join to PurchasePlan, so an unknown contract, or one with no matching
            // PlanId, gives null.
            sql = @"select p.Status from PurchasePlan p(nolock) join contract c(nolock) on c.PurchasePlanId=p.PlanId where c.Contractcode =@ContractCode";
            SqlParameter[] pars = new SqlParameter[] { 
                new SqlParameter("@ContractCode",SqlDbType.VarChar,20)
            };           
            pars[0].Value = contractCode;
            System.Data.DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, pars);
            if (ds.Tables[0].Rows.Count > 0)
            {
                return ds.Tables[0].Rows[0][0].ToString();
            }
            else
                return null;
        }

        /// <summary>
        /// 添加质保金
        /// </summary>
        public void AddAssureMoney(int assureMoneyId, string supplierId, string contractCode, decimal money, DateTime assureTime, string user, string remark, string payType)
        {
            using (SqlConnection conn = new SqlConnection(connString))
            {
                int status = 0;
                // A negative amount is stored with status -1; zero and positive amounts with
                // status 0.
                if (money < 0)
                {
                    status = -1;
                }
                conn.Open();
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    sql = "INSERT INTO AssureMoney_Detail \n" +
                            "( \n" +
                                "\tContractCode, \n" +
                                "\tSupplierID, \n" +
                                "\t[PayType], \n" +
                                "\t[Money], \n" +
                                "\tRecorder, \n" +
                                "\tRecordTime, \n" +
                                "  AssureTime, \n" +
                                "\t[Status], \n" +
                                "\tApproveBy, \n" +
                                "\tApproveTime, \n" +
                                "\tPayInfoSerialNo, \n" +
                                "\tOriginalAssureMoneyId, \n" +
                                "\tRemarks \n" +
                            ") \n" +
                            "VALUES \n" +
                            "( \n" +
                                "\t@ContractCode" +
                                ", \n\t@SupplierID" +
                                ", \n@PayType" +
                                ", \n@Money" +
                                ", \n\t@Recorder" +
                                ", \n\tgetdate(), \n " +
                                "@AssureTime" +
                                ", \n@Status, \n\t'', \n\t'', \n\t'', \n" +
                                "@OriginalAssureMoneyId, " +
                                "\n\t@Remarks \n" +
                            ");";

                    // After the detail insert, the contract's AssureMoney summary is rebuilt. The
                    // old row is deleted and one row is inserted with the sum of all the
                    // contract's detail amounts, so 500 and -200 give 300.
                    sql = sql + "DELETE FROM AssureMoney WHERE ContractCode = @ContractCode;";
                    sql = sql + " INSERT INTO AssureMoney \nSELECT @ContractCode, \n       @SupplierID, \n       isnull(SUM(ISNULL(amd.[Money], 0)), 0) \n" +
                                                                                   "FROM   AssureMoney_Detail amd \n" +
                                                                                   "WHERE  amd.ContractCode = @ContractCode \n";

                    SqlParameter[] param = new SqlParameter[] {
                        new SqlParameter("@ContractCode", (object)contractCode ?? string.Empty),
                        new SqlParameter("@SupplierID", supplierId),
                        new SqlParameter("@PayType", (object)payType ?? string.Empty),
                        new SqlParameter("@Money", money),
                        new SqlParameter("@Recorder", (object)user ?? string.Empty),
                        new SqlParameter("@AssureTime", assureTime),
                        new SqlParameter("@Status", status),
                        new SqlParameter("@OriginalAssureMoneyId", assureMoneyId),
                        new SqlParameter("@Remarks", (object)remark ?? string.Empty)
                    };
                    // The detail insert and the summary rebuild run as one batch on one
                    // transaction, so a failure undoes both.
                    SqlHelper.ExecuteNonQuery(tran, CommandType.Text, sql, param);
                    tran.Commit();
                }
                catch
                {
                    tran.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// 根据条件查询质保金详细
        /// </summary>
        /// <param name="condition"></param>
        /// <returns></returns>
        public DataSet GetAssureMoneyDetail(string condition)
        {
            // Declares a local sql variable. condition is appended raw after the fixed filters, so
            // it must begin with AND, for example " and amd.SupplierID = 5". Rows with status -100
            // are always excluded.
            string sql = @"SELECT amd.AssureMoneyId, 
       amd.SupplierID, 
       c.SupplierName, 
       case when amd.PayType = '0' then '账扣' when amd.PayType = '1' then  '汇款' when amd.PayType = '2' then  '质保金抵扣预付款' end PayType , 
       amd.ContractCode, 
       isnull(c.ContractTotalMoney, 0) ContractTotalMoney, 
       amd.RecordTime, 
       isnull(pp.PriceSum, 0) PriceSum , 
       isnull(amd.[Money], 0) Money, 
       amd.AssureTime, 
       case when amd.Status = 0 then '未审核' when amd.Status = 1 then '已审核' when amd.Status = 2 then '结算单确认' when amd.Status = -1 then '返还未审核' when amd.Status = -2 then '返还已审核' when amd.Status = -100 then '已删除' end Status, 
       amd.Remarks, 
       amd.Recorder, 
       amd.OriginalAssureMoneyId, 
       isnull(ban.AssureMoneyBanlance, 0) AssureMoneyBanlance 
FROM   AssureMoney_Detail amd 
       LEFT JOIN ( 
                SELECT SUM(p.PriceSum) PriceSum, 
                       p.HeTong 
                FROM   Purchase p 
                WHERE  p.HouseCode <> '0902' 
                       AND p.[Status] = 2 
                GROUP BY 
                       p.HeTong 
            ) pp 
            ON  pp.HeTong = amd.ContractCode 
       LEFT JOIN ( 
                SELECT SUM(bb.[Money]) AssureMoneyBanlance, 
                       bb.ContractCode, 
                       bb.AssureMoneyId 
                FROM   ( 
                           SELECT amd2.AssureMoneyId, 
                                  amd2.[Money], 
                                  amd2.ContractCode 
                           FROM   AssureMoney_Detail amd2 
                           WHERE  amd2.[Status] = 1 
                           UNION ALL 
                           SELECT amd3.OriginalAssureMoneyId, 
                                  amd3.[Money], 
                                  amd3.ContractCode 
                           FROM   AssureMoney_Detail amd3 
                           WHERE  amd3.[Status] = -2 
                       ) bb 
                GROUP BY 
                       bb.AssureMoneyId, 
                       bb.ContractCode 
            ) ban 
            ON  ban.AssureMoneyId = amd.AssureMoneyId 
       JOIN [Contract] c 
            ON  c.ContractCode = amd.ContractCode WHERE 1 = 1 and amd.Status <> -100 " + condition;

            // AssureMoneyBanlance adds a row approved with status 1 to any return rows approved
            // with status -2 that name it as OriginalAssureMoneyId. So 1000 deposited and -300
            // returned show 700 on the deposit row. PriceSum totals the contract's purchases in
            // status 2, leaving out one warehouse code.
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
            return ds;
        }

        /// <summary>
        /// 修改质保金审核状态
        /// </summary>
        /// <param name="assureMoneyId"></param>
        /// <param name="status"></param>
        /// <param name="userName"></param>
        /// <returns></returns>
        public int UpdateAssureMoneyStatus(int assureMoneyId, int status, string userName)
        {
            try
            {
                // Status and id are concatenated in as integers. Only the approver is a parameter.
                sql = "update AssureMoney_Detail set ApproveBy = @ApproveBy, ApproveTime = getdate(), Status = " + status + " where AssureMoneyId = " + assureMoneyId;
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql, new SqlParameter("@ApproveBy", (object)userName ?? string.Empty));
                // Returns 0 after the update. Any exception is caught and reported as 1 instead of
                // being thrown.
                return 0;
            }
            catch (System.Exception) { return 1; }
        }

        /// <summary>
        /// 修改质保金类型
        /// </summary>
        /// <param name="assureMoneyId"></param>
        /// <param name="payType"></param>
        /// <returns></returns>
        public int UpdateAssureMoneyPayType(int assureMoneyId, string payType)
        {
            // Changing the pay type also resets the row to status 0, which GetAssureMoneyDetail
            // labels as unreviewed.
            sql = "update AssureMoney_Detail set PayType = @PayType, Status = 0 where AssureMoneyId = " + assureMoneyId;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql, new SqlParameter("@PayType", (object)payType ?? string.Empty));
            return 0;
        }

        /// <summary>
        /// 根据合同编号取得该合同下所有产品编号
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public DataSet GetProductCodeByContractCode(string contractCode)
        {
            sql = "ProcProductCodeGetByContractCode";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            // The parameter is discovered from the procedure, and position 0 is the contract code.
            parm[0].Value = contractCode; 
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql,parm);
        }

        /// <summary>
        /// 根据合同编号和产品编号取得该合同该产品对应的采购单价
        /// </summary>
        /// <param name="contractCode">合同编号</param>
        /// <param name="clothesCode">产品编号</param>
        /// <returns></returns>
        public DataSet GetUnitPriceByContractCodeClothesCode(string contractCode, string clothesCode)
        {
            sql = "ProcUnitPriceGetByContractCodeClothesCode";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            parm[0].Value = contractCode;
            // Positions follow the procedure's declared order: contract code first, then clothes
            // code.
            parm[1].Value = clothesCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, sql, parm);
        }

        /// <summary>
        /// 根据合同编号查询InTaxRate
        /// </summary>
        /// <param name="contractCode"></param>
        /// <returns></returns>
        public decimal GetInTaxRateByContractCode(string contractCode)
        {
            sql = @"select InTaxRate from contract where contractcode=@ContractCode";
            System.Data.DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, ContractCodeParameter(contractCode));
            decimal result = 0;
            System.Data.DataTable dt = ds.Tables[0];
            if (dt.Rows.Count > 0)
            {
                result = decimal.Parse(dt.Rows[0][0].ToString());
            }
            // The stored rate is multiplied by 100, so a stored 0.17 returns 17. An unknown
            // contract returns 0.
            return result * 100;
        }

        #endregion
    }
}
