namespace SevenUI;

using System.Collections.Generic;
using RoR2;

// What a card's name row reads: the body's best name and its drone upgrade tier, memoised per
// master so Util.GetBestBodyName does not run every frame.
internal sealed class AllyNames {
    private readonly Dictionary<CharacterMaster, (CharacterBody body, int tier, string name)> names = new Dictionary<CharacterMaster, (CharacterBody, int, string)>();
    private readonly System.Collections.Generic.List<CharacterMaster> goneMasters = new System.Collections.Generic.List<CharacterMaster>();

    // `expected` is the current group size, for Forget's size threshold.
    public string NameOf(CharacterMaster master, int expected, out int tier) {
        // Tier is 0 whenever null is returned.
        tier = 0;
        var body = master.GetBody();
        if (!body) {
            // A master whose body died keeps the name it last had.
            if (!master.lostBodyToDeath || !names.TryGetValue(master, out var died) || died.name == null) return null;
            tier = died.tier;
            return died.name;
        }
        tier = body.inventory ? body.inventory.GetItemCountEffective(RoR2.DLC3Content.Items.DroneUpgradeHidden) : 0;
        // A cached name counts only for the same body and tier; a new body or an upgrade looks the
        // name up again.
        if (names.TryGetValue(master, out var cached) && cached.name != null && cached.body == body && cached.tier == tier) return cached.name;
        string name = Util.GetBestBodyName(body.gameObject);
        names[master] = (body, tier, name);
        // Pruning starts once the cache holds more than twice the group, e.g. 7 entries for a
        // group of 3; only destroyed masters go, so it can stay larger.
        if (names.Count > expected * 2) Forget();
        return name;
    }

    // Scene change.
    public void Clear() => names.Clear();

    /// <summary>
    /// Destroyed masters test false; they are gathered first because removing keys while
    /// enumerating the dictionary throws.
    /// </summary>
    private void Forget() {
        foreach (var master in names.Keys) {
            if (!master) goneMasters.Add(master);
        }
        foreach (var master in goneMasters) names.Remove(master);
        goneMasters.Clear();
    }
}
