using System.Windows.Forms;

namespace Talvezo.DotNet.WinUtils
{
    /// <summary>
    /// A small modeless window with a caption and a line of text, shown while something runs.
    /// </summary>
    public class GenericDialog : Form
    {
        private readonly Label _text = new Label { Dock = DockStyle.Fill, TextAlign = System.Drawing.ContentAlignment.MiddleCenter };

        public GenericDialog()
        {
            ClientSize = new System.Drawing.Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(_text);
        }

        public string DialogText
        {
            get => _text.Text;
            set => _text.Text = value;
        }

        public string DialogCaption
        {
            get => Text;
            set => Text = value;
        }
    }
}
