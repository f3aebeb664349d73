/*
 * Stores and queries gift-card batches in the GiftCardBatch table. Import, insert, update and
 * delete go through stored procedures whose parameter sets come from SqlHelperParameterCache and
 * are filled by position; import and insert read the first slot back as the batch ID. Reads use
 * parameterised text SQL: GetGiftCardBatchModel maps one row onto a GiftCardBatch object,
 * SearchGiftCardBatch builds an optional WHERE clause and adds display-name columns, and the
 * remaining lookups test a batch number, find a card's batch memo, or pick a card whose ID starts
 * with a batch number. Every call runs on connString.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using Selnotec.ERP.Model.Mail;

namespace Selnotec.ERP.DAL.Mail
{
    /// <summary>
    /// 礼金卡批次数据类
    /// </summary>
    public class GiftCardBatchDAL : DalBase
    {
        public GiftCardBatchDAL()
        {
        }

        /// <summary>
        /// 导入方式新增礼金卡批次到礼金卡批次表 
        /// </summary>
        public int ImportGiftCardBatch(int BatchID, string CardBatchID, decimal CardSum, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, int UserType, string IsMulti, string AllowExp, string AllowSpe, string AllowTrans, string DeptNO, string Applicant, string Remarks, string CreatePerson)
        {
            strProcName = "ProcGiftCardBatchImport";
            // Slots follow the procedure's declared parameter order, not this method's argument
            // order.
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);

            // Slot 0 goes in as BatchID and is read back after execution, so the procedure must
            // write the batch ID into it.
            parameters[0].Value = BatchID; 
            parameters[1].Value = CardBatchID;
            parameters[2].Value = CardSum;
            parameters[3].Value = CardNumber;
            parameters[4].Value = BeginTime;
            parameters[5].Value = EndTime;
            parameters[6].Value = NeedSum;
            parameters[7].Value = UserType;
            parameters[8].Value = IsMulti;
            parameters[9].Value = AllowExp;
            parameters[10].Value = AllowSpe;
            parameters[11].Value = AllowTrans;
            parameters[12].Value = DeptNO;
            parameters[13].Value = Applicant;
            parameters[14].Value = Remarks;
            parameters[15].Value = CreatePerson;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, parameters);
            // int.Parse on the string form needs a whole number; a DBNull would give an empty
            // string and throw a FormatException.
            return int.Parse(parameters[0].Value.ToString());
        }

        /// <summary>
        /// 新增礼金卡批次到礼金卡批次表
        /// </summary>
        public int AddGiftCardBatch(int BatchID, string CardBatchID, decimal CardSum, string CardType, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, string UserType, string IsMulti, string AllowExp, string AllowSpe, string AllowTrans, int Accounting, string DeptNO, string NeedCommission, string Applicant, string Remarks, string CreatePerson,string Memo)
        {
            strProcName = "ProcGiftCardBatchInsert";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);

            parameters[0].Value = BatchID;
            parameters[1].Value = CardBatchID;
            parameters[2].Value = CardSum;
            // CardNumber fills slot 3 and CardType slot 4, the reverse of the argument list,
            // because the slots match the procedure.
            parameters[3].Value = CardNumber;
            parameters[4].Value = CardType;
            parameters[5].Value = BeginTime;
            parameters[6].Value = EndTime;
            parameters[7].Value = NeedSum;
            parameters[8].Value = UserType;
            parameters[9].Value = IsMulti;
            parameters[10].Value = AllowExp;
            parameters[11].Value = AllowSpe;
            parameters[12].Value = AllowTrans;
            parameters[13].Value = Accounting;
            parameters[14].Value = DeptNO;
            parameters[15].Value = NeedCommission;
            parameters[16].Value = Applicant;
            parameters[17].Value = Remarks;
            parameters[18].Value = CreatePerson;
            parameters[19].Value = Memo;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, parameters);
            // Same read-back as ImportGiftCardBatch: the batch ID comes from slot 0 after
            // execution.
            return int.Parse(parameters[0].Value.ToString());
        }

        /// <summary>
        /// 更新礼金卡批次到礼金卡批次表
        /// </summary>
        public void UpdateGiftCardBatch(int BatchID, string CardBatchID, decimal CardSum, string CardType, int CardNumber, string BeginTime, string EndTime, decimal NeedSum, string UserType, string IsMulti, string AllowExp, string AllowSpe, string AllowTrans, int Accounting, string DeptNO, string NeedCommission, string Applicant, string Remarks,string Memo)
        {
            strProcName = "ProcGiftCardBatchUpdate";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);

            parameters[0].Value = BatchID;
            parameters[1].Value = CardBatchID;
            parameters[2].Value = CardSum;
            parameters[3].Value = CardNumber;
            parameters[4].Value = CardType;
            parameters[5].Value = BeginTime;
            parameters[6].Value = EndTime;
            parameters[7].Value = NeedSum;
            parameters[8].Value = UserType;
            parameters[9].Value = IsMulti;
            parameters[10].Value = AllowExp;
            parameters[11].Value = AllowSpe;
            parameters[12].Value = AllowTrans;
            parameters[13].Value = Accounting;
            parameters[14].Value = DeptNO;
            parameters[15].Value = NeedCommission;
            parameters[16].Value = Applicant;
            parameters[17].Value = Remarks;
            // No creator is passed on update, so slot 18 takes Memo where AddGiftCardBatch has
            // CreatePerson.
            parameters[18].Value = Memo;

            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, parameters);

        }
        /// <summary>
        /// 删除礼金卡批次（根据批次ID）
        /// </summary>
        public void DeleteGiftCardBatch(int BatchID)
        {
            strProcName = "ProcGiftCardBatchDelete";
            SqlParameter[] parameters = SqlHelperParameterCache.GetSpParameterSet(connString, strProcName);

            // Deletion is keyed only on the numeric BatchID, not on the CardBatchID text.
            parameters[0].Value = BatchID;
            SqlHelper.ExecuteNonQuery(connString, CommandType.StoredProcedure, strProcName, parameters);
        }

        /// <summary>
        /// 得到一个礼金卡批次的Model(根据批次ID）
        /// </summary>
        public GiftCardBatch GetGiftCardBatchModel(int BatchID)
        {
            StringBuilder strSql = new StringBuilder();
            // This query names its column list itself, so a column added to the table is not read
            // until it is listed here and mapped below.
            strSql.Append("select BatchID,CardBatchID,BatchDate,CardSum,CardNumber,CardType,BeginTime,EndTime,NeedSum,UserType,IsMulti,CommonCardSign,AllowExp,AllowSpe,AllowTrans,Accounting,DeptNO,NeedCommission,Applicant,Remarks,CreateTime,CreatePerson,Memo from GiftCardBatch ");
            strSql.Append(" where BatchID=@BatchID");
            SqlParameter[] parameters = {
					new SqlParameter("@BatchID", SqlDbType.Int,4)			};
            parameters[0].Value = BatchID;

            GiftCardBatch model = new GiftCardBatch();
            DataSet ds = SqlHelper.ExecuteDataset(connString, CommandType.Text, strSql.ToString(), parameters);
            // Returns null when no row matches; otherwise only the first row is mapped.
            if (ds.Tables[0].Rows.Count > 0)
            {
                // A DBNull column turns into an empty string through ToString, so each empty check
                // leaves that model property at its default instead of failing to parse.
                if (ds.Tables[0].Rows[0]["BatchID"].ToString() != "")
                {
                    model.BatchID = int.Parse(ds.Tables[0].Rows[0]["BatchID"].ToString());
                }
                model.CardBatchID = ds.Tables[0].Rows[0]["CardBatchID"].ToString();
                if (ds.Tables[0].Rows[0]["BatchDate"].ToString() != "")
                {
                    // DateTime.Parse reads back the text that ToString produced for the date
                    // column, both under the current culture.
                    model.BatchDate = DateTime.Parse(ds.Tables[0].Rows[0]["BatchDate"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CardSum"].ToString() != "")
                {
                    model.CardSum = decimal.Parse(ds.Tables[0].Rows[0]["CardSum"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CardNumber"].ToString() != "")
                {
                    model.CardNumber = int.Parse(ds.Tables[0].Rows[0]["CardNumber"].ToString());
                }
                if (ds.Tables[0].Rows[0]["CardType"].ToString() != "")
                {
                    // CardType and UserType are parsed into ints here, while AddGiftCardBatch and
                    // UpdateGiftCardBatch pass them in as strings.
                    model.CardType = int.Parse(ds.Tables[0].Rows[0]["CardType"].ToString());
                }
                if (ds.Tables[0].Rows[0]["BeginTime"].ToString() != "")
                {
                    model.BeginTime = DateTime.Parse(ds.Tables[0].Rows[0]["BeginTime"].ToString());
                }
                if (ds.Tables[0].Rows[0]["EndTime"].ToString() != "")
                {
                    model.EndTime = DateTime.Parse(ds.Tables[0].Rows[0]["EndTime"].ToString());
                }
                if (ds.Tables[0].Rows[0]["NeedSum"].ToString() != "")
                {
                    model.NeedSum = decimal.Parse(ds.Tables[0].Rows[0]["NeedSum"].ToString());
                }
                if (ds.Tables[0].Rows[0]["UserType"].ToString() != "")
                {
                    model.UserType = int.Parse(ds.Tables[0].Rows[0]["UserType"].ToString());
                }
                if (ds.Tables[0].Rows[0]["IsMulti"].ToString() != "")
                {
                    // Flag columns count as true when they read "1" or "true" in any case, so a
                    // bit column that ToString renders as "True" is true and any other non-empty
                    // text is false.
                    if ((ds.Tables[0].Rows[0]["IsMulti"].ToString() == "1") || (ds.Tables[0].Rows[0]["IsMulti"].ToString().ToLower() == "true"))
                    {
                        model.IsMulti = true;
                    }
                    else
                    {
                        model.IsMulti = false;
                    }
                }
                if (ds.Tables[0].Rows[0]["CommonCardSign"].ToString() != "")
                {
                    if ((ds.Tables[0].Rows[0]["CommonCardSign"].ToString() == "1") || (ds.Tables[0].Rows[0]["CommonCardSign"].ToString().ToLower() == "true"))
                    {
                        model.CommonCardSign = true;
                    }
                    else
                    {
                        model.CommonCardSign = false;
                    }
                }
                if (ds.Tables[0].Rows[0]["AllowExp"].ToString() != "")
                {
                    if ((ds.Tables[0].Rows[0]["AllowExp"].ToString() == "1") || (ds.Tables[0].Rows[0]["AllowExp"].ToString().ToLower() == "true"))
                    {
                        model.AllowExp = true;
                    }
                    else
                    {
                        model.AllowExp = false;
                    }
                }
                if (ds.Tables[0].Rows[0]["AllowSpe"].ToString() != "")
                {
                    if ((ds.Tables[0].Rows[0]["AllowSpe"].ToString() == "1") || (ds.Tables[0].Rows[0]["AllowSpe"].ToString().ToLower() == "true"))
                    {
                        model.AllowSpe = true;
                    }
                    else
                    {
                        model.AllowSpe = false;
                    }
                }
                if (ds.Tables[0].Rows[0]["AllowTrans"].ToString() != "")
                {
                    if ((ds.Tables[0].Rows[0]["AllowTrans"].ToString() == "1") || (ds.Tables[0].Rows[0]["AllowTrans"].ToString().ToLower() == "true"))
                    {
                        model.AllowTrans = true;
                    }
                    else
                    {
                        model.AllowTrans = false;
                    }
                }
                if (ds.Tables[0].Rows[0]["Accounting"].ToString() != "")
                {
                    model.Accounting = int.Parse(ds.Tables[0].Rows[0]["Accounting"].ToString());
                }
                // Text columns are copied without a check, so a DBNull arrives as an empty string.
                model.DeptNO = ds.Tables[0].Rows[0]["DeptNO"].ToString();

                if (ds.Tables[0].Rows[0]["NeedCommission"].ToString() != "")
                {
                    if ((ds.Tables[0].Rows[0]["NeedCommission"].ToString() == "1") || (ds.Tables[0].Rows[0]["NeedCommission"].ToString().ToLower() == "true"))
                    {
                        model.NeedCommission = true;
                    }
                    else
                    {
                        model.NeedCommission = false;
                    }
                }
                model.Applicant = ds.Tables[0].Rows[0]["Applicant"].ToString();
                model.Remarks = ds.Tables[0].Rows[0]["Remarks"].ToString();
                if (ds.Tables[0].Rows[0]["CreateTime"].ToString() != "")
                {
                    model.CreateTime = DateTime.Parse(ds.Tables[0].Rows[0]["CreateTime"].ToString());
                }
                model.CreatePerson = ds.Tables[0].Rows[0]["CreatePerson"].ToString();
                model.Memo = ds.Tables[0].Rows[0]["Memo"].ToString();
                return model;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// 根据批次号、批次所属查询批次信息
        /// </summary>
        /// <param name="CardBatchID">批次ID</param>
        /// <param name="DeptNo">批次所属</param>
        /// <returns>批次信息</returns>
        public DataTable SearchGiftCardBatch(string CardBatchID,string DeptNo)
        {

            string sql;

            // StrWhere collects the conditions while the list collects the matching SqlParameter
            // objects, so the two stay in step.
            string StrWhere = "";

            List<SqlParameter> parameters = new List<SqlParameter>();

            // CardBatchID.Trim() requires a non-null argument; the trimmed text is only tested,
            // and the untrimmed value is what gets bound.
            if (CardBatchID.Trim() != "")
            {
                // A filter is prefixed with and only when one is already present, e.g. both
                // filters give " a.CardBatchID=@CardBatchID and a.DeptNO=@DeptNo".
                if (StrWhere != "")
                {
                    StrWhere = StrWhere + " and a.CardBatchID=@CardBatchID";
                }
                else
                {
                    StrWhere = StrWhere + " a.CardBatchID=@CardBatchID";
                }
                parameters.Add(new SqlParameter("@CardBatchID", CardBatchID));
            }

            // A null DeptNo passes this test and is bound as an empty string by the ?? below, so
            // it filters on an empty DeptNO.
            if (DeptNo != "")
            {
                if (StrWhere != "")
                {
                    StrWhere = StrWhere + " and a.DeptNO=@DeptNo";
                }
                else
                {
                    StrWhere = StrWhere + " a.DeptNO=@DeptNo";
                }
                parameters.Add(new SqlParameter("@DeptNo", DeptNo ?? string.Empty));
            }


            // Both branches select the same columns and differ only in the trailing WHERE, which
            // exists only when a filter was added; with no filters every batch is returned.
            if (StrWhere != "")
            {
                // The CASE columns turn stored codes into display text, e.g. CardType 2 becomes
                // 礼金卡, UserType -1 becomes 不限, and IsMulti 0 or 1 becomes 1 or N; unmatched codes
                // fall to the ELSE label. The left join keeps batches whose department is missing,
                // with a null DeptName.
                sql = "select a.*,(CASE a.CardType WHEN '0' THEN '未知' WHEN '1' THEN '折扣卡' WHEN '2' THEN '礼金卡' WHEN '3' THEN '5元DM卡' ELSE  '未知' END) AS CardTypeName, "
                                 + "(CASE a.UserType WHEN '-1' THEN '不限' WHEN '0' THEN '新用户' WHEN '1' THEN '老用户' ELSE '不限' END) AS UserTypeName,"
                                 + "(CASE a.IsMulti WHEN '0' THEN '1' WHEN '1' then 'N' ELSE '1' END)AS IsMultiName,"
                                 + "(CASE a.CommonCardSign WHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END) AS CommonCardSignName,"
                                 + "(CASE a.AllowExp WHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END) AS AllowExpName,"
                                 + "(CASE a.AllowSpe WHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END)AS AllowSpeName,"
                                 + "(CASE a.AllowTrans wHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END)AS AllowTransName,"
                                 + "(CASE a.NeedCommission wHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END)AS NeedCommissionName, "
                                 + "(CASE a.Accounting WHEN '0' THEN '其他' WHEN '1' THEN '销售'WHEN '2' THEN '客服' WHEN '3' THEN '购物赠品' WHEN '4' THEN '促销活动' WHEN '5' THEN '测试' ELSE '其他' END) AS AccountingName, "
                                 + "b.DeptName from dbo.GiftCardBatch a "
                                 + "LEFT JOIN dbo.Dept b ON a.deptno=b.DeptNo  where  " + StrWhere;

            }
            else
            {
                sql = "select a.*,(CASE a.CardType WHEN '0' THEN '未知' WHEN '1' THEN '折扣卡' WHEN '2' THEN '礼金卡' WHEN '3' THEN '5元DM卡' ELSE  '未知' END) AS CardTypeName, "
                 + "(CASE a.UserType WHEN '-1' THEN '不限' WHEN '0' THEN '新用户' WHEN '1' THEN '老用户' ELSE '不限' END) AS UserTypeName,"
                 + "(CASE a.IsMulti WHEN '0' THEN '1' WHEN '1' then 'N' ELSE '1' END)AS IsMultiName,"
                 + "(CASE a.CommonCardSign WHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END) AS CommonCardSignName,"
                 + "(CASE a.AllowExp WHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END) AS AllowExpName,"
                 + "(CASE a.AllowSpe WHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END)AS AllowSpeName,"
                 + "(CASE a.AllowTrans wHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END)AS AllowTransName,"
                 + "(CASE a.NeedCommission wHEN '0' THEN '否' WHEN '1' THEN '是' ELSE '否'  END)AS NeedCommissionName, "
                 + "(CASE a.Accounting WHEN '0' THEN '其他' WHEN '1' THEN '销售'WHEN '2' THEN '客服' WHEN '3' THEN '购物赠品' WHEN '4' THEN '促销活动' WHEN '5' THEN '测试' ELSE '其他' END) AS AccountingName, "
                 + "b.DeptName from dbo.GiftCardBatch a "
                 + "LEFT JOIN dbo.Dept b ON a.deptno=b.DeptNo ";
            }

            // Only the parameters named in the clause are passed, so an unfiltered call sends an
            // empty array.
            return SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameters.ToArray()).Tables[0];
        }


        /// <summary>
        /// 验证礼金卡批次是否存在
        /// </summary>
        /// <param name="CardBatchID">礼金卡批次号</param>
        /// <returns></returns>
        public bool CheckCardBatchIDExist(string CardBatchID)
        {
            string sql = "SELECT * FROM   dbo.GiftCardBatch where CardBatchID=@CardBatchID";
            DataTable dt;
            SqlParameter[] parameters = {
					new SqlParameter("@CardBatchID", SqlDbType.VarChar,100)			};
            parameters[0].Value = CardBatchID;
            // A SELECT always yields a first table, so an unknown batch number gives an empty
            // table rather than null.
            dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameters).Tables[0];
            // Exact match on the batch number; any returned row counts as existing.
            if (dt.Rows.Count > 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }


        /// <summary>
        /// 获取礼金卡备注
        /// </summary>
        /// <param name="CardID">卡编号</param>
        /// <returns></returns>
        public string GetGiftCardMemo(string CardID)
        {
            // A card belongs to the batch whose CardBatchID equals the card ID minus as many
            // trailing characters as CardNumber has digits, e.g. card "AB12345" with CardNumber
            // 200 (three digits) keeps the first four characters, "AB12".
            string _sql = "SELECT b.* FROM dbo.GiftCardBatch b,GiftCard c WHERE  SUBSTRING(c.CardID,1,LEN(c.cardid)-LEN(CAST(b.CardNumber AS VARCHAR)))=b.CardBatchID AND c.CardID= @CardID";
            DataTable dt;
            SqlParameter[] parameters = {
					new SqlParameter("@CardID", SqlDbType.VarChar,100)			};
            parameters[0].Value = CardID;
            dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, _sql, parameters).Tables[0];
            // Returns the first match's Memo, or an empty string when no batch matches; an empty
            // or null Memo also gives an empty string.
            if (dt.Rows.Count > 0)
            {
                return dt.Rows[0]["Memo"].ToString();
            }
            else
            {
                return "";
            }
        }

        /// <summary>
        /// 根据批次ID，获取礼金卡ID
        /// </summary>
        /// <param name="batchId"></param>
        /// <returns></returns>
        public string GetGiftCardIdByBatchId(string batchId)
        {
            string cardId=string.Empty ;
            string sql;
            DataTable dt = new DataTable();
            // Prefix match: the batch number followed by any characters, e.g. "AB12" matches
            // "AB12345"; a null batchId is bound as an empty string, which matches every card.
            // Without ORDER BY, which matching card TOP 1 returns is not fixed.
            sql = "SELECT TOP 1 *  FROM GiftCard gc WHERE CardID LIKE @BatchId + '%'";
            SqlParameter[] parameters = {
					new SqlParameter("@BatchId", batchId ?? string.Empty)			};
            dt = SqlHelper.ExecuteDataset(connString, CommandType.Text, sql, parameters).Tables[0];
            if (dt.Rows.Count > 0)
                cardId = dt.Rows[0]["CardID"].ToString();
            
            // Stays empty when no card matches.
            return cardId;
        }


    }
}
