// Does the part of the Delphi/Midas client that creates KBiPrepd through COM.
using System;
using System.Text;
using KBiPrepdBD;
using Midas;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Arguments are read by position as host, port, user and SQL text, and each one left
            // out takes its default, so passing only a host keeps port 8090.
            string _host = args.Length > 0 ? args[0] : "localhost";
            string _puerto = args.Length > 1 ? args[1] : "8090";
            string _usuario = args.Length > 2 ? args[2] : "admin";
            string _sql = args.Length > 3 ? args[3] : "select 1 + 1";

            KBiPrepd _kb = new KBiPrepd();
            _kb.Set_Appserver(_host, _puerto);
            object _out;
            string _error;
            // A result of 1 means the login failed, with the reason in _error, and the program
            // then ends with exit code 1.
            if (_kb.ProgramLogin(new object[] { _usuario, "clave" }, out _out, out _error) == 1)
            {
                Console.WriteLine("ProgramLogin: " + _error);
                return 1;
            }
            Console.WriteLine("BuscarFechaServidor: " + _kb.BuscarFechaServidor());

            IAppServer _app = _kb;
            object _owner = null;
            int _errores;
            // Both deltas go to the same provider, and _errores keeps only the second call's
            // count, which is the one printed.
            _app.AS_ApplyUpdates("ejemplo", Encoding.UTF8.GetBytes("hola "), 0, out _errores, ref _owner);
            _app.AS_ApplyUpdates("ejemplo", Encoding.UTF8.GetBytes("mundo"), 0, out _errores, ref _owner);
            Console.WriteLine("AS_ApplyUpdates: 2 registros, " + _errores + " errores");
            int _recs;
            object _params = DBNull.Value;
            // A count of -1 asks for all records, and the result is cast to a byte array and
            // decoded as UTF-8.
            object _registros = _app.AS_GetRecords("ejemplo", -1, out _recs, 0, null, ref _params, ref _owner);
            Console.WriteLine("AS_GetRecords: " + _recs + " registros: " + Encoding.UTF8.GetString((byte[])_registros));
            Console.WriteLine("AS_GetProviderNames: " + _app.AS_GetProviderNames());

            // EjecutarSQL also returns 1 on failure; on success _out holds an object array, which
            // is printed separated by commas.
            if (_kb.EjecutarSQL(new object[] { _sql }, out _out, out _error) == 1)
            {
                Console.WriteLine("EjecutarSQL: " + _error);
            }
            else
            {
                Console.WriteLine("EjecutarSQL: " + string.Join(", ", (object[])_out));
            }
            _kb.Dispose();
            return 0;
        }
    }
}
