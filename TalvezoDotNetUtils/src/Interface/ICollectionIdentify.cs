namespace Talvezo.DotNet.Utils.Interface
{
    public interface ICollectionIdentify
    {
    }
}
