/*
 * Exercises TAServer and TAClient end to end: the connection cap, stopping and restarting
 * listening, typed data, per-client and all-client sends, dropped clients, shut down, UDP address
 * discovery, address listing and removed handlers. The Server and Client wrappers push every event
 * into a BlockingCollection. Next waits on one of those collections, so each test reads events in
 * arrival order from its own thread.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TangentAPI;
using Xunit;

namespace TangentAPI.Tests
{
    // Each test runs on 127.0.0.1 with ports of its own.
    public class TangentAPITests
    {
        private const string Address = "127.0.0.1";

        /// <summary>
        /// A missing event fails the test after 5000 ms instead of blocking it forever.
        /// </summary>
        private static T Next<T>(BlockingCollection<T> events)
        {
            Assert.True(events.TryTake(out T item, 5000), "no event within 5 seconds");
            return item;
        }

        /// <summary>
        /// Starts a server already listening, with every event recorded for the test to wait on.
        /// </summary>
        private sealed class Server
        {
            public readonly TAServer m_Server = new TAServer();
            public readonly BlockingCollection<int> m_Connected = new BlockingCollection<int>();
            public readonly BlockingCollection<int> m_Disconnected = new BlockingCollection<int>();
            public readonly BlockingCollection<(int, object)> m_Received = new BlockingCollection<(int, object)>();

            public Server(short tcpPort, int maxClientConnections)
            {
                m_Server.ConnectedClient += m_Connected.Add;
                m_Server.DisconnectedClient += m_Disconnected.Add;
                m_Server.ReceivedDataFromClient += (clientID, data) => m_Received.Add((clientID, data));
                m_Server.Startup(Address, tcpPort, maxClientConnections);
                m_Server.StartListening();
            }

            /// <summary>
            /// Sorted, so assertions do not depend on the order the server reports its clients.
            /// </summary>
            public int[] ClientIDs()
            {
                return ((int[])m_Server.GetConnectedClientIDs()).OrderBy(id => id).ToArray();
            }
        }

        /// <summary>
        /// Connects at construction; handlers are attached first, so nothing sent at once is lost.
        /// </summary>
        private sealed class Client
        {
            public readonly TAClient m_Client = new TAClient();
            public readonly BlockingCollection<object> m_Received = new BlockingCollection<object>();
            public readonly BlockingCollection<bool> m_Disconnected = new BlockingCollection<bool>();

            public Client(short tcpPort)
            {
                m_Client.ReceivedDataFromServer += m_Received.Add;
                m_Client.DisconnectedFromServer += () => m_Disconnected.Add(true);
                m_Client.ConnectToServer(Address, tcpPort);
            }
        }

        [Fact]
        public void ServerAcceptsClientsUpToItsCap()
        {
            Server server = new Server(24101, 2);
            Client first = new Client(24101);
            Assert.Equal(1, Next(server.m_Connected));
            new Client(24101);
            Assert.Equal(2, Next(server.m_Connected));

            // With the cap of 2 reached, the third client is expected to be dropped: its
            // disconnect event fires and the server raises no connect event.
            Client third = new Client(24101);
            Next(third.m_Disconnected);
            Assert.Empty(server.m_Connected);

            first.m_Client.DisconnectFromServer();
            Assert.Equal(1, Next(server.m_Disconnected));
            // IDs are not reused: after client 1 leaves, the next client is expected to get 3.
            new Client(24101);
            Assert.Equal(3, Next(server.m_Connected));
            server.m_Server.ShutDown();
        }

        [Fact]
        public void StoppedServerRefusesNewClientsAndKeepsItsOwn()
        {
            Server server = new Server(24102, 10);
            new Client(24102);
            Assert.Equal(1, Next(server.m_Connected));

            server.m_Server.StopListening();
            // With listening stopped, a new connection is refused, yet client 1 stays listed.
            Assert.Throws<SocketException>(() => new TAClient().ConnectToServer(Address, 24102));
            Assert.Equal(new[] { 1 }, server.ClientIDs());

            server.m_Server.StartListening();
            new Client(24102);
            Assert.Equal(2, Next(server.m_Connected));
            server.m_Server.ShutDown();
        }

        [Fact]
        public void ServerReceivesWhatClientSendsWithItsType()
        {
            Server server = new Server(24103, 10);
            Client client = new Client(24103);
            // Values cross the wire in order and keep their type: string, int, byte array and
            // null.
            client.m_Client.SendDataToServer("text");
            client.m_Client.SendDataToServer(42);
            client.m_Client.SendDataToServer(new byte[] { 0, 1, 255 });
            client.m_Client.SendDataToServer(null);

            Assert.Equal("text", Assert.IsType<string>(Next(server.m_Received).Item2));
            Assert.Equal(42, Assert.IsType<int>(Next(server.m_Received).Item2));
            (int clientID, object data) = Next(server.m_Received);
            // The only connected client is expected to have ID 1.
            Assert.Equal(1, clientID);
            Assert.Equal(new byte[] { 0, 1, 255 }, Assert.IsType<byte[]>(data));
            Assert.Null(Next(server.m_Received).Item2);
            server.m_Server.ShutDown();
        }

        [Fact]
        public void ServerSendsToOneClientOrToAll()
        {
            Server server = new Server(24104, 10);
            Client first = new Client(24104);
            Client second = new Client(24104);
            Next(server.m_Connected);
            Next(server.m_Connected);

            server.m_Server.SendDataToClient(2, "second only");
            server.m_Server.SendDataToAllClients("all");
            // The first client gets only "all"; the second gets both values in the order they were
            // sent.
            Assert.Equal("all", Next(first.m_Received));
            Assert.Equal("second only", Next(second.m_Received));
            Assert.Equal("all", Next(second.m_Received));
            server.m_Server.ShutDown();
        }

        [Fact]
        public void ServerListsAndDropsClients()
        {
            Server server = new Server(24105, 10);
            Client first = new Client(24105);
            new Client(24105);
            Next(server.m_Connected);
            Next(server.m_Connected);
            Assert.Equal(new[] { 1, 2 }, server.ClientIDs());

            // Dropping a client raises the server's event and also ends the connection on the
            // client's side.
            server.m_Server.DisconnectClient(1);
            Assert.Equal(1, Next(server.m_Disconnected));
            Next(first.m_Disconnected);
            Assert.Equal(new[] { 2 }, server.ClientIDs());
            server.m_Server.ShutDown();
        }

        [Fact]
        public void ClientLeavesServer()
        {
            Server server = new Server(24106, 10);
            Client client = new Client(24106);
            Next(server.m_Connected);

            client.m_Client.DisconnectFromServer();
            Assert.Equal(1, Next(server.m_Disconnected));
            Next(client.m_Disconnected);
            Assert.Empty(server.ClientIDs());
            server.m_Server.ShutDown();
        }

        [Fact]
        public void ShutDownDropsClientsListenerAndBroadcast()
        {
            Server server = new Server(24107, 10);
            Client first = new Client(24107);
            Client second = new Client(24107);
            Next(server.m_Connected);
            Next(server.m_Connected);
            server.m_Server.StartBroadcastingIPAddress(24207);

            server.m_Server.ShutDown();
            // Both clients drop during shut down in no fixed order, so the IDs are sorted before
            // comparing.
            Assert.Equal(new[] { 1, 2 }, new[] { Next(server.m_Disconnected), Next(server.m_Disconnected) }.OrderBy(id => id));
            Next(first.m_Disconnected);
            Next(second.m_Disconnected);
            // After shut down, neither the TCP listener nor the UDP broadcast answers.
            Assert.Throws<SocketException>(() => new TAClient().ConnectToServer(Address, 24107));
            Assert.Throws<SocketException>(() => new TAClient().GetServerIPAddress(24207));
        }

        [Fact]
        public void ClientFindsBroadcastingServer()
        {
            // No listening is started; broadcasting needs only Startup, and the client reads back
            // the address given to it.
            TAServer server = new TAServer();
            server.Startup(Address, 24108, 10);
            server.StartBroadcastingIPAddress(24208);
            Assert.Equal(Address, new TAClient().GetServerIPAddress(24208));

            server.StopBroadcastingIPAddress();
            Assert.Throws<SocketException>(() => new TAClient().GetServerIPAddress(24208));
        }

        [Fact]
        public void ServerListsThisMachinesIPv4Addresses()
        {
            // The list must include loopback and hold IPv4 addresses only.
            string[] addresses = Assert.IsType<string[]>(new TAServer().GetIPAddresses());
            Assert.Contains(Address, addresses);
            Assert.All(addresses, address => Assert.Equal(AddressFamily.InterNetwork, IPAddress.Parse(address).AddressFamily));
        }

        [Fact]
        public void RemovedHandlersAreNotCalled()
        {
            Server server = new Server(24110, 10);
            TAClient client = new TAClient();
            BlockingCollection<object> received = new BlockingCollection<object>();
            BlockingCollection<bool> disconnected = new BlockingCollection<bool>();
            // The handlers are kept in variables so the same delegate instances can later be
            // removed with -=.
            _ITAClientEvents_ReceivedDataFromServerEventHandler onReceived = received.Add;
            _ITAClientEvents_DisconnectedFromServerEventHandler onDisconnected = () => disconnected.Add(true);
            client.ReceivedDataFromServer += onReceived;
            client.DisconnectedFromServer += onDisconnected;
            client.ConnectToServer(Address, 24110);
            Next(server.m_Connected);
            server.m_Server.SendDataToClient(1, "first");
            Assert.Equal("first", Next(received));

            client.ReceivedDataFromServer -= onReceived;
            client.DisconnectedFromServer -= onDisconnected;
            BlockingCollection<bool> disconnectedAgain = new BlockingCollection<bool>();
            // Values arrive in order before the disconnect. Once this new handler fires, "second"
            // has already been handled, so the empty checks below show the removed handlers stayed
            // silent.
            client.DisconnectedFromServer += () => disconnectedAgain.Add(true);
            server.m_Server.SendDataToClient(1, "second");
            server.m_Server.DisconnectClient(1);
            Next(disconnectedAgain);
            Assert.Empty(received);
            Assert.Empty(disconnected);
            server.m_Server.ShutDown();
        }
    }
}
