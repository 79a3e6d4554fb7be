using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using QuasaRa;

namespace QuasaRa.Example
{
    public class Program
    {
        public static void Main()
        {
            // Both must be set before any call below. EN.Encrypt here uses this KEY, and the tests
            // show that text encrypted under one key fails to decrypt under another.
            Sql_Connection_.ConnectionString = ConfigurationManager.ConnectionStrings["con"].ToString();
            Sql_Connection_.KEY = "example key";

            // Dropping both tables first lets the example run again against the same database.
            Getid.ExecuteNonQuery("DROP TABLE IF EXISTS EmailSetting; DROP TABLE IF EXISTS EmailLog", null);
            Getid.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "EmailTables.sql")), null);
            List<SqlParameter> setting = new List<SqlParameter>();
            setting.Add(new SqlParameter("@EMAILADDRESS", EN.Encrypt("sender@example.com")));
            setting.Add(new SqlParameter("@PASSWORD", EN.Encrypt("password")));
            setting.Add(new SqlParameter("@PORT", EN.Encrypt("2525")));
            setting.Add(new SqlParameter("@SMTP", EN.Encrypt("localhost")));
            setting.Add(new SqlParameter("@DISPLAYNAME", EN.Encrypt("QuasaRa example")));
            setting.Add(new SqlParameter("@SSL", EN.Encrypt("false")));
            // The values go in by position, so their order must match the columns of EmailSetting
            // as EmailTables.sql creates them.
            Getid.ExecuteNonQuery("insert into EmailSetting values('1',@EMAILADDRESS,@PASSWORD,@PORT,@SMTP,@DISPLAYNAME,@SSL)", setting);

            Getid.sendemail("customer@example.com", "Order " + Getid.ids(), "<h1>Thank you for your order</h1>", null, null);

            DataTable log = Getid.GetCustomtable("select ID,RECIPIENT,SUBJECT,LOGDATE,STATUS from EmailLog", null);
            foreach (DataRow row in log.Rows)
            {
                Console.WriteLine(string.Join(" | ", row.ItemArray));
            }
        }
    }
}
