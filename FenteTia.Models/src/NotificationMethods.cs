/*
 * Kind of change reported: add, delete or change, numbered from one.
 */
namespace FenteTia.Models
{
    public enum NotificationMethods
    {
        Add = 1,
        Delete,
        Change
    }
}
