namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Callback signature taking the call context, named for before filter application.
    /// </summary>
    public delegate void BeforeFilterApply(ICallContext context);
}
