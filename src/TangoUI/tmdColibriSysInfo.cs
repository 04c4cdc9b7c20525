/*
 * An empty class that holds no state and does nothing.
 */
using Microsoft.Win32;

using ElsaFen.BpControl;
using ElsaFen.Tango.Screen;

namespace TangoUI
{
	class tmdColibriSysInfo
	{
		public tmdColibriSysInfo()
		{
		}
	}
};
