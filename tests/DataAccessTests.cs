/*
 * Exercises DataAccess against a live SQL Server database: configuration, connection handling,
 * parameter building, stored procedure calls with outputs and result sets, and plain SQL text.
 * Each test makes its own DataAccess, adds parameters and then runs a call. Tests that expect
 * failure check that the error surfaces as a plain Exception carrying the server's message. Many
 * tests read back through the EchoParams procedure, which returns one row of its parameters in the
 * fixed order Text, Int, Big, Dec, Real, Float, When, Id, Obj, Flag. Position in that row, not the
 * order of adding, decides where a value lands.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Access.Tests
{
    /// <summary>
    /// Runs against the SQL Server stand-in that run.sh starts with schema.sql.
    /// </summary>
    public class DataAccessTests
    {
        private static object[] Echo(DataAccess da)
        {
            DataTable dt = new DataTable();
            da.ExecuteProcedure("EchoParams", ref dt);
            // Only the first row is read, since the procedure returns a single row of its
            // parameters.
            return dt.Rows[0].ItemArray;
        }

        [Fact]
        public void ConfigGivesTheAppSettings()
        {
            Assert.Contains("Data Source=", Config.DBSQLServer);
            // LogDataBase is expected to be absent from the app settings, so the property yields
            // null.
            Assert.Null(Config.LogDataBase);
        }

        [Fact]
        public void ConnectionReopensAndTakesANewString()
        {
            DataAccess da = new DataAccess();
            // GetInstance returns one shared object, while new DataAccess gives a separate one
            // whose connection the test can change without touching the shared instance.
            Assert.Same(DataAccess.GetInstance(), DataAccess.GetInstance());
            da.openConnection();
            Assert.Equal(ConnectionState.Open, da.myConn.State);
            da.closeConnection();
            // The same object must be able to reopen after a close.
            da.openConnection();
            Assert.Equal(ConnectionState.Open, da.myConn.State);
            da.closeConnection();

            SqlConnectionStringBuilder unreachable = new SqlConnectionStringBuilder(Config.DBSQLServer);
            // Keeps the host but points at port 1 with a one-second timeout, so the open fails
            // quickly instead of waiting out the default timeout.
            unreachable.DataSource = unreachable.DataSource.Split(',')[0] + ",1";
            unreachable.ConnectTimeout = 1;
            da.setConn(unreachable.ConnectionString);
            Assert.Equal(unreachable.ConnectionString, da.GetConnection().ConnectionString);
            // Assert.Throws matches the exact type, so the failure must arrive wrapped in
            // System.Exception, not as a SqlException.
            Exception e = Assert.Throws<Exception>(() => da.openConnection());
            Assert.NotEmpty(e.Message);
        }

        [Fact]
        public void EmptyValuesAreSkippedSoDefaultsApply()
        {
            DataAccess da = new DataAccess();
            da.AddParameter("Text", "");
            da.AddParameter("Int", 0);
            da.AddParameter("Big", 0L);
            da.AddParameter("Dec", 0m);
            // A second Dec is added: both the zero and decimal.MinValue are skipped, so neither
            // reaches the procedure.
            da.AddParameter("Dec", decimal.MinValue);
            da.AddParameter("Real", 0f);
            da.AddParameter("Float", 0d);
            da.AddParameter("When", new DateTime(1753, 1, 1));
            da.AddParameter("Id", Guid.Empty);
            da.AddParameter("Obj", (object)null);
            da.AddParameter("Flag", false);
            // Each skipped parameter falls back to the procedure's default and echoes as DBNull.
            // Empty text, zeros, the minimum decimal and the 1753-01-01 date all count as unset.
            // The bool is the exception: false is still sent and echoes as 0.
            object n = DBNull.Value;
            Assert.Equal(new object[] { n, n, n, n, n, n, n, n, n, 0 }, Echo(da));
        }

        [Fact]
        public void SetValuesReachTheProcedure()
        {
            DataAccess da = new DataAccess();
            Guid id = Guid.NewGuid();
            da.AddParameter("Text", "pen");
            da.AddParameter("Int", 5);
            da.AddParameter("Big", 9999999999L);
            da.AddParameter("Dec", 1.25m);
            da.AddParameter("Real", 1.5f);
            da.AddParameter("Float", 2.5);
            da.AddParameter("When", new DateTime(1753, 1, 2, 3, 4, 5));
            da.AddParameter("Id", id);
            da.AddParameter("Obj", (object)"obj");
            da.AddParameter("Flag", true);
            // The procedure hands the decimal, the date and the id back as text, which is why
            // those expected values are strings.
            Assert.Equal(new object[] { "pen", 5, 9999999999L, "1.25", 1.5, 2.5, "1753-01-02 03:04:05", id.ToString(), "obj", 1 }, Echo(da));
        }

        [Fact]
        public void AddParamFormsNameWithOrWithoutAt()
        {
            DataAccess da = new DataAccess();
            da.AddParam("Text", "a");
            da.AddParam("@Int", 2);
            da.AddParamIfNotNull("Big", null);
            da.AddParamIfNotNull("@Obj", "b");
            da.AddSqlParam("Float", 3.5, ParameterDirection.Input);
            da.AddSqlParam("@Real", 4.5f, ParameterDirection.Input);
            da.AddParam(new SqlParameter("@Flag", true));
            object n = DBNull.Value;
            // Big was null and is skipped. Float and Real land in procedure order although they
            // were added the other way round. A ready-made SqlParameter keeps its given name.
            Assert.Equal(new object[] { "a", 2, n, n, 4.5, 3.5, n, n, "b", 1 }, Echo(da));

            da.AddParam("Text", "gone");
            da.ClearParam();
            // ClearParam removed Text, so the procedure sees its default.
            Assert.Equal(DBNull.Value, Echo(da)[0]);
        }

        [Fact]
        public void ProcedureOutputsComeBack()
        {
            DataAccess da = new DataAccess();
            int code = 0;
            da.AddParam("In", 21);
            da.ExecuteProcedure("SetCode", ref code);
            // SetCode's output for In = 21 is 42, written into code through the ref argument.
            Assert.Equal(42, code);

            string text = "Bob";
            // text is both the input sent as @Name, sized 50, and the place the output is written
            // back to.
            da.ExecuteProcedure("Greet", ref text, "@Name", 50);
            Assert.Equal("Hello Bob", text);

            int id = 0;
            da.AddParam("Name", "Cup");
            da.ExecuteProcedureReturnIditity("AddItem", ref id);
            string name = null;
            da.AddParam("Id", id);
            // The identity from AddItem feeds ItemName, whose result comes back as a string
            // through the same ref overload.
            da.ExecuteProcedureReturnIditity("ItemName", ref name);
            Assert.Equal("Cup", name);

            object[] outputs = new object[2];
            da.AddSqlParam("A", 0, ParameterDirection.Output);
            da.AddSqlParam("Skip", 0, ParameterDirection.InputOutput);
            da.AddSqlParam("B", 0, ParameterDirection.Output);
            da.ExecuteProcedure("Pair", ref outputs);
            // Only the Output-direction parameters fill the array, in order. The InputOutput one
            // is passed over, so the two slots get 7 and 9.
            Assert.Equal(new object[] { 7, 9 }, outputs);
            // Drops the parameters added for Pair so they are not sent along with Rename.
            da.ClearParam();

            string info = "Lid";
            int outputId = id;
            Assert.Equal(5, da.ExecProc("Rename", ref info, ref outputId));
            Assert.Equal("renamed Lid", info);
            // ExecProc returns the procedure's code, 5, and writes both ref values back: the text
            // becomes "renamed Lid" and the id rises by 100. The query below confirms the item
            // took the input text as its name.
            Assert.Equal(id + 100, outputId);
            da.AddParam("Id", id);
            Assert.Equal("Lid", da.ExecuteScalar("SELECT Name FROM Item WHERE Id = @Id"));
        }

        [Fact]
        public void ProcedureResultsAreRead()
        {
            DataAccess da = new DataAccess();
            da.AddParam("Id", 1);
            da.AddParam("Price", 2.75m);
            // Sets item 1's price to 2.75, which the DataTable read below checks.
            da.ExecuteProcedure("SetPrice");

            object scalar = null;
            da.AddParam("Id", 1);
            // The object overload yields a single value, Pen here, rather than the whole row.
            da.ExecuteProcedure("ItemById", ref scalar);
            Assert.Equal("Pen", scalar);

            DataTable dt = new DataTable();
            da.AddParam("Id", 1);
            da.ExecuteProcedure("ItemById", ref dt);
            Assert.Equal(2.75m, dt.Rows[0]["Price"]);

            DataSet ds = new DataSet();
            da.ExecuteProcedure("ListItems", ref ds);
            Assert.Equal(2, ds.Tables.Count);
            int code = 0;
            ds = new DataSet();
            da.ExecuteProcedure("ListItems", ref code, ref ds);
            Assert.Equal(3, code);
            // The int overload fills the DataSet as well; the second table's Total matches the
            // first table's row count.
            Assert.Equal(ds.Tables[0].Rows.Count, ds.Tables[1].Rows[0]["Total"]);

            SqlDataReader dr = null;
            da.AddParam("Id", 1);
            da.ExecuteProcedure("ItemById", ref dr);
            Assert.True(dr.Read());
            Assert.Equal("Pen", dr["Name"]);
            // The reader is still open after the call, so the test closes it.
            dr.Close();
        }

        [Fact]
        public void MissingParameterFailsWithTheServerMessage()
        {
            DataAccess da = new DataAccess();
            Exception e = Assert.Throws<Exception>(() => da.ExecuteProcedure("AddItem"));
            Assert.Contains("Procedure or function 'AddItem' expects parameter '@Name', which was not supplied.", e.Message);
            // A null value is sent as the default, which AddItem's @Name lacks.
            da.AddParam("Name", null);
            e = Assert.Throws<Exception>(() => da.ExecuteProcedure("AddItem"));
            Assert.Contains("expects parameter '@Name'", e.Message);
        }

        [Fact]
        public void SqlTextRunsWithTheParametersLeftOnTheCommand()
        {
            DataAccess da = new DataAccess();
            // Empties the table first so that the row counts below start from zero.
            da.ExecuteSQL("DELETE FROM Note");
            da.AddParam("Body", "one");
            da.ExecuteSQL("INSERT INTO Note (Body) VALUES (@Body)");
            int rows = 0;
            da.ExecuteSQL("INSERT INTO Note (Body) VALUES (@Body)", ref rows);
            // The ref int overload reports rows affected. @Body is still on the command from the
            // AddParam above, so both inserts reuse it.
            Assert.Equal(1, rows);
            da.ClearParam();
            da.ExecuteSQL("UPDATE Note SET Body = Body || '!'", ref rows);
            Assert.Equal(2, rows);
            Assert.Equal(2, da.ExecuteScalar("SELECT COUNT(*) FROM Note"));

            DataTable dt = new DataTable();
            da.ExecuteSQL("SELECT Body FROM Note", ref dt);
            // Rows[1] is the second insert, now suffixed by the update.
            Assert.Equal("one!", dt.Rows[1]["Body"]);
            DataSet ds = new DataSet();
            da.ExecuteSQL("SELECT Id FROM Note; SELECT Body FROM Note", ref ds);
            Assert.Equal(2, ds.Tables.Count);
            SqlDataReader dr = null;
            da.ExecuteSQL("SELECT Body FROM Note", ref dr);
            Assert.True(dr.Read());
            dr.Close();

            SqlCommand command = new SqlCommand("SELECT Body FROM Note WHERE Id = @Id");
            command.Parameters.AddWithValue("@Id", ds.Tables[0].Rows[0]["Id"]);
            // ExecuteSqlCommand runs a command built by the caller, with its own parameters, and
            // returns the results as a DataSet.
            Assert.Equal("one!", da.ExecuteSqlCommand(command).Tables[0].Rows[0]["Body"]);
        }

        [Fact]
        public void BadStatementFailsWithTheServerMessage()
        {
            Exception e = Assert.Throws<Exception>(() => new DataAccess().ExecuteSQL("SELEC 1"));
            // The wrapped Exception carries the server's parse error text.
            Assert.Contains("syntax error", e.Message);
        }
    }
}
