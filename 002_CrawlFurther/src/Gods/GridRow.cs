/*
 * Shows a list as a scrolling grid with a cursor. Build makes a fixed window of visibleRows × cols
 * cells plus two arrow sprites, and Refresh fills that window from item m_scroll * cols onward
 * through the count, monsterAt or clipAt, taken and special callbacks. Keyboard moves go through
 * Move, which clamps the cursor, scrolls it into view and fires onFocus, while the wheel scrolls
 * the window without moving the cursor. Hover and Click map a point to a visible cell through
 * CellAt, and Press refuses taken items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CrawlFurther.Art;

namespace CrawlFurther.Gods
{
    /// <summary>A scrolling grid of cells with a cursor.</summary>
    public class GridRow : EdRow
    {
        /// <summary>
        /// Layout settings are read in Build; changing them later does not rebuild the cells.
        /// </summary>
        public int cols = 4;
        public int visibleRows = 2;
        public float scale = 0.8f;
        public float pitchX = 10f;
        public float pitchY = 11.6f;

        /// <summary>
        /// Called on every build, refresh and move, so it must be set before Build.
        /// </summary>
        public Func<int> count;
        public Func<int, Player> monsterAt;
        /// <summary>Used when monsterAt is not set.</summary>
        public Func<int, exSpriteAnimClip> clipAt;
        public Func<int, bool> taken, special;
        public Action<int> onFocus;
        public Action<int> onPick;
        /// <summary>
        /// Index of the current item; Build clamps a value set beforehand.
        /// </summary>
        public int cursor;

        readonly List<BoxView> m_cells = new List<BoxView>();
        /// <summary>
        /// First visible row.
        /// </summary>
        int m_scroll;
        exSprite m_up, m_down;
        bool m_focused;

        public override void Build()
        {
            for (int v = 0; v < visibleRows; v++)
                for (int c = 0; c < cols; c++)
                {
                    // Cells are centred on root: with 4 columns and pitch 10, x runs -15, -5, 5,
                    // 15.
                    float x = (c - (cols - 1) * 0.5f) * pitchX;
                    BoxView cell = ui.NewBox("Cell", root.transform, new Vector3(x, -v * pitchY, 0f), scale);
                    if (cell != null)
                        m_cells.Add(cell);
                }

            // The arrows hang just right of the last column.
            float hang = (cols - 1) * 0.5f * pitchX + pitchX * 0.5f + 2.5f;
            // With 4 columns and pitch 10 the arrows hang at x = 15 + 5 + 2.5 = 22.5; the up arrow
            // sits 2 above the top row and the down arrow 2 below the last visible row, each
            // turned a quarter turn.
            m_up = SlotArt.Sprite("More", root.transform, new Vector3(hang, 2f, -0.2f), SlotArt.Clip("EdArrow", "Off", true), exPlane.Anchor.MidCenter);
            m_up.transform.localRotation = Quaternion.Euler(0f, 0f, 90f);
            m_down = SlotArt.Sprite("More", root.transform, new Vector3(hang, -(visibleRows - 1) * pitchY - 2f, -0.2f),
                SlotArt.Clip("EdArrow", "Off", true), exPlane.Anchor.MidCenter);
            m_down.transform.localRotation = Quaternion.Euler(0f, 0f, -90f);
            // An empty list leaves the cursor at 0.
            cursor = Mathf.Clamp(cursor, 0, Mathf.Max(0, count.Invoke() - 1));
            ScrollTo();
        }

        /// <summary>
        /// Ceiling division: 14 items in 4 columns make 4 rows.
        /// </summary>
        int Rows => (count.Invoke() + cols - 1) / cols;

        public void SetCursor(int i) { cursor = Mathf.Clamp(i, 0, Mathf.Max(0, count.Invoke() - 1)); ScrollTo(); }

        void ScrollTo()
        {
            // Scrolls just enough to bring the cursor's row into view: with 2 visible rows and 4
            // columns, cursor 13 is row 3, so a scroll of 0 becomes 2. The final clamp also pulls
            // the scroll back after the list shrinks.
            int row = cursor / cols;
            if (row < m_scroll)
                m_scroll = row;
            if (row >= m_scroll + visibleRows)
                m_scroll = row - visibleRows + 1;
            m_scroll = Mathf.Clamp(m_scroll, 0, Mathf.Max(0, Rows - visibleRows));
        }

        public override void Refresh(bool focused)
        {
            m_focused = focused;
            int n = count.Invoke();
            for (int i = 0; i < m_cells.Count; i++)
            {
                // Cell i shows item m_scroll * cols + i; cells past the end of the list are
                // hidden.
                int item = m_scroll * cols + i;
                BoxView cell = m_cells[i];
                bool on = item < n;
                cell.root.SetActive(on);
                if (!on)
                    continue;
                bool cur = item == cursor;
                if (monsterAt != null)
                    cell.SetMonster(monsterAt(item), cur && focused);
                else if (clipAt != null)
                    cell.SetClip(clipAt(item));
                // Only the cursor cell gets a frame, animated by tier while the row is focused;
                // for the mark, taken wins over special.
                cell.SetFrame(cur ? SlotArt.Clip("EdCell", focused ? SlotArt.Anim(ui.Tier) : "Slot", true) : null);
                cell.SetMark(taken != null && taken(item) ? SlotArt.Clip("EdCell", "Taken", true)
                    : special != null && special(item) ? SlotArt.Clip("EdCell", "Find", true) : null);
            }
            exSpriteAnimClip arrow = SlotArt.Clip("EdArrow", focused ? SlotArt.Anim(ui.Tier) : "Off", true);
            SlotArt.Play(m_up, arrow);
            SlotArt.Play(m_down, arrow);
            // Arrows show only while rows lie above or below the window.
            m_up.gameObject.SetActive(m_scroll > 0);
            m_down.gameObject.SetActive(m_scroll + visibleRows < Rows);
        }

        void Move(int to)
        {
            int n = count.Invoke();
            // An empty list or an unchanged index does nothing: no sound, no callback.
            if (n == 0)
                return;
            to = Mathf.Clamp(to, 0, n - 1);
            if (to == cursor)
                return;
            cursor = to;
            ScrollTo();
            ui.Sound(false);
            if (onFocus != null)
                onFocus(cursor);
            ui.RefreshAll();
        }

        public override void Enter(int fromDir)
        {
            if (onFocus != null)
                onFocus(cursor);
            ui.RefreshAll();
        }

        public override void Step(int dir)
        {
            // Left and right stay within the cursor's row and stop at the last item.
            int col = cursor % cols;
            if (dir < 0 && col > 0)
                Move(cursor - 1);
            else if (dir > 0 && col < cols - 1 && cursor + 1 < count.Invoke())
                Move(cursor + 1);
        }

        public override bool Up()
        {
            // Returns false without moving when already on the top row; Down does the same on the
            // last row.
            if (cursor - cols < 0)
                return false;
            Move(cursor - cols);
            return true;
        }

        public override bool Down()
        {
            if (cursor / cols >= Rows - 1)
                return false;
            // Down onto a short last row lands on the last item: with 14 items in 4 columns,
            // cursor 11 goes to 13.
            Move(Mathf.Min(cursor + cols, count.Invoke() - 1));
            return true;
        }

        public override void Press()
        {
            if (taken != null && taken(cursor))
            {
                ui.Deny();
                return;
            }
            ui.Sound(true);
            if (onPick != null)
                onPick(cursor);
            ui.RefreshAll();
        }

        /// -1 off every cell; only visible cells count.
        int CellAt(Vector2 w)
        {
            for (int i = 0; i < m_cells.Count; i++)
                if (m_cells[i].root.activeSelf && m_cells[i].WorldRect().Contains(w))
                    return m_scroll * cols + i;
            return -1;
        }

        public override bool Hover(Vector2 w)
        {
            // Sets the cursor directly rather than through Move, so hovering plays no sound and
            // does not scroll.
            int i = CellAt(w);
            if (i >= 0 && i != cursor)
            {
                cursor = i;
                if (onFocus != null)
                    onFocus(i);
                ui.RefreshAll();
            }
            if (i >= 0)
                return true;
            Vector3 c = root.transform.position;
            // Between cells the row still claims the point inside a 50-wide box centred on root:
            // with 2 rows of pitch 11.6 it spans from 17.4 below root to 5.8 above.
            return new Rect(c.x - 25f, c.y - (visibleRows - 0.5f) * pitchY, 50f, visibleRows * pitchY).Contains(w);
        }

        public override void Click(Vector2 w)
        {
            int i = CellAt(w);
            if (i >= 0)
            {
                // Press still checks taken, so clicking a taken cell moves the cursor but is
                // denied.
                cursor = i;
                Press();
            }
        }

        public override void Wheel(int dir)
        {
            int before = m_scroll;
            // Scrolls the window only; the cursor can end up out of view until the next Move
            // scrolls back to it.
            m_scroll = Mathf.Clamp(m_scroll + dir, 0, Mathf.Max(0, Rows - visibleRows));
            if (m_scroll != before)
            {
                ui.Sound(false);
                ui.RefreshAll();
            }
        }

        public override void Destroy()
        {
            foreach (BoxView c in m_cells)
                c.Destroy();
            m_cells.Clear();
            base.Destroy();
        }
    }
}
