namespace SyncInterfaces.Interfaces {

    /// <summary>
    /// Safeproperty for Json class required to deal with missing properties
    /// </summary>
    public interface ISafeJsonValues {

        /// <summary>
        /// Fills values decoded from JSON, so that missing properties are dealt with instead of
        /// left unset.
        /// </summary>
        void DoDecode();
    }
}
