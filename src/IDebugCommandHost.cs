/*
 * Contract for a debug console host. A command is registered by name with a description and a
 * callback that gets the host, the command and a list of argument strings. Text is echoed at three
 * levels to registered listeners, and executioners are pushed and popped as a stack.
 */
using System.Collections.Generic;

namespace Bubbles
{
    public delegate void DebugCommandExecute(IDebugCommandHost host, string command, IList<string> arguments);
    
    public interface IDebugCommandHost : IDebugCommandExecutioner, IDebugEchoListner
    {
        void RegisterCommand(string command, string description, DebugCommandExecute callback);
        void UnregisterCommand(string command);

        void Echo(string text);
        void EchoWarning(string text);
        void EchoError(string text);
        
        void RegisterEchoListner(IDebugEchoListner listner);
        void UnregisterEchoListner(IDebugEchoListner listner);

        void PushExecutioner(IDebugCommandExecutioner executioner);
        void PopExecutioner();
    }
}
