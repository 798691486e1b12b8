/*
 * Records which tutorial steps and introductions the player has seen, in a form Unity can
 * serialize. One-off steps are single bits in the Progress flags: the boolean properties test them
 * and the matching Set methods add them, never removing any. Hero, enemy and booster introductions
 * are lists of ids. Each Set method checks the matching Is method first, so an id is stored once.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class TutorialProgress {

	[System.Flags]
	private enum ProgressFlags : int
	{
		Null = 0,
		KeyChestIntroduced = 0x1,
		FirstItemAwarded = 0x2,
		ItemsIntroduced = 0x4,
		SpinWheelIntroduced = 0x8,
		Island2Introduced = 0x10,
		FusingIntroduced = 0x20,
		DailyLoginIntroduced = 0x40,
		FreeRefillShown = 0x80,
		MultipleEnemies = 0x100,
		HeroSwitcher = 0x200,
		DailyCardPacks = 0x400,
		ItemsRemoved = 0x800,
		RateUsIntroduced = 0x1000,
		HeroSpecialOffer = 0x2000,
		BoostersMenuIntroduced = 0x4000
	};
	
	/// <summary>
	/// Stored as its underlying int; a bit once set is never cleared by this class.
	/// </summary>
	[SerializeField]
	private ProgressFlags Progress;

	[SerializeField]
	List<int>HeroSpecials = new List<int>();
	[SerializeField]
	List<int>EnemySpecials = new List<int>();

	[SerializeField]
	List<int> BoosterIdentifiers = new List<int>();

	/// <summary>
	/// Replaces the hero and enemy lists with empty ones; booster ids are kept.
	/// </summary>
	public void InitializeSpecials() {
		HeroSpecials = new List<int> ();
		EnemySpecials = new List<int> ();
	}

	public bool IsHeroSpecialIntroduced(int heroID) {
		// Once the list holds as many ids as Config.NumberOfHeroes, every hero id counts as
		// introduced, even one not in the list.
		if (HeroSpecials.Count == Config.NumberOfHeroes) {
			return true;
		}
		return HeroSpecials.Contains (heroID);
	}

	public void SetHeroSpecialIntroduced(int heroID) {
		if (IsHeroSpecialIntroduced (heroID))
			return;
		HeroSpecials.Add (heroID);
	}

	public bool IsEnemySpecialIntroduced(int enemyID){
		// Ids above 500 share one entry, so after 742 is set, 501 reports introduced too.
		if (enemyID > 500) {
			enemyID = 500;
		}
		return EnemySpecials.Contains (enemyID);
	}

	public void SetEnemySpecialIntroduced(int enemyID){
		if (enemyID > 500) {
			enemyID = 500;
		}
		if (IsEnemySpecialIntroduced (enemyID))
			return;
		EnemySpecials.Add (enemyID);
	}

	public bool IsBoosterIntroduced(int boosterID){
		// A null list means no booster has been introduced; SetBoosterIntroduced creates it on
		// first use.
		if (BoosterIdentifiers == null) {
			return false;
		}
		return BoosterIdentifiers.Contains (boosterID);
	}

	public void SetBoosterIntroduced(int boosterID){
		if (IsBoosterIntroduced (boosterID))
			return;
		if (BoosterIdentifiers == null) {
			BoosterIdentifiers = new List<int> ();
		}
		BoosterIdentifiers.Add (boosterID);
	}

	public bool HasFinishedOnboarding(){
		// True only while PlayerManager reports IsInTutorial and more than three tutorials have
		// been played.
		return GameManager.PlayerManager.IsInTutorial() && GameManager.Player.TutsPlayed > 3;
	}

	public bool KeyChestIntroduced {
		get {
			return (Progress & ProgressFlags.KeyChestIntroduced) != 0;
		}
	}
	
	public bool FirstItemAwarded {
		get {
			return (Progress & ProgressFlags.FirstItemAwarded) != 0;
		}
	}
	
	public bool ItemsIntroduced {
		get {
			return (Progress & ProgressFlags.ItemsIntroduced) != 0;
		}
	}
	
	public bool SpinWheelIntroduced {
		get {
			return (Progress & ProgressFlags.SpinWheelIntroduced) != 0;
		}
	}
	
	public bool Island2Introduced {
		get {
			return (Progress & ProgressFlags.Island2Introduced) != 0;
		}
	}
	
	public bool FusingIntroduced {
		get {
			return (Progress & ProgressFlags.FusingIntroduced) != 0;
		}
	}
	
	public bool DailyLoginIntroduced {
		get {
			return (Progress & ProgressFlags.DailyLoginIntroduced) != 0;
		}
	}

	public bool ShowSpinWheel {
		get {
			// Completing the Config.IntroduceSpinWheel level shows the wheel even if the
			// SpinWheelIntroduced bit was never set.
			if(GameManager.PlayerManager.IsLevelCompleted(Config.IntroduceSpinWheel)){
				return true;
			}
			return (Progress & ProgressFlags.SpinWheelIntroduced) != 0;		
		}
	}

	public bool FreeRefillShown {
		get {
			return (Progress & ProgressFlags.FreeRefillShown) != 0;
		}
	}
	
	public bool MultipleEnemies {
		get {
			return (Progress & ProgressFlags.MultipleEnemies) != 0;
		}
	}
	
	public bool HeroSwitcherIntroduced {
		get {
			return (Progress & ProgressFlags.HeroSwitcher) != 0;
		}
	}
	
	public bool DailyCardPacksIntroduced {
		get {
			return (Progress & ProgressFlags.DailyCardPacks) != 0;
		}
	}

	public bool ItemsRemoved{
		get {
			return (Progress & ProgressFlags.ItemsRemoved) != 0;
		}
	}

	public bool RateUsIntroduced {
		// Always true; the bit set by SetRateUsIntroduced is not read here.
		get {
			return true;
		}
	}	

	public bool HeroSpecialOffer{
		get{
			return (Progress & ProgressFlags.HeroSpecialOffer) != 0;
		}
	}

	public bool BoostersMenuIntroduced{
		get{
			return (Progress & ProgressFlags.BoostersMenuIntroduced) != 0;
		}
	}
	
	public void SetKeyChestIntroduced() {
		Progress |= ProgressFlags.KeyChestIntroduced;
	}
	
	public void SetFirstItemAwarded() {
		Progress |= ProgressFlags.FirstItemAwarded;
	}
	
	public void SetItemsIntroduced() {
		Progress |= ProgressFlags.ItemsIntroduced;
	}
	
	public void SetSpinWheelIntroduced() {
		Progress |= ProgressFlags.SpinWheelIntroduced;
	}
	
	public void SetIsland2Introduced() {
		Progress |= ProgressFlags.Island2Introduced;
	}
	
	public void SetFusingIntroduced() {
		Progress |= ProgressFlags.FusingIntroduced;
	}
	
	public void SetDailyLoginIntroduced() {
		Progress |= ProgressFlags.DailyLoginIntroduced;
	}

	public void SetFreeRefillShown() {
		Progress |= ProgressFlags.FreeRefillShown;
	}
	
	public void SetMultipleEnemiesIntroduced() {
		Progress |= ProgressFlags.MultipleEnemies;
	}
	
	public void SetHeroSwitcherIntroduced() {
		Progress |= ProgressFlags.HeroSwitcher;
	}
	
	public void SetDailyCardPacksIntroduced() {
		Progress |= ProgressFlags.DailyCardPacks;
	}
	
	public void SetItemsRemoved() {
		Progress |= ProgressFlags.ItemsRemoved;
	}

	public void SetRateUsIntroduced() {
		Progress |= ProgressFlags.RateUsIntroduced;
	}

	public void SetHeroSpecialOfferIntroduced(){
		Progress |= ProgressFlags.HeroSpecialOffer;
	}
	
	public void SetBoostersMenuIntroduced(){
		Progress |= ProgressFlags.BoostersMenuIntroduced;
	}
}
