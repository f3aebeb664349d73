/*
 * Builds property DTOs for one category from a stored procedure that returns two result sets: the
 * first holds properties, the second holds their options. Each property row becomes a
 * ProductPropertyDTO, and its options are found by filtering the second table on PropertyID. The
 * DataSet is disposed once the list is built, and the DTOs keep only copied values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.Services.Products.DTO;
using Selnotec.Services.Products;

namespace Selnotec.ERP.DAL.Product
{
    public class ProductCategory : DalBase
    {
        public IList<ProductPropertyDTO> GetProperties(string categoryId)
        {
            List<ProductPropertyDTO> list = new List<ProductPropertyDTO>();
            commandText = "ProcNewPropertySelectByCategory";
            SqlParameter[] parms = SqlHelperParameterCache.GetSpParameterSet(connString, commandText);
            parms[0].Value = categoryId;
            using (DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, commandText, parms))
            {
                foreach (DataRow dr in ds.Tables[0].Rows)
                {
                    ProductPropertyDTO dto = new ProductPropertyDTO();
                    dto.Id = dr[0].ToString();
                    dto.Name = dr[1].ToString();

                    // Enum.Parse accepts either a member name or a numeric string; a number with
                    // no matching member still parses, and GetName then returns null, while an
                    // unknown name throws ArgumentException.
                    PropertyInputMode inputMode =
                        (PropertyInputMode)Enum.Parse(typeof(PropertyInputMode), dr["ChoiceMothod"].ToString());
                    dto.InputMode = Enum.GetName(typeof(PropertyInputMode), inputMode);

                    // Unboxing casts require a bit and a smallint column respectively; a DBNull
                    // value throws InvalidCastException.
                    dto.Required = (bool)dr["IsSelected"];
                    dto.PropertyType = (int)(short)dr["PropertyType"];
                    dto.Comment = dr["Comment"].ToString();
                    dto.CategoryId = categoryId;

                    //遍历选项对象集
                    DataRow[] options = ds.Tables[1].Select("PropertyID=" + dto.Id);
                    IList<ProductPropertyValueDTO> ienu = new List<ProductPropertyValueDTO>();
                    foreach (DataRow row in options)
                    {
                        ProductPropertyValueDTO value = new ProductPropertyValueDTO();
                        value.Id = row[0].ToString();
                        value.PropertyId = dto.Id;
                        // The option text comes from the third column; the second column is not
                        // read.
                        value.Value = row[2].ToString();
                        ienu.Add(value);
                    }
                    dto.Options = ienu;

                    list.Add(dto);
                }
            }
            return list;
        }
    }
}
