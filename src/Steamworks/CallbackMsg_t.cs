/*
 * Sequential, 8-byte-packed struct laid out for native interop; nint keeps the pointer field
 * platform-sized.
 */
using System.Runtime.InteropServices;
namespace Steamworks
{
	[StructLayout(LayoutKind.Sequential, Pack = 8)]
	public struct CallbackMsg_t
	{
		public int m_hSteamUser;

		public int m_iCallback;

		public nint m_pubParam;

		public int m_cubParam;
	}
}
