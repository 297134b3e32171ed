/*
 * Animates one colour over time and writes it into the UI Graphics, SpriteRenderers and
 * material-colour renderers found on this object and, optionally, its descendants. Update advances
 * a shared phase in 0..1, wraps or bounces it, and then calls ApplyNow, which blends the colour at
 * that phase into each cached target. Stripe modes shift the phase per element, or per TMP vertex,
 * by screen or world position. The target list is built by RebuildCache, lazily when it is empty
 * and again whenever this transform's child list changes.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace TALLELIX.UiModule.RainbowColorSystem
{
	/// <summary>
	/// ExecuteAlways lets Update run in edit mode too, which is why Update checks animateInEditMode
	/// before doing anything.
	/// </summary>
	[ExecuteAlways, DisallowMultipleComponent, DefaultExecutionOrder(-10)]
	[AddComponentMenu("TALLELIX/UI/Rainbow Color (Mn_RainbowColor)")]
	public class Mn_RainbowColor : MonoBehaviour
	{
		public enum ColorMode
		{
			HueCycle,
			Gradient
		}
		public enum LoopMode
		{
			Loop,
			PingPong
		}
		public enum BlendMode
		{
			Override,
			Multiply,
			Additive,
			Lerp
		}
		public enum StripeMode
		{
			Off,
			PerElement,
			TMPGlyph
		}
		
		[Header("Mode")]
		[SerializeField] private ColorMode colorMode = ColorMode.HueCycle;
		[SerializeField] private LoopMode loopMode = LoopMode.Loop;
		[SerializeField] private BlendMode blendMode = BlendMode.Override;
		[SerializeField] private StripeMode stripeMode = StripeMode.Off;

		[Header("Hue Cycle")]
		[SerializeField] private float hueDegreesPerSecond = 100f;
		[SerializeField, Range(0, 1)] private float saturation = 1f;
		[SerializeField, Range(0, 1)] private float value = 1f;
		
		[Header("Gradient")]
		[SerializeField] private Gradient gradient = DefaultRainbow();
		/// <summary>
		/// Added to the phase directly, so 0.25 means one pass through the gradient every 4
		/// seconds.
		/// </summary>
		[SerializeField] private float gradientCyclesPerSecond = 0.25f;
		
		[Header("Stripes (Angle & Spacing)")]
		[Tooltip("0 = strisce verticali (cambio lungo X), 90 = orizzontali.")]
		[SerializeField, Range(-180, 180)] private float stripeAngleDeg = 0f;
		[Tooltip("Distanza tra le strisce. UI=px schermo, 3D=unità mondo.")]
		[SerializeField, Min(1)] private float stripeSpacing = 64f;
		
		[Header("Targets & Time")]
		[SerializeField] private bool includeChildren = false;
		[SerializeField] private bool includeInactiveChildren = false;
		[SerializeField] private bool autoRecacheOnChildrenChange = true;
		[SerializeField] private bool useUnscaledTime = true;
		[SerializeField] private bool animateInEditMode = true;
		
		[Header("Blend & Alpha")]
		[SerializeField] private Color baseColor = Color.white;
		[SerializeField, Range(0, 1)] private float blendAmount = 1f;
		/// <summary>
		/// Replaces the written alpha with the alpha captured when the cache was built, so later
		/// alpha changes on a target are overwritten.
		/// </summary>
		[SerializeField] private bool preservePerElementAlpha = true;
		
		/// <summary>
		/// When true, OnEnable ignores startHue01 and gradientTStart.
		/// </summary>
		[SerializeField] private bool randomizeStartOffset = true;
		[Header("Offsets & Controls")]
		[SerializeField, Range(0, 1)] private float startHue01 = 0f;
		[SerializeField, Range(0, 1)] private float gradientTStart = 0f;
		[SerializeField] private bool paused = false;
		
		[Header("Events")]
		public UnityEvent<Color> OnColorApplied;
		
		/// <summary>
		/// A snapshot of one target taken at cache time. mat is the renderer's own material, and
		/// isUI selects screen-space projection for stripes.
		/// </summary>
		private struct TargetInfo
		{
			public Component  comp;
			public float      originalAlpha;
			public bool       isUI;
			public bool       isRenderer;
			public Material   mat;
			public bool       hasColorProperty;
			public bool       isTMP;
		}
		
		private readonly List<TargetInfo> _targets = new List<TargetInfo>(16);
		
		private float _phase; // 0..1 (hue o t gradiente)
		/// <summary>
		/// Flips sign only in PingPong mode. Otherwise it keeps its last sign.
		/// </summary>
		private float _dir = 1f; // per PingPong
		
		private void OnEnable()
		{
			// The cache is built only when it is empty. New components added later are picked up
			// only by RebuildCache or by a change in the child list.
			if (_targets.Count == 0) RebuildCache();
			_phase = randomizeStartOffset ? UnityEngine.Random.value : (colorMode == ColorMode.HueCycle ? startHue01 : gradientTStart);
			ApplyNow();
		}
		
		private void OnTransformChildrenChanged()
		{
			if (autoRecacheOnChildrenChange) RebuildCache();
		}
		
		private void Update()
		{
			// Pausing stops both advancing and applying, so targets keep the last colour written.
			if (paused || (!Application.isPlaying && !animateInEditMode)) return;
			if (_targets.Count == 0) RebuildCache();
			
			float dt = useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
			// A zero or negative step is replaced with a tiny positive one, so the phase still
			// moves a little, for example while timeScale is 0 and scaled time is used.
			if (dt <= 0f) dt = 1f / 10000f;

			if (colorMode == ColorMode.HueCycle)
				_phase += (hueDegreesPerSecond * _dir / 360f) * dt;
			else
				_phase += (gradientCyclesPerSecond * _dir) * dt;
			
			// wrap / pingpong
			if (loopMode == LoopMode.Loop)
			{
				// Keeps the phase in [0,1): 1.03 becomes 0.03, and -0.1 becomes 0.9.
				_phase = Mathf.Repeat(_phase, 1f);
			}
			else
			{
				// The overshoot is dropped rather than reflected: 1.02 becomes exactly 1, and the
				// phase moves down from the next frame.
				if (_phase > 1f) { _phase = 1f; _dir = -1f; }
				else if (_phase < 0f) { _phase = 0f; _dir = 1f; }
			}

			ApplyNow();
		}

		// -------------------------------------------------------
		// Controlli pubblici
		// -------------------------------------------------------
		public void SetPaused(bool p) => paused = p;
		public void TogglePaused() => paused = !paused;
		public void SetHueSpeed(float dps) => hueDegreesPerSecond = dps;
		public void SetGradientSpeed(float cps) => gradientCyclesPerSecond = cps;
		public void SetSaturation(float s) => saturation = Mathf.Clamp01(s);
		public void SetValue(float v) => value = Mathf.Clamp01(v);
		public void SetBlendMode(BlendMode m) => blendMode = m;
		public void SetBlendAmount(float t) => blendAmount = Mathf.Clamp01(t);
		public void SetBaseColor(Color c) => baseColor = c;
		/// <summary>
		/// Wraps any input, so 1.25 becomes 0.25 and -0.25 becomes 0.75.
		/// </summary>
		public void SetPhase01(float p) => _phase = Mathf.Repeat(p, 1f);
		public float GetPhase01() => Mathf.Repeat(_phase, 1f);

		public void RebuildCache()
		{
			_targets.Clear();
			// This object itself is always collected, whatever includeChildren says.
			CollectTargets(gameObject);
			if (includeChildren)
			{
				// A depth-first walk with an explicit stack. A skipped inactive child never pushes
				// its own children, so its whole subtree is skipped.
				var stack = new Stack<Transform>();
				for (int i = 0; i < transform.childCount; i++) stack.Push(transform.GetChild(i));
				while (stack.Count > 0)
				{
					var t = stack.Pop();
					if (!includeInactiveChildren && !t.gameObject.activeInHierarchy) continue;
					CollectTargets(t.gameObject);
					for (int i = 0; i < t.childCount; i++) stack.Push(t.GetChild(i));
				}
			}
		}

		public void ApplyNow()
		{
			Color animated = ComputeColor(_phase);
			ApplyElementColor(animated);
			// Listeners get the colour at the shared phase, without stripe offsets or blending.
			OnColorApplied?.Invoke(animated);
		}

		private static Gradient DefaultRainbow()
		{
			var g = new Gradient();
			g.SetKeys(
				new[]{
                    new GradientColorKey(Color.red, 0f),
                    new GradientColorKey(Color.yellow, 0.166f),
                    new GradientColorKey(Color.green, 0.333f),
                    new GradientColorKey(Color.cyan, 0.5f),
                    new GradientColorKey(Color.blue, 0.666f),
                    new GradientColorKey(new Color(0.5f,0f,1f,1f), 0.833f),
                    new GradientColorKey(Color.red, 1f),
				},
				new[]{
                    new GradientAlphaKey(1f, 0f),
                    new GradientAlphaKey(1f, 1f)
				}
			);
			return g;
		}

		private Color ComputeColor(float phase01)
		{
			if (colorMode == ColorMode.HueCycle)
			{
				return Color.HSVToRGB(Mathf.Repeat(phase01, 1f), saturation, value, hdr: true);
			}
			return gradient.Evaluate(Mathf.Repeat(phase01, 1f));
		}

		private void ApplyElementColor(Color animated)
		{
			Vector2 dir = AngleToDir(stripeAngleDeg);
			for (int i = 0; i < _targets.Count; i++)
			{
				var t = _targets[i];
				// Destroyed components test false and are skipped, but they stay in the cache
				// until the next rebuild.
				if (!t.comp) continue;
				// In glyph mode, TMP texts get per-vertex colours instead of WriteColor, so the
				// text's own color property is left as it is.
				if (stripeMode == StripeMode.TMPGlyph && t.isTMP)
				{
					ApplyGlyphColors(t, dir);
					continue;
				}
				
				// Without stripes, every element uses the same shared phase.
				float t01 = _phase;
				if (stripeMode == StripeMode.PerElement)
				{
					float offset = ComputeStripeOffsetForComponent(t, dir);
					t01 = Mathf.Repeat(_phase + offset, 1f);
				}
				WriteColor(t, Blend(t01, ResolveCurrentColor(t), t.originalAlpha));
			}
		}

		/// <summary>
		/// The colour at t01 blended with the element's current colour as blendMode says.
		/// </summary>
		private Color Blend(float t01, Color current, float originalAlpha)
		{
			Color animatedColor = colorMode == ColorMode.HueCycle
				? Color.HSVToRGB(t01, saturation, value, hdr: true)
				: gradient.Evaluate(t01);
			
			Color blended = animatedColor;
			// Override keeps animatedColor unchanged, and blendAmount affects only Lerp.
			switch (blendMode)
			{
				case BlendMode.Multiply:
					blended = Multiply(current, animatedColor);
					break;
				case BlendMode.Additive:
					blended = Additive(current, animatedColor);
					break;
				case BlendMode.Lerp:
					blended = Color.Lerp(baseColor, animatedColor, blendAmount);
					break;
			}
			
			if (preservePerElementAlpha)
				blended.a = originalAlpha;
			return blended;
		}

		/// <summary>
		/// TMPGlyph stripes: the text's mesh is rebuilt, then each vertex of each visible glyph takes
		/// the colour at its own screen position along the stripe direction, blended with the
		/// text colour.
		/// </summary>
		private void ApplyGlyphColors(TargetInfo t, Vector2 dir)
		{
			var tmp = (TMP_Text)t.comp;
			// Regenerates the text geometry so that characterInfo and the vertex arrays match the
			// current text before they are recoloured.
			tmp.ForceMeshUpdate();
			TMP_TextInfo info = tmp.textInfo;
			Camera cam = GetUICamera(tmp);
			for (int i = 0; i < info.characterCount; i++)
			{
				TMP_CharacterInfo ch = info.characterInfo[i];
				if (!ch.isVisible) continue;
				TMP_MeshInfo mesh = info.meshInfo[ch.materialReferenceIndex];
				// Each glyph is a quad of four vertices starting at vertexIndex.
				for (int v = ch.vertexIndex; v < ch.vertexIndex + 4; v++)
				{
					Vector3 screen = RectTransformUtility.WorldToScreenPoint(cam, tmp.transform.TransformPoint(mesh.vertices[v]));
					// With spacing 64, a vertex whose projection is 96 gives 1.5, so Frac yields
					// an offset of 0.5.
					float offset = Frac(Vector3.Dot(screen, dir) / Mathf.Max(1f, stripeSpacing));
					mesh.colors32[v] = Blend(Mathf.Repeat(_phase + offset, 1f), tmp.color, t.originalAlpha);
				}
			}
			// Uploads only the colour arrays to the mesh, leaving the positions untouched.
			tmp.UpdateVertexData(TMP_VertexDataUpdateFlags.Colors32);
		}
		
		/// <summary>
		/// A SpriteRenderer is also a Renderer, so it is reached by two loops. TryAddTarget's
		/// duplicate check keeps the first entry, which has hasColor true.
		/// </summary>
		private void CollectTargets(GameObject go)
		{
			// UI
			foreach (var g in go.GetComponents<Graphic>())
				TryAddTarget(g, g.color.a, isUI: true, isRenderer: false, null, hasColor: false, isTMP: g is TMP_Text);
			// SpriteRenderer
			foreach (var sr in go.GetComponents<SpriteRenderer>())
				TryAddTarget(sr, sr.color.a, isUI: false, isRenderer: true, GetSafeMaterial(sr), hasColor: true, isTMP: false);
			// Renderer con _Color
			foreach (var r in go.GetComponents<Renderer>())
			{
				// Renderer.material returns a copy owned by this renderer, so writing its colour
				// does not change the shared asset.
				var mat = GetSafeMaterial(r);
				// Renderers without _Color are cached, but ResolveCurrentColor and WriteColor
				// ignore them.
				bool hasColor = mat != null && mat.HasProperty("_Color");
				float a = hasColor ? mat.color.a : 1f;
				TryAddTarget(r, a, isUI: false, isRenderer: true, mat, hasColor, isTMP: false);
			}
		}

		private void TryAddTarget(Component comp, float origA, bool isUI, bool isRenderer, Material mat, bool hasColor, bool isTMP)
		{
			if (!comp) return;
			// A linear scan by reference, so the cost of building the cache grows with the square
			// of the target count.
			for (int i = 0; i < _targets.Count; i++) if (ReferenceEquals(_targets[i].comp, comp)) return;
			_targets.Add(new TargetInfo
			{
				comp = comp,
				originalAlpha = Mathf.Clamp01(origA),
				isUI = isUI,
				isRenderer = isRenderer,
				mat = mat,
				hasColorProperty = hasColor,
				isTMP = isTMP,
			});
		}
		
		private float ComputeStripeOffsetForComponent(TargetInfo t, Vector2 dir)
		{
			if (stripeMode != StripeMode.PerElement) return 0f;
			if (dir.sqrMagnitude < 1e-4f) dir = new Vector2(1, 0);

			if (t.isUI)
			{
				// usa posizione di schermo
				Camera cam = GetUICamera(t.comp);
				// For an overlay canvas the camera is null, and the world position is used
				// directly as the screen point.
				Vector3 screen = RectTransformUtility.WorldToScreenPoint(cam, t.comp.transform.position);
				float d = Vector3.Dot(screen, dir);
				return Frac(d / Mathf.Max(1f, stripeSpacing));
			}
			else
			{
				// 3D / Sprite: posizione nel mondo
				var p = t.comp.transform.position;
				// z is dropped, so depth never changes the stripe offset.
				float d = Vector3.Dot(new Vector3(p.x, p.y, 0), dir);
				return Frac(d / Mathf.Max(0.0001f, stripeSpacing));
			}
		}

		private static Vector2 AngleToDir(float deg)
		{
			float rad = deg * Mathf.Deg2Rad;
			return new Vector2(Mathf.Cos(rad), Mathf.Sin(rad)).normalized;
		}

		/// <summary>
		/// Always in [0,1), even for negative input: -0.25 gives 0.75.
		/// </summary>
		private static float Frac(float x) { return x - Mathf.Floor(x); }

		private static int PositiveMod(int a, int m)
		{
			// The C# % keeps the sign of a, so -3 % 5 is -3, and adding m gives 2.
			int r = a % m;
			return r < 0 ? r + m : r;
		}

		private Color ResolveCurrentColor(TargetInfo t)
		{
			if (!t.comp) return Color.white;
			switch (t.comp)
			{
				// Graphic is tested first, and SpriteRenderer is tested before its base class
				// Renderer, which would otherwise catch it.
				case Graphic g: return g.color;
				case SpriteRenderer sr: return sr.color;
				case Renderer r:
					if (t.mat != null && t.hasColorProperty) return t.mat.color;
					break;
			}
			return Color.white;
		}

		private static void WriteColor(TargetInfo t, Color c)
		{
			switch (t.comp)
			{
				case Graphic g: g.color = c; break;
				case SpriteRenderer sr: sr.color = c; break;
				case Renderer _:
					if (t.mat != null && t.hasColorProperty) t.mat.color = c;
					break;
			}
		}

		private static Color Multiply(Color a, Color b)
		{
			// The colour channels are not clamped, so HDR values above 1 pass through. Only alpha
			// is clamped.
			return new Color(a.r * b.r, a.g * b.g, a.b * b.b, Mathf.Clamp01(a.a * b.a));
		}
		private static Color Additive(Color a, Color b)
		{
			// Each channel is clamped, so 0.7 + 0.6 gives 1.
			return new Color(Mathf.Clamp01(a.r + b.r), Mathf.Clamp01(a.g + b.g), Mathf.Clamp01(a.b + b.b), Mathf.Clamp01(a.a + b.a));
		}

		private static Material GetSafeMaterial(Renderer r)
		{
			return r.material;
		}

		/// <summary>
		/// With no canvas it falls back to Camera.main. Overlay canvases return null, meaning
		/// screen coordinates. Other canvases use their worldCamera, or Camera.main if none is set.
		/// </summary>
		private static Camera GetUICamera(Component c)
		{
			var canvas = c.GetComponentInParent<Canvas>();
			if (!canvas) return Camera.main;
			if (canvas.renderMode == RenderMode.ScreenSpaceOverlay) return null;
			return canvas.worldCamera ? canvas.worldCamera : Camera.main;
		}
	}
}
