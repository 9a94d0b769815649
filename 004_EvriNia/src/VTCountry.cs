/*
 * Keeps countries as a lower-case code with a display name and builds one lookup of the countries
 * that the runtime's specific cultures name. VTCountryCode turns every input into one form: lower
 * case, or a null code for null or empty text, so codes that differ only in case, or that are
 * empty, come out equal. VTCountries fills All once, in its static constructor, on first use of
 * the class. It makes a RegionInfo for each culture and keeps only the first name it finds for
 * each two-letter code.
 */
using System.Collections.Generic;
using System.Globalization;

namespace EvriNia
{
    /// <summary>
    /// A country's two-letter ISO code, in lower case as the server has it; <see cref="Undefined"/> is no country.
    /// </summary>
    public struct VTCountryCode
    {
        public static readonly VTCountryCode Undefined = new VTCountryCode(null);

        private readonly string _code;

        public VTCountryCode(string code)
        {
            // "DE" and "de" give the same code, and "" gives the same null code as Undefined.
            _code = string.IsNullOrEmpty(code) ? null : code.ToLowerInvariant();
        }

        /// <summary>
        /// Undefined converts to null, not to an empty string.
        /// </summary>
        public static implicit operator string(VTCountryCode code)
        {
            return code._code;
        }

        public static explicit operator VTCountryCode(string code)
        {
            return new VTCountryCode(code);
        }

        public override string ToString()
        {
            return _code;
        }
    }

    public class VTCountry
    {
        /// <summary>
        /// Its name is empty, so ToString gives "" while its code converts to null.
        /// </summary>
        public static readonly VTCountry Undefined = new VTCountry(VTCountryCode.Undefined, string.Empty);

        public VTCountry(VTCountryCode code, string name)
        {
            Code = code;
            Name = name;
        }

        public VTCountryCode Code { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The countries of the regions the system knows, by code.
    /// </summary>
    public static class VTCountries
    {
        /// <summary>
        /// The key is the struct, so a lookup such as new VTCountryCode("DE") finds the entry
        /// stored for "de" through the default field-wise equality of structs.
        /// </summary>
        public static readonly Dictionary<VTCountryCode, VTCountry> All = new Dictionary<VTCountryCode, VTCountry>();

        static VTCountries()
        {
            foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                RegionInfo region;
                try
                {
                    // The RegionInfo constructor throws ArgumentException for names it does not
                    // accept, and such cultures are skipped.
                    region = new RegionInfo(culture.Name);
                }
                catch (System.ArgumentException)
                {
                    continue;
                }
                var code = new VTCountryCode(region.TwoLetterISORegionName);
                // Codes that are not two characters long are dropped. Several cultures can share
                // one region (en-CA and fr-CA, for example), so the display name of the first
                // culture listed wins.
                if (region.TwoLetterISORegionName.Length == 2 && !All.ContainsKey(code))
                    All.Add(code, new VTCountry(code, region.DisplayName));
            }
        }
    }
}
