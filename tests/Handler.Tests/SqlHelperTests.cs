using System.Collections.Generic;
using System.Data.SqlClient;
using Handler_RENTELIO;
using Xunit;

namespace Handler.Tests
{
    [Collection("sqlserver")]
    public class SqlHelperTests
    {
        public SqlHelperTests(SqlServerStandIn server)
        {
        }

        [Fact]
        public void StoresAndReadsRowsOfTheSqlServerConnection()
        {
            SqlHelper.NoneQuery("CREATE TABLE cookie_user (id int, name nvarchar(50))");
            Assert.Equal(1, SqlHelper.NoneQuery("INSERT INTO cookie_user VALUES (@id, @name)", new[] { new SqlParameter("@id", 1), new SqlParameter("@name", "张三") }));
            Assert.Equal("张三", SqlHelper.GetDataSet("SELECT name FROM cookie_user").Tables[0].Rows[0][0]);
            Assert.Equal(1, SqlHelper.GetDateTable("SELECT * FROM cookie_user").Rows.Count);
            Assert.Equal(1, SqlHelper.GetDateTable("SELECT id FROM cookie_user WHERE name = @name", new[] { new SqlParameter("@name", "张三") }).Rows[0][0]);
            Assert.Equal(1, SqlHelper.Scalar("SELECT count(*) FROM cookie_user"));
            Assert.Equal("张三", SqlHelper.Scalar("SELECT name FROM cookie_user WHERE id = @id", new[] { new SqlParameter("@id", 1) }));
            // the table went to the catalog of the "SqlServer" connection string
            Assert.Equal(1, Handler_YH.DBHelper.GetDataSet("SELECT count(*) FROM cookie_user", true).Tables[0].Rows[0][0]);
        }

        [Fact]
        public void ExecTranRunsAllStatementsInOneTransaction()
        {
            SqlHelper.NoneQuery("CREATE TABLE tran_row (id int PRIMARY KEY)");
            // Both inserts succeed, so both rows are kept.
            SqlHelper.ExecTran(new List<string> { "INSERT INTO tran_row VALUES (1)", "INSERT INTO tran_row VALUES (2)" });
            Assert.Equal(2, SqlHelper.Scalar("SELECT count(*) FROM tran_row"));

            // The second statement repeats key 1 and throws. The insert of 3 is rolled back with
            // it, so the count stays 2.
            Assert.Throws<SqlException>(() => SqlHelper.ExecTran(new List<string> { "INSERT INTO tran_row VALUES (3)", "INSERT INTO tran_row VALUES (1)" }));
            Assert.Equal(2, SqlHelper.Scalar("SELECT count(*) FROM tran_row"));
        }

        [Fact]
        public void ExecuteTrasactionRethrowsTheError()
        {
            SqlHelper.NoneQuery("CREATE TABLE tran_one (id int PRIMARY KEY)");
            Assert.True(SqlHelper.ExecuteTrasaction("INSERT INTO tran_one VALUES (@id)", new[] { new SqlParameter("@id", 1) }));
            // Zero rows affected gives false, as with DBHelper.
            Assert.False(SqlHelper.ExecuteTrasaction("DELETE FROM tran_one WHERE id = @id", new[] { new SqlParameter("@id", 9) }));
            // The duplicate key throws SqlException here, where DBHelper returned false, and the
            // row count stays 1.
            Assert.Throws<SqlException>(() => SqlHelper.ExecuteTrasaction("INSERT INTO tran_one VALUES (@id)", new[] { new SqlParameter("@id", 1) }));
            Assert.Equal(1, SqlHelper.Scalar("SELECT count(*) FROM tran_one"));
        }
    }
}
