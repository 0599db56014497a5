using System.Configuration;
using Microsoft.EntityFrameworkCore;

namespace Vidola_Prototype_2.Models
{
    /// <summary>
    /// The site's database: SQLite through the connection string VidolaDBEntities3 in Web.config.
    /// </summary>
    public class VidolaDBEntities3 : DbContext
    {
        public DbSet<Comment> Comments { get; set; }
        public DbSet<User> Users { get; set; }
        public DbSet<VVideo> VVideos { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseSqlite(ConfigurationManager.ConnectionStrings["VidolaDBEntities3"].ConnectionString);
        }
    }
}
