// What Miasto Muzyki does, each started as Main starts the program (new MM(), shown), against the station
// server stand-in that run.sh starts, with MONO_IOMAP so that the device paths work as they are.
using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using SmartDeviceProject1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test rebuilds a first-run state, runs the program on the test thread and reaches its
/// private controls through reflection. Player lines written to standard output are collected in
/// player, so tests can wait on them and check them.
/// </summary>
public class MMTests : IDisposable
{
    /// <summary>
    /// Backslashed device paths, used exactly as the program uses them.
    /// </summary>
    const string app = "\\Application Data\\Miasto Muzyki\\";
    const string logos = app + "logos\\";
    /// <summary>
    /// The installer's files that ship beside the test binaries; they are copied into \Temp\mm_tmp
    /// before every test.
    /// </summary>
    static readonly string installer = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "mm_tmp");

    MM mm;
    /// <summary>
    /// Collects everything written to standard output, including each player line such as "play
    /// &lt;url&gt;" with the player's state in brackets.
    /// </summary>
    StringWriter player = new StringWriter();

    // Each test starts as a new user would: nothing stored, the installer's files in \Temp\mm_tmp.
    public MMTests()
    {
        // Deleting the stored data makes every start a first run, so configuration, images and
        // logos have to be set up again.
        if (Directory.Exists(app)) Directory.Delete(app, true);
        foreach (string f in Directory.GetFiles(installer, "*", SearchOption.AllDirectories))
        {
            // The relative part of each path is kept, so subfolders such as 480 land at the same
            // place under \Temp\mm_tmp.
            string to = "\\Temp\\mm_tmp" + f.Substring(installer.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to, true);
        }
        // Synchronized, because the player form's thread can write lines while the test thread
        // reads the text.
        Console.SetOut(TextWriter.Synchronized(player));
        // Static fields outlive a single test, so the removal flag is reset here.
        MM.glob_fav_isremoved = false;
    }

    public void Dispose()
    {
        // The player form runs on its own thread, so it is closed through Invoke on that thread.
        if (MM.stacja != null) MM.stacja.Invoke(new EventHandler(MM.stacja.KillMe));
        if (mm != null && !mm.IsDisposed) mm.Close();
    }

    void Start()
    {
        mm = new MM();
        mm.Show();
        // Returns once MM.splash is null again, or fails the test when the Until limit runs out.
        Until(() => MM.splash == null);
    }

    static void Until(Func<bool> done)
    {
        // At most 500 rounds of 20 ms, about ten seconds, pumping this thread's messages each
        // round; the final Assert fails the test if the condition never held.
        for (int i = 0; i < 500 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(20);
        }
        Assert.True(done());
    }

    static T Get<T>(object o, string field)
    {
        // Finds only non-public instance fields declared on the object's own type; a wrong name
        // makes GetField return null, so GetValue then throws a NullReferenceException.
        return (T)o.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
    }

    static void Raise(object o, string on)
    {
        // Calls a protected On... method with empty arguments, as if the event had happened.
        o.GetType().GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, new object[] { EventArgs.Empty });
    }

    static XmlNodeList Server(string what)
    {
        XmlDocument list = new XmlDocument();
        // Expected names and urls are read straight from the server, so the tests follow whatever
        // it serves.
        list.Load(new MemoryStream(new WebClient().DownloadData("http://www.dalleren.example/pocket/data/wma_stations.php")));
        return list.SelectNodes("/stations/station/" + what);
    }

    // Runs a step while nothing answers for the station server.
    static void WithoutServer(Action step)
    {
        // Zero makes the next requests fail; the finally block restores -1 even when the step
        // throws, so later tests can reach the server again.
        answers = 0;
        try
        {
            step();
        }
        finally
        {
            answers = -1;
        }
    }

    // The station server's answers left before it stops answering, or -1 for no end.
    static int answers = -1;

    class StationServer : IWebRequestCreate
    {
        public WebRequest Create(Uri uri)
        {
            WebRequest request = WebRequest.CreateDefault(uri);
            // With no answers left, the request goes through a proxy at port 1 of the local host,
            // so the connection fails with a WebException.
            if (answers == 0) request.Proxy = new WebProxy("http://127.0.0.1:1");
            else if (answers > 0) answers--;
            return request;
        }
    }

    static MMTests()
    {
        // Registered once per process, so every request under the station server's prefix goes
        // through StationServer.
        WebRequest.RegisterPrefix("http://www.dalleren.example/", new StationServer());
    }

    static void Config(string favourites, string ids)
    {
        // Overwrites the installer's config in \Temp\mm_tmp, so it takes effect only when written
        // before Start. Language is always en and volume always 50.
        File.WriteAllText("\\Temp\\mm_tmp\\config.xml", "<xml><language>en</language><volume>50</volume><favourites>" + favourites + "</favourites><stationid>" + ids + "</stationid></xml>");
    }

    string[] Rows()
    {
        ListView list = Get<ListView>(mm, "listview");
        string[] rows = new string[list.Items.Count];
        for (int i = 0; i < rows.Length; i++) rows[i] = list.Items[i].Text;
        return rows;
    }

    // A tap on a row of the list, as ItemActivate brings it; returns once the player plays.
    StacjaForm Tap(int row)
    {
        ListView list = Get<ListView>(mm, "listview");
        // The row is selected before the event is raised, as a real tap would leave it.
        list.Items[row].Selected = true;
        Raise(list, "OnItemActivate");
        string url = MM.allStations.station_urls[row].ToString();
        // Waits for the player thread to write "play <url>" for this row's stream.
        Until(() => player.ToString().Contains("play " + url));
        return MM.stacja;
    }

    static void OnPlayer(StacjaForm stacja, string item)
    {
        // The handlers touch the player form's controls, so they run on its thread through Invoke,
        // which also waits for them to finish.
        stacja.Invoke(new MethodInvoker(delegate
        {
            foreach (Control c in stacja.Controls)
            {
                // Image buttons are pressed only at release, with null mouse arguments, because
                // button_MouseUp does not read them.
                if (c.Name == item) typeof(StacjaForm).GetMethod("button_MouseUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(stacja, new object[] { c, null });
            }
            // Names starting with menu_ are menu fields and are clicked through PerformClick.
            if (item.StartsWith("menu_")) Get<MenuItem>(stacja, item).PerformClick();
        }));
    }

    [Fact]
    public void FirstRunCopiesTheInstallersFilesForTheScreenAndRemovesThem()
    {
        Start();
        // After the first start the temporary folder is gone, and the images are the installer's
        // 480 files with their prefixes dropped.
        Assert.False(Directory.Exists("\\Temp\\mm_tmp"));
        Assert.Equal(File.ReadAllBytes(installer + "/480/480_play_on.png"), File.ReadAllBytes(app + "images\\play_on.png"));
        Assert.Equal(File.ReadAllBytes(installer + "/480/480640_mm.png"), File.ReadAllBytes(app + "images\\mm.png"));
        Assert.True(File.Exists(app + "languages.xml") && File.Exists(app + "config.xml"));
    }

    [Fact]
    public void LanguageItemsRelabelTheMenuAndTheChoiceIsKept()
    {
        Start();
        Assert.Equal("Zakończ", Get<MenuItem>(mm, "menu_right_zakoncz").Text);
        Get<MenuItem>(mm, "menu_right_jezyk_de").PerformClick();
        Assert.Equal("Beenden", Get<MenuItem>(mm, "menu_right_zakoncz").Text);
        Assert.Equal("Favoriten", Get<MenuItem>(mm, "menu_right_ulubione").Text);
        // Clearing the setting and reading the config again shows that the choice reached the
        // file.
        MM.glob_menulng = null;
        new config_app();
        Assert.Equal("de", MM.glob_menulng);
    }

    [Fact]
    public void ConnectionCheckFailsWhenTheServerDoesNotAnswerAndFailedDetailsAskRetry()
    {
        // The server answers the check and the ids, then nothing until Retry is pressed.
        answers = 2;
        Form asked = null;
        new Thread(() =>
        {
            // Polls for about five seconds for a dialog titled with the program's name.
            for (int i = 0; i < 250 && asked == null; i++)
            {
                Thread.Sleep(20);
                // Read by index: the main thread adds the dialog meanwhile.
                for (int j = 0; j < Application.OpenForms.Count; j++) if (Application.OpenForms[j].Text == "BRIVARO FM Miasto Muzyki") asked = Application.OpenForms[j];
            }
            // The server answers again before Retry is chosen, so the retried request can succeed.
            answers = -1;
            // The dialog belongs to the main thread, so its result is set through Invoke.
            if (asked != null) asked.Invoke(new MethodInvoker(delegate { asked.DialogResult = DialogResult.Retry; }));
        }).Start();
        Start();
        Assert.NotNull(asked);
        Assert.Equal(Server("name").Count, Rows().Length);

        // The same check fails while nothing answers and succeeds once the server answers.
        WithoutServer(() => Assert.False(mm.detect_connection()));
        Assert.True(mm.detect_connection());
        // Closes the response held in the response field, so that connection is not left open.
        Get<HttpWebResponse>(mm, "response").Close();
    }

    [Fact]
    public void AboutOpensOnItsOwnThreadAndCloses()
    {
        Start();
        Get<MenuItem>(mm, "menu_right_oprogramie").PerformClick();
        // About opens on another thread, so the test waits until it is visible before closing it
        // through Invoke.
        Until(() => MM.about != null && MM.about.Visible);
        MM.about.Invoke(new EventHandler(MM.about.KillMe));
        Until(() => MM.about.IsDisposed);
    }

    [Fact]
    public void ListShowsEveryStationWithItsLogoAndIsLaidOutAgainOnResize()
    {
        Start();
        XmlNodeList names = Server("name");
        string[] rows = Rows();
        Assert.Equal(names.Count, rows.Length);
        ListView list = Get<ListView>(mm, "listview");
        for (int i = 0; i < rows.Length; i++)
        {
            Assert.Equal(names[i].InnerText, rows[i]);
            // Each stored logo and its list image are compared at one pixel each; the list image
            // has the ImageList's size of 32 by 32.
            Color logo = ((Bitmap)all_stations.load_image(logos + MM.allStations.station_ids[i] + ".png")).GetPixel(1, 1);
            Assert.Equal(logo.ToArgb(), ((Bitmap)list.SmallImageList.Images[list.Items[i].ImageIndex]).GetPixel(16, 16).ToArgb());
        }
        mm.ClientSize = new Size(100, 100);
        // After the shrink, the width is expected to be the screen width plus 40 again, with the
        // same rows.
        Assert.Equal(Screen.PrimaryScreen.Bounds.Width + 40, mm.ClientSize.Width);
        Assert.Equal(rows, Rows());
    }

    [Fact]
    public void FavouritesMenuItemSwitchesBetweenTheFavouriteAndAllStations()
    {
        Config("on", "4,2");
        Start();
        // Ids 4 and 2 are listed in the server's order, not in the order stored in the config.
        Assert.Equal(new string[] { "Rock", "Klasyka" }, Rows());
        Get<MenuItem>(mm, "menu_right_ulubione").PerformClick();
        Assert.Equal(Server("name").Count, Rows().Length);
        new config_app();
        // Reading the config again shows that the switch was saved as off.
        Assert.Equal("off", MM.glob_fav);
        // Without the server the list stays as it was.
        WithoutServer(() => Get<MenuItem>(mm, "menu_right_ulubione").PerformClick());
        Assert.Equal(Server("name").Count, Rows().Length);
    }

    [Fact]
    public void SecondStartTakesTheStoredLogosAndDownloadsNone()
    {
        Start();
        mm.Close();
        // Every stored logo gets one old write time; if the times are unchanged afterwards, no
        // logo was written again.
        DateTime stored = new DateTime(2000, 1, 1);
        foreach (string f in Directory.GetFiles(logos)) File.SetLastWriteTime(f, stored);
        Start();
        Assert.True(MM.allStations.isthesame);
        Assert.Equal(Server("name").Count, Rows().Length);
        foreach (string f in Directory.GetFiles(logos)) Assert.Equal(stored, File.GetLastWriteTime(f));
    }

    [Fact]
    public void StationsWhenTheServerDoesNotAnswerOrHasNoLogo()
    {
        MM.glob_fav = "off";
        all_stations stations = new all_stations();
        WithoutServer(() =>
        {
            // get_station_ids lets the WebException through, while get_station_details catches it
            // and leaves has_station_details false.
            Assert.Throws<WebException>(() => stations.get_station_ids());
            stations.get_station_details();
            Assert.False(stations.has_station_details);
        });

        // A logo that the server does not give stays unstored, and the list shows a blank one.
        stations.get_station_ids();
        stations.get_station_details();
        // The first logo points at an address the server does not give; its WebException is
        // swallowed and no file is written for it.
        stations.station_logos_urls[0] = "http://www.dalleren.example/pocket/logos/none.png";
        stations.get_station_logos_url();
        stations.check_station_ids();
        Assert.False(stations.isthesame);
        stations.get_station_logos_local();
        Assert.Equal(stations.station_names.Count, stations.station_logos.Images.Count);
        Color blank = ((Bitmap)stations.station_logos.Images[0]).GetPixel(16, 16);
        // A new Bitmap starts as transparent black, so the blank placeholder sums to zero over R,
        // G and B.
        Assert.Equal(0, blank.R + blank.G + blank.B);
    }

    [Fact]
    public void TapPlaysTheChosenStationsStream()
    {
        Start();
        StacjaForm stacja = Tap(3);
        // Row 3 must play the fourth url the server lists, and the form's title must be that
        // station's name.
        Assert.Equal(Server("url")[3].InnerText, MM.stream_player.URL);
        Assert.Equal(Server("name")[3].InnerText, stacja.Text);
    }

    [Fact]
    public void PlayerButtonsDriveThePlayerAndKeepTheVolumeWithinBounds()
    {
        Start();
        // Set before the tap, so loading starts at 90; the first volinc reaches 100 and the second
        // is clamped there.
        MM.glob_vol = "90";
        StacjaForm stacja = Tap(0);
        OnPlayer(stacja, "pause");
        // Each player line ends with the player's state in brackets.
        Assert.EndsWith("(paused)", player.ToString().Trim());
        OnPlayer(stacja, "play");
        Assert.EndsWith("(playing)", player.ToString().Trim());
        OnPlayer(stacja, "volinc");
        OnPlayer(stacja, "volinc");
        Assert.Equal("100", MM.glob_vol);
        Assert.Equal(100, MM.stream_player.settings.volume);
        // From 10, one voldec reaches 0 and the next one stays clamped at 0.
        MM.glob_vol = "10";
        OnPlayer(stacja, "voldec");
        OnPlayer(stacja, "voldec");
        Assert.Equal("0", MM.glob_vol);
        Assert.Equal(0, MM.stream_player.settings.volume);
    }

    [Fact]
    public void FavouriteRemovedInThePlayerLeavesTheListWhenTheMainFormRegainsFocus()
    {
        Config("on", "1,3");
        Start();
        // With ids 1 and 3 listed, row 1 is station 3, so its favourite item starts checked.
        StacjaForm stacja = Tap(1);
        Assert.True(Get<MenuItem>(stacja, "menu_right_ulubiona").Checked);
        OnPlayer(stacja, "menu_right_ulubiona");
        Assert.Equal("1", MM.glob_fav_ids);
        OnPlayer(stacja, "menu_right_ulubiona");
        Assert.Equal("1,3", MM.glob_fav_ids);
        OnPlayer(stacja, "menu_right_ulubiona");
        // The third toggle removes 3 again and sets the removal flag.
        Assert.True(MM.glob_fav_isremoved);

        OnPlayer(stacja, "menu_left_wstecz");
        Assert.False(MM.isloaded);
        Until(() => stacja.IsDisposed);
        // Once the player has closed, OnActivated is raised by hand, and only the remaining
        // favourite is expected in the list.
        Raise(mm, "OnActivated");
        Assert.Equal(new string[] { "Pop" }, Rows());
    }

    // Exit ends the program's message loops for good, so the program runs in its own domain.
    [Fact]
    public void ExitSavesTheSettingsAndReleasesThePlayer()
    {
        // A separate domain has its own static fields; the program's settings come back to this
        // domain only through the saved config file.
        AppDomain program = AppDomain.CreateDomain("program", null, AppDomain.CurrentDomain.SetupInformation);
        program.DoCallBack(ExitFromTheMenu);
        AppDomain.Unload(program);
        new config_app();
        Assert.Equal("70", MM.glob_vol);
        Assert.Equal("2,5", MM.glob_fav_ids);
    }

    static void ExitFromTheMenu()
    {
        // The constructor prepares first-run files again inside this domain before the program
        // starts there.
        MMTests t = new MMTests();
        t.Start();
        MM.glob_vol = "70";
        MM.glob_fav_ids = "2,5";
        // Volume 70 and ids 2,5 are set just before exit, so the file read afterwards must hold
        // them.
        Get<MenuItem>(t.mm, "menu_right_zakoncz").PerformClick();
        Assert.True(t.mm.IsDisposed);
        Assert.Null(MM.stream_player);
    }
}
