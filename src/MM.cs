/*
 * Runs the main window of a station browser for Windows CE devices. At startup it checks that a
 * web endpoint answers, with a Retry/Cancel prompt. On first run it copies language, config and
 * resolution-specific images out of a temp folder. A splash form runs on its own thread while the
 * static all_stations object loads station ids, details and logos. The stations are then listed
 * with their logos, and tapping one starts the station form on a new thread. Shared state lives in
 * public statics: the three secondary forms, the glob_* settings that save_config writes back, the
 * selected row and the media player created in InitializeComponent and released in OnClosing.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Net;
using System.IO;
using System.Threading;
using System.Runtime.InteropServices;
using System.Xml;

using WMPLib;

namespace SmartDeviceProject1
{
	public class MM : System.Windows.Forms.Form
	{
		/// <summary>
		/// Assigned by StartSplash on the splash thread and read on the constructing thread. It
		/// goes back to null once CloseSplash runs, so OnPaint closes the splash only once.
		/// </summary>
		public static SplashForm splash = null;
		public static AboutForm about = null;
        /// <summary>
        /// Assigned on a new thread each time a station row is activated. MM_GotFocus uses whether
        /// it is null to choose between showing it again and focusing the list.
        /// </summary>
        public static StacjaForm stacja = null;

		/// <summary>
		/// Set true in listview_ItemActivate just before the station thread starts. MM_GotFocus
		/// shows the station form again only while this is true, and otherwise drops the reference.
		/// </summary>
		public static bool isloaded = false;
		/// <summary>
		/// Holds the result of detect_connection. OnPaint draws nothing until this and
		/// has_station_details are both true.
		/// </summary>
		public static bool isconnected = false;

        /// <summary>
        /// save_config overwrites this file. copy_skins_buttons puts the initial copy in place only
        /// when the file is absent.
        /// </summary>
        public static string conf_xml = "\\Application Data\\Miasto Muzyki\\config.xml";

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		private System.Windows.Forms.ListView listview;

		private System.Windows.Forms.MainMenu mainMenu1;
        private System.Windows.Forms.MenuItem menu_left;
        private System.Windows.Forms.MenuItem menu_right;
        private System.Windows.Forms.MenuItem menu_right_zakoncz;
        private System.Windows.Forms.MenuItem menu_right_oprogramie;
        private System.Windows.Forms.MenuItem menu_right_separator;
        private System.Windows.Forms.MenuItem menu_right_ustawienia;
        private System.Windows.Forms.MenuItem menu_right_jezyk_en;
        private System.Windows.Forms.MenuItem menu_right_jezyk_de;
        private System.Windows.Forms.MenuItem menu_right_jezyk_pl;
        private System.Windows.Forms.MenuItem menu_right_separator2;
        private System.Windows.Forms.MenuItem menu_right_ulubione;

		/// <summary>
		/// Refilled by each detect_connection call. A successful check leaves its response open,
		/// and start_form closes it in its finally block.
		/// </summary>
		private System.Net.WebRequest request;
		private System.Net.HttpWebResponse response;

        public static all_stations allStations;

		private System.Windows.Forms.DialogResult result;
        /// <summary>
        /// Title of every Retry/Cancel prompt. The constructor picks the message text from the
        /// three below by glob_menulng.
        /// </summary>
        private string err_lbl = "BRIVARO FM Miasto Muzyki";
        private string err_msg_pl = "Brak połączenia z serwerem";
        private string err_msg_en = "Could not connect to the server";
        private string err_msg_de = "Keine Verbindung mit dem Server";

        /// <summary>
        /// Extra width added to the client area and the list in ReloadListView: 40 when either
        /// screen side is 480, 20 when either is 240, otherwise unchanged from 0.
        /// </summary>
        private int width_add = 0;

		/// <summary>
		/// Set when the user chooses Cancel in a connection or details prompt. The constructor and
		/// start_form then exit the application.
		/// </summary>
		private bool exit = false;

        private string wma_stations_xml = "http://www.dalleren.example/pocket/data/wma_stations.php";

        /// <summary>
        /// Expected to be "en", "de" or "pl". The same three values pick the error message, the
        /// checked language item and what the language handlers store.
        /// </summary>
        public static string glob_menulng;
        public static string glob_vol;
        /// <summary>
        /// "on" or "off", as stored by menu_right_ulubione_Click. Other code compares it only with
        /// "on".
        /// </summary>
        public static string glob_fav;
        public static string glob_fav_ids;

        /// <summary>
        /// Read in MM_GotFocus. When it is true and glob_fav is "on", regaining focus triggers a
        /// full list reload that includes the network fetch.
        /// </summary>
        public static bool glob_fav_isremoved = false;

        /// <summary>
        /// w and h hold the working area, which excludes the task bar, while w_org and h_org hold
        /// the full screen bounds. MM_Resize reads all four again.
        /// </summary>
        private int w;
        private int h;
        private int w_org;
        private int h_org;
        private int menu_height;
        private string sid;
        /// <summary>
        /// Captured when the field initialises, so copy_skins_buttons can choose images in the
        /// constructor before InitializeComponent fills w_org and h_org.
        /// </summary>
        private int worg = Screen.PrimaryScreen.Bounds.Width;
        private int horg = Screen.PrimaryScreen.Bounds.Height;

        private Microsoft.WindowsCE.Forms.ScreenOrientation angle_org;

        /// <summary>
        /// Its menu_lang entries at indexes 0 to 3 and 6 to 10 give the menu texts. It is recreated
        /// after each language change.
        /// </summary>
        private menu_languages menuLanguages;
        private config_app configApp;

        /// <summary>
        /// Index of the last activated list row. It also indexes allStations.station_ids, because
        /// rows are added in station order.
        /// </summary>
        public static int selected_item_index_ = 0;

        /// <summary>
        /// Created in InitializeComponent, released through COM and set to null in OnClosing.
        /// </summary>
        public static WindowsMediaPlayer stream_player = null;

		/// <summary>
		/// The startup order is: connection check, first-run file copy, config and language
		/// objects, retry loop, splash thread, station loading, then start_form, which also builds
		/// the controls.
		/// </summary>
		public MM()
		{
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            isconnected = detect_connection();

            string e = String.Empty;

            // The first-run copy depends only on the images folder. Once the folder exists, later
            // starts skip copy_skins_buttons entirely.
            if (!Directory.Exists("\\Application Data\\Miasto Muzyki\\images\\"))
            {
                copy_skins_buttons();
            }

            // Created after copy_skins_buttons, so on first run config.xml and languages.xml are
            // already in place.
            configApp = new config_app();
            menuLanguages = new menu_languages();

            switch (glob_menulng)
            {
                case "en":
                    e = err_msg_en;
                    break;
                case "de":
                    e = err_msg_de;
                    break;
                case "pl":
                    e = err_msg_pl;
                    break;
                default:
                    break;
            }

            // A failed Retry loops and prompts again. Only a successful check or Cancel leaves the
            // loop.
            while (!isconnected)
            {
                result = MessageBox.Show(e, err_lbl, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
                if (result == DialogResult.Retry)
                {
                    isconnected = detect_connection();
                    if (isconnected)
                    {
                        exit = false;
                        break;
                    }
                }
                else if (result == DialogResult.Cancel)
                {
                    exit = true;
                    break;
                }
            }

            // On Cancel the constructor returns before InitializeComponent, so the form is left
            // without controls while the application exits.
            if (exit)
            {
                Application.Exit();
                return;
            }

			// The splash gets its own thread and message loop, so it keeps painting while this
			// thread blocks on network calls.
			Thread t = new Thread(new ThreadStart(StartSplash));
			t.Start();
			// update_progressbar and OnPaint use the splash, so its window must exist first: until
			// then InvokeRequired is false on every thread.
			while (splash == null || !splash.IsHandleCreated) Thread.Sleep(10);

			// Any failure while loading ids is swallowed, and start_form still runs through the
			// finally block.
			try
			{
                allStations = new all_stations();
                allStations.get_station_ids();
                allStations.check_station_ids();
			}
			catch
			{
			}
			finally
			{
				start_form(e);
			}
		}

        /// <summary>
        /// Sends a request to the stations URL with default credentials and returns true only for a
        /// response judged reachable. Both fields are cleared first, so a request that throws
        /// leaves response null instead of holding an earlier object.
        /// </summary>
        public bool detect_connection()
        {
            bool d = false;

            request = null;
            response = null;

            try
            {
                request = WebRequest.Create(wma_stations_xml);
                request.Credentials = CredentialCache.DefaultCredentials;
                response = (HttpWebResponse)request.GetResponse();
            }
            catch
            {
            }
            finally
            {
                if (response != null)
                {
                    // Treats the server as reachable only when the status description text equals
                    // "OK", the name of HttpStatusCode.OK. A 200 response whose reason phrase
                    // reads differently counts as a failed connection and is closed, and an
                    // exception leaves response null, which also counts as a failure.
                    if (response.StatusDescription.Equals(HttpStatusCode.OK.ToString()))
                    {
                        d = true;
                    }
                    else
                    {
                        response.Close();
                        d = false;
                    }
                }
                else
                {
                    d = false;
                }
            }

            return d;
        }

        /// <summary>
        /// Receives the localized error text for its Retry/Cancel prompts. It loads station details
        /// and logos while updating the splash progress, and then builds the form's controls.
        /// </summary>
        private void start_form(string e)
        {
            try
            {
                // isthesame selects the cached path, which loads logos from local storage only.
                // Otherwise logo URLs are fetched first and then the local copies are loaded. Both
                // paths repeat the details fetch until has_station_details is set. A fetch that
                // fails asks Retry/Cancel as the connection check does; Cancel ends the program.
                if (allStations.isthesame)
                {
                    while (!allStations.has_station_details && !exit)
                    {
                        allStations.get_station_details();
                        exit = !allStations.has_station_details && MessageBox.Show(e, err_lbl, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Cancel;
                    }
                    // On the cached path the details fetch counts as half the work.
                    update_progressbar(50);

                    allStations.get_station_logos_local();

                    update_progressbar(100);
                }
                else
                {
                    while (!allStations.has_station_details && !exit)
                    {
                        allStations.get_station_details();
                        exit = !allStations.has_station_details && MessageBox.Show(e, err_lbl, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1) == DialogResult.Cancel;
                    }
                    // On the fetch path most of the progress is left for downloading logos.
                    update_progressbar(10);

                    allStations.get_station_logos_url();
                    allStations.get_station_logos_local();

                    update_progressbar(100);
                }
            }
            catch
            {

            }
            finally
            {
                // Closes the response that a successful detect_connection left open. Controls are
                // built even when exiting, before the splash is closed.
                response.Close();

                InitializeComponent();

                if (exit)
                {
                    CloseSplash();
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Runs on a background thread. Application.Run blocks until the splash closes, so DoEvents
        /// runs only after that.
        /// </summary>
        public static void StartSplash()
		{
			// Show the Splash form
			splash = new SplashForm();
			Application.Run(splash);
			Application.DoEvents();
		}

        /// <summary>
        /// Calls the splash directly from the constructing thread. The constructor's wait for the
        /// splash handle must come before the first call.
        /// </summary>
        private void update_progressbar(int proc)
		{
			splash.ShowProgress(proc);
		}

		/// <summary>
		/// From another thread, KillMe is invoked on the splash's own thread; otherwise the splash
		/// is closed and disposed here. The static is then cleared, so later calls return at once.
		/// </summary>
		private void CloseSplash()
		{
			if(splash == null) return;
			
			if(splash.InvokeRequired == true)
			{
				splash.Invoke(new EventHandler(splash.KillMe));
			}
			else
			{
				splash.Close();
				splash.Dispose();
			}

			splash = null;
		}

        /// <summary>
        /// Like StartSplash, this runs the station form's message loop on the calling thread and
        /// blocks until that form closes.
        /// </summary>
        public static void StartStacja()
        {
            stacja = new StacjaForm();
            Application.Run(stacja);
            Application.DoEvents();

        }

        /// <summary>
        /// Uses the same cross-thread close pattern as CloseSplash, on the station form.
        /// </summary>
        private void CloseStacja()
        {
            if (stacja == null) return;

            if (stacja.InvokeRequired == true)
            {
                stacja.Invoke(new EventHandler(stacja.KillMe));
            }
            else
            {
                stacja.Close();
                stacja.Dispose();
            }

            stacja = null;

        }

        /// <summary>
        /// Called on a new thread by menu_right_oprogramie_Click. It blocks there until the about
        /// form closes.
        /// </summary>
        public static void StartAbout()
		{
			about = new AboutForm();
			Application.Run(about);
			Application.DoEvents();
		}

		private void CloseAbout()
		{
			if(about == null) return;
			
			if(about.InvokeRequired == true)
			{
				about.Invoke(new EventHandler(about.KillMe));
			}
			else
			{
				about.Close();
				about.Dispose();
			}

			about = null;
		}

		/// <summary>
		/// Frees designer components before the base form is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MM));

            SmartDeviceProject1.MM.stream_player = new WindowsMediaPlayerClass();
            this.listview = new System.Windows.Forms.ListView();
            this.mainMenu1 = new System.Windows.Forms.MainMenu();
            this.menu_left = new MenuItem();
            this.menu_right = new System.Windows.Forms.MenuItem();
            this.menu_right_zakoncz = new System.Windows.Forms.MenuItem();
            this.menu_right_oprogramie = new System.Windows.Forms.MenuItem();
            this.menu_right_separator = new System.Windows.Forms.MenuItem();
            this.menu_right_ustawienia = new System.Windows.Forms.MenuItem();
            this.menu_right_jezyk_en = new System.Windows.Forms.MenuItem();
            this.menu_right_jezyk_de = new System.Windows.Forms.MenuItem();
            this.menu_right_jezyk_pl = new System.Windows.Forms.MenuItem();
            this.menu_right_separator2 = new System.Windows.Forms.MenuItem();
            this.menu_right_ulubione = new System.Windows.Forms.MenuItem();
            w = Screen.PrimaryScreen.WorkingArea.Width;
            h = Screen.PrimaryScreen.WorkingArea.Height;
            w_org = Screen.PrimaryScreen.Bounds.Width;
            h_org = Screen.PrimaryScreen.Bounds.Height;
            menu_height = System.Windows.Forms.SystemInformation.MenuHeight;
            angle_org = Microsoft.WindowsCE.Forms.SystemSettings.ScreenOrientation;
            this.SuspendLayout();

            // 
			// listview
            this.listview.BackColor = Color.FromArgb(24, 40, 56);
            this.listview.Dock = DockStyle.None;
            this.listview.ForeColor = Color.Gold;
            this.listview.FullRowSelect = true;
            this.listview.HeaderStyle = ColumnHeaderStyle.None;
            this.listview.Name = "listview";
            this.listview.View = System.Windows.Forms.View.Details;
            this.listview.ItemActivate += new System.EventHandler(this.listview_ItemActivate);

            mainMenu1.MenuItems.Add(menu_left);
            mainMenu1.MenuItems.Add(menu_right);

            this.menu_right.MenuItems.Add(this.menu_right_ulubione);
            this.menu_right.MenuItems.Add(this.menu_right_separator2);
            this.menu_right_ustawienia.MenuItems.Add(this.menu_right_jezyk_pl);
            this.menu_right_ustawienia.MenuItems.Add(this.menu_right_jezyk_en);
            this.menu_right_ustawienia.MenuItems.Add(this.menu_right_jezyk_de);
            this.menu_right.MenuItems.Add(this.menu_right_ustawienia);
            this.menu_right.MenuItems.Add(this.menu_right_separator);
            this.menu_right.MenuItems.Add(this.menu_right_oprogramie);
            this.menu_right.MenuItems.Add(this.menu_right_zakoncz);

            this.menu_left.Text = menuLanguages.menu_lang[0].ToString();
            this.menu_right.Text = menuLanguages.menu_lang[1].ToString();
            this.menu_right_zakoncz.Text = menuLanguages.menu_lang[2].ToString();
            this.menu_right_zakoncz.Click += new System.EventHandler(this.menu_right_zakoncz_Click);
            this.menu_right_oprogramie.Text = menuLanguages.menu_lang[3].ToString();
            this.menu_right_oprogramie.Click += new System.EventHandler(this.menu_right_oprogramie_Click);
            this.menu_right_separator.Text = "-";
            this.menu_right_separator2.Text = "-";
            this.menu_right_ustawienia.Text = menuLanguages.menu_lang[6].ToString();
            this.menu_right_jezyk_en.Text = menuLanguages.menu_lang[7].ToString();
            this.menu_right_jezyk_en.Click += new System.EventHandler(this.menu_right_jezyk_en_Click);
            this.menu_right_jezyk_de.Text = menuLanguages.menu_lang[8].ToString();
            this.menu_right_jezyk_de.Click += new System.EventHandler(this.menu_right_jezyk_de_Click);
            this.menu_right_jezyk_pl.Text = menuLanguages.menu_lang[9].ToString();
            this.menu_right_jezyk_pl.Click += new System.EventHandler(this.menu_right_jezyk_pl_Click);
            this.menu_right_ulubione.Text = menuLanguages.menu_lang[10].ToString();
            this.menu_right_ulubione.Click += new System.EventHandler(this.menu_right_ulubione_Click);

            //BEGIN     HVGA WVGA
            if (w_org == 480 || h_org == 480)
            {
                this.AutoScaleDimensions = new System.Drawing.SizeF(192F, 192F); //480,640
            }
            else if (w_org == 240 || h_org == 240)//QVGA
            {
                this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            }

            Cursor.Current = Cursors.Default;

            //END       HVGA WVGA

			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.BackColor = Color.FromArgb(23, 40, 56);
			this.Controls.Add(this.listview);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MinimizeBox = true;
			this.TopMost = false;

            this.Menu = mainMenu1;
            this.Name = "MM";
			this.Load += new System.EventHandler(this.MM_Load);
            this.Resize += new System.EventHandler(this.MM_Resize);
            this.GotFocus += new System.EventHandler(this.MM_GotFocus);
            // Under Mono a form whose control holds the focus gets no GotFocus of its own: it is
            // Activated when it regains the focus.
            this.Activated += new System.EventHandler(this.MM_GotFocus);
            this.ResumeLayout(false);
		}

        /// <summary>
        /// Settings are saved first, because the later steps tear down shared state. About 100
        /// message pumps with 1 ms sleeps after GC.Collect let queued messages and finalizers run
        /// before the window finishes closing.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            save_config();

            // The Windows Media Player COM object is released explicitly (a player that is not a
            // COM object has nothing to release), and the static is set to null so no later code
            // uses the released object.
            if (SmartDeviceProject1.MM.stream_player != null)
            {
                if (Marshal.IsComObject(stream_player)) Marshal.FinalReleaseComObject(stream_player);
                SmartDeviceProject1.MM.stream_player = null;
            }

            stacja = null;
            about = null;
            GC.Collect();
            for (int i = 0; i < 100; i++)
            {
                Application.DoEvents();
                Thread.Sleep(1);
            }

            GC.WaitForPendingFinalizers();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this.Close();
            base.Dispose();
        }

        /// <summary>
        /// Target for Invoke when this form must be closed from another thread.
        /// </summary>
        public void KillMe(Object o, EventArgs e)
        {
            this.Close();
            base.Dispose();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// Paints nothing until connected and details are loaded. It then draws the centred title
        /// in a strip w_org wide and menu_height tall onto an offscreen bitmap, copies that bitmap
        /// to the screen, and closes the splash on the first such paint.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (isconnected && allStations.has_station_details)
            {
                base.OnPaint(e);
                string title = "Miasto Muzyki";
                this.Text = title;
                Font font = new Font("Tahoma", 14, FontStyle.Regular);
                SolidBrush brush = new SolidBrush(Color.White);
                RectangleF rect = new RectangleF(0, 0, w_org, menu_height);
                StringFormat format = new StringFormat(StringFormatFlags.NoWrap);
                format.LineAlignment = StringAlignment.Center;
                format.Alignment = StringAlignment.Center;

                #region BEGIN ADD - OFFSET BITMAP - BEST RESOLUTION - FLICKER FREE
                Bitmap p; Graphics pg, g;
                // The bitmap leaves out one menu height. For example, a 260x294 client with
                // menu_height 26 gives a 260x268 bitmap.
                p = new Bitmap(this.ClientSize.Width, ClientSize.Height - menu_height);
                pg = Graphics.FromImage(p); pg.Clear(this.BackColor);
                pg.DrawString(title, font, brush, rect, format);
                g = e.Graphics;
                #endregion
                try
                {
                    g.DrawImage(p, 0, 0);
                    g.Dispose();
                    pg.Dispose();
                    p.Dispose();
                    font.Dispose();
                    brush.Dispose();
                    format.Dispose();
                }
                catch
                {
                }
                finally
                {
                    if (splash != null)
                    {
                        CloseSplash();
                    }
                }
            }
        }

        /// <summary>
        /// Reads the screen metrics again, for example after rotation, and lays the list out again
        /// without any network fetch.
        /// </summary>
        private void MM_Resize(object sender, EventArgs e)
        {
            w = Screen.PrimaryScreen.WorkingArea.Width;
            h = Screen.PrimaryScreen.WorkingArea.Height;
            w_org = Screen.PrimaryScreen.Bounds.Width;
            h_org = Screen.PrimaryScreen.Bounds.Height;
            this.Refresh();

            if (listview.Visible)
            {
                ReloadListView(true, false);
            }
        }

        /// <summary>
        /// show together with reload first fetches ids, details and logos again; show alone only
        /// lays out and refills the list. Layout always runs. For example, with 240x320 bounds, a
        /// working height of 294 and menu_height 26, the client becomes 260x294 and the list spans
        /// 260x242 starting at y 26.
        /// </summary>
        private void ReloadListView(bool show, bool reload)
        {
            if (show)
            {
                if (reload)
                {
                    Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
                    // A server that does not answer leaves the list as it was.
                    try
                    {
                        allStations.get_station_ids();
                        allStations.get_station_details();
                        allStations.get_station_logos_local_all();
                    }
                    catch (WebException)
                    {
                    }
                }
            }

            // The 480 test comes first, so a 480x800 screen gets 40. Other sizes keep whatever
            // value was set earlier.
            if (w_org == 480 || h_org == 480)
            {
                width_add = 40;
            }
            else if (w_org == 240 || h_org == 240)
            {
                width_add = 20;
            }



            this.ClientSize = new Size(w_org + width_add, h);
            listview.Bounds = new Rectangle(0, menu_height, w_org + width_add, h - menu_height - menu_height);

            // A single column as wide as the screen. The extra width_add pixels of the list stay
            // outside it.
            ColumnHeader columnHeader2 = new ColumnHeader();
            columnHeader2.Width = w_org;
            // Clear removes columns as well as items, so repeated reloads do not stack columns.
            listview.Clear();
            listview.BeginUpdate();
            listview.Columns.Add(columnHeader2);
            listview.SmallImageList = allStations.station_logos;
            // One row per station name. Row i takes logo i, so station_logos must stay in the same
            // order as station_names.
            for (int i = 0; i < allStations.station_names.Count; i++)
            {
                ListViewItem item = new ListViewItem();
                item.Text = allStations.station_names[i].ToString();
                listview.Items.Add(item);
                listview.Items[i].ImageIndex = i;
            }
            listview.EndUpdate();
            listview.Invalidate();
            // One tap raises ItemActivate, which opens the station.
            listview.Activation = ItemActivation.OneClick;
            gridlines.SetGridLines(listview);
            gridlines.DoubleBuffering(listview);


            Cursor.Current = Cursors.Default;
        }

		/// <summary>
		/// With no station form, the list is reloaded only under the favourites condition and then
		/// focused. With a station form that was started, it is shown again on its own thread.
		/// </summary>
		private void MM_GotFocus(object sender, System.EventArgs e)
		{
            if (stacja == null)
            {
                if ((glob_fav == "on") && glob_fav_isremoved)
                {
                    ReloadListView(true, true);
                }
                listview.Focus();
            }
            else
            {
                if (isloaded)
                {
                    if (stacja.InvokeRequired == true)
                    {
                        // The station form lives on its own thread, so ShowMe is invoked there
                        // rather than called here.
                        stacja.Invoke(new EventHandler(stacja.ShowMe));
                    }
                    else
                    {
                        stacja.Show();
                    }
                }
                else
                {
                    stacja = null;
                }
            }
		}

		/// <summary>
		/// Disables the left menu, marks the current language and favourites state, and fills the
		/// list from already loaded data without fetching.
		/// </summary>
		private void MM_Load(object sender, System.EventArgs e)
		{
            menu_left.Enabled = false;
            if (glob_menulng == "en")
            {
                menu_right_jezyk_en.Checked = true;
                menu_right_jezyk_de.Checked = false;
                menu_right_jezyk_pl.Checked = false;

            }
            else if (glob_menulng == "de")
            {
                menu_right_jezyk_en.Checked = false;
                menu_right_jezyk_de.Checked = true;
                menu_right_jezyk_pl.Checked = false;
            }
            else if (glob_menulng == "pl")
            {
                menu_right_jezyk_en.Checked = false;
                menu_right_jezyk_de.Checked = false;
                menu_right_jezyk_pl.Checked = true;
            }

            if (glob_fav == "on")
            {
                menu_right_ulubione.Checked = true;
            }
            else
            {
                menu_right_ulubione.Checked = false;
            }
            
			ReloadListView(true, false);
		}

        /// <summary>
        /// Uses the first selected row, parses its station id as a short, and starts the station
        /// thread only when the id is above zero. For example, "0" or "-3" does nothing. Any
        /// exception is swallowed, which covers no selection, non-numeric ids and values above
        /// 32767.
        /// </summary>
        private void listview_ItemActivate(Object sender, EventArgs e)
        {
            try
            {
                // Cleared before the new thread assigns it, so MM_GotFocus does not act on the
                // previous station form.
                stacja = null;

                System.Windows.Forms.ListView.SelectedIndexCollection si = listview.SelectedIndices;
                selected_item_index_ = si[0];
                sid = allStations.station_ids[selected_item_index_].ToString();

                short sid_number = short.Parse(sid);

                isloaded = true;

                if (isloaded)
                {
                    if (sid_number > 0)
                    {
                        Thread t = new Thread(new ThreadStart(StartStacja));
                        t.Start();
                    }
                    else
                    {
                        return;
                    }
                }
            }
            catch
            {
            }
        }

        private void menu_right_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Left empty so the background is not erased before OnPaint, which fills the area from its
        /// cleared offscreen bitmap and so avoids flicker.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            
        }

        /// <summary>
        /// Closes this form on its own thread, through KillMe when called from another thread, and
        /// then ends the application.
        /// </summary>
        private void menu_right_zakoncz_Click(object sender, EventArgs e)
        {
            if (this.InvokeRequired)
            {
                this.Invoke(new EventHandler(this.KillMe));
            }
            else
            {
                this.Close();
                base.Dispose();
            }

            Application.Exit();
        }

        /// <summary>
        /// The about form gets its own thread and message loop, like the splash and station forms.
        /// </summary>
        private void menu_right_oprogramie_Click(object sender, EventArgs e)
        {
            Thread t = new Thread(new ThreadStart(StartAbout));
            t.Start();
        }


        /// <summary>
        /// Toggles favourites, saves the setting, and reloads the list with a full fetch, so the
        /// change takes effect at once.
        /// </summary>
        private void menu_right_ulubione_Click(object sender, EventArgs e)
        {            
            menu_right_ulubione.Checked = !menu_right_ulubione.Checked;
            if (menu_right_ulubione.Checked)
            {
                glob_fav = "on";
            }
            else
            {
                glob_fav = "off";
            }
            save_config();
            ReloadListView(true, true); 
        }

        /// <summary>
        /// Each language handler sets the check marks, stores the code, saves, rebuilds
        /// menu_languages, and applies texts at the same indexes as InitializeComponent.
        /// </summary>
        private void menu_right_jezyk_pl_Click(object sender, EventArgs e)
        {
            menu_right_jezyk_en.Checked = false;
            menu_right_jezyk_de.Checked = false;
            menu_right_jezyk_pl.Checked = true;
            glob_menulng = "pl";
            save_config();
            menuLanguages = new menu_languages();

            menu_left.Text = menuLanguages.menu_lang[0].ToString();
            menu_right.Text = menuLanguages.menu_lang[1].ToString();
            menu_right_zakoncz.Text = menuLanguages.menu_lang[2].ToString();
            menu_right_oprogramie.Text = menuLanguages.menu_lang[3].ToString();
            menu_right_ustawienia.Text = menuLanguages.menu_lang[6].ToString();
            menu_right_jezyk_en.Text = menuLanguages.menu_lang[7].ToString();
            menu_right_jezyk_de.Text = menuLanguages.menu_lang[8].ToString();
            menu_right_jezyk_pl.Text = menuLanguages.menu_lang[9].ToString();
            menu_right_ulubione.Text = menuLanguages.menu_lang[10].ToString();
        }

        private void menu_right_jezyk_en_Click(object sender, EventArgs e)
        {
            menu_right_jezyk_en.Checked = true;
            menu_right_jezyk_de.Checked = false;
            menu_right_jezyk_pl.Checked = false;
            glob_menulng = "en";
            save_config();
            menuLanguages = new menu_languages();

            menu_left.Text = menuLanguages.menu_lang[0].ToString();
            menu_right.Text = menuLanguages.menu_lang[1].ToString();
            menu_right_zakoncz.Text = menuLanguages.menu_lang[2].ToString();
            menu_right_oprogramie.Text = menuLanguages.menu_lang[3].ToString();
            menu_right_ustawienia.Text = menuLanguages.menu_lang[6].ToString();
            menu_right_jezyk_en.Text = menuLanguages.menu_lang[7].ToString();
            menu_right_jezyk_de.Text = menuLanguages.menu_lang[8].ToString();
            menu_right_jezyk_pl.Text = menuLanguages.menu_lang[9].ToString();
            menu_right_ulubione.Text = menuLanguages.menu_lang[10].ToString();
        }

        private void menu_right_jezyk_de_Click(object sender, EventArgs e)
        {
            menu_right_jezyk_en.Checked = false;
            menu_right_jezyk_de.Checked = true;
            menu_right_jezyk_pl.Checked = false;
            glob_menulng = "de";
            save_config();
            menuLanguages = new menu_languages();

            menu_left.Text = menuLanguages.menu_lang[0].ToString();
            menu_right.Text = menuLanguages.menu_lang[1].ToString();
            menu_right_zakoncz.Text = menuLanguages.menu_lang[2].ToString();
            menu_right_oprogramie.Text = menuLanguages.menu_lang[3].ToString();
            menu_right_ustawienia.Text = menuLanguages.menu_lang[6].ToString();
            menu_right_jezyk_en.Text = menuLanguages.menu_lang[7].ToString();
            menu_right_jezyk_de.Text = menuLanguages.menu_lang[8].ToString();
            menu_right_jezyk_pl.Text = menuLanguages.menu_lang[9].ToString();
            menu_right_ulubione.Text = menuLanguages.menu_lang[10].ToString();
        }

        /// <summary>
        /// Overwrites conf_xml with an indented root element "xml" holding language, volume,
        /// favourites and stationid, and no XML declaration. All four glob_* values must be
        /// non-null, since ToString is called on each.
        /// </summary>
        private void save_config()
        {
            #region save_config
            string language = glob_menulng.ToString();
            string volume = glob_vol.ToString();
            string favourites = glob_fav.ToString();
            string favourites_ids = glob_fav_ids.ToString();

            XmlWriterSettings xml_writer_settings = new XmlWriterSettings();
            xml_writer_settings.Indent = true;
            xml_writer_settings.OmitXmlDeclaration = true;

            XmlWriter wrt = XmlWriter.Create(conf_xml, xml_writer_settings);
            wrt.WriteStartElement("xml");

            //write language
            wrt.WriteStartElement("language");
            wrt.WriteString(language);
            wrt.WriteEndElement();

            //write volume
            wrt.WriteStartElement("volume");
            wrt.WriteString(volume);
            wrt.WriteEndElement();

            //write favourites
            wrt.WriteStartElement("favourites");
            wrt.WriteString(favourites);
            wrt.WriteEndElement();

            //write favourite station ids
            wrt.WriteStartElement("stationid");
            wrt.WriteString(favourites_ids);
            wrt.WriteEndElement();

            wrt.WriteEndElement();
            wrt.Close();
            #endregion
        }

        /// <summary>
        /// Installs first-run files from \Temp\mm_tmp. The language and config files are copied
        /// only when absent, because File.Copy without overwrite throws on an existing destination.
        /// Images are copied only when mm.png is missing.
        /// </summary>
        private void copy_skins_buttons()
        {
            if (!Directory.Exists("\\Application Data\\Miasto Muzyki\\images\\"))
            {
                Directory.CreateDirectory("\\Application Data\\Miasto Muzyki");
                Directory.CreateDirectory("\\Application Data\\Miasto Muzyki\\images");
            }

            if (!File.Exists("\\Application Data\\Miasto Muzyki\\languages.xml"))
            {
                File.Copy("\\Temp\\mm_tmp\\languages.xml", "\\Application Data\\Miasto Muzyki\\languages.xml");
            }

            if (!File.Exists("\\Application Data\\Miasto Muzyki\\config.xml"))
            {
                File.Copy("\\Temp\\mm_tmp\\config.xml", "\\Application Data\\Miasto Muzyki\\config.xml");
            }

            //COPY BUTTONS
            if (!File.Exists("\\Application Data\\Miasto Muzyki\\images\\mm.png"))
            {
                // Either side equal to 480 selects the large button set. Every other screen gets
                // the 240 set.
                if (worg == 480 || horg == 480)
                {
                    File.Copy("\\Temp\\mm_tmp\\480\\480_brivaro.png", "\\Application Data\\Miasto Muzyki\\images\\brivaro.png");
                    File.Copy("\\Temp\\mm_tmp\\480\\480_voldec.png", "\\Application Data\\Miasto Muzyki\\images\\voldec.png");
                    File.Copy("\\Temp\\mm_tmp\\480\\480_voldec_on.png", "\\Application Data\\Miasto Muzyki\\images\\voldec_on.png");
                    File.Copy("\\Temp\\mm_tmp\\480\\480_volinc.png", "\\Application Data\\Miasto Muzyki\\images\\volinc.png");
                    File.Copy("\\Temp\\mm_tmp\\480\\480_volinc_on.png", "\\Application Data\\Miasto Muzyki\\images\\volinc_on.png");
                    File.Copy("\\Temp\\mm_tmp\\480\\480_play.png", "\\Application Data\\Miasto Muzyki\\images\\play.png");

                    File.Copy("\\Temp\\mm_tmp\\480\\480_play_on.png", "\\Application Data\\Miasto Muzyki\\images\\play_on.png");
                    File.Copy("\\Temp\\mm_tmp\\480\\480_pause.png", "\\Application Data\\Miasto Muzyki\\images\\pause.png");
                    File.Copy("\\Temp\\mm_tmp\\480\\480_pause_on.png", "\\Application Data\\Miasto Muzyki\\images\\pause_on.png");
                }
                else
                {
                    File.Copy("\\Temp\\mm_tmp\\240\\240_brivaro.png", "\\Application Data\\Miasto Muzyki\\images\\brivaro.png");
                    File.Copy("\\Temp\\mm_tmp\\240\\240_voldec.png", "\\Application Data\\Miasto Muzyki\\images\\voldec.png");
                    File.Copy("\\Temp\\mm_tmp\\240\\240_voldec_on.png", "\\Application Data\\Miasto Muzyki\\images\\voldec_on.png");
                    File.Copy("\\Temp\\mm_tmp\\240\\240_volinc.png", "\\Application Data\\Miasto Muzyki\\images\\volinc.png");
                    File.Copy("\\Temp\\mm_tmp\\240\\240_volinc_on.png", "\\Application Data\\Miasto Muzyki\\images\\volinc_on.png");
                    File.Copy("\\Temp\\mm_tmp\\240\\240_play.png", "\\Application Data\\Miasto Muzyki\\images\\play.png");

                    File.Copy("\\Temp\\mm_tmp\\240\\240_play_on.png", "\\Application Data\\Miasto Muzyki\\images\\play_on.png");
                    File.Copy("\\Temp\\mm_tmp\\240\\240_pause.png", "\\Application Data\\Miasto Muzyki\\images\\pause.png");
                    File.Copy("\\Temp\\mm_tmp\\240\\240_pause_on.png", "\\Application Data\\Miasto Muzyki\\images\\pause_on.png");
                }

                //COPY BACKGROUND IMAGE

                if ((worg == 480 && horg == 800) || (worg == 800 && horg == 480))
                {
                    File.Copy("\\Temp\\mm_tmp\\480\\480800_mm.png", "\\Application Data\\Miasto Muzyki\\images\\mm.png");
                }
                else if ((worg == 480 && horg == 640) || (worg == 640 && horg == 480))
                {
                    File.Copy("\\Temp\\mm_tmp\\480\\480640_mm.png", "\\Application Data\\Miasto Muzyki\\images\\mm.png");
                }
                else if ((worg == 240 && horg == 320) || (worg == 320 && horg == 240))
                {
                    File.Copy("\\Temp\\mm_tmp\\240\\240320_mm.png", "\\Application Data\\Miasto Muzyki\\images\\mm.png");
                }
                else if ((worg == 240 && horg == 400) || (worg == 400 && horg == 240))
                {
                    File.Copy("\\Temp\\mm_tmp\\240\\240400_mm.png", "\\Application Data\\Miasto Muzyki\\images\\mm.png");
                }

                // Files are deleted before their folders, and both subfolders before \Temp\mm_tmp
                // itself, because Directory.Delete without recursion requires an empty folder.
                string dir_to_delete_480 = "\\Temp\\mm_tmp\\480\\";
                string dir_to_delete_240 = "\\Temp\\mm_tmp\\240\\";
                string file_to_delete_lng = "\\Temp\\mm_tmp\\languages.xml";
                string file_to_delete_cfg = "\\Temp\\mm_tmp\\config.xml";
                string dir_to_delete_tmp = "\\Temp\\mm_tmp\\";
                foreach (string f in Directory.GetFiles(dir_to_delete_480))
                {
                    File.Delete(f);
                }

                foreach (string f in Directory.GetFiles(dir_to_delete_240))
                {
                    File.Delete(f);
                }

                Directory.Delete(dir_to_delete_480);
                Directory.Delete(dir_to_delete_240);
                File.Delete(file_to_delete_lng);
                File.Delete(file_to_delete_cfg);
                Directory.Delete(dir_to_delete_tmp);
            }
        }
	}
}
