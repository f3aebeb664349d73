/*
 * Holds a finance query's product code, warehouse code and begin and end dates, and derives
 * compact yyyyMMdd strings from the dates. mClearValues resets the codes and dates. The date
 * strings are computed on each read from BeginDate and EndDate, so they follow any later change to
 * those properties.
 */
using System;
using Selnotec.ERP.Common.Data;
namespace Selnotec.ERP.DAL.Finance
{
    /// <summary>
    /// FinanceParameter:实体类(属性说明自动提取数据库字段的描述信息)
    /// </summary>
    public class FinanceParameter
    {
		/// <summary>
		/// Resets the codes to empty and the dates to a fixed one-month span at the start of the
		/// year 1900. Call it, or set both dates, before reading the derived strings.
		/// </summary>
		public void mClearValues()
        {
            ProductCode	= string.Empty;
            HouseCode	= string.Empty;
            vSBeginDate	= string.Empty;
            vSEndDate	= string.Empty;
            vBeginDate = DateTime.Parse("1900-01-01");
            vEndDate = DateTime.Parse("1900-01-31"); 
        }
        #region Model
        private string vProductCode	= string.Empty;
        private string vHouseCode	= string.Empty;
        private string vSBeginDate	= string.Empty;
        private string vSEndDate	= string.Empty;
        private DateTime vBeginDate;
        private DateTime vEndDate;

        /// <summary>
        /// 产品编码
        /// </summary>
        public string ProductCode
		{
            set { vProductCode = value; }
            get { return vProductCode; }
		}
        /// <summary>
        /// 库房编码
        /// </summary>
        public string HouseCode
		{
            set { vHouseCode = value; }
            get { return vHouseCode; }
		}
        /// <summary>
        /// 起始日期
        /// </summary>
        public string SBeginDate
        {
            get {
                // Gives the day before BeginDate as yyyyMMdd by cutting the year, month and day
                // out of a yyyy-MM-dd string, so a BeginDate on the first of a month yields the
                // last day of the previous month. At the default DateTime value, subtracting a day
                // throws ArgumentOutOfRangeException.
                return vBeginDate.AddDays(-1).ToString("yyyy-MM-dd").Substring(0, 4) + vBeginDate.AddDays(-1).ToString("yyyy-MM-dd").Substring(5, 2) + vBeginDate.AddDays(-1).ToString("yyyy-MM-dd").Substring(8, 2);
            }
            
        }
        /// <summary>
        /// 截至日期
        /// </summary>
        public string SEndDate
        {
            get {
                return vEndDate.AddDays(-1).ToString("yyyy-MM-dd").Substring(0, 4) + vEndDate.AddDays(-1).ToString("yyyy-MM-dd").Substring(5, 2) + vEndDate.AddDays(-1).ToString("yyyy-MM-dd").Substring(8, 2);
            }
        }
        /// <summary>
        /// 下个月起始日
        /// </summary>
        public string SNextBeginDate
        {
            get {
                // Gives the day after EndDate as yyyyMMdd, so an EndDate on a month's last day
                // yields the first day of the next month.
                return vEndDate.AddDays(1).ToString("yyyy-MM-dd").Substring(0, 4) + vEndDate.AddDays(1).ToString("yyyy-MM-dd").Substring(5, 2) + vEndDate.AddDays(1).ToString("yyyy-MM-dd").Substring(8, 2);
            }
        }
        
        /// <summary>
        /// 起始日期
        /// </summary>
        public DateTime BeginDate
		{
            set { vBeginDate  = value; }
            get { return vBeginDate; }
		}
        
        /// <summary>
        /// 截至日期
        /// </summary>
        public DateTime EndDate
		{
            set { vEndDate  = value; }
            get { return vEndDate; }
		}			

		#endregion Model
    }
}
