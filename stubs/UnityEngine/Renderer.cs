// Stand-in for Unity's rendering pieces (Renderer, MeshRenderer, MeshFilter, Mesh, Material,
// Shader, TextMesh): they hold their state; nothing is drawn.
namespace UnityEngine
{
    public class Shader : Object
    {
    }

    public class Material : Object
    {
        public Shader shader;
    }

    public class Mesh : Object
    {
    }

    public class Renderer : Component
    {
        private Material m_Material;

        public bool enabled = true;

        // A renderer always has a material; a blank one stands in until one is set.
        public Material material
        {
            get
            {
                if (m_Material == null)
                    m_Material = new Material();
                return m_Material;
            }
            set { m_Material = value; }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
        public Mesh sharedMesh;
    }

    public class TextMesh : Component
    {
        public string text;
    }
}
