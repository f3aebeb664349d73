/*
 * Reads dictionary data as DataSets through three stored procedures, each on a connection from
 * connString: all entries, the entries under one root code, and categories.
 */
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Product.DictData
{
    public class Dict : DalBase
    {        
        public DataSet GetAllDict()
        {
            string proc = "ProcDictSelect";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc);
        }        

        public DataSet GetProductDict(string productCode)
        {
            string proc = "ProcDictSelectByRootCode";
            // The cached set is filled by position, so the procedure's first declared parameter
            // receives productCode.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, proc);
            parameters[0].Value = productCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc, parameters);
        }

        public DataSet GetProductCategory()
        {
            string proc = "ProcDictSelectCategory";
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, proc);
        }        
    }
}
