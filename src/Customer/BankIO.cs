/*
 * Records money movements for a user and reads them back through stored procedures, using
 * connString and CurrentConnection from DalBase. Add fills the procedure's discovered parameter
 * set by position. ListByUserID builds its one parameter by name. ListPointsByUserID fetches the
 * records as one very large page.
 */
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using System.Data;


namespace Selnotec.ERP.DAL.Customer
{
    public class BankIO : DalBase
    {
        #region Add
        /// <summary>
        /// Values are assigned by index into the set found for ProcBankIOInsert, so the argument
        /// order here must match the procedure's parameter order. If the procedure's parameters
        /// were reordered, values would go into the wrong columns without any error.
        /// </summary>
        public void Add(int pUserID,long pFormCode,decimal pMoneySum,bool pDirection,string pPaymentTypeID,decimal pGiftSum,
            string pInputMan,string pByPeople,string pRemark,string pIP)
        {
            SPNAME = "ProcBankIOInsert";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);

            parameter[0].Value = pUserID;
            parameter[1].Value = pFormCode;
            parameter[2].Value = pMoneySum;
            parameter[3].Value = pDirection;
            parameter[4].Value = pPaymentTypeID;
            parameter[5].Value = pGiftSum;
            parameter[6].Value = pInputMan;//录入人 o2o使用，传空字符串
            parameter[7].Value = pByPeople;
            parameter[8].Value = pRemark;
            parameter[9].Value = pIP;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion

        #region ListByUserID
        public DataSet ListByUserID(int pUserID)
        {
            SPNAME = "ProcBankIOSelectByUserID";
            SqlParameter[] parameter = 
            { 
                new SqlParameter ("@userID",pUserID) 
            };

            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion

        #region 会员预付款、余额、积分、汇款明细表==返回出入款总和、余额总和
        public DataSet ListPointsByUserID(int pUserID)
        {
            SPNAME = "ProcPointsIOPagingByUserID";
            SqlParameter[] parameter = SqlHelperParameterCache.GetSpParameterSet(connString, SPNAME);
            parameter[0].Value = pUserID;
            // A page size of 1000000 with page index 1 puts all rows on a single page, as long as
            // the user has fewer than a million records.
            parameter[1].Value = 1000000;   //pPageSize
            parameter[2].Value = 1;         //pPageIndex
            // Positions 3 and 4 are set as outputs so the procedure can report the total record
            // and page counts through them.
            parameter[3].Direction = ParameterDirection.Output;   //pTotalRecords
            parameter[4].Direction = ParameterDirection.Output;   //pTotalPages
            return SqlHelper.ExecuteDataset(CurrentConnection, CommandType.StoredProcedure, SPNAME, parameter);
        }
        #endregion
    }
}
