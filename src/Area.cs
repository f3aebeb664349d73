/*
 * Provides data access for a province, city and area location hierarchy and the delivery settings
 * attached to areas, all through SqlHelper calls. Province, City and Area rows link upward through
 * their father columns: a city's father is a province ID, and an area's father is a city ID. Most
 * queries either filter by one parent or join that chain back up. Areas are tied to warehouses and
 * express companies through AreaStoreHouse, AreaWarehouse and AreaExpress. Those tables are read
 * directly or changed through stored procedures whose parameters are filled by position. Many
 * methods have a twin ending in New that runs the same logic against tables, views and procedures
 * whose names end in New.
 */
using System;
using System.Data;
using Microsoft.ApplicationBlocks.Data;
using System.Data.SqlClient;
using System.Linq;
using Selnotec.ERP.Model;

namespace Selnotec.ERP.DAL
{
    /// <summary>
    /// Inherits connString, readOnlyConnString, CurrentConnection and a sql member from DalBase.
    /// Methods that assign sql without declaring a local write that inherited member, so the last
    /// statement text stays on the instance.
    /// </summary>
    public class Area:DalBase
    {
        public DataSet GetProvinces()
        {
            // Lists every province with no visibility filter, unlike the city and area lookups
            // below.
            string strSQL = "select  provinceID,province from  Province ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL);
        }
        public DataSet GetCitiesByProvince(string pProvinceID)
        {
            // Returns only visible cities; a null province ID becomes an empty string, which
            // simply matches no father.
            string strSQL = "select cityID, CityName  from City where father = @father and IsShow=1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL, new SqlParameter("@father", pProvinceID ?? string.Empty));
        }
        public string GetProvinceID(string pCityName)
        {
            string strSQL = "select  father from  City where CityName =@CityName and IsShow=1";
            // ExecuteScalar yields null when no city has this name; if several cities share the
            // name, the first row's father is returned.
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, strSQL, new SqlParameter("@CityName", pCityName ?? string.Empty));
            // A null result becomes an empty string, so callers test for empty rather than null.
            return obj == null ? string.Empty : obj.ToString();
        }
        public DataSet GetAreasByCity(string pCityId)
        {
            // The isnull wrappers turn missing flags into 0, so callers always get 0 or 1 in
            // IsReplacement, IsPhoneCmbChina and IsPOS.
            string strSQL = "Select areaid,area,remark,postalcode,zonecode,isnull(IsReplacement, 0) IsReplacement,isnull(IsPhoneCmbChina, 0) IsPhoneCmbChina,isnull(IsPOS,0) as IsPOS from area where isshow=1 and father=@father";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL, new SqlParameter("@father", pCityId ?? string.Empty));
        }
        public DataSet GetAllCitiesByProvince(string pProvinceId)
        {
            // Unlike GetCitiesByProvince, this has no IsShow filter and returns every column, so
            // hidden cities are included.
            string sql = "SELECT * FROM [City] where [father]=@father";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@father", pProvinceId ?? string.Empty));
        }
        public DataSet GetAllAreasByCity(string pCityId)
        {
            // The left join keeps areas with no AreaExpress row for their current express company;
            // LimitTime is then -1 instead of NULL. The join matches both company and area, so
            // only the time for the area's assigned company is picked up.
            string sql = "SELECT a.*,isnull(e.limittime,-1) as LimitTime FROM [Area] as a left outer join AreaExpress as e on a.expresscompanyid=e.expresscompanyid and a.areaid=e.areaid where [father]=@father";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@father", pCityId ?? string.Empty));
        }
        public bool CreateCity(string city, string provinceID, out string cityID)
        {
            string sql = "[ProcCityInsert]";
            // Parameters are taken from the procedure's own declaration and filled by position.
            // Index 0 is the city name and 1 is the province ID. Index 2 is read back as the
            // success flag and 3 as the new city ID, so the procedure's parameter order must stay
            // the same.
            SqlParameter[] sps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sps[0].Value = city;
            sps[1].Value = provinceID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, sps);
            // Both outputs are read only after ExecuteNonQuery has returned, when the procedure
            // has set them.
            cityID = sps[3].Value.ToString();
            return Convert.ToBoolean(sps[2].Value);
        }

        public void SetCityShow(string cityID, bool IsShow)
        {
            // The flag is formatted into the text rather than bound, and only the city ID is a
            // parameter.
            string sql = @"Update City set IsShow='{0}' where CityID=@CityID";
            // A bool formats as True or False, e.g. "Update City set IsShow='True' ...". SQL
            // Server converts that string to bit 1 (or 0 for False).
            sql = string.Format(sql, IsShow);
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, new SqlParameter("@CityID", cityID ?? string.Empty));
        }

        public void UpdateAreaExpressCompanyID(string areaID, int expressID)
        {
            // The int express ID is embedded as a literal; only the area ID is bound.
            string sql = "Update Area set ExpressCompanyID=" + expressID + " where areaID=@areaID";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, new SqlParameter("@areaID", areaID ?? string.Empty));

        }

        public DataSet GetAllProvinceAndCity()
        {
            // Two SELECT statements in one batch fill two tables: Tables[0] holds provinces and
            // Tables[1] holds cities.
            string sql = "Select * from Province Select * from City";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);

        }

        public int GetMaxAreaIDByProvince(string provinceID)
        {
            // Joins areas to their cities so the province filter can apply through City.Father.
            string sql = "select max(AreaID) from Area,City where Area.father=City.CityID and City.Father=@Father";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@Father", provinceID ?? string.Empty));
            // MAX over no rows still returns one row holding NULL, which arrives as DBNull rather
            // than null. An unknown province therefore gives -1.
            if (obj == System.DBNull.Value)
            {
                return -1;
            }
            else
                return int.Parse(obj.ToString());
        }
        /// <summary>
        /// Writes a changed DataTable back to Area. The adapter sends Modified rows through the
        /// update command and Added rows through the insert command, and skips Unchanged rows. No
        /// delete command is set, so a row in Deleted state makes Update throw.
        /// </summary>
        public void UpdateAreaDataTable(DataTable dt)
        {
            // The adapter opens and closes the shared connection itself, so no explicit Open is
            // needed.
            SqlDataAdapter da = new SqlDataAdapter();
            SqlCommand comUpdate = new SqlCommand();
            SqlConnection con = new SqlConnection(connString);
            comUpdate.Connection = con;
            comUpdate.CommandText = "Update Area Set IsShow=@IsShow,Remark=@Remark where AreaID=@AreaID";
            comUpdate.CommandType = CommandType.Text;
            SqlParameter parAreaID = new SqlParameter("@AreaID", SqlDbType.NVarChar);
            parAreaID.SourceColumn = "AreaID";
            // Binding AreaID to the Original version lets a row whose AreaID was edited in the
            // table still match the stored row. The update never changes AreaID itself.
            parAreaID.SourceVersion = DataRowVersion.Original;
            comUpdate.Parameters.Add(parAreaID);
            // Only IsShow and Remark are written on update; other edited columns in the row are
            // ignored.
            comUpdate.Parameters.Add(new SqlParameter("@IsShow", SqlDbType.Bit, 1, "IsShow"));
            comUpdate.Parameters.Add(new SqlParameter("@Remark", SqlDbType.NVarChar, 200, "Remark"));
            da.UpdateCommand = comUpdate;
            SqlCommand comInsert = new SqlCommand();
            comInsert.Connection = con;
            comInsert.CommandText = "Insert Into Area(AreaID,Area,Father,IsShow,Remark) values(@AreaID,@Area,@Father,@IsShow,@Remark)";
            comInsert.CommandType = CommandType.Text;
            comInsert.Parameters.Add(new SqlParameter("@AreaID", SqlDbType.NVarChar, 50, "AreaID"));
            comInsert.Parameters.Add(new SqlParameter("@Area", SqlDbType.NVarChar, 50, "Area"));
            // Father is sized to 6 characters here, so longer city IDs are cut to that length when
            // sent.
            comInsert.Parameters.Add(new SqlParameter("@Father", SqlDbType.NVarChar, 6, "Father"));
            comInsert.Parameters.Add(new SqlParameter("@IsShow", SqlDbType.Bit, 1, "IsShow"));
            comInsert.Parameters.Add(new SqlParameter("@Remark", SqlDbType.NVarChar, 200, "Remark"));
            da.InsertCommand = comInsert;
            // Returns the adapter's processed-row count is discarded; rows that succeed are marked
            // Unchanged by the adapter.
            da.Update(dt);
        }

        public string GetAreaID(string province, string city, string area)
        {
            // Matches by names through View_Area and requires both the area and its city to be
            // visible. Hidden locations therefore give an empty string.
            string sql = "Select AreaID From View_Area Where province=@province and CityName=@city and area=@area and AreaIsShow=1 and CityIsShow=1";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql,
                new SqlParameter("@province", province ?? string.Empty),
                new SqlParameter("@city", city ?? string.Empty),
                new SqlParameter("@area", area ?? string.Empty));
            return obj == null ? string.Empty : obj.ToString();
        }

        public DataSet FindAddr(string addr)
        {
            // Each column is matched with LIKE against '%' + @addr + '%', so "Hai" finds any
            // province, city or area containing it. A null or empty input becomes '%%' and matches
            // every row with a non-null name. Characters such as % and _ in the input keep their
            // LIKE meaning.
            string sql = "Select * from view_area where province like '%' + @addr + '%' or cityName like '%' + @addr + '%' or area like '%' + @addr + '%'";
            // Runs on readOnlyConnString instead of connString.
            return SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.Text, sql, new SqlParameter("@addr", addr ?? string.Empty));
        }

        public string GetDefaultExpress(string area, string city, string province)
        {
            // Walks area to city to province by father IDs and checks each level's name, then maps
            // the area's ExpressCompanyID to a company name. There is no visibility filter here.
            string sql = "select e.CompanyName from Area a,City c,Province p,ExpressCompany e where a.ExpressCompanyID=e.ExpressCompanyID and a.Area=@area and a.father=c.CityID and c.father=p.ProvinceID and c.CityName=@city and p.Province=@province";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql,
                new SqlParameter("@area", area ?? string.Empty),
                new SqlParameter("@city", city ?? string.Empty),
                new SqlParameter("@province", province ?? string.Empty));
            return obj == null ? "" : obj.ToString();
        }

        public DataSet ListByCondition(string condition, string houseCode, int expressID)
        {
            // The constant 0 column named choose is returned with every row. IsPOS comes from the
            // extra join to Area because the view's columns are not used for it.
            string selectSql = "select 0 as choose,a.Province,a.CityName,a.Area,a.AreaID,a.IsReplacement,a.IsPhoneCmbChina,ar.IsPOS from view_area as a(nolock) left outer join ";
            // The condition argument is appended verbatim right after these joins. It must
            // therefore start the WHERE clause, since " and ..." filters may be added after it.
            string tableSql = " AreaStoreHouse as t(nolock) on a.areaID=t.areaID  JOIN dbo.Area ar ON ar.areaID=a.areaID ";
            string sql = string.Empty;
            // With no express company, the join goes to AreaStoreHouse. A house code adds a
            // filter, e.g. condition " where a.Province='P'" with houseCode "H1" ends in "where
            // a.Province='P' and t.houseCode=@houseCode".
            if (expressID <= 0)
            {
                // Without a house code, the left join keeps areas with no AreaStoreHouse row. An
                // area linked to several houses appears once per link.
                sql = string.Format("{0}{1}{2}", selectSql, tableSql, condition);
                if (!string.IsNullOrEmpty(houseCode))
                    sql = string.Format("{0}{1}{2}{3}", selectSql, tableSql, condition, " and t.houseCode=@houseCode");
            }
            else
            {
                // With an express company, the join switches to AreaExpress. Both the house code
                // and the company are always filtered, so an empty houseCode matches only rows
                // whose HouseCode is empty.
                tableSql = " AreaExpress as t(nolock) on a.areaID=t.areaID JOIN dbo.Area ar ON ar.areaID=a.areaID ";
                sql = string.Format("{0}{1}{2}{3}", selectSql, tableSql, condition, " and t.houseCode=@houseCode and t.ExpressCompanyID=" + expressID);
            }
            // @houseCode is always supplied, even when the built text does not use it.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@houseCode", houseCode ?? string.Empty));
        }

        public DataSet ExportAreaSetting()
        {
            // The outer side is areaexpress, so every setting row is exported even when its area,
            // company, transfer or house is missing. The location columns then show the fixed
            // placeholder text instead of NULL. The column aliases serve as the export's headers.
            string sql = @"select
	h.housename as 库房,
	t.transferway as 运送方式,
	e.companyname as 配送公司,
	ae.limittime as 妥投时限,
	isnull(v.province,'无') as 省,
	isnull(v.cityname,'无') as 市,
	isnull(v.area,'无') as 区,
	isnull(v.remark,'无') as 说明
from areaexpress as ae(nolock) left outer join
	view_area as v(nolock) on ae.areaid=v.areaid left outer join
	expresscompany as e(nolock) on ae.expresscompanyid=e.expresscompanyid left outer join
	transfer as t(nolock) on ae.transferid=t.transferid left outer join
    StoreHouse as h(nolock) on ae.housecode=h.housecode";

            // Reads through readOnlyConnString, whereas the New export below uses connString.
            return SqlHelper.ExecuteDataset(this.readOnlyConnString, CommandType.Text, sql);
        }

        public DataSet ExportAreaSettingNew()
        {
            // Same shape as ExportAreaSetting but over the New tables and view, with the same
            // headers.
            string sql = @"select
	h.housename as 库房,
	t.transferway as 运送方式,
	e.companyname as 配送公司,
	ae.limittime as 妥投时限,
	isnull(v.province,'无') as 省,
	isnull(v.cityname,'无') as 市,
	isnull(v.area,'无') as 区,
	isnull(v.remark,'无') as 说明
from areaexpressnew as ae(nolock) left outer join
	view_areanew as v(nolock) on ae.areaid=v.areaid left outer join
	expresscompanynew as e(nolock) on ae.expresscompanyid=e.expresscompanyid left outer join
	transfernew as t(nolock) on ae.transferid=t.transferid left outer join
    StoreHousenew as h(nolock) on ae.housecode=h.housecode";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql);
        }

        public void AreaSetting(string areaID, string houseCode, string expressCompanyId, string limitTime, string transferID, string weight, string beginTime, string endTime, string remark, string oper, string ip, int isDelete)
        {
            string sql = "ProcAreaSettingEx2";
            // Twelve positional parameters in procedure order, all passed as given. The strings
            // are converted by the procedure, and isDelete selects the procedure's delete path as
            // an int. Nothing is returned, so failures surface only as exceptions.
            SqlParameter[] sps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sps[0].Value = areaID;
            sps[1].Value = houseCode;
            sps[2].Value = expressCompanyId;
            sps[3].Value = limitTime;
            sps[4].Value = transferID;
            sps[5].Value = weight;
            sps[6].Value = beginTime;
            sps[7].Value = endTime;
            sps[8].Value = remark;
            sps[9].Value = oper;
            sps[10].Value = ip;
            sps[11].Value = isDelete;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, sps);
        }

        public string GetDefaultExpress(string areaID)
        {
            // Overload that goes straight from the area ID to the company name. An area with no
            // company, or an unknown area, gives an empty string.
            string sql = "Select e.CompanyName from area as a(nolock),ExpressCompany as e(nolock) where a.areaid=@areaid and a.expresscompanyid=e.expresscompanyid";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@areaid", areaID ?? string.Empty));
            return obj == null ? string.Empty : obj.ToString();
        }

        public string GetRemark(string areaID)
        {
            string sql = "Select Remark from area(nolock) where areaID=@areaID";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@areaID", areaID ?? string.Empty));
            // DBNull from a NULL remark also ends up as an empty string, since DBNull.ToString
            // returns an empty string.
            return obj == null ? string.Empty : obj.ToString();
        }

        public DataSet GetAreaExpress(string areaID)
        {
            // Rows come from areaexpress with names looked up by left joins. isValid '0' and '1'
            // become display text, and any other value gives NULL from the CASE. The order by
            // groups rows by house and transfer, with Seq ascending within each group.
            string sql = @"Select ae.AreaID,ae.HouseCode,ae.ExpressCompanyID,ae.TransferID,ae.Weight,ae.Seq,h.houseName,CASE ae.isValid WHEN '0' THEN '否' WHEN '1' THEN '是' END AS IsValidName,e.companyname,ae.limittime,t.TransferWay,ae.BeginTime,ae.EndTime from areaexpress as ae(nolock) left outer join storehouse as h(nolock) on ae.housecode=h.housecode left outer join expresscompany as e(nolock) on ae.expresscompanyid=e.expresscompanyid left outer join Transfer as t(nolock) on ae.transferID=t.transferID where ae.areaid=@areaid order by ae.AreaID,ae.HouseCode,ae.TransferID,ae.Seq";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@areaid", areaID ?? string.Empty));
        }

        public bool QueryIsReplacement(string areaID)
        {
            string sql = "Select IsReplacement from area where areaid=@areaid";
            // Convert.ToBoolean turns a null scalar into false, so an unknown area reads as false.
            // A row whose IsReplacement is NULL returns DBNull, which Convert.ToBoolean cannot
            // convert and throws on.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@areaid", areaID ?? string.Empty)));
        }

        public bool IsPos(string areaID)
        {
            sql = "Select IsPos from area(nolock) where areaID=@areaID";
            // Runs on CurrentConnection rather than connString. The same null and DBNull handling
            // as QueryIsReplacement applies.
            return Convert.ToBoolean(SqlHelper.ExecuteScalar(CurrentConnection, CommandType.Text, sql, new SqlParameter("@areaID", areaID ?? string.Empty)));
        }

        public bool AreaBusinessSetting(int index, string areaid, int IsReplacement, int IsPhoneCmbChina, int IsPOS, string oper, string ip)
        {
            string sql = "ProcAreaBusinessSettingEx";
            // Index 0 receives the caller's index value and the three flags go in as ints. The
            // outcome is read back from the output at position 7 after execution.
            SqlParameter[] sps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sps[0].Value = index;
            sps[1].Value = areaid;
            sps[2].Value = IsReplacement;
            sps[3].Value = IsPhoneCmbChina;
            sps[4].Value = IsPOS;
            sps[5].Value = oper;
            sps[6].Value = ip;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, sps);
            return Convert.ToBoolean(sps[7].Value);
        }

        public bool QuerySeqIsExist(string areaId, string houseCode, string transferId, int seq)
        {
            // Used as an existence test over the key of area, house, transfer and Seq. It fetches
            // whole rows but only counts them.
            sql = "SELECT * FROM dbo.AreaExpress where AreaID=@AreaID and  HouseCode=@HouseCode and TransferId=@TransferId and Seq=@Seq";
            SqlParameter[] sps = new SqlParameter[]{
                                   new SqlParameter("@AreaID",SqlDbType.NVarChar,50),
                                   new SqlParameter("@HouseCode",SqlDbType.NVarChar,50),
                                   new SqlParameter("@TransferId",SqlDbType.NVarChar,50),
                                   new SqlParameter("@Seq",SqlDbType.Int)};
            sps[0].Value = areaId;
            sps[1].Value = houseCode;
            sps[2].Value = transferId;
            sps[3].Value = seq;
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, sps).Tables[0];
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public int GetWeight(string areaId, string houseCode, string transferId)
        {
            // An aggregate with no GROUP BY always returns exactly one row. The inner isnull skips
            // NULL weights and the outer one turns an empty match into 0, e.g. weights 30, NULL
            // and 20 give 50.
            sql = "SELECT ISNULL(sum(isnull(Weight,0)),0) as Weight FROM dbo.AreaExpress where AreaID=@AreaID and HouseCode=@HouseCode and TransferId=@TransferId";
            SqlParameter[] sps = new SqlParameter[]{
                                   new SqlParameter("@AreaID",SqlDbType.NVarChar,50),
                                   new SqlParameter("@HouseCode",SqlDbType.NVarChar,50),
                                   new SqlParameter("@TransferId",SqlDbType.NVarChar,50)};
            sps[0].Value = areaId;
            sps[1].Value = houseCode;
            sps[2].Value = transferId;
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, sps).Tables[0];
            if (dt.Rows.Count > 0)
            {
                // The sum is parsed from its text form, so a sum with a fractional part fails to
                // parse.
                return int.Parse(dt.Rows[0]["Weight"].ToString());
            }
            else
            {
                return 0;
            }
        }

        public void DeleteAreaExpress(string areaId, string houseCode, int expressCompanyId, string transferId)
        {
            // Removes every AreaExpress row for this area, house, company and transfer, across all
            // Seq values.
            sql = "delete FROM dbo.AreaExpress where AreaID=@AreaID and HouseCode=@HouseCode and ExpressCompanyId=@ExpressCompanyId and TransferId=@TransferId";
            SqlParameter[] sps = new SqlParameter[]{
                                   new SqlParameter("@AreaID",SqlDbType.NVarChar,50),
                                   new SqlParameter("@HouseCode",SqlDbType.NVarChar,50),
                                   new SqlParameter("@ExpressCompanyId",SqlDbType.Int),
                                   new SqlParameter("@TransferId",SqlDbType.NVarChar,50)};
            sps[0].Value = areaId;
            sps[1].Value = houseCode;
            sps[2].Value = expressCompanyId;
            sps[3].Value = transferId;
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, sps);
        }

        public void UpdateAreaExpress(string areaId, string houseCode, int expressCompanyId, string transferId, int weight, int seq)
        {
            sql = "ProcAreaExpressUpdateSeq";
            // Six positional parameters: area, house, company, transfer, weight and seq, in the
            // procedure's declared order.
            SqlParameter[] sps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sps[0].Value = areaId;
            sps[1].Value = houseCode;
            sps[2].Value = expressCompanyId;
            sps[3].Value = transferId;
            sps[4].Value = weight;
            sps[5].Value = seq;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, sps);
        }

        public DataTable GetAreaByRuFengDa()
        {
            // Returns every area whose city has HasRuFengDa = 1, with its city name. cityFather is
            // the city's father, which is the province ID.
            string sql = @"select Area.*,city.cityname,city.father as cityFather from Area inner join city on area.father = city.cityid
where area.father in (select cityID from city where HasRuFengDa = 1)";
            // Only the first table of the result set is returned.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }

        public DataTable GetDistrict()
        {
            string sql = "select * from DistrictList";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql).Tables[0];
        }

        public bool UpdateAreaExpressPrice(string areaID, decimal price)
        {
            // The price is embedded as a literal, e.g. 12.5 gives "ExpressPrice=12.5".
            string sql = "Update Area set ExpressPrice=" + price + " where areaID=@areaID";
            // Returns true only when exactly one row changed, so an unknown area ID gives false.
            return SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, new SqlParameter("@areaID", areaID ?? string.Empty)) == 1;
        }

        public DataSet GetProvincesNew()
        {
            string strSQL = "select  provinceID,province from  ProvinceNew ";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL);
        }

        public DataSet GetCitiesByProvinceNew(string pProvinceID)
        {
            string strSQL = "select cityID, CityName  from CityNew where father = @father and IsShow=1";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL, new SqlParameter("@father", pProvinceID ?? string.Empty));
        }

        public DataSet GetAreasByCityNew(string pCityId)
        {
            // Same columns and isnull defaults as GetAreasByCity, read from areaNew.
            string strSQL = "Select areaid,area,remark,postalcode,zonecode,isnull(IsReplacement, 0) IsReplacement,isnull(IsPhoneCmbChina, 0) IsPhoneCmbChina,isnull(IsPOS,0) as IsPOS from areaNew where isshow=1 and father=@father";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, strSQL, new SqlParameter("@father", pCityId ?? string.Empty));
        }

        public DataSet ListByConditionNew(string condition, string houseCode, int expressID)
        {
            // Unlike ListByCondition, this has no IsPOS column and no extra join to Area. The
            // condition rules and house filter behave the same way.
            string selectSql = "select 0 as choose,a.Province,a.CityName,a.Area,a.AreaID,a.IsReplacement,a.IsPhoneCmbChina from view_areanew as a(nolock) left outer join ";
            string tableSql = " AreaStoreHouseNew as t(nolock) on a.areaID=t.areaID ";
            string sql = string.Empty;
            if (expressID <= 0)
            {
                sql = string.Format("{0}{1}{2}", selectSql, tableSql, condition);
                if (!string.IsNullOrEmpty(houseCode))
                    sql = string.Format("{0}{1}{2}{3}", selectSql, tableSql, condition, " and t.houseCode=@houseCode");
            }
            else
            {
                // With an express company, the join switches to AreaExpressNew and always filters
                // house and company.
                tableSql = " AreaExpressNew as t(nolock) on a.areaID=t.areaID ";
                sql = string.Format("{0}{1}{2}{3}", selectSql, tableSql, condition, " and t.houseCode=@houseCode and t.ExpressCompanyID=" + expressID);
            }
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@houseCode", houseCode ?? string.Empty));
        }

        public void AreaSettingNew(string areaID, string houseCode, string expressCompanyId, string limitTime, string transferID, string weight, string beginTime, string endTime, string remark, string oper, string ip, int isDelete)
        {
            string sql = "ProcAreaSettingExNew";
            // Same twelve positional parameters as AreaSetting, sent to the New procedure.
            SqlParameter[] sps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sps[0].Value = areaID;
            sps[1].Value = houseCode;
            sps[2].Value = expressCompanyId;
            sps[3].Value = limitTime;
            sps[4].Value = transferID;
            sps[5].Value = weight;
            sps[6].Value = beginTime;
            sps[7].Value = endTime;
            sps[8].Value = remark;
            sps[9].Value = oper;
            sps[10].Value = ip;
            sps[11].Value = isDelete;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, sps);
        }

        public void AddAreaWarehouseNew(string areaId, string houseCode, int orderby, string oper)
        {
            sql = "ProcAreaWarehouseInsertNew";
            // Four positional parameters: area, house code, ordering value and operator. The
            // ordering value is what GetAreaWarehouseListNew later sorts by.
            SqlParameter[] sps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sps[0].Value = areaId;
            sps[1].Value = houseCode;
            sps[2].Value = orderby;
            sps[3].Value = oper;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, sps);
        }

        public void AddAreaWarehouse(string areaId, string houseCode, int orderby, string oper)
        {
            sql = "ProcAreaWarehouseInsert";
            // Same four positional parameters as AddAreaWarehouseNew, sent to the procedure for
            // the non-New table.
            SqlParameter[] sps = SqlHelperParameterCache.GetSpParameterSet(connString, sql);
            sps[0].Value = areaId;
            sps[1].Value = houseCode;
            sps[2].Value = orderby;
            sps[3].Value = oper;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, sql, sps);
        }

        public void DeleteAreaWareHouse(string areaId, string houseList)
        {
            // houseList is placed verbatim after NOT IN, so it must be a parenthesised SQL list.
            // For example, "('H1','H2')" removes every warehouse link for the area except H1 and
            // H2.
            sql = "delete from AreaWarehouse where AreaId=@AreaId and WarehouseId not in " + houseList + "";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, new SqlParameter("@AreaId", areaId ?? string.Empty));
        }

        public void DeleteAreaWareHouseNew(string areaId, string houseList)
        {
            // Same as DeleteAreaWareHouse, but on AreaWarehouseNew.
            sql = "delete from AreaWarehouseNew where AreaId=@AreaId and WarehouseId not in " + houseList + "";
            SqlHelper.ExecuteNonQuery(connString, CommandType.Text, sql, new SqlParameter("@AreaId", areaId ?? string.Empty));
        }

        public string GetAreaWarehouseList(string areaId)
        {
            string str = "";
            // Joins the area's warehouse links to Storehouse for the names, sorted by the stored
            // OrderBy.
            sql = @" SELECT sh.HouseName FROM dbo.AreaWarehouse awh
                        JOIN dbo.Storehouse sh ON awh.WarehouseId=sh.HouseCode
                        WHERE awh.areaId=@areaId order by OrderBy";
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@areaId", areaId ?? string.Empty)).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                // Each name is followed by a CRLF, e.g. A and B give "A\r\nB\r\n". No rows give an
                // empty string.
                str += row["HouseName"].ToString() + "\r\n";
            }
            return str;
        }
        public string GetAreaWarehouseListNew(string areaId)
        {
            string str = "";
            // Uses AreaWarehouseNew with StorehouseNew for names, and builds the same text as
            // GetAreaWarehouseList.
            sql = @" SELECT sh.HouseName FROM dbo.AreaWarehouseNew awh
                        JOIN dbo.StorehouseNew sh ON awh.WarehouseId=sh.HouseCode
                        WHERE awh.areaId=@areaId order by OrderBy";
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@areaId", areaId ?? string.Empty)).Tables[0];
            foreach (DataRow row in dt.Rows)
            {
                str += row["HouseName"].ToString() + "\r\n";
            }
            return str;
        }

        public DataTable GetAreaWarehouse(string areaId)
        {
            // Lists every storehouse with HouseType 1 that is not cancelled, linked to this area
            // or not. The area test sits in the ON clause, so unlinked houses survive the left
            // join. In WHERE it would remove them. Unlinked houses get Orderby 3, so linked houses
            // ordered 1 and 2 take Seq 1 and 2, and the rest follow.
            sql = @" SELECT ROW_NUMBER() OVER(ORDER BY ISNULL(awh.Orderby,3) ASC) AS Seq,
                            HouseCode,HouseName
                            FROM Storehouse sh
                            LEFT JOIN dbo.AreaWarehouse awh ON sh.housecode=awh.WarehouseId
                            AND awh.AreaId=@AreaId WHERE HouseType=1 and IsCancelled=0";
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@AreaId", areaId ?? string.Empty)).Tables[0];
            return dt;
        }

        public DataTable GetAreaWarehouseNew(string areaId)
        {
            // The house list still comes from Storehouse, while the links come from
            // AreaWarehouseNew. Seq is numbered the same way as in GetAreaWarehouse.
            sql = @" SELECT ROW_NUMBER() OVER(ORDER BY ISNULL(awh.Orderby,3) ASC) AS Seq,
                            HouseCode,HouseName
                            FROM Storehouse sh
                            LEFT JOIN dbo.AreaWarehouseNew awh ON sh.housecode=awh.WarehouseId
                            AND awh.AreaId=@AreaId WHERE HouseType=1 and IsCancelled=0";
            DataTable dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@AreaId", areaId ?? string.Empty)).Tables[0];
            return dt;
        }

        public string GetRemarkNew(string areaID)
        {
            string sql = "Select Remark from areanew(nolock) where areaID=@areaID";
            object obj = SqlHelper.ExecuteScalar(connString, CommandType.Text, sql, new SqlParameter("@areaID", areaID ?? string.Empty));
            // Reads from areanew and returns an empty string when the area is missing or its
            // remark is NULL.
            return obj == null ? string.Empty : obj.ToString();
        }

        public DataSet GetAreaExpressNew(string areaID)
        {
            // Setting rows come from areaexpressnew, but house, company and transfer names are
            // looked up in the tables without the New suffix. The ordering and isValid mapping
            // match GetAreaExpress.
            string sql = @"Select ae.AreaID,ae.HouseCode,ae.ExpressCompanyID,ae.TransferID,ae.Weight,ae.Seq,h.houseName,CASE ae.isValid WHEN '0' THEN '否' WHEN '1' THEN '是' END AS IsValidName,e.companyname,ae.limittime,t.TransferWay,ae.BeginTime,ae.EndTime from areaexpressnew as ae(nolock) left outer join storehouse as h(nolock) on ae.housecode=h.housecode left outer join expresscompany as e(nolock) on ae.expresscompanyid=e.expresscompanyid left outer join Transfer as t(nolock) on ae.transferID=t.transferID where ae.areaid=@areaid order by ae.AreaID,ae.HouseCode,ae.TransferID,ae.Seq";
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, new SqlParameter("@areaid", areaID ?? string.Empty));
        }
    }
}
