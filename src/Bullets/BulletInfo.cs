/*
 * Turns one row of the bullets table into typed fields. Numeric cells go through
 * DataManager.ToFloat, flag cells are true only for exactly "1", and each On* cell becomes an
 * action queue through ActionElement.Load.
 */
using System.Collections.Generic;
using Characters.Action;
using Data;

namespace Bullets
{
	/// <summary>
	/// A row of table "bullets"; the On* cells are keys of action queues ("-" = none).
	/// </summary>
	public class BulletInfo
	{
		public string Key;
		public float Speed;
		public float Radius;
		public float Time;
		public float UpdateTime;
		public float HitTimer;
		public bool IsAttach;
		public bool IsNoDamage;
		public bool IsTargetAlly;
		public bool IsSingleHit;
		public string EffKey;
		public AttributeValue Attribute;
		public List<ActionElement> OnTimeComplete;
		public List<ActionElement> OnUpdate;
		public List<ActionElement> OnHit;
		public List<ActionElement> OnTouching;
		public List<ActionElement> OnDamage;

		/// <summary>
		/// Every column is read with the indexer, so a row missing any of these columns throws
		/// KeyNotFoundException. An EffKey of "-" is stored as an empty string; any other value is
		/// kept as written.
		/// </summary>
		public BulletInfo(Dictionary<string, string> row)
		{
			Key = row["Key"];
			Speed = DataManager.ToFloat(row["Speed"]);
			Radius = DataManager.ToFloat(row["Radius"]);
			Time = DataManager.ToFloat(row["Time"]);
			UpdateTime = DataManager.ToFloat(row["UpdateTime"]);
			HitTimer = DataManager.ToFloat(row["HitTimer"]);
			IsAttach = row["IsAttach"] == "1";
			IsNoDamage = row["IsNoDamage"] == "1";
			IsTargetAlly = row["IsTargetAlly"] == "1";
			IsSingleHit = row["IsSingleHit"] == "1";
			EffKey = row["EffKey"] == "-" ? string.Empty : row["EffKey"];
			Attribute = AttributeValue.Parse(row["Attribute"], 0);
			OnTimeComplete = ActionElement.Load(row["OnTimeComplete"]);
			OnUpdate = ActionElement.Load(row["OnUpdate"]);
			OnHit = ActionElement.Load(row["OnHit"]);
			OnTouching = ActionElement.Load(row["OnTouching"]);
			OnDamage = ActionElement.Load(row["OnDamage"]);
		}
	}
}
