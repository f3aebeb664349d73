/*
 * Writes member follow-up data to the userMarketing table through SqlHelper, using the _sqlQuery
 * field as scratch space for the SQL text. UpdateUserLabel blanks one named column on every row.
 * UpdateUserMarketing builds a partial UPDATE that touches only the columns whose argument is not
 * the marker string "1", while UpdateUserMarketingFromExcel overwrites all of them at once. Both
 * per-user updates filter by UserID, and they stamp EmailUpdateTime, MobileUpdateTime and
 * AddressUpdateTime with getdate() when they write the matching validity column. No method returns
 * a row count or checks that the user row exists.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;

namespace Selnotec.ERP.DAL.Customer
{
    /// <summary>
    /// Every method assigns _sqlQuery before reading it, so text left from an earlier call never
    /// leaks into the next statement. All three methods send their statements through
    /// readOnlyConnString.
    /// </summary>
    public class UserMarketingDAL : DalBase
    {
        /// <summary>
        /// 清除配置标签字段内容
        /// </summary>
        /// <param name="field">字段名称</param>
        public void UpdateUserLabel(string field)
        {
            // An empty field name skips the statement entirely. A null name passes this test and
            // then throws NullReferenceException at the Replace call below.
            if (field != "")
            {
                // The column name is wrapped in square brackets and every closing bracket is
                // doubled, so the whole argument stays one quoted identifier: "Label3" gives
                // update userMarketing set [Label3]='' and "a]b" gives [a]]b]. There is no WHERE
                // clause, so the column becomes an empty string on every row of the table.
                _sqlQuery = "update userMarketing set [" + field.Replace("]", "]]") + "]=''";
                // The affected-row count that ExecuteNonQuery returns is discarded.
                SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.Text, _sqlQuery);
            }
        }


        /// <summary>
        /// 更新会员回访明细
        /// </summary>
        /// <param name="UserID">会员ID</param>
        /// <param name="EmailValidName">E-mail有效性</param>
        /// <param name="SMSValidName">手机有效性</param>
        /// <param name="AddresseeID">首选联系人ID</param>
        /// <param name="TrueName">首选联系人</param>
        /// <param name="Province">省</param>
        /// <param name="City">市</param>
        /// <param name="Area">区</param>
        /// <param name="Address">地址</param>
        /// <param name="Postalcode">邮编</param>
        /// <param name="AddressValidName">地址有效性</param>
        /// <param name="Label1">配置标签1</param>
        /// <param name="Label2">配置标签2</param>
        /// <param name="Label3">配置标签3</param>
        /// <param name="Label4">配置标签4</param>
        /// <param name="Label5">配置标签5</param>
        /// <param name="Label6">配置标签6</param>
        /// <param name="Label7">配置标签7</param>
        /// <param name="Label8">配置标签8</param>
        /// <param name="Label9">配置标签9</param>
        /// <param name="Label10">配置标签10</param>
        /// <param name="UnionUser">联合会员</param>
        /// <param name="Memo">备注</param>
        public void UpdateUserMarketing(string UserID, string EmailValidName, string SMSValidName, string AddresseeID,
            string TrueName, string Province, string City, string Area, string Address, string Postalcode,
            string AddressValidName, string Label1, string Label2, string Label3, string Label4, string Label5,
            string Label6, string Label7, string Label8, string Label9, string Label10, string UnionUser, string Memo)
        {
            // _sqlQuery is reset because it is a shared field. From here until the final checks it
            // holds only the comma-separated SET list. Whether it is still empty decides both the
            // leading comma of each fragment and whether any statement runs.
            _sqlQuery = "";
            // Gets one SqlParameter for each fragment appended, so placeholders and parameters
            // stay paired by name.
            var param = new List<SqlParameter>();

            // The string "1" means leave this column alone. Only an argument exactly equal to "1"
            // is skipped, and an empty string or null is still written. So no column can be set to
            // the literal value "1" through this method, while UpdateUserMarketingFromExcel has no
            // such marker.
            if (EmailValidName != "1")
            {
                // The first fragment written has no leading comma and every later one starts with
                // " ,". This keeps the SET list valid whichever subset of columns is present.
                if (_sqlQuery == "")
                {
                    // Writing the email validity also stamps EmailUpdateTime with the database
                    // server's current time, not the caller's clock.
                    _sqlQuery = _sqlQuery + " EmailValidName=@EmailValidName,EmailUpdateTime=getdate()";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,EmailValidName=@EmailValidName,EmailUpdateTime=getdate()";
                }
                param.Add(new SqlParameter("@EmailValidName", EmailValidName));
            }
            if (SMSValidName != "1")
            {
                if (_sqlQuery == "")
                {
                    // SMS validity is paired with the MobileUpdateTime column.
                    _sqlQuery = _sqlQuery + " SMSValidName=@SMSValidName,MobileUpdateTime=getdate() ";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,SMSValidName=@SMSValidName,MobileUpdateTime=getdate()";
                }
                param.Add(new SqlParameter("@SMSValidName", SMSValidName));
            }
            // AddresseeID and the address parts below are written independently, so a caller can
            // change the contact without touching the address, or the reverse.
            if (AddresseeID != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " AddresseeID=@AddresseeID";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,AddresseeID=@AddresseeID";
                }
                param.Add(new SqlParameter("@AddresseeID", AddresseeID));
            }
            if (TrueName != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " TrueName=@TrueName";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,TrueName=@TrueName";
                }
                param.Add(new SqlParameter("@TrueName", TrueName));
            }
            if (Province != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Province=@Province";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Province=@Province";
                }
                param.Add(new SqlParameter("@Province", Province));
            }
            if (City != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " City=@City";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,City=@City";
                }
                param.Add(new SqlParameter("@City", City));
            }
            if (Area != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Area=@Area";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Area=@Area";
                }
                param.Add(new SqlParameter("@Area", Area));
            }
            // Changing Address, Province, City, Area or Postalcode does not refresh
            // AddressUpdateTime. Only writing AddressValidName does that.
            if (Address != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Address=@Address";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Address=@Address";
                }
                param.Add(new SqlParameter("@Address", Address));
            }
            if (Postalcode != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Postalcode=@Postalcode";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Postalcode=@Postalcode";
                }
                param.Add(new SqlParameter("@Postalcode", Postalcode));
            }
            if (AddressValidName != "1")
            {
                if (_sqlQuery == "")
                {
                    // AddressUpdateTime is stamped here, together with the address validity value.
                    _sqlQuery = _sqlQuery + " AddressValidName=@AddressValidName,AddressUpdateTime=getdate()";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,AddressValidName=@AddressValidName,AddressUpdateTime=getdate()";
                }
                param.Add(new SqlParameter("@AddressValidName", AddressValidName));
            }
            // Label1 through Label10 follow the same marker rule with no timestamp.
            // UpdateUserLabel instead blanks a named column for all users.
            if (Label1 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label1=@Label1";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label1=@Label1";
                }
                param.Add(new SqlParameter("@Label1", Label1));
            }
            if (Label2 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label2=@Label2";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label2=@Label2";
                }
                param.Add(new SqlParameter("@Label2", Label2));
            }
            if (Label3 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label3=@Label3";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label3=@Label3";
                }
                param.Add(new SqlParameter("@Label3", Label3));
            }
            if (Label4 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label4=@Label4";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label4=@Label4";
                }
                param.Add(new SqlParameter("@Label4", Label4));
            }
            if (Label5 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label5=@Label5";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label5=@Label5";
                }
                param.Add(new SqlParameter("@Label5", Label5));
            }
            if (Label6 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label6=@Label6";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label6=@Label6";
                }
                param.Add(new SqlParameter("@Label6", Label6));
            }
            if (Label7 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label7=@Label7";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label7=@Label7";
                }
                param.Add(new SqlParameter("@Label7", Label7));
            }
            if (Label8 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label8=@Label8";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label8=@Label8";
                }
                param.Add(new SqlParameter("@Label8", Label8));
            }
            if (Label9 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label9=@Label9";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label9=@Label9";
                }
                param.Add(new SqlParameter("@Label9", Label9));
            }
            if (Label10 != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Label10=@Label10";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Label10=@Label10";
                }
                param.Add(new SqlParameter("@Label10", Label10));
            }
            // UnionUser and Memo close the list. Their position changes only the text and not the
            // result, because parameters are matched by name.
            if (UnionUser != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " UnionUser=@UnionUser";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,UnionUser=@UnionUser";
                }
                param.Add(new SqlParameter("@UnionUser", UnionUser));
            }
            if (Memo != "1")
            {
                if (_sqlQuery == "")
                {
                    _sqlQuery = _sqlQuery + " Memo=@Memo";
                }
                else
                {
                    _sqlQuery = _sqlQuery + " ,Memo=@Memo";
                }
                param.Add(new SqlParameter("@Memo", Memo));
            }

            // Worked trace: EmailValidName is "0", Memo is "note" and every other argument is "1".
            // The list is then " EmailValidName=@EmailValidName,EmailUpdateTime=getdate()
            // ,Memo=@Memo". This step appends " where UserID=@UserID", and the next one prefixes
            // "Update userMarketing set ", so three parameters are bound.
            if (_sqlQuery != "")
            {
                _sqlQuery = _sqlQuery + " where UserID=@UserID";
                // UserID is never compared against the marker. It is bound only when at least one
                // column will change.
                param.Add(new SqlParameter("@UserID", UserID));
            }
            
            if (_sqlQuery != "")
            {
                // The UPDATE prefix is added after the WHERE clause because both steps use the
                // same emptiness test. If the prefix came first, an all-"1" call would produce a
                // non-empty string with an empty SET list, and that string would still be
                // executed.
                _sqlQuery = "Update userMarketing set " + _sqlQuery;
            }
            
            // When every argument is "1", nothing is sent to the database and the call returns
            // silently.
            if (_sqlQuery != "")
            {
                // The list is converted to an array because SqlHelper takes its parameters as an
                // array.
                SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.Text, _sqlQuery, param.ToArray());
            }

        }

        /// <summary>
        /// 更新会员回访明细
        /// </summary>
        /// <param name="UserID">会员ID</param>
        /// <param name="EmailValidName">E-mail有效性</param>
        /// <param name="SMSValidName">手机有效性</param>
        /// <param name="AddresseeID">首选联系人ID</param>
        /// <param name="TrueName">首选联系人</param>
        /// <param name="Province">省</param>
        /// <param name="City">市</param>
        /// <param name="Area">区</param>
        /// <param name="Address">地址</param>
        /// <param name="Postalcode">邮编</param>
        /// <param name="AddressValidName">地址有效性</param>
        /// <param name="Label1">配置标签1</param>
        /// <param name="Label2">配置标签2</param>
        /// <param name="Label3">配置标签3</param>
        /// <param name="Label4">配置标签4</param>
        /// <param name="Label5">配置标签5</param>
        /// <param name="Label6">配置标签6</param>
        /// <param name="Label7">配置标签7</param>
        /// <param name="Label8">配置标签8</param>
        /// <param name="Label9">配置标签9</param>
        /// <param name="Label10">配置标签10</param>
        /// <param name="UnionUser">联合会员</param>
        /// <param name="Memo">备注</param>
        public void UpdateUserMarketingFromExcel(string UserID, string EmailValidName, string SMSValidName, string AddresseeID,
            string TrueName, string Province, string City, string Area, string Address, string Postalcode,
            string AddressValidName, string Label1, string Label2, string Label3, string Label4, string Label5,
            string Label6, string Label7, string Label8, string Label9, string Label10, string UnionUser, string Memo)
        {
            // Unlike UpdateUserMarketing, this writes every column on every call and stamps all
            // three update-time columns with getdate(). A row written this way therefore shows
            // fresh timestamps even when its values did not change, and an argument of "1" is
            // stored as that text.
            _sqlQuery = "Update userMarketing set  EmailValidName=@EmailValidName,EmailUpdateTime=getdate(), SMSValidName=@SMSValidName,MobileUpdateTime=getdate(),AddresseeID=@AddresseeID, " +
            "TrueName=@TrueName,Province=@Province,City=@City,Area=@Area, Address=@Address,Postalcode=@Postalcode,AddressValidName=@AddressValidName, " +
            "AddressUpdateTime=getdate(),Label1=@Label1,Label2=@Label2,Label3=@Label3, Label4=@Label4,Label5=@Label5,Label6=@Label6,Label7=@Label7, " +
            "Label8=@Label8,Label9=@Label9,Label10=@Label10,UnionUser=@UnionUser, Memo=@Memo where UserID=@UserID";

            // Parameters bind by name, so their order here need not follow the SET list, and
            // placing @UserID last has no effect on binding.
            SqlParameter[] param =
            {
                new SqlParameter("@EmailValidName", EmailValidName),
                new SqlParameter("@SMSValidName", SMSValidName),
                new SqlParameter("@AddresseeID", AddresseeID),
                new SqlParameter("@TrueName", TrueName),
                new SqlParameter("@Province", Province),
                new SqlParameter("@City", City),
                new SqlParameter("@Area", Area),
                new SqlParameter("@Address", Address),
                new SqlParameter("@Postalcode", Postalcode),
                new SqlParameter("@AddressValidName", AddressValidName),
                new SqlParameter("@Label1", Label1),
                new SqlParameter("@Label2", Label2),
                new SqlParameter("@Label3", Label3),
                new SqlParameter("@Label4", Label4),
                new SqlParameter("@Label5", Label5),
                new SqlParameter("@Label6", Label6),
                new SqlParameter("@Label7", Label7),
                new SqlParameter("@Label8", Label8),
                new SqlParameter("@Label9", Label9),
                new SqlParameter("@Label10", Label10),
                new SqlParameter("@UnionUser", UnionUser),
                new SqlParameter("@Memo", Memo),
                new SqlParameter("@UserID", UserID)
            };

            // If no row has the given UserID, the statement changes nothing and no error surfaces
            // here, since the row count is ignored.
            SqlHelper.ExecuteNonQuery(readOnlyConnString, CommandType.Text, _sqlQuery, param);

        }

    }
}
