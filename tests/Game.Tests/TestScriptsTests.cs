using System.Linq;
using UnityEngine;
using Xunit;

public class TestScriptsTests : GameTest
{
	[Fact]
	public void TestPrefabInstantiatorKeepsOneInstanceOfItsPrefab()
	{
		if (!OwnProcess()) return;
		Run("add TestPrefabInstantiator", "frames 1", "call TestPrefabInstantiator.Create", "call TestPrefabInstantiator.Create", "frames 1");
		var script = Object.FindObjectOfType<TestPrefabInstantiator>();
		Assert.Equal(1, script.transform.childCount);
		Assert.True(script.transform.GetChild(0).gameObject.activeSelf);
		Assert.Equal("prefab(Clone)", script.transform.GetChild(0).name);
	}
}
