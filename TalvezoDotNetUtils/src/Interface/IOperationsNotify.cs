namespace Talvezo.DotNet.Utils.Interface
{
    public interface IOperationsNotify
    {
        void Begin(string url);
        void Success(string url);
        void Fail(string url);
    }
}
