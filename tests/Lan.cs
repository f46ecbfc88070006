using UnitStandIn;
using Xunit;

// the tests share one stand-in (one UDP port 2603 for all units), so they run one after another
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    // Units of the stand-in, in this process, inside stubs/lan.
    static class Lan
    {
        /// <summary>
        /// Each entry is serial=address. Only the first adds name;location;description, which
        /// discovery reads back. A to D follow this order.
        /// </summary>
        public static readonly StandIn Units = new StandIn(
            "0420000000000001=127.0.0.2=Pump;Hall A;north",
            "1190000000000002=127.0.0.3",
            "1190000000000003=127.0.0.4",
            "1190000000000004=127.0.0.5");

        public static Unit A { get { return Units.Units[0]; } }
        public static Unit B { get { return Units.Units[1]; } }
        public static Unit C { get { return Units.Units[2]; } }
        public static Unit D { get { return Units.Units[3]; } }
    }
}
