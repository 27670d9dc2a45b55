/*
 * Reads the control system's firmware version by sending a console command and caches the parsed
 * result in static fields. version and atLeast both call load under the same lock, so the cache
 * and the retry counters are used by one caller at a time. Once a read succeeds, load returns at
 * once. A failed read is retried on later calls, freely for the first three attempts and then no
 * more than once a minute.
 */
using Crestron.SimplSharp;

using System;
using System.Text.RegularExpressions;

using SOLNOTEC.Support;

namespace SOLNOTEC.License
    {
    public static class SOLNOTECHomeVersion
        {
        static readonly object  sync = new object();
        static string           versionText = string.Empty;
        static int              major;
        static int              minor;
        static int              attempts;
        static int              lastAttempt;

        public static Action<string>            onConsole;
        public static Action<string, Exception> onException;


        public static string version()
            {
            onConsole?.Invoke(av.mv(1323554231));

            lock (sync)
                {
                load();
                return versionText;
                }
            }


        public static bool atLeast(int major, int minor, bool unknown = false)
            {
            onConsole?.Invoke(string.Format(av.mv(1323553876), major, minor));

            lock (sync)
                {
                load();

                if (versionText == string.Empty)
                    return unknown;

                // With a cached 2.8, atLeast(2, 7) and atLeast(1, 9) are true, and atLeast(2, 9)
                // and atLeast(3, 0) are false.
                return SOLNOTECHomeVersion.major > major || (SOLNOTECHomeVersion.major == major && SOLNOTECHomeVersion.minor >= minor);
                }
            }


        static void load()
            {
            if (versionText != string.Empty)
                return;

            // After three attempts, each further try waits until 60000 ms of TickCount have passed
            // since the last one.
            if (attempts >= 3 && Environment.TickCount - lastAttempt < 60000)
                return;

            attempts++;
            lastAttempt = Environment.TickCount;
            onConsole?.Invoke(string.Format(av.mv(1323553917), attempts));

            try
                {
                string      response = string.Empty;
                // sent is only logged; the parsed response alone decides success, and a failure
                // leaves the cache empty for a later retry.
                bool        sent = CrestronConsole.SendControlSystemCommand(av.mv(1323553829), ref response);
                Match       match = parse(response);

                onConsole?.Invoke(string.Format(av.mv(1323553840), sent, match.Success));

                if (!match.Success)
                    return;

                // Group 1 holds the full version text, groups 2 and 3 the major and minor numbers;
                // versionText is set last, so it is stored only after both numbers parse.
                major = int.Parse(match.Groups[2].Value);
                minor = int.Parse(match.Groups[3].Value);
                versionText = match.Groups[1].Value;
                }
            catch (Exception e)
                {
                onException?.Invoke(av.mv(1323554017), e);
                }
            }


        static Match parse(string response)
            {
            onConsole?.Invoke(av.mv(1323554045));

            Match   match = Match.Empty;

            foreach (string prefix in new[] { av.mv(1323553944), av.mv(1323553957) })
                {
                // Each candidate prefix is escaped and joined to the same suffix pattern; the
                // first match wins, and Match.Empty, whose Success is false, is returned if none
                // match.
                match = Regex.Match(response ?? string.Empty, Regex.Escape(prefix) + av.mv(1323553600));

                if (match.Success)
                    break;
                }

            return match;
            }
        }
    }
