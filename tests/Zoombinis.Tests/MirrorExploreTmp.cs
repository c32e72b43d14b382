using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

public class MirrorExploreTmp
{
	readonly ITestOutputHelper _out;
	public MirrorExploreTmp(ITestOutputHelper o) { _out = o; }

	[Fact]
	public void Explore()
	{
		for (int run = 0; run < 40; run++)
		{
			MirrorMachineTests t = new MirrorMachineTests();
			try
			{
				typeof(MirrorMachineTests).GetMethod("Arrive", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(t, new object[] { Zoombini.GenerateRandomSet(16), 2 });
				MirrorLevel2 l2 = SceneFields.Get<MirrorLevel2>(t, "_level2");
				MethodInfo configure = typeof(MirrorLevel2).GetMethod("ConfigureShards", BindingFlags.NonPublic | BindingFlags.Instance);
				for (int i = 0; i < 200; i++)
				{
					configure.Invoke(l2, null);
				}
				_out.WriteLine("run " + run + " ok");
			}
			finally { t.Dispose(); }
		}
	}
}
