/*
 * Stores and reads supplier bills and the print snapshots of the pay-info settlements they are
 * grouped into, using SqlHelper against SQL Server. A bill's State column moves through a fixed
 * path: Create inserts it at 0, Cancel moves 0 to -1, SettleBalanceConfirm moves 0 to 5 and
 * records the settlement number, and SettleBalanceApprove moves 5 to 10 while SettleBalanceDefault
 * moves 5 back to 0. Every method overwrites the inherited cmdText field before executing it, so
 * that field holds only the statement of the latest call. The query methods share one column list
 * and turn each row into a SupplierBillInfo through DataReaderToModel.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Supplier;
using Selnotec.ERP.Common.Data;

namespace Selnotec.ERP.DAL.Supplier
{
    public class SupplierBill : DalBase
    {
        /// <summary>
        /// 新建单据
        /// </summary>
        /// <param name="supplierBill"></param>
        public void Create(SupplierBillInfo supplierBill)
        {

            // The statement inserts the row with State 0 and RecordTime taken from the server
            // clock, then selects scope_identity so the same round trip returns the new BillId.
            this.cmdText = @" INSERT INTO SupplierBill(SupplierId,BillType,BillSum,Recorder,RecordTime,RelateBillId,Weight,State)
    VALUES(@SupplierId,@BillType,@BillSum,@Recorder,getdate(),@RelateBillId,@Weight,0) ;SELECT scope_identity()";

            SqlParameter[] paramArray = {  new SqlParameter("@SupplierId",SqlDbType.Int,4),
                                           new SqlParameter("@BillType",SqlDbType.SmallInt,2),
                                           new SqlParameter("@BillSum",SqlDbType.Decimal,20),
                                           new SqlParameter("@Recorder",SqlDbType.NVarChar,20),
                                           new SqlParameter("@RelateBillId",SqlDbType.VarChar,500),
                                           new SqlParameter("@Weight",SqlDbType.Decimal,20)};
            // SupplierId and BillType are cast so their values match the Int and SmallInt
            // parameter types declared above.
            paramArray[0].Value = (int)supplierBill.SupplierId;
            paramArray[1].Value = (short)supplierBill.BillType;
            paramArray[2].Value = supplierBill.BillSum;
            paramArray[3].Value = supplierBill.Recorder;
            paramArray[4].Value = supplierBill.RelateBillId;
            paramArray[5].Value = supplierBill.Weight;
            // scope_identity comes back as a decimal, so Convert.ToInt32 turns it into the int id
            // that is written back onto the caller's object.
            supplierBill.BillId =Convert.ToInt32( SqlHelper.ExecuteScalar(this.connString, CommandType.Text, cmdText, paramArray));
        }
        /// <summary>
        /// 取消单据 成功返回true
        /// </summary>
        /// <param name="id">单据id</param>
        /// <returns></returns>
        public bool Cancel(int id)
        {
            // The state=0 condition means only an unsettled bill can be cancelled. A bill that is
            // already in settlement (5), settled (10) or cancelled, or an id that does not exist,
            // updates no row, so the method returns false.
            this.cmdText = String.Format("update SupplierBill set state=-1 where BillId={0} and state=0", id);
            return SqlHelper.ExecuteNonQuery(this.connString, CommandType.Text, cmdText) > 0;
        }

        /// <summary>
        /// 确认批量结算单(批量单确认)
        /// </summary>
        /// <param name="billIds"></param>
        /// <param name="payInfoId">供应商结算单的ID</param>
        public void SettleBalanceConfirm(List<String> billIds, Int32 payInfoId)
        {
            // Only bills still at state 0 are moved to 5. Bills already in settlement or cancelled
            // are left as they are, and the method does not report how many rows changed.
            cmdText = @" UPDATE SupplierBill SET 
   State=5,PayInfoSerialNo='{1}' WHERE state = 0 and billid in ({0})";

            // Each bill id gets its own parameter, and only the generated names go into the IN
            // list. For example, ids "7" and "9" with payInfoId 12 give "billid in
            // (@BillId0,@BillId1)" and PayInfoSerialNo='12'.
            List<String> paramNames = new List<String>();
            SqlParameter[] paramArray = new SqlParameter[billIds.Count];
            for (int i = 0; i < billIds.Count; i++)
            {
                String paramName = "@BillId" + i;
                paramNames.Add(paramName);
                paramArray[i] = new SqlParameter(paramName, SqlDbType.NVarChar);
                paramArray[i].Value = (object)billIds[i] ?? DBNull.Value;
            }

            cmdText = String.Format(cmdText, String.Join(",", paramNames.ToArray()), payInfoId);
            // The settlement writes in this class run on CurrentConnection, while Create and the
            // queries open connString.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, paramArray);
        }

        /// <summary>
        /// 审批单据关联结算单进行确认收款操作,成功后修改本地供应商批量结算单状态
        /// </summary>
        /// <param name="payInfoId"></param>
        public void SettleBalanceApprove(int payInfoId)
        {
            // Only bills at state 5 that carry this settlement number become 10, and BalanceTime
            // is set from the server clock at that moment.
            cmdText = @" UPDATE SupplierBill SET 
   State=10,BalanceTime=getdate() where PayInfoSerialNo = {0} and state = 5";
            cmdText = String.Format(cmdText, payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText);
        }

        /// <summary>
        /// 审批不通过，结算单状态回滚到未结算,将结算单号设置为零
        /// </summary>
        /// <param name="payInfoId"></param>
        public void SettleBalanceDefault(int payInfoId)
        {
            // Sets the bills back to state 0 and clears both the settlement link and BalanceTime.
            // Because PayInfoSerialNo becomes 0, QueryUnBalancedByPayInfoId can no longer find
            // these bills by the old number, so it must be called before this method.
            cmdText = @" UPDATE SupplierBill SET 
   State=0,PayInfoSerialNo=0,BalanceTime = NULL WHERE PayInfoSerialNo = {0} and state = 5";
            cmdText = String.Format(cmdText, payInfoId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText);
        }

        /// <summary>
        /// 将dataReader数据转换为supplierBill对象模型
        /// </summary>
        /// <param name="dr"></param>
        /// <returns></returns>
        private static SupplierBillInfo DataReaderToModel(IDataReader dr)
        {
            SupplierBillInfo m = new SupplierBillInfo();
            // The direct casts expect BillId and State as int, BillType as smallint, and BillSum
            // and Weight as decimal, with none of them NULL.
            m.BillId = (int)dr["BillId"];
            m.SupplierId = (int)dr["SupplierId"];
            m.BillType = (Int16)dr["BillType"];
            m.BillSum = (decimal)dr["BillSum"];
            m.Recorder = dr["Recorder"].ToString();
            m.RecordTime = Convert.ToDateTime(dr["RecordTime"]);
            // ToString turns a NULL RelateBillId into an empty string instead of throwing.
            // BalanceContractCode below is read the same way.
            m.RelateBillId = (string)dr["RelateBillId"].ToString();
            m.Weight = (decimal)dr["Weight"];
            m.State = (int)dr["State"];
            m.BalanceTime = dr["BalanceTime"] == System.DBNull.Value ? null : new System.Nullable<System.DateTime>(Convert.ToDateTime(dr["BalanceTime"]));
            m.BalanceContractCode = dr["BalanceContractCode"].ToString();
            // BillType2 and State2 come from the CASE expressions in the queries. Only BillType
            // 10, 20 or 21 and State 0, 5 or 10 produce text; any other code yields NULL, which
            // this cast cannot convert.
            m.BillType2 = (string)dr["BillType2"];
            m.State2 = (string)dr["State2"];
            // When there is no settlement number, PayInfoSerialNo keeps the model's default value.
            if (dr["PayInfoSerialNo"] != DBNull.Value)
            {
                m.PayInfoSerialNo = (int)dr["PayInfoSerialNo"];
            }
            return m;
        }

        public IList<SupplierBillInfo> Query(int supplierId, DateTime begin, DateTime end, int state)
        {
            cmdText = @"SELECT BillId,SupplierId,BillType,BillSum,Recorder,RecordTime,RelateBillId,Weight,State,BalanceContractCode,BalanceTime,payinfoserialno,
               case when BillType = 10 then '运费' when BillType = 20 then '延期到货扣款' when BillType = 21 then '质量扣款' end BillType2,  
               case when State = 0 then '未结算' when State = 5 then '待结算' when State = 10 then '已结算' end State2  
            FROM SupplierBill where (RecordTime between '{0}' and '{1}') and state != - 1 and SupplierId={2} {3} ORDER BY RecordTime ";
            // Dates use the sortable "s" pattern (yyyy-MM-ddTHH:mm:ss), and BETWEEN includes both
            // ends. A negative state drops the state filter, so every non-cancelled bill is
            // returned; a state of 5 appends " and state=5".
            cmdText = String.Format(cmdText, begin.ToString("s"), end.ToString("s"), supplierId, state < 0 ? "" : " and state=" + state);
            IList<SupplierBillInfo> list = new List<SupplierBillInfo>();
            using (IDataReader dr = SqlHelper.ExecuteReader(base.connString, CommandType.Text, cmdText))
            {
                while (dr.Read())
                {
                    SupplierBillInfo m = DataReaderToModel(dr);
                    list.Add(m);
                }
            }
            return list;
        }


        /// <summary>
        /// 根据合同编号收集供应商单据
        /// </summary>
        /// <param name="contractCode"></param>
        /// <param name="begin"></param>
        /// <param name="end"></param>
        /// <param name="state"></param>
        /// <returns></returns>
        public IList<SupplierBillInfo> QueryByContract(string contractCode, DateTime begin, DateTime end, string state)
        {
            cmdText = @"SELECT BillId,SupplierId,BillType,BillSum,Recorder,RecordTime,RelateBillId,Weight,State,BalanceContractCode,BalanceTime,payinfoserialno,
               case when BillType = 10 then '运费' when BillType = 20 then '延期到货扣款' when BillType = 21 then '质量扣款' end BillType2,  
               case when State = 0 then '未结算' when State = 5 then '待结算' when State = 10 then '已结算' end State2  
            FROM SupplierBill where (RecordTime between '{0}' and '{1}') and state != - 1 and BalanceContractCode=@ContractCode {2} ORDER BY RecordTime ";
            // Only the empty string drops the state filter. A null state still adds "state =
            // @State", and then @State is sent as "", as is a null contractCode.
            cmdText = String.Format(cmdText, begin.ToString("s"), end.ToString("s"), state == "" ? "" : " and state = @State");
            SqlParameter[] paramArray = { new SqlParameter("@ContractCode", SqlDbType.NVarChar),
                                          new SqlParameter("@State", SqlDbType.NVarChar) };
            paramArray[0].Value = contractCode ?? "";
            paramArray[1].Value = state ?? "";
            IList<SupplierBillInfo> list = new List<SupplierBillInfo>();
            using (IDataReader dr = SqlHelper.ExecuteReader(base.connString, CommandType.Text, cmdText, paramArray))
            {
                while (dr.Read())
                {
                    SupplierBillInfo m = DataReaderToModel(dr);
                    list.Add(m);
                }
            }
            return list;
        }

        /// <summary>
        /// 如果结算单没通过，查询关联结算单的未结算单据
        /// </summary>
        /// <param name="payInfoId"></param>
        public IList<SupplierBillInfo> QueryUnBalancedByPayInfoId(int payInfoId)
        {
            // Joining PayInfo returns only bills whose settlement number exists there. There is no
            // state filter, so bills at 5 and 10 are both returned.
            cmdText = @"SELECT BillId,sb.SupplierId,BillType,BillSum,Recorder,RecordTime,RelateBillId,Weight,State,BalanceContractCode,BalanceTime,sb.payinfoserialno,
                case when BillType = 10 then '运费' when BillType = 20 then '延期到货扣款' when BillType = 21 then '质量扣款' end BillType2,
               case when State = 0 then '未结算' when State = 5 then '待结算' when State = 10 then '已结算' end State2 
                FROM SupplierBill sb
                JOIN dbo.PayInfo AS ppi ON ppi.PayInfoSerialNo = sb.PayInfoSerialNo
                where ppi.PayInfoSerialNo = {0} ";
            cmdText = String.Format(cmdText, payInfoId);
            IList<SupplierBillInfo> list = new List<SupplierBillInfo>();
            using (IDataReader dr = SqlHelper.ExecuteReader(base.connString, CommandType.Text, cmdText))
            {
                while (dr.Read())
                {
                    SupplierBillInfo m = DataReaderToModel(dr);
                    list.Add(m);
                }
            }
            return list;
        }


        public void InsertPayInfoPrintSnap(string payInfoId, decimal yingfuzhangkuan, decimal daoqiyingfu, decimal gongyingshangqianfei, decimal leijikouzhibaojin, decimal yibaoweipi)
        {
            // The insert lists no columns, so the values must match the table's column order: the
            // pay-info id, the current server time, then the five amounts.
            cmdText = "Insert into PayInfoPrintSnap values(@PayInfoId, getdate(), @Yingfuzhangkuan, @Daoqiyingfu, @Gongyingshangqianfei, @Leijikouzhibaojin, @Yibaoweipi)";
            SqlParameter[] paramArray = { new SqlParameter("@PayInfoId", SqlDbType.NVarChar),
                                          new SqlParameter("@Yingfuzhangkuan", SqlDbType.Decimal),
                                          new SqlParameter("@Daoqiyingfu", SqlDbType.Decimal),
                                          new SqlParameter("@Gongyingshangqianfei", SqlDbType.Decimal),
                                          new SqlParameter("@Leijikouzhibaojin", SqlDbType.Decimal),
                                          new SqlParameter("@Yibaoweipi", SqlDbType.Decimal) };
            paramArray[0].Value = payInfoId ?? "";
            paramArray[1].Value = yingfuzhangkuan;
            paramArray[2].Value = daoqiyingfu;
            paramArray[3].Value = gongyingshangqianfei;
            paramArray[4].Value = leijikouzhibaojin;
            paramArray[5].Value = yibaoweipi;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, cmdText, paramArray);
        }

        /// <summary>
        /// Returns every snapshot row for the pay-info id; the caller checks the table's row count
        /// to decide whether a snapshot exists. A null id is searched as "".
        /// </summary>
        public DataSet ExistPayInfoInSnap(string payInfoId)
        {
            cmdText = "select * from PayInfoPrintSnap where payInfoSerialNo = @PayInfoId";
            SqlParameter parameter = new SqlParameter("@PayInfoId", SqlDbType.NVarChar);
            parameter.Value = payInfoId ?? "";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, parameter);
        }


        public void InsertPayInfoPrintSnapBySerialize(string payInfoId,byte[] data)
        {
            this.cmdText = "Insert into PayInfoPrintSnapBySerialize(PayInfoCode, SerializeDataByBlob) values(@payInfoId,@image)";
            // The Image parameter is sized from data.Length, so data must not be null. The
            // pay-info code goes in as NVarChar limited to 50.
            SqlParameter[] parameterArray = new SqlParameter[]
            {
                new SqlParameter("@payInfoId", SqlDbType.NVarChar, 50),
                new SqlParameter("@image", SqlDbType.Image, data.Length)
            };
            parameterArray[0].Value = payInfoId;
            parameterArray[1].Value = data;
            // ExecuteScalar runs the insert, and its return value is discarded.
            SqlHelper.ExecuteScalar(this.connString, CommandType.Text, this.cmdText, parameterArray);
        }

        /// <summary>
        /// 通过结算单号，查询打印序列化表中是否存在结算单
        /// </summary>
        /// <param name="payInfoId">结算单号</param>
        /// <returns>DataSet</returns>
        public DataSet ExistPayInfoInSnapBySerialize(string payInfoId)
        {
            // Looks up serialized snapshots by PayInfoCode, the column that
            // InsertPayInfoPrintSnapBySerialize writes. A null id is matched as "".
            cmdText = @"select * from PayInfoPrintSnapBySerialize pipsbs WHERE pipsbs.PayInfoCode =  @PayInfoId";
            SqlParameter parameter = new SqlParameter("@PayInfoId", SqlDbType.NVarChar);
            parameter.Value = payInfoId ?? "";
            DataSet dSet = SqlHelper.ExecuteDataset(connString, CommandType.Text, cmdText, parameter);
            return dSet;
        }
    }
}
