// Namespaces that the game's files import but that hold nothing the game uses here; they are
// declared so that those imports resolve.
namespace GaltaRio.Accounts {}
namespace GaltaRio.BloomFestival {}
namespace GaltaRio.EventSystem.Runtime {}
namespace GaltaRio.Ludo.Config {}
namespace GaltaRio.Ludo.Gameplay.Unity {}
namespace GaltaRio.LudoParty.Gameplay {}
namespace GaltaRio.Networking {}
namespace GaltaRio.ToolBox.Common.Analytics {}
namespace GaltaRio.ToolBox.Common.Coroutines {}
namespace GaltaRio.ToolBox.Common.EventArguments {}
namespace GaltaRio.ToolBox.Common.Helpers {}
namespace GaltaRio.ToolBox.Common.Persistence.Model {}
namespace GaltaRio.ToolBox.Common.Resource {}
namespace GaltaRio.ToolBox.Common.Tracking {}
namespace GaltaRio.ToolBox.Common.UIElements {}
namespace GaltaRio.ToolBox.Common.Utilities.Serializable {}
namespace GaltaRio.ToolBox.Constants {}
namespace GaltaRio.ToolBox.Network.Entities {}
namespace InfinityEngine.Rest {}
namespace InfinityEngine.Serialization {}
namespace InfinityEngine.Unity.Metrics {}
