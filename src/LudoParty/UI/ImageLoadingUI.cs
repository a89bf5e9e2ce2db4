/*
 * Displays a remote image in a UI Image. It first looks the URL up in the game's shared image
 * cache, and if there is no entry it shows a loading object and requests a low-priority download.
 * Both download callbacks compare the stored _URL with the finished download's URL, so only the
 * most recent setImage request changes the image and older results are dropped. Clicks are passed
 * to an optional callback.
 */
using System;
using DG.Tweening;
using GaltaRio.ToolBox.Common.Core;
using GaltaRio.ToolBox.Common.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace GaltaRio.LudoParty.UI
{
    public class ImageLoadingUI : MonoBehaviour
    {
        [SerializeField]
        private Image _Avatar;
        [SerializeField]
        private GameObject _Loading;
        /// <summary>
        /// The URL of the latest setImage call, which the download callbacks compare against.
        /// </summary>
        private string _URL = string.Empty;

        public void setImage(string a_URL)
        {
            this._URL = a_URL;
            if (string.IsNullOrEmpty(a_URL))
            {
                // This passes null so overrideSprite is cleared. It then disables the image
                // afterwards, because setImageSprite always re-enables it.
                setImageSprite(null);
                _Avatar.enabled = false;
                if (_Loading != null) _Loading.SetActive(false);
            }
            else
            {
                Sprite cachedSprite = Game.Instance.GetFromImageCache(a_URL);
                if (cachedSprite != null)
                {
                    setImageSprite(cachedSprite);
                }
                else
                {
                    showLoading();
                    DownloadManager.get(
                        a_URL,
                        Download.Priority.Low,
                        null,
                        delegate(Download d)
                        {
                            // For example, if setImage("a") is followed by setImage("b") before
                            // "a" finishes, then _URL is "b" when "a" completes. The texture from
                            // "a" is then neither cached nor shown.
                            if (string.Compare(this._URL, d.URL) == 0)
                            {
                                Texture2D texture = d.AsTexture;
                                // The sprite covers the whole texture, with its pivot at the
                                // centre.
                                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                                Game.Instance.AddToImageCache(a_URL, sprite);
                                setImageSprite(sprite);
                            }
                        },
                        delegate(Download d, string err)
                        {
                            // A failed download of the latest request shows the image's own sprite.
                            if (string.Compare(this._URL, d.URL) == 0)
                            {
                                setImageSprite(null);
                            }
                        },
                        null
                    );
                }
            }
        }

        public void setImageSprite(Sprite a_Sprite)
        {
            _Avatar.enabled = true;
            if (_Loading != null) _Loading.SetActive(false);
            _Avatar.overrideSprite = a_Sprite;
            // Stops any fade still running on this image, so a new fade does not stack on an old
            // one.
            _Avatar.DOKill();
            _Avatar.DOFade(1.0f, 0.5f);
        }

        public void showLoading()
        {
            _Avatar.enabled = false;
            if (_Loading != null) _Loading.SetActive(true);
        }

        public Action<ImageLoadingUI> OnClickCallback { get; set; }

        public void OnClicked()
        {
            if (OnClickCallback != null)
                OnClickCallback(this);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
