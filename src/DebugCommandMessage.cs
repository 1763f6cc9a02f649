/*
 * Message kinds for echoed debug text, numbered from 1, so zero matches no named kind.
 */
namespace Bubbles
{
    public enum DebugCommandMessage
    {
        Standard = 1,
        Error = 2,
        Warning = 3
    }
}
