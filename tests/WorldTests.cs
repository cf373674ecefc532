using UnityEngine;
using Xunit;

public class WorldTests : GameTest
{
	[Fact]
	public void O15_MoversAndRotatorsTurnAndMoveTheirObjects()
	{
		ObjectRotator rot = null; moveThis mover = null;
		Build(() =>
		{
			rot = Add<ObjectRotator>(Obj("Fan", Vector3.zero), r => r.speedY = 90f);
			mover = Add<moveThis>(Obj("Lift", Vector3.zero), m => { m.translationSpeedY = 0f; m.translationSpeedZ = 2f; });
		});
		Run(1f);
		Assert.InRange(rot.transform.eulerAngles.y, 88f, 92f);
		Assert.InRange(mover.transform.position.z, 1.9f, 2.1f);
	}

	[Fact]
	public void O16_PropHelpersActivateOneAndDestroyOnTime()
	{
		GameObject[] objs = new GameObject[3]; GameObject timed = null;
		Build(() =>
		{
			for (int i = 0; i < 3; i++) objs[i] = Obj("o" + i, Vector3.zero);
			Add<RandomActivator>(Obj("Random", Vector3.zero), r => r.objects = objs);
			timed = Obj("Timed", Vector3.zero);
			Add<destroyThisTimed>(timed, d => d.destroyTime = 2f);
		});
		Step();
		Assert.Equal(1, System.Array.FindAll(objs, o => o.activeSelf).Length);
		Run(1.5f);
		Assert.True(timed != null);
		Run(1f);
		Assert.True(timed == null);
	}
}
