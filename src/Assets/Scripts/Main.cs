/*
 * Runs a play session. Start builds the level from the level asset and loads it for play, which
 * sets player, and then places the camera. Update runs the level timer into its text and, once the
 * player is dead or unloaded, stops play and shows what killed it. Awake resets the statics so a
 * new scene keeps no player or enemies from an earlier one. Transfer mode slows global time until
 * SwitchTimeBackToNormal.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

//the class the engine starts: loads the level, runs the camera, the level time and the death screen
public class Main : MonoBehaviour
{
    public static Main instance;
    public static Unit player;
    public static List<Unit> allEnemies = new List<Unit>();
    public static bool ingame;
    public static bool transferMode;
    public static MouseTarget mouseTarget; //set by the MouseTarget itself

    public TextAsset level;
    public bool thirdPersonCamera;
    public AbilityIcon leftAbilityIcon;
    public AbilityIcon rightAbilityIcon;
    [SerializeField] private Text levelTimeText;
    [SerializeField] private Text deathCasterText;
    [SerializeField] private Text deathActionText;
    [SerializeField] private float levelTime = 120;
    [SerializeField] private float transferTimeScale = 0.1f;
    [System.NonSerialized] public int frameIndex = 1; //Behavior's lastFrameIndex starts at 0, so the first frame thinks too
    private Level currentLevel;

    void Awake()
    {
        instance = this;
        player = null;
        allEnemies = new List<Unit>();
        ingame = false;
        transferMode = false;
    }

    void Start()
    {
        currentLevel = new Level();
        currentLevel.Load(level.text);
        currentLevel.LoadForPlay(); //the player unit sets Main.player here
        CameraFollowPlayer.instance.InitializeOffset();
        ingame = true;
    }

    void Update()
    {
        if (!ingame)
        {
            return;
        }

        levelTime = Mathf.Max(0, levelTime - Time.deltaTime);
        // For example, 95.7 s shows as "1:35".
        levelTimeText.text = (int)levelTime / 60 + ":" + ((int)levelTime % 60).ToString("00");

        // Setting ingame to false makes later Updates return early, so the death texts are filled
        // only once.
        if (player.dead || !player.LoadedForPlay)
        {
            ingame = false;
            deathCasterText.text = player.causeOfDeathCaster;
            deathCasterText.color = player.causeOfDeathCasterColor;
            deathActionText.text = player.causeOfDeathAction;
            deathActionText.color = player.causeOfDeathActionColor;
        }
    }

    void LateUpdate()
    {
        // frameIndex advances in LateUpdate, so every Update in the same frame sees the same
        // value.
        frameIndex++;
        CameraFollowPlayer.instance.UpdateCameraPosition();
    }

    public static List<Unit> FilterEnemiesByDistance(Vector3 position, float distance)
    {
        // This is a linear scan with a strict limit, and dead enemies are included.
        return allEnemies.FindAll(u => Vector3.Distance(u.transform.position, position) < distance);
    }

    //whether an enemy of the unit stands within distance and within angle (radians) of its action facing
    public bool UnitHasEnemyInFront(Unit unit, float distance, float angle)
    {
        // The player checks every enemy, while an enemy checks only the player.
        foreach (Unit other in unit.isPlayer ? allEnemies : new List<Unit> { player })
        {
            Vector3 delta = other.Get2DPosition() - unit.Get2DPosition();
            // The dot product is clamped to [-1, 1] because rounding can push it past, which would
            // make Acos return NaN. An angle of π/4 covers 45° on each side.
            if (!other.dead && delta.magnitude < distance && Mathf.Acos(Mathf.Clamp(Vector3.Dot(delta.normalized, unit.actionFacing.normalized), -1, 1)) < angle)
            {
                return true;
            }
        }
        return false;
    }

    public void SwitchToTransferMode()
    {
        transferMode = true;
        // Time.timeScale also scales Time.deltaTime, so the level timer slows with everything
        // else.
        Time.timeScale = transferTimeScale;
    }

    public void SwitchTimeBackToNormal()
    {
        transferMode = false;
        Time.timeScale = 1;
    }

    public void ShortenLevelTime(float amount)
    {
        levelTime = Mathf.Max(0, levelTime - amount);
    }

    public void DisableAllEnemies()
    {
        foreach (Unit enemy in allEnemies)
        {
            enemy.disabled = true;
        }
    }
}
