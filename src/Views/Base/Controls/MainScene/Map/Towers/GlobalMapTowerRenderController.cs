/*
 * Renders towers through a second camera into a screen-sized render texture and shows that texture
 * on the TowersRenders objects, optionally blurred in two passes. Setup runs in Start or OnEnable,
 * guarded by `_isInit`. OnDisable releases the textures and the blur material and clears
 * `_isInit`, so the next enable rebuilds them.
 */
using UnityEngine;

namespace Assets.Views.Base.Controls.MainScene.Map.Towers
{
	public class GlobalMapTowerRenderController : MonoBehaviour
	{
		public Camera MainCamera;
		public Camera TowerRenderCamera;
		public GameObject[] TowersRenders;
		public Shader ReplaceShader;

		public bool NeedBlur;
		public float BlurSpread = 1f;
		public RenderTextureFormat RenderTextureFormat;
		public FilterMode RenderTextureFilter = FilterMode.Bilinear;

		public float SizeMult = 1f;

		private RenderTexture _renderTexTemp;
		private RenderTexture _renderTexTowers;
		private bool _isInit;

		private Material _blurMaterial;
		private Vector2 _size;

		protected void Start()
		{
			if (_isInit == false)
				Init();
		}

		private void Init()
		{
			// The first UIRoot supplies the pixel scale; without one, setup stops and `_isInit`
			// stays false, so it is retried on the next enable.
			var root = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;
			if (!root)
			{
				Debug.LogError("Not find UIRoot");
				return;
			}

			_size = CalculateSize(root);

			// A 24-bit depth buffer is requested for the tower render texture; the blur temp
			// texture has none.
			_renderTexTowers = new RenderTexture((int)_size.x, (int)_size.y, 24, RenderTextureFormat) { hideFlags = HideFlags.HideAndDontSave, filterMode = RenderTextureFilter, name = "_renderTexTowers" };

			// The tower camera takes the main camera's zoom so the two views line up.
			CopyCamZoom();

			TowerRenderCamera.targetTexture = _renderTexTowers;
			if (ReplaceShader)
				TowerRenderCamera.SetReplacementShader(ReplaceShader, string.Empty);

			foreach (var edgeLayer in TowersRenders)
				InitTowerRenderLayer(edgeLayer);

			if (NeedBlur)
				InitBlur();

			_isInit = true;
		}

		private static Vector2 CalculateSize(UIRoot root)
		{
			var size = NGUITools.screenSize;
			// Scales the screen size from pixels into UI units by the root's pixel size
			// adjustment, so the texture and layers match the UI.
			size *= root.GetPixelSizeAdjustment(Mathf.RoundToInt(size.y));
			return size;
		}

		private void CopyCamZoom()
		{
			var zoom = TowerRenderCamera.GetComponent<Assets.Views.Controls.CameraZoom>();
			var mainZoom = MainCamera.GetComponent<Assets.Views.Controls.CameraZoom>();
			if (!zoom || !mainZoom)
				return;

			zoom.PerformZoomChange(mainZoom.Zoom);
		}

		private void InitTowerRenderLayer(GameObject edgeLayer)
		{
			if (!edgeLayer || !edgeLayer.GetComponent<Renderer>() || !edgeLayer.GetComponent<Renderer>().material) return;
			edgeLayer.SetActive(true);

			// Each layer quad is stretched to the texture size and textured with it; a `_TexSize`
			// property, when present, receives the size times SizeMult.
			edgeLayer.transform.localScale = _size;
			edgeLayer.GetComponent<Renderer>().material.mainTexture = _renderTexTowers;
			if (edgeLayer.GetComponent<Renderer>().material.HasProperty("_TexSize"))
				edgeLayer.GetComponent<Renderer>().material.SetVector("_TexSize", new Vector4(_size.x * SizeMult, _size.y * SizeMult, 0, 0));
		}

		private void InitBlur()
		{
			if (_blurMaterial)
				return;

			_renderTexTemp = new RenderTexture((int)_size.x, (int)_size.y, 0, RenderTextureFormat) { hideFlags = HideFlags.HideAndDontSave, filterMode = RenderTextureFilter, name = "_renderTexTemp" };

			var shader = Shader.Find("Braredex/SeparableBlur");
			_blurMaterial = new Material(shader) { hideFlags = HideFlags.DontSave };
		}

		private void Clear()
		{
			TowerRenderCamera.targetTexture = null;

			foreach (var edgeLayer in TowersRenders)
				if (edgeLayer && edgeLayer.GetComponent<Renderer>() && edgeLayer.GetComponent<Renderer>().material)
					edgeLayer.GetComponent<Renderer>().material.mainTexture = null;

			if (_blurMaterial)
			{
				_blurMaterial.mainTexture = null;
				DestroyImmediate(_blurMaterial);
			}

			ReleaseRenderTexture(_renderTexTowers);
			ReleaseRenderTexture(_renderTexTemp);

			_isInit = false;
		}

		private static void ReleaseRenderTexture(RenderTexture renderTexture)
		{
			if (!renderTexture) return;
			renderTexture.Release();
			DestroyImmediate(renderTexture);
		}

		private void OnEnable()
		{
			if (_isInit == false)
				Init();
		}

		private void OnDisable()
		{
			Clear();
		}

		/// <summary>
		/// Unity calls OnPostRender on a camera's scripts after that camera renders. The first blit
		/// blurs vertically into the temp texture and the second blurs horizontally back into the
		/// tower texture. Example: BlurSpread 1 on a 1080-pixel-high texture gives a vertical
		/// offset of 1/1080, one texel.
		/// </summary>
		private void OnPostRender()
		{
			if (!NeedBlur || !_blurMaterial)
				return;

			Graphics.SetRenderTarget(_renderTexTemp);
			GL.Clear(false, true, new Color(0, 0, 0, 0));
			_blurMaterial.SetVector("offsets", new Vector4(0.0f, BlurSpread * 1 / (float)_renderTexTowers.height, 0.0f));
			Graphics.Blit(_renderTexTowers, _renderTexTemp, _blurMaterial);
			Graphics.SetRenderTarget(_renderTexTowers);
			GL.Clear(true, true, new Color(0, 0, 0, 0));
			_blurMaterial.SetVector("offsets", new Vector4(BlurSpread * 1 / (float)_renderTexTowers.width, 0.0f));
			Graphics.Blit(_renderTexTemp, _renderTexTowers, _blurMaterial);
		}
	}
}
