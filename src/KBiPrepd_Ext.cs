/*
 * Exposes a remote application-server service to COM clients. The KBiPrepd class forwards both the
 * Midas.IAppServer data-provider calls and the program calls to a WCF channel, and turns service
 * failures into COMException. Set_Appserver must run first to build the channel from a server and
 * port. ProgramLogin records its input so that InicializaServer can later rebuild the channel and
 * log in again with the same data. Some methods retry once after such a reconnect when the channel
 * fails or times out; others just report the failure, often with the inactivity message. Variant
 * arguments arrive as object and are cast to object[] for the service.
 */
using System;
using System.Runtime.InteropServices;
using KBiPrepdBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KBiPrepdBD
{
    /// <summary>
    /// COM-visible contract with a fixed interface Guid; parameters that carry arrays are typed
    /// object so COM variant arrays can be passed, and the class casts them to object[] before
    /// calling the service.
    /// </summary>
    [ComVisible(true)]
    [Guid("C6360BBA-3431-4659-BCED-71958E8D7BBE")]
    public interface IKBiPrepd
    {
        void Set_Appserver(string pStServidor, string pStPuerto);
        /// <summary>
        /// Returns the service's login code; InicializaServer treats 1 as a failed login.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);


        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }

    /// <summary>
    /// COM clients reach this class through its ProgId and the AutoDual class interface, early or
    /// late bound. Each instance owns one channel in com, replaced on every Set_Appserver or
    /// reconnect, plus the last login input, so one instance holds one session with the service,
    /// whose contract requires sessions.
    /// </summary>
    [ComVisible(true)]
    [Guid("0530A87B-1128-47BD-97BB-B923828055FD")]
    [ProgId("KBiPrepdBD.KBiPrepd")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    public class KBiPrepd: IKBiPrepd, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// Null until Set_Appserver runs; a service call made before that fails on a null
        /// reference, which the catch-all clauses report as a COMException.
        /// </summary>
        private IKBiPrepdWCF com;

        /// <summary>
        /// Input of the latest ProgramLogin, kept so InicializaServer can replay the login; it is
        /// stored before the call, so even a failed login replaces it.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// These two only receive the outputs of a replayed login; the error text becomes the
        /// message of the COMException thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// Server and port from Set_Appserver, reused by InicializaServer to build a fresh channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        /// <summary>
        /// Appended to the exception type name when a call reports a lost session instead of
        /// retrying: directly after the name in the AS_ methods, after two spaces elsewhere.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// COM creation through the ProgId needs this public parameterless constructor; no channel
        /// exists until Set_Appserver is called.
        /// </summary>
        public KBiPrepd()
        {
        }

        /// <summary>
        /// Rebuilds the channel and logs in again with the stored input so the caller can repeat
        /// one failed call. It relies on Set_Appserver and ProgramLogin having already run on this
        /// instance. Only a return code of 1 throws; if the login itself hits a communication error
        /// or timeout, ProgramLogin returns 0 and the caller's retry goes ahead on the new channel.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw (new COMException(g_Txterror));
            }
        }

        /// <summary>
        /// Each call replaces com with a new channel from ServiceWrapper and remembers the endpoint
        /// for later reconnects.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;
            com = new ServiceWrapper<IKBiPrepdWCF>(pStServidor, pStPuerto).Channel;
        }

        #region Midas.IAppServer Members

        /// <summary>
        /// Retries once after a reconnect on either a communication failure or a timeout. The catch
        /// order matters: FaultException derives from CommunicationException, so it must be caught
        /// first, or service faults would trigger a reconnect.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
          
            try
            {
                object _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount,ref OwnerData);
                // A null reply becomes DBNull.Value, which COM interop hands over as a null
                // variant rather than an empty one.
                if (_result == null)
                    return DBNull.Value;
                else 
                    return _result;
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException)
            {
                // The retry runs inside the catch block, so an exception from InicializaServer or
                // from the second call leaves the method unwrapped; the clauses below do not cover
                // it.
                InicializaServer(); 
                object _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_result == null)
                    return DBNull.Value;
                else
                    return _result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object _result = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (_result == null)
                    return DBNull.Value;
                else
                    return _result;
            }
            catch (Exception _e)
            {
                // Keeps the exception type name in front of the message so the COM caller can tell
                // unexpected errors apart.
                throw new COMException(_e.GetType().FullName + _e.Message);
            }
        }

        /// <summary>
        /// Adapts the variant Params of the COM signature to the object[] the service expects, and
        /// retries once in the same way as AS_ApplyUpdates.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null) CommandText = "";
            // A DBNull Params becomes an empty string and then, like any non-array value, is
            // wrapped in a one-element array: DBNull gives [""], an integer 5 gives [5], and an
            // existing object[] is passed through as is.
            if (Params is DBNull) Params = "";
            object[] _par;
            if ((Params is object[])&& !(Params is DBNull)) _par = (object[])Params;
            else {
                _par = new object[1];
                _par[0]=Params;
            }
            try {
                object _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,  ref _par, ref OwnerData); 
                // The caller's Params comes back as an empty string; what the service writes back
                // into _par is not returned.
                Params = "";
                return _result; 
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText,  ref _par, ref OwnerData); 
                Params = "";
                return _result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object _result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref _par, ref OwnerData);
                Params = "";
                return _result;
            }
            catch (Exception _e)
            {
                throw new COMException(_e.GetType().FullName + _e.Message);
            }
        }

        /// <summary>
        /// A communication failure gets one reconnect and retry, but a timeout is reported to the
        /// caller as a lost session with the inactivity message.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] _par;
            // Data must be an object[] or DBNull, and DBNull is sent as [""]. The cast runs before
            // the try, so any other value fails with InvalidCastException instead of a
            // COMException.
            if (!(Data is DBNull)) _par = (object[])Data;
            else {
                _par = new object[1];
                _par[0] = "";
            }
            try {
                return com.AS_DataRequest(ProviderName, _par);
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_DataRequest(ProviderName, _par);
            }
            catch (TimeoutException _e)
            {
                throw new COMException(_e.GetType().FullName + Message);
            }
            catch (Exception _e)
            {
                throw new COMException(_e.GetType().FullName + _e.Message);
            }
        }

        /// <summary>
        /// Same error mapping as AS_DataRequest: reconnect and retry on a communication failure,
        /// inactivity message on a timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException _e)
            {
                throw new COMException(_e.GetType().FullName + Message);
            }
            catch (Exception _e)
            {
                throw new COMException(_e.GetType().FullName + _e.Message);
            }
        }

        /// <summary>
        /// Follows the same pattern, passing OwnerData by reference on both the first call and the
        /// retry so the service's value reaches the caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException _e)
            {
                throw new COMException(_e.GetType().FullName + Message);
            }
            catch (Exception _e)
            {
                throw new COMException(_e.GetType().FullName + _e.Message);
            }
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException _e)
            {
                throw new COMException(_e.GetType().FullName + Message);
            }
            catch (Exception _e)
            {
                throw new COMException(_e.GetType().FullName + _e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Never retries: a communication failure returns its own message and a timeout the
        /// inactivity message, both as COMException.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (TimeoutException _e)
            {
                throw new COMException(_e.GetType().FullName + Message);
            }
            catch (Exception _e)
            {
                throw new COMException(_e.GetType().FullName + _e.Message);
            }
        }
        #region IKBiPrepd Members

        /// <summary>
        /// Serves as both the first login and the one replayed by InicializaServer. Communication
        /// failures and timeouts are not thrown: they return 0, with the exception message in
        /// p_txtError and 0 in p_data_out. Service faults and other errors, including a p_data_in
        /// that is not an object[], become COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the call so a later reconnect can repeat this login even if this
                // attempt fails.
                g_data_in = p_data_in;

                object[] _data_out;
                int _ret = com.ProgramLogin((object[])p_data_in, out _data_out, out p_txtError);
                p_data_out = _data_out;
                return _ret;
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (System.ServiceModel.CommunicationException _e)
            {
                p_data_out = 0;
                p_txtError = _e.Message;
                return 0;
            }
            catch (TimeoutException _e)
            {
                p_data_out = 0;
                p_txtError = _e.Message;
                return 0;
            }
            catch (Exception _e)
            {
                throw(new COMException(_e.Message));
            }
        }
        #endregion

        #region IKBiPrepd Members


        /// <summary>
        /// DBNull input is sent as [""], and any other non-array input fails the cast outside the
        /// try. No reconnect happens here, so communication failures and timeouts both surface as
        /// the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] _lst;
            if (pDataIN is DBNull)
            {
                _lst = new object[1];
                _lst[0] = "";
            }
            else _lst = (object[])pDataIN;

            try
            {
                object[] _lstout;
                int _ret = com.Generic(_lst, out _lstout);
                pDataOUT = _lstout;
                return _ret;
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException _e)
            {
                throw (new COMException(_e.GetType().FullName + Message));
            }
            catch (TimeoutException _e)
            {
                throw (new COMException(_e.GetType().FullName + Message));
            }
            catch (Exception _e)
            {
                throw (new COMException(_e.GetType().FullName + _e.Message));
            }
        }
        /// <summary>
        /// This method and the ones after it up to AsignaEmpresa never reconnect; communication
        /// failures and timeouts surface as the exception type name, two spaces and the inactivity
        /// message.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  "+Message));
            }
            catch (TimeoutException _e)
            {
                throw (new COMException(_e.GetType().FullName+ "  " + Message));
            }
            catch (Exception _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + _e.Message));
            }


        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
                 
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (Exception _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + _e.Message));
            }

        }

       /// <summary>
       /// The cast to object[] is inside the try, here and in GenerarRMT and AsignaEmpresa, so a
       /// wrong argument type ends in the catch-all COMException with its type name.
       /// </summary>
       public void   BuscarPathProgramaArreglo(object pArrPrograma,string pStParams,string pStTipUsua,string pStCodUsua,out object pDataOUT)
        {
            try
            {
               
                object[] _lstout;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma,pStParams,pStTipUsua,pStCodUsua,out _lstout);
             
                pDataOUT = _lstout;

            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (Exception _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + _e.Message));
            }

        }
        public int GenerarRMT(object pDataIN)
        {
            try
            {

                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (Exception _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + _e.Message));
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (TimeoutException _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + Message));
            }
            catch (Exception _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + _e.Message));
            }

        }
        #endregion
        #region IKBiPrepd Members


        /// <summary>
        /// Retries once with the same input after a reconnect on either a communication failure or
        /// a timeout; exceptions from the retry propagate unwrapped because they are raised inside
        /// the catch block.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {

            int _ret;
            object[] _data_out;
            try
            {
                _ret = com.EjecutarSQL((object[])pDataIN, out  _data_out, out pStError);
                pDataOUT = _data_out;
                return _ret;
            }
            catch (System.ServiceModel.FaultException _e)
            {
                throw (new COMException(_e.Message));
            }
            catch (CommunicationException)
            {
                InicializaServer(); //Inicializa el appserver si se cayó el anterior en el loging
                _ret = com.EjecutarSQL((object[])pDataIN, out _data_out, out pStError);
                pDataOUT = _data_out;
                return _ret;
            }
            catch (TimeoutException)
            {
                InicializaServer(); //Inicializa el appserver si se cayó el anterior en el loging
                _ret = com.EjecutarSQL((object[])pDataIN, out _data_out, out pStError);
                pDataOUT = _data_out;
                return _ret;
            }
            catch (Exception _e)
            {
                throw (new COMException(_e.GetType().FullName + "  " + _e.Message));
            }



        }
        #endregion


        #region IDisposable Members

        public void Dispose()
        {
            if (com != null)
            {
                // The cast expects the channel object to also implement IClientChannel, as WCF
                // channel proxies do. A faulted channel is aborted because Close on a faulted WCF
                // channel throws.
                IClientChannel _channel = (IClientChannel)com;
                if (_channel.State == System.ServiceModel.CommunicationState.Faulted)
                {
                    _channel.Abort();
                }
                else
                {
                    _channel.Close();
                }
            }
        }

        #endregion
    }
}
