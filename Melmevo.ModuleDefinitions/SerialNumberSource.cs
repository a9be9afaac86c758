namespace Melmevo.ModuleDefinitions
{
    /// <summary>
    /// FromList is 0, so it is this type's default value.
    /// </summary>
    public enum SerialNumberSource
    {
        FromList,
        EnteredByUser
    }
}
