/*
 * Collects per-level combat statistics in static counters and per-actor dictionaries, and appends
 * a timestamped line for each event to a text file in the persistent data folder. StartGame clears
 * the totals, deletes the file once it grows past 16 MB, and writes a start line. The event
 * methods log and add to the totals, and Destroy flushes and closes the writer, which the next
 * event reopens. Dictionaries are keyed by Actor.Identifier(), and an actor's hostility decides
 * whether a value counts for heroes or for enemies.
 */
using System;
using System.IO;
using System.Collections.Generic;

using UnityEngine;

public static class CombatLog
{
    private static readonly String FileName = "/CombatLog.txt";
    /// <summary>
    /// Opened lazily in append mode by Init, and set back to null after Destroy or after a failed
    /// open.
    /// </summary>
    private static StreamWriter Stream = null;

    // Internal Data
    public static int damageDone;
    public static int healingDone;
    public static int overhealingDone;
    public static int damageTaken;
    public static int heroDeaths;
    public static int enemyDeaths;
    public static int damageWhileDead;
    public static int hits;
    public static int movesTaken;
    public static int gemsDestroyed;

    // Public Data
    public static Dictionary<int, int> heroDamageDone = new Dictionary<int, int>();
    public static Dictionary<int, int> heroDamageTaken = new Dictionary<int, int>();
    public static Dictionary<int, int> heroHealingDone = new Dictionary<int, int>();
    public static Dictionary<int, int> heroHealingTaken = new Dictionary<int, int>();
    public static Dictionary<int, int> heroDeathCount = new Dictionary<int, int>();
    public static Dictionary<int, int> enemyDamageDone = new Dictionary<int, int>();

    // Output Helper
    private static void LogWithDate(string msg)
    {
        if(Stream == null)
        {
            // The file is opened lazily; if opening fails Stream stays null and the event is not
            // written.
            Init();
            if(Stream == null) return;
        }

        // Local time in ISO 8601 form with the zone offset, used as the prefix of each line.
        String date = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssK");
        Stream.WriteLine(String.Format("{0}: {1}", date, msg));
    }

    private static void PruneLogIfRequired()
    {
        long maxFileSize = 16 * 1024 * 1024; // 16MB

        String path = Application.persistentDataPath + FileName;

        FileInfo theSourceFile = new FileInfo(path);
        if(!theSourceFile.Exists) return;

        long fileSize = theSourceFile.Length;
        // Over the limit the whole file is deleted rather than trimmed, and the next write creates
        // it again.
        if(fileSize > maxFileSize)
        {
            theSourceFile.Delete();
        }
    }

    // Methods
    static void ResetState()
    {
        // Just clear everything
        damageDone = 0;
        healingDone = 0;
        overhealingDone = 0;
        damageTaken = 0;
        heroDeaths = 0;
        enemyDeaths = 0;
        damageWhileDead = 0;
        hits = 0;
        movesTaken = 0;
        gemsDestroyed = 0;

        heroDamageDone.Clear();
        heroDamageTaken.Clear();
        heroHealingDone.Clear();
        heroHealingTaken.Clear();
        heroDeathCount.Clear();
        enemyDamageDone.Clear();
    }

    /// <summary>
    /// Adds val to the entry and creates the entry when it is missing. On an empty dictionary, key
    /// 4 with 10 gives 10, and a further 5 gives 15.
    /// </summary>
    public static void IncrementKeyBy(Dictionary<int, int> dict, int key, int val)
    {
        int orig;
        if(!dict.TryGetValue(key, out orig))
        {
            dict[key] = val;
        }
        else
        {
            dict[key] = orig + val;
        }
    }

    public static void Init()
    {
        try
        {
            String path = Application.persistentDataPath + FileName;
            // File.AppendText keeps lines from earlier sessions and creates the file if it does
            // not exist.
            Stream = File.AppendText(path);
        }
        catch(System.Exception e)
        {
            Log.LogException("Opening CombatLog", e);
            Stream = null;
        }
    }

    public static void Destroy()
    {
        try
        {
            // With no open writer the call fails and the failure is logged; Stream ends up null in
            // either case.
            Stream.Flush();
            Stream.Close();
        }
        catch(System.Exception e)
        {
            Log.LogException("Saving CombatLog", e);
        }
        Stream = null;
    }

    // Meta Game
    public static void StartGame(int level)
    {
        string msg = String.Format("Level {0} started", level);

        // Totals are cleared at every level start, so they cover one level at a time.
        ResetState();
        PruneLogIfRequired();
        LogWithDate(msg);
    }

    public static void WonGame()
    {
        string msg = String.Format("Won Game");
        LogWithDate(msg);
    }

    public static void LostGame()
    {
        string msg = String.Format("Lost Game");
        LogWithDate(msg);
    }

    public static void QuitGame()
    {
        string msg = String.Format("Quit Game");
        LogWithDate(msg);
    }

    public static void DoHit(Actor from, Actor to)
    {
        // Only hits by non-hostile actors are counted.
        if(!from.IsHostile()) hits++;
    }

    /// <summary>
    /// Counts moves only; the stone count is not used.
    /// </summary>
    public static void DoMove(int stones)
    {
        movesTaken++;
    }

    /// <summary>
    /// Counts every destroyed stone whatever its colour.
    /// </summary>
    public static void StoneDestroyed(StoneColor color)
    {
        gemsDestroyed++;
    }

    // Damage
    public static void TakeDamage(Actor target, Actor from, int damage, bool crit = false)
    {
        string msg = "{0} inflicts {1} damage to {2}";
        if(crit) msg = "{0} inflicts {1} damage to {2} (CRIT)";

        string text = string.Format(msg, from, damage, target);
        LogWithDate(text);

        // A hostile target credits the attacker as a hero; otherwise the target is charged as a
        // hero. For example, hostile actor 7 hitting actor 2 for 30 adds 30 to heroDamageTaken[2],
        // to damageTaken and to enemyDamageDone[7].
        if(target.IsHostile())
        {
            IncrementKeyBy(heroDamageDone, from.Identifier(), damage);
            damageDone += damage;
        }
        else
        {
            IncrementKeyBy(heroDamageTaken, target.Identifier(), damage);
            damageTaken += damage;
        }

        // Track if someone hits the dead
        if(from.IsDead())
        {
            damageWhileDead += damage;
        }

        // Track how much an enemy has done
        if(from.IsHostile())
        {
            IncrementKeyBy(enemyDamageDone, from.Identifier(), damage);
        }
    }
    public static void TakeHeal(Actor target, Actor from, int heal, int overheal)
    {
        string text = string.Format("{0} heals {1} for {2} (Overheal {3})",
            from, target, heal, overheal);
        LogWithDate(text);

        // Heals by hostile actors are only logged. A hero healing a hostile target still counts
        // toward heroHealingDone and the totals, but not toward heroHealingTaken.
        if(!from.IsHostile())
        {
            // PLAYER HEALED
            IncrementKeyBy(heroHealingDone, from.Identifier(), heal);

            if(!target.IsHostile())
            {
                IncrementKeyBy(heroHealingTaken, target.Identifier(), heal);
            }

            // Global Count Only Player Based
            healingDone += heal;
            overhealingDone += overheal;
        }
    }

    /// <summary>
    /// Only logs; no counter changes.
    /// </summary>
    public static void TakeImmuneDamage(Actor target, Actor from)
    {
        string msg = "{0} immune to {1}";
        string text = string.Format(msg, target, from);
        LogWithDate(text);
    }

    // Util
    public static void Died(Actor actor, Actor instigator, int overkill)
    {
        string text = string.Format("{0} killed by {1} ({2} overkill)",
            actor, instigator, overkill);
        LogWithDate(text);

        // Hostile deaths raise only the total, while hero deaths are also counted per actor.
        if(actor.IsHostile())
        {
            enemyDeaths++;
        }
        else
        {
            IncrementKeyBy(heroDeathCount, actor.Identifier(), 1);
            heroDeaths++;
        }
    }

    /// <summary>
    /// Removes the log file and reports whether one existed.
    /// </summary>
    public static bool Delete()
    {
        String path = Application.persistentDataPath + FileName;
        if(File.Exists(path))
        {
            File.Delete(path);
            return true;
        }
        return false;
    }
}
