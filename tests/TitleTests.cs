/*
 * Checks the title start flow. A new slot opens the summon gate holding items 1 to 3 once each,
 * with no partner. A slot saved by one run continues at the office after a fresh boot. A destroyed
 * object compares equal to null only once the frame ends.
 */
using UnityEngine;
using Xunit;

public class TitleTests
{
	[Fact]
	public void StartOpensThreeSlotsAndAnEmptySlotStartsANewGame()
	{
		Play.Boot();
		string screen = Play.Do("tap startBtn");
		Assert.Contains("[Dialog] Save Data", screen);
		Assert.Contains("Save Data1", screen);
		Assert.Contains("Save Data3", screen);

		screen = Play.TapLabel("Save Data1");
		Assert.Contains("== SummonScene ==", screen);
		Assert.Equal(new[] { 1, 2, 3 }, Play.Data.itemDict.Keys);
		Assert.All(Play.Data.itemDict.Values, item => Assert.Equal(1, item.haveCount));
		Assert.Equal(0, Play.Data.partnerId);
	}

	[Fact]
	public void ASlotSavedByOneRunContinuesInAFreshStart()
	{
		string dir = Play.NewDataDir();
		Play.StartSlot(dir, "en", 2);
		CharacterModel partner = GameManager.Instance.summon(new ItemTable(1));
		GameManager.Instance.setPartner(partner);

		Play.Boot("en", dir);
		string screen = Play.Do("tap startBtn");
		Assert.Contains(partner.getName(), screen);
		screen = Play.TapLabel("Save Data2");
		Assert.Contains("== OfficeScene ==", screen);
		Assert.Equal(partner.id, Play.Data.partnerId);
		// The summon used up book item 1, and the reloaded slot keeps that.
		Assert.False(Play.Data.itemDict[1].haveCount > 0);
	}

	[Fact]
	public void ADestroyedObjectEqualsNullOnceTheFrameEnds()
	{
		Play.Boot();
		GameObject go = Host.CreateObject("probe");
		Host.Frame();
		Object.Destroy(go);
		// Destroy takes effect at the end of the frame, so the overloaded == still sees a live
		// object until Frame runs.
		Assert.False(go == null);
		Host.Frame();
		Assert.True(go == null);
	}
}
