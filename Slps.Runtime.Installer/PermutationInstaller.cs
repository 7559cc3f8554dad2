using System.Collections;
using System.ComponentModel;
using Slps.Licensing.Installation;

namespace Slps.Runtime.Installer
{
    /// <summary>
    /// Sets up the licence storage when an installer host (installutil, or the configuration utility's
    /// /install) runs this assembly's installers.
    /// </summary>
    [RunInstaller(true)]
    public class PermutationInstaller : System.Configuration.Install.Installer
    {
        public override void Install(IDictionary stateSaver)
        {
            base.Install(stateSaver);
            LicenseStorage.Create();
        }

        public void Obliterate()
        {
            LicenseStorage.Delete();
        }
    }
}
