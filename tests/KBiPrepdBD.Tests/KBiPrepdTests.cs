/*
 * xUnit tests that drive the KBiPrepd client against the KBiPrepdWCF service hosted in the test
 * process, checking results, error codes and the faults each call raises. ServidorFixture opens
 * one host on a free port for the whole class and closes it at the end, while each test runs on a
 * fresh KBiPrepdTests instance whose clients, made through Nuevo or Conectar, are disposed after
 * it. The service keeps providers and its log in static state that every test shares, so each test
 * uses its own user and provider names and counts log lines by exact text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.Text;
using KBiPrepdBD;
using Midas;
using Xunit;

namespace KBiPrepdBD.Tests
{
    public class ServidorFixture : IDisposable
    {
        /// <summary>
        /// The field initializer picks the port before the constructor body opens the host on it.
        /// </summary>
        public readonly int Puerto = PuertoLibre();
        private readonly ServiceHost g_host;

        public ServidorFixture()
        {
            g_host = KBiPrepdWCF.Program.Abrir(Puerto);
        }

        public static int PuertoLibre()
        {
            // Binding to port 0 lets the operating system pick an unused port, which is read back
            // and then released so the service host can take it.
            TcpListener _escucha = new TcpListener(IPAddress.Loopback, 0);
            _escucha.Start();
            int _puerto = ((IPEndPoint)_escucha.LocalEndpoint).Port;
            _escucha.Stop();
            return _puerto;
        }

        public void Dispose()
        {
            g_host.Close();
        }
    }

    public class KBiPrepdTests : IClassFixture<ServidorFixture>, IDisposable
    {
        private readonly int g_puerto;
        private readonly List<KBiPrepd> g_clientes = new List<KBiPrepd>();
        private object g_owner;

        public KBiPrepdTests(ServidorFixture pServidor)
        {
            g_puerto = pServidor.Puerto;
        }

        public void Dispose()
        {
            // Runs after each test and closes every client that the test made through Nuevo.
            g_clientes.ForEach(_kb => _kb.Dispose());
        }

        private KBiPrepd Nuevo(int pPuerto)
        {
            KBiPrepd _kb = new KBiPrepd();
            _kb.Set_Appserver("localhost", pPuerto.ToString());
            g_clientes.Add(_kb);
            return _kb;
        }

        private KBiPrepd Conectar(int pPuerto, string pStUsuario)
        {
            KBiPrepd _kb = Nuevo(pPuerto);
            object _out;
            string _error;
            Assert.Equal(0, _kb.ProgramLogin(new object[] { pStUsuario, "clave" }, out _out, out _error));
            return _kb;
        }

        private static byte[] Bytes(string pStTexto)
        {
            return Encoding.UTF8.GetBytes(pStTexto);
        }

        private static string Texto(object pDato)
        {
            return Encoding.UTF8.GetString((byte[])pDato);
        }

        /// <summary>
        /// Counts exact matches in the service's static log, which holds lines from every test; it
        /// takes the same lock the service uses when writing.
        /// </summary>
        private static int Contar(string pStLinea)
        {
            lock (KBiPrepdWCF.KBiPrepdWCF.Bitacora)
            {
                return KBiPrepdWCF.KBiPrepdWCF.Bitacora.Count(_l => _l == pStLinea);
            }
        }

        private void Aplicar(IAppServer pApp, string pStProveedor, params string[] pRegistros)
        {
            foreach (string _registro in pRegistros)
            {
                int _errores;
                // The service returns null here, yet the client is expected to hand back
                // DBNull.Value and an error count of 0 for each record.
                Assert.Equal(DBNull.Value, pApp.AS_ApplyUpdates(pStProveedor, Bytes(_registro), 0, out _errores, ref g_owner));
                Assert.Equal(0, _errores);
            }
        }

        [Fact]
        public void ProgramLogin_DevuelveUsuarioYRechazaUsuarioVacio()
        {
            KBiPrepd _kb = Nuevo(g_puerto);
            object _out;
            string _error;
            // An empty user name is refused with code 1, and the same client then logs in, so a
            // failed attempt does not stop a later one.
            Assert.Equal(1, _kb.ProgramLogin(new object[] { "", "clave" }, out _out, out _error));
            Assert.Equal("Usuario no válido", _error);
            Assert.Equal(0, _kb.ProgramLogin(new object[] { "login", "clave" }, out _out, out _error));
            Assert.Equal(new object[] { "login" }, (object[])_out);
        }

        [Fact]
        public void AS_ApplyUpdates_GuardaRegistrosYDevuelveDBNull()
        {
            IAppServer _app = Conectar(g_puerto, "aplicar");
            Aplicar(_app, "aplicar", "uno", "dos");
            int _recs;
            object _params = DBNull.Value;
            // Count -1 reads every record, and their bytes come back joined in insertion order, so
            // "uno" and "dos" read as "unodos".
            Assert.Equal("unodos", Texto(_app.AS_GetRecords("aplicar", -1, out _recs, 0, null, ref _params, ref g_owner)));
        }

        [Fact]
        public void AS_GetRecords_LeeCountRegistrosYFallaConProveedorDesconocido()
        {
            IAppServer _app = Conectar(g_puerto, "leer");
            Aplicar(_app, "leer", "a", "b", "c");
            int _recs;
            object _params = DBNull.Value;
            // With a, b and c stored and Count 2, only the first two are read: the text "ab" and
            // RecsOut 2.
            Assert.Equal("ab", Texto(_app.AS_GetRecords("leer", 2, out _recs, 0, null, ref _params, ref g_owner)));
            Assert.Equal(2, _recs);
            // Params passed in as DBNull.Value is expected back as an empty string.
            Assert.Equal("", _params);
            // A fault from the service is expected to reach the caller as a COMException that
            // carries the fault's text unchanged.
            COMException _e = Assert.Throws<COMException>(() => _app.AS_GetRecords("leer_no", 1, out _recs, 0, "", ref _params, ref g_owner));
            Assert.Equal("Proveedor leer_no no existe", _e.Message);
        }

        [Fact]
        public void AS_GetProviderNames_ListaLosProveedores()
        {
            IAppServer _app = Conectar(g_puerto, "nombres");
            Aplicar(_app, "nombres_1", "x");
            Aplicar(_app, "nombres_2", "y");
            // Providers from other tests sit in the same static table, so the names are checked
            // with Contains rather than compared as a whole.
            string[] _nombres = ((string)_app.AS_GetProviderNames()).Split(',');
            Assert.Contains("nombres_1", _nombres);
            Assert.Contains("nombres_2", _nombres);
        }

        [Fact]
        public void AS_Execute_GuardaParamsQueAS_GetParamsDevuelve()
        {
            IAppServer _app = Conectar(g_puerto, "ejecutar");
            object _params = new byte[] { 1, 2, 3 };
            _app.AS_Execute("ejecutar", "update t set a = :a", ref _params, ref g_owner);
            // AS_Execute stores the Params on the provider, and AS_GetParams returns them as they
            // were; an empty command text is then refused with a fault.
            Assert.Equal(new byte[] { 1, 2, 3 }, _app.AS_GetParams("ejecutar", ref g_owner));
            Assert.Throws<COMException>(() => _app.AS_Execute("ejecutar", "", ref _params, ref g_owner));
        }

        [Fact]
        public void AS_DataRequest_UneLosDatos()
        {
            IAppServer _app = Conectar(g_puerto, "datos");
            Assert.Equal("a,b", _app.AS_DataRequest("datos", new object[] { "a", "b" }));
            Assert.Equal("", _app.AS_DataRequest("datos", DBNull.Value));
        }

        [Fact]
        public void AS_RowRequest_DevuelveLaFila()
        {
            IAppServer _app = Conectar(g_puerto, "fila");
            Assert.Equal(Bytes("fila 1"), _app.AS_RowRequest("fila", Bytes("fila 1"), 0, ref g_owner));
        }

        [Fact]
        public void Generic_DevuelveLaEntrada()
        {
            KBiPrepd _kb = Conectar(g_puerto, "generico");
            object _out;
            Assert.Equal(0, _kb.Generic(new object[] { "a", 2 }, out _out));
            Assert.Equal(new object[] { "a", 2 }, (object[])_out);
            _kb.Generic(DBNull.Value, out _out);
            // DBNull.Value going in is expected to come out as a one-element array holding an
            // empty string.
            Assert.Equal(new object[] { "" }, (object[])_out);
        }

        [Fact]
        public void BuscarFechaServidor_DevuelveLaFechaDelServidor()
        {
            KBiPrepd _kb = Conectar(g_puerto, "fecha");
            // The service runs in this process, so its clock is the test's clock; one minute
            // either way leaves room for the call.
            Assert.InRange(_kb.BuscarFechaServidor(), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void ActualizarSalidas_LlegaAlServidor()
        {
            Conectar(g_puerto, "salidas").ActualizarSalidas("PROG_SALIDAS");
            // No other test uses this program code, so the shared log should hold exactly one
            // matching line.
            Assert.Equal(1, Contar("ActualizarSalidas PROG_SALIDAS"));
        }

        [Fact]
        public void BuscarPathProgramaArreglo_DevuelveUnaRutaPorPrograma()
        {
            object _out;
            Conectar(g_puerto, "rutas").BuscarPathProgramaArreglo(new object[] { "nomina", "contab" }, "", "", "", out _out);
            object[] _rutas = (object[])_out;
            Assert.Equal(2, _rutas.Length);
            // Each program name gives one path, in input order, that ends in the name plus ".exe".
            Assert.EndsWith("nomina.exe", (string)_rutas[0]);
            Assert.EndsWith("contab.exe", (string)_rutas[1]);
        }

        [Fact]
        public void GenerarRMT_CuentaLosDatos()
        {
            Assert.Equal(3, Conectar(g_puerto, "rmt").GenerarRMT(new object[] { "rmt", 1, 2 }));
        }

        [Fact]
        public void AsignaEmpresa_LlegaAlServidor()
        {
            Conectar(g_puerto, "empresa").AsignaEmpresa(new object[] { "EMP_ASIGNA", "2026" });
            // The log line joins the array with commas, which gives "AsignaEmpresa
            // EMP_ASIGNA,2026".
            Assert.Equal(1, Contar("AsignaEmpresa EMP_ASIGNA,2026"));
        }

        [Fact]
        public void EjecutarSQL_EjecutaSentenciasYDevuelveElError()
        {
            KBiPrepd _kb = Conectar(g_puerto, "sql");
            object _out;
            string _error;
            Assert.Equal(0, _kb.EjecutarSQL(new object[] { "create table t_sql (id integer, nombre text)" }, out _out, out _error));
            Assert.Equal(0, _kb.EjecutarSQL(new object[] { "insert into t_sql values (1, 'uno'), (2, null)" }, out _out, out _error));
            // A statement with no result columns returns the number of rows affected, so inserting
            // two rows gives { 2 }.
            Assert.Equal(new object[] { 2 }, (object[])_out);
            Assert.Equal(0, _kb.EjecutarSQL(new object[] { "select id, nombre from t_sql order by id" }, out _out, out _error));
            // Rows come back flattened into one array, row by row, with SQLite integers as long
            // and NULL as null: (1, 'uno') and (2, null) give { 1L, "uno", 2L, null }.
            Assert.Equal(new object[] { 1L, "uno", 2L, null }, (object[])_out);
            // A SQLite error gives code 1, the error's message in the error text and an empty
            // output array.
            Assert.Equal(1, _kb.EjecutarSQL(new object[] { "select * from t_no_existe" }, out _out, out _error));
            Assert.Contains("t_no_existe", _error);
            Assert.Empty((object[])_out);
        }

        [Fact]
        public void Reconexion_VuelveAIniciarSesionYReintenta()
        {
            // This test uses its own host on a second free port, so closing it leaves the shared
            // fixture host running.
            int _puerto = ServidorFixture.PuertoLibre();
            ServiceHost _host = KBiPrepdWCF.Program.Abrir(_puerto);
            IAppServer _app = Conectar(_puerto, "reconecta");
            KBiPrepd _kb = Conectar(_puerto, "reconecta");
            // The record is stored before the restart, and providers live in a static table, so it
            // is still there once the host reopens.
            Aplicar(_app, "reconecta", "r1");
            _host.Close();
            // A new host means new per-session service instances with no user set, so each client
            // is expected to log in again before its call goes through.
            _host = KBiPrepdWCF.Program.Abrir(_puerto);
            try
            {
                int _recs;
                object _params = DBNull.Value;
                Assert.Equal("r1", Texto(_app.AS_GetRecords("reconecta", -1, out _recs, 0, null, ref _params, ref g_owner)));
                object _out;
                string _error;
                Assert.Equal(0, _kb.EjecutarSQL(new object[] { "select 'reconecta'" }, out _out, out _error));
                Assert.Equal(new object[] { "reconecta" }, (object[])_out);
                // Two logins before the restart and one more for each client after it make four
                // identical log lines.
                Assert.Equal(4, Contar("ProgramLogin reconecta,clave"));
            }
            finally
            {
                _host.Close();
            }
        }

        [Fact]
        public void Dispose_CierraElCanal()
        {
            KBiPrepd _kb = Conectar(g_puerto, "cierre");
            _kb.Dispose();
            // After Dispose, any call is expected to fail with a COMException.
            Assert.Throws<COMException>(() => _kb.BuscarFechaServidor());
        }
    }
}
