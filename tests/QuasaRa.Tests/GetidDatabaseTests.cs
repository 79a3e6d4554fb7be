using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Threading.Tasks;
using Xunit;

namespace QuasaRa.Tests
{
    public class GetidDatabaseTests
    {
        public GetidDatabaseTests()
        {
            // All connections share one database file, so each test creates a table under a name
            // no other test uses.
            StandIn.Start();
        }

        [Fact]
        public void EncryptedRowsComeBackDecryptedButThePlainColumns()
        {
            Getid.ExecuteNonQuery("CREATE TABLE Customer (ID INT, NAME NVARCHAR(400), CITY NVARCHAR(400))", null);
            Getid.ExecuteNonQuery("insert into Customer values(1, @NAME, @CITY)", new List<SqlParameter> { new SqlParameter("@NAME", EN.Encrypt("Asha")), new SqlParameter("@CITY", EN.Encrypt("Pune")) });

            // ID is listed as plain and so is not decrypted, while NAME and CITY are. The list
            // says "id" for column ID, so the names match regardless of case.
            DataTable table = Getid.GetCustomtable("select ID, NAME, CITY from Customer where ID = @ID", new List<string> { "id" }, new List<SqlParameter> { new SqlParameter("@ID", 1) });

            Assert.Equal("1", table.Rows[0]["ID"].ToString());
            Assert.Equal("Asha", table.Rows[0]["NAME"]);
            Assert.Equal("Pune", table.Rows[0]["CITY"]);
            Assert.Equal(new List<string> { "Asha" }, Getid.GetCustomlist("select NAME from Customer", null, (List<SqlParameter>)null));
            Assert.Equal(new List<string> { "1" }, Getid.GetCustomlist("select ID from Customer", new List<string> { "id" }, null));
        }

        [Fact]
        public void StatementsScalarsAndReadsAsStored()
        {
            Getid.ExecuteNonQuery("CREATE TABLE Product (ID INT, NAME NVARCHAR(50), PRICE REAL)", null);

            // Two statements in one call: the count is the sum of the rows both inserts add, 1 + 1
            // = 2.
            Assert.Equal(2, Getid.ExecuteNonQuery("insert into Product values(1, @NAME, @PRICE); insert into Product values(2, 'Ink', 4)", new List<SqlParameter> { new SqlParameter("@NAME", "Pen"), new SqlParameter("@PRICE", 2.5) }));
            Assert.Equal(1, Getid.ExecuteNonQuery("update Product set PRICE = 3 where ID = @ID", new List<SqlParameter> { new SqlParameter("@ID", 1) }, "t"));
            DataTable table = Getid.GetCustomtable("select NAME, PRICE from Product order by ID", null);
            Assert.Equal("Pen", table.Rows[0]["NAME"]);
            // PRICE is REAL, so it comes back as the double 3.0.
            Assert.Equal(3.0, table.Rows[0]["PRICE"]);
            Assert.Equal(new List<string> { "Pen", "Ink" }, Getid.GetCustomlist("select NAME from Product order by ID", null));
            Assert.Equal("2", Getid.ExecuteScalar("select count(*) from Product", null, "t"));
            // No matching row gives null, not an empty string.
            Assert.Null(Getid.ExecuteScalar("select NAME from Product where ID = 9", null, "t"));
            // Forty reads run at once, to check that concurrent calls each get their own result.
            Parallel.For(0, 40, i => Assert.Equal("Pen", Getid.GetCustomlist("select NAME from Product where ID = 1", null)[0]));
        }

        [Fact]
        public void StoredProceduresRunThroughThePForms()
        {
            Getid.ExecuteNonQuery("CREATE TABLE Orders (ID INT, ITEM NVARCHAR(50))", null);
            Getid.ExecuteNonQuery("CREATE PROCEDURE AddOrder @ID INT, @ITEM NVARCHAR(50) AS insert into Orders values(@ID, @ITEM)", null);
            Getid.ExecuteNonQuery("CREATE PROCEDURE OrdersAfter @ID INT AS select ITEM from Orders where ID > @ID order by ID", null);

            Assert.Equal(1, Getid.ExecuteNonQuery("AddOrder", new List<SqlParameter> { new SqlParameter("@ID", 1), new SqlParameter("@ITEM", "Tea") }, "p"));
            Assert.Equal(2, Getid.ExecuteNonQuery(new List<string> { "AddOrder" }, new List<SqlParameter> { new SqlParameter("@ID", 2), new SqlParameter("@ITEM", "Coffee") }, "p")
                + Getid.ExecuteNonQuery(new List<string> { "AddOrder" }, new List<SqlParameter> { new SqlParameter("@ID", 3), new SqlParameter("@ITEM", "Milk") }, "p"));
            DataTable table = Getid.GetCustomtable("OrdersAfter", new List<SqlParameter> { new SqlParameter("@ID", 1) }, "p");
            Assert.Equal(new[] { "Coffee", "Milk" }, new[] { table.Rows[0][0], table.Rows[1][0] });
            Assert.Throws<SqlException>(() => Getid.GetCustomtable("NoSuchProcedure", null, "p"));
        }

        [Fact]
        public void ListFormsCommitAllStatementsOrNone()
        {
            Getid.ExecuteNonQuery("CREATE TABLE Ledger (ID INT, AMOUNT INT)", null);

            // One parameter list serves every statement, so both inserts bind @AMOUNT to 5.
            Assert.Equal(2, Getid.ExecuteNonQuery(new List<string> { "insert into Ledger values(1, @AMOUNT)", "insert into Ledger values(2, @AMOUNT)" }, new List<SqlParameter> { new SqlParameter("@AMOUNT", 5) }));
            using (SqlConnection con = new SqlConnection(Sql_Connection_.ConnectionString))
            {
                Assert.Equal(1, Getid.ExecuteNonQuery(new List<string> { "insert into Ledger values(3, 7)" }, null, con));
            }
            // The second statement fails, so the insert of ID 4 is undone as well, leaving IDs 1
            // to 3.
            Assert.Throws<SqlException>(() => Getid.ExecuteNonQuery(new List<string> { "insert into Ledger values(4, 1)", "insert into NoSuchTable values(1)" }, null));
            Assert.Equal(new List<string> { "1", "2", "3" }, Getid.GetCustomlist("select ID from Ledger order by ID", null));
            // With a statement list and "t", the result is a message naming the statement and its
            // count, not a column value.
            Assert.Equal("delete from Ledger where ID = 3 affected 1Rows", Getid.ExecuteScalar(new List<string> { "delete from Ledger where ID = 3" }, null, "t"));
        }

        [Fact]
        public void StatementOnAMissingTableThrows()
        {
            Assert.Throws<SqlException>(() => Getid.GetCustomtable("select * from NoSuchTable", null));
        }

        [Fact]
        public void BulkCopyStoresEveryRowAndClearsTheTable()
        {
            Getid.ExecuteNonQuery("CREATE TABLE Users (ID NVARCHAR(20), AGE INT, NOTE NTEXT)", null);
            DataTable users = new DataTable();
            users.Columns.Add("ID", typeof(string));
            users.Columns.Add("AGE", typeof(int));
            users.Columns.Add("NOTE", typeof(string));
            // 5000 characters are 10,000 bytes in UTF-16. That is more than one packet at
            // SqlClient's default size of 8000 bytes, so this row arrives split across packets.
            users.Rows.Add("U1", 30, new string('x', 5000));
            users.Rows.Add("U2", DBNull.Value, "short");

            Getid.BulkCopy(users, "Users");

            // BulkCopy empties the source DataTable once its rows are stored.
            Assert.Empty(users.Rows);
            DataTable stored = Getid.GetCustomtable("select ID, AGE, NOTE from Users order by ID", null);
            Assert.Equal(new object[] { "U1", 30L, new string('x', 5000) }, stored.Rows[0].ItemArray);
            Assert.Equal(new object[] { "U2", DBNull.Value, "short" }, stored.Rows[1].ItemArray);
        }

        [Fact]
        public void BulkCopyOfSeveralTablesIsAllOrNothing()
        {
            Getid.ExecuteNonQuery("CREATE TABLE City (NAME NVARCHAR(50)); CREATE TABLE Town (NAME NVARCHAR(50))", null);

            // The "dbo." prefix is accepted, and a call where every table copies returns "Data
            // Saved".
            Assert.Equal("Data Saved", Getid.BulkCopy(new Dictionary<string, DataTable> { { "City", Names("Pune") }, { "dbo.Town", Names("Wai") } }));
            // NoSuchTable makes the whole call throw, so the Goa row in City is not kept either.
            Assert.Throws<InvalidOperationException>(() => Getid.BulkCopy(new Dictionary<string, DataTable> { { "City", Names("Goa") }, { "NoSuchTable", Names("Ooty") } }));
            Assert.Equal(new List<string> { "Pune" }, Getid.GetCustomlist("select NAME from City", null));
            Assert.Equal(new List<string> { "Wai" }, Getid.GetCustomlist("select NAME from Town", null));
        }

        private static DataTable Names(string name)
        {
            DataTable table = new DataTable();
            table.Columns.Add("NAME", typeof(string));
            table.Rows.Add(name);
            return table;
        }
    }
}
