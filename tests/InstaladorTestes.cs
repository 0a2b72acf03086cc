/*
 * Tests of ProjectInstaller that call Install with the same parameters InstallUtil would pass, on
 * a copy of the test assembly and its .config, then read back the ConnDB entry it wrote. They also
 * write and read a key in each configuration section through GravarConfiguracao and
 * LerConfiguracao.
 */
using System;
using System.Collections;
using System.Configuration;
using System.Configuration.Install;
using System.IO;
using Xunit;

namespace IDEEService.Testes
{
    public class InstaladorTestes
    {
        /// <summary>
        /// assemblypath points Install at pExe, and OpenExeConfiguration(pExe) then reads the pExe
        /// + ".config" file beside it.
        /// </summary>
        static ConnectionStringSettings Instalar(String pExe, String pSenha)
        {
            ProjectInstaller Instalador = new ProjectInstaller { Context = new InstallContext() };
            Instalador.Context.Parameters["assemblypath"] = pExe;
            Instalador.Context.Parameters["DbHost"] = "servidor";
            Instalador.Context.Parameters["DbPort"] = "5433";
            Instalador.Context.Parameters["DbName"] = "ideeservice";
            Instalador.Context.Parameters["DbUser"] = "usuario";
            Instalador.Context.Parameters["DbPass"] = pSenha;
            Instalador.Install(new Hashtable());
            return ConfigurationManager.OpenExeConfiguration(pExe).ConnectionStrings.ConnectionStrings["ConnDB"];
        }

        [Fact]
        public void InstallGravaConnDBComESemSenhaEDeNovo()
        {
            // A Guid-named copy starts each run from the unchanged config. The .config is copied
            // too because OpenExeConfiguration reads the file beside the exe.
            String Exe = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".exe");
            File.Copy(typeof(ProjectInstaller).Assembly.Location, Exe);
            File.Copy(typeof(ProjectInstaller).Assembly.Location + ".config", Exe + ".config");

            Assert.Contains(";Password=segredo;", Instalar(Exe, "segredo").ConnectionString);
            // The second install, on the same copy with a null DbPass, is the one whose provider
            // and fields are asserted below.
            ConnectionStringSettings ConnDB = Instalar(Exe, null);

            Assert.Equal("Npgsql", ConnDB.ProviderName);
            Assert.Contains("Database=ideeservice;Host=servidor;Port=5433;Username=usuario;CommandTimeout=240;", ConnDB.ConnectionString);
        }

        [Fact]
        public void ConfiguracaoGravadaEhLidaNoMesmoPrograma()
        {
            // Each section is written twice so that the second write checks that an existing key
            // is overwritten.
            foreach (ProjectInstaller.enuSecao Secao in new[] { ProjectInstaller.enuSecao.ConnectionString, ProjectInstaller.enuSecao.AppSettings })
            {
                ProjectInstaller.GravarConfiguracao("TesteConfiguracao", "1", Secao);
                Assert.Equal("1", ProjectInstaller.LerConfiguracao("TesteConfiguracao", Secao));
                ProjectInstaller.GravarConfiguracao("TesteConfiguracao", "2", Secao);
                Assert.Equal("2", ProjectInstaller.LerConfiguracao("TesteConfiguracao", Secao));
            }
        }
    }
}
