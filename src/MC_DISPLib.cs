/*
 * Lets .NET code drive a COM dispatch control and receive its temperature results as a .NET event.
 * Callers create the coclass through the MC_DISP interface and call its methods by dispatch id.
 * Subscribing to tempResultCallback goes through the event provider, which finds the control's
 * source connection point, advises one sink helper per handler and keeps those helpers in a list.
 * When the control fires its source method, the matching sink helper passes the float to its
 * stored delegate. Unsubscribing unadvises by the stored cookie and, once the last helper is gone,
 * releases the connection point so the next subscription starts over.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;

namespace MC_DISPLib
{
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ClassInterface(ClassInterfaceType.None)]
	public sealed class _DMC_DISPEvents_SinkHelper : _DMC_DISPEvents
	{
		/// <summary>
		/// Handler this sink forwards to; the event provider assigns it after Advise returns.
		/// </summary>
		public _DMC_DISPEvents_tempResultCallbackEventHandler m_tempResultCallbackDelegate;

		/// <summary>
		/// Cookie returned by IConnectionPoint.Advise, which Unadvise needs later to detach exactly
		/// this sink.
		/// </summary>
		public int m_dwCookie;

		/// <summary>
		/// Called by the COM source through the dispatch interface; if no handler is assigned, the
		/// call is ignored.
		/// </summary>
		public void tempResultCallback(float tempResult)
		{
			if (m_tempResultCallbackDelegate != null)
			{
				m_tempResultCallbackDelegate(tempResult);
				return;
			}
		}

		internal _DMC_DISPEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_tempResultCallbackDelegate = null;
		}
	}
	internal sealed partial class _DMC_DISPEvents_EventProvider : _DMC_DISPEvents_Event, IDisposable
	{
		private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

		private System.Collections.ArrayList m_aEventSinkHelpers;

		private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

		/// <summary>
		/// Looks up the connection point for the source interface GUID and starts an empty sink
		/// list; it runs on the first subscription and again after the last handler was removed.
		/// </summary>
		private void Init()
		{
			System.Runtime.InteropServices.ComTypes.IConnectionPoint ppCP = null;
			Guid guid = typeof(_DMC_DISPEvents).GUID;
			m_ConnectionPointContainer.FindConnectionPoint(ref guid, out ppCP);
			m_ConnectionPoint = ppCP;
			m_aEventSinkHelpers = new System.Collections.ArrayList();
		}

		public event _DMC_DISPEvents_tempResultCallbackEventHandler tempResultCallback
		{
			add
			{
				bool lockTaken = default(bool);
				try
				{
					// Add and remove both lock on this, so the sink list and the connection point
					// are never changed by two threads at once.
					Monitor.Enter(this, ref lockTaken);
					if (m_ConnectionPoint == null)
					{
						Init();
					}
					_DMC_DISPEvents_SinkHelper sinkHelper = new _DMC_DISPEvents_SinkHelper();
					int pdwCookie = 0;
					// The cookie and delegate are stored only after Advise returns; if Advise
					// throws, nothing is added to the list.
					m_ConnectionPoint.Advise(sinkHelper, out pdwCookie);
					sinkHelper.m_dwCookie = pdwCookie;
					sinkHelper.m_tempResultCallbackDelegate = value;
					m_aEventSinkHelpers.Add(sinkHelper);
				}
				finally
				{
					if (lockTaken)
					{
						Monitor.Exit(this);
					}
				}
			}
			remove
			{
				bool lockTaken = default(bool);
				try
				{
					Monitor.Enter(this, ref lockTaken);
					// Null when nothing was ever added or after the last handler was removed;
					// removal then does nothing.
					if (m_aEventSinkHelpers != null)
					{
						int count = m_aEventSinkHelpers.Count;
						int index = 0;
						if (0 < count)
						{
							do
							{
								_DMC_DISPEvents_SinkHelper sinkHelper = (_DMC_DISPEvents_SinkHelper)m_aEventSinkHelpers[index];
								// Matching by delegate equality removes only the first helper
								// holding that handler; a handler added twice has two helpers and
								// needs two removals.
								if (sinkHelper.m_tempResultCallbackDelegate != null && sinkHelper.m_tempResultCallbackDelegate.Equals(value))
								{
									m_aEventSinkHelpers.RemoveAt(index);
									m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
									// count was read before RemoveAt, so a count of 1 means the
									// list is now empty; both fields are reset so the next add
									// calls Init again.
									if (count <= 1)
									{
										Marshal.ReleaseComObject(m_ConnectionPoint);
										m_ConnectionPoint = null;
										m_aEventSinkHelpers = null;
									}
									break;
								}
								index++;
							}
							while (index < count);
						}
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

		/// <summary>
		/// The cast throws InvalidCastException if the object does not expose
		/// IConnectionPointContainer.
		/// </summary>
		public _DMC_DISPEvents_EventProvider(object container)
		{
			m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
		}

		public void Dispose()
		{
			Finalize();
			GC.SuppressFinalize(this);
		}
	}
	/// <summary>
	/// Members are extern and go to the COM object by dispatch id; ComSourceInterfaces names the
	/// source interface whose events this class raises.
	/// </summary>
	[ComImport]
	[Guid("6F427B7D-C5BD-432C-B6CF-AB26DF0E70E8")]
	[ComSourceInterfaces("MC_DISPLib._DMC_DISPEvents\0\0")]
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	public class MC_DISPClass : _DMC_DISP, MC_DISP, _DMC_DISPEvents_Event
	{
		/// <summary>
		/// -552 is the standard OLE dispatch id for an about box.
		/// </summary>
		[DispId(-552)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		public virtual extern void AboutBox();

		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		public virtual extern void open();

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		public virtual extern int test();

		[DispId(3)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		public virtual extern int api();

		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		public virtual extern int test2();

		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		public virtual extern float getTemperature();

		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		[DispId(6)]
		public virtual extern void getTemp();

		public virtual extern event _DMC_DISPEvents_tempResultCallbackEventHandler tempResultCallback;
	}
	/// <summary>
	/// Shares the GUID of _DMC_DISP, and CoClass makes new MC_DISP() create an MC_DISPClass.
	/// </summary>
	[ComImport]
	[Guid("9F506D7B-9EA0-43F6-AFE3-522793778967")]
	[CoClass(typeof(MC_DISPClass))]
	public interface MC_DISP : _DMC_DISP, _DMC_DISPEvents_Event
	{
	}
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[Guid("9F506D7B-9EA0-43F6-AFE3-522793778967")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _DMC_DISP
	{
		[DispId(-552)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		void AboutBox();

		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		void open();

		[DispId(2)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		int test();

		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		[DispId(3)]
		int api();

		[DispId(4)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		int test2();

		[DispId(5)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		float getTemperature();

		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		[DispId(6)]
		void getTemp();
	}
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[Guid("B72823D6-015A-40D3-9D5E-247904E0BE4B")]
	public interface _DMC_DISPEvents
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		void tempResultCallback(float tempResult);
	}
	/// <summary>
	/// Ties the .NET event to the source interface and to the provider class that manages
	/// connection point subscriptions.
	/// </summary>
	[ComEventInterface(typeof(_DMC_DISPEvents), typeof(_DMC_DISPEvents_EventProvider))]
	public interface _DMC_DISPEvents_Event
	{
		event _DMC_DISPEvents_tempResultCallbackEventHandler tempResultCallback;
	}
	/// <summary>
	/// The handler type for the event; its single float parameter matches the tempResultCallback
	/// source method.
	/// </summary>
	[ComVisible(false)]
	public delegate void _DMC_DISPEvents_tempResultCallbackEventHandler(float tempResult);
}
