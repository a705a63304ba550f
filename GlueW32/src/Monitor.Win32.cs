using System;
using System.Drawing;

namespace GlueW32
{
	public
	partial class Monitor
	{
		const int SM_CXSCREEN = 0;
		const int SM_CYSCREEN = 1;
		const uint SPI_GETWORKAREA = 0x0030;
		const uint MONITORINFOF_PRIMARY = 1;

		unsafe Monitor(HMONITOR__* hMonitor)
		{
			_hMonitor = hMonitor;
			_info.cbSize = (uint)sizeof(tagMONITORINFOEXA);
			fixed(tagMONITORINFOEXA* pinfo = &_info)
			{
				if(Module.GetMonitorInfoA(hMonitor, (tagMONITORINFO*)pinfo) == 0)
					Module.ThrowWin32Exception("GetMonitorInfo");
			}
		}

		// The primary monitor, where Windows has no monitor functions.
		unsafe Monitor()
		{
			_hMonitor = null;
			_info.cbSize = (uint)sizeof(tagMONITORINFOEXA);
			fixed(tagMONITORINFOEXA* pinfo = &_info)
			{
				Module.SetRect(&pinfo->rcMonitor, 0, 0, Module.GetSystemMetrics(SM_CXSCREEN), Module.GetSystemMetrics(SM_CYSCREEN));
				if(Module.SystemParametersInfoA(SPI_GETWORKAREA, 0, &pinfo->rcWork, 0) == 0)
					pinfo->rcWork = pinfo->rcMonitor;
				pinfo->dwFlags = MONITORINFOF_PRIMARY;
			}
		}

		public
		static
		unsafe Monitor Find(Rectangle rc, FindDefault findDefault)
		{
			tagRECT rect;
			RectUtil.CopyRect(&rect, ref rc);
			return( Find(&rect, findDefault) );
		}

		public
		Rectangle Bounds
		{
			get
				{
					unsafe
					{
						fixed(tagMONITORINFOEXA* pinfo = &_info)
							return RectUtil.ToRectangle(&pinfo->rcMonitor);
					}
				}
		}

		public
		Rectangle Work
		{
			get
				{
					unsafe
					{
						fixed(tagMONITORINFOEXA* pinfo = &_info)
							return RectUtil.ToRectangle(&pinfo->rcWork);
					}
				}
		}
	};
}
