/*
 * Bridges COM clients to a session-based WCF service. Each public method turns COM-friendly object
 * arguments into the object[] shapes the service contract expects, forwards the call over the
 * shared channel in com, and turns WCF failures into COMException. Set_Appserver must run before
 * anything else, and ProgramLogin must run before any reconnect can work, because InicializaServer
 * replays both from the cached server, service and login data. On a CommunicationException some
 * methods reconnect and retry once, while others only report the failure. Dispose releases the
 * channel.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmIntueBD
{
    /// <summary>
    /// AutoDual exposes the class's public members to COM as a dual interface, and the ProgId lets
    /// COM and script clients create the object by name.
    /// </summary>
    [Guid("BE3E6A9D-B681-4BAE-B41D-1C0C61F54275")]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmIntueBD.KNmIntue")]
    [ComVisible(true)]

    public class KNmIntue : IKNmIntue, Midas.IAppServer, IDisposable
    {
        /// <summary>
        /// The channel proxy shared by every call. It stays null until Set_Appserver runs, so an
        /// earlier call fails with a NullReferenceException, which the general catch blocks rethrow
        /// as COMException.
        /// </summary>
        private ServiceReference.IKNmIntueWCF com = null;

        //cache:
        private object g_data_in;
        /// <summary>
        /// g_data_out and g_Txterror receive the output of the replayed login in InicializaServer.
        /// g_data_in, above, keeps the last login input so that a reconnect can send it again.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /********************************************/


        //Constructor:
        public KNmIntue()
        {

        }

        /// <summary>
        /// Rebuilds the channel from the saved server and service names, then logs in again with
        /// the cached input, so the session the contract requires exists before a retry.
        /// ProgramLogin reports transport failures as 1 instead of throwing, and that result, like
        /// a server-side 1, becomes a COMException carrying the error text.
        /// </summary>
        private void InicializaServer()
        {
            Set_Appserver(g_StServidor, g_StServicio);

            if (ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
            {
                throw new System.Runtime.InteropServices.COMException(g_Txterror);
            }
        }
        /********************************************/

        //appServer:
        public void Set_Appserver(string pStServidor, string pStServicio)
        {
            // The names are kept so that InicializaServer can later recreate the channel against
            // the same endpoint.
            g_StServidor = pStServidor;
            g_StServicio = pStServicio;
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmIntueWCF>(pStServidor, pStServicio).Channel;
        }


        string g_StServidor;
        string g_StServicio;
        /// <summary>
        /// This text follows the exception type name when a timeout or lost connection is reported,
        /// and tells the user the idle time was exceeded and to sign in again. For example, a
        /// timeout in AS_DataRequest yields "System.TimeoutException" immediately followed by this
        /// text.
        /// </summary>
        string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";


        //midas:
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                object ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result is mapped to DBNull.Value, so the COM caller receives a null
                // variant rather than an empty reference.
                if (ret == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return ret;
                }
            }
            catch (System.ServiceModel.FaultException f)
            {
                // A fault raised by the service passes on only its message text.
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                // On a lost connection the code reconnects, logs in again and retries once. The
                // retry sits outside any try, so if it fails the WCF exception leaves without
                // being converted.
                InicializaServer();
                var ret = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (ret == null)
                {
                    return System.DBNull.Value;
                }
                else
                {
                    return ret;
                }
            }
            catch (System.TimeoutException t)
            {
                // A timeout also refreshes the session but does not retry, so the caller gets the
                // session-expired message and must repeat the update.
                InicializaServer();
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

        }
        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // COM-side empties are normalized first: a null command and a DBNull parameter both
            // become empty strings, so the service always receives a concrete value.
            if (CommandText == null){ CommandText = ""; }
            if (Params == System.DBNull.Value) { Params = "";}
            object[] paramin;

            // The contract needs object[], so any value that is not an array is wrapped. Params =
            // 5 gives {5}, and DBNull, already turned into "", gives {""}. An existing array is
            // passed through unchanged.
            if (!(Params is object[]) || (Params is System.DBNull))
            {
                paramin = new Object[1];
                paramin[0] = Params;

            }
            else
            {
                paramin = (Object[])Params;
            }
            try
            {
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramin, ref OwnerData);
                // After a successful call Params is reset to an empty string, so the caller's ref
                // argument never receives the array the service returned through paramin.
                Params = ""; 
                return ret;
               
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                // Both a lost connection and a timeout reconnect and retry once with the same
                // wrapped parameters. A second failure escapes as its original exception type.
                InicializaServer();

                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramin, ref OwnerData);
                Params = ""; 
                return ret;
            }
            catch (System.TimeoutException t)
            {
                InicializaServer();
                object ret = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref paramin, ref OwnerData);
                Params = ""; 
                return ret;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] paramin;
            // DBNull becomes a one-element array holding an empty string, and any other value is
            // cast to object[]. The cast runs before the try, so a Data value that is not an array
            // surfaces as InvalidCastException rather than COMException.
            if (!(Data is System.DBNull)) 
            {
                paramin = (Object[])Data;
            }
            else
            {
                paramin = new Object[1];
                paramin[0] = "";

            }

            try
            {
                return com.AS_DataRequest(ProviderName, paramin);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                InicializaServer();

                return com.AS_DataRequest(ProviderName, paramin);
            }
            catch (System.TimeoutException t)
            {
                // Unlike AS_ApplyUpdates and AS_GetRecords, a timeout here neither reconnects nor
                // retries.
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetProviderNames()
        {
            try
            {
                // Follows the same pattern as AS_DataRequest: fault text is passed through, a lost
                // connection gets one reconnect and retry, and a timeout is reported with the
                // session-expired message.
                return com.AS_GetProviderNames();
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                InicializaServer();

                return com.AS_GetProviderNames();
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {

            try
            {
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                InicializaServer();

                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }

          
        }
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                // This uses the same single reconnect-and-retry on a lost connection, and
                // OwnerData is handed to the retry by reference again.
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                InicializaServer();

                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                // AS_Execute never retries. A lost connection is reported with its own message,
                // and the session is not rebuilt.
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new COMException(comex.Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {

            try {


                // The input is cached before the call, even if the login then fails, so that
                // InicializaServer replays the most recent login data.
                g_data_in = p_data_in;
                object[] out_data;
                // The cast requires p_data_in to be an object[]. Any other value raises
                // InvalidCastException, which the general handler rethrows as COMException.
                int ret = com.ProgramLogin((Object[])p_data_in, out out_data, out p_txtError);
                p_data_out = out_data;
                return ret;

            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                // Transport failures are returned as code 1, with the message in p_txtError and
                // the integer 0 boxed in p_data_out, rather than thrown. InicializaServer relies
                // on this code to raise its own COMException.
                p_data_out = 0;
                p_txtError = comex.Message;
                return 1;
            }
            catch (System.TimeoutException t)
            {
                p_data_out = 0;
                p_txtError = t.Message;
                return 1;
            }
            catch (System.Exception e)
            {
                throw new COMException(e.Message);
            }


        }
        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] paramin;
            // DBNull is replaced by {""} so the service always receives an array; any other value
            // must already be an object[].
            if (pDataIN is System.DBNull)
            {
                paramin = new Object[1];
                paramin[0] = "";
            }
            else
            {
               paramin = (Object[])pDataIN;
            }

            try
            {
                object[] out_data;
                int ret = com.Generic(paramin, out out_data);
                pDataOUT = out_data;
                return ret;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                // Generic does not reconnect. A lost connection is reported as the exception type
                // name followed directly by the session-expired message.
                throw new COMException(comex.GetType().FullName + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + e.Message);
            }
        }
        
        public DateTime BuscarFechaServidor()
        {
            try
            {
                // Returns the server's date and time. Every failure, including a lost connection,
                // becomes a COMException whose text puts two spaces between the type name and the
                // message.
                return com.BuscarFechaServidor();
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {
                 // No reconnect is attempted here either; all transport failures are reported with
                 // the session-expired message.
                 com.ActualizarSalidas(pStCodProg);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                object[] out_data;
                // Only the array the service produced is passed back. pArrPrograma must be an
                // object[], or the cast fails into the general handler.
                com.BuscarPathProgramaArreglo((object[])pArrPrograma, pStParams, pStTipUsua, pStCodUsua, out out_data);
                pDataOUT = out_data;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // The int result is returned unchanged, and no failure of any kind triggers a
                // retry.
                return com.GenerarRMT((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                // pDataIN must be an object[]; a failed cast is rethrown as COMException with the
                // type name prepended.
                com.AsignaEmpresa((object[])pDataIN);
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                throw new COMException(comex.GetType().FullName + "  " + Message);
            }
            catch (System.TimeoutException t)
            {
                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }
        
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            object[] paramin;
            try
            {
                // The cast sits inside the try, so input that is not an array is reported as
                // COMException, unlike in AS_DataRequest.
                paramin = (Object[])pDataIN;
                object[] out_data;
                int ret = com.EjecutarSQL(paramin, out out_data, out pStError);
                pDataOUT = out_data;
                return ret;
            }
            catch (System.ServiceModel.FaultException f)
            {
                throw new COMException(f.Message);
            }
            catch (System.ServiceModel.CommunicationException comex)
            {
                // A lost connection reconnects and runs the query once more. That second run is
                // unguarded, so a further failure leaves as the raw exception.
                InicializaServer();

                paramin = (Object[])pDataIN;

                object[] out_data;
                int ret = com.EjecutarSQL(paramin, out out_data, out pStError);
                pDataOUT = out_data;
                return ret;
            }
            catch (System.TimeoutException t)
            {
                // A timeout refreshes the session and then reports failure without running the
                // statement again.
                InicializaServer();

                throw new COMException(t.GetType().FullName + "  " + Message);
            }
            catch (System.Exception e)
            {
                throw new COMException(e.GetType().FullName + "  " + e.Message);
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {
        }

        public void Dispose()
        {
            if (com != null)
            {
                // A faulted WCF channel cannot be closed gracefully, so it is aborted; otherwise
                // Close lets pending work finish. The proxy is cast to IClientChannel because the
                // contract interface itself has no lifetime methods.
                if (((System.ServiceModel.IClientChannel)com).State == System.ServiceModel.CommunicationState.Faulted)
                    ((System.ServiceModel.IClientChannel)com).Abort();
                else
                    ((System.ServiceModel.IClientChannel)com).Close();
            }
        }
    }
}
