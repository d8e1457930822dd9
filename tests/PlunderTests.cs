/*
 * Loads the mod once through GamesPart.Launch and checks what it does: the Harmony postfix on the
 * settlement-taken init, the launch banner, a behaviour added only for campaigns, the jump to the
 * ponder menu, and what plundering or leaving changes. All tests share the static Starter, and
 * each calls Take, whose GamesPart.Settle call builds a fresh main hero, party, clans and current
 * settlement over the static game state.
 */
using System;
using System.IO;
using System.Linq;
using HarmonyLib;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.SandBox;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

public class PlunderTests
{
	// The mod is loaded once, as the game does: patching twice would run the postfix twice.
	static CampaignGameStarter Starter;
	/// <summary>
	/// Console output captured while the mod loaded, so messages printed by its load hooks can be
	/// checked by any test.
	/// </summary>
	static readonly string PrintedAtLaunch;

	static PlunderTests() => PrintedAtLaunch = Printed(() => Starter = GamesPart.Launch());

	/// <summary>
	/// Redirects Console.Out to a StringWriter and restores it in finally, so output goes back to
	/// the real console even if the action throws.
	/// </summary>
	static string Printed(Action action)
	{
		var console = Console.Out;
		var printed = new StringWriter();
		Console.SetOut(printed);
		try { action(); } finally { Console.SetOut(console); }
		return printed.ToString();
	}

	/// <summary>
	/// Prosperity 4000, security 60, loyalty 50 and treasury 10000 are the baseline that the
	/// Plundering and LeavingChangesNothing expectations are measured against.
	/// </summary>
	static Settlement Take(string kind, bool follower = false)
	{
		var settlement = GamesPart.Settle(kind, 4000, 60, 50, 10000, follower);
		GameMenu.SwitchToMenu("menu_settlement_taken");
		return settlement;
	}

	/// <summary>
	/// The order is the two notables, then the clan leaders in Clan.All order (Leader A, Leader B,
	/// Foreign Leader, the player), which gives six entries. Null leaders are skipped, so the
	/// leaderless clan that Plundering adds yields no entry.
	/// </summary>
	static int[] Relations(Settlement settlement) =>
		settlement.Notables.Concat(Clan.All.Select(c => c.Leader)).Where(h => h != null).Select(h => h.RelationWithPlayer).ToArray();

	[Fact]
	public void LoadingPatchesTheSettlementTakenMenu()
	{
		var patches = Harmony.GetPatchInfo(typeof(GameMenusCallbacks).GetMethod("menu_settlement_taken_on_init"));
		Assert.Equal("YarYarMePlundrAndMeRum", Assert.Single(patches.Postfixes).owner);
	}

	[Fact]
	public void TheMainMenuAnnouncesTheMod() =>
		Assert.Contains("Evrelor's Plunder Settlements [v1.1]", PrintedAtLaunch);

	[Fact]
	public void OnlyACampaignGetsThePonderMenu()
	{
		Assert.IsType<DrabeLor.DrabeLor_Behaviour>(Assert.Single(Starter.Behaviors));
		Assert.Equal(new[] { "plunder_settlement", "plunder'n't" }, Starter.Menus["menu_ponder_plunder"].Options.Select(o => o.Id));
		var other = new CampaignGameStarter();
		((MBSubModuleBase)new DrabeLor.DrabeLor_SubModule()).OnGameStart(new Game(), other);
		Assert.Empty(other.Behaviors);
	}

	[Fact]
	public void TakingASettlementOpensThePonderMenuUnlessAnotherLeadsTheArmy()
	{
		Take("town");
		Assert.Equal(("menu_ponder_plunder", "wait_besieging"), (GameMenu.CurrentMenuId, GameMenu.CurrentContext.BackgroundMeshName));
		Take("town", follower: true);
		Assert.Equal("menu_settlement_taken", GameMenu.CurrentMenuId);
		// Once the main party leads its own army, the jump to the ponder menu happens again, so
		// only an army led by another party prevents it.
		MobileParty.MainParty.Army.LeaderParty = MobileParty.MainParty;
		GameMenu.SwitchToMenu("menu_settlement_taken");
		Assert.Equal("menu_ponder_plunder", GameMenu.CurrentMenuId);
	}

	[Theory]
	[InlineData("town", 2000, 504000, 126, -10, "你的行为激怒了 2 当地有排面的名人2 家族 来自Highland文化.")]
	[InlineData("castle", 10000, 500000, 125, -5, "Your actions anger 2 clans of Highland culture.")]
	public void Plundering(string kind, int treasury, int share, float morale, int clanRelation, string anger)
	{
		var settlement = Take(kind);
		Clan.All.Add(new Clan()); // an eliminated clan has no leader
		var printed = Printed(() => GamesPart.Pick(Starter, "plunder_settlement"));
		// Both cases expect prosperity 4000 to 3000, security 60 to 15 and loyalty 50 to 13. The
		// treasury drops from 10000 to 2000 for a town but stays at 10000 for a castle.
		Assert.Equal((3000f, 15f, 13f, treasury), (settlement.Prosperity, settlement.Town.Security, settlement.Town.Loyalty, settlement.Town.Gold));
		Assert.Equal((share, morale), (Hero.MainHero.Gold, MobileParty.MainParty.RecentEventsMorale));
		// Notables lose 20; the two same-culture leaders lose 10 in a town or 5 in a castle. The
		// foreign leader and the player stay at 0.
		Assert.Equal(new[] { -20, -20, clanRelation, clanRelation, 0, 0 }, Relations(settlement));
		Assert.Contains(anger, printed);
		Assert.Equal(kind, GameMenu.CurrentMenuId);
	}

	[Theory]
	[InlineData("town", "town")]
	[InlineData("castle", "castle")]
	[InlineData("village", "menu_ponder_plunder")]
	public void LeavingChangesNothing(string kind, string menu)
	{
		var settlement = Take(kind);
		GamesPart.Pick(Starter, "plunder'n't");
		Assert.Equal((4000f, 10000, 0), (settlement.Prosperity, settlement.Town.Gold, Hero.MainHero.Gold));
		Assert.All(Relations(settlement), relation => Assert.Equal(0, relation));
		// For a village, the leave option keeps the ponder menu current, while a town or castle
		// switches to the menu named after its kind.
		Assert.Equal(menu, GameMenu.CurrentMenuId);
	}
}
