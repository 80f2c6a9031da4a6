/*
 * Shows a read-only text box that records the next non-modifier key pressed in it, together with
 * the modifiers held down, and shows that combination as text. ProcessCmdKey turns each key-down
 * into a key code and a modifier mask, then hands both to SetKey. SetKey stores the pair, writes
 * the text through KeyNames.Combo and raises KeyChanged. A cue text can be set at any time; it
 * reaches the native control only once its handle exists.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

// Поле за клавиш: хваща натиснатата комбинация
class KeyCaptureBox : TextBox
{
    public int Vk;
    public int Mods;
    public event EventHandler KeyChanged;
    private string cue = "";
    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SendMessage(IntPtr h, int msg, IntPtr w, string l);

    public KeyCaptureBox()
    {
        ReadOnly = true;
        BackColor = SystemColors.Window;
        ShortcutsEnabled = false;
    }

    /// <summary>
    /// Null is stored as an empty cue; the value is also pushed to the native control right away if
    /// it already exists.
    /// </summary>
    public string Cue { set { cue = value ?? ""; ApplyCue(); } }
    private void ApplyCue() { if (IsHandleCreated) SendMessage(Handle, 0x1501, (IntPtr)1, cue); }
    /// <summary>
    /// A cue set before the handle existed is applied here, once the native control has been
    /// created.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e) { base.OnHandleCreated(e); ApplyCue(); }

    public void SetKey(int vk, int mods)
    {
        Vk = vk; Mods = mods;
        Text = KeyNames.Combo(vk, mods);
        if (KeyChanged != null) KeyChanged(this, EventArgs.Empty);
    }

    /// <summary>
    /// Treating every key as input keeps keys such as Tab, Enter and the arrows from being taken
    /// for dialog navigation.
    /// </summary>
    protected override bool IsInputKey(Keys keyData) { return true; }

    protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
    {
        // Only WM_KEYDOWN and WM_SYSKEYDOWN are captured; WM_SYSKEYDOWN carries combinations held
        // with Alt.
        if (msg.Msg != 0x100 && msg.Msg != 0x104) return base.ProcessCmdKey(ref msg, keyData);
        Keys k = keyData & Keys.KeyCode;
        // A modifier pressed alone is swallowed without changing the stored key, so the box waits
        // for the main key of the combination.
        if (k == Keys.ShiftKey || k == Keys.ControlKey || k == Keys.Menu
            || k == Keys.LShiftKey || k == Keys.RShiftKey || k == Keys.LControlKey || k == Keys.RControlKey
            || k == Keys.LMenu || k == Keys.RMenu || k == Keys.LWin || k == Keys.RWin || k == Keys.None) return true;
        // Mask bits are Shift 1, Ctrl 2, Alt 4, Win 8. For example, Ctrl+Shift+A gives k = A (65)
        // and m = 3.
        int m = 0;
        if ((keyData & Keys.Control) != 0) m |= 2;
        if ((keyData & Keys.Shift) != 0) m |= 1;
        if ((keyData & Keys.Alt) != 0) m |= 4;
        // Win is not part of keyData, so both Win keys are polled; a negative state is read as
        // held down.
        if (KeyLayouts.GetKeyState(0x5B) < 0 || KeyLayouts.GetKeyState(0x5C) < 0) m |= 8;
        SetKey((int)k, m);
        // Returning true marks the key as handled, so the form does not act on the keystroke.
        return true;
    }
}
