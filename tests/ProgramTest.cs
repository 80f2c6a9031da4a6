using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

// The tests share the process's environment and the stand-in's key state, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

// Each test starts with empty settings and install folders, and reads what the user32 stand-in was sent.
public abstract class ProgramTest : IDisposable {
    protected readonly string Home = Path.Combine(Path.GetTempPath(), "numpad-test-" + Guid.NewGuid().ToString("N"));

    protected ProgramTest() {
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Home, "config"));
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Home, "data"));
        Environment.SetEnvironmentVariable("USER32_LOG", Path.Combine(Home, "user32.log"));
        Directory.CreateDirectory(Home);
        Localizer.Lang = "en";
        Predictor.Forget();
    }

    public void Dispose() {
        // The keyboards end as the program does, their tray icons and the show event's wait with them.
        foreach (NumPadForm f in started) if (!f.IsDisposed) f.ExitApp();
        foreach (Form f in Application.OpenForms.Cast<Form>().ToArray()) f.Dispose();
        try { Directory.Delete(Home, true); } catch {}
    }

    static readonly System.Collections.Generic.List<NumPadForm> started = new System.Collections.Generic.List<NumPadForm>();

    // The keyboard window as Program.Main makes it.
    internal static NumPadForm Start(bool tray = false, string layout = null, EventWaitHandle show = null) {
        NumPadForm f = new NumPadForm(tray, show ?? new EventWaitHandle(false, EventResetMode.AutoReset), Settings.Load(), layout);
        started.Add(f);
        return f;
    }

    // The key events sent since the last call.
    protected string Sent() {
        string path = Environment.GetEnvironmentVariable("USER32_LOG");
        if (!File.Exists(path)) return "";
        string s = File.ReadAllText(path);
        File.Delete(path);
        return s;
    }
    protected static string Down(int vk) { return string.Format("SendInput key 0x{0:X2} down\n", vk); }
    protected static string Up(int vk) { return string.Format("SendInput key 0x{0:X2} up\n", vk); }
    protected static string Press(int vk) { return Down(vk) + Up(vk); }
    protected static string Chars(string s) {
        return string.Concat(s.Select(c => string.Format("SendInput char '{0}' down\nSendInput char '{0}' up\n", c)));
    }

    internal static NoFocusButton Key(Control form, Func<KeyDef, bool> which) {
        return form.Controls.OfType<NoFocusButton>().First(b => b.Tag is KeyDef && which((KeyDef)b.Tag));
    }
    internal static NoFocusButton Key(Control form, string caption) {
        return form.Controls.OfType<NoFocusButton>().First(b => b.Text == caption);
    }
    internal static T Open<T>() where T : Form { return Application.OpenForms.OfType<T>().Single(); }

    // A click as the mouse gives it: the keys are not selectable, so PerformClick would not click them.
    protected static void Click(Control c) {
        typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { EventArgs.Empty });
    }

    // Answers the modal windows that open next, in turn: a message box with a DialogResult,
    // a file dialog with a path.
    protected static void Answer(params object[] answers) {
        int next = 0;
        Form last = null;
        var t = new System.Windows.Forms.Timer { Interval = 50 };
        t.Tick += delegate {
            Form box = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal);
            if (box == null || box == last) return;
            last = box;
            object a = answers[next++];
            if (next == answers.Length) { t.Stop(); t.Dispose(); }
            if (a is DialogResult) { box.DialogResult = (DialogResult)a; return; }
            All(box).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = (string)a;
            ((Button)box.AcceptButton).PerformClick();
        };
        t.Start();
    }
    static System.Collections.Generic.IEnumerable<Control> All(Control c) {
        return c.Controls.Cast<Control>().SelectMany(k => new[] { k }.Concat(All(k)));
    }
}
