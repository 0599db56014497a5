/*
 * Checks the public pages against data made by a signed-up member, reading them mostly through
 * fresh anonymous Visitor clients. It covers a single video with its comments, likes, title
 * search, category listings and the information pages. Titles come from Visitor.Unique, so rows
 * left by other tests in the shared database do not match these assertions.
 */
using System.Threading.Tasks;
using Xunit;

namespace Vidola.Tests
{
    public class BrowseTests
    {
        [Fact]
        public async Task SingleShowsTheVideoAndItsCommentsWithTheirAuthors()
        {
            var member = await Visitor.SignUp();
            string title = Visitor.Unique("watch");
            long vId = await member.Upload(title, 2);

            var posted = await member.Post("Users/AddComment?vId=" + vId, ("comment", "first comment"));
            // Location is lowercased, so the expected query key is vid although the request used
            // vId.
            Assert.Equal("/home/single?vid=" + vId, Visitor.Location(posted));
            var stranger = new Visitor();
            var refused = await stranger.Post("Users/AddComment?vId=" + vId, ("comment", "anonymous comment"));
            // An anonymous comment redirects to "/" and is not stored; its absence is checked
            // below.
            Assert.Equal("/", Visitor.Location(refused));

            string page = await stranger.Page("Home/Single?vId=" + vId);
            Assert.Contains(title, page);
            Assert.Contains("<b>" + member.Name + "</b>", page);
            Assert.Contains("first comment", page);
            Assert.DoesNotContain("anonymous comment", page);
        }

        [Fact]
        public async Task LikesCountOnlyForSignedInVisitors()
        {
            var member = await Visitor.SignUp();
            long vId = await member.Upload(Visitor.Unique("liked"), 2);

            // LikeThis is a GET that redirects back to the video page showing 1 like. LikeVideo
            // then returns the new count as plain text, "2". For an anonymous visitor it returns
            // "false" and leaves the stored count at 2.
            var liked = await member.Http.GetAsync("Users/LikeThis?vId=" + vId);
            Assert.Equal("/home/single?vid=" + vId, Visitor.Location(liked));
            Assert.Contains("<span id=\"likes\">1</span>", await member.Follow(liked));
            Assert.Equal("2", await member.Http.GetStringAsync("Users/LikeVideo?vId=" + vId));
            Assert.Equal("false", await new Visitor().Http.GetStringAsync("Users/LikeVideo?vId=" + vId));
            Assert.Equal(2L, Visitor.Sql("SELECT Likes FROM VVideos WHERE VVideoId = $p0", vId));
        }

        [Fact]
        public async Task SearchListsOnlyTitlesWithTheWord()
        {
            var member = await Visitor.SignUp();
            string word = Visitor.Unique("word");
            string match = "my " + word + " video", other = Visitor.Unique("other");
            await member.Upload(match, 2);
            await member.Upload(other, 2);

            string page = await new Visitor().Page("Home/Search?t=" + word);

            Assert.Contains(match, page);
            // The upper-cased word still finds the title, so search ignores case and matches a
            // word inside a longer title.
            Assert.Contains(match, await new Visitor().Page("Home/Search?t=" + word.ToUpper()));
            Assert.DoesNotContain(other, page);
        }

        [Fact]
        public async Task CategoryPagesListOnlyTheirOwnVideos()
        {
            var member = await Visitor.SignUp();
            string movie = Visitor.Unique("movie"), song = Visitor.Unique("song");
            await member.Upload(movie, 1);
            await member.Upload(song, 0);

            string movies = await new Visitor().Page("Home/Movies");

            Assert.Contains(movie, movies);
            Assert.DoesNotContain(song, movies);
            // Relies on no video in the shared database having the History category.
            Assert.Contains("No Videos Found", await new Visitor().Page("Home/History"));
        }

        [Fact]
        public async Task InfoPagesAnswerWithTheirHeadings()
        {
            var visitor = new Visitor();
            // Each page name is paired with the heading its h2 must contain. Trysomethingnew's
            // heading is spaced out.
            foreach (var (page, heading) in new[] { ("About", "About Vidola"), ("Press", "Press"), ("Copyright", "Copyright"),
                ("Creators", "Creators"), ("Developers", "Developers"), ("Terms", "Terms"), ("Privacy", "Privacy"),
                ("Trysomethingnew", "Try something new") })
            {
                Assert.Contains("<h2>" + heading + "</h2>", await visitor.Page("Home/" + page));
            }
        }
    }
}
