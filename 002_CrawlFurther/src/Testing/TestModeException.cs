using System;

namespace CrawlFurther.Testing
{
    /// <summary>
    /// A test mode refusal the player should read, not a crash. TestMode.Run catches it
    /// and shows only its message.
    /// </summary>
    public sealed class TestModeException : Exception
    {
        public TestModeException(string message) : base(message)
        {
        }
    }
}
