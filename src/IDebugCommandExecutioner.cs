/*
 * Contract for any object that takes a whole command as a single string.
 */
namespace Bubbles
{
    public interface IDebugCommandExecutioner
    {
        void ExecuteCommand(string command);
    }
}
