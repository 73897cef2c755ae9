namespace ElraZo
{
    using System;
    using System.Windows.Forms;

    /// <summary>
    /// Starts ElraZo.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// The main entry point: runs the application form.
        /// </summary>
        [STAThread]
        public static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
