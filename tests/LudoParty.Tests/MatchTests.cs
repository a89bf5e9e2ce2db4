using System.Linq;
using GaltaRio.Ludo.Gameplay;
using GaltaRio.LudoParty;
using UnityEngine.StandIn;
using Xunit;

namespace LudoParty.Tests
{
	public class MatchTests : Online
	{
		[Fact]
		public void ATwoSeatMatchAgainstABotEndsWithRanksAndRewards()
		{
			Match.Prepare(Game.GameType.Computer);
			Match match = new Match(GameType.Classic, 2, 100);
			match.PlayToTheEnd(1);

			Assert.Equal(new[] { 1, 2 }, match.Ranks.Select(r => r.rank).OrderBy(r => r));
			Assert.Equal(200, match.Ranks.Single(r => r.rank == 1).reward);
			Player winner = match.Ranks.Single(r => r.rank == 1).player;
			Assert.All(winner.Tokens, t => Assert.Equal(Constants.LocationHome, t));
		}
	}
}
