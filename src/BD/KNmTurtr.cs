/*
 * Bridges COM clients to a remote session-based WCF service: each public method casts its
 * arguments to the shapes the service contract expects, calls the channel held in com, and turns
 * failures into COMException. Set_Appserver has to run first, since it stores the server and port
 * and creates that channel. ProgramLogin saves its input so that InicializaServer can later build
 * a new channel and log in again with the same data. Most provider calls and EjecutarSQL use this
 * to recover from a dropped connection by reconnecting and repeating the request once, while the
 * other methods report transport failures straight away. Dispose ends the channel.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using KNmTurtrBD.ServiceReference;
using System.ServiceModel;
using KactusDiscovery;

namespace KNmTurtrBD
{
    [ProgId("KNmTurtrBD.KNmTurtr")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ComVisible(true)]
    [Guid("076EA6A1-FB24-4A86-8BA0-37F28B9F5407")]
    public class KNmTurtr : IKNmTurtr, IAppServer, IDisposable
    {
        /// <summary>
        /// Channel to the remote service; null until Set_Appserver runs, and replaced on every
        /// later call to it, including the one made from InicializaServer.
        /// </summary>
        private IWcfService com;
        /// <summary>
        /// Used instead of the transport's own text when a timeout or communication failure is
        /// reported without a retry, appended after the exception's type name.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        /// <summary>
        /// Login input captured by ProgramLogin and replayed by InicializaServer; it stays null
        /// until ProgramLogin has been called once.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Outputs of the last replayed login; InicializaServer checks g_data_out and uses
        /// g_Txterror as the message of its exception.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Endpoint kept from Set_Appserver so InicializaServer can build a fresh channel to the
        /// same server and port.
        /// </summary>
        private string g_Servidor;
        private string g_Puerto;

        /// <summary>
        /// Leaves com null, so Set_Appserver must be called before any service method.
        /// </summary>
        public KNmTurtr()
        {
            
        }

        #region IAppServer Members

        /// <summary>
        /// Reconnects after a dropped session by building a new channel from the stored endpoint
        /// and repeating the saved login. A result of 1, or an int in the login output, counts as
        /// failure and raises a COMException with the login's error text; otherwise control returns
        /// and the caller repeats its own request.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_Servidor, g_Puerto);
            // Sin conexión, ProgramLogin devuelve 0 y deja 0 en los datos de salida
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1 || g_data_out is int)
            {
                throw new COMException(g_Txterror);
            }
        }

        public void Set_Appserver(string pServidor, string pPuerto)
        {
            g_Servidor = pServidor;
            g_Puerto = pPuerto;

            // Dispose casts this channel to IClientChannel, so the wrapper has to yield a WCF
            // client channel rather than a plain implementation of the contract.
            com = new ServiceWrapper<IWcfService>(pServidor, pPuerto).Channel;
        }

        /// <summary>
        /// A null reply is mapped to DBNull.Value so COM clients receive a database null instead of
        /// an empty reference. A communication error or timeout triggers one reconnect and a single
        /// repeat of the call; an error in that repeat is not wrapped.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            object ad_Return;

            try
            {
                ad_Return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ad_Return ?? DBNull.Value;
            }
            catch (FaultException e)
            {
                // Server-side faults pass through with their message only, without the exception
                // type name that prefixes the other failures.
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                ad_Return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ad_Return ?? DBNull.Value;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ad_Return = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                return ad_Return ?? DBNull.Value;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Unlike the other provider calls this one never reconnects: a communication error keeps
        /// its own message, while a timeout is reported with the inactivity message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// The service contract wants a non-null command text and an object array of parameters, so
        /// both are normalized first.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            if (CommandText == null)
            {
                CommandText = "";
            }

            // DBNull becomes an empty string that the next step wraps, giving a one-element array
            // holding "". Any other non-array value, null included, is wrapped the same way, so 5
            // becomes an array holding 5.
            if (Params is DBNull)
            {
                Params = "";
            }

            object[] ad_Params;

            if (Params is object[])
            {
                ad_Params = (object[])Params;
            }
            else
            {
                ad_Params = new object[1];
                ad_Params[0] = Params;
            }

            object ad_Return;

            try
            {
                ad_Return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ad_Params, ref OwnerData);
                // After a successful call the caller's Params is reset to an empty string;
                // whatever the service returns through the ref array stays in ad_Params and is not
                // handed back.
                Params = "";
                return ad_Return;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                ad_Return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ad_Params, ref OwnerData);
                Params = "";
                return ad_Return;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                ad_Return = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref ad_Params, ref OwnerData);
                Params = "";
                return ad_Return;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Data must be DBNull or an object array; DBNull is sent as a one-element array holding an
        /// empty string, and anything else is cast directly.
        /// </summary>
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ad_Data;

            if (!(Data is DBNull))
            {
                ad_Data = (object[])Data;
            }
            else
            {
                ad_Data = new object[1];
                ad_Data[0] = "";
            }

            try
            {
                return com.AS_DataRequest(ProviderName, ad_Data);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // Here only a communication error leads to a reconnect and retry; a timeout is
                // reported with the inactivity message.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, ad_Data);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Follows the same recovery as AS_DataRequest: reconnect and retry on a communication
        /// error, inactivity message on timeout.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }

        /// <summary>
        /// OwnerData goes to the service by reference, so the value the service sends back replaces
        /// the caller's.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Row is forwarded as given, without the DBNull or array normalization that the data calls
        /// perform.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }



        /// <summary>
        /// Stores the raw input first, so a later reconnect replays it even when this attempt
        /// fails. A transport failure is reported through the return value and outputs, with the
        /// exception text in p_txtError, while faults and other errors still throw.
        /// </summary>
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                g_data_in = p_data_in;
                // A non-array input fails this cast and surfaces as a COMException from the last
                // catch.
                object[] a_DataIn = (object[])p_data_in;
                object[] a_DataOut;

                int result = com.ProgramLogin(a_DataIn, out a_DataOut, out p_txtError);

                p_data_out = a_DataOut;
                return result;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (TimeoutException e)
            {
                p_data_out = 0;
                p_txtError = e.Message;
                return 0;
            }
            catch (Exception e)
            {
                throw new COMException(e.Message);
            }
        }

        /// <summary>
        /// DBNull input becomes a one-element array holding an empty string; any other input must
        /// be an object array. Transport failures are not retried, and the client gets the
        /// inactivity message.
        /// </summary>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] a_DataIn;

            if (pDataIN is DBNull)
            {
                a_DataIn = new object[1];
                a_DataIn[0] = "";
            }
            else
            {
                a_DataIn = (object[])pDataIN;
            }

            try
            {
                object[] a_DataOut;

                int result = com.Generic(a_DataIn, out a_DataOut);

                pDataOUT = a_DataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        /// <summary>
        /// Returns the server's date and time. This method and the ones after it up to
        /// AsignaEmpresa separate the exception type name from the text with two spaces and never
        /// reconnect.
        /// </summary>
        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }

        /// <summary>
        /// The program array is cast inside the try, so a non-array argument comes back as a
        /// COMException whose text starts with System.InvalidCastException.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] a_arrPrograma = (object[])pArrPrograma;
                object[] a_DataOut;

                com.BuscarPathProgramaArreglo(a_arrPrograma, pStParams, pStTipUsua, pStCodUsua, out a_DataOut);
                pDataOUT = a_DataOut;

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Returns the service's integer result unchanged; any failure, transport ones included,
        /// ends in a COMException rather than a status code.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] a_DataIn = (object[])pDataIN;

                return com.GenerarRMT(a_DataIn);

            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Sends the data array without any result, so a failed call shows only through the thrown
        /// COMException.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] a_DataIn = (object[])pDataIN;

                com.AsignaEmpresa(a_DataIn);
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (TimeoutException e)
            {
                throw new COMException(e.GetType().FullName + "  " + Message);
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        /// <summary>
        /// Like AS_GetRecords, this recovers from both communication errors and timeouts by
        /// reconnecting once and repeating the cast and the call.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] a_DataIn = (object[])pDataIN;
                object[] a_DataOut;

                int result = com.EjecutarSQL(a_DataIn, out a_DataOut, out pStError);
                pDataOUT = a_DataOut;
                return result;
            }
            catch (FaultException e)
            {
                throw new COMException(e.Message);
            }
            catch (CommunicationException)
            {
                // If the reconnect fails, the COMException from InicializaServer leaves here and
                // the query is not repeated.
                InicializaServer();

                object[] a_DataIn = (object[])pDataIN;
                object[] a_DataOut;

                int result = com.EjecutarSQL(a_DataIn, out a_DataOut, out pStError);
                pDataOUT = a_DataOut;
                return result;
            }
            catch (TimeoutException)
            {
                InicializaServer();

                object[] a_DataIn = (object[])pDataIN;
                object[] a_DataOut;

                int result = com.EjecutarSQL(a_DataIn, out a_DataOut, out pStError);
                pDataOUT = a_DataOut;
                return result;
            }
            catch (Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }

        }
        #endregion

        #region IDisposable Members

        void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// A faulted channel can only be aborted, since closing it would throw; in any other state
        /// it is closed normally so the session ends in an orderly way. Before Set_Appserver has
        /// run there is nothing to end.
        /// </summary>
        public void Dispose()
        {
            if (com != null)
            {
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                {
                    ((IClientChannel)com).Abort();
                }
                else
                {
                    ((IClientChannel)com).Close();
                }
            }
        }

        #endregion
    }
}
