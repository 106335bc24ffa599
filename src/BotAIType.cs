/// <summary>
/// Fifteen bot AI profiles, with Arena1 to Arena10 valued 5 to 14.
/// </summary>
public enum BotAIType
{
    Terminator, Expert, Human, Slowpoke, SuperSlowTestBot, Arena1, Arena2, Arena3, Arena4, Arena5, Arena6, Arena7, Arena8, Arena9, Arena10
}
