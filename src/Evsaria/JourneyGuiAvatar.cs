/*
 * Puts a user's picture on the journey map and moves it between map nodes. Create instantiates the
 * prefab, tags it with a baas id, requests that profile and styles it for the local user or for
 * anyone else. The picture arrives later through the profile cache's refresh event.
 * MoveToMapNodeAlongPath eases the avatar along the target node's path over several frames, then
 * raises the shared static arrival event.
 */
using UnityEngine;
using System.Collections;

using Lanviria;

namespace Evsaria
{
    /// <summary>
    /// Courtesy class for the Local User's and Friends and Others pictures within the JourneyGuiMap.
    /// </summary>
    public class JourneyGuiAvatar : MonoBehaviour
    {
        public delegate void JourneyGuiAvatarEventHandler<T>(T args_);
        /// <summary>
        /// Static and shared by all avatars; the argument carries the avatar that arrived, so
        /// listeners can tell which one it was.
        /// </summary>
        public static event JourneyGuiAvatarEventHandler<EventArgsJourneyGuiAvatar> ReachedMoveAlongPathDestinationEvent;


        [SerializeField]
        private UIWidget m_Widget;

        [SerializeField]
        private UISprite m_BezelSprite;

        [SerializeField]
        private UISprite m_DefautSprite;

        [SerializeField]
        private UITexture m_Texture;

        private string m_BaasId;
        public string baasId
        {
            get { return m_BaasId; }
        }

        private JourneyGuiMapNode m_CurrMapNode;
        public JourneyGuiMapNode currMapNode
        {
            get { return m_CurrMapNode; }
        }


        protected void SafeSendEvent<T>(JourneyGuiAvatarEventHandler<T> event_, T args_)
        {
            if (event_ != null)
            {
                event_(args_);
            }
        }

        public static JourneyGuiAvatar Create(string baasId_, Transform parent_)
        {
            Helpers.Log("JourneyGuiAvatar Create: baasId = " + baasId_);
            JourneyGuiAvatar journeyGuiAvatar = null;
            GameObject gob = Instantiate(Resources.Load("Prefabs/Gui/JourneyGuiAvatar")) as GameObject;
            // When instantiation yields no GameObject, the method returns null.
            if (gob != null)
            {
                journeyGuiAvatar = gob.GetComponent<JourneyGuiAvatar>();
                Helpers.Reparent(journeyGuiAvatar.transform, parent_);

                journeyGuiAvatar.m_BaasId = baasId_;

                // RequestProfileByBaasId calls a NotifyManager API so the profile may not come back immediately,
                // so do it pre-emptively in case you request the same profile more than once.
                ProfileCache.instance.RequestProfileByBaasId(journeyGuiAvatar.m_BaasId);

                // If they are the local user use the local user depth, otherwise use another depth that is behind the local user
                if (journeyGuiAvatar.m_BaasId == Main.instance.user.baasId)
                {
                    // Raising all four depths by 10 draws the local user's avatar above the
                    // others, whose depths stay at the prefab values.
                    int depthBump = 10;
                    journeyGuiAvatar.m_Widget.depth += depthBump;
                    journeyGuiAvatar.m_BezelSprite.depth += depthBump;
                    journeyGuiAvatar.m_DefautSprite.depth += depthBump;
                    journeyGuiAvatar.m_Texture.depth += depthBump;
                }
                else
                {
                    // just position the avatar to face the opposite way (to the left) as if they were facing the local player.
                    journeyGuiAvatar.m_BezelSprite.transform.localScale = new Vector3(-1, 1, 1);
                    // Mirrors the bezel with a negative x scale and negates the bezel's and
                    // widget's local x offsets, so the whole picture flips to the other side of
                    // its anchor.
                    journeyGuiAvatar.m_BezelSprite.transform.localPosition = new Vector3(-journeyGuiAvatar.m_BezelSprite.transform.localPosition.x, journeyGuiAvatar.m_BezelSprite.transform.localPosition.y, journeyGuiAvatar.m_BezelSprite.transform.localPosition.z);
                    journeyGuiAvatar.m_Widget.transform.localPosition = new Vector3(-journeyGuiAvatar.m_Widget.transform.localPosition.x, journeyGuiAvatar.m_Widget.transform.localPosition.y, journeyGuiAvatar.m_Widget.transform.localPosition.z);
                }
            }
            return journeyGuiAvatar;
        }

        void OnEnable()
        {
            ProfileCache.RefreshedProfileEvent += HandleRefreshedProfileEvent;
        }

        void OnDisable()
        {
            ProfileCache.RefreshedProfileEvent -= HandleRefreshedProfileEvent;
        }

        private void HandleRefreshedProfileEvent(EventArgsProfile args_)
        {
            // Every avatar receives every refreshed profile; only the one with a matching baas id
            // swaps in the picture.
            if ((args_.profile != null) && (args_.profile.baasId == m_BaasId))
            {
                m_Texture.mainTexture = args_.profile.picture;
            }
        }

        private void SetPosition(Vector2 pos_)
        {
            // Keeps the avatar's current z; only x and y follow the target.
            transform.position = new Vector3(pos_.x, pos_.y, transform.position.z);
        }

        public void SetPositionToMapNode(JourneyGuiMapNode mapNode_)
        {
            // The node is stored even when null, which clears the current node without moving the
            // avatar.
            m_CurrMapNode = mapNode_;
            if (mapNode_ != null)
            {
                SetPosition(mapNode_.transform.position);
            }
        }

        public void MoveToMapNodeAlongPath(JourneyGuiMapNode mapNode_, float delay_)
        {
            // The node is stored first because the coroutine reads m_CurrMapNode every frame; the
            // path followed is that node's own path.
            m_CurrMapNode = mapNode_;
            if (mapNode_ != null)
            {
                StartCoroutine(MoveAlongPath(0.6f, delay_));
            }
        }

        private IEnumerator MoveAlongPath(float speed_, float delay_)
        {
            yield return new WaitForSeconds(delay_);
            float param = 0.0f;
            float smoothParam;
            while (param < 1.0f)
            {
                param += speed_ * Time.deltaTime;
                // Cosine ease from 0 to 1 that starts and ends slowly: param 0 gives 0, 0.25 gives
                // about 0.15, and 0.5 gives 0.5. At the speed of 0.6 per second passed in here,
                // the move takes about 1.7 seconds after the delay.
                smoothParam = (Mathf.Cos(param * Mathf.PI + Mathf.PI) + 1.0f) * 0.5f;

                SetPosition(m_CurrMapNode.GetPositionAlongPath(smoothParam));
                yield return new WaitForEndOfFrame();
            }
            // Pauses half a second at the destination before announcing arrival.
            yield return new WaitForSeconds(0.5f);
            SafeSendEvent(ReachedMoveAlongPathDestinationEvent, new EventArgsJourneyGuiAvatar(this));
        }
    }
}
