// Plays the game's part: loads the mod as its SubModule.xml says, makes a small campaign, takes a
// settlement and picks an option on the menu that shows.
// Usage: town|castle|village prosperity security loyalty treasury option [follower]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.SandBox;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

var starter = GamesPart.Launch();
var settlement = GamesPart.Settle(args[0], float.Parse(args[1]), float.Parse(args[2]), float.Parse(args[3]),
	int.Parse(args[4]), args.Length > 6 && args[6] == "follower");
GameMenu.SwitchToMenu("menu_settlement_taken");
Console.WriteLine($"menu {GameMenu.CurrentMenuId}, background {GameMenu.CurrentContext.BackgroundMeshName}");
if (starter.Menus.TryGetValue(GameMenu.CurrentMenuId, out var menu))
{
	Console.WriteLine(menu.Text);
	foreach (var option in menu.Options) Console.WriteLine($"  [{option.Id}] {option.Text}");
	Console.WriteLine($"> {args[5]}");
	GamesPart.Pick(starter, args[5]);
}
Console.WriteLine($"menu {GameMenu.CurrentMenuId}");
Console.WriteLine($"prosperity {settlement.Prosperity}, security {settlement.Town.Security}, " +
	$"loyalty {settlement.Town.Loyalty}, treasury {settlement.Town.Gold}");
Console.WriteLine($"gold {Hero.MainHero.Gold}, morale {MobileParty.MainParty.RecentEventsMorale}");
foreach (var hero in settlement.Notables.Concat(Clan.All.Select(c => c.Leader)))
	Console.WriteLine($"relation with {hero}: {hero.RelationWithPlayer}");

public static class GamesPart
{
	// Creates the submodule class that SubModule.xml names and calls its hooks in the game's order,
	// then launches a campaign session.
	public static CampaignGameStarter Launch()
	{
		var folder = AppContext.BaseDirectory;
		var entry = XDocument.Load(Path.Combine(folder, "SubModule.xml")).Descendants("SubModule").Single();
		var assembly = Assembly.LoadFrom(Path.Combine(folder, entry.Element("DLLName").Attribute("value").Value));
		var module = (MBSubModuleBase)Activator.CreateInstance(
			assembly.GetType(entry.Element("SubModuleClassType").Attribute("value").Value));
		module.OnSubModuleLoad();
		module.OnBeforeInitialModuleScreenSetAsRoot();
		var starter = new CampaignGameStarter();
		module.OnGameStart(new Game { GameType = new Campaign() }, starter);
		CampaignEvents.OnSessionLaunchedEvent.Invoke(starter);
		return starter;
	}

	// The main hero and party, the settlement with two notables, two clans of its culture, one of
	// another, and the player's own.
	public static Settlement Settle(string kind, float prosperity, float security, float loyalty, int treasury, bool follower)
	{
		var culture = new CultureObject { Name = "Highland" };
		Hero.MainHero = new Hero { Name = "Player", Culture = culture };
		MobileParty.MainParty = new MobileParty();
		if (follower) MobileParty.MainParty.Army = new Army { LeaderParty = new MobileParty() };
		Clan Led(string name, CultureObject by) => new Clan { Leader = new Hero { Name = name, Culture = by } };
		Clan.All = new List<Clan> { Led("Leader A", culture), Led("Leader B", culture),
			Led("Foreign Leader", new CultureObject { Name = "Lowland" }), new Clan { Leader = Hero.MainHero } };
		return Settlement.CurrentSettlement = new Settlement
		{
			Name = "Oldhaven", IsTown = kind == "town", IsCastle = kind == "castle", Prosperity = prosperity, Culture = culture,
			Town = new Town { Security = security, Loyalty = loyalty, Gold = treasury },
			Notables = { new Hero { Name = "Notable A" }, new Hero { Name = "Notable B" } }
		};
	}

	public static void Pick(CampaignGameStarter starter, string optionId) =>
		starter.Menus[GameMenu.CurrentMenuId].Options.Single(o => o.Id == optionId).Consequence(new MenuCallbackArgs(GameMenu.CurrentContext));
}
