/*
 * Exposes a COM class, KNmCotra, that passes the Midas IAppServer data calls and a set of login,
 * query and SQL operations on to a WCF channel held in the field com. Call Set_Appserver first: it
 * stores the server and port and creates the channel. ProgramLogin then saves its input, so
 * InicializaServer can build a new channel and repeat the same login after a broken connection.
 * Each forwarding method turns service faults and unexpected exceptions into COMException. On a
 * communication failure, and in some methods on a timeout, it reconnects through InicializaServer
 * and retries once; other methods report an inactivity message instead. Dispose closes or aborts
 * the channel depending on its state.
 */
using System;
using System.Runtime.InteropServices;
using Midas;
using System.ServiceModel;


using KNmCotraBD.ServiceReference;

namespace KNmCotraBD {
    #region Clase KNmCotra

    /// <summary>
    /// AutoDual exposes the public members to COM clients for both late and early binding, and the
    /// Guid and ProgId identify the class when it is registered.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("D572AD0F-EBC6-4F3B-B952-B0469BADD2B2")]
    [ProgId("KNmCotraBD.KNmCotra")]
    [ComVisible(true)]
    public class KNmCotra : IKNmCotra, IAppServer, IDisposable
    {
        /// <summary>
        /// Stays null until Set_Appserver runs. Calling any operation earlier raises a
        /// NullReferenceException inside the try block, and the general catch turns it into a
        /// COMException carrying the type name.
        /// </summary>
        IKNmCotraWCF com;



        #region "Midas.IAppServer"

        /// <summary>
        /// Passes a client delta to the service and returns its result. Communication and timeout
        /// failures trigger one reconnect and one retry.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                // A null result is replaced by DBNull.Value, so the COM caller gets a null variant
                // rather than an empty one.
                if (dato == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return dato;
                }
            }
            catch (FaultException ex)
            {
                // FaultException derives from CommunicationException, so this catch must come
                // before the next one; the compiler rejects the reverse order. Only the service's
                // fault message is passed on.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                // Builds a new channel, logs in again and repeats the call once. The retry is
                // outside any try, so a second failure reaches the caller as the raw exception,
                // and a failed login surfaces as the COMException thrown by InicializaServer.
                InicializaServer();
                object dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (dato == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return dato;
                }
            }
            catch (TimeoutException timeoutEx)
            {
                // A timeout is handled the same way as a communication failure: reconnect, then a
                // single retry.
                InicializaServer();
                object dato = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);
                if (dato == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return dato;
                }
            }
            catch (Exception ex)
            {
                // The exception type name and message are joined with no separator between them.
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Reads records from a provider. The COM Params variant has to be reshaped into the object
        /// array that the WCF contract expects.
        /// </summary>
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null CommandText becomes an empty string before it is sent.
            if (CommandText == null) { CommandText = ""; }
            // DBNull becomes "" and is then wrapped below, so the service receives the one-element
            // array {""}.
            if (Params == DBNull.Value) { Params = ""; }
            object[] param;
            // An existing array is passed as is. Any single value, for example the string "x", is
            // wrapped as {"x"}.
            if (Params is object[] && !(Params is DBNull))
            {
                param = (object[])Params;
            }
            else
            {
                param = new object[] { Params };
            }

            try
            {
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                // After the call, Params is set to "". The parameter array changed by the service
                // stays in param and is not copied back to the caller.
                Params = "";
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);

            }
            catch (CommunicationException comEx)
            {
                // Reconnects and retries once with the same param array and OwnerData.
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return result;
            }
            catch (TimeoutException timeoutEx)
            {
                InicializaServer();
                var result = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref param, ref OwnerData);
                Params = "";
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] param;
            // DBNull is sent as {""}. Any other value must already be an object array. This cast
            // comes before the try, so if it fails, the catch blocks below do not convert the
            // error.
            if (Data is DBNull)
            {
                param = new object[] { "" };
            }
            else
            {
                param = (object[])Data;
            }

            try
            {
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                // Only a communication failure is retried. A timeout is reported below with the
                // inactivity message instead.
                InicializaServer();
                return com.AS_DataRequest(ProviderName, param);
            }
            catch (TimeoutException timeoutEx)
            {
                // The text is the exception type name followed directly by MensajeInactividad.
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Follows the same error pattern as AS_DataRequest: a connection failure gets a reconnect
        /// and retry, and a timeout gets the inactivity message.
        /// </summary>
        public object AS_GetProviderNames()
        {
            try
            {
                return com.AS_GetProviderNames();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                InicializaServer();
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// OwnerData is passed by reference, so whatever value the service returns for it flows
        /// back to the COM caller.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                InicializaServer();
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Same error handling as AS_GetParams; Row and RequestType are forwarded unchanged.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                InicializaServer();
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        /// <summary>
        /// Unlike the other data calls, AS_Execute never reconnects. A communication failure only
        /// reports its message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new System.Runtime.InteropServices.COMException(comEx.Message);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        #endregion "Midas.IAppServer"

        #region "IKNmCotraBD"

        /// <summary>
        /// Método que realiza el login al servidor y guarda los datos de entrada para poder repetirlo al reconectar.
        /// </summary>
        /// <param name="p_data_in">COM VARIANT: arreglo con los datos de entrada del login.</param>
        /// <param name="p_data_out">COM VARIANT: arreglo con los datos que retorna el login.</param>
        /// <param name="p_txtError">Mensaje de error por si el login no es exitoso.</param>
        /// <returns>Retorna el valor de exito (0) o fracaso (1) del login.</returns>
        [ComVisible(true)]
        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // The input is saved before the call, even if the login later fails, so that
                // InicializaServer can replay exactly this login on a new channel.
                g_data_in = p_data_in;

                // The cast is inside the try. Input that is not an array reaches the general
                // catch, which reports only the message, without the type name.
                object[] param = (object[])p_data_in;
                object[] param2;
                var result = com.ProgramLogin(param, out param2, out p_txtError);
                p_data_out = param2;
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                // Connection and timeout failures return 1 instead of throwing, with p_data_out
                // set to 0 and the message in p_txtError. InicializaServer relies on this return
                // code to detect a failed login.
                p_data_out = 0;
                p_txtError = comEx.Message;
                return 1;
            }
            catch (TimeoutException timeoutEx)
            {
                p_data_out = 0;
                p_txtError = timeoutEx.Message;
                return 1;
            }
            catch (Exception ex)
            {
                // Unlike the other methods, this catch reports only the message, with no type
                // name.
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
        }

        /// <summary>
        /// Método para atender la llamada a un método desde un programa que esta utilizando el appserver
        /// </summary>
        /// <param name="pDataIN">Arreglo con los datos de entrada</param>
        /// <param name="pDataOUT">Arreglo con los datos de salida</param>
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] param;
            // DBNull input is sent as {""}. This cast runs before the try, just as in
            // AS_DataRequest.
            if (pDataIN is DBNull)
            {
                param = new object[] { "" };
            }
            else
            {
                param = (object[])pDataIN;
            }

            try
            {
                object[] param2;
                var result = com.Generic(param, out param2);
                pDataOUT = param2;
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                // Generic does not reconnect. Both connection loss and timeout are reported with
                // the inactivity message.
                throw new System.Runtime.InteropServices.COMException(comEx.GetType().FullName + this.MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + ex.Message);
            }
        }

        public DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                // From here on, the messages put two spaces between the type name and the text.
                throw new System.Runtime.InteropServices.COMException(comEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                com.ActualizarSalidas(pStCodProg);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new System.Runtime.InteropServices.COMException(comEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Sends a program array plus user data and returns the service's output array through
        /// pDataOUT. Neither failure is retried.
        /// </summary>
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // A value that is not an array reaches the general catch as an
                // InvalidCastException.
                object[] param = (object[])pArrPrograma;

                object[] param2;
                com.BuscarPathProgramaArreglo(param, pStParams, pStTipUsua, pStCodUsua, out param2);
                pDataOUT = param2;

            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new System.Runtime.InteropServices.COMException(comEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Returns the service's integer result unchanged. All failures are raised as COMException.
        /// </summary>
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;
                return com.GenerarRMT(param);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new System.Runtime.InteropServices.COMException(comEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        /// <summary>
        /// Sends the data array to the service. Nothing is returned, and no reconnect is attempted.
        /// </summary>
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] param = (object[])pDataIN;
                com.AsignaEmpresa(param);
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                throw new System.Runtime.InteropServices.COMException(comEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (TimeoutException timeoutEx)
            {
                throw new System.Runtime.InteropServices.COMException(timeoutEx.GetType().FullName + "  " + this.MensajeInactividad);
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }

        }

        /// <summary>
        /// Runs SQL through the service. Along with AS_GetRecords and AS_ApplyUpdates, it
        /// reconnects on both communication failure and timeout.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] param = (object[])pDataIN;
                object[] param2;
                var result = com.EjecutarSQL(param, out param2, out pStError);
                pDataOUT = param2;
                return result;
            }
            catch (FaultException ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.Message);
            }
            catch (CommunicationException comEx)
            {
                InicializaServer();
                // The array is cast again because variables declared in the try block are not in
                // scope inside a catch block.
                object[] param = (object[])pDataIN;
                object[] param2;
                var result = com.EjecutarSQL(param, out param2, out pStError);
                pDataOUT = param2;
                return result;
            }
            catch (TimeoutException timeoutEx)
            {
                InicializaServer();
                object[] param = (object[])pDataIN;
                object[] param2;
                var result = com.EjecutarSQL(param, out param2, out pStError);
                pDataOUT = param2;
                return result;
            }
            catch (Exception ex)
            {
                throw new System.Runtime.InteropServices.COMException(ex.GetType().FullName + "  " + ex.Message);
            }
        }

        #endregion "IKNmCotraBD"

        /// <summary>
        /// Used as the caller-visible text whenever a connection or timeout failure is not retried.
        /// </summary>
        private string MensajeInactividad = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";

        // == Atributos auxiliares
        private object g_data_in;
        /// <summary>
        /// These two fields only receive the output of the replayed login in InicializaServer, and
        /// g_Txterror supplies the message thrown when that login fails.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;

        /// <summary>
        /// Stored by Set_Appserver so that InicializaServer can rebuild the channel to the same
        /// endpoint.
        /// </summary>
        private string g_servidor;
        private string g_puerto;
        // == Atributos auxiliares

        /// <summary>
        /// Método para inicializar el servidor en caso que el servidor haya sido desmontado y se vuelva utilizar.
        /// </summary>
        private void InicializaServer()
        {
            // The new channel must exist before the login is repeated. The contract requires a
            // session, so the login has to run on the channel that later calls will use.
            Set_Appserver(g_servidor, g_puerto);
            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                // A failed replayed login is raised as a COMException with the service's error
                // text. It escapes from the catch block that called InicializaServer, so the
                // original operation is not retried.
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }

        /// <summary>
        /// Must be called before any other operation. It records the endpoint for reconnects and
        /// replaces the channel in com.
        /// </summary>
        public void Set_Appserver(string pStServidor, string pStPuerto)
        {
            g_servidor = pStServidor;
            g_puerto = pStPuerto;

            var factory = new KactusDiscovery.ServiceWrapper<KNmCotraBD.ServiceReference.IKNmCotraWCF>(pStServidor, pStPuerto);
            // Calling this again assigns a new channel to com without closing the previous one
            // here.
            com = factory.Channel;
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Hidden from COM, so only .NET callers can dispose the channel. A faulted WCF channel
        /// cannot be closed gracefully, so it is aborted; otherwise Close shuts it down in an
        /// orderly way.
        /// </summary>
        [ComVisible(false)]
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
    }
    #endregion

    #region "IKNmCotraBD"

    /// <summary>
    /// The COM interface for the operations outside IAppServer, with a fixed Guid. Early-bound
    /// clients depend on the order of its members, so reordering or inserting members changes the
    /// layout they see.
    /// </summary>
    [GuidAttribute("43F4DE4B-7EA6-4EAF-8D2A-CCD202E43908")]
    [ComVisible(true)]
    public interface IKNmCotra
    {
        /// <summary>
        /// Must be called first, then ProgramLogin, before any other member is used.
        /// </summary>
        void Set_Appserver(string pStServidor, string pStPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();

        void ActualizarSalidas(string pStCodProg);

        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);

        int GenerarRMT(object pDataIN);

        void AsignaEmpresa(object pDataIN);

        /// <summary>
        /// Returns the service's status code, with result rows in pDataOUT and error text in
        /// pStError.
        /// </summary>
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

    }
    #endregion
}
