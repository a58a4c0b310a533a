/*
 * Serves a named picker whose items come from a source callback, re-read at most every two seconds
 * and only during a layout event, so one GUI frame sees one list. Rows turns those items into
 * header rows and item rows for a search filter and caches them until the list or the filter
 * changes. Pick records the choice and queues the action through TestMode.Run. A remembered
 * selection is dropped when a rebuild no longer holds an equal item.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace CrawlFurther.Testing
{
    // One selectable value of a picker. Group names a header shown above its items.
    public sealed class TestItem
    {
        public string Label { get; private set; }
        public object Value { get; private set; }
        public string Group { get; private set; }

        public TestItem(string label, object value, string group = null)
        {
            // A null label becomes empty, so searching and comparing never meet a null label.
            Label = label ?? "";
            Value = value;
            Group = group;
        }
    }

    // A scrollable searchable picker: the source is the game's own vault (or any list), built when
    // the list is drawn rather than once at load, so a library-loader mod's entries show up too.
    // Picking a value performs the list's action.
    public sealed class TestList
    {
        // Lists of this size or larger get a search box; shorter ones are all in view already.
        internal const int SearchFrom = 12;
        private readonly Func<IEnumerable<TestItem>> m_source;
        private readonly Action<TestItem> m_pick;
        private List<TestItem> m_items = new List<TestItem>();
        /// <summary>
        /// Starting at -100 makes the first read always rebuild, since the time since the last
        /// build is then at least 100 seconds, more than RefreshSeconds.
        /// </summary>
        private float m_builtAt = -100f;
        private const float RefreshSeconds = 2f;

        internal string Filter = "";
        internal Vector2 Scroll;

        public string Name { get; private set; }
        // The last value picked from this list; survives the menu closing.
        public TestItem Selected { get; private set; }
        public object SelectedValue { get { return Selected == null ? null : Selected.Value; } }

        internal TestList(string name, Func<IEnumerable<TestItem>> source, Action<TestItem> pick)
        {
            Name = name;
            m_source = source;
            m_pick = pick;
        }

        // Forces a rebuild before the next draw (after the game prints new library entries).
        public void Refresh() { m_builtAt = -100f; }

        // Current content, rebuilt at most every couple of seconds and only during a layout event.
        internal List<TestItem> Items
        {
            get
            {
                // Built at 10.0 and read at 11.5 gives 1.5 < 2, so the cached list is returned; at
                // 12.0 the list is rebuilt.
                if (UnityEngine.Time.unscaledTime - m_builtAt < RefreshSeconds) return m_items;
                // Outside a layout event the old list is kept, so layout and repaint in one frame
                // see the same items; with no current event the list is rebuilt.
                if (Event.current != null && Event.current.type != EventType.Layout) return m_items;
                m_builtAt = UnityEngine.Time.unscaledTime;
                var built = new List<TestItem>();
                try
                {
                    // A source that throws part way keeps the items gathered before the throw, and
                    // the failure is only logged.
                    IEnumerable<TestItem> source = m_source != null ? m_source() : null;
                    if (source != null)
                        foreach (TestItem item in source)
                            if (item != null) built.Add(item);
                }
                catch (Exception e)
                {
                    FurtherCore.Log.LogWarning("Test list " + Name + ": " + e.Message);
                }
                // Each rebuild makes a new list instance, which is how Rows tells by reference
                // that the items changed.
                m_items = built;
                // The selection is cleared when no rebuilt item matches it by label, group and
                // value.
                if (Selected != null && !m_items.Exists(i => Same(i, Selected))) Selected = null;
                return m_items;
            }
        }

        internal struct Row { public string Label; public TestItem Item; }

        // The list as rows ready to print: optional group headers inserted at group changes
        // (vault order keeps each group together), filtered by the search box. Rebuilt only
        // when the underlying list or the filter changes, not every repaint.
        private List<Row> m_rows;
        private List<TestItem> m_rowsFrom;
        private string m_rowsFilter;

        internal List<Row> Rows(string filter)
        {
            List<TestItem> items = Items;
            // The cache is used only for the same list instance and an equal filter string.
            if (m_rows != null && ReferenceEquals(m_rowsFrom, items) && m_rowsFilter == filter) return m_rows;
            var rows = new List<Row>();
            string group = null;
            foreach (TestItem item in items)
            {
                // Case-insensitive substring match; an empty filter keeps every item.
                if (filter.Length > 0 && item.Label.IndexOf(filter, StringComparison.OrdinalIgnoreCase) < 0) continue;
                // A header is added only where the group changes among the items that pass the
                // filter, so groups with no matches get no header; a run of null-group items gets
                // none either.
                if (item.Group != group)
                {
                    group = item.Group;
                    if (group != null) rows.Add(new Row { Label = group });
                }
                rows.Add(new Row { Label = item.Label, Item = item });
            }
            m_rows = rows;
            m_rowsFrom = items;
            m_rowsFilter = filter;
            return rows;
        }

        internal bool IsSelected(TestItem item) { return Selected != null && Same(item, Selected); }

        // Queues the list's action and remembers the choice.
        internal void Pick(TestItem item)
        {
            // The choice is recorded before the action is queued, so it stays even if the action
            // later fails.
            Selected = item;
            if (m_pick != null)
                TestMode.Run(item.Label, () => m_pick(item));
            TestMode.RefreshLists();
        }

        private static bool Same(TestItem a, TestItem b)
        {
            // Values are compared with object.Equals, so boxed values and types that override
            // Equals match by value.
            return a.Label == b.Label && a.Group == b.Group && object.Equals(a.Value, b.Value);
        }
    }
}
