/*
 * Runs a window for editing the program's custom buttons, plus the program's entry point and
 * shared keyboard constants. CustomForm builds one row of controls for each slot in the owner's
 * Settings.Custom list. Each row keeps a Dirty flag by comparing its editor contents with the
 * stored entry. Saving, clearing, importing or closing with Yes writes to Settings, calls Save,
 * and notifies the owner through UiCustomChanged. Main parses flags, may offer to install, and
 * allows only one running instance before it starts NumPadForm.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using System.Collections.Generic;

/// <summary>
/// Layout constants are in unscaled pixels, and P multiplies them by S. For example, with S = 1.5,
/// XVal 346 becomes 519. RowPitch 48 fits a 24-high editor line plus the hint label, which sits at
/// y+26 and is 16 high.
/// </summary>
internal class CustomForm : Form {
    readonly NumPadForm owner; readonly float S;
    const int M = 14, W = 828, XNum = 14, XAct = 32, XLabel = 120, XType = 256, XVal = 346, WVal = 280, WPick = 24,
              XSave = 634, XClear = 726, WBtn = 88, RowPitch = 48;
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, string l);
    int P(int v) { return (int)Math.Round(v * S); }
    Settings Cfg { get { return owner.Config; } }
    /// <summary>
    /// Dirty is true while the row's editors differ from the stored, normalized entry at
    /// Cfg.Custom[Index].
    /// </summary>
    class Row { public int Index; public CheckBox Active; public TextBox Label; public ComboBox Type; public KeyCaptureBox Key; public Button Pick; public TextBox Text; public Button Save, Clear; public Label Hint; public bool Dirty; }
    readonly List<Row> rows = new List<Row>();
    Font boldFont;
    readonly ToolTip tips = new ToolTip();
    /// <summary>
    /// While loading is true, the row change handlers do nothing, so filling controls from code
    /// neither recomputes nor saves a row.
    /// </summary>
    bool loading;

    public CustomForm(NumPadForm o, float scale) {
        // A scale of zero or less falls back to 1, so P never collapses sizes to zero.
        owner = o; S = scale <= 0 ? 1f : scale;
        Text = Localizer.Translate("cTitle"); Icon = App.LoadIcon(new Size(32, 32));
        FormBorderStyle = FormBorderStyle.FixedDialog; MaximizeBox = MinimizeBox = false; ShowInTaskbar = true; TopMost = true;
        StartPosition = FormStartPosition.CenterScreen;
        // AutoScaleMode is None because Build scales every control by hand through P, and
        // automatic scaling would apply a second time.
        Font = App.UiFont(9, S, FontStyle.Regular); AutoScaleMode = AutoScaleMode.None;
        Build();
        FormClosing += OnClosingAsk;
    }

    void Build() {
        loading = true;
        // Controls are first placed in unscaled units, and a single pass at the end scales them
        // all.
        int y = M;
        var intro = AddLabel(Localizer.Translate("cIntro"), M, y, false); intro.Font = App.UiFont(9.5f, S, FontStyle.Bold); y += 28;
        AddLabel(Localizer.Translate("cLabel"), XLabel, y, true); AddLabel(Localizer.Translate("cType"), XType, y, true); AddLabel(Localizer.Translate("cAction"), XVal, y, true); y += 20;

        // Row i edits Cfg.Custom[i], so LoadRow needs the list to hold at least App.CustomCount
        // entries.
        for (int i = 0; i < App.CustomCount; i++) { rows.Add(BuildRow(i, y)); y += RowPitch; }

        var hint = new Label { Text = Localizer.Translate("cHint"), ForeColor = SystemColors.GrayText, AutoSize = false, UseMnemonic = false,
            Bounds = new Rectangle(M, y, 800, 36) };
        Controls.Add(hint); y += 44;

        var exp = new Button { Text = Localizer.Translate("cExport"), Bounds = new Rectangle(M, y, 170, 28) };
        exp.Click += delegate { ExportButtons(); }; tips.SetToolTip(exp, Localizer.Translate("cExportTip")); Controls.Add(exp);
        var imp = new Button { Text = Localizer.Translate("cImport"), Bounds = new Rectangle(194, y, 170, 28) };
        imp.Click += delegate { ImportButtons(); }; tips.SetToolTip(imp, Localizer.Translate("cImportTip")); Controls.Add(imp);
        var close = new Button { Text = Localizer.Translate("setClose"), Bounds = new Rectangle(714, y, 100, 28) };
        close.Click += delegate { Close(); }; Controls.Add(close);
        CancelButton = close;
        y += 42;

        // Auto-sized labels and checkboxes keep their measured size and only have their location
        // scaled. Every other control has both location and size scaled.
        foreach (Control c in Controls) {
            bool wrapping = c.AutoSize && (c is Label || c is CheckBox);
            Rectangle b = c.Bounds;
            c.Location = new Point(P(b.X), P(b.Y));
            if (!wrapping) c.Size = new Size(P(b.Width), P(b.Height));
        }
        ClientSize = new Size(P(W), P(y));
        loading = false;
        // This runs after loading is cleared because LoadRow sets and clears the flag itself, then
        // calls UpdateRow.
        foreach (Row r in rows) LoadRow(r);
    }

    Row BuildRow(int i, int y) {
        var r = new Row { Index = i };
        var num = AddLabel((i + 1) + ".", XNum, y + 4, false); num.Font = App.UiFont(9, S, FontStyle.Bold);
        r.Active = new CheckBox { Text = Localizer.Translate("cActive"), AutoSize = true, Location = new Point(XAct, y + 3) };
        Controls.Add(r.Active);
        r.Label = new TextBox { MaxLength = App.CustomLabelMax, Bounds = new Rectangle(XLabel, y, 130, WPick) }; Controls.Add(r.Label);
        r.Type = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Bounds = new Rectangle(XType, y, 84, WPick) };
        r.Type.Items.Add(Localizer.Translate("cText")); r.Type.Items.Add(Localizer.Translate("cKey")); r.Type.SelectedIndex = 0; Controls.Add(r.Type);
        r.Key = new KeyCaptureBox { Bounds = new Rectangle(XVal, y, 254, WPick), Cue = Localizer.Translate("cPress") }; Controls.Add(r.Key);
        r.Pick = new Button { Text = "▾", Bounds = new Rectangle(602, y, WPick, WPick) };
        tips.SetToolTip(r.Pick, Localizer.Translate("cPick")); Controls.Add(r.Pick);
        r.Text = new TextBox { MaxLength = 500, Bounds = new Rectangle(XVal, y, WVal, WPick) }; Controls.Add(r.Text);
        SetCue(r.Text, Localizer.Translate("cTextCue"));
        r.Save = new Button { Text = Localizer.Translate("cSave"), Bounds = new Rectangle(XSave, y - 1, WBtn, 26) }; Controls.Add(r.Save);
        r.Clear = new Button { Text = Localizer.Translate("cClear"), Bounds = new Rectangle(XClear, y - 1, WBtn, 26) }; Controls.Add(r.Clear);
        r.Hint = new Label { ForeColor = SystemColors.GrayText, Font = App.UiFont(8, S, FontStyle.Regular), AutoSize = false,
            Bounds = new Rectangle(XAct, y + 26, 602, 16) };
        Controls.Add(r.Hint);

        // The Active handler differs from the others: a user toggle is saved at once whenever the
        // box is enabled, with no Save click.
        EventHandler changed = delegate { if (!loading) UpdateRow(r); };
        r.Active.CheckedChanged += delegate { if (loading) return; UpdateRow(r); if (r.Active.Enabled) SaveRow(r); };
        r.Label.TextChanged += changed; r.Type.SelectedIndexChanged += changed; r.Key.KeyChanged += changed; r.Text.TextChanged += changed;
        r.Pick.Click += delegate { ShowPickMenu(r); };
        r.Save.Click += delegate { SaveRow(r); };
        r.Clear.Click += delegate { ClearRow(r); };
        return r;
    }

    void ShowPickMenu(Row r) {
        var menu = new ContextMenuStrip();
        string[] cat = { Localizer.Translate("pkKeys"), "F1 – F12", Localizer.Translate("pkNum"), Localizer.Translate("pkCombo") };
        // Category c lists the PickList entries from start[c] up to start[c+1]-1. For example, "F1
        // – F12" takes indices 16 to 27, which is 12 entries, and the last category runs to the
        // end of the list.
        int[] start = { 0, 16, 28, 33, KeyNames.PickList.Length };
        for (int c = 0; c < cat.Length; c++) {
            var top = new ToolStripMenuItem(cat[c]);
            for (int i = start[c]; i < start[c + 1]; i++) {
                // vk and mods are declared inside the loop, so each item's Click handler captures
                // its own pair.
                int vk = KeyNames.PickList[i][0], mods = KeyNames.PickList[i][1];
                var it = new ToolStripMenuItem(KeyNames.Combo(vk, mods));
                it.Checked = (r.Key.Vk == vk && r.Key.Mods == mods);
                it.Click += delegate { r.Key.SetKey(vk, mods); };
                top.DropDownItems.Add(it);
            }
            menu.Items.Add(top);
        }
        // Disposal is deferred with BeginInvoke so the menu is not disposed inside its own Closed
        // event.
        menu.Closed += delegate { BeginInvoke((MethodInvoker)delegate { menu.Dispose(); }); };
        menu.Show(Cursor.Position);
    }

    /// <summary>
    /// Subscribing to HandleCreated makes the cue come back if the handle is recreated. The direct
    /// call covers a handle that already exists.
    /// </summary>
    static void SetCue(TextBox t, string cue) {
        t.HandleCreated += delegate { SendCue(t.Handle, cue); };
        if (t.IsHandleCreated) SendCue(t.Handle, cue);
    }
    static void SendCue(IntPtr h, string cue) { SendMessage(h, 0x1501, (IntPtr)1, cue); }

    Label AddLabel(string text, int x, int y, bool gray) {
        var l = new Label { Text = text, AutoSize = true, UseMnemonic = false, Location = new Point(x, y) };
        if (gray) l.ForeColor = SystemColors.GrayText;
        Controls.Add(l); return l;
    }

    void LoadRow(Row r) {
        CustomButton b = Cfg.Custom[r.Index];
        loading = true;
        r.Label.Text = b.Label ?? "";
        // Index 0 is text and 1 is key, matching the order in which BuildRow adds the items.
        r.Type.SelectedIndex = b.IsText() ? 0 : 1;
        // The key is reset first so that a key left from an earlier load does not stay when the
        // entry is text or has no key.
        r.Key.Vk = 0; r.Key.Mods = 0; r.Key.Text = "";
        if (!b.IsText() && b.Vk > 0) { r.Key.Vk = b.Vk; r.Key.Mods = b.Mods; r.Key.Text = KeyNames.Combo(b.Vk, b.Mods); }
        r.Text.Text = b.IsText() ? (b.Text ?? "") : "";
        r.Active.Checked = b.Active;
        loading = false;
        UpdateRow(r);
    }

    /// <summary>
    /// Only the field that belongs to the chosen type is copied, so a text entry carries no Vk or
    /// Mods and a key entry carries no Text. Active stays true only if the box is checked and the
    /// result is Complete.
    /// </summary>
    CustomButton FromRow(Row r) {
        var b = new CustomButton();
        b.Label = r.Label.Text.Trim();
        b.Type = r.Type.SelectedIndex == 0 ? "text" : "key";
        if (b.IsText()) b.Text = r.Text.Text;
        else { b.Vk = r.Key.Vk; b.Mods = r.Key.Mods; }
        b.Active = r.Active.Checked && b.Complete();
        return b;
    }

    /// <summary>
    /// Null and empty labels or texts count as equal. Text entries compare only Text, and key
    /// entries compare only Vk and Mods.
    /// </summary>
    static bool Same(CustomButton a, CustomButton b) {
        if (a.Active != b.Active || (a.Label ?? "") != (b.Label ?? "") || a.IsText() != b.IsText()) return false;
        if (a.IsText()) return (a.Text ?? "") == (b.Text ?? "");
        return a.Vk == b.Vk && a.Mods == b.Mods;
    }

    /// <summary>
    /// A row is complete when it has a non-blank label and either is a text entry or has a nonzero
    /// Vk. Text entries count as having an action even when the text is empty.
    /// </summary>
    void UpdateRow(Row r) {
        bool text = r.Type.SelectedIndex == 0;
        r.Key.Visible = !text; r.Pick.Visible = !text; r.Text.Visible = text;
        bool hasLabel = r.Label.Text.Trim().Length > 0;
        bool hasAction = text || r.Key.Vk > 0;
        bool complete = hasLabel && hasAction;
        // loading is raised around the forced uncheck so the CheckedChanged handler returns early
        // and does not save. The earlier value is then restored, because this may run inside
        // LoadRow.
        if (!complete && r.Active.Checked) { bool l = loading; loading = true; r.Active.Checked = false; loading = l; }
        r.Active.Enabled = complete;
        r.Hint.Text = complete ? "" : (!hasLabel && !hasAction) ? Localizer.Translate("cNeedBoth") : !hasLabel ? Localizer.Translate("cNeedLabel") : text ? Localizer.Translate("cNeedText") : Localizer.Translate("cNeedKey");
        CustomButton cur = Cfg.Custom[r.Index];
        // The stored side is normalized before comparing. This keeps an untouched row from
        // counting as dirty just because the raw stored entry is not normalized.
        r.Dirty = !Same(FromRow(r), cur.Normalized());
        r.Save.Enabled = r.Dirty;
        // The bold font is created once and reused for every row's Save button.
        if (boldFont == null) boldFont = new Font(Font, FontStyle.Bold);
        r.Save.Font = r.Dirty ? boldFont : Font;
        // Clear stays available for unsaved edits, or for a stored entry that is not empty.
        r.Clear.Enabled = r.Dirty || !cur.Empty();
    }

    /// <summary>
    /// LoadRow after saving reads the stored entry back, which resets Dirty to false and refreshes
    /// the hint and buttons.
    /// </summary>
    void SaveRow(Row r) { Cfg.Custom[r.Index] = FromRow(r).Normalized(); Cfg.Save(); LoadRow(r); owner.UiCustomChanged(); }

    /// <summary>
    /// Clearing replaces the slot with a new CustomButton and saves at once, without asking.
    /// </summary>
    void ClearRow(Row r) { Cfg.Custom[r.Index] = new CustomButton(); Cfg.Save(); LoadRow(r); owner.UiCustomChanged(); }

    void ExportButtons() {
        using (var dlg = new SaveFileDialog()) {
            dlg.Filter = Localizer.Translate("cFilter"); dlg.FileName = "NumPad-buttons.json";
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            try {
                var f = new ButtonsFile();
                // The App tag "NumPad" is what ImportButtons checks before it accepts a file.
                f.App = "NumPad"; f.Version = App.Version; f.Custom = new List<CustomButton>();
                foreach (CustomButton b in Cfg.Custom) f.Custom.Add(b.Normalized());
                // The file is written as UTF-8 without a byte order mark. A write or serialization
                // failure lands in the catch and is shown as a warning.
                File.WriteAllText(dlg.FileName, new JavaScriptSerializer().Serialize(f), new System.Text.UTF8Encoding(false));
                MessageBox.Show(this, string.Format(Localizer.Translate("cExported"), dlg.FileName), Localizer.Translate("cTitle"), MessageBoxButtons.OK, MessageBoxIcon.Information);
            } catch (Exception ex) { MessageBox.Show(this, Localizer.Translate("cFileFail") + "\n" + ex.Message, Localizer.Translate("cTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning); }
        }
    }

    void ImportButtons() {
        using (var dlg = new OpenFileDialog()) {
            dlg.Filter = Localizer.Translate("cFilter");
            dlg.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            ButtonsFile f;
            try { f = new JavaScriptSerializer().Deserialize<ButtonsFile>(File.ReadAllText(dlg.FileName, System.Text.Encoding.UTF8)); }
            catch (Exception ex) { MessageBox.Show(this, Localizer.Translate("cFileFail") + "\n" + ex.Message, Localizer.Translate("cTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            // The file is rejected if it did not parse to an object, has a different App tag, or
            // has no buttons.
            if (f == null || f.App != "NumPad" || f.Custom == null || f.Custom.Count == 0) { MessageBox.Show(this, Localizer.Translate("cImportBad"), Localizer.Translate("cTitle"), MessageBoxButtons.OK, MessageBoxIcon.Warning); return; }
            if (MessageBox.Show(this, Localizer.Translate("cImportAsk"), Localizer.Translate("cTitle"), MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            // The imported list replaces the whole Custom list. NormalizeCustom runs before Save,
            // and then every row is reloaded, which discards any unsaved edits.
            Cfg.Custom = f.Custom; Cfg.NormalizeCustom(); Cfg.Save();
            foreach (Row r in rows) LoadRow(r);
            owner.UiCustomChanged();
        }
    }

    /// <summary>
    /// If no row is dirty, the form closes silently. Cancel keeps it open, No closes and drops the
    /// edits, and Yes stores every dirty row and then calls Save once.
    /// </summary>
    void OnClosingAsk(object sender, FormClosingEventArgs e) {
        bool dirty = false;
        foreach (Row r in rows) if (r.Dirty) dirty = true;
        if (!dirty) return;
        var a = MessageBox.Show(this, Localizer.Translate("cUnsaved"), Localizer.Translate("cTitle"), MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        if (a == DialogResult.Cancel) { e.Cancel = true; return; }
        if (a == DialogResult.Yes) { foreach (Row r in rows) if (r.Dirty) Cfg.Custom[r.Index] = FromRow(r).Normalized(); Cfg.Save(); owner.UiCustomChanged(); }
    }
}

internal static class Program {
    [STAThread]
    static void Main(string[] args) {
        Application.EnableVisualStyles(); Application.SetCompatibleTextRenderingDefault(false);
        bool tray = false, uninstall = false, portable = false, settings = false;
        string layout = null;
        // Flags match case-insensitively and unknown arguments are ignored. "--layout=" passes the
        // rest of the argument, from the tenth character on, as the layout.
        foreach (string a in args) {
            if (a.Equals("--tray", StringComparison.OrdinalIgnoreCase)) tray = true;
            else if (a.Equals("--uninstall", StringComparison.OrdinalIgnoreCase)) uninstall = true;
            else if (a.Equals("--portable", StringComparison.OrdinalIgnoreCase)) portable = true;
            else if (a.StartsWith("--layout=", StringComparison.OrdinalIgnoreCase)) layout = a.Substring(9);
            else if (a.Equals("--settings", StringComparison.OrdinalIgnoreCase)) settings = true;
        }
        // Uninstall runs before anything else and then exits without starting the UI.
        if (uninstall) { Installer.Uninstall(); return; }

        // Пуснат като независим .exe.
        if (!portable && !tray && !Installer.SamePath(Application.ExecutablePath, App.InstalledExe)) {
            // An existing install is detected by either the current or the older install path. Yes
            // installs and exits, Cancel exits, and No falls through to run this copy.
            bool had = File.Exists(App.InstalledExe) || File.Exists(App.OldInstalledExe);
            string verb = had ? "обнови" : "инсталирай";
            string q = (had ? "NumPad вече е инсталиран. Да го обновя ли до версия 2.4.1?" : "Да инсталирам ли NumPad 2.4.1?")
                + "\n\nПапка: " + App.InstallDir + "\nПряк път: Старт > NumPad и на десктопа"
                + "\n\nДа – " + verb + "\nНе – само стартирай, без инсталиране\nОтказ – изход";
            DialogResult d = MessageBox.Show(q, "NumPad 2.4.1", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
            if (d == DialogResult.Yes) { Installer.Install(); return; }
            if (d == DialogResult.Cancel) return;
        }

        bool createdNew;
        // Only the first process creates the named mutex. A later process signals the named
        // auto-reset event so the running instance can show itself, then exits.
        using (Mutex mutex = new Mutex(true, "NumPad_alvavex_single_instance", out createdNew)) {
            EventWaitHandle show = new EventWaitHandle(false, EventResetMode.AutoReset, "NumPad_alvavex_show");
            if (!createdNew) { show.Set(); return; }
            Settings cfg = Settings.Load();
            Application.Run(new NumPadForm(tray, show, cfg, layout) { OpenSettingsOnStart = settings });
            // This keeps the mutex referenced until Application.Run returns, so it is held for the
            // whole life of the form.
            GC.KeepAlive(mutex);
        }
    }
}

internal enum KeyKind {
    Key = 0,
    Text = 1,
    Char = 2,
    Mod = 3,
    Caps = 4,
    Lang = 5,
    Special = 6,
}

/// <summary>
/// These are bit flags that combine with OR. For example, Ctrl+Shift is 2|1 = 3.
/// </summary>
internal static class Mods {
    public const int Shift = 1;
    public const int Ctrl = 2;
    public const int Alt = 4;
    public const int Win = 8;
}

/// <summary>
/// These are standard Windows virtual-key codes.
/// </summary>
internal static class VK {
    public const ushort BACK = 8;
    public const ushort TAB = 9;
    public const ushort RETURN = 13;
    public const ushort CAPITAL = 20;
    public const ushort ESCAPE = 27;
    public const ushort SPACE = 32;
    public const ushort PRIOR = 33;
    public const ushort NEXT = 34;
    public const ushort END = 35;
    public const ushort HOME = 36;
    public const ushort LEFT = 37;
    public const ushort UP = 38;
    public const ushort RIGHT = 39;
    public const ushort DOWN = 40;
    public const ushort SNAPSHOT = 44;
    public const ushort INSERT = 45;
    public const ushort DELETE = 46;
    public const ushort LWIN = 91;
    public const ushort MULTIPLY = 106;
    public const ushort ADD = 107;
    public const ushort SUBTRACT = 109;
    public const ushort DIVIDE = 111;
    public const ushort F1 = 112;
    public const ushort LSHIFT = 160;
    public const ushort LCONTROL = 162;
    public const ushort LMENU = 164;
    public const ushort VOLUME_MUTE = 173;
    public const ushort VOLUME_DOWN = 174;
    public const ushort VOLUME_UP = 175;
    public const ushort MEDIA_NEXT = 176;
    public const ushort MEDIA_PREV = 177;
    public const ushort MEDIA_STOP = 178;
    public const ushort MEDIA_PLAY_PAUSE = 179;
    public const ushort OEM_1 = 186;
    public const ushort OEM_PLUS = 187;
    public const ushort OEM_COMMA = 188;
    public const ushort OEM_MINUS = 189;
    public const ushort OEM_PERIOD = 190;
    public const ushort OEM_2 = 191;
    public const ushort OEM_3 = 192;
    public const ushort OEM_4 = 219;
    public const ushort OEM_5 = 220;
    public const ushort OEM_6 = 221;
    public const ushort OEM_7 = 222;
}
