// Stand-in for ScriptHookVDotNet v3's GTA.UI: what the player would read on screen goes to standard output.
using System;

namespace GTA.UI
{
    public static class Notification
    {
        private static int _handle;

        public static int PostTicker(string message, bool isImportant, bool cacheMessage = true)
        {
            Console.WriteLine((isImportant ? "[ticker!] " : "[ticker] ") + message);
            return ++_handle;
        }
    }

    public static class Screen
    {
        internal static string LastHelpText;
        internal static bool HelpTextShown;

        // Help text is drawn every frame it is asked for; it is written only when it changes.
        public static void ShowHelpTextThisFrame(string helpText)
        {
            HelpTextShown = true;
            if (helpText == LastHelpText) return;
            LastHelpText = helpText;
            Console.WriteLine("[help] " + helpText);
        }
    }
}
