using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Facebook.Unity;
using System.Collections.Generic;

public class SettingsPopupContentView : MonoBehaviour
{
    public Sprite onSprite;
    public Sprite onSpriteHi;
    public Sprite offSprite;
    public Sprite offSpriteHi;


    public PopupView popupView;

    [Space(5)]
    public LocalTextMeshUGUI MusicButtonLabelLocal;
    public Button MusicButton;

    [Space(5)]
    public LocalTextMeshUGUI SoundButtonLabelLocal;
    public Button SoundButton;

    [Space(5)]
    public Button LanguageButton;

    [Space(5)]
    public CanvasGroup ConsentContainer;
    public LocalTextMeshUGUI ConsentButtonLabel;
    public Button ConsentButton;

    [Space(5)]
    public CanvasGroup FacebookContainer;
    public LocalTextMeshUGUI FacebookButtonLabelLocal;
    public Button FacebookButton;

    [Space(5)]
    public CanvasGroup GooglePlayContainer;
    public LocalTextMeshUGUI GooglePlayButtonLabel;
    public Button GooglePlayButton;


    [Space(5)]
    public Button HelpAndSupportButton;

    [Space(5)]
    public Button PrivacyPolicyButton;

    [Space(5)]
    public TextMeshProUGUI VersionLabel;
    public Button VersionButton;

    [Space(5)]
    public TextMeshProUGUI UUIDLabel;
    public Button UUIDButton;


    void Start()
    {
        VersionLabel.text = string.Format("v{0} ({1})", Native.VersionName, Native.VersionCode);
        UUIDLabel.text = GameManager.Player.UUID;

        UpdateMusicButton();
        UpdateSoundButton();
        UpdateFacebookButton();
        UpdateGooglePlayButton();

        MusicButton.onClick.AddListener(MusicButtonWasSelected);

        if (GamePrefs.MusicEnabled)
        {
            UpdateSprite(MusicButton, onSprite, onSpriteHi);
        }
        else
        {
            UpdateSprite(MusicButton, offSprite, offSpriteHi);
        }


        SoundButton.onClick.AddListener(SoundButtonWasSelected);

        if (GamePrefs.SoundEnabled)
        {
            UpdateSprite(SoundButton, onSprite, onSpriteHi);
        }
        else
        {
            UpdateSprite(SoundButton, offSprite, offSpriteHi);
        }

        if (GameManager.Player.IsUnderage)
        {
            ConsentContainer.gameObject.SetActive(false);
        }
        else
        {
            ConsentButton.onClick.AddListener(ConsentButtonWasSelected);
        }

        LanguageButton.onClick.AddListener(LanguageButtonWasSelected);

        if (GameManager.Player.IsUnderage)
        {
            FacebookContainer.gameObject.SetActive(false);
        }
        else
        {
            FacebookButton.onClick.AddListener(FacebookButtonWasSelected);
        }

        if (GameManager.Player.IsUnderage)
        {
            GooglePlayContainer.gameObject.SetActive(false);
        }
        else
        {
            GooglePlayButton.onClick.AddListener(GooglePlayButtonWasSelected);
        }

        HelpAndSupportButton.onClick.AddListener(HelpAndSupportButtonWasSelected);
        PrivacyPolicyButton.onClick.AddListener(PrivacyPolicyButtonWasSelected);

        VersionButton.onClick.AddListener(VersionButtonWasSelected);
        UUIDButton.onClick.AddListener(UUIDWasSelected);
    }

    void UpdateMusicButton()
    {
        var isOn = GamePrefs.MusicEnabled;
        MusicButtonLabelLocal.Key = isOn ? "on" : "off";
    }

    void UpdateSoundButton()
    {
        var isOn = GamePrefs.SoundEnabled;
        SoundButtonLabelLocal.Key = isOn ? "on" : "off";
    }

    void UpdateFacebookButton(bool reset = false)
    {
        if (!reset)
        {
#if UNITY_IOS || UNITY_ANDROID || UNITY_EDITOR
            bool loggedIn = Facebook.Unity.FB.IsLoggedIn;
            FacebookButtonLabelLocal.Key = loggedIn ? "disconnect" : "connect";
#endif
        }
        else
        {
            FacebookButtonLabelLocal.Key = "connect";
        }
    }

    void UpdateGooglePlayButton(bool reset = false)
    {
        if (!reset)
        {
            bool loggedIn = GameManager.Social.IsSignedIn();
            GooglePlayButtonLabel.Key = loggedIn ? "disconnect" : "connect";
        }
        else
        {
            GooglePlayButtonLabel.Key = "connect";
        }
    }

    void UpdateSprite(Button b, Sprite lo, Sprite hi)
    {
        var sprite = b.spriteState;

        sprite.pressedSprite = hi;
        b.image.sprite = lo;

        b.spriteState = sprite;
    }

    void MusicButtonWasSelected()
    {
        GamePrefs.MusicEnabled = !GamePrefs.MusicEnabled;

        if (GamePrefs.MusicEnabled)
        {
            GameManager.Sound.Play(Sound.UI_ButtonActivate);
            UpdateSprite(MusicButton, onSprite, onSpriteHi);
        }
        else
        {
            GameManager.Sound.Play(Sound.UI_ButtonDeactivate);
            UpdateSprite(MusicButton, offSprite, offSpriteHi);
        }

        GameManager.Sound.BGVolume = GamePrefs.MusicEnabled ? 1 : 0;
        
        UpdateMusicButton();
    }

    void SoundButtonWasSelected()
    {
        GamePrefs.SoundEnabled = !GamePrefs.SoundEnabled;

        if (GamePrefs.SoundEnabled)
        {
            GameManager.Sound.Play(Sound.UI_ButtonActivate);
            UpdateSprite(SoundButton, onSprite, onSpriteHi);
        }
        else
        {
            GameManager.Sound.Play(Sound.UI_ButtonDeactivate);
            UpdateSprite(SoundButton, offSprite, offSpriteHi);
        }

        GameManager.Sound.FXVolume = GamePrefs.SoundEnabled ? 1 : 0;
        
        UpdateSoundButton();
    }

    void LanguageButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);
        GameManager.Localization.ToggleLanguage();
    }

    private void ConsentButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);
        if (popupView != null)
        {
            popupView.Dismiss(false);
        }
        var player = GameManager.Player;
        var playerMgr = GameManager.PlayerManager;
        if (player == null || playerMgr == null)
        {
            return;
        }
        var consentsParam = new GdprConsentPopupParam(player.GdprConsentAdsGiven, player.GdprConsentOffersGiven, player.GdprConsentOutsideAdsGiven);
        var popupManager = GameManager.PopupManager;
        popupManager.PresentGdprConsentPopup(false, consentsParam, (consents) => {
            if (consents == null)
            {
                consents = new GdprConsentPopupParam();
            }
            if (consentsParam != consents)
            {
                player.GdprConsentAds = consents.PlayerStatusAds;
                player.GdprConsentOffers = consents.PlayerStatusOffers;
                player.GdprConsentOutsideAds = consents.PlayerStatusOutsideAds;
                playerMgr.Save();
                GdprUtils.ApplyChanges();
            }
        });
    }

    void FacebookButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);

        if (Facebook.Unity.FB.IsLoggedIn)
        {
            FB.LogOut();
            UpdateFacebookButton(true);
        }
        else // start the login process
        {
            List<string> permissions = new List<string>();
            permissions.Add("public_profile");
            permissions.Add("user_friends");
            FB.LogInWithReadPermissions(permissions, FBAuthCallback);
            UpdateFacebookButton();
        }
    }

    void GooglePlayButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);

        if (GameManager.Social.IsSignedIn())
        {
            GameManager.Social.SignOut();
            UpdateGooglePlayButton(true);
        }
        else
        {
            if (popupView != null)
            {
                popupView.Dismiss(false);
            }

            GameManager.Social.Authenticate((success) =>
            {
                if (success)
                {
                    StartCoroutine(GameManager.Get.StartResyncing(true));
                }
            });
        }
    }

    void HelpAndSupportButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);
        Magic.Wand.OpenPrivacy("http://www.studio.example/support/dragons-and-diamonds/");
    }

    void PrivacyPolicyButtonWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);
        Magic.Wand.OpenPrivacy(Config.KilooPrivacyPolicy);
    }

    void VersionButtonWasSelected()
    {
        UUIDWasSelected();
    }

    void UUIDWasSelected()
    {
        GameManager.Sound.Play(Sound.UI_ButtonDown);

        Native.Clipboard = GameManager.Player.UUID;
        GameManager.FloatingLabelManager.ShowMessage("player_id_copied".LocalizedString());
    }

    void FBAuthCallback(Facebook.Unity.ILoginResult result)
    {
        UpdateFacebookButton();
        if (Facebook.Unity.FB.IsLoggedIn)
        {
            // AccessToken class will have session details
            var aToken = Facebook.Unity.AccessToken.CurrentAccessToken;
            Log.d("Facebook AccessToken.UserId: %@", aToken.UserId);
        }
        else
        {
            Log.d("Cancelled Facebook Login");
        }
    }
}
