using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KSoEspecBD;
using Midas;
using Xunit;

namespace KSoEspecBD.Tests
{
    /// <summary>Hosts the stand-in server in the test process on a free loopback port.</summary>
    public class ServerFixture : IDisposable
    {
        public readonly string Port;
        public ServiceHost Host;

        public ServerFixture()
        {
            // Binding port 0 lets the system pick a free port. The listener is then stopped so
            // that Start can bind the host to that same number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        /// <summary>
        /// Start is public so that tests which close Host can reopen it on the same Port.
        /// </summary>
        public void Start() { Host = AppServer.Program.Start(int.Parse(Port)); }

        public void Dispose() { Host.Close(); }
    }

    public class KSoEspecTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;
        /// <summary>
        /// Passed by ref to the IAppServer calls, which take an owner-data argument; no test checks
        /// its value afterwards.
        /// </summary>
        object ownerData = "";

        public KSoEspecTests(ServerFixture server) { this.server = server; }

        /// <summary>
        /// With user null no login happens, which serves the tests of refused logins and of calls
        /// before login. The at argument picks a server other than the fixture's.
        /// </summary>
        KSoEspec Connect(string user = "tester", ServerFixture at = null)
        {
            KSoEspec espec = new KSoEspec();
            espec.Set_Appserver("localhost", (at ?? server).Port);
            if (user != null)
            {
                object dataOut;
                string error;
                Assert.Equal(0, espec.ProgramLogin(new object[] { user, "secret" }, out dataOut, out error));
            }
            return espec;
        }

        /// <summary>
        /// Fails the test on any nonzero return, so callers only get rows from statements that
        /// succeeded. Each row comes back as its columns joined by tabs.
        /// </summary>
        static object[] Sql(IKSoEspec espec, params object[] input)
        {
            object dataOut;
            string error;
            Assert.Equal(0, espec.EjecutarSQL(input, out dataOut, out error));
            return (object[])dataOut;
        }

        static string Text(object bytes) { return Encoding.UTF8.GetString((byte[])bytes); }

        /// <summary>
        /// Connects to own, creates table (a) whose every insert then runs a query of about two
        /// seconds, and cuts the channel's timeout to half a second, so a call times out after the
        /// server wrote. The server is the test's own: after a session is aborted mid-call, Mono's
        /// listener can lose the next connection.
        /// </summary>
        KSoEspec SlowAfterWrite(ServerFixture own, string table)
        {
            KSoEspec espec = Connect("tester", own);
            // The recursive query fills the _big table with 15000 rows. On each insert into the
            // table, the trigger therefore counts 15000 × 15000 = 225,000,000 pairs.
            Sql(espec, "create table " + table + "(a); create table " + table + "_big(x); " +
                "with recursive c(x) as (select 1 union all select x + 1 from c where x < 15000) insert into " + table + "_big select x from c; " +
                "create trigger " + table + "_slow after insert on " + table + " begin select count(*) from " + table + "_big p, " + table + "_big q; end");
            ((IContextChannel)typeof(KSoEspec).GetField("com", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(espec)).OperationTimeout = TimeSpan.FromSeconds(0.5);
            return espec;
        }

        [Fact]
        public void ProgramLogin_ReturnsUserOrRefusal()
        {
            IKSoEspec espec = Connect(null);
            object dataOut;
            string error;
            Assert.Equal(1, espec.ProgramLogin(new object[] { "", "secret" }, out dataOut, out error));
            Assert.Equal("User and password are required", error);
            Assert.Equal(0, espec.ProgramLogin(new object[] { "ana", "secret" }, out dataOut, out error));
            Assert.Equal(new object[] { "ana" }, dataOut);
        }

        [Fact]
        public void Generic_SendsItemsAndDBNullAsOneEmptyString()
        {
            IKSoEspec espec = Connect();
            object dataOut;
            Assert.Equal(2, espec.Generic(new object[] { "a", 7 }, out dataOut));
            Assert.Equal(new object[] { "a", 7 }, dataOut);
            // DBNull in place of the array is expected to arrive as one empty string, so Generic
            // returns 1.
            Assert.Equal(1, espec.Generic(DBNull.Value, out dataOut));
            Assert.Equal(new object[] { "" }, dataOut);
        }

        [Fact]
        public void BuscarFechaServidor_ReturnsServerClock()
        {
            Assert.InRange(Connect().BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_RecordsProgramAndUser()
        {
            IKSoEspec espec = Connect("salida");
            espec.ActualizarSalidas("PRG1");
            // Filters by usuario because every test and host writes into the same salidas table.
            Assert.Equal(new object[] { "PRG1\tsalida" }, Sql(espec, "select cod_prog, usuario from salidas where usuario = ?", "salida"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_KnownAndUnknownCodes()
        {
            IKSoEspec espec = Connect();
            Sql(espec, "insert into programas values (?, ?)", "KNOWN", "/opt/known");
            object dataOut;
            espec.BuscarPathProgramaArreglo(new object[] { "KNOWN", "NONE" }, "", "", "", out dataOut);
            Assert.Equal(new object[] { "/opt/known", "" }, dataOut);
        }

        [Fact]
        public void AsignaEmpresa_CompanyGoesIntoGenerarRMT()
        {
            IKSoEspec espec = Connect();
            espec.AsignaEmpresa(new object[] { "EMP9" });
            int id = espec.GenerarRMT(new object[] { "x", "y" });
            // GenerarRMT returns the new row's id from last_insert_rowid. empresa holds the
            // company set just before, and datos holds x and y joined by |.
            Assert.Equal(new object[] { "EMP9\tx|y" }, Sql(espec, "select empresa, datos from rmt where id = ?", id));
        }

        [Fact]
        public void EjecutarSQL_RowsWithParametersAndDatabaseError()
        {
            IKSoEspec espec = Connect();
            // 2 binds to the first ? and b to the second, giving one row: 3 and b joined by a tab.
            Assert.Equal(new object[] { "3\tb" }, Sql(espec, "select ? + 1, ?", 2, "b"));
            object dataOut;
            string error;
            // A SQLite syntax error is expected to come back as code 1 with no rows and the
            // message in error, not as an exception.
            Assert.Equal(1, espec.EjecutarSQL(new object[] { "selec nothing" }, out dataOut, out error));
            Assert.Empty((object[])dataOut);
            Assert.Contains("syntax error", error);

            using (ServerFixture own = new ServerFixture())
            {
                KSoEspec slow = SlowAfterWrite(own, "slow_sql");
                // The client's half-second timeout is expected to surface as a COMException whose
                // message names TimeoutException.
                Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => slow.EjecutarSQL(new object[] { "insert into slow_sql values (1)" }, out dataOut, out error)).Message);
                // The insert still ran on the server, so the table holds one row, and the same
                // client is expected to keep working after the timeout.
                Assert.Equal(new object[] { "1" }, Sql(slow, "select count(*) from slow_sql"));
            }
        }

        [Fact]
        public void AS_GetRecords_WrapsParamsAndResetsThem()
        {
            IAppServer appServer = Connect();
            int recsOut;
            object parameters = 5;
            // 5 is sent as the single parameter, giving 5 + 1 = 6.
            Assert.Equal("6", Text(appServer.AS_GetRecords("", -1, out recsOut, 0, "select ? + 1", ref parameters, ref ownerData)));
            // After the call the client is expected to have set parameters to an empty string.
            Assert.Equal("", parameters);
            parameters = DBNull.Value;
            // DBNull is expected to reach the server as a text value, so typeof reports text.
            Assert.Equal("text", Text(appServer.AS_GetRecords("", -1, out recsOut, 0, "select typeof(?)", ref parameters, ref ownerData)));
            Sql((IKSoEspec)appServer, "create table recs(a); insert into recs values (1), (2), (3)");
            // With a null command text the whole recs table is expected to be read. Count 2 then
            // cuts its three rows to the first two, joined by a newline.
            Assert.Equal("1\n2", Text(appServer.AS_GetRecords("recs", 2, out recsOut, 0, null, ref parameters, ref ownerData)));
            Assert.Equal(2, recsOut);
        }

        [Fact]
        public void AS_ApplyUpdates_InsertsRowsAndNullBecomesDBNull()
        {
            IKSoEspec espec = Connect();
            Sql(espec, "create table upd(a, b)");
            int errors;
            object result = ((IAppServer)espec).AS_ApplyUpdates("upd", Encoding.UTF8.GetBytes("1\tx\n2\ty"), 0, out errors, ref ownerData);
            Assert.Equal(DBNull.Value, result);
            Assert.Equal(0, errors);
            Assert.Equal(new object[] { "1\tx", "2\ty" }, Sql(espec, "select * from upd"));

            using (ServerFixture own = new ServerFixture())
            {
                KSoEspec slow = SlowAfterWrite(own, "slow_upd");
                // The one-row delta times out on the client, yet the row is still written, as the
                // count below checks.
                Assert.Contains("TimeoutException", Assert.Throws<COMException>(() => slow.AS_ApplyUpdates("slow_upd", Encoding.UTF8.GetBytes("1"), 0, out errors, ref ownerData)).Message);
                Assert.Equal(new object[] { "1" }, Sql(slow, "select count(*) from slow_upd"));
            }
        }

        [Fact]
        public void ProviderCalls_ReachTheServer()
        {
            KSoEspec espec = Connect();
            Sql(espec, "create table prov(id, name)");
            object parameters = "P1";
            // The single string P1 is expected to bind to the one ? in the insert.
            espec.AS_Execute("prov", "insert into prov values (?, 'first')", ref parameters, ref ownerData);
            // The names come back joined by semicolons and include every table in the shared
            // database, not just prov.
            Assert.Contains("prov", ((string)espec.AS_GetProviderNames()).Split(';'));
            Assert.Equal("id\tname", espec.AS_GetParams("prov", ref ownerData));
            Assert.Equal("P1\tfirst", Text(espec.AS_RowRequest("prov", "P1", 0, ref ownerData)));
            Assert.Equal("a|b", espec.AS_DataRequest("prov", new object[] { "a", "b" }));
            // DBNull as Data is expected to reach the server so that joining it gives an empty
            // string.
            Assert.Equal("", espec.AS_DataRequest("prov", DBNull.Value));
        }

        [Fact]
        public void CallBeforeLogin_FaultBecomesCOMException()
        {
            COMException ex = Assert.Throws<COMException>(() => Connect(null).BuscarFechaServidor());
            Assert.Equal("Log in first: call ProgramLogin", ex.Message);
        }

        [Fact]
        public void ServerStopped_GenericGivesInactivityMessage()
        {
            IKSoEspec espec = Connect();
            // Closing the shared host makes the next call fail. The finally block reopens it so
            // later tests still have a server.
            server.Host.Close();
            try
            {
                object dataOut;
                COMException ex = Assert.Throws<COMException>(() => espec.Generic(new object[] { "a" }, out dataOut));
                Assert.EndsWith("El tiempo de inactividad ha sido superado, por favor ingrese nuevamente", ex.Message);
            }
            finally { server.Start(); }
        }

        [Fact]
        public void ServerRestarted_GetRecordsLogsInAgainAndRepeats()
        {
            IAppServer appServer = Connect();
            server.Host.Close();
            server.Start();
            int recsOut;
            object parameters = 42;
            Assert.Equal("42", Text(appServer.AS_GetRecords("", -1, out recsOut, 0, "select ?", ref parameters, ref ownerData)));
        }

        [Fact]
        public void Dispose_ClosesChannel()
        {
            KSoEspec espec = Connect();
            // After Dispose any call is expected to fail with a COMException that names
            // ObjectDisposedException.
            espec.Dispose();
            object dataOut;
            Assert.Contains("ObjectDisposedException", Assert.Throws<COMException>(() => espec.Generic(new object[] { "a" }, out dataOut)).Message);
        }
    }
}
