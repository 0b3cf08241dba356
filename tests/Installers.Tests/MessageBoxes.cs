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

        public MessageBoxes() => Application.Idle += Close;

        private void Close(object sender, EventArgs e)
        {
            var boxes = new List<Form>();
            foreach (Form f in Application.OpenForms)
                if (f.GetType().Name == "MessageBoxForm") boxes.Add(f);
            foreach (var f in boxes)
            {
                var text = f.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(f);
                Shown.Add((string)text ?? f.Text);
                f.Close();
            }
        }

        public void Dispose() => Application.Idle -= Close;
    }
}
