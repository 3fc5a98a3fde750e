/*
 * Dialog contract: a two-button message returning bool, and an action sheet returning a string.
 */
using System.Threading.Tasks;

namespace LanvaVel.Services
{
    public interface IMessageService
    {
        Task<bool> DisplayMessage(string message, string buttonOk, string cancel);

        Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] options);
    }
}
