/// <summary>
/// Satisfies the achievements interface without doing any work: both load methods immediately pass
/// an empty dictionary to their callback, posting and showing do nothing, ResetAll synchronously
/// raises ResetAllCompleted with true, and achievements are always reported as percents.
/// </summary>
public class AchievementsStub : INativeAchievements, System.IDisposable
{
    public event NativeAchievementsResetCompleted ResetAllCompleted = delegate { };

    public void LoadAllAsPercents(NativeAchievementsLoadedAsPercents callback) { callback(new System.Collections.Generic.Dictionary<string, float>()); }

    public void LoadAllAsSteps(NativeAchievementsLoadedAsSteps callback) { callback(new System.Collections.Generic.Dictionary<string, int>()); }

    public void PostAsPercents(System.Collections.Generic.Dictionary<string, float> achs) { }

    public void PostAsSteps(System.Collections.Generic.Dictionary<string, int> achs) { }

    public void Show() { }

    public void ResetAll() { this.ResetAllCompleted(true); }

    public bool IsAchievementsInPercents() { return true; }

    public void Dispose() { }
}
