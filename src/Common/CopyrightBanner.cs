using System;
using System.Reflection;

namespace Slps.Runtime.Configuration.Common
{
    static class CopyrightBanner
    {
        /// <summary>
        /// Names the utility with the version of the given assembly, then its copyright notice on the
        /// next line, so the banner follows the build rather than a string kept by hand.
        /// </summary>
        public static string ForUtilityInAssembly(string utilityName, Assembly assembly)
        {
            var copyright = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute));
            return String.Format("{0} {1}{2}{3}", utilityName, assembly.GetName().Version, Environment.NewLine, copyright?.Copyright);
        }
    }
}
