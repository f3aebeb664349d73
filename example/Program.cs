/*
 * Runs the library against a local SQL Server endpoint whose address and port come from
 * appSettings. It registers canned answers first: rows for a Province query, a scalar for the
 * ProcConfigView procedure, and a 1-or-0 scalar for a Supplier name lookup. Only after that do
 * Area, Config and Supplier run, and their results are printed.
 */
using System;
using System.Configuration;
using System.Data;
using Selnotec.ERP.DAL;
using SqlServerStandIn;

namespace Selnotec.ERP.DAL.Example
{
    /// <summary>
    /// The library's example: starts the stand-in SQL Server on the port App.config names, declares
    /// what a real database would answer, and runs three jobs through the library.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // int.Parse throws if StandInPort is missing or not a number. The using block disposes
            // the server when Main leaves it.
            using (StandInServer server = new StandInServer(ConfigurationManager.AppSettings["StandInAddress"], int.Parse(ConfigurationManager.AppSettings["StandInPort"])))
            {
                server.Start();

                // The provinceID and province column names are the ones the loop below reads back
                // from the returned DataSet.
                DataTable provinces = new DataTable();
                provinces.Columns.Add("provinceID", typeof(string));
                provinces.Columns.Add("province", typeof(string));
                provinces.Rows.Add("44", "广东");
                provinces.Rows.Add("11", "北京");
                server.Query("from  Province", call => Answer.Rows(provinces));
                // The answer echoes the argument, so for @ConfigId FreeTransfer the scalar is the
                // text "FreeTransfer = 99".
                server.Procedure("ProcConfigView", "@ConfigId nvarchar(50)", call => Answer.Scalar(call["@ConfigId"] + " = 99"));
                // Answers 1 only for the exact supplier name checked first below and 0 for any
                // other name, so the two Exists calls show one hit and one miss.
                server.Query("from Supplier where SupplierName=@SupplierName", call => Answer.Scalar("北京服装厂".Equals(call["@SupplierName"]) ? 1 : 0));

                foreach (DataRow row in new Area().GetProvinces().Tables[0].Rows)
                {
                    Console.WriteLine("Province {0}: {1}", row["provinceID"], row["province"]);
                }
                Console.WriteLine("Config FreeTransfer: {0}", new Config().View("FreeTransfer"));
                Console.WriteLine("Supplier 北京服装厂 exists: {0}", new Supplier.Supplier().Exists("北京服装厂"));
                Console.WriteLine("Supplier 上海服装厂 exists: {0}", new Supplier.Supplier().Exists("上海服装厂"));
            }
        }
    }
}
