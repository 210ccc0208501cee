/*
 * Plays one station on a full-screen borderless form. The constructor reads the chosen row from
 * MM.selected_item_index_ and looks up its id before InitializeComponent, because the menu check,
 * logo and name all need them. Loading sets the shared MM.stream_player's volume from MM.glob_vol
 * and its URL, then starts play. Each image button shows its _on image while pressed and acts only
 * when released. Volume and favourite changes go back into MM's static strings, which are the only
 * state this form shares with the rest of the program.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace SmartDeviceProject1
{
    /// <summary>
    /// The player of the station tapped in MM's list (MM.selected_item_index_), shown on its own
    /// thread. It plays through MM.stream_player.
    /// </summary>
    public class StacjaForm : System.Windows.Forms.Form
    {
        private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menu_left_wstecz;
        private System.Windows.Forms.MenuItem menu_right;
        private System.Windows.Forms.MenuItem menu_right_ulubiona;
        private System.Windows.Forms.PictureBox picture_brivaro;
        private System.Windows.Forms.PictureBox picture_logo;
        private System.Windows.Forms.Label label_name;

        private menu_languages menuLanguages;
        /// <summary>
        /// Row of this station in the parallel lists of MM.allStations (ids, names, urls, logos),
        /// fixed for the form's life.
        /// </summary>
        private int index;
        private string sid;

        public StacjaForm()
        {
            index = MM.selected_item_index_;
            // Kept as text so it can be compared with the comma-separated entries of glob_fav_ids.
            sid = MM.allStations.station_ids[index].ToString();
            // Must exist before InitializeComponent, which reads menu_lang entries 1, 4 and 5; a
            // language with fewer items makes that indexing throw.
            menuLanguages = new menu_languages();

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

            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menu_left_wstecz = new System.Windows.Forms.MenuItem();
            this.menu_right = new System.Windows.Forms.MenuItem();
            this.menu_right_ulubiona = new System.Windows.Forms.MenuItem();
            this.picture_brivaro = new System.Windows.Forms.PictureBox();
            this.picture_logo = new System.Windows.Forms.PictureBox();
            this.label_name = new System.Windows.Forms.Label();
            this.SuspendLayout();

            //
            // mainMenu1
            this.mainMenu1.MenuItems.Add(this.menu_left_wstecz);
            this.mainMenu1.MenuItems.Add(this.menu_right);
            this.menu_right.MenuItems.Add(this.menu_right_ulubiona);
            this.menu_right.Text = menuLanguages.menu_lang[1].ToString();
            this.menu_left_wstecz.Text = menuLanguages.menu_lang[4].ToString();
            this.menu_left_wstecz.Click += new System.EventHandler(this.menu_left_wstecz_Click);
            this.menu_right_ulubiona.Text = menuLanguages.menu_lang[5].ToString();
            this.menu_right_ulubiona.Checked = all_stations.is_favourite(sid);
            this.menu_right_ulubiona.Click += new System.EventHandler(this.menu_right_ulubiona_Click);
            //
            // picture_brivaro
            this.picture_brivaro.Image = all_stations.load_image(all_stations.images_dir + "brivaro.png");
            this.picture_brivaro.Bounds = new Rectangle((w - picture_brivaro.Image.Width) / 2, h / 16, picture_brivaro.Image.Width, picture_brivaro.Image.Height);
            this.picture_brivaro.Name = "picture_brivaro";
            //
            // picture_logo
            this.picture_logo.Image = MM.allStations.station_logos.Images[index];
            this.picture_logo.Bounds = new Rectangle((w - w / 5) / 2, h / 5, w / 5, w / 5);
            this.picture_logo.Name = "picture_logo";
            this.picture_logo.SizeMode = PictureBoxSizeMode.StretchImage;
            //
            // label_name
            this.label_name.BackColor = Color.Transparent;
            this.label_name.Bounds = new Rectangle(0, h / 5 + w / 5 + 10, w, 40);
            this.label_name.Font = new Font("Tahoma", 14, FontStyle.Bold);
            this.label_name.ForeColor = Color.Gold;
            this.label_name.Name = "label_name";
            this.label_name.Text = MM.allStations.station_names[index].ToString();
            this.label_name.TextAlign = ContentAlignment.MiddleCenter;
            //
            // voldec, play, pause, volinc: image buttons in a row, each named after its image
            string[] buttons = new string[] { "voldec", "play", "pause", "volinc" };
            for (int i = 0; i < buttons.Length; i++)
            {
                PictureBox button = new PictureBox();
                button.Name = buttons[i];
                button.Image = all_stations.load_image(all_stations.images_dir + buttons[i] + ".png");
                int b = button.Image.Width;
                int gap = (w - buttons.Length * b) / (buttons.Length + 1);
                button.Bounds = new Rectangle(gap + i * (b + gap), h * 2 / 3, b, button.Image.Height);
                button.MouseDown += new MouseEventHandler(this.button_MouseDown);
                button.MouseUp += new MouseEventHandler(this.button_MouseUp);
                this.Controls.Add(button);
            }
            //
            // StacjaForm
            this.BackgroundImage = all_stations.load_image(all_stations.images_dir + "mm.png");
            this.Bounds = new Rectangle(0, 0, w, h);
            this.Controls.Add(this.picture_brivaro);
            this.Controls.Add(this.picture_logo);
            this.Controls.Add(this.label_name);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Menu = mainMenu1;
            this.Name = "StacjaForm";
            this.StartPosition = FormStartPosition.Manual;
            this.Text = label_name.Text;
            this.Load += new System.EventHandler(this.StacjaForm_Load);
            this.ResumeLayout(false);
        }

        private void StacjaForm_Load(object sender, EventArgs e)
        {
            // glob_vol is held as text; a value that is not an integer makes int.Parse throw here
            // and in change_volume.
            MM.stream_player.settings.volume = int.Parse(MM.glob_vol);
            MM.stream_player.URL = MM.allStations.station_urls[index].ToString();
            MM.stream_player.controls.play();
        }

        // A button shows its _on image while it is pressed.
        private void button_MouseDown(object sender, MouseEventArgs e)
        {
            PictureBox button = (PictureBox)sender;
            // Each button's name picks both of its files, so a matching _on file must exist for
            // every button.
            button.Image = all_stations.load_image(all_stations.images_dir + button.Name + "_on.png");
        }

        private void button_MouseUp(object sender, MouseEventArgs e)
        {
            PictureBox button = (PictureBox)sender;
            // The normal image comes back before the action runs; a name that matches no case only
            // restores the image.
            button.Image = all_stations.load_image(all_stations.images_dir + button.Name + ".png");

            switch (button.Name)
            {
                case "play":
                    MM.stream_player.controls.play();
                    break;
                case "pause":
                    MM.stream_player.controls.pause();
                    break;
                case "voldec":
                    change_volume(-10);
                    break;
                case "volinc":
                    change_volume(10);
                    break;
            }
        }

        // The volume stays within 0 to 100 and is kept in glob_vol, which MM saves on exit.
        private void change_volume(int step)
        {
            // Example: glob_vol "95" with step 10 gives 105, which is clamped to 100; "5" with
            // step -10 gives -5, which is clamped to 0.
            int vol = Math.Max(0, Math.Min(100, int.Parse(MM.glob_vol) + step));
            MM.glob_vol = vol.ToString();
            MM.stream_player.settings.volume = vol;
        }

        private void menu_left_wstecz_Click(object sender, EventArgs e)
        {
            // The list shows again; when MM regains the focus it finds no player to show.
            MM.isloaded = false;
            // Cleared before closing, so code that checks MM.stacja, such as the test teardown,
            // does not invoke a disposed form.
            MM.stacja = null;
            this.Close();
        }

        private void menu_right_ulubiona_Click(object sender, EventArgs e)
        {
            // The check mark is toggled first, so the branch below follows the new state.
            menu_right_ulubiona.Checked = !menu_right_ulubiona.Checked;
            // RemoveEmptyEntries turns an empty glob_fav_ids into an empty list, so adding "3" and
            // joining gives "3" with no stray comma.
            List<string> ids = new List<string>(MM.glob_fav_ids.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries));
            if (menu_right_ulubiona.Checked)
            {
                // There is no duplicate check; the item can only be checked here after being
                // unchecked, and it starts unchecked only when is_favourite did not find sid.
                ids.Add(sid);
            }
            else
            {
                // With favourites on, MM rebuilds its list when it regains focus.
                ids.Remove(sid);
                MM.glob_fav_isremoved = true;
            }
            // Example from the tests: "1,3" with sid "3" unchecked gives "1", and checking it
            // again gives "1,3", because new ids are appended at the end.
            MM.glob_fav_ids = String.Join(",", ids.ToArray());
        }

        /// <summary>
        /// Both public handlers have the EventHandler shape, so another thread can run them on this
        /// form's thread through Invoke.
        /// </summary>
        public void KillMe(Object o, EventArgs e)
        {
            this.Close();
        }

        public void ShowMe(Object o, EventArgs e)
        {
            this.Show();
            this.Activate();
        }
    }
}
