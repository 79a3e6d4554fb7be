using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using netDumbster.smtp;
using Xunit;

namespace QuasaRa.Tests
{
    public class EmailTests : IDisposable
    {
        private readonly SimpleSmtpServer smtp;

        // The shipped schema, and settings stored encrypted that point at a test SMTP server on this machine
        public EmailTests()
        {
            StandIn.Start();
            smtp = SimpleSmtpServer.Start(StandIn.FreePort());
            Getid.ExecuteNonQuery("DROP TABLE IF EXISTS EmailSetting; DROP TABLE IF EXISTS EmailLog", null);
            Getid.ExecuteNonQuery(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "EmailTables.sql")), null);
            List<SqlParameter> setting = new List<SqlParameter>();
            setting.Add(new SqlParameter("@EMAILADDRESS", EN.Encrypt("sender@example.com")));
            setting.Add(new SqlParameter("@PASSWORD", EN.Encrypt("password")));
            setting.Add(new SqlParameter("@PORT", EN.Encrypt(smtp.Configuration.Port.ToString())));
            setting.Add(new SqlParameter("@SMTP", EN.Encrypt("127.0.0.1")));
            setting.Add(new SqlParameter("@DISPLAYNAME", EN.Encrypt("Accounts")));
            setting.Add(new SqlParameter("@SSL", EN.Encrypt("false")));
            Getid.ExecuteNonQuery("insert into EmailSetting values('1',@EMAILADDRESS,@PASSWORD,@PORT,@SMTP,@DISPLAYNAME,@SSL)", setting);
            // Getid's settings are static and outlive each test, so SenderEmail is reset here
            // rather than carried over from an earlier test.
            Getid.SenderEmail = null;
        }

        public void Dispose()
        {
            smtp.Dispose();
        }

        [Fact]
        public void LoadEmailSettingDecryptsTheSettings()
        {
            Getid.LoadEmailSetting();

            Assert.Equal(new[] { "sender@example.com", "password", smtp.Configuration.Port.ToString(), "127.0.0.1", "Accounts", "false" },
                new[] { Getid.SenderEmail, Getid.SenderPassword, Getid.SenderPort, Getid.SMTPHost, Getid.DisplayName, Getid.SSL });
        }

        [Fact]
        public void SendemailDeliversAndLogsY()
        {
            Getid.sendemail("to@example.com", "Invoice", "<b>Paid</b>", new[] { "cc@example.com" }, new[] { "bcc@example.com" });

            SmtpMessage mail = Assert.Single(smtp.ReceivedEmail);
            Assert.Equal("Invoice", mail.Subject);
            Assert.Contains("<b>Paid</b>", mail.MessageParts[0].BodyData);
            // To, Cc and Bcc must each hold exactly one address, the one passed in that role.
            Assert.Equal(new[] { "to@example.com", "cc@example.com", "bcc@example.com" }, new[] { mail.ToAddresses, mail.CcAddresses, mail.BccAddresses }.Select(address => Assert.Single(address).Address));
            DataTable log = Getid.GetCustomtable("select RECIPIENT, SUBJECT, BODY, STATUS from EmailLog", null);
            // A delivered mail is logged once, with the body as given and status Y.
            Assert.Equal(new object[] { "to@example.com", "Invoice", "<b>Paid</b>", "Y" }, Assert.Single(log.Rows.Cast<DataRow>()).ItemArray);
        }

        [Fact]
        public void UnsentMailIsLoggedNAndResendesrSendsIt()
        {
            Getid.LoadEmailSetting();
            // A port no SMTP server listens on makes delivery fail, and the test expects that mail
            // logged with status N.
            Getid.SenderPort = StandIn.FreePort().ToString();
            Getid.sendemail("to@example.com", "Reminder", "<p>Due</p>", null, null);
            List<string> unsent = Getid.GetCustomlist("select ID from EmailLog where STATUS = 'N'", null);
            Assert.Single(unsent);

            Getid.SenderPort = smtp.Configuration.Port.ToString();
            // The connection string in use is saved under "con" in the exe's config. The section
            // is then reloaded so the next ConfigurationManager read sees the new value instead of
            // the cached one.
            System.Configuration.Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            config.ConnectionStrings.ConnectionStrings.Remove("con");
            config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings("con", Sql_Connection_.ConnectionString));
            config.Save();
            ConfigurationManager.RefreshSection("connectionStrings");
            Getid.Resendesr(unsent[0], "to@example.com", "Reminder", "<p>Due</p>", null, null);

            Assert.Equal("Reminder", Assert.Single(smtp.ReceivedEmail).Subject);
            // Resending under the logged ID turns that row's status from N to Y.
            Assert.Equal("Y", Getid.ExecuteScalar("select STATUS from EmailLog where ID = @ID", new List<SqlParameter> { new SqlParameter("@ID", unsent[0]) }, "t"));
        }
    }
}
