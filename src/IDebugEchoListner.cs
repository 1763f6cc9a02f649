/*
 * Receives echoed text together with its DebugCommandMessage kind.
 */
namespace Bubbles
{
    public interface IDebugEchoListner
    {
        void Echo(DebugCommandMessage messageType, string text);
    }
}
