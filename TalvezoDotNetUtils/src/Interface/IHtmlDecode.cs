namespace Talvezo.DotNet.Utils.Interface
{
    public interface IHtmlDecode
    {
        void DoDecode();
    }
}
