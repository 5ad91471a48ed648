using UnityEngine;
using Xunit;

public class EnvironmentTests : GameTest
{
	[Fact]
	public void SunTurnsAboutItsRightAxisOverItsPeriod()
	{
		GameObject sun = new GameObject("sun");
		sun.AddComponent<SunControl>().period = 10f;
		Engine.Run(50);
		Assert.Equal(36f, Quaternion.Angle(Quaternion.identity, sun.transform.rotation), 2);
		Assert.True(Vector3.Dot(sun.transform.forward, Vector3.down) > 0.5f);
	}
}
