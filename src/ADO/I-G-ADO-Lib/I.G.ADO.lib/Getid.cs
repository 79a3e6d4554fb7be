using System;
using System.Security.Cryptography;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Net.Mail;
using System.Data;
using System.Data.SqlClient;
using System.Configuration;
using QuasaRa;
using System.Transactions;


namespace QuasaRa
{
    /// <summary>
    /// Static helpers that run SQL against Sql_Connection_.ConnectionString and send mail using
    /// settings cached in static properties. Each method assigns con1 a fresh connection before
    /// using it.
    /// </summary>
    public class Getid
    {
        [ThreadStatic]
        private static SqlConnection con1 = new SqlConnection(Sql_Connection_.ConnectionString);
        public delegate void sendmail(string recipient, string subject, string body, string[] CC, string[] BCC);
        public delegate void Resender(string id, string recipient, string subject, string body, string[] CC, string[] BCC);
        private static string _SenderEmail;
        /// <summary>
        /// These mail settings are shared by every caller. sendemail and Resendesr fill them from
        /// EmailSetting through LoadEmailSetting whenever SenderEmail is blank.
        /// </summary>
        public static string SenderEmail
        {
            get { return _SenderEmail; }
            set { _SenderEmail = value; }
        }

        private static string _SenderPassword;
        public static string SenderPassword
        {
            get { return _SenderPassword; }
            set { _SenderPassword = value; }
        }

        private static string _SenderPort;
        public static string SenderPort
        {
            get { return _SenderPort; }
            set { _SenderPort = value; }
        }

        private static string _SMTPHost;
        public static string SMTPHost
        {
            get { return _SMTPHost; }
            set { _SMTPHost = value; }
        }

        private static string _DisplayName;
        public static string DisplayName
        {
            get { return _DisplayName; }
            set { _DisplayName = value; }
        }


        private static string _FACILITIES_DEPT_EmailAddress;
        public static string FACILITIES_DEPT_EmailAddress
        {
            get { return _FACILITIES_DEPT_EmailAddress; }
            set { _FACILITIES_DEPT_EmailAddress = value; }
        }



        private static string _FACILITIES_DEPT_Name;
        public static string FACILITIES_DEPT_Name
        {
            get { return _FACILITIES_DEPT_Name; }
            set { _FACILITIES_DEPT_Name = value; }
        }

        private static string _SSL;
        public static string SSL
        {
            get { return _SSL; }
            set { _SSL = value; }
        }


        /// <summary>
        /// Builds a 15-character timestamp from local time. It has six date digits (ddMMyy), then
        /// hour, minute and second as two digits each, then milliseconds as three. For 9:07:03.045
        /// the last nine characters are "090703045".
        /// </summary>
        public static string ids()
        {
            string datepart, hourpart, minutepart, secondpart, millisecond;
            DateTime thistimestamp = DateTime.Now;
            thistimestamp = thistimestamp.Date;
            datepart = thistimestamp.ToString("ddMMyy");
            thistimestamp = DateTime.Now;
            int hour = thistimestamp.Hour;
            string hourst = hour.ToString();
            // Zero-padding keeps every part at a fixed width so the total length stays 15; hour 9
            // becomes "09".
            if (hourst.Length == 1)
            {
                hourpart = "0" + hourst;
            }
            else
            {
                hourpart = hourst;
            }
            thistimestamp = DateTime.Now;
            int Minute = thistimestamp.Minute;
            string Minutest = Minute.ToString();
            if (Minutest.Length == 1)
            {
                minutepart = "0" + Minutest;
            }
            else
            {
                minutepart = Minutest;
            }
            thistimestamp = DateTime.Now;
            int second = thistimestamp.Second;
            string secondst = second.ToString();
            if (secondst.Length == 1)
            {
                secondpart = "0" + secondst;
            }
            else
            {
                secondpart = secondst;
            }
            thistimestamp = DateTime.Now;
            int mills = thistimestamp.Millisecond;
            string millstr = mills.ToString();
            // Milliseconds need three digits: 7 becomes "007" and 45 becomes "045".
            if (millstr.Length == 1)
            {
                millisecond = "00" + millstr;

            }
            else if (millstr.Length == 2)
            {
                millisecond = "0" + millstr;
            }
            else
            {
                millisecond = millstr;
            }
            return datepart + hourpart + minutepart + secondpart + millisecond;
        }
        /// <summary>
        /// -------------with parameter---------------- 
        /// </summary>
        /// <param name="query"></param>        
        /// <param name="noencrption"></param>
        /// <param name="paramter"></param>
        /// <returns></returns>
        public static DataTable GetCustomtable(string query, List<string> noencrption, List<SqlParameter> paramter)
        {
            // Every column not named in noencrption goes through EN.Decrypt, so it must hold
            // Encrypt output. Names are matched against the lowercased column name, so list them
            // in lowercase. A null list decrypts every column.
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            DataTable dt = new DataTable();
            try
            {
                con1.Close();
                con1.Open();
                SqlCommand command = new SqlCommand();

                command.Connection = con1;
                command.CommandText = query;
                // A SqlParameter can sit in only one command's collection at a time. Pass newly
                // built parameters to each call rather than a list reused from an earlier one.
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);
                con1.Close();
                // Decryption runs after the connection is closed and replaces each cell in place,
                // so the returned table holds plain values.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    for (int j = 0; j < dt.Columns.Count; j++)
                    {
                        if (noencrption != null)
                        {
                            if (!noencrption.Contains(dt.Columns[j].ColumnName.ToLower()))
                            {
                                dt.Rows[i][j] = EN.Decrypt(dt.Rows[i][j].ToString());
                            }

                        }
                        else
                        {
                            dt.Rows[i][j] = EN.Decrypt(dt.Rows[i][j].ToString());
                        }
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                con1.Close();
            }
            return dt;
        }
        public static List<string> GetCustomlist(string query, List<string> noencrption, List<SqlParameter> paramter)
        {
            // Only the first column is read. Whether it is decrypted is decided for the column as
            // a whole by looking up its lowercased name in noencrption; a null list decrypts every
            // value.
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            List<string> list = new List<string>();

            DataTable dt = new DataTable();
            try
            {
                con1.Close();
                con1.Open();
                SqlCommand command = new SqlCommand();

                command.Connection = con1;
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);
                con1.Close();
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    if (noencrption != null)
                    {
                        if (!noencrption.Contains(dt.Columns[0].ColumnName.ToLower()))
                        {
                            list.Add(EN.Decrypt(dt.Rows[i][0].ToString()));
                        }
                        else
                        {
                            list.Add(dt.Rows[i][0].ToString());
                        }
                    }
                    else
                    {
                        list.Add(EN.Decrypt(dt.Rows[i][0].ToString()));
                    }
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                con1.Close();
            }
            return list;
        }

        public static int ExecuteNonQuery(string query, List<SqlParameter> paramter)
        {
            // Returns the affected row count reported by SQL Server, which is -1 for statements
            // that report no count.
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            try
            {
                con1.Close();
                con1.Open();
                int num = 0;
                SqlCommand command = new SqlCommand();
                command.Connection = con1;
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }

                num = command.ExecuteNonQuery();

                con1.Close();
                return num;
            }
            catch (Exception ex)
            {
                con1.Close();
                throw ex;
            }
        }

        public static int ExecuteNonQuery(List<string> querys, List<SqlParameter> paramter)
        {
            // All queries run in one transaction on the same command, so they share the one
            // parameter list and any query may reference any parameter. Returns the sum of
            // affected rows, e.g. 2 and 3 give 5. An empty list commits nothing and returns 0. A
            // failure rolls back every earlier query.
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            SqlCommand command = new SqlCommand();

            SqlTransaction tran = null;
            try
            {
                con1.Close();
                con1.Open();
                command.Connection = con1;
                tran = con1.BeginTransaction();
                command.Transaction = tran;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                int num = 0;
                foreach (string q in querys)
                {
                    command.CommandText = q;

                    num += command.ExecuteNonQuery();
                }
                tran.Commit();

                command.Dispose();
                con1.Close();
                return num;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                con1.Close();
                throw ex;
            }
        }


        public static int ExecuteNonQuery(List<string> querys, List<SqlParameter> paramter, SqlConnection con)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            SqlCommand command = new SqlCommand();

            SqlTransaction tran = null;
            try
            {
                // The caller's connection is closed and reopened here, so any transaction it had
                // begun on it ends first. It is closed again on success.
                con.Close();
                con.Open();
                command.Connection = con;
                tran = con.BeginTransaction();
                command.Transaction = tran;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                int num = 0;
                foreach (string q in querys)
                {
                    command.CommandText = q;

                    num += command.ExecuteNonQuery();
                }
                tran.Commit();

                command.Dispose();
                con.Close();
                return num;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                con1.Close();
                throw ex;
            }
        }




       
      

        /// <summary>
        /// send an html email and write it to the email log
        /// </summary>
        /// <param name="recipient"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="CC"></param>
        /// <param name="BCC"></param>
        public static void sendemail(string recipient, string subject, string body, string[] CC, string[] BCC)
        {

            try
            {
                con1 = new SqlConnection(Sql_Connection_.ConnectionString);
                // Settings load only while SenderEmail is blank. After that the cached values are
                // reused even if EmailSetting changes.
                if (string.IsNullOrWhiteSpace(SenderEmail)) { LoadEmailSetting(); }
                // The log row is written in the finally below whether or not the send succeeded. A
                // failure while logging, or while loading settings, is swallowed by the outer
                // catch, so this method never throws.
                string logquery = "";
                List<SqlParameter> logparameter = new List<SqlParameter>();
                try
                {

                    SmtpClient smtpClient = new SmtpClient();
                    smtpClient.Host = SMTPHost;
                    // SenderPort must parse as an integer. SSL turns on only when the setting
                    // equals "true" ignoring case; any other value turns it off.
                    smtpClient.Port = int.Parse(SenderPort);
                    smtpClient.Credentials = new NetworkCredential(SenderEmail, SenderPassword);
                    if (SSL.ToLower() == "true")
                    {
                        smtpClient.EnableSsl = true;
                    }
                    else
                    {
                        smtpClient.EnableSsl = false;
                    }
                    MailMessage message = new MailMessage();
                    message.From = new MailAddress(SenderEmail, DisplayName);
                    message.To.Add(recipient);
                    // CC and BCC may be null. Each entry must be a valid address, or the add fails
                    // and the mail is logged as not sent.
                    if (CC != null) { foreach (var cc in CC) { message.CC.Add(cc); } }
                    if (BCC != null) { foreach (var bcc in BCC) { message.Bcc.Add(bcc); } }
                    message.Subject = subject;
                    message.IsBodyHtml = true;
                    message.Body = body;

                    smtpClient.Send(message);
                    message = null;
                    logparameter = EmailLogParameters(recipient, subject, body);
                    // The insert names no columns, so it relies on emaillog having exactly these
                    // six columns in this order, the last being the sent flag.
                    logquery = "insert into  emaillog values(@ID,@RECIPIENT,@SUBJECT,@BODY,@LOGDATE,'Y')";
                }
                catch (Exception)
                {
                    // A failed send is still logged, with flag 'N'. Resendesr sets that row to 'Y'
                    // by ID after a successful retry.
                    logparameter = EmailLogParameters(recipient, subject, body);
                    logquery = "insert into  emaillog values(@ID,@RECIPIENT,@SUBJECT,@BODY,@LOGDATE,'N')";
                }
                finally { ExecuteNonQuery(logquery, logparameter); }

            }
            catch (Exception) { }
        }

        private static List<SqlParameter> EmailLogParameters(string recipient, string subject, string body)
        {
            List<SqlParameter> logparameter = new List<SqlParameter>();
            // The ID is "EML" plus the 15-character timestamp, 18 characters in all. Two rows
            // logged in the same millisecond get the same ID.
            logparameter.Add(new SqlParameter("@ID", "EML" + ids()));
            logparameter.Add(new SqlParameter("@RECIPIENT", recipient ?? ""));
            logparameter.Add(new SqlParameter("@SUBJECT", subject ?? ""));
            logparameter.Add(new SqlParameter("@BODY", body ?? ""));
            // The date is sent as text in dd-MMM-yyyy form, with the month abbreviation from the
            // current culture, so the column must accept that form.
            logparameter.Add(new SqlParameter("@LOGDATE", DateTime.Now.ToString("dd-MMM-yyyy")));
            return logparameter;
        }

        public static void Resendesr(string id, string recipient, string subject, string body, string[] CC, string[] BCC)
        {

            // Re-sends a logged mail and marks its EmailLog row 'Y' only after the send succeeds.
            // On any failure the row keeps its flag and nothing is thrown. A null id becomes
            // DBNull and matches no row.
            try
            {
                con1 = new SqlConnection(Sql_Connection_.ConnectionString);
                if (string.IsNullOrWhiteSpace(SenderEmail)) { LoadEmailSetting(); }
                SqlConnection configcon = new SqlConnection(ConfigurationManager.ConnectionStrings["con"].ToString());

                SmtpClient smtpClient = new SmtpClient();
                smtpClient.Host = SMTPHost;
                smtpClient.Port = int.Parse(SenderPort);
                smtpClient.Credentials = new NetworkCredential(SenderEmail, SenderPassword);
                if (SSL.ToLower() == "true")
                {
                    smtpClient.EnableSsl = true;
                }
                else
                {
                    smtpClient.EnableSsl = false;
                }
                MailMessage message = new MailMessage();
                message.From = new MailAddress(SenderEmail, DisplayName);
                message.To.Add(recipient);
                if (CC != null) { foreach (var cc in CC) { message.CC.Add(cc); } }
                if (BCC != null) { foreach (var bcc in BCC) { message.Bcc.Add(bcc); } }
                message.Subject = subject;
                message.IsBodyHtml = true;
                message.Body = body;

                smtpClient.Send(message);
                message = null;
                List<SqlParameter> updateparameter = new List<SqlParameter>();
                updateparameter.Add(new SqlParameter("@ID", (object)id ?? DBNull.Value));
                ExecuteNonQuery("UPDATE EmailLog SET [STATUS]='Y' where ID=@ID", updateparameter);
            }
            catch (Exception) { }
        }

        public static void LoadEmailSetting()
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            try
            {
                // Every column but ID goes through EN.Decrypt in GetCustomtable, so those values
                // must be stored encrypted. "id" is listed in lowercase to match the lowercased
                // column name.
                string query = "select ID,EMAILADDRESS,PASSWORD,PORT,SMTP,DISPLAYNAME,SSL FROM EmailSetting ";
                DataTable dt = GetCustomtable(query, new List<string>(new string[] { "id" }), null);
                // With several rows the last one wins. With none, the settings keep their previous
                // values.
                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    // Values are read by position, so the select list must keep this column order.
                    SenderEmail = dt.Rows[i][1].ToString();
                    SenderPassword = dt.Rows[i][2].ToString();
                    SenderPort = dt.Rows[i][3].ToString();
                    SMTPHost = dt.Rows[i][4].ToString();
                    DisplayName = dt.Rows[i][5].ToString();
                    SSL = dt.Rows[i][6].ToString();
                }
            }
            catch (Exception ex) { throw ex; }
        }







        public static DataTable GetCustomtable(string query, List<SqlParameter> paramter)
        {
            // Returns raw values; unlike the overload taking noencrption, nothing is decrypted.
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            DataTable dt = new DataTable();
            try
            {
                con1.Close();
                con1.Open();
                SqlCommand command = new SqlCommand();

                command.Connection = con1;
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);
                con1.Close();
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                con1.Close();
            }
            return dt;
        }




        public static List<string> GetCustomlist(string query, List<SqlParameter> paramter)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            List<string> list = new List<string>();

            DataTable dt = new DataTable();
            try
            {
                con1.Close();
                con1.Open();
                SqlCommand command = new SqlCommand();

                command.Connection = con1;
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);
                con1.Close();
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    list.Add(dt.Rows[i][0].ToString());
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                con1.Close();
            }
            return list;
        }

        public static int ExecuteNonQuery(string query, List<SqlParameter> paramter, string commandtype)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            try
            {
                con1.Close();
                con1.Open();
                int num = 0;
                SqlCommand command = new SqlCommand();
                command.Connection = con1;
                // Only the exact, case-sensitive "p" runs query as a stored procedure name. Any
                // other value, null included, runs it as text.
                if (commandtype == "p")
                {
                    command.CommandType = CommandType.StoredProcedure;
                }
                else
                {
                    command.CommandType = CommandType.Text;
                }
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }

                num = command.ExecuteNonQuery();


                con1.Close();
                return num;
            }
            catch (Exception ex)
            {
                con1.Close();
                throw ex;
            }
        }

        public static int ExecuteNonQuery(List<string> querys, List<SqlParameter> paramter, string commandtype)
        {
            // Same transaction, parameter and sum rules as the two-argument list overload, with
            // commandtype applied to every query.
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            SqlCommand command = new SqlCommand();
            if (commandtype == "p")
            {
                command.CommandType = CommandType.StoredProcedure;
            }
            else
            {
                command.CommandType = CommandType.Text;
            }
            SqlTransaction tran = null;
            try
            {
                con1.Close();
                con1.Open();
                command.Connection = con1;
                tran = con1.BeginTransaction();
                command.Transaction = tran;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                int num = 0;
                foreach (string q in querys)
                {
                    command.CommandText = q;

                    num += command.ExecuteNonQuery();
                }
                tran.Commit();

                command.Dispose();
                con1.Close();
                return num;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                con1.Close();
                throw ex;
            }
        }


        public static int ExecuteNonQuery(List<string> querys, List<SqlParameter> paramter, SqlConnection con, string commandtype)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            SqlCommand command = new SqlCommand();

            if (commandtype == "p")
            {
                command.CommandType = CommandType.StoredProcedure;
            }
            else
            {
                command.CommandType = CommandType.Text;
            }
            SqlTransaction tran = null;
            try
            {
                // As in the three-argument overload, the caller's connection is closed, reopened
                // and closed again, ending any transaction it held.
                con.Close();
                con.Open();
                command.Connection = con;
                tran = con.BeginTransaction();
                command.Transaction = tran;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                int num = 0;
                foreach (string q in querys)
                {
                    command.CommandText = q;

                    num += command.ExecuteNonQuery();
                }
                tran.Commit();

                command.Dispose();

                con.Close();
                return num;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                con1.Close();
                throw ex;
            }
        }




        public static DataTable GetCustomtable(string query, List<SqlParameter> paramter, string commandtype)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            DataTable dt = new DataTable();
            try
            {
                con1.Close();
                con1.Open();
                SqlCommand command = new SqlCommand();
                if (commandtype == "p")
                {
                    command.CommandType = CommandType.StoredProcedure;
                }
                else
                {
                    command.CommandType = CommandType.Text;
                }
                command.Connection = con1;
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);
                con1.Close();
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                con1.Close();
            }
            return dt;
        }

        public static List<string> GetCustomlist(string query, List<SqlParameter> paramter, string commandtype)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            List<string> list = new List<string>();

            DataTable dt = new DataTable();
            try
            {
                con1.Close();
                con1.Open();
                SqlCommand command = new SqlCommand();
                if (commandtype == "p")
                {
                    command.CommandType = CommandType.StoredProcedure;
                }
                else
                {
                    command.CommandType = CommandType.Text;
                }
                command.Connection = con1;
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dt);
                con1.Close();
                for (int i = 0; i < dt.Rows.Count; i++)
                {

                    list.Add(dt.Rows[i][0].ToString());
                }
            }
            catch (Exception ex) { throw ex; }
            finally
            {
                con1.Close();
            }
            return list;
        }

        public static string ExecuteScalar(string query, List<SqlParameter> paramter, string commandtype)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            try
            {
                con1.Close();
                con1.Open();
                SqlCommand command = new SqlCommand();
                command.Connection = con1;
                if (commandtype == "p")
                {
                    command.CommandType = CommandType.StoredProcedure;
                }
                else
                {
                    command.CommandType = CommandType.Text;
                }
                command.CommandText = query;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }

                // Returns the first column of the first row as text. The result is null when there
                // are no rows and an empty string when that value is DBNull.
                string returns = command.ExecuteScalar()?.ToString();


                con1.Close();
                return returns;
            }
            catch (Exception ex)
            {
                con1.Close();
                throw ex;
            }
        }


        public static string ExecuteScalar(List<string> querys, List<SqlParameter> paramter, string commandtype)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            SqlCommand command = new SqlCommand();
            if (commandtype == "p")
            {
                command.CommandType = CommandType.StoredProcedure;
            }
            else
            {
                command.CommandType = CommandType.Text;
            }
            SqlTransaction tran = null;
            try
            {
                con1.Close();
                con1.Open();
                command.Connection = con1;
                tran = con1.BeginTransaction();
                command.Transaction = tran;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                // Returns a report, not a single value: each query text followed by " affected N"
                // and "Rows", joined with no separator. Two queries give, e.g., "q1 affected
                // 2Rowsq2 affected 0Rows".
                string msg = "";
                foreach (string q in querys)
                {
                    command.CommandText = q;

                    msg = msg + q + " affected " + command.ExecuteNonQuery() + "Rows";
                }
                tran.Commit();

                command.Dispose();
                con1.Close();
                return msg;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                con1.Close();
                throw ex;
            }
        }


        public static string ExecuteScalar(List<string> querys, List<SqlParameter> paramter, SqlConnection con, string commandtype)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            SqlCommand command = new SqlCommand();

            if (commandtype == "p")
            {
                command.CommandType = CommandType.StoredProcedure;
            }
            else
            {
                command.CommandType = CommandType.Text;
            }
            SqlTransaction tran = null;
            try
            {
                // The caller's connection is closed and reopened, ending any transaction it held.
                con.Close();
                con.Open();
                command.Connection = con;
                tran = con.BeginTransaction();
                command.Transaction = tran;
                if (paramter != null)
                {
                    if (paramter.Count > 0)
                    {
                        command.Parameters.AddRange(paramter.ToArray());
                    }
                }
                string msg = "";
                foreach (string q in querys)
                {
                    command.CommandText = q;

                    msg = msg + q + " affected " + command.ExecuteNonQuery() + "Rows";
                }
                tran.Commit();

                command.Dispose();

                con.Close();
                return msg;
            }
            catch (Exception ex)
            {
                tran.Rollback();
                con1.Close();
                throw ex;
            }
        }


        /// <summary>
        /// bulk copy different tables
        /// </summary>
        /// <param name="dictionary"></param>
        public static string BulkCopy(Dictionary<string, DataTable> dictionary)
        {
            try
            {
                con1 = new SqlConnection(Sql_Connection_.ConnectionString);
                con1.Close();
                con1.Open();
                var transaction = con1.BeginTransaction();
                try
                {
                    // All tables are written in one transaction, so a failure in any table rolls
                    // back every table written before it. Each key is a destination table name.
                    // With no column mappings, columns match by ordinal position.
                    var bulkCopy = new SqlBulkCopy(
                       con1,
                       SqlBulkCopyOptions.Default,
                      transaction
                   );
                    foreach (KeyValuePair<string, DataTable> entry in dictionary)
                    {
                        bulkCopy.DestinationTableName = entry.Key;
                        bulkCopy.WriteToServer(entry.Value);
                    }
                    transaction.Commit();
                    con1.Close();
                    // Returned only after the commit succeeds.
                    return "Data Saved";
                }
                catch (Exception esx)
                {
                    transaction.Rollback();
                    con1.Close();
                    throw esx;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }





        /// <summary>
        /// bulk copy same table 
        /// </summary>
        /// <param name="_DataTable"></param>
        /// <param name="table"></param>
        public static void BulkCopy(DataTable _DataTable, string table)
        {
            con1 = new SqlConnection(Sql_Connection_.ConnectionString);
            try
            {
                con1.Close();
                con1.Open();
                var bulk = new SqlBulkCopy(con1);
                bulk.DestinationTableName = table;
                bulk.WriteToServer(_DataTable);
                con1.Close();
                // On success the caller's table is emptied, keeping its columns. On failure it
                // keeps its rows.
                _DataTable.Clear();
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                con1.Close();
            }
        }


    }

}
