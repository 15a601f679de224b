using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;


public class Cutscene02 : MonoBehaviour {
    
    public Typewriter IntroTypewriter;
    public Text SkipIntroText;

    /// <summary>
    /// Time of the first skip tap. It is 0 before any tap and -1 after the prompt times out, so any
    /// value at or below zero means the next tap opens a fresh prompt.
    /// </summary>
    private float SkipIntroStamp = 0f;
    /// <summary>
    /// Shared by ColorFrom (fade in from alpha 0) and ColorTo (fade out to alpha 0), both linear
    /// over 0.3 s.
    /// </summary>
    private Hashtable IntroArgs;
    
    [Tooltip("Orgin of all cutscene")]
    public Vector3 SceneOrigin;
    [Header("Cutscene Settings")]
    public List<GameObject> CutsceneActors = new List<GameObject>();
    public List<GameObject> CutsceneEnvironment = new List<GameObject>();
    private List<MovementHandler> actorsMovementHandler = new List<MovementHandler>();
    private List<Vector3> actorsOrigin = new List<Vector3>();

    /// <summary>
    /// Suffix of the localization key. It runs from 1 to 3, and past 3 the typewriter is cleared.
    /// </summary>
    private int currentIntText = 1;

    private int stepNr = 0;
    private GameObject gameplayBoss;
    private GameObject pauseButton;

    private const float DELAY_TIME_BEFORE_CUTSCENE_START = 0.05f;
    private float cutsceneStartTime;
    private bool isInitialiationDone;

    void Start()
    {
        cutsceneStartTime = Time.time;
        transform.position = SceneOrigin;

        pauseButton = GameObject.Find("PauseButton");
        pauseButton.SetActive(false);
        // The player is switched on here and switched off again in Update once the delay has
        // passed. Time.time does not advance within a frame, so the player stays active for at
        // least one frame.
        LevelController.Instance.player.SetActive(true);
        CutsceneController.Instance.cameraScript.gameObject.SetActive(false);
        CutsceneActors[0].SetActive(false);
        gameplayBoss = FindObjectOfType<BossBehaviour>().gameObject;
        gameplayBoss.SetActive(false);

        IntroTypewriter.setText(Localizer.Instance.getLocalizedText("XELDAR_INTRO_TEXT_" + currentIntText));
        // Each finished line schedules the next one. SetNextText is invoked by its name string, so
        // renaming the method silently breaks the chain.
        IntroTypewriter.onCompletionEnded = () => {
            Invoke("SetNextText", 2.2f);
        };
        
        SkipIntroText.gameObject.SetActive(false);
        IntroArgs = new Hashtable() { { "easeType", iTween.EaseType.linear }, { "a", 0 }, { "time", 0.3f } };
    }

    private void Update()
    {
        if (!isInitialiationDone && Time.time > cutsceneStartTime + DELAY_TIME_BEFORE_CUTSCENE_START)
        {
            isInitialiationDone = true;

            LevelController.Instance.player.SetActive(false);
        }
    }

    private void SetNextText()
    {
        currentIntText++;
        if (currentIntText <= 3)
            IntroTypewriter.setText(Localizer.Instance.getLocalizedText("XELDAR_INTRO_TEXT_" + currentIntText));
        else
            IntroTypewriter.setText(string.Empty);
    }

    /// <summary>
    /// Step 1 sets Death on actors 1 and 2, steps 2–7 drive actor 0's animator, and step 8 ends the
    /// cutscene. Other numbers do nothing. Parameter names must match those in each actor's
    /// Animator controller.
    /// </summary>
    public void ActionOfNewStep(int nrOfEvent)
    {
        switch (nrOfEvent)
        {
            case 1:
                CutsceneActors[1].GetComponent<Animator>().SetBool("Death", true);
                CutsceneActors[2].GetComponent<Animator>().SetBool("Death", true);
                break;
            case 2:
                CutsceneActors[0].GetComponent<Animator>().SetTrigger("VICTORY");
                break;
            case 3:
                CutsceneActors[0].GetComponent<Animator>().SetBool("RotateRight", true);
                break;
            case 4:
                CutsceneActors[0].GetComponent<Animator>().SetBool("RotateRight", false);
                break;
            case 5:
                CutsceneActors[0].GetComponent<Animator>().SetTrigger("EYE_SHOOT");
                break;
            case 6:
                CutsceneActors[0].GetComponent<Animator>().SetTrigger("MORTAR_SHOOT");
                break;
            case 7:
                CutsceneActors[0].GetComponent<Animator>().SetBool("WalkForward", true);
                break;
            case 8:
                TheEnd();
                break;
        }
    }

    /// <summary>
    /// Names must match the case labels exactly as written. Some events play two sounds, and
    /// unknown names play nothing.
    /// </summary>
    public void SoundEventToTrigger(string EventName)
    {
        switch (EventName) {
            case "Footstep":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_MOVEMENT);
                break;
            case "Landing_Blowup":
                AudioManager.Instance.playSound(SoundIds.SOUND_BOSS_MECHANICAL_BLOWUP);
                break;
            case "Laser_Shot":
                AudioManager.Instance.playSound(SoundIds.SOUND_PLAYER_LASER_GUN);
                break;
            case "Building_Blowup":
                AudioManager.Instance.playSound(SoundIds.SOUND_EXPLOSION);
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_SINGLETOMULTI_BLOWUP);
                break;
            case "Mortar_Shot":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_MORTAR_SHOT);
                break;
            case "Mortar_Blowup":
                AudioManager.Instance.playSound(SoundIds.SOUND_EXPLOSION);
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_SINGLETOMULTI_BLOWUP);
                break;
            case "Barrel_Blowup":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_SINGLETOMULTI_BLOWUP);
                break;
            case "Typerwriter":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_TYPER);
                break;
            case "Lab_Background":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_LAB_BACKGROUND);
                break;
            case "Alarm":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_ALARM);
                break;
            case "Rumble":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_RUMBLE);
                break;
            case "Main_Impact":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_IMPACT);
                break;
            case "Laughter":
                AudioManager.Instance.playSound(SoundIds.SOUND_ULTRA_BOSS_INTRO_LAUGHTER);
                break;
        }
    }

    /// <summary>
    /// The first tap stamps the time, fades the prompt in and starts its 3 s timeout. A later tap
    /// more than 0.5 s after the first ends the cutscene. Example: after a first tap at t=10, a tap
    /// at t=10.3 does nothing and a tap at t=11 skips. Once the timeout resets the stamp, the next
    /// tap shows the prompt again.
    /// </summary>
    public void SkipIntro(){
        SkipIntroText.gameObject.SetActive(true);
        if (SkipIntroStamp <= 0f)
        {
            SkipIntroStamp = Time.time;
            SkipIntroText.color = Color.white;
            iTween.ColorFrom(SkipIntroText.gameObject, IntroArgs);
            StartCoroutine(HideIntroTap());
        }
        
        // On the first tap the elapsed time is 0, so a single call never both opens the prompt and
        // skips.
        if (SkipIntroStamp > 0f && Time.time - SkipIntroStamp > 0.5f)
        {
            SkipIntroText.gameObject.SetActive(false);
            StartCoroutine(EndIntro(0f));
        }
    }

    /// <summary>
    /// Waits in real time, unaffected by timeScale, then marks the prompt as expired and fades it
    /// to transparent. The text object itself stays active.
    /// </summary>
    private IEnumerator HideIntroTap(){
        yield return new WaitForSecondsRealtime(3f);
        SkipIntroStamp = -1f;
        iTween.ColorTo(SkipIntroText.gameObject, IntroArgs);
    }

    private IEnumerator EndIntro(float waitTime)
    {
        yield return new WaitForSeconds(waitTime);
        TheEnd();
    }

    /// <summary>
    /// Brings back the camera, pause button and boss, then deactivates this cutscene object.
    /// startGame restores the remaining objects and returns early if playback has already ended.
    /// </summary>
    private void TheEnd()
    {
        CutsceneController.Instance.cameraScript.gameObject.SetActive(true);
        pauseButton.SetActive(true);
        gameplayBoss.SetActive(true);
        gameObject.SetActive(false);
        CutsceneController.Instance.startGame();
    }

}
