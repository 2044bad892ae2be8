/*
 * Holds one candidate action as an output, a score and a list of predicates, in one of two forms:
 * delegates fed an AIStatus stored at construction, or parameterless closures. GetScore gates the
 * score on the predicates and GetOutput builds the command, each preferring the parameterless
 * delegate when it is set. The + and ^ operators return modified copies, so a base strategy can be
 * shared and varied.
 */
using UnityEngine;

public class Strategy
{
	public string name;
	public delegate bool AIPredicate(AIStatus status);
	public delegate Command Output(AIStatus status);
	public delegate Command NoStatusOutput();
	public delegate bool NoStatusPredicate();
	public delegate  float Score(AIStatus status);
	public delegate  float NoStatusScore();
	/// <summary>
	/// Set only by the status constructor or copied from a status-based source; stays null in the
	/// parameterless form.
	/// </summary>
	AIStatus status = null;
	Output function;
	NoStatusOutput otherFunction;
	Score score;
	NoStatusScore otherScore;
	AIPredicate[] predicates;
	NoStatusPredicate[] otherPredicates;
	public Strategy(string name, AIStatus status, Output function, Score score, params AIPredicate[] predicates)
	{
		this.name = name;
		this.status = status;
		this.function = function;
		this.predicates = predicates;
		this.score = score;
	}
	/// <summary>
	/// Copies one form or the other, chosen by whether function is set. The delegate arrays are
	/// shared with the source, not duplicated.
	/// </summary>
	public Strategy(Strategy otherStrategy) {
		this.name = otherStrategy.name;
		if (otherStrategy.function != null) {
			this.status = otherStrategy.status;
			this.function = otherStrategy.function;
			this.score = otherStrategy.score;
			this.predicates = otherStrategy.predicates;
		} else {
			this.otherFunction = otherStrategy.otherFunction;
			this.otherScore = otherStrategy.otherScore;
			this.otherPredicates = otherStrategy.otherPredicates;
		}
	}
	public Strategy(string name, NoStatusOutput function, NoStatusScore score, params NoStatusPredicate[] predicate)
	{
		this.name = name;
		this.otherFunction = function;
		this.status = null;
		this.otherScore = score;
		this.otherPredicates = predicate;
	}
	/// <summary>
	/// Allocates a fresh array one element longer and appends pred, so the source's array is never
	/// modified. The source must have non-null otherPredicates, i.e. it must be of the
	/// parameterless form.
	/// </summary>
	public static Strategy operator +(Strategy A, NoStatusPredicate pred) {
		Strategy newStrategy = new Strategy(A);
		NoStatusPredicate[] preds = new NoStatusPredicate[newStrategy.otherPredicates.Length+1];
		for(int i = 0; i < newStrategy.otherPredicates.Length; i++) {
			preds[i] = newStrategy.otherPredicates[i];
		}
		preds[newStrategy.otherPredicates.Length] = pred;
		newStrategy.otherPredicates = preds;
		return newStrategy;
	}
	public static Strategy operator ^(Strategy A, NoStatusOutput O) {
		return new Strategy(A) {otherFunction = O};
	}
	public static Strategy operator ^(Strategy A, NoStatusScore S) {
		return new Strategy(A) {otherScore = S};
	}
	public static Strategy operator ^(Strategy A, Output O) {
		return new Strategy(A) {function = O};
	}
	public static Strategy operator ^(Strategy A, Score S) {
		return new Strategy(A) {score = S};
	}
	public Command GetOutput()
	{
		if (otherFunction != null) {
			return otherFunction();
		} else {
			return function(status);
		}
	}
	/// <summary>
	/// Every predicate is called even after one fails. Any false result returns -1.0 without
	/// calling the score.
	/// </summary>
	public float GetScore()
	{
		bool pred = true;
		if (otherPredicates != null) {
			for(int i = 0; i < otherPredicates.Length; i++) {
				if (!otherPredicates[i]()) {
					pred = false;
				}
			}
		} else {
			for (int i = 0; i < predicates.Length; i++) {
				if(!predicates[i](status)) {
					pred = false;
				}
			}
		}
		if(!pred)
		{
			return(-1.0f);
		}
        if(otherScore != null) {
            return otherScore();
        } else {
            return score(status);
        }
	}
}
