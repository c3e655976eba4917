// Stand-in for Microsoft.WindowsCE.Forms.Notification, the device's notification bubble: while
// Visible, a small window shows Caption and Text, for InitialDuration seconds.
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.WindowsCE.Forms
{
    public class Notification
    {
        private Form window;
        private Timer timer;

        public string Caption { get; set; }
        /// <summary>
        /// Shown here as plain label text, whereas the real Notification takes Text as HTML for its
        /// bubble.
        /// </summary>
        public string Text { get; set; }
        public bool Critical { get; set; }
        public int InitialDuration { get; set; }

        public bool Visible
        {
            get { return window != null; }
            set
            {
                if (value == Visible)
                {
                    return;
                }
                if (value)
                {
                    Show();
                }
                else
                {
                    timer.Dispose();
                    Form shown = window;
                    window = null;
                    shown.Close();
                }
            }
        }

        private void Show()
        {
            window = new Form();
            window.Text = Caption;
            window.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            window.StartPosition = FormStartPosition.CenterScreen;
            window.ClientSize = new Size(220, 80);
            window.TopMost = true;
            window.ShowInTaskbar = false;
            Label label = new Label();
            label.Dock = DockStyle.Fill;
            label.Text = Text;
            label.ForeColor = Critical ? Color.DarkRed : Color.Black;
            window.Controls.Add(label);
            window.FormClosed += delegate { window = null; };
            timer = new Timer();
            timer.Interval = InitialDuration * 1000;
            timer.Tick += delegate { Visible = false; };
            timer.Start();
            window.Show();
        }
    }
}
