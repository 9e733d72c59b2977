/*
 * Needs a reachable database: a query that matches no row must give 0, and a malformed statement
 * must give -1 or null.
 */
using IM.DB;
using Xunit;

namespace IM.Tests
{
    public class DatabaseTests
    {
        [Fact]
        public void FailedStatementsReportFailure()
        {
            IDatabase database = DatabaseMgr.GetInstance();
            Assert.Equal(0, database.Initialize());
            Assert.Equal(0, database.ExecScale("select account_id from account_info where account = ''"));
            Assert.Equal(-1, database.ExecScale("select from nowhere"));
            Assert.Null(database.ExecQuery("select from nowhere"));
        }
    }
}
