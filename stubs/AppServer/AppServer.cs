// Stand-in for the application server: answers each operation of IKNmPsuviWCF from its input and
// from tables of rows kept in memory, shared by all sessions and lost when the process ends.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using KNmPsuviBD.ServiceReference;

namespace AppServerStub
{
    public partial class AppServer : IKNmPsuviWCF
    {
        public static string User;
        public static string Password;
        static readonly Dictionary<string, List<object[]>> Tables = new Dictionary<string, List<object[]>>();
        static readonly Dictionary<string, object> Params = new Dictionary<string, object>();
        bool loggedIn;

        void CheckLogin()
        {
            if (!loggedIn)
                throw new FaultException("Sesion no iniciada");
        }

        List<object[]> Table(string ProviderName)
        {
            CheckLogin();
            if (!Tables.ContainsKey(ProviderName))
                throw new FaultException("Proveedor desconocido: " + ProviderName);
            return Tables[ProviderName];
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            CheckLogin();
            if (!Tables.ContainsKey(ProviderName))
                Tables[ProviderName] = new List<object[]>();
            object[] delta = (object[])Delta;
            Tables[ProviderName].AddRange(delta.OfType<object[]>());
            object[] errors = delta.Where(d => !(d is object[])).ToArray();
            ErrorCount = errors.Length;
            return errors.Length == 0 ? null : errors;
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            object[] rows = (Count < 0 ? Table(ProviderName) : Table(ProviderName).Take(Count)).ToArray<object>();
            RecsOut = rows.Length;
            AppServer.Params[ProviderName] = Params;
            return rows;
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            CheckLogin();
            return Data;
        }

        public object AS_GetProviderNames()
        {
            CheckLogin();
            return string.Join(",", Tables.Keys);
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            Table(ProviderName);
            object kept;
            Params.TryGetValue(ProviderName, out kept);
            return kept;
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            object key = ((object[])Row).FirstOrDefault();
            return Table(ProviderName).Where(r => Equals(r.FirstOrDefault(), key)).ToArray<object>();
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            Table(ProviderName);
            AppServer.Params[ProviderName] = Params;
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            loggedIn = Equals(pDataIN[0], User) && Equals(pDataIN[1], Password);
            pDataOUT = loggedIn ? new object[] { pDataIN[0] } : null;
            pStError = loggedIn ? "" : "Usuario o clave incorrectos";
            return loggedIn ? 0 : 1;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            CheckLogin();
            return DateTime.Now;
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            CheckLogin();
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            CheckLogin();
            pDataOUT = pArrPrograma.Select(code => (object)("/programas/" + code + "/" + code + ".exe " + pStParams)).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            CheckLogin();
            return pDataIN.Length;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            CheckLogin();
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            CheckLogin();
            bool empty = string.IsNullOrEmpty(pDataIN.FirstOrDefault() as string);
            pDataOUT = empty ? null : pDataIN;
            pStError = empty ? "Sentencia SQL vacia" : "";
            return empty ? 1 : 0;
        }
    }
}
