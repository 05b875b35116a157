namespace AddinInterfaces.Interfaces
{
    /// <summary>
    /// Turns raw response content text into an object of any type.
    /// </summary>
    public delegate object CustomResponseDeserializer(string content);
}
