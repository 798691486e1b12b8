/*
 * Tracks a team's level and experience against Config.TeamLevels, where entry Level-1 describes
 * the current level and entry Level the next one; a new team starts at level 1.
 */
using System;
using UnityEngine;

namespace Game.Model
{
	[Serializable]
	public class Team : IDeserializable
	{
		public string TeamName { get; internal set; }
		public HeroEquip[] MemberHeroes { get; internal set; }
		public int Level { get; internal set; }
		public int ExperiencePoints { get; internal set; }
		public Config.TeamLevel CurrentLevel { get { return Config.TeamLevels[this.Level - 1]; } }
		/// <summary>
		/// Valid only while HasNextLevel holds; at the top level, Level equals the table length and
		/// this index is past the end.
		/// </summary>
		public Config.TeamLevel NextLevel { get { return Config.TeamLevels[this.Level]; } }
		public bool HasNextLevel	{ get => Level < Config.TeamLevels.Length; }
		public bool CanBeLeveledUp  { get => HasNextLevel && !(ExperiencePoints < NextLevel.experience); }

		public float ProgressToNextLevel
		{
			get
			{
				if(HasNextLevel) return (float)ExperiencePoints / NextLevel.experience;
				// -1 marks the top level, where no next threshold exists.
				return -1;
			}
		}
		public float LastDamageMultiplier { get { return Mathf.Max(GetDamageMultiplier(this.Level - 1), 1); } }
		public float DamageMultiplier { get { return GetDamageMultiplier(this.Level); } }

		public Team(string teamName)
		{
			this.TeamName = teamName;
			this.MemberHeroes = new HeroEquip[0];
			this.Level = 1;
			this.ExperiencePoints = 0;
		}

		public void PostDeserialize(Model model)
		{
			if(MemberHeroes != null)
				for(var i = 0; i < MemberHeroes.Length; i++)
					MemberHeroes[i].PostDeserialize(model);
		}

		public bool GrantExperience(int experience)
		{
			// Levels up at most once per call and keeps the surplus: need 100, have 90, grant 50
			// gives 140, then a level-up with 40 left.
			this.ExperiencePoints += experience;

			if(CanBeLeveledUp)
			{
				this.ExperiencePoints -= NextLevel.experience;
				this.Level++;

				return true;
			}

			return false;
		}

		private float GetDamageMultiplier(int level)
		{
			// Level 3 with multiplier 0.1 gives 1.2.
			return 1 + ((level - 1) * Config.LevelUpMultiplier);
		}
	}
}
