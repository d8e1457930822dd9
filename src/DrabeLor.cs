using System;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.SandBox;
using HarmonyLib;

namespace DrabeLor
{
    //This is a submodule that loads upon launch of Bannerlord
	public class DrabeLor_SubModule : MBSubModuleBase
	{
		protected override void OnSubModuleLoad()
		{
			//This line is so the mod loads properly
			base.OnSubModuleLoad();
			
			//This line is so the mod patches correctly using Harmony
			var harmony = new Harmony("YarYarMePlundrAndMeRum");
			// PatchAll applies every HarmonyPatch class in this assembly, which includes the
			// settlement-taken postfix below.
			harmony.PatchAll();
		}

		protected override void OnBeforeInitialModuleScreenSetAsRoot()
		{
			base.OnBeforeInitialModuleScreenSetAsRoot();
			InformationManager.DisplayMessage(new InformationMessage("Evrelor's Plunder Settlements [v1.1]"));
		}

		protected override void OnGameStart(Game game, IGameStarter gameStarterObject)
		{
			// Only campaigns get the behaviour; other game types never register the plunder menu.
			if (game.GameType is Campaign)
			{			
				CampaignGameStarter campaignGameStarter = (CampaignGameStarter)gameStarterObject;
				campaignGameStarter.AddBehavior(new DrabeLor_Behaviour());
			}
		}

	}
	
	public class DrabeLor_Behaviour : CampaignBehaviorBase
	{
		//This part is to set the placeholder image in the ponder menu
		[GameMenuInitializationHandler("menu_ponder_plunder")]
        private static void menu_ponder_plunder_on_init(MenuCallbackArgs args)
        {
            args.MenuContext.SetBackgroundMeshName("wait_besieging");
		}
	
		//This is the actual menu that will show up to ponder the action of plundering the settlement
		private void OnSessionLaunched(CampaignGameStarter obj)
		{
			// The menu id must match the GameMenuInitializationHandler above for the background
			// image to be set.
			obj.AddGameMenu("menu_ponder_plunder", "你的军队已经攻陷了这个定居地. 你可以在这里驻扎一部分军队，以防止敌人夺回.", null, GameOverlays.MenuOverlayType.None, 0, null);
            obj.AddGameMenuOption("menu_ponder_plunder", "plunder_settlement", "让你的军队掠夺城镇", null, game_menu_plunder_settlement_on_consequence, true, 0, false);
            obj.AddGameMenuOption("menu_ponder_plunder", "plunder'n't", "继续...", null, game_menu_plundernt_settlement_on_consequence, true, 1, false);
		}
		
		//Actions activated by selecting 'plunder settlement' on the ponder menu
        private void game_menu_plunder_settlement_on_consequence(MenuCallbackArgs args)
		{
			//Here I set the current settlement which will also be used to determine the notables related relevant to this action
			Settlement thisSettlement = Settlement.CurrentSettlement;
            
		    //<---Begin: Adjustments to settlement status--->
				//Store old security level to be used below
				float oldSecurity = Settlement.CurrentSettlement.Town.Security;
				
				//Security falls by 75%
				int newSecurity = (int)Math.Ceiling(oldSecurity * .25f);
				// Rounding up means any positive security stays at least 1; e.g. 10 becomes 2.5
				// and then 3. Zero stays zero.
				Settlement.CurrentSettlement.Town.Security = newSecurity;
				
				//Store old loyalty level to be used below
				float oldLoyalty = Settlement.CurrentSettlement.Town.Loyalty;
				
				//Loyalty falls by 75%
				int newLoyalty = (int)Math.Ceiling(oldLoyalty * .25f);
				// Same rounding as security: loyalty 50 becomes 13.
				Settlement.CurrentSettlement.Town.Loyalty = newLoyalty;
				
				//Store old prosperity level to be used below
				float oldProsperity = Settlement.CurrentSettlement.Prosperity;
				
				//Prosperity falls by 25%
				float newProsperity = oldProsperity * .75f;
				Settlement.CurrentSettlement.Prosperity = newProsperity;
				
				//The plunder itself is equal to 1000 times the difference in prosperity levels before and after plundering
				int settlementPlunder = (int)Math.Ceiling((oldProsperity - newProsperity) * 1000);
				
				//If/then: Adjustment to gold if it is a Town
				int townGoldSpoil = 0;
		        if (thisSettlement.IsTown)
		        {
		            //Taking 80% of the gold in the treasury
		            townGoldSpoil = (int)Math.Ceiling(Settlement.CurrentSettlement.Town.Gold * -.80f);
					//Actually removing the gold
					Settlement.CurrentSettlement.Town.ChangeGold(townGoldSpoil);
		        }
			//<---End: Adjustments to settlement status--->

		   //<---Begin:Here we calculate the block of loot given to the player and process the morale bonus resulting from it.--->
				int playerGoldLoot = (int)Math.Ceiling(.50f * (-townGoldSpoil + settlementPlunder));
				
				//This gives the gold to the player
				Hero.MainHero.ChangeHeroGold(playerGoldLoot);
				
				//Converting gold to morale, 4,000 denari = 1 morale
				int plunderMorale = (int)Math.Ceiling(playerGoldLoot / 4000f);
				
				//Adding the morale bonus to your party
				MobileParty.MainParty.RecentEventsMorale += plunderMorale;
		   //<---End:Loot and morale--->
		   
		   //<---Begin: Report results of plunder and its effects to player.--->
             InformationManager.DisplayMessage(new InformationMessage("劫掠 " + Settlement.CurrentSettlement +
                                                                      " 已经让它的繁荣度从" +
                                                                      ((int)Math.Ceiling(oldProsperity)).ToString() + "到" +
                                                                      ((int)Math.Ceiling(newProsperity)).ToString() +
                                                                      ". 街道一片混乱，百姓四散奔逃，安全已经从" +
                                                                      ((int)Math.Ceiling(oldSecurity)).ToString() + "到" +
                                                                      newSecurity.ToString() + ". 人们憎恨着入侵者，忠诚从" +
                                                                      ((int)Math.Ceiling(oldLoyalty)).ToString() + "到" +
                                                                      newLoyalty.ToString() + "."));
            InformationManager.DisplayMessage(new InformationMessage("你和你的人马清算了抢来的战利品, 你的那份价值" +
                                                                     playerGoldLoot.ToString() +
                                                                     "第纳尔. 全军士气大涨!"));
            foreach (var notable in Settlement.CurrentSettlement.Notables)
                ChangeRelationAction.ApplyPlayerRelation(notable, -20, false, true);
            // The count starts at zero for both branches; a settlement is not expected to be both
            // town and castle, so only one branch adds to it.
            var angeredClanCount = 0;
            if (thisSettlement.IsTown)
            {
                // Every clan whose leader shares the town's culture is penalised, wherever it is,
                // not only clans tied to this town. The main hero is excluded so the player gains
                // no relation change with themself.
                foreach (var clan in Clan.All)
                    if (clan.Leader?.Culture == thisSettlement.Culture && clan.Leader != Hero.MainHero)
                    {
                        // Towns cost 10 relation per same-culture clan leader; castles cost 5
                        // below.
                        ChangeRelationAction.ApplyPlayerRelation(clan.Leader, -10, true, true);
                        angeredClanCount++;
                    }

                InformationManager.DisplayMessage(new InformationMessage("你的行为激怒了 " +
                                                                         Settlement.CurrentSettlement.Notables.Count
                                                                             .ToString() + " 当地有排面的名人" +
                                                                         angeredClanCount.ToString() + " 家族 来自" +
                                                                         thisSettlement.Culture + "文化."));
                // The menu switch comes last so all changes and messages above apply to the
                // settlement before the town menu reads it again.
                GameMenu.SwitchToMenu("town"); //This manually "resets" the menu back to town status
            }

            if (thisSettlement.IsCastle)
            {
                foreach (var clan in Clan.All)
                    if (clan.Leader?.Culture == thisSettlement.Culture && clan.Leader != Hero.MainHero)
                    {
                        ChangeRelationAction.ApplyPlayerRelation(clan.Leader, -5, true, true);
                        angeredClanCount++;
                    }

                InformationManager.DisplayMessage(new InformationMessage("Your actions anger " + angeredClanCount.ToString() +
                                                                         " clans of " + thisSettlement.Culture +
                                                                         " culture."));
                GameMenu.SwitchToMenu("castle"); //This manually "resets" the menu back to castle status
            }
        }
		
		//Tells the game to return to the town or castle menu if the player decides not to plunder.
		private void game_menu_plundernt_settlement_on_consequence(MenuCallbackArgs args)
        {
	        // A settlement that is neither town nor castle leaves the ponder menu showing, since
	        // no branch switches away.
	        if (Settlement.CurrentSettlement.IsTown)
	        {
		        GameMenu.SwitchToMenu("town"); //This manually "resets" the menu back to town status
	        }

	        if (Settlement.CurrentSettlement.IsCastle)
	        {
		        GameMenu.SwitchToMenu("castle"); //This manually "resets" the menu back to castle status
	        }
        }
		
		public override void RegisterEvents()
		{
			//This takes care of the actual menu that appears to determine if you want to plunder or not
			CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(OnSessionLaunched));
		}
		
		public override void SyncData(IDataStore dataStore)
		{
		}
	}
	
	//The actual patch "overriding" code that gets launched once the settlement is taken.
	[HarmonyPatch(typeof(GameMenusCallbacks), "menu_settlement_taken_on_init")]
    class DrabeLor_Override1
    {
        /// <summary>
        /// Runs after the game's own settlement-taken init, so this switch replaces the menu that
        /// init just set up.
        /// </summary>
        public static void Postfix()
        {
	        //Only do these actions if the main party is not in an army or is the leader of the army rather than a participatory member.
	        if (MobileParty.MainParty.Army == null ||
	            MobileParty.MainParty.Army.LeaderParty == MobileParty.MainParty)
		        GameMenu.SwitchToMenu("menu_ponder_plunder");
        }
    }
}
