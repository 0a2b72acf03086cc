/*
 * Tests of ConsultarImportarDocumento that run on the ConnDB database and on a new import folder
 * from Apoio.NovaPasta, calling ExecutarProcedimento directly on the test thread or on a thread of
 * their own. They check four things: a key already stored keeps the first file's text, files that
 * fail are logged and stay in place, bNonStop set to false stops the loop before any file, and a
 * second thread is turned away until RemoveThreadLista frees the instance.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Repositorio.Services.AvaIDEEService;
using Xunit;

namespace IDEEService.Testes
{
    public class ImportacaoTestes
    {
        /// <summary>
        /// b.xml carries the same Id as a.xml but different text. ON CONFLICT DO NOTHING keeps the
        /// text of a.xml, and b.xml is still moved to Importados. The second call on the same
        /// instance imports because the list already holds the test thread.
        /// </summary>
        [Fact]
        public void DocumentoEhGravadoUmaVezComOTextoIntactoEMovido()
        {
            String Pasta = Apoio.NovaPasta(1);
            String Texto = Apoio.Documento("NFe", 10);
            File.WriteAllText(Path.Combine(Pasta, "a.xml"), Texto);
            ConsultarImportarDocumento Importador = new ConsultarImportarDocumento();

            Importador.ExecutarProcedimento();
            File.WriteAllText(Path.Combine(Pasta, "b.xml"), Texto.Replace("Prestação", "Outra"));
            Importador.ExecutarProcedimento();

            // 10.ToString("D44") gives 42 zeros and then "10", the digit group of the Id; 'NFe' is
            // its letter group.
            Assert.Equal(Texto, Apoio.Executar("SELECT xml FROM documento_eletronico WHERE chave_acesso = @p0 AND tipo = 'NFe'", 10.ToString("D44")));
            Assert.Equal(new[] { "a.xml", "b.xml" }, Directory.GetFiles(Path.Combine(Pasta, "Importados")).Select(Path.GetFileName).OrderBy(pNome => pNome));
        }

        [Fact]
        public void ArquivoQueNaoEhDocumentoEhRegistradoEFica()
        {
            String Pasta = Apoio.NovaPasta(1);
            String NaoXml = Path.Combine(Pasta, "naoxml.xml");
            String SemChave = Path.Combine(Pasta, "semchave.xml");
            File.WriteAllText(NaoXml, "texto");
            // Id "CTe123" has three digits instead of 44, so the regex fails and a FormatException
            // is logged; "texto" fails LoadXml.
            File.WriteAllText(SemChave, "<CTe><infCte Id=\"CTe123\"/></CTe>");
            File.WriteAllText(Path.Combine(Pasta, "cte.xml"), Apoio.Documento("CTe", 11));

            new ConsultarImportarDocumento().ExecutarProcedimento();

            // The logged message holds "Arquivo: " plus the full path, and each folder is named by
            // a new Guid, so matching on the path finds only this run's entry.
            Assert.Single(Apoio.Entradas(NaoXml));
            Assert.Single(Apoio.Entradas(SemChave));
            Assert.Equal(new[] { NaoXml, SemChave }, Directory.GetFiles(Pasta).OrderBy(pNome => pNome));
        }

        [Fact]
        public void ComBNonStopFalsoNadaEhImportado()
        {
            String Pasta = Apoio.NovaPasta(1);
            File.WriteAllText(Path.Combine(Pasta, "cte.xml"), Apoio.Documento("CTe", 12));

            // bNonStop is checked before each file, so the loop breaks before cte.xml.
            new ConsultarImportarDocumento { bNonStop = false }.ExecutarProcedimento();

            Assert.Single(Directory.GetFiles(Pasta));
        }

        [Fact]
        public void OutraThreadEsperaAteRemoveThreadLista()
        {
            String Pasta = Apoio.NovaPasta(1);
            ConsultarImportarDocumento Importador = new ConsultarImportarDocumento();
            // The folder is still empty, so this call only registers the test thread, which stays
            // in the list.
            Importador.ExecutarProcedimento();
            File.WriteAllText(Path.Combine(Pasta, "cte.xml"), Apoio.Documento("CTe", 13));
            // This thread returns at once because the list holds another thread, so cte.xml stays.
            Thread Outra = new Thread(Importador.ExecutarProcedimento);
            Outra.Start();
            Outra.Join();
            Assert.Single(Directory.GetFiles(Pasta));

            // Null removes the calling thread, which here is the test thread.
            Importador.RemoveThreadLista(null);
            Outra = new Thread(Importador.ExecutarProcedimento);
            Outra.Start();
            Outra.Join();

            Assert.Empty(Directory.GetFiles(Pasta));
        }
    }
}
