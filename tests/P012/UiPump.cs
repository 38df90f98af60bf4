using System;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Tests.P012
{
    [CollectionDefinition("P012 UI", DisableParallelization = true)]
    public class P012UiCollection
    {
    }

    internal static class UiPump
    {
        /// <summary>
        /// Runs the message loop of this thread until the condition holds (10 s at most).
        /// </summary>
        public static void Until(Func<bool> done)
        {
            DateTime until = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < until)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(done(), "timed out");
        }

        public static Form NewForm()
        {
            Form form = new Form();
            form.CreateControl();
            IntPtr unused = form.Handle;
            return form;
        }

        /// <summary>
        /// Finds the first control of type T with the given text (any text when null).
        /// </summary>
        public static T Find<T>(Control parent, string text) where T : Control
        {
            foreach (Control c in parent.Controls)
            {
                if (c is T && (text == null || c.Text == text))
                {
                    return (T)c;
                }
                T found = Find<T>(c, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
