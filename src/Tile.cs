/*
 * MonoBehaviour for one board cell: it holds the board object on the cell, up to four walls and a
 * highlight sprite. Most queries read the object's BOFlags bit field. In it, Block marks a block
 * rather than a stone, the Jelly field from bit 27 holds the remaining jelly turns, and the
 * MultiplierBase field from bit 29 holds a base multiplier. The static helpers change a stone's
 * flags together with its sprites or text, and TileGenerator calls them when it creates stones.
 */
using Game;
using Game.Container;
using UnityEngine;
using DG.Tweening;

/// @brief Tile container for the BoardObject/Stone contained and its neighbouring walls
public class Tile : MonoBehaviour {

    public Sprite[]       emptySprites;

    public bool isGenerator = false;

    public IntPosition coord = IntPosition.Null;

    public BoardObject stone = null;

    public Wall[] walls = new Wall[4];

    public int x { get { return coord.x; } }

    public int y { get { return coord.y; } }

    public int MatchLevel;

    public SpriteRenderer AnimSprite{
        get{ return m_AnimSprite; }
    }

    private SpriteRenderer m_AnimSprite;
    private Sequence m_Rotation;
    private IslandAssets m_Assets;

    void Awake(){
		// Requires a child named AnimSprite with a SpriteRenderer; the bomb highlight is drawn on
		// it.
		m_AnimSprite = transform.Find("AnimSprite").gameObject.GetComponent<SpriteRenderer>();
    }

    public void SetAssets(IslandAssets assets){
        m_Assets = assets;
        // emptySprites must already have at least two slots; only the first two are replaced.
        emptySprites[0] = m_Assets.Square0Sprite;
        emptySprites[1] = m_Assets.Square1Sprite;
    }

    public void OnEnable() {
        // Saves the stone's flags each time the tile is enabled, which gives RestoreFlags a state
        // to return to.
        SaveFlags();
    }

    // point to BoardObject
    public void SaveFlags(){
        if(HasStone()){
            stone.SaveFlags();
        }
    }
    public void RestoreFlags() {
        if (HasStone()) {
            // DeClaw survives the restore: if it is set now, it is set again afterwards even when
            // the saved flags lacked it.
            bool decl = false;
            if(stone.IsFlagged(BOFlags.DeClaw)){
                decl = true;
            }
            stone.RestoreFlags();
            if (decl){
                stone.Flags |= BOFlags.DeClaw;
            }
        }
    }

    // flags
    public void SetFlags(BOFlags flags) {
        if (stone != null) {
            stone.Flags = flags;
        }
    }

    public BOFlags GetFlags() {
        if (stone != null) {
            return stone.Flags;
        }
        return (BOFlags)0;
    }

    public bool IsFlagged(BOFlags flags) {
        if (stone != null) {
            return stone.IsFlagged(flags);
        }
        return false;
    }

    // walls
    public Wall[] AddWalls(int[] wallno, IslandAssets assets){
        // The index order is top, right, bottom, left, and 0 means no wall on that side. The
        // returned array holds only the walls added by this call, while walls keeps earlier walls
        // on the sides skipped here.
        Wall[] wls = new Wall[4];
        if (wallno[0] != 0) {
            wls[0] = AddWall("WallTop", TileSide.Top, wallno[0], assets);
            walls[0] = wls[0];
        }
        if (wallno[1] != 0) {
            wls[1] = AddWall("WallRight", TileSide.Right, wallno[1], assets);
            walls[1] = wls[1];
        }
        if (wallno[2] != 0) {
            wls[2] = AddWall("WallBottom", TileSide.Bottom, wallno[2], assets);
            walls[2] = wls[2];
        }
        if (wallno[3] != 0) {
            wls[3] = AddWall("WallLeft", TileSide.Left, wallno[3], assets);
            walls[3] = wls[3];
        }
        return wls;
    }

    Wall AddWall(string name, TileSide side, int level, IslandAssets assets){
        Wall wall;
        
        Vector3 pos = this.gameObject.transform.position;
        // The wall comes from GameManager's content and is parented to this tile at the tile's
        // position.
        GameObject obj = GameManager.GetContent.GetItem("Wall");
        obj.name = name;
        obj.transform.position = pos;
        obj.transform.SetParent( this.gameObject.transform );
        wall = obj.GetComponent<Wall>();
        wall.assets = assets;
        wall.Init(side, level);

        return wall;
    }

    #region BoardObject and their extensions
    public void SelectedByBomb(){
        // The null check makes repeated calls harmless; only the first call sets the sprite and
        // starts the rotation.
        if (m_Rotation == null) {
            m_AnimSprite.sprite = GameManager.GetContent.GetSprite("selected");
            m_Rotation = AnimUtil.Rotate(m_AnimSprite.transform, 3f);
        }
    }

    public void DeselectedByBomb(){
        if (m_Rotation != null) {
            m_AnimSprite.sprite = null;
            // Kill(true) completes the tween before removing it, and clearing m_Rotation lets
            // SelectedByBomb start again.
            m_Rotation.Kill(true);
            m_Rotation = null;
        }
    }

    public bool HasStone(){
        // An object flagged Block counts as no stone, so every query built on HasStone returns
        // false for blocks.
        if(!stone){
            return false;
        }
        if ((stone.Flags & BOFlags.Block) == BOFlags.Block) {
            return false;
        }
        return true;
    }

    public bool HasBlock(){
        if (!stone) {
            return false;
        }
        return (stone.Flags & BOFlags.Block) == BOFlags.Block;
    }

    public bool HasStoneOfColor(StoneColor color){
        if (!stone) {
            return false;
        }
        if ((stone.Flags & BOFlags.Block) == BOFlags.Block) {
            return false;
        }
        // The color test checks for any overlapping bit, so a stone with several color bits
        // matches any one of them.
        if ((((Stone)stone).color & color) == StoneColor.Null){
            return false;
        }
        return true;
    }

    public StoneColor GetColor() {
        if (!HasStone()) {
            return 0;
        }
        return ((Stone)stone).color;
    }

    public bool IsSpecial(){
        if (!stone) {
            return false;
        }
        return (stone.Flags & BOFlags.Special) == BOFlags.Special;
    }

    public bool IsSelectable(){
        // Like IsSelectableAsFirst, IsSelected, CanFall and CanBeShuffled, this reads stone
        // without a check, so a stone must be present. A stone with any jelly turns left is not
        // selectable.
        return (stone.Flags & BOFlags.Selectable) == BOFlags.Selectable
            && (stone.Flags & BOFlags.Ghosted) == 0
            && ((uint)(stone.Flags & BOFlags.Jelly) >> 27) == 0;
    }

    public bool IsSelectableAsFirst() {
        return (stone.Flags & BOFlags.SelectableAsFirst) == BOFlags.SelectableAsFirst;
    }

    public bool IsOfType(BOFlags flags){
        if (!HasStone()) {
            return false;
        }
        return (stone.Flags & flags) == flags;
    }

    public SpriteRenderer GetStoneRenderer(){
        if (!HasStone()) {
            return null;
        }
        Stone st = stone as Stone;
        if (!st) {
            return null;
        }
        return st.Renderer;
    }

    public bool IsSelected(){
        // The Booster flag also counts as selected.
        return (stone.Flags & BOFlags.Selected) == BOFlags.Selected
            || (stone.Flags & BOFlags.Booster) == BOFlags.Booster;
    }

    public bool CanFall() {
        return (stone.Flags & BOFlags.CanFall) == BOFlags.CanFall;
    }

    public bool HasStoneOfType(StoneType type){
        if (!stone) {
            return false;
        }
        return stone.type == type;
    }

    public bool IsBooster(){
        if (IsSpecial()){
            Stone st = (Stone)stone;
            return (st.special.GetFlags() & BOFlags.Booster) == BOFlags.Booster;
        }
        return false;
    }

    public bool IsEmpty() {
        // A non-null object is always either a stone or a block, so this is true only when the
        // tile holds no object.
        return (!HasStone() && !HasBlock());
    }

    public bool HasFallingStoneOrBlock() {
        if (!stone) {
            return false;
        }
        if (CanFall()) {
            return true;
        }
        return false;
    }

    public bool CanBeClawed() {
        return HasStone();
    }

    public bool CanBeGhosted() {
        return HasStone();
    }

    public bool CanBeJellied() {
        return HasStone();
    }

    public bool IsClawed() {
        if (!HasStone()) {
            return false;
        }
        return ((stone.Flags & BOFlags.Clawed) == BOFlags.Clawed );
    }

    public bool IsGhosted() {
        if (!HasStone()) {
            return false;
        }
        return ((stone.Flags & BOFlags.Ghosted) == BOFlags.Ghosted );
    }

    public int JellyTurns() {
        if (!HasStone()) {
            return 0;
        }
        // The cast to uint before shifting keeps a set top bit from sign-extending. For example,
        // flags holding 2<<27 in the Jelly field give 2.
        return (int)((uint)(stone.Flags & BOFlags.Jelly) >> 27);
    }

    public bool IsStatic() {
        return IsClawed();
    }

    public uint GetMultiplier() {
        if (!stone) {
            return 0;
        }
        // A result of 0 means no bonus. Objects that cannot multiply, are clawed or have a special
        // type report 0, the same cases in which MultiplyStone refuses.
        if ((stone.Flags & BOFlags.CanMultiply) == 0) {
            return 0;
        }
        if ((stone.Flags & BOFlags.Clawed) != 0) {
            return 0;
        }
        if (stone.type.IsSpecial()) {
            return 0;
        }
        return (uint) stone.multiplier;
    }

    // setters
    public void SetSelectable(bool selectable) {
        if (stone != null) {
            if (selectable) {
                stone.Flags |= BOFlags.Selectable;
            }
            else {
                stone.Flags &= ~BOFlags.Selectable;
            }
        }
    }

    public void SetSelectableAsFirst(bool selectable) {
        if (stone != null) {
            if (selectable) {
                stone.Flags |= BOFlags.SelectableAsFirst;
            }
            else {
                stone.Flags &= ~BOFlags.SelectableAsFirst;
            }
        }
    }

    public bool CanBeShuffled(){
        // Returns true when the DoNotShuffle flag is not set.
        return (stone.Flags1 & BOFlags1.DoNotShuffle) == 0;
    }

    //--------------------
    public static bool ClawStone(Stone stone){
        Sprite spr = GameManager.GetContent.GetSprite("stone_special_claw");
        if(!stone){
            return false;
        }
        stone.Flags &= ~BOFlags.Ghosted;
        // Clawed replaces Ghosted. The claw sprite goes on the special overlay and leaves the main
        // stone sprite in place.
        stone.Flags |= BOFlags.Clawed;
        stone.SpecialRenderer.sprite = spr;
        return true;
    }

    public static bool GhostStone(Stone stone){
        Sprite spr = GameManager.GetContent.GetSprite("stone_special_ghost");
        if(!stone){
            return false;
        }
        // A ghosted stone loses both selectable flags, and its main sprite is swapped for the
        // ghost sprite.
        stone.Flags &= ~(BOFlags.Selectable | BOFlags.SelectableAsFirst);
        stone.Flags |= BOFlags.Ghosted;
        stone.Renderer.sprite = spr;
        return true;
    }

    public static bool JellyStone(Stone stone, int turns) {
        // The sprite name is built from turns, so each turn count loads its own sprite.
        string asset = string.Format("stone_special_jelly{0}", turns);
        Sprite spr = GameManager.GetContent.GetSprite(asset);
        if (!stone) {
            return false;
        }
        stone.Flags &= ~(BOFlags.Ghosted | BOFlags.Selectable | BOFlags.SelectableAsFirst);
        stone.Flags &= ~BOFlags.Jelly;
        // The old jelly bits are cleared first, then turns is written from bit 27; for example,
        // turns 2 sets 2<<27.
        stone.Flags |= (BOFlags) (turns << 27);
        stone.SpecialRenderer.sprite = spr;
        return true;
    }

    public static bool MultiplyStone(BoardObject stone, uint multiplier, bool baseLine = false) {
        if (!stone || stone.specialText == null) {
            return false;
        }
        if ((stone.Flags & BOFlags.CanMultiply) == 0) {
            return false;
        }
        if ((stone.Flags & BOFlags.Clawed) != 0) {
            return false;
        }
        if (stone.type.IsSpecial()) {
            return false;
        }

        // The stored value is the bonus above 1: multiplier 0 shows no text, and 2 shows "x3".
        multiplier = (uint) Mathf.Clamp((int)multiplier, 0, Config.MaxStoneMultiplier);
        if (baseLine) {
            // With baseLine, the value is also written into the MultiplierBase field from bit 29,
            // which ResetMultiplier later returns to.
            stone.Flags &= ~BOFlags.MultiplierBase;
            stone.Flags |= (BOFlags)(multiplier << 29);
        }

        stone.multiplier = multiplier;

        if (multiplier < 1) {
            stone.specialText.text = string.Empty;
        }
        else {
            // Any running punch on the text is completed and removed before a new one starts.
            // SetId tags the new punch with the text, so the next Kill finds it.
            DOTween.Kill(stone.specialText, true);
            stone.specialText.transform.DOPunchScale(Vector3.up*0.75f, 0.2f, vibrato:2).SetId(stone.specialText);
            stone.specialText.text = string.Format("x{0}", multiplier + 1);
        }
        return true;
    }

    public static bool ResetMultiplier(BoardObject stone, int multiplierBaseOffset = 0) {
        if (!stone || stone.specialText == null) {
            return false;
        }
        if ((stone.Flags & BOFlags.CanMultiply) == 0) {
            return false;
        }
        if ((stone.Flags & BOFlags.Clawed) != 0) {
            return false;
        }
        if (stone.type.IsSpecial()) {
            return false;
        }

        // Reads the base from bit 29. With an offset, the base is moved and clamped, then stored
        // back. For example, base 2 with offset -1 becomes 1 and shows "x2".
        uint multiplier = (uint)(stone.Flags & BOFlags.MultiplierBase) >> 29;
        if (multiplierBaseOffset != 0) {
            multiplier = (uint)Mathf.Clamp((int)multiplier + multiplierBaseOffset, 0, Config.MaxStoneMultiplier);

            stone.Flags &= ~BOFlags.MultiplierBase;
            stone.Flags |= (BOFlags)(multiplier << 29);
        }

        stone.multiplier = multiplier;

        if (multiplier < 1) {
            stone.specialText.text = string.Empty;
        }
        else {
            stone.specialText.text = string.Format("x{0}", multiplier + 1);
        }
        return true;
    }
    #endregion
}
