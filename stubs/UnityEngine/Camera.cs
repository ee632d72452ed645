// Stand-in for the game engine's Camera: nothing is drawn, but the projection is real
// (perspective or orthographic) from the camera's transform, its viewport rect and Screen.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public float nearClipPlane = 0.3f;
		public float farClipPlane = 1000f;
		public int cullingMask = -1;
		public Color backgroundColor = new Color(0.192f, 0.302f, 0.475f, 0.02f);
		public RenderingPath renderingPath = RenderingPath.UsePlayerSettings;
		public bool useOcclusionCulling = true;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);

		// the enabled cameras of the scene's active objects
		static Camera[] allCameras
		{
			get
			{
				List<Camera> list = new List<Camera>();
				foreach (Object o in FindObjectsOfType(typeof(Camera)))
				{
					if (((Camera)o).enabled) list.Add((Camera)o);
				}
				return list.ToArray();
			}
		}

		// the first enabled camera tagged MainCamera, else the first enabled camera
		public static Camera main
		{
			get
			{
				Camera[] all = allCameras;
				foreach (Camera c in all)
				{
					if (c.gameObject.tag == "MainCamera") return c;
				}
				return all.Length > 0 ? all[0] : null;
			}
		}

		Rect pixelRect
		{
			get
			{
				Rect r = new Rect(Mathf.Clamp01(rect.x), Mathf.Clamp01(rect.y), 0f, 0f);
				r.width = Mathf.Clamp01(rect.xMax) - r.x;
				r.height = Mathf.Clamp01(rect.yMax) - r.y;
				return new Rect(r.x * Screen.width, r.y * Screen.height, r.width * Screen.width, r.height * Screen.height);
			}
		}

		float aspect
		{
			get { Rect p = pixelRect; return p.height > 0f ? p.width / p.height : 1f; }
		}

		// half the view's height and width at distance 1 (perspective) or in units (orthographic)
		void HalfSize(out float halfWidth, out float halfHeight)
		{
			halfHeight = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
			halfWidth = halfHeight * aspect;
		}

		Vector3 WorldToViewportPoint(Vector3 position)
		{
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float hw, hh;
			HalfSize(out hw, out hh);
			float scale = orthographic || local.z == 0f ? 1f : 1f / local.z;
			return new Vector3((local.x * scale / hw + 1f) * 0.5f, (local.y * scale / hh + 1f) * 0.5f, local.z);
		}

		Vector3 ViewportToWorldPoint(Vector3 position)
		{
			float hw, hh;
			HalfSize(out hw, out hh);
			float scale = orthographic ? 1f : position.z;
			Vector3 local = new Vector3((position.x * 2f - 1f) * hw * scale, (position.y * 2f - 1f) * hh * scale, position.z);
			return transform.position + transform.rotation * local;
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = WorldToViewportPoint(position);
			Rect p = pixelRect;
			return new Vector3(p.x + v.x * p.width, p.y + v.y * p.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			return ViewportToWorldPoint(ScreenToViewport(position));
		}

		Vector3 ScreenToViewport(Vector3 position)
		{
			Rect p = pixelRect;
			return new Vector3(p.width > 0f ? (position.x - p.x) / p.width : 0f, p.height > 0f ? (position.y - p.y) / p.height : 0f, position.z);
		}

		// from the near plane through the screen point
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 v = ScreenToViewport(position);
			v.z = nearClipPlane;
			Vector3 origin = ViewportToWorldPoint(v);
			Vector3 direction = orthographic ? transform.rotation * Vector3.forward : origin - transform.position;
			return new Ray(origin, direction);
		}
	}
}
