/*
 * Four deployment environments, where Development is 0 and so the default for an unset value.
 */
namespace SharedCore
{
	public enum AppEnvironment
	{
		Development,
		QA,
		Production,
		TiP
	}
}
