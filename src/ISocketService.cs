/*
 * Contract to start and stop a socket service and ask whether it is running.
 */
using Obtevan.AppModel;
using System.Net.Sockets;
using Microsoft.Maui.Networking;

namespace Obtevan
{
    public interface ISocketService
    {
        void Start();
        void Stop();
        bool IsRunning();

    }
}
