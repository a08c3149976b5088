/*
 * Stop trigger source: tests whether it can trigger a subsystem, sets that up, reports its name.
 */
namespace DF
{
	public interface IStopTriggerProvider
	{
		bool CanProvideStopTriggerFor(InputSubsystemBase ss);

		bool SetupStopTrigger(InputSubsystemBase ssToTrigger);

		string StopTriggerProviderName();
	}
}
