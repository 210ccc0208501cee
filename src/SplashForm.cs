using System;
using System.Drawing;
using System.Windows.Forms;

namespace SmartDeviceProject1
{
    /// <summary>
    /// Shown on its own thread while MM loads the stations.
    /// </summary>
    public class SplashForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label label_title;
        private System.Windows.Forms.ProgressBar progressbar;

        public SplashForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            int w = Screen.PrimaryScreen.Bounds.Width;
            int h = Screen.PrimaryScreen.Bounds.Height;

            this.label_title = new System.Windows.Forms.Label();
            this.progressbar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();

            //
            // label_title
            this.label_title.Bounds = new Rectangle(0, h / 3, w, 40);
            this.label_title.Font = new Font("Tahoma", 14, FontStyle.Bold);
            this.label_title.ForeColor = Color.Gold;
            this.label_title.Name = "label_title";
            this.label_title.Text = "Miasto Muzyki";
            this.label_title.TextAlign = ContentAlignment.MiddleCenter;
            //
            // progressbar
            this.progressbar.Bounds = new Rectangle(w / 8, h / 2, w * 3 / 4, 20);
            this.progressbar.Maximum = 100;
            this.progressbar.Name = "progressbar";
            //
            // SplashForm
            this.BackColor = Color.FromArgb(23, 40, 56);
            this.Bounds = new Rectangle(0, 0, w, h);
            this.Controls.Add(this.label_title);
            this.Controls.Add(this.progressbar);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "SplashForm";
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Called from MM's thread: the progress bar is set on the splash's own thread.
        /// </summary>
        public void ShowProgress(int proc)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(delegate { this.progressbar.Value = proc; }));
            }
            else
            {
                this.progressbar.Value = proc;
            }
        }

        public void KillMe(Object o, EventArgs e)
        {
            this.Close();
        }
    }
}
