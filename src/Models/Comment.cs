/*
 * Holds one comment's text and string timestamp, optionally tied by id to a video and a user.
 */
namespace Vidola_Prototype_2.Models
{
    public class Comment
    {
        public int CommentId { get; set; }
        public string CommentString { get; set; }
        public string DateTime { get; set; }

        public int? VVideoId { get; set; }

        public int? UserId { get; set; }
    }
}
