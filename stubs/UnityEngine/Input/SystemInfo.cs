// Stand-in for the Unity engine's SystemInfo: a description of this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine
{
	public static class SystemInfo
	{
		public static string deviceModel
		{
			get { return "PC"; }
		}

	}
}
