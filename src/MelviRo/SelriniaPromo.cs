/*
 * Fetches a promotional video description from a server, prepares the video and shows it on a
 * persistent overlay when asked. StartSelriniaPromo creates the single instance from a Resources
 * prefab, and Start builds a VideoPlayer feeding an AudioSource and then launches GetVideo.
 * GetVideo posts a form, parses the JSON reply, and either attaches the video texture or calls
 * ClosePromo, setting VideoReady in every branch. PlayPromo does nothing until VideoReady is set,
 * and nothing after ClosePromo has set _closed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace MelviRo
{
    [Serializable]
    public class PromotionVideoResponse
    {
        /// <summary>
        /// Filled by JsonUtility, which matches these field names to the reply's keys; GetVideo
        /// reads response only when error.code is zero.
        /// </summary>
        public PromotionVideoResponseDetails response;
        public ErrorResponse error;
    }

    [Serializable]
    public class PromotionVideoResponseDetails
    {
        public string download_url;
        public string video_url;
        public int hold_time;
    }

    [Serializable]
    public class ErrorResponse
    {
        public int code;
    }

    public class SelriniaPromo : SingletonMonoBehaviour<SelriniaPromo>
    {
        const string ServerUrl = "https://promotions.example/promotion/getCurrentPromotion";
        public GameObject Canvas;
        /// <summary>
        /// Set once GetVideo has finished, whether or not a video was prepared, so it marks
        /// completion rather than success.
        /// </summary>
        public bool VideoReady;
        public GameObject[] VideoPlayerObjects;
        public RawImage VideoImage;
        VideoPlayer _videoPlayer;
        AudioSource _audioSource;
        string _gameDownloadUrl;
        /// <summary>
        /// Set by ClosePromo and never cleared, so a closed promo cannot be shown again.
        /// </summary>
        bool _closed;
        float _waitTime;
        public static void StartSelriniaPromo()
        {
            // Creates the object only when no instance is reported; DontDestroyOnLoad keeps it,
            // and the GetVideo coroutine running on it, across scene loads.
            if (SingletonMonoBehaviour<SelriniaPromo>.DoesInstanceExist() == null)
            {
                UnityEngine.Object prefab = Resources.Load("SelriniaPromo");

                if (prefab != null)
                {
                    GameObject gameObject = Instantiate(prefab) as GameObject;

                    if (gameObject != null)
                    {
                        gameObject.name = "SelriniaPromo";
                        SingletonMonoBehaviour<SelriniaPromo>.SetSingletonAutoCreate(gameObject);
                        DontDestroyOnLoad(gameObject);
                    }
                    else
                    {
                        Debug.LogError("Missing SelriniaPromo GameObject");
                    }
                }
                else
                {
                    Debug.LogError("Missing SelriniaPromo Resource");
                }
            }
        }
        protected override void Awake()
        {
            base.Awake();
            Canvas.SetActive(false);
        }
        void Start()
        {
            // The player and audio source are added and fully configured before GetVideo starts,
            // because that coroutine sets the URL on this player and calls Prepare.
            _videoPlayer = gameObject.AddComponent<VideoPlayer>();
            _audioSource = gameObject.AddComponent<AudioSource>();
            _videoPlayer.playOnAwake = false;
            _audioSource.playOnAwake = false;
            _audioSource.Pause();
            _videoPlayer.audioOutputMode = VideoAudioOutputMode.AudioSource;
            _videoPlayer.EnableAudioTrack(0, true);
            _videoPlayer.SetTargetAudioSource(0, _audioSource);
            _videoPlayer.source = VideoSource.Url;
            _videoPlayer.isLooping = true;
            foreach (var item in VideoPlayerObjects)
            {
                item.SetActive(false);
            }
            StartCoroutine(GetVideo());
        }
        public void CloseButton_OnClick()
        {
            ClosePromo();
        }
        public void PlayNow_OnClick()
        {
            Application.OpenURL(_gameDownloadUrl);
        }

        void ClosePromo()
        {
            // Set first so later PlayPromo calls return before touching the Canvas destroyed
            // below; the mute and pause calls undo the ones PlayPromo makes.
            _closed = true;
            AudioController.MuteSound(false);
            AudioController.UnpauseAll(0f);
            _videoPlayer.Stop();
            _audioSource.Stop();
            Destroy(Canvas);
        }
        public void PlayPromo()
        {
            if (_closed)
            {
                return;
            }

            if (VideoReady == false)
            {
                return;
            }

            foreach (var item in VideoPlayerObjects)
            {
                item.SetActive(true);
            }
            Canvas.SetActive(true);
            _videoPlayer.Play();
            _audioSource.Play();
            // Other game audio stays muted and paused while the promo is showing, until ClosePromo
            // unmutes and unpauses it.
            AudioController.MuteSound(true);
            AudioController.PauseAll(0f);
        }
        IEnumerator GetVideo()
        {
            WWWForm form = new WWWForm();
            form.AddField("client_identifier", Application.identifier);
            form.AddField("client_version", CurrentBundleVersion.Version);
            form.AddField("__id_platform", "2");
            // A WWW built with a form sends a POST; yielding it resumes the coroutine once the
            // request has completed.
            var www = new WWW(SelriniaPromo.ServerUrl, form);
            yield return www;
            // A transport error still sets VideoReady, then closes the promo after 0.1 s.
            if (www.error != null)
            {
                VideoReady = true;
                yield return new WaitForSeconds(0.1f);
                ClosePromo();
            }
            else
            {
                var promotionVideoResponse = JsonUtility.FromJson<PromotionVideoResponse>(www.text);
                // A non-zero code from the server is handled like a network failure, with a 0.5 s
                // delay before closing.
                if (promotionVideoResponse.error.code != 0)
                {
                    VideoReady = true;
                    yield return new WaitForSeconds(0.5f);
                    ClosePromo();
                    yield return null;
                }
                else
                {
                    // hold_time is a seconds budget for preparing, spent in 0.5 s polls: 3 allows
                    // at most six polls. Zero or less does not wait. A video not prepared by then
                    // closes the promo.
                    _waitTime = promotionVideoResponse.response.hold_time;
                    _videoPlayer.url = promotionVideoResponse.response.video_url;
                    _gameDownloadUrl = promotionVideoResponse.response.download_url;
                    _videoPlayer.Prepare();
                    while (_videoPlayer.isPrepared == false && _waitTime > 0)
                    {
                        _waitTime -= 0.5f;
                        yield return new WaitForSeconds(0.5f);
                    }
                    if (_videoPlayer.isPrepared == false)
                    {
                        VideoReady = true;
                        ClosePromo();
                    }
                    else
                    {
                        VideoReady = true;
                        yield return new WaitForSeconds(0.1f);
                        // The texture is only attached here; the promo stays hidden until
                        // something calls PlayPromo.
                        VideoImage.texture = _videoPlayer.texture;
                    }
                }
            }
        }
    }
}
