using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Xml;
using Npgsql;
using Repositorio.Services.Maintenance;
using Repositorio.Util;

namespace Repositorio.Services.AvaIDEEService
{
    /// <summary>
    /// Imports the electronic fiscal documents (CT-e, NF-e XML files) of the import folder into the
    /// documento_eletronico table. One thread at a time imports with an instance: the first one
    /// that calls ExecutarProcedimento, until it calls RemoveThreadLista.
    /// </summary>
    public class ConsultarImportarDocumento
    {
        public bool bNonStop = true;

        /// <summary>
        /// Reloaded from parametro_sistema at each cycle. Until the first load it waits one minute.
        /// </summary>
        public ParametroSistema ParametroSistema = new ParametroSistema { TempoPadraoProcessamento = 1 };

        readonly List<Thread> ThreadLista = new List<Thread>();

        /// <summary>
        /// Reloads the system parameters and imports each *.xml file of the import folder while
        /// bNonStop is true. A file that cannot be imported is logged and left where it is; any other
        /// failure is thrown to the caller.
        /// </summary>
        public void ExecutarProcedimento()
        {
            lock (ThreadLista)
            {
                if (ThreadLista.Exists(pThread => pThread != Thread.CurrentThread))
                    return;

                if (!ThreadLista.Contains(Thread.CurrentThread))
                    ThreadLista.Add(Thread.CurrentThread);
            }

            using (NpgsqlConnection Conexao = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString))
            {
                Conexao.Open();
                ParametroSistema = CarregarParametroSistema(Conexao);

                foreach (String Arquivo in Directory.GetFiles(ParametroSistema.DiretorioImportacao, "*.xml"))
                {
                    if (!bNonStop)
                        break;

                    try
                    {
                        ImportarArquivo(Conexao, Arquivo);
                    }
                    catch (Exception ex)
                    {
                        EventoWindows.GravarEvento("Ava-IDEEService", "ServicoImportacaoDocumentoEletronico", $"Arquivo: {Arquivo};\r\n Message: {ex.Message}", EventLogEntryType.Error, null);
                    }
                }
            }
        }

        /// <summary>
        /// Removes pThread, or the calling thread when pThread is null, from the thread list, so that
        /// another thread may import.
        /// </summary>
        public void RemoveThreadLista(Thread pThread)
        {
            lock (ThreadLista)
                ThreadLista.Remove(pThread ?? Thread.CurrentThread);
        }

        ParametroSistema CarregarParametroSistema(NpgsqlConnection pConexao)
        {
            using (NpgsqlCommand Comando = new NpgsqlCommand("SELECT tempo_padrao_processamento, diretorio_importacao FROM parametro_sistema", pConexao))
            using (NpgsqlDataReader Leitor = Comando.ExecuteReader())
            {
                Leitor.Read();
                return new ParametroSistema { TempoPadraoProcessamento = Leitor.GetInt32(0), DiretorioImportacao = Leitor.GetString(1) };
            }
        }

        /// <summary>
        /// Stores the file's text unchanged under its access key, the Id attribute of the first element
        /// that has one (letters, the type, then 44 digits), unless the key is already stored, then
        /// moves the file to the subfolder Importados.
        /// </summary>
        void ImportarArquivo(NpgsqlConnection pConexao, String pArquivo)
        {
            String Texto = File.ReadAllText(pArquivo);
            XmlDocument Documento = new XmlDocument();
            Documento.LoadXml(Texto);

            XmlNode Id = Documento.SelectSingleNode("//@Id");
            Match Chave = Regex.Match(Id == null ? "" : Id.Value, @"^([A-Za-z]+)(\d{44})$");
            if (!Chave.Success)
                throw new FormatException("Documento sem chave de acesso.");

            using (NpgsqlCommand Comando = new NpgsqlCommand("INSERT INTO documento_eletronico (chave_acesso, tipo, xml) VALUES (@chave_acesso, @tipo, @xml) ON CONFLICT (chave_acesso) DO NOTHING", pConexao))
            {
                Comando.Parameters.AddWithValue("chave_acesso", Chave.Groups[2].Value);
                Comando.Parameters.AddWithValue("tipo", Chave.Groups[1].Value);
                Comando.Parameters.AddWithValue("xml", Texto);
                Comando.ExecuteNonQuery();
            }

            String Importados = Path.Combine(Path.GetDirectoryName(pArquivo), "Importados");
            Directory.CreateDirectory(Importados);
            File.Move(pArquivo, Path.Combine(Importados, Path.GetFileName(pArquivo)));
        }
    }
}
