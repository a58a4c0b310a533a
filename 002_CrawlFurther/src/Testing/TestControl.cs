/*
 * Plain descriptions of panel controls: a named base with button, on/off, bounded number and
 * option-list kinds, each carrying the delegates that read or apply its value.
 */
using System;

namespace CrawlFurther.Testing
{
    internal abstract class TestControl
    {
        public string Name;
    }

    internal sealed class TestAction : TestControl
    {
        public Action Run;
    }

    internal sealed class TestToggle : TestControl
    {
        public Func<bool> Get;
        public Action<bool> Set;
    }

    internal sealed class TestNumber : TestControl
    {
        public int Min, Max;
        public int Value;
        public Action<int> Run;
    }

    internal sealed class TestChoice : TestControl
    {
        public string[] Options;
        public Func<int> Get;
        public Action<int> Set;
    }
}
