using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using System.Threading;
using System.Xml;
using pelvovo.util;
using System.Resources;
using System.Globalization;


namespace switchboard
{
    public partial class App : Application
    {
        /// <summary>
        /// Culture is resolved in three passes: the config file, then the command line, whose
        /// /culture overrides the file, then a remap of the resulting UI culture name. Failures are
        /// queued with Tracer rather than thrown, so a bad culture name doesn't stop startup.
        /// </summary>
        public App()
        {
            // Hooked first so the handler is in place before any other startup work runs.
            this.DispatcherUnhandledException += new DispatcherUnhandledExceptionEventHandler(App_DispatcherUnhandledException);

            try
            {
                ResMan.PatchStringResources();
                ReadStartupArgsFromFile();
                ProcessCommandArgs();

                string culture = Thread.CurrentThread.CurrentUICulture.Name;

                // Only the nb-NO and se-SE remaps return true. The es and ru rewrites change the
                // name but return false, so they aren't applied at this point.
                if (TweakCulturInfo(ref culture))
                {
                    SetCulture(culture);
                }
            }
            catch (Exception ex)
            {
                Tracer.AddStartupException(ex);
            }
        }


        /// <summary>
        /// Counts unhandled dispatcher exceptions over the whole process lifetime.
        /// </summary>
        static int uups = 0;
        /// <summary>
        /// The first unhandled exception shows a dialog, logs it and shuts down with exit code 3,
        /// and it is not marked handled. Every later one is marked handled with no dialog. The
        /// empty catch keeps a failure in logging or shutdown from throwing again inside the
        /// handler.
        /// </summary>
        void App_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            try
            {
                // redundant unhandled exceptions may cause Dialog Boxes to be stacked 
                // to the point where the app is no more usable
                if (++uups > 1)
                {
                    e.Handled = true;
                    return;
                }

                MessageBox.Show("Uups, pelvovo.operator detected in internal error.\r\n" +
                    "The application will be terminated.\r\n\r\n" +
                    "The operator is now trying to write a supportive text file and display it within your text editor...",
                        "Internal Error Detected", MessageBoxButton.OK, MessageBoxImage.Hand);

                pelvovo.util.Tracer.LogException(e.Exception, "unhandled exception");
                pelvovo.util.Tracer.ConfirmExceptionsToShell("An internal error occurred");

                this.Shutdown(3);
            }
            catch { }
        }

        private void ReadStartupArgsFromFile()
        {
            try
            {
                // A missing file or a missing culture node leaves culture null, and SetCulture
                // then does nothing.
                XmlDocument xmlDoc = UtilFileIO.ReadFromApplicationData("swconfig.xml");
                XmlNode cultureNode = xmlDoc != null ? xmlDoc.SelectSingleNode("//switchboard/config/culture") : null;
                string culture = cultureNode != null ? cultureNode.InnerText : null;
                SetCulture(culture);
            }
            catch (Exception ex)
            {
                Tracer.AddStartupException(ex); // delay thorw since trace may not have been initialized yet
            }
        }

        private void ProcessCommandArgs()
        {
            try
            {
                string[] args = System.Environment.GetCommandLineArgs();
                string culture = null;

                if (args != null && args.Length > 1)
                {
                    int
                        n = args.Length;

                    // Index 0 holds the program path, so the scan starts at 1. The value is the
                    // next argument and is not skipped, and the last /culture wins: "/culture
                    // de-DE" gives "de-DE". A trailing "/culture" with no value is ignored. The
                    // option name is matched case-sensitively.
                    for (int i = 1; i < args.Length; i++)
                    {
                        string arg = args[i];
                        if (!string.IsNullOrEmpty(arg) && arg.StartsWith("/"))
                        {
                            string
                                option = i + 1 < n ? args[i + 1] : null;

                            if (option != null && string.Compare("/culture", arg) == 0)
                            {
                                culture = option;
                            }
                        }
                    }
                    SetCulture(culture);
                }
            }
            catch (Exception ex)
            {
                Tracer.AddStartupException(ex); // delay thorw since trace may not have been initialized yet
            }
        }

        /// <summary>
        /// Rewrites certain culture names in place, ignoring case. It returns true only for "no" or
        /// "nn-NO" (to "nb-NO") and for "sv-SE" or "smj-SE" (to "se-SE"). Null or empty returns
        /// false and leaves the name unchanged.
        /// </summary>
        private bool TweakCulturInfo(ref string culture)
        {
            // some culture have gone through some changes ... 
            // we have implemented our resources and thus are now using some obsolete culturinfo;
            // all we can do here is to provice tweak to correct for newer culturinfo errors
            // ~ so, the following is all about requests from native speakers still using
            // a former culture name version

            const bool
                TWEAKED = true;

            if (string.IsNullOrEmpty(culture))
            {
                return false;
            }

            if (string.Compare("no", culture, true) == 0 || string.Compare("nn-NO", culture, true) == 0)
            {
                culture = "nb-NO";
                return TWEAKED;
            }

            if (string.Compare("sv-SE", culture, true) == 0 || string.Compare("smj-SE", culture, true) == 0)
            {
                culture = "se-SE";
                return TWEAKED;
            }

            // Any other es name, such as "es-MX" or bare "es", becomes "es-ES".
            if (culture.StartsWith("es", StringComparison.CurrentCultureIgnoreCase))
            {
                if (string.Compare("es-ES", culture, true) != 0)
                {
                    culture = "es-ES";
                }
            }

            // Covers both the ru language and any -RU region, so "tt-RU" also becomes "ru-RU".
            if (culture.StartsWith("ru", StringComparison.CurrentCultureIgnoreCase) ||
                culture.EndsWith("-RU", StringComparison.CurrentCultureIgnoreCase))
            {
                if (string.Compare("ru-RU", culture, true) != 0)
                {
                    culture = "ru-RU";
                }
            }
            return false;
        }

        /// <summary>
        /// Null leaves the thread culture unchanged. Otherwise it sets both the formatting and the
        /// UI culture of the calling thread only. An unknown name makes the CultureInfo constructor
        /// throw, and that exception reaches the caller.
        /// </summary>
        private void SetCulture(string culture)
        {
            // null culture is caught by system (and replaced by default)
            
            if (culture != null)
            {
                // n.b. ".Net Framework doesn't support 2-letter and 4-letter combination culture names."
                TweakCulturInfo(ref culture);

                // A bare language code is widened by repeating it as the region: "de" becomes
                // "de-DE".
                if (culture.Length==2)
                {
                    const bool 
                        TWEAKED = true;

                    // no native culture known; ~ so just make guess
                    if (TWEAKED)
                    {
                        culture += "-" + culture.ToUpper();
                    }
                }

                CultureInfo cinfo = new CultureInfo(culture);
                System.Threading.Thread.CurrentThread.CurrentCulture = cinfo;
                System.Threading.Thread.CurrentThread.CurrentUICulture = cinfo;
            }
        }
    }
}
