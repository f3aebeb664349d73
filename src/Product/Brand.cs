/*
 * Reads and writes brand rows (name, deduction rate, point rate and two discount levels) in the
 * Brand table, and appends rate snapshots to BrandParameters, through SqlHelper with text
 * commands. Every method overwrites the inherited sqlStr field before running, so one instance
 * should not run two of these calls at once. Writes and GetBrandByBrandId go through
 * CurrentConnection, while Exist, GetAll and GetBrandById open their own connection from a
 * connection string. A typical edit compares stored and new values with RateOrDiscountChanged
 * before Modify, because after Modify the stored row already equals the new values and the check
 * returns false.
 */
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Product;
using System;
using System.Data;
namespace Selnotec.ERP.DAL.Product
{
    public class Brand : DalBase
    {
        #region 增删改方法

        public void Create(BrandInfo brand)
        {
            // The trailing SELECT SCOPE_IDENTITY() returns the identity created by this insert, so
            // ExecuteScalar yields the new BrandID. RecordTime is set by the server's getdate(),
            // not by the caller.
            sqlStr = "Insert Into Brand (Brand,DeductionRate,RecordTime,PointRate,VIPDiscount,SVIPDiscount) Values (@Brand,@DeductionRate,getdate(),@PointRate,@VIPDiscount,@SVIPDiscount);select SCOPE_IDENTITY() ";

            SqlParameter[] parameters = new SqlParameter[5];
            parameters[0] = new SqlParameter("@Brand", SqlDbType.VarChar);
            parameters[1] = new SqlParameter("@DeductionRate", SqlDbType.Decimal);
            // Decimal(4,3) holds values from -9.999 to 9.999, so a rate such as 0.955 fits. The
            // discount parameters below use the same shape.
            parameters[1].Precision = 4;
            parameters[1].Scale = 3;

            parameters[2] = new SqlParameter("@PointRate", SqlDbType.Decimal);
            // PointRate is sent as Decimal(18,2) here, while InsertBrandParameters uses
            // Decimal(6,2), which caps at 9999.99.
            parameters[2].Precision = 18;
            parameters[2].Scale = 2;


            parameters[0].Value = brand.Name;
            parameters[1].Value = brand.DeductionRate;
            parameters[2].Value = brand.PointRate;

            parameters[3] = new SqlParameter("@VIPDiscount", SqlDbType.Decimal);
            parameters[3].Precision = 4;
            parameters[3].Scale = 3;

            parameters[4] = new SqlParameter("@SVIPDiscount", SqlDbType.Decimal);
            parameters[4].Precision = 4;
            parameters[4].Scale = 3;

            parameters[3].Value = brand.VipDiscount;
            parameters[4].Value = brand.SVipDiscount;
            // ExecuteScalar returns the identity as a decimal, and Convert.ToInt32 turns it into
            // the key. Writing it back into brand.Id lets the caller pass the same object straight
            // to InsertBrandParameters.
            brand.Id = Convert.ToInt32(SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, sqlStr, parameters));

        }

        public void Modify(BrandInfo brand)
        {
            // Only the name, rates and discounts are updated, and RecordTime keeps its insert
            // value. If no row has the given BrandID, the statement updates nothing and no error
            // is raised.
            sqlStr = "Update Brand Set Brand=@NewBrand, DeductionRate=@NewDeductionRate,PointRate=@NewPointRate ,VIPDiscount=@VIPDiscount,SVIPDiscount=@SVIPDiscount Where BrandID=@BrandID";

            // SqlClient binds parameters by name, so filling the array out of order, with BrandID
            // at index 3, does not change which value goes to which placeholder.
            SqlParameter[] parameters = new SqlParameter[6];
            parameters[0] = new SqlParameter("@NewBrand", SqlDbType.VarChar);
            parameters[1] = new SqlParameter("@NewDeductionRate", SqlDbType.Decimal);
            parameters[1].Precision = 4;
            parameters[1].Scale = 3;

            parameters[2] = new SqlParameter("@NewPointRate", SqlDbType.Decimal);
            parameters[2].Precision = 18;
            parameters[2].Scale = 2;

            parameters[3] = new SqlParameter("@BrandID", SqlDbType.Int);


            parameters[0].Value = brand.Name;
            parameters[1].Value = brand.DeductionRate;
            parameters[2].Value = brand.PointRate;
            parameters[3].Value = brand.Id;

            parameters[4] = new SqlParameter("@VIPDiscount", SqlDbType.Decimal);
            parameters[4].Precision = 4;
            parameters[4].Scale = 3;

            parameters[5] = new SqlParameter("@SVIPDiscount", SqlDbType.Decimal);
            parameters[5].Precision = 4;
            parameters[5].Scale = 3;

            parameters[4].Value = brand.VipDiscount;
            parameters[5].Value = brand.SVipDiscount;
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sqlStr, parameters);
        }

        #endregion


        #region 是否存在
        /// <summary>
        /// 是否存在同名品牌
        /// </summary>
        /// <param name="brandName">品牌名</param>
        public bool Exist(string brandName)
        {
            sqlStr = "Select Count(*) From Brand Where Brand=@BrandName";
            SqlParameter[] parameters = new SqlParameter[1];
            parameters[0] = new SqlParameter("@BrandName", SqlDbType.VarChar);
            parameters[0].Value = brandName;
            // The count compares the whole Brand column to the given name, so whether case or
            // trailing spaces matter depends on the column's collation.
            object result = SqlHelper.ExecuteScalar(connString, CommandType.Text, sqlStr, parameters);
            return Convert.ToInt32(result) > 0;
        }
        #endregion

        #region 获取所有的品牌
        public IList<BrandInfo> GetAll()
        {
            IList<BrandInfo> brandlist = new List<BrandInfo>();
            sqlStr = "Select * from Brand";
            SqlParameter[] parameters = SqlHelperParameterCache.GetCachedParameterSet(connString, sqlStr);
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, sqlStr, parameters))
            {
                while (dr.Read())
                {
                    // Each row is mapped by PopuplateBrandItem. An empty table yields an empty
                    // list, never null.
                    brandlist.Add(PopuplateBrandItem(dr));
                }
            }
            return brandlist;
        }
        #endregion

        #region 根据品牌Id查询品牌信息
        /// <summary>
        /// 根据品牌Id查询品牌信息
        /// </summary>
        /// <param name="brandId">品牌Id</param>
        /// <returns>品牌信息类</returns>
        public BrandInfo GetBrandById(int brandId)
        {
            BrandInfo brand = null;
            // The id is an int, so the formatted text is always a plain number such as BrandId=42.
            sqlStr = string.Format("Select * From Brand Where BrandId={0}", brandId);
            SqlParameter[] parameters = SqlHelperParameterCache.GetCachedParameterSet(connString, sqlStr);
            using (SqlDataReader dr = SqlHelper.ExecuteReader(readOnlyConnString, CommandType.Text, sqlStr, parameters))
            {
                // If several rows matched, the last one read would win. When none match, brand
                // stays null and null is returned.
                while (dr.Read())
                {
                    brand = PopuplateBrandItem(dr);
                }
            }
            return brand;
        }

        #endregion

        #region 内部方法
        private static BrandInfo PopuplateBrandItem(IDataReader dr)
        {
            // Nullable rate and discount columns default to 1 when NULL, so a row with NULL
            // VIPDiscount maps to VipDiscount = 1. BrandID and RecordTime are converted directly,
            // and Convert throws InvalidCastException if either is NULL.
            BrandInfo brand = new BrandInfo
            {
                Id = Convert.ToInt32(dr["BrandID"]),
                Name = Convert.ToString(dr["Brand"]),
                DeductionRate = dr["DeductionRate"] != DBNull.Value ? Convert.ToDecimal(dr["DeductionRate"]) : 1M,
                RecordTime = Convert.ToDateTime(dr["RecordTime"]),
                PointRate = dr["PointRate"] != DBNull.Value ? Convert.ToDecimal(dr["PointRate"]) : 1M,
                VipDiscount = dr["VIPDiscount"] != DBNull.Value ? Convert.ToDecimal(dr["VIPDiscount"]) : 1M,
                SVipDiscount = dr["SVIPDiscount"] != DBNull.Value ? Convert.ToDecimal(dr["SVIPDiscount"]) : 1M
            };
            return brand;
        }

        #endregion

        public void InsertBrandParameters(BrandInfo brand,string recorder)
        {
            // Each call appends a new history row stamped with getdate() and the recorder name,
            // rather than updating an earlier one. brand.Id must already hold an existing BrandID,
            // for example the one set by Create.
            sqlStr = "Insert Into BrandParameters (BrandId,DeductionRate,PointRate,VIPDiscount,SVIPDiscount,RecordTime,Recorder) Values (@BrandId,@DeductionRate,@PointRate,@VIPDiscount,@SVIPDiscount,getdate(),@Recorder)";
            SqlParameter[] parameters = new SqlParameter[6];
            parameters[0] = new SqlParameter("@BrandId", SqlDbType.Int);
            parameters[1] = new SqlParameter("@DeductionRate", SqlDbType.Decimal);
            parameters[1].Precision = 4;
            parameters[1].Scale = 3;

            parameters[2] = new SqlParameter("@PointRate", SqlDbType.Decimal);
            parameters[2].Precision = 6;
            parameters[2].Scale = 2;

            parameters[3] = new SqlParameter("@VIPDiscount", SqlDbType.Decimal);
            parameters[3].Precision = 4;
            parameters[3].Scale = 3;

            parameters[4] = new SqlParameter("@SVIPDiscount", SqlDbType.Decimal);
            parameters[4].Precision = 4;
            parameters[4].Scale = 3;

            // Recorder is sent as NVarChar(20).
            parameters[5] = new SqlParameter("@Recorder", SqlDbType.NVarChar,20);

            parameters[0].Value = brand.Id;
            parameters[1].Value = brand.DeductionRate;
            parameters[2].Value = brand.PointRate;
            parameters[3].Value = brand.VipDiscount;
            parameters[4].Value = brand.SVipDiscount;
            parameters[5].Value = recorder;

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, sqlStr, parameters);
        }

        public bool RateOrDiscountChanged(BrandInfo brand)
        {
            BrandInfo oldBrand=GetBrandByBrandId(brand.Id);
            // Any single difference among the four rate and discount values makes this true. For
            // example, stored PointRate 1.00 against new 1.50 returns true even when the rest are
            // equal, while a changed Name alone returns false.
            return oldBrand.DeductionRate != brand.DeductionRate || oldBrand.PointRate != brand.PointRate || oldBrand.VipDiscount != brand.VipDiscount || oldBrand.SVipDiscount != brand.SVipDiscount;
        }

        public BrandInfo GetBrandByBrandId(int brandId)
        {
            BrandInfo brand = null;
            sqlStr = string.Format("Select * From Brand Where BrandId={0}", brandId);
            SqlParameter[] parameters = SqlHelperParameterCache.GetCachedParameterSet(connString, sqlStr);
            // This reads through CurrentConnection, the same connection the write methods use.
            // GetBrandById reads the same row through readOnlyConnString instead.
            using (SqlDataReader dr = SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, sqlStr, parameters))
            {
                while (dr.Read())
                {
                    brand = PopuplateBrandItem(dr);
                }
            }
            return brand;
        }

    }


}
