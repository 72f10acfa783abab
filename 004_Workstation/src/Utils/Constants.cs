/*
 * Holds one shared text constant for when no users are found.
 */
namespace Workstation.Utils
{
    public static class Constants
    {
        public const string NoUsersFoundText = "No users found";
    }
}
