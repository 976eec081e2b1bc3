// Stand-in for Unity's UI (UnityEngine.UI), TextMeshPro (TMPro) and the camera effect
// CameraFilterPack_FX_EarthQuake: plain components, nothing is drawn.
using System;

namespace UnityEngine.UI
{
	public class Text : Component
	{
		public string text;
	}

	public class Image : Component
	{
		public Sprite sprite;
	}

	public class Button : Component
	{
		public bool interactable = true;
		public Action onClick;
	}
}

namespace TMPro
{
	public class TextMeshPro : UnityEngine.Component
	{
		public string text;
	}
}

public class CameraFilterPack_FX_EarthQuake : UnityEngine.Behaviour { }
