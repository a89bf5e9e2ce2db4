/*
 * Holds one medal row's widgets. Setting Medal swaps the Spine skeleton data, reinitializes the
 * graphic and loops its "animation" on track 1, while Name and Info only write text; MedalInfo
 * fills all three on pooled copies.
 */
using GaltaRio.ToolBox.Common.Core;
using Spine.Unity;
using TMPro;
using UnityEngine;

namespace GaltaRio.LudoParty.UI
{
	public class MedalItemUI : MonoBehaviour
	{
        [SerializeField]
        private SkeletonGraphic _medalSkeletonGraphic = null;

        public SkeletonDataAsset Medal { set { _medalSkeletonGraphic.skeletonDataAsset = value; _medalSkeletonGraphic.Initialize(true); _medalSkeletonGraphic.AnimationState.SetAnimation(1, "animation", true); } }

        [SerializeField]
        private TextMeshProUGUI _name;

        public string Name { set { _name.text = value; } }

        [SerializeField]
        private TextMeshProUGUI _info;

        public string Info { set { _info.text = value; } }
	}
}
