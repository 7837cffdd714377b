// Stand-in for the game's run info parts of the HUD (timers, difficulty bar, karma, artifacts, objectives, stage countdowns),
// so SevenUI builds and runs without the game.
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI;

// Renders its seconds into targetLabel with its format every frame; the seconds come from the run or a countdown.
public partial class TimerText : MonoBehaviour
{
    public TMP_Text targetLabel;
    internal Func<double> source;
    readonly StringBuilder builder = new();

    public TimerStringFormatter format { get; set; }
    public double seconds { get; private set; }

    void Update()
    {
        if (source != null) seconds = source();
        if (!targetLabel || !format) return;
        builder.Clear();
        format.AppendToStringBuilder(seconds, builder);
        string text = builder.ToString();
        if (targetLabel.text != text) targetLabel.text = text;
    }
}

// A strip of difficulty segments scrolling past the marker as the run's ambient level rises.
public partial class DifficultyBarController : MonoBehaviour
{
    public object[] segmentDefs;
    public float levelsPerSegment = 3f;
    public TMP_Text[] labels;
    internal RectTransform content;
    internal float segmentWidth;

    void Update()
    {
        float level = Run.instance ? Run.instance.ambientLevel : 1f;
        float segment = Mathf.Min((level - 1f) / levelsPerSegment, segmentDefs.Length - 1);
        content.anchoredPosition = new Vector2(-segment * segmentWidth, content.anchoredPosition.y);
    }
}

// One image per point of karma in holder, and the icon, shown while the run uses karma.
public partial class KarmaIcon : MonoBehaviour
{
    public Image image;
    public GameObject holder;

    void Update()
    {
        KarmaManager karma = KarmaManager.instance;
        bool on = karma && karma.IsKarmaEnabled();
        if (image.gameObject.activeSelf != on) image.gameObject.SetActive(on);
        for (int i = 0; i < holder.transform.childCount; i++)
        {
            GameObject point = holder.transform.GetChild(i).gameObject;
            bool lit = on && i < karma.NetworkactualKarma;
            if (point.activeSelf != lit) point.SetActive(lit);
        }
    }
}

// The artifacts card: an icon per artifact enabled for the run in iconContainer, its tooltip naming it; the card hides without any.
public partial class ArtifactDisplayPanelController : MonoBehaviour
{
    public RectTransform iconContainer;
    public GameObject panelObject;

    void Update()
    {
        List<ArtifactDef> enabled = Run.instance ? Run.instance.enabledArtifacts : new List<ArtifactDef>();
        // Artifacts stay on for the run, so only new ones need icons.
        for (int i = iconContainer.childCount; i < enabled.Count; i++)
            UiBuild.Image("ArtifactIcon", iconContainer, Color.white, enabled[i].iconSprite).gameObject.AddComponent<TooltipProvider>().titleToken = enabled[i].nameToken;
        bool any = iconContainer.childCount > 0;
        if (panelObject.activeSelf != any) panelObject.SetActive(any);
    }
}

// A row under StripContainer per objective: the charging holdout zones first, then the stage's objectives, kept current every frame.
public partial class ObjectivePanelController : MonoBehaviour
{
    public List<ObjectiveTracker> objectiveTrackers = new();
    internal RectTransform stripContainer;

    public partial class ObjectiveTracker
    {
        public GameObject stripObject;
        public TextMeshProUGUI label;
        public Image checkbox;
        public bool isComplete, isFailed;
        public HoldoutZoneController holdoutZone;
        internal UnityEngine.Object source;
    }

    void Update()
    {
        var sources = new List<UnityEngine.Object>();
        foreach (HoldoutZoneController zone in HoldoutZoneController.instancesList)
            if (zone && !zone.isCharged) sources.Add(zone);
        foreach (GenericObjectiveProvider objective in GenericObjectiveProvider.instancesList)
            if (objective) sources.Add(objective);
        for (int i = objectiveTrackers.Count - 1; i >= 0; i--)
            if (!sources.Contains(objectiveTrackers[i].source))
            {
                Destroy(objectiveTrackers[i].stripObject);
                objectiveTrackers.RemoveAt(i);
            }
        for (int i = 0; i < sources.Count; i++)
        {
            ObjectiveTracker tracker = objectiveTrackers.Find(t => t.source == sources[i]);
            if (tracker == null) objectiveTrackers.Insert(i, tracker = UiBuild.ObjectiveRow(stripContainer, sources[i]));
            else if (objectiveTrackers.IndexOf(tracker) != i) { objectiveTrackers.Remove(tracker); objectiveTrackers.Insert(i, tracker); }
            tracker.stripObject.transform.SetSiblingIndex(i);
            Refresh(tracker);
        }
    }

    static void Refresh(ObjectiveTracker tracker)
    {
        string text;
        if (tracker.holdoutZone)
        {
            HoldoutZoneController zone = tracker.holdoutZone;
            text = Language.GetStringFormatted(zone.inBoundsObjectiveToken, zone.displayChargePercent);
            tracker.isComplete = zone.isCharged;
        }
        else
        {
            var objective = (GenericObjectiveProvider)tracker.source;
            text = Language.GetString(objective.objectiveToken);
            tracker.isComplete = objective.isComplete;
            tracker.isFailed = objective.isFailed;
        }
        if (tracker.label.text != text) tracker.label.text = text;
        Sprite mark = UiBuild.Sprite(tracker.isFailed ? "texObjectiveFailed" : tracker.isComplete ? "texObjectiveChecked" : "texObjectiveUnchecked");
        if (tracker.checkbox.sprite != mark) tracker.checkbox.sprite = mark;
    }
}

// A countdown root per running stage countdown (doom, escape, trial) under TopCenterCluster, made and removed as they come and go.
internal partial class HudCountdowns : MonoBehaviour
{
    readonly Dictionary<MonoBehaviour, GameObject> roots = new();

    void Update()
    {
        Follow(FindObjectOfType<DoomTimer>(), "The planet is collapsing", c => ((DoomTimer)c).remaining);
        Follow(FindObjectOfType<EscapeSequenceController>(), Language.GetString("OBJECTIVE_ESCAPE"), c => ((EscapeSequenceController)c).remaining);
        Follow(FindObjectOfType<TrialTimerController>(), "Trial", c => ((TrialTimerController)c).remaining);
        foreach (var pair in new List<KeyValuePair<MonoBehaviour, GameObject>>(roots))
            if (!pair.Key)
            {
                if (pair.Value) Destroy(pair.Value);
                roots.Remove(pair.Key);
            }
    }

    void Follow(MonoBehaviour source, string header, Func<MonoBehaviour, float> remaining)
    {
        if (!source || roots.ContainsKey(source) || source.GetComponentInParent<HUD>()) return;
        TimerText timer = UiBuild.Countdown((RectTransform)transform, header, source as TrialTimerController);
        timer.source = () => source ? remaining(source) : 0d;
        roots[source] = timer.transform.parent.gameObject;
    }
}

// The run info panel's stage and level texts and difficulty icon colour, from the run.
internal partial class RunLabels : MonoBehaviour
{
    internal TMP_Text stage, level;
    internal Image difficulty;

    void Update()
    {
        Run run = Run.instance;
        SkillIcon.Write(stage, Language.GetString("HUD_STAGE_PREFIX") + " " + ((run ? run.stageClearCount : 0) + 1));
        SkillIcon.Write(level, Language.GetString("HUD_LEVEL_PREFIX") + " " + (run ? run.ambientLevelFloor : 1));
        DifficultyDef def = run ? DifficultyCatalog.GetDifficultyDef(run.selectedDifficulty) : null;
        Color color = def != null ? ColorCatalog.GetColor(def.colorIndex) : Color.white;
        if (difficulty.color != color) difficulty.color = color;
    }
}
