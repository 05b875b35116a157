using System.Windows.Forms;

namespace CommonUI
{
    /// <summary>
    /// A progress bar that moves one step per tick from min towards max (the expected seconds) while
    /// a long operation runs; Stop empties it.
    /// </summary>
    public class MovingProgress : ProgressBar
    {
        private Timer _timer;

        public void Start(int intervalMs, int min, int max)
        {
            Stop();
            Minimum = min;
            Maximum = max;
            Value = min;
            _timer = new Timer { Interval = intervalMs };
            _timer.Tick += (s, e) =>
            {
                if (Value < Maximum)
                    Value++;
            };
            _timer.Start();
        }

        public void Stop()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
            Value = Minimum;
        }
    }
}
