/*
 * Runs the HALHUD main window and its Preferences dialog in-process and checks what they show
 * against rows this class loads into a local PostgreSQL "holdem" database. The static constructor
 * prepares GTK once. The instance constructor resets the database and the settings directory
 * before each test, and Dispose destroys every window afterwards. The widget helpers find controls
 * by Name and read tree models back as space-joined strings. Tests run one at a time because all
 * of them share the one database and GTK's list of toplevel windows.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using Gtk;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HALHUD.Tests
{
    // Drives the main window and the Preferences dialog as MainClass starts them,
    // against the stand-in database that stubs/start-db.sh creates.
    public class HALHUDTests : IDisposable
    {
        /// <summary>
        /// Deleted before each test, so each test starts with no settings saved by an earlier test;
        /// the first-start tests expect the Preferences dialog because of this.
        /// </summary>
        static readonly string dataHome = Path.Combine(Path.GetTempPath(), "halhud-tests");

        // Hero's table A: hands 101-106 an hour ago at limit 1, the latest seating Hero (seat 1),
        // Villain (seat 3) and Fish (seat 5); Gone sat in hand 101 only. Table B: hand 201,
        // three days ago at limit 2.
        const string Hands = @"
INSERT INTO player VALUES (1, 'Hero'), (2, 'Villain'), (3, 'Fish'), (4, 'Gone');
INSERT INTO holdem_table VALUES (1, 'Table A'), (2, 'Table B');
INSERT INTO holdem_table_session_summary VALUES (10, 1, 1), (20, 2, 2);
INSERT INTO holdem_hand_player_statistics
  SELECT h, 1, 10, 1, now() - interval '1 hour', h <= 104, CASE WHEN h <= 103 THEN 1 ELSE 0 END FROM generate_series(101, 106) h
  UNION ALL SELECT h, 2, 10, 1, now() - interval '1 hour', h = 101, 0 FROM generate_series(101, 106) h
  UNION ALL SELECT h, 3, 10, 1, now() - interval '1 hour', true, 0 FROM generate_series(105, 106) h
  UNION ALL SELECT 101, 4, 10, 1, now() - interval '1 hour', false, 0
  UNION ALL SELECT 201, 1, 20, 2, now() - interval '3 days', false, 0
  UNION ALL SELECT 201, 2, 20, 2, now() - interval '3 days', true, 2;
INSERT INTO holdem_hand_player_detail
  SELECT h, 3, 5 FROM generate_series(105, 106) h
  UNION ALL SELECT h, 1, 1 FROM generate_series(101, 106) h
  UNION ALL SELECT h, 2, 3 FROM generate_series(101, 106) h
  UNION ALL SELECT 101, 4, 6
  UNION ALL SELECT 201, 2, 4 UNION ALL SELECT 201, 1, 2;";

        /// <summary>
        /// Hero has six hands, four of them true in the sixth column (4/6 = 66.67 %) and three of
        /// them with 1 in the seventh (3/6 = 50.00 %). Villain's only true is hand 101 (1/6 = 16.67
        /// %). Fish has two hands, both true. Gone is absent because he is not seated in hand 106.
        /// </summary>
        static readonly string[] TableA = { "Hero 6 66.67 % 50.00 %", "Villain 6 16.67 % 0.00 %", "Fish 2 100.00 % 0.00 %" };

        static HALHUDTests()
        {
            // Set before Application.Init, so every window created later in the process sees this
            // data directory.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHome);
            Application.Init();
        }

        public HALHUDTests()
        {
            // With the invariant culture, percentages format with a dot, as in "66.67 %"; the
            // expected strings depend on this.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (Directory.Exists(dataHome))
                Directory.Delete(dataHome, true);
            // TRUNCATE and the inserts are sent as one command, so each test sees exactly the rows
            // listed in Hands.
            Sql("TRUNCATE player, holdem_table, holdem_table_session_summary, holdem_hand_player_statistics, holdem_hand_player_detail;" + Hands);
        }

        public void Dispose()
        {
            // Without this, a dialog left visible by one test would make Prefs() in the next test
            // find two windows, and SingleOrDefault would throw.
            foreach (Window w in Window.ListToplevels())
                w.Destroy();
        }

        static void Sql(string sql)
        {
            // Each call opens its own connection and closes it at the end of the using block.
            using (NpgsqlConnection con = new NpgsqlConnection("Server=localhost; Database=holdem; User ID=hud; Password=hud;"))
            {
                con.Open();
                new NpgsqlCommand(sql, con).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Searches depth-first and returns the first widget with that Name. It returns null when
        /// no widget matches, and the cast throws if the widget found is not a T.
        /// </summary>
        static T Find<T>(Widget w, string name) where T : Widget
        {
            if (w.Name == name)
                return (T)w;
            Container c = w as Container;
            if (c != null)
                foreach (Widget child in c.Children) {
                    T found = Find<T>(child, name);
                    if (found != null)
                        return found;
                }
            return null;
        }

        static PrefsWindow Prefs()
        {
            // Returns null when no Preferences dialog is visible; a hidden one does not count.
            return Window.ListToplevels().OfType<PrefsWindow>().SingleOrDefault(w => w.Visible);
        }

        static void Answer(PrefsWindow prefs, string password)
        {
            Find<Entry>(prefs, "database").Text = "holdem";
            Find<Entry>(prefs, "username").Text = "hud";
            Find<Entry>(prefs, "password").Text = password;
            Find<Entry>(prefs, "playername").Text = "Hero";
            prefs.Respond(ResponseType.Ok);
        }

        static void ListSessions(HALHUD win, string interval)
        {
            Find<Entry>(win, "interval").Text = interval;
            Find<Button>(win, "refreshSessions").Click();
        }

        // A first start, with the dialog answered, and the session list refreshed for the interval
        static HALHUD Start(string password, string interval)
        {
            HALHUD win = new HALHUD();
            Answer(Prefs(), password);
            ListSessions(win, interval);
            return win;
        }

        static string Status(HALHUD win)
        {
            return Find<TextView>(win, "statusBox").Buffer.Text;
        }

        // Each row of a model as the view shows it: the given columns joined by spaces
        static string[] Rows(TreeModel model, params int[] columns)
        {
            // Reads only top-level rows. IterNthChild with no parent iterates the model's root.
            string[] rows = new string[model.IterNChildren()];
            for (int i = 0; i < rows.Length; i++) {
                TreeIter iter;
                model.IterNthChild(out iter, i);
                rows[i] = string.Join(" ", columns.Select(c => model.GetValue(iter, c)));
            }
            return rows;
        }

        static string[] Tables(HALHUD win)
        {
            return Rows(Find<ComboBox>(win, "tableSelect").Model, 1);
        }

        static void Choose(HALHUD win, string table)
        {
            // If the table is not listed, IndexOf gives -1, which leaves the combo with no active
            // item.
            Find<ComboBox>(win, "tableSelect").Active = Array.IndexOf(Tables(win), table);
        }

        static string[] Stats(HALHUD win)
        {
            return Rows(Find<NodeView>(win, "tableStats").Model, 0, 1, 2, 3);
        }

        [Fact]
        public void FirstStartAsksForTheSettingsUntilTheyAreGivenThenConnects()
        {
            HALHUD win = new HALHUD();
            PrefsWindow prefs = Prefs();
            Assert.Equal("localhost", Find<Entry>(prefs, "servername").Text);
            // Cancelling on a first start leaves the same dialog visible, so the settings are
            // still required.
            prefs.Respond(ResponseType.Cancel);
            Assert.Same(prefs, Prefs());

            Answer(prefs, "hud");
            Assert.Null(Prefs());
            ListSessions(win, "1 day");
            Assert.Equal(new[] { "Table A" }, Tables(win));
        }

        [Fact]
        public void PreferencesShowTheConnectionErrorAndConnectOnceCorrected()
        {
            HALHUD win = Start("wrong", "1 day");
            // 28P01 is PostgreSQL's error code for a failed password check.
            Assert.Contains("28P01", Status(win));
            Assert.True(win.RefreshStats()); // the 10-second timer's handler keeps its timer

            // The toolbar's only ToolButton opens Preferences. Clicking its child Button triggers
            // the same handler as a user click.
            ToolButton preferences = Find<Toolbar>(win, "toolbar1").Children.OfType<ToolButton>().Single();
            ((Button)preferences.Child).Click();
            PrefsWindow prefs = Prefs();
            // The dialog keeps the rejected password and shows it masked.
            Assert.Equal("wrong", Find<Entry>(prefs, "password").Text);
            Assert.False(Find<Entry>(prefs, "password").Visibility);
            Find<Entry>(prefs, "password").Text = "hud";
            prefs.Respond(ResponseType.Ok);
            ListSessions(win, "1 day");
            Assert.Equal(new[] { "Table A" }, Tables(win));
        }

        [Fact]
        public void SessionListFollowsTheInterval()
        {
            HALHUD win = Start("hud", "1 day");
            Assert.Equal(new[] { "Table A" }, Tables(win));

            // Table A's hands are one hour old and Table B's are three days old, so "1 day" lists
            // only A and "5 days" lists both.
            ListSessions(win, "5 days");
            Assert.Equal(new[] { "Table A", "Table B" }, Tables(win).OrderBy(t => t));

            ListSessions(win, "10 minutes");
            Assert.Empty(Tables(win));
            Assert.EndsWith("No sessions found in last 10 minutes\n", Status(win));

            ListSessions(win, "lately");
            // The server's parse error for an invalid interval appears in the status box.
            Assert.Contains("invalid input syntax for type interval: \"lately\"", Status(win));
        }

        [Fact]
        public void StatsListThePlayersSeatedInTheLatestHandOfTheChosenTable()
        {
            HALHUD win = Start("hud", "5 days");
            Choose(win, "Table A");
            Assert.Equal(TableA, Stats(win));
            Find<Button>(win, "refreshStats").Click();
            Assert.Equal(TableA, Stats(win));

            Choose(win, "Table B");
            // Table B has one hand (201). Villain's row shows 100.00 % in both columns, and Hero's
            // shows 0.00 % in both.
            Assert.Equal(new[] { "Hero 1 0.00 % 0.00 %", "Villain 1 100.00 % 100.00 %" }, Stats(win));
            Assert.Equal("", Status(win));
        }

        [Fact]
        public void SettingsAreKeptForTheNextStart()
        {
            HALHUD win = Start("hud", "5 days");
            // Closing the window through a delete event, rather than destroying it directly, is
            // the path this test expects to save the settings.
            win.ProcessEvent(Gdk.EventHelper.New(Gdk.EventType.Delete));

            HALHUD next = new HALHUD();
            Assert.Null(Prefs());
            Assert.Equal("5 days", Find<Entry>(next, "interval").Text);
            Assert.Equal(new[] { "Table A", "Table B" }, Tables(next).OrderBy(t => t));
            // The new window's stats are expected for whichever table is listed first: "Hero 6"
            // for Table A and "Hero 1" for Table B.
            Assert.Equal(Tables(next)[0] == "Table A" ? "Hero 6" : "Hero 1", Stats(next)[0].Substring(0, 6));
        }
    }
}
