// Stand-in for another mod: the online-play mod's client-side capture of the local players' input, one slot per
// local controller (pads 1-4, keyboards 1-4).
namespace CrawlOnline.Client
{
    public static class LocalInput
    {
        public const int ButtonCount = 8;

        public class Slot
        {
            /// <summary>A local player plays on this slot.</summary>
            public bool Engaged;
            /// <summary>The buttons held, one bit per button.</summary>
            public int Buttons;
            /// <summary>Presses per button, counted up (wrapping) on each press.</summary>
            public byte[] Counters = new byte[ButtonCount];
        }

        /// <summary>Local input is being captured for the host.</summary>
        public static bool Capturing;
        /// <summary>Capture is held back for now.</summary>
        public static bool Suppress;
        public static Slot[] Slots = new Slot[] { new Slot(), new Slot(), new Slot(), new Slot(), new Slot(), new Slot(), new Slot(), new Slot() };
        /// <summary>A slot changed since the last input was sent.</summary>
        public static bool Changed;

        /// <summary>Each frame while capturing: a slot is engaged while a local human player plays on its controller.</summary>
        internal static void Capture()
        {
            for (int i = 0; i < Slots.Length; i++)
            {
                PlayerData pd = SystemPlayers.GetPlayerWithController((eController)i);
                bool engaged = pd != null && pd.IsHuman;
                if (Slots[i].Engaged != engaged)
                    Changed = true;
                Slots[i].Engaged = engaged;
            }
        }
    }
}
