// Stand-in for Risk of Options' option configs: only so the namespace SevenUI imports exists.
namespace RiskOfOptions.OptionConfigs;

internal class BaseOptionConfig { }
