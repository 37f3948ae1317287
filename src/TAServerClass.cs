/*
 * Implements the TCP server, with an optional UDP announcement of its address. Startup only
 * records settings, so StartListening and StartBroadcastingIPAddress must follow it. The accept
 * thread gives each connection a new ID, stores it in m_Clients and starts a reader thread. That
 * thread forwards received items and, when reading ends, removes the entry and reports the
 * disconnect. Every access to m_Clients locks the dictionary, because these threads and COM
 * callers share it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace TangentAPI
{
    [Guid("8EAB8879-5CFA-4CB8-89A7-51E3891902A4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("TangentAPI._ITAServerEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class TAServerClass : ITAServer, TAServer, _ITAServerEvents_Event
    {
        public TAServerClass()
        {
            m_EventProvider = new _ITAServerEvents_EventProvider(m_ConnectionPoint);
        }

        [DispId(1)]
        public virtual void Startup([In][MarshalAs(UnmanagedType.BStr)] string ipAddress, [In] short tcpPort, [In] int maxClientConnections)
        {
            // IPAddress.Parse throws FormatException for text that is not an address.
            m_IPAddress = IPAddress.Parse(ipAddress);
            m_Listener = new TcpListener(m_IPAddress, (ushort)tcpPort);
            // AcceptClients compares this limit with the current count; a value of 0 closes every
            // connection at once.
            m_MaxClientConnections = maxClientConnections;
        }
        [DispId(2)]
        public virtual void ShutDown()
        {
            StopBroadcastingIPAddress();
            StopListening();
            // Closing the sockets leaves the entries in place; only ReadClient removes them, after
            // its TAData.Receive returns.
            lock (m_Clients)
                foreach (TcpClient client in m_Clients.Values)
                    client.Close();
        }
        [DispId(3)]
        public virtual void SendDataToClient([In] int ClientID, [In][MarshalAs(UnmanagedType.Struct)] object data)
        {
            TcpClient client;
            // Only the lookup is locked, so a slow write does not block other threads; an unknown
            // ID makes the indexer throw KeyNotFoundException.
            lock (m_Clients)
                client = m_Clients[ClientID];
            TAData.Write(client.GetStream(), data);
        }
        [DispId(4)]
        public virtual void SendDataToAllClients([In][MarshalAs(UnmanagedType.Struct)] object data)
        {
            List<TcpClient> clients;
            // Copying the values under the lock lets reader threads remove entries while the
            // writes run, without breaking the enumeration.
            lock (m_Clients)
                clients = new List<TcpClient>(m_Clients.Values);
            foreach (TcpClient client in clients)
                TAData.Write(client.GetStream(), data);
        }
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual object GetConnectedClientIDs()
        {
            lock (m_Clients)
                return m_Clients.Keys.ToArray();
        }
        [DispId(6)]
        public virtual void DisconnectClient([In] int ClientID)
        {
            lock (m_Clients)
                m_Clients[ClientID].Close();
        }
        [DispId(7)]
        public virtual void StartBroadcastingIPAddress([In] short udpPort)
        {
            // Finds the interface entry for the Startup address to learn its subnet mask.
            UnicastIPAddressInformation information = GetIPv4AddressInformation().FirstOrDefault(i => i.Address.Equals(m_IPAddress));
            if (information == null)
                throw new InvalidOperationException("No network interface holds " + m_IPAddress);
            byte[] address = m_IPAddress.GetAddressBytes();
            byte[] mask = information.IPv4Mask.GetAddressBytes();
            for (int i = 0; i < address.Length; i++)
                address[i] |= (byte)~mask[i];
            IPEndPoint endPoint = new IPEndPoint(new IPAddress(address), (ushort)udpPort);
            byte[] datagram = Encoding.ASCII.GetBytes(m_IPAddress.ToString());
            // Fires immediately and then every 1000 ms on a thread-pool thread, opening a fresh
            // broadcast-enabled UdpClient for each send.
            m_BroadcastTimer = new Timer(state =>
            {
                using (UdpClient udpClient = new UdpClient())
                {
                    udpClient.EnableBroadcast = true;
                    udpClient.Send(datagram, datagram.Length, endPoint);
                }
            }, null, 0, 1000);
        }
        [DispId(8)]
        public virtual void StopBroadcastingIPAddress()
        {
            // The null check lets ShutDown run even when broadcasting was never started.
            if (m_BroadcastTimer != null)
                m_BroadcastTimer.Dispose();
        }
        [DispId(9)]
        public virtual void StartListening()
        {
            m_Listener.Start();
            // Background thread, so the caller returns at once and the accept loop does not keep
            // the process alive.
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }
        [DispId(10)]
        public virtual void StopListening()
        {
            // Stopping the listener makes a pending AcceptTcpClient throw, which ends
            // AcceptClients.
            m_Listener.Stop();
        }
        [DispId(11)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual object GetIPAddresses()
        {
            // Lists every IPv4 unicast address of every interface, the candidates for Startup's
            // address.
            return GetIPv4AddressInformation().Select(information => information.Address.ToString()).ToArray();
        }

        public virtual event _ITAServerEvents_ReceivedDataFromClientEventHandler ReceivedDataFromClient
        {
            add
            {
                m_EventProvider.ReceivedDataFromClient += value;
            }
            remove
            {
                m_EventProvider.ReceivedDataFromClient -= value;
            }
        }

        public virtual event _ITAServerEvents_ConnectedClientEventHandler ConnectedClient
        {
            add
            {
                m_EventProvider.ConnectedClient += value;
            }
            remove
            {
                m_EventProvider.ConnectedClient -= value;
            }
        }

        public virtual event _ITAServerEvents_DisconnectedClientEventHandler DisconnectedClient
        {
            add
            {
                m_EventProvider.DisconnectedClient += value;
            }
            remove
            {
                m_EventProvider.DisconnectedClient -= value;
            }
        }

        private void AcceptClients()
        {
            // A SocketException from a stopped listener or an InvalidOperationException from one
            // never started ends the loop quietly.
            try
            {
                while (true)
                {
                    TcpClient client = m_Listener.AcceptTcpClient();
                    int clientID;
                    lock (m_Clients)
                    {
                        // Over the limit the connection is closed without any ID or event, e.g.
                        // with a limit of 2 and two clients a third is turned away.
                        if (m_Clients.Count >= m_MaxClientConnections)
                        {
                            client.Close();
                            continue;
                        }
                        // IDs start at 1 and each accepted connection takes the next one, so a
                        // departed client's ID is not handed out again.
                        clientID = ++m_LastClientID;
                        m_Clients.Add(clientID, client);
                    }
                    // Sinks are called outside the lock and before the reader thread starts, so
                    // ConnectedClient comes before any data from that client.
                    foreach (_ITAServerEvents sink in m_ConnectionPoint.GetSinks())
                        sink.ConnectedClient(clientID);
                    new Thread(() => ReadClient(clientID, client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException)
            {
            }
            catch (InvalidOperationException)
            {
            }
        }

        private void ReadClient(int clientID, TcpClient client)
        {
            TAData.Receive(client, data =>
            {
                foreach (_ITAServerEvents sink in m_ConnectionPoint.GetSinks())
                    sink.ReceivedDataFromClient(clientID, data);
            });
            // The entry is removed before DisconnectedClient is raised, so handlers no longer see
            // the ID in GetConnectedClientIDs.
            lock (m_Clients)
                m_Clients.Remove(clientID);
            foreach (_ITAServerEvents sink in m_ConnectionPoint.GetSinks())
                sink.DisconnectedClient(clientID);
        }

        private static IEnumerable<UnicastIPAddressInformation> GetIPv4AddressInformation()
        {
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                foreach (UnicastIPAddressInformation information in networkInterface.GetIPProperties().UnicastAddresses)
                    if (information.Address.AddressFamily == AddressFamily.InterNetwork)
                        yield return information;
        }

        private readonly TAConnectionPoint m_ConnectionPoint = new TAConnectionPoint();
        private readonly _ITAServerEvents_EventProvider m_EventProvider;
        /// <summary>
        /// Maps client IDs to open connections and also serves as the lock for itself and
        /// m_LastClientID.
        /// </summary>
        private readonly Dictionary<int, TcpClient> m_Clients = new Dictionary<int, TcpClient>();
        private IPAddress m_IPAddress;
        private TcpListener m_Listener;
        private int m_MaxClientConnections;
        /// <summary>
        /// The last ID handed out; it changes only under the m_Clients lock.
        /// </summary>
        private int m_LastClientID;
        private Timer m_BroadcastTimer;
    }
}
