using System.Drawing;

namespace Talvezo.DotNet.Utils.Interface
{
    public interface IDrawingUtils
    {
        Color GetColor(string hexColor, Color defaultColor);
    }
}
