/*
 * Builds a fixed, process-wide catalogue of trainer type descriptors, each pairing a display name
 * with a category and the connection interfaces it can be reached through. The static constructor
 * creates every entry once, before the class is first used, and publishes the array through the
 * read-only TrainerTypes property. Both instance constructors lead to one that stores the values,
 * and the shorter one sets the category to Other. In the code shown, only that constructor assigns
 * the three properties. Interfaces is never null once construction has finished.
 */
using System;

namespace alroVel.Device.Trainer
{
    /// <summary>
    /// Name is free text and is not checked for uniqueness. The table below holds no two equal
    /// names, but nothing in the class enforces that, so anything that looks entries up by name
    /// depends on the table staying that way.
    /// </summary>
    public class dravivioDeviceTrainerTypeInfo
    {
        /// <summary>
        /// Runs once per application domain, on the first access to TrainerTypes or the first
        /// construction of an instance. The CLR serialises type initialisation, so concurrent first
        /// callers all see the finished array. Every entry is a plain constructor call with literal
        /// arguments, so building the table depends on no outside state.
        /// </summary>
        static dravivioDeviceTrainerTypeInfo()
        {
            // The order of this array is the order callers get when they enumerate TrainerTypes,
            // so a new entry goes where it should appear. The table holds 69 entries: some with an
            // explicit Popular category, one Mock entry (the simulator, placed last), and the rest
            // set to Other through the two-argument constructor. Most entries list ANT and WinBLE.
            // Five list only ANT, one lists USB with WinBLE, and one lists only IP. Two entries
            // pass default(dravivioDeviceConnectionInterface), the enum's zero value, while the
            // simulator names Unspecified explicitly. A test for Unspecified matches those two
            // only if Unspecified is the zero member. Every entry passes a non-null array, so the
            // table never takes the null fallback in the main constructor.
            TrainerTypes = new[]
            {
                new dravivioDeviceTrainerTypeInfo("General ANT+ FE-C Trainer", new[] { dravivioDeviceConnectionInterface.ANT }),
                new dravivioDeviceTrainerTypeInfo("BKOOL Trainer over ANT+ FE-C", new[] { dravivioDeviceConnectionInterface.ANT }),
                new dravivioDeviceTrainerTypeInfo("ELITE Trainer over ANT+ FE-C", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT }),
                new dravivioDeviceTrainerTypeInfo("TACX Smart Trainer", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("ELITE Real Trainer", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("KETTLER Trainer", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.USB, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Cyclus2", new[] { dravivioDeviceConnectionInterface.IP }),
                new dravivioDeviceTrainerTypeInfo("SRM Trainer", dravivioDeviceTrainerTypeCategory.Popular, new[] { default(dravivioDeviceConnectionInterface) }),
                new dravivioDeviceTrainerTypeInfo("Ascent Fluid", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Ascent Magnetic 3/3", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Beta Air Flow Turbo Trainer", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Blackbourne trackStand 3/3", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor JetFluid", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor MAG+ Resistance Level 1", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor MAG+ Resistance Level 2", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor MAG+ Resistance Level 3", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor MAG+ Resistance Level 4", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor MAG+ Resistance Level 5", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor Magneto", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Talrodor SuperMagneto Interval", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Talrodor SuperMagneto Mountain (hardest)", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Talrodor SuperMagneto Road", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Talrodor SuperMagneto Spin (easiest)", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Talrodor Wind", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Elite Fluid Crono Mag Elastogel", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Elite Fluid Elastogel", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Elite Power Fluid", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Elite Qubo Fluid", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Elite Travel Fluid (yellow)", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Giant Cycletron Fluid Comp", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Graber Mag 5/5", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("JetBlack Mag Turbo 3/3", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Kinetic Cyclone", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Kinetic Magnetic Resistance 5", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Kinetic Road Machine", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Kinetic Rock And Roll", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Kinetic InRide", dravivioDeviceTrainerTypeCategory.Popular, new[] { default(dravivioDeviceConnectionInterface) }),
                new dravivioDeviceTrainerTypeInfo("Lemond Pro Wind", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Minoura B60 Non Remote 2/3", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Minoura B60 Non Remote 3/3", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Schwinn Mag 5/5", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Blue Matic 4/10", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Blue Matic 8/10", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Flow Level 3", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Flow Level 7", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Mag Blue Twist 3/7", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Mag Blue Twist 6/7", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Mag CycleTrack 4/7", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Mag CycleTrack 7/7", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Satory 4/10", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Satory 8/10", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Sirius 4/10", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Tacx Sirius 8/10", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Travel Track Comp Fluid", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Travel Track Mag", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("UP 1 USA", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor Fluid 2", new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor IC400/410/420", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor IC300", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT }),
                new dravivioDeviceTrainerTypeInfo("TalroDor Phantom 3", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT }),
                new dravivioDeviceTrainerTypeInfo("TalroDor Phantom 5", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor PowerSync", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor Hammer", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor Magnus", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("TalroDor PowerBeam Pro", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Power Meter", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Wahoo KICKR SNAP", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Wahoo KICKR", dravivioDeviceTrainerTypeCategory.Popular, new[] { dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE }),
                new dravivioDeviceTrainerTypeInfo("Trainer Simulator", dravivioDeviceTrainerTypeCategory.Mock, new[] { dravivioDeviceConnectionInterface.Unspecified }),
            };
        }

        /// <summary>
        /// Stores the three values as given and does not check name, so a null or empty name is
        /// kept as it is. A null interfaces array becomes the shared empty array, which lets
        /// callers enumerate Interfaces without a null check. A non-null array is stored by
        /// reference, so later changes the caller makes to that array show through Interfaces.
        /// </summary>
        public dravivioDeviceTrainerTypeInfo(string name, dravivioDeviceTrainerTypeCategory category, dravivioDeviceConnectionInterface[] interfaces)
        {
            Name = name;
            Category = category;
            Interfaces = interfaces ?? Array.Empty<dravivioDeviceConnectionInterface>();
        }

        /// <summary>
        /// Shorthand for entries without a special grouping. It chains to the main constructor with
        /// Other, so ("X", new[] { ANT }) yields Category Other and Interfaces { ANT }.
        /// </summary>
        public dravivioDeviceTrainerTypeInfo(string name, dravivioDeviceConnectionInterface[] interfaces)
            : this(name, dravivioDeviceTrainerTypeCategory.Other, interfaces)
        {
        }

        /// <summary>
        /// Getter-only auto-property, so only the static constructor can assign it. Every read
        /// returns the same array instance, not a copy.
        /// </summary>
        public static dravivioDeviceTrainerTypeInfo[] TrainerTypes { get; }

        public string Name { get; private set; }
        /// <summary>
        /// Popular or Mock only when passed explicitly; Other whenever the two-argument constructor
        /// is used.
        /// </summary>
        public dravivioDeviceTrainerTypeCategory Category { get; private set; }
        /// <summary>
        /// An empty array means no interface was given. That is different from an array holding
        /// Unspecified or the enum's zero value, which both count as one element.
        /// </summary>
        public dravivioDeviceConnectionInterface[] Interfaces { get; private set; }
    }
}
