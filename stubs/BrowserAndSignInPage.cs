// Stand-in for the user's browser and the sign-in page, which cannot be had here and are not rebuilt.
// It never contacts the sign-in address in the authorize URL: it plays a user who signed in and
// sends the GET that the browser sends after the sign-in page redirects it.
using System;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Web;

namespace Stubs
{
    public static class BrowserAndSignInPage
    {
        /// <summary>
        /// Reads redirect_uri and state from the authorize URL, makes a random code and sends
        /// redirect_uri?code=&lt;code&gt;&amp;state=&lt;state&gt;. Returns the page that came back.
        /// </summary>
        public static async Task<string> OpenAsync(string authorizeUrl)
        {
            var query = HttpUtility.ParseQueryString(new Uri(authorizeUrl).Query);
            var code = Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
            using (var browser = new HttpClient())
            {
                return await browser.GetStringAsync(
                    $"{query["redirect_uri"]}?code={code}&state={Uri.EscapeDataString(query["state"])}");
            }
        }
    }
}
