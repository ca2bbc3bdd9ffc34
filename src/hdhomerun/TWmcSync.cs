/*
 * Holds a pointer to a native HDHomeRun channel list and frees it through the standard dispose
 * pattern.
 */
using System;
using Microsoft.Win32;
using Microsoft.MediaCenter.Guide;

namespace hdhomerun
{
	public unsafe class TWmcSync : IDisposable
	{
		#region Variables

		/// <summary>
		/// Unmanaged pointer that starts as null and is released only through DestroyChannelList.
		/// </summary>
		protected hdhomerun_channel_list_t* FrequencyToChannelList = null;

		protected String HdhrLocation = null;
		protected String WmcLocation = null;

		#endregion

		void DestroyChannelList()
		{
		    Module1.hdhomerun_channel_list_destroy(FrequencyToChannelList);
		}

        protected virtual void Dispose(bool disposing)
		{
            // The native list is freed only when disposing is true.
            if (disposing)
            {
                DestroyChannelList();
            }
		}

		public void Dispose()
		{
			Dispose(true);
            GC.SuppressFinalize( this );
		}
	}
}
