/*
 * Plays one background track at a time through a single shared AudioSource, exposed as a
 * singleton. Each play method stops the source, swaps in the lobby or in-game clip and starts
 * playback again.
 */
using UnityEngine;

using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty
{
    public class BGMusic : SingletonBehaviour<BGMusic>
    {
        [SerializeField]
        private AudioSource m_AudioSource;

        [SerializeField]
        private AudioClip m_InGameBGAudioClip;

        [SerializeField]
        private AudioClip m_LobbyBGAudioClip;

        /// <summary>
        /// Returns the assigned clip's name, or an empty string when no clip is set. StopBGMusic
        /// leaves the clip in place, so the last track's name is still returned after stopping.
        /// </summary>
        public string GetCurrentlyPlayingBGMusic ()
        {
            string l_strName = string.Empty;
            if (m_AudioSource.clip != null)
            {
                l_strName = m_AudioSource.clip.name;
            }
            
            return l_strName;
        }

        public void PlayInGameBGMusic ()
        {
            m_AudioSource.Stop ();
            m_AudioSource.clip = m_InGameBGAudioClip;
            m_AudioSource.Play ();
        }

        public void PlayLobbyBGMusic ()
        {
            m_AudioSource.Stop ();
            m_AudioSource.clip = m_LobbyBGAudioClip;
            m_AudioSource.Play ();
        }

        public void StopBGMusic ()
        {
            m_AudioSource.Stop ();
        }
    }
}
