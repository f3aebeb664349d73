/*
 * Data access for return batches: edits batch head and detail rows through stored procedures,
 * reads batches into DataSets, streams per-product summaries for printing and export as
 * SqlDataReaders, and inserts in-store log rows. Every method first assigns the inherited SPNAME,
 * so that field holds whatever command text this instance ran last. Most calls open their own
 * connection from connString, while QueryBatchWithUnitWork and AddLog run on the CurrentConnection
 * inherited from DalBase. A reader returned by the print and export methods keeps its connection
 * open until the caller closes it.
 */
using System;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Data;
using Selnotec.ERP.Model.Stock.Voucher;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    /// <summary>
    /// 入库批次 data to object
    /// </summary>
    public class ReturnBatch : DalBase
    {
       
        /// <summary>
        /// 修改入库批次主信息
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="mReturnBatchHead"></param>
        /// <returns></returns>
        public bool EditHead(int iIndex, ReturnBatchHead mReturnBatchHead)
        {
            // The procedure name also serves as the key for the parameter cache lookup on the next
            // line.
            SPNAME = "ProcReturnsBatchHeadEdit";
            // Parameters are discovered from the procedure and then filled by position, so these
            // indexes must follow the procedure's parameter order.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameters[0].Value = iIndex;
            parameters[1].Value = mReturnBatchHead.BatchNo;
            // The third parameter is always sent as an empty string, whatever the model holds.
            parameters[2].Value = string.Empty;
            parameters[3].Value = mReturnBatchHead.CreatMan;
            parameters[4].Value = mReturnBatchHead.UpdateMan;
            parameters[5].Value = mReturnBatchHead.HouseCode;
            // Slot 6 gets no input value because it is read after execution as the result.
            parameters[7].Value = mReturnBatchHead.BatchType;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SPNAME, parameters);
            // The procedure must set slot 6; for example, 1 converts to true and 0 to false.
            return Convert.ToBoolean(parameters[6].Value);
        }

        /// <summary>
        /// 修改入库批次明细
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="mReturnBatchDetail"></param>
        /// <returns></returns>
        public bool EditDetail(int iIndex, ReturnBatchDetail mReturnBatchDetail)
        {
            SPNAME = "ProcReturnsBatchDetailEdit";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameters[0].Value = iIndex;
            parameters[1].Value = mReturnBatchDetail.BatchNo;
            parameters[2].Value = mReturnBatchDetail.ReturnsCode;
            parameters[3].Value = mReturnBatchDetail.CreatMan;
            parameters[4].Value = mReturnBatchDetail.UpdateMan;
            // Detail status is passed through as given; the print query below treats detail status
            // 1 as not deleted.
            parameters[5].Value = mReturnBatchDetail.Status;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SPNAME, parameters);
            // The result flag comes from slot 6, in the same way as in EditHead.
            return Convert.ToBoolean(parameters[6].Value);
        }

        /// <summary>
        /// 查询批次
        /// </summary>
        /// <param name="iIndex"></param>
        /// <param name="strBatchNo"></param>
        /// <returns></returns>
        public DataSet QueryBatch(int iIndex, string strBatchNo)
        {
            // The bracketed name matches the one in GetReaderByBatchNo, so both methods share a
            // single cache entry.
            SPNAME = "[ProcReturnsBatchQuery]";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameters[0].Value = iIndex;
            parameters[1].Value = strBatchNo;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, SPNAME, parameters);
        }

        /// <summary>
        /// 查询批次
        /// </summary>
        /// <returns></returns>
        public DataSet QueryBatchWithUnitWork(int iIndex, string strBatchNo)
        {
            SPNAME = "[ProcReturnsBatchQuery]";
            // The two parameters are built by hand rather than discovered, so no extra round trip
            // is made on the connection; the VarChar size is left to be inferred from the value.
            SqlParameter[] parameters = 
            { 
                new SqlParameter("@Index", SqlDbType.Int),
                new SqlParameter("@BatchNo", SqlDbType.VarChar)
            };
            parameters[0].Value = iIndex;
            parameters[1].Value = strBatchNo;
            // The query runs on CurrentConnection instead of opening a new connection from
            // connString.
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, SPNAME, parameters);
        }


        #region 入库批次打印
        /// <summary>
        /// 按批次号获取批次商品汇总
        /// </summary>
        /// <returns></returns>
        public SqlDataReader GetReaderByBatchNo(int batchType, string strBatchNo)
        {
            // A batchType of 0 uses inline SQL over returns forms; any other value calls the
            // procedure with a fixed index.
            if (batchType == 0)
            {
                // Sums the amount per product and size for the batch's warehouse and orders the
                // rows by quality position. Only forms with status 0, detail rows with status 1
                // and batches with status 2 are included. The inner joins drop products that lack
                // a storage row in that warehouse or a matching order form, and the sum column has
                // no name.
                SPNAME = @"select rbh.BatchNo,rd.ProductCode, rd.ProductName, rd.Size, sum(rd.Amount),st.qualitypos
                 from returnbatchhead rbh
                 join returnbatchdetail rbd on rbh.batchno = rbd.batchno
                 join returnsform rf on rbd.returnscode = rf.returnscode
                 join returnsdetail rd on rf.returnscode = rd.returnscode
                 join orderform oof on rf.formcode = oof.formcode
                 join storage st on rd.productcode = st.productcode and st.housecode = rbh.housecode
                 where rbh.batchno = @BatchNo and rf.status = 0--只找未入库未取消的单
                 and rbd.status = 1 --未删除的单据
                 and rbh.status = 2 --已确认批次
                 group by rbh.batchno,st.qualitypos,rd.ProductCode, rd.Size, rd.ProductName order by st.qualitypos";
                // A null batch number is replaced by an empty string, so the parameter is always
                // supplied.
                return SqlHelper.ExecuteReader(connString, CommandType.Text, SPNAME, new SqlParameter("@BatchNo", strBatchNo ?? string.Empty));
            }
            else
            {
                SPNAME = "[ProcReturnsBatchQuery]";
                SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
                // The fixed index 6 is sent here, whatever index other callers use.
                parameters[0].Value = 6;
                parameters[1].Value = strBatchNo;
                return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, SPNAME, parameters);
            }
        }

        #endregion

        #region 入库批次导出
        /// <summary>
        /// 按批次号导出批次商品汇总
        /// </summary>
        /// <returns></returns>
        public SqlDataReader ExportByBatchNo(int batchType, string strBatchNo)
        {
            if (batchType == 0)
            {
                // Same summary as the print query, but without the form and head status filters,
                // so the export also covers forms in any state and batches that are not confirmed.
                SPNAME = @"select rbh.BatchNo,rd.ProductCode, rd.ProductName, rd.Size, sum(rd.Amount),st.qualitypos
                 from returnbatchhead rbh
                 join returnbatchdetail rbd on rbh.batchno = rbd.batchno
                 join returnsform rf on rbd.returnscode = rf.returnscode
                 join returnsdetail rd on rf.returnscode = rd.returnscode
                 join orderform oof on rf.formcode = oof.formcode
                 join storage st on rd.productcode = st.productcode and st.housecode = rbh.housecode
                 where rbh.batchno = @BatchNo and rbd.status = 1 --未删除的单据
                 group by rbh.batchno,st.qualitypos,rd.ProductCode, rd.Size, rd.ProductName order by st.qualitypos";
            }
            else
            {
                // Non-zero batch types read parcel lists through ReturnBatchDetailAbnormity. The
                // left join keeps products that have no storage row, and their QualityPos is NULL,
                // which sorts first. Unlike the branch above, the sum column is named Amount here.
                SPNAME = @"SELECT rbh.BatchNo,pd.ProductCode,pd.ProductName,pd.Size,SUM(pd.Amount) Amount,st.QualityPos
						FROM ReturnBatchHead rbh
							JOIN ReturnBatchDetailAbnormity rbd ON rbh.BatchNo = rbd.BatchNo
							JOIN ParcelList p ON p.ParcelListNo = rbd.ParcelListNo
							JOIN ParcelListDetail pd ON p.ParcelListNo = pd.ParcelListNo
							LEFT JOIN Storage st ON pd.ProductCode = st.ProductCode AND st.HouseCode = rbh.HouseCode
						WHERE rbh.BatchNo = @BatchNo AND rbd.Status = 1 --未删除的单据
						GROUP BY st.QualityPos,pd.ProductCode,pd.ProductName,pd.Size,rbh.BatchNo
						ORDER BY st.QualityPos";
            }
            // Both branches share this call and the same null-to-empty handling for the batch
            // number.
            return SqlHelper.ExecuteReader(connString, CommandType.Text, SPNAME, new SqlParameter("@BatchNo", strBatchNo ?? string.Empty));
        }

        #endregion


        /// <summary>
        /// 保存日志
        /// </summary>
        /// <param name="log"></param>
        /// <param name="oper"></param>
        public void AddLog(ReturnBatchInHouseLog log, string oper)
        {
            // The single @Oper value fills both CreateBy and UpdateBy.
            SPNAME = @"INSERT INTO ReturnBatchInStoreLog(BatchNo,ProductCode,Quantity,NormalQuantity,ReturnBroken,NoReturnBrokenA,NoReturnBrokenB,CreateBy,UpdateBy)
VALUES(@BatchNo,@ProductCode,@Quantity,@NormalQuantity,@ReturnBroken,@NoReturnBrokenA,@NoReturnBrokenB,@Oper,@Oper)";
            // Null strings become empty strings, while the numeric fields are passed as they are.
            SqlParameter[] parameters =
            {
                new SqlParameter("@BatchNo", (object)log.BatchNo ?? string.Empty),
                new SqlParameter("@ProductCode", (object)log.ProductCode ?? string.Empty),
                new SqlParameter("@Quantity", log.Quantity),
                new SqlParameter("@NormalQuantity", log.NormalQuantity),
                new SqlParameter("@ReturnBroken", log.ReturnBroken),
                new SqlParameter("@NoReturnBrokenA", log.NoReturnBrokenA),
                new SqlParameter("@NoReturnBrokenB", log.NoReturnBrokenB),
                new SqlParameter("@Oper", (object)oper ?? string.Empty)
            };

            // The insert runs on CurrentConnection and returns nothing, so the affected row count
            // is not checked.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, SPNAME, parameters);
        }

    }
}
