/*
 * Checks basic services: loading an exported translation file with English as fallback, editing a
 * translation list, appending to the error log, recursive file search, and fetching the online
 * version number. The translation and version tests change state the whole process shares, namely
 * the current language and the VERSION_URL setting. They put that state back in finally blocks
 * because other tests read it. The version test starts its own WebServer and reads the expected
 * answer from that server's data folder.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using HomeMedia_Main;
using HomeMedia_Main.Common_Files;
using HomeMedia_Main.language;
using HomeMedia_Main.logging;
using Xunit;

namespace HomeMedia.Tests
{
    public class FoundationTests
    {
        [Fact]
        public void ExportedTranslationIsLoadedAndUnknownCodeGivesEnglish()
        {
            // This is read before any translation is loaded, so it holds the English text that the
            // unknown code must fall back to.
            var english = Internationalization.Cancel;
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "language");
            Directory.CreateDirectory(folder);
            // The file adds a key with no matching text, which loading has to get past while still
            // taking Cancel.
            File.WriteAllText(Path.Combine(folder, "de.xml"),
                "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<resources>\n  <string name=\"Cancel\">Abbrechen</string>\n  <string name=\"NoSuchText\">x</string>\n</resources>");
            try
            {
                // The language list is keyed by file name, so de.xml shows up as de.
                Assert.Contains("de", Internationalization.GetLanguageList().Keys);

                Internationalization.ChangeLanguageTo("de");
                Assert.Equal("Abbrechen", Internationalization.Cancel);
                Assert.Equal("de", Internationalization.GetLanguage());
                // Loading again keeps the chosen language rather than resetting it to English.
                Internationalization.LoadLanguage();
                Assert.Equal("Abbrechen", Internationalization.Cancel);

                // No zz file exists, so both the texts and the reported code fall back to English.
                Internationalization.ChangeLanguageTo("zz");
                Assert.Equal(english, Internationalization.Cancel);
                Assert.Equal("en", Internationalization.GetLanguage());
            }
            finally
            {
                // English is restored before the file is deleted, so later tests do not keep
                // German texts.
                Internationalization.ChangeLanguageTo("en");
                File.Delete(Path.Combine(folder, "de.xml"));
            }
        }

        [Fact]
        public void TranslationImportIgnoresUnknownKeysAndResetEmpties()
        {
            var handler = new TranslatorHelper.TranslationHandler();
            handler.AddTranslation("Cancel", "Cancel", "");
            handler.AddTranslation("Scan", "Scan", "");

            handler.ChangeTranslation("Cancel", "Abbrechen");
            // Cancel is replaced, while a key that was never added is ignored rather than
            // appended. The list keeps two entries, with Scan still empty.
            handler.ChangeTranslation("Unknown", "x");
            Assert.Equal(new[] { "Abbrechen", "" }, handler.Translations.Select(t => t.Translation));

            handler.ResetTranslation();
            Assert.All(handler.Translations, t => Assert.Equal(string.Empty, t.Translation));
        }

        [Fact]
        public void ErrorLoggerAppends()
        {
            // The log sits in a shared folder and may already hold entries from earlier runs, so
            // the test checks relative order and content rather than the whole text.
            var log = Path.Combine(GlobalSettings.LOG_FOLDER, "error.log");
            ErrorLogger.Log("first entry", new InvalidOperationException("boom"));
            ErrorLogger.LogWarning("second entry");

            var text = File.ReadAllText(log);
            Assert.True(text.IndexOf("first entry") < text.IndexOf("second entry"));
            Assert.Contains("boom", text);
        }

        [Fact]
        public void AddFilesToFindsFilesInSubfolders()
        {
            var folder = TestSupport.NewFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub", "deeper"));
            File.WriteAllText(Path.Combine(folder, "a.avi"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "deeper", "b.avi"), "");
            File.WriteAllText(Path.Combine(folder, "sub", "c.txt"), "");

            // AddFilesTo appends through ref rather than replacing the collection, so the count is
            // kept + a.avi + b.avi = 3. c.txt fails the pattern.
            var files = new StringCollection { "kept" };
            FileUtil.AddFilesTo(folder, "*.avi", ref files);

            Assert.Equal(3, files.Count);
            Assert.Contains(Path.Combine(folder, "sub", "deeper", "b.avi"), files.Cast<string>());
        }

        [Fact]
        public void OnlineVersionComesFromTheServiceAndIsNullWhenNothingListens()
        {
            var settings = HomeMedia_Main.Properties.Settings.Default;
            var original = settings.VERSION_URL;
            var port = TestSupport.FreePort();
            try
            {
                // The using block stops the server before the second check, which needs a port
                // where nothing answers.
                using (var server = new WebServices.WebServer(port))
                {
                    server.Start();
                    settings.VERSION_URL = server.BaseAddress + "android/version.php?p=hm";
                    // The server answers with the data folder's version.txt, and Trim drops any
                    // trailing newline in that file.
                    Assert.Equal(File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "version.txt")).Trim(),
                        HtmlUtil.GetOnlineVersion());
                }

                // A newly picked free port has nothing listening, so the request fails and
                // GetOnlineVersion gives null instead of throwing.
                settings.VERSION_URL = "http://127.0.0.1:" + TestSupport.FreePort() + "/android/version.php";
                Assert.Null(HtmlUtil.GetOnlineVersion());
            }
            finally
            {
                settings.VERSION_URL = original;
            }
        }
    }
}
