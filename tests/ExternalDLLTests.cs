/*
 * Checks how ExternalDLL finds the plug-in assembly for a module. Load reads unit information over
 * a COMPort, can override the model number, and captures the RequiredDLLFound event raised by
 * LoadModuleDLL. Other tests read the version of a plug-in copied into its own folder, and the
 * version of SupportedModules.xml next to the ExternalDLL assembly.
 */
using System;
using System.IO;
using System.Reflection;
using Melmevo.Comms.ModuleLowLevel;
using Xunit;

namespace ZalveRix.Tests
{
    public class ExternalDLLTests
    {
        /// <summary>
        /// Returns the last event args raised, or null if none. The handler is removed in finally
        /// so that a throwing load leaves nothing on the static event to catch the results of later
        /// tests.
        /// </summary>
        private static RequiredDLLEventArgs Load(byte? modelNumber)
        {
            RequiredDLLEventArgs result = null;
            EventHandler<RequiredDLLEventArgs> handler = (sender, e) => result = e;
            ExternalDLL.RequiredDLLFound += handler;
            try
            {
                UnitInformation unitInfo = new COMPort().GetUnitInformation(COMPort.ProtocolTypes.Standard);
                // A null argument keeps the model number the unit reported.
                unitInfo.ModelNumber = modelNumber ?? unitInfo.ModelNumber;
                ExternalDLL.LoadModuleDLL(unitInfo);
            }
            finally
            {
                ExternalDLL.RequiredDLLFound -= handler;
            }
            return result;
        }

        [Fact]
        public void TheConnectedModuleFindsItsPlugIn()
        {
            RequiredDLLEventArgs e = Load(null);

            Assert.Equal(RequiredDLLEventArgs.dllStatus.Found, e.Status);
            Assert.Equal("CAN02.dll", e.RequiredDLL.Name);
            // The reported version must match the CAN02 assembly this test project references.
            Assert.Equal(typeof(CAN02.BitTimingSetting).Assembly.GetName().Version, e.RequiredDLL.version);
        }

        [Fact]
        public void AModelThatIsNotListedIsNotSupported()
        {
            // 0x7F is expected to be missing from the supported list. The event still arrives,
            // with NotSupported status and no DLL.
            RequiredDLLEventArgs e = Load(0x7F);

            Assert.Equal(RequiredDLLEventArgs.dllStatus.NotSupported, e.Status);
            Assert.Null(e.RequiredDLL);
        }

        [Fact]
        public void APlugInInAFolderOfItsOwnGivesItsVersion()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string copy = Path.Combine(folder, "CAN02.dll");
            Directory.CreateDirectory(folder);
            try
            {
                // A fresh random folder shows that the version is read from the file at the given
                // path.
                File.Copy(typeof(CAN02.BitTimingSetting).Assembly.Location, copy);

                Assert.Equal(typeof(CAN02.BitTimingSetting).Assembly.GetName().Version, ExternalDLL.GetDLLVersion(copy));
            }
            finally
            {
                // The recursive delete removes the copied DLL together with the folder.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void TheSupportedModulesFileGivesItsVersion()
        {
            string file = Path.Combine(Path.GetDirectoryName(typeof(ExternalDLL).Assembly.Location), "SupportedModules.xml");

            Assert.Equal(new Version(1, 0, 0, 0), ExternalDLL.ReadSupportedModulesXMLFileVersion(file));
        }
    }
}
