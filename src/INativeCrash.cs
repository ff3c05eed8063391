/// <summary>
/// Declares a single parameterless method that triggers a crash.
/// </summary>
public interface INativeCrash
{
	void Crash();
}
