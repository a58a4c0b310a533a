/*
 * Editor row that shows `slots` monster boxes centred on the row, with an optional label above
 * them. The owner supplies delegates: at gives the monster for a slot, current gives the selected
 * index and select stores a new one. Build must run first, because the other methods work only on
 * the boxes it creates. Arrows and the wheel move the selection by one without wrapping, and a
 * click selects the box under the pointer and then presses.
 */
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Gods {
    // A row of monster slots; one is picked with the arrows, the wheel or a
    // click.
    public class StripRow : EdRow {
        public string label;
        public int slots;
        public System.Func<int, Player> at;
        public System.Func<int> current;
        public System.Action<int> select;
        public System.Action onPress;
        public float scale = 0.7f;
        public float pitch = 9f;
        private readonly List<BoxView> m_boxes = new List<BoxView>();
        private TextMesh m_label;

        public override void Build() {
            if (!string.IsNullOrEmpty(label)) {
                m_label = ui.NewText(root.transform, "Label", new Vector3(0f, 7.6f, 0f),
                    SlotArt.Dim, TextAnchor.MiddleCenter);
                m_label.text = label;
            }
            for (int i = 0; i < slots; i++) {
                // Slots are spaced by pitch and centred on zero. For example, 3 slots at pitch 9
                // sit at x = -9, 0 and 9.
                float x = (i - (slots - 1) * 0.5f) * pitch;
                BoxView box = ui.NewBox("Slot" + i, root.transform, new Vector3(x, 0f, 0f),
                    scale);
                // Boxes that fail to be created are skipped, so the box count can be lower than
                // slots, and Step clamps to the box count.
                if (box != null) m_boxes.Add(box);
            }
        }

        public override void Refresh(bool focused) {
            int idx = current();
            for (int i = 0; i < m_boxes.Count; i++) {
                m_boxes[i].SetMonster(at(i), false);
                // Only the selected box gets a frame; while the row is focused it shows the tier's
                // animation, otherwise the plain slot frame.
                m_boxes[i].SetFrame(i == idx
                    ? SlotArt.Clip("EdCell", focused ? SlotArt.Anim(ui.Tier) : "Slot", true)
                    : null);
            }
            if (m_label != null) m_label.color = focused ? SlotArt.Tier(ui.Tier) : SlotArt.Dim;
        }

        public override void Step(int dir) {
            int count = m_boxes.Count;
            if (count == 0) return;
            // The selection is clamped, not wrapped. From index 0 a step of -1 selects 0 again,
            // but the sound and the refresh still happen.
            select(Mathf.Clamp(current() + dir, 0, count - 1));
            ui.Sound(false);
            ui.RefreshAll();
        }

        public override void Press() {
            ui.Sound(true);
            if (onPress != null) onPress();
        }

        public override bool Hover(Vector2 w) {
            foreach (BoxView b in m_boxes) if (b.WorldRect().Contains(w)) return true;
            return false;
        }

        public override void Click(Vector2 w) {
            // The first box containing the point is selected and the row refreshed before Press
            // runs, so onPress sees the new selection; a click outside every box does nothing.
            for (int i = 0; i < m_boxes.Count; i++) {
                if (!m_boxes[i].WorldRect().Contains(w)) continue;
                select(i);
                ui.RefreshAll();
                Press();
                return;
            }
        }

        public override void Wheel(int dir) { Step(dir); }

        public override void Destroy() {
            // The boxes are destroyed and the list cleared before the base class cleanup runs.
            foreach (BoxView b in m_boxes) b.Destroy();
            m_boxes.Clear();
            base.Destroy();
        }
    }
}
