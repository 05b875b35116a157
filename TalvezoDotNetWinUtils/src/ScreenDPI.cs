namespace Talvezo.DotNet.WinUtils
{
    public enum ScreenDPI
    {
        screen100,
        screen125,
        screen150,
        screen175,
        screen240
    }
}
