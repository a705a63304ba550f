using System;
using ObvaDex;
using Xunit;

namespace ObvaDex.Tests
{
	public class ComLateBindObjectTests
	{
		public class Counter
		{
			public void Next(ref int n)
			{
				n++;
			}
		}

		[Fact]
		public void InvokeMethod_HandsBackTheRefArgument()
		{
			ComLateBindObject obj = new ComLateBindObject(new Counter());	// late bound (no COM here, so not released)
			object n = 41;
			obj.InvokeMethod("Next", ref n);
			Assert.Equal(42, n);
		}
	}
}
