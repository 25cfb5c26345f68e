using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace CalviRio.Tests
{
    /// <summary>
    /// Plays the user's part in the forms a call shows: each step waits for a visible form whose
    /// title holds its text and acts on it, in order; Always handlers answer a form with that
    /// very title whenever it shows. What a step sees is kept for the test to assert once the call has returned.
    /// </summary>
    sealed class User
    {
        readonly List<KeyValuePair<string, Action<Form>>> mSteps = new List<KeyValuePair<string, Action<Form>>>();
        readonly List<KeyValuePair<string, Action<Form>>> mAlways = new List<KeyValuePair<string, Action<Form>>>();
        public readonly List<string> Seen = new List<string>();
        public int Done;

        public User On(string _title, Action<Form> _act)
        {
            mSteps.Add(new KeyValuePair<string, Action<Form>>(_title, _act));
            return this;
        }

        public User Always(string _title, Action<Form> _act)
        {
            mAlways.Add(new KeyValuePair<string, Action<Form>>(_title, _act));
            return this;
        }

        /// <summary>
        /// Runs the call on this thread; the steps run from a timer inside its message loops.
        /// After a minute every open form is closed, so a stuck call ends.
        /// </summary>
        public void Run(Action _call)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(60);
            HashSet<Form> answered = new HashSet<Form>();
            Timer timer = new Timer();
            timer.Interval = 100;
            // An action runs from the message loop, not in the tick: Mono holds a timer's ticks
            // while one runs, and an action may open the next form.
            timer.Tick += delegate
            {
                // Only the form on top, the one a modal loop waits on, takes the user's input.
                Form top = null;
                foreach (Form form in Application.OpenForms)
                {
                    if (form.Visible && !form.IsDisposed)
                        top = form;
                }
                if (top != null && !answered.Contains(top))
                {
                    foreach (KeyValuePair<string, Action<Form>> handler in mAlways)
                    {
                        if (top.Text == handler.Key && answered.Add(top))
                        {
                            Perform(top, handler.Value);
                            return;
                        }
                    }
                    if (Done < mSteps.Count && top.Text.Contains(mSteps[Done].Key))
                    {
                        Perform(top, mSteps[Done++].Value);
                        return;
                    }
                }
                if (DateTime.UtcNow > deadline)
                {
                    foreach (Form form in new List<Form>(Application.OpenForms.Cast()))
                        form.Close();
                }
            };
            timer.Start();
            try
            {
                _call();
            }
            finally
            {
                timer.Stop();
                timer.Dispose();
            }
        }

        static void Perform(Form _form, Action<Form> _act)
        {
_form.BeginInvoke((MethodInvoker)delegate { _act(_form); });
        }

        public static T Get<T>(Form _form, string _field)
        {
            return (T)_form.GetType().GetField(_field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_form);
        }

        public static void Type(Form _form, string _field, string _text)
        {
            Get<Control>(_form, _field).Text = _text;
        }

        public static void Click(Form _form, string _field)
        {
            // As PerformClick, without its check that the button could take the focus.
            typeof(Button).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(Get<Button>(_form, _field), new object[] { EventArgs.Empty });
        }

        /// <summary>
        /// The text a message box shows (Mono's message box paints it from this field).
        /// </summary>
        public static string MessageOf(Form _box)
        {
            return Get<string>(_box, "msgbox_text");
        }

        /// <summary>
        /// Everything written to the console while the call runs.
        /// </summary>
        public static string Console(Action _call)
        {
            TextWriter old = System.Console.Out;
            StringWriter output = new StringWriter();
            System.Console.SetOut(output);
            try
            {
                _call();
            }
            finally
            {
                System.Console.SetOut(old);
            }
            return output.ToString();
        }
    }

    static class FormCollectionExtensions
    {
        public static IEnumerable<Form> Cast(this FormCollection _forms)
        {
            foreach (Form form in _forms)
                yield return form;
        }
    }
}
