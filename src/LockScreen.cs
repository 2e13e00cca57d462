/*
 * Shows a lock screen clock and plays a day-skip animation that rolls the displayed time to a
 * target and then sets the shared clock. PlayDaySkip stores a completion callback and starts
 * SkipDayC. UnlockScreen can cut that short, committing the target time at once, fading out and
 * firing the callback. Finish clears the callback before calling it, so it runs at most once,
 * whether the roll or the unlock reaches it first.
 */
using System.Collections;
using UnityEngine;
using TMPro;

public class LockScreen : MonoBehaviour
{
    private System.Action onFinished;
    [SerializeField] private TextMeshProUGUI LSClock;
    [SerializeField] private TextMeshProUGUI Day;
    private int BaseFontSize = 100; 
    private Clock clock;
    private Coroutine TimeSkipRolling;
    private CanvasGroup canvasGroup;
    bool loadedIn;
    /// <summary>
    /// The target time being rolled to, as hours times 100 plus minutes, e.g. 730 for 07:30; it is
    /// 0 when no roll is pending.
    /// </summary>
    private int currentRollingTimeTarget;

    private void Awake()
    {
        clock = ServerLocator.Instance.CornerClock;
        canvasGroup = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        int[] CurrentTime = clock.GetTime();
        LSClock.text = CurrentTime[0].ToString().PadLeft(2, '0') + " : " + CurrentTime[1].ToString().PadLeft(2, '0');
        
        // Prevent the wake up from being called first time
        if(!loadedIn)
        {
            loadedIn = true;
            return;
        }
        StartCoroutine(ApperanceAnimationC());
    }

    public void UnlockScreen()
    {
        if(TimeSkipRolling != null)
        {
            StopCoroutine(TimeSkipRolling);
            // Restores the size that the rolling loops grow and shrink by one point per step.
            LSClock.fontSize = BaseFontSize;

            // Only update clock if we actually started changing time
            if (currentRollingTimeTarget > 0)
            {
                int hour = currentRollingTimeTarget / 100;
                int minute = currentRollingTimeTarget % 100;

                clock.SetTime(hour, minute);
                currentRollingTimeTarget = 0;
            }
        }
        
        ServerLocator.Instance.AudioManager.StopPlayingSound("clockTicking", 0.07f);
        StartCoroutine(DisapperanceAnimationC());
        Finish();
    }

    private void Finish()
    {
        if (onFinished == null) return;

        var cb = onFinished;
        onFinished = null;
        cb();
    }

    public void PlayDaySkip(string day, int setTime, System.Action finished, bool goHome)
    {
        onFinished = finished;
        Day.enabled = false;
        // The handle lets UnlockScreen stop the roll partway.
        TimeSkipRolling = StartCoroutine(SkipDayC(setTime, day, goHome));
    }

    private IEnumerator ApperanceAnimationC()
    {
        canvasGroup.alpha = 0;
        yield return new WaitForSeconds(1f);
        // After a one-second delay, alpha rises in 20 steps of 0.05 up to 0.95 and then snaps to
        // 1.
        for(int i = 0; i < 20; i ++)
        {
            canvasGroup.alpha = i * 0.05f;
            yield return new WaitForSeconds(0.01f);
        }
        canvasGroup.alpha = 1;
    }

    private IEnumerator DisapperanceAnimationC()
    {
        canvasGroup.alpha = 1;
        for(int i = 20; i > 0; i --)
        {
            canvasGroup.alpha = i * 0.05f;
            yield return new WaitForSeconds(0.01f);
        }
        canvasGroup.alpha = 0;
        // Deactivating the object means the next enable runs OnEnable again and plays the
        // appearance fade.
        this.gameObject.SetActive(false);
    }

    private IEnumerator SkipDayC(int _setTime, string _day, bool goHome = false)
    {
        yield return new WaitForSeconds(1f);
        Day.enabled = false;
        Day.text = _day;
        ServerLocator.Instance.AudioManager.Play("clockTicking", 0.7f);
        int[] CurrentTime = clock.GetTime();
        int hour = CurrentTime[0];
        int minute = CurrentTime[1];
        currentRollingTimeTarget = _setTime;

        // Rewind to 3 hours before morning wake time, starting at :10
        int targetHour;
        int targetMinute;

        // A set time of 0 rewinds from the current time instead, so the roll ends back at the time
        // it started from.
        if (_setTime == 0)
        {
            // Just go back at roll speed of 3 hours and 10 minutes
            targetHour = hour;
            targetHour -= 3;
            if (targetHour < 0) targetHour += 24;

            targetMinute = minute;
            targetMinute -= 10;
            if (targetMinute < 0)
            {
                targetMinute += 60;
                targetHour -= 1;
                if (targetHour < 0) targetHour += 24;
            }
        }
        else
        {
            // Rewind to 3 hours before morning wake time, starting at :10
            targetHour = _setTime / 100;
            targetHour -= 3;
            if (targetHour < 0) targetHour += 24;

            targetMinute = _setTime % 100;
            targetMinute -= 10;
            if (targetMinute < 0)
            {
                targetMinute += 60;
                targetHour -= 1;
                if (targetHour < 0) targetHour += 24;
            }
        }

        // 10-step rolling effect with acceleration
        for (int i = 1; i < 11; i++)
        {
            minute += 1;
            if (minute > 59)
            {
                hour += 1;
                minute = 0;
            }

            if (i % 3 == 0)
            {
                hour++;
            }

            if (hour > 23)
                hour = 0;

            LSClock.text = hour.ToString().PadLeft(2, '0') + " : " + minute.ToString().PadLeft(2, '0');
            LSClock.fontSize += 1;
            // Waits shrink from 0.4 s to 0.04 s, so the roll speeds up; every third step also adds
            // an hour.
            float waitTime = 0.4f / i;
            yield return new WaitForSeconds(waitTime);
        }

        // Continue rolling until we reach the target time
        float RollLength = 0.05f;
            int SAFECOUNTER = 0;


        if(goHome)
            ServerLocator.Instance.HPManager.HomeButton();


            while (hour != targetHour || minute != targetMinute)
        {

            // Hours and minutes advance independently, minutes by up to two per tick with a check
            // before each, so neither passes its target and the loop ends only when both match.
            if (hour != targetHour)
            {
                hour++;
                if (hour > 23) hour = 0;
            }
            if (minute != targetMinute)
            {
                minute++;
                if (minute > 59) minute = 0;
            }
            
            // We need to tick it really fast here at low milliseconds so it goes across faster
            if (minute != targetMinute)
            {
               minute++;
                    if (minute > 59) minute = 0;
            }

            LSClock.text = hour.ToString().PadLeft(2, '0') + " : " + minute.ToString().PadLeft(2, '0');
            yield return new WaitForSeconds(RollLength);
            SAFECOUNTER++;

            // Caps the roll at about 500 ticks of 0.05 seconds.
            if (SAFECOUNTER > 500)
            {
                Debug.LogError("infinite while loop in LockScreen");
                break;
            }
        }

        ServerLocator.Instance.AudioManager.StopPlayingSound("clockTicking", 0.03f);
        // Final 10-step slowdown
        for (int i = 1; i < 11; i++)
        {
            minute += 1;
            if (minute > 59)
            {
                hour += 1;
                minute = 0;
            }

            if (i % 3 == 0)
            {
                hour++;
            }

            // A minute carry and a step's extra hour can both land on midnight, so wrap by a day.
            if (hour > 23)
                hour -= 24;

            LSClock.text = hour.ToString().PadLeft(2, '0') + " : " + minute.ToString().PadLeft(2, '0');
            LSClock.fontSize -= 1;
            // Waits grow from about 0.03 s to 0.33 s, so the roll slows to a stop.
            float waitTime = i / 30f;
            yield return new WaitForSeconds(waitTime);
        }

        // Commits the displayed time, which equals the set time when the roll reached its target.
        clock.SetTime(hour, minute);
        currentRollingTimeTarget = 0;
        Day.enabled = true;
        ServerLocator.Instance.AudioManager.Play("sudden");
        yield return new WaitForSeconds(3f);
        StartCoroutine(DisapperanceAnimationC());
        // Finish runs while the fade-out is still playing, not after it.
        Finish();
    }
}
