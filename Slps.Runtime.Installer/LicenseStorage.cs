using System;
using System.Security;
using Microsoft.Licensing;
using Microsoft.Win32;

namespace Slps.Licensing.Installation
{
    /// <summary>
    /// The licence storage shared by every protected application: one registry key under
    /// LocalMachine, with each application's licences below it.
    /// </summary>
    public static class LicenseStorage
    {
        public const string KeyPath = @"SOFTWARE\Slps";

        public static void Create()
        {
            Access(() => Registry.LocalMachine.CreateSubKey(KeyPath).Dispose());
        }

        /// <summary>
        /// Deletes the key with all its subkeys, that is every licence of every application; storage
        /// that is already gone is left as it is.
        /// </summary>
        public static void Delete()
        {
            Access(() => Registry.LocalMachine.DeleteSubKeyTree(KeyPath, false));
        }

        // Only denied access becomes StorageInaccessibleException, for which the utility prints the
        // administrative rights hint; other failures pass on as they are.
        static void Access(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex) when (ex is SecurityException || ex is UnauthorizedAccessException)
            {
                throw new StorageInaccessibleException(ex);
            }
        }
    }
}
