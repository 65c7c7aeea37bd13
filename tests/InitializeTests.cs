/*
 * Checks the static setup in AuthorizeUrlsAndCredentials and the file logger it starts. One test
 * maps a mixed-case environment name to its URLs and copies the credentials. It also shows that an
 * unknown name throws ArgumentException and leaves the earlier values in place. The other test
 * initializes PROD, writes one line at each level with a unique marker, and reads the day's log
 * file back to find them.
 */
using System;
using System.IO;
using Sysadex.Naa.Sdk.Initialize;
using Sysadex.Naa.Sdk.Model;
using Sysadex.Naa.Sdk.NaaLogger;
using Xunit;

namespace Sysadex.Naa.Sdk.Tests
{
    public class InitializeTests
    {
        /// <summary>
        /// Shared by both tests; Initialize exposes these values through its static properties.
        /// </summary>
        private static readonly APICredentials Credentials = new APICredentials
        {
            clientId = "stage-client",
            clientSecret = "stage-secret",
            redirectUris = "http://127.0.0.1:8765/"
        };

        [Fact]
        public void Initialize_MapsTheEnvironmentInAnyCaseAndCopiesTheCredentials()
        {
            AuthorizeUrlsAndCredentials.Initialize("sTaGe", Credentials);

            Assert.Equal("https://stage-api.instrumentcloud.example/naa", AuthorizeUrlsAndCredentials.Url);
            Assert.Equal("https://stage.apps.instrumentcloud.example/apps/lsms/inst/#/register", AuthorizeUrlsAndCredentials.DefaultPage);
            Assert.Equal("stage-client", AuthorizeUrlsAndCredentials.ClientID);
            Assert.Equal("stage-secret", AuthorizeUrlsAndCredentials.ClientSecret);
            Assert.Equal("http://127.0.0.1:8765/", AuthorizeUrlsAndCredentials.RedirectURI);

            var error = Assert.Throws<ArgumentException>(() => AuthorizeUrlsAndCredentials.Initialize("QA", new APICredentials { clientId = "other" }));
            Assert.Equal("SYSADEX Environment 'QA' not recognized", error.Message);
            // The earlier client is still set, so a rejected environment must leave the previous
            // values untouched.
            Assert.Equal("stage-client", AuthorizeUrlsAndCredentials.ClientID);
        }

        [Fact]
        public void Initialize_StartsTheLogFileOfTheEnvironment()
        {
            AuthorizeUrlsAndCredentials.Initialize("prod", Credentials);
            // A fresh GUID marker lets the asserts find this run's lines in a log file that
            // earlier runs on the same day may already have filled.
            string marker = Guid.NewGuid().ToString("N");

            NaaSdkFileLogger.Info("info " + marker);
            NaaSdkFileLogger.Warn("warn " + marker, new InvalidOperationException("warned"));
            NaaSdkFileLogger.Error("error " + marker, new InvalidOperationException("failed"));

            // A relative log folder is resolved against the program's own folder.
            string logFile = Path.Combine(AppContext.BaseDirectory, NaaSdkFileLogger.CloudAgentLogPath(), $"NAALog_PROD_{DateTime.Now:yyyyMMdd}.log");
            string log;
            // FileShare.ReadWrite lets the test read the file while the logger may still hold it
            // open for writing.
            using (var reader = new StreamReader(new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                log = reader.ReadToEnd();
            }
            Assert.Contains(" INFO ", log);
            Assert.Contains("info " + marker, log);
            // Warn and Error are expected to write the exception's ToString on the line after the
            // message, starting with its type name and message.
            Assert.Contains("warn " + marker + Environment.NewLine + "System.InvalidOperationException: warned", log);
            Assert.Contains("error " + marker + Environment.NewLine + "System.InvalidOperationException: failed", log);
        }
    }
}
