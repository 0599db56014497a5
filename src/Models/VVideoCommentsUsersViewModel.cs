/*
 * Bundles one video with lists of comments, users and videos, so a single object carries them all
 * together.
 */
using System.Collections.Generic;

namespace Vidola_Prototype_2.Models
{
    public class VVideoCommentsUsersViewModel
    {
        public VVideo video { get; set; }
        public List<Comment> comments { get; set; }
        public List<User> users { get; set; }
        public List<VVideo> videos { get; set; }
    }
}
