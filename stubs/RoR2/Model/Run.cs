// Stand-in for the game's (Risk of Rain 2) run, local user, application and their singletons,
// so SevenUI builds and runs without the game.
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine;

namespace RoR2
{
    public partial class Run : MonoBehaviour
    {
        const float StageSeconds = 300f;
        public static Run instance { get; internal set; }
        public DifficultyIndex selectedDifficulty { get; set; } = DifficultyIndex.Normal;
        public int stageClearCount;
        public float runStopwatch;
        float difficultyCoefficient = 1f;
        public float ambientLevel { get; private set; } = 1f;
        public int ambientLevelFloor => (int)ambientLevel;
        internal readonly List<ArtifactDef> enabledArtifacts = new List<ArtifactDef>();

        public float GetRunStopwatch() => runStopwatch;

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }

        // The timer runs with the frames; a stage is cleared every five minutes; the level follows the game's
        // difficulty curve: time scaled by the difficulty, compounded per cleared stage.
        void Update()
        {
            int stage = (int)(runStopwatch / StageSeconds);
            runStopwatch += Time.deltaTime;
            if ((int)(runStopwatch / StageSeconds) > stage) stageClearCount++;
            var def = DifficultyCatalog.GetDifficultyDef(selectedDifficulty);
            float scaling = def != null ? def.scalingValue : 1f;
            difficultyCoefficient = (1f + 0.0506f * scaling * runStopwatch / 60f) * Mathf.Pow(1.15f, stageClearCount);
            ambientLevel = Mathf.Min(1f + (difficultyCoefficient - 1f) / 0.33f, 99f);
        }
    }

    public partial class KarmaManager : MonoBehaviour
    {
        public static int maxKarma = 5;
        public static KarmaManager instance { get; internal set; }
        int karma;

        public int NetworkactualKarma
        {
            get => karma;
            set => karma = Mathf.Clamp(value, 0, maxKarma);
        }

        public bool IsKarmaEnabled() => isActiveAndEnabled;

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }
    }

    public partial class LocalUser
    {
        public CharacterMaster cachedMaster { get; internal set; }
    }

    public static partial class LocalUserManager
    {
        internal static readonly List<LocalUser> users = new List<LocalUser>();
        public static LocalUser GetFirstLocalUser() => users.Count > 0 ? users[0] : null;
    }

    public partial class RoR2Application : MonoBehaviour
    {
        public static RoR2Application instance { get; internal set; }
        public Canvas mainCanvas;

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }
    }

    // The emitter of damage numbers: a particle system drawn with a sheet of digits, _CharacterLimit cells wide.
    public partial class DamageNumberManager : MonoBehaviour
    {
        public static DamageNumberManager instance { get; internal set; }

        void OnEnable() => instance = this;
        void OnDisable() { if (instance == this) instance = null; }
    }

    public partial class TimerStringFormatter : ScriptableObject
    {
        public struct Format
        {
            public struct Unit
            {
                public string name, prefix, suffix;
                public double conversionRate;
                public uint minDigits, maxDigits;
            }

            public string prefix, suffix;
            public Unit[] units;

            public static Format Clone(ref Format src) => new Format
                { prefix = src.prefix, suffix = src.suffix, units = src.units == null ? null : (Unit[])src.units.Clone() };
        }

        public Format format;

        // Largest unit first: each takes what fits of the seconds left, zero-padded to minDigits and cut to its last
        // maxDigits digits; a unit with maxDigits 0 is left out.
        public void AppendToStringBuilder(double seconds, StringBuilder dest)
        {
            dest.Append(format.prefix);
            double left = System.Math.Max(0d, seconds);
            foreach (var unit in format.units ?? new Format.Unit[0])
            {
                if (unit.maxDigits == 0 || unit.conversionRate <= 0d) continue;
                double value = System.Math.Floor(left / unit.conversionRate + 1e-9);
                left = System.Math.Max(0d, left - value * unit.conversionRate);
                string digits = ((ulong)value).ToString(CultureInfo.InvariantCulture).PadLeft((int)unit.minDigits, '0');
                if (digits.Length > unit.maxDigits) digits = digits.Substring(digits.Length - (int)unit.maxDigits);
                dest.Append(unit.prefix).Append(digits).Append(unit.suffix);
            }
            dest.Append(format.suffix);
        }
    }
}

namespace RoR2.UI
{
    public static partial class TextSerialization
    {
        public static string ToStringNumeric(int value) => value.ToString("N0", CultureInfo.InvariantCulture);
    }
}
