/*
 * Checks that the home page lists the three most-liked videos in order of likes, with the
 * uploader's name.
 */
using System.Threading.Tasks;
using Xunit;

namespace Vidola.Tests
{
    public class HomeTests
    {
        [Fact]
        public async Task HomeListsTheThreeMostLikedVideosWithTheirUploaders()
        {
            var member = await Visitor.SignUp();
            var titles = new string[4];
            // Video i gets 3 + i likes, so 3, 4, 5 and 6, all from the same member. Repeated
            // LikeThis calls keep adding likes. The video with 3 is left out, and the rest must
            // appear in the order 6, 5, 4.
            for (int i = 0; i < 4; i++)
            {
                titles[i] = Visitor.Unique("top");
                long vId = await member.Upload(titles[i], 3);
                for (int like = 0; like < 3 + i; like++)
                {
                    await member.Http.GetAsync("Users/LikeThis?vId=" + vId);
                }
            }

            string home = await new Visitor().Page("");

            Assert.DoesNotContain(titles[0], home);
            int third = home.IndexOf(titles[1]), second = home.IndexOf(titles[2]), first = home.IndexOf(titles[3]);
            // The page is passed as the message so a failure prints it.
            Assert.True(first >= 0 && first < second && second < third, home);
            Assert.Contains("by " + member.Name, home);
        }
    }
}
