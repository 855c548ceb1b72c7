using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace PriroMex
{
    /// <summary>
    /// Progress window of an import or export, run on its own UI thread so the worker can keep
    /// going. Every call is safe from the worker thread, also before the window exists: the
    /// window thread shows the latest state as it runs. Its Stop button stops the work.
    /// </summary>
    internal class ImportExportProgressForm
    {
        private readonly object _lock = new object();
        private readonly Thread _thread;
        private string _caption = "PriroMex";
        private string _text = "";
        private string _label = "";
        private int _max;
        private int _value;
        private volatile bool _stopped;

        internal ImportExportProgressForm(int n)
        {
            _max = n;
            _thread = new Thread(Run);
            _thread.IsBackground = true;
            _thread.Start();
        }

        internal void SetTitle(string caption, string text)
        {
            lock (_lock)
            {
                _caption = caption;
                _text = text;
            }
        }

        internal void SetLabel(string text)
        {
            lock (_lock)
                _label = text;
        }

        internal void SetProgressSize(int max)
        {
            lock (_lock)
                _max = max;
        }

        internal void ExpandProgressSize(int delta)
        {
            lock (_lock)
                _max += delta;
        }

        internal void SetProgress(int value)
        {
            lock (_lock)
                _value = value;
        }

        internal bool Stopped()
        {
            return _stopped;
        }

        // stops the work and closes the window; may be called more than once. From the worker it
        // returns once the window has gone, so that no message box is drawn while it closes
        internal void Stop()
        {
            _stopped = true;
            if (Thread.CurrentThread != _thread)
                _thread.Join();
        }

        internal void WaitUntilThreadHasStopped()
        {
            _thread.Join();
        }

        private void Run()
        {
            if (_stopped)
                return;
            using (Form form = new Form())
            {
                Label text = new Label { Location = new Point(10, 10), Size = new Size(360, 20) };
                Label label = new Label { Location = new Point(10, 35), Size = new Size(360, 20) };
                ProgressBar bar = new ProgressBar { Location = new Point(10, 60), Size = new Size(360, 20) };
                Button stop = new Button { Text = "Stop", Location = new Point(150, 90) };
                stop.Click += delegate { Stop(); };
                form.Controls.AddRange(new Control[] { text, label, bar, stop });
                form.ClientSize = new Size(380, 125);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.ControlBox = false;

                form.Show();
                // the window follows the latest state until the work is stopped
                while (!_stopped)
                {
                    lock (_lock)
                    {
                        form.Text = _caption;
                        text.Text = _text;
                        label.Text = _label;
                        bar.Maximum = Math.Max(1, _max);
                        bar.Value = Math.Max(0, Math.Min(bar.Maximum, _value));
                    }
                    Application.DoEvents();
                    Thread.Sleep(50);
                }
                form.Close();
            }
        }
    }
}
