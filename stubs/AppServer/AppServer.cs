// Stand-in for the application server, which can't be had: it implements the library's own
// contract over net.tcp on one in-memory SQLite database, so that every call of KSoEspec can run.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text;
using System.Threading;
using KSoEspecBD.ServiceReference;
using Mono.Data.Sqlite;

namespace AppServer
{
    public static class Program
    {
        static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8523;
            ServiceHost host = Start(port);
            Console.WriteLine("AppServer listening on " + host.Description.Endpoints[0].Address);
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>Opens the stand-in at net.tcp://localhost:port/IKSoEspecWCF.</summary>
        public static ServiceHost Start(int port)
        {
            ServiceHost host = new ServiceHost(typeof(Service));
            host.AddServiceEndpoint(typeof(IKSoEspecWCF), new NetTcpBinding(SecurityMode.None),
                "net.tcp://localhost:" + port + "/IKSoEspecWCF");
            host.Open();
            return host;
        }
    }

    // Mono's dispatcher sends a thrown fault's own message only when exception details are included.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class Service : IKSoEspecWCF
    {
        static readonly SqliteConnection db = Open();
        string user;
        string company = "";

        static SqliteConnection Open()
        {
            SqliteConnection connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            using (SqliteCommand cmd = new SqliteCommand("create table salidas(cod_prog, usuario, fecha);" +
                "create table programas(cod_prog, path);" +
                "create table rmt(id integer primary key, empresa, usuario, datos)", connection))
                cmd.ExecuteNonQuery();
            return connection;
        }

        /// <summary>Runs sql with values bound to its ? in order; each row's columns as text.</summary>
        static List<string[]> Query(string sql, params object[] values)
        {
            List<string[]> rows = new List<string[]>();
            lock (db)
                using (SqliteCommand cmd = new SqliteCommand(sql, db))
                {
                    foreach (object value in values)
                        cmd.Parameters.Add(new SqliteParameter { Value = value });
                    using (SqliteDataReader reader = cmd.ExecuteReader())
                        while (reader.Read())
                        {
                            string[] row = new string[reader.FieldCount];
                            for (int i = 0; i < row.Length; i++)
                                row[i] = Convert.ToString(reader.GetValue(i));
                            rows.Add(row);
                        }
                }
            return rows;
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static byte[] Bytes(IEnumerable<string[]> rows)
        {
            return Encoding.UTF8.GetBytes(string.Join("\n", rows.Select(r => string.Join("\t", r))));
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("Log in first: call ProgramLogin");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            string name = pDataIN.Length > 0 ? Convert.ToString(pDataIN[0]) : "";
            string password = pDataIN.Length > 1 ? Convert.ToString(pDataIN[1]) : "";
            if (name == "" || password == "")
            {
                pDataOUT = new object[0];
                pStError = "User and password are required";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Query("insert into salidas(cod_prog, usuario, fecha) values (?, ?, ?)", pStCodProg, user, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(code => (object)(Query("select path from programas where cod_prog = ?", code)
                .Select(r => r[0]).FirstOrDefault() ?? "")).ToArray();
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = Convert.ToString(pDataIN[0]);
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            return int.Parse(Query("insert into rmt(empresa, usuario, datos) values (?, ?, ?); select last_insert_rowid()",
                company, user, string.Join("|", pDataIN))[0][0]);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            try
            {
                pDataOUT = Query(Convert.ToString(pDataIN[0]), pDataIN.Skip(1).ToArray())
                    .Select(r => (object)string.Join("\t", r)).ToArray();
                pStError = "";
                return 0;
            }
            catch (SqliteException ex)
            {
                pDataOUT = new object[0];
                pStError = ex.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            List<string[]> rows = Query(CommandText == "" ? "select * from " + Table(ProviderName) : CommandText, Params);
            if (Count >= 0 && rows.Count > Count)
                rows = rows.GetRange(0, Count);
            RecsOut = rows.Count;
            return Bytes(rows);
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            string firstError = null;
            ErrorCount = 0;
            foreach (string line in Encoding.UTF8.GetString((byte[])Delta).Split('\n'))
            {
                string[] values = line.Split('\t');
                try
                {
                    Query("insert into " + Table(ProviderName) + " values (" + string.Join(", ", values.Select(v => "?")) + ")", values);
                }
                catch (SqliteException ex)
                {
                    ErrorCount++;
                    firstError = firstError ?? ex.Message;
                }
            }
            return firstError;
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return string.Join(";", Query("select name from sqlite_master where type = 'table'").Select(r => r[0]));
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return string.Join("\t", Query("pragma table_info(" + Table(ProviderName) + ")").Select(r => r[1]));
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            List<string[]> rows = Query("select * from " + Table(ProviderName)).Where(r => r[0] == Convert.ToString(Row)).Take(1).ToList();
            return rows.Count == 0 ? null : Bytes(rows);
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return string.Join("|", Data);
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            Query(CommandText, Params == null || Params as string == "" ? new object[0] : new[] { Params });
        }
    }
}
