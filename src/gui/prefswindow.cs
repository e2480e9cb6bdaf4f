/*
 * Defines the dialog where the user enters the database server, database, user name, password and
 * player name. Each public property reads or writes the Text of one entry. HALHUD uses these
 * properties to fill the fields from its settings and to read them back when the dialog answers
 * Ok. The Ok and Cancel buttons are tied to response ids, and the dialog becomes visible as soon
 * as it is constructed because Build ends with Show.
 */
using Gtk;
using Mono.Unix;

namespace HALHUD
{
	public class PrefsWindow : Gtk.Dialog
	{
        public bool buttonPress;
        private Gtk.HBox hbox5;
        private Gtk.VBox vbox3;
        private Gtk.Label label6;
        private Gtk.Label label7;
        private Gtk.Label label8;
        private Gtk.Label label9;
        private Gtk.Label label1;
        private Gtk.VBox vbox4;
        private Gtk.Entry servername;
        private Gtk.Entry database;
        private Gtk.Entry username;
        private Gtk.Entry password;
        private Gtk.Entry playername;
        private Gtk.Button buttonCancel;
        private Gtk.Button buttonOk;
        
        public PrefsWindow ()
        {
            Build();
        }
        
        /// <summary>
        /// The properties keep no copy of their own: reading returns whatever is in the entry at
        /// that moment, including text that was typed but not yet confirmed.
        /// </summary>
        public string Username
        {
            get
            {
                return username.Text;
            }
            set
            {
                username.Text = value;
            }
        }

        /// <summary>
        /// The entry behind this property masks typed characters, but the getter returns the plain
        /// text.
        /// </summary>
        public string Password
        {
            get
            {
                return password.Text;
            }
            set
            {
                password.Text = value;
            }
        }

        public string Servername
        {
            get
            {
                return servername.Text;
            }
            set
            {
                servername.Text = value;
            }
        }

        public string Database
        {
            get
            {
                return database.Text;
            }
            set
            {
                database.Text = value;
            }
        }

        public string PlayerName
        {
            get
            {
                return playername.Text;
            }
            set
            {
                playername.Text = value;
            }
        }

        /// <summary>
        /// Connected to Response in Build but does nothing; the values are taken by other Response
        /// subscribers such as HALHUD.PrefResponse.
        /// </summary>
        protected virtual void ReturnPrefs (object o, Gtk.ResponseArgs args)
        {
        }

        /// <summary>
        /// Lays out two columns inside the dialog's VBox: vbox3 holds the five labels and vbox4 the
        /// five entries in the same order, so label n and entry n form one row. The buttons go into
        /// the action area, and Show at the end makes the dialog appear on construction.
        /// </summary>
        protected virtual void Build ()
        {
            Stetic.Gui.Initialize (this);
            this.Name = "HALHUD.PrefsWindow";
            this.WindowPosition = Gtk.WindowPosition.CenterOnParent;
            this.Resizable = false;
            this.AllowGrow = false;
            this.AllowShrink = true;
            this.HasSeparator = false;
            Gtk.VBox w1 = this.VBox;
            w1.Name = "dialog1_VBox";
            w1.BorderWidth = 2;
            this.hbox5 = new Gtk.HBox ();
            this.hbox5.Name = "hbox5";
            this.hbox5.Spacing = 6;
            this.vbox3 = new Gtk.VBox ();
            this.vbox3.Name = "vbox3";
            this.vbox3.Spacing = 6;
            this.label6 = new Gtk.Label ();
            this.label6.Name = "label6";
            this.label6.LabelProp = Catalog.GetString ("Servername");
            this.vbox3.Add (this.label6);
            Gtk.Box.BoxChild w2 = (Gtk.Box.BoxChild) this.vbox3 [this.label6];
            w2.Position = 0;
            w2.Expand = false;
            w2.Fill = false;
            // Adds 4 pixels above and below each label inside vbox3.
            w2.Padding = 4;
            this.label7 = new Gtk.Label ();
            this.label7.Name = "label7";
            this.label7.LabelProp = Catalog.GetString ("Database");
            this.vbox3.Add (this.label7);
            Gtk.Box.BoxChild w3 = (Gtk.Box.BoxChild) this.vbox3 [this.label7];
            w3.Position = 1;
            w3.Expand = false;
            w3.Fill = false;
            w3.Padding = 4;
            this.label8 = new Gtk.Label ();
            this.label8.Name = "label8";
            this.label8.LabelProp = Catalog.GetString ("Username");
            this.vbox3.Add (this.label8);
            Gtk.Box.BoxChild w4 = (Gtk.Box.BoxChild) this.vbox3 [this.label8];
            w4.Position = 2;
            w4.Expand = false;
            w4.Fill = false;
            w4.Padding = 4;
            this.label9 = new Gtk.Label ();
            this.label9.Name = "label9";
            this.label9.LabelProp = Catalog.GetString ("Password");
            this.vbox3.Add (this.label9);
            Gtk.Box.BoxChild w5 = (Gtk.Box.BoxChild) this.vbox3 [this.label9];
            w5.Position = 3;
            w5.Expand = false;
            w5.Fill = false;
            w5.Padding = 4;
            this.label1 = new Gtk.Label ();
            this.label1.Name = "label1";
            this.label1.LabelProp = Catalog.GetString ("Player Name");
            this.vbox3.Add (this.label1);
            Gtk.Box.BoxChild w6 = (Gtk.Box.BoxChild) this.vbox3 [this.label1];
            w6.Position = 4;
            w6.Expand = false;
            w6.Fill = false;
            w6.Padding = 4;
            this.hbox5.Add (this.vbox3);
            Gtk.Box.BoxChild w7 = (Gtk.Box.BoxChild) this.hbox5 [this.vbox3];
            w7.Position = 0;
            w7.Expand = false;
            w7.Fill = false;
            this.vbox4 = new Gtk.VBox ();
            this.vbox4.Name = "vbox4";
            this.vbox4.Spacing = 6;
            this.servername = new Gtk.Entry ();
            this.servername.CanFocus = true;
            this.servername.Name = "servername";
            this.servername.IsEditable = true;
            this.vbox4.Add (this.servername);
            Gtk.Box.BoxChild w8 = (Gtk.Box.BoxChild) this.vbox4 [this.servername];
            w8.Position = 0;
            w8.Expand = false;
            w8.Fill = false;
            this.database = new Gtk.Entry ();
            this.database.CanFocus = true;
            this.database.Name = "database";
            this.database.IsEditable = true;
            this.vbox4.Add (this.database);
            Gtk.Box.BoxChild w9 = (Gtk.Box.BoxChild) this.vbox4 [this.database];
            w9.Position = 1;
            w9.Expand = false;
            w9.Fill = false;
            this.username = new Gtk.Entry ();
            this.username.CanFocus = true;
            this.username.Name = "username";
            this.username.IsEditable = true;
            this.vbox4.Add (this.username);
            Gtk.Box.BoxChild w10 = (Gtk.Box.BoxChild) this.vbox4 [this.username];
            w10.Position = 2;
            w10.Expand = false;
            w10.Fill = false;
            this.password = new Gtk.Entry ();
            this.password.CanFocus = true;
            this.password.Name = "password";
            this.password.IsEditable = true;
            // Visibility false makes the entry display mask characters instead of the password.
            this.password.Visibility = false;
            this.vbox4.Add (this.password);
            Gtk.Box.BoxChild w11 = (Gtk.Box.BoxChild) this.vbox4 [this.password];
            w11.Position = 3;
            w11.Expand = false;
            w11.Fill = false;
            this.playername = new Gtk.Entry ();
            this.playername.CanFocus = true;
            this.playername.Name = "playername";
            this.playername.IsEditable = true;
            this.vbox4.Add (this.playername);
            Gtk.Box.BoxChild w12 = (Gtk.Box.BoxChild) this.vbox4 [this.playername];
            // Packed from the end of vbox4; as the only end-packed child, it still sits below the
            // other four entries.
            w12.PackType = Gtk.PackType.End;
            w12.Position = 4;
            w12.Expand = false;
            w12.Fill = false;
            this.hbox5.Add (this.vbox4);
            Gtk.Box.BoxChild w13 = (Gtk.Box.BoxChild) this.hbox5 [this.vbox4];
            w13.Position = 1;
            w1.Add (this.hbox5);
            Gtk.Box.BoxChild w14 = (Gtk.Box.BoxChild) w1 [this.hbox5];
            w14.Position = 0;
            w14.Expand = false;
            w14.Fill = false;
            Gtk.HButtonBox w15 = this.ActionArea;
            w15.Name = "dialog1_ActionArea";
            w15.Spacing = 6;
            w15.BorderWidth = 5;
            w15.LayoutStyle = Gtk.ButtonBoxStyle.End;
            this.buttonCancel = new Gtk.Button ();
            this.buttonCancel.CanDefault = true;
            this.buttonCancel.CanFocus = true;
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.UseStock = true;
            this.buttonCancel.UseUnderline = true;
            this.buttonCancel.Label = "gtk-cancel";
            // AddActionWidget places the button in the action area and makes a click emit Response
            // with Cancel, which HALHUD.PrefResponse handles by hiding the dialog.
            this.AddActionWidget (this.buttonCancel, Gtk.ResponseType.Cancel);
            Gtk.ButtonBox.ButtonBoxChild w16 = (Gtk.ButtonBox.ButtonBoxChild) w15 [this.buttonCancel];
            w16.Expand = false;
            w16.Fill = false;
            this.buttonOk = new Gtk.Button ();
            this.buttonOk.CanDefault = true;
            this.buttonOk.CanFocus = true;
            this.buttonOk.Name = "buttonOk";
            this.buttonOk.UseStock = true;
            this.buttonOk.UseUnderline = true;
            this.buttonOk.Label = "gtk-ok";
            // A click emits Response with Ok, the only response on which HALHUD copies the fields
            // into its settings.
            this.AddActionWidget (this.buttonOk, Gtk.ResponseType.Ok);
            Gtk.ButtonBox.ButtonBoxChild w17 = (Gtk.ButtonBox.ButtonBoxChild) w15 [this.buttonOk];
            w17.Position = 1;
            w17.Expand = false;
            w17.Fill = false;
            if (this.Child != null) {
                this.Child.ShowAll ();
            }
            this.DefaultWidth = 400;
            this.DefaultHeight = 300;
            // Because of this call, any new PrefsWindow appears at once, and callers set Modal
            // only after construction.
            this.Show ();
            this.Response += new Gtk.ResponseHandler (this.ReturnPrefs);
        }
	}
}
