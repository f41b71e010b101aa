// Stand-in for UnityEngine.Camera: holds its settings and maps points for an orthographic camera
// at its transform over a Screen.width x Screen.height screen (this stand-in is always
// orthographic, as the game's cameras are).
namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
        Depth = 3,
        Nothing = 4
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public int cullingMask = -1;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public RenderTexture targetTexture;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        // The enabled camera on an active object tagged MainCamera, else the first enabled one.
        public static Camera main
        {
            get
            {
                Camera first = null;
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (!c.enabled)
                        continue;
                    if (c.gameObject.tag == "MainCamera")
                        return c;
                    if (first == null)
                        first = c;
                }
                return first;
            }
        }

        private float aspect
        {
            get { return Screen.height > 0 ? (float)Screen.width / Screen.height : 1f; }
        }

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float height = 2f * orthographicSize;
            float width = height * aspect;
            return new Vector3(local.x / width + 0.5f, local.y / height + 0.5f, local.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            float height = 2f * orthographicSize;
            float width = height * aspect;
            Vector3 local = new Vector3(
                (position.x / Screen.width - 0.5f) * width,
                (position.y / Screen.height - 0.5f) * height,
                position.z);
            return transform.position + transform.rotation * local;
        }
    }
}
