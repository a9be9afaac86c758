using System.Reflection;

namespace Melmevo.AssemblyInformation
{
    /// <summary>
    /// Information on the running program.
    /// </summary>
    public static class AssemblyInformation
    {
        /// <summary>
        /// The running program's version
        /// </summary>
        public static string Version
        {
            get
            {
                return Assembly.GetEntryAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// The running program's copyright
        /// </summary>
        public static string CopyRightInformation
        {
            get
            {
                AssemblyCopyrightAttribute copyright = (AssemblyCopyrightAttribute)System.Attribute.GetCustomAttribute(Assembly.GetEntryAssembly(), typeof(AssemblyCopyrightAttribute));
                return (copyright == null) ? string.Empty : copyright.Copyright;
            }
        }
    }
}
