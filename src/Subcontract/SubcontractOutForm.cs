/*
 * Reads and writes subcontract out-forms and moves them through their statuses. Save creates a
 * form through a stored procedure and returns the id the procedure reports. Delete, OutStore and
 * Close call procedures that report a numeric result code, with 1 meaning success. Auditing and
 * Reject run inline UPDATEs that only touch a form in an allowed status. GetById and Query select
 * form rows joined to Supplier and map each row to a DTO through DataRowBind, and Query builds its
 * WHERE clause and parameter list through BindQueryCriteriaString. Every method stores its command
 * text in the inherited field d before running it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;
using Selnotec.Services.Logistics.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;

namespace Selnotec.ERP.DAL.Subcontract
{
    public class SubcontractOutForm: DalBase
    {
        #region U.S ISubcontractOutFormService 成员

        /// <summary>
        /// The insert procedure runs on CurrentConnection, and its output parameter returns the new
        /// form id, which is at most 20 characters.
        /// </summary>
        public string Save(Selnotec.Services.Logistics.Subcontract.DTO.SubcontractOutFormDTO subcontractOutFormDTO)
        {
            d = "ProcSubcontractOutFormInsert";

            SqlParameter outFormParam = new SqlParameter("@SubcontractOutFormId", SqlDbType.NVarChar, 20);
            outFormParam.Direction = ParameterDirection.Output;

            // The output parameter is last in the array and gets no value; only the first six are
            // filled from the DTO.
            SqlParameter[] sqlParams = new SqlParameter[]{
                new SqlParameter("@OutHouseCode",SqlDbType.VarChar,10),
                new SqlParameter("@ContractCode",SqlDbType.NVarChar,50),
                new SqlParameter("@TransferHouseCode",SqlDbType.VarChar,10),
                new SqlParameter("@SupplierId",SqlDbType.Int,4),
                new SqlParameter("@Description",SqlDbType.NVarChar,254),
                new SqlParameter("@Operator", SqlDbType.NVarChar, 20),
                outFormParam
            };
            sqlParams[0].Value = subcontractOutFormDTO.OutWarehouseId;
            sqlParams[1].Value = subcontractOutFormDTO.ContractId;
            sqlParams[2].Value = subcontractOutFormDTO.TransferWarehouseId;
            // The DTO holds SupplierId as a string, while the parameter is typed Int, so ADO.NET
            // converts it when the command runs; a value such as "12" converts, but a value that
            // is not a number fails at that point.
            sqlParams[3].Value = subcontractOutFormDTO.SupplierId;
            sqlParams[4].Value = subcontractOutFormDTO.Description;
            sqlParams[5].Value = subcontractOutFormDTO.MakeBy;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, d, sqlParams);

            // If the procedure leaves the output unset, Value is DBNull and ToString gives an
            // empty string rather than null.
            return (outFormParam.Value).ToString();

        }

        public void Delete(string id, string staffName)
        {
            d = "ProcSubcontractOutFormCancel";

            SqlParameter rsParam = new SqlParameter("@Rs", SqlDbType.Int);
            rsParam.Direction = ParameterDirection.Output;

            SqlParameter[] sqlParams = new SqlParameter[]{
                new SqlParameter("@OutFormId",SqlDbType.NVarChar,20),
                new SqlParameter("@UpdateBy",SqlDbType.NVarChar,20),
                rsParam
            };
            sqlParams[0].Value = id;
            sqlParams[1].Value = staffName;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, d, sqlParams);

            // The value is parsed from its text, so an unset DBNull output becomes an empty string
            // and int.Parse throws a FormatException.
            int rs = int.Parse((rsParam.Value).ToString());
            if (rs == 1)
            {
                return;
            }
            else
            {
                switch (rs)
                {
                    case -1: throw new Exception("要取消的委托加工出库单不存在或不是已制单和已驳回状态");
                    case -2: throw new Exception("更新委托加工单状态失败");
                    case -3: throw new Exception("没有出库明细");
                    case -4: throw new Exception("还可订量失败");
                    default: return;
                }
            }
        }

        /// <summary>
        /// 审批
        /// </summary>
        public void Auditing(string id, string operateBy)
        {
            // The status numbers are written into the SQL text, so the UPDATE only changes a form
            // whose status is 已制单 or 已驳回 and sets it to 已审批.
            d = string.Format(
                @"UPDATE SubcontractOutForm
					SET	AuditingBy = @AuditingBy,
						AudtingTime = getdate(),
						Status = {0}
					WHERE SubcontractOutFormId=@Id AND Status IN ({1})",
                (int)SubcontractOutFormStatus.已审批,
                (int)SubcontractOutFormStatus.已制单 + "," + (int)SubcontractOutFormStatus.已驳回
                );

            SqlParameter[] sqlParams = new SqlParameter[]{
                new SqlParameter("@AuditingBy", (object)operateBy ?? string.Empty),
                new SqlParameter("@Id", (object)id ?? string.Empty)
            };

            // This call passes connString rather than CurrentConnection, so SqlHelper opens a
            // connection of its own for this statement.
            int effectCount = SqlHelper.ExecuteNonQuery(connString, CommandType.Text, d, sqlParams);
            // Zero rows, meaning an unknown id or a form in another status such as 已出库, throws;
            // more than one updated row throws too.
            if (effectCount != 1)
            {
                throw new Exception("审批失败，请确认要审批的委托加工单是制单或驳回状态");
            }
        }

        /// <summary>
        /// 驳回
        /// </summary>
        public void Reject(string id, string operateBy, string rejectReason)
        {
            // A form can be rejected from 已制单 or 已审批 only; the reject reason and operator are
            // stored along with the time on the database server.
            d = string.Format(
                @"UPDATE SubcontractOutForm
					SET Status = {0},
						RejectBy = @RejectBy,
						RejectTime = getdate(),
						RejectReason = @RejectReason
					WHERE SubcontractOutFormId=@Id AND Status IN ({1})",
                (int)SubcontractOutFormStatus.已驳回,
                (int)SubcontractOutFormStatus.已制单 + "," + (int)SubcontractOutFormStatus.已审批
                );

            SqlParameter[] sqlParams = new SqlParameter[]{
                new SqlParameter("@RejectBy", (object)operateBy ?? string.Empty),
                new SqlParameter("@RejectReason", (object)rejectReason ?? string.Empty),
                new SqlParameter("@Id", (object)id ?? string.Empty)
            };

            // Unlike Auditing, this update runs on CurrentConnection. A count other than 1 throws
            // with the reject message.
            int effectCount = SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, d, sqlParams);
            if (effectCount != 1)
            {
                throw new Exception("驳回失败，请确认要驳回的委托单是制单或审批状态");
            }
        }

        /// <summary>
        /// 出库
        /// </summary>
        public void OutStore(string id, string operateBy)
        {
            d = "ProcSubcontractOutFormOutStore";

            SqlParameter rsParam = new SqlParameter("@Rs", SqlDbType.Int);
            rsParam.Direction = ParameterDirection.Output;

            // @Oper allows 40 characters here, twice the 20 that Save and Delete give their
            // operator parameters.
            SqlParameter[] sqlParams = new SqlParameter[]{
                new SqlParameter("@Id",SqlDbType.NVarChar,20),
                new SqlParameter("@Oper",SqlDbType.NVarChar,40),
                rsParam
            };
            sqlParams[0].Value = id;
            sqlParams[1].Value = operateBy;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, d, sqlParams);

            // A direct unboxing cast is used, so an unset DBNull output throws
            // InvalidCastException instead of reaching the switch.
            int rs = (int)rsParam.Value;
            if (rs == 1)
            {
                return;
            }
            else
            {
                // Every result other than 1 throws: -1 to -5 name the failed step, and any other
                // value gives the unknown-reason message.
                switch (rs)
                {
                    case -1:
                        throw new Exception("出库失败！原因：\r\n出库单号不存在或状态不是已审批");
                    case -2:
                        throw new Exception("出库失败！原因：\r\n扣减库存失败!");
                    case -3:
                        throw new Exception("出库失败！原因：\r\nIO操作失败");
                    case -4:
                        throw new Exception("出库失败！原因：\r\nStockWasteBook操作失败");
                    case -5:
                        throw new Exception("出库失败！原因：\r\n更新委托加工出库单状态操作失败");
                    default:
                        throw new Exception("出库失败！未知原因");
                }
            }
        }

        /// <summary>
        /// 尾单确定
        /// </summary>
        public void Close(string id, string operateBy)
        {
            d = "ProcSubcontractOutFormConfirm";

            SqlParameter rsParam = new SqlParameter("@rs", SqlDbType.Int);
            rsParam.Direction = ParameterDirection.Output;

            // The procedure gets the status it requires and the status to move to as parameters,
            // taken from the enum, so the numbers stay defined in one place.
            SqlParameter[] sqlParams = new SqlParameter[]{
                new SqlParameter("@subcontractOutFormId",SqlDbType.NVarChar,20),
                new SqlParameter("@operator",SqlDbType.NVarChar,40),
                new SqlParameter("@currstatus",SqlDbType.Int,4),
                new SqlParameter("@endstatus",SqlDbType.Int,4),
                rsParam
            };
            sqlParams[0].Value = id;
            sqlParams[1].Value = operateBy;
            sqlParams[2].Value =  (int)SubcontractOutFormStatus.已出库;
            sqlParams[3].Value =  (int)SubcontractOutFormStatus.已确认;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, d, sqlParams);

            int rs = (int)rsParam.Value;
            if (rs == 1)
            {
                return;
            }
            else
            {
                // Only -1, -2 and -3 throw; any other result other than 1 leaves the switch and
                // the method returns without an error.
                switch (rs)
                {
                    case -1: throw new Exception("尾单确认失败，委托加工单号不存在,或委托加工单不是已出库状态");
                    case -2: throw new Exception("尾单确认失败，更新出库明细单已入库正品、残品数量、总损耗扣款失败");
                    case -3: throw new Exception("尾单确认失败，更新出库单状态、总入库正品、残品数量、总损耗扣款失败");

                }
            }
        }

        /// <summary>
        /// 根据出库单号跟出库产品编码 查出出库量
        /// </summary>
        /// <param name="outFormId">出库单号</param>
        /// <param name="outProductId">出库产品编码</param>
        public int GetOutFromAmountByOutFormIdAndOutProductId(string outFormId, string outProductId)
        {
            StringBuilder comTxt = new StringBuilder();
            comTxt.Append("SELECT Quantity FROM SubcontractOutDetail");
            comTxt.Append(" where SubcontractOutFormId = @OutFormId AND ProductCode = @ProductCode");
            d = comTxt.ToString();
            SqlParameter[] sqlParams = new SqlParameter[]{
                new SqlParameter("@OutFormId", (object)outFormId ?? string.Empty),
                new SqlParameter("@ProductCode", (object)outProductId ?? string.Empty)
            };
            // ExecuteScalar returns the first column of the first row. With no matching row it
            // returns null, which yields 0, and if several rows match only the first counts. A
            // NULL Quantity gives DBNull, whose empty text makes int.Parse throw.
            object obj = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, d, sqlParams);
            return obj != null ? int.Parse(obj.ToString()) : 0;
        }

        /// <summary>
        /// 通过出库单号查询委托加工入库单数量
        /// </summary>
        /// <param name="outFormId">出库单号</param>
        /// <returns>委托加工入库单数量</returns>
        public int GetInStoreFromCountByOutFormId(string outFormId)
        {
            StringBuilder comTxt = new StringBuilder();
            // NOLOCK lets the count include rows from transactions that have not committed yet.
            comTxt.Append("SELECT count(0) FROM SubcontractInStoreForm sisf(NOLOCK) ");
            comTxt.Append(" WHERE sisf.SubcontractOutFormId = @OutFormId");
            d = comTxt.ToString();
            // COUNT always returns a row, so the null branch only guards the call; a form with no
            // in-store forms gives 0.
            object obj = SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, d, new SqlParameter("@OutFormId", (object)outFormId ?? string.Empty));
            return obj != null ? int.Parse(obj.ToString()) : 0;
        }

        public SubcontractOutFormDTO GetById(string id)
        {
            StringBuilder comTxt = new StringBuilder();
            comTxt.Append(@"select SubcontractOutFormId,OutHouseCode,ContractCode,TransferHouseCode,sof.SupplierId,
				Description,MakeBy,MakeTime,AuditingBy,AudtingTime,OutStoreBy,OutStoreTime,sof.Status,
				TotalOutQuantity,TotalOutPrice,TotalSubcontractPrice,TotalLossQuantity,RejectBy,
				RejectTime,RejectReason,UpdateBy,UpdateTime,CloseBy,CloseTime,SupplierName,TotalInQuantity,TotalInBroken,TotalLossDeduct ");
            // The inner join drops a form whose supplier row is missing, so GetById then returns
            // null just as it does for an unknown id.
            comTxt.Append(@" FROM SubcontractOutForm sof
								JOIN Supplier s ON s.SupplierID=sof.SupplierId");
            comTxt.Append(" where SubcontractOutFormId = @Id");
            d = comTxt.ToString();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, d, new SqlParameter("@Id", (object)id ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }
            else
            {
                return DataRowBind(ds.Tables[0].Rows[0]);
            }
        }
        public IList<SubcontractOutFormDTO> Query(SubcontractOutFormQueryCriteria queryCriteria)
        {
            StringBuilder comTxt = new StringBuilder();
            comTxt.Append(@"select SubcontractOutFormId,OutHouseCode,ContractCode,TransferHouseCode,sof.SupplierId,
				Description,MakeBy,MakeTime,AuditingBy,AudtingTime,OutStoreBy,OutStoreTime,sof.Status,
				TotalOutQuantity,TotalOutPrice,TotalSubcontractPrice,TotalLossQuantity,RejectBy,
				RejectTime,RejectReason,UpdateBy,UpdateTime,CloseBy,CloseTime,SupplierName,TotalInQuantity,TotalInBroken,TotalLossDeduct ");
            // The column list must match GetById's, because DataRowBind reads each of these
            // columns by name and throws on one that is absent.
            comTxt.Append(@" FROM SubcontractOutForm sof(NOLOCK)
								JOIN Supplier s(NOLOCK) ON s.SupplierID=sof.SupplierId");
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // BindQueryCriteriaString appends to sqlParams as it adds each condition, so the list
            // must exist before this call and be passed to the query after it.
            comTxt.Append(BindQueryCriteriaString(queryCriteria, sqlParams));
            d = comTxt.ToString();
            IList<SubcontractOutFormDTO> dtoList = new List<SubcontractOutFormDTO>();
            DataSet ds = SqlHelper.ExecuteDataset(CurrentConnection, CommandType.Text, d, sqlParams.ToArray());
            // When there are no matches, the caller gets an empty list, not null.
            if (ds == null || ds.Tables.Count == 0)
            {
                return dtoList;
            }
            else
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    dtoList.Add(DataRowBind(dr));
                }
                return dtoList;
            }
        }

        /// <summary>
        /// 组织查询委托加工出库信息sql
        /// </summary>
        private string BindQueryCriteriaString(SubcontractOutFormQueryCriteria queryCriteria, List<SqlParameter> sqlParams)
        {
            // Starting with "where 1=1" lets every filter below begin with " and" whichever ones
            // are present; null criteria return this alone, so every form is selected.
            StringBuilder comTxt = new StringBuilder(" where 1=1");
            if (queryCriteria == null) { return comTxt.ToString(); }
            if (!string.IsNullOrEmpty(queryCriteria.Id))
            {
                comTxt.Append(" and SubcontractOutFormId = @Id");
                sqlParams.Add(new SqlParameter("@Id", queryCriteria.Id));
            }
            if (!string.IsNullOrEmpty(queryCriteria.ContractCode))
            {
                comTxt.Append(" and ContractCode = @ContractCode");
                sqlParams.Add(new SqlParameter("@ContractCode", queryCriteria.ContractCode));
            }
            if (!string.IsNullOrEmpty(queryCriteria.OutHouseId))
            {
                comTxt.Append(" and OutHouseCode = @OutHouseCode");
                sqlParams.Add(new SqlParameter("@OutHouseCode", queryCriteria.OutHouseId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.SupplierId))
            {
                comTxt.Append(" and sof.SupplierId = @SupplierId");
                sqlParams.Add(new SqlParameter("@SupplierId", queryCriteria.SupplierId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.QueryTimeColumnName))
            {
                // A column name cannot be sent as a parameter, so it is placed in the text only
                // when it is made of letters, digits, underscores and dots; "sof.MakeTime" passes,
                // while "MakeTime;--" throws.
                if (!Regex.IsMatch(queryCriteria.QueryTimeColumnName, @"^[A-Za-z0-9_.]+$"))
                {
                    throw new ArgumentException("Invalid QueryTimeColumnName");
                }
                comTxt.AppendFormat(" and {0} >= @BeginTime", queryCriteria.QueryTimeColumnName);
                // A missing begin bound becomes an empty string, which SQL Server reads as
                // 1900-01-01 when compared with a datetime. A missing end bound adds no upper limit.
                sqlParams.Add(new SqlParameter("@BeginTime", (object)queryCriteria.BeginTime ?? string.Empty));
                if (queryCriteria.EndTime != null)
                {
                    comTxt.AppendFormat(" and {0} <= @EndTime", queryCriteria.QueryTimeColumnName);
                    sqlParams.Add(new SqlParameter("@EndTime", queryCriteria.EndTime));
                }
            }
            if (!string.IsNullOrEmpty(queryCriteria.Status))
            {
                // The status list is placed in the text as well, limited to digits, commas, minus
                // signs and whitespace; "1,3" becomes "sof.Status in (1,3)".
                if (!Regex.IsMatch(queryCriteria.Status, @"^[0-9,\-\s]+$"))
                {
                    throw new ArgumentException("Invalid Status");
                }
                comTxt.AppendFormat(" and sof.Status in ({0})", queryCriteria.Status);
            }
            return comTxt.ToString();
        }

        /// <summary>
        /// Text columns go through ToString, so a NULL becomes an empty string. Typed columns are
        /// checked for DBNull and left at the DTO default, and their casts need the exact CLR type,
        /// so an int field read from a bigint column throws.
        /// </summary>
        private SubcontractOutFormDTO DataRowBind(DataRow dataRow)
        {
            SubcontractOutFormDTO dto = new SubcontractOutFormDTO();
            dto.Id = dataRow["SubcontractOutFormId"].ToString();
            dto.OutWarehouseId = dataRow["OutHouseCode"].ToString();
            dto.ContractId = dataRow["ContractCode"].ToString();
            dto.TransferWarehouseId = dataRow["TransferHouseCode"].ToString();
            dto.SupplierId = dataRow["SupplierId"].ToString();
            dto.Description = dataRow["Description"].ToString();
            dto.MakeBy = dataRow["MakeBy"].ToString();
            Object of = dataRow["MakeTime"];
            if (of != null && of != DBNull.Value)
            {
                dto.MakeTime = (DateTime)of;
            }
            dto.AuditingBy = dataRow["AuditingBy"].ToString();
            of = dataRow["AudtingTime"];
            if (of != null && of != DBNull.Value)
            {
                dto.AudtingTime = (DateTime)of;
            }
            dto.OutStoreBy = dataRow["OutStoreBy"].ToString();
            of = dataRow["OutStoreTime"];
            if (of != null && of != DBNull.Value)
            {
                dto.OutStoreTime = (DateTime)of;
            }
            of = dataRow["Status"];
            if (of != null && of != DBNull.Value)
            {
                // Unboxing the stored int as the enum and calling ToString yields the member name,
                // for example 已审批; a number with no matching member yields its digits.
                dto.Status = ((SubcontractOutFormStatus)of).ToString();
            }
            of = dataRow["TotalOutQuantity"];
            if (of != null && of != DBNull.Value)
            {
                dto.TotalOutQuantity = (int)of;
            }
            of = dataRow["TotalOutPrice"];
            if (of != null && of != DBNull.Value)
            {
                dto.TotalOutPrice = (decimal)of;
            }
            of = dataRow["TotalSubcontractPrice"];
            if (of != null && of != DBNull.Value)
            {
                dto.TotalSubcontractPrice = (decimal)of;
            }
            of = dataRow["TotalLossQuantity"];
            if (of != null && of != DBNull.Value)
            {
                dto.TotalLossQuantity = (int)of;
            }
            dto.RejectBy = dataRow["RejectBy"].ToString();
            of = dataRow["RejectTime"];
            if (of != null && of != DBNull.Value)
            {
                dto.RejectTime = (DateTime)of;
            }
            dto.RejectReason = dataRow["RejectReason"].ToString();
            dto.UpdateBy = dataRow["UpdateBy"].ToString();
            of = dataRow["UpdateTime"];
            if (of != null && of != DBNull.Value)
            {
                dto.UpdateTime = (DateTime)of;
            }
            dto.CloseBy = dataRow["CloseBy"].ToString();
            of = dataRow["CloseTime"];
            if (of != null && of != DBNull.Value)
            {
                dto.CloseTime = (DateTime)of;
            }
            dto.SupplierName = dataRow["SupplierName"].ToString();

            of = dataRow["TotalInQuantity"];
            if (of != null && of != DBNull.Value)
            {
                dto.TotalInQuantity = (int)of;
            }
            of = dataRow["TotalInBroken"];
            if (of != null && of != DBNull.Value)
            {
                dto.TotalInBroken = (int)of;
            }
            of = dataRow["TotalLossDeduct"];
            if (of != null && of != DBNull.Value)
            {
                dto.TotalLossDeduct = (decimal)of;
            }
            return dto;
        }
        #endregion

    }
}
