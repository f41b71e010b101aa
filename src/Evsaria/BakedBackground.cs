/*
 * Pre-renders the level's vertical background into a column of render textures, then swaps the
 * capturing cameras for static sprites. Awake picks the texture size from the quality setting.
 * Start builds one camera with its own render texture for each slice of the game camera's vertical
 * pan range. Bake turns each texture into a tk2d sprite at that camera's position, then destroys
 * this object together with the cameras parented under it. Start must have run before Bake. With
 * quality Off, or when render textures are unsupported, no cameras are made and Bake does no work.
 */
using System.Collections.Generic;

using Lanviria;

using UnityEngine;

namespace Evsaria
{
    public class BakedBackground : MonoBehaviour
    {
        /// <summary>
        /// The baked texture resolution.
        /// </summary>
        public enum Quality
        {
            Off,
            Low,
            Medium,
            High
        };
        
        private static readonly string TAG = typeof(BakedBackground).Name;

        /// <summary>
        /// Set once Bake has built the sprites, so later calls return without doing anything.
        /// </summary>
        private bool m_IsReady;
        
        [SerializeField]
        private Shader m_RenderShader;
        
        [SerializeField]
        private GameObject m_PrefabCamera;

        /// <summary>
        /// Built in Start only when quality is not Off; Bake walks this list, so it relies on Start
        /// having run.
        /// </summary>
        private List<Camera> m_Cameras;
        
        [SerializeField]
        private Quality m_Quality = Quality.High;
        
        /// <summary>
        /// The defaults match High. Awake overwrites them for Low and Medium and leaves them for
        /// Off, where they are never used. At every quality the width is half the height.
        /// </summary>
        private int m_TextureWidth = 1024;
        
        private int m_TextureHeight = 2048;
        
        private void Awake()
        {
            // Runs before Start, so the size is fixed before any render texture is allocated.
            switch (m_Quality)
            {
                case Quality.Low:
                    m_TextureWidth = 256;
                    m_TextureHeight = 512;
                    break;

                case Quality.Medium:
                    m_TextureWidth = 512;
                    m_TextureHeight = 1024;
                    break;

                case Quality.High:
                    m_TextureWidth = 1024;
                    m_TextureHeight = 2048;
                    break;
            }
        }

        private void Start()
        {
            // Falling back to Off here makes Start skip camera creation and makes Bake a no-op.
            if (false == SystemInfo.supportsRenderTextures)
            {
                // HACK: Unity always returns false from targetTexture.IsCreated(), so we cannot check if RenderTarget was ever successfully created
                m_Quality = Quality.Off;
            }
            
            if (m_Quality != Quality.Off)
            {
                // Requires the main camera to carry a GameCamera component; its orthographic size
                // and pan range set the slice layout.
                GameCamera gameCamera = Camera.main.GetComponent<GameCamera>();
                
                // How far do we need to pan in each direction?
                float verticalPanSpan = gameCamera.verticalPanSpan;
                
                // The camera inscribes a screen with this height
                float cameraOrthographicSizeWithMargin = gameCamera.camera.orthographicSize * 2.0f;
                
                // The height of one camera's exposed screen
                float cameraHeight = cameraOrthographicSizeWithMargin * 2;
                
                // In world coords, what is the bottom of the first background camera?
                float backgroundStartY = gameCamera.verticalPanMin + cameraOrthographicSizeWithMargin;
                
                // How many background cameras do we need to cover the vertical level?
                int numBakes = (int)Mathf.Ceil(verticalPanSpan / cameraHeight);
                
                // Generate the cameras and their backing RenderTexture
                m_Cameras = new List<Camera>(numBakes);
                // Example: an orthographic size of 5 gives each camera a size of 10 and a slice
                // height of 20. A pan span of 50 then needs ceil(50 / 20) = 3 cameras, placed at
                // backgroundStartY, +20 and +40 so their views meet edge to edge.
                for (int i = 0; i < numBakes; ++i)
                {
                    // Depth 0 requests no depth buffer; each camera gets its own 32-bit colour
                    // target with no mipmaps, clamped and bilinear filtered.
                    RenderTexture renderTexture = new RenderTexture(m_TextureWidth, m_TextureHeight, 0, RenderTextureFormat.ARGB32);
                    renderTexture.antiAliasing = 1;
                    renderTexture.wrapMode = TextureWrapMode.Clamp;
                    renderTexture.filterMode = FilterMode.Bilinear;
                    renderTexture.anisoLevel = 0;
                    renderTexture.generateMips = false;
                    renderTexture.Create();

                    // The prefab is expected to carry a Camera, since its camera component is used
                    // straight away.
                    GameObject gobCamera = Instantiate(m_PrefabCamera) as GameObject;
                    gobCamera.camera.orthographicSize = cameraOrthographicSizeWithMargin;
                    // Parenting under this object means the Destroy in Bake removes these cameras
                    // too.
                    gobCamera.transform.parent = transform;
                    // x and z follow the game camera, so only y differs between slices.
                    gobCamera.transform.position = new Vector3(gameCamera.transform.position.x, backgroundStartY + i * gobCamera.camera.orthographicSize * 2.0f, gameCamera.transform.position.z);
                    // The level skin's clear colour is used when one exists; otherwise the
                    // prefab's own background colour stays.
                    if (LevelSkin.isInstanceValid)
                    {
                        gobCamera.camera.backgroundColor = LevelSkin.instance.cameraClearColor;
                    }
                    // From here the camera renders into the texture instead of the screen, and
                    // Bake later reads it back through targetTexture.
                    gobCamera.camera.targetTexture = renderTexture;

                    m_Cameras.Add(gobCamera.camera);
                }
            }
        }

        public bool Bake()
        {
            // Runs at most once. With quality Off, m_Cameras was never built, and this check keeps
            // it from being read.
            if (m_Quality != Quality.Off &&
                false == m_IsReady)
            {
                for (int i = 0; i < m_Cameras.Count; ++i)
                {
                    // Sizes the sprite collection so that a texture of m_TextureWidth by
                    // m_TextureHeight pixels maps onto the camera's orthographic view.
                    tk2dSpriteCollectionSize spriteCollectionSize = tk2dSpriteCollectionSize.ForResolution(m_Cameras[i].orthographicSize, m_TextureWidth, m_TextureHeight);

                    Helpers.Log(TAG + "tk2dSpriteCollectionSize w " + spriteCollectionSize.width + ", h " + spriteCollectionSize.height + ", o " + spriteCollectionSize.orthoSize);
                    // The anchor at half width and half height puts the sprite's centre at its
                    // transform, so placing it at the camera position lines it up with what the
                    // camera saw.
                    GameObject gobBake = tk2dSprite.CreateFromTexture(m_Cameras[i].targetTexture, spriteCollectionSize, new Rect(0, 0, m_TextureWidth, m_TextureHeight), new Vector2(m_TextureWidth * 0.5f, m_TextureHeight * 0.5f));
                    gobBake.name = "BakedBackground" + i;
                    // Replaces the sprite material's shader with the serialized render shader.
                    gobBake.renderer.material.shader = m_RenderShader;
                    // The sprites go under this object's parent so they outlive the Destroy below.
                    gobBake.transform.parent = transform.parent;
                    // Copies the camera's x and y but fixes z at 12.
                    gobBake.transform.position = new Vector3(m_Cameras[i].transform.position.x, m_Cameras[i].transform.position.y, 12.0f);
                }
                
                // The cameras are no longer needed
                Destroy(gameObject);
                
                // Unity defers Destroy until the end of the frame, so this assignment still runs
                // on the live component.
                m_IsReady = true;
            }
            
            // Returns true whether or not any baking happened.
            return true;
        }
    }
}
