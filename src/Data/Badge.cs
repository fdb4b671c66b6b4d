/*
 * Builds one badge from a decoded JSON dictionary, reading each value by its key through Field.
 * The language string goes through ToLanguageEnum and the image string through ToUri; the four
 * numbers are stored exactly as given.
 */
using System;
using System.Collections.Generic;
using Utility;

namespace Data
{
	// A player's fandom badge in one category; Id is the category's id.
	public class Badge
	{
		public string Id, Code, Name, Description;
		public Language Language;
		public Uri Image;
		public int Exp, Min, Max, Level;

		public Badge(Dictionary<string, object> json)
		{
			Id = json.Field<string>("id");
			Code = json.Field<string>("code");
			Name = json.Field<string>("name");
			Description = json.Field<string>("description");
			Language = json.Field<string>("lang").ToLanguageEnum();
			Image = json.Field<string>("image").ToUri();
			Exp = json.Field<int>("exp");
			Min = json.Field<int>("min");
			Max = json.Field<int>("max");
			Level = json.Field<int>("level");
		}
	}
}
