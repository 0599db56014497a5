/*
 * Drives the admin area end to end through Visitor clients, checking each answer's status,
 * redirect target or page text. SignInAdmin signs up an ordinary member, sets its Type to 1
 * directly in the Users table, then signs in through the admin form, so every admin test depends
 * on member sign-up and database access working first. The tests then check that an admin sees,
 * edits, deletes and uploads any member's videos and can comment. They also check that admin
 * sign-out ends the session, and that members and anonymous visitors are sent away from admin
 * pages.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace Vidola.Tests
{
    public class AdminTests
    {
        /// <summary>Signs up a member, makes it an admin as the README does, and signs it in through the form.</summary>
        static async Task<(Visitor Admin, string Page)> SignInAdmin()
        {
            var member = await Visitor.SignUp("admin");
            Visitor.Sql("UPDATE Users SET Type = 1 WHERE Email = $p0", member.Email);
            // A new Visitor has its own HttpClient and so an empty cookie store; the member's
            // client is already signed in from sign-up and would carry that member session into
            // the admin sign-in.
            var admin = new Visitor { Name = member.Name, Email = member.Email, Password = member.Password };
            // The admin form names its password field Hushhush. Location lowercases the header, so
            // the expected path is written in lowercase.
            var signedIn = await admin.Post("Admin/Signin", ("Email", admin.Email), ("Hushhush", admin.Password));
            Assert.Equal("/admin/adminhome", Visitor.Location(signedIn));
            // The admin home page text is returned too, so callers can check the listing without
            // another request.
            return (admin, await admin.Follow(signedIn));
        }

        [Fact]
        public async Task AdminsSignInCommentAndSignOut()
        {
            var (admin, home) = await SignInAdmin();
            Assert.Contains("<h2>All videos</h2>", home);
            // Passing controller "Admin" makes Upload take its token from Admin/Uploadnew and post
            // to Admin/AddVideo.
            long vId = await admin.Upload(Visitor.Unique("watched"), 2, controller: "Admin");
            await admin.Post("Users/AddComment?vId=" + vId, ("comment", "admin comment"));
            Assert.Contains("<b>" + admin.Name + "</b> ", await admin.Page("Home/Single?vId=" + vId));
            // Sign-out is the Users route. After it, Adminhome redirecting to "/" shows the admin
            // session has ended.
            await admin.Http.GetAsync("Users/Signout");
            Assert.Equal("/", Visitor.Location(await admin.Http.GetAsync("Admin/Adminhome")));

            // A brand new client uses the second sign-in route, LoginAdmin, with lowercase field
            // names; it is expected to land on the same admin home.
            var again = await new Visitor().Post("Admin/LoginAdmin", ("email", admin.Email), ("password", admin.Password));
            Assert.Equal("/admin/adminhome", Visitor.Location(again));
        }

        [Fact]
        public async Task SigninRefusesEmptyFieldsMembersAndWrongPasswords()
        {
            // Empty fields render the form again with both validation messages instead of
            // redirecting, so the body is read.
            var empty = await new Visitor().Post("Admin/Signin", ("Email", ""), ("Hushhush", ""));
            string page = await empty.Content.ReadAsStringAsync();
            Assert.Contains("Email Address is required", page);
            Assert.Contains("Password is required", page);

            var member = await Visitor.SignUp();
            var notAdmin = await new Visitor().Post("Admin/Signin", ("Email", member.Email), ("Hushhush", member.Password));
            // Correct credentials of a non-admin lead to "/", while a wrong password leads back to
            // the sign-in page. StartsWith allows a query string after the path.
            Assert.Equal("/", Visitor.Location(notAdmin));
            var wrong = await new Visitor().Post("Admin/Signin", ("Email", member.Email), ("Hushhush", "wrong"));
            Assert.StartsWith("/admin/signin", Visitor.Location(wrong));
        }

        [Fact]
        public async Task AdminsManageEveryMembersVideos()
        {
            var first = await Visitor.SignUp();
            var second = await Visitor.SignUp();
            string edited = Visitor.Unique("edit"), deleted = Visitor.Unique("delete"), uploaded = Visitor.Unique("upload");
            long editedId = await first.Upload(edited, 2);
            long deletedId = await second.Upload(deleted, 2);
            // The admin signs in after both uploads, so the returned home page already lists both
            // members' videos with their "by" uploader names.
            var (admin, home) = await SignInAdmin();
            Assert.Contains(edited, home);
            Assert.Contains(deleted, home);
            Assert.Contains("by " + second.Name, home);

            Assert.Contains(edited, await admin.Page("Admin/Update?vId=" + editedId));
            // One token from the admin upload form is reused for both the update and the delete
            // post below.
            var token = await admin.Token("Admin/Uploadnew");
            await admin.Post("Admin/UpdateVideo", token, ("vId", editedId.ToString()), ("title", edited + " by admin"),
                ("description", "changed"), ("video-link", "/Videos/y.mp4"), ("category", "2"));
            // A GET on DeleteVideo answers 404, so deletion is only reachable by POST.
            Assert.Equal(HttpStatusCode.NotFound, (await admin.Http.GetAsync("Admin/DeleteVideo?vId=" + deletedId)).StatusCode);
            await admin.Post("Admin/DeleteVideo?vId=" + deletedId, token);
            Assert.Contains("name=\"title\"", await admin.Page("Admin/Uploadnew"));
            long firstUpload = await admin.Upload(uploaded, 2, new byte[] { 1 }, new byte[] { 2 }, "Admin");
            // The same title and file names are uploaded twice with different bytes. The first
            // row's thumbnail still serves byte 2, so the second upload did not overwrite the
            // first upload's file.
            await admin.Upload(uploaded, 2, new byte[] { 3 }, new byte[] { 4 }, "Admin");
            string thumbnail = (string)Visitor.Sql("SELECT ImgLink FROM VVideos WHERE VVideoId = $p0", firstUpload);
            Assert.Equal(new byte[] { 2 }, await admin.Http.GetByteArrayAsync(thumbnail));

            home = await admin.Page("Admin/Adminhome");
            Assert.Contains(edited + " by admin", home);
            Assert.DoesNotContain(deleted, home);
            Assert.Contains(uploaded, home);
            // Each listed video links to the admin delete action.
            Assert.Contains("/Admin/DeleteVideo?vId=" + editedId, home);
        }

        [Fact]
        public async Task AdminPagesSendOthersAway()
        {
            var member = await Visitor.SignUp();
            long vId = await member.Upload(Visitor.Unique("safe"), 2);
            var visitor = new Visitor();

            Assert.Equal("/", Visitor.Location(await member.Http.GetAsync("Admin/Adminhome")));
            Assert.Equal("/", Visitor.Location(await member.Http.GetAsync("Admin/Update?vId=" + vId)));
            // Even with a valid member token, the delete POST redirects to "/". An anonymous
            // visitor is sent to the admin sign-in page instead.
            Assert.Equal("/", Visitor.Location(await member.Post("Admin/DeleteVideo?vId=" + vId, await member.Token())));
            Assert.Equal("/admin/signin", Visitor.Location(await visitor.Http.GetAsync("Admin/Uploadnew")));
            // SQLite counts come back as long, hence 1L. The surviving row shows the refused
            // delete changed nothing.
            Assert.Equal(1L, Visitor.Sql("SELECT count(*) FROM VVideos WHERE VVideoId = $p0", vId));
        }
    }
}
