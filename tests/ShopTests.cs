using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Xunit;

public class ShopTests
{
	static GameManager GM { get { return GameManager.Instance; } }

	/// <summary>A partner on `slot` (set up as a save holds it, with `setUp` run on the data), then start
	/// that slot from the title and move to the shop.</summary>
	static string Shop(Action setUp = null, bool visited = true, string lang = "ja", int slot = 1, string dir = null)
	{
		dir = dir ?? Play.NewDataDir();
		Play.StartSlot(dir, lang, slot);
		GM.setPartner(GM.summon(new ItemTable(1)));
		GM.nowData.isVisitedShop = visited;
		setUp?.Invoke();
		GM.saveGameData();
		Play.StartSlot(dir, lang, slot);
		Play.Do("tap footerBtn5");
		return Play.Do("tap shopBtn");
	}

	static int Have(int id) { ItemModel m = GM.loadItem(id); return m == null ? 0 : m.haveCount; }

	static Button ConfirmBtn { get { return UnityEngine.Object.FindObjectOfType<ShopScene>().confirmCountDialogBtn; } }

	[Fact]
	public void FirstVisitTalksWithButtonsLockedThenGivesTheGiftAndLaterGreetsWithOneLine()
	{
		string screen = Shop(visited: false);
		List<string> lines = new List<string>();
		for (int i = 0; i < 20 && !screen.Contains("[Dialog]"); i++)
		{
			Assert.DoesNotContain("footerBtn1 (", screen);
			string line = screen.Split('\n').FirstOrDefault(l => l.StartsWith("MessageText: "));
			if (line != null && !lines.Any(l => l.StartsWith(line)))
			{
				lines.RemoveAll(l => line.StartsWith(l));
				lines.Add(line);
			}
			screen = Play.Do("tap CharacterButton");
		}
		Assert.Equal(5, lines.Count);
		Assert.Contains("よろず屋の店主から / 回復アイテムを貰いました。", screen);
		Assert.Equal(new[] { 5, 2, 1 }, new[] { Have(4), Have(7), Have(10) });
		Assert.True(GM.loadGameData(1).isVisitedShop);

		Assert.Contains("footerBtn1 (", Play.Do("tap closeBtn"));
		Play.Do("tap footerBtn5");
		Play.Do("tap officeBtn");
		Play.Do("tap footerBtn5");
		Assert.DoesNotContain("MessageText", Play.Do("tap shopBtn"));
		Assert.Contains("MessageText: いらっしゃーい。 / いっぱい買って行ってね♪", Play.Do("tap CharacterButton"));
		Assert.Contains("footerBtn1 (", Play.Do("tap CharacterButton"));
		Assert.Equal(5, Have(4));
	}

	[Fact]
	public void BuyingTwoTakesTheirPriceAndAddsThem()
	{
		Shop(() => GM.addMoney(100));
		string screen = Play.Do("tap footerBtn1");
		Assert.Contains("[Dialog] 【アイテム購入】", screen);
		Assert.Contains("cellBtn (薬草茶 価格：20G)", screen);
		Assert.Equal(12, Player.Controls().Count(c => c.name == "cellBtn"));
		screen = Play.TapLabel("薬草茶");
		Assert.Contains("confirmCountText: / 5", screen);
		Assert.Contains("priceText: 合計：20G", screen);
		Assert.Contains("priceText: 合計：40G", Play.Do("text confirmCountField 2"));
		screen = Play.Do("tap confirmCountDialogBtn");
		Assert.Contains("messageText: 薬草茶を / 2個購入しました。", screen);
		Assert.Contains("所持金 60G", screen);
		Assert.Equal(60, Play.Data.money);
		Assert.Equal(2, Have(4));
	}

	[Fact]
	public void TheCountIsCappedAtWhatTheGoldBuysAndAt999AndAnEmptyOrZeroCountIsRefused()
	{
		Shop(() => GM.addMoney(100000));
		Play.Do("tap footerBtn1");
		Assert.Contains("confirmCountText: / 999", Play.TapLabel("薬草茶"));
		Assert.Contains("priceText: 合計：19980G", Play.Do("text confirmCountField 5000"));
		Play.Do("tap closeBtn");
		Assert.Contains("confirmCountText: / 333", Play.TapLabel("大癒しの霊薬"));
		Play.Do("text confirmCountField 400");
		Assert.Equal("333", UnityEngine.Object.FindObjectOfType<ShopScene>().confirmCountField.text);
		foreach (string count in new[] { "0", "" })
		{
			string screen = Play.Do("text confirmCountField " + count);
			Assert.DoesNotContain("priceText", screen);
			Assert.DoesNotContain("confirmCountDialogBtn (", screen);
			Host.Tap(ConfirmBtn.gameObject);
			Assert.Contains("confirmCountTitleText: 購入数", Play.Do("wait 1"));
			Assert.Equal(100000, Play.Data.money);
		}
	}

	[Fact]
	public void WithTooLittleGoldBuyingSaysSo()
	{
		Shop();
		Play.Do("tap footerBtn1");
		Assert.Contains("messageText: お金が足りません。", Play.TapLabel("薬草茶"));
		Assert.Equal(0, Have(4));
	}

	[Fact]
	public void TradingTakesTheStonesAndOwnOnceEquipmentIsMarkedTraded()
	{
		Shop(() => GM.addItem(48, 12));
		string screen = Play.Do("tap footerBtn2");
		Assert.Contains("[Dialog] 【鉱石交換】", screen);
		Assert.Contains("cellBtn (不死鳥の血 稀鉱石：8個)", screen);
		screen = Play.TapLabel("闘士の腕輪");
		Assert.Contains("稀鉱石10個と / 闘士の腕輪を交換しますか？ /  / 所持稀鉱石  12個", screen);
		Assert.Contains("闘士の腕輪を / 受け取りました。", Play.Do("tap singleBtn"));
		Assert.Equal(new[] { 1, 2 }, new[] { Have(25), Have(48) });
		Assert.Contains("cellBtn (闘士の腕輪 交換済 [greyed])", Play.Do("tap closeBtn"));
		Play.TapLabel("闘士の腕輪");
		Assert.Single(GM.modalDialogList);
		Assert.Equal(1, Have(25));

		Play.Do("tap closeBtn");
		Play.Do("tap footerBtn2");
		Assert.Contains("cellBtn (闘士の腕輪 交換済 [greyed])", Player.Screen());
		Assert.Contains("messageText: 稀鉱石が6個足りません。", Play.TapLabel("不死鳥の血"));
		Assert.Equal(0, Have(22));
	}

#if !CHINA
	[Fact]
	public void EquipmentAsksAgeAndPermissionAndAnUnpaidPurchaseGivesNothing()
	{
		Shop();
		Assert.Contains("あなたは20歳以上ですか？", Play.Do("tap footerBtn3"));
		Assert.Contains("許可はもらいましたか？", Play.Do("tap leftBtn"));
		Assert.Contains("課金アイテムを購入するときは、親・保護者に許可をもらってから、購入してください。", Play.Do("tap leftBtn"));
		Assert.False(Play.Data.isConfirmIAB);
		Play.Do("tap closeBtn");
		Play.Do("tap footerBtn3");
		Play.Do("tap leftBtn");
		string screen = Play.Do("tap rightBtn");
		Assert.Contains("[Dialog] 【装備品購入】", screen);
		Assert.Contains("cellBtn (覇者の腕輪 価格：¥120)", screen);
		Assert.Equal(17, Player.Controls().Count(c => c.name == "cellBtn"));
		Assert.True(Play.Data.isConfirmIAB);
		Assert.Contains("アイテムを購入できませんでした。", Play.TapLabel("覇者の腕輪"));
		Assert.Equal(0, Have(30));
		Assert.DoesNotContain("loadingLock", Play.Do("tap closeBtn"));
		Assert.Contains("cellBtn (覇者の腕輪 価格：¥120)", Play.Do("tap footerBtn3"));
	}

	[Fact]
	public void APaidPurchaseIsBoughtAndRestorableOnAnotherSlot()
	{
		string dir = Play.NewDataDir();
		Shop(() => GM.setIsConfirmIAB(true), slot: 2, dir: dir);
		Shop(() => GM.setIsConfirmIAB(true), dir: dir);
		StandInStore.MarkPaid("equip_tired");
		Play.Do("tap footerBtn3");
		Assert.Contains("安らぎの枕 / を購入しました。", Play.TapLabel("安らぎの枕"));
		Assert.True(Have(34) > 0);
		Play.Do("tap closeBtn");
		Assert.Contains("cellBtn (安らぎの枕 購入済 [greyed])", Play.Do("tap footerBtn3"));

		// The receipt is the store's, so slot 2, started from the title in the same run, can restore it.
		foreach (string command in new[] { "tap closeBtn", "tap menuBtn", "tap titleBtn", "tap singleBtn", "wait 3", "tap startBtn" })
		{
			Play.Do(command);
		}
		Play.TapLabel("Save Data2");
		Play.Do("tap footerBtn5");
		Play.Do("tap shopBtn");
		Assert.Equal(0, Have(34));
		Assert.Contains("cellBtn (安らぎの枕 購入済(復元))", Play.Do("tap footerBtn3"));
		Assert.Contains("安らぎの枕 / を復元しました。", Play.TapLabel("安らぎの枕"));
		Assert.Equal(1, Have(34));
	}

	[Fact]
	public void InChineseTheEquipmentListOpensWithoutTheAgeQuestion()
	{
		Shop(lang: "zh");
		Assert.Contains("cellBtn (" + new ItemTable(30).name, Play.Do("tap footerBtn3"));
	}
#else
	[Fact]
	public void TheChinaBuildSellsEquipmentForGoldAndMarksItBought()
	{
		Shop(() => GM.addMoney(30000));
		Assert.Contains("cellBtn (覇者の腕輪 価格：30000G)", Play.Do("tap footerBtn3"));
		Assert.Contains("覇者の腕輪 / (30000 G) / 購入しますか？", Play.TapLabel("覇者の腕輪"));
		Assert.Contains("cellBtn (覇者の腕輪 購入済 [greyed])", Play.Do("tap singleBtn"));
		Assert.Equal(new[] { 1, 0 }, new[] { Have(30), Play.Data.money });
		Assert.Contains("messageText: お金が足りません。", Play.TapLabel("守護騎士の兜"));
	}
#endif

	[Fact]
	public void SellingIsCappedAtTheCountHeldAndAddsTheGold()
	{
		Shop(() => GM.addItem(4, 3));
		string screen = Play.Do("tap footerBtn4");
		Assert.Contains("[Dialog] 【アイテム売却】", screen);
		Assert.Contains("cellBtn (薬草茶 価格：10G)", screen);
		Assert.Contains("confirmCountText: / 3", Play.TapLabel("薬草茶"));
		Assert.Contains("priceText: 合計：30G", Play.Do("text confirmCountField 9"));
		Play.Do("text confirmCountField 2");
		screen = Play.Do("tap confirmCountDialogBtn");
		Assert.Contains("messageText: 薬草茶を / 2個売却しました。", screen);
		Assert.Single(GM.modalDialogList);
		Assert.Equal(new[] { 1, 20 }, new[] { Have(4), Play.Data.money });
	}

	[Fact]
	public void WithNothingToSellSellingSaysSo()
	{
		Shop(() => { GM.addItem(2, -1); GM.addItem(3, -1); });
		Assert.Contains("売却可能なアイテムを / 持っていません。", Play.Do("tap footerBtn4"));
	}

	[Fact]
	public void TheMoveDialogGreysOutTheShop()
	{
		Shop();
		string screen = Play.Do("tap footerBtn5");
		Assert.Contains("[Dialog] 【移動メニュー】", screen);
		Assert.Contains("shopBtnTxt: よろず屋", screen);
		Assert.DoesNotContain("shopBtn (", screen);
		Assert.Contains("== OfficeScene ==", Play.Do("tap officeBtn"));
	}
}
