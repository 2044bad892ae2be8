/// <summary>
/// One stage of an Action: its type, a duration that the Action counts down in currentTime, its
/// result, and the components called while it runs; null components become an empty array.
/// </summary>
public class ActionStage {
    public enum Type { Channel, Hold, Execute, Cooldown };
    public enum Result { None, Completed, Interrupted };
    public Type type;
    public float maxTime;
    public float currentTime; //remaining time, counts down
    public Result result;
    public ActionComponent[] components;

    public ActionStage(Type type, float time, params ActionComponent[] components) {
        this.type = type;
        this.maxTime = time;
        this.currentTime = time;
        this.components = components ?? new ActionComponent[0];
    }
}
