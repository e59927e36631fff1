/*
 * Declares the COM-visible contract for the session and utility calls. Arrays cross COM as plain
 * object values and the implementation casts them back, while the fixed Guid gives the interface a
 * stable identity for COM clients.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceModel;   

namespace KNmIntueBD
{
    [Guid("8D63BCBB-10C8-4362-A6D4-9EC5EC969DB4")]
   
    [ComVisible(true)]
    public interface IKNmIntue
    {

        void Set_Appserver(string pStServidor, string pStServicio);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);
        int Generic(object pDataIN, out object pDataOUT);
        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);
        
    }
}
