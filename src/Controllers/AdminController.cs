/*
 * Signs in users whose Type is 1 by matching their email and password against the Users table, and
 * lets a signed-in admin list, edit, delete and upload videos. A successful admin sign-in stores
 * AdminId and IsSignedIn in the session. Every other action checks Session["AdminId"] first and
 * redirects away when it is missing, so sign-in must come before any admin work. Uploads save the
 * video file and the thumbnail under server folders and store their site-relative links on a new
 * VVideo row. Edits and deletes find rows by id and commit with SaveChanges on the controller's
 * single context.
 */
using Vidola_Prototype_2.Models;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Data;
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Vidola_Prototype_2.Controllers
{
    public class AdminController : Controller
    {
        //Database reference object
        VidolaDBEntities3 db;

        //AdminController constructor
        public AdminController()
        {
            // A new context is built for each controller instance, so all actions in one request
            // share it and its change tracking.
            db = new VidolaDBEntities3();
        }

        /// <summary>
        /// A signed-in admin goes straight to the admin home page and any other signed-in user goes
        /// to the site home, so only visitors who are not signed in see the form.
        /// </summary>
        public ActionResult Signin()
        {
            if (Session["AdminId"] != null)
            {
                return RedirectToAction("adminhome");
            }
            else if (Session["UserId"] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            return View();
        }
        [HttpPost]
        public ActionResult Signin(User user)
        {
            if (Session["AdminId"] != null)
            {
                return RedirectToAction("adminhome");
            }
            else if (Session["UserId"] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            // When model binding fails, the posted user is shown again so the view can display
            // field errors.
            if (ModelState.IsValid)
            {
                User model = new User();
                //Checks if email and password are correct  
                var results = (from u in db.Users
                               where u.Email == user.Email && u.Hushhush == user.Hushhush
                               select new
                               {
                                   u.UserId,
                                   u.Username,
                                   u.Email,
                                   u.Hushhush,
                                   u.MobileNumber
                               });

                //If email or password is wrong, reload signin page   
                if (results.Count() == 0)
                {
                    // TempData keeps the message through the redirect, so the Signin page can show
                    // it on the next request.
                    TempData["Error"] = "Sorry. We can't grant you access.";
                    Session["IsSignedIn"] = null;
                    Session["AdminId"] = null;
                    return RedirectToAction("Signin", ViewBag);
                }
                else
                {
                    //Else finds the admin by Id and assigns local user attributes to admin
                    foreach (var result in results)
                    {
                        // The anonymous projection has no Type column, so the full entity is
                        // loaded again by key to check it.
                        model = db.Users.Find(result.UserId);

                        //Checks whether user is an admin
                        if (model.Type == 1)
                        {
                            Session["IsSignedIn"] = 1;
                            Session["AdminId"] = model.UserId;
                            return RedirectToAction("adminhome");
                        }
                    }
                    // The credentials matched but no match is an admin, so the user is sent home
                    // and no session value is set.
                    return RedirectToAction("Index", "Home");
                }

            }
            return View(user);
        }

        /// <summary>
        /// Does the same check as the Signin POST, but reads email and password straight from the
        /// request fields with no model validation. An admin who is already signed in is sent to
        /// the site home here, not to the admin page.
        /// </summary>
        public ActionResult LoginAdmin()
        {
            if (Session["AdminId"] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            else if (Session["UserId"] != null)
            {
                return RedirectToAction("Index", "Home");
            }
            User model = new User();
            String email, password;
            email = Request["email"];
            password = Request["password"];
            //Checks if email and password are correct  
            var results = (from u in db.Users
                           where u.Email == email && u.Hushhush == password
                           select new
                           {
                               u.UserId,
                               u.Username,
                               u.Email,
                               u.Hushhush,
                               u.MobileNumber
                           });

            //If email or password is wrong, reload signin page   
            if (results.Count() == 0)
            {
                TempData["Error"] = "Sorry. We can't grant you access.";
                Session["IsSignedIn"] = null;
                Session["AdminId"] = null;
                return RedirectToAction("Signin", ViewBag);
            }
            else
            {
                //Else finds the admin by Id and assigns local user attributes to admin
                foreach (var result in results)
                {
                    model = db.Users.Find(result.UserId);

                    //Checks whether user is an admin
                    if (model.Type == 1)
                    {
                        Session["IsSignedIn"] = 1;
                        Session["AdminId"] = model.UserId;
                        return RedirectToAction("Adminhome");
                    }
                }
                return RedirectToAction("Index", "Home");
            }
        }



        public ActionResult Adminhome()
        {
            if (Session["AdminId"] == null)
            {
                return RedirectToAction("Index", "Home");
            }
            // ToList loads every row first, so the per-video Find calls and user queries in the
            // loop run after this query has finished.
            var query = db.VVideos.Select(v => new { v.VVideoId, v.Title, v.Description, v.Category, v.DateTime, v.ImgLink, v.Likes, v.Link, v.UserId })
                .ToList();

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            // Adds each video and then its owner's User, so the two lists line up index by index.
            // This holds only while every video has exactly one matching user. A video with no
            // matching user adds nothing to users and shifts every later pairing.
            foreach(var col in query)
            {
                var video = db.VVideos.Find(col.VVideoId);
                videos.Add(video);
                //Runs a query to return the username from the corresponding user.Id
                var usernames = (from u in db.Users
                                 where u.UserId == video.UserId
                                 select new
                                 {
                                     u.UserId,
                                     u.Username
                                 });


                //Usernames variable is scanned through
                foreach (var id in usernames)
                {
                    //username is assigned to the appropriate video
                    var user = db.Users.Find(id.UserId);
                    users.Add(user);
                }
            }

            // The view gets only the two lists; video and comments are left null because this page
            // shows no single video.
            VVideoCommentsUsersViewModel model = new VVideoCommentsUsersViewModel()
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(model);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult UpdateVideo()
        {
            if (Session["AdminId"] == null)
            {
                return RedirectToAction("Index", "Home");
            }
            // vId and category must be integer strings, since int.Parse throws otherwise. The
            // title, description and link fields overwrite the stored values as posted.
            int vId = int.Parse(Request["vId"]);
            var video = db.VVideos.Find(vId);
            video.Title = Request["title"];
            video.Description = Request["description"];
            video.Link = Request["video-link"];
            video.Category = int.Parse(Request["category"]);
            db.SaveChanges();
            ViewBag.updated = 1;
            return RedirectToAction("adminhome", ViewBag);
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult DeleteVideo(int vId)
        {
            if (Session["AdminId"] == null)
            {
                return RedirectToAction("Index", "Home");
            }
            //Finds video that matches id and removes it from DB
            VVideo vvideo = db.VVideos.Find(vId);
            if (vvideo != null)
            {
                db.VVideos.Remove(vvideo);
            }
            db.SaveChanges();
            ViewBag.deleted = 1;
            return RedirectToAction("adminhome", ViewBag);
        }

        /// <summary>
        /// -1 marks a request with no vId. Such requests, like those without an admin session, are
        /// sent to the site home.
        /// </summary>
        public ActionResult Update(int vId = -1)
        {
            // When both checks pass, the view gets the found video as its model and the id in
            // ViewBag.vId.
            if (Session["AdminId"] == null || vId == -1)
            {
                return RedirectToAction("Index", "Home");
            }
            var video = db.VVideos.Find(vId);
            ViewBag.vId = vId;
            return View(video);
        }

        public ActionResult Uploadnew()
        {
            if (Session["AdminId"] == null)
            {
                // Unlike the other admin actions, this one sends visitors who are not signed in to
                // the admin sign-in page rather than the site home.
                return RedirectToAction("signin", "Admin");
            }
            return View();
        }

        [HttpPost, ValidateAntiForgeryToken]
        public ActionResult AddVideo()
        {
            if (Session["AdminId"] == null)
            {
                return RedirectToAction("Index", "Home");
            }
            //Creates a new instance of video and Instantiates user inputs
            VVideo video = new VVideo();
            // Each run of whitespace, including newlines and tabs, becomes one space. For example,
            // "My   new\nclip" becomes "My new clip".
            video.Title = Regex.Replace(Request["title"], @"\s+", " ");
            video.Description = Regex.Replace(Request["description"], @"\s+", " ");
           
            //Checks if a file was posted
            var videoFile = Request.Files.Get(0);
            if (videoFile.FileName != "")
            { 
                //Modifies filename to correct format, unique so that no other upload is overwritten
                String filename = video.Title;
                // For the title "My clip" and the upload "movie.mp4", this gives "my-clip_", then
                // a 32-digit hex GUID with no hyphens, then "_movie.mp4". The random middle part
                // keeps two uploads with the same title and file name apart.
                filename = ToFileNamePart(filename) + "_" + Guid.NewGuid().ToString("N") + "_" + Path.GetFileName(videoFile.FileName);
                //Refuses a file that is not a video, which the server might run
                if (Array.IndexOf(UsersController.VideoExtensions, Path.GetExtension(filename).ToLower()) < 0)
                {
                    return RedirectToAction("uploadnew");
                }
                //Saves video in Server folder and adds relative URL to database
                var filePath = Server.MapPath("/Videos/" + filename);
                video.Link = "/Videos/" + filename;
                videoFile.SaveAs(filePath);
            }
            else
            {
                // When no video file is posted, this fixed link is stored instead.
                video.Link = "www.youtube.com/watch?v=eBEJnYG70yA";
            }
           
            // Today's date is stored as text in day/month/two-digit-year form, with no time part.
            video.DateTime = DateTime.Today.ToString("dd/MM/yy");
            video.Likes = 0;
            video.Category = int.Parse(Request["category"]);

            //Checks if a file was posted
            var thumbFile = Request.Files.Get(1);
            if (thumbFile.FileName != "")
            {
                String filenamethumb = video.Title;
                // The thumbnail name always ends in ".jpg", whatever type of image was posted.
                filenamethumb = ToFileNamePart(filenamethumb) + "_" + Guid.NewGuid().ToString("N") + ".jpg";
                //Saves thumbnail in Server folder and adds relative URL to database
                var thumbpath = Server.MapPath("/Images/Downloads/" + filenamethumb);
                video.ImgLink = "/Images/Downloads/" + filenamethumb;
                thumbFile.SaveAs(thumbpath);
            }
            else
            {
                //Assigns default image if file missing
                video.ImgLink = "/Images/Downloads/no-thumbnail.jpg";
            }
            // The new video is owned by the signed-in admin. The session value is turned back into
            // an int through its string form.
            video.UserId = int.Parse(Session["AdminId"].ToString());
            db.VVideos.Add(video);
            db.SaveChanges();
            return RedirectToAction("adminhome");
        }

        //Turns a title into a single file name segment (no folder separators or invalid characters)
        private static string ToFileNamePart(string title)
        {
            // Spaces become hyphens and the text is lowercased. Then each character in
            // Path.GetInvalidFileNameChars, which includes '/', becomes '-' as well. For example,
            // "A/B c" becomes "a-b-c". An empty title gives an empty string, so the file name then
            // begins with "_".
            char[] chars = title.Replace(" ", "-").ToLower().ToCharArray();
            char[] invalid = Path.GetInvalidFileNameChars();
            for (int i = 0; i < chars.Length; i++)
            {
                if (Array.IndexOf(invalid, chars[i]) >= 0)
                {
                    chars[i] = '-';
                }
            }
            return new string(chars);
        }
    }
}
