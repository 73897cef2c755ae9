namespace Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Forms;

    /// <summary>
    /// Drives a shown form as a user would: Mono shows dialogs and message boxes as modal forms,
    /// which a timer started before the click answers.
    /// </summary>
    internal static class Ui
    {
        public static T Find<T>(Control form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Calls answer once for each modal form that opens until the timer is disposed.
        /// </summary>
        public static Timer OnDialog(Action<Form> answer)
        {
            HashSet<Form> answered = new HashSet<Form>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (sender, e) =>
            {
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
                {
                    answer(dialog);
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>
        /// Answers a file dialog: clicks "Personal" among its places (the folder it opens in may be
        /// gone), types the name into its "File name" box, picks the file type (1-based, 0 leaves
        /// it) and presses Save or Open.
        /// </summary>
        public static Timer AnswerFileDialog(string fileName, int filterIndex = 0)
        {
            return OnDialog(dialog =>
            {
                Raise(All(dialog).Single(c => c.Text == "Personal"), "OnClick", EventArgs.Empty);
                ComboBox[] boxes = dialog.Controls.OfType<ComboBox>().Where(c => c.GetType() == typeof(ComboBox)).OrderBy(c => c.Top).ToArray();
                boxes[0].Text = fileName;
                if (filterIndex > 0)
                {
                    boxes[1].SelectedIndex = filterIndex - 1;
                }

                // Pressed after this tick returns: a message box that the dialog opens then still
                // meets a running timer instead of blocking it.
                Button button = dialog.Controls.OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open");
                dialog.BeginInvoke((Action)button.PerformClick);
            });
        }

        /// <summary>
        /// Raises an input event (a key, a click) on a control the way the user's input does.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }

        private static IEnumerable<Control> All(Control parent)
        {
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        public static string TempFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "velrenia-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
