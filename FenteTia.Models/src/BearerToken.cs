/*
 * Holds an issued token string and its lifetime; ExpiresInMinutes and ExpiresAtUtc are set
 * separately, and nothing here keeps the two in step.
 */
namespace FenteTia.Models
{
    public class BearerToken
    {
        public required string Token
        {
            get;
            set;
        }
        public int ExpiresInMinutes
        {
            get;
            set;
        }
        public System.DateTime ExpiresAtUtc
        {
            get;
            set;
        }
    }
}
