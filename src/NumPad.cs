/*
 * Holds the program's constants, per-user paths, icon loading, registry auto-start and the
 * two-language string table, plus the settings model that is kept as JSON in the user's roaming
 * application data. Settings.Load deserializes that file and falls back to defaults when it is
 * missing or unreadable. It then clamps language, opacity and layout, and pads or trims the custom
 * buttons through NormalizeCustom and CustomButton.Normalized. Localizer.Lang selects which column
 * of the string table Translate returns, and App.OpenUrl uses Translate for its error text.
 * Settings.Save writes a temporary file first, so a failure while writing the text leaves the
 * existing settings file untouched.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using Microsoft.Win32;

static class App {
    public const string Version = "2.4.1";

    // Number of custom button slots; Settings.NormalizeCustom() pads/trims the
    // saved list to this length.
    public const int CustomCount = 8;

    /// <summary>
    /// Longest label kept: Normalized trims a label, then cuts it to this many characters.
    /// </summary>
    public const int CustomLabelMax = 15;

    public const string Publisher = "LanviTix";
    public const string DonateUrl = "https://paypal.me/alvavex";
    /// <summary>
    /// Path under HKEY_CURRENT_USER; Settings.Load only reads an older flag from it.
    /// </summary>
    public const string SettingsKey = @"Software\NumPad";
    /// <summary>
    /// Per-user Run key; RunValue is the value name written there, and it also names the data
    /// folder.
    /// </summary>
    public const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run";
    public const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\NumPad";
    public const string RunValue = "NumPad";

    // English on any machine whose interface language is not Bulgarian.
    public static string DefaultLang {
        get {
            try {
                // Compares the two-letter ISO code of the current UI culture, so every Bulgarian
                // culture variant maps to "bg".
                return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "bg" ? "bg" : "en";
            } catch {
                // If the culture cannot be read, the fallback is Bulgarian.
                return "bg";
            }
        }
    }

    /// <summary>
    /// Per-user install location under local application data; OldInstallDir gives the earlier
    /// location.
    /// </summary>
    public static string InstallDir {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs\LanviTix\NumPad"); }
    }
    public static string InstalledExe {
        get { return Path.Combine(InstallDir, "NumPad.exe"); }
    }
    public static string OldInstallDir {   // where earlier versions put the program
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), @"Programs\NumPad"); }
    }
    public static string OldInstalledExe {
        get { return Path.Combine(OldInstallDir, "NumPad.exe"); }
    }
    public static string ShortcutPath {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), @"NumPad.lnk"); }
    }
    public static string DesktopShortcutPath {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), @"NumPad.lnk"); }
    }
    /// <summary>
    /// Roaming application data plus RunValue; settings.json is stored here.
    /// </summary>
    public static string DataDir {
        get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), RunValue); }
    }

    /// <summary>
    /// Reads the embedded "NumPad.ico" resource at the requested size; a missing resource or any
    /// load error gives the stock application icon instead.
    /// </summary>
    public static Icon LoadIcon(Size size) {
        try {
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("NumPad.ico")) {
                if (s != null) return new Icon(s, size);
            }
        } catch {}
        return SystemIcons.Application;
    }

    // One picture from the multi-resolution icon, at the size that will show it:
    // the smallest entry that is not smaller than what is asked for, else the
    // largest there is.
    public static Image LoadIconImage(int px) {
        try {
            byte[] all;
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("NumPad.ico"))
            using (MemoryStream ms = new MemoryStream()) { s.CopyTo(ms); all = ms.ToArray(); }

            // ICO layout: the image count is at byte 4, and 16-byte directory entries start at
            // byte 6; an entry's first byte is its width, where 0 stands for 256.
            int n = BitConverter.ToUInt16(all, 4), best = -1, bestW = 0;
            for (int i = 0; i < n; i++) {
                int w = all[6 + 16*i] == 0 ? 256 : all[6 + 16*i];
                // Example with px 24 and entries 16, 32, 48: 16 is taken first; since 16 < 24, the
                // larger 32 replaces it; 32 is now at least 24, and 48 is not smaller than 32, so
                // 32 stays.
                if (best < 0 || (bestW < px ? w > bestW : (w >= px && w < bestW))) { best = i; bestW = w; }
            }
            // Bytes 8 and 12 of the chosen entry hold the length and offset of its image data;
            // that slice of the file is decoded on its own.
            int len = (int)BitConverter.ToUInt32(all, 6 + 16*best + 8);
            int off = (int)BitConverter.ToUInt32(all, 6 + 16*best + 12);
            return new Bitmap(new MemoryStream(all, off, len));
        } catch {
            // Any failure lands here, such as a missing resource, no entries, or undecodable data,
            // and yields a 32x32 bitmap of LoadIcon's icon.
            return LoadIcon(new Size(32, 32)).ToBitmap();
        }
    }

    /// <summary>
    /// Starting a URL hands it to the shell's default handler; a failure shows the localized
    /// message with the exception text, titled with RunValue.
    /// </summary>
    public static void OpenUrl(string url) {
        try { Process.Start(url); }
        catch (Exception ex) { MessageBox.Show(Localizer.Translate("browserFail") + "\n" + ex.Message, RunValue); }
    }

    // The UI font, given in points and a scale factor, created in pixels.
    public static Font UiFont(float pt, float scale, FontStyle style = FontStyle.Regular) {
        // Points become pixels at 96 per 72, then the scale is applied: 9 pt at scale 1.5 is 9 ×
        // 96 / 72 × 1.5 = 18 px.
        return new Font("Segoe UI", pt * 96.0f / 72.0f * scale, style, GraphicsUnit.Pixel);
    }

    public static string DonateLink(int amount) {
        // The amount is appended as a path segment, so DonateLink(5) ends in "/5EUR".
        return DonateUrl + "/" + amount + "EUR";
    }

    /// <summary>
    /// Only the presence of the value is checked, not the path it holds; any registry error reads
    /// as off.
    /// </summary>
    public static bool IsAutoStart() {
        try {
            using (RegistryKey k = Registry.CurrentUser.OpenSubKey(RunKey))
                return k != null && k.GetValue(RunValue) != null;
        } catch { return false; }
    }
    public static void SetAutoStart(bool on) {
        try {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RunKey)) {
                // The executable path is quoted so spaces survive, and --tray is passed as the
                // argument; removal tolerates a missing value, and all errors are ignored.
                if (on) k.SetValue(RunValue, "\"" + Application.ExecutablePath + "\" --tray");
                else k.DeleteValue(RunValue, false);
            }
        } catch {}
    }

    /// <summary>
    /// Euro amounts in the same units DonateLink appends.
    /// </summary>
    public static readonly int[] DonateAmounts = new int[] { 2, 5, 10, 20 };
}

// Interface strings, Bulgarian or English.
static class Localizer {
    /// <summary>
    /// Only "en" selects English; any other value gives Bulgarian.
    /// </summary>
    public static string Lang = "bg";

    /// <summary>
    /// Maps each key to a pair: index 0 is Bulgarian, index 1 is English.
    /// </summary>
    static readonly Dictionary<string, string[]> S = new Dictionary<string, string[]>();
    static Localizer() {
        S["show"] = new string[] { "Покажи клавиатурата", "Show keyboard" };
        S["hide"] = new string[] { "Скрий клавиатурата", "Hide keyboard" };
        S["settings"] = new string[] { "Настройки...", "Settings..." };
        S["layoutMenu"] = new string[] { "Вид клавиатура", "Keyboard type" };
        S["autostart"] = new string[] { "Стартирай с Windows", "Start with Windows" };
        S["panel"] = new string[] { "Табло...", "Panel..." };
        S["support"] = new string[] { "Подкрепи NumPad", "Support NumPad" };
        // Translate returns placeholder entries such as this one unformatted, so the caller must
        // fill {0} itself.
        S["donateN"] = new string[] { "Дари {0} €", "Donate {0} €" };
        S["otherSum"] = new string[] { "Друга сума...", "Other amount..." };
        S["exit"] = new string[] { "Изход", "Exit" };
        S["exitApp"] = new string[] { "Изход от NumPad", "Exit NumPad" };
        S["freeText"] = new string[] { "Безплатна е. Почерпи кафе чрез PayPal.", "It's free. Buy me a coffee via PayPal." };
        S["otherLink"] = new string[] { "Друга сума  →  paypal.me/alvavex", "Other amount  →  paypal.me/alvavex" };
        S["tipTitle"] = new string[] { "NumPad е в трея", "NumPad is in the tray" };
        S["tipText"] = new string[] { "Ляв клик върху иконата - табло. Десен бутон - меню и настройки.", "Left-click the icon for the panel. Right-click for the menu and settings." };
        S["browserFail"] = new string[] { "Не успях да отворя браузъра:", "Could not open the browser:" };

        // Settings window
        S["setTitle"]    = new string[] { "Настройки на NumPad", "NumPad settings" };
        S["setLayout"]   = new string[] { "Вид клавиатура:", "Keyboard type:" };
        S["setSize"]     = new string[] { "Размер:", "Size:" };
        S["setOpacity"]  = new string[] { "Прозрачност (видимост):", "Opacity:" };
        S["setTop"]      = new string[] { "Винаги отгоре", "Always on top" };
        S["setLang"]     = new string[] { "Език на интерфейса:", "Interface language:" };
        S["setReset"]    = new string[] { "Възстанови по подразбиране", "Restore defaults" };
        S["setPredict"]  = new string[] { "Предвиждане на текст (Стандартна клавиатура)", "Text prediction (Standard keyboard)" };
        S["setLearn"]    = new string[] { "Учи думите, които пиша", "Learn the words I type" };
        S["setForget"]   = new string[] { "Изтрий научените думи", "Delete learned words" };
        S["setForgetAsk"] = new string[] { "Да изтрия ли всички думи, научени от писането ти?", "Delete all words learned from your typing?" };
        S["setForgetDone"] = new string[] { "Научените думи са изтрити.", "The learned words have been deleted." };
        S["setDictSrc"]  = new string[] { "Речници: {0} (субтитри, {1}) и {2} (новини и Уикипедия, {3})",
                                          "Dictionaries: {0} (subtitles, {1}) and {2} (news and Wikipedia, {3})" };
        S["setClose"]    = new string[] { "Затвори", "Close" };
        S["setResetAsk"] = new string[] { "Да върна ли всички настройки, размери и позиции по подразбиране?",
                                          "Reset all settings, sizes and positions to their defaults?" };

        S["settingsTip"] = new string[] { "Настройки", "Settings" };
        S["layoutTip"] = new string[] { "Смени вида клавиатура", "Change keyboard type" };

        // Custom buttons
        S["customMenu"]   = new string[] { "Настрой бутоните...", "Customize buttons..." };
        S["setShowCustom"] = new string[] { "Покажи бутоните по избор", "Show custom buttons" };
        S["cTitle"]   = new string[] { "Бутони по избор", "Custom buttons" };
        S["cIntro"]   = new string[] { "До 8 бутона по избор. На клавиатурата се показват само активните.",
                                       "Up to 8 custom buttons. Only the active ones appear on the keyboard." };
        S["cActive"]  = new string[] { "Активен", "Active" };
        S["cLabel"]   = new string[] { "Надпис", "Label" };
        S["cType"]    = new string[] { "Тип", "Type" };
        S["cAction"]  = new string[] { "Текст (или клавиш)", "Text (or key)" };
        S["cKey"]     = new string[] { "Клавиш", "Key" };
        S["cText"]    = new string[] { "Текст", "Text" };
        S["cSave"]    = new string[] { "Запази", "Save" };
        S["cClear"]   = new string[] { "Изчисти", "Clear" };
        S["cPress"]   = new string[] { "щракни и натисни клавиш", "click, then press a key" };
        S["cTextCue"] = new string[] { "празно = изпраща надписа", "empty = sends the label" };
        S["cPick"]    = new string[] { "Избери клавиш от списък", "Pick a key from a list" };
        S["cNeedBoth"] = new string[] { "За да е активен, въведи надпис и действие.", "To activate it, enter a label and an action." };
        S["cNeedLabel"] = new string[] { "За да е активен, въведи надпис.", "To activate it, enter a label." };
        S["cNeedKey"] = new string[] { "За да е активен, избери клавиш.", "To activate it, choose a key." };
        S["cNeedText"] = new string[] { "За да е активен, въведи текст.", "To activate it, enter the text." };
        S["cHint"]    = new string[] { "Текст: бутонът изпраща надписа си. Ако искаш друго (по-дълго, напр. имейл), напиши го в широкото поле.\nКлавиш: смени „Тип“ на „Клавиш“, щракни в полето и натисни клавиша (напр. Ctrl+C) или избери от ▾.",
                                       "Text: the button sends its label. For something else (longer, e.g. an e-mail) type it in the wide field.\nKey: switch \"Type\" to \"Key\", click the field and press the key (e.g. Ctrl+C) or pick from ▾." };
        S["pkKeys"]   = new string[] { "Клавиши", "Keys" };
        S["pkNum"]    = new string[] { "Цифров блок", "Numeric keypad" };
        S["pkCombo"]  = new string[] { "Комбинации", "Shortcuts" };
        S["cExport"]  = new string[] { "Запази във файл...", "Save to file..." };
        S["cImport"]  = new string[] { "Зареди от файл...", "Load from file..." };
        S["cExportTip"] = new string[] { "Запазва бутоните по избор във файл - за резервно копие или за друг компютър.",
                                         "Saves the custom buttons to a file - as a backup or for another computer." };
        S["cImportTip"] = new string[] { "Зарежда бутони по избор от файл, запазен с „Запази във файл“.",
                                         "Loads custom buttons from a file saved with \"Save to file\"." };
        S["cFilter"]   = new string[] { "Бутони на NumPad (*.json)|*.json|Всички файлове (*.*)|*.*",
                                        "NumPad buttons (*.json)|*.json|All files (*.*)|*.*" };
        S["cExported"] = new string[] { "Бутоните са запазени в:\n{0}", "The buttons were saved to:\n{0}" };
        S["cImportAsk"] = new string[] { "Да заменя ли сегашните бутони по избор с тези от файла?",
                                         "Replace the current custom buttons with the ones from the file?" };
        S["cImportBad"] = new string[] { "Файлът не съдържа бутони на NumPad.", "The file does not contain NumPad buttons." };
        S["cFileFail"] = new string[] { "Не успях да прочета/запиша файла:", "Could not read/write the file:" };
        S["unKeepAsk"] = new string[] { "Да изтрия ли и твоите настройки (бутоните по избор, научените думи)?\n\nНе – остават на компютъра и ще се върнат, ако инсталираш NumPad отново.",
                                        "Also delete your settings (custom buttons, learned words)?\n\nNo – they stay on this computer and come back if you install NumPad again." };
        S["cUnsaved"] = new string[] { "Има незапазени промени. Да ги запазя ли?", "There are unsaved changes. Save them?" };

        // Layout names, for the tray menu and the settings window.
        S["lay.digits"]  = new string[] { "Цифри + Enter", "Digits + Enter" };
        S["lay.numpad"]  = new string[] { "Цифров блок", "Numeric keypad" };
        S["lay.account"] = new string[] { "Счетоводна", "Accounting" };
        S["lay.excel"]   = new string[] { "Excel / таблици", "Excel / spreadsheets" };
        S["lay.qwerty"]  = new string[] { "Стандартна (QWERTY, БГ/EN)", "Standard (QWERTY, BG/EN)" };
        S["lay.nav"]     = new string[] { "Навигация", "Navigation" };
        S["lay.fn"]      = new string[] { "Функционални", "Function keys" };
        S["lay.media"]   = new string[] { "Мултимедия", "Media" };
        S["lay.symbols"] = new string[] { "Символи", "Symbols" };

        // Key captions that carry words.
        S["k.space"]   = new string[] { "Интервал", "Space" };
        S["k.prev"]    = new string[] { "|◄◄\nПредишно", "|◄◄\nPrevious" };
        S["k.play"]    = new string[] { "► ||\nПусни/Пауза", "► ||\nPlay/Pause" };
        S["k.next"]    = new string[] { "►►|\nСледващо", "►►|\nNext" };
        S["k.stop"]    = new string[] { "■\nСтоп", "■\nStop" };
        S["k.voldown"] = new string[] { "🔉\nЗвук -", "🔉\nVolume -" };
        S["k.volup"]   = new string[] { "🔊\nЗвук +", "🔊\nVolume +" };
        S["k.mute"]    = new string[] { "🔇\nБез звук", "🔇\nMute" };
    }

    public static string Translate(string key) {
        string[] v;
        // An unknown key is returned as-is, so a misspelled key shows up as its own raw text.
        if (!S.TryGetValue(key, out v)) return key;
        return Lang == "en" ? v[1] : v[0];
    }
}

/// <summary>
/// Window geometry and options for one layout, stored in Settings.Layouts under the layout id and
/// saved with the rest of the settings.
/// </summary>
public class LayoutState {
    public int Left { get; set; }
    public int Top { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public int Scale { get; set; }
    public int Dpi { get; set; }
    public int ExtraRows { get; set; }
    public bool Bar { get; set; }
}

/// <summary>
/// One custom button slot, serialized inside Settings.Custom and ButtonsFile.Custom.
/// </summary>
public class CustomButton {
    public bool Active { get; set; }
    public string Label { get; set; }      // what the button shows
    public string Type { get; set; }       // "text" or "key"
    public int Vk { get; set; }            // virtual key
    public int Mods { get; set; }          // modifier flags
    public string Text { get; set; }       // text to send; empty = the label

    public CustomButton() { Label = ""; Type = "text"; Text = ""; }

    public bool IsText() { return Type == "text"; }
    /// <summary>
    /// With no Text, the trimmed label is sent, and a null label becomes an empty string.
    /// </summary>
    public string SendText() { return string.IsNullOrEmpty(Text) ? (Label ?? "").Trim() : Text; }

    // Enough to know what to send, so an incomplete button cannot be
    // activated.
    public bool Complete() {
        return IsComplete(Label, IsText(), Vk, Text);
    }

    /// <summary>
    /// True only when the slot is inactive and has no label, key or text; Type and Mods are not
    /// checked.
    /// </summary>
    public bool Empty() {
        return !Active && string.IsNullOrEmpty(Label) && Vk == 0 && string.IsNullOrEmpty(Text);
    }

    /// <summary>
    /// A non-blank label is always required. Text buttons need nothing more, and key buttons need a
    /// virtual key from 1 to 255, so vk 0 or 300 is incomplete.
    /// </summary>
    public static bool IsComplete(string label, bool isText, int vk, string text) {
        if (label == null || label.Trim().Length == 0) return false;
        return isText ? true : (vk > 0 && vk < 256);
    }

    /// <summary>
    /// Returns a cleaned copy and leaves this instance unchanged; Load relies on it to repair
    /// values read from the file.
    /// </summary>
    public CustomButton Normalized() {
        CustomButton b = new CustomButton();
        b.Label = (Label ?? "").Trim();
        if (b.Label.Length > App.CustomLabelMax) b.Label = b.Label.Substring(0, App.CustomLabelMax);
        // Example: Type "key" with Vk 300 keeps Type "key", but Vk becomes 0 on the next line, so
        // Complete fails and the copy is inactive.
        b.Type = (Type == "key" && Vk > 0) ? "key" : "text";
        b.Vk = (Vk > 0 && Vk < 256) ? Vk : 0;
        // Keeps only the four low modifier bits, so Mods values from 0 to 15 pass through and
        // higher bits are dropped.
        b.Mods = Mods & 15;
        b.Text = Text ?? "";
        // Computed last, because Complete reads the already cleaned Label, Type and Vk.
        b.Active = Active && b.Complete();
        return b;
    }
}

// What a button-setup file contains: the buttons, and nothing else.
public class ButtonsFile {
    public string App { get; set; }       // who wrote it
    public string Version { get; set; }   // and which version
    public List<CustomButton> Custom { get; set; }
}

/// <summary>
/// Everything here is saved through its public properties. The serializer builds the object with
/// the constructor first, so properties missing from the file keep the defaults below.
/// </summary>
public class Settings {
    public string Layout { get; set; }
    public string Lang { get; set; }
    public bool TopMost { get; set; }
    public int Opacity { get; set; }
    public string QwertyLang { get; set; }
    public bool TipShown { get; set; }
    public Dictionary<string, LayoutState> Layouts { get; set; }
    public List<CustomButton> Custom { get; set; }   // the custom buttons, in order
    public bool Predict { get; set; }   // text prediction on the standard keyboard
    public bool Learn { get; set; }     // whether typed words are learned
    public bool ShowCustom { get; set; }   // the custom buttons, where there are any
    /// <summary>
    /// Load compares this counter to decide whether the one-time layout reset still has to run.
    /// </summary>
    public int DefaultsVer { get; set; }   // one-time resets already done, so they run once

    public Settings() {
        Predict = true;
        Learn = true;
        ShowCustom = true;
        DefaultsVer = 0;
        Layout = "qwerty";   // a fresh install shows the full keyboard
        Lang = App.DefaultLang;
        Custom = new List<CustomButton>();
        TopMost = true;
        Opacity = 100;   // fully opaque
        QwertyLang = "bg";
        Layouts = new Dictionary<string, LayoutState>();
    }

    static string FilePath { get { return Path.Combine(App.DataDir, "settings.json"); } }

    public static Settings Load() {
        Settings s = null;
        try {
            if (File.Exists(FilePath)) {
                // A missing file leaves s null, and a parse or read error is turned into null as
                // well, so both paths reach the defaults below.
                s = new JavaScriptSerializer().Deserialize<Settings>(File.ReadAllText(FilePath, Encoding.UTF8));
            }
        } catch { s = null; }

        if (s == null) {
            s = new Settings();
            // an older version kept this flag in the registry
            try {
                using (RegistryKey k = Registry.CurrentUser.OpenSubKey(App.SettingsKey)) {
                    // For a fresh Settings, the presence of "TipShown2" in the older registry key
                    // carries the tip flag over.
                    if (k != null && k.GetValue("TipShown2") != null) s.TipShown = true;
                }
            } catch {}
        }
        // The file may hold a null map, which the later Remove call and layout lookups would not
        // tolerate.
        if (s.Layouts == null) s.Layouts = new Dictionary<string, LayoutState>();
        // Runs once per settings file: it switches to the qwerty layout, drops its saved geometry,
        // and records version 1 so the reset never repeats.
        if (s.DefaultsVer < 1) { s.Layout = "qwerty"; s.Layouts.Remove("qwerty"); s.DefaultsVer = 1; }
        // Clamps the language to the two supported values, so anything unexpected becomes
        // Bulgarian.
        if (s.Lang != "en") s.Lang = "bg";
        if (s.QwertyLang != "en") s.QwertyLang = "bg";
        // Opacity must stay between 50 and 100; any other value, including 0 from an older file,
        // resets to fully opaque.
        if (s.Opacity < 50 || s.Opacity > 100) s.Opacity = 100;
        // A saved layout id for which FindLayout returns null falls back to qwerty.
        if (FindLayout(s.Layout) == null) s.Layout = "qwerty";
        s.NormalizeCustom();
        return s;
    }

    // Exactly CustomCount buttons, whatever the file holds. Fewer get padded,
    // more get dropped.
    public void NormalizeCustom() {
        // Example: 3 saved buttons become 3 normalized copies plus 5 new empty ones; 10 saved keep
        // only the first 8, and a null entry also becomes an empty button.
        List<CustomButton> buttons = new List<CustomButton>();
        for (int i = 0; i < App.CustomCount; i++) {
            CustomButton b = (Custom != null && i < Custom.Count) ? Custom[i] : null;
            buttons.Add(b == null ? new CustomButton() : b.Normalized());
        }
        Custom = buttons;
    }

    // Used to check that the saved layout id still exists - see Load().
    static object FindLayout(string id) {
        return Keyboards.Find(id);
    }

    /// <summary>
    /// The data folder is created first because a fresh profile has none; any error is ignored, so
    /// a failed save keeps the previous file when the temporary write fails.
    /// </summary>
    public void Save() {
        try {
            Directory.CreateDirectory(App.DataDir);
            string json = new JavaScriptSerializer().Serialize(this);
            string tmp = FilePath + ".tmp";
            // Written as UTF-8 without a byte order mark; Load reads it back as UTF-8.
            File.WriteAllText(tmp, json, new UTF8Encoding(false));
            // The old file is deleted because File.Move throws when the destination already
            // exists.
            if (File.Exists(FilePath)) File.Delete(FilePath);
            File.Move(tmp, FilePath);
        } catch {}
    }
}
