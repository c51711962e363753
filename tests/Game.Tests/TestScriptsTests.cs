/*
 * Adds the test components to the running game and checks what they do over frames and time. One
 * test checks that TestPrefabInstantiator keeps a single child. The other checks that UtilsTest
 * animates its text and then puts it back.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class TestScriptsTests : GameTest
{
	[Fact]
	public void TestPrefabInstantiatorKeepsOneInstanceOfItsPrefab()
	{
		if (!OwnProcess()) return;
		// Create is called twice, yet the instantiator still holds only one child.
		Run("add TestPrefabInstantiator", "frames 1", "call TestPrefabInstantiator.Create", "call TestPrefabInstantiator.Create", "frames 1");
		var script = Object.FindObjectOfType<TestPrefabInstantiator>();
		Assert.Equal(1, script.transform.childCount);
		Assert.True(script.transform.GetChild(0).gameObject.activeSelf);
		Assert.Equal("prefab(Clone)", script.transform.GetChild(0).name);
	}

	[Fact]
	public void UtilsTestScalesAndColoursItsTextAndBringsThemBack()
	{
		if (!OwnProcess()) return;
		var logs = new System.Collections.Generic.List<string>();
		// Every log message is collected so the finish messages can be checked at the end.
		Application.logMessageReceived += (text, stack, type) => logs.Add(text);
		Run("add UtilsTest", "frames 1");
		var label = Object.FindObjectOfType<UtilsTest>().text;
		var before = label.color;
		// About a second in, the text is scaled up and has a new colour.
		Run("wait 1.1");
		Assert.True(label.transform.localScale.x > 1f);
		Assert.NotEqual(before, label.color);
		// Half a second later, the scale and the colour are back to where they began.
		Run("wait 0.5");
		Assert.Equal(Vector3.one, label.transform.localScale);
		Assert.Equal(before, label.color);
		// Each effect logs its finish once, scale first and then colour.
		Assert.Equal(new[] { "Finito ! Scale", "Finito ! Color" }, logs.Where(l => l.StartsWith("Finito")));
	}
}
