/*
 * Bridges .NET event subscriptions to COM connection points for the client events. Each += creates
 * one sink helper holding that single delegate, advises it on the connection point found in the
 * container, and keeps it in a list with its cookie. Each -= finds the first helper holding an
 * equal delegate, removes it and unadvises its cookie. The connection point is looked up on the
 * first subscription and dropped once the last helper is removed.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace TangentAPI
{
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class _ITAClientEvents_SinkHelper : _ITAClientEvents
	{
		#region Initialization

		internal  _ITAClientEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_ReceivedDataFromServerDelegate = null;
			m_DisconnectedFromServerDelegate = null;
		}

		#endregion

		#region Event Handling

		/// <summary>
		/// Calls the delegate only if this helper was made for this event; a helper from the
		/// DisconnectedFromServer accessor ignores this call.
		/// </summary>
		public void ReceivedDataFromServer(object data)
		{
			if(m_ReceivedDataFromServerDelegate != null)
				m_ReceivedDataFromServerDelegate(data);
		}

		
		public void DisconnectedFromServer()
		{
			if(m_DisconnectedFromServerDelegate != null)
				m_DisconnectedFromServerDelegate();
		}
		#endregion

		#region Data Members

		public _ITAClientEvents_ReceivedDataFromServerEventHandler m_ReceivedDataFromServerDelegate;
		public _ITAClientEvents_DisconnectedFromServerEventHandler m_DisconnectedFromServerDelegate;
		/// <summary>
		/// Cookie returned by Advise, needed later to Unadvise this helper.
		/// </summary>
		public int m_dwCookie;

		#endregion
	}

	#region _ITAClientEvents_EventProvider Class

	internal sealed partial class _ITAClientEvents_EventProvider : _ITAClientEvents_Event, IDisposable
	{

		#region Initialization
	
		/// <summary>
		/// Looks up the connection point for the _ITAClientEvents interface ID and starts an empty
		/// helper list.
		/// </summary>
		private void Init()
		{
			Guid g = typeof(_ITAClientEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref g, out m_ConnectionPoint);
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public _ITAClientEvents_EventProvider(Object container)
		{
			// The cast happens at once, so an object lacking IConnectionPointContainer fails here
			// with InvalidCastException.
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer) container;
		}

		public void Dispose()
		{
			Finalize();
			System.GC.SuppressFinalize(this);
		}

		#endregion

		#region Event Handling

		public event _ITAClientEvents_ReceivedDataFromServerEventHandler ReceivedDataFromServer
		{
			add 
			{
				// Locking the provider keeps concurrent subscriptions from racing on Init and the
				// helper list.
				lock(this)
				{
					if(m_ConnectionPoint == null)
						Init();

					_ITAClientEvents_SinkHelper helper = new _ITAClientEvents_SinkHelper();
					int cookie = 0;
					// Advise runs before the delegate is stored, and until then a call on this
					// helper does nothing.
					m_ConnectionPoint.Advise(helper, out cookie);
					helper.m_dwCookie = cookie;
					helper.m_ReceivedDataFromServerDelegate = value;
					m_aEventSinkHelpers.Add(helper);
				}
			}

			remove 
			{
				lock(this)
				{
					if(m_aEventSinkHelpers == null)
						return;

					int helperNum = m_aEventSinkHelpers.Count;
					for(int i=0; i<helperNum; i++)
					{
						_ITAClientEvents_SinkHelper helper = (_ITAClientEvents_SinkHelper) m_aEventSinkHelpers[i];
						// Delegate equality matches the same target and method, so a handler
						// subscribed twice needs two removals, each dropping the first match.
						if(helper.m_ReceivedDataFromServerDelegate != null && helper.m_ReceivedDataFromServerDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							// helperNum was counted before removal, so 1 means the list is now
							// empty and the next subscription calls Init again.
							if(helperNum == 1
							) {
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		public event _ITAClientEvents_DisconnectedFromServerEventHandler DisconnectedFromServer
		{
			add 
			{
				lock(this)
				{
					if(m_ConnectionPoint == null)
						Init();

					_ITAClientEvents_SinkHelper helper = new _ITAClientEvents_SinkHelper();
					int cookie = 0;
					m_ConnectionPoint.Advise(helper, out cookie);
					helper.m_dwCookie = cookie;
					helper.m_DisconnectedFromServerDelegate = value;
					m_aEventSinkHelpers.Add(helper);
				}
			}

			remove 
			{
				lock(this)
				{
					if(m_aEventSinkHelpers == null)
						return;

					int helperNum = m_aEventSinkHelpers.Count;
					for(int i=0; i<helperNum; i++)
					{
						_ITAClientEvents_SinkHelper helper = (_ITAClientEvents_SinkHelper) m_aEventSinkHelpers[i];
						// Helpers made for ReceivedDataFromServer hold null here and are skipped.
						if(helper.m_DisconnectedFromServerDelegate != null && helper.m_DisconnectedFromServerDelegate.Equals(value))
						{
							m_aEventSinkHelpers.RemoveAt(i);
							m_ConnectionPoint.Unadvise(helper.m_dwCookie);
							if(helperNum == 1
							) {
								m_ConnectionPoint = null;
								m_aEventSinkHelpers = null;
							}
							break;
						}
					}
				}
			}
		}

		#endregion

		#region Data Members
	
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
		private System.Collections.ArrayList m_aEventSinkHelpers;
		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		#endregion
	}

	#endregion
}
