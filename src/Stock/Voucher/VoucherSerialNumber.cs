/*
 * Obtains a voucher serial number from the ProcNoGenerateGet2 procedure, which returns it through
 * an output parameter.
 */
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;

namespace Selnotec.ERP.DAL.Stock.Voucher
{
    public class VoucherSerialNumber:DalBase
    {
        /// <summary>
        /// 获取单据流水号
        /// </summary>
        public string Get(string numberPrefix, string houseCode, int length)
        {
            sqlStr = "ProcNoGenerateGet2";
            SqlParameter outputPara;

            // The output is sized to 20 characters, so a longer code from the procedure is cut to
            // that length.
            outputPara = new SqlParameter("@code", SqlDbType.VarChar, 20);
            outputPara.Direction = ParameterDirection.Output;

            SqlParameter[] parameters = {
                                            new SqlParameter("@NoType",numberPrefix),
                                            new SqlParameter("@HouseCode",houseCode),
                                            new SqlParameter("@length",length),
                                            outputPara
                                        };
            // Runs on CurrentConnection from DalBase rather than on connString.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, sqlStr, parameters);
            // Index 3 is outputPara; a NULL result becomes an empty string.
            return parameters[3].Value.ToString();
        }
    }
}
