/*
 * The owner fills slots and the at, current and select closures before Build. Build lays the boxes
 * out, and Refresh reads each slot's monster and the chosen index through those closures every
 * time it draws. Step, Click and Wheel write through select and then call RefreshAll.
 */
using System;
using System.Collections.Generic;
using CrawlFurther.Monsters;
using UnityEngine;

namespace CrawlFurther.Gods
{
    // A strip of little frame-only boxes, one per slot, each showing a
    // monster; the chosen slot gets a frame, animated while the row has
    // focus. For anything a selector cycles over.
    public class StripRow : EdRow
    {
        public string label;
        public int slots;
        public float scale = 0.7f;
        public float pitch = 9f;
        /// <summary>
        /// at gives the monster for a slot, current the chosen slot, and select stores a new
        /// choice.
        /// </summary>
        public Func<int, Player> at;
        public Func<int> current;
        public Action<int> select;
        public Action onPress;
        private readonly List<BoxView> m_boxes = new List<BoxView>();
        private TextMesh m_label;

        public override void Build()
        {
            if (!string.IsNullOrEmpty(label))
            {
                m_label = ui.NewText(root.transform, "Label",
                    new Vector3(0, 7.6f, 0), SlotArt.Dim, TextAnchor.MiddleCenter);
                m_label.text = label;
            }
            for (int i = 0; i < slots; i++)
            {
                // Centres the row on the root. With 3 slots and pitch 9, the boxes sit at -9, 0
                // and 9.
                float x = (i - (slots - 1) * 0.5f) * pitch;
                BoxView box = ui.NewBox("Slot" + i, root.transform,
                    new Vector3(x, 0, 0), scale);
                // Only boxes that were made are kept, so m_boxes can hold fewer than slots.
                if (box != null)
                {
                    m_boxes.Add(box);
                }
            }
        }

        // The frame rides only on the chosen slot: the tier's animated one
        // while this row has focus, the plain slot frame otherwise.
        public override void Refresh(bool focused)
        {
            // A chosen index outside the boxes leaves every frame off.
            int chosen = current();
            for (int i = 0; i < m_boxes.Count; i++)
            {
                m_boxes[i].SetMonster(at(i), false);
                if (i == chosen)
                {
                    m_boxes[i].SetFrame(SlotArt.Clip("EdCell",
                        focused ? SlotArt.Anim(ui.Tier) : "Slot", true));
                }
                else
                {
                    m_boxes[i].SetFrame(null);
                }
            }
            if (m_label != null)
            {
                m_label.color = focused ? SlotArt.Tier(ui.Tier) : SlotArt.Dim;
            }
        }

        public override void Step(int dir)
        {
            int count = m_boxes.Count;
            if (count == 0)
            {
                return;
            }
            // Clamped rather than wrapped: with 4 boxes and current 3, +1 stays at 3, and select
            // is still called.
            select(Mathf.Clamp(current() + dir, 0, count - 1));
            ui.Sound(false);
            ui.RefreshAll();
        }

        public override void Press()
        {
            ui.Sound(true);
            if (onPress != null)
            {
                onPress();
            }
        }

        public override bool Hover(Vector2 w)
        {
            foreach (BoxView b in m_boxes)
            {
                if (b.WorldRect().Contains(w))
                {
                    return true;
                }
            }
            return false;
        }

        public override void Click(Vector2 w)
        {
            for (int i = 0; i < m_boxes.Count; i++)
            {
                // A click selects the box and then acts as a press, so it plays the press sound
                // and runs onPress.
                if (m_boxes[i].WorldRect().Contains(w))
                {
                    select(i);
                    ui.RefreshAll();
                    Press();
                    return;
                }
            }
        }

        public override void Wheel(int dir)
        {
            Step(dir);
        }

        /// <summary>
        /// The boxes are destroyed before the base clean-up.
        /// </summary>
        public override void Destroy()
        {
            foreach (BoxView b in m_boxes)
            {
                b.Destroy();
            }
            m_boxes.Clear();
            base.Destroy();
        }
    }
}
