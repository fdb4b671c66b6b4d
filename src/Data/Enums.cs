namespace Data
{
	public enum Language { English, Indonesian }

	// Unspecified comes first, so a profile without a gender reads as Unspecified.
	public enum Gender { Unspecified, Male, Female }

	// Language codes as the server and the settings write them: "en" and "id".
	public static class StringLanguageExt
	{
		public static Language ToLanguageEnum(this string code)
		{
			return code != null && code.Trim().ToLowerInvariant() == "id" ? Language.Indonesian : Language.English;
		}

		public static string ToCodeString(this Language language)
		{
			return language == Language.Indonesian ? "id" : "en";
		}
	}

	// Genders as the server and the profile editor write them: "male" and "female"; anything else is unspecified.
	public static class StringGenderExt
	{
		public static Gender ToGenderEnum(this string gender)
		{
			switch (gender == null ? null : gender.Trim().ToLowerInvariant())
			{
				case "male": return Gender.Male;
				case "female": return Gender.Female;
				default: return Gender.Unspecified;
			}
		}

		public static string ToGenderString(this Gender gender)
		{
			return gender == Gender.Male ? "male" : gender == Gender.Female ? "female" : string.Empty;
		}
	}
}
