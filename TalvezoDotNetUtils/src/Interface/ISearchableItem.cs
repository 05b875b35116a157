namespace Talvezo.DotNet.Utils.Interface
{
    public interface ISearchableItem
    {
        string GetKey();
    }
}
