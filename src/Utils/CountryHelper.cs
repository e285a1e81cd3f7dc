/*
 * Converts between the Country enum, French display names and two-letter ISO region codes.
 * GetStrFromCountry and GetCountryIsoCode are the two lookup tables. The reverse lookups,
 * GetCountryFromStr and GetCountryFromRegion, scan every enum value and reuse those tables, so a
 * new Country member needs a case in both switches. EMPTY and OTHER are handled apart from real
 * countries in each direction.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Utils
{
	public static class CountryHelper
	{
		/// <summary>
		/// The returned text is what GetCountryFromStr matches against, so each member needs a
		/// distinct string here for the reverse lookup to find it.
		/// </summary>
		public static string GetStrFromCountry(Country country)
		{
			switch (country)
			{
				// EMPTY maps to the empty string, so GetCountryFromStr("") finds EMPTY.
				case Country.EMPTY:
					return "";
				case Country.Algérie:
					return "Algérie";
				case Country.Belgique:
					return "Belgique";
				case Country.Bénin:
					return "Bénin";
				case Country.Burkina_Faso:
					return "Burkina Faso";
				case Country.Cameroun:
					return "Cameroun";
				case Country.Canada:
					return "Canada";
				case Country.Centrafrique:
					// The display name differs from the enum name here: Centrafrique shows as the
					// full republic name, and only that full name maps back to Centrafrique.
					return "République centrafricaine";
				case Country.République_du_Congo:
					return "République du Congo";
				case Country.République_démocratique_du_Congo:
					return "République démocratique du Congo";
				case Country.Côte_d_Ivoire:
					return "Côte d'Ivoire";
				case Country.Espagne:
					return "Espagne";
				case Country.France:
					return "France";
				case Country.Gabon:
					return "Gabon";
				case Country.Grèce:
					return "Grèce";
				case Country.Guinée:
					return "Guinée";
				case Country.Haïti:
					return "Haïti";
				case Country.Hongrie:
					return "Hongrie";
				case Country.Île_Maurice:
					return "Île Maurice";
				case Country.Italie:
					return "Italie";
				case Country.Liban:
					return "Liban";
				case Country.Luxembourg:
					return "Luxembourg";
				case Country.Madagascar:
					return "Madagascar";
				case Country.Mali:
					return "Mali";
				case Country.Maroc:
					return "Maroc";
				case Country.Mauritanie:
					return "Mauritanie";
				case Country.Niger:
					return "Niger";
				case Country.Nouvelle_Zélande:
					return "Nouvelle-Zélande";
				case Country.Pays_Bas:
					return "Pays-Bas";
				case Country.Portugal:
					return "Portugal";
				case Country.Roumanie:
					return "Roumanie";
				case Country.Royaume_Uni:
					return "Royaume-Uni";
				case Country.Sénégal:
					return "Sénégal";
				case Country.Singapour:
					return "Singapour";
				case Country.Suisse:
					return "Suisse";
				case Country.Tchad:
					return "Tchad";
				case Country.Togo:
					return "Togo";
				case Country.Tunisie:
					return "Tunisie";
				// OTHER has its own label rather than the empty string, which keeps it apart from
				// EMPTY.
				case Country.OTHER:
					return "Autre";
				default:
					// Reached only by a Country value with no case above, for example an integer
					// cast to Country.
					throw new ArgumentOutOfRangeException();
			}
		}

		/// <summary>
		/// Walks the enum values in declaration order and returns the first one whose display text
		/// equals the input, using a case-sensitive ordinal comparison. For example, "Pays-Bas"
		/// gives Pays_Bas, but "pays-bas" matches nothing. With no match, including null input,
		/// FirstOrDefault returns default(Country), the member whose value is 0. Because
		/// GetStrFromCountry runs on every value it reaches, a member without a case there throws
		/// during the scan.
		/// </summary>
		public static Country GetCountryFromStr(string countryStr)
		{
			return Enum.GetValues(typeof(Country)).Cast<Country>().FirstOrDefault(civility => GetStrFromCountry(civility).Equals(countryStr));
		}

        /// <summary>
        /// Matches the region's TwoLetterISORegionName against GetCountryIsoCode for each country.
        /// For example, a region whose code is "CA" returns Canada. A null region, or a code that
        /// no country carries, returns EMPTY.
        /// </summary>
        public static Country GetCountryFromRegion(RegionInfo region)
        {
            if (region != null)
            {
                var regionName = region.TwoLetterISORegionName;
                foreach (Country country in Enum.GetValues(typeof(Country)))
                {
                    switch (country)
                    {
                        // EMPTY and OTHER are skipped, so a region can only map to a real country,
                        // never to OTHER's "XX" code.
                        case Country.EMPTY:
                        case Country.OTHER:
                            break;
                        default:
                            // The comparison is a case-sensitive string equality, so it relies on
                            // RegionInfo giving upper-case codes, as the table uses.
                            if (regionName.Equals(GetCountryIsoCode(country)))
                            {
                                return country;
                            }
                            break;
                    }
                }
            }
            return Country.EMPTY;
        }

        /// <summary>
        /// Returns ISO 3166 alpha-2 codes. For example, Royaume_Uni maps to "GB", not "UK".
        /// </summary>
        public static string GetCountryIsoCode(Country country)
        {
            switch (country)
            {
                case Country.Algérie: return "DZ";
                case Country.Belgique: return "BE";
                case Country.Bénin: return "BJ";
                case Country.Burkina_Faso: return "BF";
                case Country.Cameroun: return "CM";
                case Country.Canada: return "CA";
                case Country.Centrafrique: return "CF";
                case Country.Côte_d_Ivoire: return "CI";
                case Country.Espagne: return "ES";
                case Country.France: return "FR";
                case Country.Gabon: return "GA";
                case Country.Grèce: return "GR";
                case Country.Guinée: return "GN";
                case Country.Haïti: return "HT";
                case Country.Hongrie: return "HU";
                case Country.Île_Maurice: return "MU";
                case Country.Italie: return "IT";
                case Country.Liban: return "LB";
                case Country.Luxembourg: return "LU";
                case Country.Madagascar: return "MG";
                case Country.Mali: return "ML";
                case Country.Maroc: return "MA";
                case Country.Mauritanie: return "MR";
                case Country.Niger: return "NE";
                case Country.Nouvelle_Zélande: return "NZ";
                case Country.Pays_Bas: return "NL";
                case Country.Portugal: return "PT";
                case Country.République_démocratique_du_Congo: return "CD";
                case Country.République_du_Congo: return "CG";
                case Country.Roumanie: return "RO";
                case Country.Royaume_Uni: return "GB";
                case Country.Sénégal: return "SN";
                case Country.Singapour: return "SG";
                case Country.Suisse: return "CH";
                case Country.Tchad: return "TD";
                case Country.Togo: return "TG";
                case Country.Tunisie: return "TN";
                // OTHER gets a placeholder code that matches no real country, and EMPTY gets null;
                // GetCountryFromRegion skips both.
                case Country.OTHER: return "XX";
                case Country.EMPTY: return null;
                default:
                    throw new ArgumentOutOfRangeException(nameof(country), country, null);
            }
        }
	}
}
