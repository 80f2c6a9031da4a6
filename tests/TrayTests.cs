/*
 * Tests for the tray icon menu, the tray panel, the hide tip and the startup switches. Icon reads
 * the form's private trayIcon field by reflection. Menu runs the menu's opening handler so its
 * items reflect current state, as they would for the user. Pump runs the message loop until a
 * condition holds, for work that ends asynchronously, such as opening a link.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

public class TrayTests : ProgramTest {
    static NotifyIcon Icon(NumPadForm f) {
        return (NotifyIcon)typeof(NumPadForm).GetField("trayIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);
    }
    // The tray menu's items as they are when it opens.
    static ToolStripItem[] Menu(NumPadForm f) {
        ContextMenuStrip m = Icon(f).ContextMenuStrip;
        // OnOpening is protected, so it is invoked by reflection; hidden or shown state and check
        // marks appear only after it runs.
        typeof(ToolStripDropDown).GetMethod("OnOpening", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(m, new object[] { new CancelEventArgs() });
        return m.Items.Cast<ToolStripItem>().ToArray();
    }
    static void Pump(Func<bool> until) {
        // At most 200 rounds of 10 ms, about two seconds; on timeout it returns quietly and the
        // assertions that follow report the failure.
        for (int i = 0; i < 200 && !until(); i++) { Application.DoEvents(); Thread.Sleep(10); }
    }
    // Process.Start on an address first looks along PATH for a program of that name, so one that
    // records its own name stands in for the browser. The later ones come first on PATH.
    string Browser(params string[] urls) {
        string log = Path.Combine(Home, "opened.txt"), path = Environment.GetEnvironmentVariable("PATH");
        for (int i = 0; i < urls.Length; i++) {
            // Slashes in the address become folders, so an address a//b/c becomes browserN/a/b/c.
            string dir = Path.Combine(Home, "browser" + i), file = dir + "/" + urls[i].Replace("//", "/");
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // The script appends $0, the path it was run by, to the log; the test later cuts each
            // line at "https:" to recover the address.
            File.WriteAllText(file, "#!/bin/sh\necho \"$0\" >> " + log + "\n");
            System.Diagnostics.Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
            path = dir + ":" + path;
        }
        Environment.SetEnvironmentVariable("PATH", path);
        return log;
    }

    [Fact]
    public void TheMenuActsOnTheKeyboardAndExitSaves() {
        NumPadForm f = Start();
        f.Show();
        ToolStripItem[] m = Menu(f);
        Assert.Equal(new[] { "Hide keyboard", "Settings...", "Keyboard type", "Start with Windows", "Panel...", "Support NumPad", "Exit" }, m.Select(i => i.Text));
        m[0].PerformClick();
        Assert.False(f.Visible);
        Assert.Equal("Show keyboard", Menu(f)[0].Text);
        Menu(f)[0].PerformClick();
        Assert.True(f.Visible);
        Menu(f)[1].PerformClick();
        Open<SettingsForm>();
        ((ToolStripMenuItem)Menu(f)[2]).DropDownItems[5].PerformClick();
        Assert.Equal("nav", f.LayoutId);
        Assert.True(((ToolStripMenuItem)((ToolStripMenuItem)Menu(f)[2]).DropDownItems[5]).Checked);
        bool auto = App.IsAutoStart();
        Menu(f)[3].PerformClick();
        Assert.Equal(!auto, App.IsAutoStart());
        Assert.Equal(!auto, ((ToolStripMenuItem)Menu(f)[3]).Checked);
        // Autostart goes back to its earlier state.
        App.SetAutoStart(auto);
        Menu(f)[4].PerformClick();
        Open<TrayPanel>();
        f.UiSetLanguage("bg");
        // The menu text follows the language the next time it opens.
        Assert.Equal("Изход", Menu(f)[6].Text);

        f.UiSetKeyboard("qwerty");
        Click(Key(f, k => k.Vk == 'A'));
        Click(Key(f, k => k.Vk == 'S'));
        Click(Key(f, k => k.Vk == VK.SPACE));
        Menu(f)[6].PerformClick();
        Assert.True(f.IsDisposed);
        Assert.False(Icon(f).Visible);
        Assert.Equal("bg", Settings.Load().Lang);
        // Exit saves settings and learned words; A and S type "ас" in Bulgarian, learned once when
        // Space finishes it.
        Assert.Equal("ас\t1", File.ReadAllText(Path.Combine(App.DataDir, "learned_bg.txt")).Trim());
    }

    [Fact]
    public void TheDonateItemsAndPanelButtonsOpenTheirAddresses() {
        // One link per donation amount, plus the plain donation address.
        string[] urls = App.DonateAmounts.Select(App.DonateLink).Concat(new[] { App.DonateUrl }).ToArray();
        string log = Browser(urls);
        NumPadForm f = Start();
        foreach (ToolStripItem i in ((ToolStripMenuItem)Menu(f)[5]).DropDownItems) i.PerformClick();
        Pump(() => File.Exists(log) && File.ReadAllLines(log).Length == urls.Length);
        // Links open asynchronously, so both lists are sorted before comparing.
        Assert.Equal(urls.OrderBy(u => u), File.ReadAllLines(log).Select(l => l.Substring(l.IndexOf("https:"))).OrderBy(u => u));

        File.Delete(log);
        f.ShowPanel();
        TrayPanel p = Open<TrayPanel>();
        Button[] buttons = p.Controls.OfType<Button>().ToArray();
        // buttons[3] is the 5 € donation used below.
        Assert.Equal(new[] { "Show keyboard", "Settings...", "Donate 2 €", "Donate 5 €", "Donate 10 €", "Donate 20 €", "Exit NumPad" }, buttons.Select(b => b.Text));
        buttons[0].PerformClick();
        Assert.True(f.Visible);
        Assert.Equal("Hide keyboard", buttons[0].Text);
        buttons[1].PerformClick();
        Open<SettingsForm>();
        buttons[3].PerformClick();
        Pump(() => File.Exists(log));
        Assert.EndsWith(App.DonateLink(5), File.ReadAllText(log).Trim());
        buttons[6].PerformClick();
        // Exit from the panel closes both the panel and the keyboard.
        Assert.True(f.IsDisposed && p.IsDisposed);
    }

    [Fact]
    public void TheTipShowsOnTheFirstHideOnly() {
        NumPadForm f = Start();
        f.Show();
        // Closing only hides the form and records the tip as shown, which the next start reads.
        f.Close();
        Assert.False(f.Visible);
        Assert.False(f.IsDisposed);
        Assert.True(Settings.Load().TipShown);
        Assert.True(Start().Config.TipShown);
    }

    [Fact]
    public void TheSwitchesAndTheShowEventStartTheKeyboardAsTheySay() {
        var show = new EventWaitHandle(false, EventResetMode.AutoReset);
        // Starts hidden on nav, with the wait handle as the show event.
        NumPadForm f = Start(true, "nav", show);
        f.OpenSettingsOnStart = true;
        f.Show();
        // Show has no effect while the form starts hidden.
        Assert.False(f.Visible);
        Assert.Equal("nav", f.LayoutId);
        Pump(() => Application.OpenForms.OfType<SettingsForm>().Any());
        Open<SettingsForm>();
        // Setting the event shows the form.
        show.Set();
        Pump(() => f.Visible);
        Assert.True(f.Visible);
        // An unknown keyboard switch falls back to qwerty.
        Assert.Equal("qwerty", Start(false, "nope").LayoutId);
    }
}
