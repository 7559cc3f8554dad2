/*
 * Configures SLPS runtime services from the console: it prints a banner, then dispatches on the
 * first argument to run the installers of the PermutationInstaller assembly in a transaction, to
 * wipe the SLPS registry and its licenses after confirmation, or to print help. Each action runs
 * as a delegate through InvokeInstallationStep, which maps its outcome onto a ReturnCodeEnum
 * value. Main returns that value as the process exit code. Failures are reported on standard error
 * instead of escaping Main.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Reflection;
using Microsoft.Licensing;
using Slps.Licensing.Installation;
using Slps.Runtime.Installer;

namespace Slps.Runtime.Configuration
{
    class Program
    {
        static int Main(string[] args)
        {
            // The enum values 0 to 3 become the exit code seen by calling scripts.
            return (int)Execute(args);
        }

        static ReturnCodeEnum Execute(string[] args)
        {
            ShowBanner();
            // The whole argument array, including the /install token itself, is handed to
            // AssemblyInstaller as its command line.
            if (args.Length >= 1 && ParameterIsOption(args[0], "install"))
                return InvokeInstallationStep("Invoking SLPS installation step ...", "Installation step completed - please see above for complete details of success/failure - the Commit phase needs to have completed successfully", () =>
                {
                    // The TransactedInstaller records installer state in this dictionary and rolls
                    // back every installer if any one fails, so success means the commit phase
                    // finished.
                    IDictionary stateSaver = new Hashtable();
                    
                    var assemblyInstaller = new AssemblyInstaller(typeof(PermutationInstaller).Assembly, args);
                    var transactedInstaller = new TransactedInstaller {Installers = {assemblyInstaller}};
                    transactedInstaller.Install(stateSaver);
                    return true;
                });
            if (args.Length >= 1 && ParameterIsOption(args[0], "obliterate"))
                return InvokeInstallationStep("Obliterating SLPS registry including all licenses from all SLPS-protected applications...", "Obliteration step completed", () =>
                    {
                        // A second argument of /force skips the interactive prompt, which allows
                        // unattended runs.
                        var hasForcedOverride = args.Length >= 2 && ParameterIsOption(args[1], "force");
                        if (!hasForcedOverride)
                        {
                            Console.WriteLine("Enter capital Y if you are sure you wish to invoke this nuclear option");
                            // Only an uppercase Y confirms, so a lowercase y or any other key
                            // declines and the step returns the Skipped code of 1.
                            hasForcedOverride = Console.ReadKey().KeyChar == 'Y';
                        }
                        if (!hasForcedOverride)
                        {
                            Console.WriteLine("Skipping deletion");
                            return false;
                        }
                        new PermutationInstaller().Obliterate();
                        return true;
                    });
            // Help needs exactly one argument, so "/help extra" falls through and returns
            // InvalidCommandline even though help is still shown.
            if (args.Length == 1 && (ParameterIsOption(args[0], "?") || ParameterIsOption(args[0], "help")))
            {
                ShowHelp();
                return ReturnCodeEnum.Success;
            }

            // failed
            ShowHelp();
            return ReturnCodeEnum.InvalidCommandline;
        }

        static bool ParameterIsOption(string parameter, string option)
        {
            // The option must carry a leading slash but case is ignored, so "/Force" matches
            // "force" while "-force" and "force" do not.
            return String.Equals(parameter, String.Format("/{0}", option), StringComparison.OrdinalIgnoreCase);
        }

        internal delegate bool InstallerDelegate();

        /// <summary>
        /// The step returns true when it ran and false when it declined, which this method maps to
        /// Success or Skipped.
        /// </summary>
        static ReturnCodeEnum InvokeInstallationStep(string startMessage, string successMessage, InstallerDelegate step)
        {
            try
            {
                try
                {
                    Console.WriteLine(startMessage);
                    if (!step())
                        return ReturnCodeEnum.Skipped;

                    Console.WriteLine(successMessage);
                    return ReturnCodeEnum.Success;
                }
                catch (StorageInaccessibleException)
                { // special handling warning about Administrator 
                    // The inner handler adds the administrator hint and rethrows, so the outer
                    // handler still prints the full exception and returns Exception.
                    ShowPrivilegeRequirementsHint();
                    throw;
                }
            }
            catch (Exception ex)
            {
                ShowSlpsConfigurationException(ex);
                return ReturnCodeEnum.Exception;
            }
        }

        private enum ReturnCodeEnum
        {
            Success = 0,
            Skipped = 1,
            Exception = 2, // something went badly wrong
            InvalidCommandline = 3,
        }

        static void ShowBanner()
        {
            Console.WriteLine(Common.CopyrightBanner.ForUtilityInAssembly("SLP Services Runtime Configuration Utility", Assembly.GetExecutingAssembly()));
        }

        static void ShowHelp()
        {
            Console.WriteLine(
                "Options:\r\n"
                +
                "    /install [ additionalOptions ]  \r\n" +
                "        Invoke standard .NET installation routine in Slps.Runtime.Installer \r\n" +
                "        Executes in same way that executing the .NET installutil -i does\r\n" +
                "        additionalOptions are as for installutil ( see installutil /? )\r\n" +
                "    /help, /?\r\n" +
                "        Display this text\r\n"
                );
        }

        static void ShowPrivilegeRequirementsHint()
        {
            Console.Error.WriteLine("There has been a problem accessing the license storage. Common causes of issues of this nature are that this tool requires invocation with administrative rights (i.e., Run As Administrator or 'elevated')");
        }

        static void ShowSlpsConfigurationException(Exception ex)
        {
            Console.Error.WriteLine("There has been a problem configuring SLPS Runtime services, full details:-"
                + Environment.NewLine
                + ex.ToString()
            );
        }
    }
}
