using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Npgsql;
using Xunit;

// The tests share the one row of parametro_sistema.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IDEEService.Testes
{
    /// <summary>
    /// Steps the tests share: SQL on the ConnDB database, a new import folder, a document and the
    /// event log entries.
    /// </summary>
    static class Apoio
    {
        public static Object Executar(String pSql, params Object[] pValores)
        {
            using (NpgsqlConnection Conexao = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["ConnDB"].ConnectionString))
            using (NpgsqlCommand Comando = new NpgsqlCommand(pSql, Conexao))
            {
                Conexao.Open();
                for (Int32 i = 0; i < pValores.Length; i++)
                    Comando.Parameters.AddWithValue("p" + i, pValores[i]);
                return Comando.ExecuteScalar();
            }
        }

        /// <summary>
        /// Makes an empty folder and points parametro_sistema at it, with pTempo minutes between cycles.
        /// </summary>
        public static String NovaPasta(Int32 pTempo)
        {
            String Pasta = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(Pasta);
            Executar("DELETE FROM parametro_sistema; INSERT INTO parametro_sistema VALUES (@p0, @p1)", pTempo, Pasta);
            return Pasta;
        }

        public static String Documento(String pTipo, Int32 pNumero)
        {
            return $"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<{pTipo}>\r\n  <inf{pTipo} Id=\"{pTipo}{pNumero:D44}\" versao=\"4.00\"><natOp>Prestação</natOp></inf{pTipo}>\r\n</{pTipo}>\r\n";
        }

        /// <summary>
        /// The messages of the service's event log that contain pTexto.
        /// </summary>
        public static List<String> Entradas(String pTexto)
        {
            if (!EventLog.Exists("ServicoImportacaoDocumentoEletronico"))
                return new List<String>();

            return new EventLog("ServicoImportacaoDocumentoEletronico").Entries.Cast<EventLogEntry>().Select(pEntrada => pEntrada.Message).Where(pMensagem => pMensagem.Contains(pTexto)).ToList();
        }

        public static void Esperar(Func<Boolean> pCondicao)
        {
            for (Int32 i = 0; i < 300 && !pCondicao(); i++)
                Thread.Sleep(100);
        }
    }
}
