/*
 * Keeps per-level match results in a static dictionary keyed by level ID and writes it as indented
 * JSON to Analytics.json under the persistent data path. Reset must run before AddLevelWon or
 * AddLevelLost, since both read levels without a null check. A win sets Won and appends the event
 * only when it is non-null. A loss increments RetryCount and appends the event as given. Print
 * writes nothing while the dictionary is null or empty.
 */
using System.Collections.Generic;
using System.IO;
using Game.Events;
using Game.Model;
using Newtonsoft.Json;

public class DebugBotLevelInternal
{
	public DebugBotLevelInternal()
	{
		Won = false;
		RetryCount = 0;
		Events = new List<MatchEvent>();
	}
	public bool Won { set; get; }
	public int RetryCount { set; get; }
	public List<MatchEvent> Events { get; set; }
}

public class DebugEvent
{
	static public Dictionary<int, DebugBotLevelInternal> levels;

	static public void Reset()
	{
		levels = new Dictionary<int, DebugBotLevelInternal>();
	}

	static public void Print()
	{
		if (levels != null && levels.Count > 0)
		{
			var path = UnityEngine.Application.persistentDataPath + "/Analytics.json";
            var jsonString = JsonConvert.SerializeObject(levels, Newtonsoft.Json.Formatting.Indented);
			StreamWriter writer = File.CreateText(path);
            writer.Write(jsonString);
			writer.Dispose();

			Log.d("Created %s", path);
		}
	}
	static public void AddLevelWon(int levelID, MatchEvent matchEvent)
	{
		DebugBotLevelInternal levelMetric;
		if (!levels.TryGetValue(levelID, out levelMetric))
		{
			levelMetric = new DebugBotLevelInternal();
		}
		levelMetric.Won = true;

		if (matchEvent != null)
		{
			levelMetric.Events.Add(matchEvent);
		}

		// Storing the entry back inserts a newly created entry; for an existing one it rewrites
		// the same reference.
		levels[levelID] = levelMetric;
	}


	static public void AddLevelLost(int levelID, MatchEvent matchEvent)
	{
		DebugBotLevelInternal levelMetric;
		if (!levels.TryGetValue(levelID, out levelMetric))
		{
			levelMetric = new DebugBotLevelInternal();
		}

		// Example: three losses then a win leave RetryCount at 3, Won true and four events in call
		// order.
		levelMetric.RetryCount++;
		levelMetric.Events.Add(matchEvent);

		levels[levelID] = levelMetric;
	}
}
