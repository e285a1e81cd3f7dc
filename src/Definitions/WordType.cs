/*
 * Models a dictionary word's grammatical category (part of speech, gender, plural flag and an
 * optional verb type) and converts it to and from French abbreviation strings such as "n.f.pl.".
 * TypeHelper and GenderHelper map enum values to abbreviations and numeric ids, and their reverse
 * lookups scan every enum value. parse(string) rebuilds a value from a four-field '|' record, the
 * private parse reads dictionary abbreviations that may depend on the previous entry, and
 * ToDefString writes the abbreviation back. Fields are read-only, and equality covers all four.
 */
using System;
using Tools;

namespace Definitions {
	public class WordType {
		public static class TypeHelper {
			/// <summary>
			/// AYANT and EMPTY are the values isType(string) skips when matching abbreviation
			/// prefixes.
			/// </summary>
			public static bool isSpecial (Type type) {
				return type == Type.AYANT || type == Type.EMPTY;
			}

			/// <summary>
			/// Each Type value has its own case and a distinct string, so getFromAbbrv can invert
			/// it; a new Type value without a case would throw here, including during
			/// getFromAbbrv's scan.
			/// </summary>
			public static string getAbbrv (Type type) {
				switch (type) {
					case Type.VERB:
						return "v.";
					case Type.ADJECTIVE:
						return "adj.";
					case Type.NOUN:
						return "n.";
					case Type.ADVERB:
						return "adv.";
					case Type.LOCUTION:
						return "loc.";
					case Type.INTERJECTION:
						return "interj.";
					case Type.PREPOSITION:
						return "prép.";
					case Type.ARTICLE:
						return "art.";
					case Type.CONJONCTION:
						return "conj.";
					case Type.UNDEF_PRONOUN:
						return "pr.indéf.";
					case Type.RELATIVE_PRONOUN:
						return "pr.relat.";
					case Type.INTERROGATIVE_PRONOUN:
						return "pr.int.";
					case Type.DEMONSTRATIVE_PRONOUN:
						return "pr.dém.";
					case Type.PERSONAL_PRONOUN:
						return "pr.pers.";
					case Type.POSSESSIVE_PRONOUN:
						return "pr.poss.";
					case Type.DEMONSTRATIVE_ADJECTIVE:
						return "adj.dém.";
					case Type.UNDEFINED_ADJECTIVE:
						return "adj.indéf.";
					case Type.POSSESSIVE_ADJECTIVE:
						return "adj.poss.";
					case Type.NUMERAL_CARDINAL_ADJECTIVE:
						return "adj.num.card.";
					case Type.NUMERAL_ORDINAL_ADJECTIVE:
						return "adj.num.ord.";
					case Type.AYANT:
						return "participe présent du v. avoir.";
					case Type.EMPTY:
						return "";
					default:
						throw new ArgumentOutOfRangeException(nameof(type), type, null);
				}
			}

			/// <summary>
			/// Scans every Type value in declaration order and compares exactly, accents included;
			/// the empty string gives EMPTY. With no match it calls AssertTool.ShouldNotBeCalled
			/// and returns NOUN.
			/// </summary>
			public static Type getFromAbbrv (string s) {
				Type[] types = (Type[]) Enum.GetValues(typeof(Type));
				foreach (Type type in types) {
					if (s.Equals(getAbbrv(type))) {
						return type;
					}
				}

				AssertTool.ShouldNotBeCalled();
				return Type.NOUN;
			}
		}

		public class GenderHelper {
			/// <summary>
			/// These ids form the third field of the record read by parse(string).
			/// </summary>
			public static int getId (Gender gender) {
				switch (gender) {
					case Gender.NONE:
						return 0;
					case Gender.FEMALE:
						return 1;
					case Gender.MALE:
						return 2;
					default:
						throw new ArgumentOutOfRangeException(nameof(gender), gender, null);
				}
			}

			/// <summary>
			/// Matches the decimal text exactly, so "1" gives FEMALE while "01" matches nothing and
			/// falls back to NONE after the assertion call.
			/// </summary>
			public static Gender getFromID (string idStr) {
				Gender[] types = (Gender[]) Enum.GetValues(typeof(Gender));
				foreach (Gender type in types) {
					if (idStr.Equals(getId(type).ToString())) {
						return type;
					}
				}

				AssertTool.ShouldNotBeCalled();
				return Gender.NONE;
			}
		}

		private readonly Gender gender;
		private readonly bool isPlural;
		private readonly Type type;
		/// <summary>
		/// Set by the VerbType constructor and by parse(string); the other constructors leave it
		/// null.
		/// </summary>
		public readonly VerbType verbType;

		/// <summary>
		/// Builds a verb with no gender, in the singular.
		/// </summary>
		public WordType (VerbType verbType) : this(Type.VERB, Gender.NONE, false, verbType) { }

		private WordType (Type type_, Gender gender_) : this(type_, gender_, false, null) { }

		private WordType (Type type_, bool isPlural_) : this(type_, Gender.NONE, isPlural_, null) { }

		private WordType (Type type_, Gender gender_, bool isPlural_) : this(type_, gender_, isPlural_, null) { }

		private WordType (Type type_, Gender gender_, bool isPlural_, VerbType verbType_) {
			type = type_;
			gender = gender_;
			isPlural = isPlural_;
			verbType = verbType_;
		}

		/// <summary>
		/// Builds a value with no gender, singular, with a null verb type.
		/// </summary>
		public WordType (Type type_) : this(type_, Gender.NONE) { }

		public bool isVerb () {
			return type == Type.VERB;
		}

		public Type getType () {
			return type;
		}

		public bool isType (Type type_) {
			return type == type_;
		}

		public VerbType getVerbType () {
			return verbType;
		}

		/// <summary>
		/// True when typeStr equals some abbreviation up to and including its first '.', with AYANT
		/// and EMPTY ignored. Example: "adj." matches through ADJECTIVE and "pr." through the
		/// pronouns, but "adj.num." matches nothing.
		/// </summary>
		private static bool isType (string typeStr) {
			Type[] types = (Type[]) Enum.GetValues(typeof(Type));
			foreach (Type type in types) {
				if (TypeHelper.isSpecial(type)) {
					continue;
				}

				if (TextTool.Substring(TypeHelper.getAbbrv(type), 0, TypeHelper.getAbbrv(type).IndexOf(".", StringComparison.Ordinal) + 1).Equals(typeStr)) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Maps an abbreviation, with optional gender and plural suffixes, to a new WordType; an
		/// unknown string reaches AssertTool.ShouldNotBeCalled and returns null. The bare forms
		/// "f.", "f.pl.", "int." and "indéf." depend on a preceding entry, which the assertions
		/// require.
		/// </summary>
		private static WordType parse (string type, WordType previousWordType) {
			switch (type) {
				case "n.":
					return new WordType(Type.NOUN);
				case "n.f.":
					return new WordType(Type.NOUN, Gender.FEMALE);
				case "n.m.":
					return new WordType(Type.NOUN, Gender.MALE);
				case "n.f.pl.":
					return new WordType(Type.NOUN, Gender.FEMALE, true);
				case "n.m.pl.":
					return new WordType(Type.NOUN, Gender.MALE, true);
				case "adj.":
					return new WordType(Type.ADJECTIVE);
				case "adj.f.":
					return new WordType(Type.ADJECTIVE, Gender.FEMALE);
				case "adj.m.":
					return new WordType(Type.ADJECTIVE, Gender.MALE);
				case "adj.pl.":
					return new WordType(Type.ADJECTIVE, true);
				case "adj.f.pl.":
					return new WordType(Type.ADJECTIVE, Gender.FEMALE, true);
				case "adj.m.pl.":
					return new WordType(Type.ADJECTIVE, Gender.MALE, true);
				case "adj.dém.":
					return new WordType(Type.DEMONSTRATIVE_ADJECTIVE);
				case "adj.indéf.":
					return new WordType(Type.UNDEFINED_ADJECTIVE);
				case "adj.poss.":
					return new WordType(Type.POSSESSIVE_ADJECTIVE);
				case "adj.num.card.":
					return new WordType(Type.NUMERAL_CARDINAL_ADJECTIVE);
				case "adj.num.ord.":
					return new WordType(Type.NUMERAL_ORDINAL_ADJECTIVE);
				case "adv.":
					return new WordType(Type.ADVERB);
				case "loc.":
					return new WordType(Type.LOCUTION);
				case "interj.":
					return new WordType(Type.INTERJECTION);
				case "prép.":
					return new WordType(Type.PREPOSITION);
				case "art.":
					return new WordType(Type.ARTICLE);
				case "pr.indéf.":
					return new WordType(Type.UNDEF_PRONOUN);
				case "pr.indéf.pl.":
					return new WordType(Type.UNDEF_PRONOUN, true);
				case "pr.relat.":
					return new WordType(Type.RELATIVE_PRONOUN);
				case "pr.int.":
					return new WordType(Type.INTERROGATIVE_PRONOUN);
				case "pr.dém.":
					return new WordType(Type.DEMONSTRATIVE_PRONOUN);
				case "pr.pers.":
					return new WordType(Type.PERSONAL_PRONOUN);
				case "pr.poss.":
					return new WordType(Type.POSSESSIVE_PRONOUN);
				case "conj.":
					return new WordType(Type.CONJONCTION);
				case "f.":
					//previous word type should be a noun
					AssertTool.AssertIsTrue(previousWordType != null && previousWordType.type == Type.NOUN && !previousWordType.isPlural);
					return new WordType(Type.NOUN, Gender.FEMALE);
				case "f.pl.":
					//previous word type should be a plural noun
					AssertTool.AssertIsTrue(previousWordType != null && previousWordType.type == Type.NOUN && previousWordType.isPlural);
					return new WordType(Type.NOUN, Gender.FEMALE, true);
				case "int.":
					AssertTool.AssertIsTrue(previousWordType != null);
					return new WordType(Type.INTERROGATIVE_PRONOUN);
				case "indéf.":
					AssertTool.AssertIsTrue(previousWordType != null);
					return new WordType(Type.UNDEF_PRONOUN);
			}

			AssertTool.ShouldNotBeCalled();
			return null;
		}

		/// <summary>
		/// This is the length of "adj.num.card.", 13 characters.
		/// </summary>
		private static int maxTypeLength () {
			return "adj.num.card.".Length;
		}

		/// <summary>
		/// False for verbs, adverbs, interjections, prepositions, articles, conjunctions,
		/// possessive adjectives and personal pronouns; true for every other Type, AYANT and EMPTY
		/// included.
		/// </summary>
		private bool canBePluralized () {
			return type != Type.VERB && type != Type.ADVERB && type != Type.INTERJECTION && type != Type.PREPOSITION && type != Type.ARTICLE && type != Type.CONJONCTION && type != Type.POSSESSIVE_ADJECTIVE && type != Type.PERSONAL_PRONOUN;
		}

		/// <summary>
		/// Reads type|verbType|genderId|plural and asserts there are four fields. The type goes
		/// through getFromAbbrv, the gender through getFromID, and plural holds only when the last
		/// field is exactly "1". Example: fields "n.", a verb field, "1" and "1" give a feminine
		/// plural noun.
		/// </summary>
		public static WordType parse (string s) {
			string[] fields = s.Split('|');
			AssertTool.AssertIsTrue(fields.Length == 4);
			Type type_ = TypeHelper.getFromAbbrv(fields[0]);
			VerbType verbType_ = VerbType.parse(fields[1]);
			Gender gender_ = GenderHelper.getFromID(fields[2]);
			bool isPlural_ = fields[3].Equals("1");

			return new WordType(type_, gender_, isPlural_, verbType_);
		}

		/// <summary>
		/// Compares plural flag, verb type (through its own Equals, with two nulls equal), type and
		/// gender.
		/// </summary>
		public override bool Equals (object o) {
			if (this == o) {
				return true;
			}

			if (!(o is WordType that)) {
				return false;
			}

			if (isPlural != that.isPlural) {
				return false;
			}

			if (verbType != null ? !verbType.Equals(that.verbType) : that.verbType != null) {
				return false;
			}

			if (type != that.type) {
				return false;
			}

			return gender == that.gender;
		}

		/// <summary>
		/// Combines the same four fields as Equals by multiplying by 31 at each step, so equal
		/// values hash alike; a null verbType adds 0.
		/// </summary>
		public override int GetHashCode () {
			int result = (isPlural ? 1 : 0);
			result = 31 * result + (verbType != null ? verbType.GetHashCode() : 0);
			result = 31 * result + type.GetHashCode();
			result = 31 * result + gender.GetHashCode();
			return result;
		}

		/// <summary>
		/// A non-null verbType supplies the whole string. Otherwise the result is the abbreviation,
		/// then "m." or "f.", then "pl.": a feminine plural noun gives "n.f.pl.", which the private
		/// parse reads back.
		/// </summary>
		public string ToDefString () {
			if (verbType != null) {
				return verbType.ToDefString();
			}

			string genderStr = gender == Gender.MALE ? "m." : gender == Gender.FEMALE ? "f." : "";
			string pluralStr = (isPlural ? "pl." : "");
			return TypeHelper.getAbbrv(type) + genderStr + pluralStr;
		}

		/// <summary>
		/// getFromAbbrv and isType scan these values in declaration order.
		/// </summary>
		public enum Type {
			VERB,
			ADJECTIVE,
			NOUN,
			ADVERB,
			LOCUTION,
			INTERJECTION,
			PREPOSITION,
			ARTICLE,
			CONJONCTION,
			UNDEF_PRONOUN,
			RELATIVE_PRONOUN,
			INTERROGATIVE_PRONOUN,
			DEMONSTRATIVE_PRONOUN,
			PERSONAL_PRONOUN,
			POSSESSIVE_PRONOUN,
			DEMONSTRATIVE_ADJECTIVE,
			UNDEFINED_ADJECTIVE,
			POSSESSIVE_ADJECTIVE,
			NUMERAL_CARDINAL_ADJECTIVE,
			NUMERAL_ORDINAL_ADJECTIVE,
			AYANT,
			EMPTY
		}

		/// <summary>
		/// GenderHelper.getId maps these to 0, 1 and 2 explicitly, so reordering the enum does not
		/// change stored ids.
		/// </summary>
		public enum Gender {
			NONE,
			FEMALE,
			MALE
		}
	}
}
