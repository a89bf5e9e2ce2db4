using System.Linq;
using GaltaRio.LudoParty;
using GaltaRio.LudoParty.UI;
using GaltaRio.ToolBox.Accounts;
using LudoHost;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class MenuMatchTests : Lobby
	{
		[Theory]
		[InlineData("m_Offline2P", 2, "m_VariationClassicToggle")]
		[InlineData("m_Offline4P", 4, "m_VariationQuickToggle")]
		public void AGameAgainstTheComputerEndsOnTheEndScreenAndReturnsToTheLobby(string playersToggle, int seats, string variationToggle)
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "toggle GameOptions." + playersToggle + " on", "toggle GameOptions." + variationToggle + " on", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			Assert.Equal(seats, Object.FindObjectOfType<GameController>().Gameplay.MaxPlayers);
			Assert.Equal(seats, Commands.Shown<PlayerUI>().Count(p => p.LinkedPlayer != null));

			PlayMyTurns(() => Shown.Contains("[EndGameUI]"));
			Do("press EndGameUI.OnClickLobby");
			Until("[MainMenuUI]");
			Engine.Run(3);
			Assert.DoesNotContain("[InGameUI]", Shown);
			Assert.True(Game.Instance.IsInLobby);
			Assert.Equal(AccountManager.LocalPlayer.Coins, Game.Instance.PlayerCoins);
		}

		[Fact]
		public void ExitToLobbyDuringAMatch()
		{
			LogIn();
			Do("press MainMenuUI.OnClickPlayOffline", "press GameOptions.OnClickPlay");
			Until("[InGameUI]");
			Do("press InGameUI.OnClickPause", "press InGameUI.OnClickExitToLobby");
			Engine.Run(3);
			Assert.DoesNotContain("[InGameUI]", Shown);
			Assert.Contains("[MainMenuUI]", Shown);
			Assert.True(Game.Instance.IsInLobby);
		}
	}
}
