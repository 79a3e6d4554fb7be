/*
 * Holds a connection string and KEY as process-wide static properties, unvalidated.
 */
using System;
using System.Data.SqlClient;


namespace QuasaRa
{
    public static class Sql_Connection_
    {
        public static String ConnectionString { get; set; }

        public static String KEY { get; set; }
    }
}
