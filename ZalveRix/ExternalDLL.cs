using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using Melmevo.Comms.ModuleLowLevel;
using System.Globalization;
using System.Windows.Controls;
using System.IO;

namespace ZalveRix
{
    internal static class ExternalDLL
    {
        internal static event EventHandler<RequiredDLLEventArgs> RequiredDLLFound; //This is the event we need to subscribe to

        /// <summary>
        /// Compares to versions together and returns if they are the same, less than or greater than
        /// </summary>
        /// <param name="Version1">The first version to compare</param>
        /// <param name="Version2">The second version to compare</param>
        /// <returns>-1 if Version1 is less than Version2, 0 if they are the same or 1 if Version1 is greater than Version2</returns>
        internal static int CompareVersions(Version Version1, Version Version2)
        {
            return (Version1.CompareTo(Version2));
        }

        /// <summary>
        /// Reads the version fromthe SupportedModules.xml file
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        internal static Version ReadSupportedModulesXMLFileVersion(string filename)
        {
            Version version = null;
            using (XmlTextReader xmlReader = new XmlTextReader(filename))
            {
                // Setting XmlResolver to null stops the reader from fetching external DTDs or
                // entities that the file refers to.
                xmlReader.XmlResolver = null;
                // Reading stops at the first MelmevoModuleConfigure element that has a "version"
                // attribute. Null is returned if there is no such element.
                while ((version == null) && (xmlReader.Read()))
                {
                    if (xmlReader.NodeType == XmlNodeType.Element)
                    {
                        if ((xmlReader.Name == "MelmevoModuleConfigure") && xmlReader.MoveToAttribute("version"))
                        {
                            version = new Version(xmlReader.Value);
                        }
                    }
                }
            }
            return version;
        }

        /// <summary>
        /// Loads the dll for the module.  This is the main function that is needed to be called.
        /// </summary>
        /// <param name="UnitInfo"></param>
        internal static void LoadModuleDLL(UnitInformation UnitInfo)
        {
            DLL reqDLL = null;
            // The model number is cast to a byte, so only its low eight bits are matched against
            // the "number" attributes in SupportedModules.xml.
            GetDLL((byte)(UnitInfo.ModelNumber), out reqDLL);
            // An empty name or the literal name "NotSupported" in the XML marks a module that has
            // no plug-in library. This case is reported the same way as a model that has no entry
            // at all.
            if ((reqDLL != null) && (!string.IsNullOrEmpty(reqDLL.Name)) && (reqDLL.Name != "NotSupported"))
            {
                // The library must be in the same folder as this assembly, not merely somewhere
                // the loader can find it.
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), reqDLL.Name)))
                {//The required DLL was found
                    if (!CheckDLLIsUpToDate(reqDLL))
                    {
                        Internet.dllDownloaded += Internet_FileDownloaded;
                        Internet.DownloadDLL(reqDLL);
                    }
                    else if (RequiredDLLFound != null)
                    {
                        // The event is static, so it is raised with a null sender. Subscribers get
                        // everything they need from the event args.
                        RequiredDLLFound(null, new RequiredDLLEventArgs(reqDLL, RequiredDLLEventArgs.dllStatus.Found));
                    }
                }
                else
                {//The required DLL was not found
                    if (RequiredDLLFound != null)
                    {
                        RequiredDLLFound(null, new RequiredDLLEventArgs(reqDLL, RequiredDLLEventArgs.dllStatus.NotFound));
                    }
                }
            }
            else
            {
                if (RequiredDLLFound != null)
                {
                    // For unsupported modules, RequiredDLL in the event args is null.
                    RequiredDLLFound(null, new RequiredDLLEventArgs(null, RequiredDLLEventArgs.dllStatus.NotSupported));
                }
            }
        }

        private static void Internet_FileDownloaded(object sender, dllDownloadededEventArgs e)
        {
            // The handler removes itself first, so each subscription handles exactly one download
            // result.
            Internet.dllDownloaded -= Internet_FileDownloaded; //Unsubscribe until the next call

            RequiredDLLEventArgs.dllStatus status = RequiredDLLEventArgs.dllStatus.NotSupported;
            // The download result is either an Exception or a bool. An exception means the file
            // was not obtained, true means Found, and false means InternetUnavailable.
            if (e.DownloadFileResult.Result is Exception)
            {
                status = RequiredDLLEventArgs.dllStatus.NotFound;
                // Shows the source address of the download together with the exception message.
                System.Windows.MessageBox.Show(e.DownloadFileResult.Source.OriginalString + Environment.NewLine + Environment.NewLine + ((Exception)e.DownloadFileResult.Result).Message);
            }
            else
            {
                if ((bool)e.DownloadFileResult.Result)
                {
                    status = RequiredDLLEventArgs.dllStatus.Found;
                }
                else
                {
                    status = RequiredDLLEventArgs.dllStatus.InternetUnavailable;
                }
            }
            if (RequiredDLLFound != null)
            {
                RequiredDLLFound(null, new RequiredDLLEventArgs(e.DownloadFileResult.requiredDLL, status));
            }
        }

        /// <summary>
        /// Gets the name of the DLL that is required from the SupportedModules.xml file
        /// </summary>
        /// <param name="ModelNumber">The module number from the connected module</param>
        /// <param name="requiredDLL"></param>
        private static void GetDLL(byte ModelNumber, out DLL requiredDLL)
        {
            string dll = string.Empty;
            requiredDLL = null;

            // SupportedModules.xml is read from the folder of this assembly. If the file is
            // missing, requiredDLL stays null.
            string file = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "SupportedModules.xml");
            if (File.Exists(file))
            {
                using (XmlTextReader xmlReader = new XmlTextReader(file))
                {
                    xmlReader.XmlResolver = null;
                    // The check that dll is still empty is repeated in every nested loop so that a
                    // match leaves all of them at once.
                    while ((string.IsNullOrEmpty(dll)) && (xmlReader.Read()))
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element)
                        {
                            if (xmlReader.Name == "MelmevoModuleConfigure")
                            {
                                // Unit elements are only looked for after a
                                // MelmevoModuleConfigure element and then a SupportedModules
                                // element have been read, in that order.
                                while ((string.IsNullOrEmpty(dll)) && (xmlReader.Read()))
                                {
                                    if (xmlReader.NodeType == XmlNodeType.Element)
                                    {
                                        if (xmlReader.Name == "SupportedModules")
                                        {
                                            while ((string.IsNullOrEmpty(dll)) && (xmlReader.Read()))
                                            {
                                                if (xmlReader.NodeType == XmlNodeType.Element)
                                                {
                                                    if ((xmlReader.Name == "Unit") && (xmlReader.MoveToAttribute("number")))
                                                    {
                                                        int number = -1;
                                                        if (xmlReader.Value.IndexOf("0x", StringComparison.OrdinalIgnoreCase) != -1)
                                                        {
                                                            // The "number" attribute is always read as hex, with
                                                            // or without a "0x" prefix. For example, "0x1A" and
                                                            // "1A" both give 26, and "10" gives 16, not 10.
                                                            number = int.Parse(xmlReader.Value.Remove(0, xmlReader.Value.IndexOf("0x", StringComparison.OrdinalIgnoreCase) + 2), System.Globalization.NumberStyles.HexNumber);
                                                        }
                                                        else
                                                        {
                                                            number = int.Parse(xmlReader.Value, System.Globalization.NumberStyles.HexNumber);
                                                        }
                                                        // The first Unit whose number matches and that has a
                                                        // "dll" attribute ends all three loops, because dll
                                                        // is no longer empty. Later entries for the same
                                                        // number are never read.
                                                        if (((number) == (ModelNumber)) && (xmlReader.MoveToAttribute("dll")))
                                                        {
                                                            dll = xmlReader.Value;
                                                            // If a matching Unit has no "version" attribute, the
                                                            // search still stops but requiredDLL stays null.
                                                            // LoadModuleDLL then reports that entry as
                                                            // NotSupported.
                                                            if (xmlReader.MoveToAttribute("version"))
                                                            {
                                                                requiredDLL = new DLL(dll, new Version(xmlReader.Value));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Check if the required DLL is the correct DLL and is up to date.
        /// </summary>
        /// <param name="requiredDLL">The DLL to check the version of the Dll against the XML file</param>
        /// <returns></returns>
        private static bool CheckDLLIsUpToDate(DLL requiredDLL)
        {
            bool isUpToDate = false;
            // A loaded version older than the one listed in SupportedModules.xml counts as out of
            // date; the same or a newer version counts as up to date.
            switch (GetDLLVersion(requiredDLL.Name).CompareTo(requiredDLL.version))
            {
                case -1:
                    isUpToDate = false;
                    break;
                case 0:
                case 1:
                    isUpToDate = true;
                    break;
            }
            return (isUpToDate);
        }

        /// <summary>
        /// Gets the version of the required DLL
        /// </summary>
        /// <param name="dll">The dll to get the version information on.</param>
        /// <returns>The version of the requested dll</returns>
        internal static Version GetDLLVersion(string dll)
        {
            // A bare name such as "Plugin.dll" is the file beside the application, and a full path
            // is that file. The version is read from the file without loading it, so the file can
            // still be replaced by a newer one.
            return AssemblyName.GetAssemblyName(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), dll)).Version;
        }

        /// <summary>
        /// The function returns a controls using the DLL containing the controls
        /// </summary>
        /// <param name="requiredDLL">The DLL containing the user control</param>
        /// <param name="UnitInfo">The unit information to send to the control.</param>
        /// <param name="ProtocolType">The protocol type of the module</param>
        /// <param name="comPort">The ComPort to use to talk to the module</param>
        /// <returns>A user control using classes in the DLL containing User Controls.  If no user Control is returned the a null object is returned</returns>
        internal static UserControl GetUserControl(DLL requiredDLL, UnitInformation UnitInfo, COMPort.ProtocolTypes ProtocolType, COMPort comPort)
        {
            AppDomain.CurrentDomain.GetAssemblies();

            UserControl userControl = null;

            if ((requiredDLL != null) && (!string.IsNullOrEmpty(requiredDLL.Name)))
            {
                if (File.Exists(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), requiredDLL.Name)))
                {
                    string dll = requiredDLL.Name;
                    if (dll.EndsWith(".dll", StringComparison.OrdinalIgnoreCase))
                    {
                        dll = dll.Remove(dll.Length - 4);
                    }

                    System.Security.Policy.Evidence evidence = AppDomain.CurrentDomain.Evidence;
                    AppDomain domain = AppDomain.CreateDomain("TestDomain", evidence, AppDomain.CurrentDomain.BaseDirectory, System.IO.Path.GetFullPath(Assembly.GetExecutingAssembly().FullName), true);

                    try
                    {
                        Assembly pluginAssembly = domain.Load(dll);

                        // Find all types that derive directly from UserControl
                        Type[] types = pluginAssembly.GetTypes();
                        foreach (Type type in types)
                        {
                            // Only types whose direct base is UserControl are considered. A control
                            // that derives from another UserControl subclass is skipped.
                            if ((type.BaseType != null) && (type.BaseType == typeof(UserControl)))
                            {
                                ConstructorInfo[] constructors = type.GetConstructors();
                                foreach (ConstructorInfo constructor in constructors)
                                {
                                    // Every public three-parameter constructor that is found is
                                    // invoked, and each result overwrites the previous one. The
                                    // control built last is the one returned.
                                    if (constructor.GetParameters().Length == 3)
                                    {
                                        // The arguments are passed in the order unit info, protocol
                                        // type, COM port, so the constructor must take them in that
                                        // order.
                                        userControl = (UserControl)constructor.Invoke(new object[] { UnitInfo, ProtocolType, comPort });
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // The separate domain is unloaded once the control has been created from
                        // the types it loaded, and also when loading or creating it fails.
                        AppDomain.Unload(domain);
                    }

                    AppDomain.CurrentDomain.GetAssemblies();
                }
            }
            return userControl;
        }
    }

    internal class DLL
    {
        public readonly string Name;
        public readonly Version version;

        public DLL(string Name, Version version)
        {
            this.Name = Name;
            this.version = version;
        }
    }

    internal class RequiredDLLEventArgs : EventArgs
    {
        internal readonly DLL RequiredDLL;
        internal readonly dllStatus Status;

        internal RequiredDLLEventArgs(DLL RequiredDLL, dllStatus Status)
        {
            this.RequiredDLL = RequiredDLL;
            this.Status = Status;
        }

        internal enum dllStatus
        {
            Found,
            NotSupported,
            InternetUnavailable,
            NotFound
        }
    }
}
