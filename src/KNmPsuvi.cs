/*
 * Exposes a COM-callable object that forwards each call to a WCF service channel and turns service
 * failures into COMException for COM callers. Set_Appserver must run first: it stores the server
 * and port and builds the channel held in com. ProgramLogin stores its input so that
 * InicializaServer can rebuild the channel and log in again with the same arguments. Most AS_
 * methods and EjecutarSQL catch a connection failure, reconnect through InicializaServer and retry
 * once. The other methods wrap the failure or, in ProgramLogin, return it as text. DBNull and
 * single values from COM are reshaped into object arrays before they go to the service, and
 * Dispose closes or aborts the channel.
 */
using Midas;
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;

namespace KNmPsuviBD
{
    /// <summary>
    /// AutoDual exposes the public members to COM through a generated dual interface, and the
    /// ProgId lets COM clients create the object by name. Each instance holds its own channel and
    /// login input, so one object maps to one session of the session-required service contract.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("KNmPsuviBD.KNmPsuvi")]
    [ComVisible(true)]
    [Guid("66FEEC77-26A1-4EE4-894E-013273D88EC6")]
    public class KNmPsuvi : IKNmPsuvi, IAppServer, IDisposable
    {

        /// <summary>
        /// Null until Set_Appserver runs. Every forwarding call dereferences it inside a try block,
        /// so calling any of them first gives a NullReferenceException that the last catch turns
        /// into a COMException.
        /// </summary>
        ServiceReference.IKNmPsuviWCF com;
        /// <summary>
        /// Appended to the exception type name when a timeout, or in some methods a connection
        /// failure, is reported. The AS_ methods and Generic add it with no separator.
        /// BuscarFechaServidor and the methods after it put two spaces between the type name and
        /// this text.
        /// </summary>
        private string Message = "El tiempo de inactividad ha sido superado, por favor ingrese nuevamente";
        /// <summary>
        /// Input of the last ProgramLogin call. It stays null until ProgramLogin has run, and
        /// InicializaServer replays it on every reconnect.
        /// </summary>
        private object g_data_in;
        /// <summary>
        /// Receive the outputs of the login repeated by InicializaServer. Only g_Txterror is read,
        /// as the text of the COMException thrown when that login returns 1.
        /// </summary>
        private object g_data_out;
        private string g_Txterror;
        /// <summary>
        /// The server and port are kept so a reconnect can rebuild the channel with the same
        /// arguments.
        /// </summary>
        private string g_server;
        private string g_port;
        /// <summary>
        /// COM creation needs a public parameterless constructor, and no channel exists until
        /// Set_Appserver is called.
        /// </summary>
        public KNmPsuvi()
        {

        }

        //Si el servidor no responde se reconecta e intenta de nuevo con el siguiente codigo
        private void InicializaServer()
        {
            // The channel is rebuilt before the login is repeated, because ProgramLogin sends on
            // whatever com holds at that moment.
            this.Set_Appserver(g_server, g_port);
            // A result of 1 is raised with the server's error text. Any other result lets the
            // caller go on to its retry, including the 0 that ProgramLogin returns when it meets a
            // connection failure or timeout.
            if (this.ProgramLogin(g_data_in, out g_data_out, out g_Txterror) == 1)
                throw new COMException(g_Txterror);
        }

        /// <summary>
        /// Builds a new channel on every call and aborts any earlier one.
        /// </summary>
        public void Set_Appserver(string server, string port)
        {
            // Stored before the channel is built, so a later reconnect reuses these values even if
            // building the channel throws.
            g_server = server;
            g_port = port;
            // The WCF proxy also implements IClientChannel. Abort is used rather than Close
            // because Close throws on a faulted channel.
            if (com != null)
                ((IClientChannel)com).Abort();
            
            // Only the wrapper's Channel is kept. This is the only place where com is assigned.
            com = new KactusDiscovery.ServiceWrapper<ServiceReference.IKNmPsuviWCF>(server, port).Channel;

        }

        /// <summary>
        /// A connection failure triggers one reconnect, a new login and a single retry. If the retry
        /// or the reconnect throws, that exception leaves this method without being converted to
        /// COMException. A timeout carries the inactivity message.
        /// </summary>
        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            try
            {
                // OwnerData is a ref argument, so on return the value sent back by the service
                // replaces the caller's.
                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                // A null result becomes DBNull.Value, which reaches COM callers as a Null variant.
                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (FaultException fe)
            {
                
                // FaultException derives from CommunicationException, so this handler keeps a
                // fault raised by the service from reaching the reconnect below. Only the fault's
                // message is passed on, without the type name.
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException)
            {
                // Reconnects, logs in again and repeats the call once with the same arguments.
                InicializaServer();

                object res = com.AS_ApplyUpdates(ProviderName, Delta, MaxErrors, out ErrorCount, ref OwnerData);

                if (res == null)
                    return DBNull.Value;
                else
                    return res;
            }
            catch (TimeoutException TimeoutE)
            {
                // The server may already have applied the delta, so a timeout is not retried.
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                // Any other failure is reported as its type name followed directly by its message,
                // for example a cast error or a call made while com is null.
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object Params, ref object OwnerData)
        {
            // A null command text is sent as an empty string.
            if (CommandText == null)
                CommandText = "";

            if (Params is DBNull)
                Params = "";

            object[] data;

            // The service takes an object array, so a single value is wrapped. A DBNull Params
            // becomes { "" }, a string "x" becomes { "x" }, and an existing array is sent as is.
            if (Params is object[])
                data = (object[])Params;
            else
            {
                data = new object[1];
                data[0] = Params;
            }
            try
            {
                
                // The local array goes by ref, so any change the service makes lands in data and
                // not in the caller's Params.
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);
                
                // After a successful call the caller's Params is set to an empty string, and the
                // array returned in data is not copied back.
                Params = "";
                return res;
            }
            catch (FaultException fe)
            {
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException)
            {
                // Here both a connection failure and a timeout lead to a reconnect, a new login
                // and one retry with the same array. An exception from that path reaches the
                // caller unwrapped.
                InicializaServer();
                
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);

                Params = "";

                return res;
            }
            catch (TimeoutException)
            {
                InicializaServer();
                
                object res = com.AS_GetRecords(ProviderName, Count, out RecsOut, Options, CommandText, ref data, ref OwnerData);

                Params = "";

                return res;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        public object AS_DataRequest(string ProviderName, object Data)
        {
            object[] ar;
            // The cast sits before the try block, so a value that is neither DBNull nor an object
            // array throws InvalidCastException without being turned into a COMException. A null
            // Data goes through as a null array, and DBNull becomes { "" }.
            if (!(Data is DBNull))
                ar = (object[])Data;
            else
            {
                ar = new object[1];
                ar[0] = "";
            }


            try
            {
                
                return com.AS_DataRequest(ProviderName, ar);
            }
            catch (FaultException fe)
            {
                
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException)
            {
                // The retry sends the same array on the rebuilt channel. A failure on this path is
                // not wrapped.
                InicializaServer();
                
                return com.AS_DataRequest(ProviderName, ar);
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        public object AS_GetProviderNames()
        {

            try
            {
                
                // The result is returned as sent. Unlike AS_ApplyUpdates, a null is not turned
                // into DBNull here.
                return com.AS_GetProviderNames();
            }
            catch (FaultException fe)
            {
                
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException)
            {
                InicializaServer();
                
                return com.AS_GetProviderNames();
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        /// <summary>
        /// Follows the same retry pattern as AS_DataRequest, with OwnerData passed through by ref
        /// in both attempts.
        /// </summary>
        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            try
            {
                
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (FaultException fe)
            {
                
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException)
            {
                InicializaServer();
                
                return com.AS_GetParams(ProviderName, ref OwnerData);
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        /// <summary>
        /// Row is passed on without reshaping, unlike Data in AS_DataRequest, so it must already be
        /// a type the service contract can carry.
        /// </summary>
        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            try
            {
                
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (FaultException fe)
            {
                
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException)
            {
                InicializaServer();
                
                return com.AS_RowRequest(ProviderName, Row, RequestType, ref OwnerData);
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        /// <summary>
        /// Params goes through without the DBNull and array reshaping done in AS_GetRecords. Unlike
        /// the other AS_ methods, a connection failure is not retried here; it is reported as a
        /// COMException carrying only that exception's message.
        /// </summary>
        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            try
            {
                
                com.AS_Execute(ProviderName, CommandText, ref Params, ref OwnerData);
            }
            catch (FaultException fe)
            {
                
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                Exception CommEx;
                CommEx = new COMException(CommE.Message);
                throw CommEx;
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        public int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError)
        {
            try
            {
                // Saved before the cast and the call, so even an input that then fails replaces
                // the one InicializaServer will replay.
                g_data_in = p_data_in;
                // The input must be an object array. Anything else throws InvalidCastException,
                // which the last catch wraps with only its message.
                Object[] lData_IN = (Object[])p_data_in;
                Object[] lData_OUT;

                // The service's result code is passed back unchanged, and InicializaServer treats
                // 1 as a failed login.
                int lResult = com.ProgramLogin(lData_IN, out lData_OUT, out p_txtError);

                p_data_out = lData_OUT;

                return lResult;
            }
            catch (FaultException fe)
            {                
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                // Connection failures and timeouts return 0 instead of throwing. p_data_out is set
                // to the boxed integer 0 and the exception's message goes into p_txtError. No
                // reconnect is attempted in this method.
                p_data_out = 0;
                p_txtError = CommE.Message;
                return 0;
            }
            catch (TimeoutException TimeoutE)
            {
                p_data_out = 0;
                p_txtError = TimeoutE.Message;
                return 0;
            }
            catch (Exception ex)
            {
                Exception comEx;
                // Unlike the other methods, the type name is not added to the message here.
                comEx = new COMException(ex.Message);
                throw comEx;
            }
        }

        public int Generic(object pDataIN, out object pDataOUT)
        {
            object[] lData;
            // DBNull becomes { "" }. Any other value is cast before the try block, so a non-array
            // argument throws InvalidCastException that is not converted to COMException.
            if (pDataIN is DBNull)
            {
                lData = new object[1];
                lData[0] = "";
            }
            else
            {
                lData = (object[])pDataIN;
            }
            try
            {
                object[] data;

                int result = com.Generic(lData, out data);

                pDataOUT = data;

                return result;
            }
            catch (FaultException fe)
            {
                
                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                Exception CommEx;
                // A connection failure is not retried here. It is reported like a timeout: the
                // exception type name followed directly by the inactivity message.
                CommEx = new COMException(CommE.GetType().FullName + Message);
                throw CommEx;
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + ex.Message);
                throw comEx;
            }
        }

        /// <summary>
        /// No retry on any failure. Except for a fault, each failure becomes a COMException with
        /// two spaces between the exception type name and the text. ActualizarSalidas,
        /// BuscarPathProgramaArreglo, GenerarRMT and AsignaEmpresa handle errors the same way.
        /// </summary>
        public System.DateTime BuscarFechaServidor()
        {
            try
            {
                return com.BuscarFechaServidor();
            }
            catch (FaultException fe)
            {

                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                Exception FE;
                FE = new COMException(CommE.GetType().FullName + "  " + Message);
                throw FE;
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + "  " + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw comEx;
            }
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            try
            {                
                com.ActualizarSalidas(pStCodProg);

            }
            catch (FaultException fe)
            {

                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                Exception FE;
                FE = new COMException(CommE.GetType().FullName + "  " + Message);
                throw FE;
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + "  " + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw comEx;
            }
        }

        public void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT)
        {
            try
            {
                // The cast sits inside the try block, so a non-array argument comes back as a
                // COMException naming InvalidCastException. This differs from Generic and
                // AS_DataRequest, where the cast error escapes unwrapped.
                object[] lArrPrograma = (Object[])pArrPrograma;
                object[] data;

                com.BuscarPathProgramaArreglo(lArrPrograma, pStParams, pStTipUsua, pStCodUsua, out data);

                pDataOUT = data;

            }
            catch (FaultException fe)
            {

                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                Exception FE;
                FE = new COMException(CommE.GetType().FullName + "  " + Message);
                throw FE;
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + "  " + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw comEx;
            }
        }

        public int GenerarRMT(object pDataIN)
        {
            try
            {
                // Same cast-inside-try rule as BuscarPathProgramaArreglo. The service's result
                // code is returned unchanged.
                object[] lData = (Object[])pDataIN;
                
                return com.GenerarRMT(lData);
            }
            catch (FaultException fe)
            {

                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                Exception FE;
                FE = new COMException(CommE.GetType().FullName + "  " + Message);
                throw FE;
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + "  " + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw comEx;
            }
        }

        public void AsignaEmpresa(object pDataIN)
        {
            try
            {
                object[] lData = (Object[])pDataIN;

                // Nothing is returned, so success shows only as the absence of an exception.
                com.AsignaEmpresa(lData);

            }
            catch (FaultException fe)
            {

                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException CommE)
            {
                Exception FE;
                FE = new COMException(CommE.GetType().FullName + "  " + Message);
                throw FE;
            }
            catch (TimeoutException TimeoutE)
            {
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + "  " + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw comEx;
            }
        }

        /// <summary>
        /// A connection failure causes one reconnect, a new login and a retry with the same input.
        /// The cast is repeated inside the catch block because the locals of the try block are not
        /// in scope there. A timeout carries the inactivity message after two spaces.
        /// </summary>
        public int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError)
        {
            try
            {
                object[] lData = (Object[])pDataIN;
                Object[] lData_OUT;

                // pStError and pDataOUT are assigned only on the success and retry paths; every
                // other path throws.
                int result = com.EjecutarSQL(lData, out lData_OUT, out pStError);

                pDataOUT = lData_OUT;

                return result;
            }
            catch (FaultException fe)
            {

                Exception ex;
                ex = new COMException(fe.Message);
                throw ex;
            }
            catch (CommunicationException)
            {
                // If the reconnect or the repeated call throws, that exception reaches the caller
                // without being wrapped.
                InicializaServer();
                object[] lData = (Object[])pDataIN;
                Object[] lData_OUT;

                int result = com.EjecutarSQL(lData, out lData_OUT, out pStError);

                pDataOUT = lData_OUT;

                return result;
            }
            catch (TimeoutException TimeoutE)
            {
                // The server may already have run the statement, so a timeout is not retried.
                Exception TimeoutEx;
                TimeoutEx = new COMException(TimeoutE.GetType().FullName + "  " + Message);
                throw TimeoutEx;
            }
            catch (Exception ex)
            {
                Exception comEx;
                comEx = new COMException(ex.GetType().FullName + "  " + ex.Message);
                throw comEx;
            }
        }

        private void OnChannelFaulted(object sender, EventArgs e)
        {

        }

        public void Dispose()
        {
            // Does nothing before Set_Appserver has run. A faulted channel is aborted because
            // Close would throw on it; a channel in any other state gets a graceful Close.
            if (com != null)
                if (((IClientChannel)com).State == CommunicationState.Faulted)
                    ((IClientChannel)com).Abort();
                else
                    ((IClientChannel)com).Close();
        }
    }
}
