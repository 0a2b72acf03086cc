using System;
using System.Diagnostics;

namespace Repositorio.Util
{
    public static class EventoWindows
    {
        /// <summary>
        /// Writes an entry to the event log pLog under the source pOrigem, creating the source in
        /// that log when it does not exist yet. pDados, when given, is the entry's raw data.
        /// </summary>
        public static void GravarEvento(String pOrigem, String pLog, String pMensagem, EventLogEntryType pTipo, byte[] pDados)
        {
            if (!EventLog.SourceExists(pOrigem))
                EventLog.CreateEventSource(pOrigem, pLog);

            EventLog.WriteEntry(pOrigem, pMensagem, pTipo, 0, 0, pDados);
        }
    }
}
