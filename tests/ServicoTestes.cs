/*
 * Tests that run IDEEService in process through a subclass exposing its protected OnStart and
 * OnStop, against the ConnDB database and a folder from Apoio.NovaPasta.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace IDEEService.Testes
{
    public class ServicoTestes
    {
        /// <summary>
        /// Starts and stops the service as the service control manager does.
        /// </summary>
        class ServicoTeste : IDEEService
        {
            public void Iniciar()
            {
                OnStart(null);
            }

            public Boolean Parar()
            {
                // OnStop runs on a task that is waited on for at most 30 seconds. Parar returns
                // false when it has not finished by then, and the tests assert true.
                return Task.Run(() => OnStop()).Wait(30000);
            }
        }

        [Fact]
        public void ServicoImportaOsDocumentosEParaNoStop()
        {
            String Pasta = Apoio.NovaPasta(1);
            File.WriteAllText(Path.Combine(Pasta, "cte.xml"), Apoio.Documento("CTe", 1));
            File.WriteAllText(Path.Combine(Pasta, "nfe.xml"), Apoio.Documento("NFe", 2));
            ServicoTeste Servico = new ServicoTeste();

            Servico.Iniciar();
            // Esperar polls every 100 ms up to 300 times, about 30 seconds, and does not fail on
            // timeout; the count query checks the result.
            Apoio.Esperar(() => Directory.GetFiles(Pasta).Length == 0);

            Assert.True(Servico.Parar());
            Assert.Equal(2L, Apoio.Executar("SELECT count(*) FROM documento_eletronico WHERE chave_acesso IN (@p0, @p1)", 1.ToString("D44"), 2.ToString("D44")));
        }

        [Fact]
        public void CicloComFalhaEhRegistradoSemASenhaEOServicoSegue()
        {
            // With 0 minutes between cycles and the folder deleted, each cycle fails at
            // Directory.GetFiles.
            String Pasta = Apoio.NovaPasta(0);
            Directory.Delete(Pasta);
            ServicoTeste Servico = new ServicoTeste();

            Servico.Iniciar();
            // At least two entries naming the folder show that the service went on cycling after a
            // failure.
            Apoio.Esperar(() => Apoio.Entradas(Pasta).Count >= 2);

            Assert.True(Servico.Parar());
            List<String> Mensagens = Apoio.Entradas(Pasta);
            Assert.True(Mensagens.Count >= 2);
            // Every entry must show the connection's host, port, database and user, and none may
            // hold "segredo".
            Assert.All(Mensagens, pMensagem => Assert.Contains("Conexao: host=127.0.0.1;port=54329;database=ideeservice;username=postgres", pMensagem, StringComparison.OrdinalIgnoreCase));
            Assert.All(Mensagens, pMensagem => Assert.DoesNotContain("segredo", pMensagem));
        }
    }
}
