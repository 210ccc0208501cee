/*
 * A borderless form covering the screen's working area, with a logo image centred near the top, a
 * label with the program's assembly version and an OK button that closes it. Every position and
 * size is a fraction of the working area's width or height.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace SmartDeviceProject1
{
    /// <summary>
    /// The program's name and version, shown on its own thread.
    /// </summary>
    public class AboutForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.PictureBox picture_brivaro;
        private System.Windows.Forms.Label label_about;
        private System.Windows.Forms.Button button_ok;

        public AboutForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            int w = Screen.PrimaryScreen.WorkingArea.Width;
            int h = Screen.PrimaryScreen.WorkingArea.Height;

            this.picture_brivaro = new System.Windows.Forms.PictureBox();
            this.label_about = new System.Windows.Forms.Label();
            this.button_ok = new System.Windows.Forms.Button();
            this.SuspendLayout();

            //
            // picture_brivaro
            this.picture_brivaro.Image = all_stations.load_image(all_stations.images_dir + "brivaro.png");
            this.picture_brivaro.Bounds = new Rectangle((w - picture_brivaro.Image.Width) / 2, h / 8, picture_brivaro.Image.Width, picture_brivaro.Image.Height);
            this.picture_brivaro.Name = "picture_brivaro";
            //
            // label_about
            this.label_about.Bounds = new Rectangle(0, h / 3, w, h / 4);
            this.label_about.Font = new Font("Tahoma", 12, FontStyle.Regular);
            this.label_about.ForeColor = Color.White;
            this.label_about.Name = "label_about";
            this.label_about.Text = "BRIVARO FM Miasto Muzyki\n" + Assembly.GetExecutingAssembly().GetName().Version;
            this.label_about.TextAlign = ContentAlignment.MiddleCenter;
            //
            // button_ok
            this.button_ok.Bounds = new Rectangle(w / 3, h * 2 / 3, w / 3, h / 12);
            this.button_ok.BackColor = Color.Gold;
            this.button_ok.Name = "button_ok";
            this.button_ok.Text = "OK";
            this.button_ok.Click += new System.EventHandler(this.KillMe);
            //
            // AboutForm
            this.BackColor = Color.FromArgb(23, 40, 56);
            this.Bounds = new Rectangle(0, 0, w, h);
            this.Controls.Add(this.picture_brivaro);
            this.Controls.Add(this.label_about);
            this.Controls.Add(this.button_ok);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "AboutForm";
            this.StartPosition = FormStartPosition.Manual;
            this.ResumeLayout(false);
        }

        public void KillMe(Object o, EventArgs e)
        {
            this.Close();
        }
    }
}
