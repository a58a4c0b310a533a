using System;
using CrawlFurther.Compat;

namespace CrawlFurther.Gods
{
   public abstract class EdRow
   {
      public SlotEditorUI ui;
      public UnityEngine.GameObject root;   // this row's board object

      // The row's vertical position, set by the layout.
      public float y;

      // Builds this row's board objects under root.
      public abstract void Build();

      // Repaints the row; focused tells whether it holds the focus.
      public abstract void Refresh(bool focused);

      // Can receive focus.
      public virtual bool Focusable { get { return true; } }

      // Focus moves up or down; true when the row handled the move itself.
      public virtual bool Up() { return false; }
      public virtual bool Down() { return false; }

      // Left or right arrows, horizontal controls.
      public virtual void Step(int dir) { }

      // Enter.
      public virtual void Press() { }

      // The moment the focus lands here, from the direction it came.
      public virtual void Enter(int fromDir) { }

      // World-space hit test and click for the mouse.
      public virtual bool Hover(UnityEngine.Vector2 world) { return false; }
      public virtual void Click(UnityEngine.Vector2 world) { Press(); }

      // Mouse wheel: steps the row's control.
      public virtual void Wheel(int dir) { Step(dir); }
      // Scene teardown: destroys this row's own objects.
      public virtual void Destroy()
      {
         if (root != null) UnityEngine.Object.Destroy(root);
         root = null;
      }
      protected static UnityEngine.Rect Around(UnityEngine.Transform t, float w, float h)
      {
         UnityEngine.Vector3 p = t.position;
         return new UnityEngine.Rect(p.x - w / 2f, p.y - h / 2f, w, h);
      }
   }
}
