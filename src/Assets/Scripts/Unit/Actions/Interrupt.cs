/*
 * A timed interruption of a unit's actions that carries an animation name and a duration. Static
 * priorities rank the kinds of interrupt, from knockup at 3 up to stun at 100. Update advances the
 * timer and returns true while it is still running.
 */
using UnityEngine;

public class Interrupt {
	static public float stunPriority = 100;
	static public float panicPriority = 99;

	static public float knockupPriority = 3;

	static public float parryPriority = 5;
	static public float getParriedPriority = 4;

	static public float squishPriority = 6;
	
	public string animationName;
	private Timer timer;
	public float duration;

	public Interrupt (string animationName, float duration) {
		this.animationName = animationName;
		this.timer = new Timer(duration, 0);
		this.duration = duration;
		this.timer.Activate(false);
	}

	public bool Update () {
		timer.TimerUpdate(1f);
		// Returns false once the timer reports done.
		return !timer.done;
	}
}
