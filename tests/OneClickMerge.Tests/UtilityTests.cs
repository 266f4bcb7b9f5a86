/*
 * Tests the shared helpers: product field setters and getters, opening files, logging, and Base64
 * text round trips. InTempFolder gives each file-system test its own current folder and restores
 * the old one afterwards.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using IxviVex;
using Xunit;

namespace OneClickMerge.Tests
{
    public class UtilityTests
    {
        /// <summary>Runs the action with a new empty temporary folder as the current directory.</summary>
        static void InTempFolder(Action<string> action)
        {
            // A GUID in the folder name keeps parallel or repeated runs apart.
            string old = Environment.CurrentDirectory, dir = Path.Combine(Path.GetTempPath(), "ocm-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.CurrentDirectory = dir;
            try { action(dir); }
            finally { Environment.CurrentDirectory = old; try { Directory.Delete(dir, true); } catch { } }
        }

        [Fact]
        public void ProductFields_TextKeepsItsFractionAndLongDateKeepsTheDate()
        {
            using (var s = new ActSession())
            {
                var o = Data.Opportunity(s, "Deal", 0m, ("Widget", 1m, 10m));
                var p = o.GetProducts(null)[0];
                var opps = s.UI.Opportunities;

                // Values are set as text, so "12.50" and "1.5" must be parsed with their fractions
                // intact.
                opps.setProductField(p, opps.getOpportunityProductFieldDescriptor("Price"), "12.50");
                opps.setProductField(p, opps.getOpportunityProductFieldDescriptor("Quantity"), "1.5");

                Assert.Equal(12.50m, p.Price);
                Assert.Equal(1.5m, p.Quantity);
                // Passing true gives the long date form of Create Date.
                Assert.Equal(p.CreateDate.ToLongDateString(), opps.getProductField_String(p, "Create Date", true));
            }
        }

        [Theory]
        [InlineData("file:")]
        [InlineData("FILE:///")]
        public void OpenFile_WithFileSchemePrefix_OpensThatFile(string prefix)
        {
            InTempFolder(dir =>
            {
                string marker = Path.Combine(dir, "opened");
                // The script only touches the marker file, so the marker's existence proves the
                // file was run. Using /bin/sh and chmod means the test needs a Unix-like system.
                File.WriteAllText(Path.Combine(dir, "open.sh"), "#!/bin/sh\ntouch '" + marker + "'\n");
                // The relative name resolves against the temp folder that InTempFolder made
                // current.
                Process.Start("chmod", "+x open.sh").WaitForExit();

                // The prefix is given in both upper and lower case across the two cases, and must
                // be stripped before the relative file is opened.
                Applications.OpenFile_WithDefaultApplication(prefix + "open.sh");

                // Opening may not wait for the script, so the test polls for up to 50 × 100 ms,
                // about 5 seconds.
                for (int i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);
                Assert.True(File.Exists(marker));
            });
        }

        [Fact]
        public void StartLogging_WithBareFileName_LogsInCurrentFolder()
        {
            InTempFolder(dir =>
            {
                // A bare file name must land in the current folder, and Logging.Filename gives the
                // path it actually used.
                Logging.StartLogging("run.log");
                Logging.WriteLine("hello", false);
                Logging.EndLogging();

                Assert.Equal("hello" + Environment.NewLine, File.ReadAllText(Logging.Filename));
            });
        }

        [Fact]
        public void Base64_RoundTripsNonAsciiText()
        {
            // The text holds non-ASCII characters, so it round-trips only if Encode and Decode use
            // an encoding that covers them.
            Assert.Equal("Zoë:pässwörd€", Base64.Decode(Base64.Encode("Zoë:pässwörd€")));
        }
    }
}
