/*
 * Debug panel that shows, for one AI-driven unit, a bar per strategy with its latest score.
 * SetTarget unwraps the unit's AI, reuses or creates bars to match the strategy count, and lays
 * them out evenly across the panel. Update then copies each frame's last scores into the bars by
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AITracker : MonoBehaviour
{
    public static AITracker instance;
    [SerializeField]
    GameObject barPrefab;
    List<AITrackerBar> bars = new List<AITrackerBar>();
    Behavior currentBehavior;
    [SerializeField]
    Color[] colors;
    [SerializeField]
    RectTransform rt;
    void Awake() {
        instance = this;
    }
    void Update()
    {
        // Nothing is shown until SetTarget has accepted a unit.
        if (currentBehavior == null) {
            return;
        }
        float[] lastScores = currentBehavior.GetLastScores();
        if (lastScores == null) {
            return;
        }
        for (int i = 0; i < bars.Count; i++) {
            // Scores are matched to bars by index, so lastScores must have at least as many
            // entries as there are bars.
            bars[i].UpdateValue(lastScores[i]);
        }
    }
    public void SetTarget(IGiveAIInfo unit) {
        // Only an EasedInputSource wrapping a Behavior is accepted; any other unit leaves the
        // current target and bars unchanged.
        if (unit.GetAI() is EasedInputSource eased && eased.GetBaseInput() is Behavior behavior) {
            if (behavior != null) {
                currentBehavior = behavior;
                Strategy[] strategies = currentBehavior.GetStrategies();
                int strategiesCount = strategies.Length;
                //Destroy excess ones.
                for (int i = bars.Count - 1; i >= strategiesCount; i--) {
                    Destroy(bars[i].gameObject);
                    bars.RemoveAt(i);
                }
                for (int i = 0; i < strategiesCount; i++) {
                    if (i >= bars.Count) {
                        bars.Add(Instantiate(barPrefab).GetComponent<AITrackerBar>());
                    }
                    // Colours repeat in turn; five strategies with three colours use 0, 1, 2, 0,
                    // 1.
                    bars[i].SetColor(colors[i % colors.Length]);
                    // Each bar gets an equal share of the panel width and the panel height less
                    // 100.
                    bars[i].SetScale(new Vector2(rt.sizeDelta.x/strategiesCount, rt.sizeDelta.y - 100));
                    bars[i].SetTitleText(strategies[i].name);
                    // Passing false keeps the local values instead of the world position.
                    bars[i].transform.SetParent(transform, false);
                    // Centres each bar in its slot. For example, a 600-wide panel with three bars
                    // puts them at x = -200, 0 and 200.
                    bars[i].transform.localPosition = new Vector3(-rt.sizeDelta.x/2 + (i + 0.5f)*rt.sizeDelta.x/strategiesCount, -50, 0);
                }
            }
        }
    }
}
