/*
 * Runs a Windows service whose single worker thread calls the document importer in a loop. Each
 * failure is logged to the Windows event log along with the connection string minus its password,
 * and the worker then waits for the configured number of minutes. OnStart launches the worker.
 * OnStop clears a shared flag, signals an event so the pause ends early, and then joins the
 * thread. The flag and the event are the only state the two threads share.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using System.ServiceProcess;
using System.Threading;
using Repositorio.Services;
using Repositorio.Services.Maintenance;
using Repositorio.Util;
using System.Configuration;
using Repositorio.Services.AvaIDEEService;

namespace IDEEService
{
    public class IDEEService : ServiceBase
    {
        /// <summary>
        /// Worker thread, started by OnStart and joined by OnStop.
        /// </summary>
        Thread threadServico;
        IContainer components;
        bool bNonStop = true;
        /// <summary>
        /// Starts unsignaled; OnStop sets it once, after which a wait on it returns at once.
        /// </summary>
        ManualResetEvent eventoParada = new ManualResetEvent(false);

        public IDEEService()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                threadServico = new Thread(Processar);
                threadServico.Start();
            }
            catch (Exception ex)
            {
                // A failure to create or start the thread is logged the same way as a failed
                // cycle, and then the service stops itself.
                String Mensagem = ex.Message == null ? "" : ex.Message;
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                String Conexao = ConexaoSemSenha();

                EventoWindows.GravarEvento("Ava-IDEEService", "ServicoImportacaoDocumentoEletronico", $"Message: {Mensagem};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {Conexao}", EventLogEntryType.Error, null);
                Stop();
            }
        }

        protected override void OnStop()
        {
            // The worker checks this flag only between cycles, and the event ends any pause under
            // way. Join therefore blocks until the current import has finished.
            bNonStop = false;
            eventoParada.Set();
            threadServico.Join();
        }

        void Processar()
        {
            // One importer lasts for the thread's whole life, and its ParametroSistema supplies
            // the pause length after each cycle.
            ConsultarImportarDocumento Importador = new ConsultarImportarDocumento();
            while (bNonStop)
            {
                try
                {
                    Importador.ExecutarProcedimento();
                }
                catch (Exception ex)
                {
                    // Catching here keeps one failed import from ending the loop, so the next
                    // cycle still runs after the pause.
                    String Mensagem = ex.Message == null ? "" : ex.Message;
                    String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                    String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                    String Conexao = ConexaoSemSenha();

                    EventoWindows.GravarEvento("Ava-IDEEService", "ServicoImportacaoDocumentoEletronico", $"Message: {Mensagem};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {Conexao}", EventLogEntryType.Error, null);
                }

                // Skips the pause when a stop arrived during the import. With
                // TempoPadraoProcessamento = 5 the worker waits up to 5 minutes, and returns early
                // if eventoParada is set.
                if (bNonStop)
                    eventoParada.WaitOne(BuscaTempoPadrao(Importador.ParametroSistema.TempoPadraoProcessamento));
            }

            if (!bNonStop)
            {
                // Passes the stop on to the importer before the thread ends.
                Importador.bNonStop = false;
                Importador.RemoveThreadLista(null);
            }
        }
        /// <summary>
        /// Turns a minute count into a TimeSpan; for example, 90 gives 1 hour 30 minutes. A count
        /// too large for TimeSpan throws, and the error is logged before the worker thread is
        /// aborted with its message.
        /// </summary>
        TimeSpan BuscaTempoPadrao(Int32 TempoMinuto)
        {
            TimeSpan tempoPadrao = new TimeSpan();
            try
            {
                tempoPadrao = new TimeSpan(0, TempoMinuto, 0);

            }
            catch (Exception ex)
            {
                String Mensagem = ex.Message == null ? "" : ex.Message;
                String InnerException = ex.InnerException == null ? "" : ex.InnerException.ToString();
                String StackTrace = ex.StackTrace == null ? "" : ex.StackTrace;
                String Conexao = ConexaoSemSenha();

                EventoWindows.GravarEvento("Ava-IDEEService", "ServicoImportacaoDocumentoEletronico", $"Message: {Mensagem};\r\n InnerException: {InnerException};\r\n StackTrace: {StackTrace};\r\n Conexao: {Conexao}", EventLogEntryType.Error, null);

                threadServico.Abort($"Erro na busca do tempo padrão: {ex.Message}");
            }
            return tempoPadrao;
        }

        /// <summary>
        /// Reads the ConnDB connection string for the log messages and removes its Password key,
        /// which keeps that entry out of the event log. A string the builder cannot parse yields
        /// empty text.
        /// </summary>
        String ConexaoSemSenha()
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            try
            {
                builder.ConnectionString = ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString;
            }
            catch (ArgumentException)
            {
                return "";
            }
            builder.Remove("Password");
            return builder.ConnectionString;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container that Dispose releases and sets the service name.
        /// </summary>
        void InitializeComponent()
        {
            components = new Container();
            this.ServiceName = "Service1";
        }
    }
}
