/*
 * Writes messages to the console only while static debugMode is true.
 */
using System;

namespace MyShares___C_
{
	class DebugUtil
	{
		public static Boolean debugMode = true;

		public static void DebugWriter(String write)
		{
			if (!debugMode) return;
			Console.WriteLine(write);
		}
	}
}
