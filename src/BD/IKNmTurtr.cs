/*
 * Declares the COM-visible operations that KNmTurtr adds beside its provider calls. Data arguments
 * travel as plain objects, which the implementation casts to object arrays before calling the
 * remote service.
 */
using System;
using System.Runtime.InteropServices;

namespace KNmTurtrBD
{
    [ComVisible(true)]
    [Guid("67CEC18E-621B-495D-A11C-171698CA2C4B")]
    public interface IKNmTurtr
    {
        #region Nuevas
        /// <summary>
        /// Has to be called before the others, since it creates the channel they all use.
        /// </summary>
        void Set_Appserver(string pServidor, string pPuerto);
        int ProgramLogin(object p_data_in, out object p_data_out, out string p_txtError);

        // Para todas las demás conexiones
        int Generic(object pDataIN, out object pDataOUT);

        DateTime BuscarFechaServidor();
        void ActualizarSalidas(string pStCodProg);
        void BuscarPathProgramaArreglo(object pArrPrograma, string pStParams,
            string pStTipUsua, string pStCodUsua, out object pDataOUT);
        int GenerarRMT(object pDataIN);
        void AsignaEmpresa(object pDataIN);
        int EjecutarSQL(object pDataIN, out object pDataOUT, out string pStError);

        #endregion
    }
}
