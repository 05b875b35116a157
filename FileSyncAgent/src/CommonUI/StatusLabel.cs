using System.Drawing;
using System.Windows.Forms;

namespace CommonUI
{
    /// <summary>
    /// The status line of a screen: a message, or an error in red. Callable from any thread (the test
    /// runner reports from its own).
    /// </summary>
    public class StatusLabel : Label
    {
        public void SetMessage(string message)
        {
            Show(message, SystemColors.ControlText);
        }

        public void SetErrorMessage(string message)
        {
            Show(message, Color.Red);
        }

        private void Show(string message, Color color)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(() => Show(message, color)));
                return;
            }
            ForeColor = color;
            Text = message;
        }
    }
}
