using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts race time in whole hundredths of a second and keeps the count encoded in memory.
/// </summary>
public class LiveEventTimer : MonoBehaviour
{
    public Text timerText;

    HealthHandler _playerHealthHandler;

    /// <summary>
    /// Tick rate in ticks per second, so one tick lasts 0.01 s.
    /// </summary>
    const int TIMER_UPDATE_RATE = 100; // hundredths of a second
    float _timerUpdateTime;
    uint _timerFrameCount;    // 4 bytes only

    void Awake()
    {
        _playerHealthHandler = LevelController.Instance.player.GetComponent<HealthHandler>();
        gameObject.SetActive(GameData.Instance.isLiveEventSession());
    }

    void Start()
    {
        initializeTimer();
    }

    void Update()
    {
        timerText.text = getTimeString();
    }

    uint encodeCounter(uint x)
    {
        // This is a very simplistic way to make a 32-bit unsigned integer seem of no sense by itself
        // This helps to avoid cheating by changing the memory value of any uint
        // There are more sophisticated ways to encrypt the time, but we assume that the user won't
        // see this ever (it's too technical to crack it anyway)
        return x ^ 0xdeadc0de ^ (((x ^ 0xc0de) & 0xffff) << 16);
    }

    uint decodeCounter(uint x)
    {
        return x ^ (((x & 0xffff) << 16)) ^ 0xdeadc0de;
    }

    void initializeTimer()
    {
        _timerUpdateTime = 0;
        _timerFrameCount = encodeCounter(0);
    }

    public void updateTimer()
    {
        _timerUpdateTime += Time.deltaTime;
        // Leftover time carries over between frames, so a 0.035 s frame adds 3 ticks and keeps
        // 0.005 s.
        while (_timerUpdateTime >= (1.0f / TIMER_UPDATE_RATE))
        {
            _timerUpdateTime -= (1.0f / TIMER_UPDATE_RATE);
            _timerFrameCount = encodeCounter(decodeCounter(_timerFrameCount)+1);
        }
    }

    public float getTime()
    {
        return (float)decodeCounter(_timerFrameCount) / (float)TIMER_UPDATE_RATE;
    }

    public string getTimeString(float time)
    {
        int hundredths = (int)(time * 100.0f);

        // 360000 hundredths per hour and 6000 per minute; e.g. 8345 shows as 01:23.45.
        int hours = hundredths / 360000;
        int minutes = (hundredths % 360000) / 6000;
        int seconds = (hundredths % 6000) / 100;
        int mseconds = (hundredths % 100);

        if (hours > 0)
        {
            return string.Format("{0}:{1:00}:{2:00}.{3:00}", hours, minutes, seconds, mseconds);
        }
        else
        {
            return string.Format("{0:00}:{1:00}.{2:00}", minutes, seconds, mseconds);
        }
    }

    public string getTimeString()
    {
        return getTimeString(getTime());
    }
}
