/*
 * Shows a full-screen Heyzap ad at most once per `timer` seconds and keeps that countdown across
 * launches in PlayerPrefs. Awake starts the SDK, fetches a video, restores the interval and the
 * remaining time, and turns them into an absolute `showTime` on the `Time.time` clock.
 * ShowInterstitial acts only once that moment has passed, then schedules the next one and saves.
 * RewardedVideo shows the reward button only when a video is ready, and SendReward plays it and
 * sends GetReward to this GameObject.
 */
using Heyzap;
using System.Collections;
using UnityEngine;
[System.Serializable]
public class AdManager : MonoBehaviour
{

    public GameObject holderUI;
    public GameObject rewardButton;

    /// <summary>
    /// Seconds between ads; the default is replaced by the saved "adTimer" value in Awake.
    /// </summary>
    public float timer = 600f;

    [HideInInspector]
    public float showTime;



    public virtual void Awake()
    {
        HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);
        HZVideoAd.Fetch();

        var remainTime = 0f;

        if (PlayerPrefs.HasKey("adTimer"))
            timer = PlayerPrefs.GetFloat("adTimer");


        // Without a saved remainder the full interval applies; with remainingAdTime 120 saved and
        // Time.time at 5, showTime becomes 125.
        if (PlayerPrefs.HasKey("remainingAdTime"))
            remainTime = PlayerPrefs.GetFloat("remainingAdTime");
        else
            remainTime = timer;

        showTime = Time.time + remainTime;

        // Shows an ad at launch only when the saved remainder was negative, meaning the countdown
        // had already run out.
        ShowInterstitial();
    }

    public virtual void ShowInterstitial()
    {
        if (showTime < Time.time)
        {
            // Prefers a loaded video and falls back to an interstitial.
            if (HZVideoAd.IsAvailable())
                HZVideoAd.Show();
            else
                HZInterstitialAd.Show();

            HZVideoAd.Fetch();

            showTime = Time.time + timer;

            // Saving at once keeps the restarted countdown if the app is killed before a pause or
            // quit.
            StartCoroutine(SaveAdTime());

            Debug.Log("Interstitial");
        }
    }

    public virtual void RewardedVideo()
    {
        // holderUI may be left unassigned, but rewardButton is used without a check.
        if (holderUI)
            holderUI.SetActive(true);
        if (HZVideoAd.IsAvailable())
            rewardButton.SetActive(true);
        else
            rewardButton.SetActive(false);

    }

    public virtual void SendReward()
    {
        HZVideoAd.Show();
        HZVideoAd.Fetch();
        // The reward is sent right after Show is called, not when the video ends.
        SendMessage("GetReward");
        rewardButton.SetActive(false);
        if (holderUI)
            holderUI.SetActive(false);
        Debug.Log("REWARD");

    }


    public virtual IEnumerator SaveAdTime()
    {
        PlayerPrefs.SetFloat("adTimer", timer);
        // Stores the remainder rather than showTime because Time.time starts from zero on each
        // launch.
        PlayerPrefs.SetFloat("remainingAdTime", showTime - Time.time);
        PlayerPrefs.Save();

        // Everything before this yield runs during the StartCoroutine call itself, so the save
        // completes at once, even on quit.
        yield return new WaitForEndOfFrame();
    }

    public virtual void OnApplicationFocus(bool focusStatus)
    {
        // Runs on every focus change, whether focus is gained or lost.
        HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", 0);
        HZVideoAd.Fetch();
    }

    public virtual void OnApplicationPause()
    {
        StartCoroutine(SaveAdTime());
    }

    public virtual void OnApplicationQuit()
    {
        StartCoroutine(SaveAdTime());
    }
}
