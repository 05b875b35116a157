namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Callback signature taking the call context, named for after filter application.
    /// </summary>
    public delegate void AfterFilterApply(ICallContext context);
}
