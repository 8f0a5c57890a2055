// Stand-in for Unity's Camera: the orthographic and perspective maths between world, screen and viewport points; it renders nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

    public sealed class Camera : Behaviour
    {
        Rect viewport = new Rect(0f, 0f, 1f, 1f);

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public int cullingMask { get; set; } = -1;
        public float depth { get; set; }
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19215687f, 0.3019608f, 0.4745098f, 0f);
        public RenderTexture targetTexture { get; set; }

        // Null: this stand-in never renders, and Unity sets it only while a camera renders.
        public static Camera current { get { return null; } }

        // The enabled cameras of active objects.
        public static Camera[] allCameras
        {
            get
            {
                List<Camera> found = new List<Camera>();
                foreach (GameObject go in EngineHost.SceneObjects())
                    foreach (Component c in go.components)
                        if (c is Camera && ((Camera)c).isActiveAndEnabled) found.Add((Camera)c);
                return found.ToArray();
            }
        }

        // The normalized viewport rectangle, clamped to the target as Unity does.
        public Rect rect
        {
            get { return viewport; }
            set
            {
                float xMin = Mathf.Clamp01(value.x), yMin = Mathf.Clamp01(value.y);
                viewport = new Rect(xMin, yMin, Mathf.Clamp01(value.x + value.width) - xMin, Mathf.Clamp01(value.y + value.height) - yMin);
            }
        }

        float TargetWidth { get { return targetTexture != null ? targetTexture.width : Screen.width; } }
        float TargetHeight { get { return targetTexture != null ? targetTexture.height : Screen.height; } }

        public Rect pixelRect
        {
            get { return new Rect(viewport.x * TargetWidth, viewport.y * TargetHeight, viewport.width * TargetWidth, viewport.height * TargetHeight); }
            set { rect = new Rect(value.x / TargetWidth, value.y / TargetHeight, value.width / TargetWidth, value.height / TargetHeight); }
        }

        public int pixelWidth { get { return (int)pixelRect.width; } }
        public int pixelHeight { get { return (int)pixelRect.height; } }

        public float aspect { get { return pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f; } }

        // Camera space looks down -z (OpenGL convention); the transform's scale is ignored.
        public Matrix4x4 worldToCameraMatrix
        {
            get
            {
                Matrix4x4 m = Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse;
                for (int i = 0; i < 4; i++) m[2, i] = -m[2, i];
                return m;
            }
        }

        public Matrix4x4 cameraToWorldMatrix { get { return worldToCameraMatrix.inverse; } }

        public Matrix4x4 projectionMatrix
        {
            get
            {
                if (!orthographic) return Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
                float halfWidth = orthographicSize * aspect;
                return Matrix4x4.Ortho(-halfWidth, halfWidth, -orthographicSize, orthographicSize, nearClipPlane, farClipPlane);
            }
        }

        // x and y in [0, 1] over the camera's rectangle, z the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
            Vector3 ndc = projectionMatrix.MultiplyPoint(view);
            return new Vector3((ndc.x + 1f) * 0.5f, (ndc.y + 1f) * 0.5f, -view.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            // The points of the viewport position on the near and far planes, in camera space; the
            // answer lies between them at the depth asked for.
            Matrix4x4 unproject = projectionMatrix.inverse;
            float x = position.x * 2f - 1f, y = position.y * 2f - 1f;
            Vector3 near = unproject.MultiplyPoint(new Vector3(x, y, -1f));
            Vector3 far = unproject.MultiplyPoint(new Vector3(x, y, 1f));
            float t = (-position.z - near.z) / (far.z - near.z);
            return cameraToWorldMatrix.MultiplyPoint3x4(near + (far - near) * t);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // Draws nothing; a target texture is cleared as the clear flags say, then the camera's
        // scripts get OnPostRender.
        public void Render()
        {
            if (targetTexture != null && (clearFlags == CameraClearFlags.SolidColor || clearFlags == CameraClearFlags.Skybox))
                targetTexture.Fill(backgroundColor);
            foreach (Component c in gameObject.components.ToArray())
                if (c is MonoBehaviour && ((MonoBehaviour)c).isActiveAndEnabled) Messages.Call((MonoBehaviour)c, "OnPostRender");
        }
    }
}
