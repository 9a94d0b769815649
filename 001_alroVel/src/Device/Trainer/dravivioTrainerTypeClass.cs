/*
 * Defines a fixed set of named trainer connection classes, each with the connection interfaces it
 * supports, and interns them by name in one shared cache. The static fields register "available"
 * instances through AddAvailable while the type initializes. GetOrAdd returns the registered
 * instance for a known name, or creates, caches and returns an unavailable instance for any other
 * name. Equality and hashing use Name alone, so two instances with the same name compare equal.
 */
using alroVel.Collections;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace alroVel.Device.Trainer
{
	/// <summary>
	/// Name-keyed registry shared by all trainer classes; Add takes no lock itself, and the static
	/// field initializers call it directly while GetOrAdd calls it inside its lock.
	/// </summary>
	internal class dravivioTrainerTypeClassCache
	{
		/// <summary>
		/// The capacity of 64 only pre-sizes the dictionary; more entries still fit.
		/// </summary>
		private Dictionary<string, dravivioTrainerTypeClass> cache = new Dictionary<string, dravivioTrainerTypeClass>(64);

		internal dravivioTrainerTypeClassCache() {
		}

		/// <summary>
		/// Lookup, creation and storing happen under one lock, so concurrent calls for the same
		/// unknown name store and return a single instance; createFunc runs while the lock is held.
		/// </summary>
		internal dravivioTrainerTypeClass GetOrAdd(string name, Func<string, dravivioTrainerTypeClass> createFunc)
		{
			lock (cache) {
				var trClass = cache.GetValueOrDefault(name);
				if (trClass != null) return trClass;
				trClass = createFunc(name);
				return Add(trClass);
			}
		}

		internal dravivioTrainerTypeClass Add(dravivioTrainerTypeClass trainerClass)
		{
			// Dictionary.Add throws on a duplicate name, so two static fields sharing a name would
			// make type initialization fail.
			cache.Add(trainerClass.Name, trainerClass);
			return trainerClass;
		}
	}

	/// <summary>
	/// Type of trainer connection protocol. Do not create your instances, use the provided static instances.
	/// </summary>
	[ImmutableObject(true)]
	public class dravivioTrainerTypeClass : IEquatable<dravivioTrainerTypeClass>
	{
		/// <summary>
		/// This field must stay above the static instances: field initializers run in textual order
		/// and AddAvailable uses CACHE, which would still be null if declared later.
		/// </summary>
		private static readonly dravivioTrainerTypeClassCache CACHE = new dravivioTrainerTypeClassCache();

		#region Common trainer types
		/// <summary>
		/// Generic Classic smart device
		/// </summary>
		public static readonly dravivioTrainerTypeClass CLASSIC_GENERAL = AddAvailable("classic_general", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
		#endregion

		#region Smart trainers
		/// <summary>
		/// TalroDor Hammer/Magnus ANT+/BLE
		/// </summary>
		public static readonly dravivioTrainerTypeClass TALRODOR_HAMMERMAGNUS = AddAvailable("smart_talrodor_gen2", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
		/// <summary>
		/// TalroDor Phantom 3 ANT+
		/// </summary>
		public static readonly dravivioTrainerTypeClass TALRODOR_PHANTOM3 = AddAvailable("powermeter_talrodor_stationary", dravivioDeviceConnectionInterface.ANT);
		/// <summary>
		/// TalroDor Phantom 5 ANT+/BLE
		/// </summary>
		public static readonly dravivioTrainerTypeClass TALRODOR_PHANTOM5 = AddAvailable("smart_talrodor_stationary", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
		/// <summary>
		/// TalroDor PowerBeam ANT+ or BLE
		/// </summary>
		public static readonly dravivioTrainerTypeClass TALRODOR_POWERBEAM = AddAvailable("smart_talrodor_gen1", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);

		/// <summary>
		/// AG Cyclus2 LAN
		/// </summary>
		public static readonly dravivioTrainerTypeClass CYCLUS2_GENERAL = AddAvailable("smart_cyclus2", dravivioDeviceConnectionInterface.IP);

		/// <summary>
		/// Elite CYCLING parent class
		/// </summary>
		public static readonly dravivioTrainerTypeClass ELITE_SMART1 = AddAvailable("smart_elite", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
		/// <summary>
		/// Elite Power1 ANT+/BLE
		/// </summary>
		public static readonly dravivioTrainerTypeClass ELITE_POWER1 = AddAvailable("smart_elitedrivo", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);

		/// <summary>
		/// Standard FTMS smart trainer via BLE, anything missing specific features.
		/// </summary>
		public static readonly dravivioTrainerTypeClass FTMS_SMART = AddAvailable("smart_ftms", new dravivioDeviceConnectionInterface[1]);

		public static readonly dravivioTrainerTypeClass KETTLER_GENERAL = AddAvailable("smart_kettler", dravivioDeviceConnectionInterface.USB, dravivioDeviceConnectionInterface.WinBLE);

		/// <summary>
		/// An explicit one-element array gives Interfaces a single
		/// default(dravivioDeviceConnectionInterface) entry rather than a list of named interfaces.
		/// </summary>
		public static readonly dravivioTrainerTypeClass KINETIC_INRIDE = AddAvailable("power_kineticinride", new dravivioDeviceConnectionInterface[1]);

		public static readonly dravivioTrainerTypeClass KINETIC_SMART = AddAvailable("smart_kinetic", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);

		public static readonly dravivioTrainerTypeClass POWERMETER_GENERAL = AddAvailable("powermeter_general", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);

		/// <summary>
		///  Smart ERG Trainer (Only FEC Control Page)
		/// </summary>
		public static readonly dravivioTrainerTypeClass SMART_ANTFEC_ONLY = AddAvailable("smart_antfec", dravivioDeviceConnectionInterface.ANT);

		public static readonly dravivioTrainerTypeClass SRM_TRAINER = AddAvailable("smart_srm", new dravivioDeviceConnectionInterface[1]);

		/// <summary>
		/// TACX CYCLING parent class
		/// </summary>
		public static readonly dravivioTrainerTypeClass TACX_SMART1 = AddAvailable("smart_tacx", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);

		/// <summary>
		/// Wahoo Kickr
		/// </summary>
		public static readonly dravivioTrainerTypeClass WAHOO_SMART1 = AddAvailable("smart_wahoo", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);
		#endregion
		#region Others
		public static readonly dravivioTrainerTypeClass KETTLER_BLE = AddAvailable("smart_kettler_ble", new dravivioDeviceConnectionInterface[1]);

		public static readonly dravivioTrainerTypeClass JETBLACK_SMART = AddAvailable("smart_jetblack", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);

		public static readonly dravivioTrainerTypeClass BKOOL_SMART = AddAvailable("smart_bkool", dravivioDeviceConnectionInterface.ANT, dravivioDeviceConnectionInterface.WinBLE);

		/// <summary>
		/// An empty array is not null, so the Unspecified fallback in the constructor does not
		/// apply and the simulator lists no interfaces.
		/// </summary>
		public static readonly dravivioTrainerTypeClass MOCK = AddAvailable("simulator", new dravivioDeviceConnectionInterface[0]);
		#endregion

		/// <summary>
		/// Uses the overloaded ==, so the match is by name; a null argument returns false.
		/// </summary>
		public static bool IsSensorsBasedTrainerClass(dravivioTrainerTypeClass trnClass)
		{
			return trnClass == CLASSIC_GENERAL || trnClass == POWERMETER_GENERAL;
		}

		/// <summary>
		/// Private, so instances come only from AddAvailable and CreateUnavailable. A null
		/// interfaces array, as CreateUnavailable passes, becomes a single Unspecified entry; a
		/// null name fails the precondition check.
		/// </summary>
		private dravivioTrainerTypeClass(string name, bool isAvailable, params dravivioDeviceConnectionInterface[] interfaces)
		{
			Preconditions.CheckNotNull(name, nameof(name));
			Name = name;
			IsAvailable = isAvailable;
			Interfaces = interfaces ?? new[] { dravivioDeviceConnectionInterface.Unspecified };
		}

		public string Name { get; private set; }
		public bool IsAvailable { get; private set; }
		public dravivioDeviceConnectionInterface[] Interfaces { get; private set; }

		/// <summary>
		/// Because obj is typed object, this == obj is a reference comparison and does not call the
		/// overloaded operator, so there is no recursion; the exact-type check rejects any other
		/// type.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (this == obj)
				return true;
			if (obj == null || GetType() != obj.GetType())
				return false;
			var trainerClass = (dravivioTrainerTypeClass)obj;
			return Name == trainerClass.Name;
		}
		public bool Equals(dravivioTrainerTypeClass o)
		{
			if (ReferenceEquals(this, o))
				return true;
			if (o is null)
				return false;
			return Name == o.Name;
		}

		/// <summary>
		/// Consistent with Equals because both use Name, which the constructor guarantees is not
		/// null.
		/// </summary>
		public override int GetHashCode()
		{
			return Name.GetHashCode();
		}

		/// <summary>
		/// The is null test avoids calling this operator recursively; two nulls compare equal, and
		/// one null against a non-null compares unequal.
		/// </summary>
		public static bool operator ==(dravivioTrainerTypeClass a, dravivioTrainerTypeClass b)
		{
			if (a is null)
				return b is null;
			return a.Equals(b);
		}

		public static bool operator !=(dravivioTrainerTypeClass a, dravivioTrainerTypeClass b)
		{
			return !(a == b);
		}

		private static dravivioTrainerTypeClass AddAvailable(string name, params dravivioDeviceConnectionInterface[] interfaces)
		{
			return CACHE.Add(new dravivioTrainerTypeClass(name, true, interfaces));
		}

		/// <summary>
		/// Not cached here; GetOrAdd stores the result through the cache.
		/// </summary>
		private static dravivioTrainerTypeClass CreateUnavailable(string name)
		{
			return new dravivioTrainerTypeClass(name, false, null);
		}

		/// <summary>
		/// Example: GetOrAdd("smart_wahoo") returns WAHOO_SMART1 with IsAvailable true; the first
		/// GetOrAdd("smart_other") creates an instance with IsAvailable false and Interfaces
		/// {Unspecified}, and later calls return that same instance.
		/// </summary>
		public static dravivioTrainerTypeClass GetOrAdd(string name)
		{
			return CACHE.GetOrAdd(name, CreateUnavailable);
		}
	}
}
