using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Runs a program's window on an STA thread of its own, as its Main does. Every 100 ms the other forms
    /// shown on that thread that keep does not keep are closed and their captions handed to closed, so no
    /// thread waits for a user. A form is closed only once it has been seen as this thread's on two ticks in
    /// a row: while another thread is still making a form's handle, the form looks like this thread's
    /// (Mono sets the owning thread only after the handle).
    /// </summary>
    static class WindowThread
    {
        public static T Start<T>(Func<T> create, Func<Form, bool> keep, Action<string> closed) where T : Form
        {
            T window = null;
            ManualResetEvent shown = new ManualResetEvent(false);
            Thread ui = new Thread(() =>
            {
                window = create();
                System.Windows.Forms.Timer closer = new System.Windows.Forms.Timer { Interval = 100 };
                Form[] seen = new Form[0];
                closer.Tick += (s, e) =>
                {
                    Form[] mine = Application.OpenForms.Cast<Form>().Where(f => f != window && !keep(f) && f.IsHandleCreated && !f.InvokeRequired).ToArray();
                    foreach (Form f in mine.Intersect(seen))
                    {
                        closed(f.Text);
                        f.Close();
                    }
                    seen = mine;
                };
                closer.Start();
                window.Shown += (s, e) => shown.Set();
                Application.Run(window);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.IsBackground = true;
            ui.Start();
            Assert.True(shown.WaitOne(20000));
            return window;
        }
    }
}
