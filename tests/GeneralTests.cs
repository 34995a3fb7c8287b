using System;
using System.Data;
using System.Security.Cryptography;
using Velnetec.Lib.Data;
using Velnetec.Lib.General;
using Xunit;

namespace QFEM.Tests
{
    public class GlobalToolsTests
    {
        /// <summary>
        /// Returns a row that is already accepted, so its state starts as Unchanged rather than
        /// Added.
        /// </summary>
        static DataRow NewUnchangedRow(out DataTable table)
        {
            table = new DataTable();
            table.Columns.Add("Id", typeof(int));
            DataRow row = table.Rows.Add(1);
            table.AcceptChanges();
            return row;
        }

        [Fact]
        public void AssignDataRowState_MovesRowsBetweenStates()
        {
            DataRow row = NewUnchangedRow(out _);
            Assert.True(GlobalTools.AssignDataRowStateFromDataStateType(row, QDataStateType.Modified));
            Assert.Equal(DataRowState.Modified, row.RowState);

            // Modified -> New goes through AcceptChanges first
            Assert.True(GlobalTools.AssignDataRowStateFromDataStateType(row, QDataStateType.New));
            Assert.Equal(DataRowState.Added, row.RowState);

            // MarkDeleted wins over the other flags
            Assert.True(GlobalTools.AssignDataRowStateFromDataStateType(row, QDataStateType.MarkDeleted | QDataStateType.New));
            Assert.Equal(DataRowState.Deleted, row.RowState);

            // Deleted -> Unchanged through RejectChanges
            Assert.True(GlobalTools.AssignDataRowStateFromDataStateType(row, QDataStateType.Unchanged));
            Assert.Equal(DataRowState.Unchanged, row.RowState);

            // Undefined leaves the row as it is; a null row gives false
            Assert.True(GlobalTools.AssignDataRowStateFromDataStateType(row, QDataStateType.Undefined));
            Assert.Equal(DataRowState.Unchanged, row.RowState);
            Assert.False(GlobalTools.AssignDataRowStateFromDataStateType(null, QDataStateType.New));
        }

        /// <summary>
        /// Equal strings give 0. 1.10 beats 1.9, so segments compare as numbers, not text. With
        /// equal leading segments the longer version is greater. Empty or blank strings rank below
        /// any version. Letters compare without regard to case.
        /// </summary>
        [Theory]
        [InlineData("1.2", "1.2", 0)]
        [InlineData("1.2", "1.3", -1)]
        [InlineData("1.2.0", "1.2", 1)]
        [InlineData("", "1.0", -1)]
        [InlineData("1.0", " ", 1)]
        [InlineData("A.b", "a.B", 0)]
        [InlineData("1.10", "1.9", 1)]
        public void VersionCompare_ComparesSegmentsThenLength(string v1, string v2, int expected)
        {
            Assert.Equal(expected, GlobalTools.VersionCompare(v1, v2, GlobalTools.VersionDefaultSeparator));
        }

        [Fact]
        public void TypeToSqlDbType_MapsClrAndNullableTypes()
        {
            Assert.Equal(SqlDbType.Int, GlobalTools.TypeToSqlDbType(typeof(int)));
            // A nullable type maps through its underlying type; bool? is expected as SmallInt.
            Assert.Equal(SqlDbType.SmallInt, GlobalTools.TypeToSqlDbType(typeof(bool?)));
            Assert.Equal(SqlDbType.VarChar, GlobalTools.TypeToSqlDbType(typeof(string)));
        }

        [Fact]
        public void CopyObjectByValue_CopiesReferenceTypesDeeply()
        {
            var original = new System.Collections.Generic.List<string> { "a" };
            // Adding to the copy must leave the original list untouched, which a copied reference
            // would not.
            var copy = (System.Collections.Generic.List<string>)GlobalTools.CopyObjectByValue(original);
            copy.Add("b");
            Assert.Equal(new[] { "a" }, original);
            Assert.Equal(new[] { "a", "b" }, copy);
        }

        [Fact]
        public void GetDateTimeId_TellsHoursAndMinutesApartButNotSeconds()
        {
            // 10:00:05.100 and 10:00:40.900 give the same id while 10:00 and 11:30 do not, so the
            // id changes with the minute but ignores seconds and milliseconds.
            Assert.NotEqual(GlobalTools.GetDateTimeId(new DateTime(2024, 3, 5, 10, 0, 0)), GlobalTools.GetDateTimeId(new DateTime(2024, 3, 5, 11, 30, 0)));
            Assert.Equal(GlobalTools.GetDateTimeId(new DateTime(2024, 3, 5, 10, 0, 5, 100)), GlobalTools.GetDateTimeId(new DateTime(2024, 3, 5, 10, 0, 40, 900)));
        }

        [Fact]
        public void GetDateIntervalMonths_IncludesBothEndsAcrossYears()
        {
            // 15 Nov 2023 to 3 Feb 2024 spans Nov, Dec, Jan and Feb, both partial end months
            // included, and the last ends on 29 Feb because 2024 is a leap year; a start after the
            // end gives an empty list.
            var months = GlobalTools.GetDateIntervalMonths(new DateTime(2023, 11, 15), new DateTime(2024, 2, 3));
            Assert.Equal(4, months.Count);
            Assert.Equal("Nov", months[0].ShortDescription);
            Assert.Equal(2024, months[3].Year);
            Assert.Equal(new DateTime(2024, 2, 29), months[3].DateEnd);
            Assert.Empty(GlobalTools.GetDateIntervalMonths(new DateTime(2024, 2, 1), new DateTime(2024, 1, 1)));
        }

        [Fact]
        public void ConnectionStringHelpers_RoundTrip()
        {
            // Each getter must return exactly what CreateStringConnection was given, including the
            // backslash in the server name.
            string s = GlobalTools.CreateStringConnection("srv\\inst", false, "sa", "pw", "Db1");
            Assert.Equal("srv\\inst", GlobalTools.GetServerNameFromStringConnection(s));
            Assert.False(GlobalTools.GetIntegrSecFromStringConnection(s));
            Assert.Equal("sa", GlobalTools.GetUserNameFromStringConnection(s));
            Assert.Equal("pw", GlobalTools.GetPasswordFromStringConnection(s));
            Assert.Equal("Db1", GlobalTools.GetDatabaseNameFromStringConnection(s));
            Assert.True(GlobalTools.GetIntegrSecFromStringConnection(GlobalTools.CreateStringConnection("srv", true, "", "", "Db1")));
            // A blank string gives an empty server name rather than an exception.
            Assert.Equal("", GlobalTools.GetServerNameFromStringConnection("  "));
        }
    }

    public class ManageStringHelperTests
    {
        [Fact]
        public void TransformStringAES_RoundTripsAndFailsWithWrongKey()
        {
            // The two encryptions of the same text must differ, yet each must decrypt with the
            // same key, accented letters included.
            string cipher = ManageStringHelper.TransformStringAES("segreto è qui", "chiave");
            Assert.NotEqual("segreto è qui", cipher);
            Assert.NotEqual(cipher, ManageStringHelper.TransformStringAES("segreto è qui", "chiave"));
            Assert.Equal("segreto è qui", ManageStringHelper.ReTransformStringAES(cipher, "chiave"));

            // A wrong key may either throw CryptographicException or yield other text; the test
            // accepts both, as long as the plain text is not recovered.
            string wrong = null;
            try { wrong = ManageStringHelper.ReTransformStringAES(cipher, "altra"); }
            catch (CryptographicException) { }
            Assert.NotEqual("segreto è qui", wrong);

            // An empty key returns the input unchanged.
            Assert.Equal("testo", ManageStringHelper.TransformStringAES("testo", ""));
        }
    }

    public class QConnectionDBTests
    {
        /// <summary>
        /// Each string lacks one of Data Source, User ID, Password or Initial Catalog, and Connect
        /// must return false for every one of them.
        /// </summary>
        [Theory]
        [InlineData("User ID=sa;Password=pw;Initial Catalog=Db")]
        [InlineData("Data Source=127.0.0.1;Password=pw;Initial Catalog=Db")]
        [InlineData("Data Source=127.0.0.1;User ID=sa;Initial Catalog=Db")]
        [InlineData("Data Source=127.0.0.1;User ID=sa;Password=pw")]
        public void Connect_RefusesIncompleteStrings(string conn)
        {
            using (var db = new QConnectionDB())
                Assert.False(db.Connect(conn));
        }

        [Fact]
        public void Connect_UnreachableServerGivesFalse()
        {
            using (var db = new QConnectionDB())
            {
                db.IsDBRequired = false;
                // Port 9 with a 2-second timeout makes the attempt fail quickly even with
                // IsDBRequired off, and StringConnection must then be left empty.
                Assert.False(db.Connect("Data Source=127.0.0.1,9;Integrated Security=true;Connect Timeout=2"));
                Assert.Equal("", db.StringConnection);
            }
        }
    }
}
