/// <summary>
/// How a run is scored: CleanScore ends the run at the first death, with no continue offered.
/// </summary>
public enum GameMode
{
    None,
    CleanScore,
    TotalScore
}
