using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace MC_DISPLib
{
	internal sealed partial class _DMC_DISPEvents_EventProvider
	{
		// The Finalize() that Dispose calls: a method, not a destructor, so sinks stay advised until Dispose.
		public void Finalize()
		{
			bool lockTaken = default(bool);
			try
			{
				Monitor.Enter(this, ref lockTaken);
				// Null once already torn down, so a second call does nothing.
				if (m_ConnectionPoint != null)
				{
					foreach (_DMC_DISPEvents_SinkHelper sinkHelper in m_aEventSinkHelpers)
					{
						m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
					}
					// Unadvise needs the live connection point, so it is released only after the
					// loop.
					Marshal.ReleaseComObject(m_ConnectionPoint);
					m_ConnectionPoint = null;
					m_aEventSinkHelpers = null;
				}
			}
			finally
			{
				if (lockTaken)
				{
					Monitor.Exit(this);
				}
			}
		}
	}
}
