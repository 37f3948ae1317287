/*
 * Runs a console demo in one of two roles chosen by the first argument. The server echoes every
 * value it receives to all connected clients and announces its address over UDP. The client finds
 * the server through that broadcast, connects over TCP and sends each console line. Both roles run
 * until standard input ends, then shut down or disconnect.
 */
using System;
using TangentAPI;

namespace TangentAPI.Example
{
    // dotnet run --project example -- server IP TCPPORT UDPPORT
    // dotnet run --project example -- client UDPPORT TCPPORT
    public static class Program
    {
        /// <summary>
        /// Ports are parsed as short, so they must be at most 32767.
        /// </summary>
        public static void Main(string[] args)
        {
            if (args[0] == "server")
                RunServer(args[1], short.Parse(args[2]), short.Parse(args[3]));
            else
                RunClient(short.Parse(args[1]), short.Parse(args[2]));
        }

        private static void RunServer(string ipAddress, short tcpPort, short udpPort)
        {
            TAServer server = new TAServer();
            Console.WriteLine("addresses: " + string.Join(", ", (string[])server.GetIPAddresses()));
            server.ConnectedClient += clientID => Console.WriteLine("connected: client " + clientID);
            server.DisconnectedClient += clientID => Console.WriteLine("disconnected: client " + clientID);
            server.ReceivedDataFromClient += (clientID, data) =>
            {
                Console.WriteLine("client " + clientID + ": " + data);
                // Echoes each value to every connected client, the sender included.
                server.SendDataToAllClients(data);
            };
            server.Startup(ipAddress, tcpPort, 10);
            server.StartListening();
            server.StartBroadcastingIPAddress(udpPort);
            // Any line typed is ignored; only end of input stops the server.
            while (Console.ReadLine() != null)
            {
            }
            server.ShutDown();
        }

        private static void RunClient(short udpPort, short tcpPort)
        {
            TAClient client = new TAClient();
            // Waits for the server's UDP broadcast to learn its address before any TCP connection
            // is made.
            string ipAddress = client.GetServerIPAddress(udpPort);
            Console.WriteLine("server: " + ipAddress);
            client.ReceivedDataFromServer += data => Console.WriteLine("received: " + data);
            client.DisconnectedFromServer += () => Console.WriteLine("disconnected");
            client.ConnectToServer(ipAddress, tcpPort);
            string line;
            while ((line = Console.ReadLine()) != null)
                client.SendDataToServer(line);
            client.DisconnectFromServer();
        }
    }
}
