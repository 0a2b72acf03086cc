// Example that does InstallUtil's part for ProjectInstaller: it hands the installer the
// /DbHost= /DbPort= /DbName= /DbUser= [/DbPass=] arguments and the path of IDEEService.exe.
// Usage: mono Instalar.exe <path of IDEEService.exe> /DbHost=... /DbPort=... /DbName=... /DbUser=... [/DbPass=...]
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Linq;

static class Instalar
{
    static void Main(String[] pArgumentos)
    {
        IDEEService.ProjectInstaller Instalador = new IDEEService.ProjectInstaller();
        Instalador.Context = new InstallContext();
        Instalador.Context.Parameters["assemblypath"] = Path.GetFullPath(pArgumentos[0]);

        foreach (String Argumento in pArgumentos.Skip(1))
        {
            String[] Partes = Argumento.TrimStart('/').Split(new[] { '=' }, 2);
            Instalador.Context.Parameters[Partes[0]] = Partes[1];
        }

        Instalador.Install(new Hashtable());
    }
}
