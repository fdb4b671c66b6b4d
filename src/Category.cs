/*
 * Builds one category from a decoded JSON dictionary, reading each value by its key through Field
 * and turning the image string into a Uri with ToUri.
 */
using System;
using System.Collections.Generic;
using Utility;

// One category of the versus category list.
public class Category
{
	public string Id, Name, Code, Description;
	public Uri Image;
	public bool Featured;

	public Category(Dictionary<string, object> json)
	{
		Id = json.Field<string>("id");
		Name = json.Field<string>("name");
		Code = json.Field<string>("code");
		Description = json.Field<string>("description");
		Image = json.Field<string>("image").ToUri();
		Featured = json.Field<bool>("featured");
	}
}
