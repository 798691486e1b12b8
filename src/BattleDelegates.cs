// The events that Battle raises; the quests and the battle itself subscribe to them.
public delegate void LevelCompletedAction(bool won);
public delegate void WaveCompletedAction(int wave);
public delegate void EnemyDefeatedAction(Enemy enemy);
public delegate void HeroAttackedAction(Hero hero, int damage);
public delegate void HeroDiedAction(Hero hero);
public delegate void BattleCreatedAction();
public delegate void ComboEndedAction(int count);
