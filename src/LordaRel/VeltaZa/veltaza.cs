/*
 * Static helpers that build version, build and display-name strings from the main bundle's
 * Info.plist keys, and format a byte count as a short KB, MB or GB string.
 */
using System;

namespace LordaRel.VeltaZa
{
    public class veltaza
    {
        public veltaza ()
        {
        }

        // Helper routines
        public static string app_version()
        {
            var msg = String.Format("Version {0} - build {1}",
                                    Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString"),
                                    Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion"));
            return msg;
        }

        public static string app_version_short()
        {
            var msg = String.Format("{0} ({1})",
                                    Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString"),
                                    Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion"));
            return msg;
        }

        public static string app_version_only()
        {
            var msg = String.Format("{0}",
                                    Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleShortVersionString"));
            return msg;

        }

        public static string app_build_only()
        {
            var msg = String.Format("{0}",
                                    Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleVersion"));
            return msg;

        }

        public static string app_name()
        {
            // Returns an empty string if the bundle has no CFBundleDisplayName entry.
            var name = Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleDisplayName")?.ToString() ?? String.Empty;
            return name;
        }

        /// <summary>
        /// Uses decimal units (1000, not 1024) and picks the unit by size: below twice a unit it
        /// keeps one truncated decimal, and from twice a unit upward it truncates to a whole
        /// number.
        /// </summary>
        public static string int_pretty(long x)
        {

            string rv;
            // Zero is answered here so it prints "0"; the last branch would otherwise give "0KB".
            if (x == 0)
            {
                rv = "0";
                return rv;
            }

            // For example, 2,500,000,000 gives 2.5, which is truncated to "2GB".
            if (x >= 2 * 1000 * 1000 * 1000)
            {
                rv = String.Format("{0}GB", (int)(x / (1000f * 1000 * 1000)));
                return rv;
            }

            if (x > 1000 * 1000 * 1000)
            {                                                  // 1G
                // Multiplying by 10, truncating to int and dividing by 10 keeps one decimal
                // without rounding: 1,560,000,000 gives 15.6, then 15, then "1.5GB". Exactly
                // 1,000,000,000 fails this test and falls through to "1000MB".
                rv = String.Format("{0}GB", (int)(x / (1000f * 1000 * 1000) * 10) / 10f);
                return rv;
            }

            if (x >= 2 * 1000 * 1000)
            {
                rv = String.Format("{0}MB", (int)(x / (1000f * 1000)));
                return rv;
            }

            if (x > 1000 * 1000)
            {
                rv = String.Format("{0}MB", (int)(x / (1000f * 1000) * 10) / 10f);
                return rv;
            }

            if (x >= 2 * 1000)
            {
                rv = String.Format("{0}KB", (int)(x / 1000f));
                return rv;
            }

            // Values under 2000, including negatives, end up here: 1,234 gives "1.2KB" and 999
            // gives 9.99, then 9, then "0.9KB".
            rv = String.Format("{0}KB", (int)(x / 1000f * 10) / 10f);
            return rv;
        }
    }
}
