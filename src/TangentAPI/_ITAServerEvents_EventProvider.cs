/*
 * Finalize unadvises each sink helper's cookie and clears both fields under a lock; once cleared,
 * later calls return at once.
 */
namespace TangentAPI
{
	internal sealed partial class _ITAServerEvents_EventProvider
	{
		public void Finalize()
		{
			lock(this)
			{
				if(m_ConnectionPoint == null)
					return;

				foreach(_ITAServerEvents_SinkHelper helper in m_aEventSinkHelpers)
					m_ConnectionPoint.Unadvise(helper.m_dwCookie);
				m_ConnectionPoint = null;
				m_aEventSinkHelpers = null;
			}
		}
	}
}
