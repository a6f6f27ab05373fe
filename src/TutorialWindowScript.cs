/*
 * Shows a tutorial window with a title, text, a video or still image, and an optional rewards
 * list. The message overload picks the media: a video name loads the clip, renders it into a
 * render texture sized to the clip and plays it. Without a video, an image name loads a texture
 * instead. Either way, the result flows into the texture overload, which fills the window. The
 * window destroys the render texture it holds on the next message-based Initialize and when
 * destroyed. Cancel, Enter and the continue button close it, and right-click closing is off.
 */
using Infrastructure;

using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace RalsaNo
{
    public class TutorialWindowScript : WindowPanelBaseScript
    {
        [SerializeField] protected TextMeshProUGUI text;
        [SerializeField] protected GameObject rewardsObj;
        [SerializeField] protected IconTextAutoListScript rewardsWidget;
        [SerializeField] protected RawImage image;
        [SerializeField] protected RenderTexture videoTexture;
        [SerializeField] protected VideoPlayer videoPlayer;
        [SerializeField] protected Button continueButton;
        protected RenderTexture rt = null;

        // -------------------- Unity messages

        public override bool CanClose => false;

        protected override void OnEnable()
        {
            base.OnEnable();
            // Replays the clip each time the window is enabled. The image path clears the clip, so
            // nothing plays then.
            if (videoPlayer.clip != null)
            {
                videoPlayer.Play();
            }
        }

        protected void Update()
        {
            if (InputManager.Instance?.IsKeyDown(KeyId.Cancel, true) ?? false)
            {
                if (SystemsManager.Instance != null)
                {
                    // Clears the shared not-handled flag for this escape press before closing.
                    SystemsManager.Instance.EscClickedAndNotHandled = false;
                }
                Close();
            }

            //Enter
            if (InputManager.Instance != null)
            {
                if (InputManager.Instance.IsUnityKeyDown(KeyCode.Return, true) || InputManager.Instance.IsUnityKeyDown(KeyCode.KeypadEnter, true))
                {
                    Close();
                }
            }
        }

        protected void OnDestroy()
        {
            if (rt != null)
            {
                Destroy(rt);
                rt = null;
            }
        }

        // -------------------- public API

        public void Initialize(string title, TextWithVideoOrImage msg, Inventory rewards)
        {
            if (rt != null)
            {
                Destroy(rt);
            }

            Texture tx = null;
            if (!string.IsNullOrEmpty(msg.video)) //video
            {
                VideoClip vc = ResourceLoader<VideoClip>.GetResource("Videos/" + msg.video);
                videoPlayer.source = VideoSource.VideoClip;
                videoPlayer.clip = vc;
                videoPlayer.time = 0d;
                // Width and height come from the clip, so the video keeps its native resolution.
                rt = new RenderTexture((int)vc.width, (int)vc.height, 0);
                videoPlayer.targetTexture = rt;
                tx = rt;
                Utils.DebugTime($"video size: {vc.width},{vc.height}");
                videoPlayer.Play();
            }
            else
            {
                videoPlayer.Stop();
                videoPlayer.clip = null;
                if (!string.IsNullOrEmpty(msg.image))
                {
                    tx = Utils.GetTexture("Textures/" + msg.image);
                }
            }

            Initialize(title, msg.text, tx, rewards);
        }

        public void Initialize(string title, string text, Texture tx, Inventory rewards)
        {
            Initialize(title);
            if (windowBase.tmTitle != null)
            {
                windowBase.tmTitle.gameObject.SetActive(!string.IsNullOrEmpty(title));
            }
            this.text.text = text;
            SetImage(tx);
            // Disabling rightClickClose here and CanClose returning false both keep a right click
            // from closing the window.
            showOpenAnimation = false;
            rightClickClose = false;
            if (continueButton != null)
            {
                continueButton.SetOnClick(Close);
            }
            if (rewardsObj != null)
            {                
                if (rewards != null && rewards.TypesCount > 0)
                {
                    rewardsObj.SetActive(true);
                    rewardsWidget.Initialize(rewards);
                    rewardsWidget.ResetDisplay();
                }
                else
                {
                    rewardsObj.SetActive(false);
                }
            }
        }

        protected void SetImage(Texture tx)
        {
            image.texture = tx;
            image.gameObject.SetActive(tx != null);
            if (tx == null)
            {
                return;
            }
            LayoutElement le = image.gameObject.GetComponent<LayoutElement>();
            float w = tx.width;
            float h = tx.height;
            float aspect = w / h;
            // Keeps the image's aspect ratio: a 1920 by 1080 texture with a preferred width of 400
            // gets a height of 400 / 1.78 = 225.
            le.preferredHeight = le.preferredWidth / aspect;
        }
    }
}
