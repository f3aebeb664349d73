/*
 * Reads and writes purchase quality-inspection reports through stored procedures. Lookups return
 * DataSets or output values for a purchase order. AddQualityInspection and ModifyQualitInspection
 * write a report header, its product detail rows and its problem rows inside one SqlTransaction.
 * Each write step reports success through an output flag: a false flag rolls the whole transaction
 * back and the method returns without an error, while any exception rolls back and is rethrown.
 * After a successful add, a report that meets the auto-approval rule is approved in a separate
 * call outside the transaction, and UpdateCheckPercentageAndQualificationRate copies the order's
 * computed check and pass rates onto the purchase order.
 */
#region

using System;
using System.Data;
using System.Data.SqlClient;
using System.Transactions;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Common;
using Selnotec.Services.Manufacture.Purchase.DTO;

#endregion

namespace Selnotec.ERP.DAL.PurchaseOrder
{
     /// <summary>
     /// Every call opens its own connection from the inherited connString, except that each of the
     /// two write methods holds one connection and one transaction for all of its steps.
     /// </summary>
     public class QualityInspectionKeyin : DalBase
    {
         /// <summary>
        /// 根据采购单编号获取对应的质检报告单信息
        /// </summary>
        /// <param name="strPurchaseCode"></param>
        /// <returns></returns>
       public DataSet GetQualityReportInfo(string strPurchaseCode)
       {
           string proc = "ProcQualityReportSelect";
           // Parameters are built by hand here instead of discovered, so the name @PurchaseCode
           // and the 50-character NVarChar size must match the procedure's declaration.
           SqlParameter[] sqlParams = new SqlParameter[]{ new SqlParameter("@PurchaseCode", SqlDbType.NVarChar, 50)   };
             
            sqlParams[0].Value = strPurchaseCode;            

             return SqlHelper.ExecuteDataset(connString,CommandType.StoredProcedure, proc,sqlParams);        
       }

        /// <summary>
        /// 检查(到货数量，不良品，不良品率，抽检数量，抽检率)是否有误
        /// </summary>
        /// <param name="purchaseOrderId"></param>
        /// <param name="serialId"></param>
        /// <returns></returns>
        public int QualityInspectionInputCheck(string purchaseOrderId,int serialId)
        {
            string proc = "ProcQualityInspectionInputCheck";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString,proc);

            sqlParams[0].Value = purchaseOrderId;           
            sqlParams[1].Value = serialId;    
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, sqlParams);

            // Index 2 is an output set by the procedure, read through ToString and int.Parse. A
            // NULL output becomes an empty string, and int.Parse then throws FormatException.
            return int.Parse(sqlParams[2].Value.ToString());
        }      

        /// <summary>
        /// 根据采购编号 获得采购信息
        /// </summary> 
        public DataSet GetOrderInfoById(string purchaseOrderId)
        {
            string proc = "ProcQualityInspectionPurchaseInfoSelect";

            SqlParameter[] sqlParams  = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            sqlParams[0].Value = purchaseOrderId;          

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, sqlParams);                     
        }

        /// <summary>
        /// 获取产品配置的批次名称
        /// </summary>
        /// <returns></returns>
        public DataSet GetProductSerialName(string purchaseOrderId)
        {
            string proc = "ProcProductSerialNameSelect";

            // This is built by hand like GetQualityReportInfo, so the name and size must agree
            // with ProcProductSerialNameSelect.
            SqlParameter[] sqlParams = new SqlParameter[]{new SqlParameter("@PurchaseCode",SqlDbType.NVarChar,50)};
             sqlParams[0].Value = purchaseOrderId;           

            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure,proc,sqlParams);
        }

        /// <summary>
        /// 根据采购编号和批次船号得到产品明细信息
        /// </summary>
        /// <param name="purchaseOrderId"></param>
        /// <param name="serialId"></param>
        /// <returns></returns>
        public DataSet GetProductDetailByOrderIdSerialId(string purchaseOrderId, int serialId)
        {
            string proc = "ProcQualityInspectionProductDetailSelect";
            // The purchase order goes first and the serial second, in the procedure's parameter
            // order.
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

            sqlParams[0].Value = purchaseOrderId;            
            sqlParams[1].Value = serialId  ;            
           
            return  SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, sqlParams);
        }

        /// <summary>
        /// 增加质检报告单头信息
        /// </summary>
        /// <param name="qualityInspectionDto"></param>
        public void AddQualityInspection(QualityInspectionDTO qualityInspectionDto)
        {            
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();
                // The transaction covers the header, details and problems, so a failure at any
                // step leaves none of them saved.
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    string proc = "ProcQualityReportInsert";

                    // The parameter set is discovered through connString but executed on tran.
                    // Indexes 0 to 6 are inputs, 7 returns the new report ID and 8 returns a
                    // success flag.
                    SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
                  
                          sqlParams[0].Value = qualityInspectionDto.PurchaseOrderId;
                          // Only the first ProductSerial entry is used, so the list must hold at
                          // least one serial. An empty list throws inside the try, which rolls
                          // back and rethrows.
                          sqlParams[1].Value = qualityInspectionDto.ProductSerial[0].SerialId ;
                          sqlParams[2].Value = qualityInspectionDto.Checker; 
                          sqlParams[3].Value = qualityInspectionDto.ArriveNumber; 
                          sqlParams[4].Value = qualityInspectionDto.CheckNumber;
                          sqlParams[5].Value = qualityInspectionDto.Quality; 
                          sqlParams[6].Value = qualityInspectionDto.QualityRate; 
                      
                   int result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParams);
                    // A false success flag rolls back and returns normally, so the caller gets no
                    // exception and InspectionId is left unchanged. The return also skips the
                    // auto-approval below.
                    if (!Convert.ToBoolean(sqlParams[8].Value))
                    {
                        tran.Rollback();
                        return;
                    }
                    else
                    {                       
                        // The new report ID is stored on the DTO because the detail inserts, the
                        // problem inserts and the approval step all key on it.
                        qualityInspectionDto.InspectionId = Convert.ToInt32(sqlParams[7].Value);                             
                    }                   

                   //新增质检明细
                    proc = "ProcQualityReportDetailInsert";
                    SqlParameter[] sqlParamsDetail = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

                    // The same parameter array is reused for every detail row, with each pass
                    // overwriting the four inputs before executing. An empty ProductDetails list
                    // inserts nothing and is not an error.
                    foreach (QualityInspectionDetailDTO qualityInspectionDetailDto in qualityInspectionDto.ProductDetails)
                    {
                         sqlParamsDetail[0].Value = qualityInspectionDto.InspectionId;
                         sqlParamsDetail[1].Value = qualityInspectionDetailDto.ProductId;
                         // Counts arrive as strings. A non-numeric or empty value makes int.Parse
                         // throw, which the catch turns into a rollback and rethrow.
                         sqlParamsDetail[2].Value = int.Parse(qualityInspectionDetailDto.SpotCheckNumber);                        
                         sqlParamsDetail[3].Value = int.Parse(qualityInspectionDetailDto.BrokenNumber);
                      
                         result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParamsDetail);

                         // Output index 4 is the per-row success flag, and one failed row discards
                         // the header and all earlier rows.
                         if (!Convert.ToBoolean(sqlParamsDetail[4].Value))
                         {
                             tran.Rollback();
                             return;
                         }
                    }
                   
                    
                   //新增入库质检问题列表
                    proc = "ProcQualityProblemInsert";
                     SqlParameter[] sqlParamsProblem= SqlHelperParameterCache.GetSpParameterSet(connString, proc);
                     // Problem rows follow the same reuse-and-check pattern, with the success flag
                     // at output index 3.
                     foreach (QualityProblemDTO qDto in qualityInspectionDto.Problems)
                    {
                     sqlParamsProblem[0].Value = qualityInspectionDto.InspectionId;
                     sqlParamsProblem[1].Value = qDto.ProblemTypeId;          
                     sqlParamsProblem[2].Value = qDto.ProblemTypeNumber;
                     result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParamsProblem);

                     if (!Convert.ToBoolean(sqlParamsProblem[3].Value))
                     {
                         tran.Rollback();
                         return;
                     }
                    }
                   {
                       // Commit is reached only when every flag was true.
                       tran.Commit();
                    
                   }
                }
                catch
                {
                    // Rolling back and then rethrowing undoes every step already run on tran while
                    // still passing the original exception to the caller.
                    tran.Rollback();
                    throw;
                }
            }

            //增加自动审核的控制：
            //所抽检查率或合格率达到标准，则自动审核质检报告单。
            if (qualityInspectionDto.QualityRate >= decimal.Parse("0.95") ||              
              qualityInspectionDto.CheckNumber >= qualityInspectionDto.ArriveNumber ||
              qualityInspectionDto.SuggestionId == (int)QualityInspectionSuggestion.Concessionnaire)  
            {
                // This block is reached only after the commit, since every failure path returns or
                // throws first. Approval runs on its own connection outside the transaction, so if
                // it fails the saved report stays unapproved. Any one condition is enough:
                // QualityRate 0.96 passes the 0.95 threshold, CheckNumber 100 against ArriveNumber
                // 100 passes as a full inspection even with QualityRate 0.80, and a
                // Concessionnaire suggestion passes regardless of the numbers.
                string proc = "ProcQualityInspectionApprove";
                SqlParameter[] Aprasm = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
                Aprasm[0].Value = qualityInspectionDto.InspectionId;
                // Index 1 is fixed at 0 for every automatic approval.
                Aprasm[1].Value = 0;
                Aprasm[2].Value = qualityInspectionDto.Checker;//设置审核人为质检员                       
                SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, Aprasm);
            }    
        }

        /// <summary>
        /// 质检单审核通过后更新采购单的抽检率和合格率
        /// </summary>
        /// <param name="purchaseOrderId"></param>
        public void UpdateCheckPercentageAndQualificationRate(string purchaseOrderId)
        {
            DataTable dt = null;
            string proc = "ProcQualityInspectionCheckRateQualityRateSelect";
            SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            sqlParams[0].Value = purchaseOrderId;

            // Only Tables[0] is read, so the procedure must return at least one result set.
            dt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, sqlParams).Tables[0];
           
            // Only the first row is used, because the loop breaks after one pass. An empty result
            // leaves the purchase order unchanged.
            foreach (DataRow dr in dt.Rows)
            {
                //抽检率
               decimal checkPercentage = decimal.Round(decimal.Parse(dr["CheckPercentage"].ToString()),3);                
               //合格率
               decimal qualificationRate = decimal.Round(decimal.Parse(dr["QualificationRate"].ToString()),3);

                //更新采购单的抽检率和合格率
               proc = "ProcQualityInspectionPurchaseUpdate";
               // The rates were parsed from their string form, so a NULL column becomes an empty
               // string and decimal.Parse throws. decimal.Round to three places uses banker's
               // rounding, so 0.1235 becomes 0.124 and 0.1245 also becomes 0.124.
               sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

               sqlParams[0].Value = purchaseOrderId;
               sqlParams[1].Value = checkPercentage;
               sqlParams[2].Value = qualificationRate;

               // This update runs on its own connection with no transaction.
               SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, proc, sqlParams);

               break;//只执行一次
            }    
        }

        /// <summary>
        /// 修改质检单头信息
        /// </summary>
        /// <param name="qualityInspectionDto"></param>
        public void ModifyQualitInspection(QualityInspectionDTO qualityInspectionDto)
        {           
            using (SqlConnection conn = new SqlConnection(connString))
            {
                conn.Open();

                // The header update, problem replacement and detail replacement share this
                // transaction, so a rollback also restores the deleted problem and detail rows.
                SqlTransaction tran = conn.BeginTransaction();
                try
                {
                    //修改
                    string proc = "ProcQualityInspectionUpdate";

                    SqlParameter[] sqlParams = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
                   
                    sqlParams[0].Value = qualityInspectionDto.InspectionId;                    
                    sqlParams[1].Value = qualityInspectionDto.ArriveNumber;
                    sqlParams[2].Value = qualityInspectionDto.CheckNumber;
                    sqlParams[3].Value = qualityInspectionDto.Quality;
                    sqlParams[4].Value = qualityInspectionDto.QualityRate;
                   
                    // The header update returns no success flag, so only an exception stops the
                    // method at this step.
                    int result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParams);                 

                    //删除质检问题列表
                    proc = "ProcQualityInspectionProblemDelete";

                    // Existing problems are deleted first and the DTO's Problems list is inserted
                    // in their place. An empty list leaves the report with no problems.
                    SqlParameter[] sqlParamsDelProblem = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

                    sqlParamsDelProblem[0].Value = qualityInspectionDto.InspectionId;
                    result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParamsDelProblem);

                    //新增质检问题列表
                    proc = "ProcQualityProblemInsert";
                    SqlParameter[] sqlParamsProblem = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
                    foreach (QualityProblemDTO qDto in qualityInspectionDto.Problems)
                    {
                        sqlParamsProblem[0].Value = qualityInspectionDto.InspectionId;
                        sqlParamsProblem[1].Value = qDto.ProblemTypeId;
                        sqlParamsProblem[2].Value = qDto.ProblemTypeNumber;                       

                        result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParamsProblem);                                          
                        // A false flag rolls back the header change and the deletion too, then
                        // returns without an error.
                        if (!Convert.ToBoolean(sqlParamsProblem[3].Value))
                        {                         
                          tran.Rollback();
                          return;
                        }
                    }

                    //删除 质检报告单明细
                    proc = "ProcQualityInspectionDetailDelete";

                    // Details are replaced the same way after the problems, with the same per-row
                    // flag at output index 4 and the same int.Parse conversion of the string
                    // counts.
                    SqlParameter[] sqlParamsDel = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
                    sqlParamsDel[0].Value = qualityInspectionDto.InspectionId;

                    result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParamsDel);
                   

                    //新增质检明细
                    proc = "ProcQualityReportDetailInsert";
                    SqlParameter[] sqlParamsDetail = SqlHelperParameterCache.GetSpParameterSet(connString, proc);

                    foreach (QualityInspectionDetailDTO qualityInspectionDetailDto in qualityInspectionDto.ProductDetails)
                    {
                        sqlParamsDetail[0].Value = qualityInspectionDto.InspectionId;
                        sqlParamsDetail[1].Value = qualityInspectionDetailDto.ProductId;
                        sqlParamsDetail[2].Value = int.Parse(qualityInspectionDetailDto.SpotCheckNumber);
                        sqlParamsDetail[3].Value = int.Parse(qualityInspectionDetailDto.BrokenNumber);

                        result = SqlHelper.ExecuteNonQuery(tran, CommandType.StoredProcedure, proc, sqlParamsDetail);
                        if (!Convert.ToBoolean(sqlParamsDetail[4].Value))
                        {
                             tran.Rollback();
                             return;
                        }
                    }
                    
                    // Unlike AddQualityInspection, no automatic approval follows a successful
                    // modify.
                    tran.Commit();
                }
                catch
                {
                    // An exception from any step, including int.Parse, undoes every change before
                    // it propagates.
                    tran.Rollback();
                    throw;
                }
            }          
        }
    }
}
