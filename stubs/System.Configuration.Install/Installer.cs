// Stands in for the framework's System.Configuration.Install, which Mono ships hollow: only the
// members that the utility and Slps.Runtime.Installer call, doing the work that installutil -i does.
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace System.Configuration.Install
{
    public class Installer
    {
        public List<Installer> Installers { get; } = new List<Installer>();

        public virtual void Install(IDictionary stateSaver)
        {
            Installers.ForEach(installer => installer.Install(stateSaver));
        }

        public virtual void Commit(IDictionary savedState)
        {
            Installers.ForEach(installer => installer.Commit(savedState));
        }

        public virtual void Rollback(IDictionary savedState)
        {
            Installers.ForEach(installer => installer.Rollback(savedState));
        }
    }

    public class AssemblyInstaller : Installer
    {
        /// <summary>
        /// Holds a new instance of each public installer in the assembly that asks to be run; the
        /// command line is taken as the framework takes it, but nothing here reads it.
        /// </summary>
        public AssemblyInstaller(Assembly assembly, string[] commandLine)
        {
            foreach (var type in assembly.GetExportedTypes())
            {
                var runInstaller = (RunInstallerAttribute)Attribute.GetCustomAttribute(type, typeof(RunInstallerAttribute));
                if (typeof(Installer).IsAssignableFrom(type) && runInstaller != null && runInstaller.RunInstaller)
                    Installers.Add((Installer)Activator.CreateInstance(type));
            }
        }
    }

    public class TransactedInstaller : Installer
    {
        /// <summary>
        /// Commits only after every installer has installed; a failure rolls all of them back and is
        /// thrown on, so the caller still sees it.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            try
            {
                base.Install(stateSaver);
            }
            catch
            {
                Rollback(stateSaver);
                throw;
            }
            Commit(stateSaver);
        }
    }
}
