using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

// Message boxes are process-wide: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Installers.Tests
{
    /// <summary>
    /// Answers every message box the installers show (tests run under Xvfb): records its text and
    /// closes it, as a user pressing OK would (Mono's MessageBoxForm keeps its text in msgbox_text).
    /// </summary>
    public sealed class MessageBoxes : IDisposable
    {
        public List<string> Shown { get; } = new List<string>();
        private readonly HashSet<Form> _answered = new HashSet<Form>();
        private readonly System.Threading.Timer _timer;

        public MessageBoxes()
        {
            Application.Idle += Close;
            // A box opened while Application.DoEvents runs (after an awaited install) gets no Idle
            // event: this timer closes it from its own thread.
            _timer = new System.Threading.Timer(_ => Close(null, EventArgs.Empty), null, 250, 250);
        }

        private void Close(object sender, EventArgs e)
        {
            var boxes = new List<Form>();
            lock (Shown)
            {
                try
                {
                    foreach (Form f in Application.OpenForms)
                        if (f.GetType().Name == "MessageBoxForm" && _answered.Add(f))
                        {
                            var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                            Shown.Add((string)text ?? f.Text);
                            boxes.Add(f);
                        }
                }
                catch (InvalidOperationException)
                {
                    // The open forms changed while they were read: the next call reads them again.
                }
            }
            foreach (var f in boxes)
                if (f.InvokeRequired) f.BeginInvoke((Action)f.Close); else f.Close();
        }

        public void Dispose()
        {
            Application.Idle -= Close;
            _timer.Dispose();
        }
    }
}
