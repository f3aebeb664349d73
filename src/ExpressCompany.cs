/*
 * Reads and writes express company records, their stations and child companies, and two
 * finish-time lists per company, kept in the ExpressCompanyFinishTime and
 * ExpressCompanyFinishTimeLocal tables. Every method first stores its SQL text or stored procedure
 * name in the inherited field d. It then passes d with the inherited connString to SqlHelper, so d
 * only ever holds the statement of the call in progress. Stored procedure calls take their
 * parameter array from SqlHelperParameterCache and fill it by index, so each index must follow the
 * order the procedure declares. Times are sent as TimeSpan.ToString text, and the existence checks
 * and GetFinishTimeById depend on that same text form.
 */
using System;
using System.Data;
using System.Collections;
using System.Data.SqlClient;
using System.Collections.Generic;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// Relies on d and connString from DalBase and declares no fields of its own.
    /// </summary>
    public class ExpressCompany:DalBase
    {


        /// <summary>
        /// 增加快递公司

        /// </summary>

        public void Add(string pCompanyName,string pLinkman,string pPhone,string pProvince,string pCity,string pAddress,string pPostalcode,string pBank,string pBankAccount,string pBankCard,bool pIsOwn,int pParentID,decimal pEarnest,string pDMSUserID,string pDMSUSerPassword,
            TimeSpan PUpToFormAdvanceNumber, TimeSpan PUpToFormAdvanceNumber1,string pCompanyAllName,string pEmail,int pOrderPeak,string oper,string ip)
        {
            d = "ProcExpressCompanyInsertEx4";

            // The cache returns the procedure's parameters in declared order, so indices 0–21
            // below must line up one to one with the 22 parameters of ProcExpressCompanyInsertEx4.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pCompanyName;
            spParameterSet[1].Value = pLinkman;
            spParameterSet[2].Value = pPhone;
            spParameterSet[3].Value = pProvince;
            spParameterSet[4].Value = pCity;
            spParameterSet[5].Value = pAddress;
            spParameterSet[6].Value = pPostalcode;
            spParameterSet[7].Value = pBank;
            spParameterSet[8].Value = pBankAccount;
            spParameterSet[9].Value = pBankCard;
            spParameterSet[10].Value = pIsOwn;
            spParameterSet[11].Value = pParentID;
            spParameterSet[12].Value = pEarnest;
            spParameterSet[13].Value = pDMSUserID;
            spParameterSet[14].Value = pDMSUSerPassword;
            // Both TimeSpans are sent as text: 9 hours 30 minutes becomes "09:30:00", and a value
            // of a day or more gains a day prefix, as in "1.02:00:00".
            spParameterSet[15].Value = PUpToFormAdvanceNumber.ToString();
            spParameterSet[16].Value = PUpToFormAdvanceNumber1.ToString();
            spParameterSet[17].Value = pCompanyAllName;
            spParameterSet[18].Value = pEmail;
            spParameterSet[19].Value = pOrderPeak;
            spParameterSet[20].Value = oper;
            spParameterSet[21].Value = ip;
            // Returns nothing; database errors reach the caller as exceptions thrown by SqlHelper.
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);

        }

        /// <summary>
        /// 编辑信息

        /// </summary>
        public void Edit(int pExpressCompanyID, string pCompanyName, string pLinkman, string pPhone, string pProvince, string pCity, string pAddress, string pPostalcode, string pBank, string pBankAccount, string pBankCard, decimal pEarnest, int parentID, bool cancelled, string pDMSUserID, string pDMSUSerPassword,
            TimeSpan PUpToFormAdvanceNumber, TimeSpan PUpToFormAdvanceNumber1,string pCompanyAllName,string pEmail,int pOrderPeak,string oper,string ip)
        {
            d = "ProcExpressCompanyUpdate7";

            // Unlike Add, index 0 here is the company ID, and the parent ID and cancelled flag sit
            // at 12 and 13, so these 23 values follow ProcExpressCompanyUpdate7's order, not
            // Add's.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            spParameterSet[1].Value = pCompanyName;
            spParameterSet[2].Value = pLinkman;
            spParameterSet[3].Value = pPhone;
            spParameterSet[4].Value = pProvince;
            spParameterSet[5].Value = pCity;
            spParameterSet[6].Value = pAddress;
            spParameterSet[7].Value = pPostalcode;
            spParameterSet[8].Value = pBank;
            spParameterSet[9].Value = pBankAccount;
            spParameterSet[10].Value = pBankCard;
            spParameterSet[11].Value = pEarnest;
            spParameterSet[12].Value = parentID;
            spParameterSet[13].Value = cancelled;
            spParameterSet[14].Value = pDMSUserID;
            spParameterSet[15].Value = pDMSUSerPassword;
            spParameterSet[16].Value = PUpToFormAdvanceNumber.ToString();
            spParameterSet[17].Value = PUpToFormAdvanceNumber1.ToString();
            spParameterSet[18].Value = pCompanyAllName;
            spParameterSet[19].Value = pEmail;
            spParameterSet[20].Value = pOrderPeak;
            spParameterSet[21].Value = oper;
            spParameterSet[22].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);

        }

        /// <summary>
        /// 根据公司ID获取快递公司的信息并以SqlDataReader方式返回

        /// </summary>
        /// <returns></returns>
        public SqlDataReader View(int pExpressCompanyID)
        {
            d = "ProcExpressCompanyView";

            // ExecuteReader opens its own connection and ties it to the reader, so the caller must
            // close or dispose the returned reader to release that connection.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            return SqlHelper.ExecuteReader(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 列出所有快递公司

        /// </summary>
        /// <returns></returns>
        public DataSet ListAll()
        {
            // Includes cancelled companies; ListValid is the filtered form. Rows come back in
            // SortNo order, the value UpdateCompanySortNo writes.
            d = "select ExpressCompanyID,CompanyName,ParentID,LevelNo,SortNo,Cancelled from  ExpressCompany order by SortNo";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        /// <summary>
        /// 删除快递公司
        /// </summary>
        public void Delete(int pExpressCompanyID)
        {
            d = "ProcExpressCompanyDelete";
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            // The company ID is the procedure's only input, at index 0.
            spParameterSet[0].Value = pExpressCompanyID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);

        }

        /// <summary>
        /// 列出未删除快递公司

        /// </summary>
        /// <returns></returns>
        public DataSet ListValid()
        {
            // Keeps only rows with Cancelled = 0 and adds the IsOwn column that ListAll lacks; its
            // columns and order match ListValidNew, so callers can bind either result the same
            // way.
            d = "select ExpressCompanyID,CompanyName,IsOwn,ParentID,LevelNo,SortNo from ExpressCompany where Cancelled= 0 order by SortNo";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        /// <summary>
        /// 从新的第三方快递公司表中Link取值
        /// </summary>
        /// <returns></returns>
        public DataSet ListValidNew()
        {
            // Same query as ListValid, run against the ExpressCompanyNew table instead of
            // ExpressCompany.
            d = "select ExpressCompanyID,CompanyName,IsOwn,ParentID,LevelNo,SortNo from ExpressCompanyNew where Cancelled= 0 order by SortNo";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        /// <summary>
        /// 获取指定快递公司的下级网点
        /// </summary>
        /// <param name="companyID">快递公司ID</param>
        /// <returns></returns>
        public DataSet GetStations(int companyID)
        {
            // companyID is an int, so the concatenation can only add a number; for 12 the
            // statement ends "where ExpressCompanyID= 12". No ORDER BY is given, so row order is
            // not fixed.
            d = "select ExpressStationID,StationName from ExpressStation where ExpressCompanyID= " + companyID;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        /// <summary>
        /// 获取指定快递公司的下级快递公司
        /// </summary>
        /// <param name="companyID">快递公司ID</param>
        /// <returns></returns>
        public DataSet GetSubStations(int companyID)
        {
            // ParentID = companyID matches direct children only, one level down, and returns all
            // of their columns.
            d = "select * from ExpressCompany where ParentID= " + companyID;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d);
        }

        //更新快递公司顺序
        public void UpdateCompanySortNo(int companyID, int no)
        {
            d = "update ExpressCompany set SortNo={0} where ExpressCompanyID={1}";
            // Arguments go in as (no, companyID) to match {0} and {1}, the reverse of the
            // parameter order; no = 3, companyID = 12 gives "update ExpressCompany set SortNo=3
            // where ExpressCompanyID=12".
            d = string.Format(d, no, companyID);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, d);
        }

        //更新网点顺序
        public void UpdateStationNo(int stationID, int no)
        {
            d = "update ExpressStation set StationNo={0} where ExpressStationID={1}";
            // Same pattern for stations, writing StationNo; an ID that matches no row updates
            // nothing and raises no error.
            d = string.Format(d, no, stationID);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, d);
        }

        /// <summary>
        /// 根据DeptNo查询相应的快递公司ID
        /// </summary>
        /// <param name="deptNo"></param>
        /// <param name="stationName"></param>
        /// <returns></returns>
        public int GetStationIDByDeptNo(string deptNo, out string stationName)
        {
            int stationID = 0;
            stationName = "";
            d = "select ExpressCompanyID,CompanyName from ExpressCompany where DeptNo=@DeptNo";
            // A null deptNo is sent as an empty string rather than as a null parameter value.
            SqlParameter[] parameter = { new SqlParameter("@DeptNo", deptNo ?? "") };
            using (SqlDataReader dr = SqlHelper.ExecuteReader(connString, CommandType.Text, d, parameter))
            {
                // Each matching row overwrites both results, so with several matches the last row
                // read wins; with none the method returns 0 and stationName keeps its initial
                // value.
                while (dr.Read())
                {
                    stationID = Convert.ToInt32(dr[0]);
                    stationName = dr[1].ToString();
                }
            }
            return stationID;
        }

        /// <summary>
        /// 获取所有第三方配送公司
        /// </summary>
        /// <returns></returns>
        public DataTable Get3rdPartyCompany()
        {
            d = "select ExpressCompanyID,CompanyName from ExpressCompany where IsOwn=0";
            // IsOwn = 0 selects companies not marked as own, cancelled ones included, and only the
            // first result table is returned.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, d).Tables[0];
        }

        /// <summary>
        /// 根据区域和宅急送编码获取所有可以配送的快递公司
        /// </summary>
        /// <param name="strAreaID"></param>
        /// <param name="strHouseCode"></param>
        /// <param name="strTransferID"></param>
        /// <returns></returns>
        public DataTable GetExpressByAreaAndHouse(string strAreaID, string strHouseCode,string strTransferID)
        {
            d = "ProcExpressCompanyByAreaAndHouse";
            // Three positional inputs in this order: area ID, house code, transfer ID; only the
            // first table of the procedure's result is returned.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = strAreaID;
            spParameterSet[1].Value = strHouseCode;
            spParameterSet[2].Value = strTransferID;            
            return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, spParameterSet).Tables[0];
        }

        /// <summary>
        /// 检查快递公司的宅急送编码是否已经被使用

        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="pDMSUserID"></param>
        /// <returns></returns>
        public bool CheckDMSUserID(int pExpressCompanyID, string pDMSUserID)
        {
            d = "ProcExpressCompanyCheckDMSUserID";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            spParameterSet[1].Value = pDMSUserID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
            // The answer is read from parameter 2, which the procedure sets during the call;
            // Convert.ToBoolean maps a nonzero or true value to true, and throws
            // InvalidCastException if the parameter is left DBNull.
            return Convert.ToBoolean(spParameterSet[2].Value);
        }



        //------------快递公司完成时间------
        #region ExpressCompanyFinishTime 添加时间

        /// <summary>
        /// 添加时间

        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="FinishTime"></param>
        public void AddExpressCompanyFinishTime(int pExpressCompanyID,TimeSpan FinishTime,TimeSpan FinishTime1,string Oper,string Ip)
        {
            d = "ProcExpressCompanyFinishTimeInsert1";
            // The difference of the two times is stored as a third value: 18:00:00 minus 16:30:00
            // gives 01:30:00, and if FinishTime1 is later the result is negative, e.g. 16:00 minus
            // 17:00 gives "-01:00:00".
            TimeSpan FinishTime2 = FinishTime - FinishTime1;
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            spParameterSet[1].Value = FinishTime.ToString();
            spParameterSet[2].Value = FinishTime1.ToString();
            spParameterSet[3].Value = FinishTime2.ToString();
            spParameterSet[4].Value = Oper;
            spParameterSet[5].Value = Ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 外地完成时间

        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="FinishTime2"></param>
        public void AddExpressCompanyFinishTimeLocal(int pExpressCompanyID, TimeSpan FinishTime2, TimeSpan FinishTime2_1, string oper, string ip)
        {
            d = "ProcExpressCompanyFinishTimeLocalInsert1";
            // Same calculation for the local list: FinishTime2 minus FinishTime2_1 is sent as text
            // alongside the two inputs.
            TimeSpan FinishTime3 = FinishTime2 - FinishTime2_1;
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            spParameterSet[1].Value = FinishTime2.ToString();
            spParameterSet[2].Value = FinishTime2_1.ToString();
            spParameterSet[3].Value = FinishTime3.ToString();
            spParameterSet[4].Value = oper;
            spParameterSet[5].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        #endregion

        #region ExpressCompanyFinishTime 删除时间

        /// <summary>
        /// 删除时间

        /// </summary>
        public void DeleteExpressCompanyFinishTime(int pExpressCompanyID,TimeSpan pFinishTime,string oper,string ip)
        {
            d = "ProcExpressCompanyFinishTimeDelete1";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            // The time is sent in the same TimeSpan.ToString text the Add methods write, e.g.
            // "17:00:00" for 17 hours.
            spParameterSet[1].Value = pFinishTime.ToString();
            spParameterSet[2].Value = oper;
            spParameterSet[3].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 删除外地

        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="pFinishTime2"></param>
        public void DeleteExpressCompanyFinishTimeLocal(int pExpressCompanyID, TimeSpan pFinishTime2, string oper, string ip)
        {
            d = "ProcExpressCompanyFinishTimeLocalDelete1";

            // Mirrors DeleteExpressCompanyFinishTime, but calls the local finish-time delete
            // procedure with the same four inputs.
            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            spParameterSet[1].Value = pFinishTime2.ToString();
            spParameterSet[2].Value = oper;
            spParameterSet[3].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, d, spParameterSet);
        }
        #endregion

        #region 完成时间 查询
        /// <summary>
        /// 添加时间是查询
        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        /// <returns></returns>
        public DataSet ExpressCompanyFinishTimeSearch(int pExpressCompanyID)
        {
            d = "ProcExpressCompanyFinishTimeSelect";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            // Returns the procedure's whole DataSet; GetFinishTimeById runs the same procedure and
            // reads only its FinishTime column.
            return  SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, spParameterSet);
        }

        /// <summary>
        /// 外地添加查询
        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        public DataSet ExpressCompanyFinishTimeLocalSearch(int pExpressCompanyID)
        {
            d = "ProcExpressCompanyFinishTimeLocalSelect";

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;

           // Local counterpart of ExpressCompanyFinishTimeSearch, returning the local procedure's
           // whole DataSet.
           return SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, spParameterSet);
         }

        /// <summary>
        /// 根据快递公司Id获得完成时间列表
        /// </summary>
        /// <param name="pExpressCompanyID">快递公司id</param>
        /// <returns></returns>
        public IList<TimeSpan> GetFinishTimeById(int pExpressCompanyID)
        {
            IList<TimeSpan> ListFinishTime = new List<TimeSpan>();
            d = "ProcExpressCompanyFinishTimeSelect";
            DataTable dt;

            SqlParameter[] spParameterSet = SqlHelperParameterCache.GetSpParameterSet(connString, d);
            spParameterSet[0].Value = pExpressCompanyID;
            // Only the first result table is read.
            dt = SqlHelper.ExecuteDataset(connString, CommandType.StoredProcedure, d, spParameterSet).Tables[0];

            foreach (DataRow dr in dt.Rows)
            {
                // Each FinishTime cell is read as text and parsed back, so "17:00:00" becomes 17
                // hours; a DBNull or unparseable cell makes TimeSpan.Parse throw FormatException,
                // and no list is returned.
                ListFinishTime.Add(TimeSpan.Parse(dr["FinishTime"].ToString()));
            }
            return ListFinishTime;
        }
        #endregion

        #region 快递公司完成时间是否存在

        /// <summary>
        /// 是否存在
        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="pFinishTime"></param>
        /// <returns></returns>
        public bool ExpressCompanyFinishTimeExist(int pExpressCompanyID, TimeSpan pFinishTime)
        {
            DataSet ds;
            string sql = @"select * from ExpressCompanyFinishTime  where ExpressCompanyId=@ExpressCompanyId and FinishTime=@FinishTime ";
            SqlParameter[] parameter ={
                                          new SqlParameter("@ExpressCompanyId",SqlDbType.Int,4),
                                          new SqlParameter("@FinishTime",SqlDbType.VarChar,50)
                                          };
            parameter[0].Value = pExpressCompanyID;
            // FinishTime is sent as VarChar(50) text in TimeSpan.ToString form, e.g. "08:00:00"
            // for eight hours, the same form the Add methods pass.
            parameter[1].Value = pFinishTime.ToString();
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameter);
            // True when at least one row matches, so duplicate rows still yield true; the SELECT *
            // rows are fetched only to be counted.
            if (ds.Tables[0].Rows.Count > 0)
            {

                return true;
            }
            else
            {

                return false;
            }
        }

        /// <summary>
        /// 是否存在外地公司
        /// </summary>
        /// <param name="pExpressCompanyID"></param>
        /// <param name="pFinishTime"></param>
        /// <returns></returns>
        public bool ExpressCompanyFinishTimeLocalExist(int pExpressCompanyID, TimeSpan pFinishTime)
        {
            DataSet ds;
            // Same check as ExpressCompanyFinishTimeExist, against the
            // ExpressCompanyFinishTimeLocal table.
            string sql = @"select * from ExpressCompanyFinishTimeLocal  where ExpressCompanyId=@ExpressCompanyId and FinishTime=@FinishTime ";
            SqlParameter[] parameter ={
                                          new SqlParameter("@ExpressCompanyId",SqlDbType.Int,4),
                                          new SqlParameter("@FinishTime",SqlDbType.VarChar,50)
                                          };
            parameter[0].Value = pExpressCompanyID;
            parameter[1].Value = pFinishTime.ToString();
            ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameter);
            if (ds.Tables[0].Rows.Count > 0)
            {

                return true;
            }
            else
            {
                return false;
            }
        }
        #endregion

        /// <summary>
        /// 根据HouseCode获取某个快递公司的信息
        /// </summary>
        /// <param name="houseCode"></param>
        /// <returns></returns>
        public DataTable GetConsignInformation(string houseCode)
        {
            string sql = @"SELECT * FROM consigninformation where HouseCode=@HouseCode";
            // The parameter is NVarChar(10), so a houseCode longer than ten characters is cut to
            // its first ten before the comparison.
            SqlParameter[] parameter = { new SqlParameter("@HouseCode", SqlDbType.NVarChar, 10) };
            parameter[0].Value = houseCode;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql,parameter).Tables[0];
        }

        /// <summary>
        /// 获取自营配送城市的快递公司
        /// </summary>
        /// <returns></returns>
        public DataTable GetSelriNoCompany()
        {
            // string.Format has no placeholders or arguments here, so it returns the text
            // unchanged; the subquery picks companies whose City value is the cityID of a city
            // with hasselrino = 1.
            string sql = string.Format(
"select * from ExpressCompany where City \r\nin (select cityID from city where hasselrino=1)");
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }
    }
}
