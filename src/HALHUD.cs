/*
 * Shows a small poker HUD window that reads hand statistics from a PostgreSQL database through
 * Npgsql. The constructor builds the widgets first. CheckSetup then either opens the shared
 * connection dbCon or shows PrefsWindow and clears doRefresh, a flag both refresh methods check
 * before doing any work. RefreshTables fills the session picker with the configured player's
 * sessions within the typed interval. Choosing a session sets session and calls RefreshStats,
 * which lists the players of that session's latest hand with their per-limit counts. A 10-second
 * GLib timer also calls RefreshStats, and HUDSettings keeps the per-user connection details,
 * player name and interval.
 */
using System;
using Mono.Unix;
using Gtk;
using Npgsql;
using System.Configuration;

namespace HALHUD
{
    public class HALHUD : Gtk.Window
    {	
        /// <summary>
        /// Rows for the stats view. The store and the view's four columns are created on the first
        /// RefreshStats call; after that the store is only cleared and refilled.
        /// </summary>
        Gtk.NodeStore stats;
        /// <summary>
        /// Single shared connection opened by CheckSetup. It is null until an open succeeds, and is
        /// reset to null when opening fails so that a later CheckSetup retries.
        /// </summary>
        NpgsqlConnection dbCon;
        string connectionString;
        /// <summary>
        /// id_session of the selected table session, taken from column 0 of sessions and pasted
        /// into both RefreshStats queries.
        /// </summary>
        int session;
        /// <summary>
        /// Model for the session picker: column 0 holds id_session and column 1 the table name
        /// shown in tableSelect.
        /// </summary>
        Gtk.ListStore sessions;
        /// <summary>
        /// Preferences dialog, created on first need and afterwards only shown or hidden, so
        /// PrefResponse is subscribed once per creation.
        /// </summary>
        PrefsWindow prefsDiag;
        /// <summary>
        /// False while setup is incomplete or the connection failed; RefreshTables and RefreshStats
        /// then return without touching the database.
        /// </summary>
        bool doRefresh;
        Gtk.Action preferences;
        Gtk.VBox vbox1;
        Gtk.Toolbar toolbar1;
        Gtk.HBox hbox1;
        Gtk.Label label1;
        Gtk.ComboBox tableSelect;
        Gtk.Entry interval;
        Gtk.NodeView tableStats;
        Gtk.ScrolledWindow GtkScrolledWindow;
        Gtk.TextView statusBox;
        Gtk.HButtonBox hbuttonbox1;
        Gtk.Button refreshSessions;
        Gtk.Button refreshStats;
        HUDSettings settings = new HUDSettings();
        
        /// <summary>
        /// Build must run first: CheckSetup writes errors to statusBox, and RefreshTables relies on
        /// the Changed handler that Build connects to tableSelect.
        /// </summary>
        public HALHUD() : base (Gtk.WindowType.Toplevel)
        {
            Build();
            
            CheckSetup();
            
            // Replaces the entry's built-in text with the saved interval (default "1 day") before
            // it is used as a query parameter.
            interval.Text = settings.SessionInterval;
            // Selecting the first session in here fires SessionChanged, which performs the first
            // RefreshStats.
            RefreshTables();
            // RefreshStats returns true even when refreshing is disabled, so this 10000 ms timer
            // keeps repeating.
            GLib.Timeout.Add(10000, new GLib.TimeoutHandler (RefreshStats));
        }
        
        /// <summary>
        /// Rebuilds the session picker and returns false only when doRefresh is off. The interval
        /// text is passed as a parameter and cast to a PostgreSQL interval, so "5 days" keeps
        /// sessions with hands played in the last five days. Only distinct session/table pairs for
        /// the player named in settings are listed.
        /// </summary>
        public bool RefreshTables()
        {
            if (!doRefresh)
                return false;
            
            string sql = "SELECT distinct s.id_session, t.table_name FROM holdem_hand_player_statistics as s, holdem_table as t, holdem_table_session_summary as htss, player as p WHERE s.date_played > (now() - CAST(:sessionInterval AS interval)) and s.id_session = htss.id_session and htss.id_table = t.id_table and s.id_player = p.id_player and p.player_name = :playerName" ;
            NpgsqlCommand selectCmd = new NpgsqlCommand(sql, dbCon);
            selectCmd.Parameters.Add(new NpgsqlParameter("sessionInterval", interval.Text));
            selectCmd.Parameters.Add(new NpgsqlParameter("playerName", settings.PlayerName));
    
            // Clear removes the combo's cell renderers; a single renderer is packed again below,
            // so repeated refreshes don't stack a second text column.
            tableSelect.Clear();
    
            // The store is created once and then reused, so the combo keeps the same model object
            // between refreshes.
            if (sessions == null) {
                sessions = new Gtk.ListStore (typeof (int), typeof (string));
            } else {
                sessions.Clear();
            }
    
            CellRenderer cellRenderer = new CellRendererText ();
            
            tableSelect.PackStart (cellRenderer, false);
            // Shows column 1 (the table name), while column 0 keeps the id used by the queries.
            tableSelect.AddAttribute (cellRenderer, "text", 1);
            tableSelect.Model = sessions;
    
            NpgsqlDataReader reader;
            try
            {
                reader = selectCmd.ExecuteReader();
                while(reader.Read()){
                    sessions.AppendValues(reader["id_session"],reader["table_name"]);
                }
                reader.Close();
            }
            catch(Exception e)
            {
                // A failed query leaves the list empty or partial; the message goes to the status
                // box and the method carries on.
                statusBox.Buffer.Text += e.Message;
            }
            
            // Clearing the store leaves nothing selected (-1). Selecting row 0 then picks the
            // first session found; on an empty list nothing becomes active.
            if (tableSelect.Active == -1)
                tableSelect.Active = 0;
            
            TreeIter iter;
            // GetActiveIter fails when the list is empty, and session then keeps its previous
            // value.
            if (tableSelect.GetActiveIter(out iter)) {
                session = (int)sessions.GetValue(iter, 0);
            } else {
                statusBox.Buffer.Text += "No sessions found in last " + interval.Text + "\n";
            }
            
            return true;
        }
        
        /// <summary>
        /// Every path that returns gives true, which keeps the GLib timeout alive. The method first
        /// finds the highest id_hand in the selected session, taken as its latest hand. It then
        /// reads one row per player in that hand, ordered by seat. Each count covers all of that
        /// player's hands at the session's limit, not just this session: total hands, hands with
        /// flg_vpip true, and hands with cnt_p_raise of at least 1.
        /// </summary>
        public bool RefreshStats()
        {
            if (!doRefresh)
                return true;
            
            // The column indexes 0 to 3 match the TreeNodeValue columns of PlayerStats.
            if(stats == null) {
                stats = new NodeStore (typeof (PlayerStats));
                tableStats.NodeStore = stats;
                
                tableStats.AppendColumn("Player Name", new CellRendererText(), "text", 0);
                tableStats.AppendColumn("Hands Played", new CellRendererText(), "text", 1);
                tableStats.AppendColumn("VP$IP", new CellRendererText(), "text", 2);
                tableStats.AppendColumn("PFR", new CellRendererText(), "text", 3);
                tableStats.ShowAll();
            } else {
                stats.Clear ();
            }
            
            string sql = "SELECT MAX(d.id_hand) FROM holdem_hand_player_detail as d, holdem_hand_player_statistics as s WHERE s.id_hand = d.id_hand and s.id_session = " + session ;
            NpgsqlCommand selectCmd = new NpgsqlCommand(sql, dbCon);
    
    
            // Stays 0 if the scalar query fails, so the second query then looks for hand id 0.
            long maxHand = 0;
            try
            {
                 maxHand = (long) selectCmd.ExecuteScalar();
            } catch(Exception e) {
                statusBox.Buffer.Text += e.Message;
            }


            NpgsqlCommand dbcmd = dbCon.CreateCommand();

            string myselect = "SELECT ht.table_name, p.player_name, d.seat, d.id_hand, s.id_session, (SELECT count(*) FROM holdem_hand_player_statistics WHERE id_player = p.id_player and id_limit = htss.id_limit) as HandsPlayed, (SELECT count(flg_vpip) FROM holdem_hand_player_statistics WHERE flg_vpip is true and id_player = p.id_player and id_limit = htss.id_limit) as VPIP, (SELECT count(*) FROM holdem_hand_player_statistics WHERE cnt_p_raise >= 1 and id_player = p.id_player and id_limit = htss.id_limit) as PFR FROM holdem_hand_player_statistics as s, holdem_table_session_summary as htss, holdem_table as ht, player as p, holdem_hand_player_detail as d WHERE s.id_session = " + session + " and s.id_hand = " + maxHand + " and s.id_hand = d.id_hand and s.id_player = d.id_player and s.id_session = htss.id_session and d.id_player = p.id_player and htss.id_table = ht.id_table ORDER BY d.seat";
            dbcmd.CommandText = myselect;
            NpgsqlDataReader reader = dbcmd.ExecuteReader();
            while(reader.Read())
            {
                // Counts are passed as raw numbers. PlayerStats turns them into ratios of
                // HandsPlayed; for example, 30 VPIP hands out of 120 gives 0.25.
                stats.AddNode (new PlayerStats( (string)reader["player_name"],
                                                (long)reader["HandsPlayed"],
                                                (long)reader["VPIP"],
                                                (long)reader["PFR"]));
            }
            reader.Close();
            
            return true;
        }

        // One of the settings is empty, so we pop open the prefs window
        bool CheckSetup()
        {
            // A null setting counts as unconfigured. Creating PrefsWindow already shows it,
            // because its Build calls Show, and the fields are then filled from settings.
            // Refreshing stays disabled until PrefResponse calls this again with complete
            // settings.
            if (settings.Servername == null || settings.Database == null || settings.Username == null || settings.Password == null || settings.PlayerName == null)
            {
                if (prefsDiag == null)
                {
                    prefsDiag = new PrefsWindow();
                prefsDiag.Modal = true;
                    prefsDiag.Response += new ResponseHandler (PrefResponse);
                    
                    prefsDiag.Servername = settings.Servername;
                    prefsDiag.Database = settings.Database;
                    prefsDiag.Username = settings.Username;
                    prefsDiag.Password = settings.Password;
                    prefsDiag.PlayerName = settings.PlayerName;
                } else {
                    prefsDiag.Show();
                }
                doRefresh = false;
                return false;
            }
            // The string is rebuilt on every complete check but is only used while dbCon is null;
            // an already open connection is kept.
            connectionString = "Server=" + settings.Servername + "; Database=" + settings.Database + "; User ID=" + settings.Username + "; Password=" + settings.Password + ";";
            
            if (dbCon == null) {
                try {
                    dbCon = new NpgsqlConnection(connectionString);
                    dbCon.Open();
                } catch (Exception e) {
                    statusBox.Buffer.Text += e.Message;
                    // Dropping the failed connection lets the next CheckSetup, for example after
                    // new preferences, try again.
                    dbCon = null;
                    doRefresh = false;
                    return false;
                }
            }
            doRefresh = true;
            return true;
        }

        /// <summary>
        /// Closes the connection and saves the current interval text along with the other settings;
        /// within this code, this is the only place settings are saved. Setting RetVal to true
        /// stops GTK's default destroy handling, and Application.Quit ends the main loop instead.
        /// </summary>
        protected void OnDeleteEvent (object sender, DeleteEventArgs a)
        {
            if (dbCon != null)
                dbCon.Close();
            settings.SessionInterval = interval.Text;
            settings.Save();
            Application.Quit ();
            a.RetVal = true;
    }

        /// <summary>
        /// Fires both on a user choice and on programmatic changes such as Active = 0 in
        /// RefreshTables. When nothing is selected, no iter is returned and the stats are left as
        /// they are.
        /// </summary>
        protected virtual void SessionChanged (object sender, System.EventArgs e)
        {
            TreeIter iter;
            if((sender as ComboBox).GetActiveIter(out iter))
            {
                session = (int)sessions.GetValue(iter,0);
                RefreshStats();
            }
        }
        protected virtual void RefreshSessionClicked (object sender, System.EventArgs e)
        {
            RefreshTables();
        }
        protected virtual void RefreshStatsClicked (object sender, System.EventArgs e)
        {
            RefreshStats ();
        }
        protected virtual void ActionClose (object sender, System.EventArgs e)
        {
            if (dbCon != null)
                dbCon.Close();
                Application.Quit();
        }
        protected virtual void ActionNew (object sender, System.EventArgs e)
        {
        }
        /// <summary>
        /// The fields are reloaded from settings each time, so values that were edited and then
        /// cancelled don't reappear. A new dialog is already shown by its own Build.
        /// </summary>
        protected virtual void ActionPreferences (object sender, System.EventArgs e)
        {
            if(prefsDiag == null) {
                prefsDiag = new PrefsWindow();
                prefsDiag.Modal = true;
                prefsDiag.Show();
                prefsDiag.Response += new ResponseHandler (PrefResponse);
            } else {
                prefsDiag.Show ();
            }
            prefsDiag.Servername = settings.Servername;
            prefsDiag.Database = settings.Database;
            prefsDiag.Username = settings.Username;
            prefsDiag.Password = settings.Password;
            prefsDiag.PlayerName = settings.PlayerName;
        }
        /// <summary>
        /// Ok copies the fields into settings in memory only, and Cancel just hides the dialog; any
        /// other response id leaves the settings unchanged. CheckSetup runs in every case, so a
        /// complete Ok enables refreshing, while incomplete settings show the dialog again.
        /// </summary>
        protected virtual void PrefResponse (object o, Gtk.ResponseArgs args)
        {
            Gtk.ResponseType response = args.ResponseId;
            if (response == ResponseType.Ok)
            {
                settings.Servername = prefsDiag.Servername;
                settings.Database = prefsDiag.Database;
                settings.Username = prefsDiag.Username;
                settings.Password = prefsDiag.Password;
                settings.PlayerName = prefsDiag.PlayerName;

                prefsDiag.Hide();
            } else if (response == ResponseType.Cancel) {
                prefsDiag.Hide();
            }

            CheckSetup();
        }

        /// <summary>
        /// Creates the window's widgets in a fixed order: a toolbar holding the preferences action,
        /// a row with the table picker and interval entry, the stats NodeView, a read-only status
        /// log in a scrolled window, and the two refresh buttons. Signal handlers are connected
        /// last, after Show but before the constructor's first RefreshTables.
        /// </summary>
        protected virtual void Build ()
        {
            Stetic.Gui.Initialize (this);
            Gtk.UIManager w1 = new Gtk.UIManager ();
            Gtk.ActionGroup w2 = new Gtk.ActionGroup ("Default");
            this.preferences = new Gtk.Action ("preferences", null, null, "gtk-preferences");
            w2.Add (this.preferences, null);
            w1.InsertActionGroup (w2, 0);
            this.AddAccelGroup (w1.AccelGroup);
            this.Name = "HALHUD.HALHUD";
            this.Title = Catalog.GetString ("HALHUD");
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.BorderWidth = 2;
            this.AllowShrink = true;
            this.vbox1 = new Gtk.VBox ();
            this.vbox1.Name = "vbox1";
            this.vbox1.Spacing = 6;
            // The toolbar comes from this UI string; its toolitem refers to the preferences action
            // added to the group above.
            w1.AddUiFromString ("<ui><toolbar name='toolbar1'><toolitem action='preferences'/></toolbar></ui>");
            this.toolbar1 = (Gtk.Toolbar) w1.GetWidget ("/toolbar1");
            this.toolbar1.Name = "toolbar1";
            this.toolbar1.ShowArrow = false;
            this.toolbar1.ToolbarStyle = Gtk.ToolbarStyle.Icons;
            this.vbox1.Add (this.toolbar1);
            Gtk.Box.BoxChild w3 = (Gtk.Box.BoxChild) this.vbox1 [this.toolbar1];
            w3.Position = 0;
            w3.Expand = false;
            w3.Fill = false;
            this.hbox1 = new Gtk.HBox ();
            this.hbox1.Name = "hbox1";
            this.hbox1.Spacing = 6;
            this.label1 = new Gtk.Label ();
            this.label1.Name = "label1";
            this.label1.LabelProp = Catalog.GetString ("Table:");
            this.hbox1.Add (this.label1);
            Gtk.Box.BoxChild w4 = (Gtk.Box.BoxChild) this.hbox1 [this.label1];
            w4.Position = 0;
            w4.Expand = false;
            w4.Fill = false;
            // NewText creates a text combo; RefreshTables later replaces its renderers and its
            // model with the sessions store.
            this.tableSelect = Gtk.ComboBox.NewText ();
            this.tableSelect.WidthRequest = 225;
            this.tableSelect.Name = "tableSelect";
            this.hbox1.Add (this.tableSelect);
            Gtk.Box.BoxChild w5 = (Gtk.Box.BoxChild) this.hbox1 [this.tableSelect];
            w5.Position = 1;
            w5.Expand = false;
            w5.Fill = false;
            this.interval = new Gtk.Entry ();
            this.interval.CanFocus = true;
            this.interval.Name = "interval";
            // Initial text only; the constructor overwrites it with the saved SessionInterval.
            this.interval.Text = Catalog.GetString ("5 days");
            this.interval.IsEditable = true;
            this.hbox1.Add (this.interval);
            Gtk.Box.BoxChild w6 = (Gtk.Box.BoxChild) this.hbox1 [this.interval];
            w6.PackType = Gtk.PackType.End;
            w6.Position = 2;
            this.vbox1.Add (this.hbox1);
            Gtk.Box.BoxChild w7 = (Gtk.Box.BoxChild) this.vbox1 [this.hbox1];
            w7.Position = 1;
            w7.Expand = false;
            w7.Fill = false;
            this.tableStats = new Gtk.NodeView ();
            this.tableStats.CanFocus = true;
            this.tableStats.Name = "tableStats";
            this.tableStats.HeadersClickable = true;
            this.vbox1.Add (this.tableStats);
            Gtk.Box.BoxChild w8 = (Gtk.Box.BoxChild) this.vbox1 [this.tableStats];
            w8.Position = 2;
            this.GtkScrolledWindow = new Gtk.ScrolledWindow ();
            this.GtkScrolledWindow.Name = "GtkScrolledWindow";
            this.GtkScrolledWindow.ShadowType = Gtk.ShadowType.In;
            this.statusBox = new Gtk.TextView ();
            this.statusBox.CanFocus = true;
            this.statusBox.Name = "statusBox";
            // Only this code appends to the status log; the user cannot edit it.
            this.statusBox.Editable = false;
            this.GtkScrolledWindow.Add (this.statusBox);
            this.vbox1.Add (this.GtkScrolledWindow);
            Gtk.Box.BoxChild w9 = (Gtk.Box.BoxChild) this.vbox1 [this.GtkScrolledWindow];
            w9.Position = 3;
            w9.Expand = false;
            this.hbuttonbox1 = new Gtk.HButtonBox ();
            this.hbuttonbox1.Name = "hbuttonbox1";
            this.hbuttonbox1.Spacing = 6;
            this.refreshSessions = new Gtk.Button ();
            this.refreshSessions.CanFocus = true;
            this.refreshSessions.Name = "refreshSessions";
            this.refreshSessions.UseUnderline = true;
            this.refreshSessions.Label = Catalog.GetString ("Refresh Session List");
            this.hbuttonbox1.Add (this.refreshSessions);
            Gtk.ButtonBox.ButtonBoxChild w10 = (Gtk.ButtonBox.ButtonBoxChild) this.hbuttonbox1 [this.refreshSessions];
            w10.Expand = false;
            w10.Fill = false;
            this.refreshStats = new Gtk.Button ();
            this.refreshStats.CanFocus = true;
            this.refreshStats.Name = "refreshStats";
            this.refreshStats.UseUnderline = true;
            this.refreshStats.Label = Catalog.GetString ("Refresh Stats");
            this.hbuttonbox1.Add (this.refreshStats);
            Gtk.ButtonBox.ButtonBoxChild w11 = (Gtk.ButtonBox.ButtonBoxChild) this.hbuttonbox1 [this.refreshStats];
            w11.Position = 1;
            w11.Expand = false;
            w11.Fill = false;
            this.vbox1.Add (this.hbuttonbox1);
            Gtk.Box.BoxChild w12 = (Gtk.Box.BoxChild) this.vbox1 [this.hbuttonbox1];
            w12.Position = 4;
            w12.Expand = false;
            w12.Fill = false;
            this.Add (this.vbox1);
            if (this.Child != null) {
                this.Child.ShowAll ();
            }
            this.DefaultWidth = 442;
            this.DefaultHeight = 411;
            this.Show ();
            this.DeleteEvent += new Gtk.DeleteEventHandler (this.OnDeleteEvent);
            this.preferences.Activated += new System.EventHandler (this.ActionPreferences);
            this.tableSelect.Changed += new System.EventHandler (this.SessionChanged);
            this.refreshSessions.Clicked += new System.EventHandler (this.RefreshSessionClicked);
            this.refreshStats.Clicked += new System.EventHandler (this.RefreshStatsClicked);
        }
    }

	/// <summary>
	/// One row of the stats view. TreeNodeValue columns 0 to 3 are PlayerName, HandsPlayed and the
	/// two percentage strings.
	/// </summary>
	[TreeNode (ListOnly=true)]
	public class PlayerStats : Gtk.TreeNode
	{
		[Gtk.TreeNodeValue (Column=0)]
		public string PlayerName;
		
		[Gtk.TreeNodeValue (Column=1)]
		public long HandsPlayed;

		public double VPIP;
		
		public double PFR;

        /// <summary>
        /// Divides the raw counts by handsplayed; for example, 15 raising hands in 60 hands gives
        /// PFR 0.25.
        /// </summary>
        public PlayerStats (string name, long handsplayed, long vpip, long pfr)
        {
            PlayerName = name;
            HandsPlayed = handsplayed;
            PFR = (double)pfr / handsplayed;
            VPIP = (double)vpip / handsplayed;
        }
        
        /// <summary>
        /// The "p" format multiplies by 100 and adds a percent sign, so 0.25 becomes 25.00 %, with
        /// spacing set by the current culture.
        /// </summary>
        [Gtk.TreeNodeValue (Column=2)]
        public string strVPIP {
            get { return VPIP.ToString("p"); }
        }
		
		[Gtk.TreeNodeValue (Column=3)]
		public string strPFR {
		    get { return PFR.ToString("p"); }
		}
	}

    // Load and save preferences from a local config file
    // Makes it easy to have a per-user config
    sealed class HUDSettings : ApplicationSettingsBase
	{
		/// <summary>
		/// Each property reads and writes its named user-scoped entry through the
		/// ApplicationSettingsBase indexer. Only Servername and SessionInterval declare defaults.
		/// </summary>
		[UserScopedSettingAttribute()]
		[DefaultSettingValueAttribute("localhost")]
		public string Servername
		{
			get
			{
				return ((string)(this["Servername"]));
			}
			set
			{
				this["Servername"] = value;
			}
		}
		
		[UserScopedSettingAttribute()]
		public string Database
		{
			get
			{
				return ((string)(this["Database"]));
			}
			set
			{
				this["Database"] = value;
			}
		}
		
		[UserScopedSettingAttribute()]
		public string Username
		{
			get
			{
				return ((string)(this["Username"]));
			}
			set
			{
				this["Username"] = value;
			}
		}
		
		[UserScopedSettingAttribute()]
		public string Password
		{
			get
			{
				return ((string)(this["Password"]));
			}
			set
			{
				this["Password"] = value;
			}
		}
		
		/// <summary>
		/// PostgreSQL casts this text to an interval, so it needs a form such as "1 day" or "5
		/// days".
		/// </summary>
		[UserScopedSettingAttribute()]
		[DefaultSettingValueAttribute("1 day")]
		public string SessionInterval
		{
			get
			{
				return ((string)(this["SessionInterval"]));
			}
			set
			{
				this["SessionInterval"] = value;
			}
		}
		
		[UserScopedSettingAttribute()]
		public string PlayerName
		{
			get
			{
				return ((string)(this["PlayerName"]));
			}
			set
			{
				this["PlayerName"] = value;
			}
		}
	}
}
