using System;
using System.Collections.Generic;
using Utility;

// One package of the daily, finished or solo lists, read from the server's package entry.
public class PackageList
{
	public string MatchID, Name, Code, Id, Description, color, lastScore, maxQuestion, status, type, parent, dependency;
	public Uri Image;
	public bool Featured;
	public int coin, gold;
	public float multiplier;
	public List<object> Progress, Questions;
	public Dictionary<string, object> payload;

	// A package needs a code; the list's own fields (multiplier, powerups, totals) and non-objects have none.
	public bool isValid { get { return !string.IsNullOrEmpty(Code); } }

	public PackageList(Dictionary<string, object> json)
	{
		if (json == null) return;
		// "0" is the code's mark for a package without a match yet.
		MatchID = json.Field<string>("match_id") ?? "0";
		Name = json.Field<string>("name");
		Code = json.Field<string>("code");
		Id = json.Field<string>("id");
		Description = json.Field<string>("description");
		Image = json.Field<string>("image").ToUri();
		Featured = json.Field<bool>("featured");
		coin = json.Field<int>("coin");
		gold = json.Field<int>("gold");
		color = json.Field<string>("color");
		lastScore = json.Field<string>("last_score");
		maxQuestion = json.Field<string>("max_question");
		multiplier = json.Field<float>("multiplier");
		status = json.Field<string>("status");
		type = json.Field<string>("type");
		parent = json.Field<string>("parent");
		dependency = json.Field<string>("dependency");
		payload = json.Field<Dictionary<string, object>>("contents");
	}
}
