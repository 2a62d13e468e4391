using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace lordeBex.Core
{
    /// <summary>
    /// NoMenu covers both a missing menu file and a file without the expected button line.
    /// </summary>
    public enum MenuBridgeResult
    {
        Updated,
        Unchanged,
        NoHost,
        NoMenu
    }

    /// <summary>
    ///     Keeps the main menu's join button in step with the join target shown on the launch screen.
    ///     The button itself stays—only what it says and where it points changes.
    /// </summary>
    public static class MenuBridge
    {
        public const string RelativePath = @"bgData\ui_mp\menu_bg_private.menu";

        /// <summary>
        /// The three groups keep the fixed text around the label and the connect target. Each
        /// replaced part stops at a quote or a line break.
        /// </summary>
        private static readonly Regex Button =
            new Regex("(MENU_CHOICE_BUTTON_VIS\\(1, button_2, \")[^\"\\r\\n]*(\", exec \"connect )[^\"\\r\\n]*(\";)",
                      RegexOptions.CultureInvariant);

        // Conservative on purpose—the value is spliced into a menu line verbatim,
        // so anything that could end the string or start a new command is out
        private static readonly Regex SafeHost =
            new Regex(@"^[A-Za-z0-9.:-]{1,253}$", RegexOptions.CultureInvariant);

        /// <summary>Rewrites the button to point at <paramref name="host" />.</summary>
        public static MenuBridgeResult Write(string gameDirectory, string host)
        {
            // Null becomes empty, which fails the check below and gives NoHost.
            host = (host ?? "").Trim();
            if (!SafeHost.IsMatch(host))
                return MenuBridgeResult.NoHost;

            var path = Path.Combine(gameDirectory, RelativePath);
            if (!File.Exists(path))
                return MenuBridgeResult.NoMenu;

            // Latin-1 maps every byte of the menu to one character and back unchanged
            var encoding = Encoding.GetEncoding(28591);
            var old = encoding.GetString(File.ReadAllBytes(path));
            if (!Button.IsMatch(old))
                return MenuBridgeResult.NoMenu;

            var content = Button.Replace(old, m => m.Groups[1].Value + "Connect to " + host +
                                                   m.Groups[2].Value + host + m.Groups[3].Value, 1);
            // The button already points at this host, so the file is not rewritten.
            if (content == old)
                return MenuBridgeResult.Unchanged;

            JsonFile.WriteAtomically(path, encoding.GetBytes(content));
            return MenuBridgeResult.Updated;
        }
    }
}
