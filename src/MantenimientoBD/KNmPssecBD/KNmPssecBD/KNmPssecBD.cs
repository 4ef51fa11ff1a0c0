/*
 * Exposes a COM-registered class that forwards each call to a WCF service channel. It reshapes COM
 * variants such as DBNull or single values into the object[] the contract expects, and rethrows
 * service failures as COMException. Set_Appserver must run first, since it builds the channel held
 * in com. ProgramLogin records its input so that InicializaServer can rebuild the channel and log
 * in again with the same data. AS_ApplyUpdates, AS_GetRecords, AS_DataRequest,
 * AS_GetProviderNames, AS_GetParams, AS_RowRequest and EjecutarSQL use that to retry once after a
 * dropped connection; the rest report the failure instead. Dispose releases the channel.
 */
using KactusDiscovery;
using KNmPssecBD.ServiceReference;
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPssecBD
{
    //INTERFACE
    [ComVisible(true)]
    [Guid("012A6F96-E072-49AB-AA37-C1AC20AEAC45")]
    public interface IKNmPssec
    {
        //Informacion del AppServer
        void Set_Appserver(string p_servidor, string p_puerto);
        /// <summary>
        /// Returns the service's result code. When the connection drops or times out it returns 1
        /// and puts the exception text in p_txtError instead of throwing, which InicializaServer
        /// depends on.
        /// </summary>
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams
                                            , string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        int DiviPol(object pDataIn, out object pDataOut, out string pStError);
    }

    //CLASS
    [ComVisible(true)]
    [Guid("10A29416-2265-479A-9320-5F04EC9FB38B")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPssecBD.KNmPssec")]
    public class KNmPssec : IKNmPssec, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel proxy used by every forwarding method. It is null until Set_Appserver runs, so
        /// calling a forwarding method earlier ends in a COMException naming
        /// NullReferenceException. InicializaServer replaces it on each reconnect.
        /// </summary>
        IAppServerService com;
        /// <summary>
        /// User-facing text about an inactivity timeout, appended to the exception type name when a
        /// failure is not retried. For example, a timeout in AS_GetParams yields
        /// "System.TimeoutException" followed directly by this text, while the later methods insert
        /// two spaces between them.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Login input kept from the last ProgramLogin call so a reconnect can replay it;
        /// g_data_out and g_Txterror only receive the replayed login's output.
        /// </summary>
        private object g_data_in;
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint last passed to Set_Appserver, reused by InicializaServer to rebuild the
        /// channel.
        /// </summary>
        private string g_servidor;
        private string g_puerto;

        /// <summary>
        /// Parameterless so COM can create the object; nothing is connected until Set_Appserver is
        /// called.
        /// </summary>
        public KNmPssec()
        { }

        /// <summary>
        /// Reconnects after a dropped channel by building a new channel to the stored endpoint and
        /// replaying the stored login. ProgramLogin signals a network failure by returning 1, so
        /// this turns that code into a COMException carrying the login's error text, and the
        /// caller's retry never runs.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Sends a delta of changes to the named provider. A null service result becomes
        /// DBNull.Value, which reaches COM callers as a Null variant rather than an empty one.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors,
          out int ErrorCount, ref object OwnerData)
        {
            // FaultException derives from CommunicationException, so it must be caught first.
            // Otherwise a service-side fault would trigger a reconnect and resend instead of being
            // reported.
            try
            {
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta,
                                MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException)
            {
                // The resend runs inside the catch block, so if it fails again the sibling catches
                // do not handle it and its exception reaches the caller unwrapped.
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta,
                MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object resultado = com.AS_ApplyUpdates(ProviderName, Delta,
                                MaxErrors, out ErrorCount, ref OwnerData);
                if (resultado == null)
                {
                    return DBNull.Value;
                }
                return resultado;
            }
            catch (Exception p_ex)
            {
                // Any other failure keeps the exception type name directly in front of its message
                // with no separator, e.g. "System.InvalidCastException" immediately followed by
                // the message text.
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }

        /// <summary>
        /// Fetches records from the named provider. The contract takes Params as object[], so a COM
        /// DBNull first becomes an empty string, and any non-array value, that string included, is
        /// wrapped in a one-element array; a DBNull therefore reaches the service as { "" }.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut,
         int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }
            if (Params is System.DBNull)
            {
                Params = "";
            }
            object[] registro;
            if (Params is object[])
            {
                registro = (object[])Params;
            }
            else
            {
                registro = new object[1] { Params };
            }

            try
            {
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                            Options, CommandText, ref registro, ref OwnerData);
                // Whatever the service returns through the ref array stays in registro. The
                // caller's Params is set to an empty string after every successful call, including
                // the retried ones.
                Params = "";
                return result;
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                Options, CommandText, ref registro, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object result = com.AS_GetRecords(ProviderName, Count, out RecsOut,
                                Options, CommandText, ref registro, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }

        /// <summary>
        /// Forwards a data request. Any non-DBNull Data is cast to object[] before the try, so a
        /// value that is not an array surfaces as InvalidCastException rather than COMException.
        /// DBNull becomes { "" }.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] registro;
            if (!(Data is System.DBNull))
            {
                registro = (object[])Data;
            }
            else
            {
                registro = new object[1] { "" };
            }
            try
            {
                return com.AS_DataRequest(ProviderName, registro);
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException)
            {
                // Only a dropped connection is retried here. A timeout is reported with the
                // inactivity message instead, unlike AS_ApplyUpdates and AS_GetRecords, which
                // retry both.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, registro);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }

        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException)
            {
                // Same handling as AS_DataRequest: reconnect and retry once on
                // CommunicationException, inactivity message on timeout.
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference so the service's changes reach the COM caller.
        /// Reconnect-and-retry applies only to CommunicationException.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }

        /// <summary>
        /// Row is passed through as given without reshaping. Retry rules match AS_GetParams.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }

        /// <summary>
        /// Runs a command on the provider without retrying. A dropped connection is reported with
        /// just its own message, without the type name or the inactivity text.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }


        /// <summary>
        /// Stores p_data_in before calling the service so InicializaServer can replay the same
        /// login later, even if this attempt fails. A non-array input makes the cast throw, which
        /// ends in a COMException.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                object[] regout;
                int result = com.ProgramLogin((object[])p_data_in, out regout, out p_txtError);
                p_data_out = regout;
                return result;
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                // Network failures come back as code 1 with p_data_out set to 0 rather than being
                // thrown, so InicializaServer can detect them and raise its own error.
                p_data_out = 0;
                p_txtError = p_ex.Message;
                return 1;
            }
            catch (TimeoutException p_ex)
            {
                p_data_out = 0;
                p_txtError = p_ex.Message;
                return 1;
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.Message);
            }

        }

        /// <summary>
        /// Generic call that takes and returns arrays. A DBNull input is sent as { "" }; any other
        /// input is cast before the try, so a non-array raises InvalidCastException unwrapped.
        /// There is no retry: both connection failures and timeouts report the inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] regin;
            if (pDataIN is System.DBNull)
            {
                regin = new object[1] { "" };
            }
            else
            {
                regin = (object[])pDataIN;
            }
            try
            {
                object[] regout;
                int result = com.Generic(regin, out regout);
                pDataOUT = regout;
                return result;
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + p_ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's date and time. From this method on, errors put two spaces between
        /// the exception type name and the text, and only EjecutarSQL retries.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + p_ex.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                // Sends the program code to the service; the method returns nothing, so success is
                // only the absence of an exception.
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + p_ex.Message);
            }
        }

        /// <summary>
        /// pArrPrograma must be an object[]. The cast sits inside the try, so a wrong type becomes
        /// a COMException naming InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams
                                        , string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] arrTemporalSalida;
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out arrTemporalSalida);
                // Copied through a local because an out object[] from the contract cannot bind
                // directly to the out object parameter.
                pDataOUT = arrTemporalSalida;
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + p_ex.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; the input must be an object[].
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + p_ex.Message);
            }
        }

        /// <summary>
        /// Sends the array to the service and returns nothing. Failures are reported as in
        /// GenerarRMT.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {

            try
            {
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + p_ex.Message);
            }
        }

        /// <summary>
        /// Runs SQL through the service and returns its code with output rows and error text.
        /// Unlike the other methods from BuscarFechaServidor on, it reconnects and retries once on
        /// both CommunicationException and TimeoutException, recasting pDataIN for the resend.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] arrTemporalSalida;
                int resultado = com.EjecutarSQL((object[])pDataIN, out arrTemporalSalida, out pStError);
                pDataOUT = arrTemporalSalida;
                return resultado;
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                object[] arrTemporalSalida;
                int resultado = com.EjecutarSQL((object[])pDataIN, out arrTemporalSalida, out pStError);
                pDataOUT = arrTemporalSalida;
                return resultado;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                object[] arrTemporalSalida;
                int resultado = com.EjecutarSQL((object[])pDataIN, out arrTemporalSalida, out pStError);
                pDataOUT = arrTemporalSalida;
                return resultado;
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + p_ex.Message);
            }
        }

        /// <summary>
        /// Same shape as EjecutarSQL but with no retry: connection failures and timeouts are
        /// reported with the inactivity message.
        /// </summary>
        public int DiviPol(object pDataIn, out object pDataOut, out string pStError)
        {
            try
            {
                object[] arrTemporalSalida;
                int resultado = com.DiviPol((object[])pDataIn, out arrTemporalSalida, out pStError);
                pDataOut = arrTemporalSalida;
                return resultado;
            }
            catch (FaultException p_ex)
            {
                throw new COMException(p_ex.Message);
            }
            catch (CommunicationException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + Message);
            }
            catch (Exception p_ex)
            {
                throw new COMException(p_ex.GetType().FullName + "  " + p_ex.Message);
            }
        }

        /// <summary>
        /// Records the endpoint for later reconnects and replaces com with a new channel from
        /// ServiceWrapper. It does not log in; InicializaServer follows it with ProgramLogin.
        /// </summary>
        public void Set_Appserver(string p_servidor, string p_puerto)
        {
            g_servidor = p_servidor;
            g_puerto = p_puerto;
            com = new ServiceWrapper<IAppServerService>(p_servidor, p_puerto).Channel;
        }

        void OnChannelFaulted(object sender, EventArgs e) { }
        /// <summary>
        /// Releases the channel. A faulted WCF channel is aborted because Close on it throws, while
        /// a healthy one is closed normally. Nothing happens if Set_Appserver was never called.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }

    }
}
