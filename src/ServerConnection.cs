/*
 * Keeps one process-wide server name in a static field that any caller can read or replace,
 * starting from a fixed default.
 */
using System;
namespace Selnotec.ERP.DAL
{
    public static class ServerConnection
    {
        private static String currentServer = "Selnotec";
        public static string CurrentServer
        {
            get { return ServerConnection.currentServer; }
            set { ServerConnection.currentServer = value; }
        }
    }
}
