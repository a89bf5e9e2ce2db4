/*
 * Static helpers for Ludo gameplay: they format ids and names, answer questions about a player's
 * token positions, and pick moves for automated turns in a fixed order of preference. The token
 * queries read Player.Tokens. Each index there is one token, and each value is that token's board
 * position, which the code compares against Constants locations. Several of these queries feed
 * performBestMove, which offers candidate moves to GameplayManager.actionMoveToken until one is
 * accepted. A static profile list, loaded from a CSV text resource, backs random profile handout,
 * so initializeProfiles must run before getRandomProfile.
 */
using System.Collections.Generic;
using GaltaRio.ToolBox.Common.Extensions;
using System.Linq;
using System;
using GaltaRio.ToolBox.Common.Utilities;
using UnityEngine;
using Logger = GaltaRio.ToolBox.Common.Utilities.Logger;

namespace GaltaRio.Ludo.Gameplay
{   
	
	public static class GenericHelpers
	{
		/// <summary>
		/// Shared by every caller. Only initializeProfiles fills it and only getRandomProfile hands
		/// entries out, marking each one through InUse; nothing here clears that flag again.
		/// </summary>
		private static List< Profile > _profileList = new List< Profile >();

		public class Profile
		{
			public string UserId { get; set; }
			public string Name { get; set; }
			public string Avatar { get; set; }

			/// <summary>
			/// Starts false on load and is set by getRandomProfile, so the same entry is not handed
			/// out twice.
			/// </summary>
			public bool InUse { get; set; }
		}
	
		/// <summary>
		/// D8 zero-pads the number to eight digits, so 42 gives "rf-bot-00000042"; getNativeId
		/// below uses the same padding.
		/// </summary>
		public static string getBotId(int aId)
		{
			return string.Format("rf-bot-{0}", aId.ToString("D8"));
		}

		public static string getNativeId(int aId)
		{
			return string.Format("rf-native-{0}", aId.ToString("D8"));
		}
		
		/// <summary>
		/// The ellipsis is added after cutting, so the result can be three characters longer than
		/// aMaxLength; for example, "abcdef" with 4 gives "abcd...".
		/// </summary>
		public static string getTruncatedString(string aInput, int aMaxLength)
		{
			return aInput.Length > aMaxLength ? aInput.Substring(0, aMaxLength) + "..." : aInput;
		}
		
		/// <summary>
		/// The pin is zero-padded to five digits, so pin 42 becomes the uid followed by "-00042".
		/// </summary>
		public static string getGameName(string aPlayerUID, short aPinCode)
		{
			return string.Format("{0}-{1}", aPlayerUID, aPinCode.ToString("D5"));
		}
		
		/// <summary>
		/// Returns the lowest token index sitting exactly at LocationBase, or -1 when no token is
		/// there; lFound never changes and only serves as the not-found value.
		/// </summary>
		public static int getFirstTokenAtBase(Player aPlayer)
		{		
			var lTokens = aPlayer.Tokens;
			var lFound = -1;

			for (var i = 0; i < lTokens.Length; i++)
			{
				if (lTokens[i] == Constants.LocationBase)
				{
					return i;
				}
			}
			
			return lFound;
		}
		
		/// <summary>
		/// Index 0 is the default and comes back when no later token qualifies. A later token
		/// replaces the pick only if its position is at least 1 and strictly greater, so ties keep
		/// the lower index; for example, positions {3, 9, 9, 0} give 1.
		/// </summary>
		public static int getFurthestToken(Player aPlayer)
		{
			var lTokens = aPlayer.Tokens;
			var lMaxIndex = 0;

			for (var i = 1; i < lTokens.Length; i++)
			{
				if ((lTokens[i] >= 1) && (lTokens[i] > lTokens[lMaxIndex]))
				{
					lMaxIndex = i;
				}
			}
			
			return lMaxIndex;
		}

		/// <summary>
		/// Looks for the highest position in the range [LocationPathBegin, LocationHome). The
		/// second half of the condition lets any token in that range displace index 0 when token 0
		/// is at or past home. The final check returns -1 if the pick still lies outside the range.
		/// </summary>
		public static int getClosestToHomeToken(Player aPlayer)
		{
			var lTokens = aPlayer.Tokens;
			var lClosestIndex = 0;

			for (var i = 1; i < lTokens.Length; i++)
			{
				if ((lTokens[i] >= Constants.LocationPathBegin) && 
				    (lTokens[i] < Constants.LocationHome) && ((lTokens[i] > lTokens[lClosestIndex]) || (lTokens[lClosestIndex] >= Constants.LocationHome)))
				{
					lClosestIndex = i;
				}
			}

			if ((lTokens[lClosestIndex] >= Constants.LocationPathBegin) && 
			    (lTokens[lClosestIndex] < Constants.LocationHome))
			{
				return lClosestIndex;
			}
			
			return -1;
		}

		/// <summary>
		/// Runs the same scan as getFurthestToken but looks for the smallest position of at least
		/// 1. Index 0 stays the answer when no later token is lower; for example, {5, 3, 0, 8}
		/// gives 1, while {2, 3, 0, 8} gives 0.
		/// </summary>
		public static int getLaggingToken(Player aPlayer)
		{
			var lTokens = aPlayer.Tokens;
			var lMinIndex = 0;

			for (var i = 1; i < lTokens.Length; i++)
			{
				if ((lTokens[i] >= 1) && (lTokens[i] < lTokens[lMinIndex]))
				{
					lMinIndex = i;
				}
			}
			
			return lMinIndex;
		}
		
		/// <summary>
		/// Skips tokens below position 1 and those that getSafeTokens reports, then returns the
		/// lowest-positioned token left, or -1 if none is left. lMinIndex indexes lNonSafeTokens
		/// rather than Tokens, so it is mapped back on return; ties keep the earlier token.
		/// </summary>
		public static int getLaggingNonSafeToken(GameplayManager aManager, Player aPlayer)
		{
			var lSafeTokens = new List< int >(getSafeTokens(aManager, aPlayer));
			var lNonSafeTokens = new List< int >();
			var lTokens = aPlayer.Tokens;

			for (var i = 0; i < lTokens.Length; i++)
			{
				if ((lTokens[i] >= 1) && !lSafeTokens.Contains(i))
				{
					lNonSafeTokens.Add(i);
				}
			}
			
			var lMinIndex = 0;
			
			if (lNonSafeTokens.Count > 1)
			{
				for (var i = 1; i < lNonSafeTokens.Count; i++)
				{
					if (lTokens[lNonSafeTokens[i]] < lTokens[lNonSafeTokens[lMinIndex]])
					{
						lMinIndex = i;
					}
				}	
			}
			
			return (lNonSafeTokens.Count == 0) ? -1 : lNonSafeTokens[lMinIndex];
		}
		
		/// <summary>
		/// True only when three consecutive DiceRolls entries equal Constants.DiceRollRepeat; the i
		/// + 2 bound keeps the look-ahead inside the array.
		/// </summary>
		public static bool IsTripleRoll6Repeat(Player aPlayer)
		{
			if (aPlayer.DiceRolls.Length < 3)
			{
				return false;
			}

			for (var i = 0; i < aPlayer.DiceRolls.Length; i++)
			{
				if ((aPlayer.DiceRolls[i] == Constants.DiceRollRepeat) &&
					((i + 2) < aPlayer.DiceRolls.Length) &&
					(aPlayer.DiceRolls[i + 1] == Constants.DiceRollRepeat) &&
					(aPlayer.DiceRolls[i + 2] == Constants.DiceRollRepeat))
				{
					return true;
				}
			}

			return false;
		}
		
		/// <summary>
		/// Counts only tokens exactly at LocationBase; getTokensInHome below does the same for
		/// LocationHome.
		/// </summary>
		public static int getTokensInBase(Player aPlayer)
		{
			var lTokens = aPlayer.Tokens;
			var lCount = 0;

			for (var i = 0; i < lTokens.Length; i++)
			{
				if (lTokens[i] == Constants.LocationBase)
				{
					lCount++;
				}
			}
			
			return lCount;
		}
		
		public static int getTokensInHome(Player aPlayer)
		{
			var lTokens = aPlayer.Tokens;
			var lCount = 0;

			for (var i = 0; i < lTokens.Length; i++)
			{
				if (lTokens[i] == Constants.LocationHome)
				{
					lCount++;
				}
			}
			
			return lCount;
		}

		/// <summary>
		/// Returns the player's other token indices that GameState places on the same cell as
		/// aTokenNum. The token itself is excluded, so an empty array means it stands alone.
		/// </summary>
		public static int[] getTokensOnSameCell(GameplayManager aManager, Player aPlayer, int aTokenNum)
		{
			var lTokensOnSameCell = new List< int >();
			
			for (var i = 0; i < Constants.TokenTotal; i++)
			{
				if (i != aTokenNum)
				{
					if (aManager.GameState.isOnSameCell(aPlayer, aTokenNum, aPlayer, i))
					{
						lTokensOnSameCell.Add(i);
					}
				}
			}

			return lTokensOnSameCell.ToArray();
		}

		/// <summary>
		/// For each token, projects where aRollValue would take it and asks GameState whether any
		/// opponent token could be killed there; the first hit returns true. Players are told apart
		/// by Id.
		/// </summary>
		public static bool CanKillWithThisRoll(GameplayManager aManager, Player aPlayer, int aRollValue)
		{
			var lHomeEntryAllowed = aManager.isEntryToHomeAllowed(aPlayer);
			
			for (var i = 0; i < Constants.TokenTotal; i++)
			{
				var lPlayerCurrentPos = aPlayer.Tokens[i];
				var lPlayerTargetPos = lPlayerCurrentPos + aRollValue;

				// A token not yet on the home path that passes LocationPathEnd either moves one
				// step further, when home entry is allowed, or wraps around by subtracting
				// LocationPathEnd. For example, position LocationPathEnd - 2 with a roll of 5
				// wraps to 3.
				if ((lPlayerCurrentPos < Constants.LocationHomePathBegin) &&
					(lPlayerTargetPos > Constants.LocationPathEnd))
				{
					if (lHomeEntryAllowed)
					{
						lPlayerTargetPos++;
					}
					else
					{
						lPlayerTargetPos -= Constants.LocationPathEnd;
					}
				}
				
				for (var j = 0; j < aManager.Players.Count; j++)
				{
					if (aManager.Players[j].Id == aPlayer.Id)
					{
						continue;
					}
						
					for (var k = 0; k < Constants.TokenTotal; k++)
					{
						if (aManager.GameState.canKillToken(aPlayer, i, aManager.Players[j], k, lPlayerTargetPos))
						{
							return true;
						}
					}
				}
			}

			return false;
		}
		
		/// <summary>
		/// A token counts as safe if it is on a static safe cell or shares a cell with another of
		/// the player's own tokens. Each pair is compared once, and Contains keeps every index
		/// listed only once.
		/// </summary>
		public static int[] getSafeTokens(GameplayManager aManager, Player aPlayer)
		{
			var lSafeTokens = new List< int >();
			
			for (var i = 0; i < Constants.TokenTotal; i++)
			{
				if (aManager.isTokenOnStaticSafe(aPlayer, i))
				{
					lSafeTokens.Add(i);
				}
			}
			
			for (var i = 0; i < (Constants.TokenTotal - 1); i++)
			{
				for (var j = i + 1; j < Constants.TokenTotal; j++)
				{
					if (aManager.GameState.isOnSameCell(aPlayer, i, aPlayer, j))
					{
						if (!lSafeTokens.Contains(i))
						{
							lSafeTokens.Add(i);	
						}
						
						if (!lSafeTokens.Contains(j))
						{
							lSafeTokens.Add(j);
						}
					}
				}
			}
			
			return lSafeTokens.ToArray();
		}
		
		/// <summary>
		/// Returns true as soon as actionMoveToken accepts a move, meaning it returns anything but
		/// -1. The order tried is: a kill, an exact landing on home, the token closest to home,
		/// leaving base on an exit roll, the lagging unsafe token, the lagging token, the furthest
		/// token, and finally any token with any roll.
		/// </summary>
		public static bool performBestMove(GameplayManager aManager, Player aPlayer)
		{
			if (aPlayer.DiceRolls.Length <= 0)
			{
				Logger.Log.Error("GAMEPLAY: HELPERS: performBestMove: No rolls");
				return false;
			}
			
			var lHomeEntryAllowed = aManager.isEntryToHomeAllowed(aPlayer);
			
			for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
			{
				for (var i = 0; i < Constants.TokenTotal; i++)
				{
					var lPlayerCurrentPos = aPlayer.Tokens[i];
					var lPlayerTargetPos = lPlayerCurrentPos + aPlayer.DiceRolls[lRollIndex];

					// Uses the same target projection as CanKillWithThisRoll, so both methods
					// agree on which rolls can kill.
					if ((lPlayerCurrentPos < Constants.LocationHomePathBegin) &&
						(lPlayerTargetPos > Constants.LocationPathEnd))
					{
						if (lHomeEntryAllowed)
						{
							lPlayerTargetPos++;
						}
						else
						{
							lPlayerTargetPos -= Constants.LocationPathEnd;
						}
					}
					
					for (var j = 0; j < aManager.Players.Count; j++)
					{
						if (aManager.Players[j].Id == aPlayer.Id)
						{
							continue;
						}
						
						for (var k = 0; k < Constants.TokenTotal; k++)
						{
							if (aManager.GameState.canKillToken(aPlayer, i, aManager.Players[j], k, lPlayerTargetPos))
							{
								if (aManager.actionMoveToken(i, lRollIndex) != -1)
								{
									return true;
								}
							}
						}
					}
				}
			}

			for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
			{
				for (var i = 0; i < Constants.TokenTotal; i++)
				{
					var lPlayerCurrentPos = aPlayer.Tokens[i];
					// Prefers a roll that equals the exact distance to LocationHome, which
					// finishes that token.
					var lDifference = Constants.LocationHome - lPlayerCurrentPos;
					if (lDifference == aPlayer.DiceRolls[lRollIndex])
					{
						if (aManager.actionMoveToken(i, lRollIndex) != -1)
						{
							return true;
						}
					}
				}
			}
			
			var lClosestToHomeToken = getClosestToHomeToken(aPlayer);
			if (lClosestToHomeToken != -1)
			{
				// The closest token is pushed only in a Quick game after at least one kill, or
				// once its position reaches 70% of LocationHome.
				if (((aManager.Type == GameType.Quick) && (aPlayer.Kills > 0)) ||
					(aPlayer.Tokens[lClosestToHomeToken] >= (Constants.LocationHome * 0.7f)))
				{
					for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
					{
						if (aManager.actionMoveToken(lClosestToHomeToken, lRollIndex) != -1)
						{
							return true;
						}
					}
				}
			}
   
			for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
			{
				if (aPlayer.DiceRolls[lRollIndex] == Constants.DiceRollExit)
				{
					var lPlayerBaseToken = getFirstTokenAtBase(aPlayer);
					if (lPlayerBaseToken != -1)
					{
						var lMoveTokenFromBase = true;
						
						// In a Quick game with kills, a token leaves base only if it is token 0.
						// Because getFirstTokenAtBase returns the lowest index, this check passes
						// only while token 0 is still at base.
						if ((aManager.Type == GameType.Quick) && (aPlayer.Kills > 0) && (lPlayerBaseToken != 0))	
						{
							lMoveTokenFromBase = false;
						}

						if (lMoveTokenFromBase)
						{
							if (aManager.actionMoveToken(lPlayerBaseToken, lRollIndex) != -1)
							{
								return true;
							}	
						}
					}
				}
			}
			
			var lLaggingNonSafeToken = getLaggingNonSafeToken(aManager, aPlayer);
			if (lLaggingNonSafeToken != -1)
			{
				for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
				{
					if (aManager.actionMoveToken(lLaggingNonSafeToken, lRollIndex) != -1)
					{
						return true;
					}
				}
			}
			
			// getLaggingToken and getFurthestToken never return -1, so these two loops always try
			// some token.
			var lLaggingToken = getLaggingToken(aPlayer);
			for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
			{
				if (aManager.actionMoveToken(lLaggingToken, lRollIndex) != -1)
				{
					return true;
				}
			}
			
			var lFurthestToken = getFurthestToken(aPlayer);
			for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
			{
				if (aManager.actionMoveToken(lFurthestToken, lRollIndex) != -1)
				{
					return true;
				}
			}
			
			for (var i = 0; i < Constants.TokenTotal; i++)
			{
				for (var lRollIndex = 0; lRollIndex < aPlayer.DiceRolls.Length; lRollIndex++)
				{
					if (aManager.actionMoveToken(i, lRollIndex) != -1)
					{
						return true;
					}
				}
			}
			
			return false;
		}
		
		public static void initializeProfiles()
		{
			// Each newline-separated row is read as userId,name,avatar. Every row needs at least
			// three comma-separated fields or the indexing throws, and commas inside a field are
			// not supported. Calling this again appends duplicate entries.
			var lCsvData = Resources.Load< TextAsset >("Profiles").text;
			var lRows = new List< string >(lCsvData.Split(new [] {'\n'}));

			foreach (var lRow in lRows)
			{
				var lFields = lRow.Split(new [] {','});
				
				var lEntry = new Profile();
				
				lEntry.UserId = lFields[0];
				lEntry.Name = lFields[1];
				lEntry.Avatar = lFields[2];
				lEntry.InUse = false;
				
				_profileList.Add(lEntry);
			}
		}

		/// <summary>
		/// Keeps drawing random entries until one is free, so at least one profile with InUse false
		/// must exist for the loop to end; the chosen entry is marked in use before it is returned.
		/// </summary>
		public static Profile getRandomProfile()
		{
			var lEntry = _profileList.PickRandom();
			while (lEntry.InUse)
			{
				lEntry = _profileList.PickRandom();
			}

			lEntry.InUse = true;
			return lEntry;
		}
		
		public static string getRandomNickname(string aPrefix = "Player")
		{
			return string.Format("{0}{1}", aPrefix, Helpers.getNumericString(5));	
		}
		
		public static string getRandomAvatar()
		{
			// The random value is zero-padded to two digits to form the avatar image file name;
			// for example, 7 becomes "07.png".
			var lValue = Helpers.Range(Helpers.getRNG(), 1, 10);
			return string.Format("https://cdn.example/content/ludo/avatars/{0}.png", lValue.ToString("D2"));
		}
	}
}
