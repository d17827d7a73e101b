/*
 * Calls G2_Server directly in the test process, with a StandIn whose state UseInProcess points the
 * native library at. Each test builds a fresh StandIn on construction and disconnects in Dispose,
 * so a connection never carries into the next test. The tests cover table queries and their
 * filters, the connection and query lifecycle, deactivating and removing known and unknown
 * computers, refusals before login, and connecting without a server state.
 */
using System;
using System.Data;
using System.Linq;
using EraApiWrapper;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// EraApiWrapper's G2_Server in this process, on the ServerApi stand-in
    /// </summary>
    public class WrapperTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each one gets its own state and sets
        /// ERA_SERVER_STATE again, undoing an earlier UnsetInProcess.
        /// </summary>
        private readonly StandIn standIn = new StandIn().UseInProcess();

        public void Dispose()
        {
            // Runs after every test, whether it connected, failed or passed.
            G2_Server.Disconnect();
        }

        private void connect(string password = "secret")
        {
            Assert.Equal(G2_Server.Connection.Success, G2_Server.Connect("localhost", 2223, "Administrator", password));
        }

        private static string[] names(DataTable table)
        {
            // Names are sorted so assertions do not depend on the row order the server returns.
            return table.Rows.Cast<DataRow>().Select(r => r["client_name"].ToString()).OrderBy(n => n).ToArray();
        }

        [Fact]
        public void QueryDatabaseTable_AppliesEachFilter()
        {
            connect();

            // An empty date string and a null uuid leave all three computers in.
            DataTable all = G2_Server.queryDatabaseTable("client", "", null);
            Assert.Equal("client", all.TableName);
            Assert.Equal(new[] { "id", "client_name", "last_connected" }, all.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "LAB-PC-01", "LAB-PC-02", "OFFICE-PC-01" }, names(all));
            // A cut-off two days back keeps only LAB-PC-02, last connected a day ago.
            Assert.Equal(new[] { "LAB-PC-02" }, names(G2_Server.queryDatabaseTable("client", DateTime.UtcNow.AddDays(-2).ToString("yyyy-MM-dd HH:mm:ss"))));
            // DateTime.MinValue lifts the age filter, and the lowercase uuid still selects
            // LAB-PC-01, whose id comes back in its stored case.
            DataTable one = G2_Server.queryDatabaseTable("client", DateTime.MinValue, StandIn.LabPc01.ToLower());
            Assert.Equal(new[] { "LAB-PC-01" }, names(one));
            Assert.Equal(StandIn.LabPc01, one.Rows[0]["id"]);
            // An unknown table name throws rather than returning an empty table.
            Assert.Throws<G2_Exception>(() => G2_Server.queryDatabaseTable("computer"));
        }

        [Fact]
        public void QueryAndIsConnectionAlive()
        {
            Assert.False(G2_Server.isConnectionAlive());
            connect();

            Assert.True(G2_Server.isConnectionAlive());
            // A second Connect on a live session reports Exists instead of logging in again.
            Assert.Equal(G2_Server.Connection.Exists, G2_Server.Connect("localhost", 2223, "Administrator", "secret"));
            Assert.Contains("RpcKeepaliveResponse", G2_Server.Query("Era.Common.NetworkMessage.ConsoleApi.SessionManagement.RpcKeepaliveRequest"));
            // An unknown request name does not throw; its reply carries RequestUnknownException.
            Assert.Contains("RequestUnknownException", G2_Server.Query("Era.ServerApi.RequestUnknownRequest"));
            G2_Server.Disconnect();
            Assert.False(G2_Server.isConnectionAlive());
            // After Disconnect the library is no longer ready, so Query throws.
            Assert.Throws<G2_Exception>(() => G2_Server.Query("Era.ServerApi.IsConnectionAliveRequest"));
        }

        [Fact]
        public void DeactivateAndRemove_RefuseUnknownComputers()
        {
            connect();

            // The batch with one unknown uuid is refused as a whole: the state gains no false, so
            // LAB-PC-02 stays activated.
            G2_Exception refused = Assert.Throws<G2_Exception>(() => G2_Server.Activation.deactivateClients(new[] { StandIn.LabPc02, "00000000-0000-0000-0000-000000000000" }));
            Assert.Contains("Unknown computer 00000000-0000-0000-0000-000000000000", refused.Message);
            Assert.DoesNotContain("false", standIn.State);
            G2_Server.Activation.deactivateClients(new[] { StandIn.LabPc01.ToLower() });
            // The lowercase uuid deactivates LAB-PC-01; the pattern expects activated,
            // lastConnected and name in that order in the rewritten state.
            Assert.Matches("\"activated\": false,\\s*\"lastConnected\": \"[^\"]*\",\\s*\"name\": \"LAB-PC-01\"", standIn.State);
            Assert.Throws<G2_Exception>(() => G2_Server.Client.removeComputerRequest("00000000-0000-0000-0000-000000000000"));
            // Removal also matches an uppercase uuid.
            G2_Server.Client.removeComputerRequest(StandIn.LabPc02.ToUpper());
            Assert.DoesNotContain(StandIn.LabPc02, standIn.State);
        }

        [Fact]
        public void RequestsBeforeLoginAreRefused()
        {
            // A failed login leaves the library uninitialised, so every request below throws with
            // that message.
            Assert.Equal(G2_Server.Connection.AuthFailure, G2_Server.Connect("localhost", 2223, "Administrator", "wrong"));

            Assert.Contains("The ServerApi library is not initialised", Assert.Throws<G2_Exception>(() => G2_Server.queryDatabaseTable("client")).Message);
            Assert.Throws<G2_Exception>(() => G2_Server.Activation.deactivateClients(new[] { StandIn.LabPc01 }));
            Assert.Throws<G2_Exception>(() => G2_Server.Client.removeComputerRequest(StandIn.LabPc01));
            // None of the refused requests changed the state.
            Assert.Contains(StandIn.LabPc01, standIn.State);
        }

        [Fact]
        public void Connect_WithoutServerState_CannotCreateConnection()
        {
            // Clears the variable only in the native environment; the next test's StandIn sets it
            // again.
            StandIn.UnsetInProcess();

            // Without a state, Connect throws instead of returning a Connection value.
            Assert.StartsWith("Could not create connection: ", Assert.Throws<G2_Exception>(() => G2_Server.Connect("localhost", 2223, "Administrator", "secret")).Message);
        }
    }
}
