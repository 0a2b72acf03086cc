/*
 * Installs the program as the automatically started Windows service Ava-IDEEService under
 * LocalSystem. During install it also writes an Npgsql connection string named ConnDB, built from
 * installer parameters, into the installed executable's config file. Two static helpers write or
 * read one key in the connectionStrings or appSettings section of the running executable's config
 * file, and enuSecao chooses the section.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.ServiceProcess;

namespace IDEEService
{
    /// <summary>
    /// RunInstaller(true) lets installutil find and run this installer.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private IContainer components;
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;

        public ProjectInstaller()
        {
            InitializeComponent();
        }

        public override void Install(IDictionary stateSaver)
        {
            //Ligando com a parent class isso garante que o install persistirá
            base.Install(stateSaver);

            // These values come from installer command-line arguments such as /DbHost=.... An
            // absent one is null and concatenates as empty text, so a missing DbPort, for example,
            // yields Port=;.
            var DbHost = Context.Parameters["DbHost"];
            var DbPort = Context.Parameters["DbPort"];
            var DbName = Context.Parameters["DbName"];
            var DbUser = Context.Parameters["DbUser"];
            var DbPass = Context.Parameters["DbPass"];

            ConnectionStringSettings connSttings = null;

            // The Password segment is written only when DbPass is non-empty; apart from that the
            // two strings are the same. CommandTimeout is 240 seconds, and idle pooled connections
            // are pruned after 5 seconds.
            if (!string.IsNullOrEmpty(DbPass))
                connSttings = new ConnectionStringSettings
                                ("ConnDB",
                                    "Application Name=Ava-IDEEService;" +
                                    "EntityAdminDatabase=" + DbName + ";" +
                                    "Database=" + DbName + ";" +
                                    "Host=" + DbHost + ";" +
                                    "Port=" + DbPort + ";" +
                                    "Username=" + DbUser + ";" +
                                    "Password=" + DbPass + ";" +
                                    "CommandTimeout=240;" +
                                    "ConnectionIdleLifetime=5;" +
                                    "ConnectionPruningInterval=5;", "Npgsql");
            else
                connSttings = new ConnectionStringSettings
                        ("ConnDB",
                            "Application Name=Ava-IDEEService;" +
                            "EntityAdminDatabase=" + DbName + ";" +
                            "Database=" + DbName + ";" +
                            "Host=" + DbHost + ";" +
                            "Port=" + DbPort + ";" +
                            "Username=" + DbUser + ";" +
                            "CommandTimeout=240;" +
                            "ConnectionIdleLifetime=5;" +
                            "ConnectionPruningInterval=5;", "Npgsql");

            //Alterando o arquivo de configuração
            Configuration config = ConfigurationManager.OpenExeConfiguration(Context.Parameters["assemblypath"]);

            //Removendo as configurações necessárias
            config.ConnectionStrings.ConnectionStrings.Remove("ConnDB");

            //Adicionando as novas configurações necessárias
            config.ConnectionStrings.ConnectionStrings.Add(connSttings);

            // Saves into the config file of the executable named by the installer's assemblypath
            // parameter, so the ConnDB entry belongs to the installed service.
            config.Save();
        }

        /// <summary>
        /// Chooses which config section GravarConfiguracao and LerConfiguracao work on.
        /// </summary>
        public enum enuSecao
        {
            ConnectionString = 0,
            AppSettings = 1
        };


        /// <summary>
        /// Replaces a key in the running executable's config file. The old entry is removed and
        /// saved, the new one is added and saved, and then the section is refreshed so that
        /// ConfigurationManager serves the new value. A connection string written here has no
        /// provider name, unlike the Npgsql one from Install.
        /// </summary>
        public static void GravarConfiguracao(String pChave, String pValor, enuSecao pSecao)
        {
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);

            if (pSecao == enuSecao.ConnectionString)
                config.ConnectionStrings.ConnectionStrings.Remove(pChave);
            else
                config.AppSettings.Settings.Remove(pChave);

            config.Save();

            if (pSecao == enuSecao.ConnectionString)
                config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(pChave, pValor));
            else
                config.AppSettings.Settings.Add(pChave, pValor);

            config.Save();
            ConfigurationManager.RefreshSection(pSecao == enuSecao.ConnectionString ? "connectionStrings" : "appSettings");


        }

        public static String LerConfiguracao(String pChave, enuSecao pSecao)
        {
            // When the key is absent the lookup returns null, so the call after it throws. A
            // connection string entry returns its connection text. The file is read anew, as Mono's
            // RefreshSection leaves ConfigurationManager's cached sections as they were.
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            if (pSecao == enuSecao.ConnectionString)
                return config.ConnectionStrings.ConnectionStrings[pChave].ToString();
            else
                return config.AppSettings.Settings[pChave].Value;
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
        /// Registers the service to start automatically under the name Ava-IDEEService and to run
        /// as LocalSystem, which needs no user name or password.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.Description = "Serviço para importa documento eletrônico no sistema Dratevio";
            this.serviceInstaller1.DisplayName = "Ava-IDEEService";
            this.serviceInstaller1.ServiceName = "Ava-IDEEService";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.Installers.AddRange(new Installer[] {
                this.serviceProcessInstaller1,
                this.serviceInstaller1});
        }
    }
}
