namespace Melmevo.ModuleDefinitions
{
    /// <summary>
    /// A module that the program knows.
    /// </summary>
    public class ModuleDefinition
    {
        /// <summary>
        /// The model number the module reports.
        /// </summary>
        public readonly byte ModelNumber;

        /// <summary>
        /// The module's name.
        /// </summary>
        public readonly string MelmevoName;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="ModelNumber">The model number the module reports</param>
        /// <param name="MelmevoName">The module's name</param>
        public ModuleDefinition(byte ModelNumber, string MelmevoName)
        {
            this.ModelNumber = ModelNumber;
            this.MelmevoName = MelmevoName;
        }
    }
}
