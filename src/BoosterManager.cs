/*
 * Manages the player's boosters for a level: it builds the available list from configuration,
 * tracks which boosters are switched on, and spends them through the player manager. While a win
 * streak is running, it schedules booster stones to appear at chosen stone-request counts and
 * hands out their prefab names as the board asks for stones. It can also place a booster stone
 * directly on the board and throw it in with an animation. The win-streak section reads and resets
 * streak level and timing and controls when the streak popup appears. The order of calls matters:
 * GenerateBoosterStoneProductionIndexes must run before the stone-request methods, and
 * CanSpawnBoosterOnBoard must run before SpawnBoosterOnBoard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Container;
using Game.Model;
using Game;
using Game.Utils;
using UnityEngine;
using Random = System.Random;
using Object = UnityEngine.Object;

using DG.Tweening;

public class BoosterManager : MonoBehaviour
{
    public class EventBoosterSpawnedOnBoard : UnityEngine.Events.UnityEvent <int> {}

    public List<Game.Model.Booster> AvailableBoosters;
    public List<Game.Model.Booster> ActiveBoosters;

    /// <summary>
    /// Maps a stone-request count to the prefab name of the booster stone to produce at that count.
    /// It stays null until GenerateBoosterStoneProductionIndexes runs with a streak and at least
    /// one active booster.
    /// </summary>
    private Dictionary<int, string> boosterStoneGenerationIndexes;
    /// <summary>
    /// Counts the stone requests made since the indexes were generated. It is compared against the
    /// keys of boosterStoneGenerationIndexes.
    /// </summary>
    private int requestedBoosterStoneGeneration;
    
    Dictionary <StoneType, Game.Model.BoosterDefinition> boosterDefs = new Dictionary <StoneType, Game.Model.BoosterDefinition>();
    Dictionary <int, StoneType>      boosterStoneTypes = new Dictionary <int, StoneType>();
    
    private bool lazyInitialized;
    private bool winStreakPopupShown;
    
    /// <summary>
    /// Tiles found by CanSpawnBoosterOnBoard that can receive a booster stone, or null when none
    /// were found. SpawnBoosterOnBoard passes this list to the board.
    /// </summary>
    public List <Tile> possibleBoosterLocations;

    public EventBoosterSpawnedOnBoard eventBoosterSpawnedOnBoard = new EventBoosterSpawnedOnBoard();

    private void Awake()
    {
        Initialize();
        winStreakPopupShown = false;
    }
    
    void OnEnable()
    {
    }
    
    void OnDisable()
    {
    }

    private void Initialize()
    {
        if (lazyInitialized == false)
        {
            // A Booster is added for every configured id, even when its definition is null. The
            // two lookup maps are filled only when the definition's stone prefab loads. Two
            // boosters with the same stone type or identifier would make Dictionary.Add throw.
            for (var i = 0; i < Config.ActiveBoosters.Length; i++)
            {
                var def = GameManager.Get.BoosterWithID(Config.ActiveBoosters[i]);
                AvailableBoosters.Add(new Booster(def));
                
                if( def != null )
                {
                    var stonePrefab = GameManager.GetContent.GetPrefab<Stone>( def.stonePrefab );

                    if( stonePrefab )
                    {
                        boosterDefs.Add( stonePrefab.type,  def );
                        boosterStoneTypes.Add( def.Identifier, stonePrefab.type );
                    }
                }
            }

            lazyInitialized = true;
        }
    }

    public int PlayerBoosterCount(int boosterId)
    {
        return GameManager.PlayerManager.PlayerBoosterCount(boosterId);
    }

    public bool PlayerFreeBoosterForCurrentGameLevel(int boosterId)
    {
        bool ws = GameManager.BoosterManager.IsWSBonusActiveForCurrentGameLevel();

        if ( ws == false )
        {
            return false;
        }

        var wsLevel = GameManager.BoosterManager.WinStreakLevel();
        // The streak level is 1-based. For example, level 2 reads WinStreakFreeBoosters[1], the id
        // array for that level. Levels outside the array give no free boosters.
        var freeBoostersForCurrentWSLevel = wsLevel > 0 && wsLevel <= Config.WinStreakFreeBoosters.Length
            ? Config.WinStreakFreeBoosters[wsLevel - 1]
            : null;

        bool freeBoosterForCurrentWSLevel = freeBoostersForCurrentWSLevel != null
            ? Array.IndexOf(freeBoostersForCurrentWSLevel, boosterId) >= 0
            : false;

        return freeBoosterForCurrentWSLevel;
    }

    public Booster[] GetBoostersForLevel()
    {
        // WinStreakLevel is capped at AvailableBoosters.Count, so the loop stays in range. The
        // result is the first N available boosters, where N is the streak level.
        int level = WinStreakLevel();
        var boosters = new Booster[level];
        for(int i=0; i < level; i ++) {
            boosters[i] =  AvailableBoosters[i];
        }

        return boosters;
    }

    public void ActivateBooster(int boosterId, bool free = false)
    {        
        // A booster is activated only if it exists, is not already active, and the player owns at
        // least one, unless free is set.
        Booster booster = AvailableBoosters.Find(x => x.BoosterIdentifier == boosterId);
        
        if (booster != null && !ActiveBoosters.Contains(booster))
        {
            if(PlayerBoosterCount(boosterId) > 0 || free)
            {
                ActiveBoosters.Add(booster);
            }
        }
    }
    
    public void DeActivateBooster(int boosterId)
    {
        Booster booster = AvailableBoosters.Find(x => x.BoosterIdentifier == boosterId);
        
        if(booster != null && ActiveBoosters.Contains(booster))
        {
            ActiveBoosters.Remove(booster);
        }
    }

    public void ClearActiveBoosters()
    {
        ActiveBoosters.Clear();
    }

    public void ConsumeActiveBoosters()
    {
        // The ids are copied before the list is cleared, so the player manager receives every
        // booster that was active.
        int i=0;
        int[] ids = new int[ActiveBoosters.Count];
        foreach (var booster in ActiveBoosters)
        {
            ids[i++] = booster.BoosterIdentifier;
        }

        ActiveBoosters.Clear();
        
        GameManager.PlayerManager.ConsumeBoosters(ids);
    }

    public void GenerateBoosterStoneProductionIndexes()
    {
        // For each active booster i, an index is chosen within that booster's configured min/max
        // range. A booster with no free index (-1) is skipped. The counter then restarts from 0.
        if (HasWinStreak() && ActiveBoosters.Count > 0)
        {
            boosterStoneGenerationIndexes = new Dictionary<int, string>();
            for (int i = 0; i < ActiveBoosters.Count ; i++)
            {
                var boosterIndex = GetFreeGenerationIndex(Config.BoosterMinTileGeneratorIndex[i],
                    Config.BoosterMaxTileGeneratorIndex[i], Config.BoosterMinSpaceBetweenTileGeneration);
                if (boosterIndex > -1)
                {
                    boosterStoneGenerationIndexes.Add(boosterIndex, ActiveBoosters[i].Definition.stonePrefab);
                }
                Debug.LogWarning($"BoosterManager: Generated booster ({ActiveBoosters[i].Definition.name}) " +
                                 $"at index {boosterIndex}");
            }

            requestedBoosterStoneGeneration = 0;
        }
    }

    /// <summary>
    /// Chooses an index at random from [minIndex, maxIndex] that is at least minSpace away from
    /// every index already chosen. Example: min 2, max 5, space 1, existing key 3. Index 2 is next
    /// to 3, index 3 is taken and index 4 is next to 3, so only 5 is left. The method returns -1
    /// when nothing fits, so a chosen index is never already a key.
    /// </summary>
    private int GetFreeGenerationIndex(int minIndex, int maxIndex, int minSpace)
    {
        int boosterIndex = -1;
        List<int> possibleIndexes = new List<int>();
        for (int i = minIndex; i < (maxIndex + 1); i++)
        {
            bool free = !boosterStoneGenerationIndexes.Keys.Contains(i);
            for (int j = 1; j <= minSpace; j++)
            {
                free = free && !boosterStoneGenerationIndexes.Keys.Contains(i - j) && !boosterStoneGenerationIndexes.Keys.Contains(i + j);
            }

            if (free)
            {
                possibleIndexes.Add(i);
            }
        }

        if (possibleIndexes.Count > 0)
        {
            boosterIndex = possibleIndexes[MersenneTwister.generate_uniformi(0, possibleIndexes.Count - 1)];
        }
        
        return boosterIndex;
    }

    public bool ShouldProduceABoosterStone()
    {
        if (HasWinStreak() && boosterStoneGenerationIndexes != null)
        {
            return boosterStoneGenerationIndexes.Keys.Contains(requestedBoosterStoneGeneration);
        }
        return false;
    }

    /// <summary>
    /// The counter stops growing once it passes the current streak level's maximum index. It can
    /// reach that maximum plus one, which is beyond every scheduled key. This needs
    /// WinStreakLevel() to be at least 1.
    /// </summary>
    public void IncrementBoosterStoneRequest()
    {
        if (HasWinStreak() && requestedBoosterStoneGeneration <= Config.BoosterMaxTileGeneratorIndex[WinStreakLevel() - 1])
        {
            requestedBoosterStoneGeneration++;
        }
    }

    public string GetRandomActiveBoosterStone()
    {
        // If the dictionary exists but has no entry for the current count, TryGetValue sets
        // requestedStone to null. The empty string is returned only when no streak or no schedule
        // exists.
        string requestedStone = string.Empty;

        if (HasWinStreak() && boosterStoneGenerationIndexes != null)
        {
            boosterStoneGenerationIndexes.TryGetValue(requestedBoosterStoneGeneration, out requestedStone);
        }
        return requestedStone;
    }
    
    public BoosterDefinition GetBoosterDefinition(int boosterId)
    {
        return GameManager.Get.BoosterWithID( boosterId );
    }
    
    public BoosterDefinition GetBoosterDefinition(StoneType stoneType)
    {
        BoosterDefinition def;
        
        if (boosterDefs.TryGetValue( stoneType, out def ) == false)
        {
            return null;
        }
        
        return def;
    }

    public string GetBoosterStoneAssetName(StoneType stoneType)
    {
        var def = GetBoosterDefinition(stoneType);

        return def != null ? def.stonePrefab : string.Empty;
    }
    
    public int GetBoosterIdentifier(StoneType stoneType)
    {
        var def = GetBoosterDefinition(stoneType);

        return def != null ? def.Identifier : -1;
    }

    public StoneType GetBoosterStoneType(int boosterId)
    {
        // StoneType.Empty is returned both when the id has no definition and when its prefab never
        // loaded in Initialize.
        var def = GetBoosterDefinition(boosterId);
        
        if (def == null)
        {
            return StoneType.Empty;
        }
        StoneType stoneType;
        
        if (boosterStoneTypes.TryGetValue( boosterId, out stoneType) == false)
        {
            return StoneType.Empty;
        }
        
        return stoneType;
    }
    
    public bool CanSpawnBoosterOnBoard(int boosterId)
    {
        Board board = GameManager.Board;
        if (!board)
        {
            return false;
        }
        
        StoneType stoneType = GetBoosterStoneType(boosterId);
        bool isBooster = stoneType.IsBooster();
        if (!isBooster)
        {
            return false;
        }

        // The gem count must be strictly greater than the minimum selection.
        bool hasEnoughGems = (board.CurrentlyFreeNormalGems() > board.minimumSelection);
        // Groups of two or more are used to look for locations. The board's own minimum selection
        // is used only to check whether any playable match exists.
        var boardMatchLists = board.FindMatchLists(board.Tiles, 2);
        var matchLists = board.FindMatchLists(board.Tiles, board.minimumSelection);
        bool hasMatches = !(matchLists.Count < 1);
        
        List<Tile> possibleLocations = new List<Tile>();
        int total = 0;
        foreach (var matchList in boardMatchLists)
        {
            total += matchList.Length();
            for (int i = 0; i < matchList.Length(); i++)
            {
                // Collects each neighbouring tile that holds a selectable, non-special stone, once
                // per tile. The callback returns true, which here always lets the iteration go on.
                board.IterateSurroundingAvailableTilesWithWalls(matchList.At(i), boardMatchLists, 
                    (Tile t, TileDirection direction) => {
                        if (t.HasStone()
                            && t.IsSelectable()
                            && !t.IsSpecial()
                            && !possibleLocations.Contains(t)) {
                                possibleLocations.Add(t);
                               
                        }
                        return true;
                    }, false
                );

            }
        }

        // The locations are stored for the next SpawnBoosterOnBoard call, so that call uses the
        // board as it was checked here.
        if (possibleLocations.Count > 0)
        {
            possibleBoosterLocations = possibleLocations;
        }
        else
        {
            possibleBoosterLocations = null;
        }
        
        // Spawning is allowed if a location was found, or if the board has enough gems and at
        // least one match.
        bool result = (possibleLocations.Count > 0) || (hasEnoughGems && hasMatches);

        return result;
    }

    public bool SpawnBoosterOnBoard( Vector2 from, int boosterId, bool free = false )
    {
        Board board = GameManager.Board;
        if (!board)
        {
            return false;
        }

        StoneType stoneType = GetBoosterStoneType(boosterId);
        bool isBooster = stoneType.IsBooster();
        if (!isBooster)
        {
            return false;
        }

        board.StopHintAnimation();

        // possibleBoosterLocations may be null if no locations were found by the last check.
        ThrowStone( board.CreateSpecialStone( stoneType, StoneColor.Null, null, possibleBoosterLocations), from );
        
        eventBoosterSpawnedOnBoard.Invoke( boosterId );

        return true;
    }

    protected void ThrowStone( BoardObject stone, Vector2 from )
    {
        if (!stone)
        {
            return;
        }

        // Once the throw tween ends, the callback plays a ring animation on the tile the stone
        // landed on and plays the landing sound.
        stone.Throw( from, 0.0f ).AppendCallback( () => 
        {
            Tile tile = (Tile)stone.tile.Target;
            AnimUtil.PlayRingAnimation( tile.AnimSprite );

            GameManager.Sound.Play(Sound.Game_StoneSpecialLand, true);
        } );
    }

    #region Win Streak

    protected bool IsBoosterEnabledForGameLevel(int gameLevelID)
    {
        return IsWSIncrementEnabledForGameLevel( gameLevelID );
    }

    public bool IsBoosterEnabledForLastGameLevel()
    {
        Level lastEnabledLevel = GameManager.PlayerManager.LastLevel();

        return lastEnabledLevel != null && IsBoosterEnabledForGameLevel( lastEnabledLevel.ID );
    }

    public void IncreaseWinStreakLevel()
    {
        int currentLevel = WinStreakLevel();
        GameManager.PlayerManager.LevelUpWinStreak();
        // If levelling up did not change the capped level, for example because it is already at
        // the number of available boosters, the popup is marked as shown so it does not appear
        // again.
        winStreakPopupShown = currentLevel == WinStreakLevel();
    }

    public int WinStreakLevel()
    {
        // The level is capped by the number of available boosters, so it can index
        // AvailableBoosters and the per-level config arrays.
        return Math.Min( GameManager.Player.WinStreakLevel, AvailableBoosters.Count ); 
    }

    // WS COUNT FROM LEVEL 1
    public bool HasWinStreak()
    {
        // Uses the player manager's streak level, not the capped WinStreakLevel.
        return GameManager.PlayerManager.WinStreakLevel() > 0;
    }
    
    public void UpdateTimeWinStreak()
    {
        if ( HasWinStreak() && WinStreakExpired() )
        {
            ResetWinStreak();
        }
    }
    
    public int WinStreakExpirationInSeconds()
    {
        if ( HasWinStreak() == false )
        {
            return 0;
        }

        return GameManager.Player.WinStreakExpireTime.SecondsTill();
    }
    
    public bool WinStreakExpired()
    {
        // The streak counts as expired when either time is invalid, when the start time has not
        // yet passed, or when the expire time has passed.
        if ( GameManager.Player.WinStreakStartTime.IsValid() == false ||
             GameManager.Player.WinStreakExpireTime.IsValid() == false )
        {
            return true;
        }

        return GameManager.Player.WinStreakStartTime.IsExpired() == false || 
                GameManager.Player.WinStreakExpireTime.IsExpired();
    }

    public bool IsWSBonusActiveForGameLevel(int gameLevelID)
    {
        // The bonus applies only to levels the player has not yet completed.
        bool active = !GameManager.PlayerManager.IsLevelCompleted(gameLevelID);
        return active && HasWinStreak();
    }
    
    public bool IsWSBonusActiveForCurrentGameLevel()
    {
        return IsValidCurrentGameLevel() ? IsWSBonusActiveForGameLevel(GameManager.CurrentLevel.ID) : false;
    }

    public bool IsWSIncrementEnabledForGameLevel(int gameLevelID)
    {
        return gameLevelID >= Config.EnableWinStreakMinGameLevelID;
    }
    
    public bool IsWSMapButtonEnabledForGameLevel(int gameLevelID)
    {
        return IsWSIncrementEnabledForGameLevel( gameLevelID );
    }

    public bool IsWSMapButtonEnabledForLastGameLevel()
    {
        Level lastEnabledLevel = GameManager.PlayerManager.LastLevel();

        return lastEnabledLevel != null && IsWSMapButtonEnabledForGameLevel( lastEnabledLevel.ID );
    }

    public float WSBonusGoldMultiplier()
    {
        if (IsWSBonusActiveForCurrentGameLevel() == false)
        {
            return 1.0f;
        }

        int wsLevel = WinStreakLevel();
        // A level outside the checked range gives a multiplier of 1.
        return wsLevel > 0 && wsLevel <= Config.WinStreakFreeBoosters.Length ? Config.WinStreakGoldMultiplier[wsLevel - 1] : 1.0f;
    }

    public void OfferWinStreakBoosters()
    {
        // This needs WinStreakLevel() to be at least 1. It offers the free-booster id array for
        // that level.
        GameManager.PlayerManager.OfferBooster(Config.WinStreakFreeBoosters[WinStreakLevel()-1]);
    }

    public void ResetWinStreak()
    {
        GameManager.PlayerManager.ResetWinStreak();
        winStreakPopupShown = false;
    }

    public void PresentWinStreakPopup()
    {
        if (HasWinStreak() && !WinStreakExpired() && !winStreakPopupShown)
        {
            // The popup is requested after a 0.5 delay. The flag is set at once, so calls made
            // before the popup opens do not queue it again.
            Utils.DispatchAfter0(this, () => {
                GameManager.PopupManager.PresentWinStreakPopup();
            }, 0.5f);
            winStreakPopupShown = true;
        }
    }
    
    #endregion
    
    protected bool IsValidCurrentGameLevel()
	{
		return GameManager.LevelState != null && GameManager.CurrentLevel != null;
	}
}
