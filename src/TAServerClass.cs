using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TangentAPI
{
    [Guid("8EAB8879-5CFA-4CB8-89A7-51E3891902A4")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("TangentAPI._ITAServerEvents\0\0")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class TAServerClass : ITAServer, TAServer, _ITAServerEvents_Event
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Startup([In][MarshalAs(UnmanagedType.BStr)] string ipAddress, [In] short tcpPort, [In] int maxClientConnections);
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ShutDown();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SendDataToClient([In] int ClientID, [In][MarshalAs(UnmanagedType.Struct)] object data);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SendDataToAllClients([In][MarshalAs(UnmanagedType.Struct)] object data);
        [DispId(5)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetConnectedClientIDs();
        [DispId(6)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void DisconnectClient([In] int ClientID);
        [DispId(7)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void StartBroadcastingIPAddress([In] short udpPort);
        [DispId(8)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void StopBroadcastingIPAddress();
        [DispId(9)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void StartListening();
        [DispId(10)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void StopListening();
        [DispId(11)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetIPAddresses();
    }
}
