using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace TangentAPI
{
    [Guid("7B84BB88-6FFB-4717-BDFF-B1394777DBFD")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComSourceInterfaces("TangentAPI._ITAClientEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComImport]
    public class TAClientClass : ITAClient, TAClient, _ITAClientEvents_Event
    {
        [DispId(1)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void ConnectToServer([In][MarshalAs(UnmanagedType.BStr)] string ipAddress, [In] short tcpPort);
        [DispId(2)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void DisconnectFromServer();
        [DispId(3)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void SendDataToServer([In][MarshalAs(UnmanagedType.Struct)] object data);
        [DispId(4)]
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string GetServerIPAddress([In] short udpPort);
    }
}
