/*
 * Reads and writes scrap forms: checks a form by number, draws the next form number from a
 * generator procedure, inserts a form head, updates a head with a caller-built SET fragment, and
 * runs filtered searches for form numbers or detail rows. Single-form lookups and writes run on
 * the inherited CurrentConnection, while the two searches use connString. Several statements are
 * built as text, so callers supply conditions and assignments as ready SQL fragments.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;

namespace Selnotec.ERP.DAL.Defective
{
    public class ScrapData : Selnotec.ERP.DAL.DalBase
    {
        public ScrapData()
        {
        }

        /// <summary>
        ///  Check对应的报废单是否存在
        /// </summary>
        /// <param name="scrapID">scrap编号</param>
        /// <returns>SqlDataReader</returns>
        public SqlDataReader View(string scrapID)
        {
            // The number is upper-cased, single quotes doubled and outer spaces trimmed before it
            // goes into the literal, e.g. " ab'c" becomes 'AB''C'. The caller owns the returned
            // reader and must close it.
            strProcName = "select * from scrap where scrapNo='" + scrapID.ToUpper().Replace("'", "''").Trim() + "'";
            return SqlHelper.ExecuteReader(CurrentConnection, CommandType.Text, strProcName);
        }

        /// <summary>
        /// 获取序列号
        /// </summary>
        /// <param name="numberPrefix">报废单编号前缀</param>
        /// <param name="houseCode">库房编号</param>
        /// <param name="length">序列号数据长度</param>
        /// <returns></returns>
        public string GetSerialNumber(string numberPrefix, string houseCode, int length)
        {
            // Declared InputOutput so the procedure can write the generated code back into it; 20
            // characters is the longest value it can carry.
            SqlParameter reCode = new SqlParameter("@code", SqlDbType.VarChar, 20);
            reCode.Direction = ParameterDirection.InputOutput;

            strProcName = "ProcNoGenerateGet2";
            SqlParameter[] parameters ={
                    new SqlParameter("@NoType",numberPrefix),
                    new SqlParameter("@HouseCode",houseCode),
                    new SqlParameter("@length",length),
                   reCode
                                       }; //参数数组

            // Parameters are built by name here rather than taken from the cache, so their order
            // in the array does not matter.
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strProcName, parameters);

            return reCode.Value.ToString();
        }

        /// <summary>
        /// 生成报废单表头
        /// </summary>
        /// <param name="scrapNo"></param>
        /// <param name="houseCode"></param>
        /// <param name="qualitySum"></param>
        /// <param name="makeBy"></param>
        /// <param name="remarkMake"></param>
        /// <param name="updateBy"></param>
        /// <returns></returns>
        public bool MakeScrapFormHead(string scrapNo, string houseCode, int qualitySum,
            string makeBy, string remarkMake, string updateBy)
        {
            // Bit output the procedure sets during execution; its value becomes the method's
            // result.
            SqlParameter reMakeForm = new SqlParameter("@rs", SqlDbType.Bit);
            reMakeForm.Direction = ParameterDirection.InputOutput;

            strProcName = "ProcScrapHeadInsert";
            // @Index is always sent as 1 from this method.
            SqlParameter[] parameters ={
                    new SqlParameter("@Index",(object)1),
                    new SqlParameter("@ScrapNo",scrapNo),
                    new SqlParameter("@HouseCode",houseCode),
                    new SqlParameter("@QualitySum",qualitySum),
                    new SqlParameter("@MakeBy",makeBy),
                    new SqlParameter("@RemarkMake",remarkMake),
                    new SqlParameter("@UpdateBy",updateBy),
                    reMakeForm
                                       }; //参数数组

            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.StoredProcedure, strProcName, parameters);

            return System.Convert.ToBoolean(reMakeForm.Value);
        }

        /// <summary>
        /// 修改报废单
        /// </summary>
        /// <param name="strCmd"></param>
        /// <param name="scrapNo"></param>
        public void SaveScrap(string strCmd, string scrapNo)
        {
            // strCmd is spliced right after the UpdateTime assignment, so it must be empty or
            // start with a comma, e.g. ",Status='2'" yields set UpdateTime=getdate(),Status='2';
            // with an empty strCmd only UpdateTime changes.
            strProcName = "Update scrap set UpdateTime=getdate()" + strCmd + " where scrapNo='" + scrapNo.ToUpper().Trim().Replace("'", "''") + "'";
            SqlHelper.ExecuteNonQuery(CurrentConnection, CommandType.Text, strProcName);
        }

        /// <summary>
        /// 根据报废单条件组织,并查询报废单
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public DataSet GetScrapByConditions(string conditions)
        {
            // conditions follows "where 1=1 " and may use the aliases s and sd, e.g. "and
            // sd.ProductCode='X'"; distinct collapses the one row per detail line that the left
            // join produces into one row per form.
            strProcName = "select distinct s.ScrapNo from scrap s left join scrapDetail sd on s.scrapNo=sd.scrapNo where 1=1 " + conditions;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strProcName);
        }

        /// <summary>
        /// 根据报废单条件组织,并查询报废单明细(导出Excel)
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        public DataSet GetScrapDetailForExcelOutput(string conditions)
        {
            // No space follows 1=1 here, so conditions must begin with a space; the Chinese
            // aliases become the DataSet's column names, and forms without details still appear
            // with null detail columns.
            strProcName = @"select s.ScrapNo as 报废单号,s.Status as 报废单状态,sd.ProductCode as 产品编码,sd.ProductName as 产品名称,sd.Unit as 单位,sd.Size as 尺寸,sd.Quality as 报废数量 from scrap s left join scrapDetail sd on s.scrapNo=sd.scrapNo where 1=1" + conditions;
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strProcName);
        }
    }
}
