// Stand-in for the engine's UnityEngine.Assertions (not the engine).
using System;

namespace UnityEngine.Assertions
{
	public static class Assert
	{
		public static void IsTrue(bool condition, string message = null)
		{
			if (!condition)
				throw new InvalidOperationException(message ?? "Assertion failed.");
		}
	}
}
