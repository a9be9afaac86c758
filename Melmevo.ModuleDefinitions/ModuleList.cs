using System.Collections.Generic;

namespace Melmevo.ModuleDefinitions
{
    /// <summary>
    /// The modules that the program knows.
    /// </summary>
    public static class ModuleList
    {
        /// <summary>
        /// Every known module.
        /// </summary>
        public static readonly IList<ModuleDefinition> Unit = new List<ModuleDefinition>
        {
            new ModuleDefinition(0x02, "CAN02")
        }.AsReadOnly();
    }
}
