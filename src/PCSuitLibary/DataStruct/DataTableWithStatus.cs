namespace PCSuitLibary.DataStruct
{
    /// <summary>
    /// A table handed to GetTablesDelegate.
    /// </summary>
    public class DataTableWithStatus
    {
    }
}
