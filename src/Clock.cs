/*
 * Keeps a 24-hour hours:minutes time and shows it as zero-padded "HH:MM" text. Steps of up to 11
 * minutes are applied at once; longer steps store the final time immediately and then run a
 * roughly one-second animation that counts the display up minute by minute while the font grows
 * and shrinks.
 */
using System.Collections;
using TMPro;
using UnityEngine;

public class Clock : MonoBehaviour
{
    private int BaseClockSize = 36;

    private TextMeshProUGUI timeDisplay;
    public bool compact = false;
    private int hour, minute;
    string hourText, minuteText;
    Coroutine ProgressTimeRef;

    private void Awake()
    {
        timeDisplay = GetComponent<TextMeshProUGUI>();
        // Every clock starts at 01:01 until SetTime is called.
        SetTime(1, 1);
    }

    public void SetTime(int _hour, int _minute)
    {
        hour = _hour; minute = _minute;
        DisplayTime();
    }

    public void ProgressTime(int _minutes)
    {
        // Simulate time to make it seem real
        if (_minutes > 11) 
        {
            if(ProgressTimeRef != null)
            {
                StopCoroutine(ProgressTimeRef); // stop current time change
                timeDisplay.fontSize = BaseClockSize;
                DisplayTime();
            }
            ProgressTimeRef = StartCoroutine(ProgressTimeC(_minutes));
        }
        else // simply progress
        {
            // With at most 11 minutes added to a minute of at most 59, a single carry is enough:
            // 23:55 plus 10 gives minute 65, so 24:05, which wraps to 00:05.
            minute += _minutes;

            if (minute > 59) 
            {
                hour++;
                minute -= 60;
            }
            if (hour > 23)
            {
                hour = 0;
            }

            DisplayTime();
        }
    }

    private void DisplayTime()
    {
        hourText = hour.ToString().PadLeft(2,'0');
        minuteText = minute.ToString().PadLeft(2,'0');
        timeDisplay.text = hourText + ":" + minuteText;
    }

    public int[] GetTime()
    {
        return new int[] { hour, minute }; 
    }

    private IEnumerator ProgressTimeC(int _min)
    {
        // The final time is stored before the animation starts, so GetTime already returns it
        // while the display is still counting up.
        int hourAfter = hour, minAfter = minute+_min;
        int currentHour = hour, currentMinute = minute;
        while (minAfter > 59)
        {
            minAfter -= 60;
            hourAfter++;
            if (hourAfter > 23) hourAfter = 0;
        }
        hour = hourAfter;
        minute = minAfter;
        // Each of the _min steps waits 1/_min seconds: 30 minutes means 30 steps of about 0.033 s,
        // about one second in total.
        float wait = 1.0f/_min;
        for (int i = 1; i < _min+1; i++)
        {
            currentMinute = currentMinute + 1;
            if (currentMinute > 59)
            {
                currentHour = currentHour + 1;
                currentMinute = 0;
            }
            if(currentHour > 23) currentHour = 0;

            timeDisplay.text = currentHour.ToString().PadLeft(2, '0') + ":" + currentMinute.ToString().PadLeft(2, '0');
            // The font grows 1 point over the first five steps and shrinks over the last five; for
            // 12 minutes it grows at steps 1-5 and shrinks at steps 8-12, ending at its start
            // size.
            if (i <= 5)
            {
                timeDisplay.fontSize += 1f;
            }
            else if (i > _min - 5)
            {
                timeDisplay.fontSize -= 1f;
            }
            yield return new WaitForSeconds(wait);
        }

        DisplayTime();
    }
}
