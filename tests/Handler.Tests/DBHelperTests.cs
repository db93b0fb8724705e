using System.Data;
using System.Data.SqlClient;
using Handler_YH;
using Xunit;

namespace Handler.Tests
{
    [Collection("sqlserver")]
    public class DBHelperTests
    {
        public DBHelperTests(SqlServerStandIn server)
        {
        }

        [Fact]
        public void StoresAndReadsRows()
        {
            DBHelper.NoneQuery("CREATE TABLE device (id int, name nvarchar(50))");
            Assert.Equal(1, DBHelper.NoneQuery("INSERT INTO device VALUES (@id, @name)", new[] { new SqlParameter("@id", 1), new SqlParameter("@name", "冷却泵") }));
            // One statement that inserts two rows is expected to report 2 affected rows.
            Assert.Equal(2, DBHelper.NoneQuery("INSERT INTO device VALUES (2, 'pump'), (3, NULL)"));

            // Two SELECTs in one batch come back as two tables in the same DataSet.
            DataSet set = DBHelper.GetDataSet("SELECT id, name FROM device ORDER BY id; SELECT count(*) FROM device");
            Assert.Equal(2, set.Tables.Count);
            Assert.Equal("冷却泵", set.Tables[0].Rows[0]["name"]);
            // Row index 2 is id 3, inserted with NULL, so its name is DBNull.Value rather than
            // null.
            Assert.Equal(System.DBNull.Value, set.Tables[0].Rows[2]["name"]);
            // count(*) comes back as a boxed int, so it equals the int 3.
            Assert.Equal(3, set.Tables[1].Rows[0][0]);

            Assert.Equal(3, DBHelper.GetDateTable("SELECT * FROM device").Rows.Count);
            DataTable named = DBHelper.GetDateTable("SELECT id FROM device WHERE name = @name", new[] { new SqlParameter("@name", "pump") });
            Assert.Equal(2, named.Rows[0]["id"]);
            Assert.Equal("pump", DBHelper.Scalar("SELECT name FROM device WHERE id = 2"));
            Assert.Equal("冷却泵", DBHelper.Scalar("SELECT name FROM device WHERE id = @id", new[] { new SqlParameter("@id", 1) }));
            Assert.Equal(3, DBHelper.Scalar("SELECT count(*) FROM device", null));
        }

        [Fact]
        public void GetDataSetWithTheFlagReadsTheSqlServerConnection()
        {
            // With the flag set, the table is created through the "SqlServer" connection.
            DBHelper.GetDataSet("CREATE TABLE only_in_rentelio (id int)", true);
            Assert.Equal(0, DBHelper.GetDataSet("SELECT count(*) FROM only_in_rentelio", true).Tables[0].Rows[0][0]);
            // Without the flag the query goes to the default connection, where the table does not
            // exist, so the server answers with an error and SqlException is thrown.
            Assert.Throws<SqlException>(() => DBHelper.GetDataSet("SELECT count(*) FROM only_in_rentelio"));
        }

        [Fact]
        public void ExecuteTrasactionCommitsOnlyWhenRowsWereAffected()
        {
            DBHelper.NoneQuery("CREATE TABLE plan_row (id int PRIMARY KEY)");
            // One row affected gives true.
            Assert.True(DBHelper.ExecuteTrasaction("INSERT INTO plan_row VALUES (@id)", new[] { new SqlParameter("@id", 1) }));
            // Deleting an id that is not there affects 0 rows, so the result is false and nothing
            // is committed.
            Assert.False(DBHelper.ExecuteTrasaction("DELETE FROM plan_row WHERE id = @id", new[] { new SqlParameter("@id", 9) }));
            // The second insert repeats key 1 and fails. The result is false rather than an
            // exception, and the insert of 2 is not kept, so the count below stays 1.
            Assert.False(DBHelper.ExecuteTrasaction("INSERT INTO plan_row VALUES (@id); INSERT INTO plan_row VALUES (1)", new[] { new SqlParameter("@id", 2) }));
            Assert.Equal(1, DBHelper.Scalar("SELECT count(*) FROM plan_row"));
        }
    }
}
