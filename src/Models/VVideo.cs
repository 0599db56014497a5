/*
 * Holds one video's title, link, image link, description and string timestamp, with a nullable
 * like count, category number and owning user id.
 */
namespace Vidola_Prototype_2.Models
{
    public class VVideo
    {
        public int VVideoId { get; set; }
        public string Title { get; set; }
        public string Link { get; set; }
        public string DateTime { get; set; }
        public string Description { get; set; }

        public int? Likes { get; set; }

        public int? Category { get; set; }

        public string ImgLink { get; set; }

        public int? UserId { get; set; }
    }
}
