/*
 * Drives a Google Play sign-in toggle. ChangeStatus logs out when signed in, or starts a login
 * behind a fade overlay with the Android back button replaced by a no-op. RefreshButtonState sets
 * the label and achievements button from the sign-in state and lifts the overlay once a started
 * login has succeeded. EmergencyLogInBreak logs out and shows a failure popup whose OK or back
 * press lifts the overlay; TurnOffFade is the shared exit that hides it and clears the back
 * action.
 */
using GooglePlayGames;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.UI;

public class GooglePlayGamesButton : MonoBehaviour
{
    private float timeStamp = 0;
    private float timeStampLogIn = 0;
    private const float UpdateFrequency = 1;
    private const float TimeToLogIn = 10;
    private bool shouldCancelFade;

    [SerializeField]
    Button achievementsButton;

    [SerializeField]
    Text ButtonText;

    private void OnEnable()
    {
        timeStamp = Time.time;
        ButtonText.text = Localizer.text("LOGIN_TO_GOOGLE");
        transform.localScale = Vector3.zero;
        Debug.Log("dev--GooglePlayGamesButton--OnEnable--Hidebtn");
    }

    void Start()
    {
        
    }

    void Update()
    {
    }

    private void RefreshButtonState()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            ButtonText.text = Localizer.text("LOGOUT_FROM_GOOGLE");
            achievementsButton.gameObject.SetActive(true);
            
            if(shouldCancelFade)
            {
                TurnOffFade();
            }
        }
        else
        {
            ButtonText.text = Localizer.text("LOGIN_TO_GOOGLE");
            achievementsButton.gameObject.SetActive(false);
        }
    }

    public void ChangeStatus()
    {
        if (PlayGamesPlatform.Instance.IsAuthenticated())
        {
            SocialManager.Instance.LogoutPlayGameServices();
        }
        else
        {
            GameData.Instance.setAndroidBackButtonAction(() =>
            {
                //do nothing
            });

            FadeManager.Instance.Fade.SetActive(true);

            timeStampLogIn = Time.time;
            // Marks that this component raised the fade, so RefreshButtonState removes it only
            // after this login attempt.
            shouldCancelFade = true;
            SocialManager.Instance.LogInGooglePlayGames();
        }
    }

    private void EmergencyLogInBreak()
    {
        SocialManager.Instance.LogoutPlayGameServices();

        MenuStateManager msm = FindObjectOfType<MenuStateManager>();
        // The back action is set before the popup is shown, so a back press closes both the popup
        // and the fade.
        GameData.Instance.setAndroidBackButtonAction(() =>
        {
            TurnOffFade();
            msm.PopupScreen.ClosePopup();
        });

        msm.PopupScreen.ShowPopup(Localizer.text("GOOGLE_PLAY_FAIL_CAPTION"), Localizer.text("GOOGLE_PLAY_FAIL_MSG"),
                                    "GOOGLE_FAIL", Localizer.text("OK"), null, null, null, _ok: () =>
                                    {
                                        TurnOffFade();
                                    });
    }

    private void TurnOffFade()
    {
        shouldCancelFade = false;
        FadeManager.Instance.Fade.SetActive(false);

        // Passing null clears the no-op back handler installed for the login.
        GameData.Instance.setAndroidBackButtonAction(null);
    }
}
