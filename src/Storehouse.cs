/*
 * Maintains warehouse records and finds the warehouses an employee is linked to. Most methods call
 * a stored procedure whose parameters come from SqlHelperParameterCache on connString and are
 * filled by position, so each index must match the procedure's parameter order. Add turns any
 * failure into a false result. Edit and Cancel let exceptions reach the caller, and Delete returns
 * a flag set by the procedure. ListByType(int[]) and the two GetManageHouses text queries build
 * SQL directly and return only warehouses that are not cancelled.
 */
using System;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
 

namespace Selnotec.ERP.DAL
{
	/// <summary>
	/// 仓库管理层 
	/// </summary>
	public class Storehouse:DalBase
	{

		/// <summary>
		/// 添加仓库
		/// </summary>
		public bool Add( string pHouseCode,string pParentNo,byte houseType, string pHouseName,string pAddress, string pPostalcode,string pManager, string pPhone, string pFax, string pEmail )
		{
			// Any exception, whether from the parameter lookup or from the procedure, becomes
			// false, so the caller cannot tell one cause from another.
			try
			{
				this.cmdText = "ProcStorehouseInsert";
                SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
				// The ten positions follow ProcStorehouseInsert's parameter order; houseType is
				// passed as a byte.
				parm[0].Value = pHouseCode;
				parm[1].Value = pParentNo;
				parm[2].Value = houseType;
				parm[3].Value = pHouseName;
                parm[4].Value = pAddress;
                parm[5].Value = pPostalcode;
				parm[6].Value = pManager;
				parm[7].Value = pPhone;
				parm[8].Value = pFax;
				parm[9].Value = pEmail;

				SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.cmdText, parm);

				return true;

			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// 修改仓库
		/// </summary>
        public void Edit(string pHouseCode, string pHouseName, string pAddress, string pPostalcode, string pManager, string pPhone, string pFax, string pEmail)
		{
			this.cmdText ="ProcStorehouseUpdate";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
			// Only the code, name and contact fields are sent here; the parent number and house
			// type set in Add are not parameters of this procedure call.
			parm[0].Value = pHouseCode;
			parm[1].Value = pHouseName;
            parm[2].Value = pAddress;
            parm[3].Value = pPostalcode;
			parm[4].Value = pManager;
			parm[5].Value = pPhone;
			parm[6].Value = pFax;
			parm[7].Value = pEmail;
 
			SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.cmdText, parm);
		}

		/// <summary>
		/// 删除仓库
		/// </summary>
		/// <param name="houseCode">仓库编号</param> 
	    public bool Delete(string houseCode)
		{
			this.cmdText = "ProcStorehouseDelete" ;
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
			parm[0].Value = houseCode;

			SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.cmdText, parm);
			// The second procedure parameter is read after execution. Convert.ToBoolean turns a
			// numeric 0 into false and any other number into true, and throws on DBNull.
			return Convert.ToBoolean(parm[1].Value );
		}

		/// <summary>
		/// 取消仓库
		/// </summary>
		/// <param name="pHouseCode">仓库编号</param> 
		/// <param name="pIsCancelled">是否取消</param> 
		public void Cancel(string pHouseCode, bool pIsCancelled)
		{
			this.cmdText ="ProcStorehouseCancel";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
			parm[0].Value = pHouseCode;
			parm[1].Value = pIsCancelled;

			SqlHelper.ExecuteNonQuery(this.connString, CommandType.StoredProcedure, this.cmdText, parm);
		}

		/// <summary>
		/// 查询仓库
		/// </summary>
		/// <param name="pHouseCode">仓库编号</param> 
		public  SqlDataReader View(string pHouseCode)
		{
            base.cmdText = "ProcStorehouseView";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            parm[0].Value = pHouseCode;

            // The returned reader stays open and the caller must close it; because ExecuteReader
            // opened the connection itself, closing the reader also closes that connection.
            return SqlHelper.ExecuteReader(this.connString, CommandType.StoredProcedure, this.cmdText, parm);
		}

		/// <summary>
		/// 列出所有的仓库
		/// </summary>
		public  DataSet ListAll()
		{
			this.cmdText = "ProcStorehouseSelectAll";
			
			// ListAll passes no parameters; ListValid below differs only in the procedure it runs.
			return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure , this.cmdText) ;
		}

		/// <summary>
		/// 列出所有有效的仓库
		/// </summary>
		public  DataSet ListValid()
		{
			this.cmdText = "ProcStorehouseSelectValid";
			
			return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure , this.cmdText) ;
		}

		/// <summary>
		/// 按类型查询
		/// </summary>
		public  DataSet ListByType(byte type)
		{
			this.cmdText = "ProcStorehouseSelectByHouseType";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
			parm[0].Value = type;

			return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText,parm) ;
		}

        public DataSet ListByTypeNew(byte type)
        {
            this.cmdText = "ProcStorehouseSelectByHouseTypeNew";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
            parm[0].Value = type;

            return SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText, parm);
        }
        /// <summary>
        /// 按类型查询
        /// </summary>
        public  DataTable ListByType(int[] types)
        {
            // Joins the type numbers into an IN list, so {1, 3, 4} gives "HouseType in (1,3,4)".
            // The closing parenthesis is written only with the last element, so an empty array
            // leaves "in (" open and SQL Server rejects the query. A null array throws before any
            // SQL runs.
            StringBuilder sb = new StringBuilder();
            sb.Append("select houseCode,houseName from StoreHouse where IsCancelled=0 and  HouseType in (");
            int count = types.Length;
            for(int i=0;i<count;i++)
            {
                if (i < count - 1)
                    sb.Append(types[i].ToString()+",");
                else
                    sb.Append(types[i] + ")");
            }

            // Only the first result table, holding houseCode and houseName, is returned.
            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, sb.ToString()).Tables[0];
        }



		public DataSet GetManageHouses(string employeeNo)
		{
			this.cmdText = "ProcStorehouseEmployeeSelectByEmployeeNo";
            SqlParameter[] parm = SqlHelperParameterCache.GetSpParameterSet(this.connString, cmdText);
			parm[0].Value = employeeNo;

			return  SqlHelper.ExecuteDataset(this.connString, CommandType.StoredProcedure, this.cmdText,parm);
		}
        
        
        public DataSet GetManageHousesEx(string employeeNo)
		{
            // Joins the employee's warehouse links with StoreHouse, keeps warehouses not
            // cancelled, leaves out code 0902 (the one GetManageHousesSample returns), and sorts
            // by code.
            this.cmdText = "SELECT StoreHouse.HouseCode,HouseName,HouseType \r\n"
                                + "                          FROM StorehouseEmployee,StoreHouse \r\n"
                                + "                          WHERE EmployeeNo=@EmployeeNo and StoreHouse.Housecode= StorehouseEmployee.HouseCode \r\n"
                                + "                                and isCancelled=0 and  StoreHouse.HouseCode<>'0902' \r\n"
                                + "                          ORDER BY HouseCode ASC";


            // A null employee number is sent as an empty string.
            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.cmdText, new SqlParameter("@EmployeeNo", employeeNo ?? string.Empty));
        }

        /// <summary>
        /// 处理特殊仓库：样品仓库（代码为 0902）
        /// </summary>
        public DataSet GetManageHousesSample(string employeeNo,string housecode)
        {
            // Uses the same join as GetManageHousesEx but keeps only code 0902, so the result is
            // empty unless the employee is linked to that warehouse and it is not cancelled.
            this.cmdText = "SELECT StoreHouse.HouseCode,HouseName,HouseType \r\n"
                                + "                          FROM StorehouseEmployee,StoreHouse \r\n"
                                + "                          WHERE EmployeeNo=@EmployeeNo and StoreHouse.Housecode= StorehouseEmployee.HouseCode \r\n"
                                + "                                and isCancelled=0 and  StoreHouse.HouseCode='0902' ";


            return SqlHelper.ExecuteDataset(this.connString, CommandType.Text, this.cmdText, new SqlParameter("@EmployeeNo", employeeNo ?? string.Empty));
        }
        

	}
}
