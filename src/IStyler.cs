using System.Text;

namespace SevenUI;

// One part of the HUD that SevenUIController restyles. Apply runs on every pass while Enabled, so
// each styler finds its earlier work instead of building it again; Restore puts the game's look back.
internal interface IStyler
{
    bool Enabled { get; }
    void Apply();
    void Restore();
    void Update();
    void Describe(StringBuilder output);
}
