using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

// The keyboard window: the current keyboard's keys on a grid that fills it.
internal sealed class NumPadForm : Form {
    [DllImport("user32.dll")] static extern uint SendInput(uint n, INPUT[] inputs, int size);
    // The two pads make the keyboard member as large as MOUSEINPUT, the union's largest.
    [StructLayout(LayoutKind.Sequential)] struct KEYBDINPUT { public ushort Vk, Scan; public uint Flags, Time; public IntPtr Extra; public uint Pad1, Pad2; }
    [StructLayout(LayoutKind.Sequential)] struct INPUT { public uint Type; public KEYBDINPUT Ki; }
    const uint KEYUP = 2, UNICODE = 4;

    const int U = 46;   // a key's side in unscaled units, at 100 %
    const int Suggestions = 5;
    static readonly ushort[] ModVks = { VK.LSHIFT, VK.LCONTROL, VK.LMENU, VK.LWIN };   // in the order of the Mods bits

    Settings cfg;
    KeyboardDef kb;
    readonly List<NoFocusButton> keys = new List<NoFocusButton>();
    readonly List<NoFocusButton> bar = new List<NoFocusButton>();   // the prediction bar
    readonly List<NoFocusButton> custom = new List<NoFocusButton>();   // the active custom buttons
    int shownRows;   // the rows that the window's height holds now
    string word = "", prev;   // the word being typed, and the one before it, as this keyboard typed them
    readonly ToolTip tips = new ToolTip();
    readonly int dpi;
    int latched;        // Mods held for the next key
    bool restoring;     // while the saved window is being put back, it is not saved again
    SettingsForm settingsForm;
    CustomForm customForm;
    TrayPanel panel;
    readonly NotifyIcon trayIcon = new NotifyIcon();
    readonly RegisteredWaitHandle showWait;
    bool startHidden, exiting;

    public bool OpenSettingsOnStart { get; set; }
    public Settings Config { get { return cfg; } }
    public string LayoutId { get { return kb.Id; } }
    public int CurrentScale { get { return State.Scale; } }

    public NumPadForm(bool tray, EventWaitHandle show, Settings cfg, string layout) {
        this.cfg = cfg;
        Localizer.Lang = cfg.Lang;
        Text = "NumPad"; Icon = App.LoadIcon(new Size(32, 32));
        FormBorderStyle = FormBorderStyle.SizableToolWindow; MaximizeBox = MinimizeBox = false;
        StartPosition = FormStartPosition.Manual; AutoScaleMode = AutoScaleMode.None;
        TopMost = cfg.TopMost; Opacity = cfg.Opacity / 100.0;
        using (Graphics g = CreateGraphics()) dpi = (int)Math.Round(g.DpiX);
        for (int i = 0; i < Suggestions; i++) {
            NoFocusButton b = new NoFocusButton();
            b.Click += delegate { Pick(b.Text); };
            bar.Add(b); Controls.Add(b);
        }
        System.Windows.Forms.Timer save = new System.Windows.Forms.Timer { Interval = 60000 };
        save.Tick += delegate { Predictor.Save(); };
        BuildCustom();
        ShowKeyboard(Keyboards.Find(layout) != null ? layout : cfg.Layout);

        startHidden = tray;
        trayIcon.Icon = App.LoadIcon(new Size(16, 16)); trayIcon.Text = "NumPad";
        trayIcon.ContextMenuStrip = TrayMenu();
        trayIcon.MouseClick += delegate(object s, MouseEventArgs e) { if (e.Button == MouseButtons.Left) ShowPanel(); };
        trayIcon.Visible = true;
        // A second start sets the event; the keyboard then shows, on the UI thread.
        showWait = ThreadPool.RegisterWaitForSingleObject(show, delegate { BeginInvoke((MethodInvoker)ShowKeyboardWindow); }, null, -1, false);
        // Once the message loop runs, also when started in the tray: the save timer (Mono runs a timer
        // started before the loop only once a window activates), and with --settings, the settings window.
        BeginInvoke((MethodInvoker)delegate {
            save.Start();
            if (OpenSettingsOnStart) OpenSettings();
        });
    }

    // With --tray, the first Show that Application.Run makes leaves the keyboard hidden.
    protected override void SetVisibleCore(bool value) {
        if (startHidden) { startHidden = false; value = false; }
        base.SetVisibleCore(value);
    }

    // Clicks on the keys must leave the focus in the window being typed into.
    protected override bool ShowWithoutActivation { get { return true; } }
    protected override CreateParams CreateParams {
        get { CreateParams p = base.CreateParams; p.ExStyle |= 0x08000000; return p; }   // WS_EX_NOACTIVATE
    }

    // This keyboard's saved window, made on first use.
    LayoutState State {
        get {
            LayoutState s;
            if (!cfg.Layouts.TryGetValue(kb.Id, out s)) cfg.Layouts[kb.Id] = s = new LayoutState { Scale = 100 };
            return s;
        }
    }

    float Units() {
        float max = 0;
        foreach (KeyDef[] row in kb.Rows) { float w = 0; foreach (KeyDef k in row) w += k.Width; max = Math.Max(max, w); }
        return max;
    }
    int ExtraRows() { return cfg.ShowCustom && cfg.Custom.Exists(c => c.Active) ? 1 : 0; }
    bool Bar() { return kb.Id == "qwerty" && cfg.Predict; }
    int TotalRows() { return kb.Rows.Length + ExtraRows() + (Bar() ? 1 : 0); }

    void ShowKeyboard(string id) {
        foreach (NoFocusButton b in keys) { Controls.Remove(b); b.Dispose(); }
        keys.Clear();
        kb = Keyboards.Find(id);
        cfg.Layout = id;
        foreach (KeyDef[] row in kb.Rows)
            foreach (KeyDef k in row) {
                NoFocusButton b = new NoFocusButton { Tag = k };
                b.Click += delegate { Press(k, b); };
                keys.Add(b); Controls.Add(b);
            }
        RestoreWindow();
        LayoutKeys();
        RefreshKeys();
        StartWords();
    }

    // Each keyboard comes back where and as large as it was left, its keys as large at another DPI.
    void RestoreWindow() {
        LayoutState s = State;
        restoring = true;
        if (s.Width <= 0 || s.Height <= 0 || s.Dpi <= 0) {
            ClientSize = SizeAt(s.Scale);
            Rectangle wa = Screen.PrimaryScreen.WorkingArea;
            Location = new Point(wa.Left + (wa.Width - Width) / 2, wa.Bottom - Height);
        } else {
            float f = dpi / (float)s.Dpi;
            int rowH = s.Height / (kb.Rows.Length + s.ExtraRows + (s.Bar ? 1 : 0));
            ClientSize = new Size((int)(s.Width * f), (int)(rowH * f) * TotalRows());
            Location = new Point(s.Left, s.Top);
        }
        restoring = false;
        KeepOnScreen();
    }

    Size SizeAt(int pct) {
        float f = pct / 100f * dpi / 96f;
        return new Size((int)(Units() * U * f), (int)(U * f) * TotalRows());
    }

    void Remember() {
        if (restoring || kb == null || WindowState != FormWindowState.Normal) return;
        LayoutState s = State;
        s.Left = Left; s.Top = Top; s.Width = ClientSize.Width; s.Height = ClientSize.Height;
        s.Dpi = dpi; s.ExtraRows = ExtraRows(); s.Bar = Bar();
    }

    protected override void OnMove(EventArgs e) { base.OnMove(e); Remember(); }
    protected override void OnResize(EventArgs e) { base.OnResize(e); LayoutKeys(); Remember(); }
    protected override void OnResizeEnd(EventArgs e) { base.OnResizeEnd(e); cfg.Save(); }

    // The grid fills the window; the captions grow with the keys.
    void LayoutKeys() {
        if (kb == null || ClientSize.Height <= 0) return;
        shownRows = TotalRows();
        float rowH = ClientSize.Height / (float)TotalRows(), unit = ClientSize.Width / Units();
        Font = App.UiFont(9, rowH / U);
        for (int j = 0; j < custom.Count; j++)
            custom[j].Bounds = Rectangle.FromLTRB(ClientSize.Width * j / custom.Count, 0, ClientSize.Width * (j + 1) / custom.Count, (int)rowH);
        float y = rowH * ExtraRows();
        for (int j = 0; j < bar.Count; j++) {
            bar[j].Visible = Bar();
            bar[j].Bounds = Rectangle.FromLTRB(ClientSize.Width * j / bar.Count, (int)y, ClientSize.Width * (j + 1) / bar.Count, (int)(y + rowH));
        }
        if (Bar()) y += rowH;
        int i = 0;
        foreach (KeyDef[] row in kb.Rows) {
            float x = 0;
            foreach (KeyDef k in row) {
                keys[i++].Bounds = Rectangle.FromLTRB((int)x, (int)y, (int)(x + k.Width * unit), (int)(y + rowH));
                x += k.Width * unit;
            }
            y += rowH;
        }
    }

    static int ModFlag(ushort vk) { return 1 << Array.IndexOf(ModVks, vk); }
    IntPtr QwertyLayout() { return cfg.QwertyLang == "en" ? KeyLayouts.En : KeyLayouts.Bg; }

    // Captions and the pressed look follow Shift, Caps Lock, the typing language and the interface language.
    void RefreshKeys() {
        bool shift = (latched & Mods.Shift) != 0, caps = KeyLayouts.CapsOn;
        IntPtr hkl = QwertyLayout();
        foreach (NoFocusButton b in keys) {
            KeyDef k = (KeyDef)b.Tag;
            switch (k.Kind) {
                case KeyKind.Text: b.Text = k.Text; break;
                case KeyKind.Char: b.Text = KeyLayouts.CharFor(k.Vk, shift, caps, hkl) ?? ""; break;
                case KeyKind.Lang: b.Text = cfg.QwertyLang == "en" ? "EN" : "БГ"; break;
                case KeyKind.Special:
                    b.Text = k.Text == "settings" ? "⚙" : "☰";
                    tips.SetToolTip(b, Localizer.Translate(k.Text == "settings" ? "settingsTip" : "layoutTip"));
                    break;
                default: b.Text = k.Caption != null ? Localizer.Translate(k.Caption) : KeyNames.Combo(k.Vk, k.Mods); break;
            }
            bool on = (k.Kind == KeyKind.Mod && (latched & ModFlag(k.Vk)) != 0) || (k.Kind == KeyKind.Caps && caps);
            if (on) b.BackColor = SystemColors.Highlight; else { b.ResetBackColor(); b.UseVisualStyleBackColor = true; }
        }
    }

    void Press(KeyDef k, Control b) {
        switch (k.Kind) {
            case KeyKind.Mod: latched ^= ModFlag(k.Vk); break;
            case KeyKind.Caps: SendKey(VK.CAPITAL, 0); break;
            case KeyKind.Lang:
                cfg.QwertyLang = cfg.QwertyLang == "en" ? "bg" : "en"; cfg.Save();
                StartWords();
                break;
            case KeyKind.Special:
                if (k.Text == "settings") OpenSettings(); else LayoutMenu().Show(b, new Point(0, b.Height));
                break;
            case KeyKind.Text: SendText(k.Text); latched = 0; Follow(0, null); break;
            case KeyKind.Char: Follow(0, TypeChar(k.Vk)); latched = 0; break;
            default:
                int mods = k.Mods | latched;
                SendKey(k.Vk, mods); latched = 0;
                Follow(mods == 0 ? k.Vk : (ushort)0, null);
                break;
        }
        RefreshKeys();
    }

    // The layout's character; with Ctrl, Alt or Win latched, the US key and shift that type it,
    // so that shortcuts such as Ctrl+C work in any language. Returns the character typed, if any.
    string TypeChar(ushort usVk) {
        bool shift = (latched & Mods.Shift) != 0;
        if ((latched & (Mods.Ctrl | Mods.Alt | Mods.Win)) == 0) {
            string c = KeyLayouts.CharFor(usVk, shift, KeyLayouts.CapsOn, QwertyLayout());
            SendText(c);
            return c;
        }
        string us = KeyLayouts.CharFor(usVk, shift, false, KeyLayouts.En);
        ushort vk = usVk; int sh = shift ? 1 : 0;
        if (us != null) KeyLayouts.VkFor(us[0], out vk, out sh);
        SendKey(vk, (latched & ~Mods.Shift) | (sh != 0 ? Mods.Shift : 0));
        return null;
    }

    // The keyboard knows only what it typed itself: letters extend the word, Backspace shortens
    // it, Space, Enter and punctuation end it, and anything else forgets it.
    void Follow(ushort vk, string typed) {
        if (!Bar()) return;
        char c = typed != null && typed.Length == 1 ? typed[0] : '\0';
        if (Predictor.IsWordChar(c)) word += c;
        else if (vk == VK.BACK && word.Length > 0) word = word.Substring(0, word.Length - 1);
        else if (vk == VK.SPACE || vk == VK.RETURN || char.IsPunctuation(c)) EndWord(word);
        else { word = ""; prev = null; }
        UpdateBar();
    }

    // A new keyboard, language or prediction setting starts with no word, its dictionary loading.
    void StartWords() {
        word = ""; prev = null;
        if (Bar()) Predictor.Preload(cfg.QwertyLang);
        UpdateBar();
    }

    // A finished word is learned, and the next one is predicted from it.
    void EndWord(string w) {
        if (w.Length > 0) {
            if (cfg.Learn && !Predictor.FocusIsPassword()) Predictor.Learn(cfg.QwertyLang, prev, w);
            prev = w;
        }
        word = "";
    }

    void UpdateBar() {
        if (!Bar()) return;
        List<string> s = Predictor.FocusIsPassword() ? new List<string>() : Predictor.Suggest(cfg.QwertyLang, word, prev, bar.Count);
        for (int i = 0; i < bar.Count; i++) { bar[i].Text = i < s.Count ? s[i] : ""; bar[i].Enabled = i < s.Count; }
    }

    // A suggestion replaces the typed part of the word, shaped to its case, and ends the word.
    void Pick(string suggestion) {
        foreach (char c in word) SendKey(VK.BACK, 0);
        string w = Predictor.MatchCase(suggestion, word, cfg.QwertyLang);
        SendText(w + " ");
        EndWord(w);
        UpdateBar();
    }

    // The active custom buttons, in their order, as a row above the keys, sent as the keys are.
    void BuildCustom() {
        foreach (NoFocusButton b in custom) { Controls.Remove(b); b.Dispose(); }
        custom.Clear();
        if (ExtraRows() == 0) return;
        foreach (CustomButton c in cfg.Custom) {
            if (!c.Active) continue;
            KeyDef k = c.IsText() ? new KeyDef { Kind = KeyKind.Text, Text = c.SendText() } : new KeyDef { Kind = KeyKind.Key, Vk = (ushort)c.Vk, Mods = c.Mods };
            NoFocusButton b = new NoFocusButton { Text = c.Label, Tag = c };
            b.Click += delegate { Press(k, b); };
            custom.Add(b); Controls.Add(b);
        }
    }

    // Shows or hides a row by growing or shrinking the window, so the keys keep their size.
    void Regrow() {
        ClientSize = new Size(ClientSize.Width, ClientSize.Height * TotalRows() / shownRows);
        LayoutKeys();
        KeepOnScreen();
    }

    // A window that grew past the screen's edge moves back, so that all its keys can be reached.
    void KeepOnScreen() {
        Rectangle wa = Screen.FromControl(this).WorkingArea;
        Location = new Point(Math.Max(wa.Left, Math.Min(Left, wa.Right - Width)), Math.Max(wa.Top, Math.Min(Top, wa.Bottom - Height)));
        Remember();
    }

    static INPUT Input(ushort vk, ushort scan, uint flags) {
        INPUT i = new INPUT { Type = 1 };   // INPUT_KEYBOARD
        i.Ki.Vk = vk; i.Ki.Scan = scan; i.Ki.Flags = flags;
        return i;
    }

    static void Send(List<INPUT> l) {
        try { SendInput((uint)l.Count, l.ToArray(), Marshal.SizeOf(typeof(INPUT))); } catch {}
    }

    // A key press with its modifiers held around it.
    static void SendKey(ushort vk, int mods) {
        List<INPUT> l = new List<INPUT>();
        for (int i = 0; i < ModVks.Length; i++) if ((mods & (1 << i)) != 0) l.Add(Input(ModVks[i], 0, 0));
        l.Add(Input(vk, 0, 0)); l.Add(Input(vk, 0, KEYUP));
        for (int i = ModVks.Length - 1; i >= 0; i--) if ((mods & (1 << i)) != 0) l.Add(Input(ModVks[i], 0, KEYUP));
        Send(l);
    }

    static void SendText(string s) {
        if (string.IsNullOrEmpty(s)) return;
        List<INPUT> l = new List<INPUT>();
        foreach (char c in s) { l.Add(Input(0, c, UNICODE)); l.Add(Input(0, c, UNICODE | KEYUP)); }
        Send(l);
    }

    ContextMenuStrip LayoutMenu() {
        ContextMenuStrip m = new ContextMenuStrip();
        foreach (string id in Keyboards.Order) {
            string pick = id;
            ToolStripMenuItem it = new ToolStripMenuItem(Localizer.Translate("lay." + id)) { Checked = id == kb.Id };
            it.Click += delegate { UiSetKeyboard(pick); };
            m.Items.Add(it);
        }
        return m;
    }

    float DialogScale() { return dpi / 96f; }

    public void OpenSettings() {
        if (settingsForm == null || settingsForm.IsDisposed) settingsForm = new SettingsForm(this, DialogScale());
        settingsForm.Show(); settingsForm.Activate();
    }

    public void OpenCustom() {
        if (customForm == null || customForm.IsDisposed) customForm = new CustomForm(this, DialogScale());
        customForm.Show(); customForm.Activate();
    }

    public void UiSetKeyboard(string id) {
        if (Keyboards.Find(id) == null) return;
        ShowKeyboard(id);
        cfg.Save();
    }

    public void UiSetScale(int pct) {
        State.Scale = pct;
        ClientSize = SizeAt(pct);
        KeepOnScreen();
        cfg.Save();
    }

    public void UiSetOpacity(int pct) { cfg.Opacity = pct; Opacity = pct / 100.0; cfg.Save(); }
    public void UiSetTopMost(bool on) { cfg.TopMost = on; TopMost = on; cfg.Save(); }

    public void UiSetLanguage(string lang) {
        cfg.Lang = Localizer.Lang = lang;
        RefreshKeys();
        cfg.Save();
    }

    // Settings back to their defaults, but the custom buttons and the one-time flags stay;
    // every keyboard's saved window goes.
    public void UiResetDefaults() {
        cfg = new Settings { Custom = cfg.Custom, TipShown = cfg.TipShown, DefaultsVer = cfg.DefaultsVer };
        Localizer.Lang = cfg.Lang;
        TopMost = cfg.TopMost; Opacity = cfg.Opacity / 100.0;
        BuildCustom();
        ShowKeyboard(cfg.Layout);
        cfg.Save();
    }

    public void UiSetPredict(bool on) {
        cfg.Predict = on;
        Regrow();
        StartWords();
        cfg.Save();
    }
    public void UiSetLearn(bool on) { cfg.Learn = on; cfg.Save(); }
    public void UiForget() { Predictor.Forget(); UpdateBar(); }
    public void UiSetShowCustom(bool on) { cfg.ShowCustom = on; UiCustomChanged(); cfg.Save(); }
    public void UiCustomChanged() { BuildCustom(); Regrow(); }

    // Closing only hides the keyboard; the program goes on.
    protected override void OnFormClosing(FormClosingEventArgs e) {
        base.OnFormClosing(e);
        if (e.CloseReason == CloseReason.UserClosing && !exiting) { e.Cancel = true; HideKeyboard(); }
    }

    protected override void OnFormClosed(FormClosedEventArgs e) {
        trayIcon.Visible = false;
        showWait.Unregister(null);
        cfg.Save(); Predictor.Save();
        base.OnFormClosed(e);
    }

    // Closing the main window ends Application.Run, and so the program.
    internal void ExitApp() { exiting = true; Close(); }

    void ShowKeyboardWindow() { Show(); WindowState = FormWindowState.Normal; }

    // The keyboard goes to the tray; the first time, a tip says where it went.
    void HideKeyboard() {
        Hide();
        if (!cfg.TipShown) {
            trayIcon.ShowBalloonTip(5000, Localizer.Translate("tipTitle"), Localizer.Translate("tipText"), ToolTipIcon.Info);
            cfg.TipShown = true;
        }
        cfg.Save();
    }

    internal void ToggleKeyboard() { if (Visible) HideKeyboard(); else ShowKeyboardWindow(); }

    internal void ShowPanel() {
        if (panel == null || panel.IsDisposed) panel = new TrayPanel(this, DialogScale());
        panel.Show();
    }

    // The tray icon's menu, made anew each time it opens, so its texts and checks are current.
    ContextMenuStrip TrayMenu() {
        ContextMenuStrip m = new ContextMenuStrip();
        m.Opening += delegate(object s, System.ComponentModel.CancelEventArgs e) {
            m.Items.Clear();
            m.Items.Add(Localizer.Translate(Visible ? "hide" : "show"), null, delegate { ToggleKeyboard(); });
            m.Items.Add(Localizer.Translate("settings"), null, delegate { OpenSettings(); });
            m.Items.Add(new ToolStripMenuItem(Localizer.Translate("layoutMenu")) { DropDown = LayoutMenu() });
            ToolStripMenuItem auto = new ToolStripMenuItem(Localizer.Translate("autostart")) { Checked = App.IsAutoStart() };
            auto.Click += delegate { App.SetAutoStart(!auto.Checked); };
            m.Items.Add(auto);
            m.Items.Add(Localizer.Translate("panel"), null, delegate { ShowPanel(); });
            ToolStripMenuItem support = new ToolStripMenuItem(Localizer.Translate("support"));
            foreach (int n in App.DonateAmounts) {
                int amount = n;
                support.DropDownItems.Add(string.Format(Localizer.Translate("donateN"), n), null, delegate { App.OpenUrl(App.DonateLink(amount)); });
            }
            support.DropDownItems.Add(Localizer.Translate("otherSum"), null, delegate { App.OpenUrl(App.DonateUrl); });
            m.Items.Add(support);
            m.Items.Add(Localizer.Translate("exit"), null, delegate { ExitApp(); });
            e.Cancel = false;
        };
        return m;
    }
}

// The tray icon's panel: the program, buttons for the keyboard and the settings, and support.
sealed class TrayPanel : Form {
    readonly float S;
    int P(int v) { return (int)Math.Round(v * S); }

    public TrayPanel(NumPadForm owner, float scale) {
        S = scale <= 0 ? 1f : scale;
        Text = "NumPad"; Icon = App.LoadIcon(new Size(32, 32));
        FormBorderStyle = FormBorderStyle.FixedToolWindow; TopMost = true; ShowInTaskbar = false;
        StartPosition = FormStartPosition.Manual; AutoScaleMode = AutoScaleMode.None;
        Font = App.UiFont(9, S);
        Add(new PictureBox { Image = App.LoadIconImage(P(48)), SizeMode = PictureBoxSizeMode.Zoom }, 14, 14, 48, 48);
        Add(new Label { Text = "NumPad " + App.Version, Font = App.UiFont(12, S, FontStyle.Bold), AutoSize = true }, 72, 26, 0, 0);
        Button toggle = Add(new Button { Text = Localizer.Translate(owner.Visible ? "hide" : "show") }, 14, 72, 112, 28);
        toggle.Click += delegate { owner.ToggleKeyboard(); toggle.Text = Localizer.Translate(owner.Visible ? "hide" : "show"); };
        Add(new Button { Text = Localizer.Translate("settings") }, 134, 72, 112, 28).Click += delegate { owner.OpenSettings(); };
        Add(new Label { Text = Localizer.Translate("freeText") }, 14, 110, 232, 32);
        for (int i = 0; i < App.DonateAmounts.Length; i++) {
            int amount = App.DonateAmounts[i];
            Add(new Button { Text = string.Format(Localizer.Translate("donateN"), amount) }, 14 + i % 2 * 120, 144 + i / 2 * 32, 112, 28)
                .Click += delegate { App.OpenUrl(App.DonateLink(amount)); };
        }
        int y = 144 + (App.DonateAmounts.Length + 1) / 2 * 32;
        Add(new LinkLabel { Text = Localizer.Translate("otherLink") }, 14, y + 4, 232, 20).LinkClicked += delegate { App.OpenUrl(App.DonateUrl); };
        Add(new Button { Text = Localizer.Translate("exitApp") }, 14, y + 32, 232, 28).Click += delegate { Close(); owner.ExitApp(); };
        ClientSize = new Size(P(260), P(y + 74));
        Rectangle wa = Screen.PrimaryScreen.WorkingArea;
        Location = new Point(wa.Right - Width, wa.Bottom - Height);
    }

    T Add<T>(T c, int x, int y, int w, int h) where T : Control {
        c.Bounds = new Rectangle(P(x), P(y), P(w), P(h));
        Controls.Add(c);
        return c;
    }
}
