using System.Drawing;

namespace FileSyncAgent
{
    /// <summary>
    /// The folder status images of the folders grid: plain coloured squares standing in for the
    /// product's artwork. (The controls of the namespace CommonUI are in src/CommonUI.)
    /// </summary>
    static class CommonUI
    {
        private static readonly Image _notChecked = Square(Color.Silver);
        private static readonly Image _checkedOK = Square(Color.SeaGreen);
        private static readonly Image _checkedWithError = Square(Color.Firebrick);

        public static Image NotChecked() => _notChecked;
        public static Image CheckedOK() => _checkedOK;
        public static Image CheckedWithError() => _checkedWithError;

        private static Image Square(Color color)
        {
            var bitmap = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(color);
            }
            return bitmap;
        }
    }
}
