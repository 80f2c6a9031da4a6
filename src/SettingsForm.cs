/*
 * Builds a settings dialog for a NumPadForm. Every control writes its change straight to that
 * owner through its Ui* methods. Build lays out all controls at unscaled coordinates, then
 * multiplies positions and sizes by the scale S. The loading flag is raised while Build or
 * ShowScale assigns values, so that change handlers do not echo those values back to the owner.
 * Build runs again after a language change or a reset, reading owner.Config once more. ShowScale
 * lets outside code move the size slider without causing a new UiSetScale call.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

sealed class SettingsForm : Form
{
    /// <summary>
    /// The owner is both the source of every shown value and the target of every change.
    /// </summary>
    private readonly NumPadForm owner;
    private TrackBar size, opacity;
    private Label sizeVal, opacityVal;
    /// <summary>
    /// While this is true, the handlers only update their own labels or dependent controls.
    /// </summary>
    private bool loading;
    private readonly float S;

    /// <summary>
    /// Scales a design value and rounds it. At S = 1.25, P(14) = 17.5 rounds to 18, and P(340) =
    /// 425.
    /// </summary>
    private int P(int v) { return (int)Math.Round(v * S); }

    public SettingsForm(NumPadForm o, float scale)
    {
        owner = o;
        // A zero or negative scale falls back to 1, so P never shrinks the layout to nothing.
        S = scale <= 0 ? 1f : scale;
        Text = Localizer.Translate("setTitle");
        Icon = App.LoadIcon(new Size(32, 32));
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false; MinimizeBox = false; ShowInTaskbar = true;
        TopMost = true;
        StartPosition = FormStartPosition.CenterScreen;
        Font = App.UiFont(9f, S, FontStyle.Regular);   // един източник: App.UiFont
        AutoScaleMode = AutoScaleMode.None;            // всички контроли ръчно мащабирани → еднакви размери на всяка машина
        Build();
    }

    private void Build()
    {
        loading = true;
        // Build runs again after a language change or a reset, so the previous controls are
        // disposed first; disposing a control also removes it.
        while (Controls.Count > 0) Controls[0].Dispose();
        Text = Localizer.Translate("setTitle");
        // Running vertical cursor in unscaled pixels. Each section moves it down, and its final
        // value sets the client height.
        int y = 14;
        Settings cfg = owner.Config;
        AddLabel(Localizer.Translate("setLayout"), 14, y); y += 20;
        ComboBox lc = new ComboBox();
        lc.DropDownStyle = ComboBoxStyle.DropDownList;
        lc.Bounds = new Rectangle(14, y, 312, 24);
        foreach (string id in Keyboards.Order) lc.Items.Add(Localizer.Translate("lay." + id));
        // A LayoutId missing from Keyboards.Order gives -1, which becomes the first entry.
        lc.SelectedIndex = Math.Max(0, Array.IndexOf(Keyboards.Order, owner.LayoutId));
        lc.SelectedIndexChanged += delegate {
            if (loading) return;
            owner.UiSetKeyboard(Keyboards.Order[lc.SelectedIndex]);
            // показва размера за новата клавиатура
            Timer t = new Timer();
            // A one-shot timer: on its first tick it stops, disposes itself and reads the owner's
            // scale 150 ms after the switch.
            t.Interval = 150;
            t.Tick += delegate { t.Stop(); t.Dispose(); ShowScale(owner.CurrentScale); };
            t.Start();
        };
        Controls.Add(lc);
        y += 36;

        AddLabel(Localizer.Translate("setSize"), 14, y);
        sizeVal = AddLabel("", 276, y);
        sizeVal.TextAlign = ContentAlignment.TopRight;
        sizeVal.AutoSize = false; sizeVal.Width = 50;
        y += 18;
        size = new TrackBar();
        size.Minimum = 50; size.Maximum = 200; size.SmallChange = 5; size.LargeChange = 10;
        size.TickFrequency = 25;
        size.Bounds = new Rectangle(10, y, 320, 40);
        // Clamped because TrackBar throws when Value is outside Minimum..Maximum; for example, 250
        // is shown as 200.
        size.Value = Math.Max(50, Math.Min(200, owner.CurrentScale));
        sizeVal.Text = size.Value + " %";
        // The percentage label is updated even while loading, but the owner is told only for
        // changes made by the user.
        size.ValueChanged += delegate {
            sizeVal.Text = size.Value + " %";
            if (!loading) owner.UiSetScale(size.Value);
        };
        Controls.Add(size);
        y += 44;

        AddLabel(Localizer.Translate("setOpacity"), 14, y);
        opacityVal = AddLabel("", 276, y);
        opacityVal.TextAlign = ContentAlignment.TopRight;
        opacityVal.AutoSize = false; opacityVal.Width = 50;
        y += 18;
        opacity = new TrackBar();
        opacity.Minimum = 50; opacity.Maximum = 100; opacity.SmallChange = 5; opacity.LargeChange = 10;
        opacity.TickFrequency = 10;
        opacity.Bounds = new Rectangle(10, y, 320, 40);
        opacity.Value = cfg.Opacity;
        opacityVal.Text = opacity.Value + " %";
        opacity.ValueChanged += delegate {
            opacityVal.Text = opacity.Value + " %";
            if (!loading) owner.UiSetOpacity(opacity.Value);
        };
        Controls.Add(opacity);
        y += 46;

        CheckBox top = new CheckBox();
        top.Text = Localizer.Translate("setTop"); top.AutoSize = true;
        top.Location = new Point(14, y); top.Checked = cfg.TopMost;
        top.CheckedChanged += delegate { if (!loading) owner.UiSetTopMost(top.Checked); };
        Controls.Add(top);
        y += 26;
        CheckBox auto = new CheckBox();
        auto.Text = Localizer.Translate("autostart"); auto.AutoSize = true;
        auto.Location = new Point(14, y); auto.Checked = App.IsAutoStart();
        auto.CheckedChanged += delegate { if (!loading) App.SetAutoStart(auto.Checked); };
        Controls.Add(auto);
        y += 26;

        CheckBox learn = new CheckBox();
        // learn is created before pred so that pred's handler can capture it. That handler enables
        // or disables learn even during loading.
        CheckBox pred = new CheckBox();
        pred.Text = Localizer.Translate("setPredict"); pred.AutoSize = true;
        pred.Location = new Point(14, y); pred.Checked = cfg.Predict;
        pred.CheckedChanged += delegate { learn.Enabled = pred.Checked; if (!loading) owner.UiSetPredict(pred.Checked); };
        Controls.Add(pred);
        y += 24;
        learn.Text = Localizer.Translate("setLearn"); learn.AutoSize = true;
        learn.Location = new Point(32, y); learn.Checked = cfg.Learn;
        learn.Enabled = cfg.Predict;
        learn.CheckedChanged += delegate { if (!loading) owner.UiSetLearn(learn.Checked); };
        Controls.Add(learn);
        y += 26;
        Button forget = new Button();
        forget.Text = Localizer.Translate("setForget");
        forget.Bounds = new Rectangle(32, y, 200, 26);
        forget.Click += delegate {
            // Only a Yes answer goes on to clear the learned data.
            if (MessageBox.Show(this, Localizer.Translate("setForgetAsk"), "NumPad", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            owner.UiForget();
            MessageBox.Show(this, Localizer.Translate("setForgetDone"), "NumPad", MessageBoxButtons.OK, MessageBoxIcon.Information);
        };
        Controls.Add(forget);
        y += 34;

        // Благодарности: кликът отваря страницата в браузъра.
        string[][] lics = new string[][] {
            new string[] { "FrequencyWords", "https://github.com/hermitdave/FrequencyWords" },
            new string[] { "CC BY-SA 4.0", "https://creativecommons.org/licenses/by-sa/4.0/" },
            new string[] { "Leipzig Corpora Collection", "https://wortschatz.uni-leipzig.de/en/download" },
            new string[] { "CC BY 4.0", "https://creativecommons.org/licenses/by/4.0/" },
        };
        // The translated text is expected to hold placeholders for the four names; a name that
        // does not appear in it simply gets no link.
        string txt = string.Format(Localizer.Translate("setDictSrc"), lics[0][0], lics[1][0], lics[2][0], lics[3][0]);
        LinkLabel leg = new LinkLabel();
        leg.Text = txt;
        leg.AutoSize = false;
        leg.Bounds = new Rectangle(14, y, 312, 32);
        leg.ForeColor = SystemColors.GrayText;
        // This removes the default link that covers the whole text, so only the names below are
        // clickable.
        leg.Links.Clear();
        // Each search starts after the previous match, so the names are linked in the order they
        // appear. A name that is not found does not move the start.
        int from = 0;
        foreach (string[] lk in lics)
        {
            int idx = txt.IndexOf(lk[0], from, StringComparison.Ordinal);
            if (idx < 0) continue;
            // The URL rides along as LinkData and is read back in LinkClicked.
            leg.Links.Add(idx, lk[0].Length, lk[1]);
            from = idx + lk[0].Length;
        }
        leg.LinkClicked += delegate(object s, LinkLabelLinkClickedEventArgs e) { App.OpenUrl((string)e.Link.LinkData); };
        Controls.Add(leg);
        y += 40;

        AddLabel(Localizer.Translate("setLang"), 14, y + 3);
        ComboBox lang = new ComboBox();
        lang.DropDownStyle = ComboBoxStyle.DropDownList;
        lang.Items.Add("Български"); lang.Items.Add("English");
        // Any value other than "en" shows Bulgarian.
        lang.SelectedIndex = cfg.Lang == "en" ? 1 : 0;
        lang.Bounds = new Rectangle(164, y, 162, 24);
        lang.SelectedIndexChanged += delegate {
            if (loading) return;
            owner.UiSetLanguage(lang.SelectedIndex == 1 ? "en" : "bg");
            // формата се изгражда наново на новия език
            BeginInvoke((MethodInvoker)Build);
        };
        Controls.Add(lang);
        y += 40;

        Button cust = new Button();
        cust.Text = Localizer.Translate("customMenu");
        cust.Bounds = new Rectangle(14, y, 312, 28);
        cust.Click += delegate { owner.OpenCustom(); };
        Controls.Add(cust);
        y += 34;
        CheckBox showCustom = new CheckBox();
        showCustom.Text = Localizer.Translate("setShowCustom");
        showCustom.AutoSize = true;
        showCustom.Location = new Point(14, y);
        showCustom.Checked = cfg.ShowCustom;
        showCustom.CheckedChanged += delegate { if (!loading) owner.UiSetShowCustom(showCustom.Checked); };
        Controls.Add(showCustom);
        y += 32;
        Button reset = new Button();
        reset.Text = Localizer.Translate("setReset");
        reset.Bounds = new Rectangle(14, y, 200, 28);
        // After the owner resets, the rebuild is posted and then delayed 200 ms by a one-shot
        // timer. Every control then shows the new values from owner.Config.
        reset.Click += delegate {
            if (MessageBox.Show(this, Localizer.Translate("setResetAsk"), "NumPad", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;
            owner.UiResetDefaults();
            BeginInvoke((MethodInvoker)delegate {
                Timer t = new Timer(); t.Interval = 200;
                t.Tick += delegate { t.Stop(); t.Dispose(); Build(); };
                t.Start();
            });
        };
        Controls.Add(reset);
        Button c = new Button();
        c.Text = Localizer.Translate("setClose");
        c.Bounds = new Rectangle(236, y, 90, 28);
        c.Click += delegate { Close(); };
        Controls.Add(c);
        // Esc closes the form through this button.
        CancelButton = c;
        y += 42;

        // Всички контроли се мащабират; на Label/CheckBox с AutoSize се мести само позицията.
        // Това прави формата с еднакви размери на всяка машина.
        foreach (Control ct in Controls)
        {
            // AutoSize labels and check boxes size themselves from the already scaled Font, so
            // only their position is scaled. At S = 1.5, a 312×24 box at (14,100) becomes 468×36
            // at (21,150).
            bool isAuto = ct.AutoSize && (ct is Label || ct is CheckBox);
            Rectangle b = ct.Bounds;
            ct.Location = new Point(P(b.X), P(b.Y));
            if (!isAuto) ct.Size = new Size(P(b.Width), P(b.Height));
        }
        // The unscaled width of 340 covers controls that reach x = 330.
        ClientSize = new Size(P(340), P(y));
        loading = false;
    }

    /// <summary>
    /// The label is added to Controls here, so the scaling loop in Build also moves it; it is
    /// returned for callers that adjust its alignment or width.
    /// </summary>
    private Label AddLabel(string text, int x, int y)
    {
        Label l = new Label();
        l.Text = text;
        l.AutoSize = true;
        l.Location = new Point(x, y);
        Controls.Add(l);
        return l;
    }

    public void ShowScale(int pct)
    {
        // Calls that come before the first Build, or after the form is closed, are ignored.
        // Raising loading stops the value change from calling UiSetScale again.
        if (size == null || IsDisposed) return;
        loading = true;
        size.Value = Math.Max(50, Math.Min(200, pct));
        sizeVal.Text = size.Value + " %";
        loading = false;
    }
}
