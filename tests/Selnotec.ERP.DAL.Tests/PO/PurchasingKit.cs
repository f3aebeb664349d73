/*
 * Adds fixed-answer overloads of the server's declaration calls plus a row helper, so purchasing
 * tests can declare replies that ignore the incoming call.
 */
using SqlServerStandIn;

namespace Selnotec.ERP.DAL.Tests.PO
{
    /// <summary>
    /// Short forms for the purchasing tests: fixed answers.
    /// </summary>
    internal static class PurchasingKit
    {
        public static void Query(this StandInServer server, string fragment, Answer answer)
        {
            // The same Answer instance is returned for every matching call.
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
    }
}
