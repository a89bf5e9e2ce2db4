/*
 * Holds one reference to each of the scene's screens and dialogs as a singleton, so other code
 * reaches them through read-only properties instead of searching the scene. Awake fills every
 * field by scene lookup and replaces whatever the inspector assigned, so the references are ready
 * only after this object's Awake has run.
 */
using UnityEngine;
using GaltaRio.ToolBox.Common.Core;

namespace GaltaRio.LudoParty.UI
{
	public class UIController : SingletonBehaviour<UIController>
	{
        [SerializeField]
		private MessageDialog _MessageDialog;

        /// <summary>
        /// Each property returns only the stored field and never looks it up again. A screen that
        /// was missing when Awake ran therefore stays null.
        /// </summary>
        public MessageDialog MessageDialog
        {
            get
            {
                return _MessageDialog;
            }
        }

        [SerializeField]
		private ConnectingScreen _ConnectingScreen;

        /// <summary>
        /// The property name differs from the field: ConnectingOverlay returns the ConnectingScreen
        /// found in Awake.
        /// </summary>
        public ConnectingScreen ConnectingOverlay
        {
            get
            {
                return _ConnectingScreen;
            }
        }

        [SerializeField]
		private LoadingUI _LoadingScreen;

        public LoadingUI LoadingScreen
        {
            get
            {
                return _LoadingScreen;
            }
        }

        [SerializeField]
		private LoginScreenUI _LoginScreen;

        public LoginScreenUI LoginScreen
        {
            get
            {
                return _LoginScreen;
            }
        }

        [SerializeField]
		private MainMenuUI _MainMenuUI;

        public MainMenuUI MainMenu
        {
            get
            {
                return _MainMenuUI;
            }
        }

        [SerializeField]
		private FriendsScreenUI _FriendsScreenUI;

        public FriendsScreenUI FriendsScreen
        {
            get
            {
                return _FriendsScreenUI;
            }
        }

        [SerializeField]
		private GameOptions _GameOptions;

        public GameOptions GameOptions
        {
            get
            {
                return _GameOptions;
            }
        }

        [SerializeField]
		private IAPScreenUI _IAPScreen;

        public IAPScreenUI IAPScreen
        {
            get
            {
                return _IAPScreen;
            }
        }

        [SerializeField]
		private LuckySpinUI _LuckySpin;

        public LuckySpinUI LuckySpin
        {
            get
            {
                return _LuckySpin;
            }
        }

        [SerializeField]
		private MedalInfo _MedalInfo;

        /// <summary>
        /// MedalInfoScreen exposes the MedalInfo field, which is the last one Awake looks up.
        /// </summary>
        public MedalInfo MedalInfoScreen
        {
            get
            {
                return _MedalInfo;
            }
        }

        [SerializeField]
		private InGameUI _InGame;

        public InGameUI InGameUI
        {
            get
            {
                return _InGame;
            }
        }

        [SerializeField]
		private InGameChat _InGameChat;

        public InGameChat InGameChat
        {
            get
            {
                return _InGameChat;
            }
        }

        [SerializeField]
		private GameInfo _GameInfo;

        public GameInfo GameInfo
        {
            get
            {
                return _GameInfo;
            }
        }

        [SerializeField]
		private LevelUpUI _LevelUpUI;

        public LevelUpUI LevelUpUI
        {
            get
            {
                return _LevelUpUI;
            }
        }

        [SerializeField]
		private EndGameUI _EndGameUI;

        public EndGameUI EndGameUI
        {
            get
            {
                return _EndGameUI;
            }
        }

        [SerializeField]
		private SettingsUI _SettingsUI;

        public SettingsUI SettingsUI
        {
            get
            {
                return _SettingsUI;
            }
        }

        [SerializeField]
		private PlayerProfileUI _PlayerProfileUI;

        public PlayerProfileUI PlayerProfileUI
        {
            get
            {
                return _PlayerProfileUI;
            }
        }

        [SerializeField]
        private InGameFriends _InGameFriends;

        public InGameFriends InGameFriendsUI
        {
            get
            {
                return _InGameFriends;
            }
        }

        [SerializeField]
        private SearchingPlayers _SearchingPlayers;

        public SearchingPlayers SearchingPlayersDialog
        {
            get
            {
                return _SearchingPlayers;
            }
        }

        /// <summary>
        /// Each FindObjectOfType call returns an active loaded object of that type, or null when
        /// none is active, so inactive screens are not found. Unity does not fix the Awake order
        /// between objects, so other components should read these properties from Start or later.
        /// </summary>
        private void Awake ()
        {
            _MessageDialog = FindObjectOfType<MessageDialog> ();
            _ConnectingScreen = FindObjectOfType<ConnectingScreen> ();
            _LoadingScreen = FindObjectOfType<LoadingUI> ();
            _LoginScreen = FindObjectOfType<LoginScreenUI> ();
            _MainMenuUI = FindObjectOfType<MainMenuUI> ();
            _FriendsScreenUI = FindObjectOfType<FriendsScreenUI> ();
            _GameOptions = FindObjectOfType<GameOptions> ();
            _IAPScreen = FindObjectOfType<IAPScreenUI> ();
            _LuckySpin = FindObjectOfType<LuckySpinUI> ();
            _InGame = FindObjectOfType<InGameUI> ();
            _InGameChat = FindObjectOfType<InGameChat> ();
            _GameInfo = FindObjectOfType<GameInfo> ();
            _LevelUpUI = FindObjectOfType<LevelUpUI> ();
            _EndGameUI = FindObjectOfType<EndGameUI> ();
            _SettingsUI = FindObjectOfType<SettingsUI> ();
            _PlayerProfileUI = FindObjectOfType<PlayerProfileUI> ();
            _InGameFriends = FindObjectOfType<InGameFriends> ();
            _SearchingPlayers = FindObjectOfType<SearchingPlayers> ();
            // The RatingDialog field is declared below this method but is filled here like the
            // others.
            _RatingDialog = FindObjectOfType<RatingDialog> ();
            _MedalInfo = FindObjectOfType<MedalInfo> ();
        }

        [SerializeField]
        private RatingDialog _RatingDialog;

        public RatingDialog RatingDialog
        {
            get
            {
                return _RatingDialog;
            }
        }

        /// <summary>
        /// Overrides initialize from SingletonBehaviour with an empty body; all of this class's
        /// setup happens in Awake.
        /// </summary>
        protected override void initialize ()
        {
        }
    }
}
