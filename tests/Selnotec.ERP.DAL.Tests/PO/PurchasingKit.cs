using System.Data;
using Selnotec.Common;
using Selnotec.Domain.Repository;
using Selnotec.Services;
using SqlServerStandIn;

namespace Selnotec.ERP.DAL.Tests.PO
{
    /// <summary>
    /// Short forms for the purchasing tests: fixed answers and the caller's unit of work.
    /// </summary>
    internal static class PurchasingKit
    {
        public static void Query(this StandInServer server, string fragment, Answer answer)
        {
            server.Query(fragment, call => answer);
        }

        public static void Procedure(this StandInServer server, string name, string parameters, Answer answer)
        {
            server.Procedure(name, parameters, call => answer);
        }

        public static Answer Rows(string columns, params object[][] rows)
        {
            return Answer.Rows(Data.Table(columns, rows));
        }

        /// <summary>The first value of the first row of the first table.</summary>
        public static object First(this DataSet data)
        {
            return data.Tables[0].First();
        }

        /// <summary>The first value of the first row.</summary>
        public static object First(this DataTable table)
        {
            return table.Rows[0][0];
        }

        public static IUnitOfWork UnitOfWork()
        {
            return ServiceLocator.GetObject<IUnitOfWorkFactory>("adoNetUnitOfWorkFactory").GetInstance(UnitOfWorkDefinition.DefaultDefinition);
        }
    }
}
