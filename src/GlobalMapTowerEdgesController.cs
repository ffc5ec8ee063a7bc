/*
 * Draws outlines around towers on the global map. A second camera renders with a replacement
 * shader into a temporary texture. After a render, an edge-detection material copies that texture
 * into a result texture, and an optional two-pass blur reuses the temporary texture as scratch
 * space. The result texture is shown on the TowerEdge object and on an optional clone. Init builds
 * the textures from Start or OnEnable while _isInit is false, and Clear destroys them on disable,
 * so each enable rebuilds them at the current screen size.
 */
using Assets.Views.Controls;
using UnityEngine;

public class GlobalMapTowerEdgesController : MonoBehaviour
{
	public Camera MainCamera;
	public Camera TowerRenderCamera;
	public GameObject TowerEdge;
	public GameObject TowerEdgeClone;

	public Shader ReplaceShader;
	public Material EdgeDetectMat;

	/// <summary>
	/// Blur step in texels: with 1 and a result texture 1080 pixels high, the vertical pass offsets
	/// samples by 1/1080 in texture space.
	/// </summary>
	public float BlurSpread = 1.0f;
	public float SizeMult = 1.0f;
	public bool NeedBlur;
	public FilterMode RenderTextureFilter = FilterMode.Bilinear;
	public RenderTextureFormat RenderTextureFormat;

	private RenderTexture _renderTexResult;
	private RenderTexture _renderTexTemp;
	/// <summary>
	/// Set at the end of Init and reset by Clear, so the textures are not built twice when both
	/// Start and OnEnable run.
	/// </summary>
	private bool _isInit;
	private Material _blurMaterial;
	private Vector2 _size;

	protected void Start()
	{
		if (_isInit == false)
		{
			Init();
		}
	}

	private void Init()
	{
		var uiRoot = UIRoot.list != null && UIRoot.list.Count > 0 ? UIRoot.list[0] : null;
		if (uiRoot == null)
		{
			Debug.LogError("Not find UIRoot");
			return;
		}
		_size = CalculateSize(uiRoot);
		// The result texture has no depth buffer because only blits write to it; the temporary
		// texture gets 24 bits because the tower camera renders geometry into it.
		_renderTexResult = new RenderTexture((int)_size.x, (int)_size.y, 0, RenderTextureFormat);
		_renderTexResult.hideFlags = HideFlags.HideAndDontSave;
		_renderTexResult.filterMode = RenderTextureFilter;
		_renderTexTemp = new RenderTexture((int)_size.x, (int)_size.y, 24, RenderTextureFormat);
		_renderTexTemp.hideFlags = HideFlags.HideAndDontSave;
		_renderTexTemp.filterMode = RenderTextureFilter;
		CopyCamZoom();
		TowerRenderCamera.targetTexture = _renderTexTemp;
		TowerRenderCamera.SetReplacementShader(ReplaceShader, string.Empty);
		if (TowerEdgeClone) InitEdgeLayer(TowerEdgeClone);
		InitEdgeLayer(TowerEdge);
		if (NeedBlur) InitBlur();
		EdgeDetectMat.SetVector("_TexSize", new Vector4(_size.x * SizeMult, _size.y * SizeMult));
		_isInit = true;
	}

	/// <summary>
	/// Scales NGUI's screen size by the root's pixel size adjustment, so the textures and edge
	/// quads use the UI's units rather than raw screen pixels.
	/// </summary>
	private Vector2 CalculateSize(UIRoot root)
	{
		Vector2 res = NGUITools.screenSize;
		res *= root.GetPixelSizeAdjustment(Mathf.RoundToInt(res.y));
		return res;
	}

	private void CopyCamZoom()
	{
		var towerCamZoom = TowerRenderCamera.GetComponent<CameraZoom>();
		var currentCamZoom = MainCamera.GetComponent<CameraZoom>();
		if (towerCamZoom && currentCamZoom)
		{
			towerCamZoom.PerformZoomChange(currentCamZoom.Zoom);
		}
	}

	private void InitEdgeLayer(GameObject EdgeLayer)
	{
		if (!EdgeLayer)
		{
			return;
		}
		EdgeLayer.SetActive(true);
		// Scaling the quad by _size makes it cover the same area, in UI units, that the render
		// texture covers.
		EdgeLayer.transform.localScale = _size;
		EdgeLayer.renderer.material.mainTexture = _renderTexResult;
		EdgeLayer.renderer.material.SetVector("_TexSize", new Vector4(_size.x, _size.y));
	}

	private void InitBlur()
	{
		if (!_blurMaterial)
		{
			var blurShader = Shader.Find("Braredex/SeparableBlur");
			_blurMaterial = new Material(blurShader);
			_blurMaterial.hideFlags = HideFlags.DontSave;
		}
	}

	private void Clear()
	{
		// Detaches the textures from the camera and the materials before releasing and destroying
		// them.
		TowerRenderCamera.targetTexture = null;
		TowerEdge.renderer.material.mainTexture = null;
		if (TowerEdgeClone) TowerEdgeClone.renderer.material.mainTexture = null;
		EdgeDetectMat.mainTexture = null;
		if (_blurMaterial)
		{
			_blurMaterial.mainTexture = null;
			DestroyImmediate(_blurMaterial);
		}
		_renderTexTemp.Release();
		_renderTexResult.Release();
		DestroyImmediate(_renderTexTemp);
		DestroyImmediate(_renderTexResult);
		_isInit = false;
	}

	private void OnEnable()
	{
		if (_isInit == false)
		{
			Init();
		}
	}

	private void OnDisable()
	{
		Clear();
	}

	/// <summary>
	/// Unity calls this only on a component attached to a camera, after that camera renders; it
	/// reads the frame already in _renderTexTemp.
	/// </summary>
	private void OnPostRender()
	{
		Graphics.SetRenderTarget(_renderTexResult);
		GL.Clear(true, true, new Color(0, 0, 0, 0));
		Graphics.Blit(_renderTexTemp, _renderTexResult, EdgeDetectMat);

		// The vertical pass blurs the result into temp, then the horizontal pass blurs temp back
		// into the result, so the final image always ends in _renderTexResult.
		if (NeedBlur && _blurMaterial)
		{
			Graphics.SetRenderTarget(_renderTexTemp);
			GL.Clear(true, true, new Color(0, 0, 0, 0));
			_blurMaterial.SetVector("offsets", new Vector4(0, BlurSpread * 1.0f / _renderTexResult.height, 0, 0));
			Graphics.Blit(_renderTexResult, _renderTexTemp, _blurMaterial);
			Graphics.SetRenderTarget(_renderTexResult);
			GL.Clear(true, true, new Color(0, 0, 0, 0));
			_blurMaterial.SetVector("offsets",
				new Vector4(BlurSpread * 1.0f / _renderTexResult.width, 0.0f, 0.0f, 0.0f));
			Graphics.Blit(_renderTexTemp, _renderTexResult, _blurMaterial);
		}
	}


}
