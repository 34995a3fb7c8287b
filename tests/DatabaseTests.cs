/*
 * Runs QConnectionDB against a live SQL Server whose address comes from QFEM_SQL_SERVER, with
 * credentials from QFEM_SQL_USER and QFEM_SQL_PASSWORD. Each connection string is built by
 * ConnectionString, so a test can compare the string QConnectionDB stores with exactly what it
 * passed. The round-trip test creates a table, fills it through SetSelectCommand plus
 * FillDataTable, then edits the rows. It writes them back with the insert, update and delete
 * commands through UpdateDB, and finally reopens a second connection to confirm the server holds
 * the changes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Velnetec.Lib.Data;
using Xunit;

namespace QFEM.Tests
{
    /// <summary>
    /// QConnectionDB against the stand-in SQL Server that .ci/run starts on 127.0.0.1 (stubs/tds_server.py).
    /// </summary>
    public class QConnectionDBServerTests
    {
        readonly string server = Environment.GetEnvironmentVariable("QFEM_SQL_SERVER");
        /// <summary>
        /// A GUID in N format is 32 hex digits with no dashes, and the leading letter makes the
        /// name start with a letter; xUnit builds a new instance for each test, so each test gets
        /// its own catalog name.
        /// </summary>
        readonly string catalog = "t" + Guid.NewGuid().ToString("N");

        public QConnectionDBServerTests()
        {
            // Throwing here fails every test of the class up front with this message rather than
            // with a connection error later.
            if (string.IsNullOrEmpty(server))
                throw new InvalidOperationException("QFEM_SQL_SERVER is not set: start the stand-in SQL Server as .ci/run does.");
        }

        /// <summary>
        /// A null catalog leaves Initial Catalog out entirely, and a null password falls back to
        /// QFEM_SQL_PASSWORD; the keys come in a fixed order, so the result can be compared as an
        /// exact string.
        /// </summary>
        string ConnectionString(string catalog, string password = null)
        {
            return "Data Source=" + server + ";User ID=" + Environment.GetEnvironmentVariable("QFEM_SQL_USER") + ";Password="
                + (password ?? Environment.GetEnvironmentVariable("QFEM_SQL_PASSWORD")) + (catalog == null ? "" : ";Initial Catalog=" + catalog);
        }

        QConnectionDB Open()
        {
            var db = new QConnectionDB();
            // Asserting inside the helper stops the calling test right here if the connection
            // fails, before any command runs.
            Assert.True(db.Connect(ConnectionString(catalog)));
            return db;
        }

        static List<SqlParameter> Parameters(params SqlParameter[] parameters) { return parameters.ToList(); }

        [Fact]
        public void Connect_WithAndWithoutCatalog()
        {
            using (var db = Open())
                Assert.Equal(ConnectionString(catalog), db.StringConnection);
            // IsDBRequired = false lets a string without Initial Catalog connect, while the third
            // case expects a password other than the configured one to give false rather than
            // throw.
            using (var db = new QConnectionDB { IsDBRequired = false })
                Assert.True(db.Connect(ConnectionString(null)));
            using (var db = new QConnectionDB())
                Assert.False(db.Connect(ConnectionString(catalog, "sbagliata")));
        }

        [Fact]
        public void FillAndUpdate_ReadAndWriteRowsBack()
        {
            using (var db = Open())
            {
                // DDL and INSERT go through the select path too; a statement with no result set
                // still has to make FillDataTable return true.
                db.SetSelectCommand("CREATE TABLE Clienti (Id int PRIMARY KEY, Nome nvarchar(50))");
                Assert.True(db.FillDataTable(new DataTable()));
                db.SetSelectCommand("INSERT INTO Clienti VALUES (1, 'Alfa'), (2, 'Beta'), (3, 'Gamma')");
                Assert.True(db.FillDataTable(new DataTable()));

                var table = new DataTable();
                db.SetSelectCommand("SELECT Id, Nome FROM Clienti ORDER BY Id");
                Assert.True(db.FillDataTable(table));
                Assert.Equal(new[] { "Alfa", "Beta", "Gamma" }, table.Rows.Cast<DataRow>().Select(r => (string)r["Nome"]));
                Assert.Equal(typeof(int), table.Columns["Id"].DataType);

                // Three pending changes of different kinds (row 4 Added, row 1 Modified, row 2
                // Deleted) make UpdateDB pick the insert, update and delete command in turn.
                table.Rows.Add(4, "Delta");
                table.Rows[0]["Nome"] = "Alfa srl";
                table.Rows[1].Delete();
                db.SetInsertCommand("INSERT INTO Clienti (Id, Nome) VALUES (@Id, @Nome)",
                    Parameters(new SqlParameter("@Id", SqlDbType.Int, 0, "Id"), new SqlParameter("@Nome", SqlDbType.NVarChar, 50, "Nome")));
                db.SetUpdateCommand("UPDATE Clienti SET Nome = @Nome WHERE Id = @Id",
                    Parameters(new SqlParameter("@Id", SqlDbType.Int, 0, "Id"), new SqlParameter("@Nome", SqlDbType.VarChar, 50, "Nome")));
                // A deleted row has no Current version, so this parameter reads Id from the
                // Original version.
                var deleteId = new SqlParameter("@Id", SqlDbType.Int, 0, "Id") { SourceVersion = DataRowVersion.Original };
                db.SetDeleteCommand("DELETE FROM Clienti WHERE Id = @Id", Parameters(deleteId));
                db.UpdateDB(table);
                // The test expects the changes to be accepted after the write, which turns the
                // modified row back to Unchanged.
                Assert.Equal(DataRowState.Unchanged, table.Rows[0].RowState);
            }

            // A fresh connection rereads the table, so the check sees what the server stored: ids
            // 1, 3 and 4, with 1 renamed and 2 gone.
            using (var db = Open())
            {
                var table = new DataTable();
                db.SetSelectCommand("SELECT Id, Nome FROM Clienti WHERE Id >= @min ORDER BY Id", Parameters(new SqlParameter("@min", 1)));
                Assert.True(db.FillDataTable(table));
                Assert.Equal(new[] { "1 Alfa srl", "3 Gamma", "4 Delta" }, table.Rows.Cast<DataRow>().Select(r => r["Id"] + " " + r["Nome"]));

                // A query on a table that does not exist must give false, not an exception.
                db.SetSelectCommand("SELECT Nome FROM Manca");
                Assert.False(db.FillDataTable(new DataTable()));
            }
        }
    }
}
