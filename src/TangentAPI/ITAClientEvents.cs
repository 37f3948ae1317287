/*
 * Defines the client's outgoing event interface, a pure dispatch interface with DispIds 1 and 2.
 * It also defines a .NET delegate for each event and the event interface that ties those events to
 * _ITAClientEvents_EventProvider, so subscribers can use += and -=.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TangentAPI
{
	[ComImport]
	[Guid("512CC55B-08AF-4297-A0C9-7309790DE7EA")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	public interface _ITAClientEvents
	{
		#region Operations

		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(1)] void ReceivedDataFromServer([MarshalAs(UnmanagedType.Struct)] object data);
		[MethodImpl(MethodImplOptions.InternalCall)] [DispId(2)] void DisconnectedFromServer();

		#endregion
	} // interface _ITAClientEvents

	/// <summary>
	/// Not COM-visible; COM clients receive these events through _ITAClientEvents instead.
	/// </summary>
	[ComVisible(false)]
	public delegate void _ITAClientEvents_ReceivedDataFromServerEventHandler([MarshalAs(UnmanagedType.Struct)] object data);
	[ComVisible(false)]
	public delegate void _ITAClientEvents_DisconnectedFromServerEventHandler();

	[ComEventInterface(typeof(_ITAClientEvents), typeof(_ITAClientEvents_EventProvider))]
	[ComVisible(false)]
	public interface _ITAClientEvents_Event
	{
		event _ITAClientEvents_ReceivedDataFromServerEventHandler ReceivedDataFromServer;
		event _ITAClientEvents_DisconnectedFromServerEventHandler DisconnectedFromServer;
	}
}
