/*
 * A countdown that loses Time.deltaTime times a scale on each TimerUpdate and is done once
 * remaining is 0 or below; remaining can go negative, and Activate either restarts it at the
 * duration or stacks the duration on top.
 */
using UnityEngine;

public class Timer {
    private float duration;
    private float remaining;
    public bool done { get { return remaining <= 0; } }

    public Timer(float duration, float remaining) {
        this.duration = duration;
        this.remaining = remaining;
    }
    //additive: add the duration to what remains instead of restarting
    public void Activate(bool additive) {
        remaining = additive ? remaining + duration : duration;
    }
    public void TimerUpdate(float scale) {
        remaining -= Time.deltaTime * scale;
    }
    public void AddTime(float time) {
        remaining += time;
    }
    public void Complete() {
        remaining = 0;
    }
}
