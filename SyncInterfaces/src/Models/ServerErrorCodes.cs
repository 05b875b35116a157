namespace SyncInterfaces.Models
{
    /// <summary>
    /// not 100% complete but this enum is already used - somewhere - in the server as well
    /// </summary>
    public enum ServerErrorCodes
    {
        /// <summary>
        /// Numeric value must match the code the server returns; do not renumber.
        /// </summary>
        noPassword=1050
    }
}
