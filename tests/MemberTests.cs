/*
 * Covers a member's account and videos through the Users controller: sign-up, sign-in and
 * sign-out, uploads with and without files, editing and deleting only one's own videos, profile
 * changes and the forgotten-password mail. SignedIn tells whether a client holds a member session
 * by whether Users/Uploadnew answers 200 rather than redirecting. Besides reading pages, the tests
 * read the SQLite file through Visitor.Sql and the mail file named by VIDOLA_MAIL.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Vidola.Tests
{
    public class MemberTests
    {
        static async Task<bool> SignedIn(Visitor visitor) =>
            (await visitor.Http.GetAsync("Users/Uploadnew")).StatusCode == HttpStatusCode.OK;

        [Fact]
        public async Task SignUpSignInAndSignOut()
        {
            var visitor = new Visitor();
            string name = Visitor.Unique("new"), email = name + "@example.org";
            var signedUp = await visitor.Post("Users/AddUser", ("username", name), ("email", email), ("password", "secret"), ("mobile-number", "1"));
            // Sign-up signs the visitor in at once; the redirect leads to the upload form, which
            // has the title field.
            Assert.Equal("/users/uploadnew", Visitor.Location(signedUp));
            Assert.Contains("name=\"title\"", await visitor.Follow(signedUp));

            Assert.Equal("/", Visitor.Location(await visitor.Http.GetAsync("Users/Signout")));
            Assert.False(await SignedIn(visitor));

            var refused = await visitor.Post("Users/LoginUser", ("email", email), ("password", "wrong"));
            // A wrong password redirects to a page with the Sign in heading, and the client stays
            // signed out.
            Assert.Contains("<h2>Sign in</h2>", await visitor.Follow(refused));
            Assert.False(await SignedIn(visitor));

            var signedIn = await visitor.Post("Users/LoginUser", ("email", email), ("password", "secret"));
            Assert.Equal("/users/uploadnew", Visitor.Location(signedIn));
            Assert.True(await SignedIn(visitor));
        }

        [Fact]
        public async Task UploadStoresTheFilesOrTheDefaults()
        {
            var member = await Visitor.SignUp();
            byte[] video = { 1, 2, 3, 4 }, thumbnail = { 0xFF, 0xD8, 0xFF, 0xD9 };
            string title = Visitor.Unique("Files ");
            long withFiles = await member.Upload(title, 0, video, thumbnail);
            // A second upload with the same title and other bytes; the checks below show the first
            // row's files are still served unchanged.
            await member.Upload(title, 0, new byte[] { 5 }, new byte[] { 6 });
            long without = await member.Upload(Visitor.Unique("bare"), 0);
            // A .txt file as the video still gets a 302, but no row with that title is stored, so
            // Upload returns 0.
            Assert.Equal(0, await member.Upload(Visitor.Unique("text"), 0, video, videoName: "notes.txt"));

            string link = (string)Visitor.Sql("SELECT Link FROM VVideos WHERE VVideoId = $p0", withFiles);
            string imgLink = (string)Visitor.Sql("SELECT ImgLink FROM VVideos WHERE VVideoId = $p0", withFiles);
            // The stored file name is derived from the title: Unique("Files ") gives "Files " plus
            // 8 hex characters, and the link starts "/Videos/files-", lowercased with the space
            // turned into a hyphen.
            Assert.StartsWith("/Videos/files-", link);
            Assert.Equal(video, await member.Http.GetByteArrayAsync(link));
            Assert.Equal(thumbnail, await member.Http.GetByteArrayAsync(imgLink));
            // Without files, the row gets a default video link and the no-thumbnail image, and
            // that image is served.
            Assert.Equal("www.youtube.com/watch?v=eBEJnYG70yA", Visitor.Sql("SELECT Link FROM VVideos WHERE VVideoId = $p0", without));
            Assert.Equal("/Images/Downloads/no-thumbnail.jpg", Visitor.Sql("SELECT ImgLink FROM VVideos WHERE VVideoId = $p0", without));
            Assert.NotEmpty(await member.Http.GetByteArrayAsync("Images/Downloads/no-thumbnail.jpg"));
        }

        [Fact]
        public async Task MembersManageOnlyTheirOwnVideos()
        {
            var owner = await Visitor.SignUp("owner");
            var other = await Visitor.SignUp("other");
            string kept = Visitor.Unique("kept"), edited = Visitor.Unique("edited"), deleted = Visitor.Unique("deleted");
            long keptId = await owner.Upload(kept, 2), editedId = await owner.Upload(edited, 2), deletedId = await owner.Upload(deleted, 2);
            string othersVideo = Visitor.Unique("others");
            await other.Upload(othersVideo, 2);

            var othersToken = await other.Token();
            // Each attempt by another member on the owner's video redirects to the owner-agnostic
            // list page. Its update is checked below: kept's title must survive instead of
            // becoming "taken".
            Assert.Equal("/users/uservideos", Visitor.Location(await other.Http.GetAsync("Users/Update?vId=" + keptId)));
            Assert.Equal("/users/uservideos", Visitor.Location(await other.Post("Users/DeleteVideo?vId=" + keptId, othersToken)));
            await other.Post("Users/UpdateVideo", othersToken, ("vId", keptId.ToString()), ("title", "taken"),
                ("description", "new"), ("video-link", "/Videos/x.mp4"), ("category", "4"));
            // A GET on DeleteVideo answers 404; deletion is only by POST.
            Assert.Equal(HttpStatusCode.NotFound, (await owner.Http.GetAsync("Users/DeleteVideo?vId=" + keptId)).StatusCode);
            Assert.Contains(edited, await owner.Page("Users/Update?vId=" + editedId));
            var token = await owner.Token();
            await owner.Post("Users/UpdateVideo", token, ("vId", editedId.ToString()), ("title", edited + " renamed"),
                ("description", "new"), ("video-link", "/Videos/x.mp4"), ("category", "4"));
            // The delete redirects to the owner's own list, which shows the kept and renamed
            // videos only.
            string page = await owner.Follow(await owner.Post("Users/DeleteVideo?vId=" + deletedId, token));
            Assert.Contains(kept, page);
            Assert.Contains(edited + " renamed", page);
            Assert.DoesNotContain(deleted, page);
            Assert.DoesNotContain(othersVideo, page);
            Assert.Contains("/Users/Update?vId=" + keptId, page);
            // Category 4, set by the update, puts the video on the Sports page.
            Assert.Contains(edited + " renamed", await owner.Page("Home/Sports"));
        }

        [Fact]
        public async Task ProfileChangeKeepsTheMembersVideos()
        {
            var member = await Visitor.SignUp();
            string title = Visitor.Unique("mine"), name = Visitor.Unique("renamed");
            await member.Upload(title, 2);
            // The same person's second account, with the address the member moves to
            await new Visitor().Post("Users/AddUser", ("username", name), ("email", name + "@example.org"), ("password", "pw"), ("mobile-number", "1"));

            // The member moves to an address already used by the account created just above. The
            // profile then shows the new email and mobile, the videos are still listed, and no row
            // keeps the old email.
            await member.Post("Users/ApplyProfileChanges", ("username", name), ("email", name + "@example.org"),
                ("password", "changed"), ("mobile-number", "777"));

            string profile = await member.Page("Users/UpdateProfile");
            Assert.Contains("value=\"" + name + "@example.org\"", profile);
            Assert.Contains("value=\"777\"", profile);
            Assert.Contains(title, await member.Page("Users/Uservideos"));
            Assert.Equal(0L, Visitor.Sql("SELECT count(*) FROM Users WHERE Email = $p0", member.Email));
        }

        [Fact]
        public async Task ForgotPasswordMailsTheCredentialsOfKnownMembersOnly()
        {
            var member = await Visitor.SignUp();
            string unknown = Visitor.Unique("nobody") + "@example.org";

            await new Visitor().Post("Home/HandleForgotPassword", ("email", member.Email));
            await new Visitor().Post("Home/HandleForgotPassword", ("email", unknown));

            // The mail file is shared by all tests, but the addresses are unique, so only this
            // member's name and plain password should appear and the unknown address should not.
            string mail = File.ReadAllText(Environment.GetEnvironmentVariable("VIDOLA_MAIL"));
            Assert.Contains("Username: " + member.Name, mail);
            Assert.Contains("Password: " + member.Password, mail);
            Assert.DoesNotContain(unknown, mail);
        }
    }
}
