/*
 * An immutable user id and email, both set once in the constructor.
 */
namespace ObleZo.Utilities.Model
{
    public class LoggerUserDetails
    {
        public string Id { get; }

        public string Email { get; }

        public LoggerUserDetails(string id, string email)
        {
            Id = id;
            Email = email;
        }
    }
}
