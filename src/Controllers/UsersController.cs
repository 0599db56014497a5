/*
 * Handles the account side of the site: signing up, signing in and out, editing a profile, liking
 * and commenting on videos, and uploading, listing, editing and deleting the signed-in user's own
 * videos. Sign-in state lives in the session: actions mostly gate on the presence of "IsSignedIn",
 * while the owner-only actions gate on "UserId". Every action reads form fields straight from
 * Request, changes entities through the one context the controller owns, and commits with
 * SaveChanges before redirecting or rendering. Upload writes files under /Videos and
 * /Images/Downloads and stores their site-relative paths on the video row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.IO;
using Vidola_Prototype_2.Models;

using System.Text.RegularExpressions;



namespace Vidola_Prototype_2.Controllers
{
    public class UsersController : Controller
    {
        /// <summary>
        /// One context per controller instance; each action's SaveChanges commits whatever entities
        /// that action added, changed or removed through it.
        /// </summary>
        VidolaDBEntities3 db;
        public UsersController()
        {
            db = new VidolaDBEntities3();
        }

        //---------------------------------------------------------------------------

        public JsonResult LikeVideo(int vId = -1)
        {
            // Only the presence of the "IsSignedIn" key counts, not its value. vId falls back to
            // -1 when the request has none, so -1 means "not supplied".
            if (Session["IsSignedIn"] == null || vId == -1)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }

            VVideo video = db.VVideos.Find(vId);
            if (video == null)
            {
                return Json(false, JsonRequestBehavior.AllowGet);
            }
            // The count is raised in memory and then saved, and the new total is returned, e.g. a
            // video at 4 likes answers 5.
            video.Likes += 1;
            db.SaveChanges();

            return Json(video.Likes, JsonRequestBehavior.AllowGet);
        }

        /// <summary>
        /// Does the same increment as LikeVideo but navigates to the video's page instead of
        /// answering with JSON.
        /// </summary>
        public ActionResult LikeThis(int vId = -1)
        {
            if (Session["IsSignedIn"] == null || vId == -1)
            {
                return RedirectToAction("index", "Home");
            }

            VVideo video = db.VVideos.Find(vId);
            if (video == null)
            {
                return RedirectToAction("index", "Home");
            }
            video.Likes += 1;
            db.SaveChanges();

            return RedirectToAction("single", "Home", new { vId = vId });
        }


        public ActionResult AddComment (int vId)
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("index", "Home");
            }

            Comment comment = new Comment();

            comment.CommentString = Request["comment"];

            // Only the day is kept, as text in day/month/two-digit-year form, so comments made on
            // the same day store the same string.
            comment.DateTime = DateTime.Today.ToString("dd/MM/yy");
            comment.VVideoId = vId;
            // Falls back to AdminId when UserId is absent; one of the two must be set, since
            // ToString on a null session value throws.
            comment.UserId = Int32.Parse((Session["UserId"] ?? Session["AdminId"]).ToString());
            db.Comments.Add(comment);

            db.SaveChanges();

            return RedirectToAction("single", "Home", new { vId = vId });
        }
        //---------------------------------------------------------
        public ActionResult Upload()
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("index", "Home");
            }
            return View();
        }
        //---------------------------------------------------------
        public ActionResult Signup()
        {
            // Signup, and Signin below, only serve visitors who are not signed in; anyone else
            // goes to the home page.
            if (Session["IsSignedIn"] != null)
            {
                return RedirectToAction("index", "Home");
            }
            return View();
        }
        public ActionResult Signin()
        {
            if (Session["IsSignedIn"] != null)
            {
                return RedirectToAction("index", "Home");
            }
            return View();
        }
        public ActionResult Signout()
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("index", "Home");
            }
            // Clears every session key the sign-in actions set, including AdminId; "IsSignedIn" is
            // the key the other actions check.
            Session["IsSignedIn"] = null;
            Session["UserId"] = null;
            Session["Username"] = null;
            Session["AdminId"] = null;
            return RedirectToAction("index", "Home");
        }
        public ActionResult AddUser()
        {
            if(Session["IsSignedIn"] != null)
            {
                return RedirectToAction("index", "Home");
            }
            User newUser = new User();
            newUser.Username = Request["username"];
            newUser.Email = Request["email"];
            // Hushhush is filled from the "password" form field exactly as received.
            newUser.Hushhush = Request["password"];
            newUser.MobileNumber = Request["mobile-number"];
            // Every account created here gets Type 0.
            newUser.Type = 0;

            db.Users.Add(newUser);
            db.SaveChanges();

            // Re-reads by email to get the saved row; the loop keeps the last match, so if several
            // rows share the email the last one becomes the session user, and curuser stays a
            // blank User if none match.
            var checkforuser = db.Users.Where(u => u.Email.Equals(newUser.Email)).Select(u => new { u.UserId, u.Username, u.Email, u.Hushhush, u.MobileNumber });
            User curuser = new User();
            foreach (var user in checkforuser)
            {
                curuser = db.Users.Find(user.UserId);
            }

            // Signs the new account straight in by setting the same three keys as LoginUser.
            Session["IsSignedIn"] = 1;
            Session["UserId"] = curuser.UserId;
            Session["Username"] = curuser.Username;

            return RedirectToAction("uploadnew");
        }

        public ActionResult LoginUser()
        {
            if (Session["IsSignedIn"] != null)
            {
                return RedirectToAction("index", "Home");
            }
            string email = Request["email"];
            string hushhush = Request["password"];
            // Matches email and Hushhush exactly; Count runs the query once and the foreach below
            // runs it again.
            var checkforuser = db.Users.Where(u => u.Email.Equals(email) && u.Hushhush.Equals(hushhush)).Select(u => new {u.UserId, u.Username, u.Email, u.Hushhush, u.MobileNumber });

            if (checkforuser.Count() == 0)
            {
                // TempData survives the one redirect, so the sign-in view can show this message.
                TempData["Error"] = "Sorry. We can't grant you access.";
                Session["IsSignedIn"] = null;
                Session["UserId"] = null;
                Session["Username"] = null;
                return RedirectToAction("signin");
            }

            User curuser = new User();
            foreach (var user in checkforuser)
            {
                curuser = db.Users.Find(user.UserId);
            }

            Session["IsSignedIn"] = 1;
            Session["UserId"] = curuser.UserId;
            Session["Username"] = curuser.Username;
            return RedirectToAction("uploadnew");

        }
        //-------------------------------------------------------------------------
        public ActionResult UpdateProfile()
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("index", "Home");
            }
            // Relies on Session["UserId"]; a session holding only AdminId passes the check above
            // but has no UserId to parse.
            User curUser = db.Users.Find(Int32.Parse(Session["UserId"].ToString()));
            return View(curUser);
        }

        public ActionResult ApplyProfileChanges()
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("index", "Home");
            }

            // All four fields are overwritten with the form values, so a field left empty in the
            // form is saved empty.
            User newUser = db.Users.Find(Int32.Parse(Session["UserId"].ToString()));
            newUser.Username = Request["username"];
            newUser.Email = Request["email"];
            newUser.Hushhush = Request["password"];
            newUser.MobileNumber = Request["mobile-number"];

            db.SaveChanges();

            // Reads the saved row back so the session's Username reflects the new name.
            var checkforuser = db.Users.Where(u => u.UserId == newUser.UserId).Select(u => new { u.UserId, u.Username, u.Email, u.Hushhush, u.MobileNumber });
            User curuser = new User();
            foreach (var user in checkforuser)
            {
                curuser = db.Users.Find(user.UserId);
            }

            Session["IsSignedIn"] = 1;
            Session["UserId"] = curuser.UserId;
            Session["Username"] = curuser.Username;

            return RedirectToAction("index", "Home");
        }
        public ActionResult Uploadnew()
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("signin", "Users");
            }
            return View();
        }
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AddVideo()
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("uploadnew");
            }
            VVideo userVideo = new VVideo();

            // Collapses each run of whitespace to one space, e.g. "My \n\n clip" becomes "My
            // clip".
            userVideo.Title = Regex.Replace(Request["title"], @"\s+", " ");
            userVideo.Description = Regex.Replace(Request["description"], @"\s+", " ");

            // Files[0] is taken as the video and Files[1] as the thumbnail, so the form must post
            // its file inputs in that order.
            HttpPostedFileBase file = Request.Files[0];
            if (file.FileName != "")
            {
                string title = userVideo.Title;
                string uploadName = file.FileName;
                // Some browsers send the client's full path; keeping only the text after the last
                // slash or backslash turns "C:\clips\a.mp4" into "a.mp4".
                int cut = uploadName.LastIndexOfAny(new[] { '/', '\\' });
                if (cut >= 0)
                {
                    uploadName = uploadName.Substring(cut + 1);
                }
                // Builds "title_guid_upload", e.g. title "My Clip" with "a.MP4" gives "my-clip_"
                // plus 32 hex digits plus "_a.MP4". The GUID keeps names distinct, and the
                // extension is taken from the upload's name because it ends the string.
                title = ReplaceInvalidFileNameChars(title.Replace(" ", "-").ToLower()) + "_" + Guid.NewGuid().ToString("N") + "_" + ReplaceInvalidFileNameChars(uploadName);
                // Path.GetExtension reads after the last dot and is lowercased before the lookup,
                // so ".MP4" matches ".mp4"; any other extension leaves without saving a file or
                // row.
                if (Array.IndexOf(VideoExtensions, Path.GetExtension(title).ToLower()) < 0)
                {
                    return RedirectToAction("uploadnew");
                }
                string path = Server.MapPath("/Videos/" + title);
                userVideo.Link = "/Videos/" + title;
                file.SaveAs(path);
            }
            else
            {
                // With no file chosen, the video gets this fixed link instead of a stored file.
                userVideo.Link = "www.youtube.com/watch?v=eBEJnYG70yA";
            }



            userVideo.DateTime = DateTime.Today.ToString("dd/MM/yy");

            userVideo.Likes = 0;

            // Int32.Parse throws if "category" is missing or not a whole number.
            userVideo.Category = Int32.Parse(Request["category"]);

            HttpPostedFileBase file1 = Request.Files[1];
            if (file1.FileName != "")
            {
                string title = userVideo.Title;
                // The thumbnail is always named with ".jpg", whatever type the upload really is.
                title = ReplaceInvalidFileNameChars(title.Replace(" ", "-").ToLower()) + "_" + Guid.NewGuid().ToString("N") + ".jpg";
                string path = Server.MapPath("/Images/Downloads/" + title);
                userVideo.ImgLink = "/Images/Downloads/" + title;
                file1.SaveAs(path);
            }
            else
            {
                userVideo.ImgLink = "/Images/Downloads/no-thumbnail.jpg";
            }
            userVideo.UserId = Int32.Parse(Session["UserId"].ToString());

            db.VVideos.Add(userVideo);
            db.SaveChanges();

            return RedirectToAction("uservideos");
        }

        //The only kinds of file kept as a video: the server serves them and runs none of them
        internal static readonly string[] VideoExtensions = { ".mp4", ".m4v", ".webm", ".ogv", ".ogg", ".mov", ".avi", ".mkv" };

        /// <summary>
        /// Swaps each character the platform forbids in file names for '-', e.g. "a/b" becomes
        /// "a-b", so a title or upload name cannot point into another folder.
        /// </summary>
        private static string ReplaceInvalidFileNameChars(string name)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                name = name.Replace(c, '-');
            }
            return name;
        }

        public ActionResult Uservideos()
        {
            if (Session["IsSignedIn"] == null)
            {
                return RedirectToAction("index", "Home");
            }
            List<VVideo> videos = new List<VVideo>();
            int UserId = Int32.Parse(Session["UserId"].ToString());

            // Selects this user's videos and then loads each full entity with Find inside the
            // loop.
            var curUservideos = db.VVideos.Where(v => v.UserId == UserId).Select(v => new { v.VVideoId, v.Title, v.DateTime, v.ImgLink, v.Likes, v.Link });

            List<User> users = new List<User>();

            foreach (var uservideo in curUservideos)
            {
                VVideo video = db.VVideos.Find(uservideo.VVideoId);
                videos.Add(video);

                // The owner is always the signed-in user, so users gets one entry per video and
                // users[i] is the owner of videos[i].
                var userQuery = db.Users.Where(u => u.UserId == video.UserId).Select(u => new { u.UserId, u.Username});
                foreach (var userRow in userQuery)
                {
                    User user = db.Users.Find(userRow.UserId);
                    users.Add(user);
                }
            }
            // Only the list fields are filled; the single-video and comment fields stay null in
            // this view's model.
            VVideoCommentsUsersViewModel model = new VVideoCommentsUsersViewModel();
            model.video = null;
            model.comments = null;
            model.users = users;
            model.videos = videos;
            return View(model);
        }

        public ActionResult Update(int vId = -1)
        {
            // Checks UserId rather than IsSignedIn, so a session with only AdminId is sent home.
            if (Session["UserId"] == null || vId == -1)
            {
                return RedirectToAction("index", "Home");
            }

            int UserId = Int32.Parse(Session["UserId"].ToString());
            // Finds the row only when it belongs to the signed-in user; anyone else's vId falls
            // back to the user's own list.
            var curVideo = db.VVideos.Where(v => v.VVideoId == vId && v.UserId == UserId).Select(v => new {v.VVideoId });
            if(curVideo.Count() == 0)
            {
                return RedirectToAction("uservideos");
            }
            VVideo userVideo = db.VVideos.Find(vId);
            // Hands the id to the view so the edit form can post it back as "vId".
            ViewBag.vId = vId;
            return View(userVideo);



        }
        
        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateVideo()
        {

            if (Session["UserId"] == null)
            {
                return RedirectToAction("index", "Home");
            }

            VVideo userVideo = db.VVideos.Find(Int32.Parse(Request["vId"]));
            // Ownership is checked again on post, since the posted "vId" can name any video.
            if (userVideo.UserId != Int32.Parse(Session["UserId"].ToString()))
            {
                return RedirectToAction("uservideos");
            }

            // Title, description and link are stored as posted, without the whitespace collapsing
            // AddVideo applies.
            userVideo.Title = Request["title"];

            userVideo.Description = Request["description"];

            userVideo.Link = Request["video-link"];

            userVideo.Category = Int32.Parse(Request["category"]);

            db.SaveChanges();
            ViewBag.updated = 1;

            return RedirectToAction("uservideos");

        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeleteVideo(int vId)
        {
            if (Session["UserId"] == null)
            {
                return RedirectToAction("index", "Home");
            }

            int UserId = Int32.Parse(Session["UserId"].ToString());
            // Same ownership check as Update: a vId the user does not own deletes nothing.
            var curVideo = db.VVideos.Where(v => v.VVideoId == vId && v.UserId == UserId).Select(v => new { v.VVideoId});
            if (curVideo.Count() == 0)
            {
                return RedirectToAction("uservideos");
            }
            VVideo userVideo = db.VVideos.Find(vId);
            // Only the database row is removed; no stored file is touched here.
            db.VVideos.Remove(userVideo);
            db.SaveChanges();

            ViewBag.deleted = 1;

            return RedirectToAction("uservideos");
        }

    }
}
