/*
 * Tests that drive NumPadForm through its keys for each keyboard type, for the qwerty modifiers
 * and language switch, for the size and place kept per keyboard, and for the settings window. Each
 * test clicks keys found by caption or by their KeyDef. It then compares what Sent returns with
 * sequences built from Press, Chars, Down and Up.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;

public class KeyboardTests : ProgramTest {
    [Fact]
    public void EachKeyboardTypeTypesItsKeys() {
        NumPadForm f = Start();
        // Each case is a keyboard id, the caption of one of its keys and the input that key should
        // give; "Num ." sends 110, the keypad decimal.
        var cases = new[] {
            new[] { "digits", "7", Press('7') },
            new[] { "numpad", "Num .", Press(110) },
            new[] { "account", "000", Chars("000") },
            new[] { "excel", "F2", Press(VK.F1 + 1) },
            new[] { "qwerty", "я", Chars("я") },
            new[] { "nav", "PgDn", Press(VK.NEXT) },
            new[] { "fn", "F12", Press(VK.F1 + 11) },
            new[] { "media", "► ||\nPlay/Pause", Press(VK.MEDIA_PLAY_PAUSE) },
            new[] { "symbols", "€", Chars("€") },
        };
        foreach (string[] c in cases) {
            f.UiSetKeyboard(c[0]);
            Click(Key(f, c[1]));
            Assert.Equal(c[2], Sent());
        }
        // The cases must follow Keyboards.Order, so a type added there also needs a case here.
        Assert.Equal(Keyboards.Order, cases.Select(c => c[0]));
    }

    [Fact]
    public void ShiftCapsCtrlAndLanguageChangeWhatACharKeyTypes() {
        NumPadForm f = Start();
        // Q's Char key shows a Cyrillic letter until the Lang key switches to English.
        NoFocusButton q = Key(f, k => k.Vk == 'Q');
        Click(Key(f, k => k.Vk == VK.LSHIFT));
        Assert.Equal("Я", q.Text);
        Click(q);
        Assert.Equal(Chars("Я"), Sent());
        Assert.Equal("я", q.Text);   // Shift holds for one key only

        NoFocusButton caps = Key(f, k => k.Kind == KeyKind.Caps);
        // Caps sends CAPITAL itself and, while on, makes letters type as capitals; digits are
        // unchanged.
        Click(caps);
        Assert.Equal(Press(VK.CAPITAL), Sent());
        Click(q);
        Click(caps);
        Click(Key(f, k => k.Vk == '1'));
        Assert.Equal(Chars("Я") + Press(VK.CAPITAL) + Chars("1"), Sent());

        // With Ctrl latched a Bulgarian letter sends its US key, so the shortcut works.
        Click(Key(f, k => k.Vk == VK.LCONTROL));
        Click(Key(f, k => k.Vk == 'C'));
        Assert.Equal(Down(VK.LCONTROL) + Press('C') + Up(VK.LCONTROL), Sent());
        // Latched modifiers go down in a fixed order, Shift before Ctrl, whatever order they were
        // clicked in, and come up in reverse.
        Click(Key(f, k => k.Vk == VK.LCONTROL));
        Click(Key(f, k => k.Vk == VK.LSHIFT));
        Click(Key(f, k => k.Vk == '1'));
        Assert.Equal(Down(VK.LSHIFT) + Down(VK.LCONTROL) + Press('1') + Up(VK.LCONTROL) + Up(VK.LSHIFT), Sent());

        Click(Key(f, k => k.Kind == KeyKind.Lang));
        Click(q);
        Assert.Equal(Chars("q"), Sent());
        // The language choice is saved at once.
        Assert.Equal("en", Settings.Load().QwertyLang);
    }

    [Fact]
    public void EachKeyboardKeepsItsPlaceAndSizeAcrossRestarts() {
        NumPadForm f = Start();
        f.Config.Custom[0] = new CustomButton { Label = "Hi", Active = true };
        f.UiSetKeyboard("nav");
        f.UiSetScale(150);
        f.Location = new Point(40, 50);
        Size nav = f.ClientSize;
        f.UiSetKeyboard("fn");
        // Switching to fn changes the client size, so sizes are kept per keyboard.
        Assert.NotEqual(nav, f.ClientSize);

        // A second start reads the saved settings and reopens the last keyboard.
        NumPadForm g = Start();
        Assert.Equal("fn", g.LayoutId);
        g.UiSetKeyboard("nav");
        Assert.Equal(nav, g.ClientSize);
        Assert.Equal(new Point(40, 50), g.Location);
        Assert.Equal(150, g.CurrentScale);

        // Resetting drops the chosen layout and the per-keyboard entries but keeps the custom
        // buttons.
        g.UiResetDefaults();
        Settings s = Settings.Load();
        Assert.Equal("qwerty", s.Layout);
        Assert.False(s.Layouts.ContainsKey("nav"));
        Assert.Equal("Hi", s.Custom[0].Label);
    }

    [Fact]
    public void SettingsWindowOpensFromTheSettingsKeyAndActsOnTheKeyboard() {
        NumPadForm f = Start();
        Click(Key(f, k => k.Text == "settings"));
        SettingsForm w = Open<SettingsForm>();
        // The settings key brings back the open window rather than opening a second.
        Click(Key(f, k => k.Text == "settings"));
        Assert.Same(w, Open<SettingsForm>());

        TrackBar[] bars = w.Controls.OfType<TrackBar>().ToArray();
        // The first bar sets scale and the second opacity in percent, so 70 gives 0.7.
        bars[0].Value = 120;
        Assert.Equal(120, f.CurrentScale);
        bars[1].Value = 70;
        Assert.Equal(0.7, f.Opacity, 2);
        w.Controls.OfType<CheckBox>().First().Checked = false;
        Assert.False(f.TopMost);
        ComboBox[] boxes = w.Controls.OfType<ComboBox>().ToArray();
        // The second box picks the language, index 0 giving Bulgarian captions; the first picks
        // the keyboard by its Order index, 1 being numpad.
        boxes[1].SelectedIndex = 0;
        Assert.Equal("Интервал", Key(f, k => k.Vk == VK.SPACE).Text);
        boxes[0].SelectedIndex = 1;
        Assert.Equal("numpad", f.LayoutId);

        Settings s = Settings.Load();
        Assert.Equal(new object[] { "numpad", 70, false, "bg" }, new object[] { s.Layout, s.Opacity, s.TopMost, s.Lang });
        // Scale is stored under the keyboard shown when it changed.
        Assert.Equal(120, s.Layouts["qwerty"].Scale);
    }
}
