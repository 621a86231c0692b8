// Stand-in for the back office's own library, which can't be had here: its parameters, read from the
// PARAMETER table, and its argument strings. Only the members that the GetGot library calls.
using Microsoft.Data.Sqlite;
using System;

namespace JSLibrary
{
    public static class HRDataFunctions
    {
        /// <summary>
        /// The back office's default connection, set by the caller; used wherever conn is "".
        /// </summary>
        public static string strConnectionString = "";

        public static string gGetParameter(string conn, string strSystemUID, string strParmUID, ref string strMessage)
        {
            using (SqliteConnection connection = new SqliteConnection(conn == "" ? strConnectionString : conn))
            {
                connection.Open();

                SqliteCommand cmd = connection.CreateCommand();
                cmd.CommandText = "SELECT PARM_VALUE FROM PARAMETER WHERE SYSTEM_UID = @system AND PARM_UID = @parm";
                cmd.Parameters.AddWithValue("@system", strSystemUID);
                cmd.Parameters.AddWithValue("@parm", strParmUID);

                string strValue = Convert.ToString(cmd.ExecuteScalar());

                if (strValue == "")
                {
                    strMessage = "Parameter " + strSystemUID + "/" + strParmUID + " is not set.";
                }

                return strValue;
            }
        }
    }

    public static class HRGlobalFunctions
    {
        /// <summary>
        /// Reads one argument of an argument string, NAME=value pairs separated by |; "" when absent.
        /// </summary>
        public static string gfncGetArgument(string in_str, string arg_name)
        {
            foreach (string strPair in in_str.Split('|'))
            {
                int intEquals = strPair.IndexOf('=');

                if (intEquals > 0 && strPair.Substring(0, intEquals) == arg_name)
                {
                    return strPair.Substring(intEquals + 1);
                }
            }

            return "";
        }
    }
}
