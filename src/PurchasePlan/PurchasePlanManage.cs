/*
 * Data access for purchase plans and size-ratio settings, mostly thin wrappers around stored
 * procedures. Most methods assign the inherited prcName field, fetch the cached parameter set for
 * that procedure, fill it by position and read any result from a fixed output position after
 * ExecuteNonQuery, so each depends on the procedure's declared parameter order. GetPurchasePlan
 * instead builds a WHERE fragment in code and passes it as text, while the accessory-export and
 * series-value queries expand a comma-separated list into numbered parameters through
 * ToInParameters. The plan number returned by AddPurchasePlan is the kind of key the detail,
 * approval, log and lookup methods take.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Text;

namespace Selnotec.ERP.DAL.PurchasePlan
{
    public class PurchasePlanManage:DalBase
    {
       #region 产品款式尺码比例设置

        /// <summary>
        /// 条码U+系列款式尺码比例设置
        /// </summary>
        /// <param name="productSerialId">系列款式ID</param>
        /// <param name="sizeId">尺码ID</param>
        /// <param name="percentage">比例，0-1之间</param>
        /// <param name="recorder">操作者</param>
        /// <returns>操作成功：true;比例范围错误：false</returns>
        public bool AddProductSerialSizeProportion(int productSerialId, int sizeId, decimal percentage, string recorder)
        {
            prcName = "ProcProductSerialSizeProportionInsert";
            // Parameters are built here instead of taken from the cache, and the serial ID is
            // bound to a parameter named @ProductSerialCode.
            SqlParameter[] paramters = new SqlParameter[]
            {
                new SqlParameter("@ProductSerialCode",SqlDbType.Int),
                new SqlParameter("@SizeId",SqlDbType.Int),
                new SqlParameter("@Percentage",SqlDbType.Decimal),
                new SqlParameter("@Recorder",SqlDbType.NVarChar,10),
                new SqlParameter("@Rs",SqlDbType.Int)
            };
            paramters[0].Value = productSerialId;
            paramters[1].Value = sizeId;
            paramters[2].Value = percentage;
            // Precision 4 and scale 2 declare the value as decimal(4,2), two digits after the
            // point, so a ratio such as 0.25 fits while anything from 100 upward does not.
            paramters[2].Precision =4;
            paramters[2].Scale = 2;
            paramters[3].Value = recorder;
            // @Rs is the only output parameter and carries the procedure's result code.
            paramters[4].Direction = ParameterDirection.Output;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);

            // Convert.ToBoolean turns any nonzero code into true and 0 into false, so 1 gives
            // true; a DBNull value would throw InvalidCastException.
            return Convert.ToBoolean(paramters[4].Value);
        }

        /// <summary>
        /// 产品款式尺码比例设置
        /// </summary>
        /// <param name="productId">产品款式ID</param>
        /// <param name="skuId">产品款式尺码ID</param>
        /// <param name="percentage">比例，0-1之间</param>
        /// <param name="recorder">操作者</param>
        /// <returns>操作成功：true;比例范围错误：false</returns>
        public bool AddProductSizeProportion(string productId, string skuId, decimal percentage, string recorder)
        {
            prcName = "ProcProductSizeProportionInsert";
            // The cached set lists parameters in declaration order; the code relies on the first
            // four being the inputs and the fifth being the result read after execution.
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value =productId;
            paramters[1].Value = skuId;
            paramters[2].Value = percentage;
            paramters[3].Value = recorder;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);

            // Same conversion as the serial version: nonzero means success.
            return Convert.ToBoolean(paramters[4].Value);
        }

        /// <summary>
        /// 删除产品sku尺码比例设置
        /// </summary>
        /// <param name="serialId">serial ID</param>
        public void DeleteProductSizeProportion(int serialId)
        {
            prcName = "ProcProductSizeProportionDelete";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            // Deletes by serial ID, whereas DeleteProductSizeProportionByProductId deletes by
            // product ID through a different procedure.
            paramters[0].Value = serialId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 按产品ID删除产品sku尺码比例设置
        /// </summary>
        /// <param name="productId">产品ID</param>
        public void DeleteProductSizeProportionByProductId(string productId)
        {
            prcName = "ProcProductSizeProportionDeleteByProductId";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = productId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 检查产品sku的尺码比例是否满足
        /// </summary>
        /// <param name="serialId">serial ID</param>
        /// <returns>满足：true,不满足：false</returns>
        public bool ProductSizeProportionCheck(int serialId)
        {
            prcName = "ProcProductSizeProportionCheck";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = serialId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
            // The second cached parameter is read as the check result; a nonzero value converts to
            // true, meaning the ratios are satisfied.
            return Convert.ToBoolean(paramters[1].Value);
        }
       #endregion

       #region 采购规划

        /// <summary>
        /// 新增采购规划
        /// </summary>
        /// <param name="productCount">产品种类数</param>
        /// <param name="quantity">数量/双</param>
        /// <param name="totalSum">总金额</param>
        /// <param name="creater">创建者</param>
        /// <param name="remarks">备注</param>
        /// <param name="planYear">规划年</param>
        /// <param name="planSeason">规划季</param>
        /// <returns>采购规划单号</returns>
        public string AddPurchasePlan(int productCount,int quantity,decimal totalSum,string creater,string remarks,string planYear,string planSeason)
        {
            prcName = "ProcPurchasePlanInsert";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = productCount;
            paramters[1].Value = quantity;
            paramters[2].Value = totalSum;
            paramters[3].Value = creater;
            paramters[4].Value = remarks;
            paramters[5].Value = planYear;
            paramters[6].Value = planSeason;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);

            // The eighth parameter returns the new plan number, converted with ToString so the
            // caller gets it as text.
            return paramters[7].Value.ToString();
        }

        /// <summary>
        /// 新增产品档期
        /// </summary>
        /// <param name="planId">采购规划号</param>
        /// <param name="clothesCode">产品条码U+</param>
        /// <param name="amount">数量/双</param>
        /// <param name="unitPrice">供应商单价</param>
        /// <param name="arriveTime">到货时间</param>
        /// <param name="arriveTimeSample">样本到货时间</param>
        /// <param name="arriveTimeAccessory">辅料到货时间</param>
        /// <returns>插入成功：true/插入失败：false</returns>
        public bool AddPurchasePlanDetails(string planId,string clothesCode,int amount,decimal unitPrice,DateTime arriveTime,DateTime arriveTimeSample,DateTime arriveTimeAccessory)
        {
            prcName = "ProcPurchasePlanDetailsInsert";
            // Detail rows attach to an existing plan by its number; the three arrival times are
            // DateTime values, so a missing date cannot be sent through this method.
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = planId;
            paramters[1].Value = clothesCode;
            paramters[2].Value = amount;
            paramters[3].Value = unitPrice;
            paramters[4].Value = arriveTime;
            paramters[5].Value = arriveTimeSample;
            paramters[6].Value = arriveTimeAccessory;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);


            // The eighth parameter carries the insert result; nonzero means the detail row was
            // added.
            return Convert.ToBoolean(paramters[7].Value);

        }

        /// <summary>
        /// 删除采购规划产品档期
        /// </summary>
        /// <param name="purhcasePlanId">采购规划单号</param>
        public void DeletePurchasePlanDetails(string purhcasePlanId)
        {
            prcName = "ProcPurchasePlanDetailsDelete";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = purhcasePlanId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 根据条件查找采购规划
        /// </summary>
        /// <param name="purhcasePlanId">采购规划单号</param>
        /// <param name="status">状态</param>
        /// <param name="createrTimeChecked">是否选择创建时间</param>
        /// <param name="createrTimeFrom">创建时间起始时间</param>
        /// <param name="createrTimeTo">创建时间结束时间</param>
        /// <param name="categoryId">分类ID</param>
        /// <param name="isLeaf">分类是否是叶分类</param>
        /// <param name="topCategoryId">顶级分类ID</param>
        /// <param name="planYear">规划年</param>
        /// <param name="planSeason">规划季</param>
        /// <returns>采购规划单数据集</returns>
        public DataSet GetPurchasePlan(string purhcasePlanId,int status, bool createrTimeChecked,DateTime createrTimeFrom,DateTime createrTimeTo,int categoryId,bool isLeaf,int topCategoryId,string planYear,string planSeason)
        {
            // The fragment starts with ' and 1=1 ' so every later condition can append its own
            // leading and, and the text stays valid when no filter applies.
            StringBuilder where = new StringBuilder();
            where.Append(" and 1=1 ");

            //1、采购规划单号
            if (!string.IsNullOrEmpty(purhcasePlanId))
            {
                where.AppendFormat(" and v1.PlanId='{0}' ", purhcasePlanId.Replace("'", "''"));
            }

            //2.、状态
            if(status==0||status==-1)
            {
                where.AppendFormat (" and v1.Status > -1");
            }
            // The status argument maps to stored Status values out of order: 0 or -1 means any
            // status above -1, 1 gives 0, 2 gives 1, 3 gives 3, 4 gives 2 and 5 gives 4; any other
            // value adds no status filter. For example status 4 appends ' and v1.Status =2'.
            if(status==1)
            {
                where.AppendFormat(" and v1.Status =0");
            }
            if(status==2)
            {
                where.AppendFormat(" and (v1.Status =1)");
            }
            if (status == 3)
            {
                where.AppendFormat(" and v1.Status =3");
            }
            if (status == 4)
            {
                where.AppendFormat(" and v1.Status =2");
            }
            if (status == 5)
            {
                where.AppendFormat(" and v1.Status =4");
            }

            //3、创建时间
            if (createrTimeChecked)
            {
                where.AppendFormat(" and datediff(d,'{0}',v1.CreateTime)>=0 and datediff(d,'{1}',v1.CreateTime)<=0 ", createrTimeFrom.ToString("s"), createrTimeTo.ToString("s"));
            }

            //4、分类ID
            if (isLeaf)
            {
                where.AppendFormat(" and v2.CategoryCode ={0} ", categoryId);
            }
            else
            {
                // Non-leaf filtering needs both IDs non-zero; if either is 0 no category condition
                // is added, whereas a leaf match applies even when categoryId is 0.
                if (topCategoryId != 0 && categoryId != 0)
                {
                    // Equal IDs mean the top category itself was chosen, so only TopCategoryCode
                    // is tested; otherwise categoryId is matched against ParentCategoryCode. For
                    // example top 5 and category 12 append ' and v2.TopCategoryCode =5 and
                    // v2.ParentCategoryCode =12 '.
                    if (topCategoryId == categoryId)
                    {
                        where.AppendFormat(" and v2.TopCategoryCode ={0} ", topCategoryId);
                    }
                    else
                    {
                        where.AppendFormat(" and v2.TopCategoryCode ={0} and v2.ParentCategoryCode ={1} ", topCategoryId, categoryId);
                    }
                }
            }

            //5、规划年
            if (!string.IsNullOrEmpty(planYear))
            {
                where.AppendFormat("and v1.PlanYear ='{0}' ", planYear.Replace("'", "''"));
            }

            //6、规划季
            if (!string.IsNullOrEmpty(planSeason))
            {
                where.AppendFormat("and v1.PlanSeason ='{0}' ",planSeason.Replace("'", "''"));
            }

            // Text values are embedded with doubled single quotes, and dates in the ISO 8601 form
            // before the datediff comparison.
            string strWhere = where.ToString();
            // The whole fragment, not separate values, goes to the procedure as its first
            // parameter. Because datediff counts day boundaries, the date filter matches a
            // CreateTime on any calendar day from createrTimeFrom through createrTimeTo inclusive,
            // whatever its time of day.
            prcName = "ProcPurchasePlanSelectByCondition";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = strWhere;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 根据采购规划单号查找采购规划产品档期
        /// </summary>
        /// <param name="planId">采购规划单号</param>
        /// <returns>产品档期数据集</returns>
        public DataSet GetPurchasePlanDetails(string planId)
        {
            prcName = "ProcPurchasePlanDetailsSelectByPlanId";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = planId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 检查采购规划单是否达到审核条件
        /// </summary>
        /// <param name="planId">采购规划单号</param>
        /// <returns>达到审核条件：1；样本辅料信息未填写完整:2；数量不足9双：3；价格不足15元：4；满足审核条件且金额为负值：5</returns>
        public int CheckPurchasePlanApproved(string planId)
        {
            prcName = "ProcPurchasePlanApprovedCheck";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            // The second cached parameter is the procedure's output; its value is read only after
            // ExecuteNonQuery returns.
            paramters[0].Value = planId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);

            // An empty result, such as DBNull, whose ToString is empty, makes the method return 99
            // instead of one of the documented codes 1 to 5; otherwise the text is parsed, so an
            // output of 3 returns 3.
            if (!string.IsNullOrEmpty(paramters[1].Value.ToString()))
            {
                return int.Parse(paramters[1].Value.ToString());
            }
            return 99;
        }

        /// <summary>
        /// 审核采购规划
        /// </summary>
        /// <param name="purhcasePlanId">采购规划单号</param>
        /// <param name="status">审核状态</param>
        public void ApprovePurchasePlan(string purhcasePlanId,int status)
        {
            prcName = "ProcPurchasePlanUpdate";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = purhcasePlanId;
            // status is passed straight through as the new state; no mapping like the one in
            // GetPurchasePlan is applied here.
            paramters[1].Value  = status;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 修改采购规划
        /// </summary>
        /// <param name="purhcasePlanId">采购规划单号</param>
        /// <param name="productCount">产品种类数</param>
        /// <param name="quantity">数量/双</param>
        /// <param name="totalSum">总金额</param>
        public void UpdatePurchasePlanByDetails(string purhcasePlanId, int productCount, int quantity, decimal totalSum)
        {
            prcName = "ProcPurchasePlanUpdateByDetails";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            // Writes totals for an existing plan; the caller supplies the product count, quantity
            // and sum, which are not computed here.
            paramters[0].Value = purhcasePlanId;
            paramters[1].Value = productCount;
            paramters[2].Value = quantity;
            paramters[3].Value = totalSum;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 采购规划是否已和采购单关联
        /// </summary>
        /// <param name="purhcasePlanId">采购规划单号</param>
        /// <returns>已关联：true;未关联：false</returns>
        public bool PurchasePlanContractConnectedCheck(string purhcasePlanId)
        {
            prcName = "ProcPurchasePlanContractConnected";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = purhcasePlanId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
            // The second parameter is read through its text form: a bit gives True or False, which
            // bool.Parse accepts, while DBNull gives an empty string and a FormatException.
            return bool.Parse(paramters[1].Value.ToString());
        }

        /// <summary>
        /// 根据采购规划单号找log记录
        /// </summary>
        /// <param name="purhcasePlanId">采购规划单号</param>
        /// <returns>Log记录数据集</returns>
        public DataSet GetPurchasePlanLog(string purhcasePlanId)
        {
            prcName = "ProcPurchasePlanLogSelect";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = purhcasePlanId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 新增采购规划log记录
        /// </summary>
        /// <param name="planId">采购规划单号</param>
        /// <param name="statusId">状态</param>
        /// <param name="oper">操作人</param>
        /// <param name="description">描述</param>
        /// <param name="reason">日志理由</param>
        /// <returns>插入成功：true;失败：false</returns>
        public bool AddPurchasePlanLog(string planId, int statusId, string oper, string description,string reason)
        {
            prcName = "ProcPurchasePlanLogInsert";
            // Built by hand with an explicit Bit output @Rts; @Oper allows 10 characters and
            // @Reason 100, and longer values are cut to those sizes when sent.
            SqlParameter[] paramters = new SqlParameter[]
            {
                new SqlParameter("@PlanId",SqlDbType.VarChar,20),
                new SqlParameter("@StatusId",SqlDbType.SmallInt),
                new SqlParameter("@Oper",SqlDbType.NVarChar,10),
                new SqlParameter("@Description",SqlDbType.NVarChar,1000),
                new SqlParameter("@Reason",SqlDbType.NVarChar,100),
                new SqlParameter("@Rts",SqlDbType.Bit)
            };
            paramters[0].Value = planId;
            paramters[1].Value = statusId;
            paramters[2].Value = oper;
            paramters[3].Value = description;
            paramters[4].Value = reason;
            paramters[5].Direction = ParameterDirection.Output;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
            // Same text round trip as PurchasePlanContractConnectedCheck: True or False parses,
            // DBNull throws.
            return bool.Parse(paramters[5].Value.ToString());
        }

        /// <summary>
        /// 导出采购规划单产品档期到excel
        /// </summary>
        /// <param name="sqlConditions">Sql查找条件，格式： in ('','')</param>
        /// <returns>结果数据集</returns>
        public DataSet GetPurchasePlanDetailsForExcel(string sqlConditions)
        {
            prcName = "ProcPurchasePlanDetailsSelectForExcel";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            // sqlConditions goes to the procedure as one text value, unlike
            // GetAccessoryDetailsForExcel, which splits it into separate parameters.
            paramters[0].Value = sqlConditions;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 根据规划单号查找采购规划产品档期
        /// </summary>
        /// <param name="planId">规划单号</param>
        /// <returns>数据集</returns>
        public DataSet GetDetailsForPurchasePlanModify(string planId)
        {
            prcName = "ProcPurchasePlanDetailsForModify";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = planId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 根据单号查询采购规划产品档期，用来检查供应商的信息是否相同
        /// </summary>
        /// <param name="planId">采购规划单号</param>
        /// <returns>数据集</returns>
        public DataSet GetPurchasePlanDetailsForContract(string planId)
        {
            prcName = "ProcPurchasePlanDetailsSelectForContract";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = planId;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 更新规划年与季
        /// </summary>
        /// <param name="planId">规划单号</param>
        /// <param name="planYear">规划年</param>
        /// <param name="planSeason">规划季</param>
        public void UpdatePlanYearAndSeason(string planId, string planYear, string planSeason)
        {
            prcName = "ProcPurchasePlanYearAndSeasonUpdate";
            SqlParameter[] paramters = SqlHelperParameterCache.GetSpParameterSet(connString, prcName);
            paramters[0].Value = planId;
            paramters[1].Value = planYear;
            paramters[2].Value = planSeason;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, prcName, paramters);
        }

        /// <summary>
        /// 导出辅料规划
        /// </summary>
        /// <param name="sqlConditions">Sql查找条件，格式： in ('','')</param>
        /// <returns>结果数据集</returns>
        public DataSet GetAccessoryDetailsForExcel(string sqlConditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // ToInParameters fills the list and returns the matching names, which replace {0}
            // inside the IN (...) of sqlExport; input 'P1','P2' turns the text into IN
            // (@PlanId0,@PlanId1).
            prcName = string.Format(sqlExport, ToInParameters(sqlConditions, "PlanId", parameters));
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, prcName, parameters.ToArray());
        }

        /// <summary>
        /// 根据系列的最末层级类别集合，取系列属性值
        /// </summary>
        /// <param name="categoryIds"></param>
        /// <returns></returns>
        public DataSet GetSerialValues(string categoryIds)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // Parentheses are added here because sqlGetValues writes in{0} with no brackets of its
            // own.
            categoryIds = "(" + ToInParameters(categoryIds, "CategoryCode", parameters) + ")";
            prcName = string.Format(sqlGetValues, categoryIds);
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, prcName, parameters.ToArray());
        }

        /// <summary>
        /// Turns a comma-separated list into parameter names joined by commas, adding one
        /// SqlParameter per non-empty item to the shared list. Names are numbered from the list's
        /// current count, so they stay distinct if the list already holds parameters. Null or blank
        /// input adds nothing and returns an empty string.
        /// </summary>
        private static string ToInParameters(string values, string prefix, List<SqlParameter> parameters)
        {
            StringBuilder names = new StringBuilder();
            foreach (string part in (values ?? string.Empty).Split(','))
            {
                string item = part.Trim();
                if (item.Length == 0)
                    continue;
                // An item wrapped in single quotes loses one pair and has doubled quotes undone,
                // so 'B''2' becomes B'2; an unquoted item such as 12 is kept as the string 12.
                if (item.Length >= 2 && item[0] == '\'' && item[item.Length - 1] == '\'')
                    item = item.Substring(1, item.Length - 2).Replace("''", "'");
                string name = "@" + prefix + parameters.Count;
                if (names.Length > 0)
                    names.Append(',');
                names.Append(name);
                // The two-argument constructor infers the parameter type from the string value, so
                // every item is sent as text.
                parameters.Add(new SqlParameter(name, item));
            }
            return names.ToString();
        }

        /// <summary>
        /// Lists each plan detail with clothing, serial and product data for plans with Status 0 or
        /// above. The serial code is left-padded with zeros to six characters, so 123 becomes
        /// 000123; the accessory arrival time is formatted with style 23 as yyyy-mm-dd; the
        /// left-joined subquery adds the smallest input value of a fixed-named property per serial,
        /// null when none exists.
        /// </summary>
        private string sqlExport = "SELECT pp.PlanId AS '销售规划订单号'\r\n\t                                ,ppd.ClothesCode AS '产品编码'\r\n                                    ,REPLICATE('0',6-len(c.productserialcode))+ cast(c.productserialcode as varchar(20))  AS '款式ID'\r\n\t                                ,np.DevelopId AS '开发款号'\r\n\t                                ,p.VPrice AS '原价'\r\n\t                                ,c.ClothesName AS '产品名称'\r\n\t                                ,c.Size AS '尺码'\r\n\t                                ,C.BarCode '条形码'\r\n\t                                ,ppd.Amount AS '数量'\r\n                                    ,convert(varchar(20),ppd.ArriveTimeAccessory, 23) AS '辅料要求到货时间'\r\n                                    ,c.CategoryCode,v.Inputvalue\r\n                                FROM PurchasePlan pp \r\n\t                                JOIN PurchasePlanDetail ppd ON pp.PlanId=ppd.PlanId\r\n\t                                JOIN Clothes c(nolock) ON c.ClothesCode=ppd.ClothesCode\r\n\t                                JOIN New_ProductSerial np ON np.ProductSerialCode=c.ProductSerialCode\r\n\t                                JOIN Product p on p.ProductCode=c.ProductCode\r\nleft join (select psi.ProductSerialCode,min(psi.Inputvalue) Inputvalue\r\nfrom Product_Serial_Info psi inner join New_Property np \r\non np.PropertyID=psi.PropertyID\r\nwhere np.PropertyName ='系列'\r\ngroup by psi.ProductSerialCode) v on c.productserialcode=v.productserialcode\r\n                                WHERE PP.Status >= 0 AND pp.PlanId IN ({0}) ";
        /// <summary>
        /// Returns values of the fixed-named type-1 property for the given category codes, ordered
        /// by category code; {0} must bring its own parentheses.
        /// </summary>
        private string sqlGetValues = "select np.Categorycode,npv.PropertyValue from new_property np\r\n                                join new_property_value npv on np.propertyid=npv.propertyid\r\n                                where np.categorycode in{0}\r\n                                and  np.propertytype=1 and np.propertyname='系列'\r\n                                order by np.categorycode";
        /// <summary>
        /// 查询规划单是否有驳回记录
        /// </summary>
        /// <param name="planId">规划单号</param>
        /// <returns>驳回记录数</returns>
        public int CheckIfRejected(string planId)
        {
            prcName = sql;
            // A null plan ID is sent as an empty string rather than a null parameter.
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, prcName, new SqlParameter("@PlanId", planId ?? string.Empty));
            int result = 0;
            // COUNT(*) always yields one row, so obj is normally a number; the null check leaves 0
            // otherwise, and a count of 2 returns 2.
            if (obj != null)
                result =Convert.ToInt32(obj.ToString());
            return result;
        }

        /// <summary>
        /// Counts the plan's log rows whose Description contains a fixed word; the % on both sides
        /// matches it anywhere in the text.
        /// </summary>
        private string sql = "SELECT COUNT(*) FROM PurchasePlanLog WHERE PlanId=@PlanId AND [Description] like '%驳回%'";

       #endregion

    }
}
