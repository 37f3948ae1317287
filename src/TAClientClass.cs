/*
 * Implements the client side over TCP. ConnectToServer opens the connection and starts a
 * background thread that hands each received item to the event sinks, while SendDataToServer
 * writes through TAData on the same stream. GetServerIPAddress waits for one UDP datagram carrying
 * the server's address as ASCII text, the form the server broadcasts. Subscriptions go to an event
 * provider built over m_ConnectionPoint, and the reader thread raises events through that
 * connection point's sinks.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace TangentAPI
{
    [Guid("7B84BB88-6FFB-4717-BDFF-B1394777DBFD")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("TangentAPI._ITAClientEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class TAClientClass : ITAClient, TAClient, _ITAClientEvents_Event
    {
        public TAClientClass()
        {
            m_EventProvider = new _ITAClientEvents_EventProvider(m_ConnectionPoint);
        }

        [DispId(1)]
        public virtual void ConnectToServer([In][MarshalAs(UnmanagedType.BStr)] string ipAddress, [In] short tcpPort)
        {
            // The cast turns a negative short back into a high port, e.g. -15536 becomes 50000.
            TcpClient client = new TcpClient(ipAddress, (ushort)tcpPort);
            m_Client = client;
            // The lambda captures the local client, so this reader keeps its own connection even
            // if a later ConnectToServer replaces m_Client.
            new Thread(() => ReadServer(client)) { IsBackground = true }.Start();
        }
        [DispId(2)]
        public virtual void DisconnectFromServer()
        {
            // Requires a prior ConnectToServer, because m_Client stays null until then.
            m_Client.Close();
        }
        [DispId(3)]
        public virtual void SendDataToServer([In][MarshalAs(UnmanagedType.Struct)] object data)
        {
            TAData.Write(m_Client.GetStream(), data);
        }
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual string GetServerIPAddress([In] short udpPort)
        {
            using (UdpClient udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, (ushort)udpPort)))
            {
                // Receive gives up after 5000 ms and throws a SocketException if no datagram has
                // arrived.
                udpClient.Client.ReceiveTimeout = 5000;
                IPEndPoint server = null;
                return Encoding.ASCII.GetString(udpClient.Receive(ref server));
            }
        }

        public virtual event _ITAClientEvents_ReceivedDataFromServerEventHandler ReceivedDataFromServer
        {
            add
            {
                m_EventProvider.ReceivedDataFromServer += value;
            }
            remove
            {
                m_EventProvider.ReceivedDataFromServer -= value;
            }
        }

        public virtual event _ITAClientEvents_DisconnectedFromServerEventHandler DisconnectedFromServer
        {
            add
            {
                m_EventProvider.DisconnectedFromServer += value;
            }
            remove
            {
                m_EventProvider.DisconnectedFromServer -= value;
            }
        }

        private void ReadServer(TcpClient client)
        {
            TAData.Receive(client, data =>
            {
                foreach (_ITAClientEvents sink in m_ConnectionPoint.GetSinks())
                    sink.ReceivedDataFromServer(data);
            });
            // Reached once TAData.Receive returns, so every sink hears DisconnectedFromServer
            // after the last ReceivedDataFromServer.
            foreach (_ITAClientEvents sink in m_ConnectionPoint.GetSinks())
                sink.DisconnectedFromServer();
        }

        private readonly TAConnectionPoint m_ConnectionPoint = new TAConnectionPoint();
        private readonly _ITAClientEvents_EventProvider m_EventProvider;
        private TcpClient m_Client;
    }
}
