// A plain stand-in for the game's TaleWorlds assemblies, which can't be had here: only the members
// that the mod, the example and the tests call, with the campaign's state kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.SandBox;
using TaleWorlds.Core;

[assembly: InternalsVisibleTo("example")]
[assembly: InternalsVisibleTo("tests")]

namespace TaleWorlds.Core
{
	/// <summary>
	/// Unlike the game, where this data type is defined, this class is only a data holder, and its
	/// message is shown by the console-writing DisplayMessage below.
	/// </summary>
	public class InformationMessage
	{
		public string Information;
		public InformationMessage(string information) { Information = information; }
	}

	public static class InformationManager
	{
		/// <summary>
		/// Writes the text to standard output, where the game shows it in its on-screen message
		/// log; the tests read the mod's messages back from the console for this reason.
		/// </summary>
		public static void DisplayMessage(InformationMessage message) => Console.WriteLine(message.Information);
	}

	public class Game { public object GameType; }

	public interface IGameStarter { }
}

namespace TaleWorlds.MountAndBlade
{
	public abstract class MBSubModuleBase
	{
		protected internal virtual void OnSubModuleLoad() { }
		protected internal virtual void OnBeforeInitialModuleScreenSetAsRoot() { }
		protected internal virtual void OnGameStart(Game game, IGameStarter gameStarterObject) { }
	}
}

namespace TaleWorlds.CampaignSystem
{
	public class Campaign { }

	public interface IDataStore { }

	public abstract class CampaignBehaviorBase
	{
		public abstract void RegisterEvents();
		public abstract void SyncData(IDataStore dataStore);
	}

	public class CampaignEvent<T>
	{
		readonly List<Action<T>> listeners = new List<Action<T>>();
		public void AddNonSerializedListener(object owner, Action<T> action) => listeners.Add(action);
		internal void Invoke(T arg) { foreach (var listener in listeners) listener(arg); }
	}

	public static class CampaignEvents
	{
		public static readonly CampaignEvent<CampaignGameStarter> OnSessionLaunchedEvent = new CampaignEvent<CampaignGameStarter>();
	}

	public class CultureObject
	{
		public string Name;
		public override string ToString() => Name;
	}

	public class Hero
	{
		public static Hero MainHero;
		public string Name;
		public CultureObject Culture;
		public int Gold, RelationWithPlayer;
		public void ChangeHeroGold(int amount) => Gold += amount;
		public override string ToString() => Name;
	}

	public class Clan
	{
		public static List<Clan> All = new List<Clan>();
		public Hero Leader;
	}

	public class Town
	{
		public float Security, Loyalty;
		public int Gold;
		public void ChangeGold(int amount) => Gold += amount;
	}

	public class Settlement
	{
		public static Settlement CurrentSettlement;
		public string Name;
		public bool IsTown, IsCastle;
		public Town Town;
		public float Prosperity;
		public CultureObject Culture;
		public List<Hero> Notables = new List<Hero>();
		public override string ToString() => Name;
	}

	public class Army { public MobileParty LeaderParty; }

	public class MobileParty
	{
		public static MobileParty MainParty;
		public Army Army;
		public float RecentEventsMorale;
	}
}

namespace TaleWorlds.CampaignSystem.Actions
{
	public static class ChangeRelationAction
	{
		/// <summary>
		/// Adds the amount as given and ignores both flags, while the game also changes relatives'
		/// relations when affectRelatives is true.
		/// </summary>
		public static void ApplyPlayerRelation(Hero hero, int relation, bool affectRelatives, bool showQuickNotification) =>
			hero.RelationWithPlayer += relation;
	}
}

namespace TaleWorlds.CampaignSystem.Overlay
{
	public static class GameOverlays
	{
		public enum MenuOverlayType { None }
	}
}

namespace TaleWorlds.CampaignSystem.GameMenus
{
	public class MenuContext
	{
		public string BackgroundMeshName;
		public void SetBackgroundMeshName(string name) => BackgroundMeshName = name;
	}

	public class MenuCallbackArgs
	{
		public MenuContext MenuContext;
		public MenuCallbackArgs(MenuContext menuContext) { MenuContext = menuContext; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public class GameMenuInitializationHandler : Attribute
	{
		public string MenuId;
		public GameMenuInitializationHandler(string menuId) { MenuId = menuId; }
	}

	public class GameMenuOption
	{
		public string Id, Text;
		public Action<MenuCallbackArgs> Consequence;
	}

	public class GameMenu
	{
		public static string CurrentMenuId;
		public static MenuContext CurrentContext;
		public string Text;
		public List<GameMenuOption> Options = new List<GameMenuOption>();

		// Opens the menu and runs its init handlers from this assembly and those that use it.
		public static void SwitchToMenu(string menuId)
		{
			CurrentMenuId = menuId;
			CurrentContext = new MenuContext();
			var self = typeof(GameMenu).Assembly;
			var users = AppDomain.CurrentDomain.GetAssemblies().Where(a => a == self ||
				!a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == self.GetName().Name));
			foreach (var method in users.SelectMany(a => a.GetTypes()).SelectMany(t =>
				         t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)))
				if (method.GetCustomAttributes<GameMenuInitializationHandler>().Any(h => h.MenuId == menuId))
					method.Invoke(null, new object[] { new MenuCallbackArgs(CurrentContext) });
		}
	}

	public static class GameMenusCallbacks
	{
		[GameMenuInitializationHandler("menu_settlement_taken")]
		public static void menu_settlement_taken_on_init(MenuCallbackArgs args) { }
	}
}

namespace TaleWorlds.CampaignSystem.SandBox
{
	public class CampaignGameStarter : IGameStarter
	{
		public List<CampaignBehaviorBase> Behaviors = new List<CampaignBehaviorBase>();
		public Dictionary<string, GameMenu> Menus = new Dictionary<string, GameMenu>();

		public void AddBehavior(CampaignBehaviorBase behavior)
		{
			Behaviors.Add(behavior);
			behavior.RegisterEvents();
		}

		/// <summary>
		/// Only the text is kept: the init delegate is dropped, so SwitchToMenu never runs it,
		/// whereas the game calls a menu's init delegate when that menu opens.
		/// </summary>
		public void AddGameMenu(string menuId, string menuText, Action<MenuCallbackArgs> initDelegate,
			GameOverlays.MenuOverlayType overlay, int menuFlags, object relatedObject) =>
			Menus[menuId] = new GameMenu { Text = menuText };

		/// <summary>
		/// The condition is dropped, so every option is listed and can be picked, whereas the game
		/// hides or disables an option whose condition returns false.
		/// </summary>
		public void AddGameMenuOption(string menuId, string optionId, string optionText, Func<MenuCallbackArgs, bool> condition,
			Action<MenuCallbackArgs> consequence, bool isLeave, int index, bool isRepeatable) =>
			Menus[menuId].Options.Add(new GameMenuOption { Id = optionId, Text = optionText, Consequence = consequence });
	}
}
