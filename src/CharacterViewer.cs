/*
 * Browses Spine characters of one content category: the characters array is filled from the
 * ContentManager's items, and one SkeletonAnimation is shown at a time. Changing Selected or
 * Category rebuilds the shown character and its panel of animation buttons through
 * CreateCharacter. Arrow keys or A/D step through the list, and each button plays its animation
 * together with a matching sound. Start must run first, because it builds the GameManager and the
 * first character list.
 */
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;
using Spine.Unity;


public class CharacterViewer : MonoBehaviour
{
    public ContentManager contentManager;
    public SkeletonDataAsset[] characters;
    public GameObject animationsContainer;
    public Text characterName;
    public Text characterCategory;

    /// <summary>
    /// The spawned SkeletonAnimation on its own GameObject; CreateCharacter destroys it and makes a
    /// new one on every change.
    /// </summary>
    private SkeletonAnimation character;
    private int selected;
    ContentCategory category = ContentCategory.Heroes;
    GameManager gameManager;

    /// <summary>
    /// The setter wraps around at both ends: with 3 characters and selected 2, setting 3 gives 0,
    /// and setting -1 gives 2; setting the current index does nothing.
    /// </summary>
    public int Selected
    {
        get { return selected; }
        set
        {
            if (value == selected)
                return;

            if (value < 0)
                selected = characters.Length - 1;
            else if (value > characters.Length - 1)
                selected = 0;
            else
                selected = value;

            CreateCharacter();
        }
    }
    public ContentCategory Category
    {
        get { return category; }
        set
        {
            if (category == value)
                return;

            category = value;
            // The backing field is written directly, so CreateCharacter still runs when the old
            // index was already 0.
            selected = 0;
            GetCharacters();
            CreateCharacter();
        }
    }

    void GetCharacters()
    {
        List<GameObject> items = new List<GameObject>(contentManager.items.Where(item => item.category == Category).Select(item => item.item));
        if (Category == ContentCategory.Heroes)
        {
            // Each hero can add several skeletons, one per non-null entry in its
            // skeletonAnimations, flattened into one array.
            characters =
            (from heroGameObject in items
             from item in heroGameObject.GetComponent<Hero>().skeletonAnimations
             where item != null
             select item).ToArray();
        }
        else if (Category == ContentCategory.Enemies)
        {
            // Each enemy adds at most one skeleton; a null skeletonAnimation is skipped.
            characters =
            (from enemyGameObject in items
             select enemyGameObject.GetComponent<Enemy>().skeletonAnimation into item
             where item != null
             select item).ToArray();
        }
    }

    void Start()
    {
        // A GameManager is cloned from the content manager's object and set up here, so that
        // GameManager.Sound is usable in TriggerAnimation.
        gameManager = GameManager.Instantiate(contentManager.gameObject).GetComponent<GameManager>();
        gameManager.InitInScene();

        GetCharacters();
        CreateCharacter();
    }

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            NextCharacter();
        }

        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            PreviousCharacter();
        }
    }

    public void NextCharacter()
    {
        Selected++;
    }

    public void PreviousCharacter()
    {
        Selected--;
    }

    public void ToggleCategory()
    {
        if (Category == ContentCategory.Heroes)
            Category = ContentCategory.Enemies;
        else if (Category == ContentCategory.Enemies)
            Category = ContentCategory.Heroes;

        characterCategory.text = Category.ToString();
    }

    public void TriggerAnimation(string animation, float mixDuration = 0)
    {
        Debug.Log(character.name.Replace("SkeletonData", animation));
        // The sound key is the character's name with "SkeletonData" replaced by the animation
        // name, so "XSkeletonData" with "attack" plays "Xattack".
        GameManager.Sound.Play(character.name.Replace("SkeletonData", animation), true);
        // Holding Ctrl loops the chosen animation; otherwise it plays once with the given mix and
        // then falls back to looping idle.
        if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
        {
            character.state.SetAnimation(0, animation, true);
        }
        else
        {
            character.state.SetAnimation(0, animation, false).MixDuration = mixDuration;
            character.state.AddAnimation(0, "idle", true, 0);
            // Forces an immediate update so the new animation takes effect at once, not on the
            // next frame.
            character.Update();
        }
    }

    void CreateCharacter()
    {
        // Only one previewed character exists at a time.
        if (character)
            Destroy(character.gameObject);

        var characterData = characters[selected];
        // A null entry leaves the previous buttons and name in place.
        if (characterData == null)
            return;
        characterName.text = characterData.name;

        GameObject go = new GameObject(characterData.name);
        go.transform.position = transform.position;
        character = SkeletonAnimation.AddToGameObject(go, characterData);
        character.loop = true;
        character.timeScale = 1;
        character.AnimationName = "idle";

        Spine.SkeletonData skeletonData = characterData.GetSkeletonData(false);

        // Inactive children, the template among them, are kept; every active one is a button from
        // the previous character.
        foreach (Transform child in animationsContainer.transform)
        {
            if (child.gameObject.activeSelf)
                Destroy(child.gameObject);
        }

        // The first child is taken to be the button template, and it is turned on only while
        // cloning so that the clones start active.
        var template = animationsContainer.transform.GetChild(0).gameObject;
        template.SetActive(true);

        foreach (var animationItem in skeletonData.Animations)
        {
            var item = Instantiate(template);
            var animationName = animationItem.Name;

            // animationName is a fresh local on each pass, so each button's closure keeps its own
            // name.
            item.GetComponent<Button>().onClick.AddListener(() => TriggerAnimation(animationName));
            item.GetComponentInChildren<Text>().text = animationName;
            item.transform.SetParent(animationsContainer.transform);
            // Scale is reset after reparenting, since SetParent keeps the world transform and can
            // change the local scale.
            item.transform.localScale = Vector3.one;
        }

        template.SetActive(false);
    }
}
