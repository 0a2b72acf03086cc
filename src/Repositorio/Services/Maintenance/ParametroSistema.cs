using System;

namespace Repositorio.Services.Maintenance
{
    /// <summary>
    /// The system parameters, as stored in the row of the parametro_sistema table.
    /// </summary>
    public class ParametroSistema
    {
        /// <summary>
        /// Minutes the service waits between two import cycles.
        /// </summary>
        public Int32 TempoPadraoProcessamento { get; set; }

        /// <summary>
        /// Folder whose *.xml files are imported.
        /// </summary>
        public String DiretorioImportacao { get; set; }
    }
}
