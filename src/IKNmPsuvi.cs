/*
 * Declares the COM-visible interface that COM clients use to reach KNmPsuvi. Its methods take and
 * return plain object and string values. The implementing class reshapes these into the object
 * arrays that the WCF service contract expects, then forwards each call.
 */
using System.Runtime.InteropServices;

namespace KNmPsuviBD
{
    [ComVisible(true)]
    [Guid("2A83599F-C5A1-4EAA-BB76-53A9D1161816")]
    public interface IKNmPsuvi
    {
        void Set_Appserver(string server, string port);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        System.DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
    }
}
