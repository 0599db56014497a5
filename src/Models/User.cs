/*
 * Holds a user account's fields; the data annotations let model validation reject a missing
 * password, or a missing or malformed email address.
 */
using System.ComponentModel.DataAnnotations;

namespace Vidola_Prototype_2.Models
{
    public class User
    {
        public int UserId { get; set; }

        public string Username { get; set; }

        [Required(ErrorMessage = "Password is required")]
        public string Hushhush { get; set; }

        public string MobileNumber { get; set; }

        [Required(ErrorMessage = "Email Address is required"),
        EmailAddress(ErrorMessage = "Please enter a valid email address.")]
        public string Email { get; set; }

        public int? Type { get; set; }
    }
}
