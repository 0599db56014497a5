/*
 * Serves the public pages of the video site from one Entity Framework context: a forgot-password
 * flow, a single-video page with its comments, a title-word search, a top-liked home page,
 * fixed-category listings and static info pages. Most list actions repeat one pattern: query the
 * matching video ids, reload each full entity with Find, then query its uploader and add the
 * matching users. The resulting VVideoCommentsUsersViewModel carries parallel videos and users
 * lists, so the view can pair them by index when each video has one matching uploader. Each
 * request gets a new controller instance, so the context and category array are per request.
 */
namespace Vidola_Prototype_2.Controllers
{
    using Models;
    using System.Linq;
    using System.Web.Mvc;
    using System.Net.Mail;
    using System.Net;
    using System;
    using System.Collections.Generic;
    using System.Configuration;

    public class HomeController : Controller
    {
        /// <summary>
        /// One context is created in the constructor and shared by every query in the action that
        /// runs.
        /// </summary>
        VidolaDBEntities3 db;
        /// <summary>
        /// Index order matters: the numeric Category codes used by the list actions match positions
        /// in this array.
        /// </summary>
        string[] categories;

        public HomeController()
        {
            db = new VidolaDBEntities3();
            categories = new string[] { "Music", "Movie", "News", "Games", "Sports", "Entertainment", "Funny", "History" };
        }

        /// <summary>
        /// Anyone already holding a UserId or AdminId in session is sent to the sign-in action
        /// instead of seeing the form.
        /// </summary>
        public ActionResult ForgotPassword()
        {
            if ((Session["UserId"] != null) || (Session["AdminId"] != null))
            {
                return RedirectToAction("signin", "Users");
            }
            return View();
        }

        /// <summary>
        /// Reads the address from the request, finds the matching user and mails that user's stored
        /// Email, Username and Hushhush fields. Every path ends in a redirect to sign-in; only the
        /// mail attempt sets TempData["Message"].
        /// </summary>
        public ActionResult HandleForgotPassword()
        {
            if ((Session["UserId"] != null) || (Session["AdminId"] != null))
            {
                return RedirectToAction("signin", "Users");
            }

            bool isUserExist;
            string email = Request["email"];
            // The lookup compares the whole submitted string to Email, so a comma-separated value
            // only passes if a stored Email equals it exactly.
            isUserExist = db.Users.Where(u => u.Email == email).Select(u => new { UserId = u.UserId, Username = u.Username, Hushhush = u.Hushhush }).Count() > 0;
            User user = new User();

            if (isUserExist == false)
            {
                // An unknown address redirects without setting any message, so the page looks the
                // same as for signed-in visitors.
                return RedirectToAction("signin", "Users");
            }
            else
            {
                var userQuery = db.Users.Where(u => u.Email == email)
                .Select(u => new { UserId = u.UserId, Username = u.Username, Hushhush = u.Hushhush });

                // If several users share the address, each Find overwrites user and the last row
                // returned wins.
                foreach (var userRow in userQuery)
                {
                    user = db.Users.Find(userRow.UserId);
                }

            }

            try
            {
                string senderAddress = "sender@mail.example";
                string fromMail = "sender@mail.example";
                string fromPassword = "<smtp-password>";
                string toMail = email;

                MailAddressCollection recipients = new MailAddressCollection();

                string[] addresses = toMail.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (string address in addresses)
                {
                    MailAddress toAddress = new MailAddress(address, "Custom display name");
                    recipients.Add(toAddress);
                }

                MailMessage message = new MailMessage();
                // Host, port and SSL come from appSettings; a missing SmtpPort or SmtpSsl makes
                // the Parse calls throw, which the catch below turns into the message.
                SmtpClient smtp = new SmtpClient(ConfigurationManager.AppSettings["SmtpHost"]);
                message.Body = "You forgot your password but here are the credentials for you!\n\n Email: " + user.Email +
                    " \nUsername: " + user.Username + "\n Password: " + user.Hushhush;
                message.From = new MailAddress(senderAddress);
                foreach (MailAddress recipient in recipients)
                {
                    message.To.Add(recipient);
                }
                message.Subject = "Forgot Password Request";
                smtp.Port = Int32.Parse(ConfigurationManager.AppSettings["SmtpPort"]);
                smtp.Credentials = new NetworkCredential(fromMail, fromPassword);
                smtp.EnableSsl = Boolean.Parse(ConfigurationManager.AppSettings["SmtpSsl"]);
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.Send(message);
                TempData["Message"] = "Sent";
            }
            catch (Exception error)
            {
                TempData["Message"] = error.Message;
            }

            return RedirectToAction("signin", "Users");
        }

        /// <summary>
        /// Without a vId in the request this shows video 2. If no row has that id, video stays a
        /// fresh VVideo, so its Title is whatever that type holds by default and the comment query
        /// uses its default VVideoId.
        /// </summary>
        public ActionResult Single(int vId = 2)
        {
            var videoQuery = db.VVideos.Where(v => v.VVideoId == vId)
                .Select(v => new { VVideoId = v.VVideoId });

            VVideo video = new VVideo();
            foreach (var videoRow in videoQuery)
            {
                video = db.VVideos.Find(videoRow.VVideoId);
            }

            // The join only narrows to comments whose VVideoId equals the video's; each comment is
            // then reloaded in full by its id.
            var query = from v in db.VVideos
                        join c in db.Comments
                        on v.VVideoId equals c.VVideoId
                        where v.VVideoId == video.VVideoId
                        select new { CommentId = c.CommentId };

            List<User> userList = new List<User>();
            List<Comment> comments = new List<Comment>();
            foreach (var commentRow in query)
            {
                Comment cmt = db.Comments.Find(commentRow.CommentId);
                comments.Add(cmt);

                // users gets one entry per matching user row, so it lines up with comments by
                // index only when each comment's UserId matches exactly one user.
                var userquery = db.Users.Where(p => p.UserId == cmt.UserId).Select(p => new { UserId = p.UserId, Username = p.Username });
                foreach (var usr in userquery)
                {
                    User commenter = db.Users.Find(usr.UserId);
                    userList.Add(commenter);
                }
            }

            VVideoCommentsUsersViewModel results = new VVideoCommentsUsersViewModel
            {
                video = video,
                comments = comments,
                users = userList
            };

            ViewBag.Title = video.Title;
            return View(results);
        }

        /// <summary>
        /// Matches t against whole words of each title, ignoring case. With t = "music", the title
        /// "Live Music Night" splits into live, music and night and is included, while "Musical" or
        /// "music!" would not match.
        /// </summary>
        public ActionResult Search(String t)
        {
            var videosQuery = db.VVideos.Select(v => new { VVideoId = v.VVideoId, Title = v.Title });
            // Only an empty video table takes this branch; a search that matches nothing still
            // reaches the model below with empty lists.
            if (videosQuery.Count() == 0)
            {
                ViewBag.Error = "No Videos Found";
                // The ViewBag itself is passed as the model here, unlike the
                // VVideoCommentsUsersViewModel used on the normal path.
                return View(ViewBag);
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            foreach (var videoRow in videosQuery)
            {
                VVideo vd = db.VVideos.Find(videoRow.VVideoId);
                String title = vd.Title.ToLower();
                // Splitting on single spaces leaves empty strings for doubled spaces; a null t
                // gives null from t?.ToLower(), which never equals any of these strings.
                String[] tagsInDB = title.Split(new char[] { ' ' });
                bool found = false;

                foreach (String tag in tagsInDB)
                {
                    if (t?.ToLower() == tag)
                        found = true;
                }
                if (found == true)
                {
                    videos.Add(vd);
                    var userQuery = db.Users.Where(u => u.UserId == vd.UserId)
                        .Select(u => new { UserId = u.UserId, Username = u.Username });

                    foreach (var userRow in userQuery)
                    {
                        User usr = db.Users.Find(userRow.UserId);
                        users.Add(usr);
                    }

                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// Builds the home page from the three most-liked videos, or fewer when the table holds
        /// fewer than three.
        /// </summary>
        public ActionResult Index()
        {
            // Only id and Likes are projected; the lightweight VVideo copies are used for sorting,
            // and the full rows are loaded again afterward.
            var likesQuery = db.VVideos.Select(v => new { VVideoId = v.VVideoId, Likes = v.Likes });
            var rankedVideos = new List<VVideo>();
            foreach (var videoRow in likesQuery)
            {
                VVideo rankedVideo = new VVideo();
                rankedVideo.VVideoId = videoRow.VVideoId;
                rankedVideo.Likes = videoRow.Likes;
                rankedVideos.Add(rankedVideo);
            }

            // Each pass keeps the prefix up to i in descending Likes order by swapping the new
            // item past smaller ones: [1,3,2] becomes [3,1,2] at i = 1 and [3,2,1] at i = 2. Swaps
            // need both Likes values present, so an entry with null Likes is never moved and keeps
            // its original position.
            for (int i = 0; i < rankedVideos.Count(); i++)
            {
                for (int j = 0; j < i; j++)
                {
                    if (rankedVideos[i].Likes > rankedVideos[j].Likes && rankedVideos[i].Likes.HasValue && rankedVideos[j].Likes.HasValue)
                    {
                        VVideo temp = rankedVideos[i];
                        rankedVideos[i] = rankedVideos[j];
                        rankedVideos[j] = temp;
                    }
                }
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            // Takes at most the first three sorted entries and reloads each by id so the view gets
            // the complete VVideo.
            for (int count = 0; count < 3 && count < rankedVideos.Count; count++)
            {
                VVideo videoResult = db.VVideos.Find(rankedVideos[count].VVideoId);
                videos.Add(videoResult);

                var userQuery = db.Users.Where(u => u.UserId == videoResult.UserId)
                    .Select(u => new { UserId = u.UserId, Username = u.Username });

                foreach (var userRow in userQuery)
                {
                    User usr = db.Users.Find(userRow.UserId);
                    users.Add(usr);
                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// Lists every video with Category 5, the index of "Entertainment" in categories. The empty
        /// case returns the ViewBag as the model, just like Search.
        /// </summary>
        public ActionResult Shows()
        {
            var videosQuery = db.VVideos.Where(v => v.Category == 5).Select(v => new { VVideoId = v.VVideoId });
            if (videosQuery.Count() == 0)
            {
                ViewBag.Error = "No Videos Found";
                return View(ViewBag);
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            foreach (var videoRow in videosQuery)
            {
                VVideo videoResult = db.VVideos.Find(videoRow.VVideoId);
                videos.Add(videoResult);

                var userQuery = db.Users.Where(u => u.UserId == videoResult.UserId)
                    .Select(u => new { UserId = u.UserId, Username = u.Username });

                foreach (var userRow in userQuery)
                {
                    User usr = db.Users.Find(userRow.UserId);
                    users.Add(usr);
                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// Lists videos with Category 1, the index of "Movie" in categories, using the same
        /// load-then-find pattern as Shows.
        /// </summary>
        public ActionResult Movies()
        {
            var videosQuery = db.VVideos.Where(v => v.Category == 1).Select(v => new { VVideoId = v.VVideoId });
            if (videosQuery.Count() == 0)
            {
                ViewBag.Error = "No Videos Found";
                return View(ViewBag);
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            foreach (var videoRow in videosQuery)
            {
                VVideo videoResult = db.VVideos.Find(videoRow.VVideoId);
                videos.Add(videoResult);

                var userQuery = db.Users.Where(u => u.UserId == videoResult.UserId)
                    .Select(u => new { UserId = u.UserId, Username = u.Username });

                foreach (var userRow in userQuery)
                {
                    User usr = db.Users.Find(userRow.UserId);
                    users.Add(usr);
                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// Lists videos with Category 7, the index of "History" in categories.
        /// </summary>
        public ActionResult History()
        {
            var videosQuery = db.VVideos.Where(v => v.Category == 7).Select(v => new { VVideoId = v.VVideoId });
            if (videosQuery.Count() == 0)
            {
                ViewBag.Error = "No Videos Found";
                return View(ViewBag);
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            foreach (var videoRow in videosQuery)
            {
                VVideo videoResult = db.VVideos.Find(videoRow.VVideoId);
                videos.Add(videoResult);

                var userQuery = db.Users.Where(u => u.UserId == videoResult.UserId)
                    .Select(u => new { UserId = u.UserId, Username = u.Username });

                foreach (var userRow in userQuery)
                {
                    User usr = db.Users.Find(userRow.UserId);
                    users.Add(usr);
                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// Lists videos with Category 4, the index of "Sports" in categories.
        /// </summary>
        public ActionResult Sports()
        {
            var videosQuery = db.VVideos.Where(v => v.Category == 4).Select(v => new { VVideoId = v.VVideoId });
            if (videosQuery.Count() == 0)
            {
                ViewBag.Error = "No Videos Found";
                return View(ViewBag);
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            foreach (var videoRow in videosQuery)
            {
                VVideo videoResult = db.VVideos.Find(videoRow.VVideoId);
                videos.Add(videoResult);

                var userQuery = db.Users.Where(u => u.UserId == videoResult.UserId)
                    .Select(u => new { UserId = u.UserId, Username = u.Username });

                foreach (var userRow in userQuery)
                {
                    User usr = db.Users.Find(userRow.UserId);
                    users.Add(usr);
                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// Lists videos with Category 0, the index of "Music" in categories.
        /// </summary>
        public ActionResult Songs()
        {
            var videosQuery = db.VVideos.Where(v => v.Category == 0).Select(v => new { VVideoId = v.VVideoId });
            if (videosQuery.Count() == 0)
            {
                ViewBag.Error = "No Videos Found";
                return View(ViewBag);
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            foreach (var videoRow in videosQuery)
            {
                VVideo videoResult = db.VVideos.Find(videoRow.VVideoId);
                videos.Add(videoResult);

                var userQuery = db.Users.Where(u => u.UserId == videoResult.UserId)
                    .Select(u => new { UserId = u.UserId, Username = u.Username });

                foreach (var userRow in userQuery)
                {
                    User usr = db.Users.Find(userRow.UserId);
                    users.Add(usr);
                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// Lists videos with Category 2, the index of "News" in categories.
        /// </summary>
        public ActionResult News()
        {
            var videosQuery = db.VVideos.Where(v => v.Category == 2).Select(v => new { VVideoId = v.VVideoId });
            if (videosQuery.Count() == 0)
            {
                ViewBag.Error = "No Videos Found";
                return View(ViewBag);
            }

            List<VVideo> videos = new List<VVideo>();
            List<User> users = new List<User>();

            foreach (var videoRow in videosQuery)
            {
                VVideo videoResult = db.VVideos.Find(videoRow.VVideoId);
                videos.Add(videoResult);

                var userQuery = db.Users.Where(u => u.UserId == videoResult.UserId)
                    .Select(u => new { UserId = u.UserId, Username = u.Username });

                foreach (var userRow in userQuery)
                {
                    User usr = db.Users.Find(userRow.UserId);
                    users.Add(usr);
                }
            }

            VVideoCommentsUsersViewModel result = new VVideoCommentsUsersViewModel
            {
                video = null,
                comments = null,
                users = users,
                videos = videos
            };
            return View(result);
        }

        /// <summary>
        /// This and the remaining actions render their view with no model and no session check.
        /// </summary>
        public ActionResult About()
        {
            return View();
        }

        public ActionResult Press()
        {
            return View();
        }

        public ActionResult Copyright()
        {
            return View();
        }

        public ActionResult Creators()
        {
            return View();
        }

        public ActionResult Developers()
        {
            return View();
        }

        public ActionResult Terms()
        {
            return View();
        }

        public ActionResult Privacy()
        {
            return View();
        }

        public ActionResult Trysomethingnew()
        {
            return View();
        }
    }
}
