namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Class to handle between native cs type and nameRange object
    /// </summary>
    public interface INameRangesHandler<T>
    {
        /// <summary>
        /// Get the value from the nameRange in the context
        /// </summary>
        /// <param name="context">Context to use</param>
        /// <param name="nameRange">Nameranges that's need to be converted to type</param>
        /// <returns>The Converted type from the context nameRange object</returns>
        T GetValue(ICallContext context, string nameRange);
        /// <summary>
        /// Try to convert valueToSet and to set the result as custom nameRange 
        /// </summary>
        /// <param name="context">Context to use.</param>
        /// <param name="nameRange">Nameranges that's need to be converted from type.</param>
        /// <param name="valueToSet">The value to check and set.</param>
        /// <returns>True if the nameRange was set</returns>
        bool TrySetValue(ICallContext context, string nameRange, T valueToSet);
    }
}
