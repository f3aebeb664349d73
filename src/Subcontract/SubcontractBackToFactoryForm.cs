/*
 * Data access for subcontract back-to-factory forms: reads forms with their supplier name by id,
 * status or criteria object, and creates forms. It moves forms through audit, reject and
 * out-store, and lists a supplier's stock in a warehouse. Every form read passes each row to
 * DataRowBind, which maps it to the DTO. Create returns the new id or a result code as text,
 * Auditing throws unless exactly one form in create or reject status changed, and Reject and
 * OutStore turn each non-success procedure code into an exception. Auditing and Reject use
 * connString; all other calls use CurrentConnection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;
using Selnotec.ERP.Common.Data;
using Selnotec.ERP.Model.Stock.Voucher;
using Selnotec.Services.Logistics.Subcontract;
using Selnotec.Services.Logistics.Subcontract.DTO;
using DBHelper = Microsoft.ApplicationBlocks.Data.SqlHelper;

namespace Selnotec.ERP.DAL.Subcontract
{
    public class SubcontractBackToFactoryForm:DalBase
    {
        /// <summary>
        /// 查询委托返厂单
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public SubcontractBackToFactoryFormDTO GetById(string id)
        {
            StringBuilder sbSql = new StringBuilder();
            // The inner join to Supplier means a form whose supplier row is missing is not found
            // at all.
            sbSql.Append(@"SELECT sbtff.*,s.SupplierName FROM SubcontractBackToFactoryForm sbtff 
                JOIN Supplier s(NOLOCK) ON s.SupplierID = sbtff.SupplierId");
            sbSql.Append(" WHERE sbtff.SubcontractBackToFactoryFormId=@Id");
            sql = sbSql.ToString();

            DataSet ds = DBHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql,
                                                 new SqlParameter("@Id", (object)id ?? string.Empty));
            // A missing data set, table or row gives null. If several rows matched, only the first
            // is used.
            if(ds == null || ds.Tables.Count == 0 || ds.Tables[0].Rows.Count == 0)
            {
                return null;
            }

            return DataRowBind(ds.Tables[0].Rows[0]);
        }

        /// <summary>
        /// 根据单据状态获取
        /// </summary>
        /// <param name="status"></param>
        /// <returns></returns>
        public IList<SubcontractBackToFactoryFormDTO> GetByStatus(int status)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"SELECT sbtff.*,s.SupplierName FROM SubcontractBackToFactoryForm sbtff 
                JOIN Supplier s(NOLOCK) ON s.SupplierID = sbtff.SupplierId");
            // The status number is written into the text as a quoted literal; for example, 2 gives
            // Status='2'.
            sbSql.Append(string.Format(" WHERE sbtff.Status='{0}'", status));
            sql = sbSql.ToString();

            IList<SubcontractBackToFactoryFormDTO> list = new List<SubcontractBackToFactoryFormDTO>();

            DataSet ds = DBHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql);
            // A table with no rows falls through to the loop and also yields an empty list.
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                list.Add(DataRowBind(row));
            }
            return list;
        }

        /// <summary>
        /// 将DataRow绑到BackToFactoryFormDTO中
        /// </summary>
        /// <param name="dataRow"></param>
        /// <returns></returns>
        private SubcontractBackToFactoryFormDTO DataRowBind(DataRow dataRow)
        {
            SubcontractBackToFactoryFormDTO dto = new SubcontractBackToFactoryFormDTO();
            dto.Id = dataRow["SubcontractBackToFactoryFormId"].ToString();
            dto.WarehouseId = dataRow["HouseCode"].ToString();
            dto.SupplierId = int.Parse(dataRow["SupplierId"].ToString());
            dto.SupplierName = dataRow["SupplierName"].ToString();
            dto.Description = dataRow["Description"].ToString();

            object val = dataRow["Status"];
            if(val != null && val != DBNull.Value)
            {
                // The boxed column value is unboxed straight to the enum, so its type must match
                // the enum's underlying type. ToString then gives the member name, or the number
                // when no member matches.
                dto.Status = ((SubcontractBackToFactoryStatus)val).ToString();
            }
            val = dataRow["BackQuantity"];
            if(val != null && val != DBNull.Value)
            {
                dto.BackQuantity = (int)val;
            }
            val = dataRow["BackBroken"];
            if(val != null && val != DBNull.Value)
            {
                dto.BackBroken = (int)val;
            }
            val = dataRow["TotalSubcontractPrice"];
            if(val != null && val != DBNull.Value)
            {
                dto.TotalSubcontractPrice = (decimal)val;
            }
            // The total is computed after both counts are read; for example, 8 returned good and 2
            // returned broken give 10.
            dto.TotalAmount = dto.BackQuantity + dto.BackBroken;

            dto.MakeBy = dataRow["MakeBy"].ToString();
            val = dataRow["MakeTime"];
            if(val != null && val != DBNull.Value)
            {
                dto.MakeTime = (DateTime)val;
            }
            dto.AuditingBy = dataRow["AuditingBy"].ToString();
            val = dataRow["AudtingTime"];
            if(val != null && val != DBNull.Value)
            {
                dto.AudtingTime = (DateTime)val;
            }
            dto.RejectBy = dataRow["RejectBy"].ToString();
            val = dataRow["RejectTime"];
            if(val != null && val != DBNull.Value)
            {
                dto.RejectTime = (DateTime)val;
            }
            dto.OutStoreBy = dataRow["OutStoreBy"].ToString();
            val = dataRow["OutStoreTime"];
            if (val != null && val != DBNull.Value)
            {
                dto.OutStoreTime = (DateTime)val;
            }
            dto.UpdateBy = dataRow["UpdateBy"].ToString();
            val = dataRow["UpdateTime"];
            if(val != null && val != DBNull.Value)
            {
                dto.UpdateTime = (DateTime)val;
            }

            return dto;
        }

        /// <summary>
        /// 查询委托返厂单
        /// </summary>
        /// <param name="queryCriteria"></param>
        /// <returns></returns>
        public IList<SubcontractBackToFactoryFormDTO> Query(SubcontractBackToFactoryQueryCriteria queryCriteria)
        {
            StringBuilder sbSql = new StringBuilder();
            sbSql.Append(@"select sbtff.*,s.SupplierName FROM SubcontractBackToFactoryForm sbtff(NOLOCK)
                     JOIN Supplier s(NOLOCK) ON s.SupplierID=sbtff.SupplierId");
            List<SqlParameter> parms = new List<SqlParameter>();
            // The helper adds a parameter for every filter it appends to the text, so it must run
            // before parms is turned into an array.
            sbSql.Append(BindQueryCriteriaString(queryCriteria, parms));
            sql = sbSql.ToString();

            IList<SubcontractBackToFactoryFormDTO> list = new List<SubcontractBackToFactoryFormDTO>();
            // A null or table-less result gives an empty list rather than null, as in GetByStatus.
            DataSet ds = DBHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql, parms.ToArray());
            if (ds == null || ds.Tables.Count == 0)
            {
                return list;
            }
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                list.Add(DataRowBind(row));
            }
            return list;
        }

        /// <summary>
        /// 绑定查询条件
        /// </summary>
        /// <returns></returns>
        private string BindQueryCriteriaString(SubcontractBackToFactoryQueryCriteria queryCriteria, List<SqlParameter> parms)
        {
            // Starting from 1=1 lets each filter begin with "and". A null criteria object adds
            // nothing, so every form with a matching supplier is returned.
            StringBuilder sbWhere = new StringBuilder(" where 1=1");
            if (queryCriteria == null)
            {
                return sbWhere.ToString();
            }
            if (!string.IsNullOrEmpty(queryCriteria.Id))
            {
                sbWhere.Append(" and SubcontractBackToFactoryFormId = @Id");
                parms.Add(new SqlParameter("@Id", queryCriteria.Id));
            }
            if (!string.IsNullOrEmpty(queryCriteria.SupplierId))
            {
                sbWhere.Append(" and sbtff.SupplierId = @SupplierId");
                parms.Add(new SqlParameter("@SupplierId", queryCriteria.SupplierId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.WarehouseId))
            {
                sbWhere.Append(" and HouseCode = @HouseCode");
                parms.Add(new SqlParameter("@HouseCode", queryCriteria.WarehouseId));
            }
            if (!string.IsNullOrEmpty(queryCriteria.Status))
            {
                // Each comma-separated status gets its own parameter. For example, "1, 3" adds
                // @Status0='1' and @Status1='3' and the clause Status in (@Status0,@Status1); a
                // trailing comma adds an empty-string parameter.
                string[] statuses = queryCriteria.Status.Split(',');
                List<string> statusNames = new List<string>();
                for (int index = 0; index < statuses.Length; index++)
                {
                    string statusName = "@Status" + index;
                    statusNames.Add(statusName);
                    parms.Add(new SqlParameter(statusName, statuses[index].Trim()));
                }
                sbWhere.AppendFormat(" and sbtff.Status in ({0})", string.Join(",", statusNames.ToArray()));
            }
            if (!string.IsNullOrEmpty(queryCriteria.QueryTimeColumnName))
            {
                // The column name is placed in the text itself, so only word characters, dots and
                // square brackets are accepted. "sbtff.MakeTime" passes, while "MakeTime desc"
                // throws ArgumentException because of the space.
                if (!Regex.IsMatch(queryCriteria.QueryTimeColumnName, @"^[\w\.\[\]]+$"))
                {
                    throw new ArgumentException("Invalid column name", "queryCriteria");
                }
                sbWhere.AppendFormat(" and {0} >= @BeginTime",
                                     queryCriteria.QueryTimeColumnName);
                // A null begin time is sent as an empty string, which SQL Server converts to 1900-01-01
                // when compared with a datetime column. A null end time adds no upper bound.
                parms.Add(new SqlParameter("@BeginTime", (object)queryCriteria.BeginTime ?? string.Empty));
                if (queryCriteria.EndTime != null)
                {
                    sbWhere.AppendFormat(" and {0} <= @EndTime", queryCriteria.QueryTimeColumnName);
                    parms.Add(new SqlParameter("@EndTime", queryCriteria.EndTime));
                }
            }

            return sbWhere.ToString();
        }

        #region 创建委托返厂单

        /// <summary>
        /// 创建委托返厂单
        /// </summary>
        /// <param name="backToFactoryFormDTO"></param>
        /// <returns></returns>
        public string Create(SubcontractBackToFactoryFormDTO backToFactoryFormDTO)
        {
            sql = "ProcSubcontractBackToFactoryForm";
            SqlParameter[] sqlParameters = GetCreateParms(backToFactoryFormDTO);
            DBHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, sqlParameters);
            // Index 6 is @Rs and index 5 is the new form id, as laid out by GetCreateParms. A code
            // of 1 returns the id; any other code returns its number as text, such as "-1".
            int rdCode = (int)sqlParameters[6].Value;
            if(rdCode == 1)
            {
                return sqlParameters[5].Value.ToString();
            }
            return rdCode.ToString();
        }

        /// <summary>
        /// The array order is fixed because Create reads the id and the result code back by
        /// position, so the two output parameters must stay at indexes 5 and 6.
        /// </summary>
        private SqlParameter[] GetCreateParms(SubcontractBackToFactoryFormDTO dto)
        {
            SqlParameter outParm = new SqlParameter("@SubcontractBackToFactoryFormId", SqlDbType.NVarChar, 50);
            outParm.Direction = ParameterDirection.Output;
            SqlParameter returnValueParm = new SqlParameter("@Rs", SqlDbType.Int);
            returnValueParm.Direction = ParameterDirection.Output;
            // The declared sizes bound the text sent: a value longer than its parameter's size,
            // such as a description over 254 characters, is cut to that size by SqlClient.
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@HouseCode", SqlDbType.NVarChar,50),
                new SqlParameter("@SupplierId", SqlDbType.Int,4),
                new SqlParameter("@MakeBy",SqlDbType.NVarChar,20),
                new SqlParameter("@Description",SqlDbType.NVarChar,254),
                new SqlParameter("@UpdateBy",SqlDbType.NVarChar,20),
                outParm,returnValueParm
            };

            parms[0].Value = dto.WarehouseId;
            parms[1].Value = dto.SupplierId;
            parms[2].Value = dto.MakeBy;
            parms[3].Value = dto.Description;
            parms[4].Value = dto.UpdateBy;

            return parms;
        }

        #endregion

        #region 审批

        /// <summary>
        /// 审批
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void Auditing(string id, string operateBy)
        {
            // Status values come from the enum and are inlined as numbers. The update only matches
            // a form currently in create or reject status, and it records the operator as both
            // auditor and last updater, with the server's time.
            sql = string.Format(@"UPDATE SubcontractBackToFactoryForm
	            SET [Status] = '{0}',AuditingBy = @OperateBy,AudtingTime = getdate(),
        		UpdateBy = @OperateBy,UpdateTime = getdate()
	            WHERE SubcontractBackToFactoryFormId = @Id AND Status IN ({1})",
                                    (int) SubcontractBackToFactoryStatus.auditing,
                                    (int) SubcontractBackToFactoryStatus.create + "," + (int) SubcontractBackToFactoryStatus.reject);
            int effRow = DBHelper.ExecuteNonQuery(connString, CommandType.Text, sql,
                                                  new SqlParameter("@OperateBy", (object)operateBy ?? string.Empty),
                                                  new SqlParameter("@Id", (object)id ?? string.Empty));
            // Zero rows means the id is unknown or the form is in another status; any count other
            // than one is treated as failure.
            if (effRow != 1)
            {
                throw new Exception("审批失败，请确认要审批的委托返厂单是制单或否决状态");
            }
        }

        #endregion

        #region 否决

        /// <summary>
        /// 否决
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void Reject(string id, string operateBy)
        {
            sql = "ProcSubcontractBackToFactoryReject";
            SqlParameter returnValueParm = new SqlParameter("@Rs", SqlDbType.Int);
            returnValueParm.Direction = ParameterDirection.Output;
            // The id and operator are sent with fixed sizes of 20 and 40, and @Rs carries the
            // procedure's result code back.
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@Id", SqlDbType.NVarChar,20),
                new SqlParameter("@Oper", SqlDbType.NVarChar,40),
                returnValueParm
            };
            parms[0].Value = id;
            parms[1].Value = operateBy;
            DBHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, parms);
            int rd = (int)returnValueParm.Value;
            // Only 1 returns normally. Each known negative code throws with a message naming the
            // step that failed, and any other value throws a generic failure.
            switch(rd)
            {
                case 1:
                    break;
                case -1:
                    throw new Exception("返厂单否决失败！原因：\r\n委托返厂单号不存在或状态不是制度、审批");
                case -2:
                    throw new Exception("返厂单否决失败！原因：\r\n还回正品数操作失败!");
                case -3:
                    throw new Exception("返厂单否决失败！原因：\r\n还回残品数操作失败");
                case -4:
                    throw new Exception("返厂单否决失败！原因：\r\n更新委托加工返厂单状态操作失败");
                default:
                    throw new Exception("返厂单否决失败！未知原因");
            }
        }

        #endregion

        #region 出库

        /// <summary>
        /// 出库
        /// </summary>
        /// <param name="id"></param>
        /// <param name="operateBy"></param>
        public void OutStore(string id, string operateBy)
        {
            sql = "ProcSubcontractBackToFactoryOutStore";
            SqlParameter returnValueParm = new SqlParameter("@Rs", SqlDbType.Int);
            returnValueParm.Direction = ParameterDirection.Output;
            SqlParameter[] parms = new SqlParameter[]{
                new SqlParameter("@Id", SqlDbType.NVarChar,20),
                new SqlParameter("@Oper", SqlDbType.NVarChar,40),
                returnValueParm
            };
            parms[0].Value = id;
            parms[1].Value = operateBy;
            DBHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sql, parms);
            // This uses the same scheme as Reject, with its own codes -1 to -7.
            int rd = (int)returnValueParm.Value;
            switch(rd)
            {
                case 1:
                    break;
                case -1:
                    throw new Exception("出库失败！原因：\r\n委托返厂单号不存在或状态不是审批");
                case -2:
                    throw new Exception("出库失败！原因：\r\n扣减库存失败!");
                case -3:
                    throw new Exception("出库失败！原因：\r\nIO操作失败");
                case -4:
                    throw new Exception("出库失败！原因：\r\nStockWasteBook操作失败");
                case -5:
                    throw new Exception("出库失败！原因：\r\n更新库存残品数量操作失败");
                case -6:
                    throw new Exception("出库失败！原因：\r\n更新委托加工返厂单状态操作失败");
                case -7:
                    throw new Exception("出库失败！原因：\r\n可退残品量库存不足");
                default:
                    throw new Exception("出库失败！未知原因");
            }
        }

        #endregion

        #region  根据供应商及仓库获取库存

        /// <summary>
        /// 根据供应商及仓库获取库存
        /// </summary>
        /// <param name="supplierId"></param>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public IList<SubcontractStorageDTO> GetStorageOfSupplier(string supplierId, string houseCode)
        {
            StringBuilder sbSql = new StringBuilder();
            // Picks every product that appears in any of the supplier's subcontract in-store forms
            // for this warehouse. It then returns that product's storage row in the same
            // warehouse, joined to its clothes record for the size; @HouseCode filters both
            // levels.
            sbSql.Append(@"SELECT   dbo.Storage.ProductCode, dbo.Storage.ProductName, 
                       dbo.Storage.QualityPos, dbo.Storage.Quality, dbo.Storage.Broken, dbo.Storage.ForOrder, 
                      dbo.Storage.HouseCode, dbo.Clothes.ClothesCode, dbo.Storage.Unrepaired, 
                      dbo.Clothes.Size
                FROM    dbo.Storage INNER JOIN dbo.Clothes ON dbo.Storage.ProductCode = dbo.Clothes.ClothesCode 
                WHERE storage.ProductCode IN (
                SELECT DISTINCT sisd.ProductCode 
                  FROM SubcontractInStoreForm sisf JOIN SubcontractInStoreDetail sisd 
                ON sisf.SubcontractInStoreFormId=sisd.SubcontractInStoreFormId
                WHERE sisf.SupplierId=@SupplierId AND sisf.HouseCode=@HouseCode) AND Storage.HouseCode=@HouseCode");

            sql = sbSql.ToString();

            IList<SubcontractStorageDTO> returnList = new List<SubcontractStorageDTO>();
            DataSet ds = DBHelper.ExecuteDataset(CurrentConnection, CommandType.Text, sql,
                                                 new SqlParameter("@SupplierId", (object)supplierId ?? string.Empty),
                                                 new SqlParameter("@HouseCode", (object)houseCode ?? string.Empty));
            if (ds == null || ds.Tables.Count == 0)
            {
                return returnList;
            }

            SubcontractStorageDTO dto;
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                dto = new SubcontractStorageDTO();
                dto.ProductCode = row["ProductCode"].ToString();
                dto.ProductName = row["ProductName"].ToString();
                dto.HouseCode = row["HouseCode"].ToString();
                dto.QualityPos = row["QualityPos"].ToString();
                // Convert.ToInt32 accepts any numeric column type and rounds a decimal to the
                // nearest integer, with halves going to even; a null throws.
                dto.Quality = Convert.ToInt32(row["Quality"]);
                dto.Broken = Convert.ToInt32(row["Broken"]);
                dto.ForOrder = Convert.ToInt32(row["ForOrder"]);
                dto.Unrepaired = Convert.ToInt32(row["Unrepaired"]);
                dto.Size = row["Size"].ToString();
                dto.ClothesCode = row["ClothesCode"].ToString();

                returnList.Add(dto);
            }
            return returnList;
        }

        #endregion
    }
}
