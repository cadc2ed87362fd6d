/*
 * Runs an in-game 12-hour clock that starts ticking once the game-start event fires. The canvas
 * shows when players are unfrozen. The starting time set in the inspector is captured in Start,
 * and the replay event restores it.
 */
using UnityEngine;
using TMPro;

public class TimeManager : MonoBehaviour
{
    bool hasGameStarted;

    public float seconds;
    public int minutes;
    public int hours;
    public string AMPM;
    public float multiplier;
    public TextMeshProUGUI timeText;

    int startTimeHRS;
    int startMins;
    string startAMPM;

    void Start()
    {
        startMins = minutes;
        startTimeHRS = hours;
        startAMPM = AMPM;

        GameStartManager.instance.onGameStarted.AddListener(OnGameStarted);
        GameStartManager.instance.onPlayersUnFrozen.AddListener(OnPlayersUnFrozen);

        GameEndManager.instance.onGameReplay.AddListener(OnReplay);
    }

    void OnReplay()
    {
        seconds = 0;
        minutes = startMins;
        hours = startTimeHRS;
        AMPM = startAMPM;
    }

    void OnGameStarted()
    {
        hasGameStarted = true;
    }

    void OnPlayersUnFrozen()
    {
        GetComponentInChildren<Canvas>().enabled = true;
    }

    // Update is called once per frame
    void Update()
    {
        if (!hasGameStarted)
        {
            return;
        }
        UpdateClock();
    }

    void UpdateClock()
    {
        // multiplier is in-game seconds per real second, so a value of 60 advances one in-game
        // minute each real second.
        seconds = seconds + (Time.deltaTime * multiplier);
        if (seconds >= 60)
        {
            seconds = 0;
            minutes = minutes + 1;
            if (minutes >= 60)
            {
                minutes = 0;
                hours = hours + 1;
                // am/pm flips on reaching 12, so 11:59 am becomes 12:00 pm, and 12:59 pm then
                // wraps through 13 to 1:00 pm.
                if (hours == 12)//triggers when the hour rolls over to 12
                {
                    UpdateAMPM();
                }
                if (hours == 13)
                {
                    hours = 1;
                }
            }
        }

        string extra = "";
        // Pads minutes to two digits, showing 9:05 rather than 9:5.
        if(minutes < 10)
        {
            extra = "0";
        }
        timeText.text = hours.ToString() + ":" + extra + minutes.ToString() + " " + AMPM;
    }
    void UpdateAMPM()
    {
        if (AMPM == "am")
        {
            AMPM = "pm";
        }
        else
        {
            AMPM = "am";
        }
    }
}
