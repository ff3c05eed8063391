/*
 * Declares a platform achievements service that loads and posts progress either as percents or as
 * step counts, resets everything with a completion event, and shows the platform UI.
 */
using System;
using System.Collections.Generic;

public interface INativeAchievements : IDisposable {
	void LoadAllAsPercents(NativeAchievementsLoadedAsPercents callback);
	void LoadAllAsSteps(NativeAchievementsLoadedAsSteps callback);
	void PostAsPercents (Dictionary<string, float> achs);
	void PostAsSteps (Dictionary<string, int> achs);
	
	void ResetAll ();
	event NativeAchievementsResetCompleted ResetAllCompleted;

	void Show();

	/// <summary>
	/// Tells callers which of the two load and post forms the platform uses.
	/// </summary>
	bool IsAchievementsInPercents();
}

public delegate void NativeAchievementsLoadedAsPercents (Dictionary<string, float> achs);
public delegate void NativeAchievementsLoadedAsSteps (Dictionary<string, int> achs);

public delegate void NativeAchievementsResetCompleted (bool success);
