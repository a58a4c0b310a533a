using System;
using BepInEx.Logging;
using CrawlFurther.Art;
using CrawlFurther.Util;
using UnityEngine;

namespace CrawlFurther.Monsters
{
	// A floating number above any unit, in the game's own digit font.
	public static class FloatNumber
	{
		public const string Sheet = "FxCommonDigits";
		public const float Life = 0.8f;

		// Max tone at the cap, Min at 1 or below, Normal otherwise.
		public static void Roll(int value, int max, Vector2 at, GameObject like = null)
		{
			Show(value.ToString(), ToneFor(value, max), at, like);
		}

		public static void RollOver(GameObject who, int value, int max, float lift = 2f)
		{
			if (who == null) { return; }
			Roll(value, max, OverHead(who, lift), who);
		}

		// Arbitrary string in the same digit font.
		public static void Show(string text, NumberTone tone, Vector2 at, GameObject like = null)
		{
			try
			{
				FloatNumberPool pool = FloatNumberPool.Get();
				if (pool != null) { pool.Spawn(text, tone, at, like); }
			}
			// Logged once, never rethrown.
			catch (Exception e) { FloatNumberPool.LogOnce(e); }
		}

		public static NumberTone ToneFor(int value, int max)
		{
			if (value >= max) { return NumberTone.Max; }
			if (value <= 1) { return NumberTone.Min; }
			return NumberTone.Normal;
		}

		// World point just above `who`'s sprite, where the digits spawn.
		public static Vector2 OverHead(GameObject who, float lift = 2f)
		{
			if (who == null) { return Vector2.zero; }
			Transform who_tr = who.transform;
			float foot = who_tr.position.y;
			float top = 16f;
			float cx = who_tr.position.x;
			// Anchor at the drawn top: the hurtbox, then the sprite frame (or renderer bounds).
			Collider hb = ModUtil.Hurtbox(who);
			if (hb != null)
			{
				Bounds b = hb.bounds;
				top = b.max.y - foot;
				cx = b.center.x;
			}
			float frame_top = -1f;
			exSprite es = who.GetComponent<exSprite>();
			if (es != null && es.enabled && es.atlas != null)
			{
				SpriteSheet sheet = SpriteSheets.ByAtlas(es.atlas);
				if (sheet != null)
				{
					int fx, fy, fw, fh;
					if (MonsterFactory.Bounds(sheet, es.index, out fx, out fy, out fw, out fh))
						frame_top = (es.offset.y + fy + fh) * Mathf.Abs(who_tr.lossyScale.y);
				}
				else
				{
					// Not a known sheet: fall back to the renderer bounds.
					Renderer rend = who.GetComponent<Renderer>();
					if (rend != null && rend.enabled) { frame_top = rend.bounds.max.y - foot; }
				}
			}
			if (frame_top > 0f)
			{
				top = hb != null ? Mathf.Max(top, Mathf.Min(frame_top, top + 14f)) : frame_top;
			}
			return new Vector2(cx, foot + top + lift);
		}
	}

	// Pooled world-space digit popups: each hops, holds, then floats up and fades.
	internal class FloatNumberPool : MonoBehaviour
	{
		static FloatNumberPool s_inst;
		static bool s_failed;
		static bool s_logged;
		const int PoolSize = 24;
		const int MaxGlyphs = 6;
		const float Depth = -30f;
		const float FlashTime = 0.08f;
		// Simultaneity window for stacking near-identical popups (a burst from one point).
		const float NearX = 12f;
		const float NearY = 10f;
		const float YoungAge = 0.55f;
		const float Spread = 11f;
		const float StackLift = 3f;
		const string Glyphs = "0123456789DOGE";
		private static readonly string[] ToneNames = { "Normal", "Max", "Min", "Flash" };
		const int FlashTone = 3;

		CrawlFurther.Art.SpriteSheet m_sheet;
		// [tone, glyphIndex]
		int[,] m_frame;
		// Advance box per glyph (common across tones): pixel x of the glyph box's left edge,
		// and its width -- boxes overlap between digits so advance is width-1.
		int[] m_bx;
		int[] m_bw;

		readonly Popup[] m_pool = new Popup[PoolSize];

		class Popup
		{
			public GameObject go;
			public Transform tr;
			public int count;
			public int tone;       // NumberTone state
			public float t;        // age
			public Vector2 anchor; // world point the popup points AT
			public Vector2 origin; // spawn point, anchor + stacking spread
			public bool live;
			public exSprite[] spr = new exSprite[MaxGlyphs];
			public int[] glyph = new int[MaxGlyphs];
			public int shownTone = -1;
			public float alpha = -1f;
		}

		// Logs the first failure only.
		public static void LogOnce(Exception e)
		{
			if (s_logged) { return; }
			s_logged = true;
			FurtherCore.Log.LogError("FloatNumber: " + e);
		}

		public static FloatNumberPool Get()
		{
			if (s_inst != null) { return s_inst; }
			if (s_failed) { return null; }
			GameObject go = new GameObject("CrawlMod_FloatNumbers");
			s_inst = go.AddComponent<FloatNumberPool>();
			if (!s_inst.Build())
			{
				s_failed = true;
				Destroy(go);
				s_inst = null;
			}
			return s_inst;
		}

		bool Build()
		{
			m_sheet = SpriteSheets.Get(FloatNumber.Sheet);
			if (m_sheet == null || m_sheet.atlas == null)
			{
				FurtherCore.Log.LogWarning("FloatNumber: " + FloatNumber.Sheet + " missing");
				return false;
			}
			m_frame = new int[ToneNames.Length, Glyphs.Length];
			m_bx = new int[Glyphs.Length];
			m_bw = new int[Glyphs.Length];
			for (int tone = 0; tone < ToneNames.Length; tone++)
			for (int g = 0; g < Glyphs.Length; g++)
			{
				// Atlas keys: tone name + glyph.
				SheetAnim anim = m_sheet.Anim(ToneNames[tone] + Glyphs[g]);
				if (anim == null || anim.frames == null || anim.frames.Length == 0)
				{
					FurtherCore.Log.LogWarning("FloatNumber: no " + ToneNames[tone] + Glyphs[g]);
					return false;
				}
				m_frame[tone, g] = anim.frames[0];
				if (tone == 0)
				{
					// A boxed layout: this sheet ships each digit's advance box as its bounds.
					int fx, fy, fw, fh;
					if (MonsterFactory.Bounds(m_sheet, anim.frames[0], out fx, out fy, out fw, out fh))
					{
						m_bx[g] = fx;
						m_bw[g] = fw;
					}
					else
					{
						m_bx[g] = 1;
						m_bw[g] = 7;
					}
				}
			}
			for (int p = 0; p < PoolSize; p++)
			{
				Popup pop = new Popup();
				pop.go = new GameObject("ModFloatNumber");
				pop.go.layer = 0;
				pop.tr = pop.go.transform;
				pop.tr.SetParent(transform, false);
				for (int c = 0; c < MaxGlyphs; c++)
				{
					// world-space exSprite, not UGUI.
					GameObject cg = new GameObject("Glyph") { layer = 0 };
					cg.transform.SetParent(pop.tr, false);
					cg.AddComponent<MeshFilter>();
					cg.AddComponent<MeshRenderer>();
					exSprite s = cg.AddComponent<exSprite>();
					s.anchor = exPlane.Anchor.BotLeft;
					s.SetSprite(m_sheet.atlas, m_frame[0, 0], false);
					pop.spr[c] = s;
				}
				pop.go.SetActive(false);
				m_pool[p] = pop;
			}
			return true;
		}

		public void Spawn(string text, NumberTone tone, Vector2 at, GameObject like)
		{
			if (string.IsNullOrEmpty(text)) { return; }
			Popup p = null;
			for (int i = 0; i < PoolSize; i++)
			{
				Popup c = m_pool[i];
				if (!c.live) { p = c; break; }
				if (p == null || c.t > p.t) { p = c; }
			}
			int used = 0;
			// Map characters to glyphs; anything not in the font is skipped.
			for (int i = 0; i < text.Length && used < MaxGlyphs; i++)
			{
				int g = Glyphs.IndexOf(char.ToUpperInvariant(text[i]));
				if (g >= 0) { p.glyph[used++] = g; }
			}
			if (used == 0) { return; }
			// Simultaneity: count recent popups from this point; each extra one stacks clear of
			// its neighbour and alternates side, so two numbers do not read as one blur.
			int near = 0;
			for (int i = 0; i < PoolSize; i++)
			{
				Popup c = m_pool[i];
				if (c == p || !c.live || c.t > YoungAge) { continue; }
				if (Mathf.Abs(c.anchor.x - at.x) < NearX && Mathf.Abs(c.anchor.y - at.y) < NearY)
				{
					near++;
				}
			}
			float dx = near == 0 ? 0f : ((near & 1) == 1 ? 1f : -1f) * ((near + 1) / 2) * Spread;
			p.anchor = at;
			p.origin = new Vector2(at.x + dx, at.y + (near == 0 ? 0f : StackLift));
			p.count = used;
			p.tone = (int)tone;
			p.shownTone = -1;  // force an atlas frame assign on first Apply
			p.t = 0f;
			p.alpha = -1f;
			p.live = true;

			// Centre the boxed layout: total advance is the boxes minus their overlaps.
			int advance = 0;
			for (int i = 0; i < used; i++) { advance += m_bw[p.glyph[i]] - (i > 0 ? 1 : 0); }
			int cursor = -(advance / 2);
			// Same camera as the unit, else the hero's, else the main camera.
			Camera cam = null;
			exSprite src = like != null ? like.GetComponent<exSprite>() : null;
			if (src != null) { cam = src.renderCamera; }
			if (cam == null)
			{
				GameObject hero = ModUtil.Hero();
				exSprite he = hero != null ? hero.GetComponent<exSprite>() : null;
				if (he != null) { cam = he.renderCamera; }
			}
			if (cam == null) { cam = Camera.main; }
			for (int c = 0; c < MaxGlyphs; c++)
			{
				exSprite s = p.spr[c];
				bool on = c < used;
				if (s.gameObject.activeSelf != on) { s.gameObject.SetActive(on); }
				if (!on) { continue; }
				int g = p.glyph[c];
				s.transform.localPosition = new Vector3(cursor - m_bx[g], -2f, -0.001f * c);
				cursor += m_bw[g] - 1;
				if (cam != null && s.renderCameraForPrefab != cam) { s.renderCamera = cam; }
				s.updateFlags |= exPlane.UpdateFlags.Vertex | exPlane.UpdateFlags.UV
					| exPlane.UpdateFlags.Color | exPlane.UpdateFlags.Index;
			}
			if (!p.go.activeSelf) { p.go.SetActive(true); }
			Apply(p);
		}

		public static float Rise(float t)
		{
			// Floating popup: small hop, hold (zero velocity), then float slowly up.
			if (t < 0.14f)
			{
				float n = t / 0.14f;
				return (1f - (1f - n) * (1f - n)) * 9f;       // quick hop
			}
			if (t < 0.24f)
			{
				float n = (t - 0.14f) / 0.1f;
				return 9f - 3f * n * n;                       // settle to the hold
			}
			return 6f + 18f * Mathf.Clamp01((t - 0.24f) / 0.56f); // float up
		}

		public static float Alpha(float t) { return t < YoungAge ? 1f : Mathf.Clamp01(1f - (t - YoungAge) / 0.25f); }

		void Apply(Popup p)
		{
			float t = p.t;
			int tone = t < FlashTime ? FlashTone : p.tone;
			float alpha = Alpha(t);
			// Round to whole pixels.
			float y = Mathf.Round(p.origin.y + Rise(t));
			p.tr.position = new Vector3(Mathf.Round(p.origin.x), y, Depth);
			if (tone != p.shownTone)
			{
				p.shownTone = tone;
				for (int i = 0; i < p.count; i++) { p.spr[i].SetSprite(m_sheet.atlas, m_frame[tone, p.glyph[i]], false); }
			}
			if (Mathf.Abs(alpha - p.alpha) > 0.01f)
			{
				p.alpha = alpha;
				Color col = new Color(1f, 1f, 1f, alpha);
				for (int i = 0; i < p.count; i++) { p.spr[i].color = col; }
			}
		}

		void LateUpdate()
		{
			float dt = Time.deltaTime;
			for (int i = 0; i < PoolSize; i++)
			{
				Popup p = m_pool[i];
				if (p == null || !p.live) { continue; }
				p.t += dt;
				if (p.t >= FloatNumber.Life) { p.live = false; p.go.SetActive(false); continue; }
				try { Apply(p); }
				catch (Exception e) { LogOnce(e); p.live = false; p.go.SetActive(false); }
			}
		}

		void OnDestroy() { if (s_inst == this) { s_inst = null; } }
	}
}
