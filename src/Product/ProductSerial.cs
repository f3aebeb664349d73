/*
 * Maintains product serial records and their property rows over ADO.NET as an
 * IProductSerialManagementService. Add, Modify, ModifyCategory and ModifyCategoryExceptProperty
 * each open a unit of work from the adoNetUnitOfWorkFactory, run their statements on
 * CurrentConnection and call Complete only after the last statement returns. Modify and
 * ModifyCategory share ModifySub, which updates the serial, copies brand and category onto its
 * Product and Clothes rows and then replaces its property rows through AddProperties. Reads map
 * reader rows into DTOs through ConvertReaderToSerailDTO, and a sync method copies one serial's
 * rows from one database to another.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.SqlClient;
using System.Text;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Products;
using Selnotec.Services.Products.DTO;
using Selnotec.ERP.Common.Data;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using Selnotec.Common;

namespace Selnotec.ERP.DAL.Product
{
    public class ProductSerial : DalBase, IProductSerialManagementService
    {
        #region SQL statement

        /// <summary>
        /// Updates the serial, then pushes the same brand and category onto every Product row and
        /// the category onto every Clothes row of that serial, keeping the three tables aligned in
        /// one batch.
        /// </summary>
        private const string UpdateSerialSql = @"UPDATE New_ProductSerial SET 
    ProductSerialName=@ProductSerialName,CategoryCode=@CategoryCode,BrandId=@BrandId,DevelopId=@DevStyleId
WHERE ProductSerialCode=@ProductSerialCode;
UPDATE Product Set BrandId=@BrandId,CategoryCode=@CategoryCode WHERE ProductSerialCode=@ProductSerialCode;
UPDATE Clothes Set CategoryCode=@CategoryCode WHERE ProductSerialCode=@ProductSerialCode;
";

        private const string InsertSerialPropertySql =
            @"INSERT INTO Product_Serial_Info(ProductSerialCode,PropertyID,PropertyValueID,InputValue)
VALUES(@ProductSerialCode,@PropertyID,@PropertyValueID,@InputValue)";

        /// <summary>
        /// The serial code is formatted into the text, so this runs without parameters; it removes
        /// all property rows of the serial before AddProperties re-inserts them.
        /// </summary>
        private const string DeleteSerialPropertiesSql =
            @"delete from Product_Serial_Info where ProductSerialCode={0};";

        /// <summary>
        /// Returns two result sets, the serial row with its brand and then its property rows with
        /// property names; GetById reads them in that order.
        /// </summary>
        private const string GetSerialSql =
            @"select ProductSerialCode,ProductSerialName,CategoryCode ,IsShow,
ps.Recorder,ps.RecordTime,DevelopId,b.BrandId,b.Brand from New_ProductSerial ps left outer join Brand b on ps.brandid=b.brandid where ProductSerialCode=@ProductSerialCode;
			select psi.*,np.PropertyName from Product_Serial_Info psi inner join New_Property np on np.PropertyID=psi.PropertyID
where ProductSerialCode=@ProductSerialCode;";

        /// <summary>
        /// {0} is either empty or a visibility filter appended to the WHERE clause by
        /// GetByCategoryId.
        /// </summary>
        private const string GetByCategorySql =
            @"select ProductSerialCode,ProductSerialName,CategoryCode ,IsShow,
ps.Recorder,ps.RecordTime,DevelopId,b.BrandId,b.Brand from New_ProductSerial ps left outer join Brand b on ps.brandid=b.brandid WHERE CategoryCode=@CategoryCode {0}";

        #endregion

        /// <summary>
        /// Counts serials with the same name in the same category; null arguments are sent as empty
        /// strings.
        /// </summary>
        public bool IsExists(string name, string categoryId)
        {
            string sql = @"select count(*) from New_ProductSerial where ProductSerialName=@ProductSerialName and categorycode=@CategoryCode";
            SqlParameter[] parameters = {
                new SqlParameter("@ProductSerialName", (object)name ?? string.Empty),
                new SqlParameter("@CategoryCode", (object)categoryId ?? string.Empty)
            };
            return Convert.ToInt32(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, parameters)) > 0;
        }

        public bool Add(ProductSerialDTO serial)
        {
            // The duplicate check runs before and outside the unit of work, and a name already
            // used in the category returns false without writing anything.
            if (IsExists(serial.SerialName, serial.CategoryId)) return false;
            string proc = "ProcNew_ProductSerialInsert";
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // The code parameter is InputOutput and given no value, so it carries the new
                // serial code back from the procedure, where it is read right after execution.
                SqlParameter[] parameters = new SqlParameter[] {
			            new SqlParameter("@ProductSerialCode", SqlDbType.Int){Direction = ParameterDirection.InputOutput},
			            new SqlParameter("@ProductSerialName", SqlDbType.NVarChar,50),
			            new SqlParameter("@CategoryCode", SqlDbType.Int),
			            new SqlParameter("@Recorder", SqlDbType.NVarChar,10),
                        new SqlParameter("@DevelopId",SqlDbType.VarChar,100),
                        new SqlParameter("@BrandId", SqlDbType.Int)};
                parameters[1].Value = serial.SerialName;
                parameters[2].Value = serial.CategoryId;
                parameters[3].Value = serial.Recorder;
                parameters[4].Value = serial.DevelopId;
                parameters[5].Value = serial.BrandId;
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, proc, parameters);
                serial.SerialId = Convert.ToInt32(parameters[0].Value);
                // Properties are inserted only after SerialId holds the new code, because every
                // property row is keyed by it; true is returned only after Complete.
                AddProperties(serial);
                work.Complete();
                return true;
            }
        }

        private void AddProperties(ProductSerialDTO serial)
        {
            // One parameter array is reused for every property, with its values overwritten per
            // row; an empty Properties list inserts nothing.
            SqlParameter[] parameters ={
			     new SqlParameter("@ProductSerialCode", SqlDbType.Int),
			     new SqlParameter("@PropertyID", SqlDbType.Int),
			     new SqlParameter("@PropertyValueID", SqlDbType.Int),
			     new SqlParameter("@InputValue", SqlDbType.NVarChar,200)
			};
            foreach (SerialPropertyDTO property in serial.Properties)
            {
                parameters[0].Value = serial.SerialId;
                parameters[1].Value = property.PropertyId;
                parameters[2].Value = property.PropertyValueId;
                parameters[3].Value = property.PropertyValue;
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, InsertSerialPropertySql, parameters);
            }
        }

        public void Modify(ProductSerialDTO serial)
        {
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                ModifySub(serial);
                work.Complete();
            }

        }

        private void ModifySub(ProductSerialDTO serial)
        {
            SqlParameter[] parameters = 
            { 
                new SqlParameter("@ProductSerialCode",SqlDbType.Int),
                new SqlParameter("@ProductSerialName",SqlDbType.NVarChar,50),
                new SqlParameter("@CategoryCode",SqlDbType.Int),
                new SqlParameter("@DevStyleId",SqlDbType.VarChar,100),
                new SqlParameter("@BrandId",SqlDbType.Int)
            };
            parameters[0].Value = serial.SerialId;
            parameters[1].Value = serial.SerialName;
            parameters[2].Value = serial.CategoryId;
            parameters[3].Value = serial.DevelopId;
            parameters[4].Value = serial.BrandId;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, UpdateSerialSql, parameters);
            // Existing property rows are deleted and the DTO's list re-inserted, so properties
            // missing from serial.Properties disappear; inserting first would have the new rows
            // deleted as well.
            string sql = string.Format(DeleteSerialPropertiesSql, serial.SerialId);
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sql);
            AddProperties(serial);
        }

        public ProductSerialDTO GetById(string id)
        {
            ProductSerialDTO serial = null;
            string sql = GetSerialSql;
            using (IDataReader dr = SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, sql, new SqlParameter("@ProductSerialCode", (object)id ?? DBNull.Value)))
            {
                // Property rows are read only when the serial row exists, otherwise null is
                // returned; adding to serial.Properties assumes a new DTO starts with a non-null
                // list.
                if (dr.Read())
                {
                    serial = ConvertReaderToSerailDTO(dr);
                    if (dr.NextResult())
                    {
                        while (dr.Read())
                        {
                            serial.Properties.Add(new SerialPropertyDTO
                            {
                                PropertyId = dr["PropertyID"].ToString(),
                                PropertyName = dr["PropertyName"].ToString(),
                                PropertyValueId = dr["PropertyValueID"].ToString(),
                                PropertyValue = dr["InputValue"].ToString()
                            });
                        }
                    }
                }
            }
            return serial;
        }

        /// <summary>
        /// IsShow and RecordTime must be non-null, because Convert.ToBoolean and Convert.ToDateTime
        /// throw on DBNull.
        /// </summary>
        private static ProductSerialDTO ConvertReaderToSerailDTO(IDataReader dr)
        {

            ProductSerialDTO serial = new ProductSerialDTO
            {
                SerialId = Convert.ToInt32(dr["ProductSerialCode"]),
                SerialName = dr["ProductSerialName"].ToString(),
                CategoryId = dr["CategoryCode"].ToString(),
                Visible = Convert.ToBoolean(dr["IsShow"]),
                Recorder = dr["Recorder"].ToString(),
                RecordTime = Convert.ToDateTime(dr["RecordTime"]),
                DevelopId = dr["DevelopId"].ToString(),
                Brand = dr["Brand"].ToString()
            };
            // BrandId comes from the left join and is DBNull for a serial without a brand; DBNull
            // prints as an empty string, so BrandId keeps its default and Brand becomes "".
            if (!string.IsNullOrEmpty(dr["BrandId"].ToString()))
            {
                serial.BrandId = Convert.ToInt32(dr["BrandId"]);
            }
            return serial;
        }

        public IList<ProductSerialDTO> GetByCategoryId(string categoryId, bool showVisibleOnly)
        {
            // With showVisibleOnly true the WHERE clause becomes "CategoryCode=@CategoryCode  and
            // isshow=1"; with false nothing is appended and hidden serials are returned too.
            string sql = string.Format(GetByCategorySql, showVisibleOnly ? " and isshow=1" : "");
            List<ProductSerialDTO> serialList = new List<ProductSerialDTO>();
            using (IDataReader dr = SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, sql, new SqlParameter("@CategoryCode", (object)categoryId ?? DBNull.Value)))
            {
                while (dr.Read())
                {
                    serialList.Add(ConvertReaderToSerailDTO(dr));
                }
            }
            return serialList;
        }

        public SerialCommonInfoDTO GetCommonInfo(string id)
        {
            // Takes the unit and both prices from one Product row of the serial; a serial without
            // products returns null.
            string sql = "select top 1  Unit,VPrice,Price from Product where ProductSerialCode=@ProductSerialCode";
            SerialCommonInfoDTO info = null;
            using (IDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sql, new SqlParameter("@ProductSerialCode", (object)id ?? DBNull.Value)))
            {
                if (dr.Read())
                {
                    // GetDecimal needs VPrice and Price to be non-null decimal values.
                    info = new SerialCommonInfoDTO
                    {
                        Unit = dr[0].ToString(),
                        ListPrice = dr.GetDecimal(1),
                        SellPrice = dr.GetDecimal(2)
                    };
                }
            }
            return info;
        }


        public void ModifyCategory(ProductSerialDTO serial)
        {
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                // ModifySub first rewrites the serial, its Product and Clothes rows and its
                // properties; the procedure then runs with the same id and category, all before
                // Complete.
                ModifySub(serial);
                string proc = "ProcProductSerialUpdateCategory";
                List<SqlParameter> sqlParamList = new List<SqlParameter>();
                SqlParameter param_sid = new SqlParameter("@serialId", SqlDbType.Int) { Value = serial.SerialId };
                sqlParamList.Add(param_sid);
                SqlParameter param_categoryCode = new SqlParameter("@categoryCode", SqlDbType.Int) { Value = serial.CategoryId };
                sqlParamList.Add(param_categoryCode);
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, proc, sqlParamList.ToArray());
                work.Complete();
            }
        }

        public void ModifyCategoryExceptProperty(ProductSerialDTO serial)
        {
            // Same procedure call as ModifyCategory but without ModifySub, so serial fields and
            // property rows are not rewritten here.
            using (IUnitOfWork work = ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition))
            {
                string proc = "ProcProductSerialUpdateCategoryExceptProperty";
                List<SqlParameter> sqlParamList = new List<SqlParameter>();
                SqlParameter param_sid = new SqlParameter("@serialId", SqlDbType.Int) { Value = serial.SerialId };
                sqlParamList.Add(param_sid);
                SqlParameter param_categoryCode = new SqlParameter("@categoryCode", SqlDbType.Int) { Value = serial.CategoryId };
                sqlParamList.Add(param_categoryCode);
                SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, proc, sqlParamList.ToArray());
                work.Complete();
            }
        }

        /// <summary>
        /// Three result sets in a fixed order, serial, products and clothes, which the sync method
        /// addresses as Tables[0], [1] and [2].
        /// </summary>
        private const string GetDataToSyncSql =
"select * from New_ProductSerial where ProductSerialCode=@ProductSerialCode;\r\n" +
"select * from Product where ProductSerialCode=@ProductSerialCode;\r\n" +
"select * from Clothes where ProductSerialCode=@ProductSerialCode;\r\n";

        public void SyncToBelvenix(string serialId)
        {
            string getDataSql = GetDataToSyncSql;
            // Rows are read through the source connection string and the built SQL is written
            // through the target one.
            DataSet ds = SqlHelper.ExecuteDataset(selnotecConnString, CommandType.Text, getDataSql, new SqlParameter("@ProductSerialCode", (object)serialId ?? DBNull.Value));
            // Nothing is written when the shared helper reports the set as empty.
            if (Selnotec.ERP.Common.Data.Common.DataSetIsEmpty(ds)) return;
            foreach (DataTable dt in ds.Tables)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // CategoryCode is zeroed in every row of all three tables before the SQL is
                    // built, so copied rows never carry the source category; each of the three
                    // tables has that column.
                    row["CategoryCode"] = 0;
                }
            }

            // Serial, product and clothes statements are joined in that order into one batch and
            // run in a single call on the target.
            StringBuilder syncSql = new StringBuilder();
            syncSql.Append(Selnotec.ERP.Common.Data.Common.DataTableToSql(ds.Tables[0], SyncSerialSql));
            syncSql.Append(Selnotec.ERP.Common.Data.Common.DataTableToSql(ds.Tables[1], SyncProductSql));
            syncSql.Append(Selnotec.ERP.Common.Data.Common.DataTableToSql(ds.Tables[2], SyncClothesSql));

            SqlHelper.ExecuteNonQuery(belvenixConnString, CommandType.Text, syncSql.ToString());
        }
        /// <summary>
        /// Each template inserts only when no row with the key in {0} exists, using {1} as the
        /// VALUES list, so rows already in the target are left unchanged; the serial key is
        /// unquoted while product and clothes codes are quoted.
        /// </summary>
        const string SyncSerialSql = @"if not exists(select 0 from New_ProductSerial where ProductSerialCode={0})
INSERT INTO New_ProductSerial VALUES({1});
";
        const string SyncProductSql = @"if not exists(select 0 from Product where ProductCode='{0}')
INSERT INTO Product VALUES({1});";
        const string SyncClothesSql = @"if not exists(select 0 from Clothes where ClothesCode='{0}')
INSERT INTO Clothes VALUES({1});";
    }
}
