/*
 * Flag set where eShowBoth (3) equals eShowTM (1) combined with eShowBM (2).
 */
using System;

namespace DF
{
	[Flags]
	public enum EShowYMarkers : int
	{
		eShowNone = 0,
		eShowTM = 1,
		eShowBM = 2,
		eShowBoth = 3
	}
}
