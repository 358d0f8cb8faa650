// Plays the COM client: Example.exe <host> <port> <user> <password>
using System;
using System.Text;
using KSoEspecBD;
using Midas;

class Example
{
    static int Main(string[] args)
    {
        KSoEspec server = new KSoEspec();
        // espec and appServer are the same server object seen through two interfaces. Both are
        // used after the single login below.
        IKSoEspec espec = server;
        IAppServer appServer = server;
        espec.Set_Appserver(args[0], args[1]);

        object dataOut;
        string error;
        int code = espec.ProgramLogin(new object[] { args[2], args[3] }, out dataOut, out error);
        Console.WriteLine("ProgramLogin: " + code + " " + error);
        // A nonzero code means the login was refused. In that case error holds the reason and the
        // program exits with 1.
        if (code != 0)
            return 1;

        // Drops and recreates personas, so each run starts from an empty table.
        espec.EjecutarSQL(new object[] { "drop table if exists personas; create table personas(id, nombre)" }, out dataOut, out error);
        // The values after the SQL text bind to its ? marks in order, so 1, Ana, 2 and Luis fill
        // two rows.
        espec.EjecutarSQL(new object[] { "insert into personas values (?, ?), (?, ?)", 1, "Ana", 2, "Luis" }, out dataOut, out error);
        espec.EjecutarSQL(new object[] { "select id, nombre from personas" }, out dataOut, out error);
        Console.WriteLine("EjecutarSQL:");
        // dataOut of the select is an object array with one entry per row.
        foreach (object row in (object[])dataOut)
            Console.WriteLine("  " + row);

        int recsOut;
        object parameters = DBNull.Value, ownerData = "";
        object records = appServer.AS_GetRecords("personas", -1, out recsOut, 0, "", ref parameters, ref ownerData);
        Console.WriteLine("AS_GetRecords: " + recsOut + " rows");
        Console.WriteLine(Encoding.UTF8.GetString((byte[])records));

        // Disposes the client once both kinds of call are done.
        server.Dispose();
        return 0;
    }
}
