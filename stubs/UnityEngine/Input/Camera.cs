// Stand-in for the Unity engine's Camera: draws nothing, but keeps its settings and does the real projection maths
// (world/screen/viewport points and rays) against Screen's size or its target texture.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum CameraClearFlags
	{
		Skybox = 1,
		Color = 2,
		SolidColor = 2,
		Depth = 3,
		Nothing = 4
	}

	public class Camera : Behaviour
	{
		static readonly List<Camera> s_cameras = new List<Camera>();

		float m_aspect;
		bool m_aspectSet;
		Matrix4x4 m_projection;
		bool m_projectionSet;
		Matrix4x4 m_worldToCamera;
		bool m_worldToCameraSet;

		public Camera()
		{
			if ((object)gameObject != null)
			{
				s_cameras.Add(this);
			}
		}

		// Enabled cameras on active objects.
		static List<Camera> LiveCameras()
		{
			s_cameras.RemoveAll(c => !c.IsAlive);
			List<Camera> live = new List<Camera>();
			foreach (Camera camera in s_cameras)
			{
				if (camera.isActiveAndEnabled)
				{
					live.Add(camera);
				}
			}
			return live;
		}

		// The first enabled camera tagged "MainCamera".
		public static Camera main
		{
			get
			{
				foreach (Camera camera in LiveCameras())
				{
					if (camera.CompareTag("MainCamera"))
					{
						return camera;
					}
				}
				return null;
			}
		}

		// The camera being drawn: none, since nothing is drawn.
		public static Camera current
		{
			// Always null in this stub; in Unity it is the camera that is rendering while render
			// callbacks such as OnPreRender, OnPostRender or OnRenderImage run, and this stub has
			// no render step that could set it.
			get { return null; }
		}

		// ---- settings ----

		public float fieldOfView { get; set; } = 60f;

		public bool orthographic { get; set; }

		public float orthographicSize { get; set; } = 5f;

		public float nearClipPlane { get; set; } = 0.3f;

		public float farClipPlane { get; set; } = 1000f;

		public float depth { get; set; }

		public int cullingMask { get; set; } = -1;

		public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;

		public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);

		public RenderTexture targetTexture { get; set; }

		// Normalized viewport rectangle.
		public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);

		public float aspect
		{
			get
			{
				if (m_aspectSet)
				{
					return m_aspect;
				}
				int h = pixelHeight;
				return h > 0 ? (float)pixelWidth / h : 1f;
			}
			set
			{
				m_aspect = value;
				m_aspectSet = true;
			}
		}

		float TargetWidth
		{
			get { return targetTexture != null ? targetTexture.width : Screen.width; }
		}

		float TargetHeight
		{
			get { return targetTexture != null ? targetTexture.height : Screen.height; }
		}

		public Rect pixelRect
		{
			get
			{
				Rect r = rect;
				float w = TargetWidth;
				float h = TargetHeight;
				return new Rect(r.x * w, r.y * h, r.width * w, r.height * h);
			}
			set
			{
				float w = TargetWidth;
				float h = TargetHeight;
				rect = new Rect(value.x / w, value.y / h, value.width / w, value.height / h);
			}
		}

		public int pixelWidth
		{
			get { return (int)pixelRect.width; }
		}

		public int pixelHeight
		{
			get { return (int)pixelRect.height; }
		}

		// ---- matrices ----

		public Matrix4x4 projectionMatrix
		{
			get
			{
				if (m_projectionSet)
				{
					return m_projection;
				}
				if (orthographic)
				{
					float size = orthographicSize;
					float width = size * aspect;
					return Ortho(width, size, nearClipPlane, farClipPlane);
				}
				return Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane);
			}
			set
			{
				m_projection = value;
				m_projectionSet = true;
			}
		}

		// Camera space looks down -Z, as the engine's (OpenGL) convention.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				if (m_worldToCameraSet)
				{
					return m_worldToCamera;
				}
				Transform t = transform;
				Matrix4x4 m = Matrix4x4.TRS(t.position, t.rotation, Vector3.one).inverse;
				m.m20 = -m.m20;
				m.m21 = -m.m21;
				m.m22 = -m.m22;
				m.m23 = -m.m23;
				return m;
			}
			set
			{
				m_worldToCamera = value;
				m_worldToCameraSet = true;
			}
		}

		public Matrix4x4 cameraToWorldMatrix
		{
			get { return worldToCameraMatrix.inverse; }
		}

		// ---- conversions ----

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 view = worldToCameraMatrix.MultiplyPoint3x4(position);
			Vector3 ndc = MultiplyPoint(projectionMatrix, view);
			Rect r = pixelRect;
			return new Vector3(
				r.x + (ndc.x + 1f) * 0.5f * r.width,
				r.y + (ndc.y + 1f) * 0.5f * r.height,
				-view.z);
		}

		public Vector3 WorldToViewportPoint(Vector3 position)
		{
			return ScreenToViewportPoint(WorldToScreenPoint(position));
		}

		public Vector3 ScreenToViewportPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(
				r.width != 0f ? (position.x - r.x) / r.width : 0f,
				r.height != 0f ? (position.y - r.y) / r.height : 0f,
				position.z);
		}

		public Vector3 ViewportToScreenPoint(Vector3 position)
		{
			Rect r = pixelRect;
			return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
		}

		// The screen point at position.z world units in front of the camera.
		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Vector3 nearView, farView;
			ScreenToViewLine(position, out nearView, out farView);
			float span = farView.z - nearView.z;
			float t = Mathf.Abs(span) > 1e-12f ? (-position.z - nearView.z) / span : 0f;
			Vector3 view = nearView + (farView - nearView) * t;
			return cameraToWorldMatrix.MultiplyPoint3x4(view);
		}

		public Vector3 ViewportToWorldPoint(Vector3 position)
		{
			return ScreenToWorldPoint(ViewportToScreenPoint(position));
		}

		// A ray from the near plane through the screen point.
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 nearView, farView;
			ScreenToViewLine(position, out nearView, out farView);
			Matrix4x4 toWorld = cameraToWorldMatrix;
			Vector3 nearWorld = toWorld.MultiplyPoint3x4(nearView);
			Vector3 farWorld = toWorld.MultiplyPoint3x4(farView);
			return new Ray(nearWorld, farWorld - nearWorld);
		}

		// The camera-space points on the near and far planes under a screen point.
		void ScreenToViewLine(Vector3 screen, out Vector3 nearView, out Vector3 farView)
		{
			Rect r = pixelRect;
			float nx = r.width != 0f ? (screen.x - r.x) / r.width * 2f - 1f : 0f;
			float ny = r.height != 0f ? (screen.y - r.y) / r.height * 2f - 1f : 0f;
			Matrix4x4 inverse = projectionMatrix.inverse;
			nearView = MultiplyPoint(inverse, new Vector3(nx, ny, -1f));
			farView = MultiplyPoint(inverse, new Vector3(nx, ny, 1f));
		}

		// Full 4x4 point transform with the divide by w.
		static Vector3 MultiplyPoint(Matrix4x4 m, Vector3 p)
		{
			float x = m.m00 * p.x + m.m01 * p.y + m.m02 * p.z + m.m03;
			float y = m.m10 * p.x + m.m11 * p.y + m.m12 * p.z + m.m13;
			float z = m.m20 * p.x + m.m21 * p.y + m.m22 * p.z + m.m23;
			float w = m.m30 * p.x + m.m31 * p.y + m.m32 * p.z + m.m33;
			if (Mathf.Abs(w) < 1e-12f)
			{
				w = 1e-12f;
			}
			return new Vector3(x / w, y / w, z / w);
		}

		// OpenGL-style projections, as the engine's.
		static Matrix4x4 Perspective(float fov, float aspect, float near, float far)
		{
			float f = 1f / Mathf.Tan(fov * Mathf.Deg2Rad * 0.5f);
			Matrix4x4 m = new Matrix4x4();
			m.m00 = f / aspect;
			m.m11 = f;
			m.m22 = (far + near) / (near - far);
			m.m23 = 2f * far * near / (near - far);
			m.m32 = -1f;
			return m;
		}

		static Matrix4x4 Ortho(float halfWidth, float halfHeight, float near, float far)
		{
			Matrix4x4 m = new Matrix4x4();
			m.m00 = 1f / halfWidth;
			m.m11 = 1f / halfHeight;
			m.m22 = -2f / (far - near);
			m.m23 = -(far + near) / (far - near);
			m.m33 = 1f;
			return m;
		}

		// Draws nothing.
		public void Render()
		{
		}
	}
}
