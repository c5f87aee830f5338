// Stand-in for the KBiPrepdWCF back-end service (the maker's application server over its database):
// providers kept in memory, SQL run on one in-memory SQLite database, every answer computed from what is sent.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using KBiPrepdBD.ServiceReference;
using Mono.Data.Sqlite;

namespace KBiPrepdWCF
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, IncludeExceptionDetailInFaults = true)]
    public class KBiPrepdWCF : IKBiPrepdWCF
    {
        private class Proveedor
        {
            public List<byte[]> Registros = new List<byte[]>();
            public object Params;
        }

        public static readonly List<string> Bitacora = new List<string>();
        private static readonly Dictionary<string, Proveedor> g_proveedores = new Dictionary<string, Proveedor>();
        private static readonly object g_bloqueoSQL = new object();
        private static SqliteConnection g_conexion;
        private string g_usuario;

        private static void Anotar(string pStOperacion, object pDataIN)
        {
            object[] _lista = pDataIN as object[];
            string _linea = pStOperacion + " " + (_lista != null ? string.Join(",", _lista) : pDataIN);
            Console.WriteLine(_linea);
            lock (Bitacora)
            {
                Bitacora.Add(_linea);
            }
        }

        private void ValidarSesion()
        {
            if (g_usuario == null)
            {
                throw new FaultException("Sesión no iniciada");
            }
        }

        private Proveedor BuscarProveedor(string pStNombre, bool pCrear)
        {
            ValidarSesion();
            Proveedor _proveedor;
            if (!g_proveedores.TryGetValue(pStNombre, out _proveedor))
            {
                if (!pCrear)
                {
                    throw new FaultException("Proveedor " + pStNombre + " no existe");
                }
                _proveedor = new Proveedor();
                g_proveedores[pStNombre] = _proveedor;
            }
            return _proveedor;
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            lock (g_proveedores)
            {
                BuscarProveedor(ProviderName, true).Registros.Add((byte[])Delta);
            }
            ErrorCount = 0;
            return null;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            lock (g_proveedores)
            {
                List<byte[]> _registros = BuscarProveedor(ProviderName, false).Registros;
                List<byte[]> _leidos = Count < 0 ? _registros : _registros.Take(Count).ToList();
                RecsOut = _leidos.Count;
                return _leidos.SelectMany(_r => _r).ToArray();
            }
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            ValidarSesion();
            return string.Join(",", Data);
        }

        public object AS_GetProviderNames()
        {
            ValidarSesion();
            lock (g_proveedores)
            {
                return string.Join(",", g_proveedores.Keys);
            }
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            lock (g_proveedores)
            {
                return BuscarProveedor(ProviderName, false).Params;
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            ValidarSesion();
            return Row;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            ValidarSesion();
            if (string.IsNullOrEmpty(CommandText))
            {
                throw new FaultException("Comando vacío");
            }
            lock (g_proveedores)
            {
                BuscarProveedor(ProviderName, true).Params = Params;
            }
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            Anotar("ProgramLogin", pDataIN);
            string _usuario = pDataIN != null && pDataIN.Length > 0 ? pDataIN[0] as string : null;
            if (string.IsNullOrEmpty(_usuario))
            {
                pDataOUT = new object[0];
                pStError = "Usuario no válido";
                return 1;
            }
            g_usuario = _usuario;
            pDataOUT = new object[] { _usuario };
            pStError = "";
            return 0;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            ValidarSesion();
            pDataOUT = pDataIN;
            return 0;
        }

        public DateTime BuscarFechaServidor()
        {
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            ValidarSesion();
            Anotar("ActualizarSalidas", pStCodProg);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            ValidarSesion();
            string _carpeta = AppDomain.CurrentDomain.BaseDirectory;
            pDataOUT = pArrPrograma.Select(_p => (object)Path.Combine(_carpeta, _p + ".exe")).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            ValidarSesion();
            Anotar("GenerarRMT", pDataIN);
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            ValidarSesion();
            Anotar("AsignaEmpresa", pDataIN);
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            ValidarSesion();
            pStError = "";
            List<object> _valores = new List<object>();
            lock (g_bloqueoSQL)
            {
                try
                {
                    if (g_conexion == null)
                    {
                        g_conexion = new SqliteConnection("Data Source=:memory:");
                        g_conexion.Open();
                    }
                    using (SqliteCommand _comando = new SqliteCommand((string)pDataIN[0], g_conexion))
                    using (SqliteDataReader _lector = _comando.ExecuteReader())
                    {
                        if (_lector.FieldCount == 0)
                        {
                            _valores.Add(_lector.RecordsAffected);
                        }
                        while (_lector.Read())
                        {
                            for (int _i = 0; _i < _lector.FieldCount; _i++)
                            {
                                _valores.Add(_lector.IsDBNull(_i) ? null : _lector.GetValue(_i));
                            }
                        }
                    }
                }
                catch (SqliteException _e)
                {
                    pDataOUT = new object[0];
                    pStError = _e.Message;
                    return 1;
                }
            }
            pDataOUT = _valores.ToArray();
            return 0;
        }
    }
}
