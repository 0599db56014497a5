/*
 * Gives the tests a browser-like client and direct database access. Each Visitor owns an
 * HttpClient whose handler keeps cookies and does not follow redirects, so tests read a redirect's
 * Location themselves and call Follow when they want the next page. The site address and database
 * path come from VIDOLA_URL and VIDOLA_DB. The assembly attribute turns off parallel runs because
 * all tests share one site and one database. A typical flow is SignUp, Token from a form, Post or
 * Upload, then Location, Page or Sql to check the result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Vidola.Tests
{
    /// <summary>A browser on the site served by test.sh: keeps its cookies, follows no redirect.</summary>
    public class Visitor
    {
        /// <summary>
        /// Falls back to a local port when VIDOLA_URL is unset; VIDOLA_DB has no fallback.
        /// </summary>
        static readonly string Site = Environment.GetEnvironmentVariable("VIDOLA_URL") ?? "http://127.0.0.1:8090/";
        static readonly string Database = Environment.GetEnvironmentVariable("VIDOLA_DB");

        public readonly HttpClient Http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false })
        {
            BaseAddress = new Uri(Site),
            Timeout = TimeSpan.FromMinutes(3)
        };
        public string Name, Email, Password;

        /// <summary>
        /// Appends the first 8 hex digits of a new GUID; for example, Unique("top") gives an
        /// 11-character title.
        /// </summary>
        public static string Unique(string prefix) => prefix + Guid.NewGuid().ToString("N").Substring(0, 8);

        public static async Task<Visitor> SignUp(string prefix = "member")
        {
            var visitor = new Visitor { Name = Unique(prefix) };
            visitor.Email = visitor.Name + "@example.org";
            // The password is derived from the name, for example "pw-member1a2b3c4d". The returned
            // client stays signed in, as sign-up signs the visitor in.
            visitor.Password = "pw-" + visitor.Name;
            await visitor.Post("Users/AddUser", ("username", visitor.Name), ("email", visitor.Email),
                ("password", visitor.Password), ("mobile-number", "555"));
            return visitor;
        }

        /// <summary>
        /// Fields are URL-encoded in the order given.
        /// </summary>
        public Task<HttpResponseMessage> Post(string path, params (string Name, string Value)[] fields) =>
            Http.PostAsync(path, new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))));

        public async Task<string> Page(string path)
        {
            var response = await Http.GetAsync(path);
            // Any status other than 200, including a redirect, fails the test, so Page is only for
            // pages expected to render.
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            return await response.Content.ReadAsStringAsync();
        }

        /// <summary>
        /// Uses the header's original case, unlike Location, and resolves a relative path against
        /// BaseAddress.
        /// </summary>
        public Task<string> Follow(HttpResponseMessage redirect) => Page(redirect.Headers.Location.OriginalString);

        /// <summary>
        /// Lowercased so paths compare regardless of the site's casing; null when there is no
        /// Location header.
        /// </summary>
        public static string Location(HttpResponseMessage response) =>
            response.Headers.Location?.OriginalString.ToLowerInvariant();

        /// <summary>The anti-forgery field of the form on a page, as a browser posts it back.</summary>
        public async Task<(string, string)> Token(string path = "Users/Uploadnew") => ("__RequestVerificationToken",
            Regex.Match(await Page(path), "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value);

        /// <summary>Posts the upload form as a browser does, an empty part for a file not chosen; returns the new video's id, 0 for none.</summary>
        public async Task<long> Upload(string title, int category, byte[] video = null, byte[] thumbnail = null, string controller = "Users",
            string videoName = "clip.mp4")
        {
            // The token comes from the same controller's upload page, so admin uploads post the
            // admin form's token.
            var (tokenName, token) = await Token(controller + "/Uploadnew");
            var form = new MultipartFormDataContent
            {
                { new StringContent(token), tokenName },
                { new StringContent(title), "title" },
                { new StringContent("about " + title), "description" },
                { new StringContent(category.ToString()), "category" },
                { new ByteArrayContent(video ?? new byte[0]), "video", video == null ? "\"\"" : videoName },
                { new ByteArrayContent(thumbnail ?? new byte[0]), "thumbnail", thumbnail == null ? "\"\"" : "thumb.jpg" }
            };
            // Refused uploads also answer 302, so only the database lookup below tells success.
            Assert.Equal(HttpStatusCode.Found, (await Http.PostAsync(controller + "/AddVideo", form)).StatusCode);
            // The largest id with the title is taken, so a repeated title gives the latest row.
            // With no row, max is NULL, the as long? cast yields null, and the result is 0.
            return Sql("SELECT max(VVideoId) FROM VVideos WHERE Title = $p0", title) as long? ?? 0;
        }

        /// <summary>Runs one statement on the test database, its values as parameters $p0, $p1…</summary>
        public static object Sql(string sql, params object[] values)
        {
            // Opens a new connection per call; the using declaration closes it when the method
            // returns.
            using var connection = new SqliteConnection("Data Source=" + Database);
            connection.Open();
            var command = new SqliteCommand(sql, connection);
            for (int i = 0; i < values.Length; i++)
            {
                // Parameter names follow the index, so Sql("... $p0", vId) binds vId.
                command.Parameters.AddWithValue("$p" + i, values[i]);
            }
            // Returns the first column of the first row; SQLite integers arrive as long and text
            // as string.
            return command.ExecuteScalar();
        }
    }
}
