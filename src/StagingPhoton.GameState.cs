/*
 * Declares a capture check that writes the attacker, target and destination to the debug log and
 * answers false for every input.
 */
using GaltaRio.ToolBox.Common.Utilities.Logger;
using GaltaRio.Ludo.Gameplay;

using Player = GaltaRio.Ludo.Gameplay.Player;

public partial class StagingPhoton
{
    public bool canKillToken(Player aPlayerAttaker, int aTokenAttaker, Player aPlayerTarget, int aTokenTarget, int aNewPosition)
    {
        // This line is written only when the log level is DEBUG or lower; the default level, INFO,
        // drops it.
        Log.Debug("STAGING: GAMESTATE: canKillToken: {0}:{1} moving to {2} onto {3}:{4}", aPlayerAttaker.Nickname, aTokenAttaker, aNewPosition, aPlayerTarget.Nickname, aTokenTarget);

        return false;
    }
}
