/*
 * Runs one sign-in from the command line. It reads the environment name and a JSON credentials
 * file, initializes the shared URLs and credentials, then starts Authorize, whose event hands the
 * authorize URL to a handler that prints it and opens it. Main prints the result fields and the
 * log folder. The exit code is 2 for wrong usage, 1 for an unknown environment or a failed
 * sign-in, and 0 on success.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Stubs;
using Sysadex.Naa.Sdk.Client;
using Sysadex.Naa.Sdk.Initialize;
using Sysadex.Naa.Sdk.Model;
using Sysadex.Naa.Sdk.NaaLogger;

namespace Sysadex.Naa.Sdk.Example
{
    /// <summary>
    /// Does the caller's part of a sign-in: usage is &lt;environment&gt; &lt;credentials file&gt;.
    /// </summary>
    public static class Program
    {
        public static async Task<int> Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: dotnet run --project example -- <environment> <credentials file>");
                return 2;
            }
            // Only the ArgumentException from Initialize is caught below, so an unreadable file or
            // bad JSON here ends Main with an exception.
            var credentials = JsonConvert.DeserializeObject<APICredentials>(File.ReadAllText(args[1]));
            try
            {
                AuthorizeUrlsAndCredentials.Initialize(args[0], credentials);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }

            var authorize = new Authorize();
            // The handler must be attached before DoAuth, which raises this event with the
            // authorize URL; the open task is discarded rather than awaited, so the handler
            // returns at once.
            authorize.InvokeProcessStart += (sender, authorizeUrl) =>
            {
                Console.WriteLine("Authorize URL: " + authorizeUrl);
                // A real caller opens the browser here; the stand-in in stubs/ plays it.
                _ = BrowserAndSignInPage.OpenAsync(authorizeUrl);
            };
            var result = await authorize.DoAuth();

            Console.WriteLine("IsSuccess: " + result.IsSuccess);
            // Result can be null on failure, so the null-conditional access prints nothing after
            // the label instead of throwing.
            Console.WriteLine("AccessCode: " + result.Result?.AccessCode);
            Console.WriteLine("CodeVerifier: " + result.Result?.CodeVerifier);
            Console.WriteLine("Error: " + result.Error);
            Console.WriteLine("ErrorDetail: " + result.ErrorDetail);
            Console.WriteLine("Log folder: " + NaaSdkFileLogger.CloudAgentLogPath());
            return result.IsSuccess ? 0 : 1;
        }
    }
}
