using System;

namespace CrawlFurther.Gods
{
   // A row that cycles through a list of choices with the arrows, the wheel or a click.
   // Counts may change while the row exists, so both @get and count are read live.
   public class CycleRow : EdRow
   {
      public string label;       // nullable
      public Func<int> count;
      public Func<int> get;
      public Action<int> set;
      public Func<int, string> name;
      public Func<int, bool> locked; // true dims the value
      UnityEngine.TextMesh m_label, m_value;
      exSprite m_left, m_right;
      bool m_focused;
      float m_flash;
      exSprite m_flashed;
      float m_baseSize = 0.8f;

      const float ArrowX = 21f;

      public const float LabelY = 4.4f, ValueY = -1.6f, Pitch = 13f;
      public const float FirstY = -64f;

      public override void Build()
      {
         m_label = ui.NewText(root.transform, "Label", new UnityEngine.Vector3(0f, LabelY, 0f),
                              SlotArt.Dim, UnityEngine.TextAnchor.MiddleCenter);
         m_label.text = label ?? "";

         // m_baseSize is the size the long-name shrink scales from.
         m_value = ui.NewText(root.transform, "Value", new UnityEngine.Vector3(0f, ValueY, 0f),
                              SlotArt.Body, UnityEngine.TextAnchor.MiddleCenter);
         m_baseSize = m_value.characterSize;

         // The left arrow is the right one mirrored, so the pair brackets the value.
         m_left = SlotArt.Sprite("ArrowL", root.transform,
                                 new UnityEngine.Vector3(-ArrowX, ValueY, -0.2f),
                                 SlotArt.Clip("EdArrow", "Off", true), exPlane.Anchor.MidCenter);
         m_left.scale = new UnityEngine.Vector2(-1f, 1f);
         m_right = SlotArt.Sprite("ArrowR", root.transform,
                                  new UnityEngine.Vector3(ArrowX, ValueY, -0.2f),
                                  SlotArt.Clip("EdArrow", "Off", true), exPlane.Anchor.MidCenter);
      }

      // The arrows show the focus: lit in the tier's colour on the focused row, off elsewhere.
      public override void Refresh(bool focused)
      {
         m_focused = focused;
         int i = get();
         int n = count();
         string text = (n > 0 && i >= 0) ? name(i) : "";
         m_value.text = text;

         // Long names shrink to fit the row.
         float width = SlotArt.Width(text), max = 35f;
         m_value.characterSize = m_baseSize * (width > max ? max / width : 1f);

         // A locked choice shows dimmed.
         bool dim = locked != null && i >= 0 && locked(i);
         m_value.color = dim ? SlotArt.Dim : (focused ? SlotArt.Tier(ui.Tier) : SlotArt.Body);

         exSpriteAnimClip arrow = SlotArt.Clip("EdArrow", focused ? SlotArt.Anim(ui.Tier) : "Off", true);
         SlotArt.Play(m_left, arrow);
         SlotArt.Play(m_right, arrow);
         m_left.gameObject.SetActive(n > 1);
         m_right.gameObject.SetActive(n > 1);
      }

      // A step lights the pressed arrow for a moment; Tick puts it back.
      public override void Step(int dir)
      {
         int n = count();
         if (n <= 1)
            return;
         set(((get() + dir) % n + n) % n);
         ui.Sound(false);
         ui.RefreshAll();
         exSprite s = dir < 0 ? m_left : m_right;
         SlotArt.Play(s, SlotArt.Clip("EdArrow", "Lit", true));
         m_flash = 0.12f;
         m_flashed = s;
      }

      public void Tick()
      {
         if (m_flash <= 0f)
            return;
         m_flash -= UnityEngine.Time.unscaledDeltaTime;
         if (m_flash <= 0f && m_flashed != null)
            SlotArt.Play(m_flashed, SlotArt.Clip("EdArrow",
                m_focused ? SlotArt.Anim(ui.Tier) : "Off", true));
      }

      public override void Press()
      {
         ui.Sound(true);
         ui.Next();
      }

      public override bool Hover(UnityEngine.Vector2 world)
      {
         if (root == null)
            return false;
         return Around(root.transform, 50f, Pitch).Contains(world);
      }

      // A click left of the value steps back; anywhere else steps forward.
      public override void Click(UnityEngine.Vector2 world)
      {
         float dx = world.x - root.transform.position.x;
         Step(dx < -16f ? -1 : 1);
      }
   }
}
